namespace Services.Components.Configuration.Cameras
{
    using System;
    using Services.Components.Configuration.Cameras.Private;

    /// <summary>
    ///     The members of <see cref="DateFormatConverter" />.
    /// </summary>
    public interface IDateFormatConverter
    {
        /// <summary>To camera format.</summary>
        string ToCameraFormat(string dateFormat);

        /// <summary>From camera format.</summary>
        string FromCameraFormat(string dateFormat);
    }
}
