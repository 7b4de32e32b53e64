/*
 * Drives the main window through reflection to check the text view and its Word Wrap item, Export
 * Raw Data from a node's context menu, the Preferences dialog saving and reloading settings,
 * arxClose clearing unpacked forge folders, and the message shown for a bik file. Windows and temp
 * folders made by NewForm are recorded and removed in Dispose. arxForm's settings are static and
 * shared by every window, so each test that changes them saves the old values first and puts them
 * back afterwards. Every dialog or message box a step opens is answered by TestSupport.Answering
 * or by a timer of the test, and most steps assert that no message box appeared.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Microsoft.Win32;
using Xunit;
using static ARchive_neXt.Tests.Ac1Ac2AcbForge;

namespace ARchive_neXt.Tests
{
    /// <summary>The text view, Export Raw Data, Preferences, closing and bik files, through the main window.</summary>
    [Collection("forms")]
    public class TextExportPrefsFormTests : IDisposable
    {
        /// <summary>
        /// Type values for forged entries; HashTexture's value reappears as lowercase hex at the
        /// start of a node's Tag once the entry has been viewed.
        /// </summary>
        private const uint TextureSet = 0xD70E6670, HashTexture = 0xA2B7E917;
        private readonly List<arxForm> forms = new List<arxForm>();
        private readonly List<string> temps = new List<string>();
        /// <summary>
        /// Captured when xUnit creates the instance for a test, so Dispose can restore the static
        /// flag that the closing test changes.
        /// </summary>
        private readonly bool delTemp = arxForm.delTemp;

        public void Dispose()
        {
            // The static is restored first, so a later test does not inherit a changed delTemp
            // even if disposing a window throws.
            arxForm.delTemp = delTemp;
            foreach (arxForm form in forms) form.Dispose();
            foreach (string dir in temps) Directory.Delete(dir, true);
            CleanUp();
        }

        /// <summary>A new main window with a fresh tempDir, both removed by Dispose.</summary>
        private arxForm NewForm()
        {
            // TestSupport.NewForm overwrites the static arxForm.tempDir, so it is recorded at
            // once, before another window replaces it.
            arxForm form = TestSupport.NewForm();
            forms.Add(form);
            temps.Add(arxForm.tempDir);
            return form;
        }

        /// <summary>A window listing gameDir as an ac1 game, with the tree's handle made as showing the
        /// window does (Mono's TreeView raises AfterSelect only once its handle exists).</summary>
        private TreeNode Game(string gameDir, out arxForm form)
        {
            form = NewForm();
            TreeNode root = TestSupport.AddGame(form, gameDir, "ac1");
            // Reading Handle makes the tree create its handle; without it, selecting a node would
            // raise no AfterSelect and nothing would be shown.
            Assert.NotEqual(IntPtr.Zero, TestSupport.Get<TreeView>(form, "tvwMain").Handle);
            return root;
        }

        private static Browsed Open(byte[] datafile)
        {
            // Browses the forged datafile as an ac1 game through the forge helper, then forces the
            // tree handle as Game does.
            Browsed b = Browse("ac1", datafile, false, 1);
            Assert.NotEqual(IntPtr.Zero, TestSupport.Get<TreeView>(b.Form, "tvwMain").Handle);
            return b;
        }

        /// <summary>Selects the node, then hovers and clicks "Export Raw Data" of its context menu, saving to a new file.</summary>
        private static byte[] ExportRaw(arxForm form, TreeNode node)
        {
            // The file is named after the node in a new folder; Answering types this path into the
            // save dialog and accepts it.
            string path = Path.Combine(NewDir(), node.Text + ".raw");
            // Single fails the test if the menu has no item, or more than one item, with this
            // text.
            ToolStripItem item = node.ContextMenuStrip.Items.Cast<ToolStripItem>().Single(i => i.Text == "Export Raw Data");
            List<string> shown = TestSupport.Answering(() =>
            {
                TestSupport.Select(form, node);
                // The hover handler runs before the click handler, in the order a mouse raises
                // them.
                TestSupport.Call(form, "tsmiExport_Click_Hover", item, EventArgs.Empty);
                TestSupport.Call(form, "tsmiExportFile_Click", item, EventArgs.Empty);
            }, path);
            // Any message box, such as an error from the export, would be listed here and fail the
            // test.
            Assert.Empty(shown);
            return File.ReadAllBytes(path);
        }

        /// <summary>
        /// Twenty distinct bytes, 1 to 20, so a read that starts or ends at the wrong offset gives
        /// different bytes.
        /// </summary>
        private static readonly byte[] SetBytes = Enumerable.Range(1, 20).Select(i => (byte)i).ToArray();

        [Fact]
        public void Selecting_a_text_file_shows_it_and_Word_Wrap_toggles_wrapping()
        {
            string gameDir = NewDir();
            // The text uses LF line endings, and the assertion below compares the box's text
            // exactly.
            File.WriteAllText(Path.Combine(gameDir, "notes.txt"), "first line\nsecond line\n");
            arxForm form;
            TreeNode root = Game(gameDir, out form);
            RichTextBox text = TestSupport.Get<RichTextBox>(form, "rtbTextViewer");
            ToolStripMenuItem wrap = TestSupport.Get<ToolStripMenuItem>(form, "tsmiWordWrap");

            Assert.Empty(TestSupport.Answering(() => TestSupport.Select(form, TestSupport.Find(root, "notes.txt"))));

            Assert.Equal("first line\nsecond line\n", text.Text);
            // Each click flips WordWrap: the first turns it on and the second turns it off again.
            wrap.PerformClick();
            Assert.True(text.WordWrap);
            wrap.PerformClick();
            Assert.False(text.WordWrap);
        }

        [Fact]
        public void Export_Raw_Data_writes_the_entrys_bytes()
        {
            Browsed b = Open(Datafile(4, new Entry(0x103, Skeleton, "skel1", Ac1ReaderTests.Ac1Skeleton())));

            Assert.Equal(Ac1ReaderTests.Ac1Skeleton(), ExportRaw(b.Form, TestSupport.Find(b.Datafile, "skel1")));
        }

        [Fact]
        public void Export_Raw_Data_leaves_out_the_block_before_the_data_of_an_entry_flagged_1()
        {
            // The flag byte after the name is 1: 3 bytes, Int32 count 2 and 2 * 12 bytes precede the data.
            Entry set = new Entry(0xD7000001, TextureSet, "tset1", SetBytes);
            // The plain file is built first only to learn where the set's record sits, from
            // set.Pointer.
            byte[] plain = Datafile(4, new Entry(0x103, Skeleton, "skel1", Ac1ReaderTests.Ac1Skeleton()), set);
            // Keeps set.Pointer + 1 bytes of the plain file, drops the rest and appends a flag of
            // 1, 3 zero bytes, the count 2 and 24 bytes of 0xEE: a 32-byte block, followed by the
            // 20 data bytes.
            byte[] flagged = plain.Take((int)set.Pointer + 1).Concat(Bytes(w => { w.Write((byte)1); w.Write(new byte[3]); w.Write(2); w.Write(Enumerable.Repeat((byte)0xEE, 24).ToArray()); }))
                                  .Concat(SetBytes).ToArray();
            Browsed b = Open(flagged);

            // Only the 20 data bytes are expected, so the 32-byte block must be skipped.
            Assert.Equal(SetBytes, ExportRaw(b.Form, TestSupport.Find(b.Datafile, "tset1")));
        }

        [Fact]
        public void A_viewed_hash_type_entry_exports_its_raw_bytes()
        {
            // Two 8-byte DXT1 blocks with colour 0xF800, colour 0x001F and all indices 0, so every
            // texel takes the first colour.
            byte[] dxt1 = Bytes(w => { for (int i = 0; i < 2; i++) { w.Write((ushort)0xF800); w.Write((ushort)0x001F); w.Write(0); } });
            byte[] payload = TexturePayload(8, 43, 8, 4, 1, 1, dxt1);
            Browsed b = Open(Datafile(4, new Entry(0x105, HashTexture, "map1", payload)));
            TreeNode map = TestSupport.Find(b.Datafile, "map1");
            // Selecting the node views the texture, which must happen before the export to test
            // the rewritten Tag.
            Assert.Empty(TestSupport.Answering(() => TestSupport.Select(b.Form, map)));
            Assert.StartsWith("a2b7e917,", map.Tag.ToString());      // viewing rewrote the Tag

            // Even after viewing has rewritten the Tag, the export yields the stored payload and
            // not the image built from it.
            Assert.Equal(payload, ExportRaw(b.Form, map));
        }

        [Fact]
        public void Export_Raw_Data_of_an_fh_entry_which_has_no_flag_byte_writes_its_bytes()
        {
            string gameDir = NewDir();
            GrwFhForge.Entry set = new GrwFhForge.Entry(0x7700000000000009, TextureSet, "set1", SetBytes);
            GrwFhForge.WriteForge(gameDir, "fh.forge", 29, GrwFhForge.Packed("FhData", 0x7A00000000000001, false, set));
            arxForm form = NewForm();
            TreeNode data = GrwFhForge.Browse(form, gameDir, "fh", "fh.forge", "FhData");
            Assert.NotEqual(IntPtr.Zero, TestSupport.Get<TreeView>(form, "tvwMain").Handle);

            // fh data: Int64 ID, Int32 type, payload
            Assert.Equal(BitConverter.GetBytes(set.Id).Concat(BitConverter.GetBytes(set.Type)).Concat(SetBytes), ExportRaw(form, TestSupport.Find(data, "set1")));
        }

        [Fact]
        public void Preferences_saved_by_the_dialog_are_read_back_and_a_set_game_has_no_Browse_button()
        {
            // Under Mono, Personal is $HOME as the process started: setting HOME in the test does not move it,
            // so the real prefs file is kept and put back.
            string prefs = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "\\TBotR\\ARchive_neXt\\prefs.arx";
            // Null means that no prefs file existed; the finally block then deletes the one the
            // test writes.
            byte[] kept = File.Exists(prefs) ? File.ReadAllBytes(prefs) : null;
            // The program's first start (arxLoadPrefs without a prefs file) makes this folder before Preferences can open.
            Directory.CreateDirectory(Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "\\TBotR\\ARchive_neXt\\Temp");
            // These statics are changed by saving or loading preferences and are restored in the
            // finally block.
            Color backColor = arxForm.backColor;
            bool preLoad = arxForm.preLoad, pgMeter = arxForm.pgMeter;
            int pgRefresh = arxForm.pgRefresh;
            List<string> lstGames = arxForm.lstGames;
            try
            {
                // The Temp subfolder is not created here; the check after loading shows that
                // saving or loading made it.
                string gameDir = NewDir(), temp = Path.Combine(NewDir(), "Temp");
                File.WriteAllText(Path.Combine(gameDir, "readme.txt"), "x");
                arxForm form = NewForm();
                arxForm.lstGames = null;        // no game saved yet
                arxPrefs dialog = new arxPrefs();
                Assert.Empty(TestSupport.Answering(() =>
                {
                    // Show returns at once, so the controls can be set and Save invoked directly,
                    // as a click would do, while Answering handles any dialog.
                    dialog.Show();
                    TestSupport.Get<TextBox>(dialog, "tbxTempLoc").Text = temp;
                    TestSupport.Get<PictureBox>(dialog, "pbxClrImgVwr").BackColor = Color.FromArgb(255, 10, 20, 30);
                    TestSupport.Get<TextBox>(dialog, "tbxAC1").Text = gameDir;
                    TestSupport.Get<CheckBox>(dialog, "chkAC1").Checked = true;
                    TestSupport.Get<CheckBox>(dialog, "chkDelTemp").Checked = false;
                    TestSupport.Get<CheckBox>(dialog, "chkPreLoad").Checked = true;
                    TestSupport.Call(dialog, "btnSave_Click", TestSupport.Get<Button>(dialog, "btnSave"), EventArgs.Empty);
                }));
                dialog.Dispose();

                // Loading the file just saved fills the statics and the tree; no message box may
                // appear.
                Assert.Empty(TestSupport.Answering(() => TestSupport.Call(form, "arxLoadPrefs")));

                TreeNode game = TestSupport.Get<TreeView>(form, "tvwMain").Nodes.Cast<TreeNode>().Single();
                // The game node carries the folder as Name, the game's title as Text, the file
                // pattern and the code joined by a comma as Tag, and readme.txt as its only child.
                Assert.Equal(new object[] { gameDir, "Assassin's Creed", "*.forge,ac1", "readme.txt" },
                             new object[] { game.Name, game.Text, game.Tag, game.Nodes.Cast<TreeNode>().Single().Text });
                // Colours are compared by ToArgb, since Color equality also compares how a colour
                // was made.
                Assert.Equal(new object[] { temp, Color.FromArgb(255, 10, 20, 30).ToArgb(), true, false, false },
                             new object[] { arxForm.tempDir, arxForm.backColor.ToArgb(), arxForm.preLoad, arxForm.delTemp, arxForm.reload });
                Assert.True(Directory.Exists(temp));

                arxPrefs again = new arxPrefs();
                Assert.Empty(TestSupport.Answering(() => again.Show()));
                Assert.Equal(gameDir, TestSupport.Get<TextBox>(again, "tbxAC1").Text);
                // The Browse button is hidden for the game that was set and shown for one that was
                // not.
                Assert.False(TestSupport.Get<Button>(again, "btnAC1").Visible);
                Assert.True(TestSupport.Get<Button>(again, "btnAC2").Visible);
                Assert.Empty(TestSupport.Answering(() => again.Close()));
                again.Dispose();
            }
            finally
            {
                // Either puts back the user's prefs file or removes the file this test wrote.
                if (kept != null) File.WriteAllBytes(prefs, kept); else File.Delete(prefs);
                arxForm.backColor = backColor;
                arxForm.preLoad = preLoad;
                arxForm.pgMeter = pgMeter;
                arxForm.pgRefresh = pgRefresh;
                arxForm.lstGames = lstGames;
                // Set to false rather than restored; the test above expects the value false after
                // loading.
                arxForm.reload = false;
            }
        }

        [Fact]
        public void Preferences_saved_with_no_game_open_again_and_the_game_set_there_is_listed_with_its_files()
        {
            // As above, the real prefs file and the settings Preferences changes are put back.
            string prefs = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "\\TBotR\\ARchive_neXt\\prefs.arx";
            byte[] kept = File.Exists(prefs) ? File.ReadAllBytes(prefs) : null;
            // The backslashes are turned into slashes so that the folder exists before the prefs
            // file is written.
            Directory.CreateDirectory(Path.GetDirectoryName(prefs.Replace('\\', '/')));
            bool pgMeter = arxForm.pgMeter, showKnown = arxForm.showKnown;
            int pgRefresh = arxForm.pgRefresh;
            List<string> lstGames = arxForm.lstGames;
            try
            {
                string gameDir = NewDir();
                File.WriteAllText(Path.Combine(gameDir, "readme.txt"), "x");
                arxForm form = NewForm();
                // A prefs file that names the fresh tempDir and lists gameDir as an AC1 game, for
                // arxLoadPrefs to read.
                File.WriteAllText(prefs, "T,1," + arxForm.tempDir + "\nG,True,Assassin's Creed," + gameDir + ",AC1\n");
                TestSupport.Call(form, "arxLoadPrefs");
                TreeView tree = TestSupport.Get<TreeView>(form, "tvwMain");
                // The user clears the game and saves; the Preferences that open again set it and save
                int dialogs = 0;
                Timer timer = new Timer { Interval = 100 };
                // Checks the open forms every 100 ms; the Tag marks a dialog already answered, so
                // each Preferences window is handled only once.
                timer.Tick += (s, e) =>
                {
                    arxPrefs dialog = Application.OpenForms.OfType<arxPrefs>().SingleOrDefault();
                    if (dialog == null || dialog.Tag != null) return;
                    dialog.Tag = ++dialogs;
                    // The first dialog clears AC1 and saves with no game; the second sets AC1 and
                    // saves again.
                    TestSupport.Get<CheckBox>(dialog, "chkAC1").Checked = dialogs == 2;
                    TestSupport.Call(dialog, "btnSave_Click", TestSupport.Get<Button>(dialog, "btnSave"), EventArgs.Empty);
                };
                timer.Start();
                // Answering runs its own timer, so message boxes are closed while the timer above
                // answers the Preferences windows.
                try { Assert.Empty(TestSupport.Answering(() => TestSupport.Call(form, "tsmiPrefs_Click", null, EventArgs.Empty))); }
                finally { timer.Dispose(); }

                TreeNode game = tree.Nodes.Cast<TreeNode>().Single();
                // Two dialogs show that Preferences opened again after the save with no game, and
                // that the game set there was then listed with its file.
                Assert.Equal(new object[] { 2, gameDir, "readme.txt" }, new object[] { dialogs, game.Name, game.Nodes.Cast<TreeNode>().Single().Text });
            }
            finally
            {
                if (kept != null) File.WriteAllBytes(prefs, kept); else File.Delete(prefs);
                arxForm.pgMeter = pgMeter;
                arxForm.showKnown = showKnown;
                arxForm.pgRefresh = pgRefresh;
                arxForm.lstGames = lstGames;
                arxForm.reload = false;
            }
        }

        [Fact]
        public void Closing_deletes_the_unpacked_forge_folders_only_when_delTemp_is_set()
        {
            Browsed b = Open(Datafile(4, new Entry(0x103, Skeleton, "skel1", Ac1ReaderTests.Ac1Skeleton())));
            // x.forge is the folder the forged file was unpacked into; notes is a sibling that did
            // not come from a forge.
            string unpacked = Path.Combine(arxForm.tempDir, "x.forge"), other = Path.Combine(arxForm.tempDir, "notes");
            Directory.CreateDirectory(other);

            arxForm.delTemp = false;
            TestSupport.Call(b.Form, "arxClose");
            // With delTemp off, the unpacked datafile is still on disk after closing.
            Assert.True(File.Exists(Path.Combine(unpacked, "data1.ac1")));

            arxForm.delTemp = true;
            TestSupport.Call(b.Form, "arxClose");
            // With delTemp on, the forge folder is removed, while the unrelated folder next to it
            // survives.
            Assert.False(Directory.Exists(unpacked));
            Assert.True(Directory.Exists(other));
        }

        [Fact]
        public void Selecting_a_bik_file_without_RAD_Game_Tools_says_what_is_missing()
        {
            // Precondition: the test means something only on a machine where no RAD Game Tools key
            // is registered.
            Assert.DoesNotContain(Registry.LocalMachine.OpenSubKey("SOFTWARE").GetSubKeyNames(), k => k.Contains("RAD Game Tools"));
            string gameDir = NewDir();
            File.WriteAllBytes(Path.Combine(gameDir, "intro.bik"), new byte[16]);
            arxForm form;
            TreeNode root = Game(gameDir, out form);

            List<string> shown = TestSupport.Answering(() => TestSupport.Select(form, TestSupport.Find(root, "intro.bik")));

            // Exactly one message box is expected, and its caption and text must match.
            Assert.Equal(new[] { "Bink Video Player Not Installed: You need to have 'RAD Game Tools' installed to view BIK or BK2 videos." }, shown);
        }
    }
}
