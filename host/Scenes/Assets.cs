using qualenia.cardsystem;
using UnityEngine;
using UnityEngine.Audio;

namespace Host
{
    /// <summary>
    /// The assets that scenes share: the screen stack, the server-call settings, one call asset
    /// per server path, and the audio mixer that the music and sounds play through.
    /// </summary>
    public static class Assets
    {
        public static readonly AudioMixer Mixer = new AudioMixer();

        private static Nav2Manager _nav;
        private static WwwEpicSettings _settings;

        public static Nav2Manager Nav
        {
            get
            {
                if (_nav == null)
                {
                    _nav = ScriptableObject.CreateInstance<Nav2Manager>();
                    _nav.Globals = new GameObject[0];
                }
                return _nav;
            }
        }

        /// <summary>
        /// The game server's websocket address, beside its HTTP address.
        /// </summary>
        public static string WebsocketUrl => Settings.GetServerUrl().Replace("http", "ws") + "ws";

        public static WwwEpicSettings Settings => _settings != null ? _settings : (_settings = ScriptableObject.CreateInstance<WwwEpicSettings>());

        /// <summary>
        /// A server call to a path of the game server (see stubs/Server/Routes.cs).
        /// </summary>
        public static WwwCall Call(string path)
        {
            var call = ScriptableObject.CreateInstance<WwwCall>();
            call.url = path;
            call.settings = Settings;
            return call;
        }
    }
}
