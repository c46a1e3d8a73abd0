// Stand-in for the Unity engine: MonoBehaviour, the base of the game's scripts. The runtime calls
// their Awake, OnEnable, Start, Update, LateUpdate and OnDestroy by name.
using System.Collections;

namespace UnityEngine
{
    public class MonoBehaviour : Behaviour
    {
        public Coroutine StartCoroutine(IEnumerator routine) => Coroutines.Start(this, routine);
        public void StopAllCoroutines() => Coroutines.StopAll(this);
    }
}
