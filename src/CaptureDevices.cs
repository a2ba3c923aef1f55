/*
 * The two kinds of capture device: their canonical names (as IdentifyDevice returns them), the
 * host names they answer to by default, and where each keeps its captures on a share.
 */
namespace AirFits;

internal static class CaptureDevices {
    public const string Asiair = "ASIAIR", Seestar = "Seestar";

    public static string Normalize(string? device) =>
        device?.IndexOf(Seestar, StringComparison.OrdinalIgnoreCase) >= 0 ? Seestar : Asiair;

    public static string DefaultHost(string device) => Normalize(device).ToLowerInvariant();

    /// <summary>A Seestar keeps its captures in MyWorks; an ASIAIR at the share root.</summary>
    public static string StorageFolder(string share, string device, Func<string, bool> exists) {
        string works = share.TrimEnd('\\') + @"\MyWorks";
        return Normalize(device) == Seestar && exists(works) ? works : share;
    }
}
