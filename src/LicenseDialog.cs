/*
 * Provides a licence window and helpers for reaching the telescope's network share. LicenseDialog
 * builds its whole layout in the constructor, shows the licence or trial state read from License,
 * and passes a pasted key to License.Activate, then shows either the returned error or a success
 * message. NetworkShare turns typed input into a canonical UNC path, resolving drive letters
 * through WNetGetConnectionW, and opens the Windows connect dialog. Parsing failures are
 * ArgumentExceptions whose messages DescribeError returns unchanged, so those messages double as
 * user-facing text.
 */
using System.ComponentModel;
using System.Diagnostics;
using System.Runtime.InteropServices;

namespace AirFits;

internal sealed class LicenseDialog : Form {
    /// <summary>The page where a full key can be bought.</summary>
    internal const string KeyPage = "https://shop.example/airfits/#key";

    private readonly TextBox _key;
    private readonly Label _state;
    private readonly Label _message;

    /// <param name="blocked">What couldn't be used — null when the window was opened normally.</param>
    public LicenseDialog(string? blocked = null) {
        // Layout stays suspended until every control is added, so the auto-sizing form and table
        // are measured once at the end rather than after each addition.
        SuspendLayout();
        AutoScaleDimensions = new(96f, 96f);
        AutoScaleMode = AutoScaleMode.Dpi;
        Text = "Air Fits license";
        FormBorderStyle = FormBorderStyle.FixedDialog;
        MaximizeBox = MinimizeBox = false;
        ShowInTaskbar = false;
        StartPosition = FormStartPosition.CenterParent;
        ClientSize = new(500, 10);
        AutoSize = true;
        AutoSizeMode = AutoSizeMode.GrowAndShrink;
        Font = new("Segoe UI", 9.5f);
        BackColor = UiKit.Base;
        ForeColor = UiKit.Ink;
        using (Stream? icon = typeof(LicenseDialog).Assembly.GetManifestResourceStream("AirFits.Telescope.ico"))
            if (icon is not null) Icon = new(icon);

        var stack = new TableLayoutPanel { Dock = DockStyle.Fill, AutoSize = true, AutoSizeMode = AutoSizeMode.GrowAndShrink, ColumnCount = 1, Padding = new(20, 16, 20, 16) };
        stack.ColumnStyles.Add(new(SizeType.Absolute, 460));
        // A non-null blocked value adds a warning row above the state line. The same check moves
        // the state label down by 12 pixels so it does not touch that row.
        if (blocked is not null)
            Row(stack, BodyLabel("Your 30-day trial has ended. " + blocked +
                                 " needs a full key. Everything already on your PC, recent captures and settings keep working.",
                                 UiKit.Warning, top: 0));
        _state = new Label { AutoSize = true, Font = new("Segoe UI Semibold", 12), Margin = new(0, blocked is null ? 0 : 12, 0, 0) };
        Row(stack, _state);
        Row(stack, BodyLabel("Air Fits works fully for 30 days. After that, a full key keeps Watch new captures and Download selected on for good. Keys work offline.", top: 6));
        var page = new LinkLabel {
            Text = "Get a full key at shop.example/airfits",
            AutoSize = true,
            LinkColor = AppColors.Accent,
            ActiveLinkColor = Color.White,
            VisitedLinkColor = AppColors.Accent,
            LinkBehavior = LinkBehavior.HoverUnderline,
            Margin = new(0, 8, 0, 0)
        };
        // Only a failed shell launch is swallowed (Win32Exception or InvalidOperationException),
        // so clicking the link never brings down the dialog. Other exceptions still propagate.
        page.LinkClicked += (_, _) => { try { Process.Start(new ProcessStartInfo(KeyPage) { UseShellExecute = true }); } catch (Exception ex) when (ex is Win32Exception or InvalidOperationException) { } };
        Row(stack, page);
        Row(stack, BodyLabel("Paste your key (it starts with AF-)", UiKit.Ink, top: 16));
        // Multiline only for wrapping a long key. AcceptsReturn is false, so Enter still reaches
        // AcceptButton and triggers Use this key.
        _key = new TextBox { Multiline = true, AcceptsReturn = false, WordWrap = true, Height = 64, Font = new("Consolas", 10), AccessibleName = "Full key" };
        _key.BorderStyle = BorderStyle.None;
        _key.BackColor = AppColors.Card;
        _key.ForeColor = UiKit.Ink;
        var keyBox = new Card { Dock = DockStyle.Top, Height = 80, Padding = new(10, 8, 10, 8), Margin = new(0, 6, 0, 0) };
        _key.Dock = DockStyle.Fill;
        keyBox.Controls.Add(_key);
        Row(stack, keyBox);
        _message = new Label { AutoSize = true, MaximumSize = new(460, 0), Margin = new(0, 8, 0, 0) };
        Row(stack, _message);
        var buttons = new FlowLayoutPanel { AutoSize = true, AutoSizeMode = AutoSizeMode.GrowAndShrink, WrapContents = false, Anchor = AnchorStyles.Right, Margin = new(0, 14, 0, 0) };
        var use = new GlyphButton {
            Text = "Use this key",
            Glyph = "\uE74E",
            Tag = "Primary",
            BackColor = AppColors.Accent,
            ForeColor = UiKit.Base,
            Font = new(Font, FontStyle.Bold),
            AutoSize = true,
            Padding = new(10, 3, 12, 3),
            MinimumSize = new(0, 34),
            Margin = new(0, 0, 8, 0)
        };
        var close = new GlyphButton {
            Text = "Close",
            BackColor = AppColors.Card,
            ForeColor = UiKit.Ink,
            AutoSize = true,
            Padding = new(14, 3, 14, 3),
            MinimumSize = new(0, 34),
            Margin = Padding.Empty,
            DialogResult = DialogResult.Cancel
        };
        // An empty or blank key is rejected before License.Activate is called. A null result from
        // Activate means success. The state line is then refreshed and the box cleared, so the key
        // cannot be submitted twice by accident.
        use.Click += (_, _) => {
            if (string.IsNullOrWhiteSpace(_key.Text)) { ShowMessage("Paste the key first.", UiKit.Warning); return; }
            string? error = License.Activate(_key.Text);
            if (error is not null) { ShowMessage(error, UiKit.Danger); return; }
            ShowState();
            ShowMessage("Thank you! This copy of Air Fits is now licensed. Clear skies.", UiKit.Good);
            _key.Clear();
        };
        buttons.Controls.AddRange(new Control[] { use, close });
        Row(stack, buttons);
        Controls.Add(stack);
        // Escape maps to close, and Enter maps to use (unless the focused control takes Enter).
        CancelButton = close;
        AcceptButton = use;
        // Called after the layout is built, so the state label has its text and colour before the
        // first paint.
        ShowState();
        NightTheme.Apply(this);
        UiKit.DarkChrome(_key, "DarkMode_Explorer");
        ResumeLayout(false);
        PerformLayout();
        // The title bar is styled only once a window handle exists, so this waits for
        // HandleCreated instead of running in the constructor.
        HandleCreated += (_, _) => UiKit.DarkTitleBar(this);
    }

    private void ShowState() {
        // Checked in priority order: licensed, then trial over, then License.Summary. A licensed
        // copy never shows the trial text.
        _state.Text = License.Licensed is { } lic ? "Licensed to " + lic.Name
            : License.TrialOver ? "Trial ended" : License.Summary;
        // Colour is good when licensed and warning when DaysLeft is 5 or fewer. For example, 5
        // days left gives warning and 6 gives ink.
        _state.ForeColor = NightTheme.Tint(License.Licensed is not null ? UiKit.Good : License.DaysLeft <= 5 ? UiKit.Warning : UiKit.Ink, true);
    }

    private void ShowMessage(string text, Color color) { _message.Text = text; _message.ForeColor = NightTheme.Tint(color, true); }

    /// <summary>
    /// Each call appends one auto-sized row and places the control at the old RowCount, so rows
    /// appear in call order.
    /// </summary>
    private static void Row(TableLayoutPanel stack, Control control) {
        stack.RowStyles.Add(new(SizeType.AutoSize));
        stack.Controls.Add(control, 0, stack.RowCount++);
    }

    internal static Label BodyLabel(string text, Color? color = null, int top = 6) => new() {
        Text = text,
        AutoSize = true,
        MaximumSize = new(460, 0),
        ForeColor = color ?? AppColors.Muted,
        Margin = new(0, top, 0, 0)
    };
}

/// <summary>Turns what the user enters for an ASIAIR / Seestar share (a UNC path or a mapped network drive) into a UNC path,
/// opens the Windows connect dialog, and explains Windows connection errors.</summary>
internal static class NetworkShare {
    /// <summary>
    /// Win32 code returned when the user cancels the connect dialog. MapDrive treats it as a quiet
    /// null, and DescribeError gives it its own text.
    /// </summary>
    private const int ErrorCancelled = 1223;

    internal static string NormalizeSource(string input, Func<string, string?>? resolveDrive = null) {
        string value = input.Trim().Trim('"').Replace('/', '\\');
        if (value.StartsWith(@"\\?\", StringComparison.Ordinal) || value.StartsWith(@"\\.\", StringComparison.Ordinal))
            throw new ArgumentException(@"Use a shared folder or mapped network drive, rather than a Windows device path.");
        // A mapped network drive letter resolves to its UNC path.
        if (value.Length >= 3 && char.IsAsciiLetter(value[0]) && value[1] == ':' && value[2] == '\\') {
            string? unc = (resolveDrive ?? ResolveDrive)(value[..2]);
            if (string.IsNullOrWhiteSpace(unc)) throw new ArgumentException(value[..2] + @" is not a mapped network drive visible to Air Fits. Use Map network drive, or browse to the ASIAIR / Seestar share. Run Air Fits as the same Windows user as File Explorer, without Run as administrator.");
            value = unc.TrimEnd('\\') + @"\" + value[3..];
        }
        // Empty segments are dropped, so repeated backslashes collapse: \\\\host\\\\share\ gives
        // parts [host, share], which is rebuilt as \\host\share. A bare "Z:" never reaches the
        // drive branch and fails here because of its colon.
        string[] parts = value.TrimStart('\\').Split('\\', StringSplitOptions.RemoveEmptyEntries);
        if (!value.StartsWith(@"\\", StringComparison.Ordinal) || parts.Length < 2 ||
            parts.Any(p => p is "." or "..") || value.Contains(':') || value.IndexOfAny(new[] { '*', '?', '"', '<', '>', '|' }) >= 0)
            throw new ArgumentException("Enter an ASIAIR / Seestar shared folder (\\\\192.168.1.50\\Images) or mapped network drive (Z:\\). The share name varies by ASIAIR / Seestar/storage; open the device in Explorer to find it.");
        return @"\\" + string.Join('\\', parts);
    }

    /// <summary>The device root (\\host) of a share or mapped network drive.</summary>
    internal static string BrowseDevicePath(string input) {
        string value = input.Trim().Trim('"').Replace('/', '\\');
        // Any input whose second character is a colon goes through NormalizeSource, so drive
        // letters are resolved and can throw its ArgumentException.
        if (value.Length >= 2 && value[1] == ':') value = NormalizeSource(value);
        if (value.StartsWith(@"\\?\", StringComparison.Ordinal) || value.StartsWith(@"\\.\", StringComparison.Ordinal))
            throw new ArgumentException("Enter the ASIAIR / Seestar hostname or LAN IP address.");
        // Only the first segment after the leading backslashes is kept. An empty input yields an
        // empty device and is rejected below.
        string device = value.TrimStart('\\').Split('\\')[0];
        if (string.IsNullOrWhiteSpace(device) || device.IndexOfAny([':', '*', '?', '"', '<', '>', '|', ' ']) >= 0)
            throw new ArgumentException("Enter the ASIAIR / Seestar hostname or LAN IP address, for example 192.168.1.50.");
        return @"\\" + device;
    }

    /// <summary>
    /// Returns the assigned drive letter, or null when the dialog is cancelled or reports no letter
    /// in DeviceNumber. Any other failure throws Win32Exception.
    /// </summary>
    public static string? MapDrive(nint owner, string source) {
        var resource = new NetResource { Type = 1, RemoteName = source };
        // NetResource holds strings, so it is copied into unmanaged memory. That memory is freed
        // in finally whatever the dialog returns.
        nint resourcePtr = Marshal.AllocHGlobal(Marshal.SizeOf<NetResource>());
        try {
            Marshal.StructureToPtr(resource, resourcePtr, false);
            var dialog = new ConnectDialog {
                Size = (uint)Marshal.SizeOf<ConnectDialog>(), Owner = owner, Resource = resourcePtr,
                Flags = 0x00000004 // CONNDLG_USE_MRU: keep and reuse successful shares and credentials
            };
            int result = WNetConnectionDialog1W(ref dialog);
            if (result == -1 || result == ErrorCancelled) return null;
            if (result != 0) throw new Win32Exception(result);
            // DeviceNumber counts from 1 for A, so 26 gives 'A' + 25, which is Z:\.
            return dialog.DeviceNumber is >= 1 and <= 26 ? $"{(char)('A' + dialog.DeviceNumber - 1)}:\\" : null;
        } finally {
            // DestroyStructure frees the strings that StructureToPtr marshalled; FreeHGlobal then
            // frees the block. Reversing the two would read freed memory.
            Marshal.DestroyStructure<NetResource>(resourcePtr);
            Marshal.FreeHGlobal(resourcePtr);
        }
    }

    /// <summary>
    /// Field order and the Unicode string marshalling must match the native structure that mpr.dll
    /// reads, so fields must not be reordered.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    private struct NetResource {
        public uint Scope, Type, DisplayType, Usage;
        [MarshalAs(UnmanagedType.LPWStr)] public string? LocalName, RemoteName, Comment, Provider;
    }

    private struct ConnectDialog {
        /// <summary>
        /// Set to Marshal.SizeOf before the call.
        /// </summary>
        public uint Size;
        public nint Owner, Resource;
        public uint Flags, DeviceNumber;
    }

    [DllImport("mpr.dll", CharSet = CharSet.Unicode, ExactSpelling = true)]
    private static extern int WNetConnectionDialog1W(ref ConnectDialog dialog);

    [DllImport("mpr.dll", CharSet = CharSet.Unicode, ExactSpelling = true)]
    private static extern int WNetGetConnectionW(string localName, System.Text.StringBuilder remoteName, ref int length);

    /// <summary>The UNC path a drive letter is mapped to, or null.</summary>
    internal static string? ResolveDrive(string drive) {
        // Starts with 512 characters. On the more-data result, WNetGetConnectionW updates length
        // with the size it needs, and the call is retried once if that size is 32768 or less.
        int length = 512;
        var buffer = new System.Text.StringBuilder(length);
        int result = WNetGetConnectionW(drive, buffer, ref length);
        if (result == 234 && length <= 32768) { // ERROR_MORE_DATA
            buffer = new System.Text.StringBuilder(length);
            result = WNetGetConnectionW(drive, buffer, ref length);
        }
        return result is 0 or 1201 && buffer.Length > 0 ? buffer.ToString() : null; // 1201: a remembered, not connected, connection
    }

    internal static string DescribeError(Exception error) {
        // ArgumentException messages are already user-facing, so they come back without a Windows
        // error code.
        if (error is ArgumentException) return error.Message;
        // Other exceptions use the low 16 bits of HResult. For example, 0x80070035 gives 0x35,
        // which is 53, and that selects the cannot-reach advice.
        int code = error is Win32Exception w ? w.NativeErrorCode : error.HResult & 0xFFFF;
        string action = code switch {
            2 or 3 or 67 => "The shared folder name was not found. Open the ASIAIR / Seestar in Explorer and select the actual storage share; it may not be named Images.",
            53 or 64 or 1203 or 1231 or 1232 => "Windows cannot reach that network path. Check the ASIAIR / Seestar LAN IP and that both devices are on the same network, then try Open device in Explorer.",
            5 or 86  or 1326 => "Windows could not authenticate or allow access. Use Map network drive to connect with the credentials supported by your ASIAIR / Seestar, then test again.",
            1219 => "Windows already has a connection to this device with different credentials. Review the existing connection in File Explorer; Air Fits has not disconnected it.",
            1272 => "Windows is blocking unauthenticated guest access to this share. Drive mapping uses the same Windows SMB rules. Use a supported authenticated ASIAIR / Seestar connection or ask ZWO for the compatible configuration.",
            85 or 1202 => "That drive letter is already assigned. Select an unused letter in Map Network Drive.",
            1201 or 2250 => "The network drive is disconnected or is not visible in this Windows session. Reconnect it in File Explorer or map it from Air Fits.",
            ErrorCancelled => "The Windows connection dialog was cancelled.",
            _ => "Try Map network drive or Open device in Explorer to check the Windows connection. If Windows reports an SMB or signing restriction, the same restriction applies to Air Fits."
        };
        // The advice comes first, followed by a newline and the numeric code with the exception's
        // own message.
        return action + "\nWindows error " + code + ": " + error.Message;
    }
}
