/*
 * A component that pairs a MIDI note number with a note name. NoteComparer reads both values from
 * attack prefabs. The two static factories each create a new GameObject named after the note and
 * attach a NoteData with both values filled in.
 */
using UnityEngine;

[System.Serializable]
public class NoteData : MonoBehaviour
{
    // 音符の基本情報
    [Tooltip("MIDIノート番号")]
    public int midiNote;

    // 公開プロパティ
    public string name 
    { 
        // Hides UnityEngine.Object.name, so reading name through a NoteData-typed reference
        // returns NoteName instead of the GameObject's name.
        get { return NoteName; } // NoteNameと同じ値を返す
    }
    
    /// <summary>
    /// This is an auto-property without SerializeField, so Unity does not save it with a prefab.
    /// NoteComparer's runtime lookup fills empty names from midiNote.
    /// </summary>
    [field: Tooltip("音符の名前")]
    public string NoteName { get; set; } = string.Empty;

    // デフォルトコンストラクタ（Unityシリアライゼーション用）
    public NoteData() { }

    // コンストラクタ
    public NoteData(int midiNoteNumber, string noteName = "")
    {
        midiNote = midiNoteNumber;
        NoteName = noteName;
    }

    // MIDIノート番号から音符を作成するスタティックメソッド
    public static NoteData CreateFromMidiNote(int midiNote)
    {
        // 音名の配列
        string[] notes = {
            "C", "C#", "D", "D#", "E", "F",
            "F#", "G", "G#", "A", "A#", "B"
        };
        
        // MIDIノート番号から音名とオクターブを計算
        int octave = (midiNote / 12) - 1;
        // Example: 61 gives index 1 and octave 4, so the object is named "Note_C#4" and its
        // NoteName is "C#4".
        int noteIndex = midiNote % 12;
        string noteName = notes[noteIndex];

        // GameObjectを作成して、NoteDataコンポーネントを追加
        GameObject noteObject = new GameObject($"Note_{noteName}{octave}");
        NoteData noteData = noteObject.AddComponent<NoteData>();
        
        noteData.NoteName = $"{noteName}{octave}";
        noteData.midiNote = midiNote;

        return noteData;
    }

    // ランタイムでNoteDataを探索・作成する拡張メソッド群
    public static NoteData FromMidiNote(int midiNote)
    {
        // 音名の配列
        string[] notes = {
            "C", "C#", "D", "D#", "E", "F",
            "F#", "G", "G#", "A", "A#", "B"
        };
        
        // MIDIノート番号から音名とオクターブを計算
        int octave = (midiNote / 12) - 1;
        // Same computation as CreateFromMidiNote. Both add the component to a new GameObject with
        // no parent in the active scene.
        int noteIndex = midiNote % 12;
        string noteName = notes[noteIndex];

        // GameObjectを作成して、NoteDataコンポーネントを追加
        GameObject noteObject = new GameObject($"Note_{noteName}{octave}");
        NoteData noteData = noteObject.AddComponent<NoteData>();
        
        noteData.NoteName = $"{noteName}{octave}";
        noteData.midiNote = midiNote;

        return noteData;
    }
}
