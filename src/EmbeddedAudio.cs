/*
 * Turns a 16-bit PCM WAV file embedded in the assembly into a Unity AudioClip, optionally
 * soft-clipped for extra loudness. Load finds the resource by name suffix, walks the RIFF chunks
 * to the fmt and data chunks, converts the samples to floats and caches the clip per file name and
 * gain.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using UnityEngine;

namespace Megafon
{
    internal static class EmbeddedAudio
    {
        static readonly Dictionary<string, AudioClip> Cache = new Dictionary<string, AudioClip>();

        public static AudioClip Load(string fileName, float gain = 1f)
        {
            var key = fileName + "@" + gain.ToString("F2");
            AudioClip cachedClip;
            // The null check also catches a cached clip that Unity has destroyed, which then
            // compares equal to null and is rebuilt.
            if (Cache.TryGetValue(key, out cachedClip) && cachedClip != null) return cachedClip;
            var asm = typeof(EmbeddedAudio).Assembly;
            string resource = null;
            // The first resource whose name ends with fileName, ignoring case, is used.
            foreach (var name in asm.GetManifestResourceNames())
                if (name.EndsWith(fileName, StringComparison.OrdinalIgnoreCase)) { resource = name; break; }
            if (resource == null) throw new FileNotFoundException("В DLL нет встроенного звука " + fileName);

            byte[] bytes;
            using (var s = asm.GetManifestResourceStream(resource))
            using (var ms = new MemoryStream())
            {
                s.CopyTo(ms);
                bytes = ms.ToArray();
            }
            if (bytes.Length < 44 || bytes[0] != 'R' || bytes[1] != 'I' || bytes[2] != 'F' || bytes[3] != 'F')
                throw new InvalidDataException("Это не WAV: " + fileName);

            int channels = 1, rate = 44100, bits = 16, format = 1, dataOffset = -1, dataLength = 0;
            // Chunks start after the 12-byte RIFF header; each is a 4-byte id and a 4-byte size,
            // and an odd size is followed by one pad byte, hence (size & 1).
            int pos = 12;
            while (pos + 8 <= bytes.Length)
            {
                string id = System.Text.Encoding.ASCII.GetString(bytes, pos, 4);
                int size = BitConverter.ToInt32(bytes, pos + 4);
                if (id == "fmt ")
                {
                    format = BitConverter.ToInt16(bytes, pos + 8);
                    channels = BitConverter.ToInt16(bytes, pos + 10);
                    rate = BitConverter.ToInt32(bytes, pos + 12);
                    bits = BitConverter.ToInt16(bytes, pos + 22);
                }
                else if (id == "data") { dataOffset = pos + 8; dataLength = Math.Min(size, bytes.Length - dataOffset); break; }
                pos += 8 + size + (size & 1);
            }
            if (dataOffset < 0 || format != 1 || bits != 16)
                throw new InvalidDataException("Нужен WAV PCM 16 бит: " + fileName);

            int samples = dataLength / 2;
            var data = new float[samples];
            for (int i = 0; i < samples; i++)
                data[i] = BitConverter.ToInt16(bytes, dataOffset + i * 2) / 32768f;
            // tanh(x*gain)/tanh(gain) keeps full scale at 1 but lifts quieter samples: at gain 2 a
            // sample of 0.5 becomes tanh(1)/tanh(2), about 0.79.
            if (gain > 1.001f)
            {
                float top = (float)Math.Tanh(gain);
                for (int i = 0; i < samples; i++)
                    data[i] = (float)Math.Tanh(data[i] * gain) / top;
            }
            // The clip length is in frames, so the interleaved sample count is divided by the
            // channel count.
            var clip = AudioClip.Create(Path.GetFileNameWithoutExtension(fileName), samples / channels, channels, rate, false);
            clip.SetData(data, 0);
            Cache[key] = clip;
            return clip;
        }
    }
}
