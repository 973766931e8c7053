using System;
using System.Collections.Generic;
using System.IO;
using com.belvaro;
using com.belvaro.epic;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// Console commands on a bare lobby. Each test gets its own data folder and captures the log.
    /// </summary>
    public class MenuTests : IDisposable
    {
        private readonly string _dataPath = Path.Combine(Path.GetTempPath(), "menutests-" + Guid.NewGuid().ToString("N"));
        private readonly List<string> _log = new List<string>();

        public MenuTests()
        {
            // Resetting the loop keeps objects from other tests out of this one, and again after
            // it.
            EngineLoop.Reset();
            // A fresh temporary folder per test, which Dispose deletes with its contents.
            Application.persistentDataPath = _dataPath;
            QualeniaLogger.LogEntryAdded += OnLogEntry;
        }

        public void Dispose()
        {
            QualeniaLogger.LogEntryAdded -= OnLogEntry;
            EngineLoop.Reset();
            if (Directory.Exists(_dataPath))
            {
                Directory.Delete(_dataPath, true);
            }
        }

        private void OnLogEntry(string message, string stack, LogType type)
        {
            _log.Add(message);
        }

        [Fact]
        public void ConsoleSetsTheFrameRateAndRefusesAWordForANumber()
        {
            var console = LobbyWithConsole();
            Application.targetFrameRate = 30;

            console.Submit("SetFrameRate 45");

            Assert.Equal(45, Application.targetFrameRate);
            Assert.Equal(45, PlayerPrefs.GetInt("Settings.FrameRate"));

            // A word in place of a number leaves both the rate and the saved setting at 45 and
            // only logs.
            console.Submit("SetFrameRate abc");

            Assert.Equal(45, Application.targetFrameRate);
            Assert.Equal(45, PlayerPrefs.GetInt("Settings.FrameRate"));
            Assert.Contains("cannot parse 'abc' to int", _log);
        }

        [Fact]
        public void ConsoleDebugSwitcherWithoutArgumentOnlyExplains()
        {
            var console = LobbyWithConsole();
            PlayerPrefs.SetString("DebugInfo", "on");

            // Without an argument the setting stays as it was and only the usage is logged.
            console.Submit("DebugSwitcher");

            Assert.Equal("on", PlayerPrefs.GetString("DebugInfo"));
            Assert.Contains("Correct command for debug switching is [debug on] or [debug off]", _log);
        }

        /// <summary>
        /// The lobby's start point with its console input, and the console a developer account gets.
        /// </summary>
        private static qualenia.cardsystem.Console LobbyWithConsole()
        {
            // The console is created after a lobby start point with a console input exists.
            var lobby = new GameObject("LobbyStartPoint");
            lobby.AddComponent<LobbyStartPoint>();
            lobby.AddComponent<ConsoleInput>();
            return new GameObject("Console").AddComponent<qualenia.cardsystem.Console>();
        }
    }
}
