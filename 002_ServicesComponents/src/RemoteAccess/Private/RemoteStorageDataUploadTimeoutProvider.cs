namespace Services.Components.RemoteAccess.Private
{
    using System;

    /// <summary>
    ///     How long saving to the cloud storage may take, all retries together.
    /// </summary>
    internal interface IRemoteStorageDataUploadTimeoutProvider
    {
        TimeSpan Timeout { get; }
    }

    internal class RemoteStorageDataUploadTimeoutProvider : IRemoteStorageDataUploadTimeoutProvider
    {
        public TimeSpan Timeout
        {
            get { return TimeSpan.FromSeconds(30); }
        }
    }
}
