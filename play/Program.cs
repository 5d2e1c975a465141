// The host program: does the engine's part for the game's scripts. It starts scene 0, then reads
// commands on standard input, one a line (see Host/Commands.cs), and prints the game's log.
using System;
using Play;

public static class Program
{
    public static int Main(string[] args)
    {
        Host.Start();
        string line;
        while ((line = Console.ReadLine()) != null)
            if (!Commands.Run(line)) break;
        Host.Quit();
        return 0;
    }
}
