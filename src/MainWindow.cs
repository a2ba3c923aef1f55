/*
 * The main window joins the parts: the source share and device, Auto Configure (discovery, then
 * verification of the source), drive mapping and Explorer, the night theme controls, sounds, the
 * update-check switch, and the About and licence windows. The layout is built in the constructor.
 * When it is first shown it runs the daily update check. Errors are shown in the status line
 * through NetworkShare.DescribeError.
 */
using System.ComponentModel;
using System.Diagnostics;

namespace AirFits;

internal sealed class MainWindow : Form {
    /// <summary>Where the update check reads; AIRFITS_UPDATE_ADDRESS points it elsewhere for tries.</summary>
    internal static string UpdateAddress => Environment.GetEnvironmentVariable("AIRFITS_UPDATE_ADDRESS") ?? Updates.Address;

    /// <summary>
    /// Read once when the window is built. Source and Device take their starting values from it,
    /// and AutoConfigureAsync reads RecentIps from it.
    /// </summary>
    private readonly AsiAirSettings _settings = AsiAirSettings.Default;
    /// <summary>
    /// Every handler reads Source.Text at the moment it runs, so whatever the user has typed is
    /// what gets parsed, mapped or verified.
    /// </summary>
    internal readonly TextBox Source = new() { Width = 440, AccessibleName = "Source share" };
    internal readonly ComboBox Device = new() { DropDownStyle = ComboBoxStyle.DropDownList, Width = 140, BackColor = AppColors.Card, ForeColor = UiKit.Ink };
    internal readonly Label Status = new() { AutoSize = true, MaximumSize = new(580, 0), Margin = new(0, 10, 0, 0) };
    internal readonly IconToggle CheckUpdates = new() { OnGlyph = Glyph.Download, OffGlyph = Glyph.Download, AccessibleName = "Check for updates" };
    private readonly GlyphButton _autoConfigure;

    public MainWindow() {
        SuspendLayout();
        Text = "Air Fits";
        AutoScaleDimensions = new(96f, 96f);
        AutoScaleMode = AutoScaleMode.Dpi;
        FormBorderStyle = FormBorderStyle.FixedSingle;
        MaximizeBox = false;
        StartPosition = FormStartPosition.CenterScreen;
        ClientSize = new(640, 480);
        Font = new("Segoe UI", 9.5f);
        BackColor = UiKit.Base;
        ForeColor = UiKit.Ink;

        var stack = new FlowLayoutPanel { Dock = DockStyle.Fill, FlowDirection = FlowDirection.TopDown, WrapContents = false, Padding = new(20, 12, 20, 12) };
        stack.Controls.Add(LicenseDialog.BodyLabel("ASIAIR / Seestar shared folder or mapped network drive", UiKit.Ink, top: 0));
        Source.Text = _settings.Source;
        stack.Controls.Add(new InputBox(Source) { Width = 600, Margin = new(0, 6, 0, 0) });
        Device.Items.AddRange(new object[] { CaptureDevices.Asiair, CaptureDevices.Seestar });
        // Normalize turns any saved value, including null or unknown text, into one of the two
        // items just added. A value that does not contain "Seestar" becomes ASIAIR, so the list
        // never starts with nothing selected.
        Device.SelectedItem = CaptureDevices.Normalize(_settings.Device);
        UiKit.DarkList(Device);
        stack.Controls.Add(Row(LicenseDialog.BodyLabel("Device", UiKit.Ink, top: 6), Device));

        // Because the handler is async, the click returns at the first await and
        // AutoConfigureAsync carries on later on the UI thread.
        _autoConfigure = Button("Auto Configure", Glyph.Search, async (_, _) => await AutoConfigureAsync(), primary: true);
        stack.Controls.Add(Row(_autoConfigure,
            Button("Map network drive", Glyph.MapDrive, (_, _) => MapDrive()),
            Button("Open device in Explorer", Glyph.FolderOpen, (_, _) => OpenDevice())));
        stack.Controls.Add(Status);

        var brightness = new TrackBar {
            Minimum = NightTheme.MinBrightness, Maximum = NightTheme.MaxBrightness, Value = NightTheme.Brightness,
            TickFrequency = 25, Width = 150, AccessibleName = "Brightness"
        };
        brightness.ValueChanged += (_, _) => NightTheme.SetBrightness(brightness.Value);
        var tintPhotos = new IconToggle { Checked = NightTheme.TintPhotos, OnGlyph = Glyph.Camera, OffGlyph = Glyph.Camera, AccessibleName = "Tint photos" };
        tintPhotos.CheckedChanged += (_, _) => NightTheme.SetTintPhotos(tintPhotos.Checked);
        stack.Controls.Add(Row(NightTheme.Selector(), LicenseDialog.BodyLabel("Brightness", top: 24), brightness));

        var sounds = new IconToggle { Checked = UiSounds.Enabled, AccessibleName = "Sounds" };
        sounds.CheckedChanged += (_, _) => UiSounds.Enabled = sounds.Checked;
        // Checked is set before CheckedChanged is subscribed, so loading the stored value does not
        // write it straight back through SetEnabled. The sounds toggle above follows the same
        // order.
        CheckUpdates.Checked = Updates.Enabled(AppState.Directory);
        CheckUpdates.CheckedChanged += (_, _) => Updates.SetEnabled(AppState.Directory, CheckUpdates.Checked);
        stack.Controls.Add(Row(tintPhotos, LicenseDialog.BodyLabel("Tint photos", top: 8), sounds, LicenseDialog.BodyLabel("Sounds", top: 8),
            CheckUpdates, LicenseDialog.BodyLabel("Check for updates", top: 8)));

        stack.Controls.Add(Row(
            Button("About", Glyph.List, (_, _) => { using var about = new AboutDialog(); about.ShowDialog(this); }),
            Button("License", Glyph.Save, (_, _) => { using var license = new LicenseDialog(); license.ShowDialog(this); })));

        Controls.Add(stack);
        // The header is added after the Fill panel, so Windows Forms docks it first and it takes
        // the top 64 pixels. The stack then fills what is left; swapping the two Add calls would
        // let the stack lie under the header.
        Controls.Add(new StarfieldHeader { Dock = DockStyle.Top, Height = 64 });
        ResumeLayout(false);
        PerformLayout();
        NightTheme.Attach(this);
        // The check waits for Shown, so the update prompt has a visible owner window to sit over.
        Shown += async (_, _) => await CheckForUpdatesAsync();
    }

    /// <summary>
    /// A primary button gets Tag "Primary", accent colours and a bold copy of the form font. Other
    /// buttons use the card colours.
    /// </summary>
    private GlyphButton Button(string text, string glyph, EventHandler click, bool primary = false) {
        var button = new GlyphButton {
            Text = text, Glyph = glyph, Tag = primary ? "Primary" : null,
            BackColor = primary ? AppColors.Accent : AppColors.Card, ForeColor = primary ? UiKit.Base : UiKit.Ink,
            AutoSize = true, Padding = new(10, 3, 12, 3), MinimumSize = new(0, 34), Margin = new(0, 0, 8, 0)
        };
        if (primary) button.Font = new(Font, FontStyle.Bold);
        button.Click += click;
        return button;
    }

    /// <summary>
    /// Each row auto-sizes, does not wrap and sits 12 pixels below the row before it. Controls
    /// appear in the order they are passed.
    /// </summary>
    private static FlowLayoutPanel Row(params Control[] controls) {
        var row = new FlowLayoutPanel { AutoSize = true, WrapContents = false, Margin = new(0, 12, 0, 0) };
        row.Controls.AddRange(controls);
        return row;
    }

    private void ShowStatus(string text, Color color) { Status.Text = text; Status.ForeColor = NightTheme.Tint(color); }

    /// <summary>Searches for the device (the source's host first), puts the first share found into the source, then verifies it.</summary>
    internal async Task AutoConfigureAsync() {
        string device = (string)Device.SelectedItem;
        string[] remembered = _settings.RecentIps;
        try { remembered = [NetworkShare.BrowseDevicePath(Source.Text).TrimStart('\\'), .. remembered]; } catch (ArgumentException) { }
        // Disabling the button stops a second click from starting an overlapping search. The
        // finally block enables it again on every path.
        _autoConfigure.Enabled = false;
        try {
            // The Progress object is created on the UI thread, so each report is posted back there
            // and ShowStatus can safely change the label.
            string[] found = await AsiAirDiscovery.FindAsync(remembered, new Progress<string>(text => ShowStatus(text, AppColors.Muted)),
                CancellationToken.None, device);
            // When nothing is found, the source the user typed is verified as it stands.
            if (found.Length > 0) Source.Text = found[0];
            await AsiAirDiscovery.VerifySourceAsync(Source.Text, device, CancellationToken.None);
            ShowStatus($"{CaptureDevices.Normalize(device)} share confirmed: {Source.Text}", UiKit.Good);
        } catch (Exception ex) when (ex is ArgumentException or IOException or Win32Exception) {
            ShowStatus(NetworkShare.DescribeError(ex), UiKit.Danger);
        } finally {
            _autoConfigure.Enabled = true;
        }
    }

    internal void MapDrive() {
        try {
            // NormalizeSource runs first, so a bad source fails with its ArgumentException before
            // any dialog opens. A null result, when the dialog is cancelled or gives no letter,
            // leaves Source and Status unchanged.
            if (NetworkShare.MapDrive(Handle, NetworkShare.NormalizeSource(Source.Text)) is { } drive) {
                // The message is built before Source is replaced, so it names the share that was
                // mapped.
                ShowStatus($"{Source.Text} is mapped as {drive}", UiKit.Good);
                Source.Text = drive;
            }
        } catch (Exception ex) when (ex is ArgumentException or Win32Exception) {
            ShowStatus(NetworkShare.DescribeError(ex), UiKit.Danger);
        }
    }

    internal void OpenDevice() {
        try {
            // The quotes keep a path containing spaces as a single argument to explorer.exe. The
            // Process returned is disposed at once rather than waited on.
            Process.Start(new ProcessStartInfo("explorer.exe", "\"" + NetworkShare.BrowseDevicePath(Source.Text) + "\"") { UseShellExecute = false })?.Dispose();
        } catch (Exception ex) when (ex is ArgumentException or Win32Exception) {
            ShowStatus(NetworkShare.DescribeError(ex), UiKit.Danger);
        }
    }

    /// <summary>Once a day, when enabled: fetches the announcement and offers a newer version that was not skipped.</summary>
    internal async Task CheckForUpdatesAsync() {
        string data = AppState.Directory;
        if (!Updates.Enabled(data) || !Updates.DueToday(data)) return;
        UpdateInfo? info = await Updates.FetchAsync(Updates.Running, UpdateAddress);
        // Updates.Checked runs after the fetch whatever it returned, null included, before any
        // version test.
        Updates.Checked(data);
        // The prompt appears only for a version newer than the running one that is not the
        // recorded skipped version.
        if (info is null || !Updates.IsNewer(info.Version, Updates.Running) || Updates.Skipped(data) == info.Version) return;
        DialogResult answer = MessageBox.Show(this,
            $"Air Fits {info.Version} is available.\n\n{info.Notes}\n\nDownload: {info.Download}\n\nOpen the download page now? No skips this version.",
            "Update available", MessageBoxButtons.YesNoCancel, MessageBoxIcon.Information);
        // Yes opens the download page and No records this version as skipped. Cancel records
        // nothing, so the same version can be offered again at a later check.
        if (answer == DialogResult.Yes) Process.Start(new ProcessStartInfo(info.Download) { UseShellExecute = true })?.Dispose();
        else if (answer == DialogResult.No) Updates.Skip(data, info.Version);
    }
}
