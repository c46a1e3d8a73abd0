// The start: registers the game's scenes, loads the first one and runs frames from commands typed
// one a line on standard input, as a player would drive Unity.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.Rendering.Universal;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace ChordGame.Example
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            GameScenes.Register(args.Length > 0 ? args[0] : Path.Combine(AppContext.BaseDirectory, "sample.mid"));
            EngineHost.LoadFirstScene();
            EngineHost.Step();
            string line;
            while (!EngineHost.HasQuit && (line = Console.ReadLine()) != null && line.Trim() != "quit")
            {
                string[] words = line.Split(' ', 2, StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
                if (words.Length == 0) continue;
                Console.WriteLine($"> {line.Trim()}");
                string arg = words.Length > 1 ? words[1] : "";
                bool isKey = Enum.TryParse(arg, true, out KeyCode key) && Enum.IsDefined(key);
                switch (words[0])
                {
                    case "press" when isKey: EngineHost.Press(key); EngineHost.Step(); break;
                    case "hold" when isKey: EngineHost.Hold(key); break;
                    case "release" when isKey: EngineHost.Release(key); break;
                    case "click": if (!EngineHost.Click(arg)) Console.WriteLine($"No active, interactable button named '{arg}'."); break;
                    case "wait" when float.TryParse(arg, NumberStyles.Float, CultureInfo.InvariantCulture, out float seconds): EngineHost.Wait(seconds); break;
                    case "show": Show(); break;
                    default: Console.WriteLine($"Unknown command '{line.Trim()}' (press|hold|release KEY, click NAME, wait SECONDS, show, quit)."); break;
                }
            }
        }

        // What a player would see: the scene, the camera, the light, player and enemies, texts, slider
        // values and the buttons that can be clicked.
        private static void Show()
        {
            Console.WriteLine($"[Scene] {SceneManager.GetActiveScene().name}");
            foreach (Camera camera in Live<Camera>()) Console.WriteLine($"  {camera.name} at {(Vector2)camera.transform.position}");
            foreach (Light2D light in Live<Light2D>()) Console.WriteLine($"  {light.name}: intensity {light.intensity:F2}, colour {light.color}");
            foreach (Transform body in UnityEngine.Object.FindObjectsByType<Transform>(FindObjectsSortMode.None).Where(t => t.CompareTag("Player") || t.CompareTag("Enemy")))
                Console.WriteLine($"  {body.name} ({body.tag}) at {(Vector2)body.position}");
            foreach (Text text in Live<Text>()) Console.WriteLine($"  {text.name}: {text.text.Replace("\n", " | ")}");
            foreach (TextMeshProUGUI text in Live<TextMeshProUGUI>().Where(t => t.text != ""))
                Console.WriteLine($"  {text.name}: {text.text.Replace("\n", " | ")} (colour {text.color})");
            foreach (Slider slider in Live<Slider>()) Console.WriteLine($"  {slider.name}: {slider.value} / {slider.maxValue}");
            Console.WriteLine($"  buttons: {string.Join(", ", Live<Button>().Where(b => b.interactable).Select(b => b.name))}");
        }

        private static T[] Live<T>() where T : Behaviour =>
            UnityEngine.Object.FindObjectsByType<T>(FindObjectsSortMode.None).Where(b => b.isActiveAndEnabled).ToArray();
    }
}
