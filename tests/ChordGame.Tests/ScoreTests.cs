// Tests the score side of the game: MIDI loading and its queries, notes fired with the music, Space judgement, timeline markers, the Chord score and note names.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Chord;
using TMPro;
using UnityEngine;
using UnityEngine.Timeline;
using Xunit;

namespace ChordGame.Tests
{
    /// <summary>
    /// Each test builds a Game, usually from a MIDI file written for it, advances frames with
    /// EngineHost and checks the loader's answers, game.Log lines or objects in the scene.
    /// </summary>
    public class ScoreTests
    {
        /// <summary>
        /// Names of the cloned attack-effect objects; Clones counts transforms with these names, so
        /// a spawned effect shows as a rise of one between two counts.
        /// </summary>
        private static readonly string[] Equipment = { "PianoC(Clone)", "GuitarE(Clone)", "BassG(Clone)", "LockOnA(Clone)" };

        // Notes at the given beats (120 bpm, velocity 100) on the given DryWetMidi channel, one MIDI track per array.
        private static string WriteTracks(params (float beat, int note, int channel)[][] tracks)
        {
            // Type 1 file at 480 ticks per quarter note, which is why a beat is converted to ticks
            // as beat * 480.
            var events = new NAudio.Midi.MidiEventCollection(1, 480);
            // The first track holds only the tempo: 500000 microseconds per quarter note is 120
            // bpm, so beat 2 lands at 1.0 s.
            events.AddTrack(new List<NAudio.Midi.MidiEvent> { new NAudio.Midi.TempoEvent(500000, 0) });
            foreach (var track in tracks)
            {
                var list = new List<NAudio.Midi.MidiEvent>();
                foreach (var (beat, note, channel) in track)
                {
                    // NAudio numbers channels from 1, hence channel + 1; the 240-tick length is
                    // half a beat, 0.25 s at this tempo.
                    var on = new NAudio.Midi.NoteOnEvent((long)(beat * 480), channel + 1, note, 100, 240);
                    list.Add(on);
                    // The paired note-off lies 240 ticks after the note-on, giving every note its
                    // end.
                    list.Add(on.OffEvent);
                }
                // On and off events of overlapping notes would otherwise be out of order, so the
                // track is sorted by absolute time before it is added.
                events.AddTrack(list.OrderBy(e => e.AbsoluteTime).ToList());
            }
            events.PrepareForExport();
            // A fresh GUID in the name keeps files from separate calls or parallel tests apart.
            string path = Path.Combine(Path.GetTempPath(), $"chordgame-ta-{System.Guid.NewGuid():N}.mid");
            NAudio.Midi.MidiFile.Export(path, events);
            return path;
        }

        /// <summary>
        /// Counts matching lines, not occurrences: two matches on one line count once.
        /// </summary>
        private static int Count(string log, string text) => log.Split('\n').Count(l => l.Contains(text));

        /// <summary>
        /// Counts every clone in the scene, so a test compares a count before and after a frame to
        /// see a single spawn.
        /// </summary>
        private static int Clones() => Game.FindAll<Transform>().Count(t => Equipment.Contains(t.gameObject.name));

        private static Measure Bar(int number, float start, float end, params Chord.Note[] notes) =>
            new Measure { measureNumber = number, startTime = start, endTime = end, notes = notes.ToList() };

        /// <summary>
        /// The first tuple changes the tempo at beat 4 to 60 bpm; each later tuple is beat, note
        /// and velocity.
        /// </summary>
        [Fact]
        public void LoadsScoreWithTempoChangeAndAnswersQueries()
        {
            // 120 bpm until beat 4, then 60 bpm: beat 5 is at 2 s + 1 s.
            using var game = new Game(Midi.Write((4f, 60), (1f, 61, 100), (2f, 64, 50), (5f, 67, 90)), "GameScene");
            var loader = Game.Find<MidiRhythmLoader>();

            var score = loader.GetMusicScore();
            // MIDI 61 is spelled "CSharp4" by the loader, not with '#'.
            Assert.Equal(new[] { "CSharp4", "E4", "G4" }, score.Select(n => n.NoteName));
            // Beat 1 is 0.5 s and beat 2 is 1.0 s at 120 bpm; beat 5 is 2 s for the first four
            // beats plus 1 s for one beat at 60 bpm.
            Assert.Equal(new[] { 0.5f, 1f, 3f }, score.Select(n => n.StartTime));
            // Every note lasts half a beat: 0.25 s at 120 bpm, 0.5 s at 60 bpm.
            Assert.Equal(new[] { 0.25f, 0.25f, 0.5f }, score.Select(n => n.Duration));
            Assert.Equal(new byte[] { 100, 50, 90 }, score.Select(n => n.Velocity));
            // All notes come out on channel 1, one of the channels the loader keeps.
            Assert.All(score, n => Assert.Equal(1, n.Channel));

            // At 1.05 s only E4 (1.0 to 1.25 s) sounds; C#4 ended at 0.75 s.
            Assert.Equal("E4", Assert.Single(loader.GetNotesAtTime(1.05f)).NoteName);
            // Both ends count: C#4 starting at 0.5 s and E4 starting at 1.0 s are both in the
            // range.
            Assert.Equal(2, loader.GetNotesInTimeRange(0.5f, 1f).Count);
            // 2.2 s is 1.2 s after E4's start and 0.8 s before G4's, so G4 is nearer.
            Assert.Equal("G4", loader.GetNearestNote(2.2f).NoteName);
            // 0.7 s lies within C#4's 0.5 to 0.75 s.
            Assert.Equal("CSharp4", Assert.Single(loader.GetCurrentlyPlayingNotes(0.7f)).NoteName);
            // 2.95 s is 0.05 s before G4's attack and counts as on the beat; 2.0 s is a full
            // second from both E4 and G4 and does not.
            Assert.True(loader.IsAttackOnBeat(2.95f));
            Assert.False(loader.IsAttackOnBeat(2f));

            // Past the starts at 0.5 and 1.0 s but not 3.0 s, so only the first two notes are
            // flagged as played.
            EngineHost.Wait(1.2f);
            Assert.Equal(new[] { true, true, false }, score.Select(n => n.IsPlayed));
            loader.ResetNotePlayStatus();
            Assert.All(loader.GetMusicScore(), n => Assert.False(n.IsPlayed));
        }

        [Fact]
        public void NotesFireOnceWithEffectShakeLightAndInterval()
        {
            using var game = new Game(Midi.Write((1f, 61, 100), (2f, 64, 50)), "GameScene");
            var loader = Game.Find<MidiRhythmLoader>();
            var fired = new List<string>();
            // Records each fired note's name, so the count shows whether a note fired more than
            // once.
            loader.OnNotePlay += (note, time) => fired.Add(note.NoteName);

            while (fired.Count == 0 && Time.time < 1f) EngineHost.Step();
            // Velocity 100 > 64: the loader spawns its attack effect twice (trigger loop and listener).
            Assert.Equal(2, Game.FindAll<Transform>().Count(t => t.gameObject.name == "PianoC(Clone)"));
            // The shaker's private timer is read by reflection; a positive value means a shake
            // began on the note's frame.
            Assert.True(Game.Field<float>(Game.Find<CameraShaker>(), "cameraShakeTimer") > 0f);
            // The light is checked one frame after the note fired.
            EngineHost.Step();
            Assert.InRange(Game.Find<MidiNoteLight>().noteReactiveLight.intensity, 1.5f, 2f);
            Assert.Contains("C#4(MIDI)", Game.Find<IntervalDisplay>().GetComponent<TextMeshProUGUI>().text);

            EngineHost.Wait(1.2f);
            // Each note fired exactly once, though its start lay within many frames.
            Assert.Equal(new[] { "CSharp4", "E4" }, fired);
            Assert.Contains("E4(MIDI)", Game.Find<IntervalDisplay>().GetComponent<TextMeshProUGUI>().text);

            // Calling OnNoteOn directly with velocity 63.5 must play the hit sound at volume 0.25.
            loader.OnNoteOn(60, 63.5f);
            Assert.Contains("[Audio] PlayOneShot Hit (volume 0.25)", game.Log);
        }

        [Fact]
        public void SpacePressesAreJudgedPerfectGoodMissWithCombo()
        {
            // Notes at 0.5, 1.0 and 1.5 s.
            using var game = new Game(Midi.Write((1f, 60, 100), (2f, 64, 100), (3f, 67, 100)), "GameScene");
            var rhythm = Game.Find<RhythmManager>();
            // Nothing is judged before the first press.
            Assert.Equal(RhythmManager.RhythmJudgement.None, rhythm.GetLatestRhythmJudgement());

            // A press exactly at the note's start is Perfect and starts the combo at 1.
            Assert.Equal(RhythmManager.RhythmJudgement.Perfect, Game.PressSpaceAt(0.5f));
            Assert.Contains("パーフェクト！ コンボ: 1", game.Log);
            // 4 frames late for the note at 1 s: outside the 0.05 s perfect window, inside the 0.1 s window.
            Assert.Equal(RhythmManager.RhythmJudgement.Good, Game.PressSpaceAt(1f + 4f / 60f));
            Assert.Contains("グッド！ コンボ: 2", game.Log);
            // 1.25 s is 0.25 s from both the 1.0 s and 1.5 s notes, outside the 0.1 s window, so
            // it is a Miss and the combo resets.
            Assert.Equal(RhythmManager.RhythmJudgement.Miss, Game.PressSpaceAt(1.25f));
            Assert.Contains("ミス！ コンボリセット", game.Log);

            // The maximum is 2, from the Perfect and Good before the Miss.
            rhythm.EndGame();
            Assert.Contains("ゲーム終了。最大コンボ: 2", game.Log);
        }

        [Fact]
        public void NearestNoteInWindowIsJudged()
        {
            // Notes at 0.5 s and 0.6 s, both in the window of a press at 0.583 s: the second is within the perfect window.
            using var game = new Game(Midi.Write((1f, 60, 100), (1.2f, 64, 100)), "GameScene");
            // The press is 0.08 s after the first note (only Good) but 0.02 s before the second,
            // so judging the nearer note gives Perfect.
            Assert.Equal(RhythmManager.RhythmJudgement.Perfect, Game.PressSpaceAt(0.58f));
        }

        [Fact]
        public void MissResetsComboButKeepsMaxCombo()
        {
            // Notes at 0.5, 1.0 and 2.0 s.
            using var game = new Game(Midi.Write((1f, 60, 100), (2f, 64, 100), (4f, 67, 100)), "GameScene");
            var rhythm = Game.Find<RhythmManager>();
            // Presses at 0.5 and 1.0 s are on their notes (combo 2); 1.5 s is 0.5 s from any note
            // and misses.
            Game.PressSpaceAt(0.5f);
            Game.PressSpaceAt(1f);
            Game.PressSpaceAt(1.5f);
            Assert.Equal(RhythmManager.RhythmJudgement.Perfect, Game.PressSpaceAt(2f));
            // The latest combo line reads 1, so the Miss set the combo back to zero before this
            // press.
            Assert.EndsWith("パーフェクト！ コンボ: 1", game.Log.Split('\n').Last(l => l.Contains("コンボ")).Trim());
            rhythm.EndGame();
            // The Miss leaves the maximum of 2 in place.
            Assert.Contains("ゲーム終了。最大コンボ: 2", game.Log);
        }

        [Fact]
        public void TimelineHasOneMarkerPerNoteAndEachSignalSpawnsAndSounds()
        {
            // Velocity 50 stays below the 64 that makes the loader spawn its own attack effects,
            // so the clone count changes only through the timeline signal.
            using var game = new Game(Midi.Write((1f, 60, 50), (2f, 64, 50), (3f, 67, 50)), "GameScene");
            var sync = Game.Find<MidiTimelineSync>();
            // The timeline asset's private track list and each track's markers are read by
            // reflection.
            var markers = Game.Field<List<SignalTrack>>(sync.musicSyncTimeline, "tracks")
                .SelectMany(t => Game.Field<List<SignalEmitter>>(t, "markers")).ToList();
            // One marker per note, at the note's start in seconds: beats 1, 2 and 3 at 120 bpm.
            Assert.Equal(new[] { 0.5, 1.0, 1.5 }, markers.Select(m => m.time));
            Assert.All(markers, m => Assert.True(m.retroactive));

            // Clone count and camera position are taken before each step, so when the first sound
            // appears they hold the values from just before that frame.
            int before = Clones();
            Vector3 camera = Vector3.zero;
            // Bounded at 1 s so a signal that never fires ends the loop instead of hanging the
            // test.
            while (Count(game.Log, "PlayClipAtPoint") == 0 && Time.time < 1f)
            {
                (before, camera) = (Clones(), Game.Find<Camera>().transform.position);
                EngineHost.Step();
            }
            // The timeline sits on the camera, which is on its way from the origin to the player
            Assert.NotEqual(Vector3.zero, camera);
            // The hit sound is logged at the camera position taken just before the signal's frame.
            Assert.Contains($"[Audio] PlayClipAtPoint Hit at {camera}", game.Log);
            // The signal spawned exactly one effect.
            Assert.Equal(before + 1, Clones());

            EngineHost.Wait(1.2f);
            // By about 2 s all three markers have sounded, one log line each.
            Assert.Equal(3, Count(game.Log, "[Audio] PlayClipAtPoint Hit"));
        }

        [Fact]
        public void ASyncStartedAgainOnTheSameTimelineMarksOnlyItsOwnFile()
        {
            using var game = new Game(null, "GameScene");
            TimelineAsset asset = Game.Find<MidiTimelineSync>().musicSyncTimeline;
            // Removes the scene's own sync so only the one built below acts on the asset; the step
            // lets the deferred Destroy take place.
            UnityEngine.Object.Destroy(Game.Find<MidiTimelineSync>().gameObject);
            EngineHost.Step();
            // The fields are set before the new component's first frame, which the following step
            // runs.
            var again = new GameObject("MidiTimelineSync").AddComponent<MidiTimelineSync>();
            (again.rhythmLoader, again.musicTimeline, again.musicSyncTimeline, again.midiFilePath) =
                (Game.Find<MidiRhythmLoader>(), again.gameObject.AddComponent<UnityEngine.Playables.PlayableDirector>(), asset, Midi.Write((3f, 62, 50)));
            EngineHost.Step();
            var markers = Game.Field<List<SignalTrack>>(asset, "tracks").SelectMany(t => Game.Field<List<SignalEmitter>>(t, "markers"));
            // Only the new file's note at beat 3 (1.5 s) is marked on the shared asset.
            Assert.Equal(new[] { 1.5 }, markers.Select(m => m.time));
        }

        [Fact]
        public void ChordScoreSplitsMeasuresAndAnswersQueries()
        {
            // Channel defaults to 0 and velocity to 100.
            MidiNoteItem Item(string pitch, float start, float duration, int channel = 0, int velocity = 100) =>
                new MidiNoteItem { pitch = pitch, startTime = start, duration = duration, velocity = velocity, channel = channel };
            // The items are out of start order and mix channel 0 with one channel-1 note.
            var score = new MidiNoteScore
            {
                items = new List<MidiNoteItem> { Item("E4", 192, 192), Item("C", 0, 96), Item("G", 384, 384, velocity: 120), Item("A", 96, 96, 1) }
            }.ConvertToMusicScore();

            // Measures are 384 units long and kept per channel: channel 0's notes give measures 1
            // (0 to 384) and 2 (384 to 768), while channel 1's note at 96 opens its own measure 1
            // from 96 to 480.
            Assert.Equal(new[] { (1, 0f, 384f), (2, 384f, 768f), (1, 96f, 480f) }, score.measures.Select(m => (m.measureNumber, m.startTime, m.endTime)));
            // Positions and lengths are fractions of the measure: C at 0 for 96 gives (0, 0.25); E
            // at 192 for 192 gives (0.5, 0.5), E being semitone 4.
            Assert.Equal(new[] { (0, 0f, 0.25f), (4, 0.5f, 0.5f) }, score.measures[0].notes.Select(n => (n.note, n.beatPosition, n.duration)));
            Assert.Equal(4, score.allNotes.Count);

            var events = score.noteEvents;
            // Channel 1's note sounds alongside channel 0's, at its own time
            Assert.Equal(new[] { ("C", 0f, 96f), ("E", 192f, 384f), ("G", 384f, 768f), ("A", 96f, 192f) }, events.Select(e => (e.pitch, e.startTime, e.endTime)));
            Assert.Equal("E", events[1].note.ToString());
            // The pitch enum's value is the semitone above C.
            Assert.Equal(4, (int)events[1].note);

            // At 384 E ends and G begins; both count as playing, so a note's end is inclusive.
            Assert.Equal(new[] { "E", "G" }, score.GetCurrentlyPlayingNotes(384f).Select(e => e.pitch));
            // G's velocity 120 beats E's 100.
            Assert.Equal("G", score.GetMostProminentNote(384f).pitch);
            Assert.Equal(2, score.GetCurrentMeasure(400f).measureNumber);
            // At 200 the sounding note is E (192 to 384) in measure 1, at beat position 0.5.
            var (measure, note) = score.GetCurrentMusicContext(200f);
            Assert.Equal((1, 4, 0.5f), (measure.measureNumber, note.note.note, note.beatPosition));

            var span = new Chord.NoteEvent { beatPosition = 1.5f, duration = 0.5f };
            // With 4 and beat position 1.5 the span runs from 5.5 to 6, the 0.5 duration after the
            // start.
            span.CalculateTimeSpan(4f);
            Assert.Equal((5.5f, 6f), (span.startTime, span.endTime));
        }

        [Theory]
        [InlineData(383f, 1)]
        [InlineData(390f, 2)]
        [InlineData(900f, 2)]
        public void NoteCrossingTheMeasureBoundaryOpensTheNextMeasure(float secondStart, int measures)
        {
            // C occupies 0 to 96; D's start decides whether a second measure is needed.
            var score = new MidiNoteScore
            {
                items = new List<MidiNoteItem>
                {
                    new MidiNoteItem { pitch = "C", startTime = 0, duration = 96 },
                    new MidiNoteItem { pitch = "D", startTime = secondStart, duration = 96 }
                }
            }.ConvertToMusicScore();
            // 383 still lies before 384, inside measure 1; 390 and 900 each open a second measure.
            Assert.Equal(measures, score.measures.Count);
            var last = score.measures.Last();
            // Within one measure D sits at 383 / 384; a new measure starts at D's own start (390
            // or 900, not 384 or 768), putting D at beat 0.
            Assert.Equal(measures == 1 ? (0f, secondStart / 384f) : (secondStart, 0f), (last.startTime, last.notes.Last().beatPosition));
            // Every measure keeps the length 384 wherever it starts.
            Assert.All(score.measures, m => Assert.Equal(384f, m.endTime - m.startTime));
            // Note events keep their absolute starts whatever the measure split.
            Assert.Equal(new[] { 0f, secondStart }, score.noteEvents.Select(e => e.startTime));
        }

        [Fact]
        public void MostProminentNoteIsTheLoudestPlaying()
        {
            var score = ScriptableObject.CreateInstance<MusicScore>();
            // C sounds from 0 to 192 (0.5 × 384) at velocity 40; G from 96 to 288 at velocity 110.
            score.measures.Add(Bar(1, 0f, 384f,
                new Chord.Note { note = 0, beatPosition = 0f, duration = 0.5f, velocity = 40 },
                new Chord.Note { note = 7, beatPosition = 0.25f, duration = 0.5f, velocity = 110 }));
            // The measures are filled by hand, so allNotes is rebuilt from them before querying.
            score.UpdateAllNotes();
            // At 120 both notes sound and the louder G wins; at 50 only C sounds; at 300 neither
            // does.
            Assert.Equal("G", score.GetMostProminentNote(120f).pitch);
            Assert.Equal("C", score.GetMostProminentNote(50f).pitch);
            Assert.Null(score.GetMostProminentNote(300f));
        }

        [Fact]
        public void MusicContextIsEmptyOutsideMeasuresAndNoteless()
        {
            var score = ScriptableObject.CreateInstance<MusicScore>();
            score.measures.Add(Bar(1, 0f, 384f));
            // Time 100 falls inside the empty measure, so a measure comes back without a note.
            var (measure, note) = score.GetCurrentMusicContext(100f);
            Assert.Equal(1, measure.measureNumber);
            Assert.Null(note);
            // 500 lies past the only measure's end at 384.
            Assert.Equal((null, null), score.GetCurrentMusicContext(500f));
            Assert.Null(score.GetCurrentMeasure(500f));
        }

        [Fact]
        public void ConvertersKeepMeasureAndNoteValues()
        {
            var bar = Bar(3, 768f, 1152f, new Chord.Note { note = 9, beatPosition = 0.25f, duration = 0.5f, velocity = 80 });
            // A round trip through MeasureEvent must return the same measure and note values.
            var back = bar.ToMeasureEvent().ToMeasure();
            Assert.Equal((3, 768f, 1152f), (back.measureNumber, back.startTime, back.endTime));
            var n = Assert.Single(back.notes);
            Assert.Equal((9, 0.25f, 0.5f, 80), (n.note, n.beatPosition, n.duration, n.velocity));
            Assert.Equal("A", bar.notes[0].ToNoteEvent().note.ToString());
            // A null note converts to null rather than failing.
            Assert.Null(((Chord.Note)null).ToNoteEvent());
        }

        [Fact]
        public void NoteDataIsNamedFromMidiNumber()
        {
            using var game = new Game();
            // The octave is note / 12 − 1 and the letter note % 12: 61 gives C#4, 0 gives C-1, 127
            // gives G9.
            NoteData sharp = NoteData.CreateFromMidiNote(61), low = NoteData.FromMidiNote(0), high = NoteData.CreateFromMidiNote(127);
            Assert.Equal(("C#4", 61, "Note_C#4"), (sharp.NoteName, sharp.midiNote, sharp.gameObject.name));
            Assert.Equal(("C-1", 0, "Note_C-1"), (low.NoteName, low.midiNote, low.gameObject.name));
            Assert.Equal("G9", high.NoteName);
            // Both factory methods create a game object, so three NoteData objects exist.
            Assert.Equal(3, Game.FindAll<NoteData>().Length);
        }

        [Fact]
        public void OnlyNonZeroChannelsAreLoadedInTimeOrder()
        {
            // Channel 0 is skipped; the later track's earlier note comes first.
            using var game = new Game(WriteTracks(new[] { (0.5f, 60, 0), (2f, 62, 2) }, new[] { (1f, 64, 1) }), "GameScene");
            var score = Game.Find<MidiRhythmLoader>().GetMusicScore();
            // Track 1's channel-0 C4 is dropped; E4 at beat 1 (0.5 s) from the second track comes
            // before D4 at beat 2 (1.0 s).
            Assert.Equal(new[] { ("E4", 0.5f, 1), ("D4", 1f, 2) }, score.Select(n => (n.NoteName, n.StartTime, (int)n.Channel)));
        }

        [Theory]
        [InlineData("E", 64, null)]
        [InlineData("C#5", 73, null)]
        [InlineData("ASharp", 70, null)]
        [InlineData("Bb", 70, null)]
        [InlineData("", 60, "Invalid note name")]
        [InlineData("H", 60, "Unknown note letter: H")]
        public void NoteNamesParseToMidiNumbers(string name, int number, string warning)
        {
            using var game = new Game(null, "GameScene");
            // The private parser is called by reflection: a bare letter takes octave 4 ("E" is
            // 64), sharp and flat spellings agree ("ASharp" and "Bb" are 70), and invalid input
            // falls back to 60 with a warning.
            Assert.Equal(number, Game.Call<int>(Game.Find<MidiRhythmLoader>(), "GetNoteNumberFromName", name));
            if (warning != null) Assert.Contains("[Warning] " + warning, game.Log);
        }

        [Theory]
        [InlineData(false, "[Warning] [MidiRhythmLoader] MIDIファイルのパスが設定されていません")]
        [InlineData(true, "[Error] [MidiRhythmLoader] MIDIファイルの読み込み中にエラーが発生: Not a MIDI file")]
        public void EmptyPathWarnsAndBadFileLoadsNothing(bool badFile, string message)
        {
            // An empty path unless a non-MIDI file is written below.
            string path = "";
            if (badFile) File.WriteAllText(path = Path.Combine(Path.GetTempPath(), $"chordgame-ta-{System.Guid.NewGuid():N}.mid"), "not a midi file");
            using var game = new Game(path, "GameScene");
            var loader = Game.Find<MidiRhythmLoader>();
            int fired = 0;
            loader.OnNotePlay += (note, time) => fired++;
            // A full second passes, during which no note may fire.
            EngineHost.Wait(1f);
            Assert.Contains(message, game.Log);
            Assert.Empty(loader.GetMusicScore());
            Assert.Null(loader.GetNearestNote(0.5f));
            Assert.Equal(0, fired);
            // Both failures are handled inside the loader and logged, with no exception reaching
            // the engine.
            Assert.DoesNotContain("[Exception]", game.Log);
        }

        [Fact]
        public void MissingFileOnReloadDropsThePreviousScore()
        {
            using var game = new Game(null, "GameScene");
            var loader = Game.Find<MidiRhythmLoader>();
            // Setting a nonexistent path reloads at once and logs the error.
            loader.SetMidiFilePath(Path.Combine(Path.GetTempPath(), "chordgame-ta-missing.mid"));
            Assert.Contains("[Error] [MidiRhythmLoader] MIDIファイルの読み込み中にエラーが発生", game.Log);
            Assert.Empty(loader.GetMusicScore());
            Assert.Empty(loader.GetNotesInTimeRange(0f, 10f));
            // With the score dropped, range and beat queries find nothing.
            Assert.False(loader.IsAttackOnBeat(0.5f));
        }
    }
}
