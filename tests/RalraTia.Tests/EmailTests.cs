/*
 * Tests EmailCommunicationProvider.SendEmail with a connection string whose endpoint is a local
 * temp folder. A valid message must arrive as exactly one file in that folder, containing its
 * headers and body. A message with a required field missing must throw an exception whose message
 * is a fixed prefix followed by the field's error.
 */
using System;
using System.Collections.Generic;
using System.IO;
using RalraTia.Core.Azure;
using RalraTia.Logging;
using Xunit;
using Email = RalraTia.Core.Azure.EmailCommunicationProvider.Email;

namespace RalraTia.Tests
{
    public class EmailTests
    {
        /// <summary>
        /// Set once for the whole class and shared by every test in it. The delivery test expects
        /// exactly one file inside it.
        /// </summary>
        static readonly string Folder = Path.Combine(Path.GetTempPath(), Storage.UniqueName("mail"));

        static EmailCommunicationProvider Provider() =>
            new EmailCommunicationProvider(MyLoggerFactory.CreateLogger("email"), "endpoint=" + Folder + ";accesskey=unused");

        /// <summary>
        /// Fills every field the Theory below clears, one field per case.
        /// </summary>
        static Email Valid() => new Email
        {
            ToRecipients = new List<string> { "to@example.com" },
            CcRecipients = new List<string> { "cc@example.com" },
            FromEmail = "from@example.com",
            Subject = "Run finished",
            BodyPlainText = "All done",
        };

        [Fact]
        public void SendEmailDeliversSubjectRecipientsAndBody()
        {
            Provider().SendEmail(Valid());

            var text = File.ReadAllText(Assert.Single(Directory.GetFiles(Folder)));
            Assert.Contains("From: from@example.com", text);
            Assert.Contains("To: to@example.com", text);
            Assert.Contains("Cc: cc@example.com", text);
            Assert.Contains("Subject: Run finished", text);
            Assert.Contains("All done", text);
        }

        [Theory]
        [InlineData("to", "At least one ToRecipient is required.")]
        [InlineData("subject", "Subject is required.")]
        [InlineData("from", "From Email address is required.")]
        [InlineData("body", "No email body specified (BodyPlainText or BodyHtml).")]
        public void SendEmailRefusesAMessageWithoutARequiredField(string missing, string error)
        {
            var email = Valid();
            switch (missing)
            {
                // Each case clears its field in a different way (an empty list, an empty string,
                // or null), and each must be refused.
                case "to": email.ToRecipients = new List<string>(); break;
                case "subject": email.Subject = ""; break;
                case "from": email.FromEmail = null; break;
                case "body": email.BodyPlainText = null; break;
            }
            var ex = Assert.Throws<Exception>(() => Provider().SendEmail(email));
            // Every validation error carries the same Azure Email Communication Error prefix in
            // front of the field's message.
            Assert.Equal("Azure Email Communication Error. " + error, ex.Message);
        }
    }
}
