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
    /// Writes the small forges the ac1, ac2 and acb reader tests browse, in the layout those readers
    /// expect, and browses them through the main window. Entry offsets are given as the readers count
    /// them: "@k" is k bytes past the entry's pointer P, and an entry's payload starts at @2.
    /// </summary>
    internal static class Ac1Ac2AcbForge
    {
        public const ulong ChunkMarker = 0x1004FA9957FBAA33;
        public const uint BoneMarker = 0x95741049;
        public const uint ModelMarker = 0xFC9E1595;
        public const int Version = 25;
        public const uint Texture = 0x0000DD51, Model = 0x0000AD11, Skeleton = 0x24AECB7C, Material = 0x85C817C3;

        private static readonly List<string> dirs = new List<string>();
        private static readonly List<Form> forms = new List<Form>();

        /// <summary>One entry of an expanded datafile. Pointer is its P, set when the datafile is built.</summary>
        public class Entry
        {
            public uint FileId, Type;
            public string Name;
            public byte[] Payload;
            public long Pointer;
            public Entry(uint fileId, uint type, string name, byte[] payload) { FileId = fileId; Type = type; Name = name; Payload = payload; }
            public string Key { get { return FileId.ToString("X8"); } }
        }

        /// <summary>What a browse produced.</summary>
        public class Browsed
        {
            public arxForm Form;
            public TreeNode Forge, Datafile;
            public long Pointer;        // the datafile's offset in the forge
            public byte[] Stored;       // the datafile as stored (compressed) in the forge
            public string Expanded;     // the path the reader expands the datafile to
            public string ListedTag;    // the datafile node's Tag as the forge listed it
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

        /// <summary>An expanded datafile: Int16 count, the ID records (Int32 ID + idPad bytes), for the
        /// 10-byte records a skipped length block, then per entry type, size, name and flag 0 + payload.</summary>
        public static byte[] Datafile(int idPad, params Entry[] entries)
        {
            return Bytes(w =>
            {
                w.Write((short)entries.Length);
                foreach (Entry e in entries) { w.Write(e.FileId); w.Write(new byte[idPad]); }
                if (idPad == 6) { w.Write(5); w.Write(new byte[5]); }
                foreach (Entry e in entries)
                {
                    w.Write(e.Type);
                    w.Write(e.Payload.Length);
                    w.Write(e.Name.Length);
                    w.Write(Encoding.ASCII.GetBytes(e.Name));
                    e.Pointer = w.BaseStream.Position - 1;
                    w.Write((byte)0);
                    w.Write(e.Payload);
                }
            });
        }

        /// <summary>A datafile as the forge stores it: 0x1B8 bytes, then (kTable: Int32 k and k*8 bytes),
        /// then chunks of up to two LZO blocks of blockSize bytes, then 8 bytes that end the chain. A block
        /// that does not shrink is stored as is (equal sizes).</summary>
        public static byte[] Compressed(byte[] data, bool kTable, int method, int blockSize = 256)
        {
            List<byte[]> blocks = new List<byte[]>();
            for (int at = 0; at < data.Length; at += blockSize)
                blocks.Add(data.Skip(at).Take(blockSize).ToArray());
            List<byte[]> packed = blocks.Select(b => { byte[] z = TestSupport.Compress(b, method); return z.Length < b.Length ? z : b; }).ToList();
            if (!packed.Where((p, i) => p.Length != blocks[i].Length).Any()) throw new InvalidOperationException("no block was compressed");
            return Bytes(w =>
            {
                w.Write(new byte[0x1B8]);
                if (kTable) { w.Write(2); w.Write(new byte[16]); }
                for (int c = 0; c < blocks.Count; c += 2)
                {
                    int n = Math.Min(2, blocks.Count - c);
                    w.Write(ChunkMarker);
                    w.Write((short)1);
                    w.Write((byte)method);
                    w.Write((short)0);
                    w.Write((short)0);
                    w.Write((short)n);
                    for (int i = c; i < c + n; i++) { w.Write((ushort)blocks[i].Length); w.Write((ushort)packed[i].Length); }
                    for (int i = c; i < c + n; i++) { w.Write(0); w.Write(packed[i]); }
                }
                w.Write(0L);
            });
        }

        /// <summary>A forge of version 25 listing one datafile in one index table.</summary>
        public static long Forge(string path, string name, byte[] stored)
        {
            return Forge(path, 1, new[] { name }, new[] { stored })[0];
        }

        /// <summary>A forge of version 25 listing the datafiles (stored bytes) with data IDs 1, 2, ... in
        /// index tables of perTable entries each, chained by their "next" offsets. Each table is
        /// { Int32 n, 4 bytes, Int64 data records, Int64 next (-1 = last), Int32 first, Int32 first,
        /// Int64 name records }; a data record is { Int64 offset, Int32 ID, Int32 size }; a name record
        /// is 4 bytes, Int64 file ID, 28 bytes, Int32 time and a 144-byte name. Returns each offset.</summary>
        public static long[] Forge(string path, int perTable, string[] names, byte[][] stored)
        {
            int n = names.Length, tables = (n + perTable - 1) / perTable;
            long header = 21, table = header + 40, data = table + 40 * tables, named = data + 16 * n, at = named + 188 * n;
            long[] pointers = new long[n];
            File.WriteAllBytes(path, Bytes(w =>
            {
                w.Write(Encoding.ASCII.GetBytes("scimitar\0"));
                w.Write(Version);
                w.Write(header);
                w.Write(n); w.Write(new byte[28]); w.Write(table);
                for (int k = 0, first = 0; k < tables; k++, first += perTable)
                {
                    w.Write(Math.Min(perTable, n - first)); w.Write(0); w.Write(data + 16 * first);
                    w.Write(k + 1 < tables ? table + 40 * (k + 1) : -1L); w.Write(first); w.Write(first); w.Write(named + 188 * first);
                }
                for (int i = 0; i < n; i++)
                {
                    pointers[i] = at;
                    w.Write(at); w.Write(i + 1); w.Write(stored[i].Length);
                    at += stored[i].Length;
                }
                foreach (string name in names)
                {
                    w.Write(0); w.Write(0x7000L); w.Write(new byte[28]); w.Write(0);
                    byte[] area = new byte[144];
                    Encoding.ASCII.GetBytes(name).CopyTo(area, 0);
                    w.Write(area);
                }
                foreach (byte[] f in stored) w.Write(f);
            }));
            return pointers;
        }

        /// <summary>A new folder, removed by CleanUp. It does not change the program's tempDir.</summary>
        public static string NewDir()
        {
            string dir = Path.Combine(Path.GetTempPath(), "arxgame_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            dirs.Add(dir);
            return dir;
        }

        /// <summary>Puts "x.forge" with the datafile "data1" (with secondTable: "data0" in a first index
        /// table, "data1" in a second) in a game folder, adds the game to a new main window and expands the
        /// forge node and then the datafile node, as a user's clicks do. No message box may show.</summary>
        public static Browsed Browse(string code, byte[] datafile, bool kTable, int method, bool secondTable = false)
        {
            Browsed b = new Browsed();
            string gameDir = NewDir();
            b.Stored = Compressed(datafile, kTable, method);
            if (secondTable)
                b.Pointer = Forge(Path.Combine(gameDir, "x.forge"), 1, new[] { "data0", "data1" }, new[] { b.Stored, b.Stored })[1];
            else
                b.Pointer = Forge(Path.Combine(gameDir, "x.forge"), "data1", b.Stored);
            b.Form = TestSupport.NewForm();
            forms.Add(b.Form);
            dirs.Add(arxForm.tempDir);
            TreeNode root = TestSupport.AddGame(b.Form, gameDir, code);
            TestSupport.Call(b.Form, "arxPopTree");     // filling the tree again adds no second copy
            b.Forge = root.Nodes.Cast<TreeNode>().Single(n => n.Text == "x.forge");
            Assert.Empty(TestSupport.Answering(() => TestSupport.Expand(b.Form, b.Forge)));
            b.Datafile = TestSupport.Find(b.Forge, "data1");
            Assert.Equal(secondTable ? new[] { "data0", "data1" } : new[] { "data1" }, b.Forge.Nodes.Cast<TreeNode>().Select(n => n.Text));
            Assert.Equal(Version, b.Datafile.ImageIndex);
            Assert.Equal("...", b.Datafile.Nodes.Cast<TreeNode>().Single().Text);
            b.ListedTag = b.Datafile.Tag.ToString();
            Assert.Empty(TestSupport.Answering(() => TestSupport.Expand(b.Form, b.Datafile)));
            b.Expanded = arxForm.tempDir + "\\x.forge\\data1." + code;
            return b;
        }

        /// <summary>Browses "x.forge", as written by writeForge, whose datafile "data1" (if any) is
        /// expanded too, and returns the message boxes the reader showed.</summary>
        public static List<string> BrowseBad(string code, Action<string> writeForge, out TreeNode forgeNode)
        {
            string gameDir = NewDir();
            writeForge(Path.Combine(gameDir, "x.forge"));
            arxForm form = TestSupport.NewForm();
            forms.Add(form);
            dirs.Add(arxForm.tempDir);
            TreeNode root = TestSupport.AddGame(form, gameDir, code);
            TreeNode found = TestSupport.Find(root, "x.forge");
            List<string> shown = TestSupport.Answering(() => TestSupport.Expand(form, found));
            TreeNode datafile = TestSupport.Find(found, "data1");
            if (datafile != null) shown.AddRange(TestSupport.Answering(() => TestSupport.Expand(form, datafile)));
            forgeNode = found;
            return shown;
        }

        /// <summary>Closes the windows and removes the folders the tests made.</summary>
        public static void CleanUp()
        {
            foreach (Form form in forms) form.Dispose();
            foreach (string dir in dirs)
                try { Directory.Delete(dir, true); } catch (Exception) { }
            forms.Clear();
            dirs.Clear();
        }

        // ---- checks shared by the three readers ----

        private static string Group(uint type)
        {
            return type == Texture ? "DDS;Texture" : type == Model ? "MDL;Model" : type == Skeleton ? "SKEL;Skeleton" : "MTL;Material";
        }

        /// <summary>The expanded datafile node holds one group per type, ordered by type ID (as Int32),
        /// each holding its entry with Name = file ID, Text = name, Tag = "code,EXT,P,size,typeID".</summary>
        public static void AssertGroups(Browsed b, string code, Entry[] entries)
        {
            Assert.Equal(code, b.Datafile.Name);
            Assert.Equal("0", b.Datafile.Tag.ToString());
            Entry[] expected = entries.OrderBy(e => (int)e.Type).ToArray();
            TreeNode[] groups = b.Datafile.Nodes.Cast<TreeNode>().ToArray();
            Assert.Equal(expected.Select(e => Group(e.Type)), groups.Select(g => g.Name + ";" + g.Text));
            for (int i = 0; i < expected.Length; i++)
            {
                Entry e = expected[i];
                TreeNode n = groups[i].Nodes.Cast<TreeNode>().Single();
                Assert.Equal(string.Join("|", e.Key, e.Name, code + "," + groups[i].Name + "," + e.Pointer + "," + e.Payload.Length + "," + (int)e.Type, Version),
                             string.Join("|", n.Name, n.Text, n.Tag, n.ImageIndex));
            }
        }

        /// <summary>createDDS writes tex1.DDS next to the expanded datafile: the DDS header with the
        /// source's height and width, DXT1 (format 1), the mip count and the data, and it rewrites the Tag.</summary>
        public static void AssertTexture(TreeNode tex, Func<TreeNode, string> createDDS, int width, int height, int mips, byte[] data)
        {
            string oldTag = tex.Tag.ToString();
            string path = createDDS(tex);

            Assert.Equal(arxForm.tempDir + "\\x.forge\\tex1.DDS", path);
            Assert.Equal("DDS," + path, tex.Tag);
            Assert.Equal(oldTag, tex.ImageKey);
            byte[] dds = File.ReadAllBytes(path);
            Func<int, int> at = o => BitConverter.ToInt32(dds, o);
            Assert.Equal("DDS ", Encoding.ASCII.GetString(dds, 0, 4));
            Assert.Equal(new[] { 124, 0xA1007, height, width, data.Length, mips, 32, 4, 0x401008 },
                         new[] { at(4), at(8), at(12), at(16), at(20), at(28), at(76), at(80), at(108) });
            Assert.Equal("DXT1", Encoding.ASCII.GetString(dds, 84, 4));
            Assert.Equal(data, dds.Skip(128).ToArray());
        }

        /// <summary>Reads mesh1 through the window: one mesh of the three vertices and one face that ModelPayload writes.</summary>
        public static arxForm.acModelStruct AssertModel(Browsed b)
        {
            TestSupport.Call(b.Form, "arxReadModel", TestSupport.Find(b.Datafile, "mesh1"));
            arxForm.acModelStruct m = arxForm.acModel;
            Assert.Equal(new[] { 1, 3, 1 }, new[] { m.meshCount, m.vertCount, m.faceCount });
            Assert.Equal("A0000001", m.fileID);
            Assert.Equal(new[] { 0.5f, -1f, 2f, 10f, 20f, 1f, 200f }, new[] { m.vertData[0].vertex.X, m.vertData[0].vertex.Y, m.vertData[0].vertex.Z,
                m.vertData[0].tVert.X, m.vertData[0].tVert.Y, m.vertData[0].boneNum.X, m.vertData[0].boneWgt.X });
            Assert.Equal(new[] { 1f, 0f, 2f }, new[] { m.faceData[0].faceIndex.X, m.faceData[0].faceIndex.Y, m.faceData[0].faceIndex.Z });
            return m;
        }

        /// <summary>The two bones every skeleton payload here holds (see Bone).</summary>
        public static void AssertSkeleton()
        {
            arxForm.acSkeletonStruct[] s = arxForm.skeletonStruct;
            Assert.Equal(2, s.Length);
            Assert.Equal(new[] { "B0000001", "11111111", "ROOT", "B0000002", "22222222", "B0000001" },
                         new[] { s[0].boneID, s[0].linkTo, s[0].parent, s[1].boneID, s[1].linkTo, s[1].parent });
            Assert.Equal(new[] { 1f, 0f, 1.5f, 2.5f, 3.5f }, new[] { s[0].boneMatrix.M11, s[0].boneMatrix.M41, s[1].boneMatrix.M41, s[1].boneMatrix.M42, s[1].boneMatrix.M43 });
        }

        /// <summary>A datafile node the reader refused: still listed, not expanded, nothing written.</summary>
        public static void AssertUnexpanded(TreeNode datafile, string code)
        {
            Assert.Equal("", datafile.Name);
            Assert.Equal(3, datafile.Tag.ToString().Split(',').Length);
            Assert.Equal("...", datafile.Nodes.Cast<TreeNode>().Single().Text);
            Assert.False(File.Exists(arxForm.tempDir + "\\x.forge\\data1." + code));
        }

        // ---- entry payloads shared by the three layouts ----

        /// <summary>Texture: lead bytes, Int32 width, height, 4 bytes, format, 8 bytes, mips, gap bytes,
        /// Int32 size, data. ac1: lead 8, gap 43 (width @10); ac2: 9, 44; acb: 9, 48 (width @11).</summary>
        public static byte[] TexturePayload(int lead, int gap, int width, int height, int format, int mips, byte[] data)
        {
            return Bytes(w =>
            {
                w.Write(new byte[lead]);
                w.Write(width); w.Write(height); w.Write(0); w.Write(format); w.Write(0L); w.Write(mips);
                w.Write(new byte[gap]);
                w.Write(data.Length); w.Write(data);
            });
        }

        /// <summary>One bone record of a skeleton: ID, marker, link, flag (3 = root) [+ parent], the bytes
        /// the reader's layout puts before the matrix, and a matrix that is the identity moved by t.</summary>
        public static void Bone(BinaryWriter w, uint id, uint link, uint? parent, byte[] beforeMatrix, float tx, float ty, float tz)
        {
            w.Write(id); w.Write(BoneMarker); w.Write(link);
            if (parent == null) w.Write((byte)3); else { w.Write((byte)1); w.Write(parent.Value); }
            w.Write(beforeMatrix);
            float[] m = { 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1, 0, tx, ty, tz, 1 };
            foreach (float f in m) w.Write(f);
        }
            /// <summary>A vertex: Int16 position, 2 bytes, Int16 normal (1, 2, 3), 6 bytes, Int16 UV (10, 20),
        /// and when skinned 4 bone numbers (1, 2, 0, 0) and 4 weights (200, 55, 0, 0): 24 or 32 bytes.</summary>
        public static void Vertex(BinaryWriter w, bool skinned, short x, short y, short z)
        {
            w.Write(x); w.Write(y); w.Write(z); w.Write((short)0);
            w.Write((short)1); w.Write((short)2); w.Write((short)3); w.Write(new byte[6]);
            w.Write((short)10); w.Write((short)20);
            if (skinned) w.Write(new byte[] { 1, 2, 0, 0, 200, 55, 0, 0 });
        }

        /// <summary>ac2/acb model: @2 1 byte, @3 fileID, @7 fileType, @11 modelType, 1 byte, @16 aCount 0,
        /// @20 bone count 0, 5 bytes, @29 model marker, 14 bytes, @47 byte vertex size, mesh count 1 and one
        /// 32-byte record, shadow count 0, vertex bytes + 3 vertices, face bytes + 1 face, 5 Int32 C values
        /// (the fifth = 1 skin record, written by skin), 8 bytes, then 2 materials as (2 bytes, Int32 ID).</summary>
        public static byte[] ModelPayload(bool skinned, Action<BinaryWriter> skin)
        {
            int size = skinned ? 32 : 24;
            return Bytes(w =>
            {
                w.Write((byte)0); w.Write(0xA0000001u); w.Write(0x12345678u); w.Write(3); w.Write((byte)0); w.Write(0);
                w.Write(0); w.Write(new byte[5]); w.Write(ModelMarker); w.Write(new byte[14]); w.Write((byte)size);
                w.Write(1); w.Write(0L); w.Write(7); w.Write(0); w.Write(0); w.Write(1); w.Write(0); w.Write(0);
                w.Write(0);
                w.Write(3 * size);
                Vertex(w, skinned, 1000, -2000, 4000);
                Vertex(w, skinned, 0, 0, 0);
                Vertex(w, skinned, 2000, 0, 0);
                w.Write(6); w.Write((ushort)0); w.Write((ushort)1); w.Write((ushort)2);
                w.Write(0); w.Write(0); w.Write(0); w.Write(0); w.Write(1);
                skin(w);
                w.Write(0L); w.Write(2);
                w.Write((short)0); w.Write(0x85000001u); w.Write((short)0); w.Write(0x85000002u);
            });
        }

        /// <summary>ac2/acb skeleton: @15 bone count 2, then bone records with a byte b before the matrix
        /// (b == 2: 4 more bytes).</summary>
        public static byte[] SkeletonPayload()
        {
            return Bytes(w =>
            {
                w.Write(new byte[13]); w.Write(2);
                Bone(w, 0xB0000001, 0x11111111, null, new byte[] { 2, 9, 9, 9, 9 }, 0, 0, 0);
                Bone(w, 0xB0000002, 0x22222222, 0xB0000001, new byte[] { 0 }, 1.5f, 2.5f, 3.5f);
            });
        }

        /// <summary>ac2/acb material: @2 1 byte, @3 fileID, @7 resType, 2 bytes, @13 shaderRef, 2 bytes,
        /// @19 matSetRefA, @23 matSetRefB, @27 unkRefA, 41 bytes, @72 unkRefB, 12 bytes, @88 unkRefH,
        /// 4 bytes, @96 count, @100 records (C, D, 2 bytes, Int16 instruction, body): 0x0A float,
        /// 0x0D vector, 0x13 keyed on D (7D08460D: 1 byte, E, F, A, B, Int16 C, G, Int16 D, I;
        /// C52E2125: E, F, 2 vectors, Int16 A), and with vector0E a last 0x0E vector record.</summary>
        public static byte[] MaterialPayload(bool vector0E)
        {
            return Bytes(w =>
            {
                w.Write((byte)0); w.Write(0x85000001u); w.Write(0x0000000Cu); w.Write((short)0); w.Write(0x5A000001u); w.Write((short)0);
                w.Write(0xD7000001u); w.Write(0xD7000002u); w.Write(0x0000AAAAu);
                w.Write(new byte[41]); w.Write(0x0000BBBBu); w.Write(new byte[12]); w.Write(0x0000CCCCu); w.Write(0);
                w.Write(vector0E ? 5 : 4);
                Record(w, 0xC1, 0xD1, 0x0A); w.Write(0.75f);
                Record(w, 0xC2, 0xD2, 0x0D); w.Write(1f); w.Write(2f); w.Write(3f); w.Write(4f);
                Record(w, 0xC3, 0x7D08460D, 0x13); w.Write((byte)0); w.Write(0xE0000001u); w.Write(0xF0000001u);
                w.Write(11); w.Write(12); w.Write((short)13); w.Write(0x0000AD11); w.Write((short)14); w.Write(0x0000DD51);
                Record(w, 0xC4, 0xC52E2125, 0x13); w.Write(0xE0000002u); w.Write(0xF0000002u);
                for (int i = 1; i <= 8; i++) w.Write(i / 8f);
                w.Write((short)-3);
                if (vector0E) { Record(w, 0xC5, 0xD5, 0x0E); w.Write(5f); w.Write(6f); w.Write(7f); w.Write(8f); }
            });
        }

        private static void Record(BinaryWriter w, uint c, uint d, short instruction)
        {
            w.Write(c); w.Write(d); w.Write((short)0); w.Write(instruction);
        }

        /// <summary>The values MaterialPayload holds, as readMaterial puts them in matStruct.</summary>
        public static void AssertMaterial(bool vector0E)
        {
            arxForm.acMatStruct mat = arxForm.matStruct;
            Assert.Equal(new[] { "85000001", "0000000C", "5A000001", "D7000001", "D7000002", "0000AAAA", "0000BBBB", "0000CCCC" },
                new[] { mat.fileID, mat.resType, mat.shaderRef, mat.matSetRefA, mat.matSetRefB, mat.unkRefA, mat.unkRefB, mat.unkRefH });
            Assert.Equal(vector0E ? new short[] { 0x0A, 0x0D, 0x13, 0x13, 0x0E } : new short[] { 0x0A, 0x0D, 0x13, 0x13 }, mat.instruction);
            Assert.Equal(new[] { "000000C1", "000000D1" }, new[] { mat.unkRefC[0], mat.unkRefD[0] });
            Assert.Equal(0.75f, mat.unkFloat[0]);
            Assert.Equal(4f, mat.unkVector4_1[1].W);
            Assert.Equal(new[] { "E0000001", "F0000001", "0000AD11", "0000DD51" }, new[] { mat.unkRefE[2], mat.unkRefF[2], mat.unkRefG[2], mat.unkRefI[2] });
            Assert.Equal(new[] { 11, 12, 13, 14 }, new[] { mat.unkIntA[2], mat.unkIntB[2], mat.unkIntC[2], mat.unkIntD[2] });
            Assert.Equal(new[] { "E0000002", "F0000002" }, new[] { mat.unkRefE[3], mat.unkRefF[3] });
            Assert.Equal(new[] { 0.125f, 1f }, new[] { mat.unkVector4_1[3].X, mat.unkVector4_2[3].W });
            Assert.Equal(-3, mat.unkIntA[3]);
            if (vector0E) Assert.Equal(new[] { 5f, 8f }, new[] { mat.unkVector4_1[4].X, mat.unkVector4_1[4].W });
        }
    }
}
