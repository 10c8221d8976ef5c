/*
 * Holds the settings of one motion detection window as mutable properties and gives it value
 * equality. Two instances are equal when all twelve properties match, and the hash is built from
 * the same twelve values so that equal instances hash alike. The == and != operators go through
 * the static object.Equals, which handles null on either side before it reaches the typed Equals.
 */
using System;

namespace Services.Components.MotionDetection.Vmd
{
    public class MotionDetectionWindow : IEquatable<MotionDetectionWindow>
    {
        /// <summary>
        /// Leaves the strings null and the numbers zero; callers then set the properties one by
        /// one.
        /// </summary>
        public MotionDetectionWindow()
        {
        }

        public MotionDetectionWindow(
            string id,
            string group,
            string name,
            bool isExclude,
            int objectSize,
            int history,
            int sensitivity,
            int left,
            int right,
            int top,
            int bottom,
            int imageSource)
        {
            Id = id;
            Group = group;
            Name = name;
            IsExclude = isExclude;
            ObjectSize = objectSize;
            History = history;
            Sensitivity = sensitivity;
            Left = left;
            Right = right;
            Top = top;
            Bottom = bottom;
            ImageSource = imageSource;
        }

        public string Id { get; set; }
        public string Group { get; set; }
        public string Name { get; set; }
        public bool IsExclude { get; set; }
        public int ObjectSize { get; set; }
        public int History { get; set; }
        public int Sensitivity { get; set; }
        public int Left { get; set; }
        public int Right { get; set; }
        public int Top { get; set; }
        public int Bottom { get; set; }
        public int ImageSource { get; set; }

        /// <summary>
        /// Requires the exact runtime type, so an instance of a derived class never equals a base
        /// instance, even when every property matches.
        /// </summary>
        public override bool Equals(object obj) =>
            !ReferenceEquals(null, obj) &&
            (ReferenceEquals(this, obj) || (obj.GetType() == typeof(MotionDetectionWindow) && Equals((MotionDetectionWindow)obj)));

        /// <summary>
        /// The strings are compared with the static object.Equals, so two null Ids (or Groups, or
        /// Names) count as equal; all other members are compared by value.
        /// </summary>
        public bool Equals(MotionDetectionWindow other) =>
            !ReferenceEquals(null, other) &&
            (ReferenceEquals(this, other) ||
             (Equals(other.Id, Id) && Equals(other.Group, Group) && Equals(other.Name, Name) &&
               (other.IsExclude.Equals(IsExclude) && other.ObjectSize == ObjectSize && other.History == History &&
               other.Sensitivity == Sensitivity && other.Left == Left && other.Right == Right && other.Top == Top &&
               other.Bottom == Bottom && other.ImageSource == ImageSource)));


        /// <summary>
        /// Must use the same properties as Equals. If a property is added to Equals and not here,
        /// equal windows could land in different hash buckets. Because the properties are settable,
        /// changing one after the window is stored in a dictionary or set will make it unfindable
        /// there.
        /// </summary>
        public override int GetHashCode()
        {
            // Multiplying by 397 overflows for most inputs; unchecked lets it wrap instead of
            // throwing when the project builds with overflow checks.
            unchecked
            {
                // A null string contributes 0, which matches Equals treating two nulls as equal.
                var hashCode = Id != null ? Id.GetHashCode() : 0;
                hashCode = (hashCode * 397) ^ (Group != null ? Group.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (Name != null ? Name.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ IsExclude.GetHashCode();
                hashCode = (hashCode * 397) ^ ObjectSize;
                hashCode = (hashCode * 397) ^ History;
                hashCode = (hashCode * 397) ^ Sensitivity;
                hashCode = (hashCode * 397) ^ Left;
                hashCode = (hashCode * 397) ^ Right;
                hashCode = (hashCode * 397) ^ Top;
                hashCode = (hashCode * 397) ^ Bottom;
                hashCode = (hashCode * 397) ^ ImageSource;
                return hashCode;
            }
        }

        /// <summary>
        /// The static Equals returns true when both sides are null and false when only one is;
        /// otherwise it calls the Equals override on left.
        /// </summary>
        public static bool operator ==(MotionDetectionWindow left, MotionDetectionWindow right) => Equals(left, right);
        public static bool operator !=(MotionDetectionWindow left, MotionDetectionWindow right) => !Equals(left, right);
    }
}
