// The start: builds the main scene (or, with "audio-demo", the audio input demo scene) and runs
// the frame loop with the console, as the player would.
using UnityEngine;

namespace Player
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            RackConsole console = new RackConsole();
            if (args.Length > 0 && args[0] == "audio-demo")
            {
                AudioDemoScene.Build();
            }
            else
            {
                MainScene.Build();
            }
            console.Run();
            Engine.Reset();
            return 0;
        }
    }
}
