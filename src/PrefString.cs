/*
 * Every read and write goes straight to PlayerPrefs under Key, with nothing cached, and subclasses
 * may override Key. Secure values pass through AesUtils on both paths. A stored value that fails
 * to decode reads back as null, just like an unset pref.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using qualenia;
using UnityEngine;

/// <summary>
/// A string kept in PlayerPrefs under Key. A secure value is stored AES-encrypted with a key
/// derived from the pref's name. Setting null deletes the pref.
/// </summary>
public class PrefString
{
    protected readonly string key;
    private readonly bool _secure;

    public PrefString(string key, bool secure = false)
    {
        this.key = key;
        _secure = secure;
    }

    public virtual string Key => key;

    public bool HasKey => PlayerPrefs.HasKey(Key);

    public string StringValue
    {
        get
        {
            if (!HasKey)
            {
                return null;
            }
            var stored = PlayerPrefs.GetString(Key);
            if (!_secure)
            {
                return stored;
            }
            return AesUtils.DecodeAes128String(stored, SecureKey()).Match(text => text, ex => null);
        }
        set
        {
            if (value == null)
            {
                Delete();
                return;
            }
            // Stored as the encoded value's string form, which the getter later hands to
            // DecodeAes128String.
            PlayerPrefs.SetString(Key, _secure ? AesUtils.EncodeAesString(SecureKey(), value).ToString() : value);
        }
    }

    public void Delete()
    {
        PlayerPrefs.DeleteKey(Key);
    }

    private Aes128Key SecureKey()
    {
        using (var md5 = MD5.Create())
        {
            // The 16 bytes of the MD5 hash of Key become four ints, so the same Key always yields
            // the same AES key.
            var hash = md5.ComputeHash(Encoding.UTF8.GetBytes(Key));
            return new Aes128Key(BitConverter.ToInt32(hash, 0), BitConverter.ToInt32(hash, 4),
                BitConverter.ToInt32(hash, 8), BitConverter.ToInt32(hash, 12));
        }
    }
}
