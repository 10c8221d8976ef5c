/*
 * Searches recordings on every camera known to the camera service, one task per camera, and passes
 * those tasks to SearchStarted subscribers without waiting for them. Each camera task loads its
 * capabilities, reads the camera's clock offset, and lists recordings over VAPIX. It then converts
 * each recording into a Recording with an adjusted stop time, a frame rate and a category, and
 * trims overlaps. Known camera failures become result types inside the task and are not thrown to
 * the caller. The event is raised once per Search, after every task has started, so subscribers
 * must attach before calling Search.
 */
namespace Services.Components.Recordings
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Net;
    using System.Threading;
    using System.Threading.Tasks;

    using Telvonex.Core;
    using Telvonex.Core.Contracts;
    using Telvonex.Core.Logging;
    using Telvonex.Vapix;
    using Telvonex.Vapix.Recordings;

    using Cameras;
    using CameraCapabilities;

    using Playback.Scheduling;

    using RecordConfiguration;

    public class RecordingService : IRecordingService
    {
        /// <summary>
        /// A VAPIX frame rate is split on this character into a numerator and a denominator, which
        /// are divided: "25:1" gives 25 and "30000:1001" gives about 29.97.
        /// </summary>
        private const char FrameRateSeparator = ':';

        private readonly ICameraService cameraService;

        private readonly ICapabilitiesService capabilitiesService;

        private readonly IRecordingClient recordingClient;

        private readonly ITimeSource timeSource;

        /// <summary>
        /// The three rule-name settings hold prefixes that ToRecordingCategory matches against each
        /// recording's event id.
        /// </summary>
        private readonly IContinuousActionRuleNameSetting continuousActionRuleNameSetting;

        private readonly IMotionActionRuleNameSetting motionActionRuleNameSetting;

        private readonly ILowActionRuleNameSetting lowActionRuleNameSetting;

        /// <summary>
        /// Supplies the camera clock offset for each search and turns a recording's raw stop time
        /// into the adjusted stop time.
        /// </summary>
        private readonly ITimeDifferenceHelper timeDifferenceHelper;

        public RecordingService(ICameraService cameraService, ICapabilitiesService capabilitiesService, IRecordingClient recordingClient, ITimeSource timeSource, IContinuousActionRuleNameSetting continuousActionRuleNameSetting, IMotionActionRuleNameSetting motionActionRuleNameSetting, ILowActionRuleNameSetting lowActionRuleNameSetting, ITimeDifferenceHelper timeDifferenceHelper)
        {
            this.cameraService = cameraService;
            this.capabilitiesService = capabilitiesService;
            this.recordingClient = recordingClient;
            this.timeSource = timeSource;
            this.continuousActionRuleNameSetting = continuousActionRuleNameSetting;
            this.motionActionRuleNameSetting = motionActionRuleNameSetting;
            this.lowActionRuleNameSetting = lowActionRuleNameSetting;
            this.timeDifferenceHelper = timeDifferenceHelper;
        }

        public event EventHandler<SearchStartedEventArgs> SearchStarted;

        /// <summary>
        /// Returns as soon as every task has started. Each async call runs synchronously only up to
        /// its first await, so cameras are searched concurrently. All tasks share a single
        /// searchTime read before any task starts, so every camera measures relevance and stop-time
        /// adjustment against the same instant.
        /// </summary>
        public void Search(DateTimeInterval searchInterval, CancellationToken ct)
        {
            var cameraSearchTaskMap = new System.Collections.Generic.Dictionary<CameraId, Task<RecordingSearchResult>>();
            DateTime searchTime = this.timeSource.GetUtcTime();

            // start searching on all cameras
            foreach (Camera camera in this.cameraService.Cameras)
            {
                // Uses indexer assignment, so if two cameras share an id, the later task replaces
                // the earlier one in the map, and the earlier task keeps running with no entry.
                cameraSearchTaskMap[camera.Id] = this.SearchCameraRecordingsAsync(
                    searchTime,
                    searchInterval,
                    camera,
                    ct);
            }

            // notify subscribers that the search has started
            this.OnSearchStarted(new SearchStartedEventArgs(cameraSearchTaskMap, searchTime, searchInterval));
        }

        /// <summary>
        /// An override that skips the base call suppresses both the log line and the event.
        /// </summary>
        protected virtual void OnSearchStarted(SearchStartedEventArgs e)
        {
            Log.Info("Recording search started, Search interval: {0}", e.SearchInterval);
            this.RaiseEvent(this.SearchStarted, e);
        }

        /// <summary>
        /// Maps the listed exceptions to result types, so consumers of the task map usually see a
        /// status rather than a faulted task. Cancellation through ct ends as Canceled. A removed
        /// camera is reported as NoContact, the same as an unreachable one.
        /// </summary>
        private async Task<RecordingSearchResult> SearchCameraRecordingsAsync(DateTime searchTime, DateTimeInterval searchInterval, Camera camera, CancellationToken ct)
        {
            try
            {
                Capabilities capabilities = await this.capabilitiesService.GetCapabilitiesAsync(camera.Id);

                return await this.SearchIfCapableAsync(camera, capabilities, searchTime, searchInterval, ct);
            }
            catch (OperationCanceledException)
            {
                Log.Info("Recording search canceled camera {0}, interval: {1}", camera.Id, searchInterval);
                return new RecordingSearchResult(camera.Id, searchInterval, SearchResultType.Canceled);
            }
            catch (InvalidCredentialsException)
            {
                Log.Warn("Recording search invalid credentials camera {0}", camera.Id);
                return new RecordingSearchResult(camera.Id, searchInterval, SearchResultType.InvalidCredentials);
            }
            catch (NoContactException e)
            {
                // A no-contact error that wraps an HTTP 400 is reported as Ok with no recordings,
                // so the camera is not marked unreachable.
                if (IsCameraDatabaseWriteError(e))
                {
                    Log.Warn("Storage error probably because of camera database write error");

                    return new RecordingSearchResult(camera.Id, searchInterval, SearchResultType.Ok);
                }

                Log.Warn("No contact camera {0}", camera.Id);
                return new RecordingSearchResult(camera.Id, searchInterval, SearchResultType.NoContact);
            }
            catch (VapixException e)
            {
                Log.Warn("VAPIX exception camera {0}, {1}", camera.Id, e);
                return new RecordingSearchResult(camera.Id, searchInterval, SearchResultType.VapixError);
            }
            catch (CameraRemovedException)
            {
                Log.Warn("Camera camera {0} removed", camera.Id);
                return new RecordingSearchResult(camera.Id, searchInterval, SearchResultType.NoContact);
            }
        }

        /// <summary>
        /// Returns true only when the inner exception is a WebException with ProtocolError status
        /// and an HttpWebResponse whose code is 400 Bad Request. Any other inner exception, or none
        /// at all, gives false.
        /// </summary>
        private static bool IsCameraDatabaseWriteError(NoContactException e)
        {
            var webException = e.InnerException as WebException;

            if (webException != null)
            {
                var response = webException.Response as HttpWebResponse;

                if (response != null 
                    && webException.Status == WebExceptionStatus.ProtocolError 
                    && response.StatusCode == HttpStatusCode.BadRequest)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// If the interval starts after searchTime, there can be no recordings yet, so Ok with an
        /// empty list is returned without contacting the camera. For example, a searchTime of 10:00
        /// and a start of 10:05 are skipped, while a start equal to searchTime is searched.
        /// Capabilities are used only for the multiple-port flag.
        /// </summary>
        private async Task<RecordingSearchResult> SearchIfCapableAsync(Camera camera, Capabilities capabilities, DateTime searchTime, DateTimeInterval searchInterval, CancellationToken ct)
        {
            if (searchTime < searchInterval.Start)
            {
                Log.Info("Search is not relevant {0} < {1}", searchTime, searchInterval.Start);
                return new RecordingSearchResult(camera.Id, searchInterval, SearchResultType.Ok);
            }

            Log.Info("Starting search camera id: {0}", camera.Id);

            var usedVideoSource = new VapixVideoSource(
                camera.Address,
                camera.Port,
                camera.Credentials,
                camera.VideoSourceIndex,
                capabilities.IsMultiplePortDevice);

            // The offset is fetched once per camera, before the listing, and reused for every
            // recording's stop-time adjustment.
            TimeSpan timeDifference = await this.timeDifferenceHelper.GetTimeDifferenceAsync(usedVideoSource, ct);
            var searchOptions = new SearchOptions(searchInterval.Start, searchInterval.End);

            IEnumerable<VapixRecording> vapixRecordings = await this.recordingClient.ListRecordingsAsync(
                usedVideoSource,
                searchOptions,
                ct);

            // The Select is lazy: conversion runs, and any exception from it is thrown, only when
            // ToList enumerates on the next line.
            IEnumerable<Recording> convertedRecordings = vapixRecordings
                .Select(vapixRecording => this.TryConvertRecording(vapixRecording, searchTime, timeDifference))
                .Where(recording => recording != null);

            // Overlap trimming sees only converted recordings, after invalid and zero-length ones
            // have been removed.
            var recordings = RecordingSplitter.TrimOverlappingRecordings(convertedRecordings).ToList();

            Log.Info(
                "Search successful on camera {0}. Found {1} recordings; Search interval: {2}",
                camera.Id,
                recordings.Count,
                searchInterval);

            return new RecordingSearchResult(camera.Id, searchInterval, recordings);
        }

        /// <summary>
        /// Returns null for recordings to skip: missing start times, missing video info, unknown
        /// status, or no positive duration after adjustment. A frame rate that does not parse
        /// throws instead, which ends the search for that whole camera.
        /// </summary>
        private Recording TryConvertRecording(
            VapixRecording vapixRecording,
            DateTime searchTime,
            TimeSpan timeDifference)
        {
            if (!vapixRecording.StartTime.HasValue
                || !vapixRecording.StartTimeLocal.HasValue
                || vapixRecording.VideoInfo == null
                || vapixRecording.Status == RecordingStatus.Unknown)
            {
                Log.Warn("Recording: {0} is invalid", vapixRecording.RecordingId);
                return null;
            }

            DateTime startTime = vapixRecording.StartTime.Value;
            DateTimeOffset startTimeLocal = vapixRecording.StartTimeLocal.Value;
            DateTime? stopTime = vapixRecording.StopTime;
            // The raw stop time may be null; the helper also gets the search time, the local start
            // time and the offset to produce a concrete end.
            DateTime adjustedStopTime = this.timeDifferenceHelper.GetAdjustedStopTime(searchTime, startTime, startTimeLocal, stopTime, timeDifference);

            // Duration is measured from the UTC start. For example, a start of 10:00:00 and an
            // adjusted stop of 10:00:00 give zero, so the recording is dropped.
            if ((adjustedStopTime - startTime) <= TimeSpan.Zero)
            {
                Log.Warn("Recording without duration found - ignoring");

                return null;
            }

            string[] frameParts = vapixRecording.VideoInfo.FrameRate.Split(FrameRateSeparator);

            // Exactly two numeric parts are required, so "25" or "25:1:1" throw.
            if (frameParts.Count() != 2
                || !float.TryParse(frameParts[0], out float numerator)
                || !float.TryParse(frameParts[1], out float denominator))
            {
                throw new VapixProtocolException("Error parsing FrameRate. Invalid format: " + vapixRecording.VideoInfo.FrameRate, null);
            }

            return new Recording(
                vapixRecording.RecordingId,
                vapixRecording.DiskId,
                vapixRecording.VideoInfo.Width,
                vapixRecording.VideoInfo.Height,
                numerator / denominator,
                startTime,
                adjustedStopTime,
                this.ToRecordingCategory(vapixRecording.EventId),
                vapixRecording.Status,
                vapixRecording.Locked);
        }

        /// <summary>
        /// Matches case-insensitive prefixes in the order continuous, motion, low, and the first
        /// match wins. For example, with a motion setting of "motion", the event id "Motion_02"
        /// maps to Motion unless it also starts with the continuous value. An id matching none of
        /// the prefixes maps to Unknown.
        /// </summary>
        private RecordingCategory ToRecordingCategory(string eventId)
        {
            if (eventId.StartsWith(this.continuousActionRuleNameSetting.Value, StringComparison.OrdinalIgnoreCase))
            {
                return RecordingCategory.Continuous;
            }

            if (eventId.StartsWith(this.motionActionRuleNameSetting.Value, StringComparison.OrdinalIgnoreCase))
            {
                return RecordingCategory.Motion;
            }

            if (eventId.StartsWith(this.lowActionRuleNameSetting.Value, StringComparison.OrdinalIgnoreCase))
            {
                return RecordingCategory.Low;
            }

            return RecordingCategory.Unknown;
        }

        /// <summary>
        /// The handler arrives as a parameter copy, so the null check and the call see the same
        /// delegate even if subscribers change in between.
        /// </summary>
        private void RaiseEvent<T>(EventHandler<T> handler, T e) where T : EventArgs
        {
            if (handler != null)
            {
                handler(this, e);
            }
        }
    }
}
