/*
 * Issues and checks encrypted user tokens. ComputeUserToken stamps an expiry on a UserToken and
 * serializes it to JSON. It then encrypts the UTF-8 bytes with AES-CBC under the service key and a
 * fresh random 16-byte IV, returning "base64(IV):base64(ciphertext)". VerifyUserToken splits that
 * string, decrypts it with the same key, deserializes the JSON and refuses expired tokens,
 * returning null on any failure. GenerateKey produces a 32-byte key, matching the 256-bit KEYSIZE
 * that both cipher helpers set.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;

namespace TeltaFen.Services
{
    public class UserToken
    {
        public UserToken() { }

        public int Id
        {
            get;
            set;
        }

        public string UserName
        {
            get;
            set;
        }

        public string Role
        {
            get;
            set;
        }

        public string ExpiryDate
        {
            get;
            set;
        }
    }

    public class UserTokenService : IUserTokenService
    {
        public byte[] mKey;
        private const int KEYSIZE = 256;

        /// <summary>
        /// One generator is kept per service, and a new IV is drawn from it for every token.
        /// </summary>
        private RandomNumberGenerator mRandom = RandomNumberGenerator.Create();

        public UserTokenService(byte[] key)
        {
            mKey = key;
        }

        public static byte[] GenerateKey()
        {
            var key = new byte[32];
            using (var rnd = RandomNumberGenerator.Create())
                rnd.GetBytes(key);
            return key;
        }

        public string ComputeUserToken(UserToken user, int expirySeconds = 0)
        {
            // The passed user is modified. A value of 3600 sets ExpiryDate one hour past the
            // current UTC time in the "s" pattern (yyyy-MM-ddTHH:mm:ss). A value of 0 clears it,
            // so the token never expires. A negative value yields a date already past.
            if (expirySeconds != 0)
            {
                var expiryDate = DateTime.UtcNow.Add(TimeSpan.FromSeconds(expirySeconds));
                user.ExpiryDate = expiryDate.ToString("s");
            }
            else
                user.ExpiryDate = null;

            var json = JsonConvert.SerializeObject(user);
            
            var iv = new Byte[16];
            mRandom.GetBytes(iv);
            var encoding = Encoding.UTF8;

            // Base64 never contains ':', so the single colon is the only separator VerifyUserToken
            // needs to split on.
            var token = Convert.ToBase64String(iv) + ":" +
                Encrypt(encoding.GetBytes(json), mKey, iv);
            return token;
        }

        public static bool IsExpired(UserToken tok)
        {
            // With no expiry date, the token stays valid indefinitely.
            if (string.IsNullOrEmpty(tok.ExpiryDate))
                return false;

            // The stored string carries no zone; it was written from UTC, so it is compared
            // against DateTime.UtcNow.
            var now = DateTime.ParseExact(tok.ExpiryDate, "s", System.Globalization.CultureInfo.InvariantCulture);
            return DateTime.UtcNow.CompareTo(now) > 0;
        }

        public UserToken VerifyUserToken(string token)
        {
            var splitted = token.Split(':');
            if (splitted.Length != 2)
                return null;
            // Bad base64, a wrong key or IV that breaks the padding, and malformed JSON all throw
            // here and end as a null result, the same as an expired token.
            try
            {
                var iv = Convert.FromBase64String(splitted[0]);
                var cipher = Convert.FromBase64String(splitted[1]);

                var json = Decrypt(cipher, mKey, iv);
                var v = JsonConvert.DeserializeObject<UserToken>(json);
                if (IsExpired(v))
                    return null;
                return v;
            }
            catch (Exception)
            {
                return null;
            }
        }

        public static string Encrypt(byte[] plainTextBytes, byte[] keyBytes, byte[] iv)
        {
            using (AesManaged c = new AesManaged())
            {
                c.KeySize = KEYSIZE;
                c.Mode = CipherMode.CBC;
                using (var encryptor = c.CreateEncryptor(keyBytes, iv))
                {
                    using (MemoryStream memoryStream = new MemoryStream())
                    using (var cs = new CryptoStream(memoryStream, encryptor, CryptoStreamMode.Write))
                    {
                        cs.Write(plainTextBytes, 0, plainTextBytes.Length);
                        // FlushFinalBlock writes the padded last block. AesManaged pads with PKCS7
                        // by default, so 40 plaintext bytes become 48 ciphertext bytes.
                        cs.FlushFinalBlock();

                        byte[] cipherTextBytes = memoryStream.ToArray();
                        return Convert.ToBase64String(cipherTextBytes);
                    }
                }
            }
        }

        public static string Decrypt(byte[] encryptedBytes, byte[] keyBytes, byte[] iv)
        {
            using (AesManaged c = new AesManaged())
            {
                c.KeySize = KEYSIZE;
                c.Mode = CipherMode.CBC;
                using (var decryptor = c.CreateDecryptor(keyBytes, iv))
                {
                    using (MemoryStream memoryStream = new MemoryStream())
                    using (var cs = new CryptoStream(memoryStream, decryptor, CryptoStreamMode.Write))
                    {
                        cs.Write(encryptedBytes, 0, encryptedBytes.Length);
                        // Finishing the decryptor strips the padding and throws if the padding
                        // does not check out.
                        cs.FlushFinalBlock();

                        byte[] cipherTextBytes = memoryStream.ToArray();
                        return Encoding.UTF8.GetString(cipherTextBytes);
                    }
                }
            }
        }
    }
}
