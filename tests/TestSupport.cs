using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using ARchive_neXt;

namespace ARchive_neXt.Tests
{
    /// <summary>
    /// Shared by the tests: a main window whose private members are reached by reflection, a
    /// fresh temp folder, the fileExt.arx types, LZO compression for the test forges, and a
    /// watcher that answers message boxes.
    /// </summary>
    internal static class TestSupport
    {
        [DllImport("liblzo2.so.2")]
        private static extern int lzo1x_1_compress(byte[] src, UIntPtr srcLen, byte[] dst, ref UIntPtr dstLen, byte[] wrkmem);
        [DllImport("liblzo2.so.2")]
        private static extern int lzo2a_999_compress(byte[] src, UIntPtr srcLen, byte[] dst, ref UIntPtr dstLen, byte[] wrkmem);
        [DllImport("liblzo2.so.2")]
        private static extern int lzo1c_1_compress(byte[] src, UIntPtr srcLen, byte[] dst, ref UIntPtr dstLen, byte[] wrkmem);

        public static readonly string RepoDir = FindRepo();

        private static string FindRepo()
        {
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(dir, "fileExt.arx"))) dir = Path.GetDirectoryName(dir);
            return dir;
        }

        /// <summary>LZO method 1 (LZO1X), 2 (LZO2A) or 5 (LZO1C), as the forges name them.</summary>
        public static byte[] Compress(byte[] data, int method = 1)
        {
            byte[] dst = new byte[data.Length + data.Length / 16 + 128];
            byte[] work = new byte[1 << 20];
            UIntPtr len = new UIntPtr((uint)dst.Length);
            int rc = method == 2 ? lzo2a_999_compress(data, new UIntPtr((uint)data.Length), dst, ref len, work)
                   : method == 5 ? lzo1c_1_compress(data, new UIntPtr((uint)data.Length), dst, ref len, work)
                   : lzo1x_1_compress(data, new UIntPtr((uint)data.Length), dst, ref len, work);
            if (rc != 0) throw new InvalidOperationException("lzo " + rc);
            return dst.Take((int)len.ToUInt32()).ToArray();
        }

        /// <summary>A new, empty temp folder, also set as the program's tempDir.</summary>
        public static string NewTempDir()
        {
            string dir = Path.Combine(Path.GetTempPath(), "arxtest_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            arxForm.tempDir = dir;
            return dir;
        }

        /// <summary>The main window with the types of fileExt.arx loaded and a fresh tempDir.</summary>
        public static arxForm NewForm()
        {
            arxForm form = new arxForm();
            arxForm.lstIDs = new List<string>();
            arxForm.lstExtns = new List<string>();
            arxForm.lstTypes = new List<string>();
            foreach (string line in File.ReadAllLines(Path.Combine(RepoDir, "fileExt.arx")))
            {
                string[] cols = line.Split(';');
                arxForm.lstIDs.Add(cols[0]);
                arxForm.lstExtns.Add(cols[1]);
                arxForm.lstTypes.Add(cols[2]);
            }
            arxForm.showKnown = true;
            arxForm.preLoad = false;
            NewTempDir();
            return form;
        }

        public static object Call(object target, string method, params object[] args)
        {
            Type type = target as Type ?? target.GetType();
            MethodInfo info = type.GetMethods(BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic)
                .First(m => m.Name == method && m.GetParameters().Length == args.Length);
            try
            {
                return info.Invoke(target is Type ? null : target, args);
            }
            catch (TargetInvocationException e)
            {
                ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                throw;
            }
        }

        public static T Get<T>(object target, string field)
        {
            return (T)target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(target);
        }

        public static void Set(object target, string field, object value)
        {
            target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).SetValue(target, value);
        }

        /// <summary>Adds a game folder to the window's tree and fills it, as the program does at start.</summary>
        public static TreeNode AddGame(arxForm form, string folder, string code)
        {
            Call(form, "arxAddGame", folder, code.ToUpper(), "*.forge", code);
            Call(form, "arxPopTree");
            return Get<TreeView>(form, "tvwMain").Nodes.Cast<TreeNode>().Last();
        }

        /// <summary>Expands a node through the window's own BeforeExpand path.</summary>
        public static TreeNode Expand(arxForm form, TreeNode node)
        {
            Call(form, "arxBeforeExpand", node);
            return node;
        }

        /// <summary>Selects a node; the window's AfterSelect handler runs as for a click.</summary>
        public static void Select(arxForm form, TreeNode node)
        {
            Get<TreeView>(form, "tvwMain").SelectedNode = node;
        }

        /// <summary>
        /// Runs an action and answers every dialog it opens: message boxes are closed and their
        /// "caption: text" returned; a save or open dialog is given fileName and accepted; a folder
        /// dialog is accepted with the SelectedPath it was given.
        /// </summary>
        public static List<string> Answering(Action action, string fileName = null)
        {
            List<string> shown = new List<string>();
            HashSet<Form> answered = new HashSet<Form>();
            Timer timer = new Timer { Interval = 100 };
            timer.Tick += (s, e) =>
            {
                foreach (Form open in Application.OpenForms.Cast<Form>().ToArray())
                {
                    if (answered.Contains(open)) continue;
                    if (open.GetType().Name.Contains("MessageBox"))
                    {
                        answered.Add(open);
                        FieldInfo textField = open.GetType().GetField("msgbox_text", BindingFlags.Instance | BindingFlags.NonPublic);
                        shown.Add(open.Text + ": " + (textField == null ? "" : (string)textField.GetValue(open)));
                        open.BeginInvoke(new Action(open.Close));
                    }
                    else if (open.GetType().Name == "DialogForm")
                    {
                        answered.Add(open);
                        object owner = open.GetType().GetField("owner", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(open);
                        if (owner is FileDialog)
                            ((ComboBox)typeof(FileDialog).GetField("fileNameComboBox", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(owner)).Text = fileName;
                        Button accept = open.Controls.OfType<Button>().First(b => b.Text == "OK" || b.Text == "Save" || b.Text == "Open");
                        open.BeginInvoke(new Action(accept.PerformClick));
                    }
                }
            };
            timer.Start();
            try { action(); }
            finally { timer.Stop(); timer.Dispose(); }
            return shown;
        }

        /// <summary>The first node below parent whose Text is text.</summary>
        public static TreeNode Find(TreeNode parent, string text)
        {
            foreach (TreeNode n in parent.Nodes)
            {
                if (n.Text == text) return n;
                TreeNode found = Find(n, text);
                if (found != null) return found;
            }
            return null;
        }
    }
}
