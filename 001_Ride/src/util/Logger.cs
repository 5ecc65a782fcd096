/*
 * Writes messages to the console, with Error, Net and Ws each in its own color.
 */
using System;

namespace Ride.util {
    public static class Logger {
        public static void Log(Object msg) {
            Console.WriteLine(msg);
        }

        public static void Error(Object msg) {
            // After writing, the color is set back to Gray rather than to whatever it was before.
            Console.ForegroundColor = ConsoleColor.Red;
            Console.WriteLine(msg);
            Console.ForegroundColor = ConsoleColor.Gray;
        }

        public static void Net(Object msg) {
            Console.ForegroundColor = ConsoleColor.DarkGreen;
            Console.WriteLine(msg);
            Console.ForegroundColor = ConsoleColor.Gray;
        }

        public static void Ws(string msg) {
            Console.ForegroundColor = ConsoleColor.DarkYellow;
            Console.WriteLine(msg);
            Console.ForegroundColor = ConsoleColor.Gray;
        }
    }
}
