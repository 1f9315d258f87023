// The host's part of the game (what Unity's player does): register the mission scenes in build
// order, load the first, and run frames until the game calls Application.Quit(). The game reads
// its own switches from this process's command line. A host option `-frames N` caps the run.
using System;
using UnityEngine;

namespace SovereignStorm.Example
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            int frames = int.MaxValue;
            int at = Array.IndexOf(args, "-frames");
            if (at >= 0 && at + 1 < args.Length) frames = int.Parse(args[at + 1]);
            // The project's graphics settings: the Universal Render Pipeline with 4x MSAA.
            UnityEngine.Rendering.GraphicsSettings.currentRenderPipeline = new UnityEngine.Rendering.Universal.UniversalRenderPipelineAsset { msaaSampleCount = 4 };
            PlaceholderScenes.Register();
            Engine.LoadScene(0);
            int ran = Engine.RunUntilQuit(frames);
            Console.WriteLine($"Ran {ran} frames ({ran / 60f:0.0} s) in scene {UnityEngine.SceneManagement.SceneManager.GetActiveScene().name}; quit requested: {Engine.QuitRequested}; errors: {Engine.Errors.Count}");
            return 0;
        }
    }
}
