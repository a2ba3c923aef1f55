/*
 * Holds the night-theme state (palette index, brightness percent, photo-tint flag), which is
 * loaded once from a JSON file, and pushes it onto open windows and images. The selector and the
 * setters change that state, then SaveAndApply writes the file, recolors every open form and
 * raises Changed. Apply walks each control tree and first records every control's colors and font
 * in weak tables, so each re-theme starts from those recorded values and tints never stack. Tint
 * maps a single color: palette 0 only dims, palettes 11 and 12 use a skin, and the rest use a hue.
 * ImageMatrix builds the matching GDI+ matrix for bitmaps.
 */
using System.Drawing.Imaging;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Text.Json;

namespace AirFits;

/// <summary>
/// Night palettes: the original night look is a plain dimmer, the other entries recolour the UI in a
/// palette hue. Photos are only recoloured when the user opts in.
/// </summary>
internal static class NightTheme
{
    /// <summary>
    /// Brightness is a percentage; Load and SetBrightness clamp to this range, and 100 means no
    /// dimming.
    /// </summary>
    public const int MinBrightness = 25, MaxBrightness = 100;
    private static readonly string FilePath = Path.Combine(AppState.Directory, "theme.json");
    /// <summary>
    /// The position in this array is the palette index kept in _index. Index 0 is the plain dimmer
    /// and 11 and 12 carry skins, so reordering entries changes what saved indices mean.
    /// </summary>
    public static readonly string[] Names =
    {
        "Original night", "Ruby night", "Amber night", "Forest night", "Violet night",
        "Ocean blue", "Teal night", "Rose night", "Silver night", "Copper night", "Lime night",
        "Mission Control", "Starship",
    };

    /// <summary>
    /// Keyed weakly by control, so an entry disappears with its control; each one holds the values
    /// seen the first time Apply reached that control.
    /// </summary>
    private static readonly ConditionalWeakTable<Control, Colors> Original = new();
    private static readonly ConditionalWeakTable<LinkLabel, Color[]> LinkColors = new();
    private static readonly ConditionalWeakTable<Control, Font> OriginalFonts = new();
    private sealed record Colors(Color Back, Color Fore);
    private sealed record Saved(int Index, int Brightness, bool TintPhotos);
    /// <summary>
    /// Static fields initialize in textual order, so FilePath and Names are already set when Load
    /// runs, and the three fields below read Initial after it exists.
    /// </summary>
    private static readonly Saved Initial = Load();
    private static int _index = Initial.Index;
    private static int _brightness = Initial.Brightness;
    private static bool _tintPhotos = Initial.TintPhotos;
    public static int Brightness => _brightness;
    public static bool TintPhotos => _tintPhotos;

    private static Saved Load()
    {
        // A missing file, an unreadable file or malformed JSON all land in the catch below and
        // yield palette 0, 100% and no tint.
        try
        {
            using var document = JsonDocument.Parse(File.ReadAllText(FilePath));
            var root = document.RootElement;
            // A bare number at the root is taken as the palette index alone; GetInt32 throws
            // FormatException for a non-integer such as 2.5, which the catch handles.
            if (root.ValueKind == JsonValueKind.Number) return new Saved(Math.Clamp(root.GetInt32(), 0, Names.Length - 1), MaxBrightness, false);
            // TryGetProperty throws InvalidOperationException on a non-object root such as an
            // array; missing or non-integer properties fall back to defaults.
            int i = root.TryGetProperty("Index", out var indexProperty) && indexProperty.TryGetInt32(out int index) ? index : 0;
            int b = root.TryGetProperty("Brightness", out var brightnessProperty) && brightnessProperty.TryGetInt32(out int brightness) ? brightness : MaxBrightness;
            // Only a JSON true enables tinting; the string "true" reads as false.
            bool photos = root.TryGetProperty("TintPhotos", out var photosProperty) && photosProperty.ValueKind == JsonValueKind.True;
            // Example: {"Index":40,"Brightness":5} loads as index 12 and brightness 25.
            return new Saved(Math.Clamp(i, 0, Names.Length - 1), Math.Clamp(b, MinBrightness, MaxBrightness), photos);
        }
        catch (Exception exception) when (exception is IOException or UnauthorizedAccessException
             or JsonException or InvalidOperationException or FormatException) { return new Saved(0, MaxBrightness, false); }
    }

    private static void SaveAndApply()
    {
        try
        {
            // Write failures are swallowed, so the new choice still applies for this session even
            // when it cannot be saved.
            Directory.CreateDirectory(Path.GetDirectoryName(FilePath)!);
            File.WriteAllText(
                FilePath,
                JsonSerializer.Serialize(new Saved(_index, _brightness, _tintPhotos)));
        }
        catch (Exception exception) when (exception is IOException or UnauthorizedAccessException) { }
        // Every open form is recolored before Changed fires, so subscribers see the finished
        // state.
        foreach (Form form in Application.OpenForms) Apply(form);
        Changed?.Invoke();
    }

    public static event Action? Changed;
    public static void SetBrightness(int percent)
    {
        percent = Math.Clamp(percent, MinBrightness, MaxBrightness);
        // Clamping comes before the comparison, so asking for 10 while already at 25 writes
        // nothing.
        if (percent == _brightness) return;
        _brightness = percent;
        SaveAndApply();
    }

    public static void SetTintPhotos(bool on)
    {
        if (on == _tintPhotos) return;
        _tintPhotos = on;
        SaveAndApply();
    }

    public static Control Selector(bool compact = false)
    {
        var combo = new ComboBox
        {
            DropDownStyle = ComboBoxStyle.DropDownList,
            Width = compact ? 128 : 190,
            FlatStyle = FlatStyle.Flat,
            BackColor = AppColors.Card,
            ForeColor = Color.FromArgb(239, 242, 249),
            AccessibleName = "Night colors",
        };
        combo.Items.AddRange(Names);
        combo.SelectedIndex = _index;
        UiKit.DarkChrome(combo, "DarkMode_CFD");
        UiKit.DarkList(combo);
        // Subscribed after SelectedIndex is set, so the initial selection does not trigger a save;
        // -1 (no selection) is ignored.
        combo.SelectedIndexChanged += (_, _) =>
        {
            if (combo.SelectedIndex < 0 || combo.SelectedIndex == _index) return;
            _index = combo.SelectedIndex;
            SaveAndApply();
        };
        if (compact) return combo;
        var panel = new FlowLayoutPanel { AutoSize = true, FlowDirection = FlowDirection.TopDown, Width = 190, Margin = new Padding(0, 0, 0, 12) };
        panel.Controls.Add(new Label { Text = "Night colors", AutoSize = true });
        panel.Controls.Add(combo);
        return panel;
    }

    public static void Attach(Form form)
    {
        // CreatorCredit.Add runs first, so anything it adds to the form is themed in the same
        // Apply pass.
        form.Shown += (_, _) => { CreatorCredit.Add(form); Apply(form); };
    }

    private sealed record Skin(Color Back, Color Text, Color Accent);

    /// <summary>
    /// Only palettes 11 and 12 have a skin; each read builds a new record.
    /// </summary>
    private static Skin? CurrentSkin => _index switch
    {
        11 => new Skin(Color.FromArgb(150, 160, 175), Color.FromArgb(238, 242, 246), Color.FromArgb(236, 64, 42)),
        12 => new Skin(Color.FromArgb(120, 70, 220), Color.FromArgb(110, 245, 255), Color.FromArgb(255, 72, 200)),
        _ => null,
    };
    public static UiLook Look => _index switch { 11 => UiLook.MissionControl, 12 => UiLook.Starship, _ => UiLook.Standard };

    private static HashSet<string>? _installed;
    /// <summary>
    /// Returns the first of the given families that is installed, or null. The installed set is
    /// built once; if enumeration fails it stays empty, so every Pick returns null and fonts stay
    /// unchanged.
    /// </summary>
    private static string? Pick(params string[] families)
    {
        if (_installed is null)
        {
            try
            {
                using var fonts = new System.Drawing.Text.InstalledFontCollection();
                _installed = new HashSet<string>(fonts.Families.Select(f => f.Name), StringComparer.OrdinalIgnoreCase);
            }
            catch (Exception exception) when (exception is ArgumentException or ExternalException)
            {
                _installed = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            }
        }
        return families.FirstOrDefault(_installed.Contains);
    }

    // A growing palette of design renditions would otherwise churn one allocation per control per retheme.
    private static readonly Dictionary<(string Family, float Size, FontStyle Style), Font> FontCache = new();

    /// <summary>
    /// Fonts here are shared by many controls and kept for the life of the process, so callers must
    /// not dispose them.
    /// </summary>
    private static Font Cached(string family, float size, FontStyle style)
    {
        if (!FontCache.TryGetValue((family, size, style), out var font))
            FontCache[(family, size, style)] = font = new Font(family, size, style, GraphicsUnit.Point);
        return font;
    }

    /// <summary>
    /// Rebuilds a form font in the selected theme's own family. Consolas and the Segoe MDL2/Fluent icon
    /// fonts are left as they are.
    /// </summary>
    private static Font LookFont(Font original)
    {
        string family = original.FontFamily.Name;
        if (family.StartsWith("Consolas", StringComparison.OrdinalIgnoreCase)
            || family.StartsWith("Segoe MDL2", StringComparison.OrdinalIgnoreCase)
            || family.StartsWith("Segoe Fluent", StringComparison.OrdinalIgnoreCase))
            return original;
        bool strong = family.Contains("semibold", StringComparison.OrdinalIgnoreCase)
                   || family.Contains("bold", StringComparison.OrdinalIgnoreCase) || original.Bold;
        FontStyle style = original.Style & ~FontStyle.Bold;
        string? wanted = Look switch
        {
            UiLook.MissionControl => strong ? Pick("Bahnschrift SemiBold") : Pick("Bahnschrift"),
            UiLook.Starship => strong
                ? Pick("Bahnschrift SemiBold SemiConden", "Bahnschrift SemiBold SemiCondensed", "Bahnschrift SemiBold")
                : Pick("Bahnschrift SemiCondensed", "Bahnschrift"),
            _ => family.StartsWith("Bahnschrift", StringComparison.OrdinalIgnoreCase)
                ? (strong ? "Segoe UI Semibold" : "Segoe UI") : null,
        };
        if (wanted is null) return original;
        if (strong && !wanted.Contains("semibold", StringComparison.OrdinalIgnoreCase)) style |= FontStyle.Bold;
        // Sizes are rounded to quarter points to keep cache keys few; example: a 9pt font under
        // Starship becomes 9.54, and 38.16 rounds to 38, giving 9.5.
        float size = Look == UiLook.Starship ? original.SizeInPoints * 1.06f : original.SizeInPoints;
        return Cached(wanted, (float)Math.Round(size * 4) / 4, style);
    }

    /// <summary>Themed looks show their captions in capitals; the standard look keeps the text as it is.</summary>
    public static string Caps(string text) => Look == UiLook.Standard ? text : text.ToUpperInvariant();

    /// <summary>
    /// Alpha is ignored, so a translucent copy of a status color still matches.
    /// </summary>
    private static bool SameColor(Color a, Color b) => a.R == b.R && a.G == b.G && a.B == b.B;
    private static Color Scale(Color c, int alpha, double k)
        => Color.FromArgb(alpha, (int)(c.R * k), (int)(c.G * k), (int)(c.B * k));
    /// <summary>
    /// Skins use their Text color as the hue, which also drives image tinting. Index 8 and any
    /// unlisted index fall to the default blue-grey.
    /// </summary>
    private static Color Hue => CurrentSkin?.Text ?? _index switch
    {
        1 => Color.FromArgb(205, 22, 6),
        9 => Color.FromArgb(222, 134, 84),
        10 => Color.FromArgb(178, 224, 92),
        2 => Color.FromArgb(240, 183, 101),
        3 => Color.FromArgb(123, 209, 157),
        4 => Color.FromArgb(196, 151, 242),
        5 => Color.FromArgb(110, 170, 255),
        6 => Color.FromArgb(85, 220, 210),
        7 => Color.FromArgb(245, 150, 190),
        _ => Color.FromArgb(210, 220, 235),
    };

    private static double Dim => _brightness / 100.0;

    public static Color Tint(Color c, bool useFore = true)
    {
        // Fully transparent colors, and palette 0 at full brightness, pass through unchanged.
        if (c.A == 0 || (_index == 0 && _brightness >= MaxBrightness)) return c;
        // Example: (200,100,50) at 50% becomes (100,50,25).
        if (_index == 0) return Color.FromArgb(c.A, (int)(c.R * Dim), (int)(c.G * Dim), (int)(c.B * Dim));
        // Only the exact accent colour takes the skin's accent; the status colours are merely dimmed.
        var skin = CurrentSkin;
        if (skin is not null)
        {
            if (SameColor(c, AppColors.Accent)) return Scale(skin.Accent, c.A, Dim);
            if (SameColor(c, UiKit.Good) || SameColor(c, UiKit.Warning) || SameColor(c, UiKit.Danger)
                || SameColor(c, UiKit.StopRed)) return Scale(c, c.A, Dim);
            // The brightest channel sets the intensity. Foreground colors are floored at 0.58 so
            // text stays readable; example: black text under Mission Control at 100% becomes
            // (138,140,142).
            double luminance = Math.Max(c.R, Math.Max(c.G, c.B)) / 255.0;
            if (useFore) luminance = Math.Max(.58, luminance);
            return Scale(useFore ? skin.Text : skin.Back, c.A, luminance * Dim);
        }
        // Example: Ruby night, a background of (30,30,40) at 100% gives u = 40/255 ≈ 0.157, so the
        // result is (32,3,0).
        double u = Math.Max(c.R, Math.Max(c.G, c.B)) / 255.0;
        if (useFore) u = Math.Max(.58, u);
        u *= Dim;
        var hue = Hue;
        return Color.FromArgb(c.A, (int)(hue.R * u), (int)(hue.G * u), (int)(hue.B * u));
    }

    private static ColorMatrix ImageMatrix(bool tint)
    {
        // Photos remain true colour unless the user opts into the tint for the active night palette.
        float scale = (float)Dim;
        // The parameterless ColorMatrix starts as the identity, so setting only the diagonal
        // scales RGB and leaves alpha alone.
        if (!tint || _index == 0)
            return new ColorMatrix { Matrix00 = scale, Matrix11 = scale, Matrix22 = scale };
        var hue = Hue;
        float red = hue.R / 255f * scale, green = hue.G / 255f * scale, blue = hue.B / 255f * scale;
        // Rec.601 luminance onto the active night hue:
        return new ColorMatrix(new[]
        {
            new[] { 0.299f * red, 0.299f * green, 0.299f * blue, 0, 0 },
            new[] { 0.587f * red, 0.587f * green, 0.587f * blue, 0, 0 },
            new[] { 0.114f * red, 0.114f * green, 0.114f * blue, 0, 0 },
            new[] { 0f, 0, 0, 1, 0 },
            new[] { 0f, 0, 0, 0, 1 },
        });
    }

    /// <summary>
    /// Unlike NightVisionAttributes, this respects the user's photo opt-in.
    /// </summary>
    public static ColorMatrix PhotoMatrix() => ImageMatrix(_tintPhotos);
    /// <summary>null when no photo adjustment is active, so the common case stays a plain blit.</summary>
    public static ImageAttributes? PhotoAttributes()
    {
        // Callers must handle null; a returned ImageAttributes is new and belongs to the caller.
        if (_brightness >= MaxBrightness && (!_tintPhotos || _index == 0)) return null;
        var attributes = new ImageAttributes();
        attributes.SetColorMatrix(PhotoMatrix());
        return attributes;
    }

    /// <summary>Under any non-default night palette or a dimmer below 100% this returns the dimming-plus-hue
    /// matrix; null in the plain case so the render loop pays nothing.</summary>
    public static ImageAttributes? NightVisionAttributes()
    {
        // Ignores the photo flag, so any non-zero palette tints even when photo tinting is off.
        if (_index == 0 && _brightness >= MaxBrightness) return null;
        var attributes = new ImageAttributes();
        attributes.SetColorMatrix(ImageMatrix(true));
        return attributes;
    }

    /// <summary>Draws a copy of an already-rendered bitmap with the same adjustment NightVisionAttributes
    /// gives the live view.</summary>
    public static Bitmap TintImage(Bitmap source)
    {
        // The result is always 32bpp ARGB and belongs to the caller; the source is left untouched.
        var result = new Bitmap(source.Width, source.Height, PixelFormat.Format32bppArgb);
        using (var graphics = Graphics.FromImage(result))
        using (var attributes = NightVisionAttributes())
        {
            // A using on a null reference is legal and simply skips disposal.
            if (attributes is null)
                graphics.DrawImage(source, new Rectangle(0, 0, source.Width, source.Height));
            else
                graphics.DrawImage(source, new Rectangle(0, 0, source.Width, source.Height),
                                   0, 0, source.Width, source.Height, GraphicsUnit.Pixel, attributes);
        }
        return result;
    }

    private static void Capture(Control root)
    {
        // GetValue adds only when a key is absent, so the colors from the first visit persist
        // across every later re-theme.
        Original.GetValue(root, c => new Colors(c.BackColor, c.ForeColor));
        OriginalFonts.GetValue(root, c => c.Font);
        foreach (Control child in root.Controls) Capture(child);
    }
    public static void Apply(Control root)
    {
        // The whole subtree is captured before anything is recolored. Otherwise a child that
        // inherits its parent's colors would be read after the parent was tinted and be tinted
        // twice.
        Capture(root);
        var original = Original.GetValue(root, c => new Colors(c.BackColor, c.ForeColor));
        root.BackColor = Tint(original.Back, false);
        root.ForeColor = Tint(original.Fore, true);
        var baseFont = LookFont(OriginalFonts.GetValue(root, c => c.Font)); // never the previous tint's font
        // The font is assigned only when it differs, so an unchanged font does not trigger a font
        // change.
        if (!Equals(root.Font, baseFont)) root.Font = baseFont;
        // Grid cells and headers have their own styles that BackColor and ForeColor do not reach;
        // headers show custom colors only with visual styles turned off.
        if (root is DataGridView g)
        {
            g.BackgroundColor = root.BackColor;
            g.DefaultCellStyle.BackColor = root.BackColor;
            g.DefaultCellStyle.ForeColor = root.ForeColor;
            g.AlternatingRowsDefaultCellStyle.BackColor = root.BackColor;
            g.ColumnHeadersDefaultCellStyle.BackColor = root.BackColor;
            g.ColumnHeadersDefaultCellStyle.ForeColor = root.ForeColor;
            g.EnableHeadersVisualStyles = false;
        }
        if (root is LinkLabel link)
        {
            // Link colors are recorded on the first visit, like the other colors, so repeated
            // applies tint the originals.
            var originalLink = LinkColors.GetValue(link,
                l => new[] { l.LinkColor, l.ActiveLinkColor, l.VisitedLinkColor });
            link.LinkColor = Tint(originalLink[0], true);
            link.ActiveLinkColor = Tint(originalLink[1], true);
            link.VisitedLinkColor = Tint(originalLink[2], true);
        }
        if (root is Button button)
        {
            // Primary buttons replace the tinted text color with UiKit.Base as it stands.
            if (Equals(button.Tag, "Primary")) button.ForeColor = UiKit.Base;
            // Border, hover and pressed shades are derived from the already tinted background.
            button.FlatAppearance.BorderColor = ControlPaint.Light(root.BackColor, .20f);
            button.FlatAppearance.MouseOverBackColor = ControlPaint.Light(root.BackColor, .15f);
            button.FlatAppearance.MouseDownBackColor = ControlPaint.Dark(root.BackColor, .10f);
        }
        // Children are recolored after their parent, and the Invalidate that follows repaints this
        // control.
        foreach (Control child in root.Controls) Apply(child);
        root.Invalidate();
    }
}
