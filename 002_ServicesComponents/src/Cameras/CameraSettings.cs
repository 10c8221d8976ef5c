namespace Services.Components.Cameras
{
    using Core.Components.Settings;

    using Services.Components.Settings;

    /// <summary>
    ///     The saved cameras of the current site.
    /// </summary>
    public interface ICameraListSetting : IReadWriteSetting<SerializableList<CameraSerializable>>
    {
    }

    /// <summary>
    ///     The name of the administrator account on the cameras.
    /// </summary>
    public interface IAdminUserNameSetting : IReadSetting<string>
    {
    }

    /// <summary>
    ///     The name of the operator account on the cameras.
    /// </summary>
    public interface IOperatorUserNameSetting : IReadSetting<string>
    {
    }

    /// <summary>
    ///     The name of the viewer account on the cameras.
    /// </summary>
    public interface IViewerUserNameSetting : IReadSetting<string>
    {
    }

    internal class CameraListSetting : ApplicationSiteSetting<SerializableList<CameraSerializable>>, ICameraListSetting
    {
        public CameraListSetting()
            : base(new SerializableList<CameraSerializable>())
        {
        }
    }

    /// <summary>
    ///     The client's own administrator account, which installation adds beside the factory root.
    /// </summary>
    internal class AdminUserNameSetting : ApplicationReadOnlySetting<string>, IAdminUserNameSetting
    {
        public AdminUserNameSetting()
            : base("admin")
        {
        }
    }

    internal class OperatorUserNameSetting : ApplicationReadOnlySetting<string>, IOperatorUserNameSetting
    {
        public OperatorUserNameSetting()
            : base("operator")
        {
        }
    }

    internal class ViewerUserNameSetting : ApplicationReadOnlySetting<string>, IViewerUserNameSetting
    {
        public ViewerUserNameSetting()
            : base("viewer")
        {
        }
    }
}
