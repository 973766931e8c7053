using System;
using System.IO;
using UnityEngine;

namespace Host
{
    /// <summary>
    /// The engine player's log: every message goes to player.log in the data folder; errors also
    /// go to standard error, as a player's console shows them.
    /// </summary>
    public static class Log
    {
        private static StreamWriter _file;

        public static void Start(string path)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            _file = new StreamWriter(path, false) { AutoFlush = true };
            Debug.WriteToConsole = false;
            Application.logMessageReceived += (text, stack, type) =>
            {
                _file.WriteLine("[" + type + "] " + text + (string.IsNullOrEmpty(stack) ? "" : "\n" + stack));
                if (type == LogType.Error || type == LogType.Exception || type == LogType.Assert)
                {
                    Console.Error.WriteLine("[" + type + "] " + text);
                }
            };
        }
    }
}
