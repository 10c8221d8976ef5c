namespace Core.Components.Settings.Private
{
    using System;
    using System.IO;
    using System.Text;
    using System.Xml.Serialization;
    using System.Globalization;

    using Telvonex.Core.Contracts;
    using Telvonex.Core.Logging;

    /// <summary>
    ///     Class to save and load serializable settings in type defined xml structure rather than basic types, using inline xml serialization.
    /// </summary>
    internal class SettingsSerializer : ISettingsSerializer
    {
        #region Fields

        private readonly XmlSerializerNamespaces nameSpace;

        #endregion

        #region Construction

        /// <summary>
        ///     Initializes a new instance of the <see cref="SettingsSerializer" /> class.
        /// </summary>
        public SettingsSerializer()
        {
            this.nameSpace = new XmlSerializerNamespaces();
            // An empty prefix mapped to an empty namespace stops XmlSerializer from writing its
            // default xsi and xsd namespace declarations into each stored value.
            this.nameSpace.Add(string.Empty, string.Empty);
        }
        #endregion

        #region Public Methods and Operators

        /// <summary>
        ///     Deserialize a xml string into a type T.
        /// </summary>
        /// <param name="xmlValue">
        /// The XML value.
        /// </param>
        /// <typeparam name="T">
        /// The type to deserialize xml to.
        /// </typeparam>
        /// <returns>
        ///     The settings value. T.
        /// </returns>
        public T Deserialize<T>(string xmlValue)
        {
            // A null input yields default(T), not the caller's default. ReadSetting never passes
            // null.
            if (xmlValue == null)
            {
                return default(T);
            }

            try
            {
           
                using (var reader = new StringReader(xmlValue))
                {
                    var serializer = new XmlSerializer(typeof(T));
                    return (T)serializer.Deserialize(reader);                    
                }
            }
            catch (Exception e)
            {
                // Every failure, including bad XML and type mismatches, is rethrown as
                // InvalidCastException. Callers catch only that type.
                throw new InvalidCastException("Failed to xml deserialize to the type: " + typeof(T) + ", xml: " + xmlValue, e);
            }
        }

        /// <summary>
        /// To handle all types of serializable values we have to use XmlSerializers to write to the user setting xmldoc.
        /// </summary>
        /// <param name="settingsName">
        /// The settings name.
        /// </param>
        /// <param name="value">
        /// The value.
        /// </param>
        /// <typeparam name="T">
        /// The type to serialize
        /// </typeparam>
        /// <returns>
        /// The <see cref="string"/>.
        /// </returns>
        public string Serialize<T>(string settingsName, T value)
        {
            try
            {
                var xmlBuilder = new StringBuilder();

                // User setting are stored in unicode
                using (var textWriter = new StringWriter(xmlBuilder, CultureInfo.InvariantCulture))
                {
                    var serializer = new XmlSerializer(typeof(T));

                    // remove namespaces...
                    serializer.Serialize(textWriter, value, this.nameSpace);
                }

                return xmlBuilder.ToString();
            }
            catch (Exception e)
            {
                // Every failure is rethrown as InvalidCastException. The WriteSetting methods
                // catch only that type.
                throw new InvalidCastException("Failed to xml serialize to type for setting: " + settingsName + ", type: " + typeof(T), e);
            }
        }
        #endregion
    }
}
