// Stand-in for the cloud SDK's account client (Telvonex.Web.Account), over the simulated cloud.
namespace Telvonex.Web.Account
{
    using System;
    using System.Threading;
    using System.Threading.Tasks;

    using Telvonex.Web.OAuth;
    using Telvonex.Web.WebService;

    /// <summary>
    ///     The account API could not give the user's data.
    /// </summary>
    [Serializable]
    public class UserAccountWebException : TelvonexWebException
    {
        public UserAccountWebException(string message = null, Exception innerException = null)
            : base(message, innerException)
        {
        }
    }

    /// <summary>
    ///     The signed-in user's e-mail and names.
    /// </summary>
    public class UserInfo
    {
        public UserInfo(string email, string firstName, string lastName)
        {
            this.Email = email;
            this.FirstName = firstName;
            this.LastName = lastName;
        }

        public string Email { get; private set; }

        public string FirstName { get; private set; }

        public string LastName { get; private set; }
    }

    /// <summary>
    ///     Reads the signed-in user's account.
    /// </summary>
    public interface IUserClient
    {
        /// <summary>Gives the user's data; any failure is a <see cref="UserAccountWebException" />.</summary>
        Task<UserInfo> GetUserInfoAsync(TokenCredentials credentials, CancellationToken ct);
    }

    /// <summary>
    ///     The account client over the simulated cloud.
    /// </summary>
    public class UserClient : IUserClient
    {
        private readonly ITelvonexWebServiceHostsService hosts;

        public UserClient(ITelvonexWebServiceHostsService hosts)
        {
            this.hosts = hosts;
        }

        public Task<UserInfo> GetUserInfoAsync(TokenCredentials credentials, CancellationToken ct)
        {
            return Task.Run(
                () =>
                {
                    try
                    {
                        var account = SimulatedCloud.Connect(this.hosts, credentials);
                        return new UserInfo(account.Email, account.FirstName, account.LastName);
                    }
                    catch (TelvonexWebException e)
                    {
                        throw new UserAccountWebException(e.Message, e);
                    }
                },
                ct);
        }
    }
}
