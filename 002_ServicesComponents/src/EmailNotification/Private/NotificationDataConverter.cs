/*
 * Translates email notification settings between the public configuration object and the
 * SmtpExtended recipient and SmtpTestData types. Each method is a stateless, field-by-field copy.
 * Each one returns null when given null instead of throwing, so callers must check the result. The
 * class is internal, so only code in this assembly can use it.
 */
using Telvonex.Vapix.ActionRules.Recipients;
using Telvonex.Vapix.SmtpTest;

namespace Services.Components.EmailNotification.Private
{
    internal static class NotificationDataConverter
    {
        /// <summary>
        /// Builds the recipient from a configuration. The arguments are positional and mostly
        /// strings, so their order here must match the SmtpExtended constructor, because a mismatch
        /// would still compile. GetConfigurationData reads UserName back from LogOn and PopUserName
        /// from PopLogOn.
        /// </summary>
        public static SmtpExtended GetRecipientData(EmailNotificationConfiguration configuration)
        {
            if (configuration == null)
            {
                return null;
            }

            return new SmtpExtended(configuration.From,
                                    configuration.Password,
                                    configuration.To,
                                    configuration.Subject,
                                    configuration.Message,
                                    configuration.UserName,
                                    configuration.PopUserName,
                                    configuration.Port,
                                    configuration.Host,
                                    configuration.PopPassword,
                                    configuration.PopPort,
                                    configuration.PopHost,
                                    configuration.Encryption,
                                    configuration.ValidateServerCertificate);
        }

        /// <summary>
        /// This is the reverse mapping. Renamed properties map EmailFrom to From, EmailTo to To,
        /// LogOn to UserName and PopLogOn to PopUserName, and the rest keep their names. The
        /// arguments follow the EmailNotificationConfiguration constructor order, where Port and
        /// Host come after PopUserName and the POP password comes before PopPort and PopHost.
        /// </summary>
        public static EmailNotificationConfiguration GetConfigurationData(SmtpExtended recipient)
        {
            if (recipient == null)
            {
                return null;
            }

            return new EmailNotificationConfiguration(recipient.EmailFrom,
                                                      recipient.Password,
                                                      recipient.EmailTo,
                                                      recipient.Subject,
                                                      recipient.Message,
                                                      recipient.LogOn,
                                                      recipient.PopLogOn,
                                                      recipient.Port,
                                                      recipient.Host,
                                                      recipient.PopPassword,
                                                      recipient.PopPort,
                                                      recipient.PopHost,
                                                      recipient.Encryption,
                                                      recipient.ValidateServerCertificate);
        }

        /// <summary>
        /// Builds SMTP test data from the same fourteen values, passed in the same order as
        /// GetRecipientData passes them to SmtpExtended. A null configuration gives null test data.
        /// </summary>
        public static SmtpTestData GetConfigurationSmtpTestData(EmailNotificationConfiguration configuration)
        {
            if (configuration == null)
            {
                return null;
            }

            return new SmtpTestData(configuration.From,
                                    configuration.Password,
                                    configuration.To,
                                    configuration.Subject,
                                    configuration.Message,
                                    configuration.UserName,
                                    configuration.PopUserName,
                                    configuration.Port,
                                    configuration.Host,
                                    configuration.PopPassword,
                                    configuration.PopPort,
                                    configuration.PopHost,
                                    configuration.Encryption,
                                    configuration.ValidateServerCertificate);
        }
    }
}
