namespace Services.Components.StreamProfiles
{
    using Telvonex.Core.Contracts;
    using Telvonex.Core.Logging;
    using Telvonex.Vapix;
    using Telvonex.Vapix.Param;
    using Telvonex.Vapix.Settings;
    using Telvonex.Vapix.Common;
    using Services.Components.CameraCapabilities;
    using Services.Components.Cameras;
    using Services.Components.StreamProfiles.Private;
    using System;
    using System.Collections.Generic;
    using System.Collections.Specialized;
    using System.Globalization;
    using System.Linq;
    using System.Net;
    using System.Text.RegularExpressions;
    using System.Threading;
    using System.Threading.Tasks;

    /// <summary>
    ///     The members of <see cref="StreamProfileService" />.
    /// </summary>
    public interface IStreamProfileService
    {
        /// <summary>
        /// Finds a stream profile on a camera.
        /// </summary>
        /// <param name="camera">The camera to look up the stream profile on.</param>
        /// <param name="streamProfileName">The name of the stream profile to look up.</param>
        /// <param name="ct">A CancellationToken to cancel the request.</param>
        /// <returns>The stream profile with the specified name. If no stream profile with the stream profile name is
        /// found, null will be returned.</returns>
        Task<StreamProfile> TryGetStreamProfileAsync(VapixCamera camera, string streamProfileName, CancellationToken ct);

        /// <summary>
        /// Gets the stream profiles with the specified stream profile names.
        /// </summary>
        /// <param name="camera">The camera to get the stream profiles from.</param>
        /// <param name="streamProfileNames">The names of the stream profiles.</param>
        /// <param name="ct">A CancellationToken to cancel the request.</param>
        /// <returns>The stream profiles matching the names.</returns>
        /// <exception cref="VapixException">Thrown when an error has occured while communicating with the camera.</exception>
        Task<IEnumerable<StreamProfile>> GetStreamProfilesAsync(VapixDevice camera, IEnumerable<string> streamProfileNames, CancellationToken ct);

        /// <summary>
        /// Gets the stream profiles with the specified stream profile names. Note that the stream profiles containing
        /// names similar to the provided ones are returned.
        /// </summary>
        /// <param name="camera">The camera to get the stream profiles from.</param>
        /// <param name="streamProfileNames">The names of the stream profiles.</param>
        /// <param name="ct">A CancellationToken to cancel the request.</param>
        /// <exception cref="VapixException">Thrown when an error has occured while communicating with the camera.</exception>
        Task<IEnumerable<StreamProfile>> GetStreamProfilesContainingNamesAsync(VapixDevice camera, IEnumerable<string> streamProfileNames, CancellationToken ct);

        /// <summary>
        /// Creates default stream profiles on the camera.
        /// </summary>
        /// <param name="camera">
        /// The camera to create stream profiles on.
        /// </param>
        /// <param name="ct">
        /// A CancellationToken to cancel the operation.
        /// </param>
        /// <returns>
        /// A task representing the asynchronous operation.
        /// </returns>
        Task CreateDefaultStreamProfilesAsync(VapixCamera camera, CancellationToken ct);

        /// <summary>
        /// Creates the default stream profiles for the alias cameras that don't
        /// exist on the device yet.
        /// </summary>
        /// <param name="camerasSameSerial">
        /// The cameras sharing the same device to create stream profiles on.
        /// </param>
        /// <param name="ct">
        /// A CancellationToken to cancel the operation.
        /// </param>
        /// <returns>
        /// A task representing the asynchronous operation.
        /// </returns>
        Task CreateDefaultStreamProfilesAsync(IEnumerable<VapixCamera> camerasSameSerial, CancellationToken ct);

        /// <summary>
        /// Gets the high and low stream profiles from the specified camera.
        /// </summary>
        /// <param name="camera">The camera to get the stream profiles from.</param>
        /// <param name="ct">A CancellationToken to cancel the request.</param>
        /// <returns>The high and low stream profiles.</returns>
        /// <exception cref="VapixException">Thrown when an error has occured while communicating with the camera.</exception>
        Task<IEnumerable<StreamProfile>> GetHighAndLowStreamProfilesAsync(VapixCamera camera, CancellationToken ct);

        /// <summary>
        /// Gets the default high stream profile for the specified camera.
        /// </summary>
        /// <param name="camera">The camera to get the default high stream profile from.</param>
        /// <param name="ct">A CancellationToken to cancel the request.</param>
        /// <returns>The default high stream profile.</returns>
        /// <exception cref="VapixException">Thrown when an error has occured while communicating with the camera.</exception>
        Task<StreamProfile> GetDefaultHighStreamProfileAsync(VapixCamera camera, CancellationToken ct);

        /// <summary>
        /// Gets the default low stream profile for the specified camera.
        /// </summary>
        /// <param name="camera">The camera too get the stream profile from.</param>
        /// <param name="ct">A CancellationToken to cancel the request.</param>
        /// <returns>The default low stream profile.</returns>
        /// <exception cref="VapixException">Thrown when an error has occured while communicating with the camera.</exception>
        Task<StreamProfile> GetDefaultLowStreamProfileAsync(VapixCamera camera, CancellationToken ct);

        /// <summary>
        /// Updates the settings of a stream profile on the specified camera.
        /// </summary>
        /// <param name="camera">The camera which the stream profile is created for.</param>
        /// <param name="profile">The stream profile to update.</param>
        /// <param name="ct">A CancellationToken to cancel the request.</param>
        /// <returns>A task representing the asynchronous operation.</returns>
        /// <exception cref="VapixException">Thrown when an error has occured while communicating with the camera.</exception>
        Task UpdateStreamProfileAsync(VapixDevice camera, StreamProfile profile, CancellationToken ct);

        /// <summary>
        /// Removes the stream profiles from the camera.
        /// </summary>
        /// <param name="device">The camera to remove the stream profiles on.</param>
        /// <param name="profilesToRemove">The stream profiles to remove.</param>
        /// <returns>A task representing the asynchronous operation.</returns>
        /// <exception cref="VapixException">Thrown when an error has occured while communicating with the camera.</exception>
        Task RemoveStreamProfilesAsync(VapixDevice device, IEnumerable<StreamProfile> profilesToRemove);

        /// <summary>
        /// Removes the stream profile from the camera
        /// </summary>
        /// <param name="device">The device to remove the stream profile from.</param>
        /// <param name="profileId">The Id of the profile to remove.</param>
        /// <returns>A task representing the asynchronous operation.</returns>
        /// <exception cref="VapixException">Thrown when an error has occured while communicating with the camera.</exception>
        Task RemoveStreamProfileAsync(VapixDevice device, string profileId);

        /// <summary>
        /// Creates a list of stream profiles on the provided camera.
        /// </summary>
        /// <param name="camera">The camera on which uses should be created.</param>
        /// <param name="streamProfilesToAdd">The stream profiles to add to the camera.</param>
        /// <param name="ct">A CancellationToken to cancel the request.</param>
        /// <exception cref="VapixException">Thrown when an error has occured while communicating with the camera.</exception>
        Task CreateStreamProfilesAsync(VapixCamera camera, IEnumerable<StreamProfile> streamProfilesToAdd, CancellationToken ct);
    }
}
