/*
 * Describes a network share and its optional login, checked in the constructor and read-only
 * afterwards because every setter is private.
 */
using System;
using System.Globalization;
using Telvonex.Core.Contracts;

namespace Services.Components.Storage
{
    public class NetworkShareInfo
    {
        /// <summary>
        /// NiceName and Address must contain non-whitespace text, but ShareName only has to be
        /// non-null, so an empty share name is accepted; user name and password default to null.
        /// </summary>
        public NetworkShareInfo(string niceName, string address, string shareName, string userName = null, string password = null)
        {
            Parameter.RequiresNotNullOrWhiteSpace(niceName, "niceName");
            Parameter.RequiresNotNullOrWhiteSpace(address, "address");
            Parameter.RequiresNotNull(shareName, "shareName");
            NiceName = niceName;
            Address = address;
            ShareName = shareName;
            UserName = userName;
            Password = password;
        }

        public string NiceName
        {
            get;
            private set;
        }

        public string Address
        {
            get;
            private set;
        }

        public string ShareName
        {
            get;
            private set;
        }

        public string UserName
        {
            get;
            private set;
        }

        public string Password { get; private set; }

        public string Path
        {
            // Builds a UNC path with invariant culture: Address "nas" and ShareName "video" give
            // \\nas\video.
            get { return String.Format(CultureInfo.InvariantCulture, @"\\{0}\{1}", Address, ShareName); }
        }

        public bool IsAnonymousUser
        {
            // Only UserName decides this, so a password without a user name still counts as
            // anonymous.
            get { return string.IsNullOrEmpty(UserName); }
        }
    }
}
