// Stand-in for the updater program that HexagonUpdaterExtensions.SpawnUpdater starts: it records
// the settings file it was handed, with that file's text, in HexagonUpdater.record in its base folder
// (the working folder when it runs as the native bundle made off Windows),
// then stays running for a few seconds as an updater would.
using System;
using System.IO;
using System.Threading;

namespace HexagonUpdater
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length != 1 || !File.Exists(args[0]))
            {
                Console.Error.WriteLine("usage: HexagonUpdater <settings file>");
                return 1;
            }

            var record = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "HexagonUpdater.record");
            File.WriteAllText(record, args[0] + Environment.NewLine + File.ReadAllText(args[0]));
            Console.WriteLine("HexagonUpdater started with " + args[0]);
            Thread.Sleep(TimeSpan.FromSeconds(5));
            return 0;
        }
    }
}
