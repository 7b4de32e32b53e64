/*
 * Views the forged textures tex1 and tex2 through the main window and checks both the picture box
 * and the window's showImg bitmap, zooming, export of one texture as PNG, and export of a whole
 * group to a folder, including a cancelled folder dialog. AssertImage samples the bottom-left and
 * top-right pixels, so one pixel of each 4x4 DXT1 block is checked. Cancelling works like
 * TestSupport.Answering but cancels file and folder dialogs instead of accepting them.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using FreeImageAPI;
using Xunit;
using static ARchive_neXt.Tests.Ac1Ac2AcbForge;
using static ARchive_neXt.Tests.Ac1FormForge;
using static ARchive_neXt.Tests.TestSupport;

namespace ARchive_neXt.Tests
{
    /// <summary>Viewing, zooming and exporting texture entries through the main window.</summary>
    [Collection("forms")]
    public class TextureFormTests : IDisposable
    {
        /// <summary>
        /// CleanUp comes from the forge helpers and runs after each test.
        /// </summary>
        public void Dispose() { CleanUp(); }

        private static Browsed ViewTex1()
        {
            Browsed b = Browse();
            Assert.Empty(Answering(() => Select(b.Form, Find(b.Datafile, "tex1"))));
            return b;
        }

        /// <summary>The image has the size and its left and right blocks the colours.</summary>
        internal static void AssertImage(Bitmap bmp, int width, int height, ushort left, ushort right)
        {
            // For an 8x4 image made of two 4x4 blocks, pixel (0, 3) lies in the left block and
            // pixel (7, 0) in the right one.
            Assert.Equal(new[] { width, height, Rgb(left).ToArgb(), Rgb(right).ToArgb() },
                         new[] { bmp.Width, bmp.Height, bmp.GetPixel(0, height - 1).ToArgb(), bmp.GetPixel(width - 1, 0).ToArgb() });
        }

        private static void AssertShown(arxForm form, int width, int height, ushort left, ushort right)
        {
            AssertImage((Bitmap)Get<PictureBox>(form, "pbxImageViewer").Image, width, height, left, right);
            // showImg must have the same size as the shown image, so a zoom has to rescale both.
            Assert.Equal(new[] { width, height }, new[] { Get<FreeImageBitmap>(form, "showImg").Width, Get<FreeImageBitmap>(form, "showImg").Height });
        }

        /// <summary>Runs an action and cancels the folder or file dialog it opens; message boxes are closed
        /// and their "caption: text" returned.</summary>
        internal static List<string> Cancelling(Action action)
        {
            List<string> shown = new List<string>();
            HashSet<Form> answered = new HashSet<Form>();
            Timer timer = new Timer { Interval = 100 };
            timer.Tick += (s, e) =>
            {
                // The forms are copied to an array because closing them changes
                // Application.OpenForms while it is being enumerated.
                foreach (Form open in Application.OpenForms.Cast<Form>().Where(f => !answered.Contains(f)).ToArray())
                {
                    // A message box records only its caption, unlike Answering, and is cancelled
                    // by its Cancel button if it has one, else closed.
                    Button cancel = open.Controls.OfType<Button>().FirstOrDefault(c => c.Text == "Cancel");
                    if (open.GetType().Name.Contains("MessageBox")) shown.Add(open.Text);
                    else if (open.GetType().Name != "DialogForm" || cancel == null) continue;
                    // BeginInvoke delays the click, so the form stays open until later ticks;
                    // marking it answered prevents a second click.
                    answered.Add(open);
                    open.BeginInvoke(cancel == null ? new Action(open.Close) : new Action(cancel.PerformClick));
                }
            };
            timer.Start();
            try { action(); }
            finally { timer.Stop(); timer.Dispose(); }
            return shown;
        }

        [Fact]
        public void Export_all_with_the_folder_dialog_cancelled_exports_nothing()
        {
            Browsed b = Browse();
            TreeNode tex = Find(b.Datafile, "tex1");
            // Without a folder the names would go to the root of the file system
            string listed = tex.Tag.ToString();
            // Records which of these files already existed, so the finally block deletes only
            // files this test might have made.
            string[] atRoot = { Path.Combine(Path.GetPathRoot(arxForm.tempDir), "tex1.DDS"), Path.Combine(Path.GetPathRoot(arxForm.tempDir), "tex2.DDS") };
            bool[] there = atRoot.Select(File.Exists).ToArray();
            Select(b.Form, tex.Parent);
            try
            {
                Call(b.Form, "tsmiExportAll_Click_Hover", Get<ToolStripMenuItem>(b.Form, "tsmiExportAll"), EventArgs.Empty);
                Assert.Empty(Cancelling(() => Call(b.Form, "tsmiExportImages_Click", Get<ToolStripMenuItem>(b.Form, "tsmiExportAll"), EventArgs.Empty)));

                // The Tag is unchanged, so cancelling did not mark the texture as exported.
                Assert.Equal(listed, tex.Tag);
                Assert.Equal(there, atRoot.Select(File.Exists));
            }
            finally
            {
                for (int i = 0; i < atRoot.Length; i++) if (!there[i]) File.Delete(atRoot[i]);
            }
        }

        [Fact]
        public void Selecting_a_texture_shows_the_built_dds_and_selecting_it_again_shows_that_file()
        {
            Browsed b = ViewTex1();
            TreeNode tex = Find(b.Datafile, "tex1");
            // tex1 is built as a DDS file inside the unpacked x.forge folder of tempDir.
            string dds = arxForm.tempDir + "\\x.forge\\tex1.DDS";

            Assert.Equal("DDS," + dds, tex.Tag);
            AssertShown(b.Form, 8, 4, Red, Blue);
            // The status bar shows the height as "4" and the width as "x 8".
            Assert.Equal("4|x 8", Get<ToolStripStatusLabel>(b.Form, "tsslImgHeight").Text + "|" + Get<ToolStripStatusLabel>(b.Form, "tsslImgWidth").Text);

            // The rewritten Tag cannot be parsed again: the second view must load the built file as it is now
            File.WriteAllBytes(dds, File.ReadAllBytes(dds).Take(128).Concat(Dxt1(Green, White)).ToArray());
            // Selecting the group first makes AfterSelect run again for tex1, since selecting the
            // node already selected raises no event.
            Assert.Empty(Answering(() => { Select(b.Form, b.Datafile); Select(b.Form, tex); }));
            AssertShown(b.Form, 8, 4, Green, White);
        }

        [Fact]
        public void Zoom_200_then_50_rescales_from_the_original_size()
        {
            Browsed b = ViewTex1();

            Call(b.Form, "tsmiZoom_Click", Get<ToolStripMenuItem>(b.Form, "tsmi200"), EventArgs.Empty);
            // 200% of 8x4 gives 16x8.
            AssertShown(b.Form, 16, 8, Red, Blue);
            Call(b.Form, "tsmiZoom_Click", Get<ToolStripMenuItem>(b.Form, "tsmi50"), EventArgs.Empty);
            // 50% gives 4x2, half the original 8x4, not 8x4 as half of the zoomed 16x8.
            AssertShown(b.Form, 4, 2, Red, Blue);
            Assert.Equal("Zoom 50%", Get<ToolStripDropDownButton>(b.Form, "tsddZoom").Text);
        }

        [Fact]
        public void Export_as_PNG_writes_the_shown_texture()
        {
            Browsed b = ViewTex1();
            string png = Path.Combine(NewDir(), "out.png");

            Assert.Empty(Click(b.Form, "tsmiExportAs", "tsmiExportAs_Click_Hover", "tsmiPNG", "tsmiExportImages_Click", png));
            using (FreeImageBitmap img = FreeImageBitmap.FromFile(png))
                AssertImage((Bitmap)img, 8, 4, Red, Blue);
        }

        [Fact]
        public void Export_all_writes_every_texture_of_the_group_under_its_own_name_also_one_viewed_before()
        {
            Browsed b = Browse();
            // Viewing tex2 first rewrites its Tag, which Export all must still handle.
            Assert.Empty(Answering(() => Select(b.Form, Find(b.Datafile, "tex2"))));
            string outDir = NewDir();
            // The folder dialog's path is preset to outDir before the export.
            Get<FolderBrowserDialog>(b.Form, "fbdBrowseFolders").SelectedPath = outDir;
            Select(b.Form, Find(b.Datafile, "tex1").Parent);

            Assert.Empty(Click(b.Form, "tsmiExportAll", "tsmiExportAll_Click_Hover", "tsmiExportAll", "tsmiExportImages_Click"));
            Assert.Equal(new[] { "tex1.DDS", "tex2.DDS" }, Directory.GetFiles(outDir).Select(Path.GetFileName).OrderBy(n => n));
            foreach (string name in new[] { "tex1", "tex2" })
                Assert.Equal(File.ReadAllBytes(arxForm.tempDir + "\\x.forge\\" + name + ".DDS"), File.ReadAllBytes(Path.Combine(outDir, name + ".DDS")));
            using (FreeImageBitmap img = FreeImageBitmap.FromFile(Path.Combine(outDir, "tex2.DDS")))
                AssertImage((Bitmap)img, 8, 4, Green, White);
        }
    }
}
