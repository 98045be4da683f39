using System;
using System.IO;

namespace Play
{
    /// <summary>
    /// `dotnet run --project play [file]`: starts the game, then runs one command a line from the
    /// file or standard input and prints what each one shows.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            Console.Write(Host.Start());
            TextReader input = args.Length > 0 ? new StreamReader(args[0]) : Console.In;
            string line;
            while ((line = input.ReadLine()) != null) {
                line = line.Trim();
                if (line.Length == 0 || line.StartsWith("#")) continue;
                if (line == "quit" || line == "exit") break;
                Console.WriteLine("> " + line);
                Console.Write(Host.Execute(line));
            }
            Host.Quit();
            return 0;
        }
    }
}
