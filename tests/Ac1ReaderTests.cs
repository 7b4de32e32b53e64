using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Xunit;
using static ARchive_neXt.Tests.Ac1Ac2AcbForge;

namespace ARchive_neXt.Tests
{
    /// <summary>The ac1 reader (ArchiveExtractor), driven through the main window's own paths.</summary>
    [Collection("forms")]
    public class Ac1ReaderTests : IDisposable
    {
        private static readonly byte[] Pixels = Enumerable.Range(1, 24).Select(i => (byte)i).ToArray();

        public void Dispose() { CleanUp(); }

        // ---- the ac1 entry layouts (@k = P + k; the payload starts at @2) ----

        /// <summary>@2 fileID, @6 type, @10 modelType, @14 aCount 0, @18 one 76-byte bone, 6 bytes, the
        /// model marker, Int32 rel (material block = offset after rel + rel + 8), 4 bytes, vertex size 0x20,
        /// vertex and face byte counts, 8 bytes, mesh count 1, shadow count 0, 4 bytes, 3 vertices, 1 face,
        /// one 20-byte mesh record, its skin (2, count, 4, bone numbers), then 2 material IDs.</summary>
        internal static byte[] Ac1Model()
        {
            return Bytes(w =>
            {
                w.Write(0xA0000001u); w.Write(0x12345678u); w.Write(3); w.Write(0);
                w.Write(1);
                w.Write(0xB0000001u); w.Write(0x0Bu); w.Write(0xC0000001u);
                foreach (float f in new float[] { 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1, 0, 4, 5, 6, 1 }) w.Write(f);
                w.Write(new byte[6]); w.Write(ModelMarker);
                long relAt = w.BaseStream.Position;
                w.Write(0); w.Write(0); w.Write(0x20); w.Write(3 * 0x20); w.Write(6); w.Write(0L); w.Write(1); w.Write(0); w.Write(0);
                Vertex(w, true, 1000, -2000, 4000);
                Vertex(w, true, 0, 0, 0);
                Vertex(w, true, 2000, 0, 0);
                w.Write((ushort)0); w.Write((ushort)1); w.Write((ushort)2);
                w.Write(0); w.Write(0); w.Write(0); w.Write(1); w.Write(0);
                w.Write((short)0); w.Write((byte)2); w.Write(0); w.Write(new byte[] { 0, 1 });
                long materials = w.BaseStream.Position;
                w.Write(2); w.Write(0x85000001u); w.Write(0x85000002u);
                w.Seek((int)relAt, SeekOrigin.Begin);
                w.Write((int)(materials - (relAt + 4) - 8));
            });
        }

        /// <summary>@14 bone count 2, then bone records with 9 bytes between flag/parent and matrix.</summary>
        internal static byte[] Ac1Skeleton()
        {
            return Bytes(w =>
            {
                w.Write(new byte[12]); w.Write(2);
                Bone(w, 0xB0000001, 0x11111111, null, new byte[9], 0, 0, 0);
                Bone(w, 0xB0000002, 0x22222222, 0xB0000001, new byte[9], 1.5f, 2.5f, 3.5f);
            });
        }

        /// <summary>@2 fileID, resType, shaderRef, matSetRefA, matSetRefB, unkRefA, 29 bytes, @55 unkRefB,
        /// 4 bytes, @63 count, then records (C, D, 2 bytes, Int16 instruction, body): 0x0A float, 0x0D
        /// vector, 0x13 keyed on its second ID F (7D08460D: A, B, G, I; C52E2125: 2 vectors, Int16).</summary>
        internal static byte[] Ac1Material()
        {
            return Bytes(w =>
            {
                foreach (uint v in new uint[] { 0x85000001, 0x0000000C, 0x5A000001, 0xD7000001, 0xD7000002, 0x0000AAAA }) w.Write(v);
                w.Write(new byte[29]); w.Write(0x0000BBBB); w.Write(0); w.Write(4);
                Record(w, 1, 0x0A); w.Write(0.75f);
                Record(w, 2, 0x0D); w.Write(1f); w.Write(2f); w.Write(3f); w.Write(4f);
                Record(w, 3, 0x13); w.Write(0xE0000001u); w.Write(0x7D08460Du); w.Write(11); w.Write(12); w.Write(0x0000AD11); w.Write(0x0000DD51);
                Record(w, 4, 0x13); w.Write(0xE0000002u); w.Write(0xC52E2125u);
                for (int i = 1; i <= 8; i++) w.Write(i / 8f);
                w.Write((short)-3);
            });
        }

        private static void Record(BinaryWriter w, int n, short instruction)
        {
            w.Write(0xC0 + n); w.Write(0xD0 + n); w.Write((short)0); w.Write(instruction);
        }

        private static Entry[] Entries()
        {
            return new[]
            {
                new Entry(0x00000101, Texture, "tex1", TexturePayload(8, 43, 8, 4, 1, 2, Pixels)),
                new Entry(0x00000102, Model, "mesh1", Ac1Model()),
                new Entry(0x00000103, Skeleton, "skel1", Ac1Skeleton()),
                new Entry(0x00000104, Material, "mat1", Ac1Material()),
            };
        }

        /// <summary>An expanded datafile whose count is zero: the 4-character type, then bytes that compress.</summary>
        private static byte[] ZeroCountDatafile()
        {
            return Bytes(w => { w.Write((short)0); w.Write(Encoding.ASCII.GetBytes("SKEL")); w.Write(new byte[300]); });
        }

        /// <summary>Expanding such a datafile shows its one item under the datafile node, with the skeleton menu.</summary>
        internal static void AssertZeroCountItem(string code, bool kTable, int method)
        {
            Browsed b = Browse(code, ZeroCountDatafile(), kTable, method);
            TreeNode item = b.Datafile.Nodes.Cast<TreeNode>().Single();
            Assert.Equal("SKEL|data1|SKEL", item.Name + "|" + item.Text + "|" + item.Tag);
            Assert.NotSame(arxForm.arxExport, arxForm.arxSkeletons);
            Assert.Same(arxForm.arxSkeletons, item.ContextMenuStrip);
        }

        /// <summary>Browses the entries, of which the last ends the datafile early, runs read (a window
        /// method, or the reader's findMaterial) on the entry named name, which must fail with an exception
        /// and no message, and then opens the expanded datafile with no sharing, as the next read does.</summary>
        internal static void AssertFailedReadFrees(string code, int idPad, bool kTable, int method, Type reader, string read, string name, params Entry[] entries)
        {
            Browsed b = Browse(code, Datafile(idPad, entries), kTable, method);
            TreeNode entry = TestSupport.Find(b.Datafile, name);
            Exception thrown = null;
            Assert.Empty(TestSupport.Answering(() => thrown = Xunit.Record.Exception(() => TestSupport.Call(read == "findMaterial" ? reader : (object)b.Form, read, entry))));
            Assert.True(thrown is EndOfStreamException || thrown is InvalidDataException, "thrown: " + thrown);
            new FileStream(b.Expanded, FileMode.Open, FileAccess.Read, FileShare.None).Dispose();
        }

        /// <summary>A material (link to set9 at @14 for ac1, @19 for ac2/acb) and, last, set9 ending before its texture references.</summary>
        internal static Entry[] MaterialToShortSet(int linkAt)
        {
            return new[]
            {
                new Entry(0x85000008, Material, "mat8", Bytes(w => { w.Write(new byte[linkAt - 2]); w.Write(0xD7000009u); w.Write(0); })),
                new Entry(0xD7000009, Ac1FormForge.TextureSet, "set9", new byte[4]),
            };
        }

        /// <summary>The first count bytes of a payload: an entry cut short.</summary>
        internal static byte[] Cut(byte[] payload, int count) { return payload.Take(count).ToArray(); }

        // ---- tests ----

        [Fact]
        public void A_datafile_whose_count_is_zero_shows_its_one_item_under_the_datafile()
        {
            AssertZeroCountItem("ac1", false, 1);
        }

        [Theory]
        [InlineData("arxReadModel", "mesh9")]
        [InlineData("arxReadSkeleton", "skel9")]
        [InlineData("arxReadMaterial", "mat9")]
        [InlineData("findMaterial", "mat8")]
        public void A_read_that_fails_leaves_the_datafile_free(string read, string name)
        {
            Entry[] entries = name == "mat8" ? MaterialToShortSet(14) : new[]
            {
                name == "mesh9" ? new Entry(0x00000109, Model, "mesh9", Cut(Ac1Model(), 150))
                : name == "skel9" ? new Entry(0x00000109, Skeleton, "skel9", Bytes(w => { w.Write(new byte[12]); w.Write(1); w.Write(new byte[8]); }))
                : new Entry(0x00000109, Material, "mat9", Cut(Ac1Material(), 70)),
            };
            AssertFailedReadFrees("ac1", 4, false, 1, typeof(ArchiveExtractor), read, name, entries);
        }

        [Fact]
        public void A_datafile_that_ends_before_the_value_after_its_last_chunk_is_reported_and_its_output_left_free()
        {
            TreeNode forge;
            byte[] stored = Compressed(Datafile(4, Entries()), false, 1);
            var shown = BrowseBad("ac1", p => Forge(p, "data1", stored.Take(stored.Length - 8).ToArray()), out forge);

            Assert.StartsWith("DATAFILE Error: Error expanding DATAFILE", shown.Single());
            Assert.Equal("", TestSupport.Find(forge, "data1").Name);
            new FileStream(arxForm.tempDir + "\\x.forge\\data1.ac1", FileMode.Open, FileAccess.Read, FileShare.None).Dispose();
        }

        [Fact]
        public void Browse_lists_the_datafile_and_groups_its_entries_by_type()
        {
            Entry[] entries = Entries();
            byte[] datafile = Datafile(4, entries);
            Browsed b = Browse("ac1", datafile, false, 1);

            Assert.Equal(b.Pointer + ",1," + b.Stored.Length, b.ListedTag);
            Assert.Equal(datafile, File.ReadAllBytes(b.Expanded));
            AssertGroups(b, "ac1", entries);
        }

        [Fact]
        public void Entries_read_as_texture_model_skeleton_and_material()
        {
            Browsed b = Browse("ac1", Datafile(4, Entries()), false, 1);

            AssertTexture(TestSupport.Find(b.Datafile, "tex1"), ArchiveExtractor.createDDS, 8, 4, 2, Pixels);

            arxForm.acModelStruct m = AssertModel(b);
            Assert.Equal(-4f, m.boneStruct[0].transMatrix.M41);
            Assert.Equal(new byte[] { 0, 1 }, m.skinData[0].boneNo);
            Assert.Equal(new[] { "85000001", "85000002" }, m.materialId);

            TestSupport.Call(b.Form, "arxReadSkeleton", TestSupport.Find(b.Datafile, "skel1"));
            AssertSkeleton();

            TestSupport.Call(b.Form, "arxReadMaterial", TestSupport.Find(b.Datafile, "mat1"));
            arxForm.acMatStruct mat = arxForm.matStruct;
            Assert.Equal(new[] { "85000001", "0000000C", "5A000001", "D7000001", "D7000002", "0000AAAA", "0000BBBB" },
                new[] { mat.fileID, mat.resType, mat.shaderRef, mat.matSetRefA, mat.matSetRefB, mat.unkRefA, mat.unkRefB });
            Assert.Equal(new short[] { 0x0A, 0x0D, 0x13, 0x13 }, mat.instruction);
            Assert.Equal(new[] { "000000C1", "000000D1" }, new[] { mat.unkRefC[0], mat.unkRefD[0] });
            Assert.Equal(0.75f, mat.unkFloat[0]);
            Assert.Equal(4f, mat.unkVector4_1[1].W);
            Assert.Equal(new[] { "E0000001", "7D08460D", "0000AD11", "0000DD51" }, new[] { mat.unkRefE[2], mat.unkRefF[2], mat.unkRefG[2], mat.unkRefI[2] });
            Assert.Equal(new[] { 11, 12 }, new[] { mat.unkIntA[2], mat.unkIntB[2] });
            Assert.Equal(new[] { 0.125f, 1f }, new[] { mat.unkVector4_1[3].X, mat.unkVector4_2[3].W });
            Assert.Equal(-3, mat.unkIntA[3]);
        }

        [Fact]
        public void A_file_that_is_not_a_forge_is_reported_and_left_unexpanded()
        {
            TreeNode forge;
            var shown = BrowseBad("ac1", p => File.WriteAllBytes(p, Encoding.ASCII.GetBytes("NOTFORGE\0" + new string('\0', 32))), out forge);

            Assert.Equal(new[] { "Not a Valid File: Not a valid forge file!" }, shown);
            Assert.Equal("forge", forge.Tag);
            Assert.Equal("...", forge.Nodes.Cast<TreeNode>().Single().Text);
        }

        [Fact]
        public void A_datafile_without_the_chunk_marker_is_reported_and_left_unexpanded()
        {
            TreeNode forge;
            var shown = BrowseBad("ac1", p => Forge(p, "data1", new byte[0x200]), out forge);

            Assert.Equal(new[] { "Not a Compressed DATAFILE: This is not a compressed DATAFILE, and its contents are unknown." }, shown);
            AssertUnexpanded(TestSupport.Find(forge, "data1"), "ac1");
        }
    }
}
