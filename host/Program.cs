/*
 * The start: does the engine's part and no more. It builds the game's assets and scenes, loads the
 * main-menu scene, then reads commands from standard input, one a line (see HostConsole), and
 * prints the screen after each. End of input or the game's quit ends it.
 */
using System;
using UnityEngine;

static class Program
{
    public static int Main()
    {
        GameAssets.Start();
        HostConsole.Frames(HostConsole.FramesAfterCommand);
        int errors = Print(0);

        string line;
        while (!Application.isQuitRequested && (line = Console.ReadLine()) != null)
        {
            Console.WriteLine("> " + line.Trim());
            string refused = HostConsole.Execute(line);
            if (refused != null)
            {
                Console.WriteLine(refused);
                continue;
            }
            errors = Print(errors);
        }
        return 0;
    }

    // Prints the screen, noting the game errors logged since the last one; returns the count.
    static int Print(int errorsBefore)
    {
        if (EngineLoop.Errors.Count > errorsBefore)
        {
            Console.WriteLine("! " + (EngineLoop.Errors.Count - errorsBefore) + " error(s) logged, see standard error");
        }
        Console.WriteLine(Application.isQuitRequested ? "(the game quit)" : HostConsole.Screen());
        return EngineLoop.Errors.Count;
    }
}
