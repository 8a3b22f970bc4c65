using System;
using UnityEngine;

/// <summary>
/// The start: registers the scenes, loads scene 0 (or the build index given as the argument) and
/// runs the commands read from standard input, one a line, until the input ends, "quit", or the
/// app quits.
/// </summary>
public static class ExampleProgram
{
    public static int Main(string[] args)
    {
        int scene = 0;
        if (args.Length > 0 && !int.TryParse(args[0], out scene))
        {
            Console.Error.WriteLine("usage: Example [scene build index]");
            return 2;
        }
        Scenes.Register();
        Engine.LoadScene(scene);
        new Host(Console.Out).Run(Console.In);
        return 0;
    }
}
