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
