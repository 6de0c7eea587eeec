using System;

namespace Examples
{
    /// <summary>
    /// One short example per library, chosen by the first argument.
    /// </summary>
    public static class Program
    {
        [STAThread]
        public static int Main(string[] args)
        {
            switch (args.Length > 0 ? args[0] : "")
            {
                case "icon":
                    return IconExample.Run();
                default:
                    Console.WriteLine("usage: mono Examples.exe icon");
                    return 1;
            }
        }
    }
}
