using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Mail;
using ExcelDataReader;

namespace MassMailing.WPF.Content
{
	public class Recipient
	{
		public string Name { get; set; }
		public string EmailAddress { get; set; }

		/// <summary>
		/// Reads the first worksheet of an Excel or CSV file: a heading row, then column A the name and column B the email address.
		/// </summary>
		public static List<Recipient> LoadRecipients(string filePath)
		{
			var recipients = new List<Recipient>();

			using (var stream = File.Open(filePath, FileMode.Open, FileAccess.Read))
			using (var reader = Path.GetExtension(filePath).Equals(".csv", StringComparison.OrdinalIgnoreCase)
				? ExcelReaderFactory.CreateCsvReader(stream)
				: ExcelReaderFactory.CreateReader(stream))
			{
				// The first read skips the headings. A file with no data rows gives an empty list.
				reader.Read(); // Skip the column headings.
				while (reader.Read())
				{
					// A null cell becomes an empty string, and a number is turned into its text.
					var emailAddress = Convert.ToString(reader.GetValue(1));
					// Rows with a blank address are left out. The name may still be empty.
					if (string.IsNullOrWhiteSpace(emailAddress)) { continue; }

					recipients.Add(new Recipient { Name = Convert.ToString(reader.GetValue(0)), EmailAddress = emailAddress.Trim() });
				}
			}

			return recipients;
		}

		public override string ToString()
		{
			// MailAddress throws FormatException for an invalid address, and it quotes a display
			// name that contains a comma.
			return new MailAddress(EmailAddress, Name).ToString();
		}
	}
}
