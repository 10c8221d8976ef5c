// Stand-in for the media streaming SDK's server-to-player connection
// (Telvonex.MediaStreaming.ServerClientConnection): frames serialized for a player and written to
// its data channel.
namespace Telvonex.MediaStreaming.ServerClientConnection
{
    using System;
    using System.IO;
    using System.Threading;

    using Telvonex.MediaStreaming.DataStreaming;

    /// <summary>
    ///     A link of a chain that bytes are written to.
    /// </summary>
    public interface IByteWriteFilter
    {
        void Start();

        void Stop();

        void Write(byte[] data);
    }

    /// <summary>
    ///     Writes each frame as: format (1 byte, <see cref="MajorFormat" />), flags (1 byte: 1 sync
    ///     point, 2 pre-roll), start time ticks (8 bytes), data length (4 bytes), data; numbers
    ///     little-endian.
    /// </summary>
    public class MediaFrameSerializer : IMediaFrameWriteFilter
    {
        public IByteWriteFilter Output { get; set; }

        public void Start()
        {
            this.Output.Start();
        }

        public void Stop()
        {
            this.Output.Stop();
        }

        public void Write(MediaFrame mediaFrame)
        {
            var data = mediaFrame.GetData();
            using (var stream = new MemoryStream())
            using (var writer = new BinaryWriter(stream))
            {
                writer.Write((byte)mediaFrame.MajorFormat);
                writer.Write((byte)((mediaFrame.IsSyncPoint ? 1 : 0) | (mediaFrame.IsPreroll ? 2 : 0)));
                writer.Write(mediaFrame.StartTime.Ticks);
                writer.Write(data.Length);
                writer.Write(data);
                writer.Flush();
                this.Output.Write(stream.ToArray());
            }
        }
    }

    /// <summary>
    ///     Writes the bytes to a player's data channel and closes it when the chain stops. When the
    ///     player has gone, it tells the receiver-stopped action once and drops what follows.
    /// </summary>
    public class DataChannelWriter : IByteWriteFilter
    {
        private readonly IExtendedDataChannel dataChannel;
        private readonly Action receiverStopped;
        private bool isReceiverStopped;

        public DataChannelWriter(IExtendedDataChannel dataChannel, Action receiverStopped)
        {
            this.dataChannel = dataChannel;
            this.receiverStopped = receiverStopped;
        }

        public void Start()
        {
        }

        public void Stop()
        {
            this.dataChannel.Close();
        }

        public void Write(byte[] data)
        {
            if (this.isReceiverStopped)
            {
                return;
            }

            try
            {
                this.dataChannel.WriteAsync(data, CancellationToken.None).GetAwaiter().GetResult();
            }
            catch (DataStreamingException)
            {
                this.isReceiverStopped = true;
                this.receiverStopped();
            }
        }
    }
}
