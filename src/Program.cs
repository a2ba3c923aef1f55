/*
 * The start. With --probe-asiair <host> <device> it writes AsiAirDiscovery.Probe's JSON array to
 * standard output and exits without a window: AsiAirDiscovery starts this program that way for
 * every host it probes. Otherwise it opens the main window.
 */
namespace AirFits;

internal static class Program {
    [STAThread]
    private static void Main(string[] args) {
        if (args.Length == 3 && args[0] == "--probe-asiair") {
            Console.Out.Write(AsiAirDiscovery.Probe(args[1], args[2]));
            return;
        }
        Application.EnableVisualStyles();
        Application.SetCompatibleTextRenderingDefault(false);
        Application.Run(new MainWindow());
    }
}
