/*
 * Writes a console line in a colour that marks its kind: yellow for a start, green for a finish,
 * red for an error, blue for a plain message. Each method resets the colour afterwards so later
 * output keeps the default.
 */
using System;

namespace Valmedex.Corelib.Helpers
{
    public static class ConsoleHelper
    {
        public static void ProcessStarted(string message) 
        {
            Console.ForegroundColor = ConsoleColor.Yellow;
            Console.WriteLine(message);
            Console.ResetColor();
        }
        public static void ProcessFinished(string message) 
        {
            Console.ForegroundColor = ConsoleColor.Green;
            Console.WriteLine(message);
            Console.ResetColor();
        }
        public static void ProcessError(string errorMessage) 
        {
            Console.ForegroundColor = ConsoleColor.Red;
            Console.WriteLine(errorMessage);
            Console.ResetColor();
        }
        public static void Message(string message) 
        {
            Console.ForegroundColor = ConsoleColor.Blue;
            Console.WriteLine(message);
            Console.ResetColor();
        }
    }
}
