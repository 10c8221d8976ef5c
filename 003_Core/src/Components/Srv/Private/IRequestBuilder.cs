namespace Core.Components.Srv.Private
{
    /// <summary>
    ///     Builds DNS requests.
    /// </summary>
    internal interface IRequestBuilder
    {
        /// <summary>Builds the SRV request for the video service of the host.</summary>
        Request GetSrvRequest(string hostName);
    }
}
