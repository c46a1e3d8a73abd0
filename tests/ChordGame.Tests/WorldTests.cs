// Tests of the game world and menus: enemy movement, camera, note light, map, start menu, navigation, sound equipment menu, pixelation.
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using ChordGame.Enemies;
using TMPro;
using UnityEngine;
using UnityEngine.Rendering.Universal;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace ChordGame.Tests
{
    /// <summary>
    /// Tests load the game or a menu scene, drive frames and simulated clicks through EngineHost,
    /// and check positions, states and UI against the scene's objects.
    /// </summary>
    public class WorldTests
    {
        // One C4 at beat 2: 1.0 s into the song.
        private static string OneNote() => Midi.Write((2f, 60, 100));

        /// <summary>
        /// Found by tag, read anew on each use.
        /// </summary>
        private static Transform Player => GameObject.FindGameObjectWithTag("Player").transform;

        /// <summary>
        /// Compares x and y only, so the camera's z of −10 does not count.
        /// </summary>
        private static float Distance(Component c) => Vector2.Distance(c.transform.position, Player.position);

        /// <summary>
        /// The enemy's private state is read by reflection and compared by name.
        /// </summary>
        private static string State(EnemyMovement enemy) => Game.Field<object>(enemy, "currentState").ToString();

        /// <summary>
        /// Rounds a position to the nearest integer cell, where tiles are drawn.
        /// </summary>
        private static Vector2Int Cell(Transform t) => new Vector2Int(Mathf.RoundToInt(t.position.x), Mathf.RoundToInt(t.position.y));

        // The map's tiles as drawn: floor (plain and special) and wall cells.
        private static (HashSet<Vector2Int> floor, HashSet<Vector2Int> special, HashSet<Vector2Int> walls) Tiles(MapGenerator map)
        {
            // Tiles are direct children of the map's transform.
            List<Transform> tiles = map.transform.Cast<Transform>().ToList();
            // Spawned tiles carry Unity's "(Clone)" suffix.
            HashSet<Vector2Int> Named(string name) => tiles.Where(t => t.name == name + "(Clone)").Select(Cell).ToHashSet();
            HashSet<Vector2Int> special = Named("SpecialTile");
            // Special tiles are also walkable, so floor includes them.
            return (Named("FloorTile").Union(special).ToHashSet(), special, Named("WallTile"));
        }

        /// <summary>
        /// Every integer cell of the rectangle, x from r.x to r.x + width − 1, likewise y.
        /// </summary>
        private static HashSet<Vector2Int> Cells(RectInt r) =>
            Enumerable.Range(r.x, r.width).SelectMany(x => Enumerable.Range(r.y, r.height).Select(y => new Vector2Int(x, y))).ToHashSet();

        /// <summary>
        /// Only the four orthogonal neighbours, used for the wall checks.
        /// </summary>
        private static Vector2Int[] Neighbours(Vector2Int c) =>
            new[] { new Vector2Int(c.x + 1, c.y), new Vector2Int(c.x - 1, c.y), new Vector2Int(c.x, c.y + 1), new Vector2Int(c.x, c.y - 1) };

        /// <summary>
        /// Up, left, down, right: the order of the W, A, S, D slots.
        /// </summary>
        private static string[] Equipped(PlayerController p) =>
            new[] { p.upwardAttackEffectPrefab, p.leftAttackEffectPrefab, p.downwardAttackEffectPrefab, p.rightAttackEffectPrefab }.Select(g => g.name).ToArray();

        /// <summary>
        /// Single fails the test if no button or more than one has the name.
        /// </summary>
        private static Button Named(string name) => Game.FindAll<Button>().Single(b => b.name == name);

        // From the start menu, loads the sound equipment menu up to its Awake, so that a test can lay
        // it out as another scene file would before its Start runs.
        private static SoundEquipmentMenuController MenuBeforeStart()
        {
            SceneManager.LoadScene("SoundEquipmentMenu");
            EngineHost.Step();
            return Game.Find<SoundEquipmentMenuController>();
        }

        [Fact]
        public void EnemyChasesThePlayerDashesJumpsAndAttacksOnANoteAndShrinksBeforeItsOwnAttack()
        {
            using var game = new Game(OneNote(), "GameScene");
            // Sorted by distance to the player, so the first enemy is the nearest and the last the
            // farthest.
            EnemyMovement[] enemies = Game.FindAll<EnemyMovement>().OrderBy(Distance).ToArray();
            EnemyMovement near = enemies.First(), far = enemies.Last();
            Assert.True(Distance(near) <= 3f && Distance(far) > 10f);

            float start = Distance(far);
            EngineHost.Wait(0.5f);
            // The far enemy closes at 2 units per second: 1 unit in 0.5 s, to one decimal place.
            Assert.Equal(start - 2f * 0.5f, Distance(far), 1);
            Assert.Equal("PreparingAttack", State(near));
            // The near enemy, preparing its attack, is shrunk to half size.
            Assert.Equal(0.5f, near.transform.localScale.x, 3);

            // At 0.8 s, just before the note at 1.0 s, the far enemy's position and distance are
            // taken.
            EngineHost.Wait(0.3f);
            Vector3 beforeNote = far.transform.position;
            float before = Distance(far);
            EngineHost.Wait(0.5f);
            // Dash of 4 units toward the player on the note, then chasing again
            Assert.InRange(before - Distance(far), 4f, 4.6f);
            // An upward velocity of 5 marks the jump made on the note.
            Assert.Equal(5f, far.GetComponent<Rigidbody2D>().linearVelocity.y);
            // The far enemy's attack appears within 0.5 of where it stood before the note.
            Assert.Contains(Game.FindAll<Transform>(), t => t.name == "EnemyAttack(Clone)" && Vector2.Distance(t.position, beforeNote) < 0.5f);
            // After its attack the near enemy cools down and is back at full size.
            Assert.Equal("Cooldown", State(near));
            Assert.Equal(1f, near.transform.localScale.x, 3);
            // One attack each (near: its prepared attack; far: the note), though the note matches for many frames
            Assert.Equal(2, Regex.Matches(game.Log, "が攻撃しました").Count);
            // An attack refused during cooldown is logged.
            Assert.Contains("攻撃がクールダウン中です", game.Log);
        }

        [Fact]
        public void CameraComesToThePlayerKeepsWithHimAndShakesOnANoteThenReturns()
        {
            // One C4 at beat 8: 4.0 s into the song.
            using var game = new Game(Midi.Write((8f, 60, 100)), "GameScene");
            // The camera is found through its component; its transform is read as the camera
            // moves.
            Transform camera = Game.Find<Camera>().transform;
            EngineHost.Wait(1.5f);
            // The scene puts the camera at the origin; CameraController has brought it to the player
            Assert.True(Distance(camera) < 0.1f);
            // Following changes x and y only; z stays at −10.
            Assert.Equal(-10f, camera.position.z, 3);
            // The player is moved by hand; the camera must catch up within 1.5 s.
            Player.position += new Vector3(3f, 2f, 0f);
            EngineHost.Wait(1.5f);
            Assert.True(Distance(camera) < 0.1f);

            // Time is now about 4.05 s (1.5 + 1.5 + 1.05), just after the note at 4 s, so the
            // shake holds the camera off the player.
            EngineHost.Wait(1.05f);
            Assert.InRange(Distance(camera), 0.05f, 1f);
            EngineHost.Wait(1f);
            Assert.True(Distance(camera) < 0.1f);
        }

        [Fact]
        public void CameraShakerAloneKeepsItsOffsetToThePlayerAndReturnsAfterAShake()
        {
            using var game = new Game(Midi.Write((8f, 60, 100)), "GameScene");
            // With CameraController off, only CameraShaker moves the camera.
            Game.Find<CameraController>().enabled = false;
            Transform camera = Game.Find<Camera>().transform;
            Vector3 offset = camera.position - Player.position;
            // How far the camera's offset to the player has drifted from the one first taken.
            float Moved() => Vector2.Distance(camera.position - Player.position, offset);
            Player.position += new Vector3(3f, 2f, 0f);
            EngineHost.Step();
            // After the player moves, the shaker alone keeps the same offset within a frame.
            Assert.True(Moved() < 0.001f);

            Game.Find<CameraShaker>().ShakeCamera();
            EngineHost.Step();
            Assert.True(Moved() > 0.001f);
            EngineHost.Wait(0.3f);
            // 0.3 s after the shake the camera is back at its offset.
            Assert.True(Moved() < 0.001f);
        }

        [Fact]
        public void NoteLightFlashesInTheNotesColourAndDecays()
        {
            using var game = new Game(OneNote(), "GameScene");
            Light2D light = Game.Find<MidiNoteLight>().noteReactiveLight;
            // At 0.8 s the note at 1.0 s has not sounded and the light is off.
            EngineHost.Wait(0.8f);
            Assert.Equal(0f, light.intensity);
            // Steps until the light comes on, at most 30 frames.
            for (int frame = 0; frame < 30 && light.intensity == 0f; frame++) EngineHost.Step();
            float flash = light.intensity;
            Assert.InRange(flash, 1.6f, 2f);
            EngineHost.Step();
            // The flash fades frame by frame from its peak.
            Assert.True(light.intensity < flash);
            EngineHost.Wait(0.3f);
            // The light is out once its duration has passed
            Assert.Equal(0f, light.intensity);
            // Note 60 gives hue 60/127: (0, 1, 0.835); the colour moves there from white
            Assert.Equal(1f, light.color.g, 3);
            // Red and blue sit between white and the target, as the colour is still on its way.
            Assert.InRange(light.color.r, 0f, 0.6f);
            Assert.InRange(light.color.b, 0.84f, 0.95f);
        }

        [Fact]
        public void MapHasConnectedRoomsSpecialTilesWallsAndSpawnsOnFloor()
        {
            using var game = new Game(null, "GameScene");
            var map = Game.Find<MapGenerator>();
            var (floor, special, walls) = Tiles(map);
            // The generator's private room list is read by reflection.
            List<RectInt> rooms = Game.Field<List<RectInt>>(map, "rooms");

            Assert.True(rooms.Count >= 2);
            // Every cell of every room is floor.
            Assert.All(rooms, r => Assert.Subset(floor, Cells(r)));
            // Some floor lies outside all rooms: the corridors.
            Assert.Contains(floor, c => !rooms.Any(r => Cells(r).Contains(c)));
            // Corridors join all floor into one region (diagonal steps count)
            var reached = new HashSet<Vector2Int> { floor.First() };
            // A breadth-first fill over eight neighbours; reached.Add returns false for cells
            // already seen, so each cell enters the queue once.
            var queue = new Queue<Vector2Int>(reached);
            while (queue.Count > 0)
            {
                Vector2Int c = queue.Dequeue();
                for (int dx = -1; dx <= 1; dx++)
                    for (int dy = -1; dy <= 1; dy++)
                        if (floor.Contains(new Vector2Int(c.x + dx, c.y + dy)) && reached.Add(new Vector2Int(c.x + dx, c.y + dy))) queue.Enqueue(new Vector2Int(c.x + dx, c.y + dy));
            }
            // Every floor cell was reached, so the floor forms a single region.
            Assert.Equal(floor.Count, reached.Count);
            Assert.NotEmpty(special);
            Assert.NotEmpty(walls);

            Assert.Contains(Cell(Player), floor);
            Vector2Int[] spawners = Game.FindAll<EnemyMovement>().Select(e => Cell(e.transform)).ToArray();
            // Each spawner puts its enemy on its own cell.
            Assert.Equal(map.numberOfEnemySpawners, spawners.Distinct().Count());
            Assert.All(spawners, s => Assert.Contains(s, floor));
        }

        [Theory]
        [InlineData(6, 1)] // rooms chained by corridors
        [InlineData(1, 1)] // one room, no corridor
        [InlineData(6, 3)] // corridors widened along x
        public void MapWallsCloseEveryFloorTile(int roomCount, int corridorWidth)
        {
            using var game = new Game(null, "GameScene");
            var map = Game.Find<MapGenerator>();
            (map.roomCount, map.corridorWidth) = (roomCount, corridorWidth);
            map.GenerateMap();
            EngineHost.Step();
            var (floor, _, walls) = Tiles(map);

            // One step later the drawn floor matches FloorTiles, so none of the first map's tiles
            // remain counted.
            Assert.Equal(map.FloorTiles.Count, floor.Count);
            Assert.Empty(floor.Intersect(walls));
            // Every orthogonal neighbour of floor is floor or wall, so the floor is closed in.
            Assert.All(floor, c => Assert.All(Neighbours(c), n => Assert.True(floor.Contains(n) || walls.Contains(n), $"{n} next to floor {c}")));
            // Every wall touches floor orthogonally: no wall stands apart.
            Assert.All(walls, w => Assert.Contains(Neighbours(w), floor.Contains));
        }

        [Fact]
        public void StartMenuFadesInSoundsOnHoverAndClickStartsAndQuits()
        {
            using var game = new Game();
            // The menu's canvas has no CanvasGroup or AudioSource of its own: MenuController adds them
            CanvasGroup group = Game.Find<CanvasGroup>();
            // 0.25 s in, alpha is about half and by 0.55 s it is 1, which fits a fade of about 0.5
            // s.
            Assert.True(group.alpha < 0.1f);
            EngineHost.Wait(0.25f);
            Assert.InRange(group.alpha, 0.4f, 0.6f);
            EngineHost.Wait(0.3f);
            Assert.Equal(1f, group.alpha);

            // A simulated click hovers first, so both the hover and the click sound are logged.
            Assert.True(EngineHost.Click("StartButton"));
            Assert.Contains("[Log] [Audio] PlayOneShot Hover", game.Log);
            Assert.Contains("[Log] [Audio] PlayOneShot Click", game.Log);
            Assert.Equal("SoundEquipmentMenu", SceneManager.GetActiveScene().name);

            // Back to the start menu, where Quit must set HasQuit.
            game.Load("StartMenu");
            EngineHost.Step();
            Assert.False(EngineHost.HasQuit);
            Assert.True(EngineHost.Click("QuitButton"));
            Assert.True(EngineHost.HasQuit);
        }

        [Fact]
        public void NavigationButtonsRestartTheGameAndReturnToTheStartMenu()
        {
            using var game = new Game(null, "GameScene");
            MapGenerator first = Game.Find<MapGenerator>();
            Assert.True(EngineHost.Click("RestartButton"));
            EngineHost.Step();
            Assert.Equal("GameScene", SceneManager.GetActiveScene().name);
            // Unity's == reports a destroyed object as null, which shows the restart replaced the
            // old scene's generator.
            Assert.True(first == null);
            Assert.NotNull(Game.Find<MapGenerator>());

            Assert.True(EngineHost.Click("StartMenuButton"));
            Assert.Equal("StartMenu", SceneManager.GetActiveScene().name);
            Assert.NotNull(Game.Find<MenuController>());
            // The start menu has no map.
            Assert.Null(Game.Find<MapGenerator>());
        }

        [Fact]
        public void EquipmentMenuEquipsEachKeyAndStartsTheGameWithThatEquipment()
        {
            using var game = new Game(null, "SoundEquipmentMenu");
            GameObject panel = Game.Find<SoundEquipmentMenuController>().prefabSelectionPanel;
            PlayerController menuPlayer = Game.Find<PlayerController>();
            // Not the player prefab's own order (PianoC, GuitarE, BassG, LockOnA), so the choice shows in the game
            string[] chosen = { "BassG", "LockOnA", "PianoC", "GuitarE" };
            string[] keyButtons = { "1WButton", "2AButton", "3SButton", "4DButton" };
            // The player prefab is chosen first, as Start also needs it.
            Assert.True(EngineHost.Click("PlayerPrefab_0"));
            for (int i = 0; i < 4; i++)
            {
                // A key button opens the selection panel; choosing equipment closes it again.
                Assert.True(EngineHost.Click(keyButtons[i]));
                Assert.True(panel.activeSelf);
                Assert.True(EngineHost.Click("EquipButton_" + chosen[i]));
                Assert.False(panel.activeSelf);
            }
            Assert.Equal(chosen, Equipped(menuPlayer));

            Assert.True(EngineHost.Click("StartButton"));
            // Two steps let the scene load complete.
            EngineHost.Step(2);
            Assert.Equal("GameScene", SceneManager.GetActiveScene().name);
            // The settings manager holds a slot for each of W, A, S and D after the load.
            Assert.Equal(new[] { "A", "D", "S", "W" }, EquipmentSettingsManager.Instance.GetAllEquipSlotPrefabs().Keys.OrderBy(k => k));
            Assert.Equal(chosen, Equipped(Game.Find<PlayerController>()));
            // W holds BassG (67): a fifth above the first score note, C4
            EngineHost.Hold(KeyCode.W);
            EngineHost.Step();
            // 67 − 60 = 7 semitones.
            Assert.Contains("半音差: 7\n", Game.Find<IntervalDisplay>().GetComponent<TextMeshProUGUI>().text);
        }

        [Theory]
        [InlineData("", false, "プレイヤープレハブ W A S D")] // Start disabled by the check made when the menu opens
        [InlineData("WASD", false, "プレイヤープレハブ")]     // each choice checks again: only the player is left
        [InlineData("WD", true, "A S")]                       // choosing the player enables Start; the click itself is refused
        public void EquipmentMenuRefusesStartListingWhatIsMissing(string equippedKeys, bool choosePlayer, string missing)
        {
            using var game = new Game(null, "SoundEquipmentMenu");
            foreach (char key in equippedKeys)
            {
                // The key's index in "WASD" picks its button.
                Assert.True(EngineHost.Click(new[] { "1WButton", "2AButton", "3SButton", "4DButton" }["WASD".IndexOf(key)]));
                Assert.True(EngineHost.Click("EquipButton_PianoC"));
            }
            // Without the player the Start click is refused and returns false.
            if (!choosePlayer) Assert.False(EngineHost.Click("StartButton"));
            else
            {
                Assert.True(EngineHost.Click("PlayerPrefab_0"));
                Assert.True(EngineHost.Click("StartButton"));
            }
            EngineHost.Step();

            // Every case leaves the menu scene loaded.
            Assert.Equal("SoundEquipmentMenu", SceneManager.GetActiveScene().name);
            TextMeshProUGUI error = Game.FindAll<TextMeshProUGUI>().Single(t => t.name == "ErrorText");
            Assert.True(error.gameObject.activeInHierarchy);
            // Single-letter entries get the "キーの装備" suffix while longer ones stand alone: "A S"
            // becomes "- Aキーの装備" and "- Sキーの装備".
            Assert.Equal("ゲーム開始前に以下を選択してください:\n- " + string.Join("\n- ", missing.Split(' ').Select(k => k.Length > 1 ? k : k + "キーの装備")), error.text);
        }

        [Fact]
        public void EquipmentMenuWithPlainKeyButtonNamesAndAnAssignedStartButtonOfAnotherName()
        {
            using var game = new Game();
            MenuBeforeStart();
            // "1WButton" becomes "WButton" and so on, before the controller's Start looks the
            // buttons up.
            foreach (string key in new[] { "1WButton", "2AButton", "3SButton", "4DButton" }) Named(key).name = key.Substring(1);
            Named("StartButton").name = "PlayButton";
            // This step runs Start with the new names in place.
            EngineHost.Step();
            string[] chosen = { "BassG", "LockOnA", "PianoC", "GuitarE" };
            for (int i = 0; i < 4; i++)
            {
                Assert.True(EngineHost.Click("WASD"[i] + "Button"));
                Assert.True(EngineHost.Click("EquipButton_" + chosen[i]));
            }
            Assert.Equal(chosen, Equipped(Game.Find<PlayerController>()));

            Assert.True(EngineHost.Click("PlayerPrefab_0"));
            // The renamed Start button still starts the game.
            Assert.True(EngineHost.Click("PlayButton"));
            EngineHost.Step();
            Assert.Equal("GameScene", SceneManager.GetActiveScene().name);
        }

        [Fact]
        public void EquipmentMenuOnARootObjectStartsAndGivesWayWhenTheMenuIsLoadedAgain()
        {
            using var game = new Game();
            SoundEquipmentMenuController kept = MenuBeforeStart();
            // On its own root object, kept across loads, with its key buttons and grid set as in the Inspector
            kept.transform.SetParent(null);
            UnityEngine.Object.DontDestroyOnLoad(kept.gameObject);
            // The buttons and grid are set on the controller, as the Inspector would set them.
            kept.wasdButtons = new[] { "1WButton", "2AButton", "3SButton", "4DButton" }.Select(Named).ToArray();
            kept.prefabGridLayout = Game.Find<GridLayoutGroup>();
            // Start runs only now, with these references set.
            EngineHost.Step();
            // Nothing is chosen yet, so Start is refused.
            Assert.False(EngineHost.Click("StartButton"));
            Assert.True(EngineHost.Click("1WButton"));
            Assert.True(EngineHost.Click("EquipButton_PianoC"));
            Assert.Equal("PianoC", Game.Find<PlayerController>().upwardAttackEffectPrefab.name);

            // Back from a game: the menu scene's own controller takes over
            game.Load("SoundEquipmentMenu");
            EngineHost.Step();
            // Loading the menu again destroys the kept controller; Unity's == shows it as null.
            Assert.True(kept == null);
            // The new scene's own controller answers the same clicks.
            Assert.True(EngineHost.Click("1WButton"));
            Assert.True(EngineHost.Click("EquipButton_PianoC"));
        }

        [Fact]
        public void PixelationSetsThePixelSizeOnItsMaterialEachFrame()
        {
            using var game = new Game(null, "GameScene");
            PixelationEffect effect = Game.Find<PixelationEffect>();
            // The material starts at a pixel size of 8.
            Assert.Equal(8f, effect.pixelationMaterial.GetFloat("_PixelSize"));
            effect.pixelSize = 20f;
            EngineHost.Step();
            // A changed pixelSize reaches the material after one frame.
            Assert.Equal(20f, effect.pixelationMaterial.GetFloat("_PixelSize"));
        }
    }
}
