using System;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>Each test starts from an empty scene at time zero and leaves one behind.</summary>
    public abstract class EngineTest : IDisposable
    {
        protected EngineTest() { EngineLoop.Reset(); }
        public virtual void Dispose() { EngineLoop.Reset(); }
    }
}
