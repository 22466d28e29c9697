// The start: builds the main scene and runs the frame loop with the console, as the player would.
using UnityEngine;

namespace Player
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            RackConsole console = new RackConsole();
            MainScene.Build();
            console.Run();
            Engine.Reset();
            return 0;
        }
    }
}
