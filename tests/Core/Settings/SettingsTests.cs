/*
 * Checks that settings written through the DI container are stored in XML files and read back by a
 * later container. It covers one typed setting, values kept apart by settings group along with
 * renaming and removing groups, and files of an older version or that fail to parse. Each test
 * writes in one container and checks in a fresh one, so only what reached the file can pass.
 */
namespace Tests.Core.Settings
{
    using System;
    using System.IO;
    using System.Linq;
    using System.Xml.Linq;

    using Autofac;

    using global::Core.Components.Settings;

    using Xunit;

    public class SettingsTests
    {
        [Fact]
        public void ASettingReadsItsDefaultAndAWrittenValueSurvivesANewContainer()
        {
            var site = new SettingsGroupSerializable { Id = Guid.NewGuid(), Name = "Harbour" };
            using (var container = Container.BuildWithoutSettings())
            {
                var setting = container.Resolve<ICurrentSettingsGroupSetting>();
                // The setting starts with an empty group id, so the value read later can only have
                // come from the write below.
                Assert.Equal(Guid.Empty, setting.Value.Id);
                setting.Value = site;
            }

            // A second container sees the written group, which shows that the value was stored and
            // not just cached in memory.
            using (var container = Container.Build())
            {
                var read = container.Resolve<ICurrentSettingsGroupSetting>().Value;
                Assert.Equal(site.Id, read.Id);
                Assert.Equal("Harbour", read.Name);
            }
        }

        [Fact]
        public void SettingsGroupsAreSetRenamedAndRemoved()
        {
            var harbour = Guid.NewGuid();
            var depot = Guid.NewGuid();
            using (var container = Container.BuildWithoutSettings())
            {
                var repository = container.Resolve<IUserSiteSettingsRepository>();
                repository.SetSettingsGroup(harbour, "Harbour");
                // Settings are written to the group selected last, so Cameras is 3 for harbour and
                // 5 for depot.
                repository.WriteSetting("Cameras", 3);
                repository.SetSettingsGroup(depot, "Depot");
                repository.WriteSetting("Cameras", 5);
                repository.RenameSettingsGroup(harbour, "Old harbour");
                repository.RemoveSettingsGroup(depot);
            }

            // From here on only what was saved to the file is read.
            using (var container = Container.Build())
            {
                var repository = container.Resolve<IUserSiteSettingsRepository>();
                // Selecting harbour again gives back its stored value of 3; the file check below
                // shows the name passed here did not replace "Old harbour".
                repository.SetSettingsGroup(harbour, "ignored");
                Assert.Equal(3, repository.ReadSetting("Cameras", 0));
                repository.SetSettingsGroup(depot, "Depot");
                // Depot was removed together with its value of 5, so the read falls back to the
                // default 0.
                Assert.Equal(0, repository.ReadSetting("Cameras", 0));

                var path = Path.Combine(container.Resolve<ICurrentUserApplicationDataPath>().Value, container.Resolve<IUserSiteSettingsFileName>().Value);
                // The file holds one group, so the removed depot group did not come back when it
                // was selected again without writing.
                var groups = XDocument.Load(path).Root.Elements("group").ToList();
                Assert.Equal("Old harbour", groups.Single().Attribute("name").Value);
            }
        }

        [Fact]
        public void AFileOfAnOlderVersionIsUpgradedAndACorruptOneIsReset()
        {
            string path;
            using (var container = Container.BuildWithoutSettings())
            {
                path = Path.Combine(container.Resolve<IApplicationDataPath>().Value, container.Resolve<IApplicationSettingsFileName>().Value);
            }

            Directory.CreateDirectory(Path.GetDirectoryName(path));
            // A version 1 file whose group holds Limit as 7.
            File.WriteAllText(path, "<settings version=\"1\" description=\"ApplicationSettings\"><group><Limit><int>7</int></Limit></group></settings>");
            using (var container = Container.Build())
            {
                // The old value is not carried over (the default -1 is read), and the file is
                // rewritten as version "2".
                Assert.Equal(-1, container.Resolve<IApplicationSettingsRepository>().ReadSetting("Limit", -1));
                Assert.Equal("2", XDocument.Load(path).Root.Attribute("version").Value);
            }

            // A document cut off after its opening tag cannot be parsed; the repository still
            // reads the default and takes a new value.
            File.WriteAllText(path, "<settings");
            using (var container = Container.Build())
            {
                var repository = container.Resolve<IApplicationSettingsRepository>();
                Assert.Equal(-1, repository.ReadSetting("Limit", -1));
                repository.WriteSetting("Limit", 9);
                Assert.Equal(9, repository.ReadSetting("Limit", -1));
            }
        }
    }
}
