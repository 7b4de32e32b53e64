/*
 * Tests that drive the tfs reader through a form's tree, over a forge archive that AcsPopTfsForge
 * assembles from hand-written entry bytes. The constructor adds a texture, a model, a skeleton and
 * a material. The shared forge assertions then check browsing, DDS output and the three readers
 * against the values written here. The remaining tests change the written forge file through
 * BrowseChanged, or add truncated entries. They check what is reported and that the extracted
 * datafile is not left open. Because of the named xUnit collection, these tests run one at a time
 * with the other tests in that collection.
 */
using System;
using System.Collections.Generic;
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
        /// <summary>
        /// SkinId is both the material entry's id and the model's first material reference, and the
        /// material points to SetId, so the readers' hex strings can be checked against these
        /// constants.
        /// </summary>
        private const int DiffId = 0x0DEF0101, BodyId = 0x0DEF0103, RigId = 0x0DEF0104, SkinId = 0x0DEF0105, SetId = 0x0DEF0106;
        /// <summary>
        /// Eight bytes, 201 through 208; CreateDDS expects these same bytes after the header.
        /// </summary>
        private static readonly byte[] Pixels = Enumerable.Range(1, 8).Select(i => (byte)(200 + i)).ToArray();

        /// <summary>
        /// xUnit builds a new instance for each test, so entries added inside a test never reach
        /// the others.
        /// </summary>
        private readonly AcsPopTfsForge forge = new AcsPopTfsForge("tfs");
        private readonly Entry diff, body, rig, skin;

        public TfsReaderTests()
        {
            // The 16 and 2 come back as the DDS width and height.
            diff = forge.Add(DiffId, Dds, "Wall_Diff", w => PopTexture(w, 16, 2, 7, Pixels));
            body = forge.Add(BodyId, Mdl, "Wall", w =>
            {
                w.Write(2); Pad(w, 2); w.Write(0);                               // model type, no A blocks
                w.Write(1); w.Write(0x0B0B0B01); w.Write(0x11); w.Write(0x12);  // one bone
                // The diagonal of 4 is written here, and the model test expects M11 of 0.25, its
                // reciprocal.
                Floats(w, 4, 0, 0, 0, 0, 4, 0, 0, 0, 0, 4, 0, 0, 0, 0, 1);
                Pad(w, 6); w.Write(0xFC9E1595);
                // The returned action is invoked just before the material list is written, so the
                // offset lands on that list.
                Action materials = Relative(w);                                  // offset of the material list
                // The vertex size of 40 must match the bytes Vertex40 writes; the face bytes are 6
                // because there are three ushort indices.
                Pad(w, 4); w.Write(40); w.Write(3 * 40); w.Write(6); Pad(w, 12);     // vertex size, vertex and face bytes
                w.Write(1); w.Write(0); w.Write(0);                              // one mesh, no shadow mesh, skin offset
                // The first vertex's UV of (0.5, 0.25) is what the model test expects for u and v.
                Vertex40(w, 1, 2, -3, 0.5f, 0.25f);
                Vertex40(w, 1, 0, 0, 1, 0);
                Vertex40(w, 0, 1, 0, 0, 1);
                w.Write((ushort)1); w.Write((ushort)0); w.Write((ushort)2);       // face (0, 1, 2) stored 2nd, 1st, 3rd
                Pad(w, 4); w.Write(0); w.Write(3); w.Write(0); w.Write(1); Pad(w, 4); // mesh: X, Y, Z, W
                Pad(w, 2); w.Write((byte)2); Pad(w, 4); w.Write(new byte[] { 0, 1 }); // the mesh's two bones
                materials();
                // The count of 2 gives two material ids, which the model test expects as
                // "0DEF0105" and "0DEF0F0F".
                Pad(w, 8); w.Write(2); Pad(w, 1); w.Write(SkinId); w.Write(0x0DEF0F0F);
            });
            rig = forge.Add(RigId, Skel, "Wall_Rig", w =>
            {
                Pad(w, 4); w.Write(2);
                PopBone(w, 0x0A01, null, 1f);
                // The second bone names the first as its parent.
                PopBone(w, 0x0A02, 0x0A01, 2.5f);
            });
            skin = forge.Add(SkinId, Mtl, "Wall_Mat", w => { Pad(w, 1); w.Write(SetId); });
        }

        /// <summary>
        /// Writes exactly 40 bytes: 12 for position, 2 pad, 6 in shorts, 4 pad, 8 for UV and 8
        /// literal bytes.
        /// </summary>
        private static void Vertex40(BinaryWriter w, float x, float y, float z, float u, float v)
        {
            Floats(w, x, y, z); Pad(w, 2); w.Write((short)0); w.Write((short)0); w.Write((short)127); Pad(w, 4);
            Floats(w, u, v); w.Write(new byte[] { 1, 0, 0, 0, 255, 0, 0, 0 });
        }

        [Fact]
        public void Browse_ListsTheEntriesOfACompressedDatafileByType()
        {
            Tree t = forge.AssertBrowseListsTheGroups("MTL:Material", "MDL:Model", "DDS:Texture", "SKEL:Skeleton");

            forge.AssertListed(t, Tuple.Create(diff, "DDS"), Tuple.Create(body, "MDL"), Tuple.Create(rig, "SKEL"), Tuple.Create(skin, "MTL"));
        }

        [Fact]
        public void CreateDDS_WritesTheTextureWithItsHeader()
        {
            forge.AssertCreateDDSWritesTheTextureWithItsHeader(ArchiveExtractor4.createDDS, diff, width: 16, height: 2,
                                                               mipCount: 2, formatFlags: 0x40, fourCC: "\0\0\0\0", pixels: Pixels);
        }

        [Fact]
        public void ReadModel_FillsMeshesVerticesFacesAndMaterials()
        {
            arxForm.acModelStruct m = forge.AssertReadModelFillsMeshesVerticesFacesAndMaterials(body, boneId: "0B0B0B01",
                boneTransformM11: 0.25f, vertexSize: 40, u: 0.5f, v: 0.25f, materialIds: new[] { "0DEF0105", "0DEF0F0F" });
            // These are the two bytes written after the mesh's bone count.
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

            // fileID and matSetRefA come from SkinId and SetId; resType is checked as given.
            Assert.Equal(new[] { "0DEF0105", "85C817C3", "0DEF0106" }, new[] { m.fileID, m.resType, m.matSetRefA });
            Assert.Null(m.shaderRef);
        }

        /// <summary>
        /// Browses the forge as Browse does, with the forge file's bytes first given to change; the datafile is the
        /// last thing in the file, from DataAt.
        /// </summary>
        private Tree BrowseChanged(Func<byte[], byte[]> change)
        {
            Tree t = new Tree { Form = TestSupport.NewForm() };
            string gameDir = TestSupport.NewTempDir();
            TestSupport.NewTempDir();
            forge.Write(gameDir, "DataPC.forge");
            string path = Path.Combine(gameDir, "DataPC.forge");
            // The file on disk is rewritten with the changed bytes before the tree looks it up, so
            // browsing sees only the changed version.
            File.WriteAllBytes(path, change(File.ReadAllBytes(path)));
            t.Forge = TestSupport.Find(TestSupport.AddGame(t.Form, gameDir, "tfs"), "DataPC.forge");
            // Answering collects every message shown during the expand, so the tests can assert on
            // errors.
            t.Shown.AddRange(TestSupport.Answering(() => TestSupport.Expand(t.Form, t.Forge)));
            t.Datafile = TestSupport.Find(t.Forge, "Props");
            t.Shown.AddRange(TestSupport.Answering(() => TestSupport.Expand(t.Form, t.Datafile)));
            return t;
        }

        /// <summary>The expanded datafile as the forge stores it: one block of one chunk stored as is.</summary>
        private static byte[] StoredDatafile(byte[] expanded)
        {
            // The 440 pad bytes come before the header; the compressed and expanded lengths are
            // equal, so the chunk holds the bytes as given. As ushorts, these lengths limit it to
            // 65535 bytes.
            return Bytes(w =>
            {
                Pad(w, 440);
                w.Write(0x1004FA9957FBAA33L); w.Write((short)2); w.Write((byte)1); w.Write((short)0); w.Write((short)0);
                w.Write((short)1); w.Write((ushort)expanded.Length); w.Write((ushort)expanded.Length);
                w.Write(0); w.Write(expanded);
                // An 8-byte zero value follows the block.
                w.Write(0L);
            });
        }

        /// <summary>Opening the file for exclusive use throws while a reader still holds it open.</summary>
        private static void AssertNotHeldOpen(string path)
        {
            // FileShare.None makes the open throw an IOException while any other handle is still
            // open; if it succeeds, the handle is closed at once.
            new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.None).Dispose();
        }

        [Fact]
        public void Browse_ListsASingleCaptureFileUnderItsDatafile_WithTheMenuOfItsType()
        {
            byte[] capture = Bytes(w => { w.Write((short)0); w.Write((short)0); w.Write("SKEL".ToCharArray()); Pad(w, 16); });

            // The forge bytes before DataAt are kept, and the datafile is replaced by a single
            // stored chunk holding the capture.
            Tree t = BrowseChanged(f => f.Take(DataAt).Concat(StoredDatafile(capture)).ToArray());

            // No message may be shown for this path.
            Assert.Empty(t.Shown);
            TreeNode node = t.Datafile.Nodes.Cast<TreeNode>().Single();
            // Name and tag both come from the "SKEL" in the capture bytes, while the text is the
            // datafile's name.
            Assert.Equal(new[] { "SKEL", "Props", "SKEL" }, new[] { node.Name, node.Text, node.Tag });
            Assert.Same(arxForm.arxSkeletons, node.ContextMenuStrip);
        }

        [Fact]
        public void ExpandDatafile_CutShort_IsReported_AndLeavesItsTempFileClosed()
        {
            Tree t = BrowseChanged(f => f.Take(f.Length - 8).ToArray());    // the 8 bytes after the last block are missing

            Assert.StartsWith("DATAFILE Error: Error expanding DATAFILE", t.Shown.Single());
            // The expand fails, so the datafile keeps only its "..." placeholder child.
            Assert.Equal("...", t.Datafile.Nodes.Cast<TreeNode>().Single().Text);
            AssertNotHeldOpen(arxForm.tempDir + @"\DataPC.forge\Props.tfs");
        }

        [Fact]
        public void CreateDDS_OfATextureCutShort_WritesNoFile_AndKeepsTheNodesTag()
        {
            // Only 8 bytes follow, so reading the pixels runs past the end.
            Entry cut = forge.Add(0x0DEF0201, Dds, "Cut_Diff", w => { w.Write(16); w.Write(2); });   // the datafile ends here
            Tree t = forge.Browse();
            TreeNode node = t.Node(cut);
            string path = null;

            List<string> shown = TestSupport.Answering(() => path = ArchiveExtractor4.createDDS(node));

            Assert.StartsWith("Image Read Error: Error reading the image file!", shown.Single());
            // On failure createDDS returns an empty string, not null.
            Assert.Equal("", path);
            Assert.Equal(forge.EntryTag(cut, "DDS"), node.Tag);
            Assert.False(File.Exists(arxForm.tempDir + @"\DataPC.forge\Cut_Diff.DDS"));
        }

        [Theory]
        [InlineData("arxReadModel", Mdl)]
        [InlineData("arxReadSkeleton", Skel)]
        [InlineData("arxReadMaterial", Mtl)]
        public void AReaderThatRunsOffTheEndOfTheDatafile_LeavesTheDatafileClosed(string reader, uint type)
        {
            // model: 3 bones announced; skeleton: 1 bone, no bone marker; material: the header only
            Entry cut = forge.Add(0x0DEF0201, type, "Cut", w =>
            {
                if (type == Mdl) { w.Write(2); Pad(w, 2); w.Write(0); w.Write(3); }
                if (type == Skel) { Pad(w, 4); w.Write(1); Pad(w, 8); }
            });
            Tree t = forge.Browse();

            // The reader must let EndOfStreamException escape without showing any message.
            Assert.Empty(TestSupport.Answering(() => Assert.Throws<EndOfStreamException>(() => TestSupport.Call(t.Form, reader, t.Node(cut)))));

            // The datafile must be closed even though the reader threw.
            AssertNotHeldOpen(arxForm.tempDir + @"\DataPC.forge\Props.tfs");
        }

        [Fact]
        public void NotAForge_IsReported()
        {
            // Runs the shared check with this reader's game key.
            AssertNotAForgeIsReported("tfs");
        }

        [Fact]
        public void UncompressedDatafile_IsReported()
        {
            AssertUncompressedDatafileIsReported("tfs");
        }
    }
}
