/*
 * Tests the acs reader, ArchiveExtractor2, by building a forge in memory with AcsPopTfsForge,
 * browsing it through a new window and calling the reader's methods on the tree nodes that result.
 * The constructor adds texture, picture, model, skeleton and material entries to one datafile,
 * "Props". It then starts a second datafile holding only the top mip that the normal map refers
 * to, so reading that texture has to reach across datafiles. The internal static helpers take a
 * forge code, write a forge of stored (uncompressed) chunks, browse it, and check that a reader
 * that throws still closes its datafile.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Xunit;
using static ARchive_neXt.Tests.AcsPopTfsForge;

namespace ARchive_neXt.Tests
{
    /// <summary>The acs reader (ArchiveExtractor2), driven through the window's tree.</summary>
    [Collection("forms")]
    public class AcsReaderTests
    {
        /// <summary>
        /// The IDs differ only in the low byte, and tests compare them as 16-digit hex strings, as
        /// in SkinId.ToString("X16").
        /// </summary>
        private const long TexId = 0x0000ABCD0000EF01, PicId = 0x0000ABCD0000EF02, BodyId = 0x0000ABCD0000EF03,
                           RigId = 0x0000ABCD0000EF04, SkinId = 0x0000ABCD0000EF05, NormId = 0x0000ABCD0000EF06,
                           TopId = 0x0000ABCD0000EF07, BadId = 0x0000ABCD0000EF08;
        /// <summary>
        /// Sixteen distinct bytes, 3, 6, … 48, so a copy that is shifted or cut short fails the
        /// byte comparison.
        /// </summary>
        private static readonly byte[] Pixels = Enumerable.Range(1, 16).Select(i => (byte)(i * 3)).ToArray();
        private static readonly byte[] TopPixels = { 0xA1, 0xA2, 0xA3, 0xA4, 0xA5, 0xA6 };

        private readonly AcsPopTfsForge forge = new AcsPopTfsForge("acs");
        private readonly Entry tex, pic, body, rig, skin, norm, bad;

        public AcsReaderTests()
        {
            // Width 8, height 4, format 5 and no top mip; the CreateDDS fact expects these as
            // width 8, height 4, format flags 4 and "DXT5".
            tex = forge.Add(TexId, Dds, "Rock_Diff", w => Texture(w, 8, 4, 5, 0, Pixels));
            // Its top mip ID is TopId, which is added only after NextDatafile, so it lives in
            // "Rock_Norm_TopMip", not in "Props".
            norm = forge.Add(NormId, Dds, "Rock_Norm", w => Texture(w, 4, 4, 1, TopId, new byte[] { 1, 2, 3 }));
            // 24 bytes of padding, then an Int32 length of 5 and the five image bytes that
            // CreateTGA must write out.
            pic = forge.Add(PicId, Tga, "Logo", w => { Pad(w, 24); w.Write(5); w.Write(new byte[] { 9, 8, 7, 6, 5 }); });
            body = forge.Add(BodyId, Mdl, "Crate", w =>
            {
                w.Write((short)1); Pad(w, 1); w.Write(0);                                   // model type, no A block
                // Bone count 1, then the 64-bit bone ID that the model fact checks as
                // "0000B0B0000000B1".
                w.Write(1); w.Write(0x0000B0B0000000B1L); w.Write(0x11); w.Write(0x12);    // one bone
                // A uniform scale of 2; the model fact expects boneTransformM11 to be 0.5, the
                // reciprocal of this 2.
                Floats(w, 2, 0, 0, 0, 0, 2, 0, 0, 0, 0, 2, 0, 0, 0, 0, 1); Pad(w, 1);
                // The final byte, 20, is the vertex stride; it equals the 20 bytes that Vertex20
                // writes and the vertexSize the model fact passes.
                Pad(w, 41); w.Write(0xFC9E1595); Pad(w, 4); w.Write(3); Pad(w, 11); w.Write((byte)20); // type switch 3
                w.Write(1); Pad(w, 12); w.Write(0); Pad(w, 4); w.Write(3); w.Write(0); w.Write(1); Pad(w, 4); // mesh: X, Y, Z, W
                w.Write(0);                                                                 // no shadow meshes
                // Byte length of the vertex block: three vertices at stride 20 is 60.
                w.Write(3 * 20);
                // The UV pair 100, 200 is what the model fact expects as u and v.
                Vertex20(w, 4, 8, -12, 4, 100, 200);
                Vertex20(w, 2, 0, 0, 1, 101, 201);
                Vertex20(w, 0, 2, 0, 1, 102, 202);
                // The leading 6 is the byte length of the three UInt16 indices of one face.
                w.Write(6); w.Write((ushort)1); w.Write((ushort)0); w.Write((ushort)2);    // face (0, 1, 2) stored 2nd, 1st, 3rd
                w.Write(0); Pad(w, 8); w.Write(1.5f);                                      // no skin blocks, scale
                // One material ID, after 2 bytes; the model fact expects it as SkinId in X16 form.
                w.Write(1); Pad(w, 2); w.Write(SkinId);                                    // material IDs
            });
            bad = forge.Add(BadId, Mdl, "Crate_Bad", w =>
            {
                w.Write((short)1); Pad(w, 1); w.Write(0); w.Write(0);                      // no A block, no bones
                // The ReadModel warning fact expects exactly the message "New switchType found: 5"
                // from this value.
                Pad(w, 41); w.Write(0xFC9E1595); Pad(w, 4); w.Write(5);                    // type switch 5: unknown to the reader
            });
            rig = forge.Add(RigId, Skel, "Crate_Rig", w =>
            {
                // Four bytes, then a bone count of 2: one root bone, and one bone whose parent is
                // the root.
                Pad(w, 4); w.Write(2);
                Bone(w, 0x0A01, null, 1f);
                Bone(w, 0x0A02, 0x0A01, 2.5f);
            });
            skin = forge.Add(SkinId, Mtl, "Crate_Mat", w =>
            {
                Pad(w, 2); w.Write(0x0000000012345678L); Pad(w, 2); w.Write(0x00000000CAFE0001L); Pad(w, 4); // shader, set A
                // Four Int32 references with gaps between them; the material fact reads them as
                // matSetRefB, unkRefA, unkRefB and unkRefH, in that order.
                w.Write(0x0B0B); w.Write(0x0C0C); Pad(w, 56); w.Write(0x0D0D); Pad(w, 12); w.Write(0x0E0E);
                w.Write(3);                                                                 // three records
                // An instruction-10 record carries one Int32 and one float, which land at index 0
                // of unkIntA and unkFloat.
                Record(w, 0x21, 0x31, 10); w.Write(7); w.Write(0.25f);
                // An instruction-13 record carries one Int32 and four floats; the fact checks the
                // last float, 4, as unkVector4_1[1].W.
                Record(w, 0x22, 0x32, 13); w.Write(8); Floats(w, 1, 2, 3, 4);
                // The third record is an instruction 19; its second ID selects the layout of the
                // tail on the next line, which fills index 2 of unkRefE, unkIntA, unkRefF,
                // unkIntB, unkIntC and unkIntD.
                Record(w, 0x23, unchecked((int)0xB4CD5B35), 19);
                Pad(w, 12); w.Write(0x0E01); w.Write(9); w.Write(0x00000000F00DF00DL); Pad(w, 2); w.Write((short)10); w.Write(11); w.Write(12);
            });
            // Entries added after this call go into a second datafile of that name.
            forge.NextDatafile("Rock_Norm_TopMip");
            // The top mip payload is an Int32 length followed by the bytes; createDDS puts these
            // six bytes before the normal map's own three.
            forge.Add(TopId, Dds, "Rock_Norm_Top", w => { w.Write(TopPixels.Length); w.Write(TopPixels); Pad(w, 9); });
        }

        /// <summary>
        /// Writes dir\DataPC.forge as AcsPopTfsForge lays out an acs or pop forge, holding one datafile, "Props",
        /// whose expanded content is raw, kept in stored (uncompressed) chunks of 60000 bytes at most.
        /// </summary>
        internal static void WriteStoredForge(string code, string dir, byte[] raw)
        {
            bool acs = code == "acs";
            // Rounds up to whole 60000-byte chunks: 130000 bytes gives 3 chunks of 60000, 60000
            // and 10000. An empty raw gives 0 chunks.
            int count = (raw.Length + 59999) / 60000;
            Func<int, int> size = i => Math.Min(60000, raw.Length - i * 60000);
            byte[] block = Bytes(w =>
            {
                // Codes other than acs put 440 bytes before the group marker.
                if (!acs) Pad(w, 440);
                w.Write(0x1004FA9957FBAA33L); w.Write((short)2); w.Write((byte)1); w.Write((short)0); w.Write((short)0);
                if (acs) w.Write(count); else w.Write((short)count);
                // Each size is written twice as a UInt16, so a chunk must stay at or below 65535
                // bytes; 60000 does. Only acs pads 2 bytes after each size.
                for (int i = 0; i < count; i++)
                    if (acs) { w.Write((ushort)size(i)); Pad(w, 2); w.Write((ushort)size(i)); Pad(w, 2); }
                    else { w.Write((ushort)size(i)); w.Write((ushort)size(i)); }
                // Each chunk comes after a 4-byte zero and holds its slice of raw unchanged, with
                // equal stored and expanded sizes.
                for (int i = 0; i < count; i++) { w.Write(0); w.Write(raw, i * 60000, size(i)); }
                w.Write(0L);
            });
            File.WriteAllBytes(Path.Combine(dir, "DataPC.forge"), Bytes(w =>
            {
                // The "scimitar" tag with its NUL, the version, and 32 as the offset of the index
                // that the next line moves to.
                w.Write(Encoding.ASCII.GetBytes("scimitar\0")); w.Write(ForgeVersion); w.Write(32L);
                w.BaseStream.Position = 32;
                // The two branches lay out the index table in the acs and the non-acs form.
                if (acs) { w.Write(1); Pad(w, 32); w.Write(96L); w.BaseStream.Position = 96; w.Write(1); w.Write(0); w.Write(136L); w.Write(-1L); w.Write(0L); w.Write(256L); }
                else { w.Write(1); Pad(w, 20); w.Write(1); Pad(w, 20); w.Write(0L); Pad(w, 8); w.Write(1); w.Write(1); w.Write(256L); Pad(w, 8); }
                // The datafile entry: the offset where the block is written, its ID, and the
                // block's length.
                w.Write((long)DataAt); if (acs) w.Write((long)DataId); else w.Write(DataId); w.Write(block.Length);
                w.BaseStream.Position = 256;
                // The name record at 256; its NUL-terminated name "Props" is what
                // BrowseStoredForge then finds.
                w.Write(0); w.Write(0x5000L); Pad(w, 28); w.Write(0x5EED); w.Write(Encoding.ASCII.GetBytes("Props\0"));
                w.BaseStream.Position = DataAt; w.Write(block);
            }));
        }

        /// <summary>
        /// A datafile whose entry count is zero holds one resource, named by the 4 characters that follow: browsed, it shows
        /// that resource (named after the datafile) under the datafile node, with the context menu of its type.
        /// </summary>
        internal static void AssertSingleResourceDatafileShowsItsResource(string code)
        {
            // An entry count of 0, then "SKEL" as the resource type, then 8 bytes of padding.
            TreeNode datafile = BrowseStoredForge(code, Bytes(w => { w.Write((short)0); w.Write(Encoding.ASCII.GetBytes("SKEL")); Pad(w, 8); }));

            TreeNode resource = datafile.Nodes.Cast<TreeNode>().Single();
            // Name and Tag take the four-character type, while Text takes the datafile's name,
            // "Props".
            Assert.Equal(new[] { "SKEL", "Props", "SKEL" }, new[] { resource.Name, resource.Text, resource.Tag.ToString() });
            Assert.Same(arxForm.arxSkeletons, resource.ContextMenuStrip);
        }

        /// <summary>Browses a forge written by WriteStoredForge through a new window; returns its datafile node, expanded.</summary>
        internal static TreeNode BrowseStoredForge(string code, byte[] raw)
        {
            // Every browse gets a new window, so nothing carries over between calls in one test.
            arxForm form = TestSupport.NewForm();
            string gameDir = TestSupport.NewTempDir();
            TestSupport.NewTempDir();
            WriteStoredForge(code, gameDir, raw);
            TreeNode forge = TestSupport.Find(TestSupport.AddGame(form, gameDir, code), "DataPC.forge");
            Quietly(() => TestSupport.Expand(form, forge));
            TreeNode datafile = TestSupport.Find(forge, "Props");
            Quietly(() => TestSupport.Expand(form, datafile));
            return datafile;
        }

        /// <summary>Texture payload: first int, second int, 4 bytes, format, 8 bytes, mips, 12 bytes, top mip ID, 61 bytes, size, pixels.</summary>
        private static void Texture(BinaryWriter w, int first, int second, int format, long topMip, byte[] pixels)
        {
            // The mip count is always written as 1 here, whatever the texture.
            w.Write(first); w.Write(second); Pad(w, 4); w.Write(format); Pad(w, 8); w.Write(1); Pad(w, 12);
            w.Write(topMip); Pad(w, 61); w.Write(pixels.Length); w.Write(pixels);
        }

        private static void Vertex20(BinaryWriter w, short x, short y, short z, short divisor, short u, short v)
        {
            w.Write(x); w.Write(y); w.Write(z); w.Write(divisor);
            // Three Int16s, 0, 0 and 127, plus 2 bytes of padding, between the coordinate quad and
            // the UV pair.
            w.Write((short)0); w.Write((short)0); w.Write((short)127); Pad(w, 2);
            w.Write(u); w.Write(v);
        }

        /// <summary>A skeleton bone: ID, 4 bytes, marker, link, root flag 3 or parent + 4 bytes, 0, matrix.</summary>
        private static void Bone(BinaryWriter w, int id, int? parent, float scale)
        {
            // The link is the ID plus 0x100, so each bone's link differs from its ID.
            w.Write(id); Pad(w, 4); w.Write(0x95741049); w.Write(id + 0x100);
            // A root bone writes only the flag 3. Any other bone writes 0, the parent's ID and 4
            // bytes.
            if (parent == null) w.Write((byte)3);
            else { w.Write((byte)0); w.Write(parent.Value); Pad(w, 4); }
            w.Write((byte)0);
            // Scale on the diagonal and 5, 6, 7 in the fourth row.
            Floats(w, scale, 0, 0, 0, 0, scale, 0, 0, 0, 0, scale, 0, 5, 6, 7, 1);
        }

        /// <summary>The head of a material record: two IDs, 2 bytes, instruction.</summary>
        private static void Record(BinaryWriter w, int c, int d, short instruction)
        {
            w.Write(c); w.Write(d); Pad(w, 2); w.Write(instruction);
        }

        [Fact]
        public void Browse_ListsTheEntriesOfACompressedDatafileByType()
        {
            Tree t = forge.AssertBrowseListsTheGroups("MTL:Material", "TGA:Texture (TGA)", "MDL:Model", "DDS:Texture", "SKEL:Skeleton");

            // The forge node holds both datafiles, in the order they were added.
            Assert.Equal(new[] { "Props", "Rock_Norm_TopMip" }, t.Forge.Nodes.Cast<TreeNode>().Select(n => n.Text));
            // The datafile node's image index carries the forge's version number.
            Assert.Equal(ForgeVersion, t.Datafile.ImageIndex);
            forge.AssertListed(t, Tuple.Create(tex, "DDS"), Tuple.Create(pic, "TGA"), Tuple.Create(body, "MDL"),
                               Tuple.Create(rig, "SKEL"), Tuple.Create(skin, "MTL"));
        }

        [Fact]
        public void CreateDDS_WritesTheTextureWithItsHeader()
        {
            forge.AssertCreateDDSWritesTheTextureWithItsHeader(ArchiveExtractor2.createDDS, tex, width: 8, height: 4,
                                                               mipCount: 1, formatFlags: 4, fourCC: "DXT5", pixels: Pixels);
        }

        [Fact]
        public void CreateDDS_PutsTheTopMipFromItsOwnDatafileFirst()
        {
            Tree t = forge.Browse();
            TreeNode topDatafile = TestSupport.Find(t.Forge, "Rock_Norm_TopMip");
            string path = null;

            Quietly(() => path = ArchiveExtractor2.createDDS(t.Node(norm)));

            // Reading the top mip leaves the second datafile node named with the code and holding
            // its DDS group.
            Assert.Equal("acs", topDatafile.Name);
            Assert.Equal("Rock_Norm_Top", topDatafile.Nodes["DDS"].Nodes[0].Text);
            byte[] dds = File.ReadAllBytes(path);
            // Offset 20 in a DDS header is the linear size, which is 6 + 3 = 9 here: the top mip
            // plus the normal map's own data.
            Assert.Equal(TopPixels.Length + 3, BitConverter.ToInt32(dds, 20));
            // The pixel data starts right after the 128-byte header, with the top mip first.
            Assert.Equal(TopPixels.Concat(new byte[] { 1, 2, 3 }), dds.Skip(128));
        }

        [Fact]
        public void CreateDDS_OfATextureCutShort_WritesNoFileAndLeavesTheNode()
        {
            AcsPopTfsForge cut = new AcsPopTfsForge("acs");
            cut.Add(TexId, Dds, "Rock_Diff", w => Texture(w, 8, 4, 5, 0, Pixels));
            // This entry is last in the datafile, so the texture read runs off the end of the
            // data.
            Entry last = cut.Add(PicId, Dds, "Rock_Cut", w => { w.Write(8); w.Write(4); Pad(w, 4); w.Write(5); });   // ends after the format
            Tree t = cut.Browse();
            TreeNode node = t.Node(last);
            string tag = node.Tag.ToString(), path = null;

            Assert.StartsWith("Image Read Error: Error reading the image file!", TestSupport.Answering(() => path = ArchiveExtractor2.createDDS(node)).Single());

            // On failure createDDS returns an empty path, leaves the tag as it was and writes no
            // file.
            Assert.Equal("", path);
            Assert.Equal(tag, node.Tag);
            Assert.False(File.Exists(arxForm.tempDir + @"\DataPC.forge\Rock_Cut.DDS"));
        }

        [Fact]
        public void CreateDDS_OfADetailmapThatTexconvTakesSecondsOver_ReturnsTheFinishedCopy()
        {
            // A 4096 x 2048 BC7 image takes 16 bytes per 4 x 4 block, that is 1 byte per pixel,
            // 8,388,608 bytes in all.
            byte[] bc7 = new byte[4096 * 2048];
            for (int i = 0; i < bc7.Length; i += 16) bc7[i] = 0x20;                                   // BC7 mode 5 blocks
            Entry detail = new AcsPopTfsForge("acs").Add(TexId, Dds, "Rock_Detail", w => Texture(w, 4096, 2048, 8, 0, bc7));
            // The payload is far larger than one chunk, so it goes through WriteStoredForge as a
            // single-entry datafile of 60000-byte stored chunks.
            TreeNode node = TestSupport.Find(BrowseStoredForge("acs", Bytes(w =>
            {
                w.Write((short)1); w.Write(detail.Id); Pad(w, 6);
                // Type, size, name length and name, then 1 byte of padding before the payload.
                w.Write(detail.Type); w.Write(detail.Data.Length); w.Write(detail.Name.Length); w.Write(Encoding.ASCII.GetBytes(detail.Name)); Pad(w, 1);
                w.Write(detail.Data);
            })), "Rock_Detail");
            string path = null;

            Quietly(() => path = ArchiveExtractor2.createDDS(node));

            Assert.EndsWith(@"\dx9_Rock_Detail.DDS", path);
            // The 128-byte header plus the full BC7 data, so the file is checked only once it is
            // complete.
            Assert.Equal(128 + bc7.Length, new FileInfo(path).Length);
        }

        [Theory]
        [InlineData("findMaterial"), InlineData("readMaterial"), InlineData("readModel"), InlineData("readSkeleton")]
        public void ReadingAnEntryCutShort_Throws_AndLeavesTheDatafileFree(string reader)
        {
            AssertEntryCutShortLeavesTheDatafileFree("acs", typeof(ArchiveExtractor2), reader);
        }

        /// <summary>
        /// An entry with no payload, last in its datafile, makes the reader's method read past the end and throw: the
        /// datafile is closed all the same, so the next read of it can open it.
        /// </summary>
        internal static void AssertEntryCutShortLeavesTheDatafileFree(string code, Type readerClass, string method)
        {
            AcsPopTfsForge cut = new AcsPopTfsForge(code);
            // An empty payload makes any reader method read past the end of the datafile.
            Entry last = cut.Add(0x0ABCDEF9, Mdl, "Crate_Cut", w => { });
            Tree t = cut.Browse();

            Assert.ThrowsAny<Exception>(() => TestSupport.Answering(() => TestSupport.Call(readerClass, method, t.Node(last))));

            // Opening with FileShare.None throws an IOException while another handle still holds
            // the file, so this line fails the test if the reader left the datafile open.
            new FileStream(arxForm.tempDir + @"\DataPC.forge\Props." + code, FileMode.Open, FileAccess.Read, FileShare.None).Dispose();
        }

        [Fact]
        public void CreateTGA_WritesTheImageBytes()
        {
            Tree t = forge.Browse();
            TreeNode node = t.Node(pic);

            string path = null;
            Quietly(() => path = ArchiveExtractor2.createTGA(node));

            Assert.Equal(arxForm.tempDir + @"\DataPC.forge\Logo.TGA", path);
            Assert.Equal(new byte[] { 9, 8, 7, 6, 5 }, File.ReadAllBytes(path));
            // After the write, the node's tag becomes "TGA," followed by the written path.
            Assert.Equal("TGA," + path, node.Tag);
        }

        [Fact]
        public void ReadModel_FillsMeshesVerticesFacesAndMaterials()
        {
            arxForm.acModelStruct m = forge.AssertReadModelFillsMeshesVerticesFacesAndMaterials(body, boneId: "0000B0B0000000B1",
                boneTransformM11: 0.5f, vertexSize: 20, u: 100, v: 200, materialIds: new[] { SkinId.ToString("X16") });
            Assert.Equal(1.5f, m.modelScale);
        }

        [Fact]
        public void ReadModel_AfterAWarning_LeavesTheDatafileFreeForTheNextRead()
        {
            Tree t = forge.Browse();

            // The bad model is read first. The good read that follows on the same datafile shows
            // it was released despite the warning.
            Assert.Equal(new[] { "New Switch: New switchType found: 5" }, TestSupport.Answering(() => TestSupport.Call(t.Form, "arxReadModel", t.Node(bad))));
            Quietly(() => TestSupport.Call(t.Form, "arxReadModel", t.Node(body)));

            Assert.Equal(3, arxForm.acModel.vertCount);
        }

        [Fact]
        public void ReadSkeleton_FindsEachBoneByItsMarker()
        {
            forge.AssertReadSkeletonFindsEachBoneByItsMarker(rig);
        }

        [Fact]
        public void ReadMaterial_FillsTheReferencesAndEachInstruction()
        {
            arxForm.acMatStruct m = forge.ReadMaterial(skin);

            Assert.Equal(SkinId.ToString("X16"), m.fileID);
            Assert.Equal("85C817C3", m.resType);
            Assert.Equal("0000000012345678", m.shaderRef);
            Assert.Equal("00000000CAFE0001", m.matSetRefA);
            Assert.Equal(new[] { "00000B0B", "00000C0C", "00000D0D", "00000E0E" }, new[] { m.matSetRefB, m.unkRefA, m.unkRefB, m.unkRefH });
            // One instruction per record, in stored order: 10, 13, 19.
            Assert.Equal(new short[] { 10, 13, 19 }, m.instruction);
            Assert.Equal(new[] { "00000021", "00000022", "00000023" }, m.unkRefC);
            Assert.Equal(0.25f, m.unkFloat[0]);
            Assert.Equal(new[] { 7, 8, 9 }, m.unkIntA);
            Assert.Equal(4f, m.unkVector4_1[1].W);
            Assert.Equal("00000E01", m.unkRefE[2]);
            Assert.Equal("00000000F00DF00D", m.unkRefF[2]);
            Assert.Equal(new[] { 10, 11, 12 }, new[] { m.unkIntB[2], m.unkIntC[2], m.unkIntD[2] });
        }

        [Fact]
        public void SingleResourceDatafile_ShowsItsResourceUnderTheDatafileWithTheMenuOfItsType()
        {
            AssertSingleResourceDatafileShowsItsResource("acs");
        }

        [Fact]
        public void NotAForge_IsReported()
        {
            AssertNotAForgeIsReported("acs");
        }

        [Fact]
        public void UncompressedDatafile_IsReported()
        {
            AssertUncompressedDatafileIsReported("acs");
        }
    }
}
