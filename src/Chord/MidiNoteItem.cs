/*
 * Serializable MIDI note record holding a pitch name, start and length in seconds, velocity and
 * channel as plain public fields; nothing here checks their ranges.
 */
using System;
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
    // MIDI音符データクラス
    [Serializable]
    public class MidiNoteItem
    {
        public string pitch;        // ピッチ（例：「C」「D#」「G」など）
        public float startTime;     // 開始時間（秒）
        public float duration;      // 長さ（秒）
        public int velocity;        // 強さ（0-127）
        public int channel;         // MIDIチャンネル（0-15）
    }
}
