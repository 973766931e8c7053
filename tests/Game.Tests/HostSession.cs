using System;
using System.IO;
using System.Reflection;
using Host;
using qualenia.cardsystem;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// A fresh start of the program for each test: the host's scenes over a new data folder, the
    /// device's push channel, the lobby loaded, the client pointed at the server stand-in; lines
    /// are typed as a player types them.
    /// </summary>
    public abstract class HostSession : IClassFixture<ServerFixture>, IDisposable
    {
        private readonly string _dataPath = Path.Combine(Path.GetTempPath(), "host-" + Guid.NewGuid().ToString("N"));

        protected HostSession(ServerFixture server)
        {
            EngineLoop.Reset();
            Directory.CreateDirectory(_dataPath);
            Application.persistentDataPath = _dataPath;
            PlayerPrefs.DeleteAll();
            Resources.RootPath = Path.Combine(AppContext.BaseDirectory, "Resources");
            Resources.RegisterAsset("ServerUrl", new TextAsset(server.BaseUrl));
            foreach (var name in new[] { "GlobalInitialized", "TransitionLock" })
            {
                typeof(Nav2Manager).GetField(name, BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
            }
            PlayOnlineManager.LoadGameId = -1;
            SceneCatalog.RegisterAll();
            PushDevice.Start();
            SceneManager.LoadScene(SceneCatalog.FirstScene);
            Program.Settle();
        }

        public void Dispose()
        {
            EngineLoop.Reset();
            Directory.Delete(_dataPath, true);
        }

        protected static string Screen => ScreenPrinter.Snapshot();

        protected static string Run(params string[] lines)
        {
            foreach (var line in lines)
            {
                Commands.Run(line);
                Program.Settle();
            }
            return Screen;
        }
    }
}
