/*
 * Drives a window for composing one email and sending it to many recipients, who are loaded from a
 * file the user picks. Attachment rows are built in code: each row is a horizontal StackPanel
 * holding a read-only path TextBox and Browse and Remove buttons, all named with a shared counter
 * suffix. Each button's Tag carries that counter, so its click handler can rebuild the names and
 * find its own row. Sending checks the mail settings, the recipients and the fields in turn, asks
 * for confirmation, then hands a MassMailingMessage and the recipients to a modal
 * SendingStatusDialogBox.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Shapes;
using Microsoft.Win32;
using MassMailing.WPF.Content;
using MassMailing.WPF.Settings;

namespace MassMailing.WPF
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Placeholder texts that double as "nothing chosen" markers: RetrieveRecipients and
        /// RetrieveAttachments compare against these constants, so changing the displayed text also
        /// changes those checks.
        /// </summary>
        public const string DEFAULT_FILE_PATH_TEXT = "File Path Displayed Here";
        public const string DEFAULT_ATTACHMENT_PATH_TEXT = "Attachment File Path Displayed Here";

        /// <summary>
        /// The counter is not reset by Clear either, so every new row gets names that have never
        /// been registered before.
        /// </summary>
        private int _attachments = 0; // This is used ensure names are unique when creating controls.  Do not decrement.

        public MainWindow()
        {
            InitializeComponent();
        }

        private void btnAddAttachment_Click(object sender, RoutedEventArgs e)
        {
            // Create a new StackPanel
            var spnl = new StackPanel();
            spnl.Orientation = Orientation.Horizontal;
            spnl.Name = "spnlAttachment" + _attachments;
            spnlAttachments.Children.Add(spnl);
            // Names given to elements created in code must be registered before FindName in
            // btnAttachment_Click can locate them; setting Name alone does not do this.
            spnlAttachments.RegisterName(spnl.Name, spnl);

            // Create a new Attachment Textbox
            var txt = new TextBox();
            txt.Name = "txtAttachment" + _attachments;
            txt.TextWrapping = TextWrapping.NoWrap;
            txt.Margin = new Thickness(5);
            txt.Width = 379.554;
            txt.Text = DEFAULT_ATTACHMENT_PATH_TEXT;
            txt.IsReadOnly = true;
            txt.IsReadOnlyCaretVisible = true;
            spnl.Children.Add(txt);
            spnl.RegisterName(txt.Name, txt);

            // Create a new Browse button
            var btnBrowse = new Button();
            btnBrowse.Name = "btnAttachment" + _attachments;
            btnBrowse.Content = "Browse";
            btnBrowse.Margin = new Thickness(2.5, 0, 2.5, 0);
            btnBrowse.Tag = _attachments; // Ensures the click event handler knows the number of the attachment and its associated txtBox.
            // Each row's buttons share the same two handlers and tell rows apart only by Tag.
            btnBrowse.Click += new RoutedEventHandler(btnAttachment_Click);
            spnl.Children.Add(btnBrowse);
            spnl.RegisterName(btnBrowse.Name, btnBrowse);

            // Create a new Remove button
            var btnRemove = new Button();
            btnRemove.Name = "btnRemoveAttachment" + _attachments;
            btnRemove.Content = "Remove";
            btnRemove.Margin = new Thickness(2.5, 0, 2.5, 0);
            btnRemove.Tag = _attachments; // Ensures the click event handler knows the number of the attachment and its associated txtBox.
            btnRemove.Click += new RoutedEventHandler(btnRemoveAttachment_Click);
            spnl.Children.Add(btnRemove);
            spnl.RegisterName(btnRemove.Name, btnRemove);

            // Increment auto incrementing attachment numbering.
            _attachments++;
        }

        private void btnAttachment_Click(object sender, RoutedEventArgs e)
        {
            var button = sender as Button;
            if (button == null) { throw new ApplicationException(); }

            // Tag holds the boxed int counter, so a Tag of 3 rebuilds "spnlAttachment3" and
            // "txtAttachment3".
            var spnlName = "spnlAttachment" + button.Tag;
            var txtName = "txtAttachment" + button.Tag;

            var spnl = (StackPanel)spnlAttachments.FindName(spnlName);
            // The TextBox is looked up through its own row panel, matching how it was registered
            // in btnAddAttachment_Click.
            var txt = (TextBox)spnl.FindName(txtName);

            var filter = "All Files (*.*)|*.*";
            this.FileOpenDialogForTextBox(txt, string.Empty, string.Empty, filter);
        }

        private void btnClear_Click(object sender, RoutedEventArgs e)
        {
            this.txtToFile.Text = DEFAULT_FILE_PATH_TEXT;
            this.txtFrom.Text = string.Empty;
            this.txtSubject.Text = string.Empty;
            this.txtBody.Text = string.Empty;

            // Find all Attachment StackPanels.
            var spnlAttachmentsList = this.spnlAttachments.Children.OfType<StackPanel>().Where(x => x.Name.StartsWith("spnlAttachment")).ToList();
            foreach (var spnl in spnlAttachmentsList) // Remove all Attachment StackPanels.
            {
                this.spnlAttachments.Children.Remove(spnl);
            }
        }

        private void btnRemoveAttachment_Click(object sender, RoutedEventArgs e)
        {
            var button = sender as Button;
            if (button == null) { throw new ApplicationException(); }

            var stackPanelName = "spnlAttachment" + button.Tag;

            // Single throws if there is no match or more than one; the ever-increasing counter
            // keeps each row name unique, so exactly one match is expected.
            var stackPanel = this.spnlAttachments.Children.OfType<StackPanel>().Single(x => x.Name.Equals(stackPanelName));
            this.spnlAttachments.Children.Remove(stackPanel);
        }

        private void btnSend_Click(object sender, RoutedEventArgs e)
        {
            // Load settings.
            var mailSettings = MailSettings.LoadSettings();

            // Checks run in order: settings, then recipients, then fields. The first two abort the
            // send, while the field checks below only warn.
            if (!mailSettings.SMTPSettings.Any())
            {
                MessageBox.Show(this, "No Smtp Settings were found. Please visit File->Settings to add or modify smtp settings.", "Invalid Smtp Settings",
                    MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return;
            }

            // Load recipients.
            var recipients = this.RetrieveRecipients();

            if (!recipients.Any())
            {
                MessageBox.Show(this, "No email addresses were found to send the email to.", "Invalid Email Addresses", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return;
            }

            var messages = string.Empty;

            // Missing fields are collected into one prompt rather than blocking the send. For
            // example, an empty subject and body give two warning lines, a blank line, and then
            // the question.
            if (string.IsNullOrWhiteSpace(txtFrom.Text))
            {
                messages += "No From email address was specified." + Environment.NewLine;
            }
            if (string.IsNullOrWhiteSpace(txtSubject.Text))
            {
                messages += "No Subject was specified." + Environment.NewLine;
            }
            if (string.IsNullOrWhiteSpace(txtBody.Text))
            {
                messages += "No Body text was specified." + Environment.NewLine;
            }

            if (!string.IsNullOrEmpty(messages)) { messages += Environment.NewLine; }
            messages += "Are you sure that you want to mass send this message?" + Environment.NewLine;

            // The default result is No, so pressing Enter does not send by accident.
            var result = MessageBox.Show(this, messages, null, MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No);
            if (result == MessageBoxResult.No) { return; }

            // Create mass mailing message.
            var message = new MassMailingMessage();

            // Retrieve attachements
            message.Attachments = this.RetrieveAttachments();
            message.From = this.txtFrom.Text;
            message.Subject = this.txtSubject.Text;
            // Each line feed becomes an HTML break. Any carriage return from a "\r\n" pair is left
            // in place before the "<br/>".
            message.Body = this.txtBody.Text.Replace("\n", "<br/>");

            // Show sending status window.
            var sendingStatusDialogBox = new SendingStatusDialogBox(recipients, message) { Owner = this };
            // ShowDialog blocks this window until the sending dialog closes.
            sendingStatusDialogBox.ShowDialog();
        }

        private void btnToExcelFile_Click(object sender, RoutedEventArgs e)
        {
            var defaultExt = ".xlsx";
            // The filter is built from description|pattern pairs. DefaultExt is appended when the
            // user types a file name without an extension.
            var filter = "Excel Worksheet (*.xlsx)|*.xlsx|Excel 97-2003 Worksheet (*.xls)|*.xls|CSV (Comma delimited) (*.csv)|*.csv|All Files (*.*)|*.*";

            this.FileOpenDialogForTextBox(txtToFile, string.Empty, defaultExt, filter);
        }

        private void miSettings_Click(object sender, RoutedEventArgs e)
        {
            var mailSettingsDialogBox = new MailSettingsDialogBox { Owner = this };
            mailSettingsDialogBox.ShowDialog();
        }

        private void FileOpenDialogForTextBox(TextBox textBox, string defaultFileName, string defaultExt, string filter)
        {
            var openFileDialog = new OpenFileDialog();
            openFileDialog.FileName = defaultFileName;
            openFileDialog.DefaultExt = defaultExt;
            openFileDialog.Filter = filter;

            bool? result = openFileDialog.ShowDialog();
            // ShowDialog returns a nullable bool, and only true means a file was chosen; on cancel
            // the TextBox keeps its current text.
            if (result == true)
            {
                textBox.Text = openFileDialog.FileName;
            }
        }

        private List<string> RetrieveAttachments()
        {
            var attachments = new List<string>();

            // Find all Attachment StackPanels.
            var spnlAttachmentsList = this.spnlAttachments.Children.OfType<StackPanel>().Where(x => x.Name.StartsWith("spnlAttachment"));

            foreach (var spnlAttachment in spnlAttachmentsList)
            {
                // Find the attachment textbox
                var txtAttachment = spnlAttachment.Children.OfType<TextBox>().Where(x => x.Name.StartsWith("txtAttachment")).SingleOrDefault();
                if (txtAttachment == null) { continue; }
                
                // Rows that were added but never browsed still show the placeholder and are
                // skipped, so they add no attachment.
                if (string.IsNullOrWhiteSpace(txtAttachment.Text) || txtAttachment.Text == DEFAULT_ATTACHMENT_PATH_TEXT) { continue; }

                attachments.Add(txtAttachment.Text);
            }

            return attachments;
        }

        private List<Recipient> RetrieveRecipients()
        {
            // The placeholder means no file was chosen. The empty list makes btnSend_Click show
            // its "No email addresses" message instead of trying to load a file.
            if (this.txtToFile.Text == DEFAULT_FILE_PATH_TEXT) { return new List<Recipient>(); }

            return Recipient.LoadRecipients(this.txtToFile.Text);
        }
    }
}
