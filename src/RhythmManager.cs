/*
 * Judges each Space key press against note start times supplied by the MIDI loader, using the BGM
 * AudioSource's playback position as the clock. Start hands the loader that AudioSource and
 * subscribes to its note events, which are only logged. Every frame Update checks for a press. A
 * press searches the notes within judgementTolerance of the press time, takes the closest one and
 * grades it Perfect, Good or Miss. The grade updates the shared combo counters and
 * latestJudgement.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// MIDIからリズム設定をロードして、ゲームの再生を制御するサンプルスクリプト
/// 
/// 使用方法:
/// 1. このスクリプトをGameObjectにアタッチ
/// 2. bgmAudioSourceにBGM再生用のAudioSourceを設定
/// 3. 必要に応じてjudgementToleranceを調整
/// </summary>
public class RhythmManager : MonoBehaviour
{
    public enum RhythmTiming
    {
        Perfect, Good, Ok, Miss
    }

    public enum RhythmJudgement
    {
        None, Perfect, Good, Bad, Miss
    }

    [Header("MIDI関連")]
    [Tooltip("MIDIリズムローダー")]
    public MidiRhythmLoader midiRhythmLoader;
    
    [Tooltip("BGMのAudioSource")]
    public AudioSource bgmAudioSource;

    public AudioSource BGMSource => bgmAudioSource;
    
    [Header("ゲームプレイ設定")]
    [Tooltip("判定の許容範囲（秒）")]
    public float judgementTolerance = 0.1f;
    
    /// <summary>
    /// Perfect is tested before Good, so a Good band exists only while this stays smaller than
    /// judgementTolerance.
    /// </summary>
    [Tooltip("パーフェクトタイミングの範囲（秒）")]
    public float perfectTolerance = 0.05f;
    
    [Header("デバッグ")]
    [Tooltip("デバッグログを有効にする")]
    public bool enableDebugLogging = true;
    
    /// <summary>
    /// Counts consecutive hits and returns to zero on any miss.
    /// </summary>
    private int currentCombo = 0;
    /// <summary>
    /// Highest combo reached so far; a miss does not lower it.
    /// </summary>
    private int maxCombo = 0;
    // 最新のスペース入力の判定（最初の入力まではNone）
    private RhythmJudgement latestJudgement = RhythmJudgement.None;

    public RhythmJudgement GetLatestRhythmJudgement()
    {
        return latestJudgement;
    }

    private void Start() 
    {
        // MIDIリズムローダーとの連携セットアップを使用
        if (midiRhythmLoader != null && bgmAudioSource != null)
        {
            // Gives the loader the same AudioSource whose time this class reads when judging
            // presses.
            midiRhythmLoader.bgmAudioSource = bgmAudioSource;
            midiRhythmLoader.OnNotePlay += HandleNotePlay;
        }
        else
        {
            Debug.LogError("MIDIリズムローダーまたはBGMのAudioSourceが設定されていません。");
        }
    }

    private void Update()
    {
        // プレイヤーの入力を処理
        HandlePlayerInput();
    }

    /// <summary>
    /// プレイヤーからの入力を処理
    /// </summary>
    private void HandlePlayerInput()
    {
        if (Input.GetKeyDown(KeyCode.Space))
        {
            // Playback position in seconds, not frame time, so the press is compared on the same
            // scale as note StartTime.
            float attackTime = bgmAudioSource.time;
            JudgeAttackTiming(attackTime);
        }
    }

    /// <summary>
    /// 攻撃タイミングを判定
    /// </summary>
    /// <param name="attackTime">プレイヤーの攻撃タイミング</param>
    private void JudgeAttackTiming(float attackTime)
    {
        var notesInRange = midiRhythmLoader.GetNotesInTimeRange(
            attackTime - judgementTolerance,
            attackTime + judgementTolerance
        );
        
        // A press with no note inside the window counts as a miss and breaks the combo.
        if (notesInRange.Count > 0)
        {
            var closestNote = GetClosestNote(notesInRange, attackTime);
            float timeDifference = Mathf.Abs(closestNote.StartTime - attackTime);
            
            // For a press at 10.0s, a note at 10.03s (difference 0.03) is Perfect and one at
            // 10.08s (difference 0.08) is Good with the default tolerances.
            if (timeDifference <= perfectTolerance)
            {
                HandlePerfectHit(closestNote);
            }
            else if (timeDifference <= judgementTolerance)
            {
                HandleGoodHit(closestNote);
            }
            else
            {
                HandleMiss();
            }
        }
        else
        {
            HandleMiss();
        }
    }

    /// <summary>
    /// 指定された音符リストから最も近い音符を取得
    /// </summary>
    /// <param name="notes">音符リスト</param>
    /// <param name="attackTime">攻撃タイミング</param>
    /// <returns>最も近い音符</returns>
    private MidiRhythmLoader.NoteEvent GetClosestNote(List<MidiRhythmLoader.NoteEvent> notes, float attackTime)
    {
        // The list must not be empty; JudgeAttackTiming only calls this after checking Count > 0.
        // Because the comparison is strict, a tie keeps the earlier note in the list.
        MidiRhythmLoader.NoteEvent closest = notes[0];
        float minDiff = Mathf.Abs(closest.StartTime - attackTime);
        
        foreach (var note in notes)
        {
            float diff = Mathf.Abs(note.StartTime - attackTime);
            if (diff < minDiff)
            {
                closest = note;
                minDiff = diff;
            }
        }
        
        return closest;
    }

    /// <summary>
    /// 音符再生イベントのハンドラー
    /// </summary>
    /// <param name="note">再生された音符</param>
    /// <param name="actualPlayTime">実際の再生時間</param>
    private void HandleNotePlay(MidiRhythmLoader.NoteEvent note, float actualPlayTime)
    {
        // Playback events only produce a log here and play no part in judging.
        if (enableDebugLogging)
        {
            Debug.Log($"音符再生: {note.NoteName} at {actualPlayTime}");
        }
    }

    /// <summary>
    /// パーフェクトヒット時の処理
    /// </summary>
    /// <param name="note">ヒットした音符</param>
    private void HandlePerfectHit(MidiRhythmLoader.NoteEvent note)
    {
        latestJudgement = RhythmJudgement.Perfect;
        currentCombo++;
        // Raises the best combo as soon as the current run passes it.
        maxCombo = Mathf.Max(currentCombo, maxCombo);
        
        if (enableDebugLogging)
        {
            Debug.Log($"パーフェクト！ コンボ: {currentCombo}");
        }
    }

    /// <summary>
    /// グッドヒット時の処理
    /// </summary>
    /// <param name="note">ヒットした音符</param>
    private void HandleGoodHit(MidiRhythmLoader.NoteEvent note)
    {
        latestJudgement = RhythmJudgement.Good;
        currentCombo++;
        maxCombo = Mathf.Max(currentCombo, maxCombo);
        
        if (enableDebugLogging)
        {
            Debug.Log($"グッド！ コンボ: {currentCombo}");
        }
    }

    /// <summary>
    /// ミス判定時の処理
    /// </summary>
    private void HandleMiss()
    {
        latestJudgement = RhythmJudgement.Miss;
        // Only the running combo is cleared; maxCombo keeps its value for EndGame.
        currentCombo = 0;
        
        if (enableDebugLogging)
        {
            Debug.Log("ミス！ コンボリセット");
        }
    }

    /// <summary>
    /// ゲーム終了処理
    /// </summary>
    public void EndGame()
    {
        // Reports the best combo only through the debug log, so nothing is shown when logging is
        // off.
        if (enableDebugLogging)
        {
            Debug.Log($"ゲーム終了。最大コンボ: {maxCombo}");
        }
    }
}
