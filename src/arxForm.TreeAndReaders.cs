using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Windows.Forms;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
using Microsoft.Win32;
using FreeImageAPI;

namespace ARchive_neXt
{
    public partial class arxForm : Form
    {
        /// <summary>
        /// Writes the OBJ for the model currently held in acModel, then an MTL beside it when the
        /// first mesh names a material. Both files take their names from the tree node text.
        /// </summary>
        private void arxExportOBJ(TreeNode tNode, string savePath)
        {
            float vertexScale;
            int baseStart = 0,
                mtlAdd = 0,
                numTris,
                posStart = 0,
                total;
            string mdlExt = "";                      // Model file extension/type - Used to locate the diffuse map
            string ddsPath = "";                     // Candidate path of the extracted dx9 DDS image
            string copyPath = "";                    // Destination path of the texture copied beside the model
            string matPath = "";                     // Holds the material directory path
            string texSource = "";                   // Source path of the texture to copy
            string tName = "";                       // Holds the current texture name - Used to locate the diffuse maps
            string[] texPaths;
            string[] fileSplit;                      // Array to split the path's by "\"
            string[] tagSplit = { "," };
            string[] elemTag = tNode.Tag.ToString().Split(tagSplit, StringSplitOptions.None);   // Table of stings created by spliting the node's tag
            TreeNode rootNode;

            mdlExt = common.returnExtension(tNode);
            rootNode = common.returnRoot(tNode);

            
            // When exporting everything, savePath arrives as a folder, so the file name is built
            // from the node text.
            if (exportAll) { savePath = savePath + @"\" + tNode.Text + ".obj"; }
            fileSplit = savePath.Split('\\', '/');

            // iterate to get to the last folder to set export directory for MTL
            for (int i = 0; i < fileSplit.Length - 1; i++)
            {
                // Keeps the trailing backslash, so "C:\out\m.obj" gives "C:\out\". The MTL file
                // and the copied textures are written here.
                matPath = matPath + fileSplit[i] + @"\";
            }

            // Set the vertex scale to scale the model
            if (acModel.typeSwitch == 3)
            {
                // Positions are divided by this value. A grw X of 16384 becomes 1.000000; other
                // type 3 models are divided by 0.00305, which enlarges them about 328 times; all
                // other types shrink by 100.
                if (mdlExt == "grw") { vertexScale = 16384; } 
                else { vertexScale = 0.00305f; }
            } 
            else                        { vertexScale = 100; }

            // Write the OBJ file
            FileStream fs = new FileStream(savePath, FileMode.Create, FileAccess.Write, FileShare.None);
            StreamWriter sw = new StreamWriter(fs);
            try
            {
                // Write the OBJ file header information
                sw.WriteLine(@"#Wavefront Object File");
                sw.WriteLine(@"#Exported by ARchive_neXt v" + Application.ProductVersion + @" on " + System.DateTime.Now);
                // Export material first to check if there is one in the model header before writing object header
                try
                {
                    // An empty or null materialId array throws here. The catch leaves mtlAdd at 0,
                    // so no mtllib line and no MTL file are written.
                    if (acModel.materialId[0] != "NULL") 
                    { 
                        // This name must match the file written later at matPath + tNode.Text +
                        // ".mtl".
                        sw.WriteLine(@"mtllib " + tNode.Text + ".mtl");
                        mtlAdd = 1;
                    }
                    else
                    {
                        mtlAdd = 0;
                    }
                }
                catch { }
                sw.WriteLine();
                // Write the vertex data
                for (int i = 0; i < acModel.vertData.Length ; i++)
                {
                    sw.WriteLine("v " + (acModel.vertData[i].vertex.X / vertexScale).ToString("F6") + " " +
                                        (acModel.vertData[i].vertex.Y / vertexScale).ToString("F6") + " " +
                                        (acModel.vertData[i].vertex.Z / vertexScale).ToString("F6"));
                }
                sw.WriteLine(@"# " + acModel.vertData.Length + @" vertices");
                sw.WriteLine();

                // Write the texture data / vertex UV's which are normalized by a per-game divisor
                switch (mdlExt)
                {
                    // Divisor for the UVs. With grw, a tVert of 16384 becomes 0.5. V is divided by
                    // the negative value, which flips it vertically. pop and tfs use 1, so their
                    // coordinates pass through unchanged.
                    case "grw": baseStart = 32768; break;
                    case "pop":
                    case "tfs": baseStart = 1; break;       // Prince of Persia & POP:TFS
                    default: baseStart = 2048; break;
                }
                // One vt is written per vertex in the same order, so a face can use the same index
                // for v and vt.
                for (int i = 0; i < acModel.vertData.Length; i++)
                {
                    sw.WriteLine("vt " + (acModel.vertData[i].tVert.X / baseStart).ToString("F6") + " " +
                                            (acModel.vertData[i].tVert.Y / -baseStart).ToString("F6"));
                }
                sw.WriteLine(@"# " + acModel.vertData.Length + @" texture coordinates");
                sw.WriteLine();

                // used to keep track of the face blocks
                total = 0;
                // order of writing: 
                //  + vert-
                //  + face mesh-    To write group tag "g"
                //  + material?-    To identify material being used, if any
                //  - use all existing vert
                //  - faces will use (X,X,X) where X is indices found within
                for (int i = 0; i < acModel.meshData.Length; i++)
                {
                    // Both values are reset for each mesh. Only total carries over between meshes.
                    numTris = 0;
                    posStart = 0;
                    // confirm the number of faces to write
                    numTris = (int)acModel.meshData[i].meshTable.W;
                    // divide the starting position of faces by 3
                    posStart = (int)acModel.meshData[i].meshTable.Z / 3;
                        
                    if (acModel.typeSwitch == 0)
                    {
                        // For acu and acs models whose face count disagrees with faces used, mesh
                        // starts come from the running sum of face blocks of 64 triangles each.
                        // With blocks [2,3], mesh 1 starts at face 128. Mesh 0 keeps the start
                        // from its table.
                        if (acModel.faceCount != acModel.facesUsed && (mdlExt == "acu" | mdlExt == "acs"))
                        {
                            if (i > 0)
                            {
                                posStart = total * 64;
                                total = total + acModel.meshFaceBlocks[i];
                            }
                            else
                            {
                                total = acModel.meshFaceBlocks[i];
                            }
                        }
                    }

                    // the "g" line
                    sw.WriteLine(@"g " + tNode.Text + "_" + i);

                    // Check to see if there is a materials table in the model header and if so write material name line
                    try
                    {
                        // A materialId shorter than meshData throws here. The catch lets the group
                        // be written without a usemtl line.
                        texPaths = arxFindMaterial(acModel.materialId[i]);
                        if (texPaths[0] != "NULL")
                        {
                            TreeNode[] matNode = rootNode.Nodes.Find(acModel.materialId[i], true);
                            // usemtl is written only when the material node exists, which keeps it
                            // in step with the newmtl names written below.
                            if (matNode.Length != 0) sw.WriteLine(@"usemtl " + matNode[0].Text);
                        }
                    }
                    catch { }

                    // NOTE: vertex indices [ v vt ] start at 1 n+1
                    // f 3011/3011   2/2   3/3 <-- faces mapped as V/VT

                    // smoothing
                    sw.WriteLine(@"s 0");

                    // Models of type 3 other than grw use no vertex offset
                    if (acModel.typeSwitch == 3 && mdlExt != "grw") { baseStart = 0; }
                    else { baseStart = (int)acModel.meshData[i].meshTable.X; }

                    // write the faces
                    for (int j = posStart; j < numTris + posStart && j < acModel.faceData.Length; j++)
                    {
                        // OBJ indices start at 1, hence the +1. baseStart now holds the mesh
                        // vertex offset, not the UV divisor, so it must be set after the UV loop.
                        // Y, X, Z order reverses the stored winding.
                        sw.WriteLine("f " + (acModel.faceData[j].faceIndex.Y + 1 + baseStart) + "/" + (acModel.faceData[j].faceIndex.Y + 1 + baseStart) + " " +
                                            (acModel.faceData[j].faceIndex.X + 1 + baseStart) + "/" + (acModel.faceData[j].faceIndex.X + 1 + baseStart) + " " +
                                            (acModel.faceData[j].faceIndex.Z + 1 + baseStart) + "/" + (acModel.faceData[j].faceIndex.Z + 1 + baseStart));
                    }
                    // The triangle count comes from the table, not from the faces actually
                    // written.
                    sw.WriteLine(@"# " + numTris + @" triangles");
                    sw.WriteLine();
                }
                sw.Flush(); sw.Close();
            }
            finally
            {
                fs.Close();
            }
            // Write the MTL file
            if (mtlAdd == 1)
            {
                // Reopens the writer variables for the material library that the mtllib line
                // points to.
                fs = new FileStream(matPath + tNode.Text + ".mtl", FileMode.Create, FileAccess.Write, FileShare.None);
                sw = new StreamWriter(fs);
                try
                {
                    sw.WriteLine(@"# Material Library");
                    sw.WriteLine(@"# Exported by ARchive_neXt v" + Application.ProductVersion + @" on " + System.DateTime.Now);
                    sw.WriteLine();
                    for (int i = 0; i < acModel.meshData.Length; i++)
                    {
                        // As in the face pass, a mesh whose material cannot be looked up (such as a
                        // mesh past the end of materialId) is written without one.
                        try
                        {
                            texPaths = arxFindMaterial(acModel.materialId[i]);
                        }
                        catch { continue; }
                        if (texPaths[0] != "NULL")
                        {
                            TreeNode[] matNode = rootNode.Nodes.Find(acModel.materialId[i], true);
                            // If the node is not found, the Ka, Kd and Ks lines still follow
                            // without a newmtl header.
                            if (matNode.Length != 0) sw.WriteLine(@"newmtl " + matNode[0].Text);
                            sw.WriteLine(@"Ka 1.000 1.000 1.000");
                            sw.WriteLine(@"Kd 1.000 1.000 1.000");
                            sw.WriteLine(@"Ks 0.000 0.000 0.000");
                            sw.WriteLine(@"Ns 0.000");

                            // Add additional Texture Maps / 0 Diffuse - 1 Bump - 2 Specular - 
                            int slotIndex = 0;
                            foreach (string texPath in texPaths)
                            {
                                // Skipped slots still advance slotIndex below, so slot 0 stays
                                // diffuse, 1 bump and 2 specular.
                                // "" is a texture whose DDS could not be built
                                if (texPath != "NULL" && texPath != "00000000" && texPath != "")
                                {
                                    switch (slotIndex)
                                    {
                                        case 0: sw.Write(@"map_Kd "); break;
                                        case 1: sw.Write(@"bump -bm 0.300 "); break;
                                        case 2: sw.Write(@"map_Ks "); break;
                                    }

                                    // For ArchiveX when extracting texture maps of Creed games, there is a dds_tga folder that contains TGA images.
                                    // When ArchiveX is tasked to extract to DDS, 3 folders are created BLP-All-Levels + dds_tga and dx9_LVL1
                                    // texPath is the path of the DDS the reader built; prefer the dx9 DDS beside it when it exists.
                                    tName = Path.GetFileNameWithoutExtension(texPath.Replace('\\', '/'));
                                    ddsPath = texPath.Substring(0, texPath.LastIndexOfAny(new char[] { '\\', '/' }) + 1) + "dx9_" + tName + ".dds";
                                    if (File.Exists(ddsPath)) { texSource = ddsPath; }
                                    else { texSource = texPath; }
                                    copyPath = matPath + tName + ".dds";
                                    // The MTL always names the copy beside the model, even
                                    // when neither source exists.
                                    sw.WriteLine(tName + ".dds");

                                    // Check to see if the DDS exists and copy it to the model folder to make it easy to load material into model
                                    if (File.Exists(texSource) && !File.Exists(copyPath))
                                    {
                                        File.Copy(texSource, copyPath);
                                    }
                                }
                                slotIndex++;
                            }
                            sw.WriteLine();
                        }
                    }
                    sw.Flush(); sw.Close();
                }
                finally
                {
                    fs.Close();
                }
            }
        }

        /// <summary>
        /// Exports skeletons either for every child of the selected group node or for the selected
        /// node only. "arxs" is the only format handled.
        /// </summary>
        private void arxExportSkeletons(String fileExt)
        {
            int pgCount = 0,
                refreshBar = 0;
            string savePath = "",
                   exportPath = "";
            string[] fileSplit;
            TreeNode arxNode = tvwMain.SelectedNode;

            // If export all then create an array of TreeNode's
            if (exportAll)
            {
                exportPath = tempDir + arxNode.Parent.Text + "." + arxNode.Parent.Name;
                TreeNodeCollection arxNodes = arxNode.Nodes;
                
                // Launch a folder dialog to get the directory to save the files to
                if (fbdBrowseFolders.ShowDialog() == DialogResult.OK)
                {
                    savePath = fbdBrowseFolders.SelectedPath;
                }
                // If the dialog is cancelled, nothing is exported.
                else return;
                
                //
                // Start waiting form, we need to spin this off to an anonymous thread to keep it responsive
                //
                Thread waitThread = new Thread(() =>
                {
                    // The wait form runs its own message loop on a separate STA thread so it keeps
                    // repainting while this thread exports.
                    waitForm = new arxWaiting();
                    Application.Run(waitForm);
                });
                waitThread.SetApartmentState(ApartmentState.STA);
                waitThread.Start();

                // We'll wait while the thread gets warmed up.
                while (waitForm == null) Thread.Sleep(10);
                
                // The wait above lets the form exist before messages are sent to it.
                arxWaiting.updateMessageLabel("Saving skeletons ...");
                //
                // ~Start waiting form
                //

                // Loop through the nodes and export the skeletons
                refreshBar = 0;
                foreach (TreeNode node in arxNodes)
                {
                    // Loads the skeleton into shared state, which the export call that follows
                    // reads.
                    arxReadSkeleton(node);
                    switch (fileExt.ToLower())
                    {
                        case "arxs":
                            arxExportARXS(node, savePath);
                            break;
                    }

                    if (pgMeter)
                    {
                        pgCount++;
                        refreshBar++;
                        if (refreshBar == pgRefresh && pgCount != arxNodes.Count)
                        {
                            // Progress runs on a 0 to 360 scale, so 50 of 200 nodes gives 90. It
                            // updates only every pgRefresh files and is skipped on the last one.
                            int progResult = (int)(((double)pgCount / arxNodes.Count) * 360);
                            if (waitForm != null) arxWaiting.updateProgress(progResult);
                            refreshBar = 0;
                        }
                    }
                }

                // Close the thread
                if (waitForm != null)
                {
                    waitForm.Invoke(new System.Action(waitForm.Close));
                    // The form belongs to the wait thread, so Close was marshalled there with Invoke
                    // before it is released here.
                    waitForm.Dispose();
                    waitForm = null;
                }
            }

            // Export only data file as selected
            else
            {
                sfdSaveFile.FileName = arxNode.Text;
                switch (fileExt)
                {
                    case "arxs":
                        sfdSaveFile.Filter = "(.ARXS) Archive X Skeleton File|*.arxs";
                        sfdSaveFile.Title = "Save As Archive X Skeleton File";
                        break;
                }

                // Launch a file save dialog to set the name and location of the file to be saved
                if (sfdSaveFile.ShowDialog() == DialogResult.OK)
                {
                    // savePath becomes the folder without a trailing backslash, but the export
                    // itself is given the full file name.
                    fileSplit = sfdSaveFile.FileName.Split('\\');
                    for (int i = 0; i < fileSplit.Length - 1; i++)
                    {
                        savePath += fileSplit[i];
                        if (i < fileSplit.Length - 2) { savePath += @"\"; }
                    }

                    switch (fileExt.ToLower())
                    {
                        case "arxs":
                            arxExportARXS(arxNode, sfdSaveFile.FileName);
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// The five arrays are parallel and indexed by gameIndex, so an entry added to one must be
        /// added at the same position in all of them. Two names can map to one node and code,
        /// covering different registry layouts of the same game.
        /// </summary>
        private void arxFindGames()
        {
            short gameIndex = 0;
            // Open registry sub-tree at HKEY_LOCAL_MACHINE\SOFTWARE\Ubisoft
            RegistryKey publisherKey = Registry.LocalMachine.OpenSubKey("SOFTWARE").OpenSubKey("Ubisoft");
            string installPath = "";
            string[] gameCodes = new string[] { "ac1", "ac1", "ac2", "acb", "acr", "ac3", "acl", "ac4", "acu", "act", "pop", "pop", "tfs" }; // this is the default values
            string[] regGameNames = new string[] { "Assassin's Creed", "Assassins Creed Directors Cut", "Assassin's Creed II", "Assassin's Creed Brotherhood", "Assassin's Creed Revelations", "Assassin's Creed 3", "Assassin's Creed Liberation HD", "Assassin's Creed IV Black Flag", "Assassin's Creed Unity", "Assassin's Creed Rogue", "Prince of Persia", "Prince Of Persia", "Prince of Persia - The Forgotten Sands" };
            string[] nodeNames = new string[] { "Assassin's Creed", "Assassin's Creed", "Assassin's Creed II", "AC: Brotherhood", "AC: Revelations", "Assassin's Creed III", "AC III: Liberation", "AC IV: Black Flag", "Assassin's Creed Unity", "Assassin's Creed Rogue", "Prince of Persia (2008)", "Prince of Persia (2008)", "POP: The Forgotten Sands" };
            string[] installValues = new string[] { "InstallDir", "InstallPath", "InstallDir", "InstallDir", "InstallDir", "InstallDir", "installdir", "installdir", "installdir", "InstallDir", "InstallDir", "InstallPath", "InstallDir" };
            string[] forgeFilters = new string[] { "*.forge", "*.forge", "*.forge", "*.forge", "*.forge", "*.forge", "*.forge", "*.forge", "*.forge", "*.forge", "*.forge", "*.forge", "*.forge" };
            
            lstGames = new List<string>();

            // Search the registry
            foreach (string regGameName in regGameNames)
            {
                try
                {
                    // A missing game key or value throws. The catch clears installPath so the game is
                    // skipped.
                    installPath = publisherKey.OpenSubKey(regGameName).GetValue(installValues[gameIndex]).ToString();
                }
                catch
                {
                    installPath = "";
                }
                
                if (installPath != "")
                {
                    tsslProgressMessage.Text = "Searching for Games... Found " + nodeNames[gameIndex];
                    arxAddGame(installPath, nodeNames[gameIndex], forgeFilters[gameIndex], gameCodes[gameIndex]);
                    // Same "enabled,path,code" format that arxLoadPrefs stores in lstGames.
                    lstGames.Add("True," + installPath + "," + gameCodes[gameIndex]);
                }
                gameIndex++;
            }
        }

        /// <summary>
        /// Adds a game's root node. Its Tag "filter,code" gives the forge filter and the game code
        /// that common.returnExtension reads.
        /// </summary>
        private void arxAddGame(string gamePath, string gameName, string gameFilter, string gameCode)
        {
            TreeNode gameNode = tvwMain.Nodes.Add(gamePath, gameName);
            gameNode.Tag = gameFilter + "," + gameCode;
        }

        /// <summary>
        /// Fills each game node that is still empty from its folder: sub-folders, forge files
        /// (with a placeholder so they can expand) and the loose files a viewer opens by path.
        /// </summary>
        private void arxPopTree()
        {
            tvwMain.BeginUpdate();
            foreach (TreeNode gameNode in tvwMain.Nodes)
            {
                if (gameNode.Nodes.Count == 0 && Directory.Exists(gameNode.Name))
                    arxPopFolder(gameNode, gameNode.Name, gameNode.Tag.ToString().Split(',')[0]);
            }
            tvwMain.EndUpdate();
        }

        private void arxPopFolder(TreeNode tNode, string folderPath, string forgeFilter)
        {
            string[] looseExts = { "bik", "bk2", "pdf", "txt", "ini", "rtf", "xml", "bmp", "dds", "ico", "jpg", "png", "tga" };
            string fileExt;

            foreach (string subFolder in Directory.GetDirectories(folderPath).OrderBy(f => f))
            {
                TreeNode folderNode = new TreeNode(Path.GetFileName(subFolder));
                folderNode.Name = subFolder;
                folderNode.Tag = "dir";
                arxPopFolder(folderNode, subFolder, forgeFilter);
                if (folderNode.Nodes.Count != 0) tNode.Nodes.Add(folderNode);
            }
            foreach (string forgeFile in Directory.GetFiles(folderPath, forgeFilter).OrderBy(f => f))
            {
                TreeNode forgeNode = tNode.Nodes.Add(forgeFile, Path.GetFileName(forgeFile));
                forgeNode.Tag = "forge";
                forgeNode.Nodes.Add("", "...").Tag = 0;
            }
            foreach (string looseFile in Directory.GetFiles(folderPath).OrderBy(f => f))
            {
                fileExt = Path.GetExtension(looseFile).TrimStart('.').ToLower();
                if (looseExts.Contains(fileExt))
                    tNode.Nodes.Add(looseFile, Path.GetFileName(looseFile)).Tag = fileExt;
            }
        }

        /// <summary>
        /// The reader class of a game code; rss and stp have none.
        /// </summary>
        internal static Type arxReader(string gameCode)
        {
            switch (gameCode)
            {
                case "ac1": return typeof(ArchiveExtractor);
                case "ac2": return typeof(ResourceLoader);
                case "ac3": return typeof(ArchiveAssetImporter);
                case "ac4": return typeof(AssetReader);
                case "acb": return typeof(ResourceExtractor);
                case "acl": return typeof(AssetExtractor);
                case "acr": return typeof(AssetReader2);
                case "acs": return typeof(ArchiveExtractor2);
                case "act": return typeof(AssetExtractor2);
                case "acu": return typeof(ArchiveExtractor3);
                case "fh": return typeof(DatafileReader);
                case "grw": return typeof(ArchiveAssetReader);
                case "pop": return typeof(ArchiveLoader);
                case "tfs": return typeof(ArchiveExtractor4);
                default: return null;
            }
        }

        /// <summary>
        /// Runs a method of the node's game reader, e.g. readModel(tNode) or readForge(path, tNode).
        /// Returns false when the game's reader has no such method.
        /// </summary>
        internal static bool arxRunReader(TreeNode tNode, string readerMethod, params object[] readerArgs)
        {
            Type reader = arxReader(common.returnExtension(tNode));
            MethodInfo method = reader == null ? null : reader.GetMethod(readerMethod, BindingFlags.Static | BindingFlags.NonPublic, null,
                readerArgs.Select(a => a.GetType()).ToArray(), null);
            if (method == null) return false;
            try
            {
                method.Invoke(null, readerArgs);
            }
            catch (TargetInvocationException e)
            {
                ExceptionDispatchInfo.Capture(e.InnerException).Throw();
            }
            return true;
        }

        /// <summary>
        /// Reads a forge node into datafile nodes, or expands a datafile node into its entries.
        /// </summary>
        private void arxBeforeExpand(TreeNode tNode)
        {
            string gameCode = common.returnExtension(tNode);
            string[] nodeTag = tNode.Tag.ToString().Split(',');
            bool isForge = nodeTag[0] == "forge";

            if (!isForge && nodeTag.Length != 3) return;
            if (arxReader(gameCode) == null)
            {
                MessageBox.Show("Not yet implemented!", "Not Yet Implemented", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                return;
            }

            Thread th = new Thread(() =>
            {
                waitForm = new arxWaiting();
                Application.Run(waitForm);
            });
            th.SetApartmentState(ApartmentState.STA);
            th.Start();
            while (waitForm == null) Thread.Sleep(10);

            tvwMain.BeginUpdate();
            if (isForge)
            {
                fileStructs = null;
                arxRunReader(tNode, "readForge", tNode.Name, tNode);
                if (fileStructs != null)
                {
                    tNode.Nodes.Clear();
                    foreach (acFileStruct fileStruct in fileStructs)
                    {
                        if (string.IsNullOrEmpty(fileStruct.fileName)) continue;
                        TreeNode dataNode = tNode.Nodes.Add("", fileStruct.fileName);
                        dataNode.Tag = fileStruct.fileDataPointer + "," + fileStruct.fileDataID + "," + fileStruct.fileDataSize;
                        dataNode.ImageIndex = fileStruct.forgeID;
                        dataNode.Nodes.Add("", "...").Tag = 0;
                    }
                    tNode.Tag = 0;
                }
            }
            else
            {
                string dataPath = tempDir + "\\" + tNode.Parent.Text + "\\" + common.returnFilename(tNode.Text) + "." + gameCode;
                // expandDatafile appends to its output, so a copy left by an earlier run goes first
                if (File.Exists(dataPath)) File.Delete(dataPath);
                arxRunReader(tNode, "expandDatafile", tNode.Parent.Name, tNode);
                if (tNode.Tag.ToString() == "0")
                {
                    dataStructs = new acDataStruct[0];
                    arxRunReader(tNode, "readDatafile", dataPath, tNode);
                    arxPopData(tNode);
                }
            }
            tvwMain.EndUpdate();

            if (waitForm != null)
            {
                waitForm.Invoke(new Action(waitForm.Close));
                waitForm.Dispose();
                waitForm = null;
            }
        }

        /// <summary>
        /// Reads a model entry into acModel. A viewed entry keeps its original Tag in ImageKey,
        /// which is the one the readers parse.
        /// </summary>
        private void arxReadModel(TreeNode tNode)
        {
            string viewedTag = tNode.Tag.ToString();

            if (viewedTag.Split(',').Length < 5 && tNode.ImageKey.Split(',').Length >= 5) tNode.Tag = tNode.ImageKey;
            acModel = new acModelStruct();
            if (!arxRunReader(tNode, "readModel", tNode))
                MessageBox.Show("Not yet implemented!", "Not Yet Implemented", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
            tNode.Tag = viewedTag;
            // A reader that reads no geometry (fh), or stops after a warning, leaves these null: the view and the exports then write none
            if (acModel.vertData == null) acModel.vertData = new acVertStruct[0];
            if (acModel.faceData == null) acModel.faceData = new acFaceStruct[0];
            if (acModel.meshData == null) acModel.meshData = new acMeshStruct[0];
        }

        private void arxReadMaterial(TreeNode tNode)
        {
            // The readers fill only the fields they find, so the previous material is cleared
            matStruct = new acMatStruct();
            if (!arxRunReader(tNode, "readMaterial", tNode))
                MessageBox.Show("Not yet implemented!", "Not Yet Implemented", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
        }

        private void arxReadSkeleton(TreeNode tNode)
        {
            // As for models, the previous skeleton is cleared: a game without a skeleton reader exports none
            skeletonStruct = new acSkeletonStruct[0];
            notYetImplemented = !arxRunReader(tNode, "readSkeleton", tNode);
            if (notYetImplemented)
                MessageBox.Show("Not yet implemented!", "Not Yet Implemented", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
        }

        /// <summary>
        /// Shows an image entry or a loose image file. A forge entry is first written out by its
        /// game's createDDS (createTGA for TGA entries where the reader has it), which rewrites the
        /// Tag to "parent,path".
        /// </summary>
        private void arxViewImage(TreeNode tNode, string imgType)
        {
            string imgPath = tNode.Name;
            string[] imgTag = tNode.Tag.ToString().Split(',');

            if (!File.Exists(imgPath))
            {
                // A Tag of two fields was rewritten by an earlier createDDS/createTGA: the file is built
                if (imgTag.Length != 2)
                {
                    if (!(imgType.ToLower() == "tga" && arxRunReader(tNode, "createTGA", tNode)))
                        arxRunReader(tNode, "createDDS", tNode);
                    imgTag = tNode.Tag.ToString().Split(',');
                }
                imgPath = imgTag[imgTag.Length - 1];
                // texconv writes a "dx9_" copy only of the formats it can convert
                if (!File.Exists(imgPath) && imgPath.Contains("\\dx9_"))
                    imgPath = imgPath.Replace("\\dx9_", "\\");
            }

            if (showImg != null) showImg.Dispose();
            try
            {
                showImg = FreeImageBitmap.FromFile(imgPath);
            }
            catch
            {
                imgPath = Application.StartupPath + "\\badimage.png";
                showImg = FreeImageBitmap.FromFile(imgPath);
            }
            // The file shown: a zoom loads it again
            imgFile = imgPath;

            Image shownImage = pbxImageViewer.Image;
            pbxImageViewer.Image = (Bitmap)showImg;
            if (shownImage != null) shownImage.Dispose();
            pbxImageViewer.BackColor = backColor;
            pbxImageViewer.Visible = true;
            pbxImageViewer.BringToFront();
            pbxImageViewer.Left = Math.Max(0, (spcMain.Panel2.Width - showImg.Width) / 2);
            pbxImageViewer.Top = Math.Max(0, (spcMain.Panel2.Height - showImg.Height) / 2);

            tsslImgHeight.Text = showImg.Height.ToString();
            tsslImgWidth.Text = "x " + showImg.Width;
            tsslImgHeight.Visible = true;
            tsslImgWidth.Visible = true;
            tsddZoom.Text = "Zoom 100%";
            tsddZoom.Visible = true;
            tsslProgressMessage.Text = "Viewing... " + tNode.Text;
        }

        /// <summary>
        /// Shows the material just read into matStruct in the text view, with the textures that
        /// arxFindMaterial resolves for it.
        /// </summary>
        private void arxViewMaterial(TreeNode tNode)
        {
            string[] texSlots = { "Diffuse", "Bump", "Specular" };
            string[] texFound = (string[])arxFindMaterial(tNode.Name).Clone();
            string materialText;

            tbcMain.Visible = true;
            tbcMain.Dock = DockStyle.Fill;
            tbcMain.TabPages[0].Text = tNode.Parent.Text + "/" + tNode.Text;

            materialText = "File ID: " + matStruct.fileID + "\n";
            materialText += "File Type: " + matStruct.resType + "\n";
            materialText += "Shader: " + matStruct.shaderRef + " - " + arxFindNode(matStruct.shaderRef ?? "NULL") + "\n";
            materialText += "Material Set A: " + matStruct.matSetRefA + "\n";
            materialText += "Material Set B: " + matStruct.matSetRefB + "\n";
            materialText += "References: " + string.Join(", ", new[] { matStruct.unkRefA, matStruct.unkRefB, matStruct.unkRefH }.Where(r => r != null)) + "\n";
            foreach (string[] refList in new[] { matStruct.unkRefC, matStruct.unkRefD, matStruct.unkRefE, matStruct.unkRefF, matStruct.unkRefG, matStruct.unkRefI })
                if (refList != null) materialText += "  " + string.Join(", ", refList) + "\n";
            foreach (int[] intList in new[] { matStruct.unkIntA, matStruct.unkIntB, matStruct.unkIntC, matStruct.unkIntD })
                if (intList != null) materialText += "Values: " + string.Join(", ", intList) + "\n";
            if (matStruct.instruction != null) materialText += "Instructions: " + string.Join(", ", matStruct.instruction) + "\n";
            if (matStruct.unkFloat != null) materialText += "Floats: " + string.Join(", ", matStruct.unkFloat.Select(f => f.ToString("0.000000"))) + "\n";
            foreach (Vector4[] vecList in new[] { matStruct.unkVector4_1, matStruct.unkVector4_2 })
                if (vecList != null)
                    foreach (Vector4 vec in vecList)
                        materialText += "\t" + vec.X.ToString("0.000000") + " " + vec.Y.ToString("0.000000") + " " + vec.Z.ToString("0.000000") + " " + vec.W.ToString("0.000000") + "\n";

            materialText += "\nTexture Set: " + arxTexSetName + "\n";
            materialText += "Material Info: " + arxMatInfoName + "\n";
            materialText += "Texture Map: " + arxTexMapName + "\n";
            for (int i = 0; i < texSlots.Length; i++)
                materialText += texSlots[i] + ": " + texFound[i] + "\n";
            rtbTextViewer.Text = materialText;
        }

        /// <summary>
        /// Releases the 3D view and, when the preferences ask for it, deletes the forge folders
        /// unpacked under the temp folder.
        /// </summary>
        private void arxClose()
        {
            if (viewModel)
            {
                viewModel = false;
                arxDevice.Dispose();
            }
            if (delTemp && Directory.Exists(tempDir))
            {
                foreach (string forgeDir in Directory.GetDirectories(tempDir, "*.forge"))
                    Directory.Delete(forgeDir, true);
            }
        }

        /// <summary>
        /// Returns three texture references, diffuse, bump and specular, with "NULL" meaning none.
        /// The source is chosen by the extension of the selected node's game. The result is the
        /// shared textureRefs field, so callers see later overwrites.
        /// </summary>
        private string[] arxFindMaterial(string matID)
        {
            string gameExt;              // To determine the game of which the model came from so we can send back correct BLP textures
            TreeNode sNode = tvwMain.SelectedNode;
            TreeNode rNode;

            // These resets let a type with no lookup, or a matID with no node, return all "NULL".
            textureRefs[0] = "NULL";
            textureRefs[1] = "NULL";
            textureRefs[2] = "NULL";
            gameExt = common.returnExtension(sNode);
            rNode = common.returnRoot(sNode);
            arxMatInfoName = "";
            arxTexMapName = "";
            arxTexSetName = "";

            // run this first because of the "GRW" signature
            switch (gameExt)
            {
                // grw is resolved from the ID and selected node directly, before the node search
                // that the other types need.
                case "grw":
                    textureRefs = ArchiveAssetReader.findMaterial(matID, sNode);
                    break;
            }

            // Other games need the material node itself. The search runs only when grw found
            // nothing.
            if (textureRefs[0] == "NULL")
            {
                TreeNode[] matNodes = rNode.Nodes.Find(matID, true);
                if (matNodes.Length != 0)
                {
                    switch (gameExt)
                    {
                        case "ac1":
                            textureRefs = ArchiveExtractor.findMaterial(matNodes[0]);
                            break;
                        case "ac2":
                            textureRefs = ResourceLoader.findMaterial(matNodes[0]);
                            break;
                        case "ac3":
                            textureRefs = ArchiveAssetImporter.findMaterial(matNodes[0]);
                            break;
                        case "ac4":
                            textureRefs = AssetReader.findMaterial(matNodes[0]);
                            break;
                        case "acb":
                            textureRefs = ResourceExtractor.findMaterial(matNodes[0]);
                            break;
                        case "acl":
                            textureRefs = AssetExtractor.findMaterial(matNodes[0]);
                            break;
                        case "acr":
                            textureRefs = AssetReader2.findMaterial(matNodes[0]);
                            break;
                        case "acs":
                            textureRefs = ArchiveExtractor2.findMaterial(matNodes[0]);
                            break;
                        case "act":
                            textureRefs = AssetExtractor2.findMaterial(matNodes[0]);
                            break;
                        case "acu":
                            textureRefs = ArchiveExtractor3.findMaterial(matNodes[0]);
                            break;
                        case "pop":
                            textureRefs = ArchiveLoader.findMaterial(matNodes[0]);
                            break;
                        case "tfs":
                            textureRefs = ArchiveExtractor4.findMaterial(matNodes[0]);
                            break;
                    }
                }
            }

            // Hack to display string containing the texture set name
            if (arxTexSetName == "") { arxTexSetName = "Not Found!"; }
            // arxTexSetName is set to "Not Found!" above only when no reader filled it in.
            return textureRefs;
        }

        /// <summary>
        /// Returns the text of the first node with the given key under the selected node's root, or
        /// "Not Found".
        /// </summary>
        private string arxFindNode(string nodeRef)
        {
            string nodeText;
            TreeNode arxRoot = common.returnRoot(tvwMain.SelectedNode);

            TreeNode[] foundNodes= arxRoot.Nodes.Find(nodeRef, true);
            if (foundNodes.Length != 0)
            {
                nodeText = foundNodes[0].Text;
            }
            else
            {
                nodeText = "Not Found";
            }
            return nodeText;
        }

        private void arxInitializeGraphics(string mdlFile)
        {
            // Local Variables
            string mdlExt = "";
            string texFile = "";
            TreeNode imNode,
                     tNode = tvwMain.SelectedNode;

            // Model type
            mdlExt = common.returnExtension(tNode);

            // Root node
            imNode = common.returnRoot(tNode);

            // Initialize Stuff //
            // Camera Aspect Ratio
            arxCameraAspectRatio = (float)pbxModelViewer.Width / (float)pbxModelViewer.Height;
            // 45 degree vertical field of view.
            arxCameraFoV = (float)(Math.PI / 4);
            // The camera is centred on the model's average X and Z, at the height held in arxYCP.
            arxCameraPosition = new Vector3(arxVertexAvg.X, arxYCP, arxVertexAvg.Z);

            // Camera Rotation
            arxAngle = 90f;
            arxAxis = new Vector3();

            try
            {
                // Pass the parameters to the Device object to perform rendering calculations
                arxParams = new PresentParameters();
                arxParams.Windowed = true;
                // Windowed rendering into the picture box. Discard lets the driver drop the back
                // buffer after each present.
                arxParams.SwapEffect = SwapEffect.Discard;

                // Using a 16 bit depth buffer
                arxParams.AutoDepthStencilFormat = DepthFormat.D16;
                arxParams.EnableAutoDepthStencil = true;
                // Adapter 0 with hardware rasterising but software vertex processing.
                arxDevice = new Device(0, DeviceType.Hardware, pbxModelViewer, CreateFlags.SoftwareVertexProcessing, arxParams);

                // Initialize the lights
                arxDevice.RenderState.CullMode = Cull.None;
                arxDevice.RenderState.Lighting = true;

                // Light A, using the lOnePos variable
                arxDevice.Lights[0].Type = LightType.Point;
                arxDevice.Lights[0].Diffuse = Color.White;
                // Direction is ignored by Direct3D for point lights. Position and range set their
                // effect.
                arxDevice.Lights[0].Direction = arxVertexAvg;
                arxDevice.Lights[0].Position = lOnePos;
                arxDevice.Lights[0].Attenuation0 = .2f;
                arxDevice.Lights[0].Range = 100000.0f;
                arxDevice.Lights[0].Enabled = true;

                // Light B
                arxDevice.Lights[1].Type = LightType.Point;
                arxDevice.Lights[1].Diffuse = Color.White;
                arxDevice.Lights[1].Direction = arxVertexAvg;
                arxDevice.Lights[1].Position = lTwoPos;
                arxDevice.Lights[1].Attenuation0 = .2f;
                arxDevice.Lights[1].Range = 100000.0f;
                arxDevice.Lights[1].Enabled = true;

                // Light C
                arxDevice.Lights[2].Type = LightType.Point;
                arxDevice.Lights[2].Diffuse = Color.White;
                arxDevice.Lights[2].Direction = arxVertexAvg;
                arxDevice.Lights[2].Position = lThreePos;
                arxDevice.Lights[2].Attenuation0 = .2f;
                arxDevice.Lights[2].Range = 100000.0f;
                arxDevice.Lights[2].Enabled = true;

                // Light D
                arxDevice.Lights[3].Type = LightType.Point;
                arxDevice.Lights[3].Diffuse = Color.White;
                arxDevice.Lights[3].Direction = arxVertexAvg;
                arxDevice.Lights[3].Position = lFourPos;
                arxDevice.Lights[3].Attenuation0 = 0.2f;
                arxDevice.Lights[3].Range = 100000.0f;
                arxDevice.Lights[3].Enabled = true;

                // set Ambient light
                arxDevice.RenderState.Ambient = Color.AntiqueWhite;

                // set the default rendering style to gouraud shading
                arxDevice.RenderState.ShadeMode = ShadeMode.Gouraud;

                // Load the mesh object as a managed mesh
                arxMesh = Mesh.FromFile(mdlFile, MeshFlags.Managed, arxDevice, out arxExtMats);

                // The Texture Class will load the file using D3DX and do proper resource management for us
                if (arxExtMats != null && arxExtMats.Length != 0)
                {
                    // Material and texture arrays share the index of the extended materials, so
                    // subset i uses slot i. A slot whose material has no texture name stays null.
                    arxMeshMaterials = new Material[arxExtMats.Length];
                    arxMeshTextures = new Texture[arxExtMats.Length];

                    for (int i = 0; i < arxExtMats.Length; i++)
                    {
                        // Copy the material generated during "conversion"
                        arxMeshMaterials[i] = arxExtMats[i].Material3D;
                        // Textures are looked up in the extracted temp folder of the model's game,
                        // three levels up the tree.
                        texFile = tempDir + "\\" + tNode.Parent.Parent.Parent.Text + "\\" + arxExtMats[i].TextureFilename;

                        // To load the file, we're going to use the texture loader class and D3DX - Includes a hack in the event that a texture fails to load
                        if (arxExtMats[i].TextureFilename != null && arxExtMats[i].TextureFilename != string.Empty)
                        {
                            try
                            {
                                arxMeshTextures[i] = TextureLoader.FromFile(arxDevice, texFile);
                            }
                            // bad image, load a placeholder instead
                            catch
                            {
                                // A texture that fails to load is replaced by badimage.png from
                                // the program folder. If that also fails, the outer catch reports
                                // the error.
                                arxMeshTextures[i] = TextureLoader.FromFile(arxDevice, Application.StartupPath + "\\badimage.png");
                            }
                            
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                MessageBox.Show("Error viewing the model!\n\n" + exc.Message + "\n\n" + exc.StackTrace, "View Model Error", System.Windows.Forms.MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Adds one child per data file under tNode, grouped into one node per type ID. Entries are
        /// sorted by dsDataID so each group fills in order.
        /// </summary>
        public static void arxPopData(TreeNode tNode)
        {
            bool arxUnknown;
            int pgCount = 0,
                arxRow,                                     // row in the data file extension list
                arxShow = 0;                                // check whether the data file extension is known/unknown if KnownOnly is TRUE
            int refreshBar;
            string arxDescription,
                arxExtension,
                arxFound;                                   // ID found in the data file extension list
            // create a class of the TreeNode to be populated and a class of tag
            ContextMenuStrip arxCon;
            TreeNode groupNode = new TreeNode();
            TreeNode[] foundGroups;
            
            // Create a LINQ query to sort the dataStructs by dsDataId
            IEnumerable<acDataStruct> query = dataStructs.OrderBy(dS => dS.dsDataID);
            arxWaiting.updateMessageLabel("Populating datafiles ...");

            refreshBar = 0;
            foreach (acDataStruct dataStruct in query)
            {
                // An unknown ID is appended to all three lists with itself as extension and
                // description. The second pass then finds it and breaks, so the loop always ends
                // on that pass.
                while (true)
                {
                    arxUnknown = false;
                    arxCon = new ContextMenuStrip();
                    arxShow = 0;

                    // create a 4-byte signature for node text and look up its description
                    arxFound = null;
                    // The ID as hex padded to 8 digits, so 0x1A2B becomes "00001A2B". This must
                    // match the ID column of fileExt.arx.
                    arxExtension = string.Format("{0:X4}", dataStruct.dsDataID).PadLeft(8, '0');
                    arxRow = lstIDs.IndexOf(arxExtension);
                    
                    if (arxRow > -1)
                    {
                        arxFound = lstIDs[arxRow];
                        arxExtension = lstExtns[arxRow];
                        arxDescription = lstTypes[arxRow];
                        // An ID equal to its own extension means no known type. With showKnown,
                        // such files are left out of the tree.
                        if(arxFound == arxExtension && showKnown) { arxShow = 1; }
                        break;
                    }
                    else
                    {
                        lstIDs.Add(arxExtension);
                        lstExtns.Add(arxExtension);
                        lstTypes.Add(arxExtension);
                    }
                }
                
                if (arxShow == 0)
                {
                    foundGroups = tNode.Nodes.Find(arxExtension, true);
                    if (foundGroups.Length != 0)
                    {
                        groupNode = foundGroups[0];
                    }
                    else
                    {
                        // An empty description shows the raw ID and marks the group yellow.
                        if (arxDescription == "")
                        {
                            arxDescription = arxExtension;
                            arxUnknown = true;
                        }
                        tNode.Nodes.Add(arxExtension, arxDescription);
                        groupNode = tNode.LastNode;
                        groupNode.Tag = 0;

                        if (arxUnknown) groupNode.BackColor = Color.Yellow;

                        // attach context menu strip
                        switch (arxExtension.ToLower())
                        {
                            case "dds": groupNode.ContextMenuStrip = arxAllImages;
                                break;
                            case "hdmdl":
                            case "mdl":
                            case "mdl_2": groupNode.ContextMenuStrip = arxAllModels;
                                break;
                            case "skel": groupNode.ContextMenuStrip = arxAllSkeletons;
                                break;
                        }
                    }

                    // add data node and set it's Tag property as csv and set it's image indexes
                    groupNode.Nodes.Add(dataStruct.dsFileID, dataStruct.dsFileName);
                    // The tag is comma separated: root name, extension, pointer, size and ID.
                    // Readers split it by position, so the field order must not change.
                    groupNode.LastNode.Tag = (tNode.Name).ToLower() + "," + arxExtension + "," + dataStruct.dsDataPointer + "," + dataStruct.dsDataSize + "," + dataStruct.dsDataID;
                    
                    // The forge index doubles as the image list index.
                    groupNode.LastNode.ImageIndex = dataStruct.forgeID;

                    // attach context menu strips
                    switch (arxExtension)
                    {
                        case "DDS":
                            arxCon = arxImages;
                            break;
                        case "HDMDL":
                        case "MDL":
                        case "MDL_2":
                            arxCon = arxModels;
                            break;
                        case "SKEL":
                            arxCon = arxSkeletons;
                            break;
                        default:
                            arxCon = arxExport;
                            break;
                    }
                    groupNode.LastNode.ContextMenuStrip = arxCon;
                }

                if (pgMeter)
                {
                    pgCount++;
                    refreshBar++;
                    if (refreshBar == pgRefresh && pgCount != dataStructs.Length)
                    {
                        int progResult = (int)(((double)pgCount / dataStructs.Length) * 360);
                        if (waitForm != null) arxWaiting.updateProgress(progResult);
                        refreshBar = 0;
                    }
                }
            }
        }

        private void arxLoadExts()
        {
            // Each line is "ID;extension;description". Lines without a ';' are skipped. A line
            // needs three fields.
            string extsPath = Application.StartupPath + @"\fileExt.arx";
            string[] semicolonSplit = new string[] { ";" };

            FileStream fs;
            StreamReader sr;

            if (File.Exists(extsPath))
            {
                fs = new FileStream(extsPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                sr = new StreamReader(fs);
                {
                    // The three lists stay parallel: the same index gives a type's ID, extension
                    // and description.
                    lstExtns = new List<string>();
                    lstIDs = new List<string>();
                    lstTypes = new List<string>();

                    string[] extFields;                           // string Table to hold the three arguments from the lines in fileExt.arx
                    while (sr.EndOfStream != true)
                    {
                        extFields = sr.ReadLine().Split(semicolonSplit, StringSplitOptions.None);
                        if (extFields.Length > 1)
                        {
                            lstExtns.Add(extFields[1]);
                            lstIDs.Add(extFields[0]);
                            lstTypes.Add(extFields[2]);
                        }
                    }
                    sr.Close();
                }
                fs.Close();
            }
            else
            {
                MessageBox.Show("Fatal Error!\nThe file extension data file is missing.\nRe-installing the program may solve this problem.", "Fatal Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                Application.Exit();
            }
        }

        private void arxLoadIndex()
        {
            int indexNo = 0;                                                 // For the list - "versionNo"
            string arxDataDir = Application.StartupPath + @"\Data";
            string indexLine;
            // Index files are paired with gameList by position, in the order of their names.
            string[] idxFiles = Directory.GetFiles(arxDataDir, "mini*.arx");
            Array.Sort(idxFiles, StringComparer.Ordinal);

            lstData = new List<string>[idxFiles.Length];

            foreach (string idxFile in idxFiles)
            {
                lstData[indexNo] = new List<string>();
                arxWaiting.updateMessageLabel("Loading " + gameList[indexNo] + " Search Index ... Please wait");
                FileStream fs = new FileStream(idxFile, FileMode.Open, FileAccess.Read, FileShare.None);
                StreamReader sr = new StreamReader(fs);
                {
                    while (sr.EndOfStream == false)
                    {
                        indexLine = sr.ReadLine();
                        lstData[indexNo].Add(indexLine);
                    }
                    sr.Close();
                }
                fs.Close();
                indexNo++;
            }
        }

        private void arxLoadPrefs()
        {
            string prefsPath = "";
            string[] arxArray;
            string gameLine = "", csvLine = "";
            string[] commaSplit = new string[] { "," };

            // Line forms: "G,enabled,node text,path,code", "T,key,value" for the temp folder and
            // its cleanup, and "V,key,values" for view settings.
            prefsPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + @"\TBotR\ARchive_neXt\prefs.arx";
            if (File.Exists(prefsPath))
            {
                lstGames = new List<string>();

                FileStream fs = new FileStream(prefsPath, FileMode.Open, FileAccess.Read, FileShare.None);
                StreamReader sr = new StreamReader(fs);
                {
                    while (sr.EndOfStream == false)
                    {
                        csvLine = sr.ReadLine();
                        arxArray = csvLine.Split(commaSplit, StringSplitOptions.None);
                        switch (arxArray[0])
                        {
                            case "G":
                                // Disabled games are not added to the tree, but they are kept in
                                // lstGames so they are written back.
                                if (arxArray[1] == "True") { arxAddGame(arxArray[3], arxArray[2], "*.forge", arxArray[4].ToLower()); }
                                lstGames.Add(arxArray[1] + "," + arxArray[3] + "," + arxArray[4]);
                                break;
                            case "S":
                                if (arxArray[1] == "1") { preLoad = Convert.ToBoolean(arxArray[2]); }
                                break;
                            case "T":
                                switch (arxArray[1])
                                {
                                    case "1":
                                        tempDir = arxArray[2];
                                        // A folder is not a file, so this always calls
                                        // CreateDirectory, which does nothing when the folder
                                        // exists.
                                        if (!File.Exists(tempDir)) { Directory.CreateDirectory(tempDir); }
                                        break;
                                    case "2":
                                        delTemp = Convert.ToBoolean(arxArray[2]);
                                        break;
                                }
                                break;
                            case "V":
                                switch (arxArray[1])
                                {
                                    case "2":
                                        showKnown = Convert.ToBoolean(arxArray[2]);
                                        break;
                                    case "3":
                                        // Alpha, red, green, blue. The default is 255,100,149,237.
                                        backColor = Color.FromArgb(Convert.ToInt32(arxArray[2]),
                                                                    Convert.ToInt32(arxArray[3]),
                                                                    Convert.ToInt32(arxArray[4]),
                                                                    Convert.ToInt32(arxArray[5]));
                                        pbxImageViewer.BackColor = backColor;
                                        pbxModelViewer.BackColor = backColor;
                                        spcMain.Panel2.BackColor = backColor;
                                        break;
                                    case "6":
                                        pgMeter = Convert.ToBoolean(arxArray[2]);
                                        break;
                                    case "7":
                                        pgRefresh = Convert.ToInt32(arxArray[2]);
                                        break;
                                }
                                break;
                        }
                    }
                    sr.Close();
                }
                fs.Close();
            }
            else
            {
                // With no prefs file, defaults are written, and games found in the registry fill
                // the tree first so they can be saved.
                tempDir = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + @"\TBotR\ARchive_neXt\Temp";
                arxFindGames();
                Directory.CreateDirectory(tempDir);
                FileStream fs = new FileStream(prefsPath, FileMode.Create, FileAccess.Write, FileShare.None);
                StreamWriter sw = new StreamWriter(fs);
                {
                    sw.WriteLine(@"T,1," + tempDir);
                    sw.WriteLine(@"T,2,True");
                    sw.WriteLine(@"V,2,True");
                    sw.WriteLine(@"V,3,255,100,149,237");
                    sw.WriteLine(@"V,6,True");
                    sw.WriteLine(@"V,7,5");
                    foreach (TreeNode gameNode in tvwMain.Nodes)
                    {
                        gameLine = "";
                        csvLine = gameNode.Tag.ToString();
                        arxArray = csvLine.Split(commaSplit, StringSplitOptions.None);
                        // The code comes from the second tag field and must stay the fifth field,
                        // which is read as arxArray[4].
                        gameLine = @"G,True," + gameNode.Text + @"," + gameNode.Name + @"," + arxArray[1].ToUpper(); // must be last argument
                        sw.WriteLine(gameLine);
                    }
                    sw.Flush(); sw.Close();
                }
                fs.Close();
            }

            // Summon Preferences for User to set location of games
            if (tvwMain.Nodes.Count == 0)
            {
                // With no games in the tree, the preferences dialog is shown. If it requests a
                // reload, prefs are read again from scratch.
                Form prefsForm = new arxPrefs();
                prefsForm.ShowDialog();

                if (reload == true)
                {
                    reload = false;
                    tvwMain.Nodes.Clear();
                    arxLoadPrefs();
                    // The inner call saw reload already cleared, so it left the games unfilled
                    arxPopTree();
                }
            }
            else
            {
                if (reload == true)
                {
                    // Otherwise an existing tree is rebuilt only when a reload was requested.
                    arxPopTree();
                    reload = false;
                }
            }
        }
    }
}
