// The start: does the engine player's part and no more. It points the engine at the Resources
// folder and the player's data folder, registers the scenes, starts the device's push channel,
// loads the first scene (the lobby), runs the player loop and hands each typed line to Commands.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Threading;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Host
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            Resources.RootPath = Path.Combine(AppContext.BaseDirectory, "Resources");
            Application.persistentDataPath = Environment.GetEnvironmentVariable("GAME_DATA_DIR")
                ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "cardgame");
            Log.Start(Path.Combine(Application.persistentDataPath, "player.log"));

            SceneCatalog.RegisterAll();
            PushDevice.Start();
            SceneManager.LoadScene(SceneCatalog.FirstScene);

            var lines = new BlockingCollection<string>();
            new Thread(() =>
            {
                string line;
                while ((line = Console.In.ReadLine()) != null)
                {
                    lines.Add(line);
                }
                lines.CompleteAdding();
            }) { IsBackground = true }.Start();

            Settle();
            ScreenPrinter.PrintIfChanged();
            while (!EngineLoop.QuitRequested)
            {
                if (lines.TryTake(out var line))
                {
                    if (!Commands.Run(line))
                    {
                        break;
                    }
                    Settle();
                    ScreenPrinter.PrintIfChanged();
                }
                else if (lines.IsCompleted)
                {
                    break;
                }
                else
                {
                    EngineLoop.Tick();
                    ScreenPrinter.PrintIfChanged();
                    Thread.Sleep((int)(EngineLoop.FrameDelta * 1000));
                }
            }
            EngineLoop.SendApplicationQuit();
            PlayerPrefs.Save();
            return 0;
        }

        /// <summary>
        /// Runs frames until what the screens show has stayed the same for a second of game time
        /// and a moment of real time, and no server call or page load is waited for (at most a minute of
        /// game time), so the next line meets a settled screen, as a player would.
        /// </summary>
        public static void Settle()
        {
            var stableFrames = 0;
            var stableSince = DateTime.UtcNow;
            var last = ScreenPrinter.Snapshot();
            for (var frame = 0; frame < 3600 && (stableFrames < 60 || DateTime.UtcNow - stableSince < TimeSpan.FromSeconds(0.3) || Waiting()) && !EngineLoop.QuitRequested; frame++)
            {
                EngineLoop.Tick();
                var now = ScreenPrinter.Snapshot();
                if (now != last)
                {
                    stableFrames = 0;
                    stableSince = DateTime.UtcNow;
                }
                stableFrames++;
                last = now;
                Thread.Sleep(1);
            }
        }

        /// <summary>
        /// A server call's wait popup or a page still loading shows.
        /// </summary>
        private static bool Waiting()
        {
            return UnityEngine.Object.FindObjectsOfType<WwwCallPopupV2>().Length > 0
                   || UnityEngine.Object.FindObjectsOfType<qualenia.uxml.UxmlBrowser>().Any(b => b._loadIndicator != null && b._loadIndicator.activeSelf);
        }
    }
}
