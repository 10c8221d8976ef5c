namespace Services.Components.MediaStreaming.Private
{
    using System;

    /// <summary>
    /// Measures a stream's data rate from timestamped chunk sizes given in bytes, while
    /// CurrentDataRate reports kilobits per second. EvaluateAppend both appends and returns a rate,
    /// so calling Append as well for the same chunk would count it twice.
    /// </summary>
    internal interface IDataRateCalculator
    {
        /// <summary>
        /// Gets the current rate in kilobits per second.
        /// </summary>
        double CurrentDataRate { get; }

        /// <summary>
        /// Appends a chunk of data to the internal time line.
        /// </summary>
        /// <param name="timestamp">The data timestamp.</param>
        /// <param name="sizeInBytes">The size of the data in bytes.</param>
        void Append(DateTime timestamp, int sizeInBytes);

        /// <summary>
        /// Appends data to the time line and returns the rate of the current data.
        /// </summary>
        /// <param name="timestamp">The data timestamp.</param>
        /// <param name="sizeInBytes">The size of the data in bytes.</param>
        /// <returns>The rate of the current data.</returns>
        double EvaluateAppend(DateTime timestamp, int sizeInBytes);

        /// <summary>
        /// Resets the internal time line and rate.
        /// </summary>
        void Reset();
    }
}
