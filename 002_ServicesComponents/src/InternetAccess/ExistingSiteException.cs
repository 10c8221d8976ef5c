/*
 * Signals that a chosen site name is already taken, and carries the sites that hold that name so a
 * caller can show or compare them.
 */
using Services.Components.Sites;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Security.Permissions;

namespace Services.Components.InternetAccess
{
    [Serializable]
    public class ExistingSiteException : Exception
    {
        private readonly IEnumerable<Site> existingSites;

        public ExistingSiteException(IEnumerable<Site> existingSites)
            : base("The selected site name already exists.")
        {
            this.existingSites = existingSites;
        }

        public IEnumerable<Site> ExistingSites
        {
            get
            {
                return existingSites;
            }
        }

        [SecurityPermission(SecurityAction.Demand, SerializationFormatter = true)]
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);

            // Base exception data is written first, then the site collection is stored under the
            // key ExistingSiteNames.
            info.AddValue("ExistingSiteNames", ExistingSites);
        }
    }
}
