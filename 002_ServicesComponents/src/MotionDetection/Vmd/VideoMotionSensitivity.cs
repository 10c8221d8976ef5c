/*
 * Holds one immutable set of motion detection parameters: object size, history, sensitivity and a
 * sensitivity name. Two instances count as equal when their three numeric parameters match,
 * whatever their names.
 */
namespace Services.Components.MotionDetection.Vmd
{
    using System;

    /// <summary>
    /// Defines a video motion sensitivity.
    /// </summary>
    public class VideoMotionSensitivity : IEquatable<VideoMotionSensitivity>
    {
        public VideoMotionSensitivity(int objectSize, int history, int sensitivity, MotionDetectionSensitivity name)
        {
            this.ObjectSize = objectSize;
            this.History = history;
            this.Sensitivity = sensitivity;
            this.Name = name;
        }

        /// <summary>
        /// Gets the object size. 
        /// </summary>
        public int ObjectSize
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the history.
        /// </summary>
        public int History
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the sensitivity.
        /// </summary>
        public int Sensitivity
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the name.
        /// </summary>
        public MotionDetectionSensitivity Name
        {
            get;
            private set;
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj))
            {
                return false;
            }

            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            // The exact type must match, so an instance of a derived type never equals a base
            // instance here.
            if (obj.GetType() != typeof(VideoMotionSensitivity))
            {
                return false;
            }

            return this.Equals((VideoMotionSensitivity)obj);
        }

        public bool Equals(VideoMotionSensitivity other)
        {
            if (ReferenceEquals(null, other))
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            // Name is left out on purpose, so a custom set whose numbers match a predefined level
            // still compares equal to it.
            return other.ObjectSize == this.ObjectSize && other.History == this.History && other.Sensitivity == this.Sensitivity;
        }

        public override int GetHashCode()
        {
            // Overflow in the multiplications wraps around instead of throwing.
            unchecked
            {
                // The hash mixes the same three fields that Equals compares, so equal instances
                // get equal hashes; for example, 2, 3 and 4 give (2*397)^3 = 793, then (793*397)^4
                // = 314817.
                var result = this.ObjectSize;
                result = (result * 397) ^ this.History;
                result = (result * 397) ^ this.Sensitivity;
                return result;
            }
        }
    }
}
