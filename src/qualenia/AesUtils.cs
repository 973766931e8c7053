using System.Security.Cryptography;
using System.Text;
using qualenia.Functional;

namespace qualenia
{
    /// <summary>
    /// AES-128 in CBC mode with PKCS7 padding and a fresh random vector per message; text is
    /// UTF-8.
    /// </summary>
    public static class AesUtils
    {
        public static AesString EncodeAesString(Aes128Key key, string text)
        {
            using (var aes = Create(key))
            {
                aes.GenerateIV();
                var cipher = aes.EncryptCbc(Encoding.UTF8.GetBytes(text), aes.IV);
                return new AesString(aes.IV, cipher);
            }
        }

        /// <summary>
        /// The plain text, or the reason it can't be read (bad base64, wrong key, damaged data).
        /// </summary>
        public static Exceptional<string> DecodeAes128String(string data, Aes128Key key)
        {
            return Exceptional.From(() =>
            {
                var aesString = AesString.Parse(data);
                using (var aes = Create(key))
                {
                    return Encoding.UTF8.GetString(aes.DecryptCbc(aesString.Cipher, aesString.Iv));
                }
            });
        }

        private static Aes Create(Aes128Key key)
        {
            var aes = Aes.Create();
            aes.KeySize = 128;
            aes.Key = key.GetBytes();
            return aes;
        }
    }
}
