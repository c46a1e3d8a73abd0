/*
 * Holds a score as measures of notes and answers time-based queries on it. UpdateAllNotes
 * refreshes the stored allNotes and noteEvents from measures and has to run after measures change;
 * the query methods read measures directly, turning each note's fractional beatPosition and
 * duration into absolute times with its measure's startTime and length. Time lookups treat a
 * measure as the half-open span from startTime to endTime, and where measures overlap, as they do
 * with several channels, the first one in list order is used.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using NoteName = MidiRhythmLoader.NoteName;

namespace Chord
{
    [CreateAssetMenu(fileName = "NewMusicScore", menuName = "Music/Score")]
    public class MusicScore : ScriptableObject
    {
        public string songName;
        public float bpm;
        public int beatsPerMeasure = 4;
        public List<Measure> measures = new List<Measure>();

        // 個別のノートリストを直接保存
        public List<Note> allNotes = new List<Note>();
        /// <summary>
        /// Snapshot built by GetNoteEvents inside UpdateAllNotes; it goes stale if measures change
        /// afterwards.
        /// </summary>
        public List<NoteEvent> noteEvents = new List<NoteEvent>();

        public void UpdateAllNotes()
        {
            // 全ての小節からノートを収集
            allNotes = measures.SelectMany(m => m.notes).ToList();

            // ノートイベントも更新
            noteEvents = GetNoteEvents();
        }

        // 実際の時間での現在の音楽コンテキストを取得
        public (MeasureEvent measure, NoteEvent note) GetCurrentMusicContext(float currentTime)
        {
            var currentMeasure = measures.FirstOrDefault(m =>
                currentTime >= m.startTime && currentTime < m.endTime);

            if (currentMeasure == null)
                return (null, null);

            var timeInMeasure = currentTime - currentMeasure.startTime;
            // Expressed as a fraction of the measure, the same scale as Note.beatPosition: time
            // 496 in a measure from 400 to 784 gives 0.25.
            var beatPosition = timeInMeasure / (currentMeasure.endTime - currentMeasure.startTime);
            // Ties keep the earlier note because OrderBy is stable; a measure with no notes yields
            // a null closest note.
            var closestNote = currentMeasure.notes
               .OrderBy(n => System.Math.Abs(n.beatPosition - beatPosition))
               .FirstOrDefault();

            return (
               MusicTypeConverter.ToMeasureEvent(currentMeasure),
               MusicTypeConverter.ToNoteEvent(closestNote)
            );
        }

        public MeasureEvent GetCurrentMeasure(float currentTime)
        {
            var currentMeasure = measures.FirstOrDefault(m => currentTime >= m.startTime && currentTime < m.endTime);
            if (currentMeasure == null)
                return null;
            return MusicTypeConverter.ToMeasureEvent(currentMeasure);
        }

        /// <summary>
        /// Places each note from its own measure's startTime, so gaps between measures are kept and
        /// channels run in parallel.
        /// </summary>
        public List<NoteEvent> GetNoteEvents()
        {
            var events = new List<NoteEvent>();

            // 全ノートを収集する際に小節の開始時間を加味する
            foreach (var measure in measures)
            {
                foreach (var note in measure.notes)
                {
                    // The measure length scales both the start and the end: a note at 0.5 lasting
                    // 0.25 in a 384-tick measure runs from 192 to 288.
                    var noteEvent = new NoteEvent
                    {
                        note = new MusicalNote(
                               note.note,
                               note.beatPosition,
                               note.duration,
                               note.velocity
                               ),
                        beatPosition = note.beatPosition,
                        duration = note.duration,
                        velocity = note.velocity,
                        startTime = measure.startTime + note.beatPosition * (measure.endTime - measure.startTime),
                        endTime = measure.startTime + (note.beatPosition + note.duration) * (measure.endTime - measure.startTime),
                        pitch = ((NoteName)note.note).ToString()
                    };
                    events.Add(noteEvent);
                }
            }

            return events;
        }

        public List<NoteEvent> GetCurrentlyPlayingNotes(float currentTime)
        {
            // 現在のタイムスタンプで再生中のノートを取得
            return GetNoteEvents()
               .Where(note =>
                    note.startTime <= currentTime &&
                    note.endTime >= currentTime)
               .ToList();
        }

        /// <summary>
        /// Picks the loudest note sounding at currentTime; OrderByDescending is stable, so among
        /// equal velocities the note from the earliest measure in the list wins.
        /// </summary>
        public NoteEvent GetMostProminentNote(float currentTime)
        {
            var playingNotes = GetCurrentlyPlayingNotes(currentTime);

            if (playingNotes.Count == 0)
                return null;

            // ベロシティが最大のノートを返す
            return playingNotes
               .OrderByDescending(note => note.velocity)
               .FirstOrDefault();
        }
    }
}
