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
    /// Bytes of one datafile entry. Offsets given to At(k) count from the entry pointer P the
    /// readers use (the byte before the entry's flag); the payload itself starts at P+2.
    /// </summary>
    internal sealed class AcrAc3Payload
    {
        private readonly MemoryStream ms = new MemoryStream();
        private readonly BinaryWriter w;

        public AcrAc3Payload() { w = new BinaryWriter(ms); }

        public AcrAc3Payload At(int k)
        {
            if (ms.Position > k - 2) throw new InvalidOperationException("payload already past @" + k);
            while (ms.Position < k - 2) w.Write((byte)0);
            return this;
        }
        public AcrAc3Payload Skip(int n) { w.Write(new byte[n]); return this; }
        public AcrAc3Payload U8(byte v) { w.Write(v); return this; }
        public AcrAc3Payload I16(short v) { w.Write(v); return this; }
        public AcrAc3Payload I32(int v) { w.Write(v); return this; }
        public AcrAc3Payload U32(uint v) { w.Write(v); return this; }
        public AcrAc3Payload I64(long v) { w.Write(v); return this; }
        public AcrAc3Payload F32(params float[] v) { foreach (float f in v) w.Write(f); return this; }
        public AcrAc3Payload Bytes(byte[] v) { w.Write(v); return this; }
        /// <summary>An ID of the layout's width: Int32, or Int64 in the wide (64-bit ID) layout.</summary>
        public AcrAc3Payload Id(long v, bool wide) { if (wide) w.Write(v); else w.Write((int)v); return this; }
        /// <summary>A 4x4 row-major matrix: identity with M41 = m41.</summary>
        public AcrAc3Payload Matrix(float m41) { return F32(1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1, 0, m41, 0, 0, 1); }
        public byte[] ToArray() { return ms.ToArray(); }
    }

    /// <summary>
    /// Writes the forge / datafile layout read by AssetReader2 (acr) and ArchiveAssetImporter (ac3).
    /// "wide" is ac3's layout for forge versions other than 25 (64-bit IDs, other record sizes).
    /// </summary>
    internal static class AcrAc3Forge
    {
        public const ulong ChunkMarker = 0x1004FA9957FBAA33;

        /// <summary>The DDS that createDDS wrote for the texture entry tex_a, and the Tag it rewrote.</summary>
        public static void AssertDds(string dds, TreeNode tex, string oldTag, int height, int width, int linearSize, int mips, string fourCC, byte[] data)
        {
            Assert.Equal(arxForm.tempDir + "\\x.forge\\tex_a.DDS", dds);
            Assert.Equal("DDS," + dds, tex.Tag);
            Assert.Equal(oldTag, tex.ImageKey);
            byte[] b = File.ReadAllBytes(dds);
            Assert.Equal("DDS ", Encoding.ASCII.GetString(b, 0, 4));
            Assert.Equal(124, BitConverter.ToInt32(b, 4));
            Assert.Equal(height, BitConverter.ToInt32(b, 12));
            Assert.Equal(width, BitConverter.ToInt32(b, 16));
            Assert.Equal(linearSize, BitConverter.ToInt32(b, 20));
            Assert.Equal(mips, BitConverter.ToInt32(b, 28));
            Assert.Equal(0x4, BitConverter.ToInt32(b, 80));   // FourCC flag
            Assert.Equal(fourCC, Encoding.ASCII.GetString(b, 84, 4));
            Assert.Equal(data, b.Skip(128).ToArray());
        }

        public sealed class Entry
        {
            public long FileID;
            public uint TypeID;
            public string Name;
            public byte[] Payload;
            public long Pointer;      // P, filled by Datafile()
        }

        public static Entry E(long fileID, uint typeID, string name, AcrAc3Payload payload)
        {
            return new Entry { FileID = fileID, TypeID = typeID, Name = name, Payload = payload.ToArray() };
        }

        /// <summary>The expanded datafile: count, ID table, (length block), entry records.</summary>
        public static byte[] Datafile(bool wide, params Entry[] entries)
        {
            MemoryStream ms = new MemoryStream();
            BinaryWriter w = new BinaryWriter(ms);
            w.Write((short)entries.Length);
            foreach (Entry e in entries)
            {
                if (wide) w.Write(e.FileID); else w.Write((int)e.FileID);
                w.Write(new byte[6]);
            }
            if (!wide) { w.Write(3); w.Write(new byte[3]); }
            foreach (Entry e in entries)
            {
                w.Write(e.TypeID);
                w.Write(e.Payload.Length);
                w.Write(e.Name.Length);
                w.Write(Encoding.ASCII.GetBytes(e.Name));
                e.Pointer = ms.Position - 1;
                w.Write((byte)0);
                w.Write(e.Payload);
            }
            return ms.ToArray();
        }

        /// <summary>
        /// A datafile as it sits in the forge: the skipped table before the first chunk, then one
        /// chunk of two blocks, the first LZO1X-compressed by liblzo2 and the second stored, then
        /// 8 bytes that are no marker. With marker false the chunk marker is left out.
        /// </summary>
        public static byte[] Packed(bool wide, byte[] raw, bool marker = true)
        {
            MemoryStream ms = new MemoryStream();
            BinaryWriter w = new BinaryWriter(ms);
            if (wide) { w.Write(4); w.Write(new byte[] { 0xEE, 0xEE, 0xEE, 0xEE }); }
            else { w.Write(new byte[440]); w.Write(1); w.Write(Enumerable.Repeat((byte)0xEE, 8).ToArray()); }
            if (!marker) { w.Write(new byte[64]); return ms.ToArray(); }

            int half = raw.Length / 2;
            byte[] first = raw.Take(half).ToArray(), second = raw.Skip(half).ToArray();
            byte[] packed = TestSupport.Compress(first, 1);
            if (packed.Length >= first.Length) throw new InvalidOperationException("test block did not compress");

            w.Write(ChunkMarker);
            w.Write((short)0);
            w.Write((byte)1);                        // LZO1X
            w.Write((short)0); w.Write((short)0);
            w.Write((short)2);                       // blocks
            w.Write((ushort)first.Length); w.Write((ushort)packed.Length);
            w.Write((ushort)second.Length); w.Write((ushort)second.Length);
            w.Write(0); w.Write(packed);
            w.Write(0); w.Write(second);
            w.Write(0L);
            return ms.ToArray();
        }

        /// <summary>
        /// A forge with one index table listing the datafiles (name, packed bytes). The table's
        /// second index is the first (0) unless given. Returns the datafiles' offsets.
        /// </summary>
        public static long[] WriteForge(string path, int version, bool wide, int? secondIndex, params Tuple<string, byte[]>[] datafiles)
        {
            int n = datafiles.Length;
            long H = 32;
            long T = H + 4 + (wide ? 32 : 28) + 8;
            long D = T + 40;
            long N = D + n * (wide ? 20 : 16);
            long O = N + n * (wide ? 192 : 188);
            long[] offsets = new long[n];

            using (BinaryWriter w = new BinaryWriter(File.Create(path)))
            {
                w.Write(Encoding.ASCII.GetBytes("scimitar\0"));
                w.Write(version);
                w.Write(H);
                Pad(w, H);
                w.Write(n); w.Write(new byte[wide ? 32 : 28]); w.Write(T);
                w.Write(n); w.Write(0); w.Write(D); w.Write(-1L); w.Write(0); w.Write(secondIndex ?? 0); w.Write(N);
                long at = O;
                for (int i = 0; i < n; i++)
                {
                    offsets[i] = at;
                    w.Write(at);
                    if (wide) w.Write(0x5000L + i); else w.Write(0x5000 + i);
                    w.Write(datafiles[i].Item2.Length);
                    at += datafiles[i].Item2.Length;
                }
                for (int i = 0; i < n; i++)
                {
                    w.Write(0); w.Write(0x7000L + i); w.Write(new byte[28]); w.Write(0x5A5A5A5A);
                    byte[] area = new byte[wide ? 148 : 144];
                    Encoding.ASCII.GetBytes(datafiles[i].Item1).CopyTo(area, 0);
                    w.Write(area);
                }
                foreach (Tuple<string, byte[]> d in datafiles) w.Write(d.Item2);
            }
            return offsets;
        }

        /// <summary>Puts a forge in gameDir[\sub], adds gameDir as a game of code and expands the forge through the form.</summary>
        public static TreeNode AddAndExpandForge(arxForm form, string gameDir, string sub, string code, int version, bool wide,
            int? secondIndex, out long[] offsets, params Tuple<string, byte[]>[] datafiles)
        {
            string dir = sub == null ? gameDir : Path.Combine(gameDir, sub);
            Directory.CreateDirectory(dir);
            offsets = WriteForge(Path.Combine(dir, "x.forge"), version, wide, secondIndex, datafiles);
            TreeNode root = TestSupport.AddGame(form, gameDir, code);
            return TestSupport.Expand(form, TestSupport.Find(root, "x.forge"));
        }

        private static void Pad(BinaryWriter w, long to) { while (w.BaseStream.Position < to) w.Write((byte)0); }
    }
}
