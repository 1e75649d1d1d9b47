/*
 * One mail's sender, subject, body and attachment paths, reused for every recipient.
 */
using System.Collections.Generic;

namespace MassMailing.WPF.Content
{
	public class MassMailingMessage
	{
		public string From { get; set; }
		public string Subject { get; set; }
		public string Body { get; set; }
		public List<string> Attachments { get; set; }
	}
}
