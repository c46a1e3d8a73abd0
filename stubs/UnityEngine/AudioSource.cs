// Stand-in for the Unity engine: AudioSource. No sound device: playback is a clock that advances
// each frame, and one-shot sounds print a line naming the clip.
namespace UnityEngine
{
    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public bool loop;
        public float volume = 1f;
        public bool playOnAwake = true;
        public float time;
        public bool isPlaying { get; private set; }

        public void Play()
        {
            if (isPlaying) time = 0f;
            isPlaying = clip != null;
        }

        public void PlayOneShot(AudioClip clip, float volumeScale = 1f)
        {
            if (clip == null) Debug.LogWarning("PlayOneShot was called with a null AudioClip.");
            else Debug.Log($"[Audio] PlayOneShot {clip.name} (volume {volume * volumeScale})");
        }

        public static void PlayClipAtPoint(AudioClip clip, Vector3 position)
        {
            Debug.Log($"[Audio] PlayClipAtPoint {clip.name} at {position}");
        }

        internal override void OnEngineStart()
        {
            if (playOnAwake && clip != null) Play();
        }

        internal override void OnEngineTick()
        {
            if (!isPlaying) return;
            time += Time.deltaTime;
            float length = clip != null ? clip.length : 0f;
            if (time < length) return;
            if (loop && length > 0f) time %= length;
            else
            {
                time = 0f;
                isPlaying = false;
            }
        }
    }
}
