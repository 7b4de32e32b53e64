using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Microsoft.DirectX;
using Xunit;
using static ARchive_neXt.Tests.Ac1Ac2AcbForge;
using static ARchive_neXt.Tests.Ac1FormForge;
using static ARchive_neXt.Tests.TestSupport;

namespace ARchive_neXt.Tests
{
    /// <summary>Viewing and exporting model entries through the main window. The ac1 reader divides the
    /// Int16 positions by 2000 (1000 → 0.5); a type-3 model is then divided by 0.00305 for .x and OBJ,
    /// by 0.0000305 for ARX; UVs by 2048.</summary>
    [Collection("forms")]
    public class ModelFormTests : IDisposable
    {
        public void Dispose() { CleanUp(); }

        private static string F(float v) { return v.ToString("F6"); }

        private static Browsed ViewMesh1()
        {
            Browsed b = Browse();
            Assert.Empty(Answering(() => Select(b.Form, Find(b.Datafile, "mesh1"))));
            return b;
        }

        private static string Built(string name) { return arxForm.tempDir + "\\x.forge\\" + name; }

        /// <summary>Mesh(1000) with a second mesh record (and skin record) of the same face, and one
        /// material ID for the two meshes: Int32 mesh count @134, Int32 model pointer @106 (read at 110,
        /// then 8 bytes to the material count).</summary>
        internal static byte[] TwoMeshesOneMaterial()
        {
            byte[] m = Mesh(1000);
            byte[] mesh = m.Skip(m.Length - 41).Take(20).ToArray(), skin = m.Skip(m.Length - 21).Take(9).ToArray();
            byte[] two = m.Take(m.Length - 41).Concat(mesh).Concat(mesh).Concat(skin).Concat(skin)
                          .Concat(BitConverter.GetBytes(1)).Concat(BitConverter.GetBytes(0x85000001u)).ToArray();
            BitConverter.GetBytes(2).CopyTo(two, 134);
            BitConverter.GetBytes(two.Length - 8 - 118).CopyTo(two, 106);
            return two;
        }

        /// <summary>Browses a forge of tex1, mat1, set1 (as Ac1FormForge's) and one model of this name.</summary>
        private static Browsed BrowseModel(string name, byte[] model)
        {
            Browsed b = Browse("ac1", Datafile(4,
                new Entry(0x00000101, Texture, "tex1", TexturePayload(8, 43, 8, 4, 1, 1, Dxt1(Red, Blue))),
                new Entry(0x00000107, Model, name, model),
                new Entry(0x85000001, Material, "mat1", Ac1ReaderTests.Ac1Material()),
                new Entry(0xD7000001, TextureSet, "set1", Bytes(w => { w.Write(0L); w.Write(0x00000101); w.Write(0); w.Write(0); }))), false, 1);
            Assert.NotEqual(IntPtr.Zero, Get<TreeView>(b.Form, "tvwMain").Handle);
            return b;
        }

        [Fact]
        public void Export_OBJ_of_a_model_with_fewer_material_IDs_than_meshes_writes_the_material_of_the_mesh_that_has_one()
        {
            Browsed b = BrowseModel("two", TwoMeshesOneMaterial());
            Assert.Empty(Answering(() => Select(b.Form, Find(b.Datafile, "two"))));
            string dir = NewDir(), obj = Path.Combine(dir, "out.obj");

            Assert.Empty(Click(b.Form, "tsmiModelsExportAs", "tsmiExportAs_Click_Hover", "tsmiOBJ", "tsmiExportModels_Click", obj));
            Assert.Equal(new[] { "mtllib two.mtl", "g two_0", "usemtl mat1", "f 1/1 2/2 3/3", "g two_1", "f 1/1 2/2 3/3" },
                         File.ReadAllLines(obj).Where(l => Regex.IsMatch(l, "^(mtllib|g|usemtl|f) ")));
            Assert.Equal(new[] { "newmtl mat1", "map_Kd tex1.dds" }, File.ReadAllLines(Path.Combine(dir, "two.mtl")).Where(l => Regex.IsMatch(l, "^(newmtl|map_)")));
        }

        [Fact]
        public void Export_OBJ_of_a_model_whose_reader_stopped_after_a_warning_writes_no_mesh()
        {
            byte[] model = Mesh(1000);
            BitConverter.GetBytes(0x1C).CopyTo(model, 114);        // a vertex size the ac1 reader does not read
            Browsed b = BrowseModel("odd", model);
            Assert.Equal(new[] { "Vert Read: Not yet implemented!\n\nvertTableSize = 28" }, Answering(() => Select(b.Form, Find(b.Datafile, "odd"))));
            string obj = Path.Combine(NewDir(), "out.obj");

            Assert.Empty(Click(b.Form, "tsmiModelsExportAs", "tsmiExportAs_Click_Hover", "tsmiOBJ", "tsmiExportModels_Click", obj));
            Assert.DoesNotContain(File.ReadAllLines(obj), l => l.StartsWith("g ") || l.StartsWith("f "));
        }

        [Fact]
        public void Selecting_a_model_writes_its_x_file_with_the_texture_its_material_leads_to()
        {
            Browsed b = Browse();
            TreeNode mesh = Find(b.Datafile, "mesh1");
            string listed = mesh.Tag.ToString();
            Assert.Empty(Answering(() => Select(b.Form, mesh)));

            string x = Built("mesh1.x");
            Assert.Equal("MDL," + x + "|" + listed, mesh.Tag + "|" + mesh.ImageKey);
            string[] lines = File.ReadAllLines(x);
            Assert.Equal(new[] { "3;", string.Join(";", F(0.5f / 0.00305f), F(-1f / 0.00305f), F(2f / 0.00305f)) + ";,", "1;", "3;1,0,2;;" },
                         new[] { lines[2], lines[3], lines[7], lines[8] });
            string texture = Regex.Match(File.ReadAllText(x), "TextureFilename {\\s*\"([^\"]*)\"").Groups[1].Value;
            Assert.Equal("tex1.DDS", texture);
            Assert.True(File.Exists(Built(texture)));
            Assert.Equal(new[] { "No. of Meshes: 1", " No. of Verts: 3", " No. of Faces: 1" },
                         new[] { "1b", "1c", "1d" }.Select(m => Get<arxMessage>(b.Form, "arxMessage" + m).Text));
        }

        [Fact]
        public void Selecting_a_model_again_after_another_views_and_exports_its_own_model()
        {
            Browsed b = Browse();
            TreeNode mesh1 = Find(b.Datafile, "mesh1");
            string obj = Path.Combine(NewDir(), "out.obj");
            Assert.Empty(Answering(() => { Select(b.Form, mesh1); Select(b.Form, Find(b.Datafile, "mesh2")); Select(b.Form, mesh1); }));

            Assert.Equal((0.5f + 0 + 1) / 3 / 0.00305f, Get<Vector3>(b.Form, "arxVertexAvg").X, 3);
            Assert.Empty(Click(b.Form, "tsmiModelsExportAs", "tsmiExportAs_Click_Hover", "tsmiOBJ", "tsmiExportModels_Click", obj));
            Assert.StartsWith("v " + F(0.5f / 0.00305f) + " ", File.ReadAllLines(obj).First(l => l.StartsWith("v ")));
        }

        [Fact]
        public void Export_OBJ_writes_vertices_uvs_faces_and_an_MTL_naming_the_texture_copied_beside_it()
        {
            Browsed b = ViewMesh1();
            string dir = NewDir(), obj = Path.Combine(dir, "out.obj");

            Assert.Empty(Click(b.Form, "tsmiModelsExportAs", "tsmiExportAs_Click_Hover", "tsmiOBJ", "tsmiExportModels_Click", obj));
            string uv = "vt " + F(10 / 2048f) + " " + F(20 / -2048f);
            Assert.Equal(new[] { "mtllib mesh1.mtl", "v " + F(0.5f / 0.00305f) + " " + F(-1f / 0.00305f) + " " + F(2f / 0.00305f), "v 0.000000 0.000000 0.000000",
                                 "v " + F(1f / 0.00305f) + " 0.000000 0.000000", uv, uv, uv, "g mesh1_0", "usemtl mat1", "f 1/1 2/2 3/3" },
                         File.ReadAllLines(obj).Where(l => Regex.IsMatch(l, "^(mtllib|v|vt|g|usemtl|f) ")));
            Assert.Equal(new[] { "newmtl mat1", "map_Kd tex1.dds" }, File.ReadAllLines(Path.Combine(dir, "mesh1.mtl")).Where(l => Regex.IsMatch(l, "^(newmtl|map_)")));
            Assert.Equal(File.ReadAllBytes(Built("tex1.DDS")), File.ReadAllBytes(Path.Combine(dir, "tex1.dds")));
        }

        [Fact]
        public void Export_OBJ_of_a_model_whose_texture_cannot_be_built_names_no_texture()
        {
            Browsed b = Browse("ac1", Datafile(4,
                new Entry(0x00000102, Model, "mesh1", Mesh(1000)),
                new Entry(0x85000001, Material, "mat1", Ac1ReaderTests.Ac1Material()),
                new Entry(0xD7000001, TextureSet, "set1", Bytes(w => { w.Write(0L); w.Write(0x00000101); w.Write(0); w.Write(0); })),
                new Entry(0x00000101, Texture, "tex1", Ac1ReaderTests.Cut(TexturePayload(8, 43, 8, 4, 1, 1, Dxt1(Red, Blue)), 20))), false, 1);
            Assert.NotEqual(IntPtr.Zero, Get<TreeView>(b.Form, "tvwMain").Handle);
            Answering(() => Select(b.Form, Find(b.Datafile, "mesh1")));
            string dir = NewDir(), obj = Path.Combine(dir, "out.obj");

            Assert.All(Click(b.Form, "tsmiModelsExportAs", "tsmiExportAs_Click_Hover", "tsmiOBJ", "tsmiExportModels_Click", obj), m => Assert.StartsWith("Image Read Error", m));
            Assert.Equal(new[] { "newmtl mat1" }, File.ReadAllLines(Path.Combine(dir, "mesh1.mtl")).Where(l => Regex.IsMatch(l, "^(newmtl|map_)")));
        }

        [Fact]
        public void Export_ARX_writes_header_meshes_and_material_names()
        {
            Browsed b = ViewMesh1();
            string dir = NewDir(), arx = Path.Combine(dir, "out.arx");

            Assert.Empty(Click(b.Form, "tsmiModelsExportAs", "tsmiExportAs_Click_Hover", "tsmiARX", "tsmiExportModels_Click", arx));
            using (BinaryReader r = new BinaryReader(File.OpenRead(arx)))
            {
                Func<string> name = () => Encoding.ASCII.GetString(r.ReadBytes(r.ReadInt32()));
                Assert.Equal("ARX_V5", Encoding.ASCII.GetString(r.ReadBytes(6)));
                Assert.Equal(new float[] { 1, 1, 3, 1 }, new float[] { r.ReadSingle(), r.ReadInt32(), r.ReadInt32(), r.ReadInt32() });
                float[] v = Enumerable.Range(0, 9 + 6).Select(i => r.ReadSingle()).ToArray();
                Assert.Equal(new[] { 0.5f / 0.0000305f, -1f / 0.0000305f, 2f / 0.0000305f, 0, 0, 0, 1f / 0.0000305f, 0, 0 }, v.Take(9));
                Assert.Equal(new[] { 10 / 2048f, 20 / 2048f }, v.Skip(9).Take(2));
                Assert.Equal(new[] { 1, 2, 3 }, new int[] { r.ReadUInt16(), r.ReadUInt16(), r.ReadUInt16() });
                Assert.Equal(new[] { "mat1", "tex1", "NULL", "NULL" }, new[] { name(), name(), name(), name() });
                Assert.Equal(r.BaseStream.Length, r.BaseStream.Position);
            }
            Assert.True(File.Exists(Path.Combine(dir, "tex1.dds")));
        }

        [Fact]
        public void Export_all_as_OBJ_writes_one_file_per_model_of_the_group_also_one_viewed_before()
        {
            Browsed b = ViewMesh1();
            string dir = NewDir();
            Get<FolderBrowserDialog>(b.Form, "fbdBrowseFolders").SelectedPath = dir;
            Select(b.Form, Find(b.Datafile, "mesh1").Parent);

            Assert.Empty(Click(b.Form, "tsmiModelsExportAllAs", "tsmiExportAllAs_Click_Hover", "tsmiOBJ", "tsmiExportModels_Click"));
            Assert.Equal(new[] { "mesh1.mtl", "mesh1.obj", "mesh2.mtl", "mesh2.obj", "tex1.dds" }, Directory.GetFiles(dir).Select(Path.GetFileName).OrderBy(n => n));
            Assert.Equal(new[] { 0.5f, 1.5f }.Select(x => "v " + F(x / 0.00305f) + " " + F(-1f / 0.00305f) + " " + F(2f / 0.00305f)),
                         new[] { "mesh1", "mesh2" }.Select(m => File.ReadAllLines(Path.Combine(dir, m + ".obj")).First(l => l.StartsWith("v "))));
        }

        [Fact]
        public void The_camera_orbit_is_the_point_at_the_angle_on_the_circle_around_the_centre()
        {
            using (arxForm form = NewForm())
            {
                Func<float, Vector3> at = deg => (Vector3)Call(form, "arxUpdateCamera", 10f, deg, new Vector3(1, 2, 3));
                Assert.Equal(new[] { 1f, 12f, 3f, 11f, 2f, 3f, -9f, 2f, 3f }, new[] { at(90), at(0), at(180) }.SelectMany(p => new[] { p.X, p.Y, p.Z }),
                             new FloatComparer());
            }
        }

        [Fact]
        public void The_keys_orbit_dolly_and_lift_the_camera_and_switch_the_lights_and_culling()
        {
            Browsed b = ViewMesh1();
            Action<Keys> press = key => Call(b.Form, "arxForm_KeyDown", b.Form, new KeyEventArgs(key));
            Func<Vector3> eye = () => Get<Vector3>(b.Form, "arxCameraPosition");
            Vector3 centre = Get<Vector3>(b.Form, "arxVertexAvg"), start = eye();
            float radius = start.Y - centre.Y;
            Microsoft.DirectX.Direct3D.Device device = Get<Microsoft.DirectX.Direct3D.Device>(b.Form, "arxDevice");

            press(Keys.Left);
            Assert.Equal(new[] { centre.X + radius * (float)Math.Cos(89 * Math.PI / 180), centre.Y + radius * (float)Math.Sin(89 * Math.PI / 180) },
                         new[] { eye().X, eye().Y }, new FloatComparer());
            Assert.Equal(eye().X, device.Lights[2].Position.X, 3);
            press(Keys.Down);
            Assert.Equal(radius + 50, (float)Math.Sqrt(Math.Pow(eye().X - centre.X, 2) + Math.Pow(eye().Y - centre.Y, 2)), 2);
            press(Keys.PageUp);
            Assert.Equal(new[] { start.Z + 50, centre.Z + 50 }, new[] { eye().Z, Get<Vector3>(b.Form, "arxVertexAvg").Z }, new FloatComparer());
            press(Keys.NumPad2);
            Assert.Equal(new[] { true, false }, new[] { device.Lights[0].Enabled, device.Lights[1].Enabled });
            Assert.Equal("  Light 2: False", Get<arxMessage>(b.Form, "arxMessage2c").Text);
            press(Keys.NumPad5);
            Assert.False(device.RenderState.Lighting);
            press(Keys.C);
            Assert.Equal("Cull Mode: CounterClockwise", Get<arxMessage>(b.Form, "arxMessage2a").Text);
        }

        [Fact]
        public void Keys_sent_to_the_tree_or_the_model_viewer_move_the_camera_and_leave_the_tree_on_the_viewed_model()
        {
            Browsed b = ViewMesh1();
            TreeView tree = Get<TreeView>(b.Form, "tvwMain");
            TreeNode mesh1 = tree.SelectedNode;
            Vector3 centre = Get<Vector3>(b.Form, "arxVertexAvg"), start = Get<Vector3>(b.Form, "arxCameraPosition");
            // The window's own key path: the message loop's preprocessing, then the control's window procedure
            Action<Control, Keys> send = (control, key) =>
            {
                Message down = Message.Create(control.Handle, 0x0100, (IntPtr)key, IntPtr.Zero);
                Assert.Empty(Answering(() => { if (!control.PreProcessMessage(ref down)) Call(control, "WndProc", down); }));
            };

            send(tree, Keys.Down);
            send(Get<PictureBox>(b.Form, "pbxModelViewer"), Keys.Left);     // where arxViewModel puts the focus

            Vector3 eye = Get<Vector3>(b.Form, "arxCameraPosition");
            Assert.Same(mesh1, tree.SelectedNode);
            Assert.Equal(start.Y - centre.Y + 50, (float)Math.Sqrt(Math.Pow(eye.X - centre.X, 2) + Math.Pow(eye.Y - centre.Y, 2)), 2);
            Assert.Equal(89, Get<float>(b.Form, "arxAngle"));
        }

        private class FloatComparer : System.Collections.Generic.IEqualityComparer<float>
        {
            public bool Equals(float a, float b) { return Math.Abs(a - b) < 1e-4; }
            public int GetHashCode(float f) { return 0; }
        }
    }
}
