// Stand-in for the Unity engine: UnityEvent and UnityAction, with runtime listeners only (nothing persistent).
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    public class UnityEvent
    {
        private List<UnityAction> calls = new List<UnityAction>();

        public void AddListener(UnityAction call) => calls.Add(call);
        public void RemoveAllListeners() => calls.Clear();
        public int GetPersistentEventCount() => 0;

        // A listener's exception is logged and the other listeners still run.
        public void Invoke()
        {
            foreach (UnityAction call in calls.ToArray()) Runtime.Guard(() => call());
        }
    }

    public class UnityEvent<T0>
    {
        private List<UnityAction<T0>> calls = new List<UnityAction<T0>>();

        public void AddListener(UnityAction<T0> call) => calls.Add(call);

        public void Invoke(T0 arg0)
        {
            foreach (UnityAction<T0> call in calls.ToArray()) Runtime.Guard(() => call(arg0));
        }
    }
}
