namespace Core.Components.Settings
{
    using System;
    using System.IO;

    /// <summary>The name of the product.</summary>
    public interface IProductNameSetting : IProductSetting<string>
    {
    }

    /// <summary>The folder of the files shared by all users.</summary>
    public interface IApplicationDataPath : IProductSetting<string>
    {
    }

    /// <summary>The folder of the current user's files.</summary>
    public interface ICurrentUserApplicationDataPath : IProductSetting<string>
    {
    }

    /// <summary>The file name of the application settings.</summary>
    public interface IApplicationSettingsFileName : IProductSetting<string>
    {
    }

    /// <summary>The file name of the user settings.</summary>
    public interface IUserSettingsFileName : IProductSetting<string>
    {
    }

    /// <summary>The file name of the user's per-site settings.</summary>
    public interface IUserSiteSettingsFileName : IProductSetting<string>
    {
    }

    /// <summary>The file name of the application's per-site settings.</summary>
    public interface IApplicationSiteSettingsFileName : IProductSetting<string>
    {
    }

    /// <summary>The version of the settings files that this program writes.</summary>
    public interface ISettingsVersion : IProductSetting<int>
    {
    }

    /// <summary>The site whose settings are read and written.</summary>
    public interface ICurrentSettingsGroupSetting : IReadWriteSetting<SettingsGroupSerializable>
    {
    }

    internal class ProductNameSetting : ProductSetting<string>, IProductNameSetting
    {
        public ProductNameSetting()
            : base("Telvonex Camera Manager")
        {
        }
    }

    internal class ApplicationDataPath : ProductSetting<string>, IApplicationDataPath
    {
        public ApplicationDataPath(IProductNameSetting productName)
            : base(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Telvonex", productName.Value))
        {
        }
    }

    internal class CurrentUserApplicationDataPath : ProductSetting<string>, ICurrentUserApplicationDataPath
    {
        public CurrentUserApplicationDataPath(IProductNameSetting productName)
            : base(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Telvonex", productName.Value))
        {
        }
    }

    internal class ApplicationSettingsFileName : ProductSetting<string>, IApplicationSettingsFileName
    {
        public ApplicationSettingsFileName()
            : base("ApplicationSettings.xml")
        {
        }
    }

    internal class UserSettingsFileName : ProductSetting<string>, IUserSettingsFileName
    {
        public UserSettingsFileName()
            : base("UserSettings.xml")
        {
        }
    }

    internal class UserSiteSettingsFileName : ProductSetting<string>, IUserSiteSettingsFileName
    {
        public UserSiteSettingsFileName()
            : base("UserSiteSettings.xml")
        {
        }
    }

    internal class ApplicationSiteSettingsFileName : ProductSetting<string>, IApplicationSiteSettingsFileName
    {
        public ApplicationSiteSettingsFileName()
            : base("ApplicationSiteSettings.xml")
        {
        }
    }

    internal class SettingsVersion : ProductSetting<int>, ISettingsVersion
    {
        public SettingsVersion()
            : base(2)
        {
        }
    }

    internal class CurrentSettingsGroupSetting : UserSetting<SettingsGroupSerializable>, ICurrentSettingsGroupSetting
    {
        public CurrentSettingsGroupSetting()
            : base(new SettingsGroupSerializable())
        {
        }
    }
}
