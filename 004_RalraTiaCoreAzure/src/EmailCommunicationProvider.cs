/*
 * Sends email through Azure Communication Services using a client built once from a connection
 * string. SendEmail first validates the Email, then builds content from the subject and whichever
 * bodies are set. It maps the To, Cc and Bcc string lists to address lists and sends
 * synchronously, waiting for the operation to complete. Validation problems throw before any
 * request is made, while service request failures are only logged.
 */
using Azure.Communication.Email;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Linq;

namespace RalraTia.Core.Azure
{
    public class EmailCommunicationProvider
    {
        private ILogger _logger;
        /// <summary>
        /// Created once in the constructor and reused for every send.
        /// </summary>
        private EmailClient _emailClient { get; }
        public EmailCommunicationProvider(ILogger logger, string emailProviderConnectionString)
        {
            _logger = logger;
            _emailClient = new EmailClient(emailProviderConnectionString);
        }

        public void SendEmail(Email email)
        {
            // Runs before anything is built, so a missing recipient, subject, sender or body
            // throws a plain Exception and no request is sent.
            ValidateRequiredProperties(email);

            EmailContent emailContent = new EmailContent(email.Subject);
            if (email.BodyPlainText != null)
                emailContent.PlainText = email.BodyPlainText;
            if (email.BodyHtml != null)
                emailContent.Html = email.BodyHtml;

            EmailRecipients emailRecipients = new EmailRecipients(
                email.MapListToEmailAddress(email.ToRecipients),
                email.MapListToEmailAddress(email.CcRecipients),
                email.MapListToEmailAddress(email.BccRecipients));

            EmailMessage message = new EmailMessage(
                email.FromEmail,
                emailRecipients,
                emailContent);

            try
            {
                // WaitUntil.Completed blocks until the service reports a final result, so
                // Value.Status is ready for the log line that follows.
                EmailSendOperation emailSendOperation = _emailClient.Send(global::Azure.WaitUntil.Completed, message);
                _logger.LogInformation($"Email Sent for Subject: {email.Subject}, Status: {emailSendOperation.Value.Status}, OperationId: {emailSendOperation.Id}");
            }
            catch (global::Azure.RequestFailedException ex)
            {
                // The RequestFailedException is logged and not rethrown, so the caller returns
                // normally. Any other exception type still propagates.
                _logger.LogError($"Email send operation failed with error code: {ex.ErrorCode}, message: {ex.Message}");
            }
        }

        //Assert required fields exist in email
        private void ValidateRequiredProperties(Email email)
        {
            // A null list and an empty list are both rejected. The addresses inside the list are
            // not checked here.
            if (email.ToRecipients == null || (email.ToRecipients != null && !email.ToRecipients.Any()))
            {
                throw new Exception("Azure Email Communication Error. At least one ToRecipient is required.");
            }

            if (string.IsNullOrEmpty(email.Subject))
                throw new Exception("Azure Email Communication Error. Subject is required.");

            if (string.IsNullOrEmpty(email.FromEmail))
                throw new Exception("Azure Email Communication Error. From Email address is required.");

            // Only one body is required. For example, an empty plain-text body with non-empty HTML
            // passes.
            if (string.IsNullOrEmpty(email.BodyPlainText) && string.IsNullOrEmpty(email.BodyHtml))
                throw new Exception("Azure Email Communication Error. No email body specified (BodyPlainText or BodyHtml).");
        }

        public class Email
        {
            public List<string> ToRecipients { get; set; }
            public List<string> CcRecipients { get; set; }
            public List<string> BccRecipients { get; set; }
            public string FromEmail { get; set; }
            public string Subject { get; set; }
            public string BodyHtml { get; set; }
            public string BodyPlainText { get; set; }

            /// <summary>
            /// A null list yields an empty list, which makes Cc and Bcc optional. Each string is
            /// wrapped unchanged.
            /// </summary>
            public List<EmailAddress> MapListToEmailAddress(List<string> stringList)
            {
                var list = new List<EmailAddress>();
                if (stringList != null)
                {
                    foreach (string email in stringList)
                    {
                        list.Add(new EmailAddress(email));
                    }
                }
                return list;
            }
        }
    }
}
