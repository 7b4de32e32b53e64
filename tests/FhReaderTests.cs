/*
 * These tests write a forge file into a fresh temporary game directory and drive the main window
 * against it through its own browsing, extraction, model, export and error paths. The forge holds
 * one packed datafile with five typed entries and one unnamed raw datafile. Each test instance
 * gets its own directory and form from the field initializers and the constructor, and Dispose
 * removes both directories. Results are read back from tree nodes, files under the form's temp
 * directory, the static model structure, and the list of messages that TestSupport.Answering
 * returns.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;
using static ARchive_neXt.Tests.GrwFhForge;

namespace ARchive_neXt.Tests
{
    /// <summary>The fh reader (DatafileReader), driven through the main window's own paths.</summary>
    [Collection("forms")]
    public class FhReaderTests : IDisposable
    {
        /// <summary>
        /// Written into the forge header by WriteForge, and expected back as the datafile node's
        /// ImageIndex.
        /// </summary>
        private const int Version = 29;
        /// <summary>
        /// The bytes 1 to 32 make the first texture's pixel block, so a copy taken from a shifted
        /// offset would fail the byte-for-byte comparison.
        /// </summary>
        private static readonly byte[] Pixels = Enumerable.Range(1, 32).Select(i => (byte)i).ToArray();
        /// <summary>
        /// The bytes 50 to 57 make the pixel block of the texture in the second layout.
        /// </summary>
        private static readonly byte[] NormalPixels = Enumerable.Range(50, 8).Select(i => (byte)i).ToArray();

        private readonly string gameDir = TestSupport.NewTempDir();
        private readonly arxForm form = TestSupport.NewForm();
        /// <summary>
        /// Field initializers run in textual order, so this static is read only after NewForm has
        /// returned.
        /// </summary>
        private readonly string tempDir = arxForm.tempDir;

        private readonly Entry tex, tex2, model, skel, mtl;
        private readonly Datafile data;

        public FhReaderTests()
        {
            // DDS @13: 4 bytes, format, 72 bytes, Int32 size, pixels, width, height, 12 bytes, mip count
            tex = new Entry(0x7700000000000001, Texture, "stone_diffuse", Bytes(w =>
            {
                // Format 3, a pixel count, the pixels, then 8 and 4 and a mip count of 3; the DDS
                // test expects these values back in the header, with format 3 appearing as "DXT3".
                w.Write(0); w.Write(3); w.Write(new byte[72]); w.Write(Pixels.Length); w.Write(Pixels);
                w.Write(8); w.Write(4); w.Write(new byte[12]); w.Write(3);
            }));
            // DDS_2 @13: 24 bytes, Int32 size, pixels, width, height, 12 bytes, mip count, 9 bytes, format
            tex2 = new Entry(0x7700000000000002, Texture2, "stone_normal", Bytes(w =>
            {
                w.Write(new byte[24]); w.Write(NormalPixels.Length); w.Write(NormalPixels);
                // The format field here is the trailing 0, which the second-layout test expects as
                // four zero bytes in the header's format code.
                w.Write(4); w.Write(2); w.Write(new byte[12]); w.Write(1); w.Write(new byte[9]); w.Write(0);
            }));
            model = new Entry(0x7700000000000003, Model, "stone", ModelPayload());
            skel = new Entry(0x7700000000000004, Skeleton, "stone_skel", new byte[8]);
            mtl = new Entry(0x7700000000000005, Material, "stone_mtl", new byte[8]);
            // Expanded on this datafile is the byte image that the browse test expects to be
            // extracted to the temp directory.
            data = Packed("FhData", 0x7A00000000000001, false, tex, tex2, model, skel, mtl);
            Datafile hidden = Raw("Hidden", 0x7A00000000000002, new byte[16]);
            // Marked unnamed so that the browse test can check that such datafiles are left out of
            // the tree.
            hidden.Unnamed = true;
            WriteForge(gameDir, "fh.forge", Version, data, hidden);
        }

        public void Dispose()
        {
            form.Dispose();
            Delete(gameDir, tempDir);
        }

        /// <summary>@13 aCount 0, one 80-byte bone, type switch 3, 8 + 10 bytes, the model marker, 4 + 8
        /// bytes, vertex size 32, block sizes b..f (4, 0, 0, 0, 0), 16 bytes, g, LOD count 1, i, 1 mesh,
        /// 1 shadow, 12 + 4 bytes, b bytes, the 32-byte mesh record, 28 bytes, the shadow record, 28 bytes.</summary>
        private static byte[] ModelPayload()
        {
            return Bytes(w =>
            {
                // An aCount of 0, then a bone count of 1, which the model test reads back as
                // boneCount.
                w.Write(0); w.Write(1);
                // The bone ID is written as a 64-bit value, and the model test expects it back as
                // the hex string "7B00000000000001".
                w.Write(0x7B00000000000001L); w.Write(0x11); w.Write(0x22); Matrix(w, 0, 0, 0);
                w.Write((byte)3); w.Write(0L); w.Write(new byte[10]); w.Write(ModelMarker);
                // The 32 written last becomes vertTableSize.
                w.Write(0); w.Write(new byte[8]); w.Write(32);
                w.Write(4); w.Write(0); w.Write(0); w.Write(0); w.Write(0); w.Write(new byte[16]);
                // Includes the LOD count of 1, the one mesh and the one shadow, which set
                // meshCount and shadowCount.
                w.Write(0); w.Write(1); w.Write(0); w.Write(1); w.Write(1); w.Write(new byte[12]); w.Write(0);
                w.Write(new byte[4]);
                // The mesh record: 10, 20, 30 and 40 are expected as meshTable X to W, and 2 is
                // expected as textureIndex.
                w.Write(0); w.Write(10); w.Write(20); w.Write(30); w.Write(40); w.Write(2); w.Write(new byte[8]); w.Write(new byte[28]);
                // The shadow record has the same shape, with 50 to 80 as its table and 9 as its
                // textureIndex.
                w.Write(0); w.Write(50); w.Write(60); w.Write(70); w.Write(80); w.Write(9); w.Write(new byte[8]); w.Write(new byte[28]);
            });
        }

        private TreeNode Browse()
        {
            return GrwFhForge.Browse(form, gameDir, "fh", "fh.forge", "FhData");
        }

        [Fact]
        public void Browse_ListsTheNamedDatafilesAndGroupsTheEntriesByType()
        {
            TreeNode df = Browse();

            // Only the named datafile is listed; the hidden one must not appear beside it.
            Assert.Equal(new[] { "FhData" }, df.Parent.Nodes.Cast<TreeNode>().Select(n => n.Text));   // -1/-1 names are not listed
            Assert.Equal(Version, df.ImageIndex);
            Assert.Equal("fh", df.Name);
            Assert.Equal(0, df.Tag);
            Assert.Equal(data.Expanded, File.ReadAllBytes(Path.Combine(tempDir, "fh.forge", "FhData.fh")));
            // The group nodes must match exactly in this order, with each group's name being the
            // entry type key.
            Assert.Equal(new[] { "MTL:Material", "MDL:Model", "DDS:Texture", "DDS_2:Texture (second layout)", "SKEL:Skeleton" },
                df.Nodes.Cast<TreeNode>().Select(g => g.Name + ":" + g.Text));
            foreach (Tuple<Entry, string> e in new[] { Tuple.Create(tex, "DDS"), Tuple.Create(tex2, "DDS_2"), Tuple.Create(model, "MDL"),
                Tuple.Create(skel, "SKEL"), Tuple.Create(mtl, "MTL") })
            {
                TreeNode node = df.Nodes[e.Item2].Nodes.Cast<TreeNode>().Single();
                Assert.Equal(e.Item1.Name, node.Text);
                Assert.Equal(e.Item1.Key, node.Name);
                // Each entry node's Tag must equal the one that Entry.Tag builds for the "fh" game
                // and the group key.
                Assert.Equal(e.Item1.Tag("fh", e.Item2), node.Tag);
            }
        }

        [Fact]
        public void CreateDds_WritesTheHeaderAndThePixels()
        {
            TreeNode node = TestSupport.Find(Browse(), "stone_diffuse");
            string listedTag = node.Tag.ToString();
            string path = null;

            // An empty list from Answering means the call showed no messages.
            Assert.Empty(TestSupport.Answering(() => path = DatafileReader.createDDS(node)));

            Assert.Equal(tempDir + "\\fh.forge\\stone_diffuse.DDS", path);
            // After extraction the node's Tag is rewritten to the type plus the file path, and the
            // tag that was listed before is kept in ImageKey.
            Assert.Equal("DDS," + path, node.Tag);
            Assert.Equal(listedTag, node.ImageKey);
            Assert.Equal(Pixels, CheckDds(File.ReadAllBytes(path), 4, 8, Pixels.Length, 3, "DXT3"));
        }

        [Fact]
        public void CreateDds_ReadsTheSecondLayout()
        {
            TreeNode node = TestSupport.Find(Browse(), "stone_normal");
            string path = null;

            Assert.Empty(TestSupport.Answering(() => path = DatafileReader.createDDS(node)));

            // In the second layout, the type key serves as the file extension.
            Assert.Equal(tempDir + "\\fh.forge\\stone_normal.DDS_2", path);
            Assert.Equal(NormalPixels, CheckDds(File.ReadAllBytes(path), 2, 4, NormalPixels.Length, 1, "\0\0\0\0"));
        }

        [Fact]
        public void ReadModel_FillsTheBonesAndTheMeshTables()
        {
            TreeNode node = TestSupport.Find(Browse(), "stone");

            // Reaches the form's member by name, and the result is then read from the static
            // acModel.
            Assert.Empty(TestSupport.Answering(() => TestSupport.Call(form, "arxReadModel", node)));

            arxForm.acModelStruct m = arxForm.acModel;
            Assert.Equal(model.Key, m.fileID);
            Assert.Equal("0000AD11", m.fileType);
            Assert.Equal(3, m.typeSwitch);
            Assert.Equal(1, m.boneCount);
            Assert.Equal("7B00000000000001", m.boneStruct[0].boneID);
            Assert.Equal(32, m.vertTableSize);
            Assert.Equal(1, m.meshCount);
            Assert.Equal(new float[] { 10, 20, 30, 40 }, new[] { m.meshData[0].meshTable.X, m.meshData[0].meshTable.Y, m.meshData[0].meshTable.Z, m.meshData[0].meshTable.W });
            Assert.Equal(2, m.meshData[0].textureIndex);
            Assert.Equal(1, m.shadowCount);
            Assert.Equal(new float[] { 50, 60, 70, 80 }, new[] { m.shadowData[0].meshTable.X, m.shadowData[0].meshTable.Y, m.shadowData[0].meshTable.Z, m.shadowData[0].meshTable.W });
            Assert.Equal(9, m.shadowData[0].textureIndex);
        }

        [Fact]
        public void A_viewed_model_exports_as_OBJ_what_was_read_its_mesh_without_geometry()
        {
            TreeNode node = TestSupport.Find(Browse(), "stone");
            string obj = Path.Combine(gameDir, "stone.obj");
            // Reading Handle creates the tree view's window handle before the node is selected.
            Assert.NotEqual(IntPtr.Zero, TestSupport.Get<TreeView>(form, "tvwMain").Handle);
            Assert.Empty(TestSupport.Answering(() => TestSupport.Select(form, node)));

            Assert.Empty(Ac1FormForge.Click(form, "tsmiModelsExportAs", "tsmiExportAs_Click_Hover", "tsmiOBJ", "tsmiExportModels_Click", obj));

            // Only count comments, group lines and face lines are kept, and lines starting with "#
            // Exported" are dropped. Since the model has no geometry, no "f " line is expected.
            Assert.Equal(new[] { "# 0 vertices", "# 0 texture coordinates", "g stone_0", "# 40 triangles" },
                         File.ReadAllLines(obj).Where(l => l.StartsWith("# ") && !l.StartsWith("# Exported") || l.StartsWith("g ") || l.StartsWith("f ")));
        }

        [Fact]
        public void ReadSkeleton_IsReportedAsNotYetImplemented()
        {
            TreeNode node = TestSupport.Find(Browse(), "stone_skel");

            // The messages shown during the call are returned and compared below.
            List<string> shown = TestSupport.Answering(() => TestSupport.Call(form, "arxReadSkeleton", node));

            Assert.Equal(new[] { "Not Yet Implemented: Not yet implemented!" }, shown);
            Assert.True(TestSupport.Get<bool>(form, "notYetImplemented"));
        }

        [Fact]
        public void Browse_ListsASingleCaptureFileUnderItsDatafile_WithTheMenuOfItsType()
        {
            // The type of a capture file is taken from the four characters that follow the leading
            // short.
            byte[] capture = Bytes(w => { w.Write((short)0); w.Write("SKEL".ToCharArray()); w.Write(new byte[16]); });
            byte[] stored = Bytes(w =>                             // one block of one chunk stored as is
            {
                // A block header for one block holding one chunk. The equal sizes on the next line
                // mark that chunk as stored as is.
                w.Write(BlockMarker); w.Write((short)0); w.Write((byte)1); w.Write((short)1); w.Write((short)1); w.Write((short)1);
                w.Write((ushort)capture.Length); w.Write((ushort)capture.Length); w.Write(0); w.Write(capture); w.Write(0L);
            });
            WriteForge(gameDir, "fh.forge", Version, Raw("FhCap", 0x7A00000000000004, stored));

            TreeNode node = GrwFhForge.Browse(form, gameDir, "fh", "fh.forge", "FhCap").Nodes.Cast<TreeNode>().Single();

            // Name, Text and Tag are the capture type, the datafile name and the type again.
            Assert.Equal(new[] { "SKEL", "FhCap", "SKEL" }, new[] { node.Name, node.Text, node.Tag });
            // The node shares the form's static skeleton menu instead of receiving a copy.
            Assert.Same(arxForm.arxSkeletons, node.ContextMenuStrip);
        }

        [Fact]
        public void ReadForge_ReportsAFileThatIsNotAForge()
        {
            // The shared helper checks the report for a file that is not a forge, using the "fh"
            // game key.
            AssertNotAForgeIsReported(form, gameDir, "fh");
        }

        [Fact]
        public void ExpandDatafile_ReportsADatafileThatIsNotCompressed()
        {
            // The shared helper writes an uncompressed datafile with this ID and expects a report
            // that includes the word passed last.
            AssertUncompressedDatafileIsReported(form, gameDir, tempDir, "fh", Version, 0x7A00000000000003, "This");
        }
    }
}
