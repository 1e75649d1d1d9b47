/*
 * Edits the saved list of SMTP server settings in a window. It loads MailSettings, shows one
 * SMTPSettingUserControl per setting in spnlSMTPSettings, lets the user add and remove entries,
 * and saves the result back. Every entry after the first gets a separator and a remove button, and
 * all three share a numeric name suffix taken from _smtpSettingsNumber. They are registered by
 * name, so the remove handler can find an entry's controls from the button's Tag. On save, forms
 * with a server name become new SMTPSetting objects that replace the stored list before the window
 * closes.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using MassMailing.WPF.Settings;

namespace MassMailing.WPF
{
	/// <summary>
	/// Interaction logic for MailSettingsDialogBox.xaml
	/// </summary>
	public partial class MailSettingsDialogBox : Window
	{
		private MailSettings _settings;
		/// <summary>
		/// This is the next name suffix. It only grows and is not reused after a removal, so
		/// RegisterName, which rejects a name already registered in the scope, never sees a
		/// duplicate.
		/// </summary>
		private int _smtpSettingsNumber = 0;

		public MailSettingsDialogBox()
		{
			InitializeComponent();
			_settings = MailSettings.LoadSettings();
			SetupSMTPSettings(_settings.SMTPSettings);

		}

		#region event handlers

		private void btnAddSMTP_Click(object sender, RoutedEventArgs e)
		{
			AddSMTPSetting();
		}

		private void btnRemoveSetting_Click(object sender, RoutedEventArgs e)
		{
			var button = sender as Button;

			if (button == null)
			{
				throw new ApplicationException();
			}

			// Tag holds the suffix given when the button was created. For example, Tag 2 finds
			// "ucSMTPSetting2" and "separator2".
			var userControlName = "ucSMTPSetting" + button.Tag;
			var separatorName = "separator" + button.Tag;
			var userControl = (SMTPSettingUserControl)spnlSMTPSettings.FindName(userControlName);
			var separator = (Separator)spnlSMTPSettings.FindName(separatorName);
			spnlSMTPSettings.Children.Remove(userControl);
			spnlSMTPSettings.Children.Remove(button);
			spnlSMTPSettings.Children.Remove(separator);
		}

		private void btnSave_Click(object sender, RoutedEventArgs e)
		{
			var smtpSettings = new List<SMTPSetting>();
			// Removed entries are no longer children, and forms with a blank server are skipped,
			// so neither kind is saved.
			var usedSettings = spnlSMTPSettings.Children.OfType<SMTPSettingUserControl>().Where(x => x.ContainsSettings);
			foreach (var setting in usedSettings)
			{
				var smtpSetting = new SMTPSetting();
				smtpSetting.SMTPServer = setting.SMTPServer;
				smtpSetting.SSLEnabled = setting.SSLEnabled;
				smtpSetting.Port = setting.Port;
				smtpSetting.MaximumSentEmails = setting.MaximumSentEmails;
				smtpSetting.BurstSize = setting.BurstSize;
				smtpSetting.BurstDelay = setting.BurstDelay;
				smtpSetting.EmailAddress = setting.EmailAddress;
				smtpSetting.Password = setting.Password;

				smtpSettings.Add(smtpSetting);
			}

			// The whole list is replaced, so settings missing from the panel are dropped from the
			// stored settings.
			_settings.SMTPSettings = smtpSettings;
			MailSettings.SaveSettings(_settings);
			Close();
		}

		#endregion event handlers


		#region helper methods

		#region Controls helper methods

		private void AddSMTPSetting()
		{
			AddSMTPSetting(null);
		}

		private void AddSMTPSetting(SMTPSetting smtpSetting)
		{
			var separator = new Separator();
			separator.Name = "separator" + _smtpSettingsNumber;
			separator.Height = 5;
			spnlSMTPSettings.Children.Add(separator);
			spnlSMTPSettings.RegisterName(separator.Name, separator);

			SMTPSettingUserControl userControl = null;
			// A null setting yields an empty form for a new entry.
			if(smtpSetting == null)
				userControl = new SMTPSettingUserControl();
			else
				userControl = new SMTPSettingUserControl(smtpSetting);
			userControl.Name = "ucSMTPSetting" + _smtpSettingsNumber;
			spnlSMTPSettings.Children.Add(userControl);
			spnlSMTPSettings.RegisterName(userControl.Name, userControl);

			var button = new Button();
			button.Name = "btnRemoveSetting" + _smtpSettingsNumber;
			button.Content = "Remove Setting";
			button.BorderThickness = new Thickness(0, 2.5, 0, 10);
			// The suffix stored here is what btnRemoveSetting_Click uses to find this entry's
			// separator and form.
			button.Tag = _smtpSettingsNumber;
			button.Click += new RoutedEventHandler(btnRemoveSetting_Click);
			spnlSMTPSettings.Children.Add(button);
			spnlSMTPSettings.RegisterName(button.Name, button);

			_smtpSettingsNumber++;
		}

		#endregion Controls helper methods

		private void SetupSMTPSettings(List<SMTPSetting> smtpSettings)
		{
			// The first form comes from the first saved setting, or is empty when nothing is
			// saved. It gets no separator or remove button, so it cannot be removed from the
			// dialog.
			var firstSetting = smtpSettings.FirstOrDefault();

			SMTPSettingUserControl userControl = null;
			if(firstSetting == null)
				userControl = new SMTPSettingUserControl();
			else
				userControl = new SMTPSettingUserControl(firstSetting);

			userControl.Name = "ucSMTPSetting" + _smtpSettingsNumber;
			spnlSMTPSettings.Children.Add(userControl);
			spnlSMTPSettings.RegisterName(userControl.Name, userControl);

			_smtpSettingsNumber++;

			// Remaining settings go through AddSMTPSetting, so each gets its own separator and
			// remove button.
			var otherSettings = smtpSettings.Skip(1);
			foreach (var setting in otherSettings)
			{
				AddSMTPSetting(setting);
			}
		}

		#endregion helper methods

	}
}
