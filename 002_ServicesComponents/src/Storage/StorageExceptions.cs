namespace Services.Components.Storage
{
    using System;

    /// <summary>
    /// A storage of a camera could not be read or set.
    /// </summary>
    [Serializable]
    public class StorageConfigurationException : Exception
    {
        public StorageConfigurationException(string message, Exception innerException = null)
            : base(message, innerException)
        {
        }
    }

    /// <summary>
    /// A disk or share could not be prepared for recording.
    /// </summary>
    [Serializable]
    public class PrepareStorageException : Exception
    {
        public PrepareStorageException(string message, Exception innerException = null)
            : base(message, innerException)
        {
        }
    }
}
