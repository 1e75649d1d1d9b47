/*
 * Sends one templated HTML email to a single recipient through a configured SMTP server, retrying
 * when an attempt fails. PerformCommand builds a new SmtpClient and MailMessage on each attempt
 * and puts the recipient's name and address into the subject and body. It raises MessageSent
 * before the first attempt only. It raises SendCompleted with no error after a successful send, or
 * with the last exception once the attempts run out.
 */
using System;
using System.ComponentModel;
using System.Net;
using System.Net.Mail;
using MassMailing.WPF.Content;
using MassMailing.WPF.Settings;

namespace MassMailing.WPF.Commands
{
	public class SendMailCommand : BaseCommand
	{
		/// <summary>
		/// This counts total attempts, not extra retries: the failure that brings retryCount to 3
		/// (the third) ends the loop.
		/// </summary>
		private const int MAX_RETRIES = 3;

		/// <summary>
		/// Used to notify subscribers that the message is being sent
		/// </summary>
		public event AsyncCompletedEventHandler MessageSent;
		public event SendCompletedEventHandler SendCompleted;

		private SMTPSetting _smtpSetting;
		private Recipient _recipient;
		private MassMailingMessage _message;

		#region constructors

		public SendMailCommand(SMTPSetting smtpSetting, Recipient recipient, MassMailingMessage message)
		{
			_smtpSetting = smtpSetting;
			_recipient = recipient;
			_message = message;
		}

		#endregion constructors

		private SmtpClient CreateSmtpClient(SMTPSetting smtpSetting)
		{
			SmtpClient smtpClient;
			if (smtpSetting.Port == null)
			{
				smtpClient = new SmtpClient(smtpSetting.SMTPServer);
			}
			else
			{
				smtpClient = new SmtpClient(smtpSetting.SMTPServer, (int)smtpSetting.Port);
			}

			// A null SSLEnabled is treated as SSL off.
			smtpClient.EnableSsl = smtpSetting.SSLEnabled ?? false;
			smtpClient.Timeout = 10000;
			smtpClient.DeliveryMethod = SmtpDeliveryMethod.Network;
			smtpClient.UseDefaultCredentials = false;
			smtpClient.Credentials = new NetworkCredential(smtpSetting.EmailAddress, smtpSetting.Password);

			return smtpClient;
		}

		protected override void PerformCommand()
		{
			var mailSent = false;
			var retryCount = 0;

			while (!mailSent)
			{
				try
				{
					using (SmtpClient smtpClient = CreateSmtpClient(_smtpSetting))
					{
						using (var emailMessage = new MailMessage())
						{
							emailMessage.To.Add(_recipient.ToString());

							// When From is blank, the message's From is left unset.
							if (!string.IsNullOrWhiteSpace(_message.From))
							{
								emailMessage.From = new MailAddress(_message.From);
							}

							// The placeholders are replaced literally and case-sensitively, so "Hi
							// [name]" becomes "Hi " followed by the recipient's Name, while
							// "[Name]" is left as is.
							emailMessage.Subject = _message.Subject.Replace("[name]", _recipient.Name).Replace("[email]", _recipient.EmailAddress);
							emailMessage.Body = _message.Body.Replace("[name]", _recipient.Name).Replace("[email]", _recipient.EmailAddress);
							emailMessage.IsBodyHtml = true;

							foreach (var attachment in _message.Attachments)
							{
								emailMessage.Attachments.Add(new Attachment(attachment));
							}

							// Subscribers hear about a recipient once, however many attempts
							// follow.
							if (retryCount == 0)
								RaiseMessageSent(_recipient);
							smtpClient.Send(emailMessage);
							emailMessage.Dispose();
							smtpClient.Dispose();

							var args = new AsyncCompletedEventArgs(null, false, _recipient);
							RaiseSendCompleted(this, args);

							mailSent = true;
						}
					}
				}
				catch (Exception ex)
				{
					// Any exception counts as a failed attempt, including a bad address or
					// attachment path. The next attempt starts at once with no delay.
					retryCount++;
					if (retryCount >= MAX_RETRIES)
					{
						// The exception and the recipient travel to subscribers in the event args,
						// with the recipient as the user state.
						var args = new AsyncCompletedEventArgs(ex, false, _recipient);
						RaiseSendCompleted(this, args);
						break;
					}
				}
			}
		}

		private void RaiseMessageSent(Recipient recipient)
		{
			if (this.MessageSent != null)
			{
				var args = new AsyncCompletedEventArgs(null, false, recipient);
				this.MessageSent(this, args);
			}
		}

		private void RaiseSendCompleted(object sender, AsyncCompletedEventArgs e)
		{
			if (this.SendCompleted != null)
			{
				this.SendCompleted(sender, e);
			}
		}
	}
}
