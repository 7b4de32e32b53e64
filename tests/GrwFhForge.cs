using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Xunit;

namespace ARchive_neXt.Tests
{
    /// <summary>
    /// Writes the small forges the grw and fh reader tests browse, in the "scimitar" layout both
    /// readers share (chunked index table, 20-byte index entries, 192-byte name records), with each
    /// datafile stored as one LZO1X-compressed block. "P" is an entry's pointer as the readers count
    /// it: the offset of the last byte of its name in the expanded datafile.
    /// </summary>
    internal static class GrwFhForge
    {
        public const ulong BlockMarker = 0x1004FA9957FBAA33;
        public const uint BoneMarker = 0x95741049;
        public const uint ModelMarker = 0xFC9E1595;
        public const uint Texture = 0x0000DD51, Texture2 = 0x0000DD52, Model = 0x0000AD11, Skeleton = 0x24AECB7C,
            Material = 0x85C817C3, TextureSet = 0xD70E6670;

        /// <summary>One entry of an expanded datafile; Record (its type field) and Pointer (P) are set when
        /// its datafile is built.</summary>
        public class Entry
        {
            public long Id;
            public uint Type;
            public string Name;
            public byte[] Payload;
            public long Record, Pointer;
            public int DataSize;
            public Entry(long id, uint type, string name, byte[] payload) { Id = id; Type = type; Name = name; Payload = payload; }
            public string Key { get { return Id.ToString("X16"); } }
            /// <summary>The Tag arxPopData gives the entry node.</summary>
            public string Tag(string code, string ext) { return code + "," + ext + "," + Pointer + "," + DataSize + "," + unchecked((int)Type); }
        }

        /// <summary>A datafile as stored in the forge. Unnamed writes -1/-1 in its name record.</summary>
        public class Datafile
        {
            public string Name;
            public long DataId;
            public byte[] Stored, Expanded;
            public bool Unnamed;
            public long Offset;         // set by WriteForge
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

        /// <summary>
        /// A datafile compressed in one block. Expanded: Int16 count, the ID records (Int64 ID, 4 bytes,
        /// grw: Int16 0), then per entry type, data size, name length, name, (grw: flag 0) and the data:
        /// Int64 ID, Int32 type, (grw: pad byte) and the payload. So the payload starts at P+15 for grw
        /// and at P+13 for fh. The block: marker, 2 bytes, method 1, Int16 1, Int16 1, the chunk count
        /// (grw: Int16 + 2 pad bytes, fh: Int16), the sizes (out, in), Int32 + the chunk, 8 bytes.
        /// </summary>
        public static Datafile Packed(string name, long dataId, bool grw, params Entry[] entries)
        {
            byte[] expanded = Bytes(w =>
            {
                w.Write((short)entries.Length);
                foreach (Entry e in entries)
                {
                    w.Write(e.Id); w.Write(0);
                    if (grw) w.Write((short)0);
                }
                foreach (Entry e in entries)
                {
                    byte[] data = Bytes(d =>
                    {
                        d.Write(e.Id); d.Write(e.Type);
                        if (grw) d.Write((byte)0);
                        d.Write(e.Payload);
                    });
                    e.Record = w.BaseStream.Position;
                    e.DataSize = data.Length;
                    w.Write(e.Type); w.Write(data.Length); w.Write(e.Name.Length); w.Write(Encoding.ASCII.GetBytes(e.Name));
                    e.Pointer = w.BaseStream.Position - 1;
                    if (grw) w.Write((byte)0);
                    w.Write(data);
                }
            });
            byte[] packed = TestSupport.Compress(expanded, 1);
            Assert.NotEqual(expanded.Length, packed.Length);     // an equal size would be copied, not decompressed
            byte[] stored = Bytes(w =>
            {
                w.Write(BlockMarker); w.Write((short)0); w.Write((byte)1); w.Write((short)1); w.Write((short)1);
                if (grw) w.Write(1); else w.Write((short)1);
                w.Write((ushort)expanded.Length); w.Write((ushort)packed.Length);
                w.Write(0); w.Write(packed);
                w.Write(0L);
            });
            return new Datafile { Name = name, DataId = dataId, Stored = stored, Expanded = expanded };
        }

        /// <summary>
        /// Writes a forge: "scimitar\0", Int32 version, Int64 21 -> Int32 file count, 32 bytes, Int64 65 ->
        /// one index table (count, 4 bytes, Int64 index, Int64 -1, first index 0, count, Int64 names),
        /// the index (Int64 offset, Int64 data ID, Int32 size), the 192-byte name records (4 bytes,
        /// Int64 ID, 16 bytes, Int32 A, Int32 B, 4 bytes, Int32 time, name), then the datafiles.
        /// </summary>
        public static string WriteForge(string dir, string fileName, int version, params Datafile[] datafiles)
        {
            int n = datafiles.Length;
            long index = 105, names = index + 20 * n, at = names + 192 * n;
            foreach (Datafile df in datafiles) { df.Offset = at; at += df.Stored.Length; }
            byte[] forge = Bytes(w =>
            {
                w.Write(Encoding.ASCII.GetBytes("scimitar\0")); w.Write(version); w.Write(21L);
                w.Write(n); w.Write(new byte[32]); w.Write(65L);
                w.Write(n); w.Write(0); w.Write(index); w.Write(-1L); w.Write(0); w.Write(n); w.Write(names);
                foreach (Datafile df in datafiles) { w.Write(df.Offset); w.Write(df.DataId); w.Write(df.Stored.Length); }
                foreach (Datafile df in datafiles)
                {
                    long start = w.BaseStream.Position;
                    int ab = df.Unnamed ? -1 : 0;
                    w.Write(0); w.Write(df.DataId); w.Write(new byte[16]); w.Write(ab); w.Write(ab); w.Write(0); w.Write(0x5F000000);
                    w.Write(Encoding.ASCII.GetBytes(df.Name + "\0"));
                    w.Write(new byte[start + 192 - w.BaseStream.Position]);
                }
                foreach (Datafile df in datafiles) w.Write(df.Stored);
            });
            string path = Path.Combine(dir, fileName);
            File.WriteAllBytes(path, forge);
            return path;
        }

        /// <summary>A datafile whose bytes are stored as given, e.g. without the block marker.</summary>
        public static Datafile Raw(string name, long dataId, byte[] stored)
        {
            return new Datafile { Name = name, DataId = dataId, Stored = stored };
        }

        /// <summary>
        /// Adds the game folder to the window, expands the forge and then the datafile through the
        /// window's own BeforeExpand path, and returns the datafile node. No message box may open.
        /// </summary>
        public static TreeNode Browse(arxForm form, string gameDir, string code, string forge, string datafile)
        {
            TreeNode dataNode = null;
            List<string> shown = TestSupport.Answering(() =>
            {
                TreeNode root = TestSupport.AddGame(form, gameDir, code);
                TreeNode forgeNode = TestSupport.Expand(form, TestSupport.Find(root, forge));
                dataNode = TestSupport.Expand(form, TestSupport.Find(forgeNode, datafile));
            });
            Assert.Empty(shown);
            return dataNode;
        }

        /// <summary>16 floats: a 4x4 matrix whose fourth row is (x, y, z, 1).</summary>
        /// <summary>A file that is not a forge, beside the game's own "<code>.forge", is reported by
        /// readForge and keeps its placeholder.</summary>
        public static void AssertNotAForgeIsReported(arxForm form, string gameDir, string code)
        {
            File.Delete(Path.Combine(gameDir, code + ".forge"));
            File.WriteAllBytes(Path.Combine(gameDir, "bad.forge"), Bytes(w => { w.Write("NOTAFORGE\0".ToCharArray()); w.Write(new byte[32]); }));
            TreeNode forge = TestSupport.Find(TestSupport.AddGame(form, gameDir, code), "bad.forge");

            List<string> shown = TestSupport.Answering(() => TestSupport.Expand(form, forge));

            Assert.Equal(new[] { "Not a Valid File: Not a valid forge file!" }, shown);
            Assert.Equal("...", forge.Nodes.Cast<TreeNode>().Single().Text);
        }

        /// <summary>A datafile "Loose" stored without the block marker is reported by expandDatafile
        /// (its message starting with messageStart), keeps its placeholder and is not unpacked.</summary>
        public static void AssertUncompressedDatafileIsReported(arxForm form, string gameDir, string tempDir, string code, int version, long dataId, string messageStart)
        {
            WriteForge(gameDir, code + ".forge", version, Raw("Loose", dataId, new byte[32]));
            TreeNode forge = TestSupport.Find(TestSupport.AddGame(form, gameDir, code), code + ".forge");
            TreeNode loose = null;

            List<string> shown = TestSupport.Answering(() => loose = TestSupport.Expand(form, TestSupport.Find(TestSupport.Expand(form, forge), "Loose")));

            Assert.Equal(new[] { "Not a Compressed DATAFILE: " + messageStart + " is not a compressed DATAFILE, and its contents are unknown." }, shown);
            Assert.Equal("...", loose.Nodes.Cast<TreeNode>().Single().Text);
            Assert.False(File.Exists(Path.Combine(tempDir, code + ".forge", "Loose." + code)));
        }

        public static void Matrix(BinaryWriter w, float x, float y, float z)
        {
            foreach (float f in new float[] { 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1, 0, x, y, z, 1 }) w.Write(f);
        }

        public static int Int(byte[] b, int at) { return BitConverter.ToInt32(b, at); }

        /// <summary>Asserts the DDS header fields every createDDS writes and returns the data after it.</summary>
        public static byte[] CheckDds(byte[] dds, int height, int width, int linearSize, int mipCount, string fourCC, int extraHeader = 0)
        {
            Assert.Equal("DDS ", Encoding.ASCII.GetString(dds, 0, 4));
            Assert.Equal(124, Int(dds, 4));
            Assert.Equal(0xA1007, Int(dds, 8));
            Assert.Equal(height, Int(dds, 12));
            Assert.Equal(width, Int(dds, 16));
            Assert.Equal(linearSize, Int(dds, 20));
            Assert.Equal(mipCount, Int(dds, 28));
            Assert.Equal(32, Int(dds, 76));
            Assert.Equal(fourCC == "\0\0\0\0" ? 0x40 : 0x04, Int(dds, 80));
            Assert.Equal(fourCC, Encoding.ASCII.GetString(dds, 84, 4));
            Assert.Equal(0x401008, Int(dds, 108));
            return dds.Skip(128 + extraHeader).ToArray();
        }

        public static void Delete(params string[] dirs)
        {
            foreach (string dir in dirs)
                if (dir != null && Directory.Exists(dir)) Directory.Delete(dir, true);
        }
    }
}
