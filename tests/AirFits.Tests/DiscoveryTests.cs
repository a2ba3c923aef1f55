/*
 * Tests network device discovery against folders under the filesystem root, which the class
 * comment says act as shares on loopback hosts. The constructor builds one ASIAIR tree and one
 * Seestar tree, and Dispose deletes both. xUnit makes a new instance for each test, so every test
 * starts from the same trees. The Windows collection keeps these tests from running in parallel
 * with the other window tests.
 */
using System.ComponentModel;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace AirFits.Tests;

/// <summary>
/// Stand-in devices on this machine: with MONO_IOMAP=all, \\127.0.0.11 is the folder /127.0.0.11.
/// </summary>
[Collection("Windows")]
public class DiscoveryTests : IDisposable {
    private const string Asiair = "127.0.0.11", Seestar = "127.0.0.12";

    public DiscoveryTests() {
        foreach (string folder in new[] { "Autorun", "Live", "Plan", "Preview" })
            Directory.CreateDirectory($"/{Asiair}/EMMC Images/{folder}");
        Directory.CreateDirectory($"/{Seestar}/EMMC Images/MyWorks");
        Directory.CreateDirectory($"/{Seestar}/Photos");
    }

    public void Dispose() {
        Directory.Delete("/" + Asiair, true);
        Directory.Delete("/" + Seestar, true);
    }

    [Fact]
    public void ProbeReportsOnlyTheRequestedDevice() {
        Assert.Equal($"[\"\\\\\\\\{Asiair}\\\\EMMC Images\"]", AsiAirDiscovery.Probe(Asiair, "ASIAIR"));
        Assert.Equal("[]", AsiAirDiscovery.Probe(Asiair, "Seestar"));
        Assert.Equal($"[\"\\\\\\\\{Seestar}\\\\EMMC Images\\\\MyWorks\"]", AsiAirDiscovery.Probe(Seestar, "Seestar"));
        Assert.Equal("[]", AsiAirDiscovery.Probe(Seestar, "ASIAIR"));
        Assert.Equal("[]", AsiAirDiscovery.Probe("127.0.0.13", "ASIAIR"));
    }

    [Fact]
    public async Task AutoConfigureFindsAndVerifiesTheShare() {
        // Outside a namespace of its own the search would reach the real local network.
        Assert.DoesNotContain(NetworkInterface.GetAllNetworkInterfaces(), a =>
            a.OperationalStatus == OperationalStatus.Up && a.NetworkInterfaceType != NetworkInterfaceType.Loopback);
        // Port 445 is the SMB port. It is held open while AutoConfigureAsync runs and stopped in
        // finally, so a later test can bind it again.
        var listener = new TcpListener(IPAddress.Any, 445);
        listener.Start();
        try {
            using var window = new MainWindow();
            window.Show();
            // This share name is not the device's share, and auto-configuration must replace it
            // with the MyWorks path.
            window.Source.Text = $@"\\{Seestar}\whatever";
            window.Device.SelectedItem = "Seestar";
            await window.AutoConfigureAsync();
            Assert.Equal($@"\\{Seestar}\EMMC Images\MyWorks", window.Source.Text);
            Assert.StartsWith("Seestar share confirmed", window.Status.Text);

            window.Source.Text = $@"\\{Asiair}\EMMC Images";
            await AsiAirDiscovery.VerifySourceAsync(window.Source.Text, "ASIAIR", CancellationToken.None);
            var wrong = await Assert.ThrowsAsync<IOException>(() =>
                AsiAirDiscovery.VerifySourceAsync(window.Source.Text, "Seestar", CancellationToken.None));
            Assert.Contains("Could not confirm this network device is Seestar", wrong.Message);
        } finally {
            listener.Stop();
        }
    }

    [Fact]
    public void MappedDriveResolvesThroughTheConnection() {
        using var window = new MainWindow();
        window.Source.Text = $@"\\{Asiair}\EMMC Images";
        window.MapDrive();
        string drive = window.Source.Text;
        Assert.Matches(@"^[D-Z]:\\$", drive);
        // The one-argument overload resolves the drive letter back through the mapped connection,
        // so the drive plus Live becomes the UNC path plus \Live.
        Assert.Equal($@"\\{Asiair}\EMMC Images\Live", NetworkShare.NormalizeSource(drive + "Live"));

        window.Source.Text = @"\\127.0.0.13\EMMC Images";
        window.MapDrive();
        Assert.StartsWith("Windows cannot reach that network path", window.Status.Text);
        Assert.Throws<ArgumentException>(() => NetworkShare.NormalizeSource("Q:\\"));
    }

    [Theory]
    [InlineData(@" ""//asiair/EMMC Images/"" ", @"\\asiair\EMMC Images")]
    [InlineData(@"\\\\asiair\\\\EMMC Images\\Live", @"\\asiair\EMMC Images\Live")]
    [InlineData(@"\\asiair", null)]
    [InlineData(@"\\asiair\..\x", null)]
    [InlineData(@"\\?\C:\x", null)]
    public void NormalizeSourceRules(string input, string? expected) {
        // A null expectation means the input must be refused, and the resolver given here returns
        // null for every drive. The cases strip quotes, spaces, forward slashes and the trailing
        // separator, and collapse doubled backslashes. They refuse a bare server, a .. segment and
        // a \\?\ path.
        if (expected is null) Assert.Throws<ArgumentException>(() => NetworkShare.NormalizeSource(input, _ => null));
        else Assert.Equal(expected, NetworkShare.NormalizeSource(input, _ => null));
    }

    [Fact]
    public void DescribeErrorPicksAdviceByCode() {
        Assert.Equal("bad", NetworkShare.DescribeError(new ArgumentException("bad")));
        // 0x80070035 is the HRESULT form of Win32 error 53, bad network path, and 1223 is the
        // cancelled code. An unknown code such as 9999 falls back to text ending in its number and
        // message.
        Assert.StartsWith("Windows cannot reach", NetworkShare.DescribeError(new IOException("x", unchecked((int)0x80070035))));
        Assert.StartsWith("The Windows connection dialog was cancelled", NetworkShare.DescribeError(new Win32Exception(1223)));
        Assert.EndsWith("Windows error 9999: odd", NetworkShare.DescribeError(new Win32Exception(9999, "odd")));
    }

    [Fact]
    public void CandidateHostsRankRememberedThenDefaultsThenSubnet() {
        var (likely, extended) = AsiAirDiscovery.CandidateHosts(["192.168.1.7", "nas", "seestar"], ["192.168.1.9", "192.168.1.20"],
            [new(IPAddress.Parse("192.168.1.20"), IPAddress.Parse("255.255.252.0"), true)], "Seestar");
        Assert.Equal(new[] { "192.168.1.7", "seestar", "127.0.0.1", "192.168.1.9", "192.168.1.1" }, likely.Take(5));
        Assert.Equal(253 - 2, likely.Length - 4);
        Assert.Equal(1022 - 256, extended.Length);
        Assert.Equal(new[] { "192.168.1.5" }, AsiAirDiscovery.ParseArp("  192.168.1.5  aa-bb-cc-dd-ee-ff dynamic\n 192.168.1.255 ff-ff-ff-ff-ff-ff static\n224.0.0.1 01-00-5e-00-00-01"));
    }

    [Fact]
    public void IdentifyDeviceNeedsOneSideOnly() {
        // A name or the flag alone is enough. A name and flag that disagree, or neither, give
        // null.
        Assert.Equal("ASIAIR", AsiAirDiscovery.IdentifyDevice("ASIAIR_PRO", "", false));
        Assert.Equal("Seestar", AsiAirDiscovery.IdentifyDevice("box", "", true));
        Assert.Null(AsiAirDiscovery.IdentifyDevice("ASIAIR", "", true));
        Assert.Null(AsiAirDiscovery.IdentifyDevice("", "", false));
    }
}
