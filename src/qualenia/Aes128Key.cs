using System;

namespace qualenia
{
    /// <summary>
    /// A 128-bit AES key given as four 32-bit words. Salt derives the key of one game or draft
    /// from a shared key.
    /// </summary>
    [Serializable]
    public class Aes128Key
    {
        private readonly int[] _words;

        public Aes128Key(int k0, int k1, int k2, int k3)
        {
            _words = new[] { k0, k1, k2, k3 };
        }

        public Aes128Key Salt(int salt)
        {
            return new Aes128Key(_words[0] ^ salt, _words[1] + salt, _words[2] ^ (salt * 31), _words[3] - salt);
        }

        public byte[] GetBytes()
        {
            var bytes = new byte[16];
            for (int i = 0; i < 4; i++)
            {
                BitConverter.GetBytes(_words[i]).CopyTo(bytes, i * 4);
            }
            return bytes;
        }
    }
}
