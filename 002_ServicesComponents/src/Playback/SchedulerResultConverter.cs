/*
 * Maps a recording search outcome onto a scheduler result with one case per search result type.
 * Only Ok consults the found flag.
 */
namespace Services.Components.Playback {
	using Telvonex.Core.Contracts;
	using Services.Components.Recordings;
	public static class SchedulerResultConverter {
		public static SchedulerResult ToSchedulerResult(SearchResultType searchResultType, bool anyRecordingsFound) {
			switch (searchResultType) {
				case SearchResultType.None:
					return SchedulerResult.None;

				case SearchResultType.Ok:
					// A successful search splits two ways: true gives RecordingsFound, false gives
					// NoRecordingsFound.
					return (anyRecordingsFound) ? SchedulerResult.RecordingsFound : SchedulerResult.NoRecordingsFound;

				case SearchResultType.NoContact:
					return Services.Components.Playback.SchedulerResult.NoContact;

				case SearchResultType.InvalidCredentials:
					return Services.Components.Playback.SchedulerResult.InvalidCredentials;

				case SearchResultType.VapixError:
					return Services.Components.Playback.SchedulerResult.VapixError;

				case SearchResultType.Canceled:
					return Services.Components.Playback.SchedulerResult.Canceled;

				case SearchResultType.Incapable:
					return Services.Components.Playback.SchedulerResult.Incapable;

				default:
					// Values not matched above, including undefined casts of the enum, fail
					// through the asserter's exception rather than falling back to a default
					// result.
					throw Asserter.FailException("Unknown search result: {0}", searchResultType);
			}
		}
	}
}
