// Opens one screen of the game as its scene would, then delivers the player's taps: see README.md.
using System;
using System.Linq;
using UnityEngine;

public static class Program
{
    public const float Seconds = 4;

    public static int Main(string[] args)
    {
        // The level screen takes N and STARS after its name, so two arguments are held back from
        // the taps: "level 5 3 Play" gives count 2, Open gets ["5","3"] and the taps start with
        // "Play".
        int count = args.FirstOrDefault() == "level" ? 2 : 0;
        MonoBehaviour screen = null;
        try
        {
            // Too few arguments, an unknown screen name or a non-number for N or STARS leaves
            // screen null and ends in the usage message.
            screen = args.Length > count ? Scene.Open(args[0], args.Skip(1).Take(count).ToArray()) : null;
        }
        catch (FormatException)
        {
        }
        if (screen == null)
        {
            Console.WriteLine("usage: dotnet run --project example -- coins|gems|life|starter|sound|level N STARS [TAP...]");
            return 2;
        }
        EngineLoop.Run(Seconds);
        Scene.Print(screen);
        foreach (string tap in args.Skip(1 + count))
        {
            Console.WriteLine("> " + tap);
            Scene.Tap(screen, tap);
            EngineLoop.Run(Seconds);
            Scene.Print(screen);
        }
        return 0;
    }
}
