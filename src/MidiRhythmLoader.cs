/*
 * Loads a MIDI file into a time-sorted list of note events in seconds and fires them in step with
 * a playing BGM AudioSource. Awake reads the file at midiFilePath, skipping channel 0, and makes
 * sure there is an AudioSource for note sounds; SetMidiFilePath reloads it later. Each frame,
 * while the music plays, Update reads the BGM playback time and CheckAndTriggerNotes raises
 * OnNotePlay once for each note whose start falls inside the tolerance window. The handler
 * attached in Start passes each event on to the attack effect, camera shake, note light and
 * interval display. The public query methods read the same shared list, and only
 * ResetNotePlayStatus clears its IsPlayed flags.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Melanchall.DryWetMidi.Core;
using Melanchall.DryWetMidi.Interaction;
using UnityEngine.SceneManagement;
using Melanchall.DryWetMidi.Multimedia;

public class MidiRhythmLoader : MonoBehaviour
{
    [Header("MIDIファイル設定")]
    [Tooltip("読み込むMIDIファイルのパス")]
    public string midiFilePath = "";

    [Header("デバッグ設定")]
    [Tooltip("詳細なデバッグログを有効にする")]
    public bool enableDetailedLogging = true;

    [Header("音楽設定")]
    [Tooltip("BGMのAudioSource（オプション）")]
    public AudioSource bgmAudioSource;

    [Header("サウンド設定")]
    [Tooltip("すべてのMIDIノートで使用する共通のAudioClip")]
    public AudioClip commonNoteSound;

    [Tooltip("音符再生用のAudioSource")]
    public AudioSource noteAudioSource;

    [Tooltip("音の再生音量")]
    [Range(0f, 1f)]
    public float soundVolume = 0.5f;

    [Header("音符検出設定")]
    [Tooltip("音符検出の許容範囲（秒）")]
    public float noteDetectionTolerance = 0.1f;

    [Tooltip("デバッグログを有効にする")]
    public bool enableDebugLogging = true;

    [Header("攻撃エフェクト")]
    [Tooltip("攻撃時のエフェクトプレハブ")]
    public GameObject attackEffectPrefab;

    [Header("カメラシェイク")]
    [Tooltip("カメラシェイクコンポーネント")]
    public CameraShaker cameraShaker;

    [Header("ノートライト")]
    [Tooltip("MIDIノートに反応するライトコンポーネント")]
    public MidiNoteLight midiNoteLight;

    [Header("インターバル表示")]
    [Tooltip("インターバルを表示するコンポーネント")]
    public IntervalDisplay intervalDisplay;

    /// <summary>
    /// True only when the last load produced at least one note; it gates both Update's triggering
    /// and GetMusicScore.
    /// </summary>
    private bool isMidiLoaded = false;
    [SerializeField]
    private List<NoteEvent> musicScore = new List<NoteEvent>();
    /// <summary>
    /// Kept from the last load to turn MIDI ticks into seconds.
    /// </summary>
    private TempoMap tempoMap;

    // MIDIファイルのパスを設定するメソッド
    public void SetMidiFilePath(string filePath)
    {
        midiFilePath = filePath;
        // Reloading clears the old score first, so every note starts unplayed again.
        InitializeMidiFile();
    }

    /// <summary>
    /// Spawns the effect at this object's position with no rotation, and destroys the instance
    /// after 3 seconds.
    /// </summary>
    private void PlayAttackEffect()
    {
        if (attackEffectPrefab != null)
        {
            // プレハブを生成
            GameObject effectInstance = Instantiate(
                attackEffectPrefab,
                transform.position,
                Quaternion.identity
            );

            // 3秒後にエフェクトオブジェクトを破棄
            Destroy(effectInstance, 3f);

        }
        else
        {
            Debug.LogWarning("Attack effect prefab is null!");
        }
    }

    public void OnNoteOn(int note, float velocity)
    {
        // 音符再生
        PlayNoteSound(note, velocity);

        // 攻撃エフェクト再生（オプション）
        if (velocity > 0.5f)
        {
            PlayAttackEffect();
        }
    }

    private void PlayNoteSound(int note, float velocity)
    {
        // 共通の音源を使用
        if (commonNoteSound != null && noteAudioSource != null)
        {
            // Scales the volume by velocity out of 127; for example, soundVolume 0.5 with velocity
            // 127 gives 0.5, and with velocity 64 gives about 0.25.
            float volume = soundVolume * (velocity / 127f);
            noteAudioSource.PlayOneShot(commonNoteSound, volume);
        }
        else
        {
            Debug.LogWarning($"共通の音源またはAudioSourceが設定されていません。");
        }
    }

    /// <summary>
    /// One note from the file: times are in seconds from the start of the song, and IsPlayed
    /// records whether it has already been triggered.
    /// </summary>
    [Serializable]
    public class NoteEvent
    {
        /// <summary>
        /// Filled by LoadMidiFile as a pitch name followed by the octave, such as "CSharp4", which
        /// GetNoteNumberFromName parses back into a number.
        /// </summary>
        public string NoteName { get; set; } = string.Empty;

        public float StartTime { get; set; }

        public float Duration { get; set; }

        public byte Velocity { get; set; }

        public byte Channel { get; set; }

        public bool IsPlayed { get; set; } = false;

        public NoteEvent()
        {
        }

        public NoteEvent(string noteName, float startTime, float duration, byte velocity, byte channel)
        {
            NoteName = noteName;
            StartTime = startTime;
            Duration = duration;
            Velocity = velocity;
            Channel = channel;
        }

        public float EndTime => StartTime + Duration;
    }

    public class Note
    {
        public float StartTime { get; set; }
        public int MidiNote { get; set; }
        public Vector3 Position { get; set; }
    }

    public class MusicContext
    {
        public NoteEvent PreviousNote { get; set; }
        public NoteEvent NextNote { get; set; }
        public float CurrentTime { get; set; }
    }

    public class MusicalNoteExtended
    {
        public string NoteName { get; set; }
        public float StartTime { get; set; }
        public float Duration { get; set; }
        public float Intensity { get; set; }
    }

    /// <summary>
    /// Values are semitone offsets from C, matching those in the GetNoteNumberFromName dictionary.
    /// </summary>
    public enum NoteName
    {
        C = 0,
        CSharp = 1,
        D = 2,
        DSharp = 3,
        E = 4,
        F = 5,
        FSharp = 6,
        G = 7,
        GSharp = 8,
        A = 9,
        ASharp = 10,
        B = 11
    }

    public enum RhythmTiming
    {
        Perfect = 0,
        Good = 1,
        Ok = 2,
        Miss = 3
    }

    /// <summary>
    /// actualPlayTime is the music time when the note fired, which can differ from StartTime by up
    /// to noteDetectionTolerance.
    /// </summary>
    public delegate void NotePlayEvent(NoteEvent note, float actualPlayTime);
    public event NotePlayEvent OnNotePlay;

    public List<Note> GetNotes()
    {
        // Position stays at its default, and each entry costs one name parse and log line; this
        // reads the list even when isMidiLoaded is false.
        return musicScore
            .Select(n => new Note { StartTime = n.StartTime, MidiNote = GetNoteNumberFromName(n.NoteName) })
            .ToList();
    }

    void Awake()
    {

        // MIDIファイルの初期化
        InitializeMidiFile();

        // AudioSourceの設定
        EnsureAudioSource();
    }

    /// <summary>
    /// An empty path only logs a warning and leaves the current score as it was.
    /// </summary>
    private void InitializeMidiFile()
    {
        try
        {
            if (string.IsNullOrEmpty(midiFilePath))
            {
                UnityEngine.Debug.LogWarning("[MidiRhythmLoader] MIDIファイルのパスが設定されていません。ファイルパスを明示的に設定してください。");
                return;
            }

            // MIDIファイルの読み込み
            LoadMidiFile(midiFilePath);
        }
        catch (Exception ex)
        {
            UnityEngine.Debug.LogError($"[MidiRhythmLoader] MIDIファイルの初期化中にエラーが発生: {ex.Message}");
        }
    }

    private void LoadMidiFile(string filePath)
    {
        try
        {
            // 既存の音楽スコアをクリア
            musicScore.Clear();

            // MIDIファイルを読み込む
            var midiFile = MidiFile.Read(filePath);

            // ファイル読み込みの確認
            UnityEngine.Debug.Log($"[MidiRhythmLoader] MIDI file loaded successfully: {filePath}");

            // テンポマップの取得
            tempoMap = midiFile.GetTempoMap();

            // トラックチャンクの処理
            var trackChunks = midiFile.GetTrackChunks();
            foreach (var trackChunk in trackChunks)
            {
                // ノートを抽出
                var notes = trackChunk.GetNotes();

                foreach (var note in notes)
                {

                    // チャンネル0以外のノートを処理
                    if ((byte)note.Channel != 0)
                    {
                        // 時間の変換（秒単位）
                        var timeSpan = TimeConverter.ConvertTo<MetricTimeSpan>(note.Time, tempoMap);
                        // The length is measured from the note's own start, so it reflects tempo
                        // changes at that position.
                        var durationSpan = TimeConverter.ConvertTo<MetricTimeSpan>(note.Time + note.Length, tempoMap);

                        // NoteEventの作成
                        var noteEvent = new NoteEvent
                        {
                            NoteName = note.NoteName.ToString() + note.Octave,
                            StartTime = (float)timeSpan.TotalSeconds,  // 秒単位の時間を使用
                            Duration = (float)(durationSpan.TotalSeconds - timeSpan.TotalSeconds),  // 秒単位の持続時間を使用
                            Velocity = (byte)note.Velocity,
                            Channel = (byte)note.Channel,
                            IsPlayed = false
                        };

                        // 音楽スコアに追加
                        musicScore.Add(noteEvent);

                        if (enableDebugLogging)
                        {
                            UnityEngine.Debug.Log($"音符読み込み: {noteEvent.NoteName}, " +
                                $"チャンネル: {noteEvent.Channel}, " +
                                $"開始時間: {noteEvent.StartTime}, " +
                                $"長さ: {noteEvent.Duration}, " +
                                $"ベロシティ: {noteEvent.Velocity}");
                        }
                    }
                }
            }

            // 時間でソート
            musicScore = musicScore.OrderBy(n => n.StartTime).ToList();

            // MIDIファイル読み込み成功
            isMidiLoaded = musicScore.Count > 0;
        }
        catch (Exception ex)
        {
            UnityEngine.Debug.LogError($"[MidiRhythmLoader] MIDIファイルの読み込み中にエラーが発生: {ex.Message}");
            isMidiLoaded = false;
        }
    }

    void Update()
    {
        // BGMの再生時間を取得
        float currentTime = bgmAudioSource != null
            ? bgmAudioSource.time
            : Time.time;

        // 音符リストが空の場合、早期リターン
        if (!isMidiLoaded || bgmAudioSource == null || !bgmAudioSource.isPlaying)
        {
            // AudioSourceの確保を試みる
            if (bgmAudioSource == null)
            {
                // Searched every frame until a RhythmManager with a BGM source is found.
                var rhythmManager = UnityEngine.Object.FindFirstObjectByType<RhythmManager>();
                if (rhythmManager != null && rhythmManager.BGMSource != null)
                {
                    bgmAudioSource = rhythmManager.BGMSource;
                    UnityEngine.Debug.Log("RhythmManagerからBGM AudioSourceを設定しました。");
                }
            }
            return;
        }

        // 音符のチェックと再生
        CheckAndTriggerNotes(currentTime);

        // デバッグ情報
        if (enableDetailedLogging)
        {
            DebugNoteTriggering(currentTime);
        }

        if (enableDetailedLogging)
        {
            DebugLogNoteStatus(currentTime);
        }

        // Debug shortcuts need Left Control held while D or T is pressed.
        if (Input.GetKeyDown(KeyCode.D) && Input.GetKey(KeyCode.LeftControl))
        {
            AnalyzeNoteTimings();
        }

        // デバッグ入力
        if (Input.GetKeyDown(KeyCode.T) && Input.GetKey(KeyCode.LeftControl))
        {
            // 5秒から10秒の範囲の音符を表示
            DisplayNotesInTimeRange(5f, 10f);
        }
    }

    // デバッグ用メソッド：現在の時間の音符をより詳細にデバッグ
    private void DebugNoteTriggering(float currentTime)
    {
        // 現在の時間から許容範囲内のすべての音符を確認
        var potentialNotes = musicScore.Where(note =>
            !note.IsPlayed &&
            Mathf.Abs(note.StartTime - currentTime) <= noteDetectionTolerance * 2
        ).ToList();

        if (potentialNotes.Any())
        {
            foreach (var note in potentialNotes)
            {
            }
        }
    }

    /// <summary>
    /// Scans every note each frame. A note fires in the first frame whose time is within
    /// ±noteDetectionTolerance of its start; with the default 0.1, a note at 2.0 fires for a time
    /// between 1.9 and 2.1. If the frame time jumps past the window, the note never fires, and a
    /// fired note stays silent until ResetNotePlayStatus even if the BGM seeks back.
    /// </summary>
    private void CheckAndTriggerNotes(float currentTime)
    {
        // すべての音符をチェック
        foreach (var note in musicScore)
        {
            // 未再生の音符で、現在の時間と十分に近い場合
            if (!note.IsPlayed &&
                Mathf.Abs(note.StartTime - currentTime) <= noteDetectionTolerance)
            {
                OnNotePlay?.Invoke(note, currentTime);
                // Set after the handlers run, so the note is marked only once the Invoke returns.
                note.IsPlayed = true;

                // 技エフェクト（オプション）
                if (note.Velocity > 64)
                {
                    PlayAttackEffect();
                }
            }
        }
    }

    // 指定した時間付近の音符を取得するメソッド
    public List<NoteEvent> GetNotesAtTime(float time, float tolerance = 0.1f)
    {
        return musicScore.Where(note =>
            Mathf.Abs(note.StartTime - time) <= tolerance
        ).ToList();
    }

    // 特定の範囲内の音符を取得するメソッド
    public List<NoteEvent> GetNotesAtTimeRange(float startTime, float endTime)
    {
        return musicScore.Where(note =>
            note.StartTime >= startTime &&
            note.StartTime <= endTime
        ).ToList();
    }

    // 指定した時間範囲内に位置する音符を取得するメソッド
    public List<NoteEvent> GetNotesInTimeRange(float startTime, float endTime)
    {
        return musicScore
            .Where(note => note.StartTime >= startTime && note.StartTime <= endTime)
            .ToList();
    }

    // 攻撃が指定された時間の拍位置で発生するかを判定するメソッド
    public bool IsAttackOnBeat(float attackTime, float tolerance = 0.1f)
    {
        return musicScore.Any(note =>
            Mathf.Abs(note.StartTime - attackTime) <= tolerance
        );
    }

    // 音符のIsPlayedフラグをリセットするメソッド
    public void ResetNotePlayStatus()
    {
        foreach (var note in musicScore)
        {
            note.IsPlayed = false;
        }
    }

    // 音符データへのアクセスを提供するメソッド
    public List<NoteEvent> GetMusicScore()
    {
        // MIDIファイルが読み込まれている場合のみデータを返す
        if (isMidiLoaded)
        {
            // This is a new list, but it holds the same NoteEvent objects, so setting IsPlayed
            // through it changes triggering here.
            return new List<NoteEvent>(musicScore);
        }

        // 空のリストを返す
        return new List<NoteEvent>();
    }

    // 指定された時間に最も近い音符を取得するメソッド
    public NoteEvent GetNearestNote(float attackTime)
    {
        if (musicScore == null || musicScore.Count == 0)
        {
            UnityEngine.Debug.LogWarning("音符リストが初期化されていません。");
            return null;
        }

        // Sorts the whole list by distance and returns the first; for notes at 1.0 and 1.4, time
        // 1.25 gives the 1.4 note. Ties go to the note earlier in the list.
        return musicScore
            .OrderBy(note => Mathf.Abs(note.StartTime - attackTime))
            .FirstOrDefault();
    }

    // 現在再生中の音符を取得するメソッド
    public List<NoteEvent> GetCurrentlyPlayingNotes(float currentTime)
    {
        // Both ends are inclusive, so a note counts as playing at exactly StartTime and at exactly
        // StartTime + Duration.
        return musicScore.Where(note =>
            currentTime >= note.StartTime &&
            currentTime <= (note.StartTime + note.Duration)
        ).ToList();
    }

    // 現在再生中の音符をログ出力するメソッド
    public void LogCurrentlyPlayingNotes(float currentTime)
    {
        var playingNotes = GetCurrentlyPlayingNotes(currentTime);

        if (playingNotes.Count > 0)
        {
            foreach (var note in playingNotes)
            {
            }
        }
    }

    // 音符のタイミックを分析するデバッグメソッド
    private void AnalyzeNoteTimings()
    {
        // 最初の10音符のタイミックを表示
        var notesToAnalyze = musicScore
            .Where(note => !note.IsPlayed)
            .OrderBy(note => note.StartTime)
            .ToList()
            .Take(10);

        foreach (var note in notesToAnalyze)
        {
        }
    }

    // デバッグ用メソッド
    private void DebugLogNoteStatus(float currentTime)
    {
        float checkTimeRange = 1f;
        var nearbyNotes = musicScore.Where(note =>
            note.StartTime >= currentTime - checkTimeRange &&
            note.StartTime <= currentTime + checkTimeRange
        ).ToList();

        if (nearbyNotes.Any())
        {
            foreach (var note in nearbyNotes)
            {
            }
        }
    }

    // 指定した時間範囲内の音符をログに出力するデバッグ用メソッド
    public void DisplayNotesInTimeRange(float startTime, float endTime)
    {
        var notesInRange = GetNotesInTimeRange(startTime, endTime);

        if (notesInRange.Count == 0)
        {
            return;
        }

        foreach (var note in notesInRange.OrderBy(n => n.StartTime))
        {
        }
    }

    // 現在の音楽の再生時間
    public float GetCurrentMusicTime()
    {
        // Without a BGM source this is seconds since the game started, not since the music
        // started.
        return bgmAudioSource != null ? bgmAudioSource.time : Time.time;
    }

    void Start()
    {
        // NotePlayイベントのデバッグ
        OnNotePlay += (note, actualTime) =>
        {
            // 超詳細なデバッグ出力
            UnityEngine.Debug.LogError($"!!!!! OnNotePlay EVENT TRIGGERED !!!!!\n  Note Name: {note.NoteName}\n  Time: {actualTime}");

            try
            {
                // 音符の基本情報
                int midiNoteNumber = GetNoteNumberFromName(note.NoteName);

                // 割り込み処理のテスト用ログ
                UnityEngine.Debug.Log($"Attack Note Number: {midiNoteNumber}");

                // MIDIの全ノート番号を取得（デバッグ用）
                var midiNotes = musicScore.Select(n => GetNoteNumberFromName(n.NoteName)).ToArray();
                UnityEngine.Debug.Log($"MIDI Notes Count: {midiNotes.Length}");
                UnityEngine.Debug.Log($"MIDI Notes: {string.Join(", ", midiNotes)}");

                // 攻撃エフェクトの再生
                PlayAttackEffect();

                // カメラシェイクの実行
                if (cameraShaker != null)
                {
                    cameraShaker.OnNotePlay();
                }
                else
                {
                    UnityEngine.Debug.LogWarning("Camera Shaker is null!");
                }

                // ライトエフェクトの実行
                if (midiNoteLight != null)
                {
                    midiNoteLight.OnNotePlay(midiNoteNumber);
                }
                else
                {
                    UnityEngine.Debug.LogWarning("MIDI Note Light is null!");
                }
            
            // インターバル表示の実行
            if (intervalDisplay != null)
            {
                // インスペクタの状態確認デバッグ
                UnityEngine.Debug.Log($"[MidiRhythmLoader] Interval Display Details:\n" +
                    $"  GameObject Name: {intervalDisplay.gameObject.name}\n" +
                    $"  Component Enabled: {intervalDisplay.enabled}\n" +
                    $"  Attack Note Number: {midiNoteNumber}\n" +
                    $"  MIDI Notes Count: {midiNotes.Length}\n" +
                    $"  MIDI Notes: {string.Join(", ", midiNotes)}");
                
                // A separate catch so an interval display failure is logged without hiding the
                // camera and light work already done.
                try
                {
                    intervalDisplay.OnNotePlay(midiNoteNumber, midiNotes, -1); // 攻撃のみの場合はabsNoteNumを-1として設定
                    UnityEngine.Debug.Log("[MidiRhythmLoader] OnNotePlay called successfully");
                }
                catch (Exception ex)
                {
                    UnityEngine.Debug.LogError($"[MidiRhythmLoader] Exception in OnNotePlay: {ex.Message}");
                    UnityEngine.Debug.LogException(ex);
                }
            }
            else
            {
                UnityEngine.Debug.LogError("Interval Display is null! Please assign an IntervalDisplay component in the inspector.");
            }
            }
            catch (Exception ex)
            {
                UnityEngine.Debug.LogError($"Exception in OnNotePlay event: {ex.Message}");
                UnityEngine.Debug.LogException(ex);
            }
        };
    }

    // ノート名からMIDIノート番号を取得するメソッド
    private int GetNoteNumberFromName(string noteName)
    {
        // 音符名を大文字小文字を区別しないように辞書を構築
        var noteNameDict = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase)
        {
            {"C", 0}, {"C#", 1}, {"CSharp", 1}, {"Db", 1}, {"DFlat", 1},
            {"D", 2}, {"D#", 3}, {"DSharp", 3}, {"Eb", 3}, {"EFlat", 3},
            {"E", 4}, {"E#", 5}, {"ESharp", 5}, {"Fb", 4}, {"FFlat", 4},
            {"F", 5}, {"F#", 6}, {"FSharp", 6}, {"Gb", 6}, {"GFlat", 6},
            {"G", 7}, {"G#", 8}, {"GSharp", 8}, {"Ab", 8}, {"AFlat", 8},
            {"A", 9}, {"A#", 10}, {"ASharp", 10}, {"Bb", 10}, {"BFlat", 10},
            {"B", 11}, {"B#", 12}, {"BSharp", 12}, {"Cb", 11}, {"CFlat", 11}
        };

        // 音符名が空または不正な場合の処理
        if (string.IsNullOrEmpty(noteName))
        {
            UnityEngine.Debug.LogWarning($"Invalid note name: {noteName}. Defaulting to C4.");
            return 60;
        }

        try
        {
            // オクターブ情報を分離
            int octave = 4;
            string letter = noteName;

            // 数字が最後にある場合はオクターブ
            if (char.IsDigit(noteName[noteName.Length - 1]))
            {
                octave = int.Parse(noteName[noteName.Length - 1].ToString());
                letter = noteName.Substring(0, noteName.Length - 1);
            }

            // 半音オフセットを検出
            int semitoneOffset = 0;
            // TrimEnd removes any trailing run of the listed characters, which turns "CSharp" or
            // "C#" into "C" before the lookup.
            if (letter.EndsWith("#") || letter.EndsWith("Sharp"))
            {
                letter = letter.TrimEnd('#', 'S', 'h', 'a', 'r', 'p');
                semitoneOffset = 1;
            }
            else if (letter.EndsWith("b") || letter.EndsWith("Flat"))
            {
                letter = letter.TrimEnd('b', 'F', 'l', 'a', 't');
                semitoneOffset = -1;
            }

            // 辞書から基本の音符番号を取得
            if (!noteNameDict.TryGetValue(letter, out int baseNoteNumber))
            {
                UnityEngine.Debug.LogWarning($"Unknown note letter: {letter}");
                return 60;
            }

            // オクターブを考慮して最終的なノート番号を計算
            int midiNoteNumber = (octave + 1) * 12 + baseNoteNumber + semitoneOffset;

            UnityEngine.Debug.Log($"音符解析: " +
                      $"元の音符名: {noteName}, " +
                      $"ベース音符: {letter}, " +
                      $"オクターブ: {octave}, " +
                      $"半音オフセット: {semitoneOffset}, " +
                      $"MIDI音階番号: {midiNoteNumber}");

            return midiNoteNumber;
        }
        catch (Exception ex)
        {
            UnityEngine.Debug.LogError($"Error parsing note name '{noteName}': {ex.Message}");
            return 60; // デフォルトのC4を返す
        }
    }

    // AudioSourceが存在しない場合に作成するメソッド
    private void EnsureAudioSource()
    {
        // Runs in Awake after loading; the added source has playOnAwake off, so it sounds only
        // through PlayOneShot.
        if (noteAudioSource == null)
        {
            noteAudioSource = gameObject.AddComponent<AudioSource>();
            noteAudioSource.playOnAwake = false;
        }
    }
}
