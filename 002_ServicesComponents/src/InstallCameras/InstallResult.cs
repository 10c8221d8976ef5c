/*
 * Holds the InstallCamera sequence passed in at construction and exposes it unchanged as
 * FailedCameras.
 */
namespace Services.Components.InstallCameras
{
	using System.Collections.Generic;

	public class InstallResult
	{
		public InstallResult(IEnumerable<InstallCamera> failedCameras)
		{
			this.FailedCameras = failedCameras;
		}

		public IEnumerable<InstallCamera> FailedCameras { get; private set; }
	}
}
