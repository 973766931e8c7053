// Stand-in for the Anti-Cheat Toolkit (ACTk), written from the project's calls: obscured values are
// plain values, and ObscuredPrefs is PlayerPrefs.
using System;
using UnityEngine;

namespace CodeStage.AntiCheat.ObscuredTypes
{
    public struct ObscuredBool : IEquatable<ObscuredBool>
    {
        readonly bool value;

        ObscuredBool(bool value)
        {
            this.value = value;
        }

        public static implicit operator ObscuredBool(bool value) => new ObscuredBool(value);

        public static implicit operator bool(ObscuredBool value) => value.value;

        public bool Equals(ObscuredBool other) => value == other.value;

        public override bool Equals(object obj) => obj is ObscuredBool b && Equals(b);

        public override int GetHashCode() => value.GetHashCode();

        public override string ToString() => value.ToString();
    }

    public static class ObscuredPrefs
    {
        public static void SetBool(string key, bool value) => PlayerPrefs.SetInt(key, value ? 1 : 0);

        public static void Save() => PlayerPrefs.Save();
    }
}
