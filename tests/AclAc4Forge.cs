using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Xunit;
using static ARchive_neXt.Tests.AclAc4Forge;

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

    /// <summary>
    /// The facts the acl and ac4 readers share: each derived class names its game, forge version and
    /// reader, and the few places in which the two layouts differ (the vertex stride and bytes, the
    /// material gap, the tail after a texture record). Every forge is written by AclAc4Forge and
    /// browsed through the window's tree.
    /// </summary>
    public abstract class AclAc4ReaderTests
    {
        private const long TexId = 0x00000ABC00000101, BodyId = 0x00000ABC00000202,
                           RigId = 0x00000ABC00000303, SkinId = 0x00000ABC00000404, ShaderId = 0x0000000012345678;

        protected abstract string Code { get; }
        protected abstract int Version { get; }
        protected abstract byte Stride { get; }
        protected abstract int MaterialGap { get; }         // bytes between ref A and ref B of the material head
        protected abstract int TextureRecordTail { get; }   // bytes after a 19/7D08460D material record
        protected abstract Microsoft.DirectX.Vector2 SecondVertexUv { get; }
        // only ac4's vertex carries normals the facts check; null leaves them unchecked
        protected virtual Microsoft.DirectX.Vector3? SecondVertexNormals { get { return null; } }
        /// <summary>The model's four vertices, Stride bytes each, at (2, 4, 6) / 2, (30, -60, 90) / 3, (0, 0, 0) / 1, (5, 5, 5) / 5.</summary>
        protected abstract byte[][] Vertices();
        protected abstract string CreateDDS(TreeNode tex);

        private sealed class Sample
        {
            public arxForm Form;
            public TreeNode Forge, Datafile;
            public Entry Tex, Body, Rig, Skin;
            public byte[] Expanded;
            public List<string> Shown = new List<string>();
        }

        /// <summary>
        /// Game folder with x.forge holding DataA (texture, model, skeleton, material), browsed
        /// down to the typed entries of DataA.
        /// </summary>
        private Sample Browse()
        {
            Sample s = new Sample { Form = TestSupport.NewForm() };
            string gameDir = TestSupport.NewTempDir();
            TestSupport.NewTempDir();

            s.Tex = NewEntry(TexId, Dds, "Tex", Texture(8, 4, 1, 1, Enumerable.Range(1, 16).Select(i => (byte)i).ToArray()));
            byte[] vertices = Vertices().SelectMany(v => v).ToArray();
            s.Body = NewEntry(BodyId, Mdl, "Body", Model(Stride, new[] { new[] { 0, 3, 0, 1 }, new[] { 1, 3, 3, 1 } },
                                                          vertices, new ushort[] { 0, 1, 2, 1, 3, 2 }, 1.5f, SkinId));
            s.Rig = NewEntry(RigId, Skel, "Rig", Skeleton(Bone(0x00B0A001, 0x11, null, false, 1f),
                                                          Bone(0x00B0A002, 0x12, 0x00B0A001, true, 2.5f)));
            s.Skin = NewEntry(SkinId, Mtl, "Skin", Material(MaterialGap, ShaderId, 0x0000000077777777,
                TextureRecord(0x21, 0xE1, 0xF1, 5, 6, 7, TexId, 8, 0x0000000099999999, TextureRecordTail),
                FloatRecord(0x22, 9, 0.75f)));
            s.Expanded = Expanded(s.Tex, s.Body, s.Rig, s.Skin);
            Write(gameDir, "x.forge", Version, new[] { NewDatafile("DataA", Block(s.Expanded)) });

            TreeNode root = TestSupport.AddGame(s.Form, gameDir, Code);
            s.Forge = TestSupport.Find(root, "x.forge");
            s.Shown.AddRange(TestSupport.Answering(() => TestSupport.Expand(s.Form, s.Forge)));
            s.Datafile = TestSupport.Find(s.Forge, "DataA");
            s.Shown.AddRange(TestSupport.Answering(() => TestSupport.Expand(s.Form, s.Datafile)));
            return s;
        }

        private static TreeNode Node(Sample s, Entry e)
        {
            return TestSupport.Find(s.Datafile, e.Name);
        }

        [Fact]
        public void Browse_ListsTheEntriesOfACompressedDatafileByType()
        {
            Sample s = Browse();

            Assert.Empty(s.Shown);
            Assert.Equal(Code, s.Datafile.Name);
            Assert.Equal("0", s.Datafile.Tag.ToString());
            Assert.Equal(Version, s.Datafile.ImageIndex);
            Assert.Equal(s.Expanded, File.ReadAllBytes(arxForm.tempDir + @"\x.forge\DataA." + Code));
            Assert.Equal(new[] { "MTL:Material", "MDL:Model", "DDS:Texture", "SKEL:Skeleton" },
                         s.Datafile.Nodes.Cast<TreeNode>().Select(g => g.Name + ":" + g.Text));
            foreach (var x in new[] { Tuple.Create(s.Tex, "DDS"), Tuple.Create(s.Body, "MDL"), Tuple.Create(s.Rig, "SKEL"), Tuple.Create(s.Skin, "MTL") })
            {
                TreeNode entry = Assert.Single(s.Datafile.Nodes[x.Item2].Nodes.Cast<TreeNode>());
                Assert.Equal(x.Item1.Name, entry.Text);
                Assert.Equal(x.Item1.Id.ToString("X16"), entry.Name);
                Assert.Equal(Code + "," + x.Item2 + "," + x.Item1.Pointer + "," + x.Item1.Payload.Length + "," + x.Item1.Type, entry.Tag);
                Assert.Equal(Version, entry.ImageIndex);
            }
        }

        [Fact]
        public void Texture_WritesTheDdsAndPointsTheTagAtIt()
        {
            Sample s = Browse();
            TreeNode tex = Node(s, s.Tex);
            string oldTag = tex.Tag.ToString();

            string path = CreateDDS(tex);

            Assert.Equal(arxForm.tempDir + @"\x.forge\Tex.DDS", path);
            byte[] dds = File.ReadAllBytes(path);
            Assert.Equal("DDS ", System.Text.Encoding.ASCII.GetString(dds, 0, 4));
            Assert.Equal(4, BitConverter.ToInt32(dds, 12));
            Assert.Equal(8, BitConverter.ToInt32(dds, 16));
            Assert.Equal(16, BitConverter.ToInt32(dds, 20));
            Assert.Equal(1, BitConverter.ToInt32(dds, 28));
            Assert.Equal(4, BitConverter.ToInt32(dds, 80));
            Assert.Equal("DXT1", System.Text.Encoding.ASCII.GetString(dds, 84, 4));
            Assert.Equal(Enumerable.Range(1, 16).Select(i => (byte)i), dds.Skip(128));
            Assert.Equal("DDS," + path, tex.Tag);
            Assert.Equal(oldTag, tex.ImageKey);
        }

        [Fact]
        public void Model_ReadsMeshesVerticesFacesAndMaterials()
        {
            Sample s = Browse();

            List<string> shown = TestSupport.Answering(() => TestSupport.Call(s.Form, "arxReadModel", Node(s, s.Body)));

            Assert.Empty(shown);
            arxForm.acModelStruct m = arxForm.acModel;
            Assert.Equal(BodyId.ToString("X16"), m.fileID);
            Assert.Equal(2, m.meshCount);
            Assert.Equal(4, m.vertCount);
            Assert.Equal(2, m.faceCount);
            Assert.Equal(new Microsoft.DirectX.Vector4(1, 3, 3, 1), m.meshData[1].meshTable);
            Assert.Equal(new Microsoft.DirectX.Vector3(10, -20, 30), m.vertData[1].vertex);
            if (SecondVertexNormals != null) Assert.Equal(SecondVertexNormals.Value, m.vertData[1].normals);
            Assert.Equal(SecondVertexUv, m.vertData[1].tVert);
            Assert.Equal(new Microsoft.DirectX.Vector3(3, 1, 2), m.faceData[1].faceIndex);
            Assert.Equal(1.5f, m.modelScale);
            Assert.Equal(new[] { SkinId.ToString("X16") }, m.materialId);
        }

        [Fact]
        public void SkeletonAndMaterial_ReadBonesAndMaterialRecords()
        {
            Sample s = Browse();
            arxForm.matStruct = new arxForm.acMatStruct();

            List<string> shown = TestSupport.Answering(() =>
            {
                TestSupport.Call(s.Form, "arxReadSkeleton", Node(s, s.Rig));
                TestSupport.Call(s.Form, "arxReadMaterial", Node(s, s.Skin));
            });

            Assert.Empty(shown);
            arxForm.acSkeletonStruct[] bones = arxForm.skeletonStruct;
            Assert.Equal(new[] { "00B0A001", "00B0A002" }, bones.Select(b => b.boneID));
            Assert.Equal(new[] { "ROOT", "00B0A001" }, bones.Select(b => b.parent));
            Assert.Equal(new[] { "00000011", "00000012" }, bones.Select(b => b.linkTo));
            Assert.Equal(2.5f, bones[1].boneMatrix.M11);
            Assert.Equal(0.5f, bones[1].boneMatrix.M44);

            arxForm.acMatStruct mat = arxForm.matStruct;
            Assert.Equal(new[] { SkinId.ToString("X16"), "85C817C3", ShaderId.ToString("X16"), "0000000077777777" },
                         new[] { mat.fileID, mat.resType, mat.shaderRef, mat.matSetRefA });
            Assert.Equal(new[] { SetB, RefA, RefB, RefH }.Select(v => v.ToString("X8")),
                         new[] { mat.matSetRefB, mat.unkRefA, mat.unkRefB, mat.unkRefH });
            Assert.Equal(2, mat.unkCount);
            Assert.Equal(new short[] { 19, 10 }, mat.instruction);
            Assert.Equal(new[] { "00000021", "00000022" }, mat.unkRefC);
            Assert.Equal(new[] { "7D08460D", "00000001" }, mat.unkRefD);
            Assert.Equal(new[] { "000000E1", "000000F1", TexId.ToString("X16"), "0000000099999999" },
                         new[] { mat.unkRefE[0], mat.unkRefF[0], mat.unkRefG[0], mat.unkRefI[0] });
            Assert.Equal(new[] { 5, 6, 7, 8 }, new[] { mat.unkIntA[0], mat.unkIntB[0], mat.unkIntC[0], mat.unkIntD[0] });
            Assert.Equal(9, mat.unkIntA[1]);
            Assert.Equal(0.75f, mat.unkFloat[1]);
        }

        [Fact]
        public void Errors_NotAForgeAndNotCompressedAreReported()
        {
            arxForm form = TestSupport.NewForm();
            string gameDir = TestSupport.NewTempDir();
            TestSupport.NewTempDir();
            File.WriteAllBytes(Path.Combine(gameDir, "bad.forge"), System.Text.Encoding.ASCII.GetBytes("notaforge\0\0\0\0"));
            Write(gameDir, "raw.forge", Version, new[] { NewDatafile("Plain", RawBlock(Expanded(NewEntry(1, Dds, "T", w => { })))) });
            TreeNode root = TestSupport.AddGame(form, gameDir, Code);

            TreeNode bad = TestSupport.Find(root, "bad.forge");
            Assert.Equal(new[] { "Not a Valid File: Not a valid forge file!" }, TestSupport.Answering(() => TestSupport.Expand(form, bad)));
            Assert.Equal("...", Assert.Single(bad.Nodes.Cast<TreeNode>()).Text);

            TreeNode raw = TestSupport.Find(root, "raw.forge");
            Assert.Empty(TestSupport.Answering(() => TestSupport.Expand(form, raw)));
            TreeNode plain = TestSupport.Find(raw, "Plain");
            Assert.Equal(new[] { "Not a Compressed DATAFILE: This is not a compressed DATAFILE, and its contents are unknown." },
                         TestSupport.Answering(() => TestSupport.Expand(form, plain)));
            Assert.Equal("...", Assert.Single(plain.Nodes.Cast<TreeNode>()).Text);
            Assert.Equal(3, plain.Tag.ToString().Split(',').Length);
        }
    }
}
