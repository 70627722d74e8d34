// Stand-in for Lextm.SharpSnmpLib, written for this project (the library is not served here).
// Messages.cs: SNMP messages over UDP as the project's code sends them: v1 community messages
// (RFC 1157), v3 messages (RFC 3412) with the User-based Security Model (RFC 3414), discovery,
// GetBulk walks (RFC 3416). Only what the callers need.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Lextm.SharpSnmpLib.Security;

namespace Lextm.SharpSnmpLib.Messaging
{
    public enum VersionCode { V1 = 0, V2 = 1, V3 = 3 }

    public enum WalkMode { Default, WithinSubtree }

    public sealed class SnmpPdu
    {
        internal SnmpPdu(SnmpType type, int requestId, int errorStatus, int errorIndex, IList<Variable> variables)
        {
            TypeCode = type;
            RequestId = new Integer32(requestId);
            ErrorStatus = new Integer32(errorStatus);
            ErrorIndex = new Integer32(errorIndex);
            Variables = variables;
        }

        public SnmpType TypeCode { get; }
        public Integer32 RequestId { get; }
        /// <summary>For GetBulk: non-repeaters.</summary>
        public Integer32 ErrorStatus { get; }
        /// <summary>For GetBulk: max-repetitions.</summary>
        public Integer32 ErrorIndex { get; }
        public IList<Variable> Variables { get; }

        internal byte[] ToBytes() => Ber.Constructed((byte)TypeCode,
            Ber.Int(RequestId.ToInt32()), Ber.Int(ErrorStatus.ToInt32()), Ber.Int(ErrorIndex.ToInt32()),
            Ber.Constructed((byte)SnmpType.Sequence,
                Variables.Select(v => Ber.Constructed((byte)SnmpType.Sequence, v.Id.ToBytes(), v.Data.ToBytes())).ToArray()));

        internal static SnmpPdu Parse(byte[] buf, ref int pos, int limit)
        {
            var e = Ber.Read(buf, ref pos, limit);
            if (e.Tag < (byte)SnmpType.GetRequestPdu || e.Tag > (byte)SnmpType.ReportPdu) throw new SnmpException($"not a PDU: tag 0x{e.Tag:X2}");
            int p = e.Start;
            int requestId = Ber.ReadInt(buf, ref p, e.End);
            int status = Ber.ReadInt(buf, ref p, e.End);
            int index = Ber.ReadInt(buf, ref p, e.End);
            var list = Ber.Read(buf, ref p, e.End, (int)SnmpType.Sequence);
            var variables = new List<Variable>();
            for (int q = list.Start; q < list.End;)
            {
                var vb = Ber.Read(buf, ref q, list.End, (int)SnmpType.Sequence);
                int r = vb.Start;
                var id = (ObjectIdentifier)Ber.Decode(buf, Ber.Read(buf, ref r, vb.End, (int)SnmpType.ObjectIdentifier));
                variables.Add(new Variable(id, Ber.Decode(buf, Ber.Read(buf, ref r, vb.End))));
            }
            return new SnmpPdu((SnmpType)e.Tag, requestId, status, index, variables);
        }

        private static readonly string[] ErrorNames = {
            "noError", "tooBig", "noSuchName", "badValue", "readOnly", "genErr", "noAccess", "wrongType",
            "wrongLength", "wrongEncoding", "wrongValue", "noCreation", "inconsistentValue",
            "resourceUnavailable", "commitFailed", "undoFailed", "authorizationError", "notWritable",
            "inconsistentName" };

        internal string ErrorText()
        {
            int s = ErrorStatus.ToInt32();
            return $"error status {(s >= 0 && s < ErrorNames.Length ? ErrorNames[s] : "?")} ({s}), index {ErrorIndex}";
        }
    }

    public interface ISnmpMessage
    {
        VersionCode Version { get; }
        SnmpPdu Pdu();
    }

    public sealed class ResponseMessage : ISnmpMessage
    {
        private readonly SnmpPdu _pdu;
        internal ResponseMessage(VersionCode version, SnmpPdu pdu) { Version = version; _pdu = pdu; }
        public VersionCode Version { get; }
        public SnmpPdu Pdu() => _pdu;
    }

    /// <summary>The agent's answer to a discovery: its engine id, boots and time (RFC 3414 4).</summary>
    public sealed class ReportMessage : ISnmpMessage
    {
        private readonly SnmpPdu _pdu;
        private readonly DateTime _received = DateTime.UtcNow;

        internal ReportMessage(byte[] engineId, int boots, int time, SnmpPdu pdu)
        {
            EngineId = new OctetString(engineId);
            EngineBoots = boots;
            EngineTime = time;
            _pdu = pdu;
        }

        public VersionCode Version => VersionCode.V3;
        public OctetString EngineId { get; }
        public int EngineBoots { get; }
        public int EngineTime { get; }
        public SnmpPdu Pdu() => _pdu;

        /// <summary>The agent's engine time now, kept locally as RFC 3414 3.2 step 7 describes, so
        /// that a report used for a long walk stays inside the 150 s time window.</summary>
        internal int CurrentEngineTime => (int)Math.Min(int.MaxValue, EngineTime + (long)(DateTime.UtcNow - _received).TotalSeconds);
    }

    /// <summary>A message as read from the wire.</summary>
    internal sealed class WireMessage
    {
        public VersionCode Version;
        public int MessageId;
        public byte Flags;
        public byte[] EngineId;
        public int Boots, Time;
        public int AuthOffset, AuthLength;
        public byte[] PrivParams;
        public byte[] ScopedPdu;   // v3 without privacy
        public byte[] Encrypted;   // v3 with privacy
        public SnmpPdu Pdu;        // v1/v2c, or v3 once the scoped PDU is read

        public static WireMessage Parse(byte[] buf)
        {
            int pos = 0;
            var msg = Ber.Read(buf, ref pos, buf.Length, (int)SnmpType.Sequence);
            int p = msg.Start, end = msg.End;
            var w = new WireMessage { Version = (VersionCode)Ber.ReadInt(buf, ref p, end) };
            if (w.Version != VersionCode.V3)
            {
                Ber.ReadOctets(buf, ref p, end); // community
                w.Pdu = SnmpPdu.Parse(buf, ref p, end);
                return w;
            }
            var header = Ber.Read(buf, ref p, end, (int)SnmpType.Sequence);
            int h = header.Start;
            w.MessageId = Ber.ReadInt(buf, ref h, header.End);
            Ber.ReadInt(buf, ref h, header.End); // msgMaxSize
            byte[] flags = Ber.ReadOctets(buf, ref h, header.End);
            w.Flags = flags.Length > 0 ? flags[0] : (byte)0;
            if (Ber.ReadInt(buf, ref h, header.End) != 3) throw new SnmpException("not the user-based security model");

            var sec = Ber.Read(buf, ref p, end, (int)SnmpType.OctetString);
            int s = sec.Start;
            var usm = Ber.Read(buf, ref s, sec.End, (int)SnmpType.Sequence);
            int u = usm.Start;
            w.EngineId = Ber.ReadOctets(buf, ref u, usm.End);
            w.Boots = Ber.ReadInt(buf, ref u, usm.End);
            w.Time = Ber.ReadInt(buf, ref u, usm.End);
            Ber.ReadOctets(buf, ref u, usm.End); // user name
            var auth = Ber.Read(buf, ref u, usm.End, (int)SnmpType.OctetString);
            w.AuthOffset = auth.Start;
            w.AuthLength = auth.Length;
            w.PrivParams = Ber.ReadOctets(buf, ref u, usm.End);

            int dataStart = p;
            var data = Ber.Read(buf, ref p, end);
            if ((w.Flags & 2) != 0)
            {
                if (data.Tag != (byte)SnmpType.OctetString) throw new SnmpException("encrypted PDU expected");
                w.Encrypted = Ber.Slice(buf, data);
            }
            else
            {
                w.ScopedPdu = Ber.Slice(buf, new Ber.Element { Start = dataStart, Length = data.End - dataStart });
                w.Pdu = ParseScopedPdu(w.ScopedPdu);
            }
            return w;
        }

        /// <summary>ScopedPDU ::= SEQUENCE { contextEngineID, contextName, PDU }; anything after it
        /// (DES padding) is ignored.</summary>
        public static SnmpPdu ParseScopedPdu(byte[] buf)
        {
            int pos = 0;
            var e = Ber.Read(buf, ref pos, buf.Length, (int)SnmpType.Sequence);
            int p = e.Start;
            Ber.ReadOctets(buf, ref p, e.End);
            Ber.ReadOctets(buf, ref p, e.End);
            return SnmpPdu.Parse(buf, ref p, e.End);
        }
    }

    internal static class Transport
    {
        /// <summary>Sends one datagram and waits for an answer from the receiver that accept takes
        /// (returns non-null for); other datagrams are skipped. Throws TimeoutException.</summary>
        public static T Exchange<T>(byte[] request, IPEndPoint receiver, int timeout, Func<byte[], T> accept) where T : class
        {
            bool v6 = receiver.AddressFamily == AddressFamily.InterNetworkV6;
            using (var socket = new Socket(receiver.AddressFamily, SocketType.Dgram, ProtocolType.Udp))
            {
                socket.Bind(new IPEndPoint(v6 ? IPAddress.IPv6Any : IPAddress.Any, 0));
                socket.SendTo(request, receiver);
                DateTime deadline = DateTime.UtcNow.AddMilliseconds(timeout);
                var buffer = new byte[65536];
                while (true)
                {
                    double left = (deadline - DateTime.UtcNow).TotalMilliseconds;
                    if (left <= 0 || !socket.Poll((int)Math.Min(left * 1000, int.MaxValue), SelectMode.SelectRead))
                        throw new TimeoutException($"SNMP: no answer from {receiver} within {timeout} ms");
                    EndPoint from = new IPEndPoint(v6 ? IPAddress.IPv6Any : IPAddress.Any, 0);
                    int n;
                    try { n = socket.ReceiveFrom(buffer, ref from); }
                    catch (SocketException) { continue; } // e.g. an ICMP error reported on Windows
                    if (!receiver.Equals(from)) continue;
                    T answer = accept(buffer.Take(n).ToArray());
                    if (answer != null) return answer;
                }
            }
        }
    }

    /// <summary>Get, GetNext and GetBulk requests, v1/v2c with a community or v3 authPriv.</summary>
    public abstract class RequestMessage : ISnmpMessage
    {
        private readonly SnmpPdu _pdu;
        private readonly OctetString _community;
        private readonly int _messageId, _maxMessageSize;
        private readonly OctetString _user, _context;
        private readonly IPrivacyProvider _privacy;
        private readonly ReportMessage _report;

        protected RequestMessage(SnmpType type, int requestId, VersionCode version, OctetString community, IList<Variable> variables)
        {
            if (version == VersionCode.V3) throw new ArgumentException("use the v3 constructor for SNMP v3");
            Version = version;
            _community = community ?? throw new ArgumentNullException(nameof(community));
            _pdu = new SnmpPdu(type, requestId, 0, 0, variables ?? throw new ArgumentNullException(nameof(variables)));
        }

        protected RequestMessage(SnmpType type, int errorStatus, int errorIndex, VersionCode version, int messageId, int requestId,
            OctetString userName, OctetString contextName, IList<Variable> variables, IPrivacyProvider privacy,
            int maxMessageSize, ReportMessage report)
        {
            if (version != VersionCode.V3) throw new ArgumentException("this constructor is for SNMP v3 only");
            Version = version;
            _messageId = messageId;
            _maxMessageSize = maxMessageSize;
            _user = userName ?? throw new ArgumentNullException(nameof(userName));
            _context = contextName ?? new OctetString(string.Empty);
            _privacy = privacy ?? throw new ArgumentNullException(nameof(privacy), "SNMP v3 here is authPriv: a privacy provider is needed");
            _report = report ?? throw new ArgumentNullException(nameof(report), "the discovery report is needed");
            _pdu = new SnmpPdu(type, requestId, errorStatus, errorIndex, variables ?? throw new ArgumentNullException(nameof(variables)));
        }

        public VersionCode Version { get; }
        public SnmpPdu Pdu() => _pdu;

        /// <summary>Sends the request and returns the agent's response. Throws TimeoutException when
        /// no answer comes, SnmpException on a bad answer or an agent report (v3).</summary>
        public ISnmpMessage GetResponse(int timeout, IPEndPoint receiver)
        {
            if (Version != VersionCode.V3)
            {
                byte[] request = Ber.Constructed((byte)SnmpType.Sequence, Ber.Int((int)Version), _community.ToBytes(), _pdu.ToBytes());
                int id = _pdu.RequestId.ToInt32();
                return Transport.Exchange(request, receiver, timeout, raw =>
                {
                    var w = WireMessage.Parse(raw);
                    return w.Version == Version && w.Pdu.RequestId.ToInt32() == id ? new ResponseMessage(Version, w.Pdu) : null;
                });
            }

            var auth = _privacy.AuthenticationProvider;
            byte[] engineId = _report.EngineId.GetRaw();
            int boots = _report.EngineBoots, time = _report.CurrentEngineTime;
            byte[] scoped = Ber.Constructed((byte)SnmpType.Sequence, Ber.Octets(engineId), _context.ToBytes(), _pdu.ToBytes());
            byte[] encrypted = _privacy.Encrypt(scoped, engineId, boots, time, out byte[] salt);
            byte[] security = Ber.Constructed((byte)SnmpType.Sequence, Ber.Octets(engineId), Ber.Int(boots), Ber.Int(time),
                _user.ToBytes(), Ber.Octets(new byte[auth.DigestLength]), Ber.Octets(salt));
            // The flags are always auth, priv and reportable in this stub. The library takes the
            // security level from the privacy provider, so it also sends authNoPriv and
            // noAuthNoPriv requests.
            byte[] message = Ber.Constructed((byte)SnmpType.Sequence, Ber.Int((int)VersionCode.V3),
                Ber.Constructed((byte)SnmpType.Sequence, Ber.Int(_messageId), Ber.Int(_maxMessageSize),
                    Ber.Octets(new byte[] { 0x07 }) /* auth, priv, reportable */, Ber.Int(3) /* USM */),
                Ber.Octets(security), Ber.Octets(encrypted));
            var sent = WireMessage.Parse(message);
            Buffer.BlockCopy(auth.ComputeHash(message, engineId), 0, message, sent.AuthOffset, sent.AuthLength);

            return Transport.Exchange(message, receiver, timeout, raw =>
            {
                var w = WireMessage.Parse(raw);
                if (w.Version != VersionCode.V3 || w.MessageId != _messageId) return null;
                if ((w.Flags & 1) != 0)
                {
                    // RFC 3414 3.2 step 6: the HMAC over the whole message with the parameters zeroed.
                    byte[] received = Ber.Slice(raw, new Ber.Element { Start = w.AuthOffset, Length = w.AuthLength });
                    Array.Clear(raw, w.AuthOffset, w.AuthLength);
                    if (w.AuthLength != auth.DigestLength || !auth.ComputeHash(raw, w.EngineId).SequenceEqual(received))
                        throw new SnmpException("SNMP v3: the answer's authentication parameters do not match (wrong password?)");
                }
                if ((w.Flags & 2) != 0)
                {
                    if ((w.Flags & 1) == 0) throw new SnmpException("SNMP v3: encrypted but not authenticated answer");
                    w.Pdu = WireMessage.ParseScopedPdu(_privacy.Decrypt(w.Encrypted, w.EngineId, w.Boots, w.Time, w.PrivParams));
                }
                if (w.Pdu.TypeCode == SnmpType.ReportPdu) throw new SnmpException("SNMP v3: the agent reported " + Messenger.ReportText(w.Pdu));
                if ((w.Flags & 3) != 3) throw new SnmpException("SNMP v3: the answer is not authenticated and encrypted");
                if (w.Pdu.RequestId.ToInt32() != _pdu.RequestId.ToInt32()) return null;
                return new ResponseMessage(VersionCode.V3, w.Pdu);
            });
        }
    }

    public sealed class GetRequestMessage : RequestMessage
    {
        public GetRequestMessage(int requestId, VersionCode version, OctetString community, IList<Variable> variables)
            : base(SnmpType.GetRequestPdu, requestId, version, community, variables) { }

        public GetRequestMessage(VersionCode version, int messageId, int requestId, OctetString userName, OctetString contextName,
            IList<Variable> variables, IPrivacyProvider privacy, int maxMessageSize, ReportMessage report)
            : base(SnmpType.GetRequestPdu, 0, 0, version, messageId, requestId, userName, contextName, variables, privacy, maxMessageSize, report) { }
    }

    public sealed class GetNextRequestMessage : RequestMessage
    {
        public GetNextRequestMessage(int requestId, VersionCode version, OctetString community, IList<Variable> variables)
            : base(SnmpType.GetNextRequestPdu, requestId, version, community, variables) { }

        public GetNextRequestMessage(VersionCode version, int messageId, int requestId, OctetString userName, OctetString contextName,
            IList<Variable> variables, IPrivacyProvider privacy, int maxMessageSize, ReportMessage report)
            : base(SnmpType.GetNextRequestPdu, 0, 0, version, messageId, requestId, userName, contextName, variables, privacy, maxMessageSize, report) { }
    }

    public sealed class GetBulkRequestMessage : RequestMessage
    {
        public GetBulkRequestMessage(VersionCode version, int messageId, int requestId, OctetString userName, OctetString contextName,
            int nonRepeaters, int maxRepetitions, IList<Variable> variables, IPrivacyProvider privacy, int maxMessageSize, ReportMessage report)
            : base(SnmpType.GetBulkRequestPdu, nonRepeaters, maxRepetitions, version, messageId, requestId, userName, contextName, variables, privacy, maxMessageSize, report) { }
    }

    /// <summary>SNMP v3 discovery (RFC 3414 4): an unauthenticated, reportable request with an
    /// empty engine id; the agent answers with a report carrying its engine id, boots and time.</summary>
    public sealed class Discovery
    {
        private readonly int _messageId, _requestId, _maxMessageSize;
        private readonly SnmpType _type;

        internal Discovery(int messageId, int requestId, int maxMessageSize, SnmpType type)
        {
            _messageId = messageId; _requestId = requestId; _maxMessageSize = maxMessageSize; _type = type;
        }

        public ReportMessage GetResponse(int timeout, IPEndPoint receiver)
        {
            byte[] none = new byte[0];
            byte[] security = Ber.Constructed((byte)SnmpType.Sequence, Ber.Octets(none), Ber.Int(0), Ber.Int(0),
                Ber.Octets(none), Ber.Octets(none), Ber.Octets(none));
            byte[] scoped = Ber.Constructed((byte)SnmpType.Sequence, Ber.Octets(none), Ber.Octets(none),
                new SnmpPdu(_type, _requestId, 0, 0, new List<Variable>()).ToBytes());
            byte[] message = Ber.Constructed((byte)SnmpType.Sequence, Ber.Int((int)VersionCode.V3),
                Ber.Constructed((byte)SnmpType.Sequence, Ber.Int(_messageId), Ber.Int(_maxMessageSize),
                    Ber.Octets(new byte[] { 0x04 }) /* reportable */, Ber.Int(3)),
                Ber.Octets(security), scoped);
            return Transport.Exchange(message, receiver, timeout, raw =>
            {
                var w = WireMessage.Parse(raw);
                if (w.Version != VersionCode.V3 || w.MessageId != _messageId) return null;
                if (w.Pdu == null || w.Pdu.TypeCode != SnmpType.ReportPdu || w.EngineId.Length == 0)
                    throw new SnmpException("SNMP v3 discovery: the agent did not answer with a report");
                return new ReportMessage(w.EngineId, w.Boots, w.Time, w.Pdu);
            });
        }
    }

    public static class Messenger
    {
        private static int _messageId = new Random().Next(1, int.MaxValue / 2);
        private static int _requestId = new Random().Next(1, int.MaxValue / 2);

        public static int NextMessageId => Interlocked.Increment(ref _messageId) & int.MaxValue;
        public static int NextRequestId => Interlocked.Increment(ref _requestId) & int.MaxValue;
        /// <summary>The largest UDP payload over IPv4.</summary>
        public static int MaxMessageSize => 65507;

        /// <summary>v1/v2c Get. Throws SnmpException on an error status, TimeoutException.</summary>
        public static IList<Variable> Get(VersionCode version, IPEndPoint endpoint, OctetString community, IList<Variable> variables, int timeout)
        {
            var pdu = new GetRequestMessage(NextRequestId, version, community, variables).GetResponse(timeout, endpoint).Pdu();
            // A non-zero error status gives a plain SnmpException here. The library throws its
            // ErrorException, which derives from SnmpException, so catching SnmpException works
            // with both.
            if (pdu.ErrorStatus.ToInt32() != 0) throw new SnmpException("SNMP: the agent answered with " + pdu.ErrorText());
            return pdu.Variables;
        }

        public static Discovery GetNextDiscovery(SnmpType type) => new Discovery(NextMessageId, NextRequestId, MaxMessageSize, type);

        /// <summary>v3 GetBulk walk: appends every variable below table to list, returns how many.</summary>
        public static int BulkWalk(VersionCode version, IPEndPoint endpoint, OctetString user, OctetString context,
            ObjectIdentifier table, IList<Variable> list, int timeout, int maxRepetitions, WalkMode mode,
            IPrivacyProvider privacy, ReportMessage report)
        {
            // This stub walks with SNMP v3 only. The library's BulkWalk also walks with v2c and a
            // community.
            if (version != VersionCode.V3) throw new NotSupportedException("this stand-in walks with GetBulk over SNMP v3 only");
            int count = 0;
            ObjectIdentifier current = table;
            while (true)
            {
                var pdu = new GetBulkRequestMessage(version, NextMessageId, NextRequestId, user, context, 0, maxRepetitions,
                    new List<Variable> { new Variable(current) }, privacy, MaxMessageSize, report).GetResponse(timeout, endpoint).Pdu();
                if (pdu.ErrorStatus.ToInt32() != 0) throw new SnmpException("SNMP: the agent answered with " + pdu.ErrorText());
                if (pdu.Variables.Count == 0) return count;
                foreach (var v in pdu.Variables)
                {
                    if (v.Data.TypeCode == SnmpType.EndOfMibView || !table.IsAncestorOf(v.Id) || v.Id.Equals(current)) return count;
                    list.Add(v);
                    count++;
                    current = v.Id;
                }
            }
        }

        private static readonly string[] UsmStats = {
            "usmStatsUnsupportedSecLevels", "usmStatsNotInTimeWindows", "usmStatsUnknownUserNames",
            "usmStatsUnknownEngineIDs", "usmStatsWrongDigests", "usmStatsDecryptionErrors" };

        internal static string ReportText(SnmpPdu report)
        {
            if (report.Variables.Count == 0) return "an empty report";
            string oid = report.Variables[0].Id.ToString();
            const string prefix = "1.3.6.1.6.3.15.1.1.";
            if (oid.StartsWith(prefix) && oid.EndsWith(".0") && int.TryParse(oid.Substring(prefix.Length, oid.Length - prefix.Length - 2), out int n)
                && n >= 1 && n <= UsmStats.Length)
                return UsmStats[n - 1] + " (" + oid + ")";
            return oid;
        }
    }
}
