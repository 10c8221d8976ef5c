/*
 * Fixed firmware version thresholds, parsed once into System.Version values for numeric
 * comparison.
 */
using System;

namespace Services.Components.Cameras
{
	public static class FirmwareVersion
	{
		public readonly static Version
			MinimumSupportedVersion = new Version( "5.40" ),
				MinimumViewAreasVersion = new Version( "5.50" );
	}
}
