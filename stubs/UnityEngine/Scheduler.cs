// Stand-in for the Unity engine: Invoke and InvokeRepeating, run by the frame loop.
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

        static readonly List<Invocation> invocations = new List<Invocation>();
        static long counter;

        internal static void Clear()
        {
            invocations.Clear();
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
    }
}
