// The host: starts the product in the engine stand-in, runs the frame loop and takes a person's input on stdin.
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Threading;
using StandIn;

namespace Host
{
    public static class Program
    {
        public const float FRAME = 1f / 30f;

        public static int Main(string[] args)
        {
            BlockingCollection<string> lines = new BlockingCollection<string>();
            Thread reader = new Thread(() =>
            {
                string line;
                while ((line = Console.In.ReadLine()) != null)
                {
                    lines.Add(line);
                }
                lines.CompleteAdding();
            });
            reader.IsBackground = true;
            reader.Start();

            Engine.SceneBuilder = Scenes.Build;
            Scenes.BuildPreloader();
            while (!Engine.QuitRequested)
            {
                if (lines.TryTake(out string line))
                {
                    if (!Commands.Run(line))
                    {
                        break;
                    }
                    Run(0.5f);
                }
                else if (lines.IsCompleted)
                {
                    break;
                }
                else
                {
                    Run(FRAME);
                }
            }
            // the player's window closes: the product hears OnApplicationQuit as on any quit
            UnityEngine.Application.Quit();
            return 0;
        }

        // Runs frames in real time for the given seconds.
        public static void Run(float seconds)
        {
            Stopwatch clock = Stopwatch.StartNew();
            float last = 0f;
            do
            {
                Thread.Sleep(10);
                float now = (float)clock.Elapsed.TotalSeconds;
                Engine.Tick(Math.Min(now - last, 0.1f));
                last = now;
            }
            while (last < seconds && !Engine.QuitRequested);
        }
    }
}
