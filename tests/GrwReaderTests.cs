/*
 * Tests the grw reader end to end. Each test writes a forge with GrwFhForge and opens it through
 * the main window's tree. It then calls the reader, either createDDS and findMaterial or the
 * form's private arxRead methods by name, and checks the files, node tags and static structures
 * that come out. The constructor builds one shared set of entries and writes them to grw.forge: a
 * DXT3 texture whose top mip lives in a second texture entry, a model, a skeleton, a material
 * pointing at a texture set, and a second datafile holding one more texture. Several tests
 * overwrite that forge with their own before browsing. The reader works through static arxForm
 * state (tempDir, lstData, the model, skeleton and material structs), so the class sits in the
 * "forms" collection and puts lstData back on disposal.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using FreeImageAPI;
using Xunit;
using static ARchive_neXt.Tests.GrwFhForge;

namespace ARchive_neXt.Tests
{
    /// <summary>The grw reader (ArchiveAssetReader), driven through the main window's own paths.</summary>
    [Collection("forms")]
    public class GrwReaderTests : IDisposable
    {
        /// <summary>
        /// Written into the forge header and expected back as the ImageIndex of both the datafile
        /// node and every entry node.
        /// </summary>
        private const int Version = 27;
        /// <summary>
        /// Thirty-two pixel bytes, 1 to 32; with the 64 TopMip bytes before them they make a
        /// 96-byte DDS body, which is the linear size the header must carry.
        /// </summary>
        private static readonly byte[] Pixels = Enumerable.Range(1, 32).Select(i => (byte)i).ToArray();
        /// <summary>
        /// Repeats 100..107, so these bytes never equal Pixels and the body's order, top mip first
        /// and then pixels, can be checked byte by byte.
        /// </summary>
        private static readonly byte[] TopMip = Enumerable.Range(0, 64).Select(i => (byte)(100 + i % 8)).ToArray();
        /// <summary>
        /// Sixteen bytes, 200..215: the whole body of the 2x2 moss texture, which lists no mips.
        /// </summary>
        private static readonly byte[] MossPixels = Enumerable.Range(200, 16).Select(i => (byte)i).ToArray();

        private readonly string gameDir = TestSupport.NewTempDir();
        private readonly arxForm form = TestSupport.NewForm();
        /// <summary>
        /// tempDir and lstData are static on arxForm; lstData is kept here so Dispose can put it
        /// back after the tests that replace it.
        /// </summary>
        private readonly string tempDir = arxForm.tempDir;
        private readonly List<string>[] lstData = arxForm.lstData;

        private readonly Entry tex, mip, model, skel, mtl, tset, moss;
        private readonly Datafile data, extra;

        public GrwReaderTests()
        {
            // tex lists mip's ID in its top-mip list, so createDDS has to find mip and write its
            // bytes first; the header's mip count becomes 2, one listed ID plus one.
            tex = new Entry(0x6600000000000001, Texture, "rock_diffuse", TexturePayload(8, 4, 3, new[] { 0x6600000000000002L }, Pixels));
            // mip's payload is an Int32 length, the 64 top-mip bytes and nine trailing bytes.
            mip = new Entry(0x6600000000000002, Texture, "rock_diffuse_top", Bytes(w => { w.Write(TopMip.Length); w.Write(TopMip); w.Write(new byte[9]); }));
            model = new Entry(0x6600000000000003, Model, "rock", ModelPayload());
            skel = new Entry(0x6600000000000004, Skeleton, "rock_skel", SkeletonPayload());
            mtl = new Entry(0x6600000000000005, Material, "rock_mtl", Bytes(w =>
            {
                // A shader reference ID and then the texture set's ID, each after a two-byte
                // field; they are read back as shaderRef and matSetRefA.
                w.Write((short)0); w.Write(0x66000000000000A1L); w.Write((short)0); w.Write(0x6600000000000006L);
            }));
            tset = new Entry(0x6600000000000006, TextureSet, "rock_set", Bytes(w =>
            {
                // The set lists tex, a zero ID and moss, giving findMaterial one texture in the
                // expanded tree, one "NULL" slot and one texture that sits only in another
                // datafile.
                foreach (long id in new[] { tex.Id, 0L, 0x6600000000000007L }) { w.Write((short)0); w.Write(id); }
            }));
            // Format 7 with no mips gives an uncompressed DDS: an all-zero fourCC and a mip count
            // of 1.
            moss = new Entry(0x6600000000000007, Texture, "moss_diffuse", TexturePayload(2, 2, 7, new long[0], MossPixels));
            // grw = true gives each entry the grw flag and pad bytes, so every payload below
            // starts at P+15.
            data = Packed("GrwData", 0x6A00000000000001, true, tex, mip, model, skel, mtl, tset);
            // moss is alone in a second datafile, so finding it needs either that datafile
            // expanded in the tree or the search index.
            extra = Packed("GrwExtra", 0x6A00000000000002, true, moss);
            WriteForge(gameDir, "grw.forge", Version, data, extra);
        }

        public void Dispose()
        {
            // Restores the static index that the FindMaterial tests replace, so later tests in the
            // collection see the original.
            arxForm.lstData = lstData;
            form.Dispose();
            // tempDir is the window's shared static folder; deleting it removes the datafiles and
            // DDS files every test extracts.
            Delete(gameDir, tempDir);
        }

        // ---- the grw payloads (they start at P+15) ----

        /// <summary>@15 Int32 width, Int32 height, 4 bytes, format, 8 bytes, mip count, 14 bytes, the top-mip
        /// list (Int32 n, n x {byte, Int64 ID}), 61 bytes, Int32 size, the pixels.</summary>
        private static byte[] TexturePayload(int width, int height, int format, long[] mips, byte[] pixels)
        {
            return Bytes(w =>
            {
                // The mip count is written as the number of listed IDs plus one for the texture's
                // own level, and zero IDs are counted too.
                w.Write(width); w.Write(height); w.Write(0); w.Write(format); w.Write(0L); w.Write(mips.Length + 1); w.Write(new byte[14]);
                w.Write(mips.Length);
                foreach (long id in mips) { w.Write((byte)0); w.Write(id); }
                // The Int32 before the pixels is their length; the DDS linear size is this plus
                // the top mip's length.
                w.Write(new byte[61]); w.Write(pixels.Length); w.Write(pixels);
            });
        }

        /// <summary>@15 2 bytes, model type, aCount 0, one 82-byte bone, 41 bytes, the model marker, 22 bytes,
        /// vertex size 20, 28 bytes, 1 mesh, 0 shadows, 4 bytes, 0 models, 1 byte, 3 vertices, 1 face, 0,
        /// 15 bytes, one 36-byte mesh record, 0 shadows, 8 bytes, 0, 16 bytes, one material ID.</summary>
        private static byte[] ModelPayload()
        {
            return Bytes(w =>
            {
                // Two-byte field, model type 2, aCount 0 and a bone count of 1.
                w.Write((short)0); w.Write(2); w.Write(0); w.Write(1);
                // The bone is its ID, two Int32 fields, an identity matrix and a short, 82 bytes
                // in all; its ID comes back as boneStruct[0].boneID.
                w.Write(0x6B00000000000001L); w.Write(0x11); w.Write(0x22); Matrix(w, 0, 0, 0); w.Write((short)0);
                // The vertex size 20 after the marker becomes vertTableSize.
                w.Write(new byte[41]); w.Write(ModelMarker); w.Write(new byte[22]); w.Write(20); w.Write(new byte[28]);
                // One mesh, no shadows, a zero Int32, no models and one byte.
                w.Write(1); w.Write(0); w.Write(0); w.Write(0); w.Write((byte)0);
                // The vertex table is given as a byte length: 60 bytes at 20 bytes per vertex give
                // a vertCount of 3.
                w.Write(3 * 20);
                // Each vertex is three shorts of position, 10 bytes, then two shorts of texture
                // coordinates, 20 bytes in all; the first vertex must read back unscaled as 100,
                // -200, 300 and 1000, 2000.
                foreach (short[] v in new[] { new short[] { 100, -200, 300, 1000, 2000 }, new short[] { 0, 0, 0, 0, 0 }, new short[] { 16384, 0, 0, 0, 0 } })
                {
                    w.Write(v[0]); w.Write(v[1]); w.Write(v[2]); w.Write(new byte[10]); w.Write(v[3]); w.Write(v[4]);
                }
                // Faces are also given in bytes: 6 bytes of three UInt16 indices make one face.
                w.Write(6); w.Write((ushort)0); w.Write((ushort)1); w.Write((ushort)2);
                w.Write(0); w.Write(new byte[15]);
                // Mesh count 1, then the 36-byte record from which the reader must produce
                // meshTable (7, 3, 1, 0) and textureIndex 5.
                w.Write(1); w.Write(new byte[12]); w.Write(7); w.Write(0); w.Write(3); w.Write(1); w.Write(0); w.Write(5);
                w.Write(0); w.Write(new byte[8]); w.Write(0); w.Write(new byte[16]);
                // Material count 1; the ID is mtl's, so materialId must hold mtl.Key alone.
                w.Write(1); w.Write(new byte[14]); w.Write(0x6600000000000005L); w.Write(new byte[9]);
            });
        }

        /// <summary>@19 bone count 2, then bones: byte, Int64 ID, bone marker, Int32 link, parent (3 = root,
        /// otherwise a byte then Int64 parent), a byte (2 = 8 bytes follow), the matrix, a byte (0 = 24
        /// bytes follow, 1 or 2 = 101).</summary>
        private static byte[] SkeletonPayload()
        {
            return Bytes(w =>
            {
                // An Int32 0 and then the bone count 2, which puts the count at P+19.
                w.Write(0); w.Write(2);
                w.Write((byte)0); w.Write(0x6C00000000000001L); w.Write(BoneMarker); w.Write(0x0A0A);
                // Parent byte 3 marks the root, read back as "ROOT"; the next byte 0 adds nothing,
                // and the closing 0 is followed by 24 bytes.
                w.Write((byte)3); w.Write((byte)0); Matrix(w, 0, 0, 0); w.Write((byte)0); w.Write(new byte[24]);
                w.Write((byte)0); w.Write(0x6C00000000000002L); w.Write(BoneMarker); w.Write(0x0B0B);
                // Parent byte 1 is followed by the first bone's ID; the next byte 2 requires the 8
                // bytes after it.
                w.Write((byte)1); w.Write(0x6C00000000000001L); w.Write((byte)2); w.Write(new byte[8]);
                // The translation (1.5, 2.5, 3.5) sits in the matrix's fourth row, so M42 reads
                // 2.5; the closing byte 1 means 101 bytes follow.
                Matrix(w, 1.5f, 2.5f, 3.5f); w.Write((byte)1); w.Write(new byte[101]);
            });
        }

        /// <summary>
        /// Only GrwData is expanded here; GrwExtra stays closed.
        /// </summary>
        private TreeNode Browse()
        {
            return GrwFhForge.Browse(form, gameDir, "grw", "grw.forge", "GrwData");
        }

        [Fact]
        public void Browse_ListsTheDatafileAndGroupsItsEntriesByType()
        {
            TreeNode df = Browse();

            Assert.Equal(new[] { "GrwData", "GrwExtra" }, df.Parent.Nodes.Cast<TreeNode>().Select(n => n.Text));
            Assert.Equal(Version, df.ImageIndex);
            Assert.Equal("grw", df.Name);
            Assert.Equal(0, df.Tag);
            // Expanding writes the decompressed datafile to tempDir\grw.forge\GrwData.grw, and it
            // must match the bytes Packed built before compressing.
            Assert.Equal(data.Expanded, File.ReadAllBytes(Path.Combine(tempDir, "grw.forge", "GrwData.grw")));
            // Groups are keyed by extension and come in this order, not in the order of the
            // entries.
            Assert.Equal(new[] { "MTL:Material", "TSET:Texture Set", "MDL:Model", "DDS:Texture", "SKEL:Skeleton" },
                df.Nodes.Cast<TreeNode>().Select(g => g.Name + ":" + g.Text));
            foreach (Tuple<Entry, string> e in new[] { Tuple.Create(tex, "DDS"), Tuple.Create(mip, "DDS"), Tuple.Create(model, "MDL"),
                Tuple.Create(skel, "SKEL"), Tuple.Create(mtl, "MTL"), Tuple.Create(tset, "TSET") })
            {
                TreeNode node = df.Nodes[e.Item2].Nodes.Cast<TreeNode>().Single(n => n.Text == e.Item1.Name);
                Assert.Equal(e.Item1.Key, node.Name);
                // The tag carries code, extension, P, data size and the type as a signed Int32, so
                // Model's 0x0000AD11 stays positive while Material's 0x85C817C3 comes out
                // negative.
                Assert.Equal(e.Item1.Tag("grw", e.Item2), node.Tag);
                Assert.Equal(Version, node.ImageIndex);
            }
        }

        [Fact]
        public void CreateDds_WritesTheHeaderThenTheTopMipThenThePixels()
        {
            TreeNode node = TestSupport.Find(Browse(), "rock_diffuse");
            string listedTag = node.Tag.ToString();
            string path = null;

            Assert.Empty(TestSupport.Answering(() => path = ArchiveAssetReader.createDDS(node)));

            Assert.Equal(tempDir + "\\grw.forge\\rock_diffuse.DDS", path);
            // createDDS replaces the Tag with "DDS," and the file path, and the listed tag moves
            // to ImageKey.
            Assert.Equal("DDS," + path, node.Tag);
            Assert.Equal(listedTag, node.ImageKey);
            // Height 4, width 8, linear size 64 + 32 = 96, mip count 2, and DXT3 for format 3.
            byte[] body = CheckDds(File.ReadAllBytes(path), 4, 8, TopMip.Length + Pixels.Length, 2, "DXT3");
            Assert.Equal(TopMip.Concat(Pixels), body);
        }

        [Fact]
        public void CreateDds_ExpandsTheMipDatafileNamedAfterTheTexture()
        {
            // GrwData now holds only tex; mip lives in an unexpanded datafile named
            // rock_diffuse_Mip0.
            WriteForge(gameDir, "grw.forge", Version, Packed("GrwData", data.DataId, true, tex), Packed("rock_diffuse_Mip0", 0x6A00000000000004, true, mip));
            TreeNode node = TestSupport.Find(Browse(), "rock_diffuse");
            string path = null;

            Assert.Empty(TestSupport.Answering(() => path = ArchiveAssetReader.createDDS(node)));

            Assert.Equal(TopMip.Concat(Pixels), CheckDds(File.ReadAllBytes(path), 4, 8, TopMip.Length + Pixels.Length, 2, "DXT3"));
            // Entry, DDS group, datafile, forge: createDDS must add the mip datafile under the
            // forge node and expand it.
            TreeNode mipData = TestSupport.Find(node.Parent.Parent.Parent, "rock_diffuse_Mip0");
            Assert.Equal("grw", mipData.Name);
            Assert.Equal(mip.Key, TestSupport.Find(mipData, "rock_diffuse_top").Name);
        }

        /// <summary>A forge whose Texture group holds two 8x4 DXT1 textures, red/blue and green/white, then
        /// the entries given. The tree's handle is made, so a new SelectedNode raises AfterSelect.</summary>
        private TreeNode DxtTextures(params Entry[] more)
        {
            // Format 1 is DXT1; each payload is the block data that Ac1FormForge.Dxt1 builds for
            // two colours.
            Entry[] entries = new[]
            {
                new Entry(0x6600000000000011, Texture, "red_blue", TexturePayload(8, 4, 1, new long[0], Ac1FormForge.Dxt1(Ac1FormForge.Red, Ac1FormForge.Blue))),
                new Entry(0x6600000000000012, Texture, "green_white", TexturePayload(8, 4, 1, new long[0], Ac1FormForge.Dxt1(Ac1FormForge.Green, Ac1FormForge.White))),
            };
            WriteForge(gameDir, "grw.forge", Version, Packed("GrwData", data.DataId, true, entries.Concat(more).ToArray()));
            TreeNode group = Browse().Nodes["DDS"];
            Assert.NotEqual(IntPtr.Zero, TestSupport.Get<TreeView>(form, "tvwMain").Handle);
            return group;
        }

        /// <summary>Export All As PNG on the group, into a new folder, shows no message; then the folder
        /// holds the two DXT1 textures as 8x4 PNGs of their colours.</summary>
        private void AssertExportAllAsPngWritesTheDxtTextures(TreeNode group)
        {
            // A fresh folder, so the file list checked below holds only what the export wrote.
            string outDir = Directory.CreateDirectory(Path.Combine(tempDir, "png")).FullName;
            TestSupport.Get<FolderBrowserDialog>(form, "fbdBrowseFolders").SelectedPath = outDir;
            TestSupport.Select(form, group);

            // Runs the Export All As hover handler and then the PNG item's handler; the returned
            // messages must be empty.
            Assert.Empty(Ac1FormForge.Click(form, "tsmiExportAllAs", "tsmiExportAllAs_Click_Hover", "tsmiPNG", "tsmiExportImages_Click"));

            // Sorted, because GetFiles gives no fixed order; the exact pair also proves short_bc7
            // produced no PNG.
            Assert.Equal(new[] { "green_white.png", "red_blue.png" }, Directory.GetFiles(outDir).Select(Path.GetFileName).OrderBy(n => n));
            using (FreeImageBitmap redBlue = FreeImageBitmap.FromFile(Path.Combine(outDir, "red_blue.png")))
            using (FreeImageBitmap greenWhite = FreeImageBitmap.FromFile(Path.Combine(outDir, "green_white.png")))
            {
                TextureFormTests.AssertImage((Bitmap)redBlue, 8, 4, Ac1FormForge.Red, Ac1FormForge.Blue);
                TextureFormTests.AssertImage((Bitmap)greenWhite, 8, 4, Ac1FormForge.Green, Ac1FormForge.White);
            }
        }

        [Fact]
        public void ExportAllAsPng_BuildsTheTexturesNeverViewed()
        {
            AssertExportAllAsPngWritesTheDxtTextures(DxtTextures());
        }

        [Fact]
        public void ExportAllAsPng_PassesOverAViewedTextureThatGotNoFile_AndTheWindowStaysUsable()
        {
            // BC7 data shorter than its top level: texconv writes no dx9_ copy, the view shows the placeholder
            TreeNode group = DxtTextures(new Entry(0x6600000000000013, Texture, "short_bc7", TexturePayload(8, 4, 9, new long[0], new byte[16])));
            // Viewing short_bc7 first leaves a texture that was viewed but has no file, and that
            // must show no message.
            Assert.Empty(TestSupport.Answering(() => TestSupport.Select(form, TestSupport.Find(group, "short_bc7"))));

            AssertExportAllAsPngWritesTheDxtTextures(group);

            // The window must still respond afterwards: selecting another texture puts its name in
            // the status label.
            Assert.Empty(TestSupport.Answering(() => TestSupport.Select(form, TestSupport.Find(group, "red_blue"))));
            Assert.Equal("Viewing... red_blue", TestSupport.Get<ToolStripStatusLabel>(form, "tsslProgressMessage").Text);
        }

        [Fact]
        public void ReadModel_FillsBonesVerticesFacesMeshesAndMaterials()
        {
            TreeNode node = TestSupport.Find(Browse(), "rock");

            // arxReadModel is private, so it is called by name; it fills the static
            // arxForm.acModel.
            Assert.Empty(TestSupport.Answering(() => TestSupport.Call(form, "arxReadModel", node)));

            arxForm.acModelStruct m = arxForm.acModel;
            Assert.Equal(model.Key, m.fileID);
            Assert.Equal("0000AD11", m.fileType);
            Assert.Equal(1, m.boneCount);
            Assert.Equal("6B00000000000001", m.boneStruct[0].boneID);
            Assert.Equal(20, m.vertTableSize);
            Assert.Equal(3, m.vertCount);
            Assert.Equal(new float[] { 100, -200, 300, 1000, 2000 },
                new[] { m.vertData[0].vertex.X, m.vertData[0].vertex.Y, m.vertData[0].vertex.Z, m.vertData[0].tVert.X, m.vertData[0].tVert.Y });
            Assert.Equal(1, m.faceCount);
            Assert.Equal(1, m.meshCount);
            Assert.Equal(new float[] { 7, 3, 1, 0 }, new[] { m.meshData[0].meshTable.X, m.meshData[0].meshTable.Y, m.meshData[0].meshTable.Z, m.meshData[0].meshTable.W });
            Assert.Equal(5, m.meshData[0].textureIndex);
            Assert.Equal(new[] { mtl.Key }, m.materialId);
        }

        [Fact]
        public void ReadSkeletonAndMaterial_FillTheBonesAndTheMaterialReferences()
        {
            TreeNode df = Browse();

            Assert.Empty(TestSupport.Answering(() =>
            {
                TestSupport.Call(form, "arxReadSkeleton", TestSupport.Find(df, "rock_skel"));
                TestSupport.Call(form, "arxReadMaterial", TestSupport.Find(df, "rock_mtl"));
            }));

            // The flag must still be false after both reads.
            Assert.False(TestSupport.Get<bool>(form, "notYetImplemented"));
            arxForm.acSkeletonStruct[] bones = arxForm.skeletonStruct;
            Assert.Equal(new[] { "6C00000000000001", "6C00000000000002" }, bones.Select(b => b.boneID));
            Assert.Equal(new[] { "ROOT", "6C00000000000001" }, bones.Select(b => b.parent));
            // Links written as Int32 0x0A0A and 0x0B0B come back as eight hex digits.
            Assert.Equal(new[] { "00000A0A", "00000B0B" }, bones.Select(b => b.linkTo));
            Assert.Equal(2.5f, bones[1].boneMatrix.M42);
            Assert.Equal(mtl.Key, arxForm.matStruct.fileID);
            Assert.Equal("85C817C3", arxForm.matStruct.resType);
            Assert.Equal("66000000000000A1", arxForm.matStruct.shaderRef);
            Assert.Equal(tset.Key, arxForm.matStruct.matSetRefA);
        }

        [Fact]
        public void FindMaterial_ResolvesTexturesFromTheTreeAndFromTheSearchIndex()
        {
            TreeNode df = Browse();
            // Sixteen empty lists replace the static search index, and only list 11 gets a record,
            // the one holding moss.
            arxForm.lstData = Enumerable.Range(0, 16).Select(i => new List<string>()).ToArray();
            // Fields split by ';': code, forge, datafile, the stored offset and length, the entry
            // key, two fields given as x, and the entry's Record offset in the expanded datafile.
            arxForm.lstData[11].Add("grw;grw.forge;GrwExtra;" + extra.Offset + ";" + extra.Stored.Length + ";" + moss.Key + ";x;x;" + moss.Record);
            TestSupport.Select(form, df.Parent);
            string[] found = null;

            Assert.Empty(TestSupport.Answering(() => found = ArchiveAssetReader.findMaterial(mtl.Key, df)));

            // moss, found through the index, is written straight into tempDir and named after its
            // datafile GrwExtra, not after the entry; the zero ID gives "NULL".
            Assert.Equal(new[] { tempDir + "\\grw.forge\\rock_diffuse.DDS", "NULL", tempDir + "\\GrwExtra.DDS" }, found);
            Assert.Equal("rock_set", arxForm.arxTexSetName);
            // 2x2, linear size 16, one mip and an all-zero fourCC.
            Assert.Equal(MossPixels, CheckDds(File.ReadAllBytes(found[2]), 2, 2, MossPixels.Length, 1, "\0\0\0\0"));
        }

        [Fact]
        public void FindMaterial_ATextureFoundNeitherInTheTreeNorInTheSearchIndex_IsNull()
        {
            TreeNode df = Browse();                                 // moss_diffuse's datafile is not expanded
            arxForm.lstData = Enumerable.Range(0, 16).Select(i => new List<string>()).ToArray();
            TestSupport.Select(form, df.Parent);
            string[] found = null;

            // With an empty index and GrwExtra unexpanded, moss resolves to "NULL".
            Assert.Empty(TestSupport.Answering(() => found = ArchiveAssetReader.findMaterial(mtl.Key, df)));

            Assert.Equal(new[] { tempDir + "\\grw.forge\\rock_diffuse.DDS", "NULL", "NULL" }, found);
        }

        [Fact]
        public void CreateDds_SkipsTheZeroIdsOfTheMipList()
        {
            // The mip list is [0, mip.Id]: the zero must be passed over while mip is still found.
            Entry mixed = new Entry(0x6600000000000021, Texture, "mixed_mips", TexturePayload(8, 4, 3, new[] { 0L, mip.Id }, Pixels));
            WriteForge(gameDir, "grw.forge", Version, Packed("GrwData", data.DataId, true, mixed, mip));
            TreeNode node = TestSupport.Find(Browse(), "mixed_mips");
            string path = null;

            Assert.Empty(TestSupport.Answering(() => path = ArchiveAssetReader.createDDS(node)));

            // The header's mip count of 3 comes straight from the payload's count (two IDs plus
            // one), while the body holds only mip's bytes and the pixels.
            Assert.Equal(TopMip.Concat(Pixels), CheckDds(File.ReadAllBytes(path), 4, 8, TopMip.Length + Pixels.Length, 3, "DXT3"));
        }

        [Fact]
        public void CreateDds_OfATextureCutShort_WritesNoFile_AndKeepsTheNodesTag()
        {
            Entry cut = new Entry(0x6600000000000023, Texture, "cut_diffuse", Bytes(w => { w.Write(8); w.Write(4); }));   // the datafile ends here
            WriteForge(gameDir, "grw.forge", Version, Packed("GrwData", data.DataId, true, tex, cut));
            TreeNode node = TestSupport.Find(Browse(), "cut_diffuse");
            string path = null;

            List<string> shown = TestSupport.Answering(() => path = ArchiveAssetReader.createDDS(node));

            Assert.StartsWith("Image Read Error: Error reading the image file!", shown.Single());
            // On failure createDDS returns an empty path and shows one "Image Read Error" message.
            Assert.Equal("", path);
            Assert.Equal(cut.Tag("grw", "DDS"), node.Tag);
            Assert.False(File.Exists(Path.Combine(tempDir, "grw.forge", "cut_diffuse.DDS")));
        }

        [Theory]
        [InlineData("arxReadModel", Model)]
        [InlineData("arxReadSkeleton", Skeleton)]
        [InlineData("arxReadMaterial", Material)]
        public void AReaderThatRunsOffTheEndOfTheDatafile_LeavesTheDatafileClosed(string reader, uint type)
        {
            // model: 3 bones announced; skeleton: 1 bone cut after its first byte; material: the header only
            Entry cut = new Entry(0x6600000000000022, type, "cut", Bytes(w =>
            {
                if (type == Model) { w.Write((short)0); w.Write(2); w.Write(0); w.Write(3); }
                if (type == Skeleton) { w.Write(0); w.Write(1); w.Write((byte)0); }
            }));
            // cut is the last entry, so its short payload is followed by the end of the expanded
            // datafile and the reader hits end of stream rather than the next entry.
            WriteForge(gameDir, "grw.forge", Version, Packed("GrwData", data.DataId, true, tex, mip, cut));
            TreeNode node = TestSupport.Find(Browse(), "cut");

            // The EndOfStreamException must reach the caller without any message box.
            Assert.Empty(TestSupport.Answering(() => Assert.Throws<EndOfStreamException>(() => TestSupport.Call(form, reader, node))));

            // FileShare.None fails while any other handle is open, so this succeeds only if the
            // reader closed GrwData.grw despite the exception.
            new FileStream(Path.Combine(tempDir, "grw.forge", "GrwData.grw"), FileMode.Open, FileAccess.Read, FileShare.None).Dispose();
        }

        /// <summary>
        /// This check is shared with the fh tests; grw passes its own code.
        /// </summary>
        [Fact]
        public void ReadForge_ReportsAFileThatIsNotAForge()
        {
            AssertNotAForgeIsReported(form, gameDir, "grw");
        }

        /// <summary>
        /// grw passes its own code, version and data ID to the shared check, and the datafile is
        /// named "Loose".
        /// </summary>
        [Fact]
        public void ExpandDatafile_ReportsADatafileThatIsNotCompressed()
        {
            AssertUncompressedDatafileIsReported(form, gameDir, tempDir, "grw", Version, 0x6A00000000000003, "Loose");
        }
    }
}
