using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;
using static ARchive_neXt.Tests.Ac1Ac2AcbForge;

namespace ARchive_neXt.Tests
{
    /// <summary>The ac2 reader (ResourceLoader), driven through the main window's own paths.</summary>
    [Collection("forms")]
    public class Ac2ReaderTests : IDisposable
    {
        private static readonly byte[] Pixels = Enumerable.Range(1, 24).Select(i => (byte)i).ToArray();

        public void Dispose() { CleanUp(); }

        /// <summary>The ac2 skin record: 9 bytes, bone count, 9 bytes, the bone numbers, 42 - count bytes.</summary>
        private static void Skin(BinaryWriter w)
        {
            w.Write(new byte[9]); w.Write((byte)2); w.Write(new byte[9]); w.Write(new byte[] { 0, 1 }); w.Write(new byte[40]);
        }

        private static Entry[] Entries()
        {
            return new[]
            {
                new Entry(0x00000201, Texture, "tex1", TexturePayload(9, 44, 8, 4, 1, 2, Pixels)),
                new Entry(0x00000202, Model, "mesh1", ModelPayload(true, Skin)),
                new Entry(0x00000203, Skeleton, "skel1", SkeletonPayload()),
                new Entry(0x00000204, Material, "mat1", MaterialPayload(false)),
            };
        }

        [Fact]
        public void Browse_lists_the_datafiles_of_both_index_tables_and_groups_the_entries_by_type()
        {
            Entry[] entries = Entries();
            byte[] datafile = Datafile(6, entries);
            Browsed b = Browse("ac2", datafile, true, 2, secondTable: true);

            Assert.Equal(b.Pointer + ",2," + b.Stored.Length, b.ListedTag);
            Assert.Equal(datafile, File.ReadAllBytes(b.Expanded));
            AssertGroups(b, "ac2", entries);
        }

        [Fact]
        public void Entries_read_as_texture_model_skeleton_and_material()
        {
            Browsed b = Browse("ac2", Datafile(6, Entries()), true, 2);

            AssertTexture(TestSupport.Find(b.Datafile, "tex1"), ResourceLoader.createDDS, 8, 4, 2, Pixels);

            arxForm.acModelStruct m = AssertModel(b);
            Assert.Equal(new byte[] { 0, 1 }, m.skinData[0].boneNo);
            Assert.Equal(new[] { "85000001", "85000002" }, m.materialId);

            TestSupport.Call(b.Form, "arxReadSkeleton", TestSupport.Find(b.Datafile, "skel1"));
            AssertSkeleton();

            TestSupport.Call(b.Form, "arxReadMaterial", TestSupport.Find(b.Datafile, "mat1"));
            AssertMaterial(false);
        }

        [Fact]
        public void A_datafile_without_the_chunk_marker_after_its_table_is_reported_and_left_unexpanded()
        {
            TreeNode forge;
            var shown = BrowseBad("ac2", p => Forge(p, "data1", new byte[0x200]), out forge);

            Assert.Equal(new[] { "Not a Compressed DATAFILE: This is not a compressed DATAFILE, and its contents are unknown." }, shown);
            AssertUnexpanded(TestSupport.Find(forge, "data1"), "ac2");
        }

        [Fact]
        public void A_datafile_whose_count_is_zero_shows_its_one_item_under_the_datafile()
        {
            Ac1ReaderTests.AssertZeroCountItem("ac2", true, 2);
        }

        [Theory]
        [InlineData("arxReadModel", "mesh9")]
        [InlineData("arxReadSkeleton", "skel9")]
        [InlineData("arxReadMaterial", "mat9")]
        [InlineData("findMaterial", "mat8")]
        public void A_read_that_fails_leaves_the_datafile_free(string read, string name)
        {
            Entry[] entries = name == "mat8" ? Ac1ReaderTests.MaterialToShortSet(19) : new[]
            {
                name == "mesh9" ? new Entry(0x00000309, Model, "mesh9", Ac1ReaderTests.Cut(ModelPayload(true, Skin), 100))
                : name == "skel9" ? new Entry(0x00000309, Skeleton, "skel9", Bytes(w => { w.Write(new byte[13]); w.Write(1); w.Write(new byte[8]); }))
                : new Entry(0x00000309, Material, "mat9", Ac1ReaderTests.Cut(MaterialPayload(false), 100)),
            };
            Ac1ReaderTests.AssertFailedReadFrees("ac2", 6, true, 2, typeof(ResourceLoader), read, name, entries);
        }
    }
}
