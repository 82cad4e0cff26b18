// The host's part: boots the game with the mod, shows the character select, starts a run with the
// mod's survivor as the player, then plays commands, one a line, from standard input or from the
// file named on the command line. `help` lists them.
using System;
using System.IO;

namespace KabutoExample
{
    static class Program
    {
        static int Main(string[] args)
        {
            var session = new Session(Console.Out);
            session.Start();
            TextReader input = args.Length > 0 ? File.OpenText(args[0]) : Console.In;
            string line;
            while ((line = input.ReadLine()) != null)
            {
                if (line.Trim() == "quit") break;
                session.Run(line);
            }
            return 0;
        }
    }
}
