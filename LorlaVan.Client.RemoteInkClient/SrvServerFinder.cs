/*
 * Looks up the ink server through a DNS SRV query built and parsed by hand over UDP. Find forms
 * the record name from the search domain and asks each candidate DNS server in turn. It stops at
 * the first answer it can use, and a server that times out or fails is logged and skipped. Query
 * writes the request, checks the reply header, skips the echoed questions, and keeps the best SRV
 * answer. ReadName decodes names, including compressed ones, and moves the read position past each
 * one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.ServiceModel;
using System.Text;
using LorlaVan.Shared.Logging;

namespace LorlaVan.Client.RemoteInkClient
{
    /// <summary>
    /// Finds the ink server through the DNS SRV record _remoteink._tcp in the search domain. The
    /// record with the lowest priority, then the highest weight, wins. The query goes over UDP to
    /// the given DNS server, or else to each DNS server of the machine's network interfaces.
    /// </summary>
    internal class SrvServerFinder : IServerFinder
    {
        private const string SERVICE_PREFIX = "_remoteink._tcp.";
        private const ushort TYPE_SRV = 33;
        /// <summary>
        /// Receive timeout for each DNS server; with several interfaces, the total wait can be this
        /// many milliseconds per server.
        /// </summary>
        private const int TIMEOUT_MS = 3000;

        private string searchDomain;
        private IPEndPoint dnsServer;

        public IServerFinder Fallback { get; set; }

        /// <param name="dnsServer">The DNS server to ask; null asks the machine's own.</param>
        public SrvServerFinder(string searchDomain, IPEndPoint dnsServer)
        {
            this.searchDomain = searchDomain;
            this.dnsServer = dnsServer;
        }

        public EndpointAddress Find()
        {
            // With no search domain, no query is sent and null is returned.
            if (string.IsNullOrEmpty(searchDomain))
            {
                return null;
            }

            // The trailing dot is trimmed because Query splits on dots, and an empty last label
            // would write an extra zero byte before the name's terminator.
            string name = SERVICE_PREFIX + searchDomain.TrimEnd('.');
            // A null record moves on to the next server, just like an exception does; only a
            // usable record ends the loop.
            foreach (IPEndPoint server in DnsServers())
            {
                try
                {
                    SrvRecord record = Query(server, name);
                    if (record != null)
                    {
                        Logger.Instance.Log(string.Format("Discovered service {0}:{1} through DNS {2}", record.Target, record.Port, name), MessageSeverity.Informational);
                        return ServerFinderUtil.GetEndpointAddress(record.Target, record.Port);
                    }
                }
                catch (Exception ex)
                {
                    Logger.Instance.Log(string.Format("DNS SRV look-up of {0} at {1} failed", name, server), ex, MessageSeverity.Warning);
                }
            }
            return null;
        }

        /// <summary>
        /// With no DNS server given, this uses DNS addresses from interfaces that are up, with
        /// duplicates across interfaces removed, all on port 53. The sequence is lazy, so
        /// interfaces are read when Find starts looping.
        /// </summary>
        private IEnumerable<IPEndPoint> DnsServers()
        {
            if (dnsServer != null)
            {
                return new[] { dnsServer };
            }
            return NetworkInterface.GetAllNetworkInterfaces()
                .Where(n => n.OperationalStatus == OperationalStatus.Up)
                .SelectMany(n => n.GetIPProperties().DnsAddresses)
                .Distinct()
                .Select(a => new IPEndPoint(a, 53));
        }

        internal class SrvRecord
        {
            public ushort Priority;
            public ushort Weight;
            public ushort Port;
            public string Target;
        }

        /// <summary>
        /// Sends one SRV question and gives the best answer, or null when there is none.
        /// </summary>
        internal static SrvRecord Query(IPEndPoint server, string name)
        {
            // The random id is echoed in the reply and checked against it below.
            ushort id = (ushort)new Random().Next(ushort.MaxValue);
            List<byte> query = new List<byte> { (byte)(id >> 8), (byte)id, 0x01, 0x00, 0, 1, 0, 0, 0, 0, 0, 0 };
            // Each label is written as its length byte followed by its ASCII bytes; "a.bc" becomes
            // 1,'a',2,'b','c'.
            foreach (string label in name.Split('.'))
            {
                byte[] bytes = Encoding.ASCII.GetBytes(label);
                query.Add((byte)bytes.Length);
                query.AddRange(bytes);
            }
            // A zero byte ends the name; the type and class follow as two-byte big-endian values.
            query.AddRange(new byte[] { 0, 0, (byte)TYPE_SRV, 0, 1 });

            byte[] reply;
            // The socket family matches the server, so IPv6 DNS addresses work as well as IPv4.
            using (UdpClient udp = new UdpClient(server.AddressFamily))
            {
                udp.Client.ReceiveTimeout = TIMEOUT_MS;
                udp.Send(query.ToArray(), query.Count, server);
                IPEndPoint from = null;
                // If nothing arrives within ReceiveTimeout, Receive throws a SocketException,
                // which Find logs before trying the next server.
                reply = udp.Receive(ref from);
            }

            // Reply header: the same id, QR set, RCODE 0 (no error).
            if (reply.Length < 12 || ReadUInt16(reply, 0) != id || (reply[2] & 0x80) == 0 || (reply[3] & 0x0F) != 0)
            {
                // A reply that fails the header checks yields null rather than an exception, so
                // Find tries the next server.
                return null;
            }
            int questions = ReadUInt16(reply, 4);
            int answers = ReadUInt16(reply, 6);
            int pos = 12;
            for (int i = 0; i < questions; i++)
            {
                ReadName(reply, ref pos);
                // Skips the question's type and class, two bytes each.
                pos += 4;
            }

            SrvRecord best = null;
            for (int i = 0; i < answers; i++)
            {
                ReadName(reply, ref pos);
                ushort type = ReadUInt16(reply, pos);
                // The record's data length follows type (2), class (2) and TTL (4), eight bytes
                // after the name.
                int length = ReadUInt16(reply, pos + 8);
                pos += 10;
                if (type == TYPE_SRV)
                {
                    // SRV data holds priority, weight and port, two bytes each, then the target
                    // name at offset 6.
                    int targetPos = pos + 6;
                    SrvRecord record = new SrvRecord
                    {
                        Priority = ReadUInt16(reply, pos),
                        Weight = ReadUInt16(reply, pos + 2),
                        Port = ReadUInt16(reply, pos + 4),
                        Target = ReadName(reply, ref targetPos)
                    };
                    // A lower priority wins, and weight breaks ties upward: from (10,5), (10,20)
                    // and (5,0), the (5,0) record is kept.
                    if (best == null || record.Priority < best.Priority || (record.Priority == best.Priority && record.Weight > best.Weight))
                    {
                        best = record;
                    }
                }
                // The position always moves by the declared length, whatever the type, so non-SRV
                // answers are skipped whole.
                pos += length;
            }

            // A target of "." means the service is not offered in this domain.
            return (best != null && best.Target.Length > 0) ? best : null;
        }

        private static ushort ReadUInt16(byte[] data, int pos)
        {
            // Big-endian: bytes 0x01,0xBB give 443.
            return (ushort)((data[pos] << 8) | data[pos + 1]);
        }

        /// <summary>
        /// Reads a domain name at pos, following compression pointers, and moves pos past it.
        /// </summary>
        private static string ReadName(byte[] data, ref int pos)
        {
            StringBuilder name = new StringBuilder();
            int end = -1;
            int p = pos;
            // The root name is just a zero byte, so it comes back as an empty string.
            while (data[p] != 0)
            {
                // A byte with both top bits set starts a two-byte pointer; its other 14 bits give
                // the offset where the name continues, so 0xC0,0x0C jumps to 12.
                if ((data[p] & 0xC0) == 0xC0)
                {
                    if (end < 0)
                    {
                        // Only the first pointer fixes where reading resumes, two bytes past it;
                        // later jumps happen inside the referenced name.
                        end = p + 2;
                    }
                    p = ((data[p] & 0x3F) << 8) | data[p + 1];
                    continue;
                }
                if (name.Length > 0)
                {
                    name.Append('.');
                }
                name.Append(Encoding.ASCII.GetString(data, p + 1, data[p]));
                p += data[p] + 1;
            }
            // With no pointer, reading resumes after the terminating zero byte.
            pos = (end < 0) ? p + 1 : end;
            return name.ToString();
        }
    }
}
