/*
 * Runs SendMailCommand against a throwaway SMTP server on a loopback port and checks the received
 * mail and the command's events. The first test starts the server, sends one message and inspects
 * what the server stored. The second sends to a port with no listener and expects one MessageSent
 * and one failed SendCompleted. Both read the event lists right after Execute returns, so they
 * rely on the events having fired by then.
 */
using System.Buffers;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using MassMailing.WPF.Commands;
using MassMailing.WPF.Content;
using MassMailing.WPF.Settings;
using SmtpServer;
using SmtpServer.Protocol;
using SmtpServer.Storage;
using Xunit;

namespace MassMailing.Tests
{
	public class SendMailCommandTests
	{
		/// <summary>
		/// Keeps every message that the test's SMTP server receives.
		/// </summary>
		private class KeepingMessageStore : MessageStore
		{
			/// <summary>
			/// Each entry pairs the comma-joined envelope recipients with the raw message decoded
			/// as UTF-8, which the assertions search as plain text.
			/// </summary>
			public List<(string To, string Text)> Messages { get; } = new List<(string, string)>();

			public override Task<SmtpResponse> SaveAsync(ISessionContext context, IMessageTransaction transaction, ReadOnlySequence<byte> buffer, CancellationToken cancellationToken)
			{
				var to = string.Join(",", transaction.To.Select(x => x.User + "@" + x.Host));
				Messages.Add((to, Encoding.UTF8.GetString(buffer.ToArray())));
				return Task.FromResult(SmtpResponse.Ok);
			}
		}

		/// <summary>
		/// Binding to port 0 lets the system pick an unused port, which is read back and released
		/// so the test can use it.
		/// </summary>
		private static int FreePort()
		{
			var listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			var port = ((IPEndPoint)listener.LocalEndpoint).Port;
			listener.Stop();
			return port;
		}

		/// <summary>
		/// The subject and body use the [name] and [email] placeholders that the first test expects
		/// filled in per recipient.
		/// </summary>
		private static MassMailingMessage Message()
		{
			var attachment = Path.Combine(Path.GetTempPath(), "MassMailingAttachment.txt");
			File.WriteAllText(attachment, "attached");
			return new MassMailingMessage
			{
				From = "sender@example.com",
				Subject = "Hello [name]",
				Body = "Dear [name], this goes to [email].",
				Attachments = new List<string> { attachment }
			};
		}

		/// <summary>
		/// Both event handlers only record their arguments, so the caller can count how often each
		/// event fired and inspect UserState and Error.
		/// </summary>
		private static (List<AsyncCompletedEventArgs> Sent, List<AsyncCompletedEventArgs> Completed) Execute(int port, Recipient recipient, MassMailingMessage message)
		{
			var setting = new SMTPSetting { SMTPServer = "127.0.0.1", Port = port, SSLEnabled = false, EmailAddress = "sender@example.com", Password = "secret" };
			var command = new SendMailCommand(setting, recipient, message);
			var sent = new List<AsyncCompletedEventArgs>();
			var completed = new List<AsyncCompletedEventArgs>();
			command.MessageSent += (sender, e) => sent.Add(e);
			command.SendCompleted += (sender, e) => completed.Add(e);
			command.Execute();
			return (sent, completed);
		}

		[Fact]
		public void Execute_SendsThePersonalisedMailWithItsAttachment()
		{
			var port = FreePort();
			var store = new KeepingMessageStore();
			var options = new SmtpServerOptionsBuilder().ServerName("localhost")
				.Endpoint(builder => builder.Endpoint(new IPEndPoint(IPAddress.Loopback, port))).Build();
			var serviceProvider = new SmtpServer.ComponentModel.ServiceProvider();
			serviceProvider.Add(store);
			var server = new SmtpServer.SmtpServer(options, serviceProvider);
			using (var cancellation = new CancellationTokenSource())
			{
				// The start task is not awaited, so the server keeps running until the token is
				// cancelled after the send.
				server.StartAsync(cancellation.Token);
				var recipient = new Recipient { Name = "Doe, Jane", EmailAddress = "jane@example.com" };

				var (sent, completed) = Execute(port, recipient, Message());
				cancellation.Cancel();

				var mail = Assert.Single(store.Messages);
				Assert.Equal("jane@example.com", mail.To);
				Assert.Contains("Subject: Hello Doe, Jane", mail.Text);
				Assert.Contains("Dear Doe, Jane, this goes to jane@example.com.", mail.Text);
				// A name containing a comma must be quoted in the address header, which is why the
				// recipient is named "Doe, Jane".
				Assert.Contains("\"Doe, Jane\" <jane@example.com>", mail.Text);
				Assert.Contains("MassMailingAttachment.txt", mail.Text);
				// UserState carries the Recipient object itself, which the status dialog casts
				// back to find its line.
				Assert.Same(recipient, Assert.Single(sent).UserState);
				var result = Assert.Single(completed);
				Assert.Same(recipient, result.UserState);
				Assert.Null(result.Error);
			}
		}

		[Fact]
		public void Execute_ReportsTheErrorOnceWhenNoServerListens()
		{
			var recipient = new Recipient { Name = "Jane", EmailAddress = "jane@example.com" };

			// With nothing listening, the connection fails; the error must be reported once
			// through SendCompleted and not thrown.
			var (sent, completed) = Execute(FreePort(), recipient, Message());

			Assert.Single(sent);
			var result = Assert.Single(completed);
			Assert.Same(recipient, result.UserState);
			Assert.NotNull(result.Error);
		}
	}
}
