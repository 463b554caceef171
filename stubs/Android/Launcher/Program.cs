// Part of the Android stand-in: starts the app as Android does and is its screen. Reads one
// command a line from standard input (type NAME TEXT, tap TEXT-or-NAME, back, wait SECONDS, quit)
// and prints the screen after each.
using System;

namespace AndroidLauncher
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            Console.OutputEncoding = System.Text.Encoding.UTF8;
            // What the app itself writes goes to the log (standard error), as on Android.
            var screen = Console.Out;
            Console.SetOut(Console.Error);
            Phone.Start();
            screen.Write(Phone.Screen());
            string line;
            while (!Phone.Closed && (line = Console.ReadLine()) != null)
            {
                line = line.Trim();
                if (line.Length == 0 || line.StartsWith("#"))
                    continue;
                screen.WriteLine("> " + line);
                if (line == "quit")
                    break;
                screen.Write(Phone.Do(line));
                screen.Flush();
            }
            return 0;
        }
    }
}
