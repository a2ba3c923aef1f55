/*
 * Runs before any test: the program's data folder and the mapped-drive list go to a fresh
 * folder, the fallback host of the discovery and the update address point at this machine.
 */
using System.Runtime.CompilerServices;

namespace AirFits.Tests;

internal static class TestSetup {
    public static readonly string Home = Path.Combine(Path.GetTempPath(), "airfits-tests-" + Guid.NewGuid().ToString("N"));

    [ModuleInitializer]
    internal static void Start() {
        Directory.CreateDirectory(Home);
        Environment.SetEnvironmentVariable("HOME", Home);
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", Home);
        Environment.SetEnvironmentVariable("AIRFITS_FALLBACK_HOST", "127.0.0.1");
        Environment.SetEnvironmentVariable("AIRFITS_UPDATE_ADDRESS", "https://127.0.0.1:1/airfits-latest.json");
        // No message loop runs here, so awaits in the windows go on without one.
        WindowsFormsSynchronizationContext.AutoInstall = false;
    }
}
