using System.Threading.Tasks;
using Telvonex.Core;
using Telvonex.Core.DependencyInjection;

namespace Services.Components.CameraDiscovery.InternetCameras
{
    /// <summary>
    /// One shared instance, so Cancel reaches the download started through any caller.
    /// </summary>
    [SingleInstance]
    public interface IInternetCameraDownloadService
    {
        /// <summary>
        /// Downloads the list from the back end
        /// in the already running task the new list of sites will be saved in the local store background task
        /// </summary>
        Task DownloadAsync();

        /// <summary>
        /// Updates the list from the back end
        /// No saving will be done by the background task
        /// </summary>
        Task UpdateAsync();

        /// <summary>
        /// Will cancel the download task
        /// </summary>
        void Cancel();
    }
}
