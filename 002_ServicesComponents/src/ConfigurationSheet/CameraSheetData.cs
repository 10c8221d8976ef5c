/*
 * Holds data for one camera on a configuration sheet: an optional snapshot image, fixed at
 * construction, and a list of configuration groups that callers fill after creating the object.
 */
namespace Services.Components.ConfigurationSheet
{
    using System.Collections.Generic;
    using Telvonex.Core.Contracts;


    public class CameraSheetData
    {
        private readonly System.Drawing.Image snapshot;
        private readonly IList<ConfigurationGroupData> configurationGroups;


        public CameraSheetData(System.Drawing.Image snapshot = null)
        {
            this.snapshot = snapshot;
            this.configurationGroups = new List<ConfigurationGroupData>();
        }

     
        public System.Drawing.Image Snapshot { get { return snapshot; } }
        
        /// <summary>
        /// Returns the stored list itself, not a copy, so items added here become part of this
        /// camera's data; it starts empty.
        /// </summary>
        public IList<ConfigurationGroupData> ConfigurationGroups
        {
            get { return configurationGroups; }
        }

    }

}
