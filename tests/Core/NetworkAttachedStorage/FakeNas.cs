/*
 * Stands in for a NAS over HTTP on loopback, so the NAS API tests can run their calls against
 * state they can inspect afterwards. The base class starts an HttpListener on a fixed port and
 * serves requests one after another on a background task: each request body is read in full,
 * passed to the subclass's Answer, and the returned string is written back as UTF-8. FakeQnap
 * reads query strings, checks a session id and replies with QDocRoot XML, with a JSON reply for
 * folder deletion. FakeBuffalo reads a JSON-RPC style body whose params must carry the admin login
 * on every call, and replies with a result or error object. Both change the shared public
 * dictionaries, set and flags, which the tests read directly.
 */
namespace Tests.Core.NetworkAttachedStorage
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Text;
    using System.Threading.Tasks;

    using Newtonsoft.Json.Linq;

    /// <summary>
    ///     A NAS on loopback that plays the QNAP (port 8080) or Buffalo (port 80) HTTP API as the
    ///     code's requests expect, over users, shares and folders held in memory. Admin account
    ///     admin/secret; one volume "1" with a share "recordings" holding a folder "cam1".
    /// </summary>
    internal abstract class FakeNas : IDisposable
    {
        /// <summary>
        /// Shared by both fakes and by the volume assertion in the tests, so the reported free and
        /// total sizes must stay equal to these two values.
        /// </summary>
        public const int FreeMb = 500000, TotalMb = 1000000;
        /// <summary>
        /// Keyed by user name; changed by create, modify and password calls, but no delete call
        /// removes entries from it.
        /// </summary>
        public readonly Dictionary<string, string> Passwords = new Dictionary<string, string>();
        /// <summary>
        /// Holds quotas by user name, and its keys are the user list that both fakes return, so
        /// deleting a user means removing it from here.
        /// </summary>
        public readonly Dictionary<string, int> QuotasMb = new Dictionary<string, int>();
        public readonly HashSet<string> Folders = new HashSet<string>();
        /// <summary>
        /// Quota starts false and is turned on either by a QNAP quota call or by the Buffalo
        /// constructor.
        /// </summary>
        public bool RecycleBin = true, MediaLibrary = true, Quota;
        private readonly HttpListener listener = new HttpListener();

        protected FakeNas(int port)
        {
            // The port is fixed per subclass (8080 for QNAP, 80 for Buffalo), so only one instance
            // of each can listen at a time.
            this.listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            this.listener.Start();
            Task.Run(async () =>
            {
                while (this.listener.IsListening)
                {
                    // The loop awaits one context at a time, so requests are answered strictly in
                    // order and Answer never runs twice at once.
                    var context = await this.listener.GetContextAsync();
                    var body = new StreamReader(context.Request.InputStream).ReadToEnd();
                    var answer = Encoding.UTF8.GetBytes(this.Answer(context.Request, body));
                    context.Response.OutputStream.Write(answer, 0, answer.Length);
                    context.Response.Close();
                }
            });
        }

        public void Dispose()
        {
            // Closing the listener makes IsListening false, which ends the serving loop.
            this.listener.Close();
        }

        /// <summary>
        /// Receives the request for its URL and query, plus the body already read as text, and
        /// returns the full response text.
        /// </summary>
        protected abstract string Answer(HttpListenerRequest request, string body);
    }

    /// <summary>
    /// Routes on the end of the URL path, then on the wiz_func or subfunc query value, and treats a
    /// request as signed in only when its sid equals Sid.
    /// </summary>
    internal sealed class FakeQnap : FakeNas
    {
        /// <summary>
        /// Handed out by a successful login and compared with the sid query value on later calls;
        /// the tests compare it with the token the API returns.
        /// </summary>
        public readonly string Sid = Guid.NewGuid().ToString("N");

        public FakeQnap() : base(8080)
        {
            this.Folders.Add("/recordings/cam1");
        }

        /// <summary>
        /// Passwords arrive base64 encoded; a missing value is decoded as an empty string instead
        /// of null.
        /// </summary>
        private static string Decode(string password) => Encoding.ASCII.GetString(System.Convert.FromBase64String(password ?? string.Empty));

        /// <summary>
        /// Every QNAP XML reply is wrapped this way, with authPassed written as 1 or 0.
        /// </summary>
        private static string Doc(bool authPassed, string content) => "<QDocRoot><authPassed>" + (authPassed ? 1 : 0) + "</authPassed>" + content + "</QDocRoot>";

        protected override string Answer(HttpListenerRequest request, string body)
        {
            var q = request.QueryString;
            var path = request.Url.AbsolutePath;
            if (path.EndsWith("authLogin.cgi"))
            {
                // Login succeeds only for user admin whose decoded pwd equals secret, and only
                // then does the reply carry the session id.
                var passed = q["user"] == "admin" && Decode(q["pwd"]) == "secret";
                return Doc(passed, passed ? "<authSid>" + this.Sid + "</authSid>" : string.Empty);
            }

            var signedIn = q["sid"] == this.Sid;
            if (path.EndsWith("device_info.cgi"))
            {
                // Device info is answered even without a valid sid, and only the Result element
                // shows success or fail; the single volume's size comes from TotalMb.
                return "<QDocRoot><Result>" + (signedIn ? "success" : "fail") + "</Result><Volume_Info><row><volno>1</volno><cursize>" + TotalMb + "</cursize></row></Volume_Info></QDocRoot>";
            }

            if (path.EndsWith("utilRequest.cgi"))
            {
                // Removes the folder built from path, a slash and file_name (path "/recordings"
                // with file_name "cam1" gives "/recordings/cam1"); success is the string "true"
                // only when signed in and the folder existed, so a second delete replies "false".
                return "{\"success\":\"" + (signedIn && this.Folders.Remove(q["path"] + "/" + q["file_name"])).ToString().ToLowerInvariant() + "\"}";
            }

            // All calls below need a valid sid; without one the reply carries authPassed 0 and no
            // content.
            if (!signedIn)
            {
                return Doc(false, string.Empty);
            }

            // Wizard calls name themselves in wiz_func and the others in subfunc, so the first one
            // present selects the case.
            switch (q["wiz_func"] ?? q["subfunc"])
            {
                case "user_create":
                    this.Passwords[q["a_username"]] = Decode(q["a_passwd"]);
                    this.QuotasMb[q["a_username"]] = int.Parse(q["custom_quotasize"]);
                    return Doc(true, string.Empty);
                // A "user" call without apply lists users from QuotasMb; with apply it deletes, as
                // in the next case.
                case "user" when q["apply"] == null:
                    return Doc(true, string.Concat(this.QuotasMb.Select(u => "<user><username>" + u.Key + "</username><QuotaSize>" + u.Value + "</QuotaSize></user>")));
                case "user":
                    // user_list may appear several times in the query, and every value is removed
                    // from QuotasMb.
                    q.GetValues("user_list").ToList().ForEach(name => this.QuotasMb.Remove(name));
                    return Doc(true, string.Empty);
                case "user_password_edit":
                    this.Passwords[q["username"]] = Decode(q["password"]);
                    return Doc(true, "<passwordChange>0</passwordChange>");
                case "share_property":
                    return Doc(true, "<shareName>" + q["sharename"] + "</shareName><selectedVol>1</selectedVol>");
                case "usr_quota":
                    // The OR assignment means a call can turn quota on but never off, so a later
                    // status query with no quota_enable still reports 1.
                    this.Quota |= q["quota_enable"] == "1";
                    return Doc(true, "<EnableQuotaValue>" + (this.Quota ? 1 : 0) + "</EnableQuotaValue><volume><volumeValue>1</volumeValue><freeSize>" + FreeMb + "</freeSize></volume>");
                case "net_recyclebin":
                    // Any value other than "0", including a missing parameter, turns the recycle
                    // bin on.
                    this.RecycleBin = q["recycle_enable"] != "0";
                    return Doc(true, "<enable>" + (this.RecycleBin ? 1 : 0) + "</enable>");
                case "medialib":
                    this.MediaLibrary = q["chk_ml"] != "0";
                    return Doc(true, string.Empty);
                default:
                    return "not found";
            }
        }
    }

    /// <summary>
    /// Ignores the URL and dispatches on the JSON method name, answering with result or error
    /// objects.
    /// </summary>
    internal sealed class FakeBuffalo : FakeNas
    {
        public FakeBuffalo() : base(80)
        {
            this.Folders.Add("recordings/cam1");
            // Nothing in the Buffalo API below touches Quota, so it starts true to match the
            // shared assertion after the quota calls.
            this.Quota = true;
        }

        private static string Error(int code, string message) => new JObject { ["error"] = new JObject { ["code"] = code, ["message"] = message } }.ToString();

        private static string Result(JToken result) => new JObject { ["result"] = result }.ToString();

        protected override string Answer(HttpListenerRequest request, string body)
        {
            var call = JObject.Parse(body);
            var p = (JObject)call["params"];
            // Credentials travel in params on every call and there is no session, so a wrong
            // password fails on each call rather than at login.
            if ((string)p["admin_username"] != "admin" || (string)p["admin_password"] != "secret")
            {
                return Error(-110, "Invalid login");
            }

            switch ((string)call["method"])
            {
                case "acc.AddUser":
                case "acc.ModifyUser":
                    // AddUser sends a user_list array; ModifyUser has none, so params itself is
                    // treated as the single user, named by target_username.
                    foreach (var user in p["user_list"] ?? new JArray(p))
                    {
                        var name = (string)(user["username"] ?? user["target_username"]);
                        // A missing password or quota_size keeps the value already stored for that
                        // user.
                        this.Passwords[name] = (string)user["password"] ?? this.Passwords[name];
                        // quota_size is multiplied by 1024 on the way in, while ListUsers returns
                        // the stored number unchanged: a quota_size of 2 is stored and listed as
                        // 2048.
                        this.QuotasMb[name] = user["quota_size"] != null ? (int)user["quota_size"] * 1024 : this.QuotasMb[name];
                    }

                    return Result("ok");
                case "acc.ListUsers":
                    return Result(new JObject { ["user_list"] = new JArray(this.QuotasMb.Select(u => new JObject { ["username"] = u.Key, ["quota_size"] = u.Value })) });
                case "acc.DeleteUsers":
                    p["user_names"].ToList().ForEach(name => this.QuotasMb.Remove((string)name));
                    return Result("ok");
                case "acc.ListVolumes":
                    return Result(new JObject { ["volume_list"] = new JArray(new JObject { ["volume_id"] = "1", ["free_size"] = FreeMb, ["total_size"] = TotalMb }) });
                case "acc.GetShareInfo":
                    return Result(new JObject { ["volume_id"] = "1" });
                case "acc.DeleteFolders":
                    // All stops at the first name it cannot remove, and any missing folder turns
                    // the whole reply into an error.
                    return p["folders"].All(folder => this.Folders.Remove((string)folder)) ? Result("ok") : Error(-1, "No such folder");
                case "acc.SetRecycleBinInfo":
                    this.RecycleBin = (int)p["recycle_bin"] != 0;
                    return Result("ok");
                default:
                    return Error(-32601, "Method not found");
            }
        }
    }
}
