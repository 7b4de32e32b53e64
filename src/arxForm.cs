/*
 * Exports entries chosen in the tree view: one entry's raw bytes, images either converted or
 * copied, models as ARX_V5 binaries and skeletons as ARXSV1 binaries. arxExportImages and
 * arxExportModels start from the selected node. When exportAll is set, they walk its child nodes
 * into a chosen folder while a wait form runs on its own thread and shows progress. Otherwise they
 * save the one entry through a save dialog. For each model node, arxExportModels calls
 * arxReadModel before arxExportARX, and arxExportARX writes only from the shared acModel state.
 * All the methods read tree-node tags as comma-separated fields and share the flags exportAll,
 * exportAs and pgMeter, plus tempDir, showImg and waitForm.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using ArchiveX;

namespace ARchive_neXt {
    /// <summary>
    /// Central class that has most/all of the main functions
    /// for the program.
    /// </summary>
    public partial class arxForm : Form {
        /// <summary>
        /// Binds the designer controls to the static fields that the readers use.
        /// InitializeComponent must run first, because the controls do not exist before it.
        /// </summary>
        public arxForm()
        {
            InitializeComponent();

            // The readers reach the tree and the entry menus through these statics
            treeView = tvwMain;
            arxImages = cmsImages;
            arxModels = cmsModels;
            arxSkeletons = cmsSkeletons;
            arxExport = cmsExport;
            arxAllImages = cmsAllImages;
            arxAllModels = cmsAllModels;
            arxAllSkeletons = cmsAllSkeletons;

            // One name per Data\mini<code>.arx search index, in the order of their file names
            gameList = new string[] { "Assassin's Creed", "Assassin's Creed II", "Assassin's Creed III", "Assassin's Creed IV:Black Flag",
                "Assassin's Creed:Brotherhood", "Assassin's Creed:Liberation", "Assassin's Creed:Revelations", "Assassin's Creed:Syndicate",
                "Assassin's Creed:Rogue", "Assassin's Creed:Unity", "For Honor", "Ghost Recon:Wildlands", "Prince of Persia",
                "Rainbow Six Siege", "Steep", "PoP: The Forgotten Sands" };
            arxSize = new Size(6, 12);
        }

        /// <summary>
        /// Writes the model held in acModel as an ARX_V5 file. The header holds the magic, the
        /// model scale and a (vertex count, face count) pair per mesh. Then, for each mesh, it
        /// writes the positions, the UVs, the 1-based faces and the material with its texture
        /// names. Any textures found are copied beside the output file.
        /// </summary>
        private void arxExportARX(TreeNode tNode, string savePath)
        {
            // Each char goes through BinaryWriter's default UTF-8 encoding, so these ASCII letters
            // take one byte each.
            char[] aMagic = { 'A', 'R', 'X', '_', 'V', '5' };
            char[] aNull = { 'N', 'U', 'L', 'L' };
            float aScale;
            int vColor, pOff;
            string dx9Path = "";
            string fileExt = "";
            string texFileN = "";
            string texPath = "";
            string mainFile = "";
            string mainDir = "";
            string[] fileSplit;
            string[] lSplit = { "\\", "/" };
            string[] ySplit = { "," };
            string[] elemTag = tNode.Tag.ToString().Split(ySplit, StringSplitOptions.None);
            fileExt = common.returnExtension(tNode);
            TreeNode rNode = common.returnRoot(tNode);
            // In a batch export savePath is a folder, so the file is named after the node, e.g.
            // "C:\out" + "rock" gives "C:\out\rock.arx".
            if (exportAll)
            {
                savePath = savePath + "\\" + tNode.Text + ".arx";
            }
            // mainDir is every path part except the file name, rejoined with backslashes. For
            // example, "C:/out/rock.arx" gives "C:\out\", which is where the textures are copied.
            fileSplit = savePath.Split(lSplit, StringSplitOptions.None);
            for (int i = 0; i < fileSplit.Length - 1; i++)
            {
                mainDir = mainDir + fileSplit[i] + "\\";
            }
            // Positions are divided by aScale as they are written. Only typeSwitch 3 uses a scale
            // other than 1, with one value for grw and another for the other extensions.
            if (acModel.typeSwitch == 3)
            {
                if (fileExt == "grw")
                {
                    aScale = 16384.000000f;
                }
                else
                {
                    aScale = 0.0000305f;
                }
            }
            else
            {
                aScale = 1.000000f;
            }
            // FileMode.Create replaces any existing file of this name.
            FileStream fileOut = new FileStream(savePath, FileMode.Create, FileAccess.Write, FileShare.None);
            BinaryWriter writeOut = new BinaryWriter(fileOut);
            try
            {
                foreach (char c in aMagic)
                {
                    writeOut.Write(c);
                }
                // The per-mesh header pairs are written as int casts of meshTable.Y (vertex count)
                // and meshTable.W (face count).
                writeOut.Write(acModel.modelScale);
                writeOut.Write(acModel.meshData.Length);
                for (int i = 0; i < acModel.meshData.Length; i++)
                {
                    writeOut.Write((int)acModel.meshData[i].meshTable.Y);
                    writeOut.Write((int)acModel.meshData[i].meshTable.W);
                }
                pOff = 0;
                for (int i = 0; i < acModel.meshData.Length; i++)
                {
                    int faceCount = 0;
                    int faceOffset = 0;
                    int offsetV = 0;
                    int offsetIV = 0;
                    // meshTable fields: W is the face count, Z / 3 is the first face, Y is the
                    // vertex count and X is the first vertex. For example, Z = 300 starts this
                    // mesh at face 100.
                    faceCount = (int)acModel.meshData[i].meshTable.W;
                    faceOffset = (int)acModel.meshData[i].meshTable.Z / 3;
                    offsetV = (int)acModel.meshData[i].meshTable.Y;
                    offsetIV = (int)acModel.meshData[i].meshTable.X;
                    // For acu, act and acs models outside typeSwitch 3, when not all faces are
                    // used, each mesh after the first starts at 64 faces per block already used.
                    // With meshFaceBlocks [3, 2, …], mesh 0 keeps Z/3, mesh 1 starts at 192 and
                    // mesh 2 starts at 320.
                    if (acModel.faceCount != acModel.facesUsed)
                    {
                        if ((fileExt == "acu" || fileExt == "act" || fileExt == "acs") && acModel.typeSwitch != 3)
                        {
                            if (i > 0)
                            {
                                faceOffset = pOff * 64;
                                pOff = pOff + acModel.meshFaceBlocks[i];
                            }
                            else
                            {
                                pOff = acModel.meshFaceBlocks[i];
                            }
                        }
                    }
                    // Writes X, Y, Z for each of the mesh's vertices. The loop also stops at the
                    // end of vertData, so it can write fewer vertices than the header count.
                    for (int j = offsetIV; j < offsetV + offsetIV && j < acModel.vertData.Length; j++)
                    {
                        writeOut.Write(acModel.vertData[j].vertex.X / aScale);
                        writeOut.Write(acModel.vertData[j].vertex.Y / aScale);
                        writeOut.Write(acModel.vertData[j].vertex.Z / aScale);
                    }
                    for (int j = offsetIV; j < offsetV + offsetIV && j < acModel.vertData.Length; j++)
                    {
                        // The UV divisor depends on the archive: 32768 for grw, 1 for pop and tfs,
                        // and 2048 for the others.
                        switch (fileExt)
                        {
                            case "grw":
                                vColor = 32768;
                                break;
                            case "pop":
                            case "tfs":
                                vColor = 1;
                                break;
                            default:
                                vColor = 2048;
                                break;
                        }
                        writeOut.Write(acModel.vertData[j].tVert.X / vColor);
                        writeOut.Write(acModel.vertData[j].tVert.Y / vColor);
                    }
                    // Under typeSwitch 3 (except grw), face indices are rebased by the mesh's
                    // first vertex. For example, with X = 500, stored index 502 is written as 502
                    // + 1 - 500 = 3.
                    if (acModel.typeSwitch == 3 && fileExt != "grw")
                    {
                        vColor = (int)acModel.meshData[i].meshTable.X;
                    }
                    else
                    {
                        vColor = 0;
                    }
                    // Like the vertex loop, this stops at the end of faceData.
                    for (int j = faceOffset; j < faceCount + faceOffset && j < acModel.faceData.Length; j++)
                    {
                        // The Y, X, Z order swaps the first two corners of each face.
                        // Convert.ToUInt16 throws on a value outside 0..65535, and that exception
                        // leaves the method through the finally.
                        writeOut.Write(Convert.ToUInt16(acModel.faceData[j].faceIndex.Y + 1 - vColor));
                        writeOut.Write(Convert.ToUInt16(acModel.faceData[j].faceIndex.X + 1 - vColor));
                        writeOut.Write(Convert.ToUInt16(acModel.faceData[j].faceIndex.Z + 1 - vColor));
                    }
                    // Any exception in the material block writes one NULL entry in its place. An
                    // exception after the material name was written still appends that NULL.
                    try
                    {
                        // A material is found by searching the whole subtree under the archive
                        // root for a node keyed by its id. The node's text is the material name
                        // written into the file.
                        if (acModel.materialId[i] != "NULL")
                        {
                            TreeNode[] tNodeFound = rNode.Nodes.Find(acModel.materialId[i], true);
                            if (tNodeFound.Length != 0)
                            {
                                TreeNode mNode = tNodeFound[0];
                                mainFile = mNode.Text;
                                // texPaths holds one entry per texture slot. "NULL", "00000000" and ""
                                // (a texture whose DDS could not be built) mark empty slots and are
                                // written as "NULL" so slot positions are kept.
                                string[] texPaths = arxFindMaterial(acModel.materialId[i]);
                                // Strings are written as an int character count followed by the
                                // characters.
                                writeOut.Write(mainFile.Length);
                                foreach (char c in mainFile)
                                {
                                    writeOut.Write(c);
                                }
                                foreach (string fPath in texPaths)
                                {
                                    if (fPath != "NULL" && fPath != "00000000" && fPath != "")
                                    {
                                        string texSource = "";
                                        // fPath is the path of the DDS the reader built. The texture name is its
                                        // file name, and "dx9_<name>.dds" beside it is preferred when it exists.
                                        texFileN = Path.GetFileNameWithoutExtension(fPath.Replace('\\', '/'));
                                        // Takes the folder part of fPath, e.g. "C:\t\rock.dds"
                                        // gives "C:\t\dx9_rock.dds". If fPath has no separator,
                                        // the dx9 path is just "dx9_rock.dds".
                                        dx9Path = fPath.Substring(0, fPath.LastIndexOfAny(new char[] { '\\', '/' }) + 1) + "dx9_" + texFileN + ".dds";
                                        if (File.Exists(dx9Path))
                                        {
                                            texSource = dx9Path;
                                        }
                                        else
                                        {
                                            texSource = fPath;
                                        }
                                        // The texture is copied as "<name>.dds" into the model's
                                        // folder. An existing file there is kept, so the first
                                        // copy of a name wins.
                                        texPath = mainDir + texFileN + ".dds";
                                        writeOut.Write(texFileN.Length);
                                        foreach (char c in texFileN)
                                        {
                                            writeOut.Write(c);
                                        }
                                        if (File.Exists(texSource) && !File.Exists(texPath))
                                        {
                                            File.Copy(texSource, texPath);
                                        }
                                    }
                                    else
                                    {
                                        // An empty slot is the length 4 followed by the four chars
                                        // "NULL".
                                        writeOut.Write(4);
                                        foreach (char c in aNull)
                                        {
                                            writeOut.Write(c);
                                        }
                                    }
                                }
                            }
                            else
                            {
                                // A material id that matches no node is written as NULL.
                                writeOut.Write(4);
                                foreach (char c in aNull)
                                {
                                    writeOut.Write(c);
                                }
                            }
                        }
                        else
                        {
                            writeOut.Write(4);
                            foreach (char c in aNull)
                            {
                                writeOut.Write(c);
                            }
                        }
                    }
                    catch
                    {
                        // Catches a failure such as a missing materialId entry or an exception
                        // from arxFindMaterial.
                        writeOut.Write(4);
                        foreach (char c in aNull)
                        {
                            writeOut.Write(c);
                        }
                    }
                }
                // The writer and stream are closed in the finally below, so an exception while
                // writing leaves no output file open.
                writeOut.Flush();
            }
            finally
            {
                writeOut.Close();
                fileOut.Close();
            }
        }

        /// <summary>
        /// Writes skeletonStruct as an ARXSV1 file. After the magic and the bone count, each bone
        /// gets its linkTo string, its parent's linkTo string and its 16 matrix elements.
        /// </summary>
        private void arxExportARXS(TreeNode tNode, string savePath)
        {
            char[] aMagic = { 'A', 'R', 'X', 'S', 'V', '1' };
            char[] aNull = { 'N', 'U', 'L', 'L' };
            string fileExt = "";
            string mainDir = "";
            string[] fileSplit;
            string[] lSplit = { "\\" };
            string[] ySplit = { "," };
            string[] elemTag = tNode.Tag.ToString().Split(ySplit, StringSplitOptions.None);
            // As in arxExportARX, a batch export names the file after the node inside the folder
            // savePath.
            if (exportAll)
            {
                savePath = savePath + "\\" + tNode.Text + ".arxs";
            }
            fileSplit = savePath.Split(lSplit, StringSplitOptions.None);
            for (int i = 0; i < fileSplit.Length - 1; i++)
            {
                mainDir = mainDir + fileSplit[i] + "\\";
            }
            fileExt = common.returnExtension(tNode);
            TreeNode rNode = common.returnRoot(tNode);
            // boneList is built in skeletonStruct order, so the index IndexOf returns is also an
            // index into skeletonStruct.
            boneList = new List<string>();
            for (int i = 0; i < skeletonStruct.Length; i++)
            {
                boneList.Add(skeletonStruct[i].boneID);
            }
            FileStream fileOut = new FileStream(savePath, FileMode.Create, FileAccess.Write, FileShare.None);
            BinaryWriter writeOut = new BinaryWriter(fileOut);
            try
            {
                foreach (char c in aMagic)
                {
                    writeOut.Write(c);
                }
                // Each string below is written as its length followed by its characters.
                writeOut.Write(skeletonStruct.Length);
                for (int i = 0; i < skeletonStruct.Length; i++)
                {
                    writeOut.Write(skeletonStruct[i].linkTo.Length);
                    foreach (var c in skeletonStruct[i].linkTo)
                    {
                        writeOut.Write(c);
                    }
                    // The first bone writes its own parent field as it stands. Every other bone
                    // resolves its parent id to that bone's linkTo.
                    if (i == 0)
                    {
                        writeOut.Write(skeletonStruct[i].parent.Length);
                        foreach (var c in skeletonStruct[i].parent)
                        {
                            writeOut.Write(c);
                        }
                    }
                    else
                    {
                        // IndexOf takes the first bone with a matching id. A parent id that is not
                        // in the list gives -1, the index then throws, and the exception passes
                        // out through the finally.
                        int k = boneList.IndexOf(skeletonStruct[i].parent);
                        writeOut.Write(skeletonStruct[k].linkTo.Length);
                        foreach (var c in skeletonStruct[k].linkTo)
                        {
                            writeOut.Write(c);
                        }
                    }
                    // The matrix is written row by row, M11 to M44, as 16 values.
                    writeOut.Write(skeletonStruct[i].boneMatrix.M11);
                    writeOut.Write(skeletonStruct[i].boneMatrix.M12);
                    writeOut.Write(skeletonStruct[i].boneMatrix.M13);
                    writeOut.Write(skeletonStruct[i].boneMatrix.M14);
                    writeOut.Write(skeletonStruct[i].boneMatrix.M21);
                    writeOut.Write(skeletonStruct[i].boneMatrix.M22);
                    writeOut.Write(skeletonStruct[i].boneMatrix.M23);
                    writeOut.Write(skeletonStruct[i].boneMatrix.M24);
                    writeOut.Write(skeletonStruct[i].boneMatrix.M31);
                    writeOut.Write(skeletonStruct[i].boneMatrix.M32);
                    writeOut.Write(skeletonStruct[i].boneMatrix.M33);
                    writeOut.Write(skeletonStruct[i].boneMatrix.M34);
                    writeOut.Write(skeletonStruct[i].boneMatrix.M41);
                    writeOut.Write(skeletonStruct[i].boneMatrix.M42);
                    writeOut.Write(skeletonStruct[i].boneMatrix.M43);
                    writeOut.Write(skeletonStruct[i].boneMatrix.M44);
                }
                writeOut.Flush();
            }
            finally
            {
                writeOut.Close();
                fileOut.Close();
            }
        }

        /// <summary>
        /// Saves one entry's bytes, cut out of its extracted datafile in tempDir, to a file chosen
        /// in a save dialog. The tag fields 2 and 3 give the entry's offset and byte length.
        /// </summary>
        private void arxExportFile(TreeNode tNode)
        {
            byte headerFlag;
            byte[] rawData;
            int recordCount, len;
            long offset;
            string dataFile = "", fileExtS = "", ext = "";
            string[] elemTag = { "," };
            ext = common.returnExtension(tNode);
            TreeNode rNode = common.returnRoot(tNode);
            // The datafile is named after the grandparent node, inside a folder named after the
            // great-grandparent. For example, tempDir\pack\data.forge comes from texts "pack" and
            // "data" and the name "forge".
            dataFile = tempDir + "\\" + tNode.Parent.Parent.Parent.Text + "\\" + tNode.Parent.Parent.Text + "." + tNode.Parent.Parent.Name;
            elemTag = tNode.Tag.ToString().Split(elemTag, StringSplitOptions.None);
            // For these image and model types, the offset and length fields come from ImageKey
            // instead of Tag.
            switch (elemTag[0].ToLower())
            {
                case "245f5ca5":
                case "415d9568":
                case "53cec390":
                case "a2b7e917":
                case "dds":
                case "dds_2":
                case "hdmdl":
                case "mdl":
                case "mdl_2":
                case "mdl_s":
                case "tga":
                    elemTag = tNode.ImageKey.Split(new string[] { "," }, StringSplitOptions.None);
                    break;
            }
            // The filter extension is "RAW" plus the parent node's name.
            fileExtS = "RAW" + tNode.Parent.Name;
            // Both fields are parsed before the dialog opens, so a non-numeric field throws here
            // with no dialog shown.
            offset = Convert.ToInt64(elemTag[2]);
            len = Convert.ToInt32(elemTag[3]);
            rawData = new byte[len];
            sfdSaveFile.Filter = "(." + fileExtS + ") ARchive_neXt Raw Data File|*." + fileExtS;
            sfdSaveFile.FileName = tNode.Text;
            // A cancelled dialog exports nothing.
            if (sfdSaveFile.ShowDialog() == DialogResult.OK)
            {
                if (!File.Exists(dataFile))
                {
                    MessageBox.Show("There was an error finding the datafile!", "File Not Found", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                else
                {
                    // FileShare.None opens the datafile exclusively, so the open fails if another
                    // handle holds it.
                    FileStream fileIn = new FileStream(dataFile, FileMode.Open, FileAccess.Read, FileShare.None);
                    BinaryReader readIn = new BinaryReader(fileIn);
                    try
                    {
                        // For rss the stored offset is moved back one byte.
                        if (ext == "rss")
                        {
                            offset = offset - 1;
                        }
                        // The readers store the offset one byte before the flag byte (fh has no flag).
                        else if (ext != "fh")
                        {
                            offset = offset + 1;
                        }
                        readIn.BaseStream.Position = offset;
                        headerFlag = readIn.ReadByte();
                        // A flag of 1 marks a record table to skip. That is 3 bytes, then an int
                        // count, then 12 bytes per record, so a count of 4 skips 48 bytes.
                        if (headerFlag == 1)
                        {
                            readIn.BaseStream.Position += 3;
                            recordCount = readIn.ReadInt32();
                            readIn.BaseStream.Position += recordCount * 12;
                        }
                        // ReadBytes returns fewer than len bytes near the end of the stream. If
                        // the read fails, nothing is written.
                        rawData = readIn.ReadBytes(len);
                    }
                    catch (Exception e)
                    {
                        MessageBox.Show("Error reading file!" + "\n\n" + e.Message + "\n\n" + e.StackTrace, "Read Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        rawData = null;
                    }
                    // The reader is closed whether or not the read succeeded, before anything is
                    // written.
                    readIn.Close();
                    fileIn.Close();
                    if (rawData == null) return;
                    // FileMode.Create replaces a file that already exists at the chosen path.
                    FileStream fileOut = new FileStream(sfdSaveFile.FileName, FileMode.Create, FileAccess.Write, FileShare.None);
                    BinaryWriter writeOut = new BinaryWriter(fileOut);
                    try
                    {
                        writeOut.Write(rawData);
                    }
                    catch (Exception e)
                    {
                        MessageBox.Show("Error exporting file!" + "\n\n" + e.Message + "\n\n" + e.StackTrace, "Export Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                    writeOut.Flush();
                    writeOut.Close();
                    fileOut.Close();
                }
            }
        }

        /// <summary>
        /// Saves images either from every child of the selected node into a folder (exportAll) or
        /// from the one selected entry through a save dialog. With exportAs set, images are
        /// converted by FreeImage to fileExt. Otherwise the files are copied as they are.
        /// </summary>
        private void arxExportImages(string fileExt)
        {
            int pgCount = 0;
            int refreshBar;
            string gameExt = "";
            TreeNode rNode;
            // gameExt picks the archive-specific DDS converter used below.
            TreeNode sNode = tvwMain.SelectedNode;
            gameExt = common.returnExtension(sNode);
            rNode = common.returnRoot(sNode);
            if (exportAll)
            {
                string savePath = "";
                string[] nameParts = { "\\", "/", "." };
                string[] elemTag = { "," };
                // If the folder dialog is cancelled, nothing is exported.
                if (fbdBrowseFolders.ShowDialog() == DialogResult.OK)
                {
                    savePath = fbdBrowseFolders.SelectedPath;
                }
                else return;
                // The wait form runs its own message loop on a separate STA thread so it keeps
                // painting while this thread does the export. This thread waits until the form
                // exists before it is updated and later closed through Invoke.
                Thread t = new Thread(() =>
                {
                    waitForm = new arxWaiting();
                    Application.Run(waitForm);
                });
                t.SetApartmentState(ApartmentState.STA);
                t.Start();
                while (waitForm == null) Thread.Sleep(10);
                // These static calls update the wait form that the thread above created.
                arxWaiting.updateMessageLabel("Saving images ...");
                refreshBar = 0;
                // Each child node is handled on its own, and errors are reported per node so the
                // loop can go on.
                foreach (TreeNode imgNode in sNode.Nodes)
                {
                    string saveName = "";
                    string exportFile = "";
                    string extFile = "";
                    string[] tagSplit = imgNode.Tag.ToString().Split(elemTag, StringSplitOptions.None);
                    // The second tag field is a path to a ready image file. If it does not exist, a
                    // DDS is built by the converter that matches the archive extension. Formats
                    // with no converter, non-image tags, and a viewed entry whose file was not made
                    // leave exportFile empty: such an entry is passed over.
                    if (!File.Exists(tagSplit[1]))
                    {
                        // A tag field that is not an existing file is taken as a type name. Only
                        // the texture types here have a converter.
                        extFile =  tagSplit[1].ToLower();
                        switch (extFile)
                        {
                            case "245f5ca5":
                            case "a2b7e917":
                            case "53cec390":
                            case "dds":
                                // Each archive extension has its own converter, which builds a DDS
                                // file for the node and returns its path.
                                switch (gameExt)
                                {
                                    case "ac1":
                                        exportFile = ArchiveExtractor.createDDS(imgNode);
                                        break;
                                    case "ac2":
                                        exportFile = ResourceLoader.createDDS(imgNode);
                                        break;
                                    case "ac3":
                                        exportFile = ArchiveAssetImporter.createDDS(imgNode);
                                        break;
                                    case "ac4":
                                        exportFile = AssetReader.createDDS(imgNode);
                                        break;
                                    case "acb":
                                        exportFile = ResourceExtractor.createDDS(imgNode);
                                        break;
                                    case "acl":
                                        exportFile = AssetExtractor.createDDS(imgNode);
                                        break;
                                    case "acr":
                                        exportFile = AssetReader2.createDDS(imgNode);
                                        break;
                                    case "acs":
                                        exportFile = ArchiveExtractor2.createDDS(imgNode);
                                        break;
                                    case "act":
                                        exportFile = AssetExtractor2.createDDS(imgNode);
                                        break;
                                    case "acu":
                                        exportFile = ArchiveExtractor3.createDDS(imgNode);
                                        break;
                                    case "fh":
                                        exportFile = DatafileReader.createDDS(imgNode);
                                        break;
                                    case "grw":
                                        exportFile = ArchiveAssetReader.createDDS(imgNode);
                                        break;
                                    case "pop":
                                        exportFile = ArchiveLoader.createDDS(imgNode);
                                        break;
                                    // rss and stp have no converter, so their entries are passed
                                    // over.
                                    case "rss":
                                        break;
                                    case "stp":
                                        break;
                                    case "tfs":
                                        exportFile = ArchiveExtractor4.createDDS(imgNode);
                                        break;
                                }
                                break;
                        }
                    }
                    else
                    {
                        // An existing file is exported as it is, with no conversion.
                        exportFile = tagSplit[1];
                    }
                    try
                    {
                        // A failed load leaves showImg holding the previous image, so an image
                        // file that cannot be loaded is reported and passed over when it is
                        // converted. An entry that got no image file is passed over below.
                        showImg = FreeImageAPI.FreeImageBitmap.FromFile(exportFile);
                    }
                    catch (Exception e)
                    {
                        if (exportAs && exportFile != "")
                        {
                            MessageBox.Show("Error loading file." + "\n" + e.Message, "Load File Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                            continue;
                        }
                    }
                    // Splitting on separators and dots leaves the base name second from last. For
                    // example, "C:\tmp\a\tex01.dds" with fileExt "png" saves "tex01.png" in the
                    // chosen folder.
                    nameParts = exportFile.Split(new string[] { "\\", "/", "." }, StringSplitOptions.None);
                    // An empty exportFile splits into one part and is skipped here.
                    if (nameParts.Length < 2) continue;
                    saveName = savePath + "\\" + nameParts[nameParts.Length - 2] + "." + fileExt;
                    try
                    {
                        // An fileExt with no case below saves nothing for this entry.
                        if (exportAs)
                        {
                            switch (fileExt.ToLower())
                            {
                                case "bmp":
                                    showImg.Save(saveName, FreeImageAPI.FREE_IMAGE_FORMAT.FIF_BMP);
                                    break;
                                case "gif":
                                    showImg.Save(saveName, FreeImageAPI.FREE_IMAGE_FORMAT.FIF_GIF);
                                    break;
                                case "jpg":
                                    showImg.Save(saveName, FreeImageAPI.FREE_IMAGE_FORMAT.FIF_JPEG);
                                    break;
                                case "png":
                                    showImg.Save(saveName, FreeImageAPI.FREE_IMAGE_FORMAT.FIF_PNG);
                                    break;
                                case "tga":
                                    showImg.Save(saveName, FreeImageAPI.FREE_IMAGE_FORMAT.FIF_TARGA);
                                    break;
                                case "tif":
                                    showImg.Save(saveName, FreeImageAPI.FREE_IMAGE_FORMAT.FIF_TIFF);
                                    break;
                            }
                        }
                        else
                        {
                            // File.Copy does not overwrite, so a name that already exists in the
                            // folder is reported as a save error.
                            File.Copy(exportFile, saveName);
                        }
                    }
                    catch (Exception e)
                    {
                        MessageBox.Show("Error saving file." + "\n" + e.Message, "Save File Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                    // The progress is sent every pgRefresh images, scaled to 0–360. With 10 images
                    // and pgRefresh 2, it sends 72, 144, 216 and 288, and skips the last image
                    // because pgCount then equals the count.
                    if (pgMeter)
                    {
                        pgCount++;
                        refreshBar++;
                        if (refreshBar == pgRefresh && pgCount != sNode.Nodes.Count)
                        {
                            int updValue = (int)(((double)pgCount / (double)sNode.Nodes.Count) * 360);
                            if (waitForm != null)
                            {
                                arxWaiting.updateProgress(updValue);
                            }
                            refreshBar = 0;
                        }
                    }
                }
                // A reader that found a datafile not compressed has closed the wait form already
                if (waitForm != null)
                {
                    // Close must run on the wait form's own thread, so it goes through Invoke.
                    // waitForm is set back to null because the next export waits for it to become
                    // non-null.
                    waitForm.Invoke(new Action(waitForm.Close));
                    waitForm.Dispose();
                    waitForm = null;
                }
            }
            else
            {
                string saveType = "";
                string[] nodeSplit = { "." };
                // The save name is the node text up to its first dot.
                string[] nameSplit = tvwMain.SelectedNode.Text.Split(nodeSplit, StringSplitOptions.None);
                // An extension with no case here leaves the filter empty.
                switch (fileExt.ToLower())
                {
                    case "bmp":
                        saveType = "(.BMP) Windows Bitmap|*.bmp";
                        break;
                    case "245f5ca5":
                    case "a2b7e917":
                    case "dds":
                        saveType = "(.DDS) Direct Draw Surface|*.dds";
                        break;
                    case "gif":
                        saveType = "(.GIF) Compuserve GIF|*.gif";
                        break;
                    case "ico":
                        saveType = "(.ICO) Windows Icon|*.ico";
                        break;
                    case "jpg":
                        saveType = "(.JPG) JPEG File Interchange|*.jpg";
                        break;
                    case "png":
                        saveType = "(.PNG) Portable Network Graphics|*.png";
                        break;
                    case "53cec390":
                    case "tga":
                        saveType = "(.TGA) TARGA|*.tga";
                        break;
                    case "tif":
                        saveType = "(.TIF) Tagged Image File|*.tif";
                        break;
                }
                sfdSaveFile.FileName = nameSplit[0];
                sfdSaveFile.Filter = saveType;
                if (sfdSaveFile.ShowDialog() == DialogResult.OK)
                {
                    try
                    {
                        // With exportAs set, DDS is copied from imgFile and the other listed
                        // formats are saved from showImg. The 245f5ca5, a2b7e917 and 53cec390
                        // extensions have no case here, so nothing is written for them.
                        if (exportAs)
                        {
                            switch (fileExt.ToLower())
                            {
                                case "bmp":
                                    showImg.Save(sfdSaveFile.FileName, FreeImageAPI.FREE_IMAGE_FORMAT.FIF_BMP);
                                    break;
                                case "dds":
                                    File.Copy(imgFile, sfdSaveFile.FileName);
                                    break;
                                case "gif":
                                    showImg.Save(sfdSaveFile.FileName, FreeImageAPI.FREE_IMAGE_FORMAT.FIF_GIF);
                                    break;
                                case "jpg":
                                    showImg.Save(sfdSaveFile.FileName, FreeImageAPI.FREE_IMAGE_FORMAT.FIF_JPEG);
                                    break;
                                case "png":
                                    showImg.Save(sfdSaveFile.FileName, FreeImageAPI.FREE_IMAGE_FORMAT.FIF_PNG);
                                    break;
                                case "tga":
                                    showImg.Save(sfdSaveFile.FileName, FreeImageAPI.FREE_IMAGE_FORMAT.FIF_TARGA);
                                    break;
                                case "tif":
                                    showImg.Save(sfdSaveFile.FileName, FreeImageAPI.FREE_IMAGE_FORMAT.FIF_TIFF);
                                    break;
                            }
                        }
                        else
                        {
                            // The source is the extracted file in tempDir, in the folder named
                            // after the great-grandparent node. It is copied without overwrite, so
                            // an existing target ends in the error message.
                            File.Copy(tempDir + "\\" + sNode.Parent.Parent.Parent.Text + "\\" + nameSplit[0] + "." + fileExt.ToLower(), sfdSaveFile.FileName);
                        }
                    }
                    catch (Exception e)
                    {
                        MessageBox.Show("Error saving file." + "\n" + e.Message, "Save File Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                }
            }
        }

        /// <summary>
        /// Exports models either from every child of the selected node into a chosen folder
        /// (exportAll) or from the selected node to a chosen file. The arx and obj exporters are
        /// reached from here.
        /// </summary>
        private void arxExportModels(string fileExt)
        {
            int pgCount = 0;
            int refreshBar;
            string dirPath = "";
            string savePath = "";
            string[] lSplit = { "\\" };
            string[] fileSplit;
            TreeNode sNode = tvwMain.SelectedNode;
            if (exportAll)
            {
                dirPath = tempDir + sNode.Parent.Text + "." + sNode.Parent.Name;
                TreeNodeCollection nCollect = sNode.Nodes;
                // A cancelled folder dialog ends the export before the wait form starts.
                if (fbdBrowseFolders.ShowDialog() == DialogResult.OK)
                {
                    savePath = fbdBrowseFolders.SelectedPath;
                }
                else return;
                Thread t = new Thread(() =>
                {
                    waitForm = new arxWaiting();
                    Application.Run(waitForm);
                });
                t.SetApartmentState(ApartmentState.STA);
                t.Start();
                while (waitForm == null) Thread.Sleep(10);
                arxWaiting.updateMessageLabel("Saving models ...");
                refreshBar = 0;
                // Each node is read and then exported. The empty catch below drops any node that
                // fails, and the loop moves on to the next one.
                foreach (TreeNode node in nCollect)
                {
                    try
                    {
                        // arxReadModel must run before the exporter for each node, because
                        // arxExportARX writes from acModel and not from the node.
                        arxReadModel(node);
                        switch (fileExt.ToLower())
                        {
                            case "arx":
                                arxExportARX(node, savePath);
                                break;
                            case "obj":
                                arxExportOBJ(node, savePath);
                                break;
                        }
                    }
                    catch { }
                    // This uses the same pgRefresh step and 0–360 scale as arxExportImages,
                    // counted over every node, including any that failed.
                    if (pgMeter)
                    {
                        pgCount++;
                        refreshBar++;
                        if (refreshBar == pgRefresh && pgCount != nCollect.Count)
                        {
                            int updValue = (int)(((double)pgCount / (double)nCollect.Count) * 360);
                            if (waitForm != null)
                            {
                                arxWaiting.updateProgress(updValue);
                            }
                            refreshBar = 0;
                        }
                    }
                }
                // This closes the wait form on its own thread, then clears it for the next export.
                if (waitForm != null)
                {
                    waitForm.Invoke(new Action(waitForm.Close));
                    waitForm.Dispose();
                    waitForm = null;
                }
            }
            else
            {
                // A single export does not call arxReadModel, so it writes whatever acModel holds
                // at the time.
                sfdSaveFile.FileName = sNode.Text;
                switch (fileExt.ToLower())
                {
                    case "arx":
                        sfdSaveFile.Filter = "(.ARX) Archive X Model File|*.arx";
                        sfdSaveFile.Title = "Save As Archive X Model File";
                        break;
                    case "obj":
                        sfdSaveFile.Filter = "(.OBJ) Wavefront Object File|*.obj";
                        sfdSaveFile.Title = "Save As Wavefront Object File";
                        break;
                    case "x":
                        sfdSaveFile.Filter = "(.X) DirectX Model File|*.x";
                        sfdSaveFile.Title = "Save As DirectX Model File";
                        break;
                }
                // A cancelled save dialog writes nothing.
                if (sfdSaveFile.ShowDialog() == DialogResult.OK)
                {
                    fileSplit = sfdSaveFile.FileName.Split(lSplit, StringSplitOptions.None);
                    for (int i = 0; i < fileSplit.Length - 1; i++)
                    {
                        savePath = savePath + fileSplit[i];
                        if (i < fileSplit.Length - 2)
                        {
                            savePath = savePath + "\\";
                        }
                    }
                    // The full chosen file name is passed on, and arxExportARX takes its folder
                    // from it for the textures.
                    switch (fileExt.ToLower())
                    {
                        case "arx":
                            arxExportARX(sNode, sfdSaveFile.FileName);
                            break;
                        case "obj":
                            arxExportOBJ(sNode, sfdSaveFile.FileName);
                            break;
                    }
                }
            }
        }
    }
}
