/*
 * Holds two camera lists, each created empty when constructed, so callers can add to them without
 * checking for null.
 */
using System.Collections.Generic;
using Services.Components.SetupParameters;

namespace Services.Components.Storage
{
    public class StorageSetupInfo
    {
        public StorageSetupInfo()
        {
            this.CamerasNeedStorage = new List<WizardCamera>();
            this.NetworkShareCameras = new List<WizardCamera>();
        }

        /// <summary>
        /// Private setters fix each list instance; callers change the contents only.
        /// </summary>
        public IList<WizardCamera> CamerasNeedStorage { get; private set; }
        public IList<WizardCamera> NetworkShareCameras { get; private set; }
    }
}
