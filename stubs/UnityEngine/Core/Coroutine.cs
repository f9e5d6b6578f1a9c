// Stand-in for UnityEngine.Coroutine and the yield instructions: a started coroutine with the
// stack of its nested routines and what it waits for.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float Seconds;
        public WaitForSeconds(float seconds) { Seconds = seconds; }
    }

    public class WaitForSecondsRealtime : YieldInstruction
    {
        internal readonly float Seconds;
        public WaitForSecondsRealtime(float time) { Seconds = time; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }
    public sealed class WaitForFixedUpdate : YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal enum Wait { Frame, Seconds, Realtime, FixedUpdate, EndOfFrame, Routine }

        internal readonly MonoBehaviour Owner;
        readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal bool Done;
        internal Wait WaitKind;
        internal int ResumeFrame;
        internal float ResumeTime;
        internal Coroutine Inner;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            Owner = owner;
            stack.Push(routine);
        }

        internal void Step()
        {
            while (stack.Count > 0)
            {
                if (!Owner || !Owner.gameObject.activeInHierarchy) { Done = true; return; }
                var top = stack.Peek();
                if (!top.MoveNext())
                {
                    stack.Pop();
                    continue;
                }
                object current = top.Current;
                if (current is IEnumerator nested)
                {
                    stack.Push(nested);
                    continue;
                }
                if (current is Coroutine inner)
                {
                    if (inner.Done) continue;
                    WaitKind = Wait.Routine;
                    Inner = inner;
                }
                else if (current is WaitForSeconds seconds)
                {
                    WaitKind = Wait.Seconds;
                    ResumeTime = Time.time + seconds.Seconds;
                }
                else if (current is WaitForSecondsRealtime realtime)
                {
                    WaitKind = Wait.Realtime;
                    ResumeTime = Time.unscaledTime + realtime.Seconds;
                }
                else if (current is WaitForFixedUpdate) WaitKind = Wait.FixedUpdate;
                else if (current is WaitForEndOfFrame) WaitKind = Wait.EndOfFrame;
                else
                {
                    WaitKind = Wait.Frame;
                    ResumeFrame = Time.frameCount + 1;
                }
                return;
            }
            Done = true;
        }
    }
}
