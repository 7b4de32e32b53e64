/*
 * Handles the main window's events: keyboard camera and lighting control for the model viewer,
 * startup loading behind a waiting window on its own thread, export, zoom and text menu commands,
 * and tree selection that sends each node to a viewer chosen by a type code in its Tag.
 * ProcessCmdKey passes every key that no menu shortcut takes to arxForm_KeyDown, which acts only
 * while viewModel is true. The viewModel flag and arxDevice are shared: BeforeSelect and the model
 * tab switch dispose the device and clear the flag, and AfterSelect may start a viewer again, so
 * each new selection starts from the state BeforeSelect resets. The exportAll and exportAs flags
 * are set by hovering export menu items and read when an image export is clicked.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading;
using System.Windows.Forms;

using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
using Microsoft.Win32;

using ArchiveX;

using FreeImageAPI;

namespace ARchive_neXt
{
    public partial class arxForm : Form
    {
        /// <summary>
        /// Gives every key to arxForm_KeyDown first, whichever control has the focus: the tree
        /// would otherwise move its selection, and the model viewer would move the focus on an
        /// arrow key. Menu shortcuts come before both.
        /// </summary>
        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            if (base.ProcessCmdKey(ref msg, keyData)) return true;
            // A fresh KeyEventArgs is built from keyData so the SuppressKeyPress choice made by
            // the handler can be read back afterwards.
            KeyEventArgs e = new KeyEventArgs(keyData);
            arxForm_KeyDown(this, e);
            // Returning true marks the key as handled, so the focused control never receives it;
            // KeyDown sets SuppressKeyPress only in model view, so in other views keys reach the
            // focused control as usual.
            return e.SuppressKeyPress;
        }

        /// <summary>
        /// In model view, orbit and dolly keys measure the camera's distance from arxVertexAvg in
        /// the XY plane only, change arxAngle or that radius, and pass both to arxUpdateCamera; the
        /// returned position becomes the camera position and the position of all four lights.
        /// PageUp and PageDown move the camera, lights and target along Z, NumPad keys switch
        /// lights, and C switches culling.
        /// </summary>
        private void arxForm_KeyDown(object sender, KeyEventArgs e)
        {
            // http://download.microsoft.com/download/6/5/1/651a936e-0e98-485a-9136-fbf89efc931b/XNAControls.pdf

            // Camera Control Keys

            double distX = 0;
            double distY = 0;
            float radius = 0;

            Keys kc = e.KeyData;

            Vector3 newPos = new Vector3();

            if (viewModel)
            {
                // Every key is suppressed while a model is shown, including keys with no case
                // below, so ProcessCmdKey reports all of them as handled and the tree never moves
                // its selection.
                e.SuppressKeyPress = true;

                switch (kc)
                {
                    case Keys.Left: // Counter clockwise one degree orbit
                        // Example: a camera at X 300, Y 400 around a center at 0, 0 gives a radius
                        // of 500, so the camera is placed at radius 500 and angle arxAngle - 1;
                        // the camera's Z plays no part in the radius.
                        arxAngle--;
                        distX = arxCameraPosition.X - arxVertexAvg.X;
                        distY = arxCameraPosition.Y - arxVertexAvg.Y;
                        radius = (float)Math.Sqrt((distX * distX) + (distY * distY));
                        arxCameraPosition = arxUpdateCamera(radius, arxAngle, arxVertexAvg);

                        // Update the lights
                        arxDevice.Lights[0].Position = arxUpdateCamera(radius, arxAngle, arxVertexAvg);
                        arxDevice.Lights[1].Position = arxUpdateCamera(radius, arxAngle, arxVertexAvg);
                        arxDevice.Lights[2].Position = arxUpdateCamera(radius, arxAngle, arxVertexAvg);
                        arxDevice.Lights[3].Position = arxUpdateCamera(radius, arxAngle, arxVertexAvg);

                        break;
                    case Keys.Right: // Clockwise one degree orbit
                        arxAngle++;
                        distX = arxCameraPosition.X - arxVertexAvg.X;
                        distY = arxCameraPosition.Y - arxVertexAvg.Y;
                        radius = (float)Math.Sqrt((distX * distX) + (distY * distY));
                        arxCameraPosition = arxUpdateCamera(radius, arxAngle, arxVertexAvg);

                        // Update the lights
                        arxDevice.Lights[0].Position = arxUpdateCamera(radius, arxAngle, arxVertexAvg);
                        arxDevice.Lights[1].Position = arxUpdateCamera(radius, arxAngle, arxVertexAvg);
                        arxDevice.Lights[2].Position = arxUpdateCamera(radius, arxAngle, arxVertexAvg);
                        arxDevice.Lights[3].Position = arxUpdateCamera(radius, arxAngle, arxVertexAvg);

                        break;
                    case Keys.Up: // Dolly camera in 50 units, not closer than the minimum radius from the model center
                        distX = arxCameraPosition.X - arxVertexAvg.X;
                        distY = arxCameraPosition.Y - arxVertexAvg.Y;
                        radius = (float)Math.Sqrt((distX * distX) + (distY * distY));
                        // Example: with arxMinRadius at 100, a radius of 120 becomes 70 and is
                        // raised back to 100, so the camera stops at the minimum instead of
                        // passing through the center.
                        radius -= 50;

                        if (radius < arxMinRadius) radius = arxMinRadius;

                        arxCameraPosition = arxUpdateCamera(radius, arxAngle, arxVertexAvg);

                        // Update the lights
                        arxDevice.Lights[0].Position = arxUpdateCamera(radius, arxAngle, arxVertexAvg);
                        arxDevice.Lights[1].Position = arxUpdateCamera(radius, arxAngle, arxVertexAvg);
                        arxDevice.Lights[2].Position = arxUpdateCamera(radius, arxAngle, arxVertexAvg);
                        arxDevice.Lights[3].Position = arxUpdateCamera(radius, arxAngle, arxVertexAvg);

                        break;
                    case Keys.Down: // Dolly camera out 50 units
                        distX = arxCameraPosition.X - arxVertexAvg.X;
                        distY = arxCameraPosition.Y - arxVertexAvg.Y;
                        radius = (float)Math.Sqrt((distX * distX) + (distY * distY));
                        // Moving out has no upper limit; each press adds 50 to the current XY
                        // distance.
                        radius += 50;

                        arxCameraPosition = arxUpdateCamera(radius, arxAngle, arxVertexAvg);

                        // Update the lights
                        arxDevice.Lights[0].Position = arxUpdateCamera(radius, arxAngle, arxVertexAvg);
                        arxDevice.Lights[1].Position = arxUpdateCamera(radius, arxAngle, arxVertexAvg);
                        arxDevice.Lights[2].Position = arxUpdateCamera(radius, arxAngle, arxVertexAvg);
                        arxDevice.Lights[3].Position = arxUpdateCamera(radius, arxAngle, arxVertexAvg);

                        break;

                    // Move Up on Z axis
                    case Keys.PageUp:
                        // The camera, each light and the look-at target all move 50 up Z, so the
                        // view direction stays the same and the scene shifts down on screen.
                        // Because arxVertexAvg moves too, later orbits and dollies measure the
                        // radius from the raised center.
                        newPos = new Vector3();

                        arxCameraPosition.Z += 50.0f;
                        // Position returns a Vector3 value, so its Z can't be changed in place; it
                        // is copied, changed and assigned back.
                        newPos = arxDevice.Lights[0].Position;
                        newPos.Z += 50.0f;
                        arxDevice.Lights[0].Position = newPos;
                        newPos = arxDevice.Lights[1].Position;
                        newPos.Z += 50.0f;
                        arxDevice.Lights[1].Position = newPos;
                        newPos = arxDevice.Lights[2].Position;
                        newPos.Z += 50.0f;
                        arxDevice.Lights[2].Position = newPos;
                        newPos = arxDevice.Lights[3].Position;
                        newPos.Z += 50.0f;
                        arxDevice.Lights[3].Position = newPos;
                        arxVertexAvg.Z += 50.0f;

                        // The view matrix is rebuilt here with Z as the up vector, because the
                        // camera and target changed directly instead of through arxUpdateCamera.
                        arxDevice.Transform.View = Matrix.LookAtLH(arxCameraPosition, arxVertexAvg, new Vector3(0.0f, 0.0f, 1.0f));

                        break;
                    case Keys.PageDown:
                        // Mirrors PageUp with a step of -50; there is no lower bound on the
                        // height.
                        arxCameraPosition.Z -= 50.0f;
                        newPos = arxDevice.Lights[0].Position;
                        newPos.Z -= 50.0f;
                        arxDevice.Lights[0].Position = newPos;
                        newPos = arxDevice.Lights[1].Position;
                        newPos.Z -= 50.0f;
                        arxDevice.Lights[1].Position = newPos;
                        newPos = arxDevice.Lights[2].Position;
                        newPos.Z -= 50.0f;
                        arxDevice.Lights[2].Position = newPos;
                        newPos = arxDevice.Lights[3].Position;
                        newPos.Z -= 50.0f;
                        arxDevice.Lights[3].Position = newPos;
                        arxVertexAvg.Z -= 50.0f;

                        arxDevice.Transform.View = Matrix.LookAtLH(arxCameraPosition, arxVertexAvg, new Vector3(0.0f, 0.0f, 1.0f));

                        break;
                    case Keys.NumPad1: // Toggle Lights[0]
                        if (arxDevice.Lights[0].Enabled) arxDevice.Lights[0].Enabled = false;
                        else arxDevice.Lights[0].Enabled = true;

                        // Each light's status line is rebuilt from the new Enabled value and
                        // placed at a fixed offset above the viewer's bottom edge: Height - 58,
                        // -46, -32 and -20 for lights 1 to 4, with the cull mode line at -70.
                        arxMessage2b = new arxMessage(arxDevice, arxSize, FontWeight.Bold, "Courier New", "  Light 1: " + arxDevice.Lights[0].Enabled, new Point(20, pbxModelViewer.Height - 58), Color.Yellow);

                        break;
                    case Keys.NumPad2: // Toggle Lights[1]
                        if (arxDevice.Lights[1].Enabled) arxDevice.Lights[1].Enabled = false;
                        else arxDevice.Lights[1].Enabled = true;

                        arxMessage2c = new arxMessage(arxDevice, arxSize, FontWeight.Bold, "Courier New", "  Light 2: " + arxDevice.Lights[1].Enabled, new Point(20, pbxModelViewer.Height - 46), Color.Yellow);

                        break;
                    case Keys.NumPad3: // Toggle Lights[2]
                        if (arxDevice.Lights[2].Enabled) arxDevice.Lights[2].Enabled = false;
                        else arxDevice.Lights[2].Enabled = true;

                        arxMessage2d = new arxMessage(arxDevice, arxSize, FontWeight.Bold, "Courier New", "  Light 3: " + arxDevice.Lights[2].Enabled, new Point(20, pbxModelViewer.Height - 32), Color.Yellow);

                        break;
                    case Keys.NumPad4: // Toggle Lights[3]
                        if (arxDevice.Lights[3].Enabled) arxDevice.Lights[3].Enabled = false;
                        else arxDevice.Lights[3].Enabled = true;

                        arxMessage2e = new arxMessage(arxDevice, arxSize, FontWeight.Bold, "Courier New", "  Light 4: " + arxDevice.Lights[3].Enabled, new Point(20, pbxModelViewer.Height - 20), Color.Yellow);

                        break;
                    case Keys.NumPad5: // Turn all Lights on or off
                        // The choice follows the global Lighting flag, not the single lights: if
                        // any light is on, Lighting is on and one press switches all four off,
                        // while with all lights off one press switches all four on. All four
                        // status lines are rebuilt afterwards.
                        if (arxDevice.RenderState.Lighting)
                        {
                            arxDevice.RenderState.Lighting = false;
                            arxDevice.Lights[0].Enabled = false;
                            arxDevice.Lights[1].Enabled = false;
                            arxDevice.Lights[2].Enabled = false;
                            arxDevice.Lights[3].Enabled = false;
                        }
                        else
                        {
                            arxDevice.RenderState.Lighting = true;
                            arxDevice.Lights[0].Enabled = true;
                            arxDevice.Lights[1].Enabled = true;
                            arxDevice.Lights[2].Enabled = true;
                            arxDevice.Lights[3].Enabled = true;
                        }

                        arxMessage2b = new arxMessage(arxDevice, arxSize, FontWeight.Bold, "Courier New", "  Light 1: " + arxDevice.Lights[0].Enabled, new Point(20, pbxModelViewer.Height - 58), Color.Yellow);
                        arxMessage2c = new arxMessage(arxDevice, arxSize, FontWeight.Bold, "Courier New", "  Light 2: " + arxDevice.Lights[1].Enabled, new Point(20, pbxModelViewer.Height - 46), Color.Yellow);
                        arxMessage2d = new arxMessage(arxDevice, arxSize, FontWeight.Bold, "Courier New", "  Light 3: " + arxDevice.Lights[2].Enabled, new Point(20, pbxModelViewer.Height - 32), Color.Yellow);
                        arxMessage2e = new arxMessage(arxDevice, arxSize, FontWeight.Bold, "Courier New", "  Light 4: " + arxDevice.Lights[3].Enabled, new Point(20, pbxModelViewer.Height - 20), Color.Yellow);

                        break;
                    case Keys.C:
                        // Any mode other than None, Clockwise included, switches to None; only
                        // None switches to CounterClockwise. The message shows the enum name of
                        // the new mode.
                        if (arxDevice.RenderState.CullMode == Cull.None) arxDevice.RenderState.CullMode = Cull.CounterClockwise;
                        else arxDevice.RenderState.CullMode = Cull.None;
                        arxMessage2a = new arxMessage(arxDevice, arxSize, FontWeight.Bold, "Courier New", "Cull Mode: " + arxDevice.RenderState.CullMode, new Point(20, pbxModelViewer.Height - 70), Color.Yellow);
                        break;

                    default:
                        break;
                }
                // Runs after every key, handled or not, so Lighting stays on exactly while at
                // least one light is enabled: switching lights 1 to 4 off one by one turns
                // Lighting off on the fourth press, and switching any one back on turns it on
                // again.
                if (!arxDevice.Lights[0].Enabled && !arxDevice.Lights[1].Enabled && !arxDevice.Lights[2].Enabled && !arxDevice.Lights[3].Enabled) arxDevice.RenderState.Lighting = false;
                else arxDevice.RenderState.Lighting = true;
            }
        }

        /// <summary>
        /// The waiting window runs on its own thread with its own message loop, so it keeps
        /// painting and updating its label while preferences, file types, search indexes and the
        /// tree load one after another on the UI thread.
        /// </summary>
        private void arxForm_Load(object sender, EventArgs e)
        {
            DateTime t1 = DateTime.Now;

            Thread th = new Thread(() =>
            {
                waitForm = new arxWaiting();
                Application.Run(waitForm);
            });

            // The waiting form's thread must be single-threaded apartment, as a Windows Forms
            // message loop needs.
            th.SetApartmentState(ApartmentState.STA);
            th.Start();

            // Let callback thread make the form
            while (waitForm == null) Thread.Sleep(10);

            // The loop above polls every 10 ms until the other thread has assigned waitForm, so
            // the later Invoke has a form to target.
            arxWaiting.updateMessageLabel("Loading Preferences ...");

            arxLoadPrefs();

            arxWaiting.updateMessageLabel("Loading File Types ...");

            arxLoadExts();

            arxWaiting.updateMessageLabel("Loading Search Indexes ...");

            arxLoadIndex();

            // The tree is filled after preferences, file types and indexes, with the last status
            // message still showing.
            arxPopTree();

            // Created, executed forms must be Invoked by caller
            waitForm.Invoke(new Action(waitForm.Close));
            // Invoke blocks until Close has run on the waiting thread, which ends its
            // Application.Run and lets that thread finish; the form is then disposed here and the
            // field set back to null.
            waitForm.Dispose();
            waitForm = null;

            DateTime t2 = DateTime.Now;

            // The elapsed TimeSpan is shown in its default text form, for example
            // 00:00:02.3456789.
            label1.Text = (t2 - t1).ToString();

            tvwMain.BringToFront();
        }

        /// <summary>
        /// Tab 0 disposes the device and clears viewModel; tab 1 shows the model for the selected
        /// tree node through arxViewModel. Other indexes do nothing.
        /// </summary>
        private void tbcModel_SelectedIndexChanged(object sender, EventArgs e)
        {
            TabControl tbc = (TabControl)sender;

            TreeNode tn = tvwMain.SelectedNode;

            switch (tbc.SelectedIndex)
            {
                case 0: // User Viewing Mesh
                    // The guard skips disposal when viewModel is already false, as it is when
                    // BeforeSelect has disposed the device and then set the tab back to 0.
                    if (!viewModel) break;
                    viewModel = false;
                    arxDevice.Dispose();
                    break;
                case 1: // User View Skeleton
                    arxViewModel(tn);
                    break;
            }
        }

        private void tsmiAbout_Click(object sender, EventArgs e)
        {
            Form aboutForm = new arxAbout();
            aboutForm.ShowDialog();
        }

        private void tsmiExit_Click(object sender, EventArgs e)
        {
            Application.Exit();
        }

        /// <summary>
        /// The four hover handlers set exportAll and exportAs to one of their four combinations,
        /// and tsmiExportImages_Click reads both, so the last export item hovered decides the mode.
        /// </summary>
        private void tsmiExport_Click_Hover(object sender, EventArgs e)
        {
            exportAll = false;
            exportAs = false;
        }

        private void tsmiExportAll_Click_Hover(object sender, EventArgs e)
        {
            exportAll = true;
            exportAs = false;
        }

        private void tsmiExportAllAs_Click_Hover(object sender, EventArgs e)
        {
            exportAll = true;
            exportAs = true;
        }

        private void tsmiExportAs_Click_Hover(object sender, EventArgs e)
        {
            exportAll = false;
            exportAs = true;
        }

        private void tsmiExportFile_Click(object sender, EventArgs e)
        {
            TreeNode tn = tvwMain.SelectedNode;

            arxExportFile(tn);
        }

        /// <summary>
        /// Chooses the type string for arxExportImages: with exportAs set it is the clicked item's
        /// Tag; otherwise it is the selected node's Name when exportAll is set, or the first comma
        /// field of the node's Tag when not. Example: exportAll and exportAs both false and a node
        /// Tag of png,x give png.
        /// </summary>
        private void tsmiExportImages_Click(object sender, EventArgs e)
        {
            string exportType = "";
            string[] delim = { "," };
            string[] tagFields;

            ToolStripMenuItem tsmi = (ToolStripMenuItem)sender;

            // A node must be selected and have a Tag, as both are read here whichever branch is
            // taken later.
            tagFields = tvwMain.SelectedNode.Tag.ToString().Split(delim, StringSplitOptions.None);

            // An item Tag containing exp overrides the hovered exportAll: expall sets it, any
            // other such Tag clears it, while exportAs keeps its hovered value.
            if (tsmi.Tag.ToString().Contains("exp"))
            {
                if (tsmi.Tag.ToString() == "expall")
                {
                    exportAll = true;
                }
                else
                {
                    exportAll = false;
                }
            }

            if (exportAll)
            {
                if (exportAs)
                {
                    exportType = tsmi.Tag.ToString();
                }
                else
                {
                    exportType = tvwMain.SelectedNode.Name;
                }
            }
            else
            {
                if (exportAs)
                {
                    exportType = tsmi.Tag.ToString();
                }
                else
                {
                    exportType = tagFields[0];
                }
            }

            arxExportImages(exportType);
        }

        private void tsmiExportModels_Click(object sender, EventArgs e)
        {
            string exportType = "";

            ToolStripMenuItem tsmi = (ToolStripMenuItem)sender;

            exportType = tsmi.Tag.ToString();

            arxExportModels(exportType);
        }

        private void tsmiExportSkeleton_Click(object sender, EventArgs e)
        {
            string exportType;

            ToolStripMenuItem tsmi = (ToolStripMenuItem)sender;

            // The type is lowercased here, unlike model export, which passes the item's Tag
            // unchanged.
            exportType = tsmi.Tag.ToString().ToLower();

            arxExportSkeletons(exportType);
        }

        private void tsmiPrefs_Click(object sender, EventArgs e)
        {
            Form prefsForm = new arxPrefs();
            prefsForm.ShowDialog();

            // reload is read only after the modal dialog closes; when it is set the tree is
            // cleared and preferences loaded again, and the flag is cleared so later dialogs
            // reload only if it is set again.
            if (reload)
            {
                tvwMain.Nodes.Clear();

                arxLoadPrefs();

                reload = false;
            }
        }

        private void tsmiWordWrap_Click(object sender, EventArgs e)
        {
            ToolStripMenuItem tsmiWrap = (ToolStripMenuItem)sender;
            // Checked is read after the click, so WordWrap follows the state the item shows.
            bool bCheck = tsmiWrap.Checked;

            if (bCheck)
            {
                rtbTextViewer.WordWrap = true;
            }
            else
            {
                rtbTextViewer.WordWrap = false;
            }
        }

        private void tsmiZoom_Click(object sender, EventArgs e)
        {
            ToolStripMenuItem tsmiZoom = (ToolStripMenuItem)sender;
            // The factor comes from the item's Tag and the base size from the status labels, with
            // the width label's first two characters dropped. Example: a factor of 0.5 with 512
            // high and 256 wide gives 256 by 128; casts truncate, so 1.5 times 333 gives 499.
            float fZoom = Convert.ToSingle(tsmiZoom.Tag.ToString());
            int height = (int)(Convert.ToInt32(tsslImgHeight.Text) * fZoom);
            int width = (int)(Convert.ToInt32(tsslImgWidth.Text.Substring(2)) * fZoom);

            // Every item in cmsZoom must be a ToolStripMenuItem for this cast; all are unchecked
            // so only the chosen level shows a check.
            foreach (ToolStripMenuItem tsmiTemp in cmsZoom.Items)
            {
                tsmiTemp.Checked = false;
            }

            tsmiZoom.Checked = true;

            tsddZoom.Text = "Zoom " + tsmiZoom.Text;

            // showImg is loaded again from the shown file, so each zoom starts from the original
            // pixels, rescaled in place and then shown, and the picture box is centred in the
            // panel. The position is clamped at 0 so an image larger than the panel starts at the
            // top left corner.
            showImg.Dispose();
            showImg = FreeImageBitmap.FromFile(imgFile);
            showImg.Rescale(width, height, FREE_IMAGE_FILTER.FILTER_BOX);

            // The old picture is disposed only after the new one is assigned, so the picture box
            // never holds a disposed image.
            Image shownImage = pbxImageViewer.Image;
            pbxImageViewer.Image = (Bitmap)showImg;
            if (shownImage != null) shownImage.Dispose();
            // Example: a panel 800 wide and an image 400 wide give a Left of 200; an image 1024
            // wide gives -112, which is raised to 0 below.
            pbxImageViewer.Left = (spcMain.Panel2.Width - showImg.Width) / 2;
            pbxImageViewer.Top = (spcMain.Panel2.Height - showImg.Height) / 2;

            if (pbxImageViewer.Left < 0) pbxImageViewer.Left = 0;
            if (pbxImageViewer.Top < 0) pbxImageViewer.Top = 0;
        }

        private void tvwMain_AfterSelect(object sender, TreeViewEventArgs e)
        {
            string ext = "";
            string op = "";
            string[] delim = { "," };
            string[] odelim = { "." };
            string[] tagFields;

            TreeNode tnHold;
            TreeNode tn = e.Node;

            // The type code is the second comma field when the Tag has more than two fields,
            // otherwise the first: a Tag of a,dds,b gives dds and dds,b gives dds.
            tagFields = tn.Tag.ToString().Split(delim, StringSplitOptions.None);

            if (tagFields.Length > 2) op = tagFields[1];
            else op = tagFields[0];

            // ext is used only to split the mdl_s case below.
            ext = common.returnExtension(tn);

            tnHold = common.returnRoot(tn);

            switch (op.ToLower())
            {
                case "bik":
                case "bk2":
                    // The machine-wide SOFTWARE key is scanned for a subkey whose name contains
                    // the player vendor's name; only then is the node Name, used as a file path,
                    // opened through the shell with Process.Start.
                    RegistryKey softKey = Registry.LocalMachine.OpenSubKey("SOFTWARE");
                    string[] sSKeys = softKey.GetSubKeyNames();
                    softKey.Close();

                    if (sSKeys.Any(s => s.Contains("RAD Game Tools")))
                    {
                        Process.Start(e.Node.Name);
                    }
                    else
                    {
                        MessageBox.Show("You need to have 'RAD Game Tools' installed to view BIK or BK2 videos.", "Bink Video Player Not Installed", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                    }

                    break;
                // These codes are handled as images and passed with the type code to arxViewImage.
                case "a2b7e917":
                case "245f5ca5":
                case "53cec390":
                case "bmp":
                case "dds":
                case "dds_2":
                case "ico":
                case "jpg":
                case "png":
                case "tga":
                    arxViewImage(e.Node, op);
                    break;
                case "mtl":
                    // The material is read before it is shown, since the view follows the read.
                    arxReadMaterial(e.Node);
                    arxViewMaterial(e.Node);
                    break;
                case "415d9568":
                case "hdmdl":
                case "mdl":
                case "mdl_2":
                case "mdl_s":
                    if (op.ToLower() != "mdl_s")
                    {
                        // The model is read again on every view: acModel is shared, and the
                        // overlay counts and the exports read it (arxReadModel parses the
                        // original Tag that a first view kept in ImageKey).
                        arxReadModel(e.Node);

                        arxViewModel(e.Node);
                    }
                    else
                    {
                        // For mdl_s nodes four extensions only show a message; every other
                        // extension is read and shown like the other model types.
                        switch (ext)
                        {
                            case "act":
                            case "acs":
                            case "pop":
                            case "tfs":
                                MessageBox.Show("Not yet implemented!", "Not Yet Implemented", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                                break;
                            default:
                                arxReadModel(e.Node);
                                arxViewModel(e.Node);
                                break;
                        }
                    }

                    break;
                case "pdf":
                    try
                    {
                        // Any exception from Process.Start, such as no program registered for the
                        // file, is caught and shown as a missing viewer message.
                        System.Diagnostics.Process.Start(e.Node.Name);
                    }
                    catch
                    {
                        MessageBox.Show("You need to have a PDF viewer installed.", "PDF Viewer Missing", MessageBoxButtons.OK, MessageBoxIcon.Stop);
                    }

                    break;
                case "skel":
                    arxReadSkeleton(e.Node);

                    // notYetImplemented is read right after arxReadSkeleton, and the skeleton view
                    // is skipped when it is set.
                    if(!notYetImplemented) arxViewSkeleton(e.Node);

                    break;
                case "ini":
                case "rtf":
                case "txt":
                case "xml":
                    // Text types pass both the type code and the extension to arxViewText.
                    arxViewText(e.Node, op, ext);
                    break;
                default:
                    // Unknown types do nothing, so the viewers hidden by BeforeSelect stay hidden.
                    break;
            }
        }

        private void tvwMain_BeforeExpand(object sender, TreeViewCancelEventArgs e)
        {
            arxBeforeExpand(e.Node);
        }

        private void tvwMain_BeforeSelect(object sender, TreeViewCancelEventArgs e)
        {
            // Runs before AfterSelect, so every viewer starts from this reset state: device
            // disposed, viewers hidden, zoom back to 100 percent, word wrap off, status labels
            // hidden and progress cleared.
            rtbRSSTestBox.Visible = false;

            if (viewModel)
            {
                // The flag is cleared before the device is disposed, so the tab reset below and
                // later key presses see no model view.
                viewModel = false;
                arxDevice.Dispose();
            }

            foreach (ToolStripMenuItem tsmiTemp in cmsZoom.Items)
            {
                tsmiTemp.Checked = false;
            }

            pbxImageViewer.Visible = false;
            pbxModelViewer.Visible = false;
            rtbTextViewer.Clear();
            rtbTextViewer.WordWrap = false;
            tbcMain.Visible = false;
            // The model tab is set back to 0 while viewModel is already false. This can raise
            // tbcModel_SelectedIndexChanged, which then leaves the disposed device alone.
            tbcModel.SelectedIndex = 0;
            tbcModel.Visible = false;
            tsddZoom.Text = "Zoom 100%";
            tsddZoom.Visible = false;
            tsmi100.Checked = true;
            tsmiWordWrap.Checked = false;
            tsslImgHeight.Visible = false;
            tsslImgWidth.Visible = false;
            tsslProgressMessage.Text = "";
            // The progress bar is reset to 0 of 100, ready for the next load.
            tspbProgress.Maximum = 100;
            tspbProgress.Value = 0;
        }

        private void tvwMain_NodeMouseClick(object sender, TreeNodeMouseClickEventArgs e)
        {
            TreeNode tn = e.Node;
            // Setting SelectedNode on any mouse click, right clicks included, makes commands that
            // read tvwMain.SelectedNode act on the clicked node.
            tvwMain.SelectedNode = e.Node;
        }

        protected override void Dispose(bool disposing)
        {
            // Releases the designer's component container along with the form.
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
