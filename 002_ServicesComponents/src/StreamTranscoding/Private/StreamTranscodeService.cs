/*
 * Decodes a camera recording between two times into a list of JPEG frames. GetImagesAsync checks
 * its arguments, creates a fresh frame receiver and builds a filter chain. In the chain, a
 * recording output thread feeds a progress-report filter, which feeds the transcode filter, which
 * writes into the receiver. A runner executes that thread. When it completes, the receiver's
 * collected frames are returned. A MediaException raised along the way is rethrown as
 * TranscodeStreamException wrapping it.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Telvonex.Core.Contracts;
using Telvonex.Core.Exceptions;
using Telvonex.Core.Logging;
using Telvonex.Core.Threading;
using Telvonex.MediaStreaming;
using Services.Components.Cameras;
using Services.Components.MediaStreaming;
using System.Collections.Generic;

namespace Services.Components.StreamTranscoding.Private
{
    internal class StreamTranscodeService : IStreamTranscodeService
    {
        /// <summary>
        /// Factories are used so that each call gets its own receiver, transcoder and runner, and
        /// concurrent requests share no chain state.
        /// </summary>
        private readonly IFilterThreadProvider filterThreadProvider;
        private readonly Func<IFilterThread, IFilterChainRunner> filterChainRunnerProvider;
        private readonly Func<IMediaFrameTranscodeFilter> mediaFrameTranscoderProvider;
        private readonly Func<IMediaFrameReceiver> jpegFrameReceiverProvider;
        private static readonly TimeSpan ProgressInterval = TimeSpan.FromSeconds(0.5);

        public StreamTranscodeService(
            IFilterThreadProvider filterThreadProvider, 
            Func<IFilterThread, IFilterChainRunner> filterChainRunnerProvider, 
            Func<IMediaFrameTranscodeFilter> mediaFrameTranscoderProvider, 
            Func<IMediaFrameReceiver> jpegFrameReceiverProvider)
        {
            this.filterThreadProvider = filterThreadProvider;
            this.filterChainRunnerProvider = filterChainRunnerProvider;
            this.mediaFrameTranscoderProvider = mediaFrameTranscoderProvider;
            this.jpegFrameReceiverProvider = jpegFrameReceiverProvider;
        }

        public Task<IList<JpegFrame>> GetImagesAsync(Camera camera, string recordingId, DateTime startTime,
            DateTime stopTime, IProgressProducer<double> progressProducer = null, CancellationToken cancellationToken = default(CancellationToken))
        {
            Parameter.RequiresNotNull(camera, nameof(camera));
            Parameter.RequiresNotNullOrWhiteSpace(recordingId, nameof(recordingId));
            // Equal times are rejected as well, which keeps the duration used as the progress
            // divisor nonzero.
            Parameter.Requires(startTime < stopTime, "Start time must be less than stop time");

            // The receiver is created here and not inside the session so the continuation below
            // can read its Frames after the run.
            IMediaFrameReceiver jpegFrameReceiver = jpegFrameReceiverProvider();
            var session = GetFilterThreadSessionAsync(camera, recordingId, startTime, stopTime, jpegFrameReceiver, progressProducer, cancellationToken);
            return session
                .Catch()
                .ExceptionAndThrow<MediaException>(ex => { throw new TranscodeStreamException("Failed to decode stream", ex); })
                .Then(() => { return jpegFrameReceiver.Frames; }); 
        }

        private Task GetFilterThreadSessionAsync(Camera camera, string recordingId, DateTime startTime, DateTime stopTime, IMediaFrameWriteFilter jpegFrameReceiver,
            IProgressProducer<double> progressProducer, CancellationToken cancellationToken)
        {
            Log.Debug("GetFilterThreadSessionTask, camera: {0}, recording: {1}", camera.Id, recordingId);

            var mediaServerInformation = new MediaServerInformation
                (camera.Address, camera.Port, camera.Credentials, camera.VideoSourceIndex);

            var duration = stopTime - startTime;
            // Progress callbacks carry time deltas, which are summed here, not absolute positions.
            var totalReportedTime = new TimeSpan();
            var progressReporter = new Telvonex.Core.Threading.Progress<TimeSpan>(relativeTime =>
            {
                totalReportedTime += relativeTime;
                if (progressProducer != null)
                {
                    // Reports a fraction of the requested span. For example, a 10 s span with 2.5
                    // s summed reports 0.25. The value is not clamped.
                    progressProducer.Report(totalReportedTime.Ticks / (double)duration.Ticks);
                }
            });

            var frameTranscodeFilter = mediaFrameTranscoderProvider();
            // Outputs are wired from the end of the chain backwards, so each filter has its
            // consumer before the thread starts.
            frameTranscodeFilter.Output = jpegFrameReceiver;
            var progressReportFilter = new ProgressReportFilter(ProgressInterval, progressReporter)
            { Output = frameTranscodeFilter };

            IFilterThread filterThread = filterThreadProvider.CreateRecordingOutputThread(
                mediaServerInformation, recordingId, startTime, stopTime, progressReportFilter,
                "TranscodeFrames", 30, discardAudio: true);

            IFilterChainRunner filterChainRunner = filterChainRunnerProvider(filterThread);

            // The token is passed to the runner, so cancelling stops the chain rather than only
            // the await.
            return filterChainRunner.ExecuteAsync(cancellationToken);
        }     
    }
}
