namespace Core.Components.Settings.Private
{
    /// <summary>
    ///     Names the site whose settings are in use.
    /// </summary>
    public interface ISettingsSiteService
    {
        /// <summary>Gets or sets the name of the current site.</summary>
        string CurrentSiteName { get; set; }
    }
}
