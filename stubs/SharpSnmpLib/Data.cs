// Stand-in for Lextm.SharpSnmpLib, written for this project (the library is not served here).
// Data.cs: the SNMP data types the project's code reads and their BER encoding (X.690 subset
// used by RFC 1157 and RFC 3416). Only what the callers need.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Lextm.SharpSnmpLib
{
    /// <summary>BER tags of the SNMP data and PDU types.</summary>
    public enum SnmpType
    {
        Integer32 = 0x02,
        OctetString = 0x04,
        Null = 0x05,
        ObjectIdentifier = 0x06,
        Sequence = 0x30,
        IPAddress = 0x40,
        Counter32 = 0x41,
        Gauge32 = 0x42,
        TimeTicks = 0x43,
        Opaque = 0x44,
        Counter64 = 0x46,
        NoSuchObject = 0x80,
        NoSuchInstance = 0x81,
        EndOfMibView = 0x82,
        GetRequestPdu = 0xA0,
        GetNextRequestPdu = 0xA1,
        ResponsePdu = 0xA2,
        GetBulkRequestPdu = 0xA5,
        ReportPdu = 0xA8,
    }

    public interface ISnmpData
    {
        SnmpType TypeCode { get; }
        /// <summary>The BER encoding: tag, length and contents.</summary>
        byte[] ToBytes();
    }

    public class SnmpException : Exception
    {
        public SnmpException(string message) : base(message) { }
    }

    /// <summary>Common part of the data types: a tag and the raw contents octets.</summary>
    public abstract class SnmpData : ISnmpData
    {
        internal readonly byte[] Contents;
        protected SnmpData(SnmpType type, byte[] contents) { TypeCode = type; Contents = contents; }
        public SnmpType TypeCode { get; }
        public byte[] ToBytes() => Ber.Encode((byte)TypeCode, Contents);
    }

    public sealed class OctetString : SnmpData
    {
        public OctetString(string text) : base(SnmpType.OctetString, Encoding.UTF8.GetBytes(text ?? string.Empty)) { }
        public OctetString(byte[] raw) : base(SnmpType.OctetString, (byte[])raw.Clone()) { }
        public byte[] GetRaw() => (byte[])Contents.Clone();
        public override string ToString() => Encoding.UTF8.GetString(Contents);
    }

    public sealed class Integer32 : SnmpData
    {
        public Integer32(int value) : base(SnmpType.Integer32, Ber.SignedBytes(value)) { }
        internal Integer32(byte[] contents) : base(SnmpType.Integer32, contents) { }
        public int ToInt32() => (int)Ber.ToSigned(Contents);
        public override string ToString() => ToInt32().ToString();
    }

    public sealed class ObjectIdentifier : SnmpData
    {
        private readonly uint[] _arcs;

        /// <summary>Dotted numbers, a leading dot is accepted ("1.3.6.1" or ".1.3.6.1").</summary>
        public ObjectIdentifier(string dotted) : this(Parse(dotted)) { }

        public ObjectIdentifier(uint[] arcs) : base(SnmpType.ObjectIdentifier, EncodeArcs(arcs)) { _arcs = (uint[])arcs.Clone(); }

        internal ObjectIdentifier(byte[] contents) : base(SnmpType.ObjectIdentifier, contents) { _arcs = DecodeArcs(contents); }


        public override string ToString() => string.Join(".", _arcs);

        public override bool Equals(object obj) => obj is ObjectIdentifier o && o._arcs.SequenceEqual(_arcs);
        public override int GetHashCode() => ToString().GetHashCode();

        /// <summary>True if other lies below (not at) this OID.</summary>
        internal bool IsAncestorOf(ObjectIdentifier other) =>
            other._arcs.Length > _arcs.Length && other._arcs.Take(_arcs.Length).SequenceEqual(_arcs);

        private static uint[] Parse(string dotted)
        {
            if (dotted == null) throw new ArgumentNullException(nameof(dotted));
            string s = dotted.Trim().TrimStart('.');
            if (s.Length == 0) throw new ArgumentException("empty OID", nameof(dotted));
            return s.Split('.').Select(p => uint.Parse(p)).ToArray();
        }

        private static byte[] EncodeArcs(uint[] arcs)
        {
            if (arcs.Length < 2 || arcs[0] > 2 || (arcs[0] < 2 && arcs[1] >= 40))
                throw new ArgumentException("an OID needs two valid first arcs: " + string.Join(".", arcs));
            var o = new List<byte>();
            Base128(o, arcs[0] * 40UL + arcs[1]);
            for (int i = 2; i < arcs.Length; i++) Base128(o, arcs[i]);
            return o.ToArray();
        }

        private static void Base128(List<byte> o, ulong v)
        {
            var stack = new Stack<byte>();
            stack.Push((byte)(v & 0x7F));
            for (v >>= 7; v > 0; v >>= 7) stack.Push((byte)(0x80 | (v & 0x7F)));
            o.AddRange(stack);
        }

        private static uint[] DecodeArcs(byte[] c)
        {
            var arcs = new List<uint>();
            ulong v = 0;
            for (int i = 0; i < c.Length; i++)
            {
                v = (v << 7) | (uint)(c[i] & 0x7F);
                if ((c[i] & 0x80) != 0) continue;
                if (arcs.Count == 0)
                {
                    uint first = v < 40 ? 0u : v < 80 ? 1u : 2u;
                    arcs.Add(first);
                    arcs.Add((uint)(v - first * 40));
                }
                else arcs.Add((uint)v);
                v = 0;
            }
            if (arcs.Count == 0 || (c[c.Length - 1] & 0x80) != 0) throw new SnmpException("bad OID encoding");
            return arcs.ToArray();
        }
    }

    /// <summary>Counter32, Gauge32, TimeTicks and Counter64: unsigned numbers, shown in decimal.</summary>
    internal sealed class UnsignedNumber : SnmpData
    {
        internal UnsignedNumber(SnmpType type, byte[] contents) : base(type, contents) { }
        public ulong ToUInt64() => Contents.Aggregate(0UL, (v, b) => (v << 8) | b);
        public override string ToString() => ToUInt64().ToString();
    }

    internal sealed class IP : SnmpData
    {
        internal IP(byte[] contents) : base(SnmpType.IPAddress, contents) { }
        public override string ToString() => string.Join(".", Contents);
    }

    /// <summary>Null, the v2 exceptions (noSuchObject, noSuchInstance, endOfMibView), Opaque and
    /// anything unknown: shown as the type name when empty, else as hex.</summary>
    internal sealed class OtherData : SnmpData
    {
        internal OtherData(SnmpType type, byte[] contents) : base(type, contents) { }
        public override string ToString() => Contents.Length == 0 ? TypeCode.ToString() : BitConverter.ToString(Contents);
    }

    public sealed class Variable
    {
        /// <summary>A variable for a request: the value is Null.</summary>
        public Variable(ObjectIdentifier id) : this(id, new OtherData(SnmpType.Null, new byte[0])) { }
        public Variable(ObjectIdentifier id, ISnmpData data) { Id = id; Data = data; }
        public ObjectIdentifier Id { get; }
        public ISnmpData Data { get; }
        public override string ToString() => Id + " = " + Data.TypeCode + ": " + Data;
    }

    /// <summary>BER (X.690) encoding and decoding, definite lengths, one-byte tags.</summary>
    internal static class Ber
    {
        public struct Element
        {
            public byte Tag; public int Start; public int Length;
            public int End => Start + Length;
        }

        public static byte[] Encode(byte tag, byte[] contents)
        {
            var o = new List<byte>(contents.Length + 6) { tag };
            if (contents.Length < 0x80) o.Add((byte)contents.Length);
            else
            {
                var len = new List<byte>();
                for (int n = contents.Length; n > 0; n >>= 8) len.Insert(0, (byte)n);
                o.Add((byte)(0x80 | len.Count));
                o.AddRange(len);
            }
            o.AddRange(contents);
            return o.ToArray();
        }

        public static byte[] Constructed(byte tag, params byte[][] parts) => Encode(tag, Concat(parts));

        public static byte[] Concat(params byte[][] parts) => parts.SelectMany(p => p).ToArray();

        public static byte[] Int(long v) => Encode((byte)SnmpType.Integer32, SignedBytes(v));

        public static byte[] Octets(byte[] v) => Encode((byte)SnmpType.OctetString, v);

        /// <summary>Minimal two's complement, big-endian.</summary>
        public static byte[] SignedBytes(long v)
        {
            var b = new List<byte>();
            while (true)
            {
                b.Insert(0, (byte)v);
                v >>= 8;
                if ((v == 0 && (b[0] & 0x80) == 0) || (v == -1 && (b[0] & 0x80) != 0)) return b.ToArray();
            }
        }

        public static long ToSigned(byte[] c)
        {
            if (c.Length == 0 || c.Length > 8) throw new SnmpException("bad INTEGER length " + c.Length);
            long v = (c[0] & 0x80) != 0 ? -1 : 0;
            foreach (byte b in c) v = (v << 8) | b;
            return v;
        }

        /// <summary>Reads one element at pos (not past limit) and moves pos behind it.</summary>
        public static Element Read(byte[] buf, ref int pos, int limit, int expectedTag = -1)
        {
            if (pos + 2 > limit) throw new SnmpException("truncated BER data");
            var e = new Element { Tag = buf[pos++] };
            int len = buf[pos++];
            if (len >= 0x80)
            {
                int n = len & 0x7F;
                if (n == 0 || n > 3 || pos + n > limit) throw new SnmpException("unsupported BER length");
                len = 0;
                for (int i = 0; i < n; i++) len = (len << 8) | buf[pos++];
            }
            if (pos + len > limit) throw new SnmpException("BER length runs past the data");
            if (expectedTag >= 0 && e.Tag != expectedTag)
                throw new SnmpException($"expected BER tag 0x{expectedTag:X2}, got 0x{e.Tag:X2}");
            e.Start = pos;
            e.Length = len;
            pos += len;
            return e;
        }

        public static byte[] Slice(byte[] buf, Element e)
        {
            var r = new byte[e.Length];
            Buffer.BlockCopy(buf, e.Start, r, 0, e.Length);
            return r;
        }

        public static int ReadInt(byte[] buf, ref int pos, int limit) =>
            (int)ToSigned(Slice(buf, Read(buf, ref pos, limit, (int)SnmpType.Integer32)));

        public static byte[] ReadOctets(byte[] buf, ref int pos, int limit) =>
            Slice(buf, Read(buf, ref pos, limit, (int)SnmpType.OctetString));

        public static ISnmpData Decode(byte[] buf, Element e)
        {
            byte[] c = Slice(buf, e);
            var type = (SnmpType)e.Tag;
            // Counter32, Gauge32, TimeTicks and Counter64 all come back as one internal type here,
            // and Null, IPAddress and the v2 exceptions as internal types too. The library has a
            // public class for each, so code built on this stub can test TypeCode but cannot cast
            // to those classes.
            switch (type)
            {
                case SnmpType.Integer32: return new Integer32(c);
                case SnmpType.OctetString: return new OctetString(c);
                case SnmpType.ObjectIdentifier: return new ObjectIdentifier(c);
                case SnmpType.IPAddress: return new IP(c);
                case SnmpType.Counter32:
                case SnmpType.Gauge32:
                case SnmpType.TimeTicks:
                case SnmpType.Counter64: return new UnsignedNumber(type, c);
                default: return new OtherData(type, c);
            }
        }
    }
}
