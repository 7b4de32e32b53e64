using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Xunit;

namespace ARchive_neXt.Tests
{
    /// <summary>
    /// Writes small forges for the acs (64-bit IDs, chunked forge index) and pop/tfs (32-bit IDs,
    /// flat forge index) readers: datafiles of typed entries, each LZO-compressed in two blocks.
    /// Entry payloads are written by the tests, starting two bytes past the entry's pointer (the
    /// pointer is the last byte of the name, then comes a flag byte 0).
    /// </summary>
    internal sealed class AcsPopTfsForge
    {
        public const uint Dds = 0x0000DD51, Tga = 0x00007CA1, Mdl = 0x0000AD11, Skel = 0x24AECB7C,
                          Mtl = 0x85C817C3, Tset = 0xD70E6670, Minfo = 0xFEA3CFB2;
        public const int ForgeVersion = 27, DataId = 0x77, DataAt = 1024;

        public sealed class Entry
        {
            public long Id;
            public uint Type;
            public string Name;
            public byte[] Data;
            public long Pointer;
        }

        private readonly string code;
        private readonly List<KeyValuePair<string, List<Entry>>> datafiles = new List<KeyValuePair<string, List<Entry>>>();
        private List<Entry> entries;
        /// <summary>The first datafile as the reader sees it once expanded.</summary>
        public byte[] Expanded { get; private set; }

        /// <summary>A forge whose first datafile is "Props"; Add fills the latest datafile.</summary>
        public AcsPopTfsForge(string code)
        {
            this.code = code;
            NextDatafile("Props");
        }

        public void NextDatafile(string name)
        {
            entries = new List<Entry>();
            datafiles.Add(new KeyValuePair<string, List<Entry>>(name, entries));
        }

        private bool Acs { get { return code == "acs"; } }

        /// <summary>Adds an entry whose data is the reader's header (ID, type) and then payload.</summary>
        public Entry Add(long id, uint type, string name, Action<BinaryWriter> payload)
        {
            Entry e = new Entry { Id = id, Type = type, Name = name };
            e.Data = Bytes(w =>
            {
                if (Acs) { w.Write((byte)0); w.Write(id); }
                else w.Write((int)id);
                w.Write(type);
                payload(w);
            });
            entries.Add(e);
            return e;
        }

        public static byte[] Bytes(Action<BinaryWriter> write)
        {
            MemoryStream ms = new MemoryStream();
            BinaryWriter w = new BinaryWriter(ms);
            write(w);
            w.Flush();
            return ms.ToArray();
        }

        public static void Pad(BinaryWriter w, int count)
        {
            w.Write(new byte[count]);
        }

        public static void Floats(BinaryWriter w, params float[] values)
        {
            foreach (float f in values) w.Write(f);
        }

        /// <summary>pop/tfs texture payload: first int, second int, 4 bytes, format, 8 bytes, mips, 43 bytes, size, pixels.</summary>
        public static void PopTexture(BinaryWriter w, int first, int second, int format, byte[] pixels)
        {
            w.Write(first); w.Write(second); Pad(w, 4); w.Write(format); Pad(w, 8); w.Write(2); Pad(w, 43);
            w.Write(pixels.Length); w.Write(pixels);
        }

        /// <summary>A pop/tfs skeleton bone: ID, marker, link, root flag 3 or 0 + parent, 9 bytes, matrix.</summary>
        public static void PopBone(BinaryWriter w, int id, int? parent, float scale)
        {
            w.Write(id); w.Write(0x95741049); w.Write(id + 0x100);
            if (parent == null) w.Write((byte)3);
            else { w.Write((byte)0); w.Write(parent.Value); }
            Pad(w, 9);
            Floats(w, scale, 0, 0, 0, 0, scale, 0, 0, 0, 0, scale, 0, 5, 6, 7, 1);
        }

        /// <summary>Writes an int32 placeholder; the returned action fills it with (now - after it).</summary>
        public static Action Relative(BinaryWriter w)
        {
            long at = w.BaseStream.Position;
            w.Write(0);
            return () =>
            {
                long now = w.BaseStream.Position;
                w.BaseStream.Position = at;
                w.Write((int)(now - at - 4));
                w.BaseStream.Position = now;
            };
        }

        /// <summary>A datafile as the reader sees it once expanded.</summary>
        private byte[] Datafile(List<Entry> list)
        {
            return Bytes(w =>
            {
                if (code == "tfs") w.Write((short)0);
                w.Write((short)list.Count);
                foreach (Entry e in list)
                {
                    if (Acs) { w.Write(e.Id); w.Write(0); w.Write((short)0); }
                    else if (code == "pop") { w.Write((int)e.Id); w.Write(0); }
                    else { w.Write((int)e.Id); Pad(w, 6); }
                }
                foreach (Entry e in list)
                {
                    w.Write(e.Type);
                    w.Write(e.Data.Length);
                    w.Write(e.Name.Length);
                    w.Write(Encoding.ASCII.GetBytes(e.Name));
                    e.Pointer = w.BaseStream.Position - 1;
                    w.Write((byte)0);
                    w.Write(e.Data);
                }
            });
        }

        /// <summary>The expanded datafile in two LZO1X-compressed blocks, then 8 bytes that end them.</summary>
        private byte[] Compressed(List<Entry> list)
        {
            byte[] expanded = Datafile(list);
            if (Expanded == null) Expanded = expanded;
            int half = expanded.Length / 2;
            return Bytes(w =>
            {
                if (!Acs) Pad(w, 440);
                foreach (byte[] part in new[] { expanded.Take(half).ToArray(), expanded.Skip(half).ToArray() })
                {
                    byte[] packed = TestSupport.Compress(part, 1);
                    Assert.NotEqual(part.Length, packed.Length);
                    w.Write(0x1004FA9957FBAA33L);
                    w.Write((short)2);
                    w.Write((byte)1);
                    w.Write((short)0);
                    w.Write((short)0);
                    if (Acs) { w.Write(1); w.Write((ushort)part.Length); w.Write((short)0); w.Write((ushort)packed.Length); w.Write((short)0); }
                    else { w.Write((short)1); w.Write((ushort)part.Length); w.Write((ushort)packed.Length); }
                    w.Write(0);
                    w.Write(packed);
                }
                w.Write(0L);
            });
        }

        /// <summary>
        /// Writes dir\forgeName holding the datafiles (or, when compressed is false, 600 zero bytes
        /// in place of each), the first at DataAt, the others after it, with dataIDs DataId, +1 ...
        /// </summary>
        public void Write(string dir, string forgeName, bool compressed = true)
        {
            byte[][] data = datafiles.Select(d => compressed ? Compressed(d.Value) : new byte[600]).ToArray();
            int n = data.Length;
            const long header = 32, index = 96, names = 256;
            byte[] forge = Bytes(w =>
            {
                w.Write(Encoding.ASCII.GetBytes("scimitar\0"));
                w.Write(ForgeVersion);
                w.Write(header);
                w.BaseStream.Position = header;
                if (Acs)
                {
                    w.Write(n); Pad(w, 32); w.Write(index);
                    w.BaseStream.Position = index;
                    w.Write(n); w.Write(0); w.Write(index + 40); w.Write(-1L); w.Write(0); w.Write(0); w.Write(names);
                }
                else
                {
                    w.Write(n); Pad(w, 20); w.Write(n); Pad(w, 20); w.Write(0L); Pad(w, 8);
                    w.Write(n); w.Write(n); w.Write(names); Pad(w, 8);
                }
                long at = DataAt;
                for (int i = 0; i < n; i++)
                {
                    w.Write(at);
                    if (Acs) w.Write((long)DataId + i); else w.Write(DataId + i);
                    w.Write(data[i].Length);
                    at += data[i].Length;
                }
                w.BaseStream.Position = names;
                for (int i = 0; i < n; i++)
                {
                    long record = w.BaseStream.Position;
                    w.Write(0); w.Write(0x5000L + i); Pad(w, 28); w.Write(0x5EED);
                    w.Write(Encoding.ASCII.GetBytes(datafiles[i].Key + "\0"));
                    w.BaseStream.Position = record + (Acs ? 192 : 188);
                }
                w.BaseStream.Position = DataAt;
                foreach (byte[] d in data) w.Write(d);
            });
            File.WriteAllBytes(Path.Combine(dir, forgeName), forge);
        }

        /// <summary>The Tag arxPopData gives an entry node.</summary>
        public string EntryTag(Entry e, string ext)
        {
            return code + "," + ext + "," + e.Pointer + "," + e.Data.Length + "," + (int)e.Type;
        }

        /// <summary>A browsed tree: the window, the forge node and its datafile node, expanded.</summary>
        public sealed class Tree
        {
            public arxForm Form;
            public TreeNode Forge, Datafile;
            public List<string> Shown = new List<string>();

            public TreeNode Node(Entry e)
            {
                return TestSupport.Find(Datafile, e.Name);
            }
        }

        /// <summary>
        /// Writes the forge as DataPC.forge into a fresh game folder and browses it through the
        /// window: forge node, then the "Props" datafile node.
        /// </summary>
        public Tree Browse(bool compressed = true)
        {
            Tree t = new Tree { Form = TestSupport.NewForm() };
            string gameDir = TestSupport.NewTempDir();
            TestSupport.NewTempDir();
            Write(gameDir, "DataPC.forge", compressed);
            TreeNode root = TestSupport.AddGame(t.Form, gameDir, code);
            t.Forge = TestSupport.Find(root, "DataPC.forge");
            t.Shown.AddRange(TestSupport.Answering(() => TestSupport.Expand(t.Form, t.Forge)));
            t.Datafile = TestSupport.Find(t.Forge, "Props");
            if (t.Datafile != null)
                t.Shown.AddRange(TestSupport.Answering(() => TestSupport.Expand(t.Form, t.Datafile)));
            return t;
        }

        /// <summary>Runs a reader call and fails on any message box it shows (each is closed).</summary>
        public static void Quietly(Action call)
        {
            Assert.Empty(TestSupport.Answering(call));
        }

        /// <summary>An entry's ID as the readers print it: 16 hex digits for acs, 8 for pop and tfs.</summary>
        private string IdText(long id)
        {
            return id.ToString(Acs ? "X16" : "X8");
        }

        /// <summary>
        /// Browses the forge and checks what every reader shows of the "Props" datafile: no message, the forge and
        /// datafile nodes, the datafile as expanded into the temp folder and its groups (Name:Text) in order.
        /// </summary>
        public Tree AssertBrowseListsTheGroups(params string[] groups)
        {
            Tree t = Browse();

            Assert.Empty(t.Shown);
            Assert.Equal(0, t.Forge.Tag);
            Assert.Equal(code, t.Datafile.Name);
            Assert.Equal(0, t.Datafile.Tag);
            Assert.Equal(Expanded, File.ReadAllBytes(arxForm.tempDir + @"\DataPC.forge\Props." + code));
            Assert.Equal(groups, t.Datafile.Nodes.Cast<TreeNode>().Select(g => g.Name + ":" + g.Text));
            return t;
        }

        /// <summary>Checks each entry's node, found by its name: under its group (Item2), named by its ID, with arxPopData's Tag.</summary>
        public void AssertListed(Tree t, params Tuple<Entry, string>[] entries)
        {
            foreach (var e in entries)
            {
                TreeNode node = t.Node(e.Item1);
                Assert.Equal(e.Item2, node.Parent.Name);
                Assert.Equal(IdText(e.Item1.Id), node.Name);
                Assert.Equal(EntryTag(e.Item1, e.Item2), node.Tag);
            }
        }

        /// <summary>
        /// Browses the forge, runs the reader's createDDS on a texture entry and checks the file it writes and the
        /// node's new Tag: the DDS header (height and width from the entry's second and first ints) and the pixels.
        /// </summary>
        public void AssertCreateDDSWritesTheTextureWithItsHeader(Func<TreeNode, string> createDDS, Entry texture, int width, int height,
                                                                 int mipCount, int formatFlags, string fourCC, byte[] pixels)
        {
            Tree t = Browse();
            TreeNode node = t.Node(texture);
            string oldTag = node.Tag.ToString();

            string path = null;
            Quietly(() => path = createDDS(node));

            Assert.Equal(arxForm.tempDir + @"\DataPC.forge\" + texture.Name + ".DDS", path);
            Assert.Equal("DDS," + path, node.Tag);
            Assert.Equal(oldTag, node.ImageKey);
            byte[] dds = File.ReadAllBytes(path);
            Assert.Equal("DDS ", Encoding.ASCII.GetString(dds, 0, 4));
            Assert.Equal(height, BitConverter.ToInt32(dds, 12));  // height: the second int
            Assert.Equal(width, BitConverter.ToInt32(dds, 16));   // width: the first int
            Assert.Equal(pixels.Length, BitConverter.ToInt32(dds, 20));
            Assert.Equal(mipCount, BitConverter.ToInt32(dds, 28));
            Assert.Equal(formatFlags, BitConverter.ToInt32(dds, 80));
            Assert.Equal(fourCC, Encoding.ASCII.GetString(dds, 84, 4));
            Assert.Equal(pixels, dds.Skip(128).ToArray());
        }

        /// <summary>
        /// Browses the forge, runs arxReadModel on a model entry of one bone, one mesh (0, 3, 0, 1) of three vertices,
        /// the first at (1, 2, -3) once divided, and one face (0, 1, 2), and checks what it fills. Returns the model
        /// for the game's own checks.
        /// </summary>
        public arxForm.acModelStruct AssertReadModelFillsMeshesVerticesFacesAndMaterials(Entry model, string boneId, float boneTransformM11,
                                                                                         int vertexSize, float u, float v, params string[] materialIds)
        {
            Read("arxReadModel", model);

            arxForm.acModelStruct m = arxForm.acModel;
            Assert.Equal(IdText(model.Id), m.fileID);
            Assert.Equal(1, m.boneCount);
            Assert.Equal(boneId, m.boneStruct[0].boneID);
            Assert.Equal(boneTransformM11, m.boneStruct[0].transMatrix.M11);
            Assert.Equal(vertexSize, m.vertTableSize);
            Assert.Equal(1, m.meshCount);
            Assert.Equal(3, m.vertCount);
            Assert.Equal(1, m.faceCount);
            Assert.Equal(new float[] { 1, 2, -3, u, v },
                         new[] { m.vertData[0].vertex.X, m.vertData[0].vertex.Y, m.vertData[0].vertex.Z, m.vertData[0].tVert.X, m.vertData[0].tVert.Y });
            Assert.Equal(new float[] { 0, 1, 2 }, new[] { m.faceData[0].faceIndex.X, m.faceData[0].faceIndex.Y, m.faceData[0].faceIndex.Z });
            Assert.Equal(new float[] { 0, 3, 0, 1 }, new[] { m.meshData[0].meshTable.X, m.meshData[0].meshTable.Y, m.meshData[0].meshTable.Z, m.meshData[0].meshTable.W });
            Assert.Equal(materialIds, m.materialId);
            return m;
        }

        /// <summary>
        /// Browses the forge, runs arxReadSkeleton on a skeleton entry of bones 0A01 (the root) and 0A02 (child of
        /// 0A01, scaled 2.5), each linked to its ID + 0x100 and translated by (5, 6, 7), and checks each bone.
        /// </summary>
        public void AssertReadSkeletonFindsEachBoneByItsMarker(Entry skeleton)
        {
            Read("arxReadSkeleton", skeleton);

            Assert.Equal(new[] { "00000A01", "00000A02" }, arxForm.skeletonStruct.Select(b => b.boneID));
            Assert.Equal(new[] { "ROOT", "00000A01" }, arxForm.skeletonStruct.Select(b => b.parent));
            Assert.Equal(new[] { "00000B01", "00000B02" }, arxForm.skeletonStruct.Select(b => b.linkTo));
            Assert.Equal(2.5f, arxForm.skeletonStruct[1].boneMatrix.M22);
            Assert.Equal(6f, arxForm.skeletonStruct[1].boneMatrix.M42);
        }

        /// <summary>Browses the forge, runs arxReadMaterial on a material entry and returns what it fills.</summary>
        public arxForm.acMatStruct ReadMaterial(Entry material)
        {
            Read("arxReadMaterial", material);
            return arxForm.matStruct;
        }

        /// <summary>Browses the forge and runs one of the window's readers on an entry's node; it may show no message.</summary>
        private void Read(string reader, Entry e)
        {
            Tree t = Browse();
            Quietly(() => TestSupport.Call(t.Form, reader, t.Node(e)));
        }

        /// <summary>Checks the reader's own message for a file that is not a forge.</summary>
        public static void AssertNotAForgeIsReported(string code)
        {
            arxForm form = TestSupport.NewForm();
            string gameDir = TestSupport.NewTempDir();
            TestSupport.NewTempDir();
            File.WriteAllBytes(Path.Combine(gameDir, "Bad.forge"), Encoding.ASCII.GetBytes("NOTAFORGE\0" + new string('\0', 64)));
            TreeNode forge = TestSupport.Find(TestSupport.AddGame(form, gameDir, code), "Bad.forge");

            List<string> shown = TestSupport.Answering(() => TestSupport.Expand(form, forge));

            Assert.Equal(new[] { "Not a Valid File: Not a valid forge file!" }, shown);
            Assert.Equal("forge", forge.Tag);
            Assert.Equal("...", forge.Nodes.Cast<TreeNode>().Single().Text);
        }

        /// <summary>Checks the reader's own message for a datafile without the LZO header.</summary>
        public static void AssertUncompressedDatafileIsReported(string code)
        {
            Tree t = new AcsPopTfsForge(code).Browse(compressed: false);

            Assert.Equal(new[] { "Not a Compressed DATAFILE: This is not a compressed DATAFILE, and its contents are unknown." }, t.Shown);
            Assert.Equal(DataAt + "," + DataId + ",600", t.Datafile.Tag);
            Assert.Equal("...", t.Datafile.Nodes.Cast<TreeNode>().Single().Text);
        }
    }
}
