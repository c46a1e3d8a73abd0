// Stand-in for the Unity engine: coroutines. StartCoroutine runs a routine to its first yield at
// once; then `yield return null` resumes it next frame, WaitForSeconds after that time, and a
// yielded Coroutine when that one has finished. A routine stops with its object.
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal IEnumerator routine;
        internal bool finished;
        internal float resumeAt;
        internal Coroutine waitingFor;
    }

    internal static class Coroutines
    {
        private static readonly List<Coroutine> running = new List<Coroutine>();

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine)
        {
            var coroutine = new Coroutine { owner = owner, routine = routine };
            running.Add(coroutine);
            Step(coroutine);
            return coroutine;
        }

        internal static void StopAll(MonoBehaviour owner)
        {
            foreach (Coroutine c in running.Where(c => owner == null || ReferenceEquals(c.owner, owner)).ToList()) Finish(c);
        }

        private static void Finish(Coroutine c)
        {
            c.finished = true;
            running.Remove(c);
        }

        private static void Step(Coroutine c)
        {
            bool more = false;
            Runtime.Guard(() => more = c.routine.MoveNext());
            if (!more)
            {
                Finish(c);
                return;
            }
            // Any other yielded value, a nested IEnumerator included, resumes next frame here,
            // whereas Unity runs a yielded IEnumerator as a nested coroutine and waits for it to
            // finish.
            c.waitingFor = c.routine.Current as Coroutine;
            c.resumeAt = c.routine.Current is WaitForSeconds wait ? Time.time + wait.seconds : 0f;
        }

        internal static void Advance()
        {
            foreach (Coroutine c in running.ToList())
            {
                if (c.finished) continue;
                if (c.owner == null || !c.owner.gameObject.activeInHierarchy)
                {
                    Finish(c);
                    continue;
                }
                if ((c.waitingFor != null && !c.waitingFor.finished) || Time.time + 1e-4f < c.resumeAt) continue;
                Step(c);
            }
        }
    }
}
