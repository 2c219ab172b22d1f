// Stand-in for the maker's logging library: one console line per message.
using System;

namespace Braroro.Elvovia.TC.Libs.Abstractions.Logging
{
    public static class Logger
    {
        public static void Debug(string message) => Write("DEBUG", message);

        public static void Info(string message) => Write("INFO", message);

        public static void Warn(string message) => Write("WARN", message);

        public static void Error(string message, Exception exception = null) =>
            Write("ERROR", exception == null ? message : $"{message} ({exception.GetType().Name})");

        private static void Write(string level, string message) =>
            Console.WriteLine($"{DateTime.UtcNow:yyyy-MM-dd HH:mm:ss.fff} {level} {message}");
    }
}
