// `dotnet run --project run` starts the game; `-- tilesetup` starts the tile setup tool instead.
// Commands are read from standard input (see Host.Run); the game ends at end of input or on quit.
using System;
using UnityEngine;

public static class Run
{
    public static void Main(string[] args)
    {
        if (args.Length > 0 && args[0] == "tilesetup")
            Scene.BuildTileSetup();
        else
            Scene.Build();
        Host.Run(Console.In, Console.Out);
    }
}
