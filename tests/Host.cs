/*
 * Builds a fresh game for each test in its own temporary folder and gives tests helpers that each
 * run one frame. The game, input and config-path state lives in static fields shared by every
 * test. So the constructor resets it before the plug-in is created, and the assembly attribute
 * below stops tests from running in parallel. Scroll and Press set input for a single frame, and
 * Dispose destroys what the constructor built and deletes the folder.
 */
using System;
using System.IO;
using System.Linq;
using FlashlightFocus;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace FlashlightFocus.Tests
{
    // Does the host's part as the example does: its own config folder, the local player's
    // flashlight (vanilla angle 45), then the plug-in loaded as BepInEx loads it.
    internal sealed class Host : IDisposable
    {
        public readonly string Dir = Path.Combine(Path.GetTempPath(), "flashlightfocus-" + Guid.NewGuid().ToString("N"));
        public readonly FlashlightController Fc;
        public readonly Plugin Plugin;

        public Host(string config = null, bool local = true)
        {
            Directory.CreateDirectory(Dir);
            // The file is written before the plug-in is created, since the config file is read
            // only when the plug-in's constructor opens it.
            if (config != null) File.WriteAllText(ConfigPath, config);
            BepInEx.Paths.ConfigPath = Dir;
            SemiFunc.Locale = "en";
            SemiFunc.InMenuLevel = false;
            SemiFunc.NoTextInputs = true;
            MenuManager.instance = null;
            GameDirector.instance = null;
            REPOConfig.ConfigMenu.hasPopupMenuOpened = false;
            Input.Held.Clear();
            // Lets the last test's indicator, message and cached locale run out.
            Engine.Frame(5f);

            var go = new GameObject("Flashlight");
            Fc = go.AddComponent<FlashlightController>();
            Fc.PlayerAvatar = new PlayerAvatar { isLocal = local };
            Fc.spotlight = go.AddComponent<Light>();
            Fc.spotlight.spotAngle = 45f;
            Fc.halo = go.AddComponent<Behaviour>();
            Fc.active = true;
            Fc.currentState = FlashlightController.State.On;
            FlashlightController.Instance = Fc;

            // Created last, so in every frame the plug-in's Update runs after the flashlight's
            // vanilla Update.
            Plugin = new GameObject("Plugin").AddComponent<Plugin>();
        }

        public string ConfigPath => Path.Combine(Dir, Plugin.Guid + ".cfg");
        public string ConfigText => File.ReadAllText(ConfigPath);

        public void Frame(float seconds = 0.02f) => Engine.Frame(seconds);

        public void Scroll(float delta, bool holdFocusKey = true)
        {
            // E is the focus key. It is released after the frame, and Engine.Frame resets the
            // wheel delta, so each call scrolls exactly once.
            if (holdFocusKey) Input.Held.Add(KeyCode.E);
            Input.mouseScrollDelta = new Vector2(0f, delta);
            Frame();
            Input.Held.Clear();
        }

        public void Press(KeyCode key)
        {
            Input.Pressed.Add(key);
            Frame();
        }

        // Changes one entry by its key in the current language, as the config menu does.
        public void Set(string key, string value) =>
            Plugin.Config.Entries.Values.Single(e => e.Definition.Key == key).SetSerializedValue(value);

        public void Dispose()
        {
            UnityEngine.Object.Destroy(Plugin.gameObject);
            UnityEngine.Object.Destroy(Fc.gameObject);
            FlashlightController.Instance = null;
            // The recursive delete also removes the config file the plug-in saved into this
            // folder.
            Directory.Delete(Dir, true);
        }
    }
}
