/*
 * Form for one SMTP setting whose properties read and write the text boxes and check box directly,
 * with no copy of the values kept elsewhere. The numeric properties parse the text on every read
 * and show null as empty text. The constructor that takes an SMTPSetting fills every field from
 * it. ContainsSettings is what the settings dialog checks to decide whether a form is saved.
 */
using System.Windows.Controls;
using MassMailing.WPF.Settings;

namespace MassMailing.WPF
{
	/// <summary>
	/// Interaction logic for SMTPSettingUserControl.xaml
	/// </summary>
	public partial class SMTPSettingUserControl : UserControl
	{
		#region properties

		#region accessor properties

		public string SMTPServer
		{
			get
			{
				return txtSMTPServer.Text;
			}
			set
			{
				txtSMTPServer.Text = value;
			}
		}

		public bool? SSLEnabled
		{
			get
			{
				return chkEnableSSL.IsChecked;
			}
			set
			{
				// A null is shown as unchecked, so reading the property back afterwards gives
				// false, not null.
				chkEnableSSL.IsChecked = value ?? false;
			}
		}

		public int? Port
		{
			get
			{
				int result;
				// For example, "587" gives 587, while an empty string, "abc" or a number too large
				// for int gives null, because TryParse returns false.
				var converted = int.TryParse(txtPort.Text, out result);
				if (!converted)
				{
					return null;
				}

				return result;
			}
			set
			{
				txtPort.Text = value == null ? string.Empty : value.ToString();
			}
		}

		public int? MaximumSentEmails
		{
			get
			{
				int result;
				var converted = int.TryParse(txtMaximumSentEmails.Text, out result);
				if (!converted)
				{
					return null;
				}

				return result;
			}
			set
			{
				txtMaximumSentEmails.Text = value == null ? string.Empty : value.ToString();
			}
		}

		public int? BurstSize
		{
			get
			{
				int result;
				var converted = int.TryParse(txtBurstSize.Text, out result);
				if (!converted)
				{
					return null;
				}

				return result;
			}
			set
			{
				txtBurstSize.Text = value == null ? string.Empty : value.ToString();
			}
		}

		public int? BurstDelay
		{
			get
			{
				int result;
				var converted = int.TryParse(txtBurstDelay.Text, out result);
				if (!converted)
				{
					return null;
				}

				return result;
			}
			set
			{
				txtBurstDelay.Text = value == null ? string.Empty : value.ToString();
			}
		}

		public string EmailAddress
		{
			get
			{
				return txtEmailAddress.Text;
			}
			set
			{
				txtEmailAddress.Text = value;
			}
		}

		public string Password
		{
			get
			{
				return txtPassword.Text;
			}
			set
			{
				txtPassword.Text = value;
			}
		}

		#endregion accessor properties

		public bool ContainsSettings
		{
			get
			{
				// Only the server name counts: a form with an address and password but a blank or
				// whitespace server is treated as empty.
				return !string.IsNullOrWhiteSpace(this.SMTPServer);
			}
		}

		#endregion properties

		#region Constructors

		public SMTPSettingUserControl()
		{
			InitializeComponent();
		}

		public SMTPSettingUserControl(SMTPSetting smtpSetting)
		{
			// This must run first, because the property setters below write to controls that
			// InitializeComponent creates.
			InitializeComponent();

			this.SMTPServer = smtpSetting.SMTPServer;
			this.SSLEnabled = smtpSetting.SSLEnabled;
			this.Port = smtpSetting.Port;
			this.MaximumSentEmails = smtpSetting.MaximumSentEmails;
			this.BurstSize = smtpSetting.BurstSize;
			this.BurstDelay = smtpSetting.BurstDelay;
			this.EmailAddress = smtpSetting.EmailAddress;
			this.Password = smtpSetting.Password;

		}

		#endregion Constructors

	}
}
