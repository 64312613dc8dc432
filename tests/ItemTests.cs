/*
 * Drives the loaded item through Host and Engine frame by frame and checks each behaviour by its
 * effect: the volume setting, the held loop, the pulse, the two impact sounds, the lamp's spin and
 * glow, and the screen overlay. Sounds are told apart by their source's maxDistance, which
 * Host.Pulse, Host.Impact and Host.Loud are compared against, and Host.Heard lists the volumes
 * played for each.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

namespace Megafon.Tests
{
    /// <summary>The item's behaviours, through the plug-in as the host loads it.</summary>
    public class ItemTests
    {
        [Fact]
        public void PluginWritesItsSettingAndPutsEverySoundOnTheEffectsGroup()
        {
            var item = Host.Load();
            Assert.Equal("Megafon", item.name);
            Assert.Contains("SoundVolume = 1", File.ReadAllText(Host.ConfigPath));
            var sources = Resources.FindObjectsOfTypeAll<AudioSource>();
            // Five sources in all, and every one goes to the SFX group.
            Assert.Equal(5, sources.Length);
            Assert.All(sources, s => Assert.Equal("SFX", s.outputAudioMixerGroup.name));
        }

        [Fact]
        public void SoundVolumeFromTheConfigFileScalesEverySound()
        {
            var item = Host.Load("[Audio]\nSoundVolume = 0.5\n");
            Host.Grab(item);
            Engine.Frame(0.25f);
            Engine.Collide(item, new Vector3(6f, 0f, 0f));
            BlindOverlay.Flash(Color.white, 1f, 0f, 1f);
            // The loop fades in at 2 per second to a cap of 0.5, so after 0.25 s it sits at the
            // cap, and 0.5 × 0.5 = 0.25.
            Assert.Equal(0.25f, Host.Loop.volume, 3);
            // Full volumes of 1, 0.5 for the speed-6 impact, and 1, each halved by the setting.
            Assert.Equal(new[] { 0.5f, 0.25f, 0.5f }, new[] { Host.Heard(Host.Pulse)[0], Host.Heard(Host.Impact)[0], Host.Heard(Host.Loud)[0] });
            // The ring of a strength-1 flash is halved too.
            Assert.Equal(0.5f, Engine.Heard.Last().volume);
        }

        [Fact]
        public void LoopFadesInWhileHeldAndStopsOnlyOnceFadedOut()
        {
            var item = Host.Load();
            Host.Grab(item);
            Engine.Frame(0.1f);
            // Fading in at 2 per second, 0.1 s gives 0.2.
            Assert.Equal((0.2f, true), (Host.Loop.volume, Host.Loop.isPlaying));
            Engine.Frame(0.2f);
            // 0.3 s would give 0.6, which is capped at 0.5.
            Assert.Equal(0.5f, Host.Loop.volume);
            Host.Release(item);
            Engine.Frame(0.1f);
            // Fading out at the same rate, 0.5 − 0.2 = 0.3, and the source keeps playing.
            Assert.Equal((0.3f, true), (Host.Loop.volume, Host.Loop.isPlaying));
            Engine.Frame(0.15f);
            // Only on reaching 0 does the source stop.
            Assert.Equal((0f, false), (Host.Loop.volume, Host.Loop.isPlaying));
            // Play is called once for the whole hold.
            Assert.Single(Engine.Heard, h => h.source.loop);
        }

        [Fact]
        public void PulsePlaysOnGrabThenEveryIntervalWithAFloor()
        {
            var item = Host.Load();
            Host.Grab(item);
            Engine.Frame(0.1f);
            Assert.Equal(new[] { 1f }, Host.Heard(Host.Pulse));
            Assert.Same(EmbeddedAudio.Load("megafon.wav", 2f), Engine.Heard.Single(h => h.source.maxDistance == Host.Pulse).clip);
            // After 2.9 s held there is still one pulse and by 3.2 s a second, so the default
            // interval lies between.
            Host.Run(2.8f, 0.1f);
            Assert.Single(Host.Heard(Host.Pulse));
            Host.Run(0.3f, 0.1f);
            Assert.Equal(2, Host.Heard(Host.Pulse).Length);
            // A new grab pulses at once; an interval of 0 pulses every 0.2 s, not every frame.
            Host.Release(item);
            Engine.Frame(0.1f);
            item.GetComponent<HeldPulse>().interval = 0f;
            Host.Grab(item);
            Host.Run(1f, 0.1f);
            // Seven is the two earlier pulses, the new grab's pulse and four more within the
            // second.
            Assert.Equal(7, Host.Heard(Host.Pulse).Length);
        }

        [Fact]
        public void ImpactNeedsMinSpeedAndCooldownAndGrowsWithSpeed()
        {
            var item = Host.Load();
            Engine.Collide(item, new Vector3(0f, 2.4f, 0f));
            Engine.Collide(item, new Vector3(0f, 6f, 0f));
            Engine.Frame(0.1f);
            Engine.Collide(item, new Vector3(0f, 6f, 0f));
            Engine.Frame(0.05f);
            Engine.Collide(item, new Vector3(0f, 24f, 0f));
            // 2.4 is below the minimum speed; the repeat at once and the one 0.1 s later fall in
            // the cooldown, and the speed-24 hit 0.15 s after sounds at full volume.
            Assert.Equal(new[] { 0.5f, 1f }, Host.Heard(Host.Impact));
        }

        [Fact]
        public void LoudImpactDoesNotRetriggerWhilePlaying()
        {
            var item = Host.Load();
            Engine.Collide(item, new Vector3(1.7f, 0f, 0f));
            Engine.Collide(item, new Vector3(6f, 0f, 0f));
            // The cooldown is over after 0.6 s, but the 0.8 s clip is still playing.
            Engine.Frame(0.6f);
            Engine.Collide(item, new Vector3(6f, 0f, 0f));
            Engine.Frame(0.3f);
            Engine.Collide(item, new Vector3(1.8f, 0f, 0f));
            // 1.7 stays silent and 6 plays at 1; after 0.9 s the 0.8 s clip has ended, so 1.8
            // plays at 0.85.
            Assert.Equal(new[] { 1f, 0.85f }, Host.Heard(Host.Loud));
        }

        [Fact]
        public void SpinnerTurnsOnlyWhileHeld()
        {
            var item = Host.Load();
            var lamp = Resources.FindObjectsOfTypeAll<Light>().Single().transform;
            Host.Run(1f, 0.25f);
            Assert.Equal(0f, lamp.localEulerAngles.y);
            Host.Grab(item);
            // Up to 45 and 90 degrees per second, then down to 45 and to rest.
            Host.Run(0.5f, 0.25f);
            // With 0.25 s frames the speed changes by 45° per second each frame before turning: 45
            // × 0.25 + 90 × 0.25 = 33.75.
            Assert.Equal(33.75f, lamp.localEulerAngles.y, 3);
            Host.Release(item);
            Host.Run(1f, 0.25f);
            // After release one frame at 45° per second adds 11.25, then the lamp rests at 45.
            Assert.Equal(45f, lamp.localEulerAngles.y, 3);
        }

        [Fact]
        public void GlowPulsesEmissionAndLightTogether()
        {
            Host.Load();
            var light = Resources.FindObjectsOfTypeAll<Light>().Single();
            var material = light.GetComponent<MeshRenderer>().material;
            for (int i = 0; i < 3; i++)
            {
                Engine.Frame(0.4f);
                float t = (light.intensity - 0.75f) / 0.75f;
                Assert.InRange(t, 0f, 1f);
                // Light intensity stays within 0.75 to 1.5, and the emission red follows the same
                // phase from 0.5 to 2.
                Assert.Equal(0.5f + 1.5f * t, material.GetColor("_EmissionColor").r, 3);
            }
            // The light takes the same colour as the model's lamp part.
            Assert.Equal(new Color(1f, 0.2f, 0.1f), light.color);
        }

        [Fact]
        public void OnlyTheLocalHoldersScreenWhitensThenClears()
        {
            var item = Host.Load();
            Host.Grab(item, local: false);
            Engine.Frame(0.1f);
            // A holder who is not local draws nothing.
            Assert.Equal(0f, Host.Overlay);
            Host.Grab(item);
            Engine.Frame(0.1f);
            // A local hold whitens the screen at 3 per second, tinted (1, 0.97, 0.85).
            Assert.Equal(0.3f, Host.Overlay, 3);
            Assert.Equal((1f, 0.97f, 0.85f), (Engine.Drawn[0].r, Engine.Drawn[0].g, Engine.Drawn[0].b));
            Engine.Frame(0.1f);
            Assert.Equal(0.6f, Host.Overlay, 3);
            Host.Release(item);
            Engine.Frame(0.1f);
            // After release it clears at 1.5 per second: 0.6 − 0.15 = 0.45, and 0.3 s more reaches
            // 0.
            Assert.Equal(0.45f, Host.Overlay, 3);
            Engine.Frame(0.3f);
            Assert.Equal(0f, Host.Overlay);
        }

        [Fact]
        public void FlashRingsHoldsThenFades()
        {
            Host.Load();
            BlindOverlay.Flash(new Color(1f, 0f, 0f), 0.8f, 0.25f, 2f);
            // The ring plays at once, at the flash strength.
            Assert.Equal((SoundKit.Ring, 0.8f), (Engine.Heard.Single().clip, Engine.Heard.Single().volume));
            Host.Run(0.3f, 0.1f);
            Assert.Equal(new Color(1f, 0f, 0f, 0.8f), Engine.Drawn.Single());
            // The flash falls at peak / fade = 0.4 per second.
            Engine.Frame(0.5f);
            // 0.8 − 0.5 × 0.4 = 0.6.
            Assert.Equal(0.6f, Host.Overlay, 3);
            // A fade of 0 is taken as 0.1 s, and the strength is clamped to 1.
            BlindOverlay.Flash(Color.white, 2f, 0f, 0f);
            Assert.Equal(1f, Engine.Heard.Last().volume);
            Engine.Frame(0.05f);
            // Strength 1 over 0.1 s falls at 10 per second, so 0.05 s leaves 0.5.
            Assert.Equal(0.5f, Host.Overlay, 3);
        }
    }
}
