/*
 * Runs the QNAP and Buffalo NAS clients against the FakeQnap and FakeBuffalo servers on loopback.
 * It covers choosing a vendor and caching that choice, logging in, the user account calls, volume
 * and share calls, and folder deletion. It also checks that passwords are hidden in the Buffalo
 * post data that gets logged. Async calls are blocked on with Result or Wait, so failures surface
 * as AggregateException and the real exception is read from InnerException.
 */
namespace Tests.Core.NetworkAttachedStorage
{
    using System;
    using System.Linq;
    using System.Net;
    using System.Threading;

    using Autofac;

    using global::Core.Components.NetworkAttachedStorage;

    using Xunit;

    public class NasApiTests
    {
        private const string Host = "127.0.0.1";
        private static readonly CancellationToken None = CancellationToken.None;

        [Fact]
        public void TheSelectorFindsQnapFirstOrElseBuffaloAndCachesIt()
        {
            // Only the Buffalo fake is running here, so the selector has to fall back to Buffalo.
            using (new FakeBuffalo())
            {
                using (var container = Container.Build())
                {
                    var selector = container.Resolve<INasApiSelector>();
                    // The cache is empty before the first lookup, and after it the cache returns
                    // the very same instance.
                    Assert.Null(selector.GetNasApiFromCash(Host));
                    var api = selector.GetNasApiAsync(Host, None).Result;
                    Assert.IsAssignableFrom<IBuffaloNasApi>(api);
                    Assert.Same(api, selector.GetNasApiFromCash(Host));
                }

                // The Buffalo fake from the outer block is still running, so getting a QNAP client
                // shows that QNAP is preferred when both answer.
                using (var qnap = new FakeQnap())
                using (var container = Container.Build())
                {
                    var api = container.Resolve<INasApiSelector>().GetNasApiAsync(Host, None).Result;
                    Assert.IsAssignableFrom<IQnapNasApi>(api);
                    Assert.Equal(qnap.Sid, api.GetNasDeviceTokenAsync(Host, new NetworkCredential("admin", "secret"), None).Result.Token);
                    // A wrong password gives no session id, and the client reports that as a
                    // NasAuthenticationException.
                    var refused = Assert.Throws<AggregateException>(() => api.GetNasDeviceTokenAsync(Host, new NetworkCredential("admin", "wrong"), None).Wait());
                    Assert.IsType<NasAuthenticationException>(refused.InnerException);
                }
            }
        }

        [Fact]
        public void UserAccountsAreAddedListedModifiedAndDeletedInMegabytes()
        {
            using (var qnap = new FakeQnap())
            using (var buffalo = new FakeBuffalo())
            using (var container = Container.Build())
            {
                // The same steps run against each vendor's client paired with its own fake, so the
                // assertions hold both API shapes to one behaviour.
                foreach (var (api, nas) in new (INasApi, FakeNas)[] { (container.Resolve<IQnapNasApi>(), qnap), (container.Resolve<IBuffaloNasApi>(), buffalo) })
                {
                    var token = api.GetNasDeviceTokenAsync(Host, new NetworkCredential("admin", "secret"), None).Result;
                    api.AddUsersAsync(token, new[] { new NewNasUser("cam1", "pw1", 2048, new[] { "recordings" }), new NewNasUser("cam2", "pw2", 1024, new[] { "recordings" }) }, None).Wait();
                    // Only cam2's quota changes, from 1024 to 4096; cam1 keeps 2048, as the sorted
                    // list below expects.
                    api.ModifyUsersAsync(token, new[] { new NewNasUser("cam2", "pw2", 4096, new[] { "recordings" }) }, None).Wait();
                    Assert.True(api.ChangePasswordAsync(token, "cam1", "new", None).Result);
                    Assert.Equal(new[] { "cam1:2048", "cam2:4096" }, api.ListUsersAsync(token, None).Result.Select(u => u.UserName + ":" + u.QuotaSizeMB).OrderBy(u => u));
                    // The fake keeps the decoded password, so this shows the new password reached
                    // the device.
                    Assert.Equal("new", nas.Passwords["cam1"]);

                    // The list comes back empty because deletion removes the users from QuotasMb,
                    // the collection the list is built from.
                    api.DeleteUsersAsync(token, new[] { "cam1", "cam2" }, None).Wait();
                    Assert.Empty(api.ListUsersAsync(token, None).Result);
                }

                // Getting a Buffalo token with a wrong password does not fail, because the fake
                // checks the admin login only on later calls; the refusal shows up on ListUsers.
                var badToken = container.Resolve<IBuffaloNasApi>().GetNasDeviceTokenAsync(Host, new NetworkCredential("admin", "wrong"), None).Result;
                var refused = Assert.Throws<AggregateException>(() => container.Resolve<IBuffaloNasApi>().ListUsersAsync(badToken, None).Wait());
                Assert.IsType<NasAuthenticationException>(refused.InnerException);
            }
        }

        [Fact]
        public void StorageIsReadAndPreparedAndAFolderDeleted()
        {
            using (var qnap = new FakeQnap())
            using (var buffalo = new FakeBuffalo())
            using (var container = Container.Build())
            {
                foreach (var (api, nas) in new (INasApi, FakeNas)[] { (container.Resolve<IQnapNasApi>(), qnap), (container.Resolve<IBuffaloNasApi>(), buffalo) })
                {
                    var token = api.GetNasDeviceTokenAsync(Host, new NetworkCredential("admin", "secret"), None).Result;
                    // Both fakes report exactly one volume, "1", sized from the FakeNas constants.
                    var volume = api.ListVolumesAsync(token, None).Result.Single();
                    Assert.Equal(("1", FakeNas.FreeMb, FakeNas.TotalMb), (volume.VolumeId, volume.FreeSizeMB, volume.TotalSizeMB));
                    Assert.Equal("1", api.GetShareInfoAsync(token, "recordings", None).Result.VolumeId);

                    // Quota is asked for through the API, but the fakes keep quota switched on
                    // once enabled (QNAP) or from the start (Buffalo), so these checks cannot see
                    // quota being turned off.
                    Assert.True(api.EnableQuotaAsync(token, 1024, None).Result);
                    Assert.True(api.IsQuotaEnabledAsync(token, None).Result);
                    Assert.True(api.DisableRecycleBinAsync(token, "recordings", None).Result);
                    Assert.True(api.DisableServicesAsync(token, None).Result);
                    // Reads the fake's state directly, so the calls above must really have reached
                    // the device.
                    Assert.True(nas.Quota && !nas.RecycleBin);

                    Assert.True(api.DeleteDirectoryAsync(token, "recordings", "cam1", None).Result);
                    Assert.Empty(nas.Folders);
                    // The folder is gone after the first delete, so the second one reports false
                    // instead of throwing.
                    Assert.False(api.DeleteDirectoryAsync(token, "recordings", "cam1", None).Result);
                }

                // Only the QNAP fake has a media library switch, which the medialib call clears.
                Assert.False(qnap.MediaLibrary);
            }
        }

        [Fact]
        public void EveryPasswordIsHiddenFromTheLoggedPostData()
        {
            using (var container = Container.Build())
            {
                var builder = container.Resolve<IBuffaloPostDataBuilder>();
                var postData = builder.BuildAddUsersPostData(new NasCredential("admin", "secret"), new[] { new NewNasUser("cam1", "pw1", 1024, new[] { "r" }), new NewNasUser("cam2", "pw2", 1024, new[] { "r" }) });

                // The original post data still holds the passwords (pw2 is checked below), while
                // the hidden copy has neither the admin password nor any user password and still
                // names each user.
                var hidden = builder.HidePasswordsFromPostData(postData);

                Assert.Contains("pw2", postData);
                Assert.DoesNotContain("secret", hidden);
                Assert.DoesNotContain("pw1", hidden);
                Assert.DoesNotContain("pw2", hidden);
                Assert.Contains("\"username\":\"cam2\"", hidden);
            }
        }
    }
}
