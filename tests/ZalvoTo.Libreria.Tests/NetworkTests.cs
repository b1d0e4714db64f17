/*
 * Tests the Network helpers against a link the tests create and remove themselves: Link adds a
 * veth pair with the ip command, gives its first end an IPv4 address, and deletes it again, while
 * the tests check availability, the interface, its MAC address, the availability event, UDP
 * messages between instances and the host scanner. Each test that brings the link up takes it down
 * in a finally block, so the next test again sees loopback only. Event handlers are removed in
 * finally blocks for the same reason, since Network's events are static.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Xunit;

namespace ZalvoTo.Libreria.Tests
{
    /// <summary>
    /// The tests run in a network namespace of their own (see the README's test command), where only
    /// loopback stands until a test adds a link: a veth pair, its first end named as an interface that
    /// /sys/class/net shows up, which is how Mono reads an interface's state and counters.
    /// </summary>
    internal static class Link
    {
        public static string Name
        {
            get
            {
                // Takes the first entry of /sys/class/net other than lo whose operstate file reads
                // "up"; First throws if there is none.
                return Directory.GetDirectories("/sys/class/net").Select(Path.GetFileName)
                    .First(n => n != "lo" && File.ReadAllText("/sys/class/net/" + n + "/operstate").Trim() == "up");
            }
        }

        public static void Up()
        {
            // Fails at once unless loopback is the only interface, so the test cannot add or
            // delete a link on a real network.
            Assert.True(NetworkInterface.GetAllNetworkInterfaces().All(n => n.NetworkInterfaceType == NetworkInterfaceType.Loopback),
                "the tests must run in a network namespace of their own, as the README's test command does");
            Ip("link add " + Name + " type veth peer name zt1");
            Ip("link set " + Name + " up");
            // A veth end reports up only once its peer is up as well, so both ends are brought up.
            Ip("link set zt1 up");
            Ip("addr add 10.200.0.1/24 dev " + Name);
        }

        public static void Down()
        {
            // Deleting one end of a veth pair removes its peer too, so zt1 goes with it.
            Ip("link del " + Name);
        }

        private static void Ip(string arguments)
        {
            using (var ip = System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("ip", arguments) { UseShellExecute = false }))
            {
                ip.WaitForExit();
                // A failing ip command fails the calling test right here rather than in a later
                // assertion.
                Assert.Equal(0, ip.ExitCode);
            }
        }
    }

    public class NetworkTests
    {
        [Fact]
        public void NetworkFacts()
        {
            // With only loopback present, there is no network, no interface and an empty MAC
            // address.
            Assert.False(Network.IsAvailable());
            Assert.Null(Network.GetInterface());
            Assert.Equal("", Network.GetMacAddress());
            Link.Up();
            try
            {
                Assert.True(Network.IsAvailable());
                NetworkInterface nic = Network.GetInterface();
                Assert.Equal(Link.Name, nic.Name);
                string mac = nic.GetPhysicalAddress().ToString();
                Assert.Equal(mac, Network.GetMacAddress());
                // PhysicalAddress.ToString gives twelve hex digits with no separator; joining each
                // pair with a colon turns 0A1B2C3D4E5F into 0A:1B:2C:3D:4E:5F, the form
                // GetMacAddress(true) is expected to return.
                Assert.Equal(string.Join(":", Enumerable.Range(0, 6).Select(i => mac.Substring(2 * i, 2))), Network.GetMacAddress(true));
            }
            finally
            {
                Link.Down();
            }
            Assert.Equal(Dns.GetHostEntry(Dns.GetHostName()).AddressList.First(a => a.AddressFamily == AddressFamily.InterNetwork).ToString(), Network.GetLocalIP());
            Assert.Equal("Timed Out", Network.GetIpStatusMessage(IPStatus.TimedOut));
            // IPStatus.DestinationProhibited has the same numeric value as
            // DestinationProtocolUnreachable, so this is the message for that value.
            Assert.Equal("Destination Protocol Unreachable", Network.GetIpStatusMessage(IPStatus.DestinationProhibited));
            // A value outside IPStatus falls to the generic message.
            Assert.Equal("Generic Error", Network.GetIpStatusMessage((IPStatus)12345));
        }

        [Fact]
        public void AvailabilityChangedFollowsTheLink()
        {
            var seen = new List<bool>();
            // An AutoResetEvent is consumed by each WaitOne, so the two waits below need two
            // separate raises, one for up and one for down, each within 10 seconds.
            var changed = new AutoResetEvent(false);
            Network.Status.ChangedHandler handler = (s, e) => { lock (seen) seen.Add(e.Available); changed.Set(); };
            Network.Status.AvailabilityChanged += handler;
            try
            {
                Link.Up();
                Assert.True(changed.WaitOne(10000));
                Link.Down();
                Assert.True(changed.WaitOne(10000));
            }
            finally
            {
                Network.Status.AvailabilityChanged -= handler;
            }
            // The order matters: availability must be reported true on link up and then false on
            // link down, with no extra raise.
            lock (seen) Assert.Equal(new[] { true, false }, seen);
        }

        private static string Stubs
        {
            get
            {
                string folder = System.AppDomain.CurrentDomain.BaseDirectory;
                while (!File.Exists(Path.Combine(folder, "stubs", "netsh.exe"))) folder = Path.GetDirectoryName(folder.TrimEnd('/'));
                return Path.Combine(folder, "stubs");
            }
        }

        [Fact]
        public void SsidFromNetsh()
        {
            // Prepending the stubs folder puts it first on the search path, ahead of any other
            // program with the same name.
            System.Environment.SetEnvironmentVariable("PATH", Stubs + ":" + System.Environment.GetEnvironmentVariable("PATH"));
            // Processes started after this inherit the variable, so it reaches a child process as
            // well.
            System.Environment.SetEnvironmentVariable("NETSH_SSID", "Casa mia");
            Assert.Equal("Casa mia", Network.GetSSID());
            // Setting the variable to null removes it, and the SSID is then expected to be empty.
            System.Environment.SetEnvironmentVariable("NETSH_SSID", null);
            Assert.Equal("", Network.GetSSID());
        }

        [Fact]
        public void UdpMessagesBetweenInstances()
        {
            var received = new List<Network.UdpEvent>();
            var arrived = new AutoResetEvent(false);
            Network.UdpEventHandler handler = (s, e) => { lock (received) received.Add(e); arrived.Set(); };
            // Sends go to loopback, so the test's own datagrams and the other socket's all stay on
            // this machine.
            Network.Udp.DESTINATION = IPAddress.Loopback;
            Network.Udp.DatagramReceived += handler;
            try
            {
                Assert.True(Network.Udp.Start());
                Assert.True(Network.Udp.ReceiverEnabled);
                // Our own datagrams come back on loopback and are not raised.
                Assert.True(Network.Udp.Send("da me"));
                Assert.True(Network.Udp.Send(new { n = 1 }, "altro", "json"));
                // Port 0 lets the system pick any free port for the second sender.
                using (var other = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
                {
                    System.Action<string, string> send = (to, prefix) =>
                    {
                        var packet = new Network.UpdDatagram("ciao", to, "saluto");
                        packet.head.from = "altro";
                        byte[] data = Encoding.UTF8.GetBytes(prefix + packet.ToString());
                        other.Send(data, data.Length, new IPEndPoint(IPAddress.Loopback, 56978));
                    };
                    // Three datagrams, of which only the last may be raised: the first is
                    // addressed to another device, the second carries a different prefix, and the
                    // third has the expected prefix and this device's name, or * when the device
                    // name is empty.
                    send("qualcun altro", "SOS*NET=");
                    send("*", "ALTRA*APP=");
                    send(Network.Udp.Device == "" ? "*" : Network.Udp.Device, "SOS*NET=");
                    Assert.True(arrived.WaitOne(5000));
                    // After the first datagram is raised, a short pause gives any wrongly accepted
                    // datagram time to be raised too before the single-event check.
                    Thread.Sleep(300);
                }
                Network.Udp.Stop();
                Assert.False(Network.Udp.ReceiverEnabled);
            }
            finally
            {
                Network.Udp.DatagramReceived -= handler;
            }
            lock (received)
            {
                Network.UdpEvent e = Assert.Single(received);
                Assert.Equal("ciao", e.Body);
                Assert.Equal("altro", e.From);
                Assert.Equal("saluto", e.Type);
                // Ts has 14 characters, the length of the strings DateTime.ToStdDatetimeString
                // gives without milliseconds.
                Assert.Equal(14, e.Ts.Length);
            }
        }

        [Fact]
        public void ScannerFindsTheHostsOfTheGatewayNetwork()
        {
            var found = new List<string>();
            List<Network.Host> probed = null;
            int ends = 0;
            // Runs on the Ui helper's single UI thread with a message loop, so the scanner can
            // post its results through the WinForms synchronization context.
            Ui.Run(() =>
            {
                var form = new System.Windows.Forms.Form();
                var scanner = new Network.Scanner("127.0.0.1");
                scanner.HostFound += (s, e) => found.Add(e.Host.Ip + " " + e.Host.Message);
                // ProbeEnd closes the form, which ends Application.Run, and ends counts how many
                // times it is raised.
                scanner.ProbeEnd += (s, e) => { ends++; probed = e.Hosts; form.Close(); };
                // The scan starts from Load, once the message loop is running.
                form.Load += (s, e) => scanner.RetrieveHosts();
                System.Windows.Forms.Application.Run(form);
            });
            Assert.Equal(1, ends);
            Assert.Equal(254, found.Count);
            Assert.Equal(Enumerable.Range(2, 254).Select(i => "127.0.0." + i + " Success"), found.OrderBy(f => int.Parse(f.Split(' ')[0].Split('.')[3])));
            // The hosts handed to ProbeEnd are expected in address order, even though the replies
            // were not.
            Assert.Equal(Enumerable.Range(2, 254).Select(i => "127.0.0." + i), probed.Select(h => h.Ip));
            Assert.DoesNotContain(probed, h => h.Name == "???");
            // Started with no message loop, the replies come on several threads at once.
            var scanned = new System.Collections.Concurrent.BlockingCollection<List<Network.Host>>();
            for (int round = 0; round < 10; round++)
            {
                var free = new Network.Scanner("127.0.0.1");
                free.ProbeEnd += (s, e) => scanned.Add(e.Hosts);
                System.Threading.Tasks.Task.Run(() => free.RetrieveHosts());
                // Each round waits up to 30 seconds for ProbeEnd from a scan started on a pool
                // thread with no message loop.
                Assert.True(scanned.TryTake(out probed, 30000));
                Assert.Equal(Enumerable.Range(2, 254).Select(i => "127.0.0." + i), probed.Select(h => h.Ip));
            }
            var hosts = new List<Network.Host> { new Network.Host("10.0.0.9") { Name = "b", Status = IPStatus.TimedOut }, new Network.Host("10.0.0.10") { Name = "a" } };
            hosts.Sort(Network.Host.SortByName);
            Assert.Equal("10.0.0.10", hosts[0].Ip);
            hosts.Sort(Network.Host.SortByStatus);
            Assert.Equal("10.0.0.9", hosts[1].Ip);
            hosts.Sort();
            Assert.Equal("10.0.0.9", hosts[0].Ip);
        }
    }
}
