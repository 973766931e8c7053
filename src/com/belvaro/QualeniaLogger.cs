/*
 * Routes the game's log entries to the engine console and to LogEntryAdded subscribers. Every
 * entry point, whether static or on a named QualeniaLog, formats its message with Format and hands
 * it to Write. Write picks the Debug method by LogType and then raises the event. GetLog keeps one
 * QualeniaLog per name, so repeated calls share an instance.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace com.belvaro
{
    /// <summary>
    /// The game's log: each entry goes to the engine's log and to LogEntryAdded listeners (the bug
    /// reporters). Messages with arguments are composite format strings.
    /// </summary>
    public static class QualeniaLogger
    {
        /// <summary>
        /// Only GetLog touches this, and it locks the dictionary itself, so creating a log for a
        /// new name is atomic across threads.
        /// </summary>
        private static readonly Dictionary<string, QualeniaLog> Logs = new Dictionary<string, QualeniaLog>();

        /// <summary>
        /// Subscribers get the bare message, the stack trace or an empty string (never null), and
        /// the type; unlike the console line, the stack is not appended to the message.
        /// </summary>
        public static event Action<string, string, LogType> LogEntryAdded;

        public static QualeniaLog GetLog(string name)
        {
            lock (Logs)
            {
                if (!Logs.TryGetValue(name, out var log))
                {
                    log = new QualeniaLog(name);
                    Logs[name] = log;
                }
                return log;
            }
        }

        public static void Log(string message, params object[] args)
        {
            Write(LogType.Log, Format(message, args), null);
        }

        public static void LogWarning(string message, params object[] args)
        {
            Write(LogType.Warning, Format(message, args), null);
        }

        public static void LogError(string message, params object[] args)
        {
            Write(LogType.Error, Format(message, args), null);
        }

        public static void LogException(Exception exception)
        {
            Write(LogType.Exception, exception.GetType().Name + ": " + exception.Message, exception.StackTrace);
        }

        internal static string Format(string message, object[] args)
        {
            // Arguments are applied only when some are given, so a message like "{x}" with no
            // arguments passes through unchanged; with arguments, stray braces make string.Format
            // throw FormatException.
            return args == null || args.Length == 0 ? message : string.Format(message, args);
        }

        internal static void Write(LogType type, string message, string stack)
        {
            switch (type)
            {
                case LogType.Warning:
                    Debug.LogWarning(message);
                    break;
                case LogType.Log:
                    Debug.Log(message);
                    break;
                // Error, Exception and any other type reach LogError, with the stack, when
                // present, appended after a newline.
                default:
                    Debug.LogError(stack == null ? message : message + "\n" + stack);
                    break;
            }
            LogEntryAdded?.Invoke(message, stack ?? string.Empty, type);
        }
    }

    /// <summary>
    /// A named log; its entries carry the name in front.
    /// </summary>
    public class QualeniaLog
    {
        private readonly string _name;

        public QualeniaLog(string name)
        {
            _name = name;
        }

        /// <summary>
        /// Starts the session's log: the first entry of a run.
        /// </summary>
        public static void InitLogger()
        {
            // The "u" specifier writes the UTC time in universal sortable form; this goes through
            // the static logger, so it carries no name prefix.
            QualeniaLogger.Log("Log started {0:u}", DateTime.UtcNow);
        }

        public void Log(string message, params object[] args)
        {
            // Formatting runs before the prefix is added, so braces in the name are never read as
            // format items: name "Net", message "got {0}", argument 5 gives "[Net] got 5".
            QualeniaLogger.Write(LogType.Log, Prefix(QualeniaLogger.Format(message, args)), null);
        }

        public void LogWarning(string message, params object[] args)
        {
            QualeniaLogger.Write(LogType.Warning, Prefix(QualeniaLogger.Format(message, args)), null);
        }

        public void LogError(string message, params object[] args)
        {
            QualeniaLogger.Write(LogType.Error, Prefix(QualeniaLogger.Format(message, args)), null);
        }

        public void LogException(Exception exception)
        {
            QualeniaLogger.Write(LogType.Exception, Prefix(exception.GetType().Name + ": " + exception.Message), exception.StackTrace);
        }

        private string Prefix(string message)
        {
            return "[" + _name + "] " + message;
        }
    }
}
