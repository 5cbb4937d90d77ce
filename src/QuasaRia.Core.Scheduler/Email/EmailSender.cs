/*
 * Builds MIME messages and sends them over an SMTP client that arrives already connected and
 * authenticated. SendAsHtml and SendAsText differ only in whether the body goes into the builder's
 * HTML part or its plain-text part. Both hand off to Send, which fills in the sender, recipients
 * and attachments and then sends synchronously. The same client and from address serve every
 * message, and this class never connects, authenticates or disconnects the client.
 */
using MailKit.Net.Smtp;
using Microsoft.Extensions.Logging;
using MimeKit;
using System.Collections.Generic;

namespace QuasaRia.Core.Scheduler.Email
{
    public class EmailSender
    {
        private readonly SmtpClient smtpClient;
        private readonly MailboxAddress fromAddress;
        private readonly ILogger<EmailSender> logger;

        /// <summary>
        /// Internal, so instances are made through the factory, which passes in a client it has
        /// already connected and authenticated.
        /// </summary>
        internal EmailSender(SmtpClient smtpClient, MailboxAddress fromAddress, ILogger<EmailSender> logger)
        {
            this.smtpClient = smtpClient;
            this.fromAddress = fromAddress;
            this.logger = logger;
        }

        public void SendAsHtml(IEnumerable<MailboxAddress> toAddresses, IEnumerable<MailboxAddress> ccAddresses, string subject, string body, IEnumerable<MimePart> attachments)
        {
            BodyBuilder bodyBuilder = new BodyBuilder
            {
                HtmlBody = body
            };

            Send(toAddresses, ccAddresses, subject, bodyBuilder, attachments);
        }

        public void SendAsText(IEnumerable<MailboxAddress> toAddresses, IEnumerable<MailboxAddress> ccAddresses, string subject, string body, IEnumerable<MimePart> attachments)
        {
            BodyBuilder bodyBuilder = new BodyBuilder
            {
                TextBody = body
            };

            Send(toAddresses, ccAddresses, subject, bodyBuilder, attachments);
        }

        private void Send(IEnumerable<MailboxAddress> toAddresses, IEnumerable<MailboxAddress> ccAddresses, string subject, BodyBuilder bodyBuilder, IEnumerable<MimePart> attachments)
        {
            MimeMessage emailMessage = new MimeMessage
            {
                Subject = subject,
            };

            emailMessage.From.Add(fromAddress);
            emailMessage.Sender = fromAddress;

            // Each sequence is enumerated once. A null sequence throws before anything is sent,
            // while an empty one adds no addresses.
            foreach (MailboxAddress toAddress in toAddresses)
            {
                emailMessage.To.Add(toAddress);
            }

            foreach (MailboxAddress ccAddress in ccAddresses)
            {
                emailMessage.Cc.Add(ccAddress);
            }

            // Attachments must be added to the builder before ToMessageBody, which fixes the
            // body's MIME structure; anything added after that call would not be in the message.
            foreach (MimePart attachment in attachments)
            {
                bodyBuilder.Attachments.Add(attachment);
            }

            emailMessage.Body = bodyBuilder.ToMessageBody();

            logger.LogInformation($"Sending email with subject '{subject}'.");
            smtpClient.Send(emailMessage);
        }
    }
}
