// A small replacement for the texconv tool (DirectXTex), for running the program where the real
// texconv.exe is not available. It does only what the program asks of it:
//   texconv -fl 9.1 -px "<folder>\dx9_" -f BC3_UNORM "<file.dds>"
// where <file.dds> has a DX10 header with DXGI format 98 (BC7_UNORM). It writes <prefix><input file
// name> as a plain DDS (FourCC DXT5, no DX10 header): each mip level the header announces, as far as
// the data holds it, is decoded from BC7 and encoded to BC3 by the BCnEncoder.Net package. Any other
// input is an error.
using System;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using BCnEncoder.Decoder;
using BCnEncoder.Encoder;
using BCnEncoder.Shared;

internal static class TexConv
{
    private static int Main(string[] args)
    {
        // The program starts "<folder>\texconv.exe": on Unix the runtime then looks for the package's
        // assemblies in the folder above, so they are loaded from this tool's own folder.
        AppDomain.CurrentDomain.AssemblyResolve += (sender, e) =>
        {
            string path = Path.Combine(Path.GetDirectoryName(FixPath(typeof(TexConv).Assembly.Location)), new AssemblyName(e.Name).Name + ".dll");
            return File.Exists(path) ? Assembly.LoadFrom(path) : null;
        };
        return ConvertToBc3(args);
    }

    private static int ConvertToBc3(string[] args)
    {
        string prefix = "", input = null;
        for (int i = 0; i < args.Length; i++)
        {
            if (args[i] == "-px" && i + 1 < args.Length) prefix = FixPath(args[++i]);
            else if ((args[i] == "-fl" || args[i] == "-f") && i + 1 < args.Length) i++;   // 9.1 and BC3_UNORM: the only output made
            else input = FixPath(args[i]);
        }
        if (input == null)
        {
            Console.Error.WriteLine("texconv (stand-in): no input file given.");
            return 1;
        }
        try
        {
            byte[] dds = File.ReadAllBytes(input);
            if (dds.Length < 148 || Encoding.ASCII.GetString(dds, 0, 4) != "DDS " || Encoding.ASCII.GetString(dds, 84, 4) != "DX10"
                || BitConverter.ToUInt32(dds, 128) != 98)
            {
                Console.Error.WriteLine("texconv (stand-in): " + input + " is not a DDS file of DXGI format 98 (BC7_UNORM).");
                return 1;
            }
            int width = BitConverter.ToInt32(dds, 16), height = BitConverter.ToInt32(dds, 12);
            int mipCount = Math.Max(1, BitConverter.ToInt32(dds, 28));
            BcDecoder decoder = new BcDecoder();
            BcEncoder encoder = new BcEncoder(CompressionFormat.Bc3);
            encoder.OutputOptions.GenerateMipMaps = false;
            encoder.OutputOptions.Quality = CompressionQuality.Fast;

            // BC7 and BC3 both take 16 bytes per 4x4 block, so every level keeps its size
            MemoryStream levels = new MemoryStream();
            int pos = 148, level = 0;
            for (; level < mipCount; level++)
            {
                int w = Math.Max(1, width >> level), h = Math.Max(1, height >> level);
                int size = ((w + 3) / 4) * ((h + 3) / 4) * 16;
                if (pos + size > dds.Length) break;
                byte[] bc7 = new byte[size];
                Buffer.BlockCopy(dds, pos, bc7, 0, size);
                ColorRgba32[] pixels = decoder.DecodeRaw(bc7, w, h, CompressionFormat.Bc7);
                byte[] bc3 = encoder.EncodeToRawBytes(MemoryMarshal.AsBytes(new ReadOnlySpan<ColorRgba32>(pixels)), w, h, PixelFormat.Rgba32)[0];
                levels.Write(bc3, 0, bc3.Length);
                pos += size;
            }
            if (level == 0)
            {
                Console.Error.WriteLine("texconv (stand-in): " + input + " holds less data than its top level.");
                return 1;
            }

            byte[] header = new byte[128];
            Buffer.BlockCopy(dds, 0, header, 0, 128);                                  // magic + 124-byte header
            Buffer.BlockCopy(BitConverter.GetBytes(((width + 3) / 4) * ((height + 3) / 4) * 16), 0, header, 20, 4);   // linear size
            Buffer.BlockCopy(BitConverter.GetBytes(level), 0, header, 28, 4);           // mip levels written
            Buffer.BlockCopy(BitConverter.GetBytes(4), 0, header, 80, 4);               // pixel format: FourCC
            Encoding.ASCII.GetBytes("DXT5", 0, 4, header, 84);
            string output = prefix + Path.GetFileName(input);
            using (FileStream file = new FileStream(output, FileMode.Create, FileAccess.Write))
            {
                file.Write(header, 0, 128);
                levels.WriteTo(file);
            }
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
