// Starts the game (or, with --example, the networking framework's example scene) and runs the
// frame loop at real time, carrying out the typed lines read from standard input between frames.
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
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
            Scene.Load(example, steam);

            var lines = new BlockingCollection<string>();
            new Thread(() =>
            {
                string line;
                while ((line = Console.In.ReadLine()) != null) lines.Add(line);
                lines.CompleteAdding();
            }) { IsBackground = true }.Start();

            var clock = Stopwatch.StartNew();
            long frames = 0, waitUntil = 0;
            while (!Application.QuitRequested)
            {
                string line;
                while (frames >= waitUntil && lines.TryTake(out line))
                {
                    var parts = line.Trim().Split(' ');
                    if (parts[0] == "wait")
                        waitUntil = frames + (parts.Length > 1 ? int.Parse(parts[1]) : 1);
                    else if (!Commands.Execute(line, Console.Out))
                        return 0;
                }
                if (frames >= waitUntil && lines.IsCompleted) return 0;
                EngineLoop.Frame();
                frames++;
                long ahead = (long)(frames * EngineLoop.FrameTime * 1000) - clock.ElapsedMilliseconds;
                if (ahead > 0) Thread.Sleep((int)ahead);
            }
            return 0;
        }
    }
}
