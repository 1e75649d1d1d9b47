/*
 * Writes a small CSV to the temp folder and checks that LoadRecipients skips the heading row and
 * any row with a blank email, keeping file order.
 */
using System.IO;
using System.Text;
using MassMailing.WPF.Content;
using Xunit;

namespace MassMailing.Tests
{
	public class RecipientTests
	{
		[Fact]
		public void LoadRecipients_ReadsNameAndEmailAfterTheHeadingRow()
		{
			// ExcelDataReader asks for code page 1252, which .NET Framework, where the program runs, has built in.
			Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
			var filePath = Path.Combine(Path.GetTempPath(), "MassMailingRecipients.csv");
			// The "No Address," row has an empty second column, so it is dropped and only two
			// recipients remain.
			File.WriteAllText(filePath, "Name,Email\nJane Doe,jane@example.com\nNo Address,\nJohn Roe,john@example.com\n");

			var recipients = Recipient.LoadRecipients(filePath);

			Assert.Equal(2, recipients.Count);
			Assert.Equal("Jane Doe", recipients[0].Name);
			Assert.Equal("jane@example.com", recipients[0].EmailAddress);
			Assert.Equal("John Roe", recipients[1].Name);
			Assert.Equal("john@example.com", recipients[1].EmailAddress);
		}
	}
}
