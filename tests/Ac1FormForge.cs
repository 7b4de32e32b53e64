using System;
using System.Drawing;
using System.Windows.Forms;
using Xunit;
using static ARchive_neXt.Tests.Ac1Ac2AcbForge;

namespace ARchive_neXt.Tests
{
    /// <summary>
    /// The ac1 forge the form tests browse: two DXT1 textures, two models whose material
    /// (mat1, 0x85000001) leads through its texture set (set1, 0xD7000001) to tex1.
    /// </summary>
    internal static class Ac1FormForge
    {
        public const uint TextureSet = 0xD70E6670;
        public const ushort Red = 0xF800, Blue = 0x001F, Green = 0x07E0, White = 0xFFFF;

        /// <summary>An 8x4 DXT1 image: two 4x4 blocks, each all its colour0 (RGB565, colour1 0, indices 0).</summary>
        public static byte[] Dxt1(ushort left, ushort right)
        {
            return Bytes(w => { w.Write(left); w.Write((ushort)0); w.Write(0u); w.Write(right); w.Write((ushort)0); w.Write(0u); });
        }

        public static Color Rgb(ushort c565)
        {
            return Color.FromArgb(255, c565 == Red || c565 == White ? 255 : 0, c565 == Green || c565 == White ? 255 : 0, c565 == Blue || c565 == White ? 255 : 0);
        }

        /// <summary>Ac1Model with its first vertex's X (Int16 at payload offset 146, divided by 2000 when
        /// read) set to x0, and its mesh record (the 20 bytes before the 9 skin bytes and the 12 material
        /// bytes) set as the exporters read it: 4 bytes, first vertex 0, 3 vertices, first index 0, 1 face.</summary>
        public static byte[] Mesh(short x0)
        {
            byte[] m = Ac1ReaderTests.Ac1Model();
            BitConverter.GetBytes(x0).CopyTo(m, 146);
            int[] record = { 0, 0, 3, 0, 1 };
            for (int i = 0; i < record.Length; i++) BitConverter.GetBytes(record[i]).CopyTo(m, m.Length - 41 + 4 * i);
            return m;
        }

        /// <summary>Browses the forge; the tree's handle is made, as showing the window does, since Mono's
        /// TreeView raises AfterSelect for a new SelectedNode only once its handle exists.</summary>
        public static Browsed Browse()
        {
            Browsed b = Ac1Ac2AcbForge.Browse("ac1", Datafile(4,
                new Entry(0x00000101, Texture, "tex1", TexturePayload(8, 43, 8, 4, 1, 1, Dxt1(Red, Blue))),
                new Entry(0x00000105, Texture, "tex2", TexturePayload(8, 43, 8, 4, 1, 1, Dxt1(Green, White))),
                new Entry(0x00000102, Model, "mesh1", Mesh(1000)),
                new Entry(0x00000106, Model, "mesh2", Mesh(3000)),
                new Entry(0x85000001, Material, "mat1", Ac1ReaderTests.Ac1Material()),
                new Entry(0xD7000001, TextureSet, "set1", Bytes(w => { w.Write(0L); w.Write(0x00000101); w.Write(0); w.Write(0); }))), false, 1);
            Assert.NotEqual(IntPtr.Zero, TestSupport.Get<TreeView>(b.Form, "tvwMain").Handle);
            return b;
        }

        /// <summary>What a user's click does: the hovered item's handler sets the export mode, then the
        /// clicked item's handler runs; the dialogs it opens are answered (a file dialog with fileName).</summary>
        public static System.Collections.Generic.List<string> Click(arxForm form, string hovered, string hoverHandler, string item, string handler, string fileName = null)
        {
            TestSupport.Call(form, hoverHandler, TestSupport.Get<ToolStripMenuItem>(form, hovered), EventArgs.Empty);
            return TestSupport.Answering(() => TestSupport.Call(form, handler, TestSupport.Get<ToolStripMenuItem>(form, item), EventArgs.Empty), fileName);
        }
    }
}
