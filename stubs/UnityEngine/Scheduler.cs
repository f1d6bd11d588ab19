// Stand-in for the Unity engine: Invoke, InvokeRepeating and coroutines, run by the frame loop.
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.StandIn
{
    internal static class Scheduler
    {
        class Invocation
        {
            public MonoBehaviour target;
            public string method;
            public float due;
            public float repeat;
            public long order;
        }

        class Routine
        {
            public MonoBehaviour owner;
            public string name;
            public Coroutine handle;
            public readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
            public float waitUntil = float.NegativeInfinity;
            public Coroutine waitFor;
            public bool fixedStep;
        }

        static readonly List<Invocation> invocations = new List<Invocation>();
        static readonly List<Routine> routines = new List<Routine>();
        static long counter;

        internal static void Clear()
        {
            invocations.Clear();
            routines.Clear();
        }

        internal static void Invoke(MonoBehaviour mb, string method, float delay, float repeat)
        {
            invocations.Add(new Invocation { target = mb, method = method, due = Time.time + delay, repeat = repeat, order = counter++ });
        }

        internal static void CancelInvoke(MonoBehaviour mb, string method)
        {
            invocations.RemoveAll(i => ReferenceEquals(i.target, mb) && (method == null || i.method == method));
        }

        internal static bool IsInvoking(MonoBehaviour mb, string method)
        {
            return invocations.Any(i => ReferenceEquals(i.target, mb) && (method == null || i.method == method));
        }

        internal static void Forget(MonoBehaviour mb)
        {
            CancelInvoke(mb, null);
            StopCoroutines(mb, null, null);
        }

        internal static void RunInvokes()
        {
            float now = Time.time;
            foreach (Invocation i in invocations.Where(x => x.due <= now).OrderBy(x => x.due).ThenBy(x => x.order).ToList())
            {
                if (!invocations.Contains(i)) continue;
                if (i.target.destroyed) { invocations.Remove(i); continue; }
                if (i.repeat > 0f) i.due += i.repeat;
                else invocations.Remove(i);
                Messages.Call(i.target, i.method, null, false);
            }
        }

        internal static Coroutine StartCoroutine(MonoBehaviour mb, IEnumerator routine, string name)
        {
            Routine r = new Routine { owner = mb, name = name, handle = new Coroutine(routine) };
            r.stack.Push(routine);
            routines.Add(r);
            Step(r);
            return r.handle;
        }

        internal static void StopCoroutines(MonoBehaviour mb, string name, IEnumerator routine)
        {
            foreach (Routine r in routines.Where(x => ReferenceEquals(x.owner, mb)
                         && (name == null || x.name == name) && (routine == null || x.handle.routine == routine)).ToList())
            {
                r.handle.done = true;
                routines.Remove(r);
            }
        }

        internal static void RunCoroutines(bool fixedStep)
        {
            foreach (Routine r in routines.ToList())
            {
                if (!routines.Contains(r) || r.fixedStep != fixedStep) continue;
                if (r.waitFor != null && !r.waitFor.done) continue;
                if (Time.time < r.waitUntil) continue;
                Step(r);
            }
        }

        static void Step(Routine r)
        {
            r.waitFor = null;
            r.waitUntil = float.NegativeInfinity;
            r.fixedStep = false;
            while (r.stack.Count > 0)
            {
                IEnumerator top = r.stack.Peek();
                bool more;
                try
                {
                    more = top.MoveNext();
                }
                catch (System.Exception e)
                {
                    Engine.ReportError(e);
                    more = false;
                    r.stack.Clear();
                    break;
                }
                if (!more) { r.stack.Pop(); continue; }
                object y = top.Current;
                if (y is IEnumerator) { r.stack.Push((IEnumerator)y); continue; }
                if (y is WaitForSeconds) r.waitUntil = Time.time + ((WaitForSeconds)y).seconds;
                else if (y is Coroutine) r.waitFor = (Coroutine)y;
                else if (y is WaitForFixedUpdate) r.fixedStep = true;
                return;
            }
            r.handle.done = true;
            routines.Remove(r);
        }
    }
}
