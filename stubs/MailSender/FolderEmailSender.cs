// Stand-in for the mail server (SMTP) that sends the program's e-mails: no mail leaves this
// machine; each message is written as a text file to the folder the program gives it.
using System;
using System.IO;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Identity;

namespace MailSender
{
    public class FolderEmailSender<TUser> : IEmailSender<TUser> where TUser : class
    {
        public FolderEmailSender(string folder)
        {
            Folder = folder;
        }

        public string Folder { get; }

        public Task SendConfirmationLinkAsync(TUser user, string email, string confirmationLink)
        {
            return Write(email, "Activate your account", confirmationLink);
        }

        public Task SendPasswordResetLinkAsync(TUser user, string email, string resetLink)
        {
            return Write(email, "Reset your password", resetLink);
        }

        public Task SendPasswordResetCodeAsync(TUser user, string email, string resetCode)
        {
            return Write(email, "Your password reset code", resetCode);
        }

        private async Task Write(string to, string subject, string body)
        {
            Directory.CreateDirectory(Folder);
            var path = Path.Combine(Folder, DateTime.UtcNow.ToString("yyyyMMddHHmmssfff") + "-" + Guid.NewGuid().ToString("N") + ".eml");
            await File.WriteAllTextAsync(path, "To: " + to + "\r\nSubject: " + subject + "\r\n\r\n" + body + "\r\n");
        }
    }
}
