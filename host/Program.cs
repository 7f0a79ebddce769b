// The start: boots the game at its first scene and runs typed commands from standard input, one a line,
// printing the screen after each. See README.md for the commands.
using System;
using UnityEngine;

public static class Program
{
    public static void Main()
    {
        Game.Boot();
        Game.Frames(1);
        Console.Write(Game.Screen());
        string line;
        while (!EngineHost.quitRequested && (line = Console.ReadLine()) != null)
        {
            string error;
            try { error = Game.Run(line); }
            catch (FormatException) { error = "can't read: " + line; }
            if (error != null) Console.WriteLine(error);
            Console.Write(Game.Screen());
        }
        if (EngineHost.quitRequested) Console.WriteLine("Application.Quit: the game has ended.");
    }
}
