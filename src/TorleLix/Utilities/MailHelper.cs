using System.Net;
using System.Net.Mail;
using TorleLix.Common;

namespace TorleLix.Utilities;

/// <summary>
/// Builds the notification mails and sends them by SMTP with GlobalSettings.Settings.MailCredentials.
/// </summary>
public static class MailHelper
{
    public static string buildTable(string rows)
    {
        return "<table border=\"1\" cellspacing=\"0\" cellpadding=\"3\">" + rows + "</table>";
    }

    /// <summary>
    /// Wraps the body in a page; the skin name is set as the body's class.
    /// </summary>
    public static string buildOuterHTML(string body, object skin)
    {
        return "<!DOCTYPE html><html><head><meta charset=\"utf-8\"/></head><body class=\"" + WebUtility.HtmlEncode(skin?.ToString())
               + "\">" + body + "</body></html>";
    }

    /// <summary>
    /// Sends one mail; failures are logged, not thrown. Blocked credentials send nothing.
    /// </summary>
    public static void send(string to, string subject, string body, bool isHtml)
    {
        var creds = GlobalSettings.Settings.MailCredentials;
        if (creds.Blocked || string.IsNullOrEmpty(creds.Host))
            return;
        try
        {
            using var client = new SmtpClient(creds.Host, int.TryParse(creds.Port, out var port) ? port : 25);
            // STARTTLS on the submission port; other ports (25, a local relay) go plain.
            client.EnableSsl = port == 587;
            if (!string.IsNullOrEmpty(creds.User))
                client.Credentials = new NetworkCredential(creds.User, creds.Password);
            var from = string.IsNullOrEmpty(creds.User) || !creds.User.Contains('@') ? "torlelix@localhost" : creds.User;
            using var message = new MailMessage(new MailAddress(from, creds.UserTitle), new MailAddress(to))
            {
                Subject = subject,
                Body = body,
                IsBodyHtml = isHtml
            };
            client.Send(message);
        }
        catch (Exception ex)
        {
            Log.GeneralLog.writeLog("Sending mail to " + to + " failed", LogWeight.Warn, LogSource.Core, ex);
        }
    }
}
