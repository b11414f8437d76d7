/*
 * Sends the program's log file as an email attachment through an SmtpClient built with default
 * settings. Sender and Recipient are optional and are set before SendMail, while the subject
 * defaults to a translated text set in the constructor.
 */
using System.Net.Mail;
using Lorlelio.SmartGraph3.Helper;
using Lorlelio.Tools.Translator;
using Lorlelio.SmartGraph3.AppConfig.Model;
using Lorlelio.SmartGraph3.BusinessLayer.AppGui.Settings.Model;

namespace Lorlelio.SmartGraph3.Helper
{
    internal class MySendEmail
    {
        private readonly IAppSettings m_app_settings;
        private IProgramSettings ProgramSettings { get { return m_app_settings.ProgramSettings; } }

        public MySendEmail(IAppSettings app_settings)
        {
          m_app_settings = app_settings;
            Subject = TransLator.TransLate("SEND_EMAIL_SUBJECT_ERROR_LOGFILE", "<SmartGraph3 Error>");
        }

        public string Sender { get; set; }
        public string Recipient { get; set; }
        public string Subject { get; set; }

        public bool SendMail()
        {
            MailMessage message = new MailMessage();
            if (!string.IsNullOrEmpty(Sender))
            {
                message.From = new MailAddress(Sender);
            }
            if (!string.IsNullOrEmpty(Recipient))
            {
                message.To.Add(new MailAddress(Recipient));
            }
            message.Subject = Subject;
            message.Body = "Test Body";

            // Attaches the log file named in the program settings; disposing the message in the
            // finally block also releases the attachment.
            message.Attachments.Add(new Attachment(ProgramSettings.LogFileName));
            try
            {
                // Exceptions from Send pass out to the caller after the message is disposed, so
                // the method only ever returns true.
                using (SmtpClient client = new SmtpClient())
                {
                    client.Send(message);
                }
            }
            finally
            {
                message.Dispose();
            }
            return true;

        }
    }
}
