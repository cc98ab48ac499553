using System;
using System.IO;

namespace Host
{
    /// <summary>
    /// The start: dotnet run --project host [-- --data DIR] [--screen WxH] [--log], then one command
    /// a line on standard input (frames N, click NAME, tap X Y, drag X1 Y1 X2 Y2 [S], pinch F, back,
    /// key K, photo FILE, state).
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            string tData = Path.Combine(Environment.CurrentDirectory, "data");
            int tWidth = 1080, tHeight = 1920;
            bool tLog = false;
            for (int i = 0; i < args.Length; i++)
            {
                switch (args[i])
                {
                    case "--data": tData = args[++i]; break;
                    case "--screen":
                        string[] tSize = args[++i].Split('x');
                        tWidth = int.Parse(tSize[0]);
                        tHeight = int.Parse(tSize[1]);
                        break;
                    case "--log": tLog = true; break;
                    default: Console.Error.WriteLine("unknown option " + args[i]); return 2;
                }
            }
            GameHost tHost = new GameHost(tData, tWidth, tHeight, tLog);
            Console.Write(tHost.Run("state"));
            string tLine;
            while ((tLine = Console.ReadLine()) != null)
            {
                Console.Write(tHost.Run(tLine));
            }
            return 0;
        }
    }
}
