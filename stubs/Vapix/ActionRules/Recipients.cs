// Stand-in for the camera API's action recipients (Telvonex.Vapix.ActionRules.Recipients): where an
// action sends its output.
namespace Telvonex.Vapix.ActionRules.Recipients
{
    /// <summary>
    ///     Where an action sends its output.
    /// </summary>
    public abstract class Recipient
    {
    }

    /// <summary>
    ///     An e-mail recipient with its SMTP (and POP before SMTP) account.
    /// </summary>
    public class SmtpExtended : Recipient
    {
        public SmtpExtended(string emailFrom, string password, string emailTo, string subject, string message, string logOn, string popLogOn, int port, string host, string popPassword, int popPort, string popHost, string encryption, bool validateServerCertificate)
        {
            this.EmailFrom = emailFrom;
            this.Password = password;
            this.EmailTo = emailTo;
            this.Subject = subject;
            this.Message = message;
            this.LogOn = logOn;
            this.PopLogOn = popLogOn;
            this.Port = port;
            this.Host = host;
            this.PopPassword = popPassword;
            this.PopPort = popPort;
            this.PopHost = popHost;
            this.Encryption = encryption;
            this.ValidateServerCertificate = validateServerCertificate;
        }

        public string EmailFrom { get; private set; }

        public string Password { get; private set; }

        public string EmailTo { get; private set; }

        public string Subject { get; private set; }

        public string Message { get; private set; }

        public string LogOn { get; private set; }

        public string PopLogOn { get; private set; }

        public int Port { get; private set; }

        public string Host { get; private set; }

        public string PopPassword { get; private set; }

        public int PopPort { get; private set; }

        public string PopHost { get; private set; }

        public string Encryption { get; private set; }

        public bool ValidateServerCertificate { get; private set; }
    }
}
