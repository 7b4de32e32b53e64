/*
 * Shows the file picked in the tree as a soft-body field dump, a 3D model, a skeleton listing or
 * plain or rich text. For a non-soft-body model, arxViewModel has arxCreateModel write acModel out
 * as a DirectX .x file, creates the device through arxInitializeGraphics and builds the overlay
 * messages. It then sets viewModel so that OnPaint keeps drawing. Each paint runs arxCamera and
 * arxDrawMesh against the centre, radius and lights that arxCreateModel stored in form fields.
 * btnViewer_Click disposes the device and clears viewModel, which stops the paint loop.
 */
using System;
using System.IO;
using System.Drawing;
using System.Windows.Forms;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;

using ArchiveX;

namespace ARchive_neXt
{
    public partial class arxForm : System.Windows.Forms.Form
    {
        #region Model Viewer Stuff

        /// <summary>
        /// Chooses between a text dump and the 3D view using acModel, which must already hold the
        /// parsed data for tNode. The text dump is used when acModel.softBody is 1; the 3D view is
        /// used otherwise.
        /// </summary>
        private void arxViewModel(TreeNode tNode)
        {
            string modelMessage = "";
            string modelName = "";
            // The tag is a comma-separated list. Before extraction index 0 holds the game code,
            // such as "acu", and index 1 the extension. After extraction the tag is rewritten so
            // index 1 holds the extracted .x path.
            string[] modelTag = tNode.Tag.ToString().Split(new string[] { "," }, StringSplitOptions.None);
            // Soft-body data is not rendered; its header ids, types and block counts are written
            // into rtbTextViewer as text.
            if (acModel.softBody == 1)
            {
                string id_1Hex = "";
                string type_1Hex = "";
                string meshID_1Hex = "";
                string id_2Hex = "";
                string id_3Hex = "";
                string type_2Hex = "";
                string meshID_2Hex = "";

                // Only the "acu" game code gets the 19-block layout; every other code falls
                // through to the 13-block layout below.
                switch (modelTag[0].ToLower())
                {
                    case "acu":
                        // "{0:X4}" gives at least four hex digits and PadLeft widens the result to
                        // 16. For example, 0x1A2B becomes "1A2B" and then "0000000000001A2B". Each
                        // hex string is passed to arxFindNode, and its result is printed beside
                        // the id.
                        id_1Hex = String.Format("{0:X4}", acModel.softMesh.HeaderId1).PadLeft(16, '0');
                        meshID_1Hex = String.Format("{0:X4}", acModel.softMesh.ObjectId1).PadLeft(16, '0');
                        id_2Hex = String.Format("{0:X4}", acModel.softMesh.HeaderId2).PadLeft(16, '0');
                        meshID_2Hex = String.Format("{0:X4}", acModel.softMesh.ObjectId2).PadLeft(16, '0');
                        id_3Hex = String.Format("{0:X4}", acModel.softMesh.ObjectId3).PadLeft(16, '0');
                        // Types are padded to 8 digits, so a type of 0x2F becomes "0000002F".
                        type_1Hex = String.Format("{0:X4}", acModel.softMesh.HeaderType1).PadLeft(8, '0');
                        type_2Hex = String.Format("{0:X4}", acModel.softMesh.HeaderType2).PadLeft(8, '0');

                        rtbTextViewer.Text = "File ID: " + acModel.fileID + "\r\n";
                        rtbTextViewer.Text += "File Type: " + acModel.fileType + "\r\n";
                        rtbTextViewer.Text += "?Model Type: " + acModel.modelType.ToString() + "\r\n";

                        rtbTextViewer.Text += "\tUnknown ID: " + id_1Hex + " - " + arxFindNode(id_1Hex) + "\r\n";
                        rtbTextViewer.Text += "\tUnknown Type: " + type_1Hex + " - " + arxFindNode(type_1Hex) + "\r\n";
                        rtbTextViewer.Text += "\tLOD Selector ID: " + meshID_1Hex + " - " + arxFindNode(meshID_1Hex) + "\r\n";
                        rtbTextViewer.Text += "\tUnknown Int32:" + acModel.softMesh.UnknownInt.ToString() + "\r\n";
                        rtbTextViewer.Text += "\tUnknown ID: " + id_2Hex + " - " + arxFindNode(id_2Hex) + "\r\n";
                        rtbTextViewer.Text += "\tUnknown Type: " + type_2Hex + " - " + arxFindNode(type_2Hex) + "\r\n";
                        rtbTextViewer.Text += "\tCloth Settings ID: " + meshID_2Hex + " - " + arxFindNode(meshID_2Hex) + "\r\n";

                        rtbTextViewer.Text += "\t\tBlock 1: " + acModel.softMesh.Count1.ToString() + "\r\n";
                        rtbTextViewer.Text += "\t\t\tBytes\r\n";
                        rtbTextViewer.Text += "\t\tBlock 2: " + acModel.softMesh.Count2.ToString() + "\r\n";
                        rtbTextViewer.Text += "\t\t\tBytes\r\n";
                        rtbTextViewer.Text += "\t\tBlock 3: " + acModel.softMesh.Count3.ToString() + "\r\n";
                        rtbTextViewer.Text += "\t\t\tBytes\r\n";
                        rtbTextViewer.Text += "\t\tBlock 4: " + acModel.softMesh.Count4.ToString() + "\r\n";
                        rtbTextViewer.Text += "\t\t\tBytes\r\n";
                        rtbTextViewer.Text += "\t\tBlock 5: " + acModel.softMesh.Count5.ToString() + "\r\n";
                        rtbTextViewer.Text += "\t\t\tBytes\r\n";
                        rtbTextViewer.Text += "\t\tBlock 6: " + acModel.softMesh.Count6.ToString() + "\r\n";
                        rtbTextViewer.Text += "\t\t\tBytes\r\n";

                        rtbTextViewer.Text += "\t\tBlock 7 Size: " + acModel.softMesh.Count7.ToString() + "\r\n";
                        rtbTextViewer.Text += "\t\tBlock 8: " + acModel.softMesh.Count8.ToString() + "\r\n";
                        rtbTextViewer.Text += "\t\t\tUShorts\r\n";
                        rtbTextViewer.Text += "\t\tBlock 9: " + acModel.softMesh.Count9.ToString() + "\r\n";
                        rtbTextViewer.Text += "\t\t\tPoint3 Floats\r\n";
                        rtbTextViewer.Text += "\t\tBlock 10: " + acModel.softMesh.Count10.ToString() + "\r\n";
                        rtbTextViewer.Text += "\t\t\tPoint3 Floats\r\n";
                        rtbTextViewer.Text += "\t\tBlock 11: " + acModel.softMesh.Count11.ToString() + "\r\n";
                        rtbTextViewer.Text += "\t\t\tUShorts\r\n";

                        rtbTextViewer.Text += "\t\tBlock 12: " + acModel.softMesh.Count12.ToString() + " - Possible Vertices\r\n";
                        rtbTextViewer.Text += "\t\t\t37 byte Block [ID(Int64), Type(Int32), Byte, Short, Byte, Float, Byte, UShort, UShort, Float, Float, Float]\r\n";
                        rtbTextViewer.Text += "\t\tBlock 13: " + acModel.softMesh.Count13.ToString() + "\r\n";
                        rtbTextViewer.Text += "\t\t\t16 byte Block [ID(Int64), Type(Int32), UShort, UShort]\r\n";
                        rtbTextViewer.Text += "\t\tBlock 14: " + acModel.softMesh.Count14.ToString() + " - Possible Face Indices\r\n";
                        rtbTextViewer.Text += "\t\t\tUShorts\r\n";
                        rtbTextViewer.Text += "\t\tBlock 15: " + acModel.softMesh.Count15.ToString() + " - Possible Face Indices\r\n";
                        rtbTextViewer.Text += "\t\t\tUShorts\r\n";
                        rtbTextViewer.Text += "\t\tBlock 16: " + acModel.softMesh.Count16.ToString() + " - Possible Texture Vertices\r\n";
                        rtbTextViewer.Text += "\t\t\tPoint2 Floats\r\n";
                        rtbTextViewer.Text += "\t\tBlock 17: " + acModel.softMesh.Count17.ToString() + "\r\n";
                        rtbTextViewer.Text += "\t\t\tInt32s\r\n";
                        rtbTextViewer.Text += "\t\tBlock 18: " + acModel.softMesh.Count18.ToString() + "\r\n";
                        rtbTextViewer.Text += "\t\t\tNot yet determined\r\n";
                        rtbTextViewer.Text += "\t\tBlock 19: " + acModel.softMesh.Count19.ToString() + "\r\n";
                        rtbTextViewer.Text += "\t\t\tNot yet determined\r\n";
                        rtbTextViewer.Text += "\t\t\tMesh ID: " + id_3Hex + " - " + arxFindNode(id_3Hex) + "\r\n";
                        break;
                    default:
                        // ImageIndex 27 marks files whose ids are 64 bits wide, so they are
                        // printed as 16 hex digits like the acu case.
                        if (tNode.ImageIndex == 27) //Softbody Files with 64bit meshid/lodmeshids
                        {
                            id_1Hex = String.Format("{0:X4}", acModel.softMesh.HeaderId1).PadLeft(16, '0');
                            meshID_1Hex = String.Format("{0:X4}", acModel.softMesh.ObjectId1).PadLeft(16, '0');
                            id_2Hex = String.Format("{0:X4}", acModel.softMesh.HeaderId2).PadLeft(16, '0');
                            meshID_2Hex = String.Format("{0:X4}", acModel.softMesh.ObjectId2).PadLeft(16, '0');
                            id_3Hex = String.Format("{0:X4}", acModel.softMesh.ObjectId3).PadLeft(16, '0');
                        }
                        else  //32 bit Mixed or Softbody Files
                        {
                            // Ids are narrowed to Int32 and padded to 8 digits. Convert.ToInt32
                            // throws when a stored value does not fit in an Int32, and a negative
                            // value formats as its 32-bit two's complement, so -1 prints as
                            // "FFFFFFFF".
                            id_1Hex = String.Format("{0:X4}", Convert.ToInt32(acModel.softMesh.HeaderId1)).PadLeft(8, '0');
                            meshID_1Hex = String.Format("{0:X4}", Convert.ToInt32(acModel.softMesh.ObjectId1)).PadLeft(8, '0');
                            id_2Hex = String.Format("{0:X4}", Convert.ToInt32(acModel.softMesh.HeaderId2)).PadLeft(8, '0');
                            meshID_2Hex = String.Format("{0:X4}", Convert.ToInt32(acModel.softMesh.ObjectId2)).PadLeft(8, '0');
                            id_3Hex = String.Format("{0:X4}", Convert.ToInt32(acModel.softMesh.ObjectId3)).PadLeft(8, '0');
                        }
                        
                        type_1Hex = String.Format("{0:X4}", acModel.softMesh.HeaderType1).PadLeft(8, '0');
                        type_2Hex = String.Format("{0:X4}", acModel.softMesh.HeaderType2).PadLeft(8, '0');

                        rtbTextViewer.Text = "File ID: " + acModel.fileID + "\r\n";
                        rtbTextViewer.Text += "File Type: " + acModel.fileType + "\r\n";
                        rtbTextViewer.Text += "?Model Type: " + acModel.modelType.ToString() + "\r\n";

                        rtbTextViewer.Text += "\tUnknown ID: " + id_1Hex + " - " + arxFindNode(id_1Hex) + "\r\n";
                        rtbTextViewer.Text += "\tUnknown Type: " + type_1Hex + " - " + arxFindNode(type_1Hex) + "\r\n";
                        rtbTextViewer.Text += "\tMesh/LOD Selector ID: " + meshID_1Hex + " - " + arxFindNode(meshID_1Hex) + "\r\n";
                        rtbTextViewer.Text += "\tUnknown Int32:" + acModel.softMesh.UnknownInt.ToString() + "\r\n";
                        rtbTextViewer.Text += "\tUnknown ID: " + id_2Hex + " - " + arxFindNode(id_2Hex) + "\r\n";
                        rtbTextViewer.Text += "\tUnknown Type: " + type_2Hex + " - " + arxFindNode(type_2Hex) + "\r\n";
                        rtbTextViewer.Text += "\tSoftbody Settings ID: " + meshID_2Hex + " - " + arxFindNode(meshID_2Hex) + "\r\n";

                        rtbTextViewer.Text += "\t\tBlock 1: " + acModel.softMesh.Count1.ToString() + "\r\n";
                        rtbTextViewer.Text += "\t\t\tPoint3 Floats\r\n";
                        rtbTextViewer.Text += "\t\tBlock 2: " + acModel.softMesh.Count2.ToString() + "\r\n";
                        rtbTextViewer.Text += "\t\t\tPoint3 Floats\r\n";
                        rtbTextViewer.Text += "\t\tBlock 3: " + acModel.softMesh.Count3.ToString() + "\r\n";
                        rtbTextViewer.Text += "\t\t\tBytes\r\n";
                        rtbTextViewer.Text += "\t\tBlock 4: " + acModel.softMesh.Count4.ToString() + "\r\n";
                        rtbTextViewer.Text += "\t\t\tFloats\r\n";
                        rtbTextViewer.Text += "\t\tBlock 5: " + acModel.softMesh.Count5.ToString() + "\r\n";
                        rtbTextViewer.Text += "\t\t\tFloats\r\n";
                        rtbTextViewer.Text += "\t\tBlock 6: " + acModel.softMesh.Count6.ToString() + "\r\n";
                        rtbTextViewer.Text += "\t\t\tUShorts\r\n";
                        rtbTextViewer.Text += "\t\tBlock 7: " + acModel.softMesh.Count7.ToString() + "\r\n";

                        // The Block 7 layout line depends on the icon. Indexes 25 and 26 use the
                        // 20-byte record, 27 uses the 23-byte record, and any other index prints
                        // no layout line.
                        if (tNode.ImageIndex == 25 || tNode.ImageIndex == 26)
                        {
                            rtbTextViewer.Text += "\t\t\t20 byte Block [ID(Int32), Type(Int32), Short, Short, Float, Int32]\r\n";
                        }
                        else if (tNode.ImageIndex == 27)
                        {
                            rtbTextViewer.Text += "\t\t\t23 byte Block [ID(Int64), Type(Int32), Short, Short, Float, Byte, Int16]\r\n";
                        }

                        rtbTextViewer.Text += "\t\tBlock 8: " + acModel.softMesh.Count8.ToString() + " - Possible Vertices\r\n";

                        // vertSpan is the byte size of one Block 8 record. Only 25, 31 and 47 get
                        // a layout line, and a span of 31 has two layouts that depend on whether
                        // ids are 64-bit.
                        if (acModel.softMesh.vertSpan == 25)
                        {
                            rtbTextViewer.Text += "\t\t\t25 byte Block [ID(Int32), Type(Int32), Byte, Float, UShort, UShort, UShort, Short, Short, Short]\r\n";
                        }
                        else if (acModel.softMesh.vertSpan == 31)
                        {
                            if (tNode.ImageIndex == 27)
                            {
                                rtbTextViewer.Text += "\t\t\t31 byte Block [ID(Int64), Type(Int32), Byte, Short, Float, UShort, UShort, UShort, Short, Short, Short]\r\n";
                            }
                            else
                            {
                                rtbTextViewer.Text += "\t\t\t31 byte Block [ID(Int32), Type(Int32), Byte, Float, UShort, UShort, UShort, Float, Float, Float]\r\n";
                            }
                        }
                        else if (acModel.softMesh.vertSpan == 47)
                        {
                            rtbTextViewer.Text += "\t\t\t47 byte Block [ID(Int32), Type(Int32), Byte, Float, UShort, UShort, UShort, Float, Float, Float, Float, Float, Float, Float]\r\n";
                        }

                        rtbTextViewer.Text += "\t\tBlock 9: " + acModel.softMesh.Count9.ToString() + " - Possible Face Indices\r\n";
                        rtbTextViewer.Text += "\t\t\tUShorts\r\n";
                        rtbTextViewer.Text += "\t\tBlock 10: " + acModel.softMesh.Count10.ToString() + " - Possible Texture Vertices\r\n";
                        rtbTextViewer.Text += "\t\t\tPoint2 Floats\r\n";
                        rtbTextViewer.Text += "\t\tBlock 11: " + acModel.softMesh.Count11.ToString() + "\r\n";
                        rtbTextViewer.Text += "\t\t\tInt32s - ???\r\n";
                        rtbTextViewer.Text += "\t\tBlock 12: " + acModel.softMesh.Count12.ToString() + "\r\n";
                        rtbTextViewer.Text += "\t\t\tNot yet determined\r\n";
                        rtbTextViewer.Text += "\t\tBlock 13: " + acModel.softMesh.Count13.ToString() + "\r\n";

                        // Only files with icon 26 have a known layout for Block 13.
                        if (tNode.ImageIndex == 26)
                        {
                            rtbTextViewer.Text += "\t\t\t47 byte Block [ID(Int32), Type(Int32), Byte, Float, UShort, UShort, UShort, Float, Float, Float, Float, Float, Float, Float]\r\n";
                        }
                        else
                        {
                            rtbTextViewer.Text += "\t\t\tNot yet determined\r\n";
                        }

                        rtbTextViewer.Text += "\t\t\tMesh ID: " + id_3Hex + " - " + arxFindNode(id_3Hex) + "\r\n";
                        break;
                }
                // The text tab is shown filling the form so the dump just written is visible.
                tbcMain.Visible = true;
                tbcMain.Dock = DockStyle.Fill;
            }
            else
            {
                // The picture box fills the form because it is the surface the Direct3D device
                // draws on.
                pbxModelViewer.Visible = true;
                pbxModelViewer.Dock = DockStyle.Fill;

                // Index 1 is only a path after the tag is rewritten below for this node. Otherwise it
                // is the format key, the file check fails, and the model is extracted.
                if (File.Exists(modelTag[1])) //has already been extracted
                {
                    // written again: arxCreateModel also sets the centre, radius and lights of this model
                    modelName = arxCreateModel(tNode);
                }
                else
                {
                    // The .x file must be written before the tag is rewritten, because
                    // arxCreateModel reads the node while the tag still holds its original value.
                    modelName = arxCreateModel(tNode);
                    // The old tag is kept in ImageKey. The new tag keeps the old index 1 as index
                    // 0 and the written .x path as index 1, so the File.Exists check succeeds on
                    // the next view.
                    tNode.ImageKey = tNode.Tag.ToString();
                    tNode.Tag = modelTag[1] + "," + tempDir + @"\" + tNode.Parent.Parent.Parent.Text + @"\" + tNode.Text + ".x";
                }

                // viewModel is set before the device is created; OnPaint renders only while it is
                // true.
                viewModel = true;
                arxInitializeGraphics(modelName);

                modelMessage = "";
                // These messages read arxDevice, its render state and its lights, so they can only
                // be built after arxInitializeGraphics. The first four stack 12 pixels apart from
                // the top-left corner.
                arxMessage1a = new arxMessage(arxDevice, arxSize, FontWeight.Bold, "Courier New",
                    modelMessage + "        Model: " + tNode.Text, new Point(20, 10), Color.Yellow);
                arxMessage1b = new arxMessage(arxDevice, arxSize, FontWeight.Bold, "Courier New",
                    modelMessage + "No. of Meshes: " + acModel.meshCount, new Point(20, 22), Color.Yellow);
                arxMessage1c = new arxMessage(arxDevice, arxSize, FontWeight.Bold, "Courier New",
                    modelMessage + " No. of Verts: " + acModel.vertCount, new Point(20, 34), Color.Yellow);
                arxMessage1d = new arxMessage(arxDevice, arxSize, FontWeight.Bold, "Courier New",
                    modelMessage + " No. of Faces: " + acModel.faceCount, new Point(20, 46), Color.Yellow);
                // These lines are anchored to the picture box's current height, so they sit near
                // its bottom edge. For a height of 600, they run from y 530 to 580.
                arxMessage2a = new arxMessage(arxDevice, arxSize, FontWeight.Bold, "Courier New", "Cull Mode: " + arxDevice.RenderState.CullMode,
                    new Point(20, pbxModelViewer.Height - 70), Color.Yellow);
                arxMessage2b = new arxMessage(arxDevice, arxSize, FontWeight.Bold, "Courier New",
                    "  Light 1: " + arxDevice.Lights[0].Enabled.ToString(), new Point(20, pbxModelViewer.Height - 58), Color.Yellow);
                arxMessage2c = new arxMessage(arxDevice, arxSize, FontWeight.Bold, "Courier New",
                    "  Light 2: " + arxDevice.Lights[1].Enabled.ToString(), new Point(20, pbxModelViewer.Height - 46), Color.Yellow);
                arxMessage2d = new arxMessage(arxDevice, arxSize, FontWeight.Bold, "Courier New",
                    "  Light 3: " + arxDevice.Lights[2].Enabled.ToString(), new Point(20, pbxModelViewer.Height - 32), Color.Yellow);
                arxMessage2e = new arxMessage(arxDevice, arxSize, FontWeight.Bold, "Courier New",
                    "  Light 4: " + arxDevice.Lights[3].Enabled.ToString(), new Point(20, pbxModelViewer.Height - 20), Color.Yellow);


                // Invalidate starts the paint cycle; OnPaint then invalidates again after each
                // frame.
                this.Invalidate();
                pbxModelViewer.Focus();
                tsslProgressMessage.Text = "Viewing... " + tNode.Text;
            }

        }

        /// <summary>
        /// Writes acModel as a DirectX .x text file in the forge's temp folder, with the geometry
        /// of arxExportOBJ, and sets the view's centre, start radius, dolly limit and lights.
        /// </summary>
        private string arxCreateModel(TreeNode tNode)
        {
            // The extension decides the vertex and UV divisors below. The forge folder is named
            // after the node three levels up, the same folder arxViewModel stores in the tag.
            string mdlExt = common.returnExtension(tNode);
            string forgeDir = tempDir + "\\" + tNode.Parent.Parent.Parent.Text;
            string xPath = forgeDir + "\\" + tNode.Text + ".x";
            string texPath;
            acVertStruct[] verts = acModel.vertData ?? new acVertStruct[0];
            acMeshStruct[] meshes = acModel.meshData ?? new acMeshStruct[0];
            acFaceStruct[] faces = acModel.faceData ?? new acFaceStruct[0];
            System.Globalization.CultureInfo inv = System.Globalization.CultureInfo.InvariantCulture;
            // Position and UV divisors, face ranges and index base as in arxExportOBJ
            float vertexScale = acModel.typeSwitch != 3 ? 100f : (mdlExt == "grw" ? 16384f : 0.00305f);
            // UVs are divided by 32768 for grw, 1 for pop and tfs, and 2048 otherwise. For
            // example, a stored U of 1024 on a 2048 model becomes 0.5.
            float uvScale = mdlExt == "grw" ? 32768f : (mdlExt == "pop" || mdlExt == "tfs" ? 1f : 2048f);
            float extent, radius;
            int nFaces = 0, total = 0, numTris, posStart, baseStart, a, b, c;
            Vector3[] pos = new Vector3[verts.Length];
            Vector3 vMin = new Vector3(), vMax = new Vector3(), avg = new Vector3();
            StringWriter xFaces = new StringWriter(inv), xMatIds = new StringWriter(inv), xMats = new StringWriter(inv);

            Directory.CreateDirectory(forgeDir);
            // This single pass scales each position and keeps the bounding box and mean. With no
            // vertices, all three stay at zero.
            for (int i = 0; i < verts.Length; i++)
            {
                pos[i] = new Vector3(verts[i].vertex.X / vertexScale, verts[i].vertex.Y / vertexScale, verts[i].vertex.Z / vertexScale);
                // The first vertex seeds both min and max, so the box does not wrongly include the
                // origin.
                if (i == 0) { vMin = pos[0]; vMax = pos[0]; }
                vMin = new Vector3(Math.Min(vMin.X, pos[i].X), Math.Min(vMin.Y, pos[i].Y), Math.Min(vMin.Z, pos[i].Z));
                vMax = new Vector3(Math.Max(vMax.X, pos[i].X), Math.Max(vMax.Y, pos[i].Y), Math.Max(vMax.Z, pos[i].Z));
                // Each position is divided by the count before it is added, so avg ends as the
                // mean. For example, X values 2 and 4 give 1 + 2 = 3.
                avg = new Vector3(avg.X + pos[i].X / verts.Length, avg.Y + pos[i].Y / verts.Length, avg.Z + pos[i].Z / verts.Length);
            }

            for (int i = 0; i < meshes.Length; i++)
            {
                // meshTable.W is this mesh's triangle count and meshTable.Z its start in indices.
                // Dividing Z by 3 turns the start into a face number, so Z = 300 begins at face
                // 100.
                numTris = (int)meshes[i].meshTable.W;
                posStart = (int)meshes[i].meshTable.Z / 3;
                // acu/acs face-block fix-up: mesh i > 0 starts after 64 faces per preceding block
                if (acModel.typeSwitch == 0 && acModel.faceCount != acModel.facesUsed && (mdlExt == "acu" || mdlExt == "acs"))
                {
                    // The sum from the previous meshes is used because it is updated after this
                    // line. For blocks of 2 and 3, mesh 1 starts at face 128 and total becomes 5.
                    if (i > 0) { posStart = total * 64; }
                    total += acModel.meshFaceBlocks[i];
                }
                // meshTable.X is added to each index as the mesh's base vertex, except for
                // typeSwitch 3 models other than grw, whose indices are already absolute.
                baseStart = (acModel.typeSwitch == 3 && mdlExt != "grw") ? 0 : (int)meshes[i].meshTable.X;
                // The loop also stops at the end of the face array, so a mesh whose range runs
                // past it is cut short.
                for (int j = posStart; j < numTris + posStart && j < faces.Length; j++)
                {
                    a = (int)faces[j].faceIndex.X + baseStart;
                    b = (int)faces[j].faceIndex.Y + baseStart;
                    c = (int)faces[j].faceIndex.Z + baseStart;
                    // A face with any corner outside the vertex array is dropped. nFaces counts
                    // only the faces actually written, so the counts in the file match the lists.
                    if (Math.Max(a, Math.Max(b, c)) >= verts.Length || Math.Min(a, Math.Min(b, c)) < 0) continue;
                    xFaces.Write((nFaces > 0 ? ",\r\n" : "") + "3;" + a + "," + b + "," + c + ";");
                    // Each written face gets its mesh number as material index, which ties face i
                    // to the i-th Material block written below.
                    xMatIds.Write((nFaces > 0 ? ",\r\n" : "") + i);
                    nFaces++;
                }

                // One material per mesh; its texture must lie in the forge's temp folder
                texPath = "NULL";
                // Any exception from the lookup, including a mesh with no materialId entry, leaves
                // texPath at "NULL", and the material is then written without a texture.
                try { texPath = arxFindMaterial(acModel.materialId[i])[0]; }
                catch { }
                // This is an X-file Material: white RGBA face colour, power 0, black specular and
                // black emissive.
                xMats.WriteLine("Material {\r\n1.0;1.0;1.0;1.0;;\r\n0.0;\r\n0.0;0.0;0.0;;\r\n0.0;0.0;0.0;;");
                if (texPath != "NULL" && texPath != "00000000" && texPath != "")
                {
                    string texName = Path.GetFileName(texPath.Replace('\\', '/'));
                    // Slashes are unified before the comparison so a texture already in the forge
                    // folder is not copied onto itself, which File.Copy would reject.
                    if (File.Exists(texPath) && texPath.Replace('\\', '/') != (forgeDir + "\\" + texName).Replace('\\', '/'))
                    {
                        File.Copy(texPath, forgeDir + "\\" + texName, true);
                    }
                    // Only the bare file name is written, which is why the texture is copied
                    // beside the .x file.
                    xMats.WriteLine("TextureFilename {\r\n\"" + texName + "\";\r\n}");
                }
                xMats.WriteLine("}");
            }

            using (StreamWriter sw = new StreamWriter(xPath, false))
            {
                // This header selects the X text format with 32-bit floats. Each list item ends in
                // ";", items are separated by ",", and ";" closes the list.
                sw.WriteLine("xof 0303txt 0032");
                sw.WriteLine("Mesh {");
                sw.WriteLine(verts.Length + ";");
                for (int i = 0; i < verts.Length; i++)
                {
                    sw.WriteLine(pos[i].X.ToString("F6", inv) + ";" + pos[i].Y.ToString("F6", inv) + ";" + pos[i].Z.ToString("F6", inv) + ";" + (i < verts.Length - 1 ? "," : ""));
                }
                // The face list ends with ";" after the last entry; if no face passed the range
                // check, the count is 0 and the list is empty.
                sw.WriteLine(";\r\n" + nFaces + ";\r\n" + xFaces + ";");
                sw.WriteLine("MeshNormals {\r\n" + verts.Length + ";");
                for (int i = 0; i < verts.Length; i++)
                {
                    Vector3 n = verts[i].normals;
                    float len = (float)Math.Sqrt(n.X * n.X + n.Y * n.Y + n.Z * n.Z);
                    // A zero-length normal is replaced with +Z to avoid dividing by zero. A normal
                    // of (3,0,4) has length 5 and becomes (0.6, 0, 0.8).
                    if (len == 0) { n = new Vector3(0.0f, 0.0f, 1.0f); len = 1; }
                    sw.WriteLine((n.X / len).ToString("F6", inv) + ";" + (n.Y / len).ToString("F6", inv) + ";" + (n.Z / len).ToString("F6", inv) + ";" + (i < verts.Length - 1 ? "," : ""));
                }
                // Normals are per vertex, so the face-normal list reuses the same vertex indices
                // as the mesh faces.
                sw.WriteLine(";\r\n" + nFaces + ";\r\n" + xFaces + ";\r\n}");
                sw.WriteLine("MeshTextureCoords {\r\n" + verts.Length + ";");
                for (int i = 0; i < verts.Length; i++)
                {
                    sw.WriteLine((verts[i].tVert.X / uvScale).ToString("F6", inv) + ";" + (verts[i].tVert.Y / uvScale).ToString("F6", inv) + ";" + (i < verts.Length - 1 ? "," : ""));
                }
                sw.WriteLine(";\r\n}");
                // The material count equals the mesh count because exactly one Material block is
                // written per mesh, even when its texture lookup failed.
                sw.WriteLine("MeshMaterialList {\r\n" + meshes.Length + ";\r\n" + nFaces + ";\r\n" + xMatIds + ";");
                sw.Write(xMats);
                sw.WriteLine("}\r\n}");
            }

            // The eye starts at (avg.X, arxYCP, avg.Z), i.e. at angle 90 on the orbit around the centre
            extent = Math.Max(vMax.X - vMin.X, Math.Max(vMax.Y - vMin.Y, vMax.Z - vMin.Z));
            // Twice the longest box side leaves the model in view, while a flat or empty model
            // falls back to radius 1. For example, a 4×2×1 box gives radius 8, eye Y avg.Y + 8 and
            // dolly limit 0.4.
            radius = extent > 0 ? 2 * extent : 1f;
            arxVertexAvg = avg;
            arxYCP = avg.Y + radius;
            arxMinRadius = radius / 20;
            // All four lights sit radius above the centre in Z. Lights 1 and 2 are offset ±radius
            // in X, and lights 3 and 4 are offset ±radius in Y.
            lOnePos = new Vector3(avg.X + radius, avg.Y, avg.Z + radius);
            lTwoPos = new Vector3(avg.X - radius, avg.Y, avg.Z + radius);
            lThreePos = new Vector3(avg.X, avg.Y + radius, avg.Z + radius);
            lFourPos = new Vector3(avg.X, avg.Y - radius, avg.Z + radius);
            return xPath;
        }

        /// <summary>
        /// Projection and a Z-up view from arxCameraPosition to the model centre.
        /// </summary>
        private void arxCamera()
        {
            // Called on every paint, so changes to the field of view, aspect ratio or position
            // take effect on the next frame. The near and far planes are fixed at 0.1 and 100000.
            arxDevice.Transform.Projection = Matrix.PerspectiveFovLH(arxCameraFoV, arxCameraAspectRatio, 0.1f, 100000.0f);
            arxDevice.Transform.View = Matrix.LookAtLH(arxCameraPosition, arxVertexAvg, new Vector3(0.0f, 0.0f, 1.0f));
        }

        /// <summary>
        /// The point at the given angle (degrees) on the circle of the given radius around centre,
        /// in the X/Y plane at centre's Z.
        /// </summary>
        private Vector3 arxUpdateCamera(float radius, float degrees, Vector3 centre)
        {
            // For example, radius 8 at 0 degrees gives (cx+8, cy, cz), and at 90 degrees gives
            // (cx, cy+8, cz).
            double angle = degrees * Math.PI / 180.0;
            return new Vector3(centre.X + radius * (float)Math.Cos(angle), centre.Y + radius * (float)Math.Sin(angle), centre.Z);
        }

        private void arxDrawMesh()
        {
            if (arxMesh == null) return;
            // A mesh whose file declares no materials is drawn as subset 0
            if (arxExtMats == null || arxExtMats.Length == 0 || arxMeshMaterials == null)
            {
                arxMesh.DrawSubset(0);
                return;
            }
            // Subset i holds the faces whose material index is i, which is mesh i in the written
            // file. arxMeshTextures is indexed in step, so it needs as many entries as
            // arxMeshMaterials.
            for (int i = 0; i < arxMeshMaterials.Length; i++)
            {
                arxDevice.Material = arxMeshMaterials[i];
                arxDevice.SetTexture(0, arxMeshTextures[i]);
                arxMesh.DrawSubset(i);
            }
        }

        #endregion

        #region Skeleton Viewer

        /// <summary>
        /// Lists skeletonStruct, which must already be filled for the selected node, as text in the
        /// tab whose title is set to parent/node.
        /// </summary>
        private void arxViewSkeleton(TreeNode tNode)
        {
            string pathName;
            string skeletonText = "";
            pathName = tNode.Name;
            tbcMain.Visible = true;
            tbcMain.Dock = DockStyle.Fill;
            tbcMain.TabPages[0].Text = tNode.Parent.Text + "/" + tNode.Text; 
            skeletonText = "Bone Count: " + skeletonStruct.Length + "\n\n";
            for (int i = 0; i < skeletonStruct.Length; i++)
            {
                skeletonText += "  Bone ID: " + skeletonStruct[i].boneID + "\n";
                skeletonText += "   Parent: " + skeletonStruct[i].parent + "\n";
                skeletonText += "Bone Name: " + skeletonStruct[i].linkTo + "\n";
                skeletonText += " Matrix:" + "\n";
                // Each bone matrix is printed one row per line at six decimals. The culture is not
                // fixed, so the decimal mark follows the system setting.
                skeletonText += "\t" + skeletonStruct[i].boneMatrix.M11.ToString("0.000000") + " " + skeletonStruct[i].boneMatrix.M12.ToString("0.000000") + " " + skeletonStruct[i].boneMatrix.M13.ToString("0.000000") + " " + skeletonStruct[i].boneMatrix.M14.ToString("0.000000") + "\n";
                skeletonText += "\t" + skeletonStruct[i].boneMatrix.M21.ToString("0.000000") + " " + skeletonStruct[i].boneMatrix.M22.ToString("0.000000") + " " + skeletonStruct[i].boneMatrix.M23.ToString("0.000000") + " " + skeletonStruct[i].boneMatrix.M24.ToString("0.000000") + "\n";
                skeletonText += "\t" + skeletonStruct[i].boneMatrix.M31.ToString("0.000000") + " " + skeletonStruct[i].boneMatrix.M32.ToString("0.000000") + " " + skeletonStruct[i].boneMatrix.M33.ToString("0.000000") + " " + skeletonStruct[i].boneMatrix.M34.ToString("0.000000") + "\n";
                skeletonText += "\t" + skeletonStruct[i].boneMatrix.M41.ToString("0.000000") + " " + skeletonStruct[i].boneMatrix.M42.ToString("0.000000") + " " + skeletonStruct[i].boneMatrix.M43.ToString("0.000000") + " " + skeletonStruct[i].boneMatrix.M44.ToString("0.000000") + "\n";
                skeletonText += "\n";
            }
            rtbTextViewer.Text = skeletonText;
        }

        #endregion

        #region Text Viewer

        private void arxViewText(TreeNode tNode, string fileExt, string gameExt)
        {
            // tNode.Name holds the file path on disk.
            string pathName = tNode.Name;
            string[] model = tNode.Tag.ToString().Split(new string[] { "," }, StringSplitOptions.None);

            tbcMain.Visible = true;
            tbcMain.Dock = DockStyle.Fill;
            rtbTextViewer.Clear();
            // RTF files are loaded with their formatting; every other extension is read as plain
            // lines.
            if (fileExt.ToLower() == "rtf")
            {
                rtbTextViewer.LoadFile(pathName);
            }
            else
            {
                // FileShare.None blocks other opens of the file until both readers are closed.
                FileStream fs = new FileStream(pathName, FileMode.Open, FileAccess.Read, FileShare.None);
                StreamReader sr = new StreamReader(fs);
                while (!sr.EndOfStream)
                {
                    // ReadLine removes "\r\n" or "\n", and one "\n" is appended per line, so
                    // Windows line breaks end up as single "\n".
                    rtbTextViewer.AppendText(sr.ReadLine());
                    rtbTextViewer.AppendText("\n");
                }
                sr.Close();
                fs.Close();
            }
            tsslProgressMessage.Text = "Viewing... " + tNode.Text;
        }

        #endregion

        #region Events

        protected override void OnPaint(PaintEventArgs e)
        {
            if (viewModel)
            {
                // The colour and depth buffers are cleared to depth 1.0 so each frame starts from
                // an empty scene.
                arxDevice.Clear(ClearFlags.Target | ClearFlags.ZBuffer, Color.CornflowerBlue, 1.0f, 0);
                arxMessage1a.arxRender(arxSprite);
                arxMessage1b.arxRender(arxSprite);
                arxMessage1c.arxRender(arxSprite);
                arxMessage1d.arxRender(arxSprite);
                arxMessage2b.arxRender(arxSprite);
                arxMessage2c.arxRender(arxSprite);
                arxMessage2d.arxRender(arxSprite);
                arxMessage2e.arxRender(arxSprite);
                arxMessage2a.arxRender(arxSprite);
                // The view is rebuilt from arxCameraPosition before the scene begins, so camera
                // moves made between paints apply to this frame.
                arxCamera();

                arxDevice.BeginScene();

                arxDrawMesh();

                arxDevice.EndScene();
                arxDevice.Present();
                // Invalidating at the end of each paint makes the next paint follow at once,
                // keeping the view redrawing while viewModel is true.
                this.Invalidate();
            }
        }
        #endregion
        #region Direct3D

        private void btnViewer_Click(object sender, EventArgs e)
        {
            if (viewModel)
            {
                pbxModelViewer.Visible = false;
                // The device is disposed before viewModel is cleared; a new device is created the
                // next time a model is viewed.
                arxDevice.Dispose();
                viewModel = false;
            }
        }

        private void arxForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Form closing is routed to arxClose.
            arxClose();
        }

        #endregion
    }
}
