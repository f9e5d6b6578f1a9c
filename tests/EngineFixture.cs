using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Host;
using PELDADOR.Networking2;
using UnityEngine;
using UnityEngine.Networking;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>Each test starts from an empty scene at time zero and leaves one behind, its UDP hosts closed.</summary>
    public abstract class EngineTest : IDisposable
    {
        protected EngineTest() { EngineLoop.Reset(); }

        public virtual void Dispose()
        {
            RemoveHosts();
            EngineLoop.Reset();
        }

        protected static void RemoveHosts()
        {
            foreach (var context in UnityEngine.Object.FindObjectsOfType<Context>().Where(c => c.Connector != null))
                NetworkTransport.RemoveHost(context.Connector.HostId);
        }

        /// <summary>Typed lines, as the host reads them: keys, mouse, clicks, fields and frames.</summary>
        protected static void Do(params string[] lines)
        {
            foreach (var line in lines) Commands.Execute(line, TextWriter.Null);
        }

        /// <summary>Runs frames until the condition holds, for at most so many frames and 15 s (UDP and another process take real time).</summary>
        protected static bool Run(Func<bool> until, int frames = int.MaxValue)
        {
            for (var clock = Stopwatch.StartNew(); frames-- > 0 && clock.Elapsed < TimeSpan.FromSeconds(15); Thread.Sleep(3))
            {
                if (until()) return true;
                EngineLoop.Frame();
            }
            return until();
        }
    }
}
