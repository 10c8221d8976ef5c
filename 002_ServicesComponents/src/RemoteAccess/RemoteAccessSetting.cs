namespace Services.Components.RemoteAccess
{
    using Core.Components.Settings;

    using Services.Components.Settings;

    /// <summary>
    ///     The site's remote access state: the client version its add-ons were last upgraded for.
    /// </summary>
    public interface IRemoteAccessSetting : IReadWriteSetting<RemoteAccessSettingsSerializable>
    {
    }

    internal class RemoteAccessSetting : ApplicationSiteSetting<RemoteAccessSettingsSerializable>, IRemoteAccessSetting
    {
        public RemoteAccessSetting()
            : base(null)
        {
        }
    }
}
