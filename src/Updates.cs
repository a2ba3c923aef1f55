/*
 * Holds two groups of code that share only this file. The first is a static update checker: it
 * fetches a small JSON release announcement over https and checks it before handing it back,
 * compares dotted versions, and keeps three tiny text files in a data folder for the on/off
 * choice, the last check date and one skipped version. Every read and write catches its own
 * failures and falls back to a default, so callers never see an exception. The second group is
 * window controls: a rounded frame around a borderless TextBox, a header that paints one fixed set
 * of stars in the look picked by NightTheme.Look, and a focusable two-glyph toggle.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace AirFits;

/// <summary>What a release announcement carries.</summary>
public sealed record UpdateInfo(string Product, string Version, string Released,
                                string Download, string Notes);

/// <summary>
/// Holds no state of its own; everything it remembers lives in the files built by FileIn, so
/// separate calls agree only through the disk.
/// </summary>
public static class Updates {
    /// <summary>Where a release is announced, read over https.</summary>
    public const string Address = "https://downloads.example/updates/airfits-latest.json";

    /// <summary>The product name an announcement has to carry.</summary>
    public const string Product = "Air Fits";

    /// <summary>
    /// Reads the announcement at the address. Returns null when the address is not https,
    /// when it cannot be reached, and when the announcement does not pass the checks.
    /// </summary>
    public static async Task<UpdateInfo?> FetchAsync(string running,
                                                     string address = Address) {
        // The whole body is inside the try, so a bad address, a timeout, a non-success HTTP status
        // from GetStringAsync or a parse failure all come back as null rather than throwing.
        try {
            // Only over https.
            if (!address.StartsWith("https://", StringComparison.OrdinalIgnoreCase)) {
                return null;
            }
            // A fresh client is made and disposed for each call, and the 8-second timeout bounds
            // the whole request.
            using var http = new HttpClient { Timeout = TimeSpan.FromSeconds(8) };
            // With running "1.4.2" the agent sent is "AirFits/1.4.2"; if ParseAdd rejects the
            // text, the catch below turns that into null.
            http.DefaultRequestHeaders.UserAgent.ParseAdd("AirFits/" + running);
            // The continuation is not forced back onto the calling thread, which is fine because
            // Parse touches no controls.
            string json = await http.GetStringAsync(address).ConfigureAwait(false);
            return Parse(json);
        } catch (Exception) {
            return null;
        }
    }

    /// <summary>
    /// The announcement, checked rather than trusted: it has to name this product, carry
    /// a version that reads as one, and point at something over https.
    /// </summary>
    public static UpdateInfo? Parse(string json) {
        try {
            // Names are matched without regard to case, so "version" and "Version" both bind to
            // the record's constructor. A body of just null gives a null record, and malformed
            // JSON throws into the catch.
            var info = System.Text.Json.JsonSerializer.Deserialize<UpdateInfo>(json,
                new System.Text.Json.JsonSerializerOptions {
                    PropertyNameCaseInsensitive = true
                });
            // Spaces are stripped and case ignored, so "AIRFITS" or "air fits" both match "Air
            // Fits". Version.TryParse needs two to four numeric parts, so "1.5" passes while "1"
            // or "v1.5" fails. Released and Notes are not checked and may come through as null.
            return info is not null
                   && string.Equals(info.Product?.Replace(" ", ""), Product.Replace(" ", ""),
                       StringComparison.OrdinalIgnoreCase)
                   && Version.TryParse(info.Version, out _)
                   && info.Download?.StartsWith("https://", StringComparison.OrdinalIgnoreCase) == true
                ? info : null;
        } catch (Exception) {
            return null;
        }
    }

    /// <summary>Whether the announced version is actually newer than the running one.</summary>
    public static bool IsNewer(string available, string running) =>
        Version.TryParse(available, out Version? a) && Version.TryParse(running, out Version? b)
        && a > b;

    /// <summary>
    /// For example, the name "skip-version.txt" maps to the file airfits-skip-version.txt inside
    /// dataFolder.
    /// </summary>
    private static string FileIn(string dataFolder, string name) =>
        Path.Combine(dataFolder, "airfits-" + name);

    /// <summary>
    /// Whether checking is on. On by default; switching it off is a file in the data
    /// folder. An answer that cannot be read counts as on: only an explicit off stops it.
    /// </summary>
    public static bool Enabled(string dataFolder) {
        try {
            string file = FileIn(dataFolder, "check-updates.txt");
            // The comparison is exact and case-sensitive after trimming, so only "off" disables
            // checking; "OFF", "no" or an empty file still count as on.
            return !File.Exists(file) || File.ReadAllText(file).Trim() != "off";
        } catch (Exception) {
            return true;
        }
    }

    /// <summary>
    /// Creates the folder first so the write can succeed on a first run; it writes "on" or "off",
    /// and Enabled looks only for "off".
    /// </summary>
    public static void SetEnabled(string dataFolder, bool on) {
        try {
            Directory.CreateDirectory(dataFolder);
            File.WriteAllText(FileIn(dataFolder, "check-updates.txt"), on ? "on" : "off");
        } catch (Exception) {
            // Cannot be saved: the choice holds for this run.
        }
    }

    /// <summary>
    /// Whether a check is due today. Today's date is the whole record.
    /// </summary>
    public static bool DueToday(string dataFolder) {
        try {
            string file = FileIn(dataFolder, "last-update-check.txt");
            // Any content other than today's local date in yyyy-MM-dd form counts as due,
            // including an older date, a future date or leftover text.
            return !File.Exists(file)
                   || File.ReadAllText(file).Trim()
                       != DateTime.Today.ToString("yyyy-MM-dd");
        } catch (Exception) {
            return true;   // cannot read the record: better to check
        }
    }

    /// <summary>
    /// Overwrites the record with today's date, so DueToday stays false until the local date
    /// changes.
    /// </summary>
    public static void Checked(string dataFolder) {
        try {
            Directory.CreateDirectory(dataFolder);
            File.WriteAllText(FileIn(dataFolder, "last-update-check.txt"),
                              DateTime.Today.ToString("yyyy-MM-dd"));
        } catch (Exception) {
            // Cannot be remembered: the next start asks again.
        }
    }

    /// <summary>
    /// The version someone chose not to hear about, or null when there is none.
    /// </summary>
    public static string? Skipped(string dataFolder) {
        try {
            string file = FileIn(dataFolder, "skip-version.txt");
            // Content is trimmed, and an empty file yields an empty string rather than null.
            return File.Exists(file) ? File.ReadAllText(file).Trim() : null;
        } catch (Exception) {
            return null;
        }
    }

    /// <summary>
    /// Only one version is remembered: each call replaces the last. It is stored as given, and
    /// Skipped trims it when reading.
    /// </summary>
    public static void Skip(string dataFolder, string version) {
        try {
            Directory.CreateDirectory(dataFolder);
            File.WriteAllText(FileIn(dataFolder, "skip-version.txt"), version);
        } catch (Exception) {
            // Cannot be saved: the version may be offered again.
        }
    }

    /// <summary>The version this copy was built as, from the entry assembly.</summary>
    public static string Running {
        get {
            // With no entry assembly every part falls back to 0, giving "0.0.0".
            var v = System.Reflection.Assembly.GetEntryAssembly()?.GetName().Version;
            return new Version(v?.Major ?? 0, v?.Minor ?? 0, Math.Max(0, v?.Build ?? 0)).ToString();
        }
    }
}

/// <summary>
/// Wraps the given TextBox in a panel that paints a rounded frame and sizes itself to the box's
/// preferred height.
/// </summary>
internal sealed partial class InputBox : Panel {
    public TextBox Box { get; }

    public InputBox(TextBox box) {
        Box = box;
        SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint |
                 ControlStyles.OptimizedDoubleBuffer | ControlStyles.ResizeRedraw, true);
        BackColor = AppColors.Card;
        // The box loses its own border and takes the card color, so it blends into the fill
        // painted from Box.BackColor.
        box.BorderStyle = BorderStyle.None;
        box.BackColor = AppColors.Card;
        box.ForeColor = UiKit.Ink;
        Controls.Add(box);
        // The frame color depends on focus, so entering, leaving or enabling the box repaints the
        // panel.
        box.Enter += (_, _) => Invalidate();
        box.Leave += (_, _) => Invalidate();
        box.EnabledChanged += (_, _) => Invalidate();
        Cursor = Cursors.IBeam;
    }

    /// <summary>
    /// A click on the padding around the text still sends focus to the box.
    /// </summary>
    protected override void OnClick(EventArgs e) {
        Box.Focus();
        base.OnClick(e);
    }

    /// <summary>
    /// Setting Height raises another layout, but on that pass the height already matches, so it
    /// settles. For example, at 96 DPI with a preferred height of 23, the panel becomes 37 tall and
    /// the box sits at top (37 - 23) / 2 + 1 = 8.
    /// </summary>
    protected override void OnLayout(LayoutEventArgs levent) {
        base.OnLayout(levent);
        int pad = LogicalToDeviceUnits(10);
        int height = Box.PreferredHeight + LogicalToDeviceUnits(14);
        if (Height != height) Height = height;
        Box.SetBounds(pad, (Height - Box.PreferredHeight) / 2 + 1, Math.Max(10, Width - pad * 2), Box.PreferredHeight);
    }

    protected override void OnPaintBackground(PaintEventArgs e) {
        Graphics g = e.Graphics;
        // Clearing to the parent's surface first keeps the area outside the rounded corners
        // matching the background.
        g.Clear(UiKit.Surface(this));
        g.SmoothingMode = SmoothingMode.AntiAlias;
        // The half-pixel inset makes a 1-pixel pen land on whole pixels and stay inside the client
        // area.
        using var path = UiKit.RoundRect(new RectangleF(0.5f, 0.5f, Width - 1.5f, Height - 1.5f),
                                         LogicalToDeviceUnits(7));
        using var fill = new SolidBrush(Box.BackColor);
        g.FillPath(fill, path);
        // When focused, the border is drawn in the accent color at 1.6 width; otherwise it uses
        // the border color at 1.
        using var pen = new Pen(Box.Focused ? NightTheme.Tint(AppColors.Accent, useFore: true)
                                            : NightTheme.Tint(AppColors.Border, useFore: false),
                                Box.Focused ? 1.6f : 1f);
        g.DrawPath(pen, path);
    }
}
internal sealed partial class StarfieldHeader : Panel {
    /// <summary>
    /// X and Y are fractions of the client size from 0 to 1, R is a radius in logical pixels, and
    /// Alpha is the star's opacity.
    /// </summary>
    private readonly (float X, float Y, float R, int Alpha)[] _stars;

    public StarfieldHeader() {
        SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint |
                 ControlStyles.OptimizedDoubleBuffer | ControlStyles.ResizeRedraw, true);
        BackColor = Color.FromArgb(10, 16, 30);
        // The fixed seed gives every instance and every run the same 110 stars, so the pattern
        // stays put across repaints and resizes.
        var random = new Random(1054);
        _stars = Enumerable.Range(0, 110).Select(_ => {
            // About 8% are bright, with radius 2.4 and alpha 230. The rest get a radius of 0.5 to
            // 1.8 and an alpha of 45 to 189, since Next excludes its upper bound.
            bool bright = random.NextDouble() < 0.08;
            return ((float)random.NextDouble(), (float)random.NextDouble(),
                    bright ? 2.4f : (float)(random.NextDouble() * 1.3 + 0.5),
                    bright ? 230 : random.Next(45, 190));
        }).ToArray();
    }

    protected override void OnPaintBackground(PaintEventArgs e) {
        var g = e.Graphics;
        Rectangle r = ClientRectangle;
        // Gradient brushes cannot be built on an empty rectangle, so a zero-sized header paints
        // nothing.
        if (r.Width <= 0 || r.Height <= 0) return;

        // The two alternative looks paint everything themselves and return; only Standard
        // continues below.
        if (NightTheme.Look == UiLook.MissionControl) { PaintMissionControl(g, r); return; }
        if (NightTheme.Look == UiLook.Starship) { PaintStarship(g, r); return; }

        using (var sky = new LinearGradientBrush(r, NightTheme.Tint(Color.FromArgb(20, 32, 60), useFore: false),
                                                 NightTheme.Tint(Color.FromArgb(6, 10, 20), useFore: false),
                                                 LinearGradientMode.Horizontal))
            g.FillRectangle(sky, r);
        g.SmoothingMode = SmoothingMode.AntiAlias;
        Color accent = NightTheme.Tint(AppColors.Accent, useFore: true);
        using (var path = new GraphicsPath()) {
            // The ellipse is taller than the header and starts at the horizontal midpoint, so only
            // a soft slice of glow shows on the right, fading from alpha 42 at the center to 0.
            path.AddEllipse(new RectangleF(r.Width * 0.5f, -r.Height * 1.1f, r.Width * 0.65f, r.Height * 3.2f));
            using var glow = new PathGradientBrush(path) {
                CenterColor = Color.FromArgb(42, accent),
                SurroundColors = new[] { Color.FromArgb(0, accent) },
            };
            g.FillPath(glow, path);
        }
        Color star = NightTheme.Tint(Color.FromArgb(232, 238, 255), useFore: true);
        // At 144 DPI the scale is 1.5, so a bright star of radius 2.4 is drawn 3.6 pixels across.
        float scale = DeviceDpi / 96f;
        foreach (var (x, y, radius, alpha) in _stars) {
            using var brush = new SolidBrush(Color.FromArgb(alpha, star));
            float d = radius * scale;
            // Each star is centered on its fractional position scaled to the current size.
            g.FillEllipse(brush, x * r.Width - d / 2, y * r.Height - d / 2, d, d);
        }
        using var border = new Pen(NightTheme.Tint(AppColors.Border, useFore: false));
        g.DrawLine(border, 0, r.Height - 1, r.Width, r.Height - 1);
    }

    private void PaintMissionControl(Graphics g, Rectangle r) {
        // Scales a logical size to device pixels for the current DPI.
        int S(int v) => LogicalToDeviceUnits(v);
        using (var field = new LinearGradientBrush(r, NightTheme.Tint(Color.FromArgb(24, 30, 40), false),
            NightTheme.Tint(Color.FromArgb(8, 11, 16), false), LinearGradientMode.Vertical))
            g.FillRectangle(field, r);
        var ink = NightTheme.Tint(UiKit.Ink, true);
        using (var grid = new Pen(Color.FromArgb(16, ink))) {
            // Draws a faint grid (alpha 16) every 16 logical pixels in both directions.
            for (int x = 0; x < r.Width; x += S(16)) g.DrawLine(grid, x, 0, x, r.Height);
            for (int y = 0; y < r.Height; y += S(16)) g.DrawLine(grid, 0, y, r.Width, y);
        }
        var pin = NightTheme.Tint(Color.FromArgb(232, 238, 255), true);
        float scale = DeviceDpi / 96f;
        foreach (var (x, y, radius, alpha) in _stars) {
            // Reuses the same star positions, drawn as squares at a third of their alpha and 0.8
            // of their size.
            using var p = new SolidBrush(Color.FromArgb(alpha / 3, pin));
            float d = radius * scale * 0.8f;
            g.FillRectangle(p, x * r.Width - d / 2, y * r.Height - d / 2, d, d);
        }
        // Ticks are spaced 8 logical pixels apart and end on top of the 3-pixel accent band; every
        // fifth tick (i % 5 == 0) is 7 long, the rest 3.
        int bandH = S(3);
        using (var tick = new Pen(Color.FromArgb(90, ink))) {
            for (int x = 0, i = 0; x < r.Width; x += S(8), i++)
                g.DrawLine(tick, x, r.Height - bandH - (i % 5 == 0 ? S(7) : S(3)), x, r.Height - bandH);
        }
        using var band = new SolidBrush(NightTheme.Tint(AppColors.Accent, true));
        g.FillRectangle(band, 0, r.Height - bandH, r.Width, bandH);
    }

    private void PaintStarship(Graphics g, Rectangle r) {
        using (var bg = new LinearGradientBrush(r, NightTheme.Tint(Color.FromArgb(22, 30, 64), false),
            NightTheme.Tint(Color.FromArgb(4, 6, 16), false), LinearGradientMode.Horizontal))
            g.FillRectangle(bg, r);
        g.SmoothingMode = SmoothingMode.AntiAlias;
        Color pin = NightTheme.Tint(Color.FromArgb(232, 238, 255), true);
        float scale = DeviceDpi / 96f;
        foreach (var (x, y, radius, alpha) in _stars) {
            // Stars are squeezed into the height above the bottom 8 logical pixels, which keeps
            // them clear of the bar row.
            float px = x * r.Width, py = y * (r.Height - LogicalToDeviceUnits(8));
            // At 96 DPI a bright star of radius 2.4 gets a streak 2.4 * 1 * 9 = 21.6 pixels long.
            float len = radius * scale * 9;
            // The gradient runs from transparent at the tail to the star's alpha at its head, so
            // each streak fades out toward the left.
            using var streak = new LinearGradientBrush(new RectangleF(px - len, py - 1f, len + 1f, 2f),
                Color.FromArgb(0, pin), Color.FromArgb(alpha, pin), LinearGradientMode.Horizontal);
            using var pen = new Pen(streak, Math.Max(1f, radius * scale * 0.6f));
            g.DrawLine(pen, px - len, py, px, py);
        }
        Color accent = NightTheme.Tint(AppColors.Accent, true), ink = NightTheme.Tint(UiKit.Ink, true);
        Color line = NightTheme.Tint(AppColors.Border, false);
        // The bar row is 5 logical pixels high and sits 2 above the bottom edge.
        float barH = LogicalToDeviceUnits(5), y0 = r.Height - barH - LogicalToDeviceUnits(2);
        float gap = LogicalToDeviceUnits(4);
        void Block(float x, float w, Color c) {
            // The middle block's width can fall to zero or below. At 96 DPI it is W - 10 - 98 - 12
            // - 46, so a header 166 pixels wide or less skips it.
            if (w <= 0) return;
            using var p = UiKit.Chamfer(new RectangleF(x, y0, w, barH), barH);
            using var b = new SolidBrush(c);
            g.FillPath(b, p);
        }
        // Left to right: a 70-wide accent block, a gap, a 28-wide ink block, a gap, a
        // border-colored filler, a gap, then a 36-wide accent block ending 10 pixels from the
        // right edge.
        Block(LogicalToDeviceUnits(10), LogicalToDeviceUnits(70), accent);
        Block(LogicalToDeviceUnits(10) + LogicalToDeviceUnits(70) + gap, LogicalToDeviceUnits(28), ink);
        Block(LogicalToDeviceUnits(10) + LogicalToDeviceUnits(98) + gap * 2,
              r.Width - LogicalToDeviceUnits(10) - LogicalToDeviceUnits(98) - gap * 3
                  - LogicalToDeviceUnits(46), line);
        Block(r.Width - LogicalToDeviceUnits(46), LogicalToDeviceUnits(36), accent);
    }
}

/// <summary>A small toggle drawn in code: a rounded outline with a glyph that takes the accent
/// color when on.</summary>
internal sealed partial class IconToggle : Control {
    /// <summary>Fires when Checked changes, whether by a click, space/enter or code.</summary>
    public event EventHandler? CheckedChanged;

    /// <summary>
    /// The backing field; write through Checked so the repaint and the event happen.
    /// </summary>
    private bool _checked;
    /// <summary>The state shown: one glyph for on, one for off.</summary>
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public bool Checked {
        get => _checked;
        set {
            // Setting the current value again does nothing, so CheckedChanged fires only on a real
            // change and after the repaint is queued.
            if (_checked == value) return;
            _checked = value;
            Invalidate();
            CheckedChanged?.Invoke(this, EventArgs.Empty);
        }
    }

    private bool _hover;
    /// <summary>
    /// Created on first use and released in Dispose.
    /// </summary>
    private Font? _iconFont;

    /// <summary>The two glyphs, shown when on and off.</summary>
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public string OnGlyph { get; set; } = "\uE767";
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public string OffGlyph { get; set; } = "\uE74F";

    public IconToggle() {
        // Selectable together with TabStop lets the toggle take keyboard focus, which the
        // Enter/Space handling relies on.
        SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint
               | ControlStyles.OptimizedDoubleBuffer | ControlStyles.ResizeRedraw
               | ControlStyles.SupportsTransparentBackColor | ControlStyles.Selectable, true);
        // The default 32 by 32 size is in pixels and is not scaled for DPI here.
        Size = new Size(32, 32);
        TabStop = true;
        Cursor = Cursors.Hand;
        // Tells accessibility tools that this control is a two-state button.
        AccessibleRole = AccessibleRole.CheckButton;
    }

    /// <summary>
    /// A 12-point icon font built on first paint and cached; Dispose frees it only if it was
    /// created.
    /// </summary>
    private Font IconFont => _iconFont ??= UiKit.IconFont(12f);

    protected override void Dispose(bool disposing) {
        if (disposing) _iconFont?.Dispose();
        base.Dispose(disposing);
    }

    protected override void OnMouseEnter(EventArgs e) { _hover = true; Invalidate(); base.OnMouseEnter(e); }
    protected override void OnMouseLeave(EventArgs e) { _hover = false; Invalidate(); base.OnMouseLeave(e); }
    /// <summary>
    /// Taking focus on mouse down means the focus state follows a click.
    /// </summary>
    protected override void OnMouseDown(MouseEventArgs e) { Focus(); base.OnMouseDown(e); }

    protected override void OnClick(EventArgs e) {
        // Flipping through the setter raises CheckedChanged before the base Click handlers run.
        Checked = !Checked;
        UiSounds.Click();
        base.OnClick(e);
    }

    protected override void OnKeyDown(KeyEventArgs e) {
        switch (e.KeyCode) {
            // Enter and Space both toggle and are marked handled; other keys go to the base
            // unchanged.
            case Keys.Enter or Keys.Space:
                Checked = !Checked;
                UiSounds.Click();
                e.Handled = true;
                break;
        }
        base.OnKeyDown(e);
    }

    protected override void OnGotFocus(EventArgs e) { Invalidate(); base.OnGotFocus(e); }
    protected override void OnLostFocus(EventArgs e) { Invalidate(); base.OnLostFocus(e); }

    protected override void OnPaint(PaintEventArgs e) {
        Graphics g = e.Graphics;
        g.SmoothingMode = SmoothingMode.AntiAlias;
        using var outline = UiKit.RoundRect(new RectangleF(0.5f, 0.5f, Width - 1.5f, Height - 1.5f),
                                            LogicalToDeviceUnits(7));
        // The tinted fill shows on hover or on keyboard focus; after mouse use ShowFocusCues is
        // usually false, so focus alone shows no fill.
        if (_hover || (Focused && ShowFocusCues)) {
            using var h = new SolidBrush(Color.FromArgb(38, ForeColor));
            g.FillPath(h, outline);
        }
        // The outline is brighter while hovered, at alpha 110 against 60.
        using (var pen = new Pen(Color.FromArgb(_hover ? 110 : 60, ForeColor)))
            g.DrawPath(pen, outline);
        // When on, the glyph uses the accent color; when off, it is ForeColor mixed with the
        // surface at weight 0.45, which mutes it.
        Color glyph = Checked ? NightTheme.Tint(AppColors.Accent, useFore: true)
                               : UiKit.Mix(ForeColor, UiKit.Surface(this), 0.45);
        // The glyph is drawn centered in the whole client area on a single line, with no text
        // padding.
        TextRenderer.DrawText(g, Checked ? OnGlyph : OffGlyph, IconFont, ClientRectangle,
            glyph, TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter
                 | TextFormatFlags.SingleLine | TextFormatFlags.NoPadding);
    }
}

/// <summary>Segoe MDL2 Assets codepoints, grouped by purpose.</summary>
internal static class Glyph {
    // Playback and transfer
    internal const string Play     = "\uE768", Stop     = "\uE71A", Download = "\uE896",
                          Connect  = "\uE703", Search   = "\uE721";
    // Files
    internal const string Folder = "\uE8B7", FolderOpen = "\uE838", Save   = "\uE74E",
                          MapDrive = "\uE8CE", OpenWith = "\uE7AC", Delete = "\uE74D";
    // Navigation and chrome
    internal const string Camera = "\uE722", List = "\uE8FD", Settings = "\uE713", Wifi = "\uE701";
}

/// <summary>Which skin draws the header: the standard one, or one of two alternatives.</summary>
internal enum UiLook { Standard, MissionControl, Starship }
