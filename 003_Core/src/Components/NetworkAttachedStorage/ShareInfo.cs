/*
 * Two immutable records for a NAS server: ShareInfo pairs a share name with the volume holding it,
 * and NewNasUser carries a new user's name, password, quota in megabytes and the shares to open
 * for read-write. Each constructor validates its strings through
 * Parameter.RequiresNotNullOrWhiteSpace before assigning, and Description is one fixed text for
 * every instance.
 */
using Telvonex.Core.Contracts;
using System.Collections.Generic;

namespace Core.Components.NetworkAttachedStorage
{
    public class ShareInfo
    {
        public ShareInfo(string name, string volumeId)
        {
            // The volume ID is checked before the name, so when both are blank the failure reports
            // the volume ID.
            Parameter.RequiresNotNullOrWhiteSpace(volumeId);
            Parameter.RequiresNotNullOrWhiteSpace(name);

            Name = name;
            VolumeId = volumeId;
        }

        /// <summary>
        /// Network share name
        /// </summary>
        public string Name { get; private set; }

        /// <summary>
        /// ID of location where share name resides
        /// </summary>
        public string VolumeId { get; private set; }
    }

    /// <summary>
    /// Create a new user to the NAS server.
    /// </summary>
    public class NewNasUser
    {
        public NewNasUser(string userName, string password, int quotaSizeMB, IEnumerable<string> shareNamesWithReadWriteAccess)
        {
            // Only the user name is validated; password, quota and share list are stored exactly
            // as passed, null or negative included.
            Parameter.RequiresNotNullOrWhiteSpace(userName);

            UserName = userName;
            Password = password;
            QuotaSizeMB = quotaSizeMB;
            ShareNamesWithReadWriteAccess = shareNamesWithReadWriteAccess;
        }

        public string UserName { get; private set; }

        public string Password { get; private set; }

        public int QuotaSizeMB { get; private set; }

        public IEnumerable<string> ShareNamesWithReadWriteAccess { get; private set; }

        public static string Description
        {
            get { return "Created by TELVONEX Camera Companion"; }
        }
    }
}
