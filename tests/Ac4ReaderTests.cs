using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;
using static ARchive_neXt.Tests.AclAc4Forge;

namespace ARchive_neXt.Tests
{
    /// <summary>The ac4 reader (AssetReader) with a forge of version 27 (64-bit IDs), driven through the window's tree.</summary>
    [Collection("forms")]
    public class Ac4ReaderTests
    {
        private const long TexId = 0x00000ABC00000101, BodyId = 0x00000ABC00000202,
                           RigId = 0x00000ABC00000303, SkinId = 0x00000ABC00000404, ShaderId = 0x0000000012345678;

        private sealed class Sample
        {
            public arxForm Form;
            public TreeNode Forge, Datafile;
            public Entry Tex, Body, Rig, Skin;
            public byte[] Expanded;
            public List<string> Shown = new List<string>();
        }

        /// <summary>A 28-byte vertex: x, y, z, divisor, 6 bytes, normal x, y, z, float u, float v.</summary>
        private static byte[] Vertex(short x, short y, short z, short s, short n, float u, float v)
        {
            return Bytes(w =>
            {
                w.Write(x); w.Write(y); w.Write(z); w.Write(s); w.Write(new byte[6]);
                w.Write(n); w.Write((short)(n + 1)); w.Write((short)(n + 2)); w.Write(u); w.Write(v);
            });
        }

        /// <summary>
        /// Game folder with x.forge holding DataA (texture, model, skeleton, material), browsed
        /// down to the typed entries of DataA.
        /// </summary>
        private static Sample Browse()
        {
            Sample s = new Sample { Form = TestSupport.NewForm() };
            string gameDir = TestSupport.NewTempDir();
            TestSupport.NewTempDir();

            s.Tex = NewEntry(TexId, Dds, "Tex", Texture(8, 4, 1, 1, Enumerable.Range(1, 16).Select(i => (byte)i).ToArray()));
            byte[] vertices = new[] { Vertex(2, 4, 6, 2, 100, 0.1f, 0.2f), Vertex(30, -60, 90, 3, 200, 0.25f, 0.5f),
                                      Vertex(0, 0, 0, 1, 300, 0.3f, 0.4f), Vertex(5, 5, 5, 5, 400, 0.6f, 0.7f) }.SelectMany(v => v).ToArray();
            s.Body = NewEntry(BodyId, Mdl, "Body", Model(28, new[] { new[] { 0, 3, 0, 1 }, new[] { 1, 3, 3, 1 } },
                                                          vertices, new ushort[] { 0, 1, 2, 1, 3, 2 }, 1.5f, SkinId));
            s.Rig = NewEntry(RigId, Skel, "Rig", Skeleton(Bone(0x00B0A001, 0x11, null, false, 1f),
                                                          Bone(0x00B0A002, 0x12, 0x00B0A001, true, 2.5f)));
            s.Skin = NewEntry(SkinId, Mtl, "Skin", Material(63, ShaderId, 0x0000000077777777,
                TextureRecord(0x21, 0xE1, 0xF1, 5, 6, 7, TexId, 8, 0x0000000099999999, 4),
                FloatRecord(0x22, 9, 0.75f)));
            s.Expanded = Expanded(s.Tex, s.Body, s.Rig, s.Skin);
            Write(gameDir, "x.forge", 27, new[] { NewDatafile("DataA", Block(s.Expanded)) });

            TreeNode root = TestSupport.AddGame(s.Form, gameDir, "ac4");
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
            Assert.Equal("ac4", s.Datafile.Name);
            Assert.Equal("0", s.Datafile.Tag.ToString());
            Assert.Equal(27, s.Datafile.ImageIndex);
            Assert.Equal(s.Expanded, File.ReadAllBytes(arxForm.tempDir + @"\x.forge\DataA.ac4"));
            Assert.Equal(new[] { "MTL:Material", "MDL:Model", "DDS:Texture", "SKEL:Skeleton" },
                         s.Datafile.Nodes.Cast<TreeNode>().Select(g => g.Name + ":" + g.Text));
            foreach (var x in new[] { Tuple.Create(s.Tex, "DDS"), Tuple.Create(s.Body, "MDL"), Tuple.Create(s.Rig, "SKEL"), Tuple.Create(s.Skin, "MTL") })
            {
                TreeNode entry = Assert.Single(s.Datafile.Nodes[x.Item2].Nodes.Cast<TreeNode>());
                Assert.Equal(x.Item1.Name, entry.Text);
                Assert.Equal(x.Item1.Id.ToString("X16"), entry.Name);
                Assert.Equal("ac4," + x.Item2 + "," + x.Item1.Pointer + "," + x.Item1.Payload.Length + "," + x.Item1.Type, entry.Tag);
                Assert.Equal(27, entry.ImageIndex);
            }
        }

        [Fact]
        public void Texture_WritesTheDdsAndPointsTheTagAtIt()
        {
            Sample s = Browse();
            TreeNode tex = Node(s, s.Tex);
            string oldTag = tex.Tag.ToString();

            string path = AssetReader.createDDS(tex);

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
            Assert.Equal(new Microsoft.DirectX.Vector3(200, 201, 202), m.vertData[1].normals);
            Assert.Equal(new Microsoft.DirectX.Vector2(0.25f, 0.5f), m.vertData[1].tVert);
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
            Write(gameDir, "raw.forge", 27, new[] { NewDatafile("Plain", RawBlock(Expanded(NewEntry(1, Dds, "T", w => { })))) });
            TreeNode root = TestSupport.AddGame(form, gameDir, "ac4");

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
