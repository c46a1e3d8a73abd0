/*
 * Every frame, compares the pitch of the attack note bound to the held WASD key with the score
 * note from MidiRhythmLoader that is nearest to a locally counted music clock, and reports the
 * result. Start caches the score and finds the IntervalDisplay. Update advances the clock and runs
 * CheckIntervalMatches, which picks the direction, takes that prefab's NoteData, converts the
 * score note's name to a MIDI number and names the interval between the two. That result goes to
 * IntervalDisplay, to a colored effect on a child AttackEffectCollider and to the static
 * LastIntervalDifference, and, when the pitches are close enough, it invokes onIntervalMatched.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class NoteComparer : MonoBehaviour
{
    [Tooltip("PlayerController")]
    public PlayerController playerController;

    [Tooltip("MidiRhythmLoader")]
    public MidiRhythmLoader midiRhythmLoader;

    [Tooltip("Acceptable interval deviation")]
    public int intervalDeviationTolerance = 1;

    [Tooltip("Time window for interval matching")]
    public float intervalMatchTimeWindow = 0.5f;

    /// <summary>
    /// Filled in Start from the components on the four attack prefabs; its count appears in log
    /// messages.
    /// </summary>
    private List<NoteData> wasdNoteDataList;
    private List<MidiRhythmLoader.NoteEvent> midiNoteEvents;
    /// <summary>
    /// Counts scaled seconds from Time.deltaTime, starting when this component begins updating. It
    /// is not read from an audio source, so it follows Time.timeScale like the game clock does.
    /// </summary>
    private float currentBgmTime;

    [Tooltip("Scoring event when interval is matched")]
    public UnityEvent onIntervalMatched;
    public GameObject effectPrefab;
    private Color effectColor;
    /// <summary>
    /// Taken from the same GameObject in Start; CheckIntervalMatches updates it for every score
    /// note on a non-zero channel.
    /// </summary>
    private IntervalDisplay intervalDisplay;
    public bool HasMatchedNotes { get; private set; }

    [Tooltip("Enable detailed debug logging")]
    public bool enableDetailedLogging = true;

    [Tooltip("Enable detailed attack interval logging")]
    public bool enableDetailedAttackLogging = true;

    private string lastAttackDirection = "None";
    /// <summary>
    /// Written by GetRuntimeNoteData and read by UpdateIntervalDisplay; it stays 0 until
    /// GetRuntimeNoteData runs.
    /// </summary>
    public int CurrentNowAttackNote { get; private set; }

    /// <summary>
    /// Holds the values of one comparison so they can be passed to LogDetailedAttackInfo as a
    /// single argument.
    /// </summary>
    private struct NoteMatchData
    {
        public int WasdNote;
        public string WasdNoteName;
        public int MidiNote;
        public string MidiNoteName;
        public string Interval;
        public float TimeDifference;
        public int IntervalDifference;
        public string AttackDirection;
        public float MidiNoteStartTime;
    }

    /// <summary>
    /// Static, so all instances share it, and it holds the distance from whichever instance
    /// compared last.
    /// </summary>
    public static int LastIntervalDifference { get; private set; }

    void Start()
    {
        if (playerController == null || midiRhythmLoader == null)
        {
            Debug.LogError("PlayerController or MidiRhythmLoader not set!");
            return;
        }
        
        wasdNoteDataList = new List<NoteData>();
        var wasdNotePrefabs = new List<GameObject>
        {
            playerController.upwardAttackEffectPrefab,
            playerController.downwardAttackEffectPrefab,
            playerController.leftAttackEffectPrefab,
            playerController.rightAttackEffectPrefab
        };
        
        // Prefabs that are missing or have no NoteData are skipped, so the list can hold fewer
        // than four entries.
        foreach (var prefab in wasdNotePrefabs)
        {
            if (prefab == null) continue;
            
            NoteData noteData = prefab.GetComponent<NoteData>();
            if (noteData != null)
            {
                wasdNoteDataList.Add(noteData);
            }
        }

        // Cached here so the nearest-note search that runs every frame does not ask the loader
        // again.
        midiNoteEvents = midiRhythmLoader.GetMusicScore();
        
        #region logScript
        Debug.Log($"[NoteComparer] MIDI note events count: {midiNoteEvents.Count}");
        
        if (enableDetailedLogging)
        {
            Debug.Log($"[NoteComparer] Initialized" +
                      $"\n  WASD Notes Count: {wasdNoteDataList.Count}" +
                      $"\n  MIDI Notes Count: {midiNoteEvents.Count}");
        }
        #endregion

        intervalDisplay = GetComponent<IntervalDisplay>();
    }

    void Update()
    {
        // The clock is advanced before the check, so the nearest-note search uses this frame's
        // time.
        currentBgmTime += Time.deltaTime;
        CheckIntervalMatches();
    }

    // WASDの各方向に対応する音符を取得
    private NoteData GetWasdNoteByDirection(string direction)
    {
        // Each case reads the component from the prefab on every call instead of from
        // wasdNoteDataList. "Unknown" falls to the default and returns null, which makes
        // CheckIntervalMatches return early.
        switch (direction)
        {
            case "Upward":
                return playerController.upwardAttackEffectPrefab.GetComponent<NoteData>();
            case "Downward":
                return playerController.downwardAttackEffectPrefab.GetComponent<NoteData>();
            case "Left":
                return playerController.leftAttackEffectPrefab.GetComponent<NoteData>();
            case "Right":
                return playerController.rightAttackEffectPrefab.GetComponent<NoteData>();
            default:
                return null;
        }
    }

    public void CheckIntervalMatches()
    {
        #region logScript
        if (enableDetailedLogging)
        {
            Debug.Log($"[NoteComparer] Checking Interval Matches" +
                      $"\n  Current BGM Time: {currentBgmTime}" +
                      $"\n  WASD Notes Count: {wasdNoteDataList.Count}" +
                      $"\n  MIDI Notes Count: {midiNoteEvents.Count}");
        }
        #endregion

        // W takes priority over S, A and D when several keys are held, so only one direction is
        // compared per frame.
        string inputDirection = GetCurrentInputDirection();
        
        NoteData wasdNote = GetWasdNoteByDirection(inputDirection);
        if (wasdNote == null)
        {
            if (enableDetailedLogging) 
            {
                Debug.Log($"[NoteComparer] No WASD note found for direction: {inputDirection}");
            }
            return;
        }

        // The nearest note counts only within intervalMatchTimeWindow of the current time.
        MidiRhythmLoader.NoteEvent midiNote = GetClosestMusicScoreNote(currentBgmTime);
        // Example: with the default 0.5 window and the clock at 10.2, a nearest note at 10.6
        // passes and one at 10.8 is ignored.
        if (midiNote == null || Mathf.Abs(midiNote.StartTime - currentBgmTime) > intervalMatchTimeWindow)
        {
            if (enableDetailedLogging) 
            {
                Debug.Log("[NoteComparer] No matching MusicScore note found");
            }
            return;
        }

        // NoteData.cs の midiNote 変数を使用
        int wasdMidiNote = wasdNote.midiNote;
        int midiNoteValue = NoteNameToMidiNote(midiNote.NoteName);

        if (enableDetailedLogging)
        {
            Debug.Log($"[NoteComparer] Selected Note Details:\n" +
                      $"  Input Direction: {inputDirection}\n" +
                      $"  WASD Note: {wasdNote.name}\n" +
                      $"  WASD MIDI Note: {wasdMidiNote}\n" +
                      $"  MIDI Note: {midiNote.NoteName}\n" +
                      $"  MIDI Note Number: {midiNoteValue}");
        }

        // Score notes on channel 0 skip the pitch comparison entirely, so nothing is displayed,
        // colored or invoked for them.
        if (midiNote.Channel != 0)
        {
            string intervalName = GetInterval(wasdMidiNote, midiNoteValue);
            // Example: a WASD note of 60 against the score note "G4" (67) gives 7 here and "完全5度"
            // from GetInterval.
            int intervalDifference = Mathf.Abs(midiNoteValue - wasdMidiNote);

            LastIntervalDifference = intervalDifference;

            // NoteData から IntervalDisplay.NoteData への変換
            IntervalDisplay.NoteData convertedNoteData = ConvertToIntervalDisplayNoteData(wasdNote);
            
            // IntervalDisplay を更新
            intervalDisplay.UpdateIntervalDisplay(
                wasdMidiNote,
                convertedNoteData,
                intervalDifference,
                intervalName
            );

            // The color comes from the distance modulo 12, so distances of 7 and 19 both give
            // magenta.
            Color intervalColor = GetIntervalColor(intervalDifference);
            // Only an interval within intervalDeviationTolerance counts as a match.
            if (intervalDifference <= intervalDeviationTolerance)
            {
                // Runs on every frame that the key stays held inside the window, so one score note
                // can trigger it several times.
                onIntervalMatched?.Invoke();
            }

            Vector3 effectPosition = Vector3.zero;

            // Searched among the children on every call. If there is none, the effect step is
            // skipped and the logging still runs.
            AttackEffectCollider attackCollider = GetComponentInChildren<AttackEffectCollider>();

            if (attackCollider != null)
            {
                attackCollider.ShowIntervalEffect(intervalColor, effectPosition, intervalDifference);
            }
            LogDetailedAttackInfo(new NoteMatchData
            {
                WasdNote = wasdMidiNote,
                WasdNoteName = wasdNote.NoteName,
                MidiNote = midiNoteValue,
                MidiNoteName = midiNote.NoteName,
                Interval = intervalName,
                TimeDifference = Mathf.Abs(midiNote.StartTime - currentBgmTime),
                IntervalDifference = intervalDifference,
                AttackDirection = inputDirection,
                MidiNoteStartTime = midiNote.StartTime
            });

            if (enableDetailedLogging)
            {
                Debug.Log($"[NoteComparer] Interval Matched:" +
                          $"\n  Time Difference: {Mathf.Abs(midiNote.StartTime - currentBgmTime):F4} seconds" +
                          $"\n  Interval Difference: {intervalDifference}");
            }
        }
        else
        {
            Debug.Log($"[NoteComparer] Channel 0 note: Skipping pitch interval calculation");
        }
    }

    private string GetCurrentInputDirection()
    {
        // Input.GetKey reports keys that are held down, not fresh presses.
        if (Input.GetKey(KeyCode.W)) return "Upward";
        if (Input.GetKey(KeyCode.S)) return "Downward";
        if (Input.GetKey(KeyCode.A)) return "Left";
        if (Input.GetKey(KeyCode.D)) return "Right";
        return "Unknown";
    }

    /// <summary>
    /// より鮮明なログを生成するためのログメソッド
    /// </summary>
    private void LogDetailedAttackInfo(NoteMatchData matchData)
    {
        if (!enableDetailedAttackLogging) return;

        Debug.Log($"[NoteComparer] Detailed Attack Interval:\n" +
                  $"  Attack Direction: {matchData.AttackDirection}\n" +
                  $"  WASD Note: {matchData.WasdNote} ({matchData.WasdNoteName})\n" +
                  $"  MIDI Note: {matchData.MidiNote} ({matchData.MidiNoteName})\n" +
                  $"  Interval: {matchData.Interval}\n" +
                  $"  Time Difference: {matchData.TimeDifference:F3}\n" +
                  $"  Interval Difference: {matchData.IntervalDifference}\n" +
                  $"  Attack Time: {currentBgmTime:F3}");
    }

    /// <summary>
    /// インターバルマッチングの記録がない場合のログ
    /// </summary>
    private void HandleNoIntervalMatches()
    {
        if (enableDetailedLogging)
        {
            Debug.LogWarning($"[NoteComparer] No interval matches found at time {currentBgmTime}" +
                             $"\n  Last Attack Direction: {lastAttackDirection}" +
                             $"\n  Total WASD Notes: {wasdNoteDataList.Count}" +
                             $"\n  Total MIDI Notes: {midiNoteEvents.Count}");
        }
    }

    /// <summary>
    /// Scans the whole score each call. The strict less-than keeps the earlier-listed note when two
    /// notes are equally distant; a score with no notes returns null.
    /// </summary>
    private MidiRhythmLoader.NoteEvent GetClosestMusicScoreNote(float currentTime)
    {
        #region GetNearestNoteFromEvents
        MidiRhythmLoader.NoteEvent closestNote = null;
        float closestTimeDifference = float.MaxValue;

        foreach (MidiRhythmLoader.NoteEvent noteEvent in midiNoteEvents)
        {
            float timeDifference = Mathf.Abs(noteEvent.StartTime - currentTime);
            if (timeDifference < closestTimeDifference)
            {
                closestTimeDifference = timeDifference;
                closestNote = noteEvent;
            }
        }
        #endregion

        if (closestNote != null)
        {
            Debug.Log($"[NoteComparer] Closest Note:" +
                      $"\n- Start Time: {closestNote.StartTime}" +
                      $"\n- Channel: {closestNote.Channel}" +
                      $"\n- Time Difference: {closestTimeDifference}");
        }

        return closestNote;
    }

    // Method to get runtime note data based on MIDI note number
    private NoteData GetRuntimeNoteData(int midiNoteNumber)
    {
        // Find all NoteData objects in the scene
        NoteData[] noteDataObjects = UnityEngine.Object.FindObjectsByType<NoteData>(FindObjectsSortMode.None);
        // With FindObjectsSortMode.None the order of the returned array is not defined, so which
        // object is scanned last, or found first for a repeated number, can vary.
        Debug.Log($"[NoteComparer] リアルタイム音符検索 - 総数: {noteDataObjects.Length}");

        // マッチングに関わらずすべての音符の名前を出力
        foreach (NoteData candidate in noteDataObjects)
        {
            // NoteName が空の場合は MIDI ノート番号から生成
            if (string.IsNullOrEmpty(candidate.NoteName))
            {
                // The generated name is written back onto the scene object, so later reads of
                // NoteName see it.
                candidate.NoteName = GenerateNoteNameFromMidiNumber(candidate.midiNote);
            }

            Debug.Log($"[NoteComparer] リアルタイム音符: " +
                        $"オブジェクト名: {candidate.gameObject.name}, " +
                        $"MIDI Note: {candidate.midiNote}, " +
                        $"Note Name: {candidate.NoteName}");
            // Overwritten for every object scanned, so after the loop it holds the midiNote of the
            // last object in the array.
            CurrentNowAttackNote = candidate.midiNote;
        }

        // Find the note with matching MIDI note number
        foreach (NoteData noteData in noteDataObjects)
        {
            // The first object whose number equals the requested one is returned.
            if (noteData.midiNote == midiNoteNumber)
            {
                // NoteName が空の場合は MIDI ノート番号から生成
                if (string.IsNullOrEmpty(noteData.NoteName))
                {
                    noteData.NoteName = GenerateNoteNameFromMidiNumber(noteData.midiNote);
                }

                // マッチングした音符の情報も出力
                Debug.Log($"[NoteComparer] マッチした音符: " +
                            $"オブジェクト名: {noteData.gameObject.name}, " +
                            $"MIDI Note: {noteData.midiNote}, " +
                            $"Note Name: {noteData.NoteName}");
                
                return noteData;
            }
        }

        // No matching note found
        Debug.LogWarning($"[NoteComparer] 指定のMIDIノート({midiNoteNumber})に対応する音符が見つかりませんでした");
        return null;
    }

    // MIDI ノート番号から音名を生成するメソッド
    private string GenerateNoteNameFromMidiNumber(int midiNoteNumber)
    {
        string[] noteNames = new string[] { 
            "C", "C#", "D", "D#", "E", "F", "F#", "G", "G#", "A", "A#", "B" 
        };
        
        // Example: 61 gives index 1 ("C#") and octave 61 / 12 - 1 = 4, so "C#4"; 60 gives "C4".
        int baseIndex = midiNoteNumber % 12;
        int octave = midiNoteNumber / 12 - 1;
        
        return $"{noteNames[baseIndex]}{octave}";
    }
    
    /// <summary>
    /// Maps the Japanese interval names produced by GetInterval to colors. Names that are not
    /// listed, such as "短2度", get gray. This mapping is not the same as the integer overload's; for
    /// example 長2度 is yellow here and green there.
    /// </summary>
    public Color GetIntervalColor(string interval)
    {
        switch (interval)
        {
            case "完全1度":
                return Color.white;
            case "長2度": 
                return Color.yellow; 
            case "短3度": 
                return Color.red;
            case "長3度": 
                return Color.green;
            case "完全4度": 
                return Color.blue;
            case "完全5度": 
                return Color.cyan;
            case "短6度": 
                return Color.magenta;
            default: 
                return Color.gray;
        }
    }

    public Color GetIntervalColor(int intervalDifference)
    {
        // Math.Abs turns a negative remainder from a signed difference into its positive
        // counterpart. A remainder of 6, or of 8 to 11, gives gray.
        switch (Math.Abs(intervalDifference % 12))
        {
            case 0: return Color.white;       // Unison
            case 1: return Color.yellow;      // Minor 2nd
            case 2: return Color.green;       // Major 2nd
            case 3: return Color.red;         // Minor 3rd
            case 4: return Color.blue;        // Major 3rd
            case 5: return Color.cyan;        // Perfect 4th
            case 7: return Color.magenta;     // Perfect 5th
            default: return Color.gray;
        }
    }

    // NoteData を IntervalDisplay.NoteData に変換
    private IntervalDisplay.NoteData ConvertToIntervalDisplayNoteData(NoteData originalNoteData)
    {
        if (originalNoteData == null)
        {
            return null;
        }

        // Only the name and the number are copied into IntervalDisplay's own note type.
        return new IntervalDisplay.NoteData
        {
            NoteName = originalNoteData.NoteName,
            midiNote = originalNoteData.midiNote
        };
    }

    public void UpdateIntervalDisplay(IntervalDisplay intervalDisplay)
    {
        if (intervalDisplay != null)
        {
            // Sends a zero interval, no previous notes and CurrentNowAttackNote, which is 0 unless
            // GetRuntimeNoteData has run.
            intervalDisplay.OnNotePlay(
                0,  // インターバルを直接取得できない場合は 0 を渡す
                new int[0],  // 前回の音符は空配列
                CurrentNowAttackNote,  // 現在の音符
                null
            );
        }
    }

    private string DetermineAttackDirection(NoteData noteData)
    {
        if (noteData == null) 
        {
            Debug.LogWarning("[NoteComparer] NoteData is null in DetermineAttackDirection");
            return "Unknown";
        }

        // Compares component references from the four prefabs, which is the inverse of
        // GetWasdNoteByDirection.
        if (noteData == playerController.upwardAttackEffectPrefab.GetComponent<NoteData>())
            return "Upward";
        if (noteData == playerController.downwardAttackEffectPrefab.GetComponent<NoteData>())
            return "Downward";
        if (noteData == playerController.leftAttackEffectPrefab.GetComponent<NoteData>())
            return "Left";
        if (noteData == playerController.rightAttackEffectPrefab.GetComponent<NoteData>())
            return "Right";
        
        Debug.LogWarning($"[NoteComparer] Unable to determine attack direction for NoteData: {noteData.name}");
        return "Unknown";
    }

    public string GetInterval(int midiNote1, int midiNote2)
    {
        // The octave difference compares each note's own octave number, so 59 and 61 count as one
        // octave apart and are still named 長2度, because that value is only used when the remainder
        // is 0.
        int semitoneInterval = Math.Abs(midiNote2 - midiNote1);
        int octaveDifference = Math.Abs(midiNote2 / 12 - midiNote1 / 12);
        int actualInterval = semitoneInterval % 12;

        // For a remainder of 0, the result is unison when both notes share an octave and "N度違い"
        // otherwise, where N is the octave count; for example, 60 and 72 give "1度違い".
        string intervalName = actualInterval switch
        {
            0 => octaveDifference == 0 ? "完全1度" : $"{octaveDifference}度違い",
            1 => "短2度",
            2 => "長2度",
            3 => "短3度",
            4 => "長3度",
            5 => "完全4度",
            6 => "増4度/減5度",
            7 => "完全5度",
            8 => "短6度",
            9 => "長6度",
            10 => "短7度",
            11 => "長7度",
            _ => "不明",
        };

        Debug.Log($"インターバル計算:" +
                  $"\n  MIDI番号1: {midiNote1}" +
                  $"\n  MIDI番号2: {midiNote2}" +
                  $"\n  音程差（半音）: {semitoneInterval}" +
                  $"\n  オクターブ差: {octaveDifference}" +
                  $"\n  インターバル: {intervalName}");

        return intervalName;
    }

    private int NoteNameToMidiNote(string noteName)
    {
        if (enableDetailedLogging)
        {
            Debug.Log($"[NoteComparer] Converting Note Name: {noteName}");
        }

        // 音名を正規化
        string normalizedNoteName = noteName.Replace("Sharp", "#")
                                            .Replace("Flat", "b");

        // 調号を除去し、基本音名を取得
        string baseNote = normalizedNoteName.Replace("#", "").Replace("b", "").TrimEnd('0', '1', '2', '3', '4', '5', '6', '7', '8', '9');
        
        // 調号の判定
        int accidental = normalizedNoteName.Contains("#") ? 1 :
                         normalizedNoteName.Contains("b") ? -1 : 0;

        // 音名から数値への変換辞書（大文字小文字を無視）
        Dictionary<string, int> noteValues = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase)
        {
            { "C", 0 }, { "D", 2 }, { "E", 4 }, { "F", 5 }, { "G", 7 }, { "A", 9 }, { "B", 11 }
        };

        // オクターブの取得（デフォルトは4）
        int octave = 4;
        // Only the final character is read as the octave, and 4 is used when it is not a digit, so
        // "C#" is treated as C#4.
        if (char.IsDigit(normalizedNoteName[normalizedNoteName.Length - 1]))
        {
            octave = int.Parse(normalizedNoteName[normalizedNoteName.Length - 1].ToString());
        }

        // 基本音名の変換
        if (!noteValues.TryGetValue(baseNote, out int baseMidiNote))
        {
            // Letters outside C to B are logged and return 0, which then enters the interval
            // calculation as MIDI note 0.
            Debug.LogError($"[NoteComparer] 無効な音名: {noteName}");
            return 0;
        }

        // MIDI ノート番号の計算
        int midiNoteNumber = (octave + 1) * 12 + baseMidiNote + accidental;

        if (enableDetailedLogging)
        {
            Debug.Log($"[NoteComparer] Note Conversion Details:\n" +
                      $"  Original Note: {noteName}\n" +
                      $"  Normalized Note: {normalizedNoteName}\n" +
                      $"  Base Note: {baseNote}\n" +
                      $"  Accidental: {(accidental > 0 ? "Sharp" : accidental < 0 ? "Flat" : "Natural")}\n" +
                      $"  Octave: {octave}\n" +
                      $"  Base MIDI Note: {baseMidiNote}\n" +
                      $"  Final MIDI Note Number: {midiNoteNumber}");
        }

        // Example: "Bb3" strips to the base "B", has accidental -1 and octave 3, giving (3 + 1) *
        // 12 + 11 - 1 = 58. "CSharp4" becomes "C#4" and gives 61.
        return midiNoteNumber;
    }
}
