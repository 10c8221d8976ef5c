namespace Services.Components.StreamProfiles
{
    using System;
    using System.Collections.Generic;
    using System.Collections.Specialized;
    using System.Text;
    using Services.Components.StreamProfiles.Private;

    /// <summary>
    ///     The members of <see cref="StreamProfileRequestBuilder" />.
    /// </summary>
    public interface IStreamProfileRequestBuilder
    {
        /// <summary>Make add stream profile request.</summary>
        NameValueCollection MakeAddStreamProfileRequest(StreamProfile profile);

        /// <summary>Make list stream profile parameters request.</summary>
        IList<String> MakeListStreamProfileParametersRequest();

        /// <summary>Make update stream profile request.</summary>
        NameValueCollection MakeUpdateStreamProfileRequest(StreamProfile profile);
    }
}
