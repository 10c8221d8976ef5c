namespace Services.Components.RemoteAccess.Acap.Private.Net
{
    using System;
    using System.IO;
    using System.Net;
    using System.Threading;
    using System.Threading.Tasks;

    /// <summary>
    ///     A stream whose reads and writes can be abandoned on cancellation.
    /// </summary>
    internal interface IStreamWrapper : IDisposable
    {
        Task<int> ReadAsync(byte[] buffer, int offset, int length, CancellationToken ct);

        Task WriteAsync(byte[] buffer, int offset, int length, CancellationToken ct);

        Stream GetInnerStream();

        void Close();

        Task CopyToAsync(IStreamWrapper destination, int bufferSize, CancellationToken ct);
    }

    /// <summary>
    ///     A TCP connection to the camera.
    /// </summary>
    internal interface ITcpClientWrapper : IDisposable
    {
        Task ConnectAsync(IPAddress address, int port, CancellationToken ct);

        IStreamWrapper GetStream();
    }

    /// <summary>
    ///     The kinds of request of the add-on's setup.
    /// </summary>
    internal enum AcapRequestType
    {
        Salt,
        Address,
        Signature,
        SetDeviceCredentials,
        Backup
    }

    /// <summary>
    ///     The add-on's answer to a request.
    /// </summary>
    internal enum ResponseCode
    {
        Success,
        Error
    }

    /// <summary>
    ///     A request to the add-on.
    /// </summary>
    internal interface ISetupRequest
    {
        AcapRequestType RequestType { get; }

        string Message { get; }
    }

    /// <summary>
    ///     Writes requests to the add-on: a 4-byte big-endian length, then the UTF-8 text "Type Message".
    /// </summary>
    internal interface IMessageWriter
    {
        Task WriteAsync(ISetupRequest request, IStreamWrapper stream, CancellationToken ct);
    }

    /// <summary>
    ///     Reads the add-on's answers: a code byte (0 success), a 4-byte big-endian length, then the payload.
    /// </summary>
    internal interface IMessageReader
    {
        Task<SetupResponse> ReadAsync(IStreamWrapper stream, CancellationToken ct);
    }

    /// <summary>
    ///     Tells the add-on the address of the cloud.
    /// </summary>
    internal interface IAddressConfigurationService
    {
        Task ConfigureAsync(IStreamWrapper stream, CancellationToken ct);
    }
}
