/*
 * Connection details and sending limits for one SMTP account, stored in the settings file.
 */
namespace MassMailing.WPF.Settings
{
	public class SMTPSetting
	{
		public string SMTPServer { get; set; }
		public bool? SSLEnabled { get; set; }
		public int? Port { get; set; }
		/// <summary>
		/// When null, the status dialog treats this as no limit.
		/// </summary>
		public int? MaximumSentEmails { get; set; }
		public int? BurstSize { get; set; }
		/// <summary>
		/// In seconds.
		/// </summary>
		public int? BurstDelay { get; set; }
		public string EmailAddress { get; set; }
		public string Password { get; set; }
	}
}
