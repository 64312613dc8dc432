/*
 * Sets up the sound and visual behaviours of a grabbable megaphone item and assembles its prefab.
 * Build creates an inactive root with a PhysGrabObject, loads the embedded model and attaches
 * glow, spin, sound and blinding behaviours. Most of these behaviours look up the PhysGrabObject
 * in Awake and react each frame to whether it is grabbed. Their sounds play through GameAudio,
 * which makes 3D sources on a mixer group picked once by name. BlindOnHold feeds the BlindOverlay
 * singleton, which must first be made with Create before its Request and Flash calls do anything.
 */
using UnityEngine;
using System;
using BepInEx;
using HarmonyLib;
using REPOLib.Modules;
using BepInEx.Configuration;
using UnityEngine.Networking;
using Object = UnityEngine.Object;
using System.IO.Compression;
using UnityEngine.Audio;

namespace Megafon
{
    internal static class GameAudio
    {
        static AudioMixerGroup group;
        static bool searched;
        /// <summary>
        /// The search runs only once. A group whose name contains effect or sfx scores 3, sound
        /// scores 2, any other name without music, voice or master scores 1, and the rest score 0.
        /// Ties keep the first group found, and a null result is kept as well.
        /// </summary>
        public static AudioMixerGroup Group
        {
            get
            {
                if (!searched)
                {
                    searched = true;
                    int best = -1;
                    foreach (var a in Resources.FindObjectsOfTypeAll<AudioMixerGroup>())
                    {
                        string n = a.name.ToLowerInvariant();
                        int score = 0;
                        if (n.Contains("effect") || n.Contains("sfx")) score = 3;
                        else if (n.Contains("sound")) score = 2;
                        else if (!n.Contains("music") && !n.Contains("voice") && !n.Contains("master")) score = 1;
                        if (score > best) { best = score; group = a; }
                    }
                }
                return group;
            }
        }
        public static AudioSource MakeSource(GameObject go, bool loop, float maxDistance)
        {
            var src = go.AddComponent<AudioSource>();
            src.playOnAwake = false;
            src.loop = loop;
            src.spatialBlend = 1f;
            // Rolloff is linear from 1.5 units out to maxDistance, with no Doppler, and the source
            // uses the picked group if there is one.
            src.rolloffMode = AudioRolloffMode.Linear;
            src.minDistance = 1.5f;
            src.maxDistance = maxDistance;
            src.dopplerLevel = 0f;
            var m = Group;
            if (m != null) src.outputAudioMixerGroup = m;
            return src;
        }
    }

    internal class HeldLoop : MonoBehaviour
    {
        public AudioClip clip;
        public float volume = 0.5f;
        public float maxDistance = 18f;
        AudioSource src;
        PhysGrabObject pgo;
        float current;
        void Awake()
        {
            pgo = GetComponentInParent<PhysGrabObject>();
            src = GameAudio.MakeSource(gameObject, true, maxDistance);
            src.clip = clip;
        }
        void Update()
        {
            if (src == null || clip == null) return;
            bool held = pgo != null && pgo.grabbed;
            // Volume ramps at 4 per second, so fading fully in or out takes a quarter second; the
            // loop stops only after it has faded to silence.
            current = Mathf.MoveTowards(current, held ? 1f : 0f, Time.deltaTime * 4f);
            src.volume = current * volume * Plugin.SoundVolume.Value;
            if (held && !src.isPlaying) src.Play();
            else if (!held && current <= 0.001f && src.isPlaying) src.Stop();
        }
    }

    internal class HeldPulse : MonoBehaviour
    {
        public AudioClip clip;
        public float interval = 3f;
        public float volume = 1f;
        public float maxDistance = 30f;
        AudioSource src;
        PhysGrabObject pgo;
        float timer;
        bool wasHeld;
        void Awake()
        {
            pgo = GetComponentInParent<PhysGrabObject>();
            src = GameAudio.MakeSource(gameObject, false, maxDistance);
        }
        void Update()
        {
            if (src == null || clip == null) return;
            bool held = pgo != null && pgo.grabbed;
            if (held)
            {
                // Resetting the timer on the first held frame plays the clip at once on grab, then
                // every interval seconds, never faster than every 0.2. Nothing counts down while
                // the item is not held.
                if (!wasHeld) timer = 0f;
                timer -= Time.deltaTime;
                if (timer <= 0f)
                {
                    src.PlayOneShot(clip, volume * Plugin.SoundVolume.Value);
                    timer = Mathf.Max(0.2f, interval);
                }
            }
            wasHeld = held;
        }
    }

    internal class ImpactSound : MonoBehaviour
    {
        public AudioClip clip;
        public float minSpeed = 2.5f;
        public float maxDistance = 25f;
        AudioSource src;
        float cooldown;
        void Awake() { src = GameAudio.MakeSource(gameObject, false, maxDistance); }
        void Update() { if (cooldown > 0f) cooldown -= Time.deltaTime; }
        void OnCollisionEnter(Collision c)
        {
            if (src == null || clip == null || cooldown > 0f) return;
            float speed = c.relativeVelocity.magnitude;
            // Hits under minSpeed are silent. Louder hits scale with speed, so 6 units per second
            // plays at half volume and 12 or more at full, with pitch varied by up to 8 percent
            // and at least 0.12 s between sounds.
            if (speed < minSpeed) return;
            cooldown = 0.12f;
            float vol = Mathf.Clamp01(speed / 12f) * Plugin.SoundVolume.Value;
            src.pitch = UnityEngine.Random.Range(0.92f, 1.08f);
            src.PlayOneShot(clip, vol);
        }
    }

    internal class Spinner : MonoBehaviour
    {
        public Vector3 axis = Vector3.up;
        public float speed = 90f;
        public bool onlyWhenHeld = true;
        PhysGrabObject pgo;
        float current;
        void Awake() { pgo = GetComponentInParent<PhysGrabObject>(); }
        void Update()
        {
            bool spin = !onlyWhenHeld || (pgo != null && pgo.grabbed);
            // Speed ramps toward its target at twice its size per second, so reaching full speed
            // or stopping takes half a second; the rotation is in degrees per second about the
            // local axis.
            current = Mathf.MoveTowards(current, spin ? speed : 0f, Mathf.Abs(speed) * Time.deltaTime * 2f);
            if (Mathf.Abs(current) > 0.01f)
                transform.Rotate(axis, current * Time.deltaTime, Space.Self);
        }
    }

    internal class Glow : MonoBehaviour
    {
        public Light lightSource;
        public Color color = Color.white;
        public float minIntensity = 0.5f;
        public float maxIntensity = 2f;
        public float speed = 3f;
        public float lightMax = 1.5f;
        Material mat;
        void Awake()
        {
            var r = GetComponent<Renderer>();
            // Reading material gives this renderer its own copy, so each part's emission changes
            // alone.
            if (r != null) mat = r.material;
            if (mat != null)
            {
                mat.EnableKeyword("_EMISSION");
                mat.globalIlluminationFlags = MaterialGlobalIlluminationFlags.RealtimeEmissive;
            }
        }
        void Update()
        {
            // t swings between 0 and 1, and the instance id offsets the phase so parts pulse out
            // of step; the light swings between half and full lightMax.
            float t = (Mathf.Sin(Time.time * speed + GetInstanceID() * 0.37f) + 1f) * 0.5f;
            float i = Mathf.Lerp(minIntensity, maxIntensity, t);
            if (mat != null && mat.HasProperty("_EmissionColor"))
                mat.SetColor("_EmissionColor", color * i);
            if (lightSource != null)
                lightSource.intensity = Mathf.Lerp(lightMax * 0.5f, lightMax, t);
        }
    }

    internal class BlindOnHold : MonoBehaviour
    {
        public Blind kind = Blind.White;
        PhysGrabObject pgo;
        void Awake() { pgo = GetComponentInParent<PhysGrabObject>(); }
        void Update()
        {
            // Only a local player grabbing counts, so others holding the item do not whiten this
            // screen.
            if (pgo == null || pgo.playerGrabbing == null) return;
            bool held = false;
            foreach (var pg in pgo.playerGrabbing)
            {
                if (pg == null) continue;
                if (pg.isLocal) { held = true; break; }
            }
            if (!held) return;
            // Perlin noise adds a flicker between 0.88 and 1.0 of full strength.
            float flicker = 0.88f + 0.12f * Mathf.PerlinNoise(Time.time * 9f, 0.5f);
            BlindOverlay.Request(new Color(1f, 0.97f, 0.85f), flicker);
        }
    }

    /// <summary>
    /// Draws a single screen-wide tint that is kept across scene loads. A held tint must be
    /// requested every frame, because LateUpdate clears the request after using it, and the
    /// strongest request in a frame wins. A flash jumps to its peak, holds, then fades out
    /// linearly.
    /// </summary>
    internal class BlindOverlay : MonoBehaviour
    {
        static BlindOverlay inst;
        float heldAlpha;
        float requested;
        float flashAlpha;
        float flashPeak;
        float flashHold;
        float flashFade = 1f;
        Color flashColor = Color.white;
        Color heldColor = Color.white;
        AudioSource ringSrc;
        public static void Create()
        {
            if (inst != null) return;
            var go = new GameObject("MV_BlindOverlay");
            UnityEngine.Object.DontDestroyOnLoad(go);
            inst = go.AddComponent<BlindOverlay>();
            inst.ringSrc = go.AddComponent<AudioSource>();
            inst.ringSrc.playOnAwake = false;
            inst.ringSrc.spatialBlend = 0f;
            var m = GameAudio.Group;
            if (m != null) inst.ringSrc.outputAudioMixerGroup = m;
        }
        public static void Request(Color c, float strength)
        {
            if (inst == null) return;
            inst.heldColor = c;
            inst.requested = Mathf.Max(inst.requested, strength);
        }
        public static void Flash(Color c, float strength, float hold, float fade)
        {
            if (inst == null) return;
            inst.flashColor = c;
            inst.flashPeak = Mathf.Clamp01(strength);
            inst.flashAlpha = inst.flashPeak;
            inst.flashHold = hold;
            inst.flashFade = Mathf.Max(0.1f, fade);
            // The ring plays as a 2D sound, scaled by the flash strength.
            if (inst.ringSrc != null && SoundKit.Ring != null)
                inst.ringSrc.PlayOneShot(SoundKit.Ring, Mathf.Clamp01(strength) * Plugin.SoundVolume.Value);
        }
        void LateUpdate()
        {
            float dt = Time.unscaledDeltaTime;
            // The held tint rises at 3 per second and falls at 1.5, on unscaled time, so it still
            // moves when the game's time scale is zero.
            float rate = requested > heldAlpha ? 3f : 1.5f;
            heldAlpha = Mathf.MoveTowards(heldAlpha, requested, dt * rate);
            requested = 0f;
            if (flashHold > 0f)
            {
                flashHold -= dt;
                return;
            }
            // The fade rate is peak over fade time, so strength 0.8 with fade 2 falls by 0.4 per
            // second and is gone 2 seconds after the hold ends.
            if (flashAlpha > 0f) flashAlpha = Mathf.MoveTowards(flashAlpha, 0f, (flashPeak / flashFade) * dt);
        }
        void OnGUI()
        {
            // Whichever of the two is stronger is drawn in its own color; depth -10000 puts it
            // above other OnGUI drawing, and GUI.color is restored afterward.
            float a = Mathf.Max(heldAlpha, flashAlpha);
            if (a <= 0.002f) return;
            Color c = flashAlpha >= heldAlpha ? flashColor : heldColor;
            GUI.depth = -10000;
            var prev = GUI.color;
            GUI.color = new Color(c.r, c.g, c.b, Mathf.Clamp01(a));
            GUI.DrawTexture(new Rect(0, 0, Screen.width, Screen.height), Texture2D.whiteTexture);
            GUI.color = prev;
        }
    }
    internal class LoudImpact : MonoBehaviour
    {
        public AudioClip clip;
        public float minSpeed = 1.8f;
        public float maxDistance = 45f;
        AudioSource src;
        float cooldown;
        void Awake() { src = GameAudio.MakeSource(gameObject, false, maxDistance); src.clip = clip; src.minDistance = 4f; }
        void Update() { if (cooldown > 0f) cooldown -= Time.deltaTime; }
        void OnCollisionEnter(Collision c)
        {
            // A hit does not restart the clip while it is playing. Volume is 0.7 plus speed/12,
            // capped at 1, so 1.8 gives 0.85 and 3.6 or more plays at full, with at least 0.5 s
            // between hits.
            if (src == null || clip == null || cooldown > 0f || src.isPlaying) return;
            float speed = c.relativeVelocity.magnitude;
            if (speed < minSpeed) return;
            cooldown = 0.5f;
            src.volume = Mathf.Clamp(0.7f + speed / 12f, 0.7f, 1f) * Mathf.Clamp(Plugin.SoundVolume.Value, 0f, 1f);
            src.pitch = UnityEngine.Random.Range(0.97f, 1.03f);
            src.Play();
        }
    }

    /// <summary>
    /// Builds the item's prefab. It is built inactive, so every field is set before its behaviours
    /// wake, as HeldLoop copies its clip in Awake.
    /// </summary>
    internal static class ItemSpawner
    {
        public static GameObject Build()
        {
            var root = new GameObject("Megafon");
            root.SetActive(false);
            Object.DontDestroyOnLoad(root);
            // The PhysGrabObject goes on the root before the parts are built, so child behaviours
            // find it when the prefab wakes.
            root.AddComponent<PhysGrabObject>();
            var parts = ImportedModel.Build(root.transform, "megafon.mvm.gz");
            // Each emissive part pulses its emission and a light in its own color.
            foreach (var part in parts)
            {
                if (part.Emission <= 0f) continue;
                var glow = part.Transform.gameObject.AddComponent<Glow>();
                glow.color = part.Color;
                glow.lightSource = part.Transform.gameObject.AddComponent<Light>();
                glow.lightSource.color = part.Color;
            }
            // The last part in file order gets the Spinner.
            parts[parts.Count - 1].Transform.gameObject.AddComponent<Spinner>();
            var clip = EmbeddedAudio.Load("megafon.wav");
            // The plain clip is cached once and shared by the loop and both impact sounds, while
            // the pulse uses a separate gain-2 clip.
            root.AddComponent<HeldLoop>().clip = clip;
            root.AddComponent<HeldPulse>().clip = EmbeddedAudio.Load("megafon.wav", 2f);
            root.AddComponent<ImpactSound>().clip = clip;
            root.AddComponent<LoudImpact>().clip = clip;
            root.AddComponent<BlindOnHold>();
            return root;
        }
    }
}
