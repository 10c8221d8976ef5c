namespace Core.Components.Settings
{
    using System;
    using System.Collections.Generic;
    using System.Xml.Serialization;

    /// <summary>
    ///     The serializable list
    /// </summary>
    /// <typeparam name="T">
    /// The type to serialize
    /// </typeparam>
    [Serializable]
    [XmlRoot("List")]
    public class SerializableList<T>
    {
        #region Construction

        /// <summary>
        ///     Initializes a new instance of the <see cref="SerializableList{T}" /> class.
        /// </summary>
        public SerializableList()
        {
            // A parameterless constructor is required for XmlSerializer, which fills List through
            // its setter.
            this.List = new List<T>();
        }

        /// <summary>
        ///     Initializes a new instance of the <see cref="SerializableList{T}" /> class.
        /// </summary>
        /// <param name="collection">
        ///     The collection of items.
        /// </param>
        public SerializableList(IEnumerable<T> collection)
        {
            // The items are copied, so later changes to the source collection are not reflected
            // here.
            this.List = new List<T>(collection);
        }
        #endregion

        #region Public Properties

        /// <summary>
        ///     Gets or sets the list of items.
        /// </summary>
        [XmlArray("Items")]
        public List<T> List { get; set; }
        #endregion
    }
}
