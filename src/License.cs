/*
 * The 30-day trial and the offline key check behind LicenseDialog. The trial counts from the
 * first run, whose date is kept in AppState.Directory. A key is "AF-", the licensee's name in
 * Base64, a dot, and an RSA signature (SHA-256, PKCS#1) over that name in Base64. It is checked
 * against the public key below; the private key is not part of the program. An accepted key is
 * stored beside the trial date and checked again whenever Licensed is read.
 */
using System.Globalization;
using System.Security.Cryptography;
using System.Text;

namespace AirFits;

internal static class License {
    public const int TrialDays = 30;

    private const string PublicKey = "<RSAKeyValue><Modulus>" +
        "u0u9i2U97d72rAkzSV8zrCLoYoSqOa1M+8NrMF3ZZQgGN5gyFPeWv5UcVzfI6ojwwiNdlmm1FGtx399cC6KUvkuEOftZWRYFKY8v5HSC" +
        "XayAmXo1cqva0T3RN5QmlwdDp340Jd517mMrgrylYrvpM7ft/+TlBLSmgysvuTsJezh7b2WmW7NrThAmzoBjK5Ln/Az7HkpRA8tKUa35" +
        "i58sCDqPYEHxkmq8eJuLOp3uFn2mKJ3zWEC8n4amIhJnWygmykCrdrUe8RqBIsNzhlKLx4GPLrLNLg5GJSF5Zkquq2v6DBYybYgVZ+Pv" +
        "0c2d4tCC/ShNw0Hut9rA3keBy+XtYQ==</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>";

    private static string KeyFile => Path.Combine(AppState.Directory, "license.key");
    private static string TrialFile => Path.Combine(AppState.Directory, "trial-start.txt");

    internal sealed record Holder(string Name);

    /// <summary>The licensee of the stored key, or null when there is none or it does not check out.</summary>
    public static Holder? Licensed {
        get {
            try {
                return File.Exists(KeyFile) ? Verify(File.ReadAllText(KeyFile)) : null;
            } catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or FormatException) {
                return null;
            }
        }
    }

    /// <summary>
    /// Days left in the trial. The first read starts it; a start date that cannot be read, or one
    /// later than today, leaves no days.
    /// </summary>
    public static int DaysLeft {
        get {
            try {
                if (!File.Exists(TrialFile)) {
                    Directory.CreateDirectory(AppState.Directory);
                    File.WriteAllText(TrialFile, DateTime.Today.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture));
                }
                if (!DateTime.TryParseExact(File.ReadAllText(TrialFile).Trim(), "yyyy-MM-dd", CultureInfo.InvariantCulture,
                        DateTimeStyles.None, out DateTime start) || start > DateTime.Today)
                    return 0;
                return Math.Max(0, TrialDays - (DateTime.Today - start).Days);
            } catch (Exception ex) when (ex is IOException or UnauthorizedAccessException) {
                return 0;
            }
        }
    }

    public static bool TrialOver => DaysLeft <= 0;

    public static string Summary => DaysLeft is var days && days == 1
        ? "1 day left in your trial" : days + " days left in your trial";

    /// <summary>Checks and stores a key. Returns null when it is accepted, else the reason in words.</summary>
    public static string? Activate(string key) {
        key = string.Concat(key.Where(c => !char.IsWhiteSpace(c)));
        if (!key.StartsWith("AF-", StringComparison.Ordinal))
            return "A full key starts with AF-. Copy the whole key from your purchase email.";
        Holder? holder;
        try {
            holder = Verify(key);
        } catch (FormatException) {
            return "This key could not be read. Copy the whole key again, from AF- to its last character.";
        }
        if (holder is null) return "This key is not valid for Air Fits. Check that it was copied from your purchase email.";
        try {
            Directory.CreateDirectory(AppState.Directory);
            File.WriteAllText(KeyFile, key);
        } catch (Exception ex) when (ex is IOException or UnauthorizedAccessException) {
            return "The key is valid but could not be saved: " + ex.Message;
        }
        return null;
    }

    /// <summary>The holder a key names when its signature checks out, else null; FormatException when it cannot be read.</summary>
    private static Holder? Verify(string key) {
        key = key.Trim();
        string[] parts = key.StartsWith("AF-", StringComparison.Ordinal) ? key.Substring(3).Split('.') : [];
        if (parts.Length != 2) throw new FormatException("The key does not have two parts.");
        byte[] name = Convert.FromBase64String(parts[0]);
        byte[] signature = Convert.FromBase64String(parts[1]);
        using var rsa = new RSACryptoServiceProvider();
        rsa.FromXmlString(PublicKey);
        try {
            return name.Length > 0 && rsa.VerifyData(name, signature, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1)
                ? new Holder(Encoding.UTF8.GetString(name)) : null;
        } catch (CryptographicException) {
            return null;
        }
    }
}
