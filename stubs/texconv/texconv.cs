// A plain stand-in for the texconv tool (DirectXTex), for running the program where the real
// texconv.exe is not available. It understands only what the program asks of it:
//   texconv -fl 9.1 -px "<folder>\dx9_" -f BC3_UNORM "<file.dds>"
// and writes <prefix><input file name>. It does not recompress: a DX10 file whose DXGI format has a
// legacy FourCC (BC1/BC2/BC3) is rewritten with a plain DDS header and the same data; any other DX10
// format (e.g. BC7) is an error. A file without a DX10 header is copied unchanged.
using System;
using System.IO;
using System.Text;

internal static class TexConv
{
    private static int Main(string[] args)
    {
        string prefix = "", outDir = null, input = null;
        for (int i = 0; i < args.Length; i++)
        {
            string a = args[i];
            bool hasValue = i + 1 < args.Length;
            if ((a == "-px" || a == "-o") && hasValue)
            {
                if (a == "-px") prefix = FixPath(args[++i]); else outDir = FixPath(args[++i]);
            }
            else if ((a == "-fl" || a == "-f" || a == "-sx" || a == "-ft") && hasValue) i++;   // ignored
            else if (a.StartsWith("-")) { }                                                     // ignored flag
            else input = FixPath(a);
        }
        if (input == null)
        {
            Console.Error.WriteLine("texconv (stand-in): no input file given.");
            return 1;
        }
        try
        {
            // Like texconv: [-o folder] + prefix + input file name (a prefix may hold a folder).
            string output = prefix + Path.GetFileName(input);
            if (outDir != null) output = Path.Combine(outDir, output);

            byte[] dds = File.ReadAllBytes(input);
            if (dds.Length < 128 || Encoding.ASCII.GetString(dds, 0, 4) != "DDS ")
            {
                Console.Error.WriteLine("texconv (stand-in): " + input + " is not a DDS file.");
                return 1;
            }
            if (Encoding.ASCII.GetString(dds, 84, 4) != "DX10")
            {
                File.WriteAllBytes(output, dds);
                Console.WriteLine("writing " + output);
                return 0;
            }
            if (dds.Length < 148)
            {
                Console.Error.WriteLine("texconv (stand-in): " + input + " has a truncated DX10 header.");
                return 1;
            }
            uint dxgi = BitConverter.ToUInt32(dds, 128);
            string fourCC = dxgi >= 70 && dxgi <= 72 ? "DXT1"
                          : dxgi >= 73 && dxgi <= 75 ? "DXT3"
                          : dxgi >= 76 && dxgi <= 78 ? "DXT5" : null;
            if (fourCC == null)
            {
                Console.Error.WriteLine("texconv (stand-in): DXGI format " + dxgi + " cannot be converted "
                                        + "(only BC1/BC2/BC3 are handled; this stand-in does not recompress).");
                return 1;
            }
            byte[] result = new byte[dds.Length - 20];
            Buffer.BlockCopy(dds, 0, result, 0, 128);                       // magic + 124-byte header
            Encoding.ASCII.GetBytes(fourCC, 0, 4, result, 84);              // pixel format FourCC
            Buffer.BlockCopy(dds, 148, result, 128, dds.Length - 148);      // data, without DX10 header
            File.WriteAllBytes(output, result);
            Console.WriteLine("writing " + output);
            return 0;
        }
        catch (Exception ex)
        {
            Console.Error.WriteLine("texconv (stand-in): " + ex.Message);
            return 1;
        }
    }

    // The program passes Windows paths; on Unix turn '\' into '/'.
    private static string FixPath(string p)
    {
        return Path.DirectorySeparatorChar == '/' ? p.Replace('\\', '/') : p;
    }
}
