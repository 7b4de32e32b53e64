// Stand-in for Managed DirectX 1.1 (Microsoft.DirectX / Microsoft.DirectX.Direct3D), the renderer the
// program was built against; it is not rebuilt here. These types keep the state the program reads back
// (lights, render states, transforms, materials of a loaded .x file) and draw nothing.
// Only the members the program calls are provided. The math types are real.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace Microsoft.DirectX
{
    public struct Vector2
    {
        public float X, Y;
        public Vector2(float x, float y) { X = x; Y = y; }
    }

    public struct Vector3
    {
        public float X, Y, Z;
        public Vector3(float x, float y, float z) { X = x; Y = y; Z = z; }
    }

    public struct Vector4
    {
        public float X, Y, Z, W;
        public Vector4(float x, float y, float z, float w) { X = x; Y = y; Z = z; W = w; }
    }

    public struct Matrix
    {
        public float M11, M12, M13, M14, M21, M22, M23, M24, M31, M32, M33, M34, M41, M42, M43, M44;

        public static Matrix Identity
        {
            get { Matrix m = new Matrix(); m.M11 = m.M22 = m.M33 = m.M44 = 1f; return m; }
        }

        // General 4x4 inverse in place; a singular (or non-finite) matrix is left unchanged.
        public void Invert()
        {
            double[] a = { M11, M12, M13, M14, M21, M22, M23, M24, M31, M32, M33, M34, M41, M42, M43, M44 };
            double[] r = new double[16];
            r[0] = a[5] * a[10] * a[15] - a[5] * a[11] * a[14] - a[9] * a[6] * a[15] + a[9] * a[7] * a[14] + a[13] * a[6] * a[11] - a[13] * a[7] * a[10];
            r[4] = -a[4] * a[10] * a[15] + a[4] * a[11] * a[14] + a[8] * a[6] * a[15] - a[8] * a[7] * a[14] - a[12] * a[6] * a[11] + a[12] * a[7] * a[10];
            r[8] = a[4] * a[9] * a[15] - a[4] * a[11] * a[13] - a[8] * a[5] * a[15] + a[8] * a[7] * a[13] + a[12] * a[5] * a[11] - a[12] * a[7] * a[9];
            r[12] = -a[4] * a[9] * a[14] + a[4] * a[10] * a[13] + a[8] * a[5] * a[14] - a[8] * a[6] * a[13] - a[12] * a[5] * a[10] + a[12] * a[6] * a[9];
            r[1] = -a[1] * a[10] * a[15] + a[1] * a[11] * a[14] + a[9] * a[2] * a[15] - a[9] * a[3] * a[14] - a[13] * a[2] * a[11] + a[13] * a[3] * a[10];
            r[5] = a[0] * a[10] * a[15] - a[0] * a[11] * a[14] - a[8] * a[2] * a[15] + a[8] * a[3] * a[14] + a[12] * a[2] * a[11] - a[12] * a[3] * a[10];
            r[9] = -a[0] * a[9] * a[15] + a[0] * a[11] * a[13] + a[8] * a[1] * a[15] - a[8] * a[3] * a[13] - a[12] * a[1] * a[11] + a[12] * a[3] * a[9];
            r[13] = a[0] * a[9] * a[14] - a[0] * a[10] * a[13] - a[8] * a[1] * a[14] + a[8] * a[2] * a[13] + a[12] * a[1] * a[10] - a[12] * a[2] * a[9];
            r[2] = a[1] * a[6] * a[15] - a[1] * a[7] * a[14] - a[5] * a[2] * a[15] + a[5] * a[3] * a[14] + a[13] * a[2] * a[7] - a[13] * a[3] * a[6];
            r[6] = -a[0] * a[6] * a[15] + a[0] * a[7] * a[14] + a[4] * a[2] * a[15] - a[4] * a[3] * a[14] - a[12] * a[2] * a[7] + a[12] * a[3] * a[6];
            r[10] = a[0] * a[5] * a[15] - a[0] * a[7] * a[13] - a[4] * a[1] * a[15] + a[4] * a[3] * a[13] + a[12] * a[1] * a[7] - a[12] * a[3] * a[5];
            r[14] = -a[0] * a[5] * a[14] + a[0] * a[6] * a[13] + a[4] * a[1] * a[14] - a[4] * a[2] * a[13] - a[12] * a[1] * a[6] + a[12] * a[2] * a[5];
            r[3] = -a[1] * a[6] * a[11] + a[1] * a[7] * a[10] + a[5] * a[2] * a[11] - a[5] * a[3] * a[10] - a[9] * a[2] * a[7] + a[9] * a[3] * a[6];
            r[7] = a[0] * a[6] * a[11] - a[0] * a[7] * a[10] - a[4] * a[2] * a[11] + a[4] * a[3] * a[10] + a[8] * a[2] * a[7] - a[8] * a[3] * a[6];
            r[11] = -a[0] * a[5] * a[11] + a[0] * a[7] * a[9] + a[4] * a[1] * a[11] - a[4] * a[3] * a[9] - a[8] * a[1] * a[7] + a[8] * a[3] * a[5];
            r[15] = a[0] * a[5] * a[10] - a[0] * a[6] * a[9] - a[4] * a[1] * a[10] + a[4] * a[2] * a[9] + a[8] * a[1] * a[6] - a[8] * a[2] * a[5];
            double det = a[0] * r[0] + a[1] * r[4] + a[2] * r[8] + a[3] * r[12];
            if (det == 0 || double.IsNaN(det) || double.IsInfinity(det)) return;
            float[] f = new float[16];
            for (int i = 0; i < 16; i++)
            {
                f[i] = (float)(r[i] / det);
                if (float.IsNaN(f[i]) || float.IsInfinity(f[i])) return;
            }
            M11 = f[0]; M12 = f[1]; M13 = f[2]; M14 = f[3];
            M21 = f[4]; M22 = f[5]; M23 = f[6]; M24 = f[7];
            M31 = f[8]; M32 = f[9]; M33 = f[10]; M34 = f[11];
            M41 = f[12]; M42 = f[13]; M43 = f[14]; M44 = f[15];
        }

        // D3DXMatrixLookAtLH.
        public static Matrix LookAtLH(Vector3 cameraPosition, Vector3 cameraTarget, Vector3 cameraUpVector)
        {
            Vector3 z = Normalize(new Vector3(cameraTarget.X - cameraPosition.X, cameraTarget.Y - cameraPosition.Y, cameraTarget.Z - cameraPosition.Z));
            Vector3 x = Normalize(Cross(cameraUpVector, z));
            Vector3 y = Cross(z, x);
            Matrix m = Identity;
            m.M11 = x.X; m.M12 = y.X; m.M13 = z.X;
            m.M21 = x.Y; m.M22 = y.Y; m.M23 = z.Y;
            m.M31 = x.Z; m.M32 = y.Z; m.M33 = z.Z;
            m.M41 = -Dot(x, cameraPosition); m.M42 = -Dot(y, cameraPosition); m.M43 = -Dot(z, cameraPosition);
            return m;
        }

        // D3DXMatrixPerspectiveFovLH.
        public static Matrix PerspectiveFovLH(float fieldOfViewY, float aspectRatio, float znearPlane, float zfarPlane)
        {
            float yScale = (float)(1.0 / Math.Tan(fieldOfViewY / 2.0));
            Matrix m = new Matrix();
            m.M11 = yScale / aspectRatio;
            m.M22 = yScale;
            m.M33 = zfarPlane / (zfarPlane - znearPlane);
            m.M34 = 1f;
            m.M43 = -znearPlane * zfarPlane / (zfarPlane - znearPlane);
            return m;
        }

        static Vector3 Cross(Vector3 a, Vector3 b)
        {
            return new Vector3(a.Y * b.Z - a.Z * b.Y, a.Z * b.X - a.X * b.Z, a.X * b.Y - a.Y * b.X);
        }

        static float Dot(Vector3 a, Vector3 b) { return a.X * b.X + a.Y * b.Y + a.Z * b.Z; }

        static Vector3 Normalize(Vector3 v)
        {
            float len = (float)Math.Sqrt(Dot(v, v));
            return len > 0 ? new Vector3(v.X / len, v.Y / len, v.Z / len) : v;
        }
    }
}

namespace Microsoft.DirectX.Direct3D
{
    public enum Cull { None = 1, CounterClockwise = 3 }
    public enum LightType { Point = 1 }
    [Flags] public enum ClearFlags { Target = 1, ZBuffer = 2 }
    public enum SwapEffect { Discard = 1 }
    public enum DepthFormat { D16 = 80 }
    public enum DeviceType { Hardware = 1 }
    [Flags] public enum CreateFlags { SoftwareVertexProcessing = 32 }
    [Flags] public enum MeshFlags { Managed = 0x220 }
    public enum ShadeMode { Gouraud = 2 }
    public enum FontWeight { Bold = 700 }
    public enum CharacterSet { Default = 1 }
    public enum Precision { Default = 0 }
    public enum FontQuality { Default = 0 }
    public enum PitchAndFamily { DefaultPitch = 0 }

    public class PresentParameters
    {
        public bool Windowed;
        public SwapEffect SwapEffect;
        public DepthFormat AutoDepthStencilFormat;
        public bool EnableAutoDepthStencil;
    }

    public class Light
    {
        public LightType Type { get; set; }
        public System.Drawing.Color Diffuse { get; set; }
        public Vector3 Direction { get; set; }
        public Vector3 Position { get; set; }
        public float Attenuation0 { get; set; }
        public float Range { get; set; }
        public bool Enabled { get; set; }
    }

    public class LightsCollection
    {
        readonly List<Light> lights = new List<Light>();
        public Light this[int index]
        {
            get
            {
                if (index < 0) throw new ArgumentOutOfRangeException("index");
                while (lights.Count <= index) lights.Add(new Light());
                return lights[index];
            }
        }
    }

    public class RenderStateManager
    {
        public Cull CullMode { get; set; } = Cull.CounterClockwise;
        public bool Lighting { get; set; } = true;
        public System.Drawing.Color Ambient { get; set; }
        public ShadeMode ShadeMode { get; set; } = ShadeMode.Gouraud;
    }

    public class Transforms
    {
        public Matrix View { get; set; } = Matrix.Identity;
        public Matrix Projection { get; set; } = Matrix.Identity;
        public Matrix World { get; set; } = Matrix.Identity;
    }

    public class Device : IDisposable
    {
        /// <summary>
        /// Creates no device and never fails in this stub. In Managed DirectX the constructor
        /// creates a Direct3D device for the window and throws when it cannot.
        /// </summary>
        public Device(int adapter, DeviceType deviceType, System.Windows.Forms.Control renderWindow, CreateFlags behaviorFlags, params PresentParameters[] presentationParameters) { }

        public LightsCollection Lights { get; } = new LightsCollection();
        public RenderStateManager RenderState { get; } = new RenderStateManager();
        public Transforms Transform { get; } = new Transforms();
        public Material Material { get; set; }
        public bool Disposed { get; private set; }

        public void SetTexture(int stage, Texture texture) { }
        /// <summary>
        /// Clear, BeginScene, EndScene and Present do nothing here, while the real device clears,
        /// renders and shows the back buffer.
        /// </summary>
        public void Clear(ClearFlags flags, System.Drawing.Color color, float zdepth, int stencil) { }
        public void BeginScene() { }
        public void EndScene() { }
        public void Present() { }
        public void Dispose() { Disposed = true; }
    }

    public struct Material
    {
        public System.Drawing.Color Diffuse, Ambient, Specular, Emissive;
        public float SpecularSharpness;
    }

    public struct ExtendedMaterial
    {
        public Material Material3D { get; set; }
        public string TextureFilename { get; set; }
    }

    public class Texture : IDisposable
    {
        public void Dispose() { }
    }

    public static class TextureLoader
    {
        public static Texture FromFile(Device device, string srcFile)
        {
            // Only checks that the file exists; the real loader also reads the image and throws on
            // a file it cannot decode.
            if (!File.Exists(srcFile)) throw new FileNotFoundException("Texture file not found.", srcFile);
            return new Texture();
        }
    }

    public class Sprite { }

    public class Font : IDisposable
    {
        public Font(Device device, int height, int width, FontWeight weight, int miplevels, bool italic, CharacterSet charset, Precision outputPrecision, FontQuality quality, PitchAndFamily pitchFamily, string faceName) { }
        /// <summary>
        /// Always returns 0 and draws nothing in this stub. The Managed DirectX version draws the
        /// text and returns its height.
        /// </summary>
        public int DrawText(Sprite sprite, string text, System.Drawing.Point pos, System.Drawing.Color color) { return 0; }
        public void Dispose() { }
    }

    public class Mesh : IDisposable
    {
        public int NumberVertices { get; private set; }
        public int NumberFaces { get; private set; }
        public void DrawSubset(int attributeId) { }
        public void Dispose() { }

        // Reads a text .x file: counts the first Mesh's vertices and faces and returns every Material
        // block (face colour, power, specular, emissive, optional TextureFilename) in file order.
        public static Mesh FromFile(string filename, MeshFlags options, Device device, out ExtendedMaterial[] materials)
        {
            // Only the text .x format is read here, and no geometry is built. The real loader also
            // reads binary .x files and builds the vertex and index buffers.
            List<string> t = Tokenize(File.ReadAllText(filename));
            Mesh mesh = new Mesh();
            List<ExtendedMaterial> mats = new List<ExtendedMaterial>();
            bool meshSeen = false;
            for (int i = 0; i < t.Count; i++)
            {
                if (i > 0 && t[i - 1] == "template") continue;
                int open = (i + 1 < t.Count && t[i + 1] == "{") ? i + 1 : (i + 2 < t.Count && t[i + 2] == "{") ? i + 2 : -1;
                if (open < 0) continue;
                if (t[i] == "Mesh" && !meshSeen)
                {
                    meshSeen = true;
                    List<float> n = Numbers(t, open + 1, int.MaxValue);
                    if (n.Count > 0) mesh.NumberVertices = (int)n[0];
                    if (n.Count > 1 + 3 * mesh.NumberVertices) mesh.NumberFaces = (int)n[1 + 3 * mesh.NumberVertices];
                }
                else if (t[i] == "Material")
                {
                    List<float> n = Numbers(t, open + 1, 11);
                    while (n.Count < 11) n.Add(0f);
                    Material m = new Material();
                    m.Diffuse = ToColor(n[3], n[0], n[1], n[2]);
                    m.SpecularSharpness = n[4];
                    m.Specular = ToColor(1f, n[5], n[6], n[7]);
                    m.Emissive = ToColor(1f, n[8], n[9], n[10]);
                    string tex = null;
                    for (int j = open + 1, depth = 1; j < t.Count && depth > 0; j++)
                    {
                        if (t[j] == "{") depth++;
                        else if (t[j] == "}") depth--;
                        else if (depth == 1 && string.Equals(t[j], "TextureFilename", StringComparison.OrdinalIgnoreCase))
                        {
                            for (int k = j + 1; k < t.Count && t[k] != "}"; k++)
                                if (t[k].StartsWith("\"")) { tex = t[k].Substring(1); break; }
                        }
                    }
                    ExtendedMaterial em = new ExtendedMaterial();
                    em.Material3D = m;
                    em.TextureFilename = tex;
                    mats.Add(em);
                }
            }
            materials = mats.ToArray();
            return mesh;
        }

        // Tokens: "{", "}", words/numbers, and quoted strings (kept with a leading quote mark).
        // ';' and ',' only separate. Comments (# and //) are dropped.
        static List<string> Tokenize(string s)
        {
            List<string> t = new List<string>();
            int i = 0;
            while (i < s.Length)
            {
                char c = s[i];
                if (c == '#' || (c == '/' && i + 1 < s.Length && s[i + 1] == '/'))
                {
                    while (i < s.Length && s[i] != '\n') i++;
                }
                else if (c == '{' || c == '}') { t.Add(c.ToString()); i++; }
                else if (c == '"')
                {
                    int end = s.IndexOf('"', i + 1);
                    if (end < 0) end = s.Length;
                    t.Add("\"" + s.Substring(i + 1, end - i - 1));
                    i = end + 1;
                }
                else if (char.IsWhiteSpace(c) || c == ';' || c == ',') i++;
                else
                {
                    int st = i;
                    while (i < s.Length && !char.IsWhiteSpace(s[i]) && "{};,\"#".IndexOf(s[i]) < 0) i++;
                    t.Add(s.Substring(st, i - st));
                }
            }
            return t;
        }

        static List<float> Numbers(List<string> t, int from, int max)
        {
            List<float> n = new List<float>();
            float v;
            for (int i = from; i < t.Count && n.Count < max && t[i] != "{" && t[i] != "}"; i++)
                if (float.TryParse(t[i], NumberStyles.Float, CultureInfo.InvariantCulture, out v)) n.Add(v);
            return n;
        }

        static System.Drawing.Color ToColor(float a, float r, float g, float b)
        {
            return System.Drawing.Color.FromArgb(B(a), B(r), B(g), B(b));
        }

        static int B(float v)
        {
            if (float.IsNaN(v)) return 0;
            return (int)Math.Round(Math.Max(0f, Math.Min(1f, v)) * 255f);
        }
    }
}
