/*
 * Checks that SMTP settings saved to MailSettings.xml load back unchanged, comparing every public
 * property of each setting by reflection. It then deletes the file to check that loading with no
 * file gives an empty list.
 */
using System;
using System.IO;
using MassMailing.WPF.Settings;
using Xunit;

namespace MassMailing.Tests
{
	public class MailSettingsTests
	{
		[Fact]
		public void SaveSettings_ThenLoadSettings_GivesThemBack()
		{
			var full = new SMTPSetting { SMTPServer = "smtp.example.com", SSLEnabled = true, Port = 587, MaximumSentEmails = 100, BurstSize = 10, BurstDelay = 30, EmailAddress = "sender@example.com", Password = "secret" };
			// Leaves the nullable fields unset, so the round trip must also keep nulls as nulls.
			var bare = new SMTPSetting { SMTPServer = "mail.example.org", EmailAddress = "other@example.org", Password = "" };
			var settings = new MailSettings();
			settings.SMTPSettings.Add(full);
			settings.SMTPSettings.Add(bare);

			MailSettings.SaveSettings(settings);
			var loaded = MailSettings.LoadSettings().SMTPSettings;

			Assert.Equal(2, loaded.Count);
			foreach (var property in typeof(SMTPSetting).GetProperties())
			{
				Assert.Equal(property.GetValue(full), property.GetValue(loaded[0]));
				Assert.Equal(property.GetValue(bare), property.GetValue(loaded[1]));
			}

			// The test shares MailSettings.xml in the test run's base directory with the code
			// under test, and deleting it here also covers the no-file branch of LoadSettings.
			File.Delete(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "MailSettings.xml"));
			Assert.Empty(MailSettings.LoadSettings().SMTPSettings);
		}
	}
}
