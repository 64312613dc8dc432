using System;
using System.IO;
using System.Linq;
using System.Reflection;
using REPOLib.Modules;
using UnityEngine;
using UnityEngine.Audio;
using Xunit;

// The engine stand-in is static, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Megafon.Tests
{
    /// <summary>
    /// Does the host's part for a test: a new game, the plug-in loaded as BepInEx loads it, the item
    /// spawned, and a player grabbing it.
    /// </summary>
    static class Host
    {
        public const string ConfigPath = "BepInEx/config/Megafon.cfg";
        /// <summary>The maxDistance of each sound's source, which tells them apart.</summary>
        public const float Pulse = 30f, Impact = 25f, Loud = 45f;

        /// <summary>Starts a new game with these mixer groups: the engine and the mod's once-a-game state are new.</summary>
        public static void NewGame(params string[] groups)
        {
            Engine.Reset();
            const BindingFlags flags = BindingFlags.Static | BindingFlags.NonPublic;
            typeof(GameAudio).GetField("searched", flags).SetValue(null, false);
            typeof(GameAudio).GetField("group", flags).SetValue(null, null);
            typeof(BlindOverlay).GetField("inst", flags).SetValue(null, null);
            foreach (var name in groups) new AudioMixerGroup(name);
        }

        /// <summary>Loads the plug-in with this config file (none: no file) and spawns the item it registered.</summary>
        public static GameObject Load(string config = null)
        {
            NewGame("Master", "Music", "SFX");
            Directory.CreateDirectory(Path.GetDirectoryName(ConfigPath));
            File.Delete(ConfigPath);
            if (config != null) File.WriteAllText(ConfigPath, config);
            new GameObject("BepInEx").AddComponent<Plugin>();
            var item = Valuables.RegisteredValuables.Last();
            item.SetActive(true);
            return item;
        }

        public static void Grab(GameObject item, bool local = true)
        {
            var grabber = new GameObject("Игрок").AddComponent<PhysGrabber>();
            grabber.isLocal = local;
            item.GetComponent<PhysGrabObject>().playerGrabbing.Add(grabber);
            item.GetComponent<PhysGrabObject>().grabbed = true;
        }

        public static void Release(GameObject item)
        {
            item.GetComponent<PhysGrabObject>().playerGrabbing.Clear();
            item.GetComponent<PhysGrabObject>().grabbed = false;
        }

        public static void Run(float seconds, float dt)
        {
            for (int i = 0; i < (int)Math.Round(seconds / dt); i++) Engine.Frame(dt);
        }

        /// <summary>The volumes, to 3 decimals, of the sounds started on the sources with this maxDistance.</summary>
        public static float[] Heard(float maxDistance) =>
            Engine.Heard.Where(h => h.source.maxDistance == maxDistance).Select(h => (float)Math.Round(h.volume, 3)).ToArray();

        /// <summary>The opacity of what the last frame drew over the screen, 0 when nothing.</summary>
        public static float Overlay => Engine.Drawn.Count == 0 ? 0f : Engine.Drawn.Single().a;

        public static AudioSource Loop => Resources.FindObjectsOfTypeAll<AudioSource>().Single(s => s.loop);
    }
}
