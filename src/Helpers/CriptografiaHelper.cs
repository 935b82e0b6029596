/*
 * Encrypts and decrypts strings and byte arrays with a Rijndael cipher. Each instance builds its
 * encryptor and decryptor once, from the static key and vector fields shared by all instances. The
 * string overloads UTF-8 encode the plaintext and Base64 encode the cipher bytes, so
 * Descriptografa expects text that Criptografa produced.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Print_IxvaRel.Helpers
{
    class CriptografiaHelper
    {
        private static byte[] key = new byte[32];
        private static byte[] vector = new byte[16];
        private ICryptoTransform encryptor, decryptor;
        private UTF8Encoding encoder;

        public CriptografiaHelper()
        {
            RijndaelManaged rm = new RijndaelManaged();
            encryptor = rm.CreateEncryptor(key, vector);
            decryptor = rm.CreateDecryptor(key, vector);
            encoder = new UTF8Encoding();
        }

        public string Criptografa(string unencrypted)
        {
            return Convert.ToBase64String(Criptografa(encoder.GetBytes(unencrypted)));
        }

        public string Descriptografa(string encrypted)
        {
            return encoder.GetString(Descriptografa(Convert.FromBase64String(encrypted)));
        }

        public byte[] Criptografa(byte[] buffer)
        {
            return Transform(buffer, encryptor);
        }

        public byte[] Descriptografa(byte[] buffer)
        {
            return Transform(buffer, decryptor);
        }

        protected byte[] Transform(byte[] buffer, ICryptoTransform transform)
        {
            MemoryStream stream = new MemoryStream();
            // Disposing the CryptoStream flushes the final padded block into the MemoryStream, so
            // ToArray must run after this block; a closed MemoryStream still returns its bytes.
            using (CryptoStream cs = new CryptoStream(stream, transform, CryptoStreamMode.Write))
            {
                cs.Write(buffer, 0, buffer.Length);
            }
            return stream.ToArray();
        }
    }
}
