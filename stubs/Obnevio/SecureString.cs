// Stand-in for the vendor's Obnevio.SecureString: a password holder that keeps its value encrypted in
// memory. The key is fixed, so an instance serialized in one process decrypts in another.
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Obnevio
{
    [Serializable]
    public class SecureString : IComparable<SecureString>
    {
        private static readonly byte[] key = DeriveKey("{OBNEVIO-SECURESTRING-KEY}");

        // IV followed by the AES-CBC cipher text of the UTF-8 value; null for a null value.
        private byte[] data;

        public SecureString()
            : this(String.Empty)
        {
        }

        public SecureString(string value)
        {
            this.Value = value;
        }

        public string Value
        {
            get { return Unprotect(this.data); }
            set { this.data = Protect(value); }
        }

        public string Decrypt()
        {
            return this.Value;
        }

        public SecureString Clone()
        {
            SecureString copy = (SecureString)this.MemberwiseClone();
            copy.data = this.data == null ? null : (byte[])this.data.Clone();
            return copy;
        }

        /// <summary>
        /// Ordinal comparison of the clear texts; a null argument counts as a null value.
        /// </summary>
        public int CompareTo(SecureString other)
        {
            return String.CompareOrdinal(this.Value, other == null ? null : other.Value);
        }

        public override string ToString()
        {
            return this.Value;
        }

        private static byte[] DeriveKey(string secret)
        {
            using (SHA256 sha = SHA256.Create())
            {
                return sha.ComputeHash(Encoding.UTF8.GetBytes(secret));
            }
        }

        private static byte[] Protect(string value)
        {
            if (value == null)
                return null;
            using (Aes aes = Aes.Create())
            {
                aes.Key = key;
                aes.GenerateIV();
                using (MemoryStream stream = new MemoryStream())
                {
                    stream.Write(aes.IV, 0, aes.IV.Length);
                    using (CryptoStream crypto = new CryptoStream(stream, aes.CreateEncryptor(), CryptoStreamMode.Write))
                    {
                        byte[] plain = Encoding.UTF8.GetBytes(value);
                        crypto.Write(plain, 0, plain.Length);
                    }
                    return stream.ToArray();
                }
            }
        }

        private static string Unprotect(byte[] data)
        {
            if (data == null)
                return null;
            using (Aes aes = Aes.Create())
            {
                aes.Key = key;
                byte[] iv = new byte[aes.BlockSize / 8];
                Array.Copy(data, iv, iv.Length);
                aes.IV = iv;
                using (ICryptoTransform decryptor = aes.CreateDecryptor())
                {
                    byte[] plain = decryptor.TransformFinalBlock(data, iv.Length, data.Length - iv.Length);
                    return Encoding.UTF8.GetString(plain);
                }
            }
        }
    }
}
