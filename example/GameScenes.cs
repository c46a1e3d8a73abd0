// The game's three scenes, prefab assets and Resources, built in code as the editor's scene and
// prefab files would hold them, and registered through the engine stand-in's host side.
using System;
using System.Linq;
using ChordGame.Enemies;
using ChordGame.Player;
using Melanchall.DryWetMidi.Core;
using Melanchall.DryWetMidi.Interaction;
using TMPro;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Rendering.Universal;
using UnityEngine.Timeline;
using UnityEngine.UI;

namespace ChordGame.Example
{
    public static class GameScenes
    {
        public const int EnemyLayer = 8;

        public static void Register(string midiPath)
        {
            var sprite = new Sprite { name = "Blank" };
            AudioClip music = Clip("GameMusic", SongLength(midiPath)), hit = Clip("Hit", 0.2f), click = Clip("Click", 0.1f), hover = Clip("Hover", 0.1f);
            GameObject hitEffect = Prefab("HitEffect", sprite);
            hitEffect.AddComponent<EffectAutoDestroy>();
            GameObject enemyAttack = Prefab("EnemyAttack", sprite);
            enemyAttack.AddComponent<PolygonCollider2D>().isTrigger = true;
            enemyAttack.AddComponent<EffectAutoDestroy>();
            GameObject[] equipment =
            {
                Equipment("PianoC", 60, false, sprite, hit, hitEffect), Equipment("GuitarE", 64, false, sprite, hit, hitEffect),
                Equipment("BassG", 67, false, sprite, hit, hitEffect), Equipment("LockOnA", 69, true, sprite, hit, hitEffect)
            };
            GameObject floor = Prefab("FloorTile", sprite), wall = Prefab("WallTile", sprite), special = Prefab("SpecialTile", sprite);

            GameObject player = EngineHost.CreatePrefab("Player");
            player.tag = "Player";
            Slider healthBar = Child<Slider>(player, "HealthBar");
            healthBar.fillRect = (RectTransform)Child<Image>(healthBar.gameObject, "Fill").transform;
            Text healthText = Child<Text>(player, "HealthText");
            player.AddComponent<SpriteRenderer>().sprite = sprite;
            Inspector.Set(player.AddComponent<PlayerHealth>(), ("healthSlider", healthBar), ("healthText", healthText), ("damageSounds", new[] { hit }));
            player.AddComponent<Rigidbody2D>().gravityScale = 0f;
            player.AddComponent<BoxCollider2D>();

            GameObject enemy = EngineHost.CreatePrefab("Enemy");
            enemy.tag = "Enemy";
            enemy.layer = EnemyLayer;
            enemy.AddComponent<SpriteRenderer>().sprite = sprite;
            Inspector.Set(enemy.AddComponent<EnemyHealth>(), ("damageEffectPrefab", hitEffect), ("damageSound", hit), ("deathSound", hit));
            Inspector.Set(enemy.AddComponent<EnemyMovement>(), ("attackEffectPrefab", enemyAttack));
            enemy.AddComponent<Rigidbody2D>().gravityScale = 0f;
            enemy.AddComponent<BoxCollider2D>();

            EngineHost.RegisterScene("StartMenu", () =>
            {
                var canvas = new GameObject("StartMenuCanvas", typeof(RectTransform));
                Inspector.Set(canvas.AddComponent<MenuController>(), ("startButton", Child<Button>(canvas, "StartButton")),
                    ("quitButton", Child<Button>(canvas, "QuitButton")), ("buttonHoverSound", hover), ("buttonClickSound", click));
            });

            EngineHost.RegisterScene("SoundEquipmentMenu", () =>
            {
                new GameObject("EquipmentSettingsManager").AddComponent<EquipmentSettingsManager>();
                new GameObject("PlayerController").AddComponent<PlayerController>();
                var canvas = new GameObject("EquipmentCanvas", typeof(RectTransform));
                canvas.AddComponent<WASDSection>();
                foreach (string key in new[] { "1WButton", "2AButton", "3SButton", "4DButton" }) Child<Button>(canvas, key);
                GameObject panel = Ui(canvas, "PrefabSelectionPanel");
                Child<TextMeshProUGUI>(panel, "CurrentKeyText");
                Child<Image>(panel, "PrefabPreview");
                Child<GridLayoutGroup>(panel, "PrefabGrid");
                Child<Button>(panel, "CloseButton");
                Child<Button>(Ui(canvas, "PlayerSection"), "PlayerPrefab_0");
                Child<Button>(Ui(canvas, "EffectSection"), "EffectSelect");
                Button start = Child<Button>(canvas, "StartButton");
                GameObject error = Ui(canvas, "ErrorNotificationPanel");
                var menu = Child<SoundEquipmentMenuController>(canvas, "SoundEquipmentMenuController");
                menu.prefabSelectionPanel = panel;
                Inspector.Set(menu, ("availablePrefabs", equipment.ToList()), ("startGameButton", start),
                    ("errorNotificationPanel", error), ("errorNotificationText", Child<TextMeshProUGUI>(error, "ErrorText")));
                menu.SetPlayerPrefabs(new[] { player });
            });

            EngineHost.RegisterScene("GameScene", () =>
            {
                var map = new GameObject("MapGenerator").AddComponent<MapGenerator>();
                (map.floorTilePrefab, map.wallTilePrefab, map.specialTilePrefab, map.playerPrefab, map.enemySpawnerPrefab) = (floor, wall, special, player, enemy);
                (map.mapWidth, map.mapHeight, map.roomCount, map.maxRoomWidth, map.maxRoomHeight, map.roomSpacingFactor, map.numberOfEnemySpawners) = (40, 40, 6, 8, 8, 1f, 2);

                var cameraObject = new GameObject("Main Camera");
                cameraObject.transform.position = new Vector3(0f, 0f, -10f);
                cameraObject.AddComponent<Camera>();
                cameraObject.AddComponent<CameraController>();
                var shaker = cameraObject.AddComponent<CameraShaker>();
                cameraObject.AddComponent<PixelationEffect>().pixelationMaterial = new Material(Shader.Find("Custom/Pixelation"));

                var lightObject = new GameObject("NoteLight");
                var noteLight = lightObject.AddComponent<MidiNoteLight>();
                noteLight.noteReactiveLight = lightObject.AddComponent<Light2D>();

                var controller = new GameObject("PlayerController").AddComponent<PlayerController>();
                (controller.upwardAttackEffectPrefab, controller.leftAttackEffectPrefab, controller.downwardAttackEffectPrefab, controller.rightAttackEffectPrefab) =
                    (equipment[0], equipment[1], equipment[2], equipment[3]);

                var intervalObject = new GameObject("IntervalText", typeof(RectTransform));
                intervalObject.AddComponent<TextMeshProUGUI>();
                var display = intervalObject.AddComponent<IntervalDisplay>();
                var comparer = intervalObject.AddComponent<NoteComparer>();
                Inspector.Set(Child<AttackEffectCollider>(intervalObject, "IntervalEffect"), ("enemyLayer", (LayerMask)(1 << EnemyLayer)),
                    ("perfectHitEffectPrefab", hitEffect), ("hitEffectPrefab", hitEffect));

                var loader = new GameObject("MidiRhythmLoader").AddComponent<MidiRhythmLoader>();
                loader.transform.SetParent(cameraObject.transform, false);
                (loader.midiFilePath, loader.attackEffectPrefab, loader.commonNoteSound) = (midiPath, equipment[0], hit);
                (loader.cameraShaker, loader.midiNoteLight, loader.intervalDisplay) = (shaker, noteLight, display);
                (comparer.playerController, comparer.midiRhythmLoader, comparer.effectPrefab) = (controller, loader, hitEffect);

                var rhythmObject = new GameObject("RhythmManager");
                var bgm = rhythmObject.AddComponent<AudioSource>();
                (bgm.clip, bgm.loop) = (music, true);
                var rhythm = rhythmObject.AddComponent<RhythmManager>();
                (rhythm.bgmAudioSource, rhythm.midiRhythmLoader) = (bgm, loader);

                var timelineObject = new GameObject("MidiTimelineSync");
                timelineObject.transform.SetParent(cameraObject.transform, false);
                var sync = timelineObject.AddComponent<MidiTimelineSync>();
                (sync.rhythmLoader, sync.musicTimeline, sync.musicSyncTimeline) = (loader, timelineObject.AddComponent<PlayableDirector>(), ScriptableObject.CreateInstance<TimelineAsset>());
                (sync.attackEffectPrefabs, sync.hitSounds) = (equipment, new[] { hit });

                var navigation = new GameObject("NavigationCanvas", typeof(RectTransform));
                var nav = navigation.AddComponent<GameNavigationController>();
                (nav.startGameButton, nav.returnToStartMenuButton) = (Child<Button>(navigation, "RestartButton"), Child<Button>(navigation, "StartMenuButton"));
            });
        }

        private static GameObject Ui(GameObject parent, string name)
        {
            var child = new GameObject(name, typeof(RectTransform));
            child.transform.SetParent(parent.transform, false);
            return child;
        }

        private static T Child<T>(GameObject parent, string name) where T : Component => Ui(parent, name).AddComponent<T>();

        private static GameObject Prefab(string name, Sprite sprite)
        {
            GameObject prefab = EngineHost.CreatePrefab(name);
            prefab.AddComponent<SpriteRenderer>().sprite = sprite;
            return prefab;
        }

        private static GameObject Equipment(string name, int midiNote, bool lockOn, Sprite sprite, AudioClip sound, GameObject hitEffect)
        {
            GameObject prefab = Prefab(name, sprite);
            prefab.AddComponent<ParticleSystem>();
            prefab.AddComponent<NoteData>().midiNote = midiNote;
            Component collider = lockOn ? prefab.AddComponent<PdAttackEffectCollider>() : prefab.AddComponent<AttackEffectCollider>();
            Inspector.Set(collider, ("enemyLayer", (LayerMask)(1 << EnemyLayer)), ("perfectHitEffectPrefab", hitEffect), ("hitEffectPrefab", hitEffect));
            prefab.AddComponent<AttackEffectController>();
            prefab.AddComponent<AttackEffectRotation>();
            Inspector.Set(prefab.AddComponent<AttackEffectSound>(), ("attackSound", sound));
            EngineHost.RegisterResource("Prefabs/AttackEffects", prefab);
            return prefab;
        }

        private static AudioClip Clip(string name, float seconds) => AudioClip.Create(name, (int)(seconds * 44100), 1, 44100, false);

        // The song's length: where its last note ends (0 when the file can't be read; the loader logs why).
        private static float SongLength(string midiPath)
        {
            try
            {
                MidiFile file = MidiFile.Read(midiPath);
                TempoMap tempoMap = file.GetTempoMap();
                return file.GetTrackChunks().SelectMany(chunk => chunk.GetNotes())
                    .Select(note => (float)TimeConverter.ConvertTo<MetricTimeSpan>(note.Time + note.Length, tempoMap).TotalSeconds).DefaultIfEmpty(0f).Max();
            }
            catch (Exception)
            {
                return 0f;
            }
        }
    }
}
