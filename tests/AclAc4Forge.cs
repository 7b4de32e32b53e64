using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace ARchive_neXt.Tests
{
    /// <summary>
    /// Writes the small forges the acl and ac4 readers take (64-bit IDs, i.e. ac4 forge versions
    /// other than 26): "scimitar", the index header, the table headers, the 20-byte entries, the
    /// 192-byte name records, then one datafile block per datafile.
    /// </summary>
    internal static class AclAc4Forge
    {
        public const int Dds = 0x0000DD51, Mdl = 0x0000AD11, Skel = 0x24AECB7C, Mtl = unchecked((int)0x85C817C3);
        public const uint MeshMarker = 0xFC9E1595, BoneMarker = 0x95741049;
        /// <summary>The fixed Int32 references Material writes: set B, ref A, ref B, ref H.</summary>
        public const int SetB = 0x00C0FFEE, RefA = 0x0000A11A, RefB = 0x0000B22B, RefH = 0x0000C33C;

        /// <summary>One entry of an expanded datafile; Pointer (D, the Tag's third field) is set by Expanded.</summary>
        public sealed class Entry
        {
            public long Id;
            public int Type;
            public string Name;
            public byte[] Payload;
            public long Pointer;
        }

        /// <summary>A datafile of the forge index: its name and its block as stored in the forge.</summary>
        public sealed class Datafile
        {
            public string Name;
            public byte[] Block;
            public long DataId;
            public long Pointer;
        }

        public static byte[] Bytes(Action<BinaryWriter> write)
        {
            using (MemoryStream ms = new MemoryStream())
            using (BinaryWriter w = new BinaryWriter(ms))
            {
                write(w);
                w.Flush();
                return ms.ToArray();
            }
        }

        /// <summary>Payload: a byte, Int64 file ID (D+3), Int32 type (D+11), then the body from D+15.</summary>
        public static Entry NewEntry(long id, int type, string name, Action<BinaryWriter> body)
        {
            return new Entry
            {
                Id = id, Type = type, Name = name,
                Payload = Bytes(w => { w.Write((byte)0); w.Write(id); w.Write(type); body(w); })
            };
        }

        /// <summary>
        /// The expanded datafile: Int16 count, per entry Int64 ID + 4 bytes + Int16 0 (also the
        /// acl's 14 bytes), then per entry type, size, name length, name, a 0 flag and the payload.
        /// </summary>
        public static byte[] Expanded(params Entry[] entries)
        {
            return Bytes(w =>
            {
                w.Write((short)entries.Length);
                foreach (Entry e in entries) { w.Write(e.Id); w.Write(0); w.Write((short)0); }
                foreach (Entry e in entries)
                {
                    w.Write(e.Type);
                    w.Write(e.Payload.Length);
                    w.Write(e.Name.Length);
                    w.Write(Encoding.ASCII.GetBytes(e.Name));
                    w.Flush();
                    e.Pointer = w.BaseStream.Position - 1;
                    w.Write((byte)0);
                    w.Write(e.Payload);
                }
            });
        }

        /// <summary>A datafile block: Int32 0, the marker, one chunk compressed with LZO1X, 8 closing bytes.</summary>
        public static byte[] Block(byte[] expanded)
        {
            byte[] packed = TestSupport.Compress(expanded, 1);
            if (packed.Length == expanded.Length || expanded.Length > ushort.MaxValue)
                throw new InvalidOperationException("the chunk must be stored compressed");
            return Bytes(w =>
            {
                w.Write(0);
                w.Write(0x1004FA9957FBAA33L);
                w.Write((short)0);
                w.Write((byte)1);
                w.Write((short)0); w.Write((short)0);
                w.Write((short)1);
                w.Write((ushort)expanded.Length); w.Write((ushort)packed.Length);
                w.Write(0);
                w.Write(packed);
                w.Write(0L);
            });
        }

        /// <summary>A datafile stored as it is, without the compression marker.</summary>
        public static byte[] RawBlock(byte[] expanded)
        {
            return Bytes(w => { w.Write(0); w.Write(expanded); w.Write(0L); });
        }

        public static Datafile NewDatafile(string name, byte[] block)
        {
            return new Datafile { Name = name, Block = block };
        }

        /// <summary>
        /// Writes dir\file: header, index header, all table headers (chained in order), all entries,
        /// all name records, then the blocks. Sets each datafile's Pointer and DataId.
        /// </summary>
        public static string Write(string dir, string file, int version, params Datafile[][] tables)
        {
            Datafile[] all = tables.SelectMany(t => t).ToArray();
            long tablesAt = 21 + 44, entriesAt = tablesAt + 40 * tables.Length,
                 namesAt = entriesAt + 20 * all.Length, next = namesAt + 192 * all.Length;
            for (int i = 0; i < all.Length; i++)
            {
                all[i].DataId = 0x5000 + i;
                all[i].Pointer = next;
                next += all[i].Block.Length;
            }

            string path = Path.Combine(dir, file);
            using (BinaryWriter w = new BinaryWriter(File.Create(path)))
            {
                w.Write(Encoding.ASCII.GetBytes("scimitar\0"));
                w.Write(version);
                w.Write(21L);
                w.Write(all.Length); w.Write(new byte[32]); w.Write(tablesAt);
                for (int t = 0, k = 0; t < tables.Length; k += tables[t].Length, t++)
                {
                    w.Write(tables[t].Length); w.Write(0);
                    w.Write(entriesAt + 20 * k);
                    w.Write(t + 1 < tables.Length ? tablesAt + 40 * (t + 1) : -1L);
                    w.Write(k); w.Write(0);
                    w.Write(namesAt + 192 * k);
                }
                foreach (Datafile d in all) { w.Write(d.Pointer); w.Write(d.DataId); w.Write(d.Block.Length); }
                foreach (Datafile d in all)
                {
                    w.Write(0); w.Write(d.DataId + 0x100); w.Write(new byte[28]); w.Write(0);
                    byte[] name = new byte[148];
                    Encoding.ASCII.GetBytes(d.Name).CopyTo(name, 0);
                    w.Write(name);
                }
                foreach (Datafile d in all) w.Write(d.Block);
            }
            return path;
        }

        // ---- entry bodies (from D+15) ----

        /// <summary>Texture: width, height, 4, format, 8, mips, gap, Int32 size, pixel data.</summary>
        public static Action<BinaryWriter> Texture(int width, int height, int format, int mips, byte[] pixels)
        {
            return w =>
            {
                w.Write(width); w.Write(height); w.Write(0); w.Write(format); w.Write(0L); w.Write(mips);
                w.Write(new byte[113]);
                w.Write(pixels.Length); w.Write(pixels);
            };
        }

        /// <summary>
        /// "mdl" model with no sub-blocks: model type, one bone (skipped), the mesh marker, the
        /// stride, the mesh records {12, first vertex, 4, vertex count, first index, face count, 4},
        /// no shadow meshes, the vertex bytes, the faces, the tail with the scale and material IDs.
        /// </summary>
        public static Action<BinaryWriter> Model(byte stride, int[][] meshes, byte[] vertices, ushort[] faces, float scale, params long[] materials)
        {
            return w =>
            {
                w.Write(7); w.Write((byte)0); w.Write(0);
                w.Write(1); w.Write(new byte[48]);
                w.Write(new byte[9]); w.Write(MeshMarker); w.Write(new byte[18]);
                w.Write(stride);
                w.Write(meshes.Length);
                foreach (int[] m in meshes)
                {
                    w.Write(new byte[12]); w.Write(m[0]); w.Write(0); w.Write(m[1]); w.Write(m[2]); w.Write(m[3]); w.Write(0);
                }
                w.Write(0);
                w.Write(vertices.Length); w.Write(vertices);
                w.Write(faces.Length * 2); foreach (ushort f in faces) w.Write(f);
                w.Write(0L); w.Write(0); w.Write(0L);
                w.Write(scale);
                w.Write(materials.Length);
                foreach (long m in materials) { w.Write((short)0); w.Write(m); }
            };
        }

        /// <summary>Skeleton: 4 bytes, bone count, then the bones written by Bone.</summary>
        public static Action<BinaryWriter> Skeleton(params Action<BinaryWriter>[] bones)
        {
            return w => { w.Write(0); w.Write(bones.Length); foreach (Action<BinaryWriter> b in bones) b(w); };
        }

        /// <summary>
        /// Bone: ID, 4, marker, link, then 3 for a root or 0 + parent + 4, then 2 + 8 skipped
        /// bytes (or 0), then the 16 matrix floats (M11 = m11, the others 0.5).
        /// </summary>
        public static Action<BinaryWriter> Bone(int id, int link, int? parent, bool extra, float m11)
        {
            return w =>
            {
                w.Write(id); w.Write(0); w.Write(BoneMarker); w.Write(link);
                if (parent == null) w.Write((byte)3);
                else { w.Write((byte)0); w.Write(parent.Value); w.Write(0); }
                if (extra) { w.Write((byte)2); w.Write(0L); } else w.Write((byte)0);
                w.Write(m11);
                for (int i = 1; i < 16; i++) w.Write(0.5f);
            };
        }

        /// <summary>
        /// Material head: 2, shader, 2, texture set, 4, set B, ref A, gap, ref B, 12, ref H, 4,
        /// record count, then the records.
        /// </summary>
        public static Action<BinaryWriter> Material(int gap, long shader, long texSet, params Action<BinaryWriter>[] records)
        {
            return w =>
            {
                w.Write((short)0); w.Write(shader); w.Write((short)0); w.Write(texSet); w.Write(0);
                w.Write(SetB); w.Write(RefA); w.Write(new byte[gap]);
                w.Write(RefB); w.Write(new byte[12]); w.Write(RefH); w.Write(0);
                w.Write(records.Length);
                foreach (Action<BinaryWriter> r in records) r(w);
            };
        }

        /// <summary>Record header: ref C, ref D, 2, instruction.</summary>
        private static void RecordHead(BinaryWriter w, int refC, int refD, short instruction)
        {
            w.Write(refC); w.Write(refD); w.Write((short)0); w.Write(instruction);
        }

        /// <summary>Instruction 10: Int32 A, float.</summary>
        public static Action<BinaryWriter> FloatRecord(int refC, int a, float f)
        {
            return w => { RecordHead(w, refC, 0x01, 10); w.Write(a); w.Write(f); };
        }

        /// <summary>Instruction 19, sub-type 7D08460D: 9, E, F, 4, A, B, Int16 C, Int64 G, Int16 D, Int64 I, then tail bytes.</summary>
        public static Action<BinaryWriter> TextureRecord(int refC, int e, int f, int a, int b, short c, long g, short d, long i, int tail)
        {
            return w =>
            {
                RecordHead(w, refC, 0x7D08460D, 19);
                w.Write(new byte[9]); w.Write(e); w.Write(f); w.Write(0); w.Write(a); w.Write(b);
                w.Write(c); w.Write(g); w.Write(d); w.Write(i); w.Write(new byte[tail]);
            };
        }
    }
}
