// Starts the game (or, with --example, the networking framework's example scene; with --scene
// NAME..., a test or demo scene of those scripts) and runs the frame loop at real time, carrying
// out the typed lines read from standard input between frames.
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using UnityEngine;

namespace Host
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            bool example = Array.IndexOf(args, "--example") >= 0;
            bool steam = Array.IndexOf(args, "--steam") >= 0;
            int scene = Array.IndexOf(args, "--scene");
            Scene.Load(example, steam, scene < 0 ? new string[0] : args.Skip(scene + 1).TakeWhile(a => !a.StartsWith("--")).ToArray());

            var lines = new BlockingCollection<string>();
            new Thread(() =>
            {
                string line;
                while ((line = Console.In.ReadLine()) != null) lines.Add(line);
                lines.CompleteAdding();
            }) { IsBackground = true }.Start();

            var clock = Stopwatch.StartNew();
            long frames = 0;
            // Every frame, also those of a typed wait, passes at real time.
            Commands.Frame = () =>
            {
                EngineLoop.Frame();
                long ahead = (long)(++frames * EngineLoop.FrameTime * 1000) - clock.ElapsedMilliseconds;
                if (ahead > 0) Thread.Sleep((int)ahead);
            };
            while (!Application.QuitRequested)
            {
                // Typed lines run after a frame, once the scene's objects have started.
                Commands.Frame();
                string line;
                while (lines.TryTake(out line))
                    if (!Commands.Execute(line, Console.Out)) return 0;
                if (lines.IsCompleted) return 0;
            }
            return 0;
        }
    }
}
