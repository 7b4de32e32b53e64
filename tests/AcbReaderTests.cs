/*
 * Builds acb datafiles in memory with Ac1Ac2AcbForge, opens them through the main window's browse
 * path, and checks what the tree and the readers (ResourceExtractor's DDS writer and the form's
 * model, skeleton and material reads) produce. Each test starts from its own Browse call. Failure
 * cases go through the shared helpers in Ac1ReaderTests, so acb is checked against the same facts
 * as the other readers.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;
using static ARchive_neXt.Tests.Ac1Ac2AcbForge;

namespace ARchive_neXt.Tests
{
    /// <summary>The acb reader (ResourceExtractor), driven through the main window's own paths.</summary>
    [Collection("forms")]
    public class AcbReaderTests : IDisposable
    {
        /// <summary>
        /// Twenty-four bytes valued 1 to 24, so a pixel that is dropped or shifted shows up as a
        /// wrong value in the DDS check.
        /// </summary>
        private static readonly byte[] Pixels = Enumerable.Range(1, 24).Select(i => (byte)i).ToArray();

        /// <summary>
        /// xUnit makes a new instance for each test and disposes it afterwards, so CleanUp runs
        /// after every test.
        /// </summary>
        public void Dispose() { CleanUp(); }

        /// <summary>The acb skin record, which the reader skips: 14 bytes, flag 1 (4 more bytes), 42 bytes.</summary>
        private static void Skin(BinaryWriter w)
        {
            // Total 61 bytes: 14, the flag byte, the 4 bytes the flag of 1 calls for, then 42.
            w.Write(new byte[14]); w.Write((byte)1); w.Write(new byte[4]); w.Write(new byte[42]);
        }

        /// <summary>
        /// Builds a new array on each call, with one entry per record type and ids 0x301 to 0x304.
        /// The tests look the entries up by these names.
        /// </summary>
        private static Entry[] Entries()
        {
            return new[]
            {
                new Entry(0x00000301, Texture, "tex1", TexturePayload(9, 48, 8, 4, 1, 2, Pixels)),
                new Entry(0x00000302, Model, "mesh1", ModelPayload(false, Skin)),
                new Entry(0x00000303, Skeleton, "skel1", SkeletonPayload()),
                new Entry(0x00000304, Material, "mat1", MaterialPayload(true)),
            };
        }

        [Fact]
        public void Browse_lists_the_datafile_and_groups_its_entries_by_type()
        {
            Entry[] entries = Entries();
            byte[] datafile = Datafile(6, entries);
            Browsed b = Browse("acb", datafile, true, 5);

            // The listed tag is the pointer, then 1, then the stored length.
            Assert.Equal(b.Pointer + ",1," + b.Stored.Length, b.ListedTag);
            // The expanded copy on disk must equal the datafile bytes exactly.
            Assert.Equal(datafile, File.ReadAllBytes(b.Expanded));
            AssertGroups(b, "acb", entries);
        }

        [Fact]
        public void Entries_read_as_texture_model_skeleton_and_material()
        {
            Browsed b = Browse("acb", Datafile(6, Entries()), true, 5);

            AssertTexture(TestSupport.Find(b.Datafile, "tex1"), ResourceExtractor.createDDS, 8, 4, 2, Pixels);

            TestSupport.Call(b.Form, "arxReadModel", TestSupport.Find(b.Datafile, "mesh1"));
            arxForm.acModelStruct m = arxForm.acModel;
            // One mesh, three vertices, one face.
            Assert.Equal(new[] { 1, 3, 1 }, new[] { m.meshCount, m.vertCount, m.faceCount });
            // Checked in order: the first vertex's X, Y and Z, its normal X and Z, then its
            // texture U and V.
            Assert.Equal(new[] { 1000f, -2000f, 4000f, 1f, 3f, 10f, 20f }, new[] { m.vertData[0].vertex.X, m.vertData[0].vertex.Y, m.vertData[0].vertex.Z,
                m.vertData[0].normals.X, m.vertData[0].normals.Z, m.vertData[0].tVert.X, m.vertData[0].tVert.Y });
            Assert.Equal(new[] { 1f, 0f, 2f }, new[] { m.faceData[0].faceIndex.X, m.faceData[0].faceIndex.Y, m.faceData[0].faceIndex.Z });
            // Material IDs are read back as eight-digit hex strings.
            Assert.Equal(new[] { "85000001", "85000002" }, m.materialId);

            TestSupport.Call(b.Form, "arxReadSkeleton", TestSupport.Find(b.Datafile, "skel1"));
            AssertSkeleton();

            TestSupport.Call(b.Form, "arxReadMaterial", TestSupport.Find(b.Datafile, "mat1"));
            AssertMaterial(true);
        }

        [Fact]
        public void A_datafile_whose_count_is_zero_shows_its_one_item_under_the_datafile()
        {
            Ac1ReaderTests.AssertZeroCountItem("acb", true, 5);
        }

        [Theory]
        [InlineData("arxReadModel", "mesh9")]
        [InlineData("arxReadSkeleton", "skel9")]
        [InlineData("arxReadMaterial", "mat9")]
        [InlineData("findMaterial", "mat8")]
        public void A_read_that_fails_leaves_the_datafile_free(string read, string name)
        {
            // "mat8" takes the short material set from Ac1ReaderTests. Each other case has one
            // entry made too short for its reader: a model or material payload cut to 100 bytes,
            // or a skeleton of 13 zero bytes, Int32 1 and 8 zero bytes.
            Entry[] entries = name == "mat8" ? Ac1ReaderTests.MaterialToShortSet(19) : new[]
            {
                name == "mesh9" ? new Entry(0x00000309, Model, "mesh9", Ac1ReaderTests.Cut(ModelPayload(false, Skin), 100))
                : name == "skel9" ? new Entry(0x00000309, Skeleton, "skel9", Bytes(w => { w.Write(new byte[13]); w.Write(1); w.Write(new byte[8]); }))
                : new Entry(0x00000309, Material, "mat9", Ac1ReaderTests.Cut(MaterialPayload(true), 100)),
            };
            Ac1ReaderTests.AssertFailedReadFrees("acb", 6, true, 5, typeof(ResourceExtractor), read, name, entries);
        }
    }
}
