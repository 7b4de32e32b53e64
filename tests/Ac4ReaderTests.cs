using System.Linq;
using System.Windows.Forms;
using Xunit;
using static ARchive_neXt.Tests.AclAc4Forge;

namespace ARchive_neXt.Tests
{
    /// <summary>The ac4 reader (AssetReader) with a forge of version 27 (64-bit IDs), driven through the window's tree.</summary>
    [Collection("forms")]
    public class Ac4ReaderTests : AclAc4ReaderTests
    {
        protected override string Code { get { return "ac4"; } }
        protected override int Version { get { return 27; } }
        protected override byte Stride { get { return 28; } }
        protected override int MaterialGap { get { return 63; } }
        protected override int TextureRecordTail { get { return 4; } }
        protected override Microsoft.DirectX.Vector2 SecondVertexUv { get { return new Microsoft.DirectX.Vector2(0.25f, 0.5f); } }
        protected override Microsoft.DirectX.Vector3? SecondVertexNormals { get { return new Microsoft.DirectX.Vector3(200, 201, 202); } }

        protected override string CreateDDS(TreeNode tex) { return AssetReader.createDDS(tex); }

        protected override byte[][] Vertices()
        {
            return new[] { Vertex(2, 4, 6, 2, 100, 0.1f, 0.2f), Vertex(30, -60, 90, 3, 200, 0.25f, 0.5f),
                           Vertex(0, 0, 0, 1, 300, 0.3f, 0.4f), Vertex(5, 5, 5, 5, 400, 0.6f, 0.7f) };
        }

        /// <summary>
        /// Datafiles of size zero are left out of the forge's list; the ones after them, in the same
        /// index table and in the next, keep their own names and data.
        /// </summary>
        [Fact]
        public void ReadForge_DatafileOfSizeZero_IsLeftOutAndTheOthersKeepTheirNames()
        {
            arxForm form = TestSupport.NewForm();
            string gameDir = TestSupport.NewTempDir();
            TestSupport.NewTempDir();
            Datafile a = NewDatafile("DataA", RawBlock(new byte[8])), b = NewDatafile("DataB", new byte[0]),
                     c = NewDatafile("DataC", RawBlock(new byte[16])), d = NewDatafile("DataD", RawBlock(new byte[24]));
            Write(gameDir, "x.forge", Version, new[] { a, b, c }, new[] { d });
            TreeNode forge = TestSupport.Find(TestSupport.AddGame(form, gameDir, Code), "x.forge");

            Assert.Empty(TestSupport.Answering(() => TestSupport.Expand(form, forge)));

            Assert.Equal(new[] { a, c, d }.Select(x => x.Name + ":" + x.Pointer + "," + x.DataId + "," + x.Block.Length),
                         forge.Nodes.Cast<TreeNode>().Select(n => n.Text + ":" + n.Tag));
        }

        /// <summary>
        /// A datafile whose leading count is zero holds one entry, named by the 4 characters after
        /// the count: it is shown under the datafile node with the menu of its type.
        /// </summary>
        [Fact]
        public void ReadDatafile_LeadingCountZero_ShowsTheTypedEntryUnderTheDatafile()
        {
            arxForm form = TestSupport.NewForm();
            string gameDir = TestSupport.NewTempDir();
            TestSupport.NewTempDir();
            byte[] raw = new byte[] { 0, 0, (byte)'S', (byte)'K', (byte)'E', (byte)'L' }.Concat(new byte[64]).ToArray();
            Write(gameDir, "x.forge", Version, new[] { NewDatafile("DataZ", Block(raw)) });
            TreeNode forge = TestSupport.Expand(form, TestSupport.Find(TestSupport.AddGame(form, gameDir, Code), "x.forge"));
            TreeNode datafile = TestSupport.Find(forge, "DataZ");

            Assert.Empty(TestSupport.Answering(() => TestSupport.Expand(form, datafile)));

            TreeNode entry = Assert.Single(datafile.Nodes.Cast<TreeNode>());
            Assert.Equal(new[] { "SKEL", "DataZ", "SKEL" }, new[] { entry.Name, entry.Text, entry.Tag });
            Assert.Same(arxForm.arxSkeletons, entry.ContextMenuStrip);
        }

        /// <summary>A 28-byte vertex: x, y, z, divisor, 6 bytes, normal x, y, z, float u, float v.</summary>
        private static byte[] Vertex(short x, short y, short z, short s, short n, float u, float v)
        {
            return Bytes(w =>
            {
                w.Write(x); w.Write(y); w.Write(z); w.Write(s); w.Write(new byte[6]);
                w.Write(n); w.Write((short)(n + 1)); w.Write((short)(n + 2)); w.Write(u); w.Write(v);
            });
        }
    }
}
