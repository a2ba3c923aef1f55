/*
 * Where the program keeps its files: theme.json, the update-check records and the licence.
 */
namespace AirFits;

internal static class AppState {
    public static string Directory =>
        Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "AirFits");
}
