/*
 * Holds a save-password flag and the password text, XML-serialized under a PasswordProperties
 * root. Password starts as an empty string rather than null.
 */
using System;
using System.Xml.Serialization;

namespace Services.Components.Password
{
    [Serializable, XmlRoot("PasswordProperties")]
    public class PasswordSerializable
    {
        public PasswordSerializable()
        {
            Password = string.Empty;
        }

        [XmlElement("SavePassword")]
        public bool SavePassword { get; set; }

        [XmlElement("Password")]
        public string Password { get; set; }
    }
}
