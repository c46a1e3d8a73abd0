// Tests the combat jobs in GameScene: note comparison and interval display, attack and lock-on hits, attack effects, enemy and player health, player control.
using System;
using System.Collections.Generic;
using System.Linq;
using ChordGame.Enemies;
using ChordGame.Example;
using ChordGame.Player;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace ChordGame.Tests
{
    public class CombatTests
    {
        private static AudioSource Music => Game.Find<RhythmManager>().bgmAudioSource;
        private static PlayerController Controller => Game.Find<PlayerController>();
        private static TextMeshProUGUI IntervalText => Game.Find<IntervalDisplay>().GetComponent<TextMeshProUGUI>();

        /// <summary>
        /// Steps whole frames, so it stops on the first frame whose music time is at or past the
        /// given time, not exactly on it.
        /// </summary>
        private static void PlayUntil(float seconds)
        {
            while (Music.time < seconds) EngineHost.Step();
        }

        // The enemy the map spawned farthest from the player, once the enemies have started.
        private static EnemyHealth FarEnemy()
        {
            EngineHost.Step();
            Vector2 player = Game.Find<PlayerHealth>().transform.position;
            // Distances are taken in 2D, so z plays no part. First throws if the map spawned no
            // enemy.
            return Game.FindAll<EnemyHealth>().OrderByDescending(e => Vector2.Distance(e.transform.position, player)).First();
        }

        // An attack effect of the player's that has run one frame (so it has seen the music), placed just left of the target.
        private static GameObject EffectBeside(GameObject prefab, Component target)
        {
            // Spawned far off, so its first frame, which lets it read the music, touches nothing
            // before it is placed.
            GameObject effect = UnityEngine.Object.Instantiate(prefab, new Vector3(-50f, -50f, 0f), Quaternion.identity);
            EngineHost.Step();
            // Half a unit to the left, so any knockback points along +x, which the push assertions
            // read.
            effect.transform.position = target.transform.position + new Vector3(-0.5f, 0f, 0f);
            return effect;
        }

        /// <summary>
        /// For a rotation about z alone, z = sin(a/2) and w = cos(a/2), so this returns a. A
        /// quarter turn has z = w ≈ 0.707 and gives 90.
        /// </summary>
        private static float ZAngle(Transform t) => 2f * MathF.Atan2(t.rotation.z, t.rotation.w) * 180f / MathF.PI;

        /// <summary>
        /// Alpha is not compared, and three decimal places absorb float rounding in lerped colours.
        /// </summary>
        private static void AssertColor(Color expected, Color actual)
        {
            Assert.Equal(expected.r, actual.r, 3);
            Assert.Equal(expected.g, actual.g, 3);
            Assert.Equal(expected.b, actual.b, 3);
        }

        // Job 5
        [Fact]
        public void HoldingDComparesTheLockOnNoteWithTheNearestScoreNote()
        {
            using var game = new Game(null, "GameScene");
            int matched = 0;
            Game.Find<NoteComparer>().onIntervalMatched.AddListener(() => matched++);
            // D holds A4 (69) against the default score's C4 (60): 9 semitones, a major sixth,
            // well outside the match tolerance.
            EngineHost.Hold(KeyCode.D);
            EngineHost.Step();

            Assert.Contains("半音差: 9\n音程の質: 長6度\n精度: 大きく異なる", IntervalText.text);
            AssertColor(Color.magenta, IntervalText.color);
            Assert.Equal(9, NoteComparer.LastIntervalDifference);
            Transform effect = Game.FindAll<Transform>().Single(t => t.name == "HitEffect(Clone)");
            Assert.Equal(1.9f, effect.localScale.x, 4);
            Assert.Contains("品質: Major Sixth |   色: RGBA(0.500, 0.000, 0.500, 1.000)", game.Log);
            // Only an interval within the tolerance (1) is a match: W holds C4, the score note
            Assert.Equal(0, matched);
            EngineHost.Release(KeyCode.D);
            EngineHost.Hold(KeyCode.W);
            EngineHost.Step();
            Assert.Equal(1, matched);
        }

        // Key notes: W 60, A 64, S 67, D 69; the score has one note at 0.5 s.
        [Theory]
        [InlineData(KeyCode.W, 60, 0, "完全1度", "完全一致", "Perfect Unison", 0f, 1f, 0f)]
        [InlineData(KeyCode.S, 68, 1, "短2度", "ほぼ一致", "Minor Second", 1f, 0.92156863f, 0.015686275f)]
        [InlineData(KeyCode.S, 64, 3, "短3度", "近似", "Minor Third", 1f, 0.5f, 0f)]
        [InlineData(KeyCode.A, 60, 4, "長3度", "やや遠い", "Major Third", 1f, 0f, 0f)]
        [InlineData(KeyCode.S, 60, 7, "完全5度", "大きく異なる", "Perfect Fifth", 1f, 0f, 1f)]
        [InlineData(KeyCode.W, 72, 12, "1度違い", "大きく異なる", "Perfect Unison", 1f, 0f, 1f)]
        public void HeldKeyNoteAgainstScoreNoteGivesIntervalGradeAndColour(KeyCode key, int scoreNote, int semitones, string interval,
            string grade, string effectQuality, float r, float g, float b)
        {
            // Semitones are the absolute gap. S (67) against 68 gives 1, and W (60) against 72
            // gives 12, which the effect still logs as Perfect Unison.
            using var game = new Game(Midi.Write((1f, scoreNote, 100)), "GameScene");
            EngineHost.Hold(key);
            EngineHost.Step();

            Assert.EndsWith($"半音差: {semitones}\n音程の質: {interval}\n精度: {grade}", IntervalText.text);
            AssertColor(new Color(r, g, b), IntervalText.color);
            Assert.Contains($"品質: {effectQuality} |", game.Log);
        }

        [Fact]
        public void NoKeyLeavesTheDisplayAloneAndWWinsOverD()
        {
            using var game = new Game(null, "GameScene");
            EngineHost.Step();
            Assert.Equal("", IntervalText.text);
            // With no key held, the direction is Unknown, so the display keeps its empty text.
            Assert.Contains("No WASD note found for direction: Unknown", game.Log);

            EngineHost.Hold(KeyCode.D);
            EngineHost.Hold(KeyCode.W);
            // With both held, the 0 semitones show that W's C4 was compared, not D's A4.
            EngineHost.Step();
            Assert.Contains("半音差: 0\n", IntervalText.text);
        }

        [Fact]
        public void AScoreNoteOutsideTheWindowIsNotCompared()
        {
            // The only note is at 2 s, beyond the 0.5 s window of the held key
            using var game = new Game(Midi.Write((4f, 60, 100)), "GameScene");
            EngineHost.Hold(KeyCode.W);
            EngineHost.Step();
            Assert.Equal("", IntervalText.text);
            Assert.Contains("No matching MusicScore note found", game.Log);
        }

        // Job 6
        [Fact]
        public void EachPlayedNoteShowsItsIntervalToTheFirstScoreNote()
        {
            using var game = new Game(null, "GameScene");
            // By 0.45 s the first note has played, on the score's own C4.
            PlayUntil(0.45f);
            Assert.Equal("音程詳細:\n音符: C4(MIDI) → C4(WASD)\n半音差: 0\n音程の質: 完全1度\n精度: 完全一致", IntervalText.text);
            AssertColor(Color.green, IntervalText.color);

            // A later note is still measured against the first score note: 4 semitones above C4.
            PlayUntil(0.7f);
            Assert.EndsWith("半音差: 4\n音程の質: 長3度\n精度: やや遠い", IntervalText.text);
            AssertColor(Color.red, IntervalText.color);
        }

        [Fact]
        public void TextSetInTheInspectorOnAnotherObjectIsKept()
        {
            using var game = new Game(null, "GameScene");
            var text = new GameObject("OtherText", typeof(RectTransform)).AddComponent<TextMeshProUGUI>();
            var holder = new GameObject("Display");
            // Inactive, so AddComponent does not wake the display. The text is set first, as in
            // the inspector, and Awake runs on SetActive(true) with it in place.
            holder.SetActive(false);
            var display = holder.AddComponent<IntervalDisplay>();
            display.intervalText = text;
            holder.SetActive(true);
            EngineHost.Step();
            display.OnNotePlay(64, new[] { 60 });
            Assert.Contains("E4(MIDI) → E4(WASD)\n半音差: 4", text.text);
        }

        // The compared note: a NoteData matching the attack note, else the attack note, else the first score note, else the played note.
        [Theory]
        [InlineData(64, new[] { 60 }, 70, true, "E4(MIDI) → Upward(WASD)\n半音差: 6\n音程の質: 減5度/増4度")]
        [InlineData(64, new[] { 60 }, 67, false, "E4(MIDI) → E4(WASD)\n半音差: 3\n音程の質: 短3度")]
        [InlineData(64, new[] { 60 }, -1, false, "E4(MIDI) → E4(WASD)\n半音差: 4\n音程の質: 長3度")]
        [InlineData(64, new int[0], -1, false, "E4(MIDI) → E4(WASD)\n半音差: 0\n音程の質: 完全1度")]
        [InlineData(79, new[] { 60 }, -1, false, "G5(MIDI) → G5(WASD)\n半音差: 19\n音程の質: 完全5度")]
        public void OnNotePlayPicksTheComparedNote(int played, int[] scoreNotes, int attackNote, bool withUpwardNote, string expected)
        {
            using var game = new Game(null, "GameScene");
            // An attack note of -1 falls back to the first score note (64 against 60, 4), and with
            // no score notes to the played note itself (0). 79 against 60 is 19, graded as a fifth
            // since 19 - 12 = 7.
            var notes = withUpwardNote ? new List<IntervalDisplay.NoteData> { new IntervalDisplay.NoteData("Upward", 10) } : null;
            Game.Find<IntervalDisplay>().OnNotePlay(played, scoreNotes, attackNote, notes);
            Assert.Contains(expected, IntervalText.text);
        }

        // Job 8
        [Fact]
        public void NotesOwnEffectHitsAnEnemyStandingAtThePlayer()
        {
            // A C4 at 1.0 s, pressed on time, and one at 2.0 s, when the camera, and the loader with it, has come to the player;
            // the loader plays it 0.1 s early, and its effect hits in its first frame.
            using var game = new Game(Midi.Write((2f, 60, 50), (4f, 60, 50)), "GameScene");
            EnemyHealth enemy = FarEnemy();
            Assert.Equal(RhythmManager.RhythmJudgement.Perfect, Game.PressSpaceAt(1f));
            PlayUntil(1.8f);
            enemy.GetComponent<Rigidbody2D>().MovePosition(Game.Find<PlayerHealth>().transform.position);
            PlayUntil(1.95f);

            // This is 100 less the Perfect hit's 20.
            Assert.Equal(80f, enemy.currentHealth);
            Assert.Contains("[AttackEffectCollider] Hit effect spawned at", game.Log);
        }

        // pressAt < 0: no press, so the judgement is None.
        [Theory]
        [InlineData(0.5f, 20f, 15f)]
        [InlineData(0.575f, 10f, 10f)]
        [InlineData(0.25f, 5f, 2f)]
        [InlineData(-1f, 5f, 2f)]
        public void DamageAndKnockbackFollowTheLatestJudgement(float pressAt, float damage, float push)
        {
            using var game = new Game(null, "GameScene");
            EnemyHealth enemy = FarEnemy();
            // An early press at 0.25 s scores no better than no press: both give 5 damage and 2
            // push.
            if (pressAt > 0f) Game.PressSpaceAt(pressAt);
            GameObject effect = EffectBeside(Controller.upwardAttackEffectPrefab, enemy);
            Game.Call<object>(effect.GetComponent<AttackEffectCollider>(), "OnTriggerEnter2D", enemy.GetComponent<Collider2D>());

            Assert.Equal(100f - damage, enemy.currentHealth);
            // The effect sits to the enemy's left, so the push is along +x with no vertical part.
            Assert.Equal(push, enemy.GetComponent<Rigidbody2D>().linearVelocity.x, 3);
            Assert.Equal(0f, enemy.GetComponent<Rigidbody2D>().linearVelocity.y, 3);
            // The Perfect message appears only in the 20-damage case.
            Assert.Equal(damage == 20f, game.Log.Contains("[AttackEffectCollider] Perfect hit effect spawned"));
            // No contact point yet: the hit effect goes to the enemy, not the origin
            Assert.Contains($"[AttackEffectCollider] Hit effect spawned at {(Vector2)enemy.transform.position}", game.Log);
        }

        [Fact]
        public void OnlyEnemyTaggedObjectsOnTheEnemyLayerAreHurt()
        {
            using var game = new Game(null, "GameScene");
            EnemyHealth enemy = FarEnemy();
            var collider = Game.Find<AttackEffectCollider>();
            var enemyCollider = enemy.GetComponent<Collider2D>();
            // Each call fails one check, first the tag, then the layer. Only tag Enemy on layer 8
            // is hurt.
            enemy.gameObject.tag = "Untagged";
            Game.Call<object>(collider, "OnTriggerEnter2D", enemyCollider);
            enemy.gameObject.tag = "Enemy";
            enemy.gameObject.layer = 0;
            Game.Call<object>(collider, "OnTriggerEnter2D", enemyCollider);
            Assert.Equal(100f, enemy.currentHealth);

            enemy.gameObject.layer = 8;
            Game.Call<object>(collider, "OnTriggerEnter2D", enemyCollider);
            // This is 5 damage, the same as a hit with no press in the theory above.
            Assert.Equal(95f, enemy.currentHealth);
        }

        // Base cost set to 20; a prefab without an AttackEffectCollider falls back to 10.
        [Theory]
        [InlineData(RhythmManager.RhythmJudgement.Perfect, false, 16f)]
        [InlineData(RhythmManager.RhythmJudgement.Good, false, 20f)]
        [InlineData(RhythmManager.RhythmJudgement.Bad, false, 24f)]
        [InlineData(RhythmManager.RhythmJudgement.Miss, false, 28f)]
        [InlineData(RhythmManager.RhythmJudgement.Perfect, true, 10f)]
        public void StaminaCostFollowsTiming(RhythmManager.RhythmJudgement judgement, bool lockOnPrefab, float cost)
        {
            using var game = new Game(null, "GameScene");
            var collider = Game.Find<AttackEffectCollider>();
            collider.SetStaminaCost(20f);
            GameObject prefab = lockOnPrefab ? Controller.rightAttackEffectPrefab : Controller.upwardAttackEffectPrefab;

            // With a base cost of 20, Perfect to Miss give 16, 20, 24 and 28, steps of 0.2 times
            // the base.
            Assert.Equal(cost, collider.CalculateStaminaCostByTiming(judgement, prefab), 4);
            // The computed cost is also stored, fallback included, so the getter returns the last
            // result.
            Assert.Equal(cost, collider.GetStaminaCost(), 4);
        }

        // Job 9
        [Fact]
        public void LockOnEffectHitsAnEnemyItLandsOn()
        {
            using var game = new Game(null, "GameScene");
            EnemyHealth enemy = FarEnemy();
            UnityEngine.Object.Instantiate(Controller.rightAttackEffectPrefab, enemy.transform.position + new Vector3(-0.5f, 0f, 0f), Quaternion.identity);
            EngineHost.Step();

            // With no timing set, the lock-on hit counts as Perfect: 15 damage and a knockback of
            // 15.
            Assert.Equal(85f, enemy.currentHealth);
            Assert.Equal(100f, Game.Find<PlayerHealth>().GetCurrentHealth());
            Assert.Contains("[Log] - Knockback Force: 15\n", game.Log);
            Assert.Contains("[PdAtEffectCollider] Perfect hit effect spawned", game.Log);
        }

        [Theory]
        [InlineData(RhythmManager.RhythmTiming.Perfect, false, 15f, 15f)]
        [InlineData(RhythmManager.RhythmTiming.Good, false, 12f, 10f)]
        [InlineData(RhythmManager.RhythmTiming.Miss, false, 8f, 5f)]
        [InlineData(RhythmManager.RhythmTiming.Ok, false, 10f, 10f)]
        [InlineData(RhythmManager.RhythmTiming.Perfect, true, 0.5f, 15f)]
        public void LockOnDamageFollowsTimingAndRightClick(RhythmManager.RhythmTiming timing, bool rightClick, float damage, float push)
        {
            using var game = new Game(null, "GameScene");
            EnemyHealth enemy = FarEnemy();
            // Held before EffectBeside's frame, so the controller has seen the right click when
            // the hit lands. It cuts damage to 0.5 but leaves the push at 15.
            if (rightClick) EngineHost.Hold(KeyCode.Mouse1);
            var lockOn = EffectBeside(Controller.rightAttackEffectPrefab, enemy).GetComponent<PdAttackEffectCollider>();
            lockOn.SetRhythmTiming(timing);
            Game.Call<object>(lockOn, "OnTriggerEnter2D", enemy.GetComponent<Collider2D>());

            Assert.Equal(100f - damage, enemy.currentHealth, 4);
            Assert.Equal(push, enemy.GetComponent<Rigidbody2D>().linearVelocity.x, 3);
        }

        [Fact]
        public void LockOnSparesThePlayerUnlessPlayerDamageIsOn()
        {
            using var game = new Game(null, "GameScene");
            PlayerHealth player = Game.Find<PlayerHealth>();
            var lockOn = EffectBeside(Controller.rightAttackEffectPrefab, player).GetComponent<PdAttackEffectCollider>();
            Game.Call<object>(lockOn, "OnTriggerEnter2D", player.GetComponent<Collider2D>());
            Assert.Equal(100f, player.GetCurrentHealth());

            // Turned on through the serialized field. The player then takes the Perfect 15 and a
            // +x push of 15.
            Inspector.Set(lockOn, ("enablePlayerDamage", true));
            Game.Call<object>(lockOn, "OnTriggerEnter2D", player.GetComponent<Collider2D>());
            Assert.Equal(85f, player.GetCurrentHealth());
            Assert.Equal(15f, player.GetComponent<Rigidbody2D>().linearVelocity.x, 3);
        }

        // Job 10
        [Fact]
        public void NoteSpawnsAnAttackEffectThatTurnsSidewaysAndFadesOut()
        {
            using var game = new Game(null, "GameScene");
            PlayUntil(0.4f);
            AttackEffectController effect = Game.FindAll<AttackEffectController>().First(e => e.name == "PianoC(Clone)");
            EngineHost.Step();

            // Turned sideways: a quarter turn about z.
            Assert.Equal(90f, ZAngle(effect.transform), 3);
            Assert.Equal(0.5f, effect.GetComponent<ParticleSystem>().main.startLifetime.constant);
            effect.GetComponent<AttackEffectSound>().PlayAttackSound();
            Assert.EndsWith("[Audio] PlayOneShot Hit (volume 1)\n", game.Log);
            // Still alive after 0.4 s and gone by 0.5 s, matching the 0.5 s particle lifetime.
            EngineHost.Wait(0.4f);
            Assert.True(effect != null);
            EngineHost.Wait(0.1f);
            Assert.True(effect == null);
        }

        [Theory]
        [InlineData(RhythmManager.RhythmTiming.Perfect, 1f)]
        [InlineData(RhythmManager.RhythmTiming.Good, 0.75f)]
        [InlineData(RhythmManager.RhythmTiming.Miss, 0.5f)]
        [InlineData(RhythmManager.RhythmTiming.Ok, 0.5f)]
        public void HitEffectLivesByItsTiming(RhythmManager.RhythmTiming timing, float lifetime)
        {
            using var game = new Game(null, "GameScene");
            GameObject prefab = Game.Field<GameObject>(Game.Find<EnemyHealth>(), "damageEffectPrefab");
            GameObject effect = UnityEngine.Object.Instantiate(prefab);
            // Set before any frame runs, so the timing is in place for the effect's first frame.
            Inspector.Set(effect.GetComponent<EffectAutoDestroy>(), ("effectTiming", timing));
            // Checked 0.05 s either side of the expected lifetime.
            EngineHost.Wait(lifetime - 0.05f);
            Assert.True(effect != null);
            EngineHost.Wait(0.1f);
            Assert.True(effect == null);
            Assert.Contains($"timing {timing}, will be destroyed in {lifetime} seconds", game.Log);
        }

        // Set after the effect's first frame, or at once on spawning
        [Theory]
        [InlineData(0.2f, true)]
        [InlineData(1f, true)]
        [InlineData(1f, false)]
        public void FadeDurationSetsHowLongTheEffectLives(float duration, bool afterFirstFrame)
        {
            using var game = new Game(null, "GameScene");
            GameObject effect = UnityEngine.Object.Instantiate(Controller.upwardAttackEffectPrefab);
            if (afterFirstFrame) EngineHost.Step();
            effect.GetComponent<AttackEffectController>().SetFadeDuration(duration);
            EngineHost.Wait(duration - 0.05f);
            Assert.True(effect != null);
            Assert.Equal(duration, effect.GetComponent<ParticleSystem>().main.startLifetime.constant);
            EngineHost.Wait(0.05f);
            Assert.True(effect == null);
        }

        [Theory]
        [InlineData(0.2f, 0.5f, 0.5f)]
        [InlineData(0.75f, 0.75f, 0.75f)]
        [InlineData(3f, 1.5f, 1.5f)]
        public void IntensityScalesSizeAndBrightnessWithinLimits(float intensity, float scale, float brightness)
        {
            // Intensity is held to 0.5 to 1.5 and then used as scale, brightness and particle
            // size: 0.2 gives 0.5, and 3 gives 1.5.
            using var game = new Game(null, "GameScene");
            GameObject effect = UnityEngine.Object.Instantiate(Controller.upwardAttackEffectPrefab);
            EngineHost.Step();
            // Set twice: the second call gives the same, not compounded, result
            for (int i = 0; i < 2; i++) effect.GetComponent<AttackEffectController>().SetEffectIntensity(intensity);

            Assert.Equal(scale, effect.transform.localScale.x, 4);
            AssertColor(new Color(brightness, brightness, brightness), effect.GetComponent<SpriteRenderer>().color);
            Assert.Equal(brightness, effect.GetComponent<ParticleSystem>().main.startSize.constant, 4);
            AssertColor(new Color(brightness, brightness, brightness), effect.GetComponent<ParticleSystem>().main.startColor.color);
        }

        [Fact]
        public void LaunchPushesTheSpawnedEffect()
        {
            using var game = new Game(null, "GameScene");
            var bolt = new GameObject("Bolt");
            bolt.AddComponent<Rigidbody>().useGravity = false;
            GameObject effect = UnityEngine.Object.Instantiate(Controller.upwardAttackEffectPrefab, new Vector3(2f, 1f, 0f), Quaternion.identity);
            effect.GetComponent<AttackEffectController>().LaunchAttackEffect(bolt, new Vector3(3f, 4f, 0f));

            Rigidbody launched = Game.FindAll<Rigidbody>().Single(r => r.name == "Bolt(Clone)");
            // The clone appears at the effect's x of 2, and (3, 4) comes out as velocity (6, 8).
            Assert.Equal(2f, launched.transform.position.x);
            Assert.Equal(6f, launched.linearVelocity.x, 4);
            Assert.Equal(8f, launched.linearVelocity.y, 4);
        }

        // 600 degrees a second is 10 a frame; after 7 frames: 70, swinging back from 50 to 30, or 70 plus the speed-up.
        [Theory]
        [InlineData(AttackEffectRotation.RotationType.Continuous, 160f)]
        [InlineData(AttackEffectRotation.RotationType.Oscillating, 120f)]
        [InlineData(AttackEffectRotation.RotationType.Accelerating, 160.389f)]
        public void RuntimeRotationTurnsFromTheSidewaysBase(AttackEffectRotation.RotationType type, float angle)
        {
            using var game = new Game(null, "GameScene");
            GameObject effect = UnityEngine.Object.Instantiate(Controller.upwardAttackEffectPrefab);
            EngineHost.Step();
            var rotation = effect.GetComponent<AttackEffectRotation>();
            rotation.SetRotationAngle(30f);
            // SetRotationAngle adds to the 90 degree sideways base: 90 + 30 = 120.
            Assert.Equal(120f, ZAngle(effect.transform), 3);
            rotation.SetRuntimeRotation(true, type, 600f);
            EngineHost.Step(7);
            // Measured from the 90 degree base, not 120, because the 30 is not kept. Continuous
            // ends at 90 + 70 = 160, and Oscillating at 90 + 30 = 120.
            Assert.Equal(angle, ZAngle(effect.transform), 2);
        }

        // Job 11
        [Fact]
        public void EnemyTakesDamageThenDiesWithItsEvent()
        {
            using var game = new Game(null, "GameScene");
            EnemyHealth enemy = FarEnemy();
            int deaths = 0;
            enemy.OnEnemyDestroyed += () => deaths++;
            enemy.TakeDamage(30f);
            Assert.Equal(70f, enemy.currentHealth);
            // A hit plays its sound before the remaining health is logged.
            Assert.EndsWith("[Audio] PlayOneShot Hit (volume 1)\n[Log] 敵がダメージを受けました。残り体力: 70\n", game.Log);
            Assert.Equal(0, deaths);

            enemy.TakeDamage(70f);
            // The death event fires once, on the hit that reaches 0.
            Assert.Equal(1, deaths);
            Assert.Contains("スコア追加: 10", game.Log);
            // Destroy applies at the end of a frame, so the enemy is only gone after this step.
            EngineHost.Step();
            Assert.True(enemy == null);
        }

        [Fact]
        public void PlainEnemyGetsFullHealthOnStartAndDiesAtZero()
        {
            using var game = new Game(null, "GameScene");
            var enemy = new GameObject("Grunt").AddComponent<Enemy>();
            // Health is filled on Start, which runs on the first frame, so damage waits for it.
            EngineHost.Step();
            enemy.TakeDamage(99.5f);
            EngineHost.Step();
            // Health is kept as a float: 99.5 leaves 0.5, not a rounded 0 or 1.
            Assert.Equal(0.5f, enemy.GetCurrentHealth());
            Assert.True(enemy != null);
            enemy.TakeDamage(0.5f);
            EngineHost.Step();
            // The last 0.5 brings it to exactly zero, which is enough to destroy it.
            Assert.True(enemy == null);
        }

        // Job 13
        [Fact]
        public void PlayerDamageUpdatesBarTextColourAndPushesThePlayer()
        {
            using var game = new Game(null, "GameScene");
            PlayerHealth player = Game.Find<PlayerHealth>();
            Image fill = player.GetComponentInChildren<Slider>().fillRect.GetComponent<Image>();
            float reported = -1f;
            player.OnHealthChanged.AddListener(h => reported = h);
            player.TakeDamage(30f, new Vector2(2f, 0f));

            Assert.Equal(70f, player.GetCurrentHealth());
            Assert.Equal(70f, reported);
            Assert.Equal(70f, player.GetComponentInChildren<Slider>().value);
            Assert.Equal("70/100", player.GetComponentInChildren<Text>().text);
            // At 70 health the fill sits 0.4 of the way from yellow to green.
            AssertColor(Color.Lerp(Color.yellow, Color.green, 0.4f), fill.color);
            // The knockback vector (2, 0) becomes the velocity itself.
            Assert.Equal(2f, player.GetComponent<Rigidbody2D>().linearVelocity.x, 4);
        }

        [Fact]
        public void PlayerIgnoresNonPositiveDamageAndDiesAtZero()
        {
            using var game = new Game(null, "GameScene");
            PlayerHealth player = Game.Find<PlayerHealth>();
            Text text = player.GetComponentInChildren<Text>();
            int deaths = 0;
            player.OnDeath.AddListener(() => deaths++);
            player.TakeDamage(0f);
            player.TakeDamage(-5f);
            Assert.Equal(100f, player.GetCurrentHealth());

            // Overkill holds health at 0 rather than going negative, and death deactivates the
            // player.
            player.TakeDamage(150f);
            Assert.Equal(0f, player.GetCurrentHealth());
            Assert.Equal("0/100", text.text);
            Assert.Equal(1, deaths);
            Assert.False(player.gameObject.activeSelf);
        }

        // Health at or below 30 makes the bar blink toward red.
        [Theory]
        [InlineData(70f, true)]
        [InlineData(65f, false)]
        public void LowHealthBlinksTheBar(float damage, bool blinks)
        {
            using var game = new Game(null, "GameScene");
            PlayerHealth player = Game.Find<PlayerHealth>();
            Image fill = player.GetComponentInChildren<Slider>().fillRect.GetComponent<Image>();
            // Damage of 70 leaves 30, inside the blink range. 65 leaves 35, outside it.
            player.TakeDamage(damage);
            Color shown = fill.color;
            EngineHost.Step(5);
            // Blinking shows as the green channel dropping by more than 0.01 within 5 frames.
            Assert.Equal(blinks, fill.color.g < shown.g - 0.01f);
        }

        // Job 14
        [Fact]
        public void EquipmentSavedInTheMenuReachesThePlayerInGameScene()
        {
            using var game = new Game(null, "SoundEquipmentMenu");
            GameObject[] equipment = Resources.LoadAll<GameObject>("Prefabs/AttackEffects");
            // The saved keys are lower case, and UpdateKeyPrefab ignores "w" (next test), yet
            // these settings still reach their slots.
            EquipmentSettingsManager.Instance.SaveEquipmentSettings(new List<EquipmentSettingsManager.KeyMapping>
            {
                new EquipmentSettingsManager.KeyMapping { key = "w", effectPrefab = equipment[3] },
                new EquipmentSettingsManager.KeyMapping { key = "d", effectPrefab = equipment[0] },
            });
            game.Load("GameScene");
            EngineHost.Step(2);

            PlayerController player = Controller;
            Assert.Equal("PlayerController", player.name);
            Assert.Same(equipment[3], player.upwardAttackEffectPrefab);
            Assert.Same(equipment[0], player.rightAttackEffectPrefab);
            // Holds equipment[1] although A is not in the saved mapping.
            Assert.Same(equipment[1], player.leftAttackEffectPrefab);
        }

        [Theory]
        [InlineData("W", 0)]
        [InlineData("S", 1)]
        [InlineData("A", 2)]
        [InlineData("D", 3)]
        [InlineData("w", -1)]
        public void KeyPrefabGoesToItsDirection(string key, int slot)
        {
            using var game = new Game(null, "GameScene");
            PlayerController player = Controller;
            GameObject chosen = new GameObject("Chosen");
            player.UpdateKeyPrefab(key, chosen);
            // The slot order is W, S, A, D: up, down, left, right.
            GameObject[] slots = { player.upwardAttackEffectPrefab, player.downwardAttackEffectPrefab, player.leftAttackEffectPrefab, player.rightAttackEffectPrefab };
            // A lower-case key changes no slot.
            for (int i = 0; i < 4; i++) Assert.Equal(i == slot, ReferenceEquals(slots[i], chosen));
        }

        [Fact]
        public void RightClickStateFollowsMouse1AndDamageReachesPlayerHealth()
        {
            using var game = new Game(null, "GameScene");
            PlayerController player = Controller;
            EngineHost.Hold(KeyCode.Mouse1);
            EngineHost.Step();
            // The state follows Mouse1 only after a frame has run.
            Assert.True(player.isRightClicking);
            EngineHost.Release(KeyCode.Mouse1);
            EngineHost.Step();
            Assert.False(player.isRightClicking);

            player.TakeDamage(25f);
            // The controller's TakeDamage reaches PlayerHealth: 100 - 25 = 75.
            Assert.Equal(75f, Game.Find<PlayerHealth>().GetCurrentHealth());
        }
    }
}
