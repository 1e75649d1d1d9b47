/*
 * Sends one message to each recipient in turn on a background worker once the window has rendered,
 * showing one status line per recipient and a final tally. The worker walks through the saved SMTP
 * settings, moving on when one reaches its maximum and pausing after each burst. SetStatus is
 * called from the worker thread and from send events, so it writes through the dispatcher. The
 * sent, failed and not-sent counters are shown when the worker completes, and closing the window
 * asks the worker to stop before its next send.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
using System.Windows;
using MassMailing.WPF.Commands;
using MassMailing.WPF.Content;
using MassMailing.WPF.Settings;

namespace MassMailing.WPF
{
	/// <summary>
	/// Interaction logic for SendingStatusDialogBox.xaml
	/// </summary>
	public partial class SendingStatusDialogBox : Window
	{
		private List<Recipient> _recipients;
		private MassMailingMessage _message;
		private BackgroundWorker _worker = new BackgroundWorker { WorkerSupportsCancellation = true };
		/// <summary>
		/// Maps each recipient to its index in lstStatus; Recipient has no Equals override, so two
		/// rows with the same address get separate lines.
		/// </summary>
		private Dictionary<Recipient, int> _statusLines = new Dictionary<Recipient, int>();
		private int _sent = 0;
		private int _failed = 0;
		private int _notSent = 0;

		public SendingStatusDialogBox(List<Recipient> recipients, MassMailingMessage message)
		{
			InitializeComponent();
			_recipients = recipients;
			_message = message;
			_worker.DoWork += worker_DoWork;
			_worker.RunWorkerCompleted += worker_RunWorkerCompleted;
		}

		#region event handlers

		private void Window_ContentRendered(object sender, EventArgs e)
		{
			_worker.RunWorkerAsync();
		}

		private void Window_Closing(object sender, CancelEventArgs e)
		{
			_worker.CancelAsync();
		}

		private void worker_DoWork(object sender, DoWorkEventArgs e)
		{
			var smtpSettings = MailSettings.LoadSettings().SMTPSettings;
			var settingNumber = 0;
			// Counts sends through the current setting; it starts again at zero whenever the next
			// setting takes over.
			var sentThroughSetting = 0;

			foreach (var recipient in _recipients)
			{
				// A setting is used until it has sent its maximum, then the next one takes over.
				while (settingNumber < smtpSettings.Count && sentThroughSetting >= (smtpSettings[settingNumber].MaximumSentEmails ?? int.MaxValue))
				{
					settingNumber++;
					sentThroughSetting = 0;
				}

				// Reached when every setting is used up, or when no settings are saved at all, in
				// which case every recipient is counted as not sent.
				if (settingNumber == smtpSettings.Count)
				{
					_notSent++;
					SetStatus(recipient, "Not sent to " + recipient.EmailAddress + ": every SMTP setting has sent its maximum.");
					continue;
				}

				var smtpSetting = smtpSettings[settingNumber];
				// For example, with BurstSize 10 and BurstDelay 30 it waits 30 seconds before the
				// 11th and 21st sends. A null or zero BurstSize never pauses, and a new setting
				// starts without a pause.
				if (sentThroughSetting > 0 && smtpSetting.BurstSize > 0 && sentThroughSetting % smtpSetting.BurstSize == 0)
				{
					Thread.Sleep(TimeSpan.FromSeconds(smtpSetting.BurstDelay ?? 0));
				}

				// Checked after any pause, so a close during a burst delay still stops before the
				// next send.
				if (_worker.CancellationPending) { return; }

				var sendMailCommand = new SendMailCommand(smtpSetting, recipient, _message);
				sendMailCommand.MessageSent += sendMailCommand_MessageSent;
				sendMailCommand.SendCompleted += sendMailCommand_SendCompleted;
				sendMailCommand.Execute();
				// Counted whether or not the send succeeds, so failed attempts also use up a
				// setting's maximum.
				sentThroughSetting++;
			}
		}

		private void sendMailCommand_MessageSent(object sender, AsyncCompletedEventArgs e)
		{
			var recipient = (Recipient)e.UserState;
			SetStatus(recipient, "Sending to " + recipient.EmailAddress + "...");
		}

		private void sendMailCommand_SendCompleted(object sender, AsyncCompletedEventArgs e)
		{
			var recipient = (Recipient)e.UserState;
			if (e.Error == null)
			{
				_sent++;
				SetStatus(recipient, "Sent to " + recipient.EmailAddress + ".");
			}
			else
			{
				_failed++;
				SetStatus(recipient, "Failed to send to " + recipient.EmailAddress + ": " + e.Error.Message);
			}
		}

		private void worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
		{
			if (e.Error != null)
			{
				lstStatus.Items.Add("Sending stopped: " + e.Error.Message);
			}

			lstStatus.Items.Add(string.Format("Sent: {0}, Failed: {1}, Not sent: {2}", _sent, _failed, _notSent));
		}

		#endregion event handlers


		#region helper methods

		/// <summary>
		/// Gives each recipient one line, written on the UI thread.
		/// </summary>
		private void SetStatus(Recipient recipient, string status)
		{
			Dispatcher.Invoke(() =>
			{
				int line;
				if (_statusLines.TryGetValue(recipient, out line))
				{
					lstStatus.Items[line] = status;
				}
				else
				{
					// Items.Add returns the new item's index, which later updates for this
					// recipient overwrite in place.
					_statusLines[recipient] = lstStatus.Items.Add(status);
				}
			});
		}

		#endregion helper methods

	}
}
