using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Xunit;

namespace ARchive_neXt.Tests
{
    /// <summary>acu (ArchiveExtractor3): no datafile header, 2 bytes after the chunk count, groups bounded by the Tag length.</summary>
    [Collection("forms")]
    public class AcuReaderTests : AcuActReaderTests
    {
        protected override string Code { get { return "acu"; } }
        protected override Type Reader { get { return typeof(ArchiveExtractor3); } }
        protected override int TextureGap { get { return 84; } }
        protected override int MaterialGap { get { return 52; } }
        protected override int Tail7D { get { return 0; } }
        protected override int TailC5 { get { return 1; } }
        protected override bool EntriesKeepForgeVersion { get { return true; } }

        // MDL, layout 3: 81-byte bones, 41 bytes to the compiled-mesh marker, typeSwitch 3, skins before the scale.
        protected override byte[] ModelBody()
        {
            return Forge.Bytes(w =>
            {
                w.Write((byte)0); w.Write(7); w.Write((byte)0); w.Write(0);      // modelType 7, no extra blocks
                w.Write(0); w.Write(new byte[41]);                                // no bones
                w.Write(MeshMarker); w.Write(0); w.Write(3);                      // typeSwitch 3
                w.Write(new byte[11]); w.Write((byte)Stride);
                WriteMeshesVertsFaces(w);
                w.Write(0); w.Write(new byte[8]); w.Write(Scale);                 // no skins
                w.Write(1); w.Write((short)0); w.Write(MatId);
            });
        }

        [Fact]
        public void Dx10Texture_ViewedThroughTheWindow_ShowsTheBc7PixelsThatTexconvConverted()
        {
            TreeNode tex = TestSupport.Find(Browse(), "tex_g");
            Assert.NotEqual(IntPtr.Zero, TestSupport.Get<TreeView>(form, "tvwMain").Handle);

            Quiet(() => TestSupport.Select(form, tex));

            Bitmap shown = (Bitmap)TestSupport.Get<PictureBox>(form, "pbxImageViewer").Image;
            Assert.EndsWith("\\dx9_tex_g.DDS", tex.Tag.ToString());
            Assert.Equal(new[] { 8, 4, Color.Red.ToArgb(), Color.Blue.ToArgb() },
                         new[] { shown.Width, shown.Height, shown.GetPixel(0, 3).ToArgb(), shown.GetPixel(7, 0).ToArgb() });
        }

        [Fact]
        public void Dx10Texture_ThatTexconvTakesSecondsOver_CreateDDS_ReturnsTheFinishedCopy()
        {
            Forge big = new Forge(Code, Neighbour());
            byte[] green = Bc7Solid(0, 255, 0);
            big.Add(Dx10Id, 0xDD51, "DDS", "tex_big", Forge.Bytes(w =>
            {
                w.Write(4096); w.Write(2048); w.Write(0); w.Write(8); w.Write(0L); w.Write(1);   // 4096x2048, format 8 (DX10, BC7), 1 mip
                w.Write(new byte[TextureGap]); w.Write(4096 * 2048);
                for (int i = 0; i < 1024 * 512; i++) w.Write(green);
            }));
            TreeNode tex = TestSupport.Find(Browse(big), "tex_big");
            string dx9 = null;

            Quiet(() => dx9 = (string)TestSupport.Call(Reader, "createDDS", tex));

            Assert.EndsWith("\\dx9_tex_big.DDS", dx9);
            Assert.Equal(128 + 4096 * 2048, new FileInfo(dx9).Length);
        }

        [Fact]
        public void ReadModel_OfAnEntryCutShort_Throws_AndLeavesTheDatafileFree()
        {
            AssertEntryCutShortLeavesTheDatafileFree("readModel");
        }

        // An acu forge stores its datafiles back to back, so the next one's group marker follows this
        // datafile directly; only the Tag length keeps the reader out of it.
        protected override byte[] Neighbour() { return Forge.Bytes(w => { w.Write(Forge.Marker); w.Write(new byte[32]); }); }
    }

    /// <summary>act (AssetExtractor2): an Int32-sized header before the groups, one reader for every model type.</summary>
    [Collection("forms")]
    public class ActReaderTests : AcuActReaderTests
    {
        protected override string Code { get { return "act"; } }
        protected override Type Reader { get { return typeof(AssetExtractor2); } }
        protected override int TextureGap { get { return 204; } }
        protected override int MaterialGap { get { return 69; } }
        protected override int Tail7D { get { return 4; } }
        protected override int TailC5 { get { return 0; } }

        // 48-byte bones, 9 bytes to the compiled-mesh marker, 18 to the stride; 6 bytes after the scale.
        protected override byte[] ModelBody()
        {
            return Forge.Bytes(w =>
            {
                w.Write(7); w.Write((byte)0); w.Write(0);                         // modelType 7, no extra blocks
                w.Write(0); w.Write(new byte[9]);                                 // no bones
                w.Write(MeshMarker); w.Write(new byte[18]); w.Write((byte)Stride);
                WriteMeshesVertsFaces(w);
                w.Write(new byte[8]); w.Write(0);                                 // no skins
                w.Write(new byte[8]); w.Write(Scale); w.Write(new byte[6]);
                w.Write(1); w.Write((short)0); w.Write(MatId);
            });
        }

        [Fact]
        public void ForgeIndex_WithAnEmptyEntry_ListsTheOtherDatafilesUnderTheirOwnNames()
        {
            // Two tables: "Empty" (no data) and DataA at slots 0-1, then DataB at slot 2
            byte[] content = Forge.Bytes(w =>
            {
                w.Write(Encoding.ASCII.GetBytes("scimitar\0")); w.Write(Forge.Version); w.Write(21L);
                w.Write(3); w.Write(new byte[32]); w.Write(65L);
                w.Write(2); w.Write(0); w.Write(145L); w.Write(105L); w.Write(0); w.Write(0); w.Write(185L);   // at 65: entries 145, next 105, names 185
                w.Write(1); w.Write(0); w.Write(569L); w.Write(-1L); w.Write(2); w.Write(0); w.Write(589L);    // at 105: entries 569, names 589
                foreach (var e in new[] { Tuple.Create(0L, 0), Tuple.Create(1000L, 100) }) { w.Write(e.Item1); w.Write(0x0D00000000000001 + e.Item2); w.Write(e.Item2); }
                foreach (string name in new[] { "Empty", "DataA" }) NameRecord(w, name);
                w.Write(2000L); w.Write(0x0D000000000000C8); w.Write(200);
                NameRecord(w, "DataB");
                w.Write(new byte[2200 - 781]);
            });
            string gameDir = NewDir();
            File.WriteAllBytes(Path.Combine(gameDir, "act_test.forge"), content);
            TreeNode forgeNode = OpenGame(gameDir);

            Quiet(() => TestSupport.Expand(form, forgeNode));

            Assert.Equal(new[] { "DataA:1000," + 0x0D00000000000065 + ",100", "DataB:2000," + 0x0D000000000000C8 + ",200" },
                         forgeNode.Nodes.Cast<TreeNode>().Select(n => n.Text + ":" + n.Tag));
        }

        private static void NameRecord(BinaryWriter w, string name)
        {
            w.Write(0); w.Write(0x0F00000000000001); w.Write(new byte[28]); w.Write(0x5EED); w.Write(Encoding.ASCII.GetBytes(name.PadRight(148, '\0')));
        }

        // The next datafile starts with its own header size, not with a group marker.
        protected override byte[] Neighbour() { return Forge.Bytes(w => { w.Write(8); w.Write(new byte[8]); w.Write(Forge.Marker); }); }

        [Fact]
        public void NotAForge_CountBeyondTheFile_IsRejected()
        {
            byte[] header = Forge.Bytes(w =>
            {
                w.Write(Encoding.ASCII.GetBytes("scimitar\0")); w.Write(Forge.Version); w.Write(21L);
                w.Write(1000000); w.Write(new byte[64]);                          // a million files in 100 bytes
            });
            Assert.Equal(new[] { "Not a Valid File: Not a valid forge file!" }, ExpandBadForge(header));
        }
    }

    /// <summary>
    /// The facts both readers share: each derived class names its reader and the few gaps in which the two
    /// layouts differ. Every forge is built here, browsed through the form, and read back entry by entry.
    /// </summary>
    public abstract class AcuActReaderTests : IDisposable
    {
        protected const long TexId = 0x0A000000000000D1, TgaId = 0x0A000000000000D2, MdlId = 0x0A000000000000D3,
                             SklId = 0x0A000000000000D4, MatId = 0x0A000000000000D5, SetId = 0x0A000000000000D6,
                             Dx10Id = 0x0A000000000000D7;
        protected const uint MeshMarker = 0xFC9E1595;
        protected const int Stride = 20;
        protected const float Scale = 2.5f;

        protected abstract string Code { get; }
        protected abstract Type Reader { get; }
        protected abstract int TextureGap { get; }     // bytes between the mip count and the data size
        protected abstract int MaterialGap { get; }    // bytes between unkRefA and unkRefB
        protected abstract int Tail7D { get; }         // bytes after a 19/7D08460D material record
        protected abstract int TailC5 { get; }         // bytes after a 19/C52E2125 material record
        protected abstract byte[] ModelBody();
        protected abstract byte[] Neighbour();
        // act's readDatafile leaves dataStructs[].forgeID at 0, so only acu entries show the version
        protected virtual bool EntriesKeepForgeVersion { get { return false; } }

        private readonly List<string> dirs = new List<string>();
        protected arxForm form;
        private Forge forge;

        private string ForgeName { get { return Code + "_test.forge"; } }

        // ---- jobs ----

        [Fact]
        public void Browse_GroupsTheDatafileEntriesByType()
        {
            TreeNode datafile = Browse();

            Assert.Equal(Code, datafile.Name);
            Assert.Equal("0", datafile.Tag.ToString());
            Assert.Equal(forge.Raw, File.ReadAllBytes(Path.Combine(arxForm.tempDir, ForgeName, "DataA." + Code)));
            // arxPopData orders by the signed type ID: the two negative ones (MTL, TSET) first
            Assert.Equal(new[] { "MTL:Material", "TSET:Texture Set", "TGA:Texture (TGA)", "MDL:Model", "DDS:Texture", "SKEL:Skeleton" },
                         datafile.Nodes.Cast<TreeNode>().Select(g => g.Name + ":" + g.Text));
            foreach (Forge.Entry e in forge.Entries)
            {
                TreeNode node = TestSupport.Find(datafile, e.Name);
                Assert.Equal(string.Format("{0:X16}", e.Id), node.Name);
                Assert.Equal(string.Join(",", Code, e.Ext, e.Pointer, e.Body.Length + 13, e.Type), node.Tag.ToString());
                Assert.Equal(e.Ext, node.Parent.Name);
                if (EntriesKeepForgeVersion) Assert.Equal(Forge.Version, node.ImageIndex);
            }
        }

        [Fact]
        public void Texture_CreateDDS_WritesHeaderAndData_CreateTGA_CopiesImage()
        {
            TreeNode datafile = Browse();
            TreeNode tex = TestSupport.Find(datafile, "tex_a"), tga = TestSupport.Find(datafile, "pic_b");
            string oldTag = tex.Tag.ToString(), dds = null, tgaOut = null;

            Quiet(() => dds = (string)TestSupport.Call(Reader, "createDDS", tex));

            byte[] file = File.ReadAllBytes(dds);
            Func<int, int> at = o => BitConverter.ToInt32(file, o);
            Assert.Equal(arxForm.tempDir + "\\" + ForgeName + "\\tex_a.DDS", dds);
            Assert.Equal("DDS ", Encoding.ASCII.GetString(file, 0, 4));
            Assert.Equal(new[] { 124, 0x000A1007, 4, 8, 16, 0, 3 }, new[] { at(4), at(8), at(12), at(16), at(20), at(24), at(28) });
            Assert.Equal(new[] { 32, 4 }, new[] { at(76), at(80) });
            Assert.Equal("DXT5", Encoding.ASCII.GetString(file, 84, 4));
            Assert.Equal(0x00401008, at(108));
            Assert.Equal(TexData, file.Skip(128).ToArray());
            Assert.Equal("DDS," + dds, tex.Tag.ToString());
            Assert.Equal(oldTag, tex.ImageKey);

            Quiet(() => tgaOut = (string)TestSupport.Call(Reader, "createTGA", tga));

            Assert.Equal(arxForm.tempDir + "\\" + ForgeName + "\\pic_b.TGA", tgaOut);
            Assert.Equal(TgaImage, File.ReadAllBytes(tgaOut));
            Assert.Equal("TGA," + tgaOut, tga.Tag.ToString());
        }

        [Fact]
        public void Model_ReadModel_FillsMeshesVerticesFacesAndMaterials()
        {
            TreeNode model = TestSupport.Find(Browse(), "mesh_c");

            Quiet(() => TestSupport.Call(form, "arxReadModel", model));

            arxForm.acModelStruct m = arxForm.acModel;
            Assert.Equal(string.Format("{0:X16}", MdlId), m.fileID);
            Assert.Equal(new[] { 1, 3, 1, 7, 3 }, new[] { m.meshCount, m.vertCount, m.faceCount, m.modelType, m.typeSwitch });
            Assert.Equal(new[] { 0f, 3, 0, 1 }, new[] { m.meshData[0].meshTable.X, m.meshData[0].meshTable.Y, m.meshData[0].meshTable.Z, m.meshData[0].meshTable.W });
            // vertex 1 is (300, -600, 900) / 300, normals (10, 20, 30), uv (1024, 2048)
            Assert.Equal(new[] { 1f, -2, 3, 10, 20, 30, 1024, 2048 }, new[] { m.vertData[1].vertex.X, m.vertData[1].vertex.Y, m.vertData[1].vertex.Z,
                m.vertData[1].normals.X, m.vertData[1].normals.Y, m.vertData[1].normals.Z, m.vertData[1].tVert.X, m.vertData[1].tVert.Y });
            // stored 0,1,2 lands as Y,X,Z
            Assert.Equal(new[] { 1f, 0, 2 }, new[] { m.faceData[0].faceIndex.X, m.faceData[0].faceIndex.Y, m.faceData[0].faceIndex.Z });
            Assert.Equal(Scale, m.modelScale);
            Assert.Equal(new[] { string.Format("{0:X16}", MatId) }, m.materialId);
        }

        [Fact]
        public void Skeleton_ReadSkeleton_FindsEveryBone()
        {
            TreeNode skel = TestSupport.Find(Browse(), "skel_d");

            Quiet(() => TestSupport.Call(form, "arxReadSkeleton", skel));

            arxForm.acSkeletonStruct[] bones = arxForm.skeletonStruct;
            Assert.Equal(new[] { "0000B001", "0000B002" }, bones.Select(b => b.boneID));
            Assert.Equal(new[] { "0000C001", "0000C002" }, bones.Select(b => b.linkTo));
            Assert.Equal(new[] { "ROOT", "0000B001" }, bones.Select(b => b.parent));
            Assert.Equal(new[] { 1f, 1, 1.5f }, new[] { bones[0].boneMatrix.M11, bones[0].boneMatrix.M44, bones[0].boneMatrix.M41 });
            Assert.Equal(new[] { 1f, 2.5f }, new[] { bones[1].boneMatrix.M22, bones[1].boneMatrix.M42 });
        }

        [Fact]
        public void Material_ReadMaterial_FillsEveryRecord_FindMaterial_ResolvesItsTexture()
        {
            TreeNode mat = TestSupport.Find(Browse(), "mat_e");
            string[] textures = null;
            arxForm.matStruct = new arxForm.acMatStruct();

            Quiet(() => TestSupport.Call(form, "arxReadMaterial", mat));

            arxForm.acMatStruct s = arxForm.matStruct;
            Assert.Equal(new[] { string.Format("{0:X16}", MatId), "85C817C3", "0B00000000000005", string.Format("{0:X16}", SetId), "0000A001", "0000A002", "0000A003", "0000A004" },
                         new[] { s.fileID, s.resType, s.shaderRef, s.matSetRefA, s.matSetRefB, s.unkRefA, s.unkRefB, s.unkRefH });
            Assert.Equal(new short[] { 10, 13, 19, 19, 10 }, s.instruction);
            Assert.Equal(new[] { "0000C100", "0000C101", "0000C102", "0000C103", "0000C104" }, s.unkRefC);
            Assert.Equal(new[] { 0.5f, 0, 0, 0, 0.25f }, s.unkFloat);
            Assert.Equal(new[] { 11, 12, 13, 31, 15 }, s.unkIntA);
            Assert.Equal(new[] { 1f, 2, 3, 4 }, new[] { s.unkVector4_1[1].X, s.unkVector4_1[1].Y, s.unkVector4_1[1].Z, s.unkVector4_1[1].W });
            // 19/C52E2125: 64-bit E, F, two vectors, 16-bit A
            Assert.Equal(new[] { "0E00000000000001", "0000F002" }, new[] { s.unkRefE[2], s.unkRefF[2] });
            Assert.Equal(new[] { 5f, 8, 9, 12 }, new[] { s.unkVector4_1[2].X, s.unkVector4_1[2].W, s.unkVector4_2[2].X, s.unkVector4_2[2].W });
            // 19/7D08460D: E, F, A, B, C, G, D, I
            Assert.Equal(new[] { "0000E003", "0000F003", "0600000000000001", "0700000000000001" }, new[] { s.unkRefE[3], s.unkRefF[3], s.unkRefG[3], s.unkRefI[3] });
            Assert.Equal(new[] { 31, 32, 33, 34 }, new[] { s.unkIntA[3], s.unkIntB[3], s.unkIntC[3], s.unkIntD[3] });

            Quiet(() => textures = (string[])TestSupport.Call(Reader, "findMaterial", mat));

            Assert.Equal(new[] { arxForm.tempDir + "\\" + ForgeName + "\\tex_a.DDS", "NULL", "NULL" }, textures);
            Assert.Equal("set_f", arxForm.arxTexSetName);
            Assert.True(File.Exists(textures[0]));
        }

        [Fact]
        public void SingleResourceDatafile_ShowsItsResourceUnderTheDatafileWithTheMenuOfItsType()
        {
            // entry count zero, then the resource type; the rest only lets the groups compress
            TreeNode datafile = BrowseForge(compressed: true, with: new Forge(Code, Neighbour())
            {
                Raw = Forge.Bytes(w => { w.Write((short)0); w.Write(Encoding.ASCII.GetBytes("SKEL")); w.Write(new byte[300]); })
            });

            Quiet(() => TestSupport.Expand(form, datafile));

            TreeNode resource = datafile.Nodes.Cast<TreeNode>().Single();
            Assert.Equal(new[] { "SKEL", "DataA", "SKEL" }, new[] { resource.Name, resource.Text, resource.Tag.ToString() });
            Assert.Same(arxForm.arxSkeletons, resource.ContextMenuStrip);
        }

        [Theory]
        [InlineData("findMaterial"), InlineData("readMaterial"), InlineData("readSkeleton")]
        public void ReadingAnEntryCutShort_Throws_AndLeavesTheDatafileFree(string reader)
        {
            AssertEntryCutShortLeavesTheDatafileFree(reader);
        }

        /// <summary>
        /// An entry with no body, last in its datafile, makes the reader's method read past the end and throw: the
        /// datafile is closed all the same, so the next read of it can open it.
        /// </summary>
        protected void AssertEntryCutShortLeavesTheDatafileFree(string reader)
        {
            Forge cut = NewForge();
            cut.Add(0x0A000000000000D8, 0xAD11, "MDL", "cut_h", new byte[0]);
            TreeNode node = TestSupport.Find(Browse(cut), "cut_h");

            Assert.ThrowsAny<Exception>(() => TestSupport.Answering(() => TestSupport.Call(Reader, reader, node)));

            new FileStream(Path.Combine(arxForm.tempDir, ForgeName, "DataA." + Code), FileMode.Open, FileAccess.Read, FileShare.None).Dispose();
        }

        // ---- error paths the readers report ----

        [Fact]
        public void NotAForge_ReadForge_SaysSo()
        {
            byte[] junk = Forge.Bytes(w => { w.Write(Encoding.ASCII.GetBytes("notaforge\0")); w.Write(new byte[64]); });
            Assert.Equal(new[] { "Not a Valid File: Not a valid forge file!" }, ExpandBadForge(junk));
        }

        [Fact]
        public void UncompressedDatafile_ExpandDatafile_SaysSoAndLeavesTheNode()
        {
            TreeNode datafile = BrowseForge(compressed: false);
            List<string> shown = TestSupport.Answering(() => TestSupport.Expand(form, datafile));

            Assert.Equal(new[] { "Not a Compressed DATAFILE: This is not a compressed DATAFILE, and its contents are unknown." }, shown);
            Assert.Equal("", datafile.Name);
            Assert.Equal("...", datafile.Nodes.Cast<TreeNode>().Single().Text);
            Assert.False(File.Exists(Path.Combine(arxForm.tempDir, ForgeName, "DataA." + Code)));
        }

        // ---- the forge used by the jobs ----

        protected static readonly byte[] TexData = Enumerable.Range(1, 16).Select(i => (byte)i).ToArray();
        protected static readonly byte[] TgaImage = Enumerable.Range(0, 30).Select(i => (byte)(200 - i)).ToArray();

        private Forge NewForge()
        {
            Forge f = new Forge(Code, Neighbour());
            f.Add(TexId, 0xDD51, "DDS", "tex_a", Forge.Bytes(w =>
            {
                w.Write(8); w.Write(4); w.Write(0); w.Write(5); w.Write(0L); w.Write(3);   // 8x4, format 5 (DXT5), 3 mips
                w.Write(new byte[TextureGap]); w.Write(TexData.Length); w.Write(TexData);
            }));
            f.Add(Dx10Id, 0xDD51, "DDS", "tex_g", Forge.Bytes(w =>
            {
                w.Write(8); w.Write(4); w.Write(0); w.Write(8); w.Write(0L); w.Write(1);   // 8x4, format 8 (DX10, BC7), 1 mip
                w.Write(new byte[TextureGap]); w.Write(32); w.Write(Bc7Solid(255, 0, 0)); w.Write(Bc7Solid(0, 0, 255));
            }));
            f.Add(TgaId, 0x7CA1, "TGA", "pic_b", Forge.Bytes(w => { w.Write(new byte[24]); w.Write(TgaImage.Length); w.Write(TgaImage); }));
            f.Add(MdlId, 0xAD11, "MDL", "mesh_c", ModelBody());
            f.Add(SklId, 0x24AECB7C, "SKEL", "skel_d", Forge.Bytes(w =>
            {
                w.Write(0); w.Write(2);
                WriteBone(w, 0xB001, 0xC001, null, new float[] { 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1, 0, 1.5f, 0, 0, 1 });
                WriteBone(w, 0xB002, 0xC002, 0xB001, new float[] { 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1, 0, 0, 2.5f, 0, 1 });
            }));
            f.Add(MatId, unchecked((int)0x85C817C3), "MTL", "mat_e", MaterialBody());
            f.Add(SetId, unchecked((int)0xD70E6670), "TSET", "set_f", Forge.Bytes(w =>
            {
                w.Write((short)0); w.Write(TexId); w.Write((short)0); w.Write(0L); w.Write((short)0); w.Write(0L);
            }));
            return f;
        }

        // One BC7 block of mode 5 (bit 5 of the first byte) whose colour endpoints are (r, g, b) and alpha endpoints 255, all indices 0
        protected static byte[] Bc7Solid(int r, int g, int b)
        {
            byte[] block = new byte[16];
            int bit = 0;
            Action<int, int> put = (v, n) => { for (int i = 0; i < n; i++, bit++) block[bit / 8] |= (byte)(((v >> i) & 1) << (bit % 8)); };
            put(0x20, 6); put(0, 2);
            foreach (int c in new[] { r, r, g, g, b, b }) put(c >> 1, 7);
            put(255, 8); put(255, 8);
            return block;
        }

        // Bone: ID, 4 bytes, marker, link; 3 = root or a parent ID and 4 bytes; 2 = 8 more bytes; the matrix.
        private static void WriteBone(BinaryWriter w, int id, int link, int? parent, float[] matrix)
        {
            w.Write(id); w.Write(0); w.Write(0x95741049); w.Write(link);
            if (parent == null) w.Write((byte)3); else { w.Write((byte)0); w.Write(parent.Value); w.Write(0); }
            if (parent == null) w.Write((byte)0); else { w.Write((byte)2); w.Write(0L); }
            foreach (float v in matrix) w.Write(v);
        }

        // Header, then instructions 10, 13, 19/C52E2125, 19/7D08460D and 10 again, so that a
        // wrong record length shows in the record after it.
        private byte[] MaterialBody()
        {
            return Forge.Bytes(w =>
            {
                w.Write((short)0); w.Write(0x0B00000000000005); w.Write((short)0); w.Write(SetId);
                w.Write(0); w.Write(0xA001); w.Write(0xA002); w.Write(new byte[MaterialGap]);
                w.Write(0xA003); w.Write(new byte[12]); w.Write(0xA004); w.Write(0); w.Write(5);
                Record(w, 0, 0x100, 10); w.Write(11); w.Write(0.5f);
                Record(w, 1, 0x101, 13); w.Write(12); foreach (float v in new float[] { 1, 2, 3, 4 }) w.Write(v);
                Record(w, 2, unchecked((int)0xC52E2125), 19);
                w.Write(0x0E00000000000001); w.Write(0); w.Write(0xF002);
                foreach (float v in new float[] { 5, 6, 7, 8, 9, 10, 11, 12 }) w.Write(v);
                w.Write((short)13); w.Write(new byte[TailC5]);
                Record(w, 3, 0x7D08460D, 19);
                w.Write(new byte[9]); w.Write(0xE003); w.Write(0xF003); w.Write(0); w.Write(31); w.Write(32);
                w.Write((short)33); w.Write(0x0600000000000001); w.Write((short)34); w.Write(0x0700000000000001);
                w.Write(new byte[Tail7D]);
                Record(w, 4, 0x104, 10); w.Write(15); w.Write(0.25f);
            });
        }

        private static void Record(BinaryWriter w, int i, int d, short instruction)
        {
            w.Write(0xC100 + i); w.Write(d); w.Write((short)0); w.Write(instruction);
        }

        // One mesh of one face over three stride-20 vertices, no shadow meshes.
        protected static void WriteMeshesVertsFaces(BinaryWriter w)
        {
            w.Write(1); w.Write(new byte[12]); w.Write(0); w.Write(0); w.Write(3); w.Write(0); w.Write(1); w.Write(0);
            w.Write(0);
            w.Write(3 * Stride);
            foreach (short[] v in new[] { new short[] { 0, 0, 0, 1, 0, 0, 0 }, new short[] { 300, -600, 900, 300, 10, 20, 30 }, new short[] { 512, 512, 0, 256, 0, 0, 0 } })
            {
                foreach (short c in v) w.Write(c);
                w.Write((short)0); w.Write((short)(v[0] == 300 ? 1024 : 0)); w.Write((short)(v[0] == 300 ? 2048 : 0));
            }
            w.Write(6); w.Write((ushort)0); w.Write((ushort)1); w.Write((ushort)2);
        }

        // ---- browsing through the form ----

        /// <summary>Builds the forge (the given one, or that of the jobs), expands it and its datafile through the form; returns the datafile node.</summary>
        protected TreeNode Browse(Forge with = null)
        {
            TreeNode datafile = BrowseForge(compressed: true, with: with);
            Quiet(() => TestSupport.Expand(form, datafile));
            return datafile;
        }

        /// <summary>Builds the forge (the given one, or that of the jobs) and expands the forge node; returns the datafile node.</summary>
        protected TreeNode BrowseForge(bool compressed, Forge with = null)
        {
            string gameDir = NewDir();
            forge = with ?? NewForge();
            forge.Write(Path.Combine(gameDir, ForgeName), "DataA", compressed);
            TreeNode forgeNode = OpenGame(gameDir);
            Quiet(() => TestSupport.Expand(form, forgeNode));

            TreeNode datafile = forgeNode.Nodes.Cast<TreeNode>().Single();
            Assert.Equal("DataA", datafile.Text);
            Assert.Equal(string.Join(",", Forge.DatafileOffset, Forge.DataId, forge.BlockLength), datafile.Tag.ToString());
            Assert.Equal(Forge.Version, datafile.ImageIndex);
            return datafile;
        }

        protected List<string> ExpandBadForge(byte[] content)
        {
            string gameDir = NewDir();
            File.WriteAllBytes(Path.Combine(gameDir, ForgeName), content);
            TreeNode forgeNode = OpenGame(gameDir);
            List<string> shown = TestSupport.Answering(() => TestSupport.Expand(form, forgeNode));
            Assert.Equal("...", forgeNode.Nodes.Cast<TreeNode>().Single().Text);
            return shown;
        }

        protected TreeNode OpenGame(string gameDir)
        {
            form = TestSupport.NewForm();
            dirs.Add(arxForm.tempDir);
            return TestSupport.Find(TestSupport.AddGame(form, gameDir, Code), ForgeName);
        }

        protected string NewDir()
        {
            string dir = TestSupport.NewTempDir();
            dirs.Add(dir);
            return dir;
        }

        protected static void Quiet(Action action)
        {
            Assert.Empty(TestSupport.Answering(action));
        }

        public void Dispose()
        {
            if (form != null) form.Dispose();
            foreach (string dir in dirs)
                try { Directory.Delete(dir, true); } catch (IOException) { }
        }

        /// <summary>
        /// A forge with one table of one datafile, as both readers lay it out. The datafile's entries
        /// each carry the 13-byte payload header (a byte, the Int64 file ID, the Int32 type) before
        /// their body, so a reader's "D + n" is body offset n - 15. The datafile is stored in two
        /// groups: the first with an LZO1X chunk and a stored (uncompressed) chunk, the second with
        /// one LZO1X chunk; the next datafile's start follows it. A datafile too big for that is
        /// stored in one group of uncompressed chunks. Raw, when set before Write, is the
        /// datafile in place of the one the entries make.
        /// </summary>
        protected sealed class Forge
        {
            public const long Marker = 0x1004FA9957FBAA33, DataId = 0x0D00000000000001, DatafileOffset = 317;
            public const int Version = 27;

            public sealed class Entry { public long Id, Pointer; public int Type; public string Ext, Name; public byte[] Body; }

            public readonly List<Entry> Entries = new List<Entry>();
            public byte[] Raw;
            public int BlockLength;
            private readonly string code;
            private readonly byte[] neighbour;

            public Forge(string code, byte[] neighbour) { this.code = code; this.neighbour = neighbour; }

            public void Add(long id, int type, string ext, string name, byte[] body)
            {
                Entries.Add(new Entry { Id = id, Type = type, Ext = ext, Name = name, Body = body });
            }

            public void Write(string path, string datafileName, bool compressed)
            {
                Raw = Raw ?? Datafile();
                byte[] block = compressed ? Groups(Raw) : Raw;
                if (code == "act") block = Bytes(w => { w.Write(8); w.Write(new byte[8]); w.Write(block); });
                BlockLength = block.Length;
                File.WriteAllBytes(path, Bytes(w =>
                {
                    w.Write(Encoding.ASCII.GetBytes("scimitar\0")); w.Write(Version); w.Write(21L);
                    w.Write(1); w.Write(new byte[32]); w.Write(65L);                                     // index header
                    w.Write(1); w.Write(0); w.Write(105L); w.Write(-1L); w.Write(0); w.Write(0); w.Write(125L); // table
                    w.Write(DatafileOffset); w.Write(DataId); w.Write(block.Length);                    // entry
                    w.Write(0); w.Write(0x0F00000000000001); w.Write(new byte[28]); w.Write(0x5EED);    // name record
                    w.Write(Encoding.ASCII.GetBytes(datafileName.PadRight(148, '\0')));
                    if (w.BaseStream.Position != DatafileOffset) throw new InvalidOperationException("forge layout");
                    w.Write(block); w.Write(neighbour);
                }));
            }

            // Int16 count; per entry Int64 ID, 4 bytes, Int16 m, m Int16s; then per entry
            // type, size, name length, name, flag 0 and the payload. D is the last name byte.
            private byte[] Datafile()
            {
                return Bytes(w =>
                {
                    w.Write((short)Entries.Count);
                    foreach (Entry e in Entries) { w.Write(e.Id); w.Write(0); w.Write((short)(e.Id & 1)); w.Write(new byte[2 * (e.Id & 1)]); }
                    foreach (Entry e in Entries)
                    {
                        w.Write(e.Type); w.Write(e.Body.Length + 13); w.Write(e.Name.Length); w.Write(Encoding.ASCII.GetBytes(e.Name));
                        e.Pointer = w.BaseStream.Position - 1;
                        w.Write((byte)0);
                        w.Write((byte)0); w.Write(e.Id); w.Write(e.Type); w.Write(e.Body);
                    }
                });
            }

            private byte[] Groups(byte[] raw)
            {
                if (raw.Length > 3 * 60000) return Bytes(w => Stored(w, raw));
                int third = raw.Length / 3;
                byte[][] parts = { raw.Take(third).ToArray(), raw.Skip(third).Take(third).ToArray(), raw.Skip(2 * third).ToArray() };
                return Bytes(w =>
                {
                    Group(w, parts[0], parts[1]);
                    Group(w, parts[2], null);
                });
            }

            // Marker, 2 bytes, method 1, two Int16s, chunk count (acu: 2 more bytes), sizes, chunks.
            private void Group(BinaryWriter w, byte[] packedPart, byte[] storedPart)
            {
                byte[] packed = TestSupport.Compress(packedPart, 1);
                if (packed.Length >= packedPart.Length) throw new InvalidOperationException("chunk does not compress");
                w.Write(Marker); w.Write((short)0); w.Write((byte)1); w.Write((short)0); w.Write((short)0);
                w.Write((short)(storedPart == null ? 1 : 2));
                if (code == "acu") w.Write((short)0);
                w.Write((ushort)packedPart.Length); w.Write((ushort)packed.Length);
                if (storedPart != null) { w.Write((ushort)storedPart.Length); w.Write((ushort)storedPart.Length); }
                w.Write(0); w.Write(packed);
                if (storedPart != null) { w.Write(0); w.Write(storedPart); }
            }

            // One group of stored chunks of 60000 bytes at most: sizes, then each chunk after its 4 bytes.
            private void Stored(BinaryWriter w, byte[] raw)
            {
                int count = (raw.Length + 59999) / 60000;
                Func<int, int> size = i => Math.Min(60000, raw.Length - i * 60000);
                w.Write(Marker); w.Write((short)0); w.Write((byte)1); w.Write((short)0); w.Write((short)0); w.Write((short)count);
                if (code == "acu") w.Write((short)0);
                for (int i = 0; i < count; i++) { w.Write((ushort)size(i)); w.Write((ushort)size(i)); }
                for (int i = 0; i < count; i++) { w.Write(0); w.Write(raw, i * 60000, size(i)); }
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
        }
    }
}
