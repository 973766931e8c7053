using System;

namespace qualenia
{
    /// <summary>
    /// AES-CBC output: the initialisation vector and the cipher text. As text it is the base64 of
    /// the vector followed by the cipher text.
    /// </summary>
    public class AesString
    {
        public AesString(byte[] iv, byte[] cipher)
        {
            Iv = iv;
            Cipher = cipher;
        }

        public byte[] Iv { get; }

        public byte[] Cipher { get; }

        public static AesString Parse(string text)
        {
            var bytes = Convert.FromBase64String(text);
            var iv = new byte[16];
            var cipher = new byte[bytes.Length - 16];
            Array.Copy(bytes, iv, 16);
            Array.Copy(bytes, 16, cipher, 0, cipher.Length);
            return new AesString(iv, cipher);
        }

        public override string ToString()
        {
            var bytes = new byte[Iv.Length + Cipher.Length];
            Iv.CopyTo(bytes, 0);
            Cipher.CopyTo(bytes, Iv.Length);
            return Convert.ToBase64String(bytes);
        }
    }
}
