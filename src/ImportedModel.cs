/*
 * Builds a Unity object hierarchy from a gzip-compressed binary model embedded in the assembly.
 * ReadResource finds the resource by name suffix and unzips it. Build checks the "MVM1" header and
 * reads a one-byte part count, so there are at most 255 parts. For each part it reads a color,
 * glow, flags and mesh arrays, makes a Mesh, hands it to MeshKit.Part under the given parent and
 * records the returned Transform with its color, emission and outline flag. Parts are returned in
 * file order.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using UnityEngine;

namespace Megafon
{
    internal static class ImportedModel
    {
        /// <summary>
        /// One built part as read from the file, kept for callers that add effects per part.
        /// </summary>
        internal class Part
        {
            public Transform Transform;
            public Color Color;
            public float Emission;
            public bool Outline;
        }

        public static List<Part> Build(Transform parent, string fileName)
        {
            byte[] data = ReadResource(fileName);
            var result = new List<Part>();
            using (var r = new BinaryReader(new MemoryStream(data)))
            {
                if (new string(r.ReadChars(4)) != "MVM1") throw new InvalidDataException("Неверный формат модели: " + fileName);
                int count = r.ReadByte();
                for (int p = 0; p < count; p++)
                {
                    float red = r.ReadSingle();
                    float green = r.ReadSingle();
                    float blue = r.ReadSingle();
                    // The fourth color component is read and dropped, so the color is always
                    // opaque.
                    r.ReadSingle();
                    float glow = r.ReadSingle();
                    byte flags = r.ReadByte();
                    int vertexCount = r.ReadInt32();
                    int indexCount = r.ReadInt32();

                    var vertices = new Vector3[vertexCount];
                    // Positions and normals are stored as whole arrays, one after the other, with
                    // three floats per vertex.
                    for (int i = 0; i < vertexCount; i++) vertices[i] = new Vector3(r.ReadSingle(), r.ReadSingle(), r.ReadSingle());
                    var normals = new Vector3[vertexCount];
                    for (int i = 0; i < vertexCount; i++) normals[i] = new Vector3(r.ReadSingle(), r.ReadSingle(), r.ReadSingle());
                    var triangles = new int[indexCount];
                    // Indices are unsigned 16-bit values, so a part can address at most 65536
                    // vertices.
                    for (int i = 0; i < indexCount; i++) triangles[i] = r.ReadUInt16();

                    var mesh = new Mesh { name = fileName + "_" + p };
                    mesh.vertices = vertices;
                    mesh.normals = normals;
                    mesh.triangles = triangles;
                    var uv = new Vector2[vertexCount];
                    // UVs are a flat projection onto the X-Z plane, taken straight from the
                    // positions.
                    for (int i = 0; i < vertexCount; i++) uv[i] = new Vector2(vertices[i].x, vertices[i].z);
                    mesh.uv = uv;
                    mesh.RecalculateBounds();

                    var col = new Color(red, green, blue, 1f);
                    // Any positive glow is clamped to 0.5..2, so 0.1 becomes 0.5 and 3 becomes 2;
                    // zero or a negative value means no emission.
                    float emission = glow > 0f ? Mathf.Clamp(glow, 0.5f, 2f) : 0f;
                    var part = MeshKit.Part(parent, "Part" + p, mesh, Vector3.zero, Vector3.zero, col, emission);
                    // Bit 0 of the flags byte sets Outline.
                    result.Add(new Part { Transform = part, Color = col, Emission = emission, Outline = (flags & 1) != 0 });
                }
            }
            return result;
        }

        static byte[] ReadResource(string fileName)
        {
            var asm = typeof(ImportedModel).Assembly;
            string found = null;
            foreach (var name in asm.GetManifestResourceNames())
                if (name.EndsWith(fileName, StringComparison.OrdinalIgnoreCase)) { found = name; break; }
            if (found == null) throw new FileNotFoundException("В DLL нет встроенной модели " + fileName);
            using (var s = asm.GetManifestResourceStream(found))
            using (var gz = new System.IO.Compression.GZipStream(s, System.IO.Compression.CompressionMode.Decompress))
            using (var ms = new MemoryStream())
            {
                gz.CopyTo(ms);
                return ms.ToArray();
            }
        }
    }
}
