using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace ArchiveX
{
    // LZO decompression of the forge's compressed blocks, handed on to liblzo2.
    public class Archive_XLZO
    {
        private const string lzoLib = "liblzo2.so.2";

        [DllImport(lzoLib)]
        private static extern int lzo1x_decompress_safe(byte[] src, UIntPtr srcLen, byte[] dst, ref UIntPtr dstLen, IntPtr wrkmem);
        [DllImport(lzoLib)]
        private static extern int lzo2a_decompress_safe(byte[] src, UIntPtr srcLen, byte[] dst, ref UIntPtr dstLen, IntPtr wrkmem);
        [DllImport(lzoLib)]
        private static extern int lzo1c_decompress_safe(byte[] src, UIntPtr srcLen, byte[] dst, ref UIntPtr dstLen, IntPtr wrkmem);

        // method 0 and 1 = LZO1X, 2 = LZO2A, 5 = LZO1C; returns size bytes
        public byte[] Decompress(short method, byte[] data, int size)
        {
            byte[] output = new byte[size];
            UIntPtr outLen = new UIntPtr((uint)size);
            int result;
            switch (method)
            {
                case 0:
                case 1:
                    result = lzo1x_decompress_safe(data, new UIntPtr((uint)data.Length), output, ref outLen, IntPtr.Zero);
                    break;
                case 2:
                    result = lzo2a_decompress_safe(data, new UIntPtr((uint)data.Length), output, ref outLen, IntPtr.Zero);
                    break;
                case 5:
                    result = lzo1c_decompress_safe(data, new UIntPtr((uint)data.Length), output, ref outLen, IntPtr.Zero);
                    break;
                default:
                    throw new InvalidDataException("Unknown compression method " + method);
            }
            if (result != 0)
                throw new InvalidDataException("LZO decompression failed (" + result + ")");
            return output;
        }
    }
}

namespace ARchive_neXt
{
    internal static class common
    {
        // top node of the tree: the game
        internal static TreeNode returnRoot(TreeNode tNode)
        {
            while (tNode.Parent != null)
                tNode = tNode.Parent;
            return tNode;
        }

        // game code, field 1 of the game node's Tag
        internal static string returnExtension(TreeNode tNode)
        {
            return returnRoot(tNode).Tag.ToString().Split(',')[1].ToLower();
        }

        // strip the characters that cannot stand in a file name, a tag or a path split on '.'
        internal static string returnFilename(string fileName)
        {
            char[] fName = fileName.ToCharArray();
            for (int i = 0; i < fName.Length; i++)
            {
                if (fName[i] < 32 || "\\/:*?\"<>|,.;".IndexOf(fName[i]) >= 0)
                    fName[i] = '_';
            }
            return fName.Length == 0 ? "_" : new string(fName);
        }

        // texture format -> the four characters of the DDS FourCC
        internal static string[] returnDXT(int format)
        {
            string fourCC;
            switch (format)
            {
                case 0:
                case 7: fourCC = "\0\0\0\0"; break;
                case 1:
                case 2:
                case 6: fourCC = "DXT1"; break;
                case 3: fourCC = "DXT3"; break;
                case 8:
                case 9:
                case 16: fourCC = "DX10"; break;
                default: fourCC = "DXT5"; break;
            }
            return new string[] { fourCC.Substring(0, 1), fourCC.Substring(1, 1), fourCC.Substring(2, 1), fourCC.Substring(3, 1) };
        }
    }
}
