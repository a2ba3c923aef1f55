/*
 * Immutable options record; init-only properties mean changes come from with-expressions, and
 * Default supplies starting values.
 */
using System;
using System.IO;

namespace AirFits;

sealed record AsiAirSettings(string Source, string Destination, bool ResumeOnLaunch)
{
    public string SeestarModelOverride { get; init; } = "";
    public string Device { get; init; } = CaptureDevices.Asiair;
    public string[] RecentIps { get; init; } = [];
    public bool SoundsEnabled { get; init; } = true;
    public bool DeleteAfterVerifiedDownload { get; init; }

    /// <summary>
    /// Builds a new instance on each access, using the current user's desktop folder.
    /// </summary>
    public static AsiAirSettings Default => new(
        @"\\asiair\EMMC Images",
        Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory), "Air_Fits"),
        false);
}
