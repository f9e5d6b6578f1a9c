// Stand-in for UnityEngine.AsyncOperation: work the engine would do in the background. Everything
// this stand-in starts (there is nothing to load or unload) is done when it is handed out.
namespace UnityEngine
{
    public class AsyncOperation : YieldInstruction
    {
        internal AsyncOperation() { }

        public bool isDone { get { return true; } }
        public float progress { get { return 1f; } }
    }
}
