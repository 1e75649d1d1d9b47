/*
 * Stores the list of SMTP settings in MailSettings.xml beside the program, read and written whole
 * with XmlSerializer. Loading gives an empty list when the file is missing, and saving replaces
 * any existing file with the full list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;

namespace MassMailing.WPF.Settings
{
	public class MailSettings
	{
		private static readonly string SettingsFilePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "MailSettings.xml");

		public List<SMTPSetting> SMTPSettings { get; set; } = new List<SMTPSetting>();

		public static MailSettings LoadSettings()
		{
			if (!File.Exists(SettingsFilePath))
			{
				return new MailSettings();
			}

			using (var stream = File.OpenRead(SettingsFilePath))
			{
				return (MailSettings)new XmlSerializer(typeof(MailSettings)).Deserialize(stream);
			}
		}

		public static void SaveSettings(MailSettings settings)
		{
			using (var stream = File.Create(SettingsFilePath))
			{
				new XmlSerializer(typeof(MailSettings)).Serialize(stream, settings);
			}
		}
	}
}
