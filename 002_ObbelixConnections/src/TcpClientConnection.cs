/*
 * TCP connection that dials a host and port. AddressInfo validates and parses host:port pairs.
 * HostName and Port hold the target and send changes through ModifyParams. AllocateClient resolves
 * the host to one IP address and opens the TcpClient that TcpBaseConnection then tunes.
 */
using System;
using System.Net;
using System.Net.Sockets;
using Obbelix.Connections.Model;
using Obbelix.Helpers;

namespace Obbelix.Connections
{
    public sealed class TcpClientConnection : TcpBaseConnection
    {
        public sealed class AddressInfo
        {
            public AddressInfo(string hostName, int port)
            {
                // Invalid host names and ports throw here, so an AddressInfo built this way holds
                // values that the connection's setters also accept.
                if (!CheckHostName(hostName))
                    throw new ArgumentOutOfRangeException("hostName");
                if (!CheckPort(port))
                    throw new ArgumentOutOfRangeException("port");
                this.HostName = hostName;
                this.Port = port;
            }

            /// <summary>
            /// Used by Parse, which has already validated both values.
            /// </summary>
            AddressInfo()
            {
            }

            public string HostName { get; private set; }

            public int Port { get; private set; }

            public override string ToString()
            {
                return string.Format("{0}:{1}", HostName, Port);
            }

            public override bool Equals(object obj)
            {
                AddressInfo info = obj as AddressInfo;
                if (info == null)
                    return false;
                if (info == this)
                    return true;
                // Host names are compared with case-sensitive ordinal equality, so
                // "LOCALHOST:4000" and "localhost:4000" are not equal.
                return info.HostName == HostName && info.Port == Port;
            }

            public override int GetHashCode()
            {
                return HostName.GetHashCode() ^ Port.GetHashCode();
            }

            public static AddressInfo Parse(string text)
            {
                // Null is treated as empty. The text is split on ':' with empty parts dropped, and
                // it must give exactly two parts. "localhost:4000" yields host localhost and port
                // 4000. "localhost" and "a:b:c" return null, as do an invalid host, a non-numeric
                // port, or a port that fails CheckPort.
                text = text ?? string.Empty;
                string[] args = text.Split(":".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
                if (args.Length != 2) return null;
                string host = args[0];
                if (!CheckHostName(host))
                    return null;
                int port;
                if (!int.TryParse(args[1], out port) || !CheckPort(port))
                    return null;
                return new AddressInfo { HostName = host, Port = port };

            }
        }

        const string LOCAL_HOSTNAME = "localhost";

        public const string DEFAULT_HOSTNAME = LOCAL_HOSTNAME;
        public const int DEFAULT_PORT = 4000;

        string host = DEFAULT_HOSTNAME;
        int port = DEFAULT_PORT;

        public TcpClientConnection()
        {
            ConnectionProviderHelper.SetDefaultSettings(this);
        }

        public AddressInfo Address
        {
            get
            {
                return new AddressInfo(HostName, Port);
            }
            set
            {
                if (value == null)
                    throw new ArgumentNullException("value");
                // An equal address returns early. Otherwise host and port go through their own
                // setters, and each calls ModifyParams only if its value changes.
                if (this.Address.Equals(value))
                    return;
                this.HostName = value.HostName;
                this.Port = value.Port;
            }
        }

        public string HostName
        {
            get { return host; }
            set
            {
                // Null becomes empty and the value is trimmed before validation, so the stored
                // host has no surrounding spaces.
                value = value ?? string.Empty;
                value = value.Trim();
                if (!CheckHostName(value))
                    throw new ArgumentNullException("value");

                if (host == value)
                    return;
                ModifyParams(delegate { host = value; });
            }
        }

        public int Port
        {
            get { return port; }
            set
            {
                if (!CheckPort(value))
                    throw new ArgumentOutOfRangeException("value");

                if (port == value)
                    return;
                ModifyParams(delegate { port = value; });
            }
        }

        /// <summary>
        /// Port bounds are 1 and ushort.MaxValue, which is 65535.
        /// </summary>
        static readonly Limit<int> portLimit = 
            new Limit<int>(1, ushort.MaxValue);

        public static bool CheckHostName(string hostname)
        {
            hostname = hostname ?? string.Empty;
            hostname = hostname.Trim();
            if (string.IsNullOrWhiteSpace(hostname))
                return false;
            // Uri.CheckHostName classifies the text. Dns, IPv4 and IPv6 results pass, while Basic
            // and Unknown are rejected.
            var type = Uri.CheckHostName(hostname);
            return type != UriHostNameType.Basic && type != UriHostNameType.Unknown;
        }

        public static bool CheckPort(int port)
        {
            return portLimit.IsPassed(port);
        }

        protected override TcpClient AllocateClient()
        {
            IPAddress ip;
            string hostName = HostName;
            // localhost is replaced by the IPv4 loopback literal, so it takes the IPv4 branch
            // below instead of a DNS lookup.
            if (hostName == LOCAL_HOSTNAME)
                hostName = "127.0.0.1";

            UriHostNameType ht = Uri.CheckHostName(hostName);
            switch (ht)
            {
                case UriHostNameType.Dns:
                    // Only the first resolved address is tried. An empty list throws
                    // InvalidOperationException, which TcpBaseConnection.StateChanging catches and
                    // reports as a failed connect.
                    IPHostEntry ent = Dns.GetHostEntry(hostName);
                    if (ent.AddressList.Length == 0)
                        throw new InvalidOperationException("dns resolve failed");
                    ip = ent.AddressList[0];
                    break;
                case UriHostNameType.IPv4:
                case UriHostNameType.IPv6:
                    ip = IPAddress.Parse(hostName);
                    break;
                default:
                    throw new InvalidOperationException("unknown hostname type");
            }
            // The client is created for the resolved address family, so an IPv6 address gets an
            // IPv6 socket. Connect blocks until the connection is made or fails.
            var client = new TcpClient(ip.AddressFamily);
            client.Connect(ip, Port);
            return client;
        }

        public override string ToString()
        {
            return Address.ToString();
        }
    }
}
