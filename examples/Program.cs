/*
 * The first argument picks an example, and its return value becomes the process exit code; with no
 * argument or an unknown one, usage is printed and 1 is returned. sql reads a second argument, and
 * spawn and update read a second and a third.
 */
using System;

namespace Examples
{
    /// <summary>
    /// One short example per library, chosen by the first argument.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// The WPF window and dispatcher used by icon and mvvm need a single-threaded apartment
        /// thread.
        /// </summary>
        [STAThread]
        public static int Main(string[] args)
        {
            switch (args.Length > 0 ? args[0] : "")
            {
                case "icon":
                    return IconExample.Run();
                case "settings":
                    return SettingsExample.Run();
                case "sql":
                    return SqlSettingsExample.Run(args[1]);
                case "spawn":
                    return UpdaterExamples.Spawn(args[1], args[2]);
                case "update":
                    return UpdaterExamples.Update(args[1], args[2]);
                case "devices":
                    return DevicesExample.Run();
                case "mvvm":
                    return MvvmExample.Run();
                default:
                    Console.WriteLine("usage: mono Examples.exe icon|settings|sql|spawn|update|devices|mvvm [...]");
                    return 1;
            }
        }
    }
}
