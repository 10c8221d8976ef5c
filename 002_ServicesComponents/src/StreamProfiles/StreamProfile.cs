/*
 * Immutable description of a stream profile: name, id, description, frame rate, resolution,
 * encoding and extra parameters. The With methods return new copies that pass the same
 * AdditionalParameters collection along, so changing that collection affects every copy sharing
 * it.
 */
using System;
using System.Collections.Specialized;
using Telvonex.Core.Contracts;

namespace Services.Components.StreamProfiles
{
    public class StreamProfile
    {
        /// <summary>
        /// A profile given this value is sent as fps=0 by the request builder.
        /// </summary>
        public const int MaxFrameRate = 0;

        public StreamProfile(String name, String id, String description, Int32 frameRate, Resolution videoResolution, String videoEncoding, NameValueCollection additionalParameters)
        {
            // Name, description and resolution are checked here, and again on each With copy; id,
            // encoding and additional parameters may be null.
            Parameter.RequiresNotNull(name);
            Parameter.RequiresNotNull(description);
            Parameter.RequiresNotNull(videoResolution);

            Name = name;
            Id = id;
            Description = description;
            FrameRate = frameRate;
            VideoResolution = videoResolution;
            VideoEncoding = videoEncoding;
            AdditionalParameters = additionalParameters;
        }

        public String Name { get; private set; }

        public String Id { get; private set; }

        public String Description { get; private set; }

        public Int32 FrameRate { get; private set; }

        public Resolution VideoResolution { get; private set; }

        public String VideoEncoding { get; private set; }

        public NameValueCollection AdditionalParameters { get; private set; }

        public StreamProfile WithNameAndDescription(String name, String description)
        {
            return new StreamProfile(name, Id, description, FrameRate, VideoResolution, VideoEncoding, AdditionalParameters);
        }

        public StreamProfile WithResolution(Resolution resolution)
        {
            return new StreamProfile(Name, Id, Description, FrameRate, resolution, VideoEncoding, AdditionalParameters);
        }

        /// <summary>
        /// Replaces resolution and frame rate together, keeping every other field.
        /// </summary>
        public StreamProfile WithQuality(Resolution resolution, Int32 frameRate)
        {
            return new StreamProfile(Name, Id, Description, frameRate, resolution, VideoEncoding, AdditionalParameters);
        }
    }
}
