/*
 * Collects game-log lines in memory and returns them joined with line breaks. Items marked with a
 * delimiter get a "--" prefix, and ResetLog swaps in a whole list.
 */
using System.Collections.Generic;
using System.Text;
using com.belvaro;

namespace EpicServerCore
{
    public class GameLog
    {
        private const string DELIMITER_PATTERN = "--{0}";

        private List<string> _log = new List<string>();

        public GameLog()
        {
        }

        public string GetLog()
        {
            var logStr = new StringBuilder();
            foreach (var item in _log)
            {
                logStr.AppendLine(item);
            }

            return logStr.ToString();
        }

        public void LogItem(string item, bool delimiter = false)
        {
            QualeniaLogger.Log("[LogItem] " + item);
            // Null or empty items still reach QualeniaLogger but are not stored.
            if (string.IsNullOrEmpty(item))
            {
                return;
            }
            if (delimiter)
            {
                // E.g. "Game started" is stored as "--Game started".
                item = string.Format(DELIMITER_PATTERN, item);
            }
            _log.Add(item);
        }

        public void ResetLog(List<string> lines)
        {
            QualeniaLogger.LogWarning("[ResetLog] with " + lines.Count + " lines");
            // The caller's list itself becomes the storage, so later LogItem calls append to it.
            _log = lines;
        }
    }
}
