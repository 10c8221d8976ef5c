namespace Services.Components.StreamingSessions
{
    /// <summary>
    /// The current data rate of a live stream.
    /// </summary>
    public class DataRate
    {
        public DataRate(double bytesPerSecond)
        {
            this.BytesPerSecond = bytesPerSecond;
        }

        public double BytesPerSecond { get; private set; }
    }
}
