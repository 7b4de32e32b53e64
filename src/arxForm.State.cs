/*
 * Holds the shared state of the arxForm class: public static settings with their starting values,
 * and nested value types that describe parsed records such as bones, data and file entries, faces,
 * materials, meshes, models, skeletons, skin, soft-mesh blocks and vertices. It also has static
 * slots that each hold one current instance, or an array, of these types, and private per-form
 * fields for Direct3D drawing, camera values and on-screen text. Static members are shared by
 * every arxForm instance and, being public, can be read or changed from any code in the program.
 * Each struct is copied on assignment, but the arrays inside a copy still refer to the same
 * elements as the source.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.Drawing.Imaging;
using System.Security.AccessControl;
using Microsoft.Win32;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
using FreeImageAPI;

namespace ARchive_neXt
{
    public partial class arxForm : Form
    {
        /// <summary>
        /// These static settings start as shown: three flags on, two off, a light blue color, no
        /// wait form and a value of 5. They keep whatever a later assignment gives them for as long
        /// as the program runs, since they belong to the class and not to one form.
        /// </summary>
        public static bool delTemp = true;
        public static bool pgMeter = true;
        public static bool preLoad = false;
        public static bool reload = false;
        public static bool showKnown = true;
        public static Color backColor = Color.CornflowerBlue;
        public static Form waitForm = null;
        public static int pgRefresh = 5;
        /// <summary>
        /// Record for one bone: three text fields and a transform.
        /// </summary>
        public struct acBoneStruct
        {
            public string boneID;
            public string boneName;
            public string boneType;
            /// <summary>
            /// A default-initialized Matrix has every element zero rather than being the identity,
            /// so a bone whose matrix was never set maps any point it transforms to the origin.
            /// </summary>
            public Matrix transMatrix;
        }
        public struct acDataStruct
        {
            public int dsDataID;
            public int dsDataSize;
            public int dsFileNameSize;
            public int forgeID;
            /// <summary>
            /// The pointer is a long while both sizes are int, so a pointer can go beyond int range
            /// but each size is capped at int.MaxValue (2,147,483,647).
            /// </summary>
            public long dsDataPointer;
            public string dsFileID;
            public string dsFileName;
        }
        public struct acFaceStruct
        {
            /// <summary>
            /// The three indices are stored as float components of a Vector3, so code that uses
            /// them as indices must cast them. A float holds whole numbers exactly only up to
            /// 16,777,216.
            /// </summary>
            public Vector3 faceIndex;
        }
        public struct acFileStruct
        {
            public int fileDataSize;
            public int forgeID;
            public int timeStamp;
            public long fileDataID;
            public long fileDataPointer;
            public long fileID;
            public string fileName;
        }
        public struct acMatStruct
        {
            /// <summary>
            /// Every array here is null in a fresh struct until code allocates it, so reading
            /// Length on one that was never filled throws NullReferenceException.
            /// </summary>
            public float[] unkFloat;
            public short[] instruction;
            public int unkCount;
            public int[] unkIntA;
            public int[] unkIntB;
            public int[] unkIntC;
            public int[] unkIntD;
            public string fileID;
            public string matSetRefA;
            public string matSetRefB;
            public string resType;
            public string shaderRef;
            public string unkRefA;
            public string unkRefB;
            public string unkRefH;
            public string[] unkRefC;
            public string[] unkRefD;
            public string[] unkRefE;
            public string[] unkRefF;
            public string[] unkRefG;
            public string[] unkRefI;
            public Vector4[] unkVector4_1;
            public Vector4[] unkVector4_2;
        }
        public struct acMaterialStruct
        {
            public string[] materialId;
            public string matGraph;
            /// <summary>
            /// materials is jagged: each outer entry is its own string array and may have a
            /// different length or be null.
            /// </summary>
            public string[][] materials;
        }
        public struct acMeshStruct
        {
            /// <summary>
            /// As a byte, this count ranges from 0 to 255; a larger value wraps on an unchecked
            /// cast, so 256 becomes 0.
            /// </summary>
            public byte boneCount;
            public byte meshType;
            public int textureIndex;
            public Vector4 meshTable;
            public short[] boneIndex;
        }
        /// <summary>
        /// Gathers the counts, arrays and nested soft-mesh data of one model. The count fields are
        /// stored apart from the arrays, so nothing in the struct keeps, for example, vertCount
        /// equal to vertData.Length.
        /// </summary>
        public struct acModelStruct
        {
            public acBoneStruct[] boneStruct;
            public acFaceStruct[] faceData;
            public acMeshStruct[] meshData;
            public acMeshStruct[] shadowData;
            public acSkinStruct[] skinData;
            /// <summary>
            /// softMesh is embedded by value, so a new acModelStruct carries a zeroed soft mesh
            /// whose arrays are all null, rather than a null reference.
            /// </summary>
            public acSoftMeshStruct softMesh;
            public acVertStruct[] vertData;
            public byte UnknownByte;
            public float modelScale;
            public int aCount;
            public int boneCount;
            public int cCount;
            public int faceCount;
            public int facesUsed;
            public int materialCount;
            public int matrixCount;
            public int meshCount;
            public int modelType;
            public int shadowCount;
            public int softBody;
            public int typeSwitch;
            public int unkLng;
            public int unkLng2;
            public int vertCount;
            public int vertTableSize;
            public int[] CValues;
            public int[] meshFaceBlocks;
            public int[] shadowFaceBlocks;
            public string fileID;
            public string fileType;
            public string[] materialId;
        }
        public struct acSkeletonStruct
        {
            public Matrix boneMatrix;
            public string boneID;
            public string linkTo;
            public string parent;
        }
        public struct acSkinStruct
        {
            public byte boneCount;
            public byte[] boneNo;
        }
        public struct acSoftMeshBlock16Struct
        {
            public int blockType;
            public long blockID;
            public Vector2 unkUShort_1;
        }
        public struct acSoftMeshBlock20Struct
        {
            public float unkFloat_1;
            public int blockType;
            public long unkID;
            public long blockID;
            public short unkShort_1;
            public short unkShort_2;
        }
        public struct acSoftMeshBlock31Struct
        {
            public byte unkByte_1;
            public byte unkByte_2;
            public byte unkByte_3;
            public float unkFloat_1;
            public int blockType;
            public long blockID;
            public short unkShort_1;
            public Vector2 unkUShort_2;
            public Vector3 unkFloat_2;
            public Vector3 unkUShort_1;
            public Vector4 unkFloat_3;
        }
        /// <summary>
        /// Groups header blocks, data blocks and three sets of extended blocks that share one block
        /// layout. It adds numbered byte, float, int, ushort and vector arrays alongside numbered
        /// counts. As with the other structs, nothing here ties a count to an array length.
        /// </summary>
        public struct acSoftMeshStruct
        {
            public acSoftMeshBlock16Struct[] SoftMeshHeaderBlocks;
            public acSoftMeshBlock20Struct[] SoftMeshDataBlocks;
            public acSoftMeshBlock31Struct[] SoftMeshExtendedBlocks8;
            public acSoftMeshBlock31Struct[] SoftMeshExtendedBlocks12;
            public acSoftMeshBlock31Struct[] SoftMeshExtendedBlocks13;
            public byte[] ByteBlock1;
            public byte[] ByteBlock2;
            public byte[] ByteBlock3;
            public byte[] ByteBlock4;
            public byte[] ByteBlock5;
            public byte[] ByteBlock6;
            public float[] FloatArray4;
            public float[] FloatArray5;
            public int Count1;
            public int Count2;
            public int Count3;
            public int Count4;
            public int Count5;
            public int Count6;
            public int Count7;
            public int Count8;
            public int Count9;
            public int Count10;
            public int Count11;
            public int Count12;
            public int Count13;
            public int Count14;
            public int Count15;
            public int Count16;
            public int Count17;
            public int Count18;
            public int Count19;
            public int vertSpan;
            public int HeaderType1;
            public int HeaderType2;
            public int UnknownInt;
            public int[] IntArray11;
            public int[] IntArray17;
            public long HeaderId1;
            public long HeaderId2;
            public long ObjectId1;
            public long ObjectId2;
            public long ObjectId3;
            public ushort[] UShortArray6;
            public ushort[] UShortArray8;
            public ushort[] UShortArray9;
            public ushort[] UShortArray11;
            public ushort[] UShortArray14;
            public ushort[] UShortArray15;
            public Vector2[] Vector2Array10;
            public Vector2[] Vector2Array16;
            public Vector3[] Vector3Array1;
            public Vector3[] Vector3Array2;
            public Vector3[] Vector3Array9;
            public Vector3[] Vector3Array10;
        }
        public struct acVertStruct
        {
            /// <summary>
            /// Each vertex has a position, a normal, one texture coordinate and two Vector4 pairs
            /// of bone numbers and weights, giving eight bone slots split four and four.
            /// </summary>
            public short popAdj;
            public Vector2 tVert;
            public Vector3 normals;
            public Vector3 vertex;
            public Vector4 boneNum;
            public Vector4 boneNum2;
            public Vector4 boneWgt;
            public Vector4 boneWgt2;
        }
        /// <summary>
        /// The three entries start as the literal text "NULL", not null references, so a check for
        /// null will not treat them as empty.
        /// </summary>
        public static string[] textureRefs = new string[] { "NULL", "NULL", "NULL" };
        /// <summary>
        /// Each of these static slots holds one current value for the whole class; assigning a new
        /// one replaces it for all code that reads it.
        /// </summary>
        public static acModelStruct acModel;
        public static acMatStruct matStruct;
        public static acMaterialStruct materialStruct;
        /// <summary>
        /// Arrays and lists in this block stay null until assigned, so any read before then throws
        /// NullReferenceException.
        /// </summary>
        public static acSkeletonStruct[] skeletonStruct;
        public static acDataStruct[] dataStructs;
        public static acFileStruct[] fileStructs;
        public static string tempDir;
        public static List<string> lstIDs;
        public static List<string> lstExtns;
        public static List<string> lstTypes;
        public static List<string> lstGames;
        /// <summary>
        /// lstData is an array of lists: allocating the array leaves each element null until a List
        /// is stored in it.
        /// </summary>
        public static List<string>[] lstData;
        /// <summary>
        /// The tree view and context menus are static, so one set of these controls is shared by
        /// every arxForm instance.
        /// </summary>
        public static TreeView treeView;
        public static ContextMenuStrip arxImages;
        public static ContextMenuStrip arxModels;
        public static ContextMenuStrip arxSkeletons;
        public static ContextMenuStrip arxExport;
        public static ContextMenuStrip arxAllImages;
        public static ContextMenuStrip arxAllModels;
        public static ContextMenuStrip arxAllSkeletons;
        public static string arxTexSetName;
        public static string arxTexMapName;
        public static string arxMatInfoName;
        /// <summary>
        /// Display names of the search indexes in Data\mini*.arx, in the order of their file names.
        /// </summary>
        private string[] gameList;
        /// <summary>
        /// The fields below belong to each form instance, unlike the static members above.
        /// </summary>
        private List<string> boneList;
        private FreeImageBitmap showImg;
        private string imgFile;
        private bool exportAll;
        private bool exportAs;
        private bool viewModel;
        private bool notYetImplemented;
        /// <summary>
        /// The device, its present parameters, the mesh with its extended materials, the mesh
        /// materials and textures, and the sprite are Direct3D objects kept together here. The
        /// material and texture arrays start null.
        /// </summary>
        private Device arxDevice;
        private PresentParameters arxParams;
        private Mesh arxMesh;
        private ExtendedMaterial[] arxExtMats;
        private Material[] arxMeshMaterials;
        private Texture[] arxMeshTextures;
        private Sprite arxSprite;
        private Size arxSize;
        private float arxCameraAspectRatio;
        private float arxCameraFoV;
        private float arxAngle;
        private float arxYCP;
        private float arxMinRadius;
        private Vector3 arxCameraPosition;
        private Vector3 arxAxis;
        private Vector3 arxVertexAvg;
        private Vector3 lOnePos;
        private Vector3 lTwoPos;
        private Vector3 lThreePos;
        private Vector3 lFourPos;
        /// <summary>
        /// Nine on-screen text items, each an arxMessage holding its own font, text, position and
        /// color.
        /// </summary>
        private arxMessage arxMessage1a, arxMessage1b, arxMessage1c, arxMessage1d;
        private arxMessage arxMessage2a, arxMessage2b, arxMessage2c, arxMessage2d, arxMessage2e;
    }
}
