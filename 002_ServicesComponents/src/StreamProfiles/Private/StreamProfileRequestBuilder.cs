/*
 * Turns a StreamProfile into the name/value pairs of an add or update request, and supplies the
 * parameter names to ask for when listing profiles. Add keys use the fixed group S, while update
 * keys are built from the profile's Id. Both requests share one composed Parameters value.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Text;

namespace Services.Components.StreamProfiles.Private
{
    internal class StreamProfileRequestBuilder : IStreamProfileRequestBuilder
    {
        private const string AppearanceResolutionParameter = "Image.*.Appearance.Resolution";

        public NameValueCollection MakeAddStreamProfileRequest(StreamProfile profile)
        {
            string parameters = StreamProfileParametersValueComposer(profile);

            return new NameValueCollection { { "StreamProfile.S.Name", profile.Name },
                { "StreamProfile.S.Description", profile.Description },
                { "StreamProfile.S.Parameters", parameters } };
        }

        public IList<String> MakeListStreamProfileParametersRequest()
        {
            // Returned as an array, so the list has a fixed size and Add or Remove on it throws
            // NotSupportedException.
            return new[] { "StreamProfile", "ImageSource.I0.Sensor.AspectRatio", AppearanceResolutionParameter };
        }

        public NameValueCollection MakeUpdateStreamProfileRequest(StreamProfile profile)
        {
            string parameters = StreamProfileParametersValueComposer(profile);

            // Example: Id "P2" gives "StreamProfile.P2.Name"; a null Id appends nothing and gives
            // "StreamProfile..Name".
            String nameParameter = ParameterComposer("StreamProfile", profile.Id, "Name");
            String descriptionParameter = ParameterComposer("StreamProfile", profile.Id, "Description");
            String parametersParameter = ParameterComposer("StreamProfile", profile.Id, "Parameters");

            return new NameValueCollection { { nameParameter, profile.Name },
                { descriptionParameter, profile.Description },
                { parametersParameter, parameters } };
        }

        /// <summary>
        /// Builds a query-style string in the fixed order videocodec, resolution, fps, then any
        /// additional pairs, with values written as given. Example: encoding h264 and 30 fps give
        /// "videocodec=h264&amp;resolution=...&amp;fps=30", where the resolution part is the string
        /// form of the Resolution object.
        /// </summary>
        private static string StreamProfileParametersValueComposer(StreamProfile profile)
        {
            var parameterStringBuilder = new StringBuilder();
            parameterStringBuilder.Append("videocodec=");
            parameterStringBuilder.Append(profile.VideoEncoding);
            parameterStringBuilder.Append("&");
            parameterStringBuilder.Append("resolution=");
            parameterStringBuilder.Append(profile.VideoResolution);
            parameterStringBuilder.Append("&");
            parameterStringBuilder.Append("fps=");
            parameterStringBuilder.Append(profile.FrameRate);

            // A null collection adds nothing; for a key holding several values, the
            // NameValueCollection indexer returns them joined by commas.
            if (profile.AdditionalParameters != null)
            {
                foreach (var param in profile.AdditionalParameters.Keys)
                {
                    parameterStringBuilder.Append("&");
                    parameterStringBuilder.Append(((string)param) + "=");
                    parameterStringBuilder.Append(profile.AdditionalParameters[(string)param]);
                }
            }

            return parameterStringBuilder.ToString();
        }

        private static string ParameterComposer(string parentGroup, string group, string parameter)
        {
            var parameterStringBuilder = new StringBuilder();
            parameterStringBuilder.Append(parentGroup);
            parameterStringBuilder.Append(".");
            parameterStringBuilder.Append(group);
            parameterStringBuilder.Append(".");
            parameterStringBuilder.Append(parameter);
            return parameterStringBuilder.ToString();
        }
    }
}
