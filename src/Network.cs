/*
 * Provides network helpers that pick the active adapter, read its MAC, IPv4 address and Wi-Fi
 * SSID, and turn ping results into text, along with three cooperating subsystems. Udp sends JSON
 * datagrams prefixed with a fixed key on one port. Once Start is called, Udp re-arms an
 * asynchronous receive after each datagram and filters by key, sender and recipient before raising
 * DatagramReceived. Status listens to the framework's network change events and republishes them
 * only when IsAvailable flips. Scanner pings the hosts that share the gateway's first three octets
 * and reports each reply and then the sorted list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Net;
using System.Diagnostics;

namespace ZalvoTo.Libreria
{
    /// <summary>
    /// Static container for the helpers; the nested Udp, Status, Scanner and Host types share its
    /// GetMacAddress, IsAvailable and status-message table.
    /// </summary>
    [CLSCompliant(true)]
    public static class Network
    {
        /// <summary>
        /// Returns true only when GetInterface finds an adapter that is up and has already moved
        /// IPv4 traffic both ways, so an adapter that just came up with zero bytes counts as
        /// unavailable.
        /// </summary>
        public static bool IsAvailable()
        {
            return GetInterface() != null;
        }

        /// <summary>
        /// Scans adapters in enumeration order and returns the address of the first one that is up,
        /// is not loopback, has neither "Virtual" nor "Pseudo" in its description (case-sensitive)
        /// and reports a non-empty physical address; returns an empty string when none qualifies.
        /// </summary>
        public static string GetMacAddress(bool separator = false)
        {
            // esempio di MACADDRESS : 00E036578A21 (o 00:E0:36:57:8A:21 se separator è true)
            string macAddress = string.Empty;

            NetworkInterface[] nics = NetworkInterface.GetAllNetworkInterfaces();
            foreach (NetworkInterface adapter in nics)
            {
                // Adapters that are down are skipped, so the result can change as adapters come
                // and go between calls.
                if (adapter.OperationalStatus == OperationalStatus.Up)
                {
                    if (adapter.NetworkInterfaceType != NetworkInterfaceType.Loopback)
                    {
                        string description = adapter.Description;
                        // Contains is an ordinal, case-sensitive test, so a description with
                        // "virtual" in lower case is not filtered out.
                        if (!description.Contains("Virtual") && !description.Contains("Pseudo"))
                        {
                            // PhysicalAddress.ToString yields upper-case hex digits with no
                            // separators, which is the form the regex below expects.
                            string address = adapter.GetPhysicalAddress().ToString();
                            if (address != "")
                            {
                                if (!separator)
                                {
                                    macAddress = address;
                                }
                                else
                                {
                                    // Six groups of two characters, so the pattern matches a
                                    // 6-byte address written as 12 hex digits.
                                    string pattern = "(.{2})(.{2})(.{2})(.{2})(.{2})(.{2})";
                                    string replacement = "$1:$2:$3:$4:$5:$6";
                                    macAddress = System.Text.RegularExpressions.Regex.Replace(address, pattern, replacement);
                                }
                                // Stops at the first qualifying adapter; later adapters are never
                                // considered.
                                break;
                            }
                        }
                    }
                }
            }

            return macAddress;
        }

        /// <summary>
        /// Resolves the local host name through DNS and returns the first IPv4 entry as text, or
        /// null (through the ?. operator) when the list holds only IPv6 addresses; DNS failures
        /// propagate as exceptions.
        /// </summary>
        public static string GetLocalIP()
        {
            // preferisco non chiamarlo 'geIpAddress()' in quanto potrebbe interferire
            // farebbe solo ritornare la prima interfaccia con l'IpAddress (abilitata o meno)

            string localIp = Dns.GetHostEntry(Dns.GetHostName()).AddressList.FirstOrDefault(ip => ip.AddressFamily == AddressFamily.InterNetwork)?.ToString();
            return localIp;
        }

        /// <summary>
        /// Runs the Windows netsh tool and extracts the SSID from its text output; returns an empty
        /// string when no line mentions SSID, for example when no wireless interface is connected.
        /// </summary>
        public static string GetSSID()
        {
            // WLAN SSID
            // https://msdn.microsoft.com/en-us/library/windows/desktop/ms706858.aspx

            string ssid = string.Empty;

            // The braces below only group the StartInfo settings; they do not scope or dispose the
            // process.
            System.Diagnostics.Process p = new System.Diagnostics.Process();
            {
                p.StartInfo.FileName = "netsh.exe";
                p.StartInfo.Arguments = "wlan show interfaces";
                p.StartInfo.UseShellExecute = false;
                // Output must be redirected with UseShellExecute off, otherwise StandardOutput
                // cannot be read.
                p.StartInfo.RedirectStandardOutput = true;
                p.StartInfo.CreateNoWindow = true;
            }
            p.Start();
            // Reading to the end before WaitForExit keeps the child from blocking on a full output
            // pipe.
            string result = p.StandardOutput.ReadToEnd();
            p.WaitForExit();
            p.Dispose();
            // The BSSID line also contains "SSID", so it is excluded explicitly to land on the
            // network-name line.
            string line = result.Split(new string[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries)
                                .FirstOrDefault(l => l.Contains("SSID") && !l.Contains("BSSID"));

            if (line != null)
            {
                // Splits on colons and keeps the second piece with leading spaces removed, e.g. "
                // SSID : Home" gives "Home".
                ssid = line.Split(new string[] { ":" }, StringSplitOptions.RemoveEmptyEntries)[1].TrimStart();
            }

            return ssid;
        }

        /// <summary>
        /// Chooses the adapter that IsAvailable and Status rely on; returns null when the OS
        /// reports no network or no adapter passes every filter.
        /// </summary>
        public static NetworkInterface GetInterface()
        {
            NetworkInterface theInterface = null;

            // Skips the adapter scan entirely when the framework already reports that no network
            // is up.
            if (NetworkInterface.GetIsNetworkAvailable())
            {
                NetworkInterface[] nics = NetworkInterface.GetAllNetworkInterfaces();
                foreach (NetworkInterface nic in nics)
                {
                    if (nic.OperationalStatus == OperationalStatus.Up)
                    {
                        // Tunnel adapters are excluded here but not in GetMacAddress, so the two
                        // methods can settle on different adapters.
                        if (nic.NetworkInterfaceType != NetworkInterfaceType.Tunnel &&
                            nic.NetworkInterfaceType != NetworkInterfaceType.Loopback)
                        {
                            string description = nic.Description;
                            if (!description.Contains("Virtual") && !description.Contains("Pseudo"))
                            {
                                IPv4InterfaceStatistics stats = nic.GetIPv4Statistics();

                                // Requiring both counters above zero picks an adapter that has
                                // actually exchanged IPv4 traffic, not one that is merely up.
                                if (stats.BytesReceived > 0 && stats.BytesSent > 0)
                                {
                                    theInterface = nic;
                                    break;
                                }
                            }
                        }
                    }
                }
            }
            return theInterface;
        }

        // IPStatus Message
        public static Dictionary<IPStatus, string> IpStatusMessage = null;
        /// <summary>
        /// Fills the shared table from scratch; GetIpStatusMessage calls it lazily the first time
        /// the table is null.
        /// </summary>
        private static void LoadIpStatusMessages()
        {
            IpStatusMessage = new Dictionary<IPStatus, string>();

            IpStatusMessage[IPStatus.BadDestination] = "Bad Destination";
            IpStatusMessage[IPStatus.BadHeader] = "Bad Header";
            IpStatusMessage[IPStatus.BadOption] = "Bad Option";
            IpStatusMessage[IPStatus.BadRoute] = "Bad Route";
            IpStatusMessage[IPStatus.DestinationHostUnreachable] = "Destination Host Unreachable";
            IpStatusMessage[IPStatus.DestinationNetworkUnreachable] = "Destination Network Unreachable";
            IpStatusMessage[IPStatus.DestinationPortUnreachable] = "Destination Port Unreachable";
            IpStatusMessage[IPStatus.DestinationProtocolUnreachable] = "Destination Prohibited";
            IpStatusMessage[IPStatus.DestinationProtocolUnreachable] = "Destination Protocol Unreachable";
            IpStatusMessage[IPStatus.DestinationScopeMismatch] = "Destination Scope Mismatch";
            IpStatusMessage[IPStatus.DestinationUnreachable] = "Destination Unreachable";
            IpStatusMessage[IPStatus.HardwareError] = "Hardware Error";
            IpStatusMessage[IPStatus.IcmpError] = "Icmp Error";
            IpStatusMessage[IPStatus.NoResources] = "No Resources";
            IpStatusMessage[IPStatus.PacketTooBig] = "Packet Too Big";
            IpStatusMessage[IPStatus.ParameterProblem] = "Parameter Problem";
            IpStatusMessage[IPStatus.SourceQuench] = "Source Quench";
            IpStatusMessage[IPStatus.Success] = "Success";
            IpStatusMessage[IPStatus.TimedOut] = "Timed Out";
            IpStatusMessage[IPStatus.TimeExceeded] = "Time Exceeded";
            IpStatusMessage[IPStatus.TtlExpired] = "Ttl Expired";
            IpStatusMessage[IPStatus.TtlReassemblyTimeExceeded] = "Ttl Reassembly Time Exceeded";
            IpStatusMessage[IPStatus.Unknown] = "Unknown";
            IpStatusMessage[IPStatus.UnrecognizedNextHeader] = "Unrecognized Next Header";
        }
        /// <summary>
        /// Looks up a readable text for a ping status and falls back to "Generic Error" for any
        /// status missing from the table; used by Host.Message.
        /// </summary>
        public static string GetIpStatusMessage(IPStatus status)
        {
            // Because the table is public, a caller that assigns its own dictionary beforehand
            // causes the default load to be skipped.
            if (IpStatusMessage == null)
            {
                LoadIpStatusMessages();
            }

            string description = "Generic Error";
            if (IpStatusMessage.ContainsKey(status))
            {
                description = IpStatusMessage[status];
            }

            return description;
        }
        /// <summary>
        /// Signature for DatagramReceived handlers; the dispatcher always passes null as sender.
        /// </summary>
        public delegate void UdpEventHandler(object sender, UdpEvent e);
        /// <summary>
        /// Flattened copy of a received datagram's head and body handed to subscribers.
        /// </summary>
        public class UdpEvent : EventArgs
        {
            public string From;
            public string To;
            public string Type;
            public string Body;
            public string Ts;

            public UdpEvent()
            {
                Body = "";
                From = "";
                To = "";
                Type = "";
                Ts = "";
            }

            /// <summary>
            /// Copies fields straight from the decoded packet, so a head or body missing from the
            /// JSON shows up here as whatever the decoder left in those fields.
            /// </summary>
            public UdpEvent(UpdDatagram packet)
            {
                Body = packet.body;
                From = packet.head.from;
                To = packet.head.to;
                Type = packet.head.type;
                Ts = packet.head.ts;
            }
        }
        /// <summary>
        /// Header carried inside each datagram; to holds either a device id or ANYCODE, which the
        /// receiver treats as addressed to everyone.
        /// </summary>
        public class UpdDatagramHead
        {
            public const string ANYCODE = "*"; // any or undefined

            public string from;
            public string to;
            public string type;
            public string ts;

            public UpdDatagramHead()
            {
                from = "";
                to = "";
                type = "";
                ts = "";
            }

            /// <summary>
            /// Used when sending: stamps the local Udp.Device as sender, which on first use
            /// triggers the MAC lookup.
            /// </summary>
            public UpdDatagramHead(string to, string type)
            {
                this.from = Udp.Device;
                this.to = to;
                this.type = type;
                this.ts = Libreria.DateTime.ToStdDatetimeString(false); // utc=false
            }
        }
        /// <summary>
        /// Wire unit of the Udp protocol: ToString gives the JSON that Send transmits, and the
        /// receiver decodes the same type, so both ends depend on these field names.
        /// </summary>
        public class UpdDatagram
        {
            public UpdDatagramHead head;
            public string body;

            public UpdDatagram()
            {
                this.head = new UpdDatagramHead();
                this.body = "";
            }

            public UpdDatagram(string body, string to, string type)
            {
                this.head = new UpdDatagramHead(to, type);
                this.body = body;
            }

            public override string ToString()
            {
                return Libreria.Json.Encode(this);
            }
        }

        /// <summary>
        /// Single process-wide UDP endpoint: one lazily bound socket serves both sending and
        /// receiving, and Start or Stop toggles whether incoming datagrams reach subscribers.
        /// </summary>
        public static class Udp
        {
            // https://msdn.microsoft.com/en-us/library/system.net.sockets.udpclient(v=vs.110).aspx

            // Struttura del datagram
            // head:
            //   from         da chi
            //   to           per chi
            //   type         di che tipo
            //   ts           quando
            // body:          il contenuto

            // This constant will be used to ignore all the udp packets which didn't came from this app:
            private const string KEY = "SOS*NET=";

            // UPD ports:
            private const int PORT = 56978;

            // Udp device identification:
            public static string DEVICE_PREFIX = "";

            // Udp destination address (broadcast unless pointed elsewhere):
            public static IPAddress DESTINATION = IPAddress.Broadcast;
            /// <summary>
            /// Cache for Device; empty means it has not been computed yet.
            /// </summary>
            private static string _device = "";
            /// <summary>
            /// Identity of this process on the wire, built as DEVICE_PREFIX plus the lower-cased
            /// MAC, e.g. prefix "pc-" and MAC 00E036578A21 give "pc-00e036578a21". DEVICE_PREFIX
            /// must be set before the first read, because the value is cached afterwards; if both
            /// parts are empty, the value is recomputed on every read.
            /// </summary>
            public static string Device
            {
                get
                {
                    if (_device == "")
                    {
                        _device = DEVICE_PREFIX + Network.GetMacAddress(false).ToLower();
                    }

                    return _device;
                }
            }

            // Udp client:
            private static UdpClient _client = null;
            /// <summary>
            /// Creates the socket bound to PORT on first use, so the first Send or Start opens it
            /// and every later call reuses it.
            /// </summary>
            private static UdpClient Client
            {
                get
                {
                    if (_client == null)
                    {
                        _client = new UdpClient(PORT);
                    }

                    return _client;
                }
            }

            // Udp events:
            private static UdpEventHandler _datagramReceived;
            /// <summary>
            /// Custom accessors update the handler list without locks: each attempt combines with a
            /// snapshot, and CompareExchange publishes the result only if no other thread changed
            /// the field meanwhile.
            /// </summary>
            public static event UdpEventHandler DatagramReceived
            {
                add
                {
                    UdpEventHandler current = _datagramReceived;
                    UdpEventHandler original;
                    do
                    {
                        original = current;
                        UdpEventHandler sum = (UdpEventHandler)Delegate.Combine(original, value);
                        current = System.Threading.Interlocked.CompareExchange(ref _datagramReceived, sum, original);
                    } while ((object)current != (object)original);
                }

                remove
                {
                    UdpEventHandler current = _datagramReceived;
                    UdpEventHandler original;
                    do
                    {
                        original = current;
                        UdpEventHandler sum = (UdpEventHandler)Delegate.Remove(original, value);
                        current = System.Threading.Interlocked.CompareExchange(ref _datagramReceived, sum, original);
                    } while ((object)current != (object)original);
                }
            }

            /// <summary>
            /// Delivers the event to each subscriber separately, so one handler throwing does not
            /// prevent the rest from running; exceptions are only traced.
            /// </summary>
            public static void OnDatagramReceived(UdpEvent e)
            {
                // Takes a local copy so that concurrent subscribe or unsubscribe calls cannot
                // change the list while it is being walked.
                UdpEventHandler handler = _datagramReceived;
                if (handler != null)
                {
                    foreach (UdpEventHandler h in handler.GetInvocationList())
                    {
                        try
                        {
                            System.ComponentModel.ISynchronizeInvoke syncer = h.Target as System.ComponentModel.ISynchronizeInvoke;
                            // Handlers owned by an ISynchronizeInvoke target that needs
                            // marshalling, such as a UI control, are posted to its thread
                            // asynchronously; all others run on the receive callback's thread.
                            if (syncer != null && syncer.InvokeRequired)
                            {
                                syncer.BeginInvoke(h, new object[] { null, e });
                            }
                            else
                            {
                                h(null, e);
                            }
                        }
                        catch (Exception ex)
                        {
                            System.Diagnostics.Trace.WriteLine(ex.Message);
                        }
                    }
                }
            }

            /// <summary>
            /// Builds a datagram, prefixes it with KEY and JSON-encodes it, then sends the UTF-8
            /// bytes to DESTINATION on PORT; returns true when the socket reports that more than
            /// zero bytes were sent, while socket errors surface as exceptions.
            /// </summary>
            public static bool Send(string body, string to = UpdDatagramHead.ANYCODE, string type = "")
            {
                // dots the trick into a UPD packet:
                bool isok = false;

                UpdDatagram packet = new UpdDatagram(body, to, type);
                string message = KEY + packet.ToString();

                Debug.WriteLine("Send(): " + message);
                byte[] data = Encoding.UTF8.GetBytes(message);

                // The same port is used for sending and listening, so a broadcast also returns to
                // this process, which is why the receiver filters out its own sender id.
                IPEndPoint endPoint = new IPEndPoint(DESTINATION, PORT);

                isok = (Client.Send(data, data.Length, endPoint) > 0);

                return isok;
            }

            /// <summary>
            /// Convenience overload: JSON-encodes an arbitrary object first, so the body becomes a
            /// JSON string nested inside the JSON datagram.
            /// </summary>
            public static bool Send(object body, string to = UpdDatagramHead.ANYCODE, string type = "")
            {
                string encoding = Json.Encode(body);
                return Send(encoding, to, type);
            }

            /// <summary>
            /// Issues the first asynchronous receive and turns forwarding on; each completion then
            /// re-arms itself, so one Start keeps the loop running until Stop is called.
            /// </summary>
            public static bool Start()
            {
                Debug.WriteLine("UDP.Start()");

                // Start listening for messages
                Client.BeginReceive(new AsyncCallback(OnDatagramReceive), Client);

                // Enable the forward of message received as events:
                ReceiverEnabled = true;

                return true;
            }

            /// <summary>
            /// Receive-loop callback. It accepts a datagram only if it starts with KEY, was not
            /// sent by this Device and is addressed to ANYCODE or to this Device, then raises
            /// DatagramReceived; afterwards it re-arms the receive while forwarding is still
            /// enabled.
            /// </summary>
            private static void OnDatagramReceive(IAsyncResult result)
            {
                Debug.WriteLine("Network.Udp.OnUdpDataReceive()");

                // After Stop, the pending receive still completes into this callback; it is then
                // neither processed nor re-armed, which ends the loop.
                if (ReceiverEnabled)
                {
                    // This is what we are listening to:
                    UdpClient client = result.AsyncState as UdpClient;
                    // Placeholder that EndReceive overwrites with the actual sender's endpoint.
                    IPEndPoint endPoint = new IPEndPoint(IPAddress.Any, PORT);

                    try
                    {
                        // Get the actual message (a socket error ends in the catch below)
                        byte[] datagram = client.EndReceive(result, ref endPoint);
                        // Decoding errors from the text or the JSON below fall into the catch,
                        // which logs them and still reaches the re-arm in finally.
                        string message = System.Text.Encoding.UTF8.GetString(datagram);
                        Debug.WriteLine("Network.Udp.OnUdpDataReceive(): " + message);

                        if (message.StartsWith(KEY))
                        {
                            // check whether the packet is related to the device's network or not:
                            message = message.Substring(KEY.Length);
                            // The KEY prefix is stripped first, so only the JSON part reaches the
                            // decoder.
                            UpdDatagram packet = Json.Decode<UpdDatagram>(message);

                            UpdDatagramHead head = packet.head;
                            // Drops this device's own broadcasts, which arrive back because the
                            // socket listens on the same port it sends from.
                            if (head.from != Device)
                            {
                                // no loopback
                                if (head.to == UpdDatagramHead.ANYCODE || head.to == Device)
                                {
                                    // Checked again because Stop may have run while this datagram
                                    // was being decoded.
                                    if (ReceiverEnabled)
                                    {
                                        UdpEvent e = new UdpEvent(packet);
                                        OnDatagramReceived(e);
                                    }
                                }
                                else
                                {
                                    Debug.WriteLine("UPD packet for others");
                                }
                            }
                            else
                            {
                                Debug.WriteLine("UPD packet sent by me"); // non ha senso, ma capita
                            }
                        }
                        else
                        {
                            Debug.WriteLine("UPD packet for other apps");
                        }
                    }
                    catch (Exception e)
                    {
                        Debug.WriteLine(e.Message);
                    }
                    finally
                    {
                        // recall ...:
                        if (ReceiverEnabled)
                        {
                            Debug.WriteLine("recall OnUdpDataReceive()...");
                            Client.BeginReceive(new AsyncCallback(OnDatagramReceive), client);
                        }
                    }
                }
                else
                {
                    Debug.WriteLine("receiving disabled");
                }
            }

            /// <summary>
            /// Only clears the flag; the socket stays open and bound, and a later Start resumes
            /// receiving on it.
            /// </summary>
            public static void Stop()
            {
                Debug.WriteLine("UDP.Stop()");

                // Stop forwarding incoming messages events:
                ReceiverEnabled = false;
            }

            private static bool _receiverEnabled;
            /// <summary>
            /// Read by the receive callback to decide whether to forward and re-arm; only Start and
            /// Stop change it.
            /// </summary>
            public static bool ReceiverEnabled
            {
                get
                {
                    return _receiverEnabled;
                }

                private set
                {
                    _receiverEnabled = value;
                }
            }
        }

        /// <summary>
        /// Turns the framework's availability and address change notifications into one
        /// AvailabilityChanged event that fires only when Network.IsAvailable changes value.
        /// </summary>
        public static class Status
        {
            // Tracked state (point in time only, can change immediately)
            private static bool available;

            // Subscribers of AvailabilityChanged
            private static ChangedHandler handler;

            // We create a class constructor because we need to be sure it
            // runs before the first IsAvailable() call is made
            static Status()
            {
                // IsAvailable here resolves to the enclosing Network.IsAvailable, so availability
                // means an up adapter with IPv4 traffic both ways, not just the framework's own
                // flag.
                available = IsAvailable();
            }

            // Event handler - consolidates events from the framework
            public static event ChangedHandler AvailabilityChanged
            {
                // Synchronized on a static accessor locks on the type, so add and remove cannot
                // interleave their checks of handler.
                [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
                add
                {
                    // Only subscribe to events from the framework when someone has subscribed for notifications
                    if (handler == null)
                    {
                        // Framework hooks are attached only when the first subscriber arrives, so
                        // no framework events are handled while nobody is listening.
                        NetworkChange.NetworkAvailabilityChanged += DoAvailabilityChanged;
                        NetworkChange.NetworkAddressChanged += DoAddressChanged;
                    }

                    // With duplicate subscriptions the same delegate is added twice and later
                    // removed one at a time.
                    handler += value;
                }
                [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
                remove
                {
                    // Removing a delegate that was never added leaves the list unchanged.
                    handler -= value;

                    // If there are no more subscribers, remove subscriptions to the framework event
                    // handlers to ensure the event may be garbage collected if necessary.  Not strictly
                    // needed, but considered good practice when the publisher is long-lived.
                    if (handler == null)
                    {
                        NetworkChange.NetworkAvailabilityChanged -= DoAvailabilityChanged;
                        NetworkChange.NetworkAddressChanged -= DoAddressChanged;
                    }
                }
            }

            // Framework event subscribers
            private static void DoAvailabilityChanged(object sender,
                                   NetworkAvailabilityEventArgs e)
            {
                // Both framework events lead to the same re-check, because an address change can
                // also change whether an adapter has traffic.
                RaiseEvent(sender);
            }
            private static void DoAddressChanged(object sender, EventArgs e)
            {
                RaiseEvent(sender);
            }

            // Re-publish the event only if status indicates there was an availability change
            private static void RaiseEvent(object sender)
            {
                // Determine status before raising the event to eliminate the chance that
                // the status could change between the test and setting the available value.
                bool available = IsAvailable();

                // Only raise the event for actual changes, not for things like an address
                // change while the network is still up.
                if (available != Status.available)
                {
                    // A change in status has occured
                    Status.available = available;

                    // Raise event if anyone is listening.  Event args include the newly
                    // determined status.
                    if (handler != null)
                    {
                        ChangedArgs e = new ChangedArgs(available);
                        // Each subscriber is called on its own so that one failing handler does
                        // not stop the others; UI-owned handlers are marshalled as in
                        // Udp.OnDatagramReceived.
                        foreach (ChangedHandler h in handler.GetInvocationList())
                        {
                            try
                            {
                                System.ComponentModel.ISynchronizeInvoke syncer = h.Target as System.ComponentModel.ISynchronizeInvoke;
                                if (syncer != null && syncer.InvokeRequired)
                                {
                                    syncer.BeginInvoke(h, new object[] { null, e });
                                }
                                else
                                {
                                    h(null, e);
                                }
                            }
                            catch (Exception ex)
                            {
                                System.Diagnostics.Trace.WriteLine(ex.Message);
                            }
                        }
                    }
                }
            }

            // Helps avoid magic Booleans for the event args
            public delegate void ChangedHandler(object sender, ChangedArgs e);

            // Fires if availability changes
            public class ChangedArgs : EventArgs
            {
                /// <summary>
                /// Snapshot of availability at the moment of the change; it is not updated
                /// afterwards.
                /// </summary>
                private bool available;

                public ChangedArgs(bool available)
                {
                    this.available = available;
                }

                public bool Available
                {
                    get
                    {
                        return available;
                    }
                }
            }
        }

        /// <summary>
        /// Sweeps the addresses that share the gateway's first three octets with asynchronous
        /// pings; HostFound is raised for every address, reachable or not, and ProbeEnd is raised
        /// once with the full sorted list.
        /// </summary>
        public class Scanner
        {
            /// <summary>
            /// Number of pings still outstanding; it reaches zero exactly when the last completion
            /// has been recorded.
            /// </summary>
            private int _counter;
            public string GatewayIP;
            /// <summary>
            /// Ping timeout in milliseconds for each address.
            /// </summary>
            public int Timeout;

            public Scanner(string gateway)
            {
                GatewayIP = gateway;
                Timeout = 10000 /*10 sec*/;
                _hosts = null;
            }

            public Scanner() : this("") { }

            public void RetrieveHosts()
            {
                if (GatewayIP == "") { return; }
                _hosts = new List<Host>();

                _counter = 254;
                string[] parts = GatewayIP.Split('.');
                // The last octet starts at 2, so the .1 address is not pinged; the count 2..255
                // must stay equal to the 254 set above.
                for (int i = 2; i <= 255; i++)
                {
                    string ip = parts[0] + "." + parts[1] + "." + parts[2] + "." + i;

                    Ping p = new Ping();
                    p.PingCompleted += new PingCompletedEventHandler(Ping_Completed);
                    // The address string travels as UserState so the completion handler knows
                    // which host answered.
                    p.SendAsync(ip, Timeout, ip);
                }
            }

            /// <summary>
            /// Runs once per ping, possibly on several pool threads at once. It records the status,
            /// tries a reverse DNS lookup for successful replies, raises HostFound and then counts
            /// the host in.
            /// </summary>
            void Ping_Completed(object sender, PingCompletedEventArgs e)
            {
                ((Ping)sender).Dispose();

                string ip = (string)e.UserState;
                Host host = new Host(ip);

                Console.WriteLine("ip:" + ip + " ; status=" + (e.Reply != null ? e.Reply.Status.ToString() : "") + " ; counter=" + _counter.ToString());

                // Reply is null when the ping itself failed, for example on an unresolvable
                // address; the host then keeps status Unknown.
                if (e.Reply != null)
                {
                    host.Status = e.Reply.Status;

                    if (e.Reply.Status == IPStatus.Success)
                    {
                        // A failed reverse lookup is ignored and the name stays "???".
                        try
                        {
                            // lookup host name
                            IPHostEntry entry = Dns.GetHostEntry(ip);
                            host.Name = entry.HostName;
                        }
                        catch
                        {
                        }
                    }
                }

                // Raised outside the lock, so HostFound handlers can run concurrently with one
                // another.
                RaiseEvent_HostFound(host);

                // Completions may come on several threads at once: each one is counted with its host.
                lock (_hosts)
                {
                    _hosts.Add(host);
                    _counter -= 1;

                    if (_counter == 0)
                    {
                        // Sort uses Host.CompareTo, so the final list is in numeric address order;
                        // ProbeEnd receives the scanner's own list object, not a copy.
                        _hosts.Sort();
                        RaiseEvent_ProbeEnd(_hosts);
                    }
                }
            }

            // react to event, typically "private void OnHostFound(object o, HostFoundArgs e)" in the caller
            public event HostFoundHandler HostFound;
            public delegate void HostFoundHandler(object sender, HostFoundArgs e);
            /// <summary>
            /// Invoked synchronously on the ping completion thread, with null as sender.
            /// </summary>
            protected void OnHostFound(HostFoundArgs e)
            {
                if (HostFound != null)
                {
                    HostFound(null, e);
                }
            }

            // react to event, typically "private void OnProbeEnd(object o, ProbeEndArgs e)" in the caller
            public event ProbeEndHandler ProbeEnd;
            public delegate void ProbeEndHandler(object sender, ProbeEndArgs e);
            /// <summary>
            /// Called from inside the lock on the host list, so a handler that blocks delays any
            /// remaining completions.
            /// </summary>
            protected void OnProbeEnd(ProbeEndArgs e)
            {
                if (ProbeEnd != null)
                {
                    ProbeEnd(null, e);
                }
            }

            private void RaiseEvent_HostFound(Host host)
            {
                HostFoundArgs e = new HostFoundArgs(host);
                OnHostFound(e);
            }

            private void RaiseEvent_ProbeEnd(List<Host> hosts)
            {
                ProbeEndArgs e = new ProbeEndArgs(hosts);
                OnProbeEnd(e);
            }

            /// <summary>
            /// Carries one probed host, which may be unreachable; check Host.Status.
            /// </summary>
            public class HostFoundArgs : EventArgs
            {
                private Host _host;
                public Host Host
                {
                    get { return _host; }
                }

                public HostFoundArgs(Host host)
                {
                    _host = host;
                }
            }

            /// <summary>
            /// Hands over the scanner's live list, which later calls to RetrieveHosts replace but
            /// do not modify.
            /// </summary>
            public class ProbeEndArgs : EventArgs
            {
                private List<Host> _hosts;
                public List<Host> Hosts
                {
                    get { return _hosts; }
                }

                public ProbeEndArgs(List<Host> hosts)
                {
                    _hosts = hosts;
                }
            }

            private List<Host> _hosts;
        }
        /// <summary>
        /// Result record for one probed address; its default order is numeric by address.
        /// </summary>
        public class Host : IComparable<Host>
        {
            public string Ip;
            public string Name;
            /// <summary>
            /// Computed on each read from Status through the shared table, so it follows any later
            /// change to Status.
            /// </summary>
            public string Message
            {
                get
                {
                    return Network.GetIpStatusMessage(this.Status);
                }
            }

            public IPStatus Status;

            public Host(string ip = "0.0.0.0")
            {
                Ip = ip;
                Name = "???";
                Status = IPStatus.Unknown;
            }

            public int CompareTo(Host h)
            {
                int ret = 0;

                IPAddress ip1 = IPAddress.Parse(this.Ip);
                IPAddress ip2 = IPAddress.Parse(h.Ip);

                byte[] ip1Bytes = ip1.GetAddressBytes();
                byte[] ip2Bytes = ip2.GetAddressBytes();

                // Stops at the shorter byte array, so an IPv4 address and an IPv6 address are
                // compared only on their first four bytes.
                for (int i = 0; i < ip1Bytes.Length && i < ip2Bytes.Length; i++)
                {
                    ret = ip1Bytes[i].CompareTo(ip2Bytes[i]);
                    if (0 != ret) { break; }
                }

                return ret;
            }

            /// <summary>
            /// Alternative ordering for List.Sort; it uses culture-sensitive string comparison, and
            /// every host without a resolved name holds "???", so those hosts all compare as equal.
            /// </summary>
            public static Comparison<Host> SortByName = delegate (Host h1, Host h2)
            {
                return h1.Name.CompareTo(h2.Name);
            };
            /// <summary>
            /// Orders hosts by the numeric value of their IPStatus, which places Success (zero)
            /// first.
            /// </summary>
            public static Comparison<Host> SortByStatus = delegate (Host h1, Host h2)
            {
                return h1.Status.CompareTo(h2.Status);
            };
        }
    }
}
