using BepInEx;
using BepInEx.Configuration;
using REPOLib.Modules;
using UnityEngine;

namespace Megafon
{
    /// <summary>
    /// The plug-in the host loads. Awake binds the sound volume setting, creates the screen overlay,
    /// then builds the item and registers it with REPOLib.
    /// </summary>
    [BepInPlugin("Megafon", "Megafon", "1.0.0")]
    public class Plugin : BaseUnityPlugin
    {
        internal static ConfigEntry<float> SoundVolume;

        void Awake()
        {
            SoundVolume = Config.Bind("Audio", "SoundVolume", 1f, "Громкость всех звуков мегафона (1 = обычная, 0 = без звука)");
            BlindOverlay.Create();
            Valuables.RegisterValuable(ItemSpawner.Build());
        }
    }

    /// <summary>
    /// Embedded sounds that are not tied to one item.
    /// </summary>
    internal static class SoundKit
    {
        /// <summary>The ring that a flash plays, loaded once from the embedded ring.wav.</summary>
        public static AudioClip Ring => EmbeddedAudio.Load("ring.wav");
    }

    /// <summary>
    /// Builds the visible parts of an item.
    /// </summary>
    internal static class MeshKit
    {
        /// <summary>
        /// Adds a child of parent that shows the mesh with a material of its own in the given color.
        /// A positive emission turns on the material's emission at color times emission.
        /// </summary>
        public static Transform Part(Transform parent, string name, Mesh mesh, Vector3 localPosition, Vector3 localEulerAngles, Color color, float emission)
        {
            var go = new GameObject(name);
            go.transform.parent = parent;
            go.transform.localPosition = localPosition;
            go.transform.localEulerAngles = localEulerAngles;
            go.AddComponent<MeshFilter>().mesh = mesh;
            var mat = new Material(Shader.Find("Standard")) { color = color };
            if (emission > 0f)
            {
                mat.EnableKeyword("_EMISSION");
                mat.SetColor("_EmissionColor", color * emission);
            }
            go.AddComponent<MeshRenderer>().material = mat;
            return go.transform;
        }
    }

    /// <summary>
    /// What an item does to its holder's screen.
    /// </summary>
    internal enum Blind { White }
}
