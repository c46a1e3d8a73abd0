/*
 * Shows, on a TextMeshPro label, how far a note played from a MIDI file lies from a comparison
 * note, as a semitone gap, an interval name, a quality word and a color. OnNotePlay is the entry
 * point: it supplies a default note list when none is given, picks the comparison note through a
 * chain of fallbacks, names the interval, looks up the nearest listed note and passes it all to
 * UpdateIntervalDisplay. NoteData built here stores pitch as an offset from MIDI 60, so lookups
 * add 60 before comparing with raw MIDI numbers. Awake and Start resolve the label, and Start
 * turns the component off when there is none.
 */
using UnityEngine;
using TMPro;
using System.Collections.Generic;
using System.Linq;

public class IntervalDisplay : MonoBehaviour
{
    // NoteDataをサブクラスとして定義
    [System.Serializable]
    public class NoteData
    {
        public string NoteName { get; set; }
        /// <summary>
        /// Holds pitch relative to MIDI 60 when built by CreateFromMidiNote, but OnNotePlay also
        /// accepts it as a raw MIDI number when matching.
        /// </summary>
        public int midiNote { get; set; }
        // デフォルトコンストラクタ
        public NoteData() { }

        public NoteData(string noteName, int midiNoteNumber)
        {
            NoteName = noteName;
            midiNote = midiNoteNumber;
        }

        /// <summary>
        /// Splits a MIDI number into pitch class and octave, with MIDI 60 in octave 4: for 62,
        /// index 2 gives "D" and 62 / 12 - 1 gives 4, so the name is "D4" and midiNote becomes 2.
        /// </summary>
        public static NoteData CreateFromMidiNote(int midiNoteNumber)
        {
            string[] noteNames = { "C", "C#", "D", "D#", "E", "F", "F#", "G", "G#", "A", "A#", "B" };
            int noteIndex = midiNoteNumber % 12;
            int octave = midiNoteNumber / 12 - 1;
            
            return new NoteData
            {
                NoteName = $"{noteNames[noteIndex]}{octave}",
                midiNote = midiNoteNumber - 60  // C4 (MIDI 60) を基準に調整
            };
        }
    }

    [Header("デバッグ設定")]
    public bool enableDetailedLogging = true;
    [Header("インターバル表示設定")]
    [Tooltip("インターバル情報を表示するTextMeshProコンポーネント")]
    public TextMeshProUGUI intervalText;

    /// <summary>
    /// Only DetailedInterval produces text; every other value makes UpdateIntervalDisplay write an
    /// empty string.
    /// </summary>
    [Tooltip("表示するインターバルの種類")]
    public IntervalType displayType = IntervalType.DetailedInterval;
    
    // 表示するインターバル情報の種類
    public enum IntervalType
    {
        Semitones,      // 半音数
        Octaves,        // オクターブ数
        Frequency,      // 周波数比
        NoteName,       // 音程の名称
        DetailedInterval // 詳細な音程情報
    }

    [Header("スタイル設定")]
    [Tooltip("テキストの色")]
    public Color textColor = Color.white;
    
    [Tooltip("テキストのサイズ")]
    [Range(10f, 50f)]
    public float fontSize = 24f;

    /// <summary>
    /// Upper bound, in semitones, of the "ほぼ一致" yellow band; it is tested before the fixed bounds 3
    /// and 6, so a value of 3 or more leaves the orange "近似" band empty.
    /// </summary>
    [Tooltip("許容可能な音程の偏差")]
    public int intervalDeviationTolerance = 1;

    private void Awake()
    {
        Debug.Log($"[IntervalDisplay] Awake called on {gameObject.name}");

        // TextMeshProコンポーネントの取得
        if (intervalText == null)
        {
            // Falls back to a label on the same GameObject when none was assigned in the
            // Inspector.
            intervalText = GetComponent<TextMeshProUGUI>();
        }
        
        // デバッグ用にコンポーネントの存在を確認
        Debug.Log($"[IntervalDisplay] IntervalText component found: {intervalText != null}");
    }

    private void Start()
    {
        Debug.Log($"[IntervalDisplay] Start called on {gameObject.name}");

        // コンポーネントの存在を再確認
        if (intervalText == null)
        {
            intervalText = GetComponent<TextMeshProUGUI>();
            Debug.Log($"[IntervalDisplay] Attempting to find IntervalText in Start: {intervalText != null}");
        }

        // 初期化時のnullチェック
        if (intervalText == null)
        {
            Debug.LogError($"[IntervalDisplay] CRITICAL: No TextMeshProUGUI found on {gameObject.name}");
            // Turning the component off stops its Unity callbacks, but public methods such as
            // OnNotePlay can still be called, which is why UpdateIntervalDisplay checks the label
            // again.
            enabled = false; // コンポーネントを無効化
            return;
        }

        // Applies the Inspector color and size once; the color is replaced by the quality color on
        // every UpdateIntervalDisplay call.
        UpdateTextStyle();
        Debug.Log("[IntervalDisplay] Text style updated successfully");
    }
    
    /// <summary>
    /// 2つの音符間の音程名を計算
    /// </summary>
    private string CalculateIntervalName(int midiNoteA, int midiNoteB)
    {
        // The absolute value makes order irrelevant and the remainder folds compound intervals
        // into one octave: 60 and 76 differ by 16, giving 4 and "長3度"; 60 and 72 give 0 and
        // "完全1度".
        int semitoneDifference = Mathf.Abs(midiNoteA - midiNoteB) % 12;
        
        // 音程名の辞書的な判定
        switch (semitoneDifference)
        {
            case 0:  return "完全1度";
            case 1:  return "短2度";
            case 2:  return "長2度";
            case 3:  return "短3度";
            case 4:  return "長3度";
            case 5:  return "完全4度";
            case 6:  return "減5度/増4度";
            case 7:  return "完全5度";
            case 8:  return "短6度";
            case 9:  return "長6度";
            case 10: return "短7度";
            case 11: return "長7度";
            default: return "不明な音程";
        }
    }
    
    /// <summary>
    /// Returns the entry nearest in pitch to a raw MIDI number, comparing midiNote + 60 against it.
    /// Entries whose names contain one of the four direction words form a preferred pool, and the
    /// whole list is searched only when that pool is empty. OrderBy keeps list order on ties, so
    /// the earlier of two equally near entries wins.
    /// </summary>
    private NoteData FindClosestNoteData(int midiNoteNumber, List<NoteData> noteDataList)
    {
        if (noteDataList == null || noteDataList.Count == 0)
        {
            Debug.LogWarning("[IntervalDisplay] NoteDataListが空または無効です");
            return null;
        }

        // 入力されたMIDIノート番号をデバッグ出力
        Debug.Log($"[FindClosestNoteData] 入力MIDI Note: {midiNoteNumber}");

        // NoteDataListの中身を詳細に出力
        foreach (var nd in noteDataList)
        {
            Debug.Log($"  Available Note: Name={nd.NoteName}, MIDINote={nd.midiNote}, MIDINote+60={nd.midiNote + 60}");
        }

        // WASD音符を抽出
        var wasdNotes = noteDataList.Where(nd => 
            nd.NoteName.Contains("Upward") || 
            nd.NoteName.Contains("Downward") || 
            nd.NoteName.Contains("Left") || 
            nd.NoteName.Contains("Right")
        ).ToList();
        
        Debug.Log($"[FindClosestNoteData] WASD音符の数: {wasdNotes.Count}");

        if (wasdNotes.Any())
        {
            // For input 64, entries with midiNote 2 (MIDI 62) and 5 (MIDI 65) lie 2 and 1 away, so
            // the second is chosen.
            var selectedNote = wasdNotes.OrderBy(nd => Mathf.Abs((nd.midiNote + 60) - midiNoteNumber)).First();
            Debug.Log($"[FindClosestNoteData] 選択されたWASD音符: {selectedNote.NoteName}, MIDI: {selectedNote.midiNote}");
            return selectedNote;
        }
        else
        {
            var selectedNote = noteDataList.OrderBy(nd => Mathf.Abs((nd.midiNote + 60) - midiNoteNumber)).First();
            Debug.Log($"[FindClosestNoteData] 選択されたMIDI音符: {selectedNote.NoteName}, MIDI: {selectedNote.midiNote}");
            return selectedNote;
        }
    }
    
/// <summary>
/// midifileNoteNumber is a raw MIDI number and CurrentNowAttackNote uses -1 for none. A non-null
/// but empty list passed in receives the default entry itself, since the caller's list object is
/// the one filled.
/// </summary>
public void OnNotePlay(
    int midifileNoteNumber, 
    int[] midiNoteNumbers, 
    int CurrentNowAttackNote = -1, 
    List<NoteData> noteDataList = null)
{
    // デフォルトのNoteDataListを初期化
    noteDataList = noteDataList ?? new List<NoteData>();
    
    // デフォルトのNoteDataを追加
    if (noteDataList.Count == 0)
    {
        // The default is built from the file note, so when the attack note equals it the match
        // below succeeds: file note 64 with attack 64 yields midiNote 4, and 4 + 60 matches.
        var defaultNoteData = CreateDefaultNoteData(midifileNoteNumber);
        if (defaultNoteData != null)
        {
            noteDataList.Add(defaultNoteData);
        }
    }

        // 呼び出し元の情報を詳細に出力
        Debug.Log($"[IntervalDisplay] OnNotePlay 呼び出し元情報:\n" + 
                  $"  スタックトレース: {System.Environment.StackTrace}");

        // OnNotePlayメソッドが呼ばれた際の詳細ログ
        Debug.Log($"[IntervalDisplay] OnNotePlay 詳細:\n" +
                  $"  GameObject: {gameObject.name}\n" +
                  $"  MIDI File Note Number: {midifileNoteNumber}\n" + 
                  $"  MIDI Notes Count: {midiNoteNumbers?.Length ?? 0}\n" +
                  $"  Note Data Count: {noteDataList?.Count ?? 0}\n" +
                  $"  Now Attack Note: {CurrentNowAttackNote}");

        // noteDataListの中身を出力
        if (noteDataList != null)
        {
            Debug.Log("[IntervalDisplay] NoteDataList の内容:");
            foreach (var noteData in noteDataList)
            {
                Debug.Log($"  NoteData: Name={noteData.NoteName}, MIDINote={noteData.midiNote}, MIDINote+60={noteData.midiNote + 60}");
            }
        }

        // CurrentNowAttackNote に基づいて NoteData を探す
        NoteData wasdNoteData = null;
        if (noteDataList != null && noteDataList.Count > 0)
        {
            // Matches either encoding of midiNote, as an offset from C4 or as a raw MIDI number.
            // An offset of 0 also matches an attack note of 0; the -1 "no attack note" matches none.
            wasdNoteData = noteDataList.FirstOrDefault(nd => CurrentNowAttackNote != -1 &&
                (nd.midiNote + 60 == CurrentNowAttackNote || nd.midiNote == CurrentNowAttackNote)
            );
            
            // 一致する NoteData が見つからない場合の追加デバッグ
            if (wasdNoteData == null)
            {
                Debug.LogWarning("[IntervalDisplay] 一致するNoteDataが見つかりませんでした。" +
                    $"CurrentNowAttackNote: {CurrentNowAttackNote}");
            }
        }

        // WASD楽器の音符を取得（音符データが存在しない場合のフォールバック処理）
        int wasdMidiNote = wasdNoteData != null 
            ? (wasdNoteData.midiNote + 60)  // NoteDataのmidiNoteに60(C4基準)を足して正しいMIDIノート番号を取得
            : (CurrentNowAttackNote != -1 
                ? CurrentNowAttackNote 
                : (midiNoteNumbers != null && midiNoteNumbers.Length > 0 
                    ? midiNoteNumbers[0] 
                    : midifileNoteNumber));

        // 最も近い音符データを検索
        NoteData closestNoteData = FindClosestNoteData(midifileNoteNumber, noteDataList);
        
        // 詳細な音程情報を計算
        string intervalName = CalculateIntervalName(midifileNoteNumber, wasdMidiNote);
        
        // 表示を更新
        UpdateIntervalDisplay(
            midifileNoteNumber,  // MIDIファイルから再生された音符
            closestNoteData,     // マッチしたWASD音符
            Mathf.Abs(midifileNoteNumber - wasdMidiNote),  // 音程の差異
            intervalName         // 音程の名称
        );

        Debug.Log($"[IntervalDisplay] インターバル計算の詳細:" +
                  $"\n  WASD MIDI Note: {wasdMidiNote}" +
                  $"\n  使用したNoteData: {(wasdNoteData != null ? wasdNoteData.NoteName : "なし")}" +
                  $"\n  Interval Calculation Note: {wasdMidiNote}" +
                  $"\n  Interval Difference: {Mathf.Abs(midifileNoteNumber - wasdMidiNote)}" +
                  $"\n  Interval Name: {intervalName}");
    }

    // デフォルトNoteData生成メソッド
    private NoteData CreateDefaultNoteData(int midiNoteNumber)
    {
        return NoteData.CreateFromMidiNote(midiNoteNumber);
    }
    /// <summary>
    /// Renders the file note's name, the given entry's name or "未設定" when it is null, the gap, the
    /// interval name and a quality word. The gap drives both quality and color and is not folded by
    /// octave, so OnNotePlay can show "完全1度" for 60 against 72 while scoring 12 in magenta; the
    /// entry shown comes from FindClosestNoteData, not from the note the gap was measured against.
    /// </summary>
    public void UpdateIntervalDisplay(int midiNote, NoteData wasdNoteData, int intervalDifference, string interval)
    {
        // nullチェック
        if (intervalText == null)
        {
            Debug.LogError("[IntervalDisplay] Cannot update display - IntervalText is null!");
            return;
        }

        // MIDI音符名の生成
        string[] noteNames = { "C", "C#", "D", "D#", "E", "F", "F#", "G", "G#", "A", "A#", "B" };
        // Same pitch-class and octave formula as CreateFromMidiNote on the raw number: 69 gives
        // "A4".
        int noteIndex = midiNote % 12;
        int octave = midiNote / 12 - 1;
        string midiNoteName = $"{noteNames[noteIndex]}{octave}";

        // WASD音符名の取得
        string wasdNoteName = wasdNoteData != null ? wasdNoteData.NoteName : "未設定";

        // 色を取得
        Color intervalColor = GetIntervalColor(intervalDifference);

        // 詳細表示の生成
        string displayText = displayType == IntervalType.DetailedInterval
            ? $"音程詳細:\n" +
              $"音符: {midiNoteName}(MIDI) → {wasdNoteName}(WASD)\n" +
              $"半音差: {intervalDifference}\n" +
              $"音程の質: {interval}\n" +
              $"精度: {GetIntervalQuality(intervalDifference)}"
            : string.Empty;

        Debug.Log($"[IntervalDisplay] 音程表示:\n" +
                  $"  MIDI音符: {midiNoteName}\n" +
                  $"  WASD音符: {wasdNoteName}\n" +
                  $"  半音差: {intervalDifference}\n" +
                  $"  音程: {interval}");

        // TextMeshProUGUIコンポーネントの更新
        intervalText.text = displayText;
        intervalText.color = intervalColor;
    }

    /// <summary>
    /// Maps a gap of 0–11 straight to a name without folding, so 12 or more gives "不明な音程".
    /// </summary>
    private string GetIntervalName(int interval)
    {
        switch (interval)
        {
            case 0:  return "完全1度";
            case 1:  return "短2度";
            case 2:  return "長2度";
            case 3:  return "短3度";
            case 4:  return "長3度";
            case 5:  return "完全4度";
            case 6:  return "減5度/増4度";
            case 7:  return "完全5度";
            case 8:  return "短6度";
            case 9:  return "長6度";
            case 10: return "短7度";
            case 11: return "長7度";
            default: return "不明な音程";
        }
    }

    /// <summary>
    /// With the default tolerance of 1: 0 is exact, 1 "ほぼ一致", 2–3 "近似", 4–6 "やや遠い", 7 and above
    /// "大きく異なる". GetIntervalColor uses the same bounds, so both must change together to keep text
    /// and color in step.
    /// </summary>
    private string GetIntervalQuality(int intervalDifference)
    {
        if (intervalDifference == 0)
            return "完全一致";
        else if (intervalDifference <= intervalDeviationTolerance)
            return "ほぼ一致";
        else if (intervalDifference <= 3)
            return "近似";
        else if (intervalDifference <= 6)
            return "やや遠い";
        else
            return "大きく異なる";
    }

    /// <summary>
    /// Green, yellow, orange, red and magenta follow the quality bands in the same order.
    /// </summary>
    private Color GetIntervalColor(int intervalDifference)
    {
        if (intervalDifference == 0)
            return Color.green;  // 完全一致
        else if (intervalDifference <= intervalDeviationTolerance)
            return Color.yellow;  // ほぼ一致
        else if (intervalDifference <= 3)
            return new Color(1f, 0.5f, 0f);  // オレンジ: 近似
        else if (intervalDifference <= 6)
            return Color.red;  // 赤: やや遠い
        else
            return Color.magenta;  // マゼンタ: 大きく異なる
    }

    private void UpdateTextStyle()
    {
        if (intervalText == null) return;

        intervalText.color = textColor;
        intervalText.fontSize = fontSize;
    }

    /// <summary>
    /// Takes effect on the next UpdateIntervalDisplay call; the current text is not redrawn.
    /// </summary>
    public void SetDisplayType(IntervalType newType)
    {
        displayType = newType;
    }
}
