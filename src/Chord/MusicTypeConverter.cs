/*
 * Maps the serializable Note and Measure shapes to and from NoteEvent and MeasureEvent through
 * extension methods. Measures copy their number and time bounds and convert each note in order.
 * Notes reduce to the nested pitch number in one direction and rebuild a MusicalNote from their
 * four values in the other.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Chord;

using UnityEngine;
using Melanchall.DryWetMidi.Composing;
using Melanchall.DryWetMidi.Core;
using Melanchall.DryWetMidi.Common;
using Melanchall.DryWetMidi.Multimedia;
using Melanchall.DryWetMidi.Interaction;
using Melanchall.DryWetMidi.Standards;

namespace Chord
{
    // 共通の音符とメジャークラス
    [Serializable]
    public class Note
    {
        public int note;
        public float beatPosition;
        public float duration;
        public int velocity;
    }

    [Serializable]
    public class Measure
    {
        public int measureNumber;
        public float startTime;
        public float endTime;
        public List<Note> notes;
    }

    // クラス間の変換ヘルパー
    public static class MusicTypeConverter
    {
        public static Measure ToMeasure(this MeasureEvent measureEvent)
        {
            return new Measure
            {
                measureNumber = measureEvent.measureNumber,
                startTime = measureEvent.startTime,
                endTime = measureEvent.endTime,
                notes = measureEvent.notes.Select(n => n.ToNote()).ToList()
            };
        }

        /// <summary>
        /// Velocity is cast to int, which truncates toward zero, so 99.8 becomes 99; channel, pitch
        /// and times on the event are not carried over.
        /// </summary>
        public static Note ToNote(this NoteEvent noteEvent)
        {
            return new Note
            {
                note = noteEvent.note.note,
                beatPosition = noteEvent.beatPosition,
                duration = noteEvent.duration,
                velocity = (int)noteEvent.velocity
            };
        }

        /// <summary>
        /// A null note yields null, so a converted measure list can hold null entries in its place;
        /// channel, pitch, startTime and endTime stay at their defaults, because the object
        /// initializer uses the parameterless constructor and skips the endTime derivation.
        /// </summary>
        public static NoteEvent ToNoteEvent(this Note note)
        {
            if (note == null)
            {
                return null;
            }

            return new NoteEvent
            {
                note = new MusicalNote(note.note, note.beatPosition, note.duration, note.velocity),
                beatPosition = note.beatPosition,
                duration = note.duration,
                velocity = note.velocity
            };
        }

        public static MeasureEvent ToMeasureEvent(this Measure measure)
        {
            return new MeasureEvent
            {
                measureNumber = measure.measureNumber,
                startTime = measure.startTime,
                endTime = measure.endTime,
                notes = measure.notes.Select(n => n.ToNoteEvent()).ToList()
            };
        }
    }
}
