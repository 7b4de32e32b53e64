// A small replacement for the FreeImage .NET wrapper (FreeImageAPI). It declares only what the
// program uses and forwards to the system libfreeimage (Debian's libfreeimage.so.3) through P/Invoke.
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;

namespace FreeImageAPI
{
    // Values are those of the C API (they are passed straight to native code).
    public enum FREE_IMAGE_FORMAT
    {
        FIF_UNKNOWN = -1, FIF_BMP = 0, FIF_ICO = 1, FIF_JPEG = 2, FIF_PNG = 13,
        FIF_TARGA = 17, FIF_TIFF = 18, FIF_DDS = 24, FIF_GIF = 25
    }

    public enum FREE_IMAGE_FILTER
    {
        FILTER_BOX = 0, FILTER_BICUBIC = 1, FILTER_BILINEAR = 2,
        FILTER_BSPLINE = 3, FILTER_CATMULLROM = 4, FILTER_LANCZOS3 = 5
    }

    public sealed class FreeImageBitmap : IDisposable
    {
        private IntPtr dib;

        private FreeImageBitmap(IntPtr dib) { this.dib = dib; }

        ~FreeImageBitmap() { Dispose(); }

        public void Dispose()
        {
            if (dib != IntPtr.Zero) { Native.FreeImage_Unload(dib); dib = IntPtr.Zero; }
            GC.SuppressFinalize(this);
        }

        public int Width { get { return (int)Native.FreeImage_GetWidth(Dib); } }
        public int Height { get { return (int)Native.FreeImage_GetHeight(Dib); } }

        private IntPtr Dib
        {
            get
            {
                if (dib == IntPtr.Zero) throw new ObjectDisposedException("FreeImageBitmap");
                return dib;
            }
        }

        // The program builds Windows paths with '\'; the native library needs '/' on Unix.
        private static string NativePath(string path)
        {
            return Path.DirectorySeparatorChar == '/' ? path.Replace('\\', '/') : path;
        }

        public static FreeImageBitmap FromFile(string filename)
        {
            if (string.IsNullOrEmpty(filename)) throw new ArgumentException("No file name given.", "filename");
            string path = NativePath(filename);
            if (!File.Exists(path)) throw new FileNotFoundException("Image file not found.", filename);
            FREE_IMAGE_FORMAT fif = Native.FreeImage_GetFileType(path, 0);
            if (fif == FREE_IMAGE_FORMAT.FIF_UNKNOWN) fif = Native.FreeImage_GetFIFFromFilename(path);
            if (fif == FREE_IMAGE_FORMAT.FIF_UNKNOWN || !Native.FreeImage_FIFSupportsReading(fif))
                throw new BadImageFormatException("Unknown or unreadable image format: " + filename);
            IntPtr h = Native.FreeImage_Load(fif, path, 0);
            if (h == IntPtr.Zero) throw new BadImageFormatException("FreeImage could not load " + filename);
            return new FreeImageBitmap(h);
        }

        // Converts the colour depth first where the format cannot take the current one
        // (JPEG: 24 bit; GIF: 8 bit palettised), so a failed save leaves no junk file.
        public void Save(string filename, FREE_IMAGE_FORMAT format)
        {
            IntPtr src = Dib, tmp = IntPtr.Zero, tmp2 = IntPtr.Zero;
            try
            {
                uint bpp = Native.FreeImage_GetBPP(src);
                if (format == FREE_IMAGE_FORMAT.FIF_JPEG && bpp != 24)
                {
                    src = tmp = Native.FreeImage_ConvertTo24Bits(src);
                }
                else if (format == FREE_IMAGE_FORMAT.FIF_GIF && bpp > 8)
                {
                    tmp = Native.FreeImage_ConvertTo24Bits(src);
                    src = tmp2 = tmp == IntPtr.Zero ? IntPtr.Zero : Native.FreeImage_ColorQuantize(tmp, 0 /* FIQ_WUQUANT */);
                }
                else if (!Native.FreeImage_FIFSupportsExportBPP(format, (int)bpp))
                {
                    src = tmp = Native.FreeImage_ConvertTo24Bits(src);
                }
                if (src == IntPtr.Zero) throw new InvalidOperationException("Could not convert the image for saving.");
                if (!Native.FreeImage_Save(format, src, NativePath(filename), 0))
                    throw new IOException("FreeImage could not save " + filename);
            }
            finally
            {
                if (tmp2 != IntPtr.Zero) Native.FreeImage_Unload(tmp2);
                if (tmp != IntPtr.Zero) Native.FreeImage_Unload(tmp);
            }
        }

        // Replaces this bitmap, in place, with the resampled one.
        public void Rescale(int width, int height, FREE_IMAGE_FILTER filter)
        {
            IntPtr scaled = Native.FreeImage_Rescale(Dib, width, height, filter);
            if (scaled == IntPtr.Zero) throw new InvalidOperationException("FreeImage could not rescale the image.");
            Native.FreeImage_Unload(dib);
            dib = scaled;
        }

        // A new 32bpp ARGB copy. FreeImage rows are bottom-up and BGRA, like GDI+ but flipped.
        public static explicit operator Bitmap(FreeImageBitmap value)
        {
            if (value == null) return null;
            IntPtr src = value.Dib, tmp = IntPtr.Zero;
            try
            {
                if (Native.FreeImage_GetBPP(src) != 32)
                {
                    src = tmp = Native.FreeImage_ConvertTo32Bits(src);
                    if (src == IntPtr.Zero) throw new InvalidOperationException("Could not convert the image to 32 bit.");
                }
                int w = (int)Native.FreeImage_GetWidth(src), h = (int)Native.FreeImage_GetHeight(src);
                Bitmap bmp = new Bitmap(w, h, PixelFormat.Format32bppArgb);
                BitmapData data = bmp.LockBits(new Rectangle(0, 0, w, h), ImageLockMode.WriteOnly, PixelFormat.Format32bppArgb);
                try
                {
                    byte[] row = new byte[w * 4];
                    for (int y = 0; y < h; y++)
                    {
                        Marshal.Copy(Native.FreeImage_GetScanLine(src, h - 1 - y), row, 0, row.Length);
                        Marshal.Copy(row, 0, new IntPtr(data.Scan0.ToInt64() + (long)y * data.Stride), row.Length);
                    }
                }
                finally { bmp.UnlockBits(data); }
                return bmp;
            }
            finally
            {
                if (tmp != IntPtr.Zero) Native.FreeImage_Unload(tmp);
            }
        }

        private static class Native
        {
            private const string Lib = "libfreeimage.so.3";

            [DllImport(Lib, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, BestFitMapping = false)]
            public static extern FREE_IMAGE_FORMAT FreeImage_GetFileType([MarshalAs(UnmanagedType.LPStr)] string filename, int size);
            [DllImport(Lib, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, BestFitMapping = false)]
            public static extern FREE_IMAGE_FORMAT FreeImage_GetFIFFromFilename([MarshalAs(UnmanagedType.LPStr)] string filename);
            [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
            [return: MarshalAs(UnmanagedType.Bool)]
            public static extern bool FreeImage_FIFSupportsReading(FREE_IMAGE_FORMAT fif);
            [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
            [return: MarshalAs(UnmanagedType.Bool)]
            public static extern bool FreeImage_FIFSupportsExportBPP(FREE_IMAGE_FORMAT fif, int bpp);
            [DllImport(Lib, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, BestFitMapping = false)]
            public static extern IntPtr FreeImage_Load(FREE_IMAGE_FORMAT fif, [MarshalAs(UnmanagedType.LPStr)] string filename, int flags);
            [DllImport(Lib, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, BestFitMapping = false)]
            [return: MarshalAs(UnmanagedType.Bool)]
            public static extern bool FreeImage_Save(FREE_IMAGE_FORMAT fif, IntPtr dib, [MarshalAs(UnmanagedType.LPStr)] string filename, int flags);
            [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
            public static extern void FreeImage_Unload(IntPtr dib);
            [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
            public static extern uint FreeImage_GetWidth(IntPtr dib);
            [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
            public static extern uint FreeImage_GetHeight(IntPtr dib);
            [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
            public static extern uint FreeImage_GetBPP(IntPtr dib);
            [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
            public static extern IntPtr FreeImage_GetScanLine(IntPtr dib, int scanline);
            [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
            public static extern IntPtr FreeImage_ConvertTo24Bits(IntPtr dib);
            [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
            public static extern IntPtr FreeImage_ConvertTo32Bits(IntPtr dib);
            [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
            public static extern IntPtr FreeImage_ColorQuantize(IntPtr dib, int quantize);
            [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
            public static extern IntPtr FreeImage_Rescale(IntPtr dib, int width, int height, FREE_IMAGE_FILTER filter);
        }
    }
}
