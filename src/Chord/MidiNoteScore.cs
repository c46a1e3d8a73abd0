/*
 * Turns a flat list of MIDI note items into a MusicScore asset: items are grouped by channel, each
 * channel's notes are sorted by start time and cut into consecutive 384-tick measures, and each
 * note's position and length are stored as fractions of a measure. All channels' measures go into
 * the one measures list, each channel numbering its own from 1, and UpdateAllNotes runs last so
 * the score's flattened note list and timed events match the measures.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using System;

namespace Chord
{
    // MIDIのNoteScoreを変換するクラス
    [Serializable]
    public class MidiNoteScore
    {
        /// <summary>
        /// Source notes; startTime and duration are read as ticks, with 384 ticks to a measure.
        /// </summary>
        public List<MidiNoteItem> items;

        public MusicScore ConvertToMusicScore()
        {
            MusicScore musicScore = ScriptableObject.CreateInstance<MusicScore>();
            musicScore.songName = "AAA";
            musicScore.bpm = 120;
            musicScore.beatsPerMeasure = 4;
            
            // An empty list gives no groups, so no measures are added and First below is never
            // reached.
            Dictionary<int, List<MidiNoteItem>> notesByChannel = 
                items.GroupBy(item => item.channel).ToDictionary(g => g.Key, g => g.ToList());

            foreach (var channel in notesByChannel.Keys)
            {
                var channelNotes = notesByChannel[channel].OrderBy(n => n.startTime).ToList();
                // The measure grid starts at the channel's first note, not at zero: notes at 100,
                // 200 and 500 give measure 1 from 100 and measure 2 from 500, where 500 sits at
                // beatPosition 0.
                float measureStartTime = channelNotes.First().startTime;
                List<Note> currentMeasureNotes = new List<Note>();
                int measureNumber = 1;

                foreach (var midiNote in channelNotes)
                {
                    // The boundary check comes before the note is added, so the note that crosses
                    // 384 ticks closes the current measure and opens the next one at beatPosition 0.
                    // A measure only closes when a note arrives, and always after 384 ticks; a gap
                    // of 800 ticks leaves no measure between that end and the note.
                    if (midiNote.startTime - measureStartTime >= 384f) // 4拍経ったら新しい小節
                    {
                        Measure newMeasure = new Measure
                        {
                            measureNumber = measureNumber,
                            startTime = measureStartTime,
                            endTime = measureStartTime + 384f,
                            notes = new List<Note>(currentMeasureNotes)
                        };

                        musicScore.measures.Add(newMeasure);
                        measureNumber++;
                        measureStartTime = midiNote.startTime;
                        currentMeasureNotes.Clear();
                    }

                    int noteValue = ConvertPitchToNoteValue(midiNote.pitch);
                    
                    // A note at 592 in a measure starting at 400 gets beatPosition 0.5; a 96-tick
                    // note gets duration 0.25, and duration can exceed 1 for a note longer than a
                    // measure.
                    Note note = new Note
                    {
                        note = noteValue,
                        beatPosition = (midiNote.startTime - measureStartTime) / 384f, // 4/4拍子前提: 1小節=4拍
                        duration = midiNote.duration / 384f,
                        velocity = midiNote.velocity
                    };

                    currentMeasureNotes.Add(note);
                }

                // 最後の小節処理
                if (currentMeasureNotes.Any())
                {
                    // The final measure is 384 ticks long too, the scale of its note positions.
                    Measure lastMeasure = new Measure
                    {
                        measureNumber = measureNumber,
                        startTime = measureStartTime,
                        endTime = measureStartTime + 384f,
                        notes = new List<Note>(currentMeasureNotes)
                    };
                    musicScore.measures.Add(lastMeasure);
                }
            }

            musicScore.UpdateAllNotes();
            return musicScore;
        }

        // ピッチを音階値に変換（仮の実装）
        private int ConvertPitchToNoteValue(string pitch)
        {
            // Note names without an octave and names with octave 4 map to the same values from 0
            // to 11; any other string, including other octaves, maps to 0.
            return pitch switch
            {
                "C" => 0, "C#" => 1, "D" => 2, "D#" => 3, "E" => 4, "F" => 5,
                "F#" => 6, "G" => 7, "G#" => 8, "A" => 9, "A#" => 10, "B" => 11,
                "C4" => 0, "C#4" => 1, "D4" => 2, "D#4" => 3, "E4" => 4, "F4" => 5,
                "F#4" => 6, "G4" => 7, "G#4" => 8, "A4" => 9, "A#4" => 10, "B4" => 11,
                _ => 0
            };
        }
    }
}
