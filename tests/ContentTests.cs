/*
 * Checks the content the plug-in loads by itself: mesh parts built from an embedded model file,
 * WAV clips read from embedded resources with an optional gain, and the mixer group its sounds go
 * to. Each test starts a fresh game, the group tests with a chosen set of group names.
 */
using System;
using System.IO;
using UnityEngine;
using UnityEngine.Audio;
using Xunit;

namespace Megafon.Tests
{
    public class ContentTests
    {
        [Fact]
        public void ModelBuildsItsPartsWithClampedGlowAndOutline()
        {
            Host.NewGame();
            var root = new GameObject("t").transform;
            var parts = ImportedModel.Build(root, "MEGAFON.mvm.gz");
            Assert.Equal(2, parts.Count);
            // The body: no glow, outline bit set. The lamp: glow 4 clamped to 2, no outline.
            Assert.Equal((new Color(0.3f, 0.3f, 0.32f), 0f, true), (parts[0].Color, parts[0].Emission, parts[0].Outline));
            Assert.Equal((new Color(1f, 0.2f, 0.1f), 2f, false), (parts[1].Color, parts[1].Emission, parts[1].Outline));
            Assert.Same(root, parts[1].Transform.parent);
            // 36 triangle indices make 12 triangles.
            Assert.Equal(36, parts[1].Transform.GetComponent<MeshFilter>().mesh.triangles.Length);
            var body = parts[0].Transform.GetComponent<MeshRenderer>().material;
            var lamp = parts[1].Transform.GetComponent<MeshRenderer>().material;
            Assert.False(body.IsKeywordEnabled("_EMISSION"));
            Assert.True(lamp.IsKeywordEnabled("_EMISSION"));
            // The emission colour is the part's colour times its clamped glow, here (2, 0.4, 0.2).
            Assert.Equal(parts[1].Color * 2f, lamp.GetColor("_EmissionColor"));
            Assert.Throws<FileNotFoundException>(() => ImportedModel.Build(root, "missing.mvm.gz"));
        }

        [Fact]
        public void AudioLoadsWavsSoftClippedAboveGainOne()
        {
            var wav = new MemoryStream();
            typeof(Plugin).Assembly.GetManifestResourceStream("Megafon.Resources.megafon.wav").CopyTo(wav);
            // Reads the sample at index 5 straight from the resource, past a 44-byte header, as a
            // signed 16-bit value scaled by 1/32768, so the clip data can be compared with it.
            float raw = BitConverter.ToInt16(wav.ToArray(), 44 + 2 * 5) / 32768f;
            float Sample(AudioClip clip) { var d = new float[clip.samples * clip.channels]; clip.GetData(d, 0); return d[5]; }

            Assert.Equal(raw, Sample(EmbeddedAudio.Load("megafon.wav")));
            Assert.Equal(raw, Sample(EmbeddedAudio.Load("megafon.wav", 0.5f)));
            // Above gain 1 each sample becomes tanh(x·gain)/tanh(gain), so a full-scale 1 still
            // maps to 1; compared to five decimals.
            Assert.Equal(Math.Tanh(raw * 2) / Math.Tanh(2), Sample(EmbeddedAudio.Load("megafon.wav", 2f)), 5);
            // Clips are cached per gain: 2 and 2.004 share one clip, while 2.01 gets its own.
            Assert.Same(EmbeddedAudio.Load("megafon.wav", 2f), EmbeddedAudio.Load("megafon.wav", 2.004f));
            Assert.NotSame(EmbeddedAudio.Load("megafon.wav", 2f), EmbeddedAudio.Load("megafon.wav", 2.01f));
            // ring.wav is stereo: 44100 data bytes are 22050 samples and 11025 frames.
            var ring = EmbeddedAudio.Load("ring.wav");
            // A length of 0.5 s from 11025 frames means 22050 frames per second.
            Assert.Equal((2, 11025, 0.5f), (ring.channels, ring.samples, ring.length));
            Assert.Throws<InvalidDataException>(() => EmbeddedAudio.Load("megafon.mvm.gz"));
            Assert.Throws<FileNotFoundException>(() => EmbeddedAudio.Load("missing.wav"));
        }

        [Theory]
        [InlineData("Master,Sounds,Effects", "Effects")]
        [InlineData("Master,Ambience,Sounds", "Sounds")]
        [InlineData("Master,Voice,Ambience", "Ambience")]
        [InlineData("Master,Music", "Master")]
        [InlineData("SFX,Effects", "SFX")]
        public void GroupScoresEffectsFirst(string groups, string chosen)
        {
            Host.NewGame(groups.Split(','));
            // The ranking these cases show is SFX, then Effects, Sounds and Ambience, with Master
            // as the fallback; Music and Voice are never chosen.
            Assert.Equal(chosen, GameAudio.Group.name);
        }

        [Fact]
        public void GroupIsSoughtOnce()
        {
            Host.NewGame();
            // With no groups, a new source gets no mixer group, and the group added afterwards is
            // ignored because the first, empty lookup is kept.
            Assert.Null(GameAudio.MakeSource(new GameObject("t"), false, 10f).outputAudioMixerGroup);
            new AudioMixerGroup("SFX");
            Assert.Null(GameAudio.Group);
        }
    }
}
