/*
 * Exposes the persisted show-video-in-thumbnails setting as one shared property and raises
 * VideoInThumbnailsChanged with the new value whenever a set actually changes it.
 */
using System;
using Telvonex.Core.DependencyInjection;
using Telvonex.Core.Logging;

namespace Services.Components.LiveView
{
    [SingleInstance]
    internal class ThumbnailDisplayService : IThumbnailDisplayService
    {
        #region Dependencies

        private readonly Playback.IShowVideoInThumbnailsSetting showVideoInThumbnailsSetting;

        #endregion

        public event EventHandler<VideoInThumbnailsEventArgs> VideoInThumbnailsChanged;

        public ThumbnailDisplayService(Playback.IShowVideoInThumbnailsSetting showVideoInThumbnailsSetting)
            => this.showVideoInThumbnailsSetting = showVideoInThumbnailsSetting;

        public bool ShowVideoInThumbnails
        {
            get { return showVideoInThumbnailsSetting.Value; }
            set
            {
                // Setting the current value does nothing: no log entry, no store, no event.
                if (value == showVideoInThumbnailsSetting.Value) return;
                Log.Info("ControlEvent - Show video in thumbnails set to {0}", value);
                // The value is stored before the event fires, so handlers that read
                // ShowVideoInThumbnails already see the new value.
                showVideoInThumbnailsSetting.Value = value;
                OnVideoInThumbnailsChanged(value);
            }
        }

        private void OnVideoInThumbnailsChanged(bool isShowingVideo)
        {
            RaiseEvent(VideoInThumbnailsChanged, new VideoInThumbnailsEventArgs(isShowingVideo));
        }

        private void RaiseEvent<T>(EventHandler<T> handler, T e) where T : EventArgs
        {
            // With no subscribers the handler is null and nothing is invoked.
            handler?.Invoke(this, e);
        }
    }

    public class VideoInThumbnailsEventArgs : EventArgs
    {
        public VideoInThumbnailsEventArgs(bool isShowingVideo) => IsShowingVideo = isShowingVideo;

        /// <summary>
        /// Holds the value that was just stored: true when video is shown in thumbnails.
        /// </summary>
        public bool IsShowingVideo { get; private set; }
    }
}
