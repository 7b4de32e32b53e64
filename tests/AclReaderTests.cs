/*
 * Binds the shared acl and ac4 facts to acl: forge version 25, 16-byte vertices, a 56-byte
 * material gap, no tail after texture records, and AssetExtractor.createDDS for textures. It also
 * checks that a forge whose index is split over two chained tables lists every datafile.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Xunit;
using static ARchive_neXt.Tests.AclAc4Forge;

namespace ARchive_neXt.Tests
{
    /// <summary>The acl reader (AssetExtractor), driven through the window's tree.</summary>
    [Collection("forms")]
    public class AclReaderTests : AclAc4ReaderTests
    {
        protected override string Code { get { return "acl"; } }
        protected override int Version { get { return 25; } }
        protected override byte Stride { get { return 0x10; } }
        protected override int MaterialGap { get { return 56; } }
        protected override int TextureRecordTail { get { return 0; } }
        protected override Microsoft.DirectX.Vector2 SecondVertexUv { get { return new Microsoft.DirectX.Vector2(11, 21); } }

        protected override string CreateDDS(TreeNode tex) { return AssetExtractor.createDDS(tex); }

        protected override byte[][] Vertices()
        {
            // The second vertex (30, -60, 90) divided by 3 gives the (10, -20, 30) that the shared
            // model test expects, and its 11, 21 is SecondVertexUv.
            return new[] { Vertex(2, 4, 6, 2, 10, 20), Vertex(30, -60, 90, 3, 11, 21),
                           Vertex(0, 0, 0, 1, 12, 22), Vertex(5, 5, 5, 5, 13, 23) };
        }

        /// <summary>A 0x10-stride vertex: x, y, z, divisor, 4 bytes, u, v.</summary>
        private static byte[] Vertex(short x, short y, short z, short s, short u, short v)
        {
            // 4 shorts (8 bytes), an Int32 (4), then 2 shorts (4) come to the 0x10 stride.
            return Bytes(w => { w.Write(x); w.Write(y); w.Write(z); w.Write(s); w.Write(0); w.Write(u); w.Write(v); });
        }

        [Fact]
        public void Forge_WithTwoIndexTables_ListsTheDatafilesOfBoth()
        {
            arxForm form = TestSupport.NewForm();
            string gameDir = TestSupport.NewTempDir();
            TestSupport.NewTempDir();
            // RawBlock wraps each body in 4 leading and 8 trailing bytes, so the blocks are 20, 28
            // and 36 bytes long.
            Datafile a = NewDatafile("DataA", RawBlock(new byte[8])), b = NewDatafile("DataB", RawBlock(new byte[16])),
                     c = NewDatafile("DataC", RawBlock(new byte[24]));
            // The first table holds only DataA. Write chains its header to a second table that
            // holds DataB and DataC.
            Write(gameDir, "two.forge", 25, new[] { a }, new[] { b, c });
            TreeNode forge = TestSupport.Find(TestSupport.AddGame(form, gameDir, "acl"), "two.forge");

            List<string> shown = TestSupport.Answering(() => TestSupport.Expand(form, forge));

            Assert.Empty(shown);
            Assert.Equal(new[] { "DataA", "DataB", "DataC" }, forge.Nodes.Cast<TreeNode>().Select(n => n.Text));
            // Write numbers DataIds across all tables in order, so DataC, the third datafile, gets
            // 0x5002.
            Assert.Equal(c.Pointer + "," + c.DataId + "," + c.Block.Length, forge.Nodes[2].Tag);
        }
    }
}
