/*
 * Exercises the windows and the update logic: every form is painted under several palettes, the
 * update switch is saved to a file and decides whether a check runs, and update announcements are
 * parsed and their versions compared. Paint shows a form, pumps pending messages and renders it
 * off-screen, so layout and drawing code actually run.
 */
namespace AirFits.Tests;

/// <summary>
/// xUnit never runs tests of one collection in parallel, which matters because the palette and data
/// folder are shared.
/// </summary>
[Collection("Windows")]
public class WindowTests {
    private static void Paint(Form form) {
        form.Show();
        Application.DoEvents();
        // Bitmap throws on a zero size, so each side is at least one pixel.
        using var bitmap = new Bitmap(Math.Max(1, form.Width), Math.Max(1, form.Height));
        form.DrawToBitmap(bitmap, new Rectangle(Point.Empty, form.Size));
    }

    [Fact]
    public void WindowsPaintInEveryLookAndFollowThePalette() {
        using var window = new MainWindow();
        Paint(window);
        var selector = LicenseTests.Controls(window).OfType<ComboBox>().Single(c => c.AccessibleName == "Night colors");
        var seen = new HashSet<Color>();
        try {
            // Indices 11 and 12 pick the two special looks and 1 and 0 pick Standard; four
            // distinct back colors are expected.
            foreach (int palette in new[] { 11, 12, 1, 0 }) {
                selector.SelectedIndex = palette;
                Assert.Equal(palette == 11 ? UiLook.MissionControl : palette == 12 ? UiLook.Starship : UiLook.Standard, NightTheme.Look);
                Paint(window);
                using (var about = new AboutDialog()) Paint(about);
                using (var license = new LicenseDialog()) Paint(license);
                seen.Add(window.BackColor);
            }
        } finally {
            // NightTheme is static, so the palette is reset for later tests.
            selector.SelectedIndex = 0;
        }
        Assert.Equal(4, seen.Count);
    }

    [Fact]
    public async Task UpdateSwitchStopsAndRestoresTheCheck() {
        string data = AppState.Directory, lastCheck = Path.Combine(data, "airfits-last-update-check.txt");
        using (var window = new MainWindow()) {
            window.CheckUpdates.Checked = false;
            Assert.Equal("off", File.ReadAllText(Path.Combine(data, "airfits-check-updates.txt")));
        }
        // Deleting the file lets the next checks show whether a check ran.
        File.Delete(lastCheck);
        using (var window = new MainWindow()) {
            Assert.False(window.CheckUpdates.Checked);
            await window.CheckForUpdatesAsync();
            Assert.False(File.Exists(lastCheck));
            window.CheckUpdates.Checked = true;
            await window.CheckForUpdatesAsync();
            Assert.True(File.Exists(lastCheck));
        }
    }

    [Fact]
    public void AnnouncementMustNameTheProductAndUseHttps() {
        Assert.NotNull(Updates.Parse("""{"product":"AIRFITS","version":"1.5","download":"https://x/y"}"""));
        Assert.Null(Updates.Parse("""{"product":"Other","version":"1.5","download":"https://x/y"}"""));
        Assert.Null(Updates.Parse("""{"product":"Air Fits","version":"v1.5","download":"https://x/y"}"""));
        Assert.Null(Updates.Parse("""{"product":"Air Fits","version":"1.5","download":"http://x/y"}"""));
        // Versions compare part by part as numbers, and a missing part equals zero.
        Assert.True(Updates.IsNewer("1.10", "1.9.3"));
        Assert.False(Updates.IsNewer("1.5", "1.5.0"));
    }
}
