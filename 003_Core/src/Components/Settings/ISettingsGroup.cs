namespace Core.Components.Settings
{
    using System;

    /// <summary>
    ///     A settings group: one site, with its cloud identity where it has one.
    /// </summary>
    public interface ISettingsGroup
    {
        /// <summary>Gets or sets the id.</summary>
        Guid Id { get; set; }

        /// <summary>Gets or sets the name.</summary>
        string Name { get; set; }

        /// <summary>Gets or sets the id of the site in the cloud.</summary>
        string InternetId { get; set; }

        /// <summary>Gets or sets the version of the site in the cloud.</summary>
        int? InternetVersion { get; set; }
    }
}
