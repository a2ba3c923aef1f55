/*
 * Draws an animated card entirely by hand in 620 by 430 design units, scaled to the monitor's DPI,
 * while a timer repaints it. Each frame depends only on Elapsed, the wall-clock seconds since
 * construction plus any skip offset. Each Draw method reads its own time window through P and the
 * easing helpers, and OnPaint stacks them in order: sky, nebula photo, stars, viewfinder with
 * progress bar, then title and credits. The nebula bitmap is either an embedded JPEG with
 * feathered edges or a procedural fallback built from hashed value noise. A click before the title
 * phase jumps Elapsed forward; a later click, Escape or Enter closes the form, which disposes the
 * timer and bitmap.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace AirFits;

/// <summary>
/// One paint, then a ~7.5 s cinematic opener: the sky appears, a skywatcher shutter grows around Horsehead,
/// the exposure fills like a real NINA session in ~300 s, and the download finishes before the title takes
/// the card. Click at any point to jump to the end.
/// </summary>
internal sealed partial class AboutDialog : Form
{
    /// <summary>
    /// Uses the entry assembly's informational version, falling back to this assembly and then to
    /// ProductVersion. Any "+metadata" suffix is cut off, so "1.4.0+abc123" shows as "1.4.0".
    /// </summary>
    private static readonly string Version =
        ((Assembly.GetEntryAssembly() ?? typeof(AboutDialog).Assembly)
        .GetCustomAttribute<AssemblyInformationalVersionAttribute>()
        ?.InformationalVersion ?? Application.ProductVersion).Split('+')[0];

    /// <summary>
    /// All drawing coordinates below use this 620 by 430 space; OnPaint's ScaleTransform maps it to
    /// real pixels.
    /// </summary>
    private const float W = 620, H = 430;                    // design units
    /// <summary>
    /// Shared centre for the nebula placement, the viewfinder box and its framing cross.
    /// </summary>
    private static readonly PointF Target = new(310f, 128f); // Horsehead (and hence the nebula's core)
    private const float TextIn = 4.1f;                       // when the title begins to rise

    private readonly Bitmap _nebula;
    private readonly Star[] _stars;

    /// <summary>
    /// Repaints about every 16 ms, roughly 60 frames a second, until Step slows it.
    /// </summary>
    private readonly Timer _timer = new() { Interval = 16 };
    private readonly DateTime _start = DateTime.Now;
    private readonly LinkLabel _site = new()
    {
        Text = "www.jalsavel.com", AutoSize = true, Visible = false,
        BackColor = Color.Transparent, LinkBehavior = LinkBehavior.HoverUnderline
    };
    private readonly GlyphButton _close = new() { Text = "Close", Visible = false };

    // Photo rendering is scaled by the display, so give the dialog enough backing pixels that no star is
    // ever upscaled — that is what keeps everything in this window capable of feeling crisp.
    private readonly float _scale;
    /// <summary>
    /// Seconds added to real elapsed time by a skip click; zero until the first click.
    /// </summary>
    private float _skipped;

    public AboutDialog()
    {
        Text = "About Air Fits";
        FormBorderStyle = FormBorderStyle.None;   // irregular photo boundary; the custom strip stays
        StartPosition = FormStartPosition.CenterParent;
        ShowInTaskbar = false;
        // Lets the form see Escape and Enter even while the Close button has focus.
        KeyPreview = true;
        // All painting happens in OnPaint on a double buffer, so the full-window repaints on every
        // tick do not flicker.
        SetStyle(ControlStyles.OptimizedDoubleBuffer | ControlStyles.AllPaintingInWmPaint | ControlStyles.UserPaint, true);

        // At 144 DPI this gives 1.5, so the client area becomes 930 by 645 pixels.
        _scale = DeviceDpi / 96f;
        ClientSize = new Size((int)(W * _scale), (int)(H * _scale));
        BackColor = UiKit.Base;
        Font = new Font("Segoe UI", 9f);

        // A null from LoadPhoto, meaning a missing or unreadable resource, switches to the
        // generated 320 by 136 image, which DrawNebula stretches to the same rectangle.
        _nebula = LoadPhoto() ?? RenderNebula(320, 136); // generated backdrop when the photo is missing
        // A fixed seed gives the same star field every time the dialog opens.
        var rng = new Random(1499);
        _stars = Enumerable.Range(0, 170).Select(_ =>
        {
            // About 5% of stars are bright and get a halo and cross; tints split roughly 20% warm,
            // 15% blue and 65% white.
            var bright = rng.NextDouble() < 0.05;
            var r = rng.NextDouble();
            var tint = r < 0.2 ? Color.FromArgb(255, 222, 190)
                     : r > 0.85 ? Color.FromArgb(190, 210, 255)
                     : Color.FromArgb(240, 244, 255);
            return new Star(
                (float)rng.NextDouble() * W,
                (float)rng.NextDouble() * 262f, // kept above the card's fade zone so no pop or hard cut
                bright ? 2.6f : (float)(rng.NextDouble() * 1.5 + 0.5),
                (float)rng.NextDouble() * 0.9f,
                (float)(rng.NextDouble() * Math.PI * 2),
                (float)(rng.NextDouble() * 2 + 1),
                bright, tint);
        }).ToArray();

        _site.Font = new Font("Segoe UI", 10f);
        _site.LinkColor = _site.VisitedLinkColor = NightTheme.Tint(AppColors.Accent);
        _site.ActiveLinkColor = Color.White;
        _site.LinkClicked += (_, _) =>
        {
            // Shell execution opens the link in the default browser; failures to launch are
            // swallowed so a click can never bring the dialog down.
            try { Process.Start(new ProcessStartInfo("https://www.jalsavel.com") { UseShellExecute = true }); }
            catch (Win32Exception) { }
            catch (InvalidOperationException) { }
        };

        _close.Tag = "Primary";
        _close.BackColor = NightTheme.Tint(AppColors.Accent);
        _close.ForeColor = UiKit.Base;
        _close.Font = new Font("Segoe UI", 9f, FontStyle.Bold);
        _close.AutoSize = true;
        _close.Padding = new Padding(16, 3, 16, 3);
        // Minimum height is 32 design units, converted to pixels by the same scale as the
        // painting.
        _close.MinimumSize = new Size(0, (int)(32 * _scale));
        _close.Click += (_, _) => Close();
        Controls.Add(_site);
        Controls.Add(_close);
        // Re-centres both controls from their actual AutoSize widths, so Step calls PerformLayout
        // after making them visible.
        Layout += (_, _) =>
        {
            _site.Location = new Point((ClientSize.Width - _site.Width) / 2, (int)(342 * _scale));
            _close.Location = new Point((ClientSize.Width - _close.Width) / 2, (int)(376 * _scale));
        };

        _timer.Tick += (_, _) => Step();
        Shown += (_, _) => _timer.Start();
        // Timer and bitmap are released when the form closes, which also stops any further Step
        // calls.
        FormClosed += (_, _) => { _timer.Dispose(); _nebula.Dispose(); };
        KeyDown += (_, e) => { if (e.KeyCode is Keys.Escape or Keys.Enter) Close(); };
        MouseClick += (_, _) =>
        {
            // Example: a click at 1.0 s sets _skipped to 4.1 - 1.0 = 3.1, so Elapsed jumps to
            // TextIn and the title begins fading in. Any click once Elapsed has passed TextIn
            // closes instead.
            if (Elapsed > TextIn) { Close(); return; }
            // First click: skip the exposure but let the type still reveal (0.6 s) before the float begins.
            _skipped = TextIn - (float)(DateTime.Now - _start).TotalSeconds;
        };
    }

    /// <summary>
    /// Every animation reads this, so a skip shifts all phases together.
    /// </summary>
    private float Elapsed => (float)(DateTime.Now - _start).TotalSeconds + _skipped;

    private static float Clamp01(float x) => Math.Clamp(x, 0f, 1f);
    /// <summary>
    /// Cubic ease-out: fast start, gentle landing; 0.5 maps to 0.875. Input is clamped, so values
    /// outside 0..1 are safe.
    /// </summary>
    private static float EaseOut(float x) { x = Clamp01(x); return 1f - (1f - x) * (1f - x) * (1f - x); }
    /// <summary>
    /// Cubic ease-in-out, symmetric around 0.5: 0.25 maps to 0.0625 and 0.75 to 0.9375.
    /// </summary>
    private static float EaseInOut(float x)
    {
        x = Clamp01(x);
        return x < .5f ? 4f * x * x * x : 1f - MathF.Pow(-2f * x + 2f, 3f) / 2f;
    }
    /// <summary>
    /// Progress through a phase that starts at from and lasts length seconds, clamped to 0..1. For
    /// example, P(1.5, 0.75) at Elapsed 1.875 gives 0.5.
    /// </summary>
    private float P(float from, float length) => Clamp01((Elapsed - from) / length);

    private static Color Ink => NightTheme.Tint(UiKit.Ink);
    private static Color Muted => NightTheme.Tint(AppColors.Muted);
    private static Color Accent => NightTheme.Tint(AppColors.Accent);

    /// <summary>
    /// Runs on every tick: it reveals the interactive controls once, then requests a repaint.
    /// </summary>
    private void Step()
    {
        // The Close check makes the reveal happen once. Focus moves to Close so the keyboard can
        // use it straight away.
        if (Elapsed > 4.5f && !_close.Visible)
        {
            _close.Visible = _site.Visible = true;
            PerformLayout();
            _close.Focus();
        }
        // After 6.6 s only twinkle and drift remain, so the frame rate drops to about 25 per
        // second.
        if (Elapsed > 6.6f) _timer.Interval = 40;
        Invalidate();
    }

    /// <summary>
    /// Paint order sets the layering: later calls draw over earlier ones, so the border and top
    /// strip end up above everything.
    /// </summary>
    protected override void OnPaint(PaintEventArgs e)
    {
        var g = e.Graphics;
        g.SmoothingMode = SmoothingMode.AntiAlias;
        g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.ClearTypeGridFit;
        // From here on every coordinate is in design units.
        g.ScaleTransform(_scale, _scale);

        DrawSky(g);
        DrawNebula(g);
        DrawStars(g);
        DrawCapture(g);
        DrawTitle(g, Elapsed);

        using var edge = new Pen(NightTheme.Tint(AppColors.Border, false));
        // Subtracting one device pixel keeps the right and bottom border lines inside the client
        // area. At scale 1.5, 620 - 0.667 units lands on pixel 929 of a 930-pixel width.
        g.DrawRectangle(edge, 0, 0, W - 1f / _scale, H - 1f / _scale);
        using var top = new LinearGradientBrush(new RectangleF(0, 0, W, 4), NightTheme.Tint(Color.FromArgb(214, 72, 92)), Accent, 0f);
        g.FillRectangle(top, 0, 0, W, 4);
    }

    private void DrawSky(Graphics g)
    {
        // Vertical gradient: the 90-degree angle runs from the lighter navy at the top to
        // near-black at the bottom.
        using (var sky = new LinearGradientBrush(new RectangleF(0, 0, W, H),
            NightTheme.Tint(Color.FromArgb(10, 16, 34), false), NightTheme.Tint(Color.FromArgb(5, 8, 16), false), 90f))
            g.FillRectangle(sky, 0, 0, W, H);
        // A diffuse, galactic-horizon glow behind the nebula so it sits *in* the sky, not on a backdrop.
        using var path = new GraphicsPath();
        path.AddEllipse(-120, 20, 860, 200);
        // The glow's centre colour has alpha 26 and fades to transparent at the ellipse edge; the
        // sigma bell shape softens that falloff.
        using var glow = new PathGradientBrush(path) { CenterColor = Color.FromArgb(26, NightTheme.Tint(Color.FromArgb(150, 160, 210))), SurroundColors = [Color.Transparent] };
        glow.SetSigmaBellShape(.9f, .8f);
        // The ellipse is centred on (310, 120), so the translate, rotate and translate-back tilt
        // it 14 degrees about its own centre. Save and Restore keep that rotation away from later
        // drawing.
        var state = g.Save();
        g.TranslateTransform(310, 120);
        g.RotateTransform(-14f);
        g.TranslateTransform(-310, -120);
        g.FillPath(glow, path);
        g.Restore(state);
    }

    /// <summary>
    /// Each star fades in over 0.5 s after its own Delay, then twinkles on a sine of its Phase and
    /// Speed.
    /// </summary>
    private void DrawStars(Graphics g)
    {
        var t = Elapsed;
        foreach (var s in _stars)
        {
            var arrive = Clamp01((t - s.Delay) / .5f);
            if (arrive <= 0) continue;
            // Twinkle swings between 0.56 and 1.0. Bright stars peak at alpha 255, the rest at
            // 204.
            var twinkle = .78f + .22f * MathF.Sin(s.Phase + t * s.Speed);
            var a = (int)(255 * arrive * twinkle * (s.Bright ? 1f : .8f));
            var color = NightTheme.Tint(s.Tint);
            var size = s.Size;
            if (s.Bright)
            {
                // The halo is 4.4 times the star's size at one fifth of its alpha; the cross arms
                // grow to 9 units as the star arrives.
                using var halo = new SolidBrush(Color.FromArgb(a / 5, color));
                g.FillEllipse(halo, s.X - size * 2.2f, s.Y - size * 2.2f, size * 4.4f, size * 4.4f);
                // a definite cross, so the naked eye sees four arms: constellation star-patterns, not dust
                var arm = 9f * arrive * twinkle;
                using var cross = new Pen(Color.FromArgb(a / 2, color), .7f);
                g.DrawLine(cross, s.X - arm, s.Y, s.X + arm, s.Y);
                g.DrawLine(cross, s.X, s.Y - arm, s.X, s.Y + arm);
            }
            // Clamping guards the alpha in case the product above ever rounds outside 0..255.
            using var core = new SolidBrush(Color.FromArgb(Math.Clamp(a, 0, 255), color));
            g.FillEllipse(core, s.X - size / 2, s.Y - size / 2, size, size);
        }
    }

    /// <summary>
    /// Fades the photo in from 0.45 s to 2.55 s while it settles from 110% to 100% size, about 660
    /// by 280 down to 600 by 255 units.
    /// </summary>
    private void DrawNebula(Graphics g)
    {
        var e = EaseInOut(P(.45f, 2.1f));
        if (e <= 0f) return;
        var zoom = 1.10f - .10f * e;
        // Slow sideways drift of ±1.5 units with a period of about 25 s.
        var drift = MathF.Sin(Elapsed * .25f) * 1.5f;
        var w = 600f * zoom;
        var h = 255f * zoom;
        var area = new RectangleF(Target.X - w / 2 + drift, Target.Y - h / 2, w, h);

        var matrix = NightTheme.PhotoMatrix();
        // Matrix33 scales alpha, so the eased value fades the whole image in.
        matrix.Matrix33 = e;
        using var attr = new ImageAttributes();
        attr.SetColorMatrix(matrix);
        // Flipped tiling gives bicubic sampling mirrored pixels at the image border instead of a
        // dark fringe.
        attr.SetWrapMode(WrapMode.TileFlipXY);
        var state = g.Save();
        // High-quality interpolation keeps the downscaled photo from ever looking aliased; cost is trivial here
        g.InterpolationMode = InterpolationMode.HighQualityBicubic;
        g.CompositingQuality = CompositingQuality.HighQuality;
        // The destination is rounded to whole units before the bitmap is stretched into it.
        g.DrawImage(_nebula, Rectangle.Round(area), 0, 0, _nebula.Width, _nebula.Height, GraphicsUnit.Pixel, attr);
        g.Restore(state);
    }

    /// <summary>
    /// The Horsehead & Flame composite with a feathered edge so it melts into the sky instead of meeting it
    /// in a rectangle.
    /// </summary>
    private static Bitmap? LoadPhoto()
    {
        try
        {
            // A missing resource returns null and lets the caller fall back to the generated
            // image.
            using var stream = typeof(AboutDialog).Assembly.GetManifestResourceStream("AirFits.AboutNebula.jpg");
            if (stream is null) return null;
            using var source = new Bitmap(stream);
            // Redrawing into a premultiplied 32-bit bitmap gives a known byte layout of four bytes
            // per pixel for the loop below.
            var photo = new Bitmap(source.Width, source.Height, PixelFormat.Format32bppPArgb);
            using (var draw = Graphics.FromImage(photo)) draw.DrawImage(source, new Rectangle(0, 0, source.Width, source.Height));
            var data = photo.LockBits(new Rectangle(0, 0, photo.Width, photo.Height), ImageLockMode.ReadWrite, PixelFormat.Format32bppPArgb);
            var bytes = new byte[data.Stride * photo.Height];
            Marshal.Copy(data.Scan0, bytes, 0, bytes.Length);
            for (var y = 0; y < photo.Height; y++)
            {
                // Feather is the product of the vertical and horizontal ramps. Example: with band
                // 0.24, a row 12% of the way down has t = 0.5 of the band, giving 0.5 coverage.
                var vertical = Feather((float)y / (photo.Height - 1), .24f);
                for (var x = 0; x < photo.Width; x++)
                {
                    var cover = vertical * Feather((float)x / (photo.Width - 1), .16f);
                    var offset = y * data.Stride + x * 4;
                    // Scaling all four bytes, alpha included, keeps the premultiplied rule that
                    // colour never exceeds alpha, so the edges turn transparent rather than dark.
                    for (var band = 0; band < 4; band++) bytes[offset + band] = (byte)(bytes[offset + band] * cover);
                }
            }
            Marshal.Copy(bytes, 0, data.Scan0, bytes.Length);
            photo.UnlockBits(data);
            return photo;
        }
        catch (Exception ex) when (ex is ArgumentException or ExternalException or OutOfMemoryException)
        {
            return null;
        }
    }

    /// <summary>
    /// Ramps from 0 at either edge to 1 once t is at least band away from both ends; the middle
    /// stays fully opaque.
    /// </summary>
    private static float Feather(float t, float band) => SmoothStep(0f, band, t) * SmoothStep(0f, band, 1f - t);

    /// <summary>
    /// Builds a deterministic procedural nebula, pixel by pixel, into a premultiplied 32-bit
    /// bitmap.
    /// </summary>
    private static Bitmap RenderNebula(int width, int height)
    {
        var bmp = new Bitmap(width, height, PixelFormat.Format32bppPArgb);
        var data = bmp.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.WriteOnly, PixelFormat.Format32bppPArgb);
        var bytes = new byte[data.Stride * height];

        // A wide, soft emission sheet, tilted and running off both sides of the frame.
        var tilt = MathF.Cos(-.33f);
        var tiltS = MathF.Sin(-.33f);

        for (var y = 0; y < height; y++)
        {
            for (var x = 0; x < width; x++)
            {
                // u and v run from -0.5 to just under 0.5; sx and sy stretch that to about ±1.2 by
                // ±0.8.
                var u = (float)x / width - .5f;
                var v = (float)y / height - .5f;
                var sx = u * 2.4f;
                var sy = v * 1.6f;

                // Per-pixel jitter of the ridge, so the edge is never a ruler line
                var jitter = Fbm(sx * 1.6f + 3.1f, sy * 1.6f - 1.7f, 5) - .5f;
                var rx = sx * tilt + sy * tiltS + jitter * .35f;  // across the sheet
                var ry = -sx * tiltS + sy * tilt + jitter * .25f; // along it

                // A broad, soft sheet rather than a crisp ribbon: a real nebula dissolves, it does not stop at
                // a ruled line. The Gaussian profile is stretched down the sheet so it fades at both edges.
                var profile = MathF.Exp(-(rx * rx / .62f + ry * ry / .075f));

                var cloud = Fbm(sx * 2.3f + jitter, sy * 2.3f, 1);
                // Folding the noise around 0.5 turns its mid-values into thin ridges; the sixth
                // power in body sharpens them further.
                var filament = 1f - MathF.Abs(2f * Fbm(sx * 3.6f - jitter, sy * 3.6f + jitter, 9) - 1f);

                // Reddened gas carries the bulk of it; thin filaments curl through it.
                var body = profile * (MathF.Pow(cloud, 1.5f) * 1.9f + MathF.Pow(filament, 6f) * 1.1f);

                // The Horsehead proper sits a touch off-centre and slightly in shadow.
                var target = MathF.Exp(-((rx + .18f) * (rx + .18f) / .07f + (ry + .02f) * (ry + .02f) / .02f));
                var flame = target * Fbm(sx * 2.8f, sy * 2.8f + jitter, 21) * 2.2f;
                var lit = body * (1f - target * .35f);

                // Dark patches occlude, never emit.
                var dust = SmoothStep(.52f, .72f, Fbm(sx * 3.2f + 7f, sy * 3.2f - 2f, 13)) * .8f;
                var occluded = lit * (1f - dust);
                flame *= 1f - dust * .7f;

                var red = occluded * 240f + flame * 60f;
                var green = occluded * 48f + flame * 175f;
                var blue = occluded * 78f + flame * 205f;

                // Additive (PixelFormat32bppPArgb ⇒ premultiplied): cap the brightest channel to keep colour
                var alpha = Math.Min(255f, Math.Max(red, Math.Max(green, blue)) * 1.05f);
                var i = y * data.Stride + x * 4;
                // Bytes go in blue, green, red, alpha order, matching 32-bit ARGB pixels in
                // memory.
                bytes[i + 0] = (byte)Math.Min(alpha, blue);
                bytes[i + 1] = (byte)Math.Min(alpha, green);
                bytes[i + 2] = (byte)Math.Min(alpha, red);
                bytes[i + 3] = (byte)alpha;
            }
        }

        Marshal.Copy(bytes, 0, data.Scan0, bytes.Length);
        bmp.UnlockBits(data);
        return bmp;
    }

    /// <summary>
    /// Hermite smoothstep: 0 below a, 1 above b, with a smooth S-curve between.
    /// </summary>
    private static float SmoothStep(float a, float b, float x)
    {
        var t = Clamp01((x - a) / (b - a));
        return t * t * (3 - 2 * t);
    }

    // Cheap, dependency-free value noise — deterministic, so the nebula is identical run to run and machine
    // to machine.
    private static float Hash(int x, int y, int seed)
    {
        // Unchecked multiplication lets the integer wrap, and the unsigned right shifts mix high
        // bits downward. The low 24 bits are then divided by 0xFFFFFF, giving a value from 0 to 1.
        var h = unchecked(x * 374761393 + y * 668265263 + seed * 982451653);
        h = unchecked((h ^ (h >>> 13)) * 1274126177);
        return (float)((h ^ (h >>> 16)) & 0x00FFFFFF) / 0x00FFFFFF;
    }

    private static float ValueNoise(float x, float y, int seed)
    {
        // Floor, not a cast, so negative coordinates go to the lower cell: -0.3 gives cell -1 with
        // fraction 0.7.
        var x0 = (int)MathF.Floor(x);
        var y0 = (int)MathF.Floor(y);
        var fx = x - x0;
        var fy = y - y0;
        // Smoothing the fractions hides the lattice seams that plain linear blending would show.
        fx = fx * fx * (3 - 2 * fx);
        fy = fy * fy * (3 - 2 * fy);
        var a = Hash(x0, y0, seed);
        var b = Hash(x0 + 1, y0, seed);
        var c = Hash(x0, y0 + 1, seed);
        var d = Hash(x0 + 1, y0 + 1, seed);
        // Expanded bilinear blend of the four corner hashes; at fx = fy = 0.5 it is their average.
        return a + (b - a) * fx + (c - a) * fy + (a - b - c + d) * fx * fy;
    }

    /// <summary>
    /// Sums five octaves, each at about double the frequency and half the weight, with a different
    /// seed per octave.
    /// </summary>
    private static float Fbm(float x, float y, int seed)
    {
        float sum = 0, amp = .5f, freq = 1f;
        for (var i = 0; i < 5; i++)
        {
            sum += amp * ValueNoise(x * freq, y * freq, seed + i * 31);
            freq *= 2.03f;
            amp *= .5f;
        }
        // The weights add up to 0.96875, so dividing by 0.97 brings the maximum to about 0.999.
        return sum / .97f;
    }

    /// <summary>A live camera-control viewfinder with a real exposure: ~300 s wound in a handful of seconds,
    /// the last of it *is* the download, which then verifies. This is the product, shown.</summary>
    private void DrawCapture(Graphics g)
    {
        // Between 1.5 and 2.25 s the corner brackets shrink from 600 by 244 to 250 by 120 units
        // around Target. From 3.9 s everything here fades to 45% over half a second.
        var grow = EaseOut(P(1.5f, .75f));
        if (grow <= 0f) return;

        var fade = 1f - Clamp01((Elapsed - 3.9f) / .5f) * .55f;
        var halfW = 300f - 175f * grow;
        var halfH = 122f - 62f * grow;
        var arm = 16f;
        var box = new RectangleF(Target.X - halfW, Target.Y - halfH, halfW * 2, halfH * 2);

        // The bracket alpha reaches full at two-thirds of the growth, so the lines show before the
        // box settles.
        var line = Color.FromArgb((int)(220 * Clamp01(grow * 1.5f) * fade), Accent);
        using (var pen = new Pen(line, 1.6f) { StartCap = LineCap.Round, EndCap = LineCap.Round })
        {
            g.DrawLines(pen, [new PointF(box.Left, box.Top + arm), new PointF(box.Left, box.Top), new PointF(box.Left + arm, box.Top)]);
            g.DrawLines(pen, [new PointF(box.Right - arm, box.Top), new PointF(box.Right, box.Top), new PointF(box.Right, box.Top + arm)]);
            g.DrawLines(pen, [new PointF(box.Left, box.Bottom - arm), new PointF(box.Left, box.Bottom), new PointF(box.Left + arm, box.Bottom)]);
            g.DrawLines(pen, [new PointF(box.Right - arm, box.Bottom), new PointF(box.Right, box.Bottom), new PointF(box.Right, box.Bottom - arm)]);

            // framing cross, faint — a camera target marker, nothing more
            if (grow > .97f)
                using (var cross = new Pen(Color.FromArgb(line.A / 3, line), 1f))
                {
                    g.DrawLine(cross, Target.X - 6, Target.Y, Target.X + 6, Target.Y);
                    g.DrawLine(cross, Target.X, Target.Y - 6, Target.X, Target.Y + 6);
                }
        }

        // The bar and counter run from 2.25 to 3.25 s. Example: at the halfway point EaseInOut
        // gives 0.5, so the counter reads 150 / 300 s.
        var label = P(2.25f, 1f);
        if (label <= 0f) return;

        using var font = new Font("Segoe UI", 11.333333f, GraphicsUnit.Pixel);
        // With the final box, the bottom edge is at 188, so the bar sits at 198 and spans 185 to
        // 435.
        var barY = box.Bottom + 10f;
        var barX = box.Left;
        var barW = box.Width;
        using (var track = new SolidBrush(Color.FromArgb((int)(60 * fade), Muted)))
            g.FillRectangle(track, barX, barY, barW, 2.5f);

        // From 3.25 to 3.3 s the bar is full but still shows the exposing text at 300 / 300. After
        // that the text and bar switch to the verified colour.
        var verified = Elapsed > 3.3f;
        var fill = verified ? NightTheme.Tint(UiKit.Good) : Accent;
        using (var on = new SolidBrush(Color.FromArgb((int)(230 * fade), fill)))
            g.FillRectangle(on, barX, barY, barW * EaseInOut(label), 2.5f);

        var about = verified
            ? "Light_IC434_300s.fit  ·  downloaded  ·  verified  ✓"
            : $"IC 434 Horsehead  ·  Hα  ·  exposing {Math.Round(300 * EaseInOut(label)):0} / 300 s";
        using var text = new SolidBrush(Color.FromArgb((int)(235 * fade), verified ? fill : Muted));
        using var centre = new StringFormat { Alignment = StringAlignment.Center };
        g.DrawString(about, font, text, Target.X, barY + 6f, centre);

        // The exposure ends and the frame flashes briefly as it settles.
        var settle = 1f - Clamp01((Elapsed - 3.25f) / .35f);
        if (Elapsed > 3.25f && settle > 0f)
        {
            using var flash = new SolidBrush(Color.FromArgb((int)(70 * settle), Ink));
            g.FillRectangle(flash, box);
        }
    }

    private static FontFamily TitleFamily()
    {
        // The semibold face is requested by name; if it is not installed the constructor throws
        // ArgumentException and plain Segoe UI is used. The caller disposes whichever family is
        // returned.
        try { return new FontFamily("Segoe UI Semibold"); }
        catch (ArgumentException) { return new FontFamily("Segoe UI"); }
    }

    /// <summary>Fades and lifts the title in, sweeps a highlight across it once and draws the rule beneath,
    /// followed by the version, credit lines and photo caption.</summary>
    private void DrawTitle(Graphics g, float t)
    {
        // The title fades in and rises 12 units over 0.6 s from TextIn. Until then only the skip
        // hint in the bottom-right corner is drawn.
        var k = Clamp01((t - TextIn) / .6f);
        if (k <= 0)
        {
            using var quiet = new Font("Segoe UI", 12f, GraphicsUnit.Pixel);
            using var hint = new SolidBrush(Muted);
            g.DrawString("Click to skip", quiet, hint, 532, 406);
            return;
        }
        var a = (int)(255 * k);
        var rise = (1f - k) * 12f;
        const float cx = 310f;

        // A text path we can both fill and slide a highlight across
        using var family = TitleFamily();
        using var path = new GraphicsPath();
        // The text is built at the origin first, and its measured bounds are then used to centre
        // it on cx with its top at 236 + rise. This removes the glyphs' own side-bearing offset.
        path.AddString("Air Fits", family, 0, 40f, PointF.Empty, StringFormat.GenericTypographic);
        var bounds = path.GetBounds();
        using (var move = new Matrix())
        {
            move.Translate(cx - bounds.Width / 2f - bounds.X, 236f + rise - bounds.Y);
            path.Transform(move);
        }
        bounds = path.GetBounds();

        using (var fill = new LinearGradientBrush(new RectangleF(bounds.X, bounds.Y - 1, bounds.Width, bounds.Height + 2),
            Color.FromArgb(a, Ink), Color.FromArgb(a, NightTheme.Tint(Color.FromArgb(200, 228, 240))), 90f))
            g.FillPath(fill, path);

        // The one light animation in the window: a reflection sweeping the glyphs once as it lands.
        var sweep = (t - TextIn - .7f) / 1.1f;
        if (sweep is > 0 and < 1)
        {
            var x = bounds.Left - 60 + (bounds.Width + 120) * sweep;
            var band = new RectangleF(x - 40, bounds.Top, 80, bounds.Height);
            using var streak = new LinearGradientBrush(band, Color.Transparent, Color.Transparent, 20f)
            {
                InterpolationColors = new ColorBlend
                {
                    Colors = [Color.Transparent, Color.FromArgb(230, Color.White), Color.Transparent],
                    Positions = [0f, .5f, 1f]
                }
            };
            // Clipping to the glyph path limits the streak to the letters; the saved clip is put
            // back afterwards so later text is not clipped.
            var clip = g.Clip;
            g.SetClip(path, CombineMode.Intersect);
            g.FillRectangle(streak, band);
            g.Clip = clip;
        }

        // The rule grows from the centre between TextIn + 0.2 s and TextIn + 0.8 s to 90 units
        // each side. The gradient rectangle is slightly wider so the round caps stay inside it.
        var rule = EaseOut((t - TextIn - .2f) / .6f) * 90f;
        if (rule > 0)
        {
            using var grad = new LinearGradientBrush(new RectangleF(cx - 91, 0, 182, 4),
                NightTheme.Tint(Color.FromArgb(214, 72, 92)), Accent, 0f);
            using var pen = new Pen(grad, 3f) { StartCap = LineCap.Round, EndCap = LineCap.Round };
            g.DrawLine(pen, cx - rule, bounds.Bottom + 9, cx + rule, bounds.Bottom + 9);
        }

        using var version = new Font("Segoe UI", 14f, GraphicsUnit.Pixel);
        using var secondary = new Font("Segoe UI", 14.5f, GraphicsUnit.Pixel);
        using var faint = new SolidBrush(Color.FromArgb(a, Muted));
        using var accent = new SolidBrush(Color.FromArgb(a, Accent));
        using var centre = new StringFormat { Alignment = StringAlignment.Center };
        // Version and creator lines rise together with the title and share its fade alpha.
        g.DrawString($"Version {Version}  ·  Capture transfer for ASIAIR & Seestar", version, accent, cx, 290 + rise, centre);
        g.DrawString(CreatorCredit.Text, secondary, faint, cx, 314 + rise, centre);

        using var credit = new Font("Segoe UI", 11f, GraphicsUnit.Pixel);
        // The photo caption uses three-quarters of the fade alpha and takes the bottom-left corner
        // once the skip hint is gone.
        using var dim = new SolidBrush(Color.FromArgb(a * 3 / 4, Muted));
        g.DrawString("IC 434 Horsehead & NGC 2024 Flame Nebula", credit, dim, 12, 408);
    }

    /// <summary>
    /// Delay is the seconds before the star starts fading in; Phase and Speed drive the twinkle
    /// sine in radians and radians per second.
    /// </summary>
    private readonly record struct Star(float X, float Y, float Size, float Delay, float Phase, float Speed, bool Bright, Color Tint);
}
