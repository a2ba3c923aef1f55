/*
 * Mono's Windows Forms has no Control.DeviceDpi and no Control.LogicalToDeviceUnits, which these
 * controls call while they lay out and paint. Members of the same names give the same values from
 * the screen's DPI.
 */
namespace AirFits;

internal static class ScreenDpi {
    public static readonly int Value = Read();

    private static int Read() {
        using Graphics g = Graphics.FromHwnd(IntPtr.Zero);
        return (int)Math.Round(g.DpiX);
    }

    public static int Scale(int value) => (int)Math.Round(value * (Value / 96.0));
}

partial class InputBox {
    private new int LogicalToDeviceUnits(int value) => ScreenDpi.Scale(value);
}

partial class StarfieldHeader {
    private new int DeviceDpi => ScreenDpi.Value;
    private new int LogicalToDeviceUnits(int value) => ScreenDpi.Scale(value);
}

partial class IconToggle {
    private new int LogicalToDeviceUnits(int value) => ScreenDpi.Scale(value);
}

partial class AboutDialog {
    private new int DeviceDpi => ScreenDpi.Value;
}
