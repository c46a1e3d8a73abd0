// Stand-in for the Unity engine: Timeline assets holding signal tracks and their signal markers.
using System.Collections.Generic;
using UnityEngine.Playables;

namespace UnityEngine.Timeline
{
    public class TimelineAsset : PlayableAsset
    {
        internal List<SignalTrack> tracks = new List<SignalTrack>();

        public T CreateTrack<T>() where T : SignalTrack, new()
        {
            var track = new T();
            tracks.Add(track);
            return track;
        }

        public bool DeleteTrack(SignalTrack track) => tracks.Remove(track);
    }

    public class SignalTrack
    {
        internal List<SignalEmitter> markers = new List<SignalEmitter>();

        public T CreateMarker<T>(double time) where T : SignalEmitter, new()
        {
            var marker = new T { time = time };
            markers.Add(marker);
            return marker;
        }
    }

    /// <summary>
    /// A plain class here, unlike Unity's, a ScriptableObject marker that also has asset and
    /// emitOnce.
    /// </summary>
    public class SignalEmitter : INotification
    {
        public double time { get; set; }
        public bool retroactive { get; set; }
    }
}
