// Stand-in for Lextm.SharpSnmpLib, written for this project (the library is not served here).
// Security.cs: USM authentication (RFC 3414 HMAC-MD5-96 / HMAC-SHA-96, RFC 7860 HMAC-SHA-2) and
// privacy (RFC 3414 CBC-DES, RFC 3826 AES-128 CFB, AES-192/256 with the key extension net-snmp
// uses, 3DES-EDE after draft-reeder-snmpv3-usm-3desede). Only what the callers need.
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Threading;

namespace Lextm.SharpSnmpLib.Security
{
    public interface IAuthenticationProvider
    {
        /// <summary>Length of msgAuthenticationParameters (the truncated HMAC).</summary>
        int DigestLength { get; }
        /// <summary>Password-to-key (RFC 3414 A.2) with this hash, localized for the engine.</summary>
        byte[] PasswordToKey(byte[] password, byte[] engineId);
        /// <summary>The truncated HMAC over a whole message (its auth parameters zeroed), keyed with
        /// this provider's password localized for the engine.</summary>
        byte[] ComputeHash(byte[] message, byte[] engineId);
        /// <summary>The plain hash, for key extension.</summary>
        byte[] Hash(byte[] data);
    }

    public interface IPrivacyProvider
    {
        IAuthenticationProvider AuthenticationProvider { get; }
        /// <summary>Encrypts a scoped PDU; privacyParameters receives the salt.</summary>
        byte[] Encrypt(byte[] scopedPdu, byte[] engineId, int engineBoots, int engineTime, out byte[] privacyParameters);
        byte[] Decrypt(byte[] encrypted, byte[] engineId, int engineBoots, int engineTime, byte[] privacyParameters);
    }

    public abstract class HmacAuthenticationProvider : IAuthenticationProvider
    {
        private readonly byte[] _password;
        private Tuple<byte[], byte[]> _localized; // engine id, key

        protected HmacAuthenticationProvider(OctetString password, int digestLength)
        {
            _password = (password ?? throw new ArgumentNullException(nameof(password))).GetRaw();
            DigestLength = digestLength;
        }

        protected abstract HashAlgorithm CreateHash();
        protected abstract HMAC CreateHmac(byte[] key);

        public int DigestLength { get; }

        public byte[] Hash(byte[] data)
        {
            using (var h = CreateHash()) return h.ComputeHash(data);
        }

        public byte[] PasswordToKey(byte[] password, byte[] engineId)
        {
            if (password == null || password.Length == 0) throw new ArgumentException("SNMP v3: empty password");
            byte[] ku;
            using (var h = CreateHash())
            {
                // Ku = H(the password repeated to 1 048 576 octets)
                var block = new byte[64];
                long index = 0;
                for (int count = 0; count < 1048576; count += 64)
                {
                    for (int i = 0; i < 64; i++) block[i] = password[index++ % password.Length];
                    h.TransformBlock(block, 0, 64, null, 0);
                }
                h.TransformFinalBlock(block, 0, 0);
                ku = h.Hash;
            }
            return Hash(ku.Concat(engineId).Concat(ku).ToArray()); // Kul = H(Ku || engineID || Ku)
        }

        public byte[] ComputeHash(byte[] message, byte[] engineId)
        {
            var cached = _localized;
            if (cached == null || !cached.Item1.SequenceEqual(engineId))
                _localized = cached = Tuple.Create((byte[])engineId.Clone(), PasswordToKey(_password, engineId));
            using (var hmac = CreateHmac(cached.Item2)) return hmac.ComputeHash(message).Take(DigestLength).ToArray();
        }
    }

    /// <summary>HMAC-MD5-96 (RFC 3414 6).</summary>
    public sealed class MD5AuthenticationProvider : HmacAuthenticationProvider
    {
        public MD5AuthenticationProvider(OctetString password) : base(password, 12) { }
        protected override HashAlgorithm CreateHash() => MD5.Create();
        protected override HMAC CreateHmac(byte[] key) => new HMACMD5(key);
    }

    /// <summary>HMAC-SHA-96 (RFC 3414 7).</summary>
    public sealed class SHA1AuthenticationProvider : HmacAuthenticationProvider
    {
        public SHA1AuthenticationProvider(OctetString password) : base(password, 12) { }
        protected override HashAlgorithm CreateHash() => SHA1.Create();
        protected override HMAC CreateHmac(byte[] key) => new HMACSHA1(key);
    }

    /// <summary>usmHMAC192SHA256AuthProtocol (RFC 7860).</summary>
    public sealed class SHA256AuthenticationProvider : HmacAuthenticationProvider
    {
        public SHA256AuthenticationProvider(OctetString password) : base(password, 24) { }
        protected override HashAlgorithm CreateHash() => SHA256.Create();
        protected override HMAC CreateHmac(byte[] key) => new HMACSHA256(key);
    }

    /// <summary>usmHMAC256SHA384AuthProtocol (RFC 7860).</summary>
    public sealed class SHA384AuthenticationProvider : HmacAuthenticationProvider
    {
        public SHA384AuthenticationProvider(OctetString password) : base(password, 32) { }
        protected override HashAlgorithm CreateHash() => SHA384.Create();
        protected override HMAC CreateHmac(byte[] key) => new HMACSHA384(key);
    }

    /// <summary>usmHMAC384SHA512AuthProtocol (RFC 7860).</summary>
    public sealed class SHA512AuthenticationProvider : HmacAuthenticationProvider
    {
        public SHA512AuthenticationProvider(OctetString password) : base(password, 48) { }
        protected override HashAlgorithm CreateHash() => SHA512.Create();
        protected override HMAC CreateHmac(byte[] key) => new HMACSHA512(key);
    }

    /// <summary>The privacy key: the privacy password localized with the authentication
    /// protocol's hash, extended when the hash is shorter than the cipher needs.</summary>
    public abstract class PrivacyProviderBase : IPrivacyProvider
    {
        private readonly byte[] _password;
        private readonly int _keyLength;
        private Tuple<byte[], byte[]> _key; // engine id, key
        private static long _salt = new Random().Next();

        protected PrivacyProviderBase(OctetString password, IAuthenticationProvider auth, int keyLength)
        {
            _password = (password ?? throw new ArgumentNullException(nameof(password))).GetRaw();
            AuthenticationProvider = auth ?? throw new ArgumentNullException(nameof(auth), "SNMP v3: no authentication provider");
            _keyLength = keyLength;
        }

        public IAuthenticationProvider AuthenticationProvider { get; }

        protected static long NextSalt() => Interlocked.Increment(ref _salt);

        protected byte[] Key(byte[] engineId)
        {
            var cached = _key;
            if (cached == null || !cached.Item1.SequenceEqual(engineId))
            {
                byte[] key = AuthenticationProvider.PasswordToKey(_password, engineId);
                while (key.Length < _keyLength) key = ExtendKey(key, engineId);
                _key = cached = Tuple.Create((byte[])engineId.Clone(), key.Take(_keyLength).ToArray());
            }
            return cached.Item2;
        }

        /// <summary>Key extension of draft-blumenthal-aes-usm (net-snmp's AES-192/AES-256):
        /// Kul || H(Kul) || ...</summary>
        protected virtual byte[] ExtendKey(byte[] key, byte[] engineId) => key.Concat(AuthenticationProvider.Hash(key)).ToArray();

        public abstract byte[] Encrypt(byte[] scopedPdu, byte[] engineId, int engineBoots, int engineTime, out byte[] privacyParameters);
        public abstract byte[] Decrypt(byte[] encrypted, byte[] engineId, int engineBoots, int engineTime, byte[] privacyParameters);

        protected static byte[] BigEndian(long value, int length)
        {
            var r = new byte[length];
            for (int i = length - 1; i >= 0; i--, value >>= 8) r[i] = (byte)value;
            return r;
        }

        /// <summary>CBC with a pre-IV from the key's last 8 octets XOR the salt (RFC 3414 8.1.1.1).</summary>
        protected byte[] Cbc(SymmetricAlgorithm cipher, int keyBytes, byte[] data, byte[] engineId, byte[] salt, bool encrypt)
        {
            if (salt.Length != 8 || data.Length % 8 != 0) throw new SnmpException("SNMP v3: decryption error (bad length)");
            byte[] key = Key(engineId);
            byte[] iv = key.Skip(keyBytes).Take(8).Select((b, i) => (byte)(b ^ salt[i])).ToArray();
            using (cipher)
            {
                cipher.Mode = CipherMode.CBC;
                cipher.Padding = PaddingMode.None;
                using (var t = encrypt ? cipher.CreateEncryptor(key.Take(keyBytes).ToArray(), iv) : cipher.CreateDecryptor(key.Take(keyBytes).ToArray(), iv))
                    return t.TransformFinalBlock(data, 0, data.Length);
            }
        }

        protected static byte[] PadTo8(byte[] data) => data.Concat(new byte[(8 - data.Length % 8) % 8]).ToArray();
    }

    /// <summary>usmDESPrivProtocol, CBC-DES (RFC 3414 8).</summary>
    public sealed class DESPrivacyProvider : PrivacyProviderBase
    {
        public DESPrivacyProvider(OctetString password, IAuthenticationProvider auth) : base(password, auth, 16) { }

        public override byte[] Encrypt(byte[] scopedPdu, byte[] engineId, int engineBoots, int engineTime, out byte[] privacyParameters)
        {
            privacyParameters = BigEndian(engineBoots, 4).Concat(BigEndian(NextSalt(), 4)).ToArray();
            return Cbc(DES.Create(), 8, PadTo8(scopedPdu), engineId, privacyParameters, true);
        }

        public override byte[] Decrypt(byte[] encrypted, byte[] engineId, int engineBoots, int engineTime, byte[] privacyParameters) =>
            Cbc(DES.Create(), 8, encrypted, engineId, privacyParameters, false);
    }

    // No SNMP peer here speaks 3DES (net-snmp's snmpd has no 3DES privacy), so this provider is
    // written after draft-reeder-snmpv3-usm-3desede-00 and has NOT been checked against an agent.
    /// <summary>3DES-EDE in CBC mode: 24 key octets and an 8 octet pre-IV from a 32 octet key;
    /// the localized key is extended by localizing the previous chunk again (the draft's way).</summary>
    public sealed class TripleDESPrivacyProvider : PrivacyProviderBase
    {
        public TripleDESPrivacyProvider(OctetString password, IAuthenticationProvider auth) : base(password, auth, 32) { }

        protected override byte[] ExtendKey(byte[] key, byte[] engineId)
        {
            int chunk = AuthenticationProvider.Hash(new byte[0]).Length;
            return key.Concat(AuthenticationProvider.PasswordToKey(key.Skip(key.Length - chunk).ToArray(), engineId)).ToArray();
        }

        public override byte[] Encrypt(byte[] scopedPdu, byte[] engineId, int engineBoots, int engineTime, out byte[] privacyParameters)
        {
            privacyParameters = BigEndian(engineBoots, 4).Concat(BigEndian(NextSalt(), 4)).ToArray();
            return Cbc(TripleDES.Create(), 24, PadTo8(scopedPdu), engineId, privacyParameters, true);
        }

        public override byte[] Decrypt(byte[] encrypted, byte[] engineId, int engineBoots, int engineTime, byte[] privacyParameters) =>
            Cbc(TripleDES.Create(), 24, encrypted, engineId, privacyParameters, false);
    }

    /// <summary>usmAesCfb128Protocol (RFC 3826); AES192/AES256PrivacyProvider differ in key length.</summary>
    public class AESPrivacyProvider : PrivacyProviderBase
    {
        public AESPrivacyProvider(OctetString password, IAuthenticationProvider auth) : this(password, auth, 16) { }
        protected AESPrivacyProvider(OctetString password, IAuthenticationProvider auth, int keyLength) : base(password, auth, keyLength) { }

        public override byte[] Encrypt(byte[] scopedPdu, byte[] engineId, int engineBoots, int engineTime, out byte[] privacyParameters)
        {
            privacyParameters = BigEndian(NextSalt(), 8);
            return Cfb(scopedPdu, engineId, engineBoots, engineTime, privacyParameters, true);
        }

        public override byte[] Decrypt(byte[] encrypted, byte[] engineId, int engineBoots, int engineTime, byte[] privacyParameters) =>
            Cfb(encrypted, engineId, engineBoots, engineTime, privacyParameters, false);

        /// <summary>CFB-128 with IV = boots || time || salt (RFC 3826 3.1.2.1).</summary>
        private byte[] Cfb(byte[] data, byte[] engineId, int boots, int time, byte[] salt, bool encrypt)
        {
            if (salt.Length != 8) throw new SnmpException("SNMP v3: decryption error (bad salt)");
            byte[] feedback = BigEndian(boots, 4).Concat(BigEndian(time, 4)).Concat(salt).ToArray();
            var output = new byte[data.Length];
            var stream = new byte[16];
            using (var aes = Aes.Create())
            {
                aes.Mode = CipherMode.ECB;
                aes.Padding = PaddingMode.None;
                using (var e = aes.CreateEncryptor(Key(engineId), new byte[16]))
                    for (int i = 0; i < data.Length; i += 16)
                    {
                        e.TransformBlock(feedback, 0, 16, stream, 0);
                        int n = Math.Min(16, data.Length - i);
                        for (int j = 0; j < n; j++) output[i + j] = (byte)(data[i + j] ^ stream[j]);
                        if (n == 16) Buffer.BlockCopy(encrypt ? output : data, i, feedback, 0, 16);
                    }
            }
            return output;
        }
    }

    /// <summary>AES-192 CFB with the extended key (net-snmp's usmAES192PrivProtocol).</summary>
    public sealed class AES192PrivacyProvider : AESPrivacyProvider
    {
        public AES192PrivacyProvider(OctetString password, IAuthenticationProvider auth) : base(password, auth, 24) { }
    }

    /// <summary>AES-256 CFB with the extended key (net-snmp's usmAES256PrivProtocol).</summary>
    public sealed class AES256PrivacyProvider : AESPrivacyProvider
    {
        public AES256PrivacyProvider(OctetString password, IAuthenticationProvider auth) : base(password, auth, 32) { }
    }
}
