/*
 * Drives the license dialog through its controls and checks the trial countdown, which is read
 * from a start-date file in the data folder. Click types a key into the dialog's only text box,
 * presses the button and returns the message label's text. Controls walks the control tree and is
 * reused by the window tests.
 */
namespace AirFits.Tests;

[Collection("Windows")]
public class LicenseTests {
    private static string Click(string key) {
        using var dialog = new LicenseDialog();
        dialog.Show();
        Controls(dialog).OfType<TextBox>().Single().Text = key;
        Controls(dialog).OfType<GlyphButton>().Single(b => b.Text == "Use this key").PerformClick();
        // The message label has no name, so it is found by its width limit, top margin, AutoSize
        // and non-empty text. Changing any of those breaks this lookup.
        return Controls(dialog).OfType<Label>().Single(l => l.MaximumSize.Width == 460 && l.Margin.Top == 8 && l.AutoSize && l.Text != "").Text;
    }

    internal static IEnumerable<Control> Controls(Control root) =>
        root.Controls.Cast<Control>().SelectMany(c => Controls(c).Prepend(c));

    [Fact]
    public void DialogRefusesEmptyUnprefixedAndForgedKeys() {
        Assert.Equal("Paste the key first.", Click("  "));
        Assert.StartsWith("A full key starts with AF-", Click("XY-" + Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes("Ann"))));
        Assert.StartsWith("This key could not be read", Click("AF-not a key"));
        // This key has the AF- prefix, a base64 name and a 256-byte part after the dot. It passes
        // the format checks and is refused only as not valid.
        string forged = "AF-" + Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes("Ann Forger")) + "." + Convert.ToBase64String(new byte[256]);
        Assert.StartsWith("This key is not valid", Click(forged));
        Assert.Null(License.Licensed);
    }

    [Fact]
    public void TrialCountsDownAndEnds() {
        string file = Path.Combine(AppState.Directory, "trial-start.txt");
        Directory.CreateDirectory(AppState.Directory);
        // A start 25 days ago leaves 5 days. Both a start 31 days ago and a start in the future
        // count as over.
        File.WriteAllText(file, DateTime.Today.AddDays(-25).ToString("yyyy-MM-dd"));
        Assert.Equal(5, License.DaysLeft);
        Assert.Equal("5 days left in your trial", License.Summary);
        File.WriteAllText(file, DateTime.Today.AddDays(-31).ToString("yyyy-MM-dd"));
        Assert.True(License.TrialOver);
        File.WriteAllText(file, DateTime.Today.AddDays(400).ToString("yyyy-MM-dd"));
        Assert.True(License.TrialOver);
        File.Delete(file);
        Assert.Equal(License.TrialDays, License.DaysLeft);
    }
}
