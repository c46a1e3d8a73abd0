// Stand-in for the Unity engine: the host side, doing what the Unity editor and player do and no
// Unity API offers. It registers scene builders in build order, prefab assets and Resources
// paths, loads the first scene, steps frames, feeds keys and mouse buttons and clicks buttons.
using System;
using System.Linq;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UnityEngine
{
    public static class EngineHost
    {
        public static bool HasQuit => Runtime.quit;

        public static void RegisterScene(string name, Action build) => Runtime.scenes.Add((name, build));

        // A prefab asset: in no scene, never updated; children parented to it (before their
        // components are added) are part of the asset.
        public static GameObject CreatePrefab(string name)
        {
            var prefab = new GameObject(name);
            Runtime.MarkAsset(prefab);
            return prefab;
        }

        public static void RegisterResource(string path, Object asset)
        {
            if (!Runtime.resources.TryGetValue(path, out var assets)) Runtime.resources[path] = assets = new System.Collections.Generic.List<Object>();
            assets.Add(asset);
        }

        public static void LoadFirstScene() => Runtime.LoadScene(0);

        public static void Step(int frames = 1)
        {
            for (int i = 0; i < frames && !Runtime.quit; i++) Runtime.Frame();
        }

        public static void Wait(float seconds) => Step((int)Math.Ceiling(seconds / Time.Step - 1e-3));

        public static void Press(KeyCode key) => Input.Press(key);
        public static void Hold(KeyCode key) => Input.Hold(key);
        public static void Release(KeyCode key) => Input.Release(key);

        // Clicks the active, interactable Button whose GameObject has this name as a pointer
        // would (entering it, then clicking), then runs the rest of that frame.
        public static bool Click(string name)
        {
            Button button = Runtime.FindAll<Button>().FirstOrDefault(b => b.gameObject.name == name && b.isActiveAndEnabled && b.interactable);
            if (button == null) return false;
            foreach (EventTrigger trigger in button.GetComponents<EventTrigger>())
            {
                trigger.Fire(EventTriggerType.PointerEnter);
                trigger.Fire(EventTriggerType.PointerClick);
            }
            button.onClick.Invoke();
            Step();
            return true;
        }

        // Ends the run: every object is destroyed and every registration cleared, as when play
        // mode stops.
        public static void Reset() => Runtime.Reset();
    }
}
