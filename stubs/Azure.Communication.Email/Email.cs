// Stand-in for the Azure.Communication.Email package (not served by any registry here).
// The email service can't be reached from here: Send delivers each message as a file in the
// folder that the connection string's endpoint names (an http(s) endpoint: a folder named after
// its host under the temp folder).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Azure;

namespace Azure.Communication.Email
{
    public class EmailClient
    {
        private readonly string _folder;

        public EmailClient(string connectionString)
        {
            var endpoint = connectionString.Split(';')
                .Select(p => p.Split('=', 2))
                .FirstOrDefault(p => p.Length == 2 && p[0].Trim().Equals("endpoint", StringComparison.OrdinalIgnoreCase))?[1].Trim()
                ?? throw new ArgumentException("The connection string has no endpoint.", nameof(connectionString));
            var uri = new Uri(endpoint, UriKind.RelativeOrAbsolute);
            _folder = uri.IsAbsoluteUri && !uri.IsFile ? Path.Combine(Path.GetTempPath(), uri.Host) : uri.IsAbsoluteUri ? uri.LocalPath : endpoint;
        }

        /// <summary>
        /// The wait argument is ignored here. The file is written before Send returns, and the
        /// operation is always Succeeded. The real client sends through the email service, and with
        /// WaitUntil.Started it can return while the send is still running.
        /// </summary>
        public EmailSendOperation Send(WaitUntil wait, EmailMessage message)
        {
            Directory.CreateDirectory(_folder);
            var id = Guid.NewGuid().ToString();
            var text = new StringBuilder()
                .AppendLine($"From: {message.SenderAddress}")
                .AppendLine($"To: {string.Join(", ", message.Recipients.To.Select(a => a.Address))}")
                .AppendLine($"Cc: {string.Join(", ", message.Recipients.CC.Select(a => a.Address))}")
                .AppendLine($"Bcc: {string.Join(", ", message.Recipients.BCC.Select(a => a.Address))}")
                .AppendLine($"Subject: {message.Content.Subject}")
                .AppendLine()
                .AppendLine(message.Content.PlainText)
                .AppendLine(message.Content.Html);
            File.WriteAllText(Path.Combine(_folder, id + ".eml"), text.ToString());
            return new EmailSendOperation(id, new EmailSendResult(EmailSendStatus.Succeeded));
        }
    }

    public class EmailSendOperation
    {
        public EmailSendOperation(string id, EmailSendResult value) { Id = id; Value = value; }
        public string Id { get; }
        public EmailSendResult Value { get; }
    }

    public class EmailSendResult
    {
        public EmailSendResult(EmailSendStatus status) { Status = status; }
        public EmailSendStatus Status { get; }
    }

    /// <summary>
    /// This stub has only Succeeded, while the real send status can also report a send that is not
    /// started, running, failed or canceled.
    /// </summary>
    public enum EmailSendStatus { Succeeded }

    public class EmailContent
    {
        public EmailContent(string subject) { Subject = subject; }
        public string Subject { get; }
        public string PlainText { get; set; }
        public string Html { get; set; }
    }

    public class EmailAddress
    {
        public EmailAddress(string address) { Address = address; }
        public string Address { get; }
    }

    public class EmailRecipients
    {
        public EmailRecipients(IEnumerable<EmailAddress> to, IEnumerable<EmailAddress> cc = null, IEnumerable<EmailAddress> bcc = null)
        {
            To = to?.ToList() ?? new List<EmailAddress>();
            CC = cc?.ToList() ?? new List<EmailAddress>();
            BCC = bcc?.ToList() ?? new List<EmailAddress>();
        }
        public IList<EmailAddress> To { get; }
        public IList<EmailAddress> CC { get; }
        public IList<EmailAddress> BCC { get; }
    }

    public class EmailMessage
    {
        public EmailMessage(string senderAddress, EmailRecipients recipients, EmailContent content)
        {
            SenderAddress = senderAddress;
            Recipients = recipients;
            Content = content;
        }
        public string SenderAddress { get; }
        public EmailRecipients Recipients { get; }
        public EmailContent Content { get; }
    }
}
