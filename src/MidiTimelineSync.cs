using UnityEngine;
using UnityEngine.Timeline;
using UnityEngine.Playables;
using Melanchall.DryWetMidi.Core;
using Melanchall.DryWetMidi.Interaction;

/// <summary>
/// Places one signal marker per score note on the timeline and reacts to each signal by spawning a
/// random effect and playing a random hit sound at this object's position.
/// </summary>
public class MidiTimelineSync : MonoBehaviour, INotificationReceiver
{
    [Header("MIDI同期設定")]
    public MidiRhythmLoader rhythmLoader;
    public PlayableDirector musicTimeline;
    public TimelineAsset musicSyncTimeline;
    
    [Header("MIDIファイル設定")]
    public string midiFilePath;
    
    [Header("エフェクト設定")]
    public GameObject[] attackEffectPrefabs;
    public AudioClip[] hitSounds;

    private SignalTrack signalTrack;

    void Start()
    {
        // Nothing is set up when a reference is missing, so no track is created and playback never
        // starts.
        if (rhythmLoader == null || musicTimeline == null || musicSyncTimeline == null)
        {
            Debug.LogError("必要な参照が設定されていません");
            return;
        }

        // MIDIファイルが指定されている場合はロード
        if (!string.IsNullOrEmpty(midiFilePath))
        {
            rhythmLoader.SetMidiFilePath(midiFilePath);
        }

        // タイムラインのセットアップ
        SetupTimeline();
    }

    // 各ノートで評価するイベント
    private void SetupTimeline()
    {
        signalTrack = musicSyncTimeline.CreateTrack<SignalTrack>();
        // Start hands the loader midiFilePath first, so markers come from that file's score.
        foreach (MidiRhythmLoader.NoteEvent noteEvent in rhythmLoader.GetMusicScore())
        {
            // SignalEmitter は 指定した時間にシグナルを送信
            SignalEmitter emitter = signalTrack.CreateMarker<SignalEmitter>(noteEvent.StartTime);
            // Retroactive emitters still fire when playback starts or jumps past their time, so
            // notes at time zero are not missed.
            emitter.retroactive = true;
        }

        musicTimeline.playableAsset = musicSyncTimeline;
        musicTimeline.Play();
    }

    // The track lives on the shared asset, so it is removed again when this object goes.
    void OnDestroy()
    {
        if (signalTrack != null)
        {
            musicSyncTimeline.DeleteTrack(signalTrack);
        }
    }

    // Signalを受け取ると実行されるメソッド
    public void OnNotify(Playable origin, INotification notification, object context)
    {
        // ランダムエフェクト・音を再生
        int randomEffectIndex = Random.Range(0, attackEffectPrefabs.Length);
        // Random.Range with int arguments excludes the upper bound; an empty array gives index
        // zero, which the checks below skip.
        int randomSoundIndex = Random.Range(0, hitSounds.Length);

        // エフェクト生成
        if (randomEffectIndex < attackEffectPrefabs.Length && attackEffectPrefabs[randomEffectIndex] != null)
        {
            Instantiate(
                attackEffectPrefabs[randomEffectIndex], 
                transform.position, 
                Quaternion.identity
            );
        }

        // 効果音再生
        if (randomSoundIndex < hitSounds.Length && hitSounds[randomSoundIndex] != null)
        {
            AudioSource.PlayClipAtPoint(
                hitSounds[randomSoundIndex], 
                transform.position
            );
        }
    }
}
