using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;
using static ARchive_neXt.Tests.AcsPopTfsForge;

namespace ARchive_neXt.Tests
{
    /// <summary>The tfs reader (ArchiveExtractor4), driven through the window's tree.</summary>
    [Collection("forms")]
    public class TfsReaderTests
    {
        private const int DiffId = 0x0DEF0101, BodyId = 0x0DEF0103, RigId = 0x0DEF0104, SkinId = 0x0DEF0105, SetId = 0x0DEF0106;
        private static readonly byte[] Pixels = Enumerable.Range(1, 8).Select(i => (byte)(200 + i)).ToArray();

        private readonly AcsPopTfsForge forge = new AcsPopTfsForge("tfs");
        private readonly Entry diff, body, rig, skin;

        public TfsReaderTests()
        {
            diff = forge.Add(DiffId, Dds, "Wall_Diff", w => PopTexture(w, 16, 2, 7, Pixels));
            body = forge.Add(BodyId, Mdl, "Wall", w =>
            {
                w.Write(2); Pad(w, 2); w.Write(0);                               // model type, no A blocks
                w.Write(1); w.Write(0x0B0B0B01); w.Write(0x11); w.Write(0x12);  // one bone
                Floats(w, 4, 0, 0, 0, 0, 4, 0, 0, 0, 0, 4, 0, 0, 0, 0, 1);
                Pad(w, 6); w.Write(0xFC9E1595);
                Action materials = Relative(w);                                  // offset of the material list
                Pad(w, 4); w.Write(40); w.Write(3 * 40); w.Write(6); Pad(w, 12);     // vertex size, vertex and face bytes
                w.Write(1); w.Write(0); w.Write(0);                              // one mesh, no shadow mesh, skin offset
                Vertex40(w, 1, 2, -3, 0.5f, 0.25f);
                Vertex40(w, 1, 0, 0, 1, 0);
                Vertex40(w, 0, 1, 0, 0, 1);
                w.Write((ushort)1); w.Write((ushort)0); w.Write((ushort)2);       // face (0, 1, 2) stored 2nd, 1st, 3rd
                Pad(w, 4); w.Write(0); w.Write(3); w.Write(0); w.Write(1); Pad(w, 4); // mesh: X, Y, Z, W
                Pad(w, 2); w.Write((byte)2); Pad(w, 4); w.Write(new byte[] { 0, 1 }); // the mesh's two bones
                materials();
                Pad(w, 8); w.Write(2); Pad(w, 1); w.Write(SkinId); w.Write(0x0DEF0F0F);
            });
            rig = forge.Add(RigId, Skel, "Wall_Rig", w =>
            {
                Pad(w, 4); w.Write(2);
                PopBone(w, 0x0A01, null, 1f);
                PopBone(w, 0x0A02, 0x0A01, 2.5f);
            });
            skin = forge.Add(SkinId, Mtl, "Wall_Mat", w => { Pad(w, 1); w.Write(SetId); });
        }

        private static void Vertex40(BinaryWriter w, float x, float y, float z, float u, float v)
        {
            Floats(w, x, y, z); Pad(w, 2); w.Write((short)0); w.Write((short)0); w.Write((short)127); Pad(w, 4);
            Floats(w, u, v); w.Write(new byte[] { 1, 0, 0, 0, 255, 0, 0, 0 });
        }

        [Fact]
        public void Browse_ListsTheEntriesOfACompressedDatafileByType()
        {
            Tree t = forge.Browse();

            Assert.Empty(t.Shown);
            Assert.Equal(0, t.Forge.Tag);
            Assert.Equal("tfs", t.Datafile.Name);
            Assert.Equal(0, t.Datafile.Tag);
            Assert.Equal(forge.Expanded, File.ReadAllBytes(arxForm.tempDir + @"\DataPC.forge\Props.tfs"));
            Assert.Equal(new[] { "MTL:Material", "MDL:Model", "DDS:Texture", "SKEL:Skeleton" },
                         t.Datafile.Nodes.Cast<TreeNode>().Select(g => g.Name + ":" + g.Text));
            foreach (var e in new[] { Tuple.Create(diff, "DDS"), Tuple.Create(body, "MDL"), Tuple.Create(rig, "SKEL"), Tuple.Create(skin, "MTL") })
            {
                TreeNode node = t.Node(e.Item1);
                Assert.Equal(e.Item2, node.Parent.Name);
                Assert.Equal(e.Item1.Id.ToString("X8"), node.Name);
                Assert.Equal(forge.EntryTag(e.Item1, e.Item2), node.Tag);
            }
        }

        [Fact]
        public void CreateDDS_WritesTheTextureWithItsHeader()
        {
            Tree t = forge.Browse();
            TreeNode node = t.Node(diff);
            string oldTag = node.Tag.ToString();

            string path = null;
            Quietly(() => path = ArchiveExtractor4.createDDS(node));

            Assert.Equal(arxForm.tempDir + @"\DataPC.forge\Wall_Diff.DDS", path);
            Assert.Equal("DDS," + path, node.Tag);
            Assert.Equal(oldTag, node.ImageKey);
            byte[] dds = File.ReadAllBytes(path);
            Assert.Equal("DDS ", System.Text.Encoding.ASCII.GetString(dds, 0, 4));
            Assert.Equal(2, BitConverter.ToInt32(dds, 12));   // height: the second int
            Assert.Equal(16, BitConverter.ToInt32(dds, 16));  // width: the first int
            Assert.Equal(Pixels.Length, BitConverter.ToInt32(dds, 20));
            Assert.Equal(2, BitConverter.ToInt32(dds, 28));
            Assert.Equal(0x40, BitConverter.ToInt32(dds, 80));
            Assert.Equal("\0\0\0\0", System.Text.Encoding.ASCII.GetString(dds, 84, 4));
            Assert.Equal(Pixels, dds.Skip(128).ToArray());
        }

        [Fact]
        public void ReadModel_FillsMeshesVerticesFacesAndMaterials()
        {
            Tree t = forge.Browse();

            Quietly(() => TestSupport.Call(t.Form, "arxReadModel", t.Node(body)));

            arxForm.acModelStruct m = arxForm.acModel;
            Assert.Equal("0DEF0103", m.fileID);
            Assert.Equal(1, m.boneCount);
            Assert.Equal("0B0B0B01", m.boneStruct[0].boneID);
            Assert.Equal(0.25f, m.boneStruct[0].transMatrix.M11);
            Assert.Equal(40, m.vertTableSize);
            Assert.Equal(1, m.meshCount);
            Assert.Equal(3, m.vertCount);
            Assert.Equal(1, m.faceCount);
            Assert.Equal(new float[] { 1, 2, -3, 0.5f, 0.25f },
                         new[] { m.vertData[0].vertex.X, m.vertData[0].vertex.Y, m.vertData[0].vertex.Z, m.vertData[0].tVert.X, m.vertData[0].tVert.Y });
            Assert.Equal(new float[] { 0, 1, 2 }, new[] { m.faceData[0].faceIndex.X, m.faceData[0].faceIndex.Y, m.faceData[0].faceIndex.Z });
            Assert.Equal(new float[] { 0, 3, 0, 1 }, new[] { m.meshData[0].meshTable.X, m.meshData[0].meshTable.Y, m.meshData[0].meshTable.Z, m.meshData[0].meshTable.W });
            Assert.Equal(new byte[] { 0, 1 }, m.skinData[0].boneNo);
            Assert.Equal(new[] { "0DEF0105", "0DEF0F0F" }, m.materialId);
        }

        [Fact]
        public void ReadSkeleton_FindsEachBoneByItsMarker()
        {
            Tree t = forge.Browse();

            Quietly(() => TestSupport.Call(t.Form, "arxReadSkeleton", t.Node(rig)));

            Assert.Equal(new[] { "00000A01", "00000A02" }, arxForm.skeletonStruct.Select(b => b.boneID));
            Assert.Equal(new[] { "ROOT", "00000A01" }, arxForm.skeletonStruct.Select(b => b.parent));
            Assert.Equal(new[] { "00000B01", "00000B02" }, arxForm.skeletonStruct.Select(b => b.linkTo));
            Assert.Equal(2.5f, arxForm.skeletonStruct[1].boneMatrix.M22);
            Assert.Equal(6f, arxForm.skeletonStruct[1].boneMatrix.M42);
        }

        [Fact]
        public void ReadMaterial_FillsItsReferences()
        {
            Tree t = forge.Browse();

            Quietly(() => TestSupport.Call(t.Form, "arxReadMaterial", t.Node(skin)));

            arxForm.acMatStruct m = arxForm.matStruct;
            Assert.Equal(new[] { "0DEF0105", "85C817C3", "0DEF0106" }, new[] { m.fileID, m.resType, m.matSetRefA });
            Assert.Null(m.shaderRef);
        }

        [Fact]
        public void NotAForge_IsReported()
        {
            AssertNotAForgeIsReported("tfs");
        }

        [Fact]
        public void UncompressedDatafile_IsReported()
        {
            AssertUncompressedDatafileIsReported("tfs");
        }
    }
}
