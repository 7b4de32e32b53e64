using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;
using static ARchive_neXt.Tests.AcsPopTfsForge;

namespace ARchive_neXt.Tests
{
    /// <summary>The pop reader (ArchiveLoader), driven through the window's tree.</summary>
    [Collection("forms")]
    public class PopReaderTests
    {
        private const int DiffId = 0x0ABC0101, BumpId = 0x0ABC0102, BodyId = 0x0ABC0103, RigId = 0x0ABC0104,
                          SkinId = 0x0ABC0105, SetId = 0x0ABC0106, InfoId = 0x0ABC0107;
        private static readonly byte[] Pixels = Enumerable.Range(1, 8).Select(i => (byte)(200 + i)).ToArray();

        private readonly AcsPopTfsForge forge = new AcsPopTfsForge("pop");
        private readonly Entry diff, bump, body, rig, skin, set, info;

        public PopReaderTests()
        {
            diff = forge.Add(DiffId, Dds, "Wall_Diff", w => PopTexture(w, 16, 2, 1, Pixels));
            bump = forge.Add(BumpId, Dds, "Wall_Bump", w => PopTexture(w, 4, 4, 3, new byte[] { 1, 2, 3, 4 }));
            body = forge.Add(BodyId, Mdl, "Wall", w =>
            {
                w.Write(2); Pad(w, 2); w.Write(0);                               // model type, no A blocks
                w.Write(1); w.Write(0x0B0B0B01); w.Write(0x11); w.Write(0x12);  // one bone
                Floats(w, 4, 0, 0, 0, 0, 4, 0, 0, 0, 0, 4, 0, 0, 0, 0, 1);
                Pad(w, 6); w.Write(0xFC9E1595);
                Action materials = Relative(w);                                  // offset of the material list
                Pad(w, 4); w.Write(28); w.Write(3 * 28); w.Write(6); Pad(w, 16);     // vertex size, vertex and face bytes
                w.Write(1); w.Write(0); w.Write(0);                              // one mesh, no shadow mesh, skin offset
                Vertex28(w, 10, 20, -30, 10, 0.5f, 0.25f);
                Vertex28(w, 1, 0, 0, 1, 1, 0);
                Vertex28(w, 0, 1, 0, 1, 0, 1);
                w.Write((ushort)1); w.Write((ushort)0); w.Write((ushort)2);       // face (0, 1, 2) stored 2nd, 1st, 3rd
                Pad(w, 4); w.Write(0); w.Write(3); w.Write(0); w.Write(1); Pad(w, 4); // mesh: X, Y, Z, W
                Pad(w, 2); w.Write((byte)2); Pad(w, 4); w.Write(new byte[] { 0, 1 }); // the mesh's two bones
                materials();
                Pad(w, 8); w.Write(2); w.Write(SkinId); w.Write(0x0ABC0F0F);
            });
            rig = forge.Add(RigId, Skel, "Wall_Rig", w =>
            {
                Pad(w, 4); w.Write(2);
                PopBone(w, 0x0A01, null, 1f);
                PopBone(w, 0x0A02, 0x0A01, 2.5f);
            });
            skin = forge.Add(SkinId, Mtl, "Wall_Mat", w => { w.Write(0x5111); w.Write(SetId); w.Write(0x5333); w.Write(0x5444); w.Write(0x5555); });
            set = forge.Add(SetId, Tset, "Wall_Set", w => { w.Write(InfoId); w.Write(BumpId); w.Write(0); });
            info = forge.Add(InfoId, Minfo, "", w => { Pad(w, 86); w.Write(DiffId); });
        }

        private static void Vertex28(BinaryWriter w, short x, short y, short z, short divisor, float u, float v)
        {
            w.Write(x); w.Write(y); w.Write(z); w.Write(divisor); Pad(w, 6);
            w.Write((short)0); w.Write((short)0); w.Write((short)127); w.Write(u); w.Write(v);
        }

        [Fact]
        public void Browse_ListsTheEntriesOfACompressedDatafileByType()
        {
            Tree t = forge.AssertBrowseListsTheGroups("MTL:Material", "TSET:Texture Set", "MINFO:Material Info",
                                                      "MDL:Model", "DDS:Texture", "SKEL:Skeleton");

            Assert.Equal(new[] { "Wall_Diff", "Wall_Bump" }, t.Datafile.Nodes["DDS"].Nodes.Cast<TreeNode>().Select(n => n.Text));
            Assert.Equal("Unnamed_0000", t.Datafile.Nodes["MINFO"].Nodes[0].Text);
            foreach (var e in new[] { Tuple.Create(diff, "DDS"), Tuple.Create(body, "MDL"), Tuple.Create(rig, "SKEL"),
                                      Tuple.Create(skin, "MTL"), Tuple.Create(set, "TSET"), Tuple.Create(info, "MINFO") })
            {
                TreeNode node = t.Datafile.Nodes.Find(e.Item1.Id.ToString("X8"), true).Single();
                Assert.Equal(e.Item2, node.Parent.Name);
                Assert.Equal(forge.EntryTag(e.Item1, e.Item2), node.Tag);
            }
        }

        [Fact]
        public void CreateDDS_WritesTheTextureWithItsHeader()
        {
            forge.AssertCreateDDSWritesTheTextureWithItsHeader(ArchiveLoader.createDDS, diff, width: 16, height: 2,
                                                               mipCount: 2, formatFlags: 4, fourCC: "DXT1", pixels: Pixels);
        }

        [Fact]
        public void ReadModel_FillsMeshesVerticesFacesAndMaterials()
        {
            arxForm.acModelStruct m = forge.AssertReadModelFillsMeshesVerticesFacesAndMaterials(body, boneId: "0B0B0B01",
                boneTransformM11: 0.25f, vertexSize: 28, u: 0.5f, v: 0.25f, materialIds: new[] { "0ABC0105", "0ABC0F0F" });
            Assert.Equal(new byte[] { 0, 1 }, m.skinData[0].boneNo);
        }

        [Fact]
        public void ReadSkeleton_FindsEachBoneByItsMarker()
        {
            forge.AssertReadSkeletonFindsEachBoneByItsMarker(rig);
        }

        [Fact]
        public void ReadMaterial_FillsItsReferences()
        {
            arxForm.acMatStruct m = forge.ReadMaterial(skin);

            Assert.Equal(new[] { "0ABC0105", "85C817C3", "00005111", "0ABC0106", "00005333", "00005444", "00005555" },
                         new[] { m.fileID, m.resType, m.shaderRef, m.matSetRefA, m.matSetRefB, m.unkRefA, m.unkRefB });
        }

        [Fact]
        public void FindMaterial_FollowsTheTextureSetAndMaterialInfoToTheTextures()
        {
            Tree t = forge.Browse();

            string[] found = null;
            Quietly(() => found = ArchiveLoader.findMaterial(t.Node(skin)));

            string dir = arxForm.tempDir + @"\DataPC.forge\";
            Assert.Equal(new[] { dir + "Wall_Diff.DDS", dir + "Wall_Bump.DDS", "00000000" }, found);
            Assert.Equal(Pixels, File.ReadAllBytes(found[0]).Skip(128).ToArray());
            Assert.Equal("Wall_Set", arxForm.arxTexSetName);
            Assert.Equal("Unnamed_0000", arxForm.arxMatInfoName);
            Assert.Equal("Wall_Diff", arxForm.arxTexMapName);
        }

        [Fact]
        public void SingleResourceDatafile_ShowsItsResourceUnderTheDatafileWithTheMenuOfItsType()
        {
            AcsReaderTests.AssertSingleResourceDatafileShowsItsResource("pop");
        }

        [Theory]
        [InlineData("findMaterial"), InlineData("readMaterial"), InlineData("readModel"), InlineData("readSkeleton")]
        public void ReadingAnEntryCutShort_Throws_AndLeavesTheDatafileFree(string reader)
        {
            AcsReaderTests.AssertEntryCutShortLeavesTheDatafileFree("pop", typeof(ArchiveLoader), reader);
        }

        [Fact]
        public void NotAForge_IsReported()
        {
            AssertNotAForgeIsReported("pop");
        }

        [Fact]
        public void UncompressedDatafile_IsReported()
        {
            AssertUncompressedDatafileIsReported("pop");
        }
    }
}
