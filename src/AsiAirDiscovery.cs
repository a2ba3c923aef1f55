/*
 * Finds SMB hosts on the local IPv4 network that expose known image-storage shares and checks that
 * they are the requested capture device. FindAsync reads the ARP table and the local adapters, and
 * CandidateHosts ranks the addresses into a likely list and an extended list. Each host is tried
 * on TCP port 445 with up to 48 at a time, and the extended list is scanned only when the likely
 * list finds nothing. A reachable host is probed by starting this program again with a
 * --probe-asiair argument and reading a JSON string array from its output, the same shape Probe
 * returns. VerifySourceAsync uses the same probe to confirm that a configured share lies on a
 * device of the chosen type.
 */
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Text.Json;
using System.Text.RegularExpressions;

namespace AirFits;

internal static class AsiAirDiscovery
{
    /// <summary>
    /// Only shares with these names, compared case-insensitively, count as image storage in Probe.
    /// </summary>
    private static readonly HashSet<string> StorageShares = new(StringComparer.OrdinalIgnoreCase)
    {
        "EMMC Images",
        "SD Images",
        "UDISK Images",
        "USB Images"
    };

    /// <summary>
    /// Level 101 fills a SERVER_INFO_101 block, read as ServerInfo; the returned buffer must be
    /// released with NetApiBufferFree.
    /// </summary>
    [DllImport("Netapi32.dll", CharSet = CharSet.Unicode)]
    private static extern int NetServerGetInfo(string server, int level, out nint buffer);

    /// <summary>
    /// Level 1 returns an array of SHARE_INFO_1 records, read as ShareInfo; a result of 234 (more
    /// data) means the call must be repeated with the updated resume handle.
    /// </summary>
    [DllImport("Netapi32.dll", CharSet = CharSet.Unicode)]
    private static extern int NetShareEnum(string server, int level, out nint buffer,
        uint preferredLength, out int entriesRead, out int totalEntries, ref uint resume);

    [DllImport("Netapi32.dll")]
    private static extern int NetApiBufferFree(nint buffer);

    internal static bool IsStorageShare(string name) =>
        StorageShares.Contains(name);

    /// <summary>
    /// Returns null when the evidence is ambiguous, meaning both types or neither matched. For
    /// example, name "ASIAIR_PRO" with no MyWorks folder gives "ASIAIR".
    /// </summary>
    internal static string? IdentifyDevice(string serverName, string serverComment, bool hasMyWorks,
        bool hasAsiairLayout = false)
    {
        var identity = $"{serverName} {serverComment}";
        // The underscore alternative is needed because "_" is a word character, so \bASIAIR\b does
        // not match inside "ASIAIR_PRO".
        var strongAsiair = hasAsiairLayout ||
            Regex.IsMatch(identity, @"\bASIAIR\b|\bASIAIR_", RegexOptions.IgnoreCase);
        var seestar = hasMyWorks ||
            Regex.IsMatch(identity, @"\bSEESTAR\b|\bSEESTAR_", RegexOptions.IgnoreCase);
        return strongAsiair == seestar
            ? null
            : strongAsiair
                ? CaptureDevices.Asiair
                : CaptureDevices.Seestar;
    }

    /// <summary>
    /// All four folders must exist directly under the share. The existence check is passed in, and
    /// Probe supplies Directory.Exists.
    /// </summary>
    internal static bool HasAsiairLayout(string share, Func<string, bool> exists) =>
        new[] { "Autorun", "Live", "Plan", "Preview" }
            .All(folder => exists(Path.Combine(share, folder)));

    internal static async Task VerifySourceAsync(string source, string device, CancellationToken token)
    {
        // Expects at least a host and a share segment: parsed[0] is the host and parsed[1] is the
        // share name.
        var parsed = NetworkShare.NormalizeSource(source).TrimStart('\\').Split('\\');
        var found = await ProbeAsync(parsed[0], device, token);
        // ProbeAsync returns an empty array when cancelled, so without this check a cancellation
        // would be reported as a failed device match.
        token.ThrowIfCancellationRequested();
        var share = $"\\\\{parsed[0]}\\{parsed[1]}";
        // A probe result counts if it is the share root or a folder inside it, such as a storage
        // folder chosen under the share.
        if (!found.Any(path => path.Equals(share, StringComparison.OrdinalIgnoreCase) ||
            path.StartsWith(share + "\\", StringComparison.OrdinalIgnoreCase)))
        {
            throw new IOException(
                $"Could not confirm this network device is {CaptureDevices.Normalize(device)}. " +
                "It may be the other device type, offline, or not reporting a recognizable identity. " +
                "Check the Device selection and its IP, then run Auto Configure again.");
        }
    }

    /// <summary>
    /// Yields the host addresses of the subnet, minus this machine's own address. Returns nothing
    /// for non-IPv4 input.
    /// </summary>
    internal static IEnumerable<string> NearbyAddresses(IPAddress address, IPAddress mask)
    {
        var value = address.GetAddressBytes();
        var subnet = mask.GetAddressBytes();
        if (value.Length != 4 || subnet.Length != 4)
            yield break;

        var ip = ((uint)value[0] << 24) | ((uint)value[1] << 16) | ((uint)value[2] << 8) | value[3];
        var maskValue = ((uint)subnet[0] << 24) | ((uint)subnet[1] << 16) |
                        ((uint)subnet[2] << 8) | subnet[3];
        maskValue |= 0xFFFFFF00U;
        var network = ip & maskValue;
        var last = network | ~maskValue;
        for (var host = network + 1; host < last; host++)
        {
            if (host != ip)
            {
                yield return $"{(host >> 24) & 0xFF}.{(host >> 16) & 0xFF}." +
                    $"{(host >> 8) & 0xFF}.{host & 0xFF}";
            }
        }
    }

    /// <summary>
    /// Covers the part of a wider subnet outside this machine's own /24, which NearbyAddresses
    /// already scans.
    /// </summary>
    internal static IEnumerable<string> WiderAddresses(IPAddress address, IPAddress mask)
    {
        var value = address.GetAddressBytes();
        var subnet = mask.GetAddressBytes();
        if (value.Length != 4 || subnet.Length != 4)
            yield break;

        var ip = ((uint)value[0] << 24) | ((uint)value[1] << 16) | ((uint)value[2] << 8) | value[3];
        var maskValue = ((uint)subnet[0] << 24) | ((uint)subnet[1] << 16) |
                        ((uint)subnet[2] << 8) | subnet[3];
        // A mask of /24 or narrower has no wider part, so nothing is yielded.
        if ((maskValue | 0xFFU) == 0xFFFFFFFFU)
            yield break;
        maskValue |= 0xFFFFFC00U; // bound the extra reach to /22 (1024 addresses).
        var network = ip & maskValue;
        var last = network | ~maskValue;
        var ownBlock = ip & 0xFFFFFF00U;
        for (var host = network + 1; host < last; host++)
        {
            if ((host & 0xFFFFFF00U) != ownBlock)
            {
                yield return $"{(host >> 24) & 0xFF}.{(host >> 16) & 0xFF}." +
                    $"{(host >> 8) & 0xFF}.{host & 0xFF}";
            }
        }
    }

    internal static bool IsUsableHost(IPAddress address)
    {
        if (address.AddressFamily != AddressFamily.InterNetwork)
            return false;

        var bytes = address.GetAddressBytes();
        // Rejects 0.x, loopback 127.x, multicast and reserved 224 and above, 169.254 link-local,
        // and any address ending in .255, even where that is a valid host in a larger subnet.
        return bytes[0] is not 0 and not 127 and < 224 &&
            (bytes[0] != 169 || bytes[1] != 254) &&
            bytes[3] != 255;
    }

    /// <summary>
    /// Takes lines that start with an IPv4 address followed by a six-byte MAC written with "-" or
    /// ":", and returns each address once.
    /// </summary>
    internal static string[] ParseArp(string output)
    {
        return Regex
            .Matches(output, @"(?m)^\s*(\d{1,3}(?:\.\d{1,3}){3})\s+([0-9a-fA-F]{2}(?:[-:][0-9a-fA-F]{2}){5})")
            .Cast<Match>()
            .Where(m =>
            {
                // Colons are normalised to dashes so one comparison handles both formats.
                // Broadcast and IPv4-multicast (01-00-5e) MAC entries are dropped.
                var macAddress = m.Groups[2].Value.Replace(':', '-');
                return !macAddress.Equals("ff-ff-ff-ff-ff-ff", StringComparison.OrdinalIgnoreCase) &&
                    !macAddress.StartsWith("01-00-5e", StringComparison.OrdinalIgnoreCase) &&
                    IPAddress.TryParse(m.Groups[1].Value, out var address) &&
                    IsUsableHost(address);
            })
            .Select(m => m.Groups[1].Value)
            .Distinct()
            .ToArray();
    }

    internal sealed record AdapterAddress(IPAddress Address, IPAddress Mask, bool HasGateway);

    /// <summary>
    /// Builds two ordered, duplicate-free lists: likely holds remembered hosts, defaults, ARP
    /// neighbours and gateway /24 hosts; extended holds the wider /22 ring and /24 hosts of
    /// adapters without a gateway.
    /// </summary>
    internal static (string[] Likely, string[] Extended) CandidateHosts(
        IEnumerable<string> remembered, IEnumerable<string> neighbors,
        IEnumerable<AdapterAddress> adapters, string device)
    {
        var seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        var likely = new List<string>();
        var extended = new List<string>();
        // The seen set is shared by both lists, so a host stays in whichever list added it first,
        // and earlier sources keep their priority.
        void Add(List<string> list, string host)
        {
            if (seen.Add(host))
                list.Add(host);
        }

        // Remembered entries are kept only if they are IP literals or the bare names "asiair" or
        // "seestar".
        foreach (var host in remembered.Where(h => IPAddress.TryParse(h, out _) ||
            h.Equals("asiair", StringComparison.OrdinalIgnoreCase) ||
            h.Equals("seestar", StringComparison.OrdinalIgnoreCase)))
        {
            Add(likely, host);
        }
        Add(likely, CaptureDevices.DefaultHost(device));
        Add(likely, Environment.GetEnvironmentVariable("AIRFITS_FALLBACK_HOST") ?? "10.0.0.1");

        var usable = adapters.Where(a => IsUsableHost(a.Address)).ToArray();
        var gateway = usable.Where(a => a.HasGateway).ToArray();
        // When no adapter has a gateway, every usable adapter is treated as a gateway adapter,
        // which leaves withoutGateway empty.
        if (gateway.Length == 0)
            gateway = usable;
        var withoutGateway = usable.Except(gateway).ToArray();
        // Holds this machine's own addresses on those adapters, so they are not scanned as
        // neighbours or as wider-range hosts.
        var gatewayAddresses = gateway.Select(a => a.Address.ToString()).ToHashSet();
        // Priority: neighbours already seen (arp -a), then hosts on a directly
        // attached subnet that has a gateway, then wider gateway subnets, then
        // ad-hoc/adapter networks.
        foreach (var neighbor in neighbors.Where(address => !gatewayAddresses.Contains(address)))
            Add(likely, neighbor);
        foreach (var adapter in gateway)
        {
            foreach (var host in NearbyAddresses(adapter.Address, adapter.Mask))
                Add(likely, host);
        }
        foreach (var adapter in gateway)
        {
            foreach (var host in WiderAddresses(adapter.Address, adapter.Mask))
            {
                if (!gatewayAddresses.Contains(host))
                    Add(extended, host);
            }
        }
        foreach (var adapter in withoutGateway)
        {
            foreach (var host in NearbyAddresses(adapter.Address, adapter.Mask))
                Add(extended, host);
        }
        return (likely.ToArray(), extended.ToArray());
    }

    /// <summary>
    /// One entry per IPv4 unicast address on interfaces that are up and are not loopback or tunnel.
    /// Every address on an adapter shares that adapter's gateway flag.
    /// </summary>
    private static AdapterAddress[] LocalAdapters()
    {
        var result = new List<AdapterAddress>();
        try
        {
            foreach (var adapter in NetworkInterface.GetAllNetworkInterfaces()
                .Where(a => a.OperationalStatus == OperationalStatus.Up &&
                    a.NetworkInterfaceType is not NetworkInterfaceType.Loopback
                        and not NetworkInterfaceType.Tunnel))
            {
                var properties = adapter.GetIPProperties();
                var hasGateway = properties.GatewayAddresses.Any(g =>
                    g.Address.AddressFamily == AddressFamily.InterNetwork && !g.Address.Equals(IPAddress.Any));
                foreach (var address in properties.UnicastAddresses
                    .Where(a => a.Address.AddressFamily == AddressFamily.InterNetwork))
                {
                    // A missing mask falls back to /24. A NetworkInformationException below keeps
                    // whatever entries were collected before it.
                    result.Add(new AdapterAddress(address.Address,
                        address.IPv4Mask ?? IPAddress.Parse("255.255.255.0"), hasGateway));
                }
            }
        }
        catch (NetworkInformationException)
        {
        }
        return result.ToArray();
    }

    /// <summary>
    /// Returns an empty array if arp.exe cannot start, fails or runs past two seconds; caller
    /// cancellation also ends in an empty result here.
    /// </summary>
    private static async Task<string[]> ArpNeighborsAsync(CancellationToken token)
    {
        try
        {
            var info = new ProcessStartInfo(Path.Combine(Environment.SystemDirectory, "arp.exe"), "-a")
            {
                UseShellExecute = false,
                CreateNoWindow = true,
                RedirectStandardOutput = true
            };
            using var process = Process.Start(info);
            if (process is null)
                return [];
            using var deadline = CancellationTokenSource.CreateLinkedTokenSource(token);
            deadline.CancelAfter(TimeSpan.FromSeconds(2));
            try
            {
                // Standard output is read to the end before waiting for exit, so the child cannot
                // stall on a full pipe.
                var output = await process.StandardOutput.ReadToEndAsync(deadline.Token)
                    .ConfigureAwait(false);
                await process.WaitForExitAsync(deadline.Token).ConfigureAwait(false);
                return ParseArp(output);
            }
            catch (OperationCanceledException)
            {
                // Kill(true) ends the whole process tree so no arp process is left running after a
                // timeout.
                if (!process.HasExited)
                    process.Kill(true);
                return [];
            }
        }
        catch (Exception ex) when (ex is System.ComponentModel.Win32Exception or IOException or InvalidOperationException)
        {
            return [];
        }
    }

    /// <summary>
    /// Returns the distinct storage paths found, sorted case-insensitively.
    /// </summary>
    internal static async Task<string[]> FindAsync(IEnumerable<string> remembered,
        IProgress<string> progress, CancellationToken token, string device = CaptureDevices.Asiair)
    {
        device = CaptureDevices.Normalize(device);
        var neighbors = await ArpNeighborsAsync(token).ConfigureAwait(false);
        var (likely, extended) = CandidateHosts(
            remembered, neighbors, LocalAdapters(), device);
        var found = new ConcurrentBag<string>();
        var completed = 0;
        var total = likely.Length;

        async Task ScanAsync(string[] hosts)
        {
            await Parallel.ForEachAsync(hosts, new ParallelOptions
            {
                MaxDegreeOfParallelism = 48,
                CancellationToken = token
            }, async (host, ct) =>
            {
                // Each host gets its own 650 ms connect deadline on port 445. The probe then uses
                // the outer token and its own five-second limit.
                using var socket = new TcpClient();
                using var timeout = CancellationTokenSource.CreateLinkedTokenSource(ct);
                timeout.CancelAfter(TimeSpan.FromMilliseconds(650));
                try
                {
                    await socket.ConnectAsync(host, 445, timeout.Token).ConfigureAwait(false);
                    var matches = await ProbeAsync(host, device, ct).ConfigureAwait(false);
                    foreach (var match in matches)
                        found.Add(match);
                }
                catch (Exception ex) when (ex is SocketException or OperationCanceledException or IOException)
                {
                    // Ordinary host scan failures are deliberately quiet.
                }
                // Progress is reported for every host, reachable or not. The counters are read
                // atomically because hosts finish concurrently and total can grow.
                progress.Report($"Searching local network… " +
                    $"{Interlocked.Increment(ref completed)} of {Volatile.Read(ref total)} " +
                    "addresses checked.");
            }).ConfigureAwait(false);
        }

        try
        {
            await ScanAsync(likely).ConfigureAwait(false);
            // The extended scan runs only when the likely scan found nothing.
            if (found.IsEmpty && extended.Length > 0)
            {
                // Raising total before the second pass keeps the counter consistent. For example,
                // 254 likely and 766 extended hosts give "… of 1020".
                Interlocked.Add(ref total, extended.Length);
                await ScanAsync(extended).ConfigureAwait(false);
            }
        }
        catch (OperationCanceledException) when (!found.IsEmpty)
        {
            // Returning possible directories is safer than hiding work already done.
        }
        return found.Distinct(StringComparer.OrdinalIgnoreCase)
            .Order(StringComparer.OrdinalIgnoreCase).ToArray();
    }

    /// <summary>
    /// Because the probe runs in a child process, the five-second deadline can end it with Kill
    /// even if a blocking network call inside never returns.
    /// </summary>
    private static async Task<string[]> ProbeAsync(string host, string device, CancellationToken token)
    {
        var info = new ProcessStartInfo(Environment.ProcessPath!)
        {
            UseShellExecute = false,
            CreateNoWindow = true,
            RedirectStandardOutput = true
        };
        // When running under dotnet or mono, the assembly path must come first so the host knows
        // which program to run.
        if (Path.GetFileNameWithoutExtension(Environment.ProcessPath!).ToLowerInvariant() is "dotnet" or "mono" or "mono-sgen")
        {
            info.ArgumentList.Add(typeof(AsiAirDiscovery).Assembly.Location);
        }
        info.ArgumentList.Add("--probe-asiair");
        info.ArgumentList.Add(host);
        info.ArgumentList.Add(device);
        using var process = Process.Start(info);
        using var deadline = CancellationTokenSource.CreateLinkedTokenSource(token);
        deadline.CancelAfter(TimeSpan.FromSeconds(5));
        try
        {
            // Reading starts before waiting so output cannot fill the pipe while the child is
            // waited on.
            var output = process!.StandardOutput.ReadToEndAsync(deadline.Token);
            await process.WaitForExitAsync(deadline.Token);
            // JSON null gives an empty array, and malformed output is caught below and also gives
            // an empty array.
            return JsonSerializer.Deserialize<string[]>(await output) ?? [];
        }
        catch (OperationCanceledException)
        {
            if (!process!.HasExited)
                process.Kill(true);
            return [];
        }
        catch (JsonException)
        {
            return [];
        }
    }

    /// <summary>
    /// Returns a JSON array string, which is "[]" unless the host identifies as the requested
    /// device type.
    /// </summary>
    internal static string Probe(string host, string device = CaptureDevices.Asiair)
    {
        var found = new List<string>();
        string? serverName = null;
        string? serverComment = null;
        // If this call fails, name and comment stay null; interpolated into IdentifyDevice they
        // become empty text, so identification then relies on folder evidence alone.
        if (NetServerGetInfo($"\\\\{host}", 101, out var serverBuffer) == 0)
        {
            try
            {
                var server = Marshal.PtrToStructure<ServerInfo>(serverBuffer);
                serverName = server.Name;
                serverComment = server.Comment;
            }
            finally
            {
                if (serverBuffer != IntPtr.Zero) NetApiBufferFree(serverBuffer);
            }
        }
        var resume = 0U;
        int result;
        do
        {
            // Returned entries are read as consecutive SHARE_INFO_1 records using the marshalled
            // struct size as the stride.
            result = NetShareEnum(
                $"\\\\{host}", 1, out var buffer, 65_536, out var read,
                out _, ref resume);
            try
            {
                // The break sits inside the try so the finally still frees a returned buffer.
                if (result is not (0 or 234)) break;
                var stride = Marshal.SizeOf<ShareInfo>();
                for (var i = 0; i < read; i++)
                {
                    var share = Marshal.PtrToStructure<ShareInfo>(buffer + i * stride);
                    // Type 0 is an ordinary disk share; other share types are ignored.
                    if (share.Type != 0 || !IsStorageShare(share.Name))
                        continue;
                    var unc = $"\\\\{host}\\{share.Name}";
                    try
                    {
                        using var entries = Directory.EnumerateFileSystemEntries(unc)
                            .GetEnumerator();
                        // Only the ability to open the listing matters: the MoveNext result is
                        // ignored, so an empty share still counts, while an unreadable share
                        // throws and is skipped.
                        entries.MoveNext();
                        found.Add(unc);
                    }
                    catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
                    {
                        // Shares that cannot be listed are skipped.
                    }
                }
            }
            finally
            {
                if (buffer != IntPtr.Zero) NetApiBufferFree(buffer);
            }
        }
        while (result == 234);
        // MyWorks on any listed share counts as Seestar evidence, and the four-folder layout on
        // any share counts as ASIAIR evidence.
        var hasMyWorks = found.Any(path => Directory.Exists(Path.Combine(path, "MyWorks")));
        var hasAsiairLayout = found.Any(path =>
            HasAsiairLayout(path, Directory.Exists));
        if (IdentifyDevice(serverName!, serverComment!, hasMyWorks,
                hasAsiairLayout) !=
            CaptureDevices.Normalize(device))
        {
            return "[]";
        }
        return JsonSerializer.Serialize(
            found.Select(path => CaptureDevices.StorageFolder(path, device,
                Directory.Exists)).ToArray());
    }

    /// <summary>
    /// Field order and types must match the native SERVER_INFO_101 layout: platform, name, major
    /// and minor version, type and comment.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    private struct ServerInfo
    {
        public uint Platform;
        [MarshalAs(UnmanagedType.LPWStr)] public string Name;
        public uint Major;
        public uint Minor;
        public uint Type;
        [MarshalAs(UnmanagedType.LPWStr)] public string Comment;
    }

    /// <summary>
    /// Mirrors SHARE_INFO_1: the share name, its type and its remark.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    private struct ShareInfo
    {
        [MarshalAs(UnmanagedType.LPWStr)] public string Name;
        public uint Type;
        [MarshalAs(UnmanagedType.LPWStr)] public string Comment;
    }
}
