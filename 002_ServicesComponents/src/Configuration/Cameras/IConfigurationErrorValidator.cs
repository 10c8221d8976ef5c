/*
 * Declares three yes-or-no checks on a VapixCamera: a profile name, a set of stream profiles, and
 * the profile an action rule uses.
 */
namespace Services.Components.Configuration.Cameras
{
    using System.Collections.Generic;
    using System.Linq;
    using Services.Components.Cameras;
    using Services.Components.RecordConfiguration;
    using Services.Components.StreamProfiles;

    /// <summary>
    ///     The members of <see cref="ConfigurationErrorValidator" />.
    /// </summary>
    public interface IConfigurationErrorValidator
    {
        bool IsValidStreamProfile(VapixCamera vapixCamera, string profileName);

        /// <summary>
        /// The caller supplies the stream profiles the camera is checked against.
        /// </summary>
        bool IsDefaultStreamProfilesMissing(VapixCamera camera, IEnumerable<StreamProfile> streamProfiles);

        /// <summary>Is using valid stream profile.</summary>
        bool IsUsingValidStreamProfile(VapixCamera camera, Telvonex.Vapix.ActionRules.ActionRule actionRule);
    }
}
