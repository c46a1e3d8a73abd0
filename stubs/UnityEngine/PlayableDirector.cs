// Stand-in for the Unity engine: PlayableDirector, playing a TimelineAsset and sending its signals to the
// INotificationReceiver scripts on its own GameObject.
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Timeline;

namespace UnityEngine.Playables
{
    public class PlayableDirector : Behaviour
    {
        private bool playing;
        private List<SignalEmitter> sent = new List<SignalEmitter>();

        public PlayableAsset playableAsset { get; set; }
        public double time { get; private set; }

        public void Play()
        {
            time = 0;
            sent.Clear();
            playing = true;
        }

        // Play starts at 0, so only a marker before 0 is behind the director at Play: sent if retroactive.
        internal override void OnEngineTick()
        {
            if (!playing) return;
            time += Time.deltaTime;
            if (!(playableAsset is TimelineAsset timeline)) return;
            var due = timeline.tracks.SelectMany(t => t.markers)
                .Where(m => m.time <= time && (m.time >= 0 || m.retroactive) && !sent.Contains(m))
                .OrderBy(m => m.time).ToList();
            foreach (SignalEmitter marker in due)
            {
                sent.Add(marker);
                foreach (MonoBehaviour script in gameObject.GetComponents<MonoBehaviour>())
                {
                    if (script.enabled && script is INotificationReceiver receiver)
                    {
                        Runtime.Guard(() => receiver.OnNotify(new Playable(), marker, null));
                    }
                }
            }
        }
    }
}
