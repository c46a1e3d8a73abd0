/*
 * Models a note as a MIDI number with beat timing and velocity, plus the event types that place
 * notes in a measure. MusicalNote converts implicitly to and from its number and names itself
 * through the NoteName enum. NoteEvent adds its own timing, channel and pitch text, and derives
 * its end from its start.
 */
using System;
using System.Collections.Generic;
using NoteName = MidiRhythmLoader.NoteName;

namespace Chord
{
    // 音符データクラス
    [Serializable]
    public class MusicalNote
    {
        // 音符のピッチ（MIDI注記番号 0-127）
        public int note;
        // 拍位置（何拍目か 0.0～）
        public float beatPosition;
        // 長さ（拍数 1.0=4分音符、0.5=8分音符）
        public float duration;
        // 強さ（0.0～1.0=0～127=pp～ff）
        public float velocity;

        // コンストラクタ
        public MusicalNote(int note, float beatPosition, float duration, float velocity)
        {
            this.note = note;
            this.beatPosition = beatPosition;
            this.duration = duration;
            this.velocity = velocity;
        }

        public MusicalNote()
        {
            note = 0;
            beatPosition = 0f;
            duration = 0f;
            velocity = 0f;
        }

        /// <summary>
        /// A number with no named NoteName member prints as its digits, since enum ToString falls
        /// back to the numeric value.
        /// </summary>
        public override string ToString()
        {
            // note値をNoteNameに変換して名前を取得
            return ((NoteName)note).ToString();
        }

        // 音符の値を取得するメソッド
        public int GetNoteValue()
        {
            return note;
        }

        // 型変換のための暗黙的な演算子
        public static implicit operator int(MusicalNote note)
        {
            return note.note;
        }

        public static implicit operator MusicalNote(int noteValue)
        {
            // Only the pitch is set; position, duration and velocity stay at zero from the
            // parameterless constructor.
            return new MusicalNote { note = noteValue };
        }
    }

    // 小節イベントクラス
    [Serializable]
    public class MeasureEvent
    {
        public int measureNumber;
        public float startTime;
        public float endTime;
        public List<NoteEvent> notes = new List<NoteEvent>();
    }

    [Serializable]
    public class NoteEvent
    {
        public MusicalNote note { get; set; }
        public float beatPosition { get; set; }
        public float duration { get; set; }
        public float velocity { get; set; }
        public int channel { get; set; }
        public string pitch { get; set; }
        public float startTime { get; set; }
        public float endTime { get; set; }

        public NoteEvent()
        {
        }

        public NoteEvent(MusicalNote musicalNote, float beatPos, float dur, float vel, int chan = 0, string pitchStr = "", float start = 0f, float end = 0f)
        {
            note = musicalNote;
            beatPosition = beatPos;
            duration = dur;
            velocity = vel;
            channel = chan;
            pitch = pitchStr;
            startTime = start;
            // An end of 0 means derive it, so start 2 and duration 0.5 give end 2.5; an end passed
            // explicitly as 0 is replaced the same way.
            endTime = end == 0f ? start + dur : end;
        }

        /// <summary>
        /// 指定した基準時間からこの音価の絶対的な開始時間と終了時間を計算します。
        /// </summary>
        public void CalculateTimeSpan(float baseTime)
        {
            // Adds beatPosition to baseTime with no tempo scaling and overwrites times set by the
            // constructor: base 4, beat 1.5 and duration 0.5 give start 5.5 and end 6.
            startTime = baseTime + beatPosition;
            endTime = startTime + duration;
        }
    }
}
