using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace de.garneno.EB.Crypt
{
    /// <summary>
    /// Reads an RSA public key from a PEM file. The .NET 4.x profile has no
    /// ImportSubjectPublicKeyInfo, so the DER inside the PEM is walked by hand.
    /// </summary>
    public static class PemReader
    {
        private const string PUBLIC_KEY_HEADER = "-----BEGIN PUBLIC KEY-----";
        private const string PUBLIC_KEY_FOOTER = "-----END PUBLIC KEY-----";
        private const string RSA_PUBLIC_KEY_HEADER = "-----BEGIN RSA PUBLIC KEY-----";
        private const string RSA_PUBLIC_KEY_FOOTER = "-----END RSA PUBLIC KEY-----";

        // DER of the object identifier 1.2.840.113549.1.1.1 (rsaEncryption).
        private static readonly byte[] RSA_ENCRYPTION_OID =
            { 0x2A, 0x86, 0x48, 0x86, 0xF7, 0x0D, 0x01, 0x01, 0x01 };

        private const byte TAG_INTEGER = 0x02;
        private const byte TAG_BIT_STRING = 0x03;
        private const byte TAG_OBJECT_IDENTIFIER = 0x06;
        private const byte TAG_SEQUENCE = 0x30;

        /// <summary>
        /// Accepts "BEGIN PUBLIC KEY" (X.509 SubjectPublicKeyInfo, as OpenSSL writes it) and
        /// "BEGIN RSA PUBLIC KEY" (PKCS#1 RSAPublicKey). The returned provider holds only the
        /// public key, so it can encrypt but not decrypt.
        /// </summary>
        public static RSACryptoServiceProvider GetRSAProviderFromPemFile(string path)
        {
            string pem = File.ReadAllText(path, Encoding.ASCII);

            RSAParameters parameters;
            if (pem.Contains(PUBLIC_KEY_HEADER))
            {
                byte[] der = DecodePem(pem, PUBLIC_KEY_HEADER, PUBLIC_KEY_FOOTER);
                parameters = ReadSubjectPublicKeyInfo(der);
            }
            else if (pem.Contains(RSA_PUBLIC_KEY_HEADER))
            {
                byte[] der = DecodePem(pem, RSA_PUBLIC_KEY_HEADER, RSA_PUBLIC_KEY_FOOTER);
                int offset = 0;
                parameters = ReadRSAPublicKey(der, ref offset);
            }
            else
            {
                throw new CryptographicException("'" + path + "' holds no PEM public key");
            }

            RSACryptoServiceProvider rsa = new RSACryptoServiceProvider();
            rsa.ImportParameters(parameters);
            return rsa;
        }

        /// <summary>
        /// Takes the base64 text between header and footer; line breaks and other whitespace in
        /// between are ignored by the base64 decoder.
        /// </summary>
        private static byte[] DecodePem(string pem, string header, string footer)
        {
            int start = pem.IndexOf(header, StringComparison.Ordinal) + header.Length;
            int end = pem.IndexOf(footer, start, StringComparison.Ordinal);
            if (end < 0)
            {
                throw new CryptographicException("PEM footer '" + footer + "' is missing");
            }

            return Convert.FromBase64String(pem.Substring(start, end - start));
        }

        /// <summary>
        /// SubjectPublicKeyInfo ::= SEQUENCE { SEQUENCE { OID rsaEncryption, NULL },
        /// BIT STRING { RSAPublicKey } }
        /// </summary>
        private static RSAParameters ReadSubjectPublicKeyInfo(byte[] der)
        {
            int offset = 0;
            ReadHeader(der, ref offset, TAG_SEQUENCE);

            int algorithmLength = ReadHeader(der, ref offset, TAG_SEQUENCE);
            int algorithmEnd = offset + algorithmLength;
            int oidLength = ReadHeader(der, ref offset, TAG_OBJECT_IDENTIFIER);
            if (oidLength != RSA_ENCRYPTION_OID.Length)
            {
                throw new CryptographicException("Public key is not an RSA key");
            }
            for (int i = 0; i < oidLength; i++)
            {
                if (der[offset + i] != RSA_ENCRYPTION_OID[i])
                {
                    throw new CryptographicException("Public key is not an RSA key");
                }
            }
            // The parameters after the OID are NULL for RSA; they are skipped either way.
            offset = algorithmEnd;

            int bitStringLength = ReadHeader(der, ref offset, TAG_BIT_STRING);
            if (bitStringLength < 1 || der[offset] != 0)
            {
                throw new CryptographicException("Public key bit string has unused bits");
            }
            // The first byte of a BIT STRING counts the unused bits, 0 for a key.
            offset++;

            return ReadRSAPublicKey(der, ref offset);
        }

        /// <summary>
        /// RSAPublicKey ::= SEQUENCE { INTEGER modulus, INTEGER publicExponent }
        /// </summary>
        private static RSAParameters ReadRSAPublicKey(byte[] der, ref int offset)
        {
            ReadHeader(der, ref offset, TAG_SEQUENCE);
            RSAParameters parameters = new RSAParameters();
            parameters.Modulus = ReadUnsignedInteger(der, ref offset);
            parameters.Exponent = ReadUnsignedInteger(der, ref offset);
            return parameters;
        }

        /// <summary>
        /// DER integers are signed, so a leading 0x00 keeps a high first bit positive; RSAParameters
        /// wants the plain big-endian magnitude without it.
        /// </summary>
        private static byte[] ReadUnsignedInteger(byte[] der, ref int offset)
        {
            int length = ReadHeader(der, ref offset, TAG_INTEGER);
            int start = offset;
            int count = length;
            while (count > 1 && der[start] == 0)
            {
                start++;
                count--;
            }

            byte[] value = new byte[count];
            Buffer.BlockCopy(der, start, value, 0, count);
            offset += length;
            return value;
        }

        /// <summary>
        /// Reads tag and length, leaves offset at the first content byte and returns the content
        /// length. Lengths above 127 use the long form: 0x80 + number of length bytes.
        /// </summary>
        private static int ReadHeader(byte[] der, ref int offset, byte expectedTag)
        {
            if (offset >= der.Length || der[offset] != expectedTag)
            {
                throw new CryptographicException("Unexpected DER tag at byte " + offset + ", expected 0x" +
                                                 expectedTag.ToString("X2"));
            }
            offset++;

            int length = der[offset++];
            if ((length & 0x80) != 0)
            {
                int lengthBytes = length & 0x7F;
                if (lengthBytes == 0 || lengthBytes > 4)
                {
                    throw new CryptographicException("Unsupported DER length at byte " + offset);
                }
                length = 0;
                for (int i = 0; i < lengthBytes; i++)
                {
                    length = (length << 8) | der[offset++];
                }
            }

            if (length < 0 || offset + length > der.Length)
            {
                throw new CryptographicException("DER length runs past the end of the key");
            }
            return length;
        }
    }
}
