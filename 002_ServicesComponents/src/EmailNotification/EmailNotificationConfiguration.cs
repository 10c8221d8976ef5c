/*
 * Immutable holder for email notification settings: sender, recipient, subject and message text,
 * SMTP host, port and credentials, POP host, port and credentials, an encryption setting and a
 * certificate-validation flag. The values are fixed when the object is built, and the internal
 * converter maps them to and from the recipient and SMTP test types.
 */
using System;

namespace Services.Components.EmailNotification
{
    public class EmailNotificationConfiguration
    {
        /// <summary>
        /// Stores each argument unchanged with no checks, so null strings or zero ports pass
        /// straight through. The fourteen parameters are positional and mostly strings, so a
        /// swapped pair still compiles, and callers must keep this exact order.
        /// </summary>
        public EmailNotificationConfiguration(String from, String password, String to, String subject, String message, String userName,
            String popUserName, Int32 port, String host,
            String popPassword, Int32 popPort, String popHost, String encryption, Boolean validateServerCertificate)
        {
            From = from;
            Password = password;
            To = to;
            Subject = subject;
            Message = message;
            UserName = userName;
            PopUserName = popUserName;
            Port = port;
            Host = host;
            PopPassword = popPassword;
            PopPort = popPort;
            PopHost = popHost;
            Encryption = encryption;
            ValidateServerCertificate = validateServerCertificate;
        }

        public string From { get; private set; }
        public string Password { get; private set; }
        public string To { get; private set; }
        public string Subject { get; private set; }
        public string Message { get; private set; }
        public string UserName { get; private set; }
        public string PopUserName { get; private set; }
        public Int32 Port { get; private set; }
        public string Host { get; private set; }
        public string PopPassword { get; private set; }
        public Int32 PopPort { get; private set; }
        public string PopHost { get; private set; }
        public string Encryption { get; private set; }
        public Boolean ValidateServerCertificate { get; private set; }
    }
}
