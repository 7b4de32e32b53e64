/*
 * Parses game archive files and single assets into shared static state on arxForm and into the
 * TreeView. readForge reads a file that starts with a "scimitar" signature and fills
 * arxForm.fileStructs by following a chain of index tables. expandDatafile decompresses chained
 * block sections into a .acr file under arxForm.tempDir, and readDatafile reads such a file into
 * arxForm.dataStructs or into one child node. The asset readers take a node whose Tag holds
 * comma-separated fields, with a byte offset in field 2, and open the unpacked file named from the
 * node's ancestors. They then write a DDS file or fill matStruct, acModel or skeletonStruct, and
 * report most problems in message boxes rather than by throwing.
 */
using System;
using System.Text;
using System.Windows.Forms;
using System.IO;
using ArchiveX;
using Microsoft.DirectX;

namespace ARchive_neXt
{
    /// <summary>
    /// Holds static methods only. Every result goes through static arxForm fields or through
    /// properties of the node passed in, so each reader overwrites what the previous call of that
    /// reader stored.
    /// </summary>
    class AssetReader2
    {
        /// <summary>
        /// Resolves both paths to absolute form, so ".." segments taken from node text collapse
        /// before the prefix test. The backslash added to the base stops a sibling such as tempDir
        /// + "X" from matching. Case is ignored, as it is in Windows paths. Example: tempDir "C:\t"
        /// and path "C:\t\..\x.dds" give base "C:\t\" and full "C:\x.dds", so the result is false.
        /// </summary>
        private static bool isInsideTempDir(string path)
        {
            string basePath = Path.GetFullPath(arxForm.tempDir + "\\");
            string fullPath = Path.GetFullPath(path);
            return fullPath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Copies one texture entry out of an unpacked container into a standalone DDS file and
        /// then retags the node. On success the old Tag moves to ImageKey and Tag becomes
        /// "parentName,destPath", which has no offset field, so later calls that read field 2 need
        /// a node that has not been converted yet. findMaterial checks for the DDS file before
        /// calling here. The method returns the DDS path, or "" when the read failed or the output
        /// path resolves outside tempDir.
        /// </summary>
        internal static string createDDS(TreeNode tNode)
        {
            // Set by a read failure or by a rejected output path; it skips the write step and
            // makes the method return "" without retagging the node.
            bool errFound = false;

            byte[] data = new byte[0];

            int width = 0;
            int height = 0;
            int dxt = 0;
            int mipCount = 0;
            int size = 0;

            long pointer = 0;

            string ext = "";
            string src = "";
            string dest = "";

            // Each one-character string becomes a single char written below. dxtHeader is only a
            // placeholder until it is replaced by common.returnDXT.
            string[] header = new string[] { "D", "D", "S", " " };
            string[] dxtHeader = new string[] { "D", "X" };

            string[] del = new string[] { "," };

            ext = common.returnExtension(tNode);

            string[] tempData;
            TreeNode inForge = common.returnRoot(tNode);

            // StringSplitOptions.None keeps empty fields, so the indexes stay positional: field 1
            // gives the output extension and field 2 gives the entry's byte offset in the unpacked
            // file.
            tempData = tNode.Tag.ToString().Split(del, System.StringSplitOptions.None);

            // The source file is named after the grandparent node, with the extension from
            // common.returnExtension, inside a folder named after the great-grandparent. Example:
            // path A > B > C > "tex" with Tag "x,DDS,100" gives src tempDir\A\B.<ext> and dest
            // tempDir\A\tex.DDS.
            src = arxForm.tempDir + "\\" + tNode.Parent.Parent.Parent.Text + "\\" + tNode.Parent.Parent.Text + "." + ext;
            dest = arxForm.tempDir + "\\" + tNode.Parent.Parent.Parent.Text + "\\" + tNode.Text + "." + tempData[1];

            // Skips 11 fixed bytes after the stored offset, so an offset of 100 starts the width
            // read at byte 111.
            pointer = Convert.ToInt64(tempData[2]) + 11;

            // The stream is opened outside the try with no sharing, so a missing or locked file
            // throws to the caller instead of showing the message box below.
            FileStream inFile = new FileStream(src, FileMode.Open, FileAccess.Read, FileShare.None);
            BinaryReader inReader = new BinaryReader(inFile);

            try
            {
                // The layout relative to the start P is: width at P, height at P+4, 4 bytes
                // skipped, dxt at P+12, 8 skipped, mipCount at P+24, 48 skipped, data size at
                // P+76, and pixel bytes from P+80.
                inReader.BaseStream.Position = pointer;
                width = inReader.ReadInt32();
                height = inReader.ReadInt32();
                inReader.BaseStream.Position += 4;
                dxt = inReader.ReadInt32();
                inReader.BaseStream.Position += 8;
                mipCount = inReader.ReadInt32();
                inReader.BaseStream.Position += 48;
                size = inReader.ReadInt32();

                // ReadBytes stops at end of stream without throwing, so data can hold fewer than
                // size bytes.
                data = inReader.ReadBytes(size);
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error reading the image file!\n\n" + ex.Message + "\n\n" + ex.StackTrace, "Image Read Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                errFound = true;
            }

            // Closed after the try, so the file is released whether or not the read failed.
            inReader.Close();
            inFile.Close();

            // Node text goes into dest unchecked, so the resolved path is tested here before
            // anything is created.
            if (!isInsideTempDir(dest))
            {
                errFound = true;
                MessageBox.Show("Error writing the image file!\n\nInvalid output path: " + dest, "Image Write Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }

            if (!errFound)
            {
                // FileMode.Create truncates an existing DDS of the same name.
                FileStream outFile = new FileStream(dest, FileMode.Create, FileAccess.Write, FileShare.None);
                BinaryWriter outWriter = new BinaryWriter(outFile);

                try
                {
                    // BinaryWriter.Write(char) uses the writer's UTF-8 encoding, so each ASCII
                    // letter takes one byte and the magic takes 4 bytes.
                    for (int i = 0; i < header.Length; i++)
                    {
                        outWriter.Write(Convert.ToChar(header[i]));
                    }

                    // Each int literal is written as a 4-byte little-endian value in DDS header
                    // field order. Height comes before width, as in that layout.
                    outWriter.Write(0x7C);
                    outWriter.Write(0xA1007);
                    outWriter.Write(height);
                    outWriter.Write(width);
                    outWriter.Write(size);
                    outWriter.Write(0);
                    outWriter.Write(mipCount);
                    // Eleven reserved zero fields, 44 bytes.
                    for (int i = 0; i < 11; i++)
                    {
                        outWriter.Write(0);
                    }
                    outWriter.Write(0x20);
                    // dxt values 0 and 7 get one pixel-format flag value and every other dxt value
                    // gets the other.
                    if (dxt == 0 || dxt == 7)
                    {
                        outWriter.Write(0x40);
                    }
                    else
                    {
                        outWriter.Write(0x4);
                    }

                    // These characters fill the four-byte format-code slot, so the fields after it
                    // stay at their DDS positions only when common.returnDXT returns four
                    // one-character entries.
                    dxtHeader = common.returnDXT(dxt);
                    for (int i = 0; i < dxtHeader.Length; i++)
                    {
                        outWriter.Write(Convert.ToChar(dxtHeader[i]));
                    }

                    // The five zero fields finish the pixel-format block, and the four zeros after
                    // the capability value finish the header.
                    for (int i = 0; i < 5; i++)
                    {
                        outWriter.Write(0);
                    }
                    outWriter.Write(0x401008);
                    for (int i = 0; i < 4; i++)
                    {
                        outWriter.Write(0);
                    }

                    // With a four-byte format code the header is 4 magic bytes plus 124 bytes: 28
                    // for the seven leading ints, 44 reserved, 8 for the pixel-format size and
                    // flags, 4 code, 20 zeros, 4 caps and 16 zeros. The pixel data therefore
                    // starts at byte 128.
                    outWriter.Write(data);
                }
                catch (Exception ex)
                {
                    // A write failure is only shown. errFound stays false, so the node is still
                    // retagged and dest is still returned.
                    MessageBox.Show("Error writing the image file!\n\n" + ex.Message + "\n\n" + ex.StackTrace, "Image Write Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }

                outWriter.Flush();
                outWriter.Close();
                outFile.Close();
            }

            if (errFound)
            {
                return "";
            }

            // The old comma-separated Tag is kept in ImageKey before Tag is overwritten with the
            // parent's Name and the new file path.
            tNode.ImageKey = tNode.Tag.ToString();
            tNode.Tag = tNode.Parent.Name + "," + dest;

            return (dest);
        }

        /// <summary>
        /// Decompresses a chain of sections, starting at the offset in Tag field 0 of strPath, into
        /// tempDir\&lt;parent text&gt;\&lt;name&gt;.acr. Each section starts with an 8-byte marker
        /// and lists its blocks, and each block is decompressed with Archive_XLZO when its stored
        /// size differs from its output size. On success the node's Tag becomes 0, its Name becomes
        /// "acr" and its first child node is removed. Errors are shown and leave the node
        /// unchanged.
        /// </summary>
        internal static void expandDatafile(string strPath, TreeNode tNode)
        {
            Archive_XLZO xlzo = new Archive_XLZO();

            int pgCount, pNodes;
            long pointer;
            string fName = "";
            string temp = "";
            string fPath = "";
            FileStream outFile = null;

            string[] del = new string[] { "," };
            string[] tempData = tNode.Tag.ToString().Split(del, System.StringSplitOptions.None);
            
            pointer = Convert.ToInt64(tempData[0]);

            // Unlike the asset readers, this one lets other readers share the file while it is
            // open.
            FileStream inFile = new FileStream(strPath, FileMode.Open, FileAccess.Read, FileShare.Read);
            BinaryReader inReader = new BinaryReader(inFile);

            // In preload mode no wait form is shown, so message and progress updates are skipped.
            if (!arxForm.preLoad)
            {
                arxWaiting.updateMessageLabel("Decompressing datafile ...");
            }

            try
            {
                // The Int32 at offset+440 counts 8-byte entries to skip before the first marker.
                // Example: offset 1000 and count 3 read the count at 1440 and the marker at 1468.
                inReader.BaseStream.Position = pointer + 440;
                pNodes = inReader.ReadInt32();
                inReader.BaseStream.Position += pNodes * 8;
                // X8 prints at least eight hex digits of the 64-bit value, and the PadLeft to 16
                // makes smaller values line up digit for digit with the 16-character marker
                // string.
                temp = (string.Format("{0:X8}", inReader.ReadInt64())).PadLeft(16, '0');

                // Without the marker the method closes the wait form and both streams itself and
                // returns, so nothing is written and the node stays as it was.
                if (temp != "1004FA9957FBAA33")
                {
                    if (!arxForm.preLoad)
                    {
                        // Invoke runs Close on the thread that owns the wait form, which matters
                        // when this method runs off the UI thread.
                        arxForm.waitForm.Invoke(new Action(arxForm.waitForm.Close));
                        arxForm.waitForm.Dispose();
                        arxForm.waitForm = null;
                    }

                    inReader.Close();
                    inFile.Close();

                    MessageBox.Show("This is not a compressed DATAFILE, and its contents are unknown.", "Not a Compressed DATAFILE", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    return;
                }

                // One pass per section. The next 8 bytes, read after the blocks, decide whether
                // another section follows. Reaching end of stream throws into the catch instead,
                // after the .acr file already holds the earlier sections.
                while (temp == "1004FA9957FBAA33")
                {
                    // The section header holds 2 skipped bytes, the algorithm byte passed to
                    // Decompress, then three Int16 values. Only the block count drives the reads
                    // below.
                    inReader.BaseStream.Position += 2;
                    byte algorithm = inReader.ReadByte();

                    short chCount, chCheck, chSize;
                    chSize = inReader.ReadInt16();
                    chCheck = inReader.ReadInt16();
                    chCount = inReader.ReadInt16();

                    // Each table entry holds two UInt16 values, uncompressed size first. A
                    // negative count makes these allocations throw into the catch.
                    ushort[] blockSizes = new ushort[chCount];
                    ushort[] uncompBlockSizes = new ushort[chCount];
                    for (int i = 0; i < chCount; i++)
                    {
                        uncompBlockSizes[i] = inReader.ReadUInt16();
                        blockSizes[i] = inReader.ReadUInt16();
                    }

                    // The name is taken from the node only on the first pass, so every section
                    // appends to the same file.
                    if (fName == "")
                    {
                        fName = tNode.Text;
                    }

                    fName = common.returnFilename(fName);
                    
                    // Both the output file and its folder have to resolve inside tempDir. A
                    // failure throws an IOException, which the catch below shows.
                    fPath = arxForm.tempDir + "\\" + tNode.Parent.Text + "\\" + fName + ".acr";
                    if (!isInsideTempDir(fPath) || !isInsideTempDir(arxForm.tempDir + "\\" + tNode.Parent.Text + "\\"))
                    {
                        throw new IOException("Invalid output path: " + fPath);
                    }
                    if (!Directory.Exists(arxForm.tempDir + "\\" + tNode.Parent.Text))
                    {
                        Directory.CreateDirectory(arxForm.tempDir + "\\" + tNode.Parent.Text);
                    }

                    pgCount = 0;

                    // Append mode lets each section continue the same file. An .acr left from an
                    // earlier run is extended rather than replaced.
                    outFile = new FileStream(fPath, FileMode.Append, FileAccess.Write, FileShare.None);
                    BinaryWriter outReader = new BinaryWriter(outFile);

                    for (int i = 0; i < chCount; i++)
                    {
                        byte[] tempStorage = new byte[blockSizes[i]];
                        byte[] blockStorage = new byte[uncompBlockSizes[i]];

                        // Each block starts with a 4-byte value that is read here and not used
                        // afterwards.
                        int chCheck2 = inReader.ReadInt32();
                        tempStorage = inReader.ReadBytes(blockSizes[i]);

                        // Equal sizes mark a stored block, which is copied unchanged. Otherwise
                        // the algorithm byte and the expected output length go to Decompress.
                        if (blockSizes[i] != uncompBlockSizes[i])
                        {
                            blockStorage = xlzo.Decompress((short)algorithm, tempStorage, uncompBlockSizes[i]);
                        }
                        else
                        {
                            blockStorage = tempStorage;
                        }

                        outReader.Write(blockStorage);

                        // After every pgRefresh blocks, except on the last block, progress is
                        // reported on a 0–360 scale. Example: 100 blocks and pgRefresh 10 report
                        // 10/100 × 360 = 36 after the tenth block. The counter restarts for each
                        // section.
                        if (arxForm.pgMeter)
                        {
                            pgCount++;
                            if (pgCount == arxForm.pgRefresh && i + 1 != chCount)
                            {
                                int pgVal = (int)(((double)(i + 1) / (double)chCount) * 360);

                                if (arxForm.waitForm != null)
                                {
                                    arxWaiting.updateProgress(pgVal);
                                }

                                pgCount = 0;
                            }
                        }

                    }

                    // The marker for the next section is read before the output is closed, because
                    // it is the loop condition.
                    temp = (string.Format("{0:X8}", inReader.ReadInt64())).PadLeft(16, '0');

                    outReader.Flush();
                    outReader.Close();
                    outFile.Close();
                }

                // This code runs only after every section was written without an exception, so a
                // failed expansion leaves the placeholder child and the old Tag in place.
                tNode.Tag = 0;
                tNode.Name = "acr";
                tNode.Nodes.RemoveAt(0);
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error expanding DATAFILE\n\n" + ex.Message + "\n\n" + ex.StackTrace, "DATAFILE Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                // The output may still be open when a block failed mid-section, so it is closed
                // here. The input is closed after the catch.
                if (outFile != null)
                {
                    outFile.Close();
                }
            }

            inReader.Close();
            inFile.Close();
        }

        /// <summary>
        /// Looks up the texture set referenced by a material entry and resolves up to three texture
        /// references to DDS file paths. Lookups search every descendant of the root node returned
        /// by common.returnRoot. Each of the three results is a DDS path, "NULL" when nothing was
        /// found, "00000000" for an empty reference, or "" when createDDS failed.
        /// arxForm.arxTexSetName is set when the set itself is found.
        /// </summary>
        internal static string[] findMaterial(TreeNode tNode)
        {
            long pointer;
            string src, temp;
            string unpack = "";
            string texSetID = "";
            // These defaults stay in place when the texture-set node is not found.
            string[] texSetRef = new string[] { "NULL", "NULL", "NULL" };

            string[] del = new string[] { "," };

            unpack = common.returnExtension(tNode);

            string[] tempData;
            TreeNode inForge = common.returnRoot(tNode);

            TreeNode[] texID = new TreeNode[3];

            tempData = tNode.Tag.ToString().Split(del, System.StringSplitOptions.None);

            src = arxForm.tempDir + "\\" + tNode.Parent.Parent.Parent.Text + "\\" + tNode.Parent.Parent.Text + "." + unpack;

            // The texture-set id sits 19 bytes past the material entry's stored offset.
            pointer = Convert.ToInt64(tempData[2]) + 19;

            TreeNode[] foundResults;
            FileStream inFile = new FileStream(src, FileMode.Open, FileAccess.Read, FileShare.None);
            BinaryReader inReader = new BinaryReader(inFile);

            try
            {
                inReader.BaseStream.Position = pointer;

                // X4 prints at least four hex digits and PadLeft fills to eight, matching the
                // 8-digit node names. Example: 0x1A2B gives "1A2B" and then "00001A2B". Negative
                // values already print eight digits.
                texSetID = (string.Format("{0:X4}", inReader.ReadInt32())).PadLeft(8, '0');

                // Nodes.Find with true compares the key with each node's Name at any depth, and
                // only the first match is used.
                foundResults = inForge.Nodes.Find(texSetID, true);
                if (foundResults.Length != 0)
                {
                    arxForm.arxTexSetName = foundResults[0].Text;
                    tempData = foundResults[0].Tag.ToString().Split(del, System.StringSplitOptions.None);

                    // The texture ids start 13 bytes past the set's offset, which is applied to
                    // the stream already open for this material's file. Each id is followed by 2
                    // skipped bytes, so the ids sit at +13, +19 and +25.
                    pointer = Convert.ToInt64(tempData[2]) + 13;

                    inReader.BaseStream.Position = pointer;

                    for (int i = 0; i < 3; i++)
                    {
                        texSetRef[i] = (string.Format("{0:X4}", inReader.ReadInt32())).PadLeft(8, '0');
                        inReader.BaseStream.Position += 2;
                    }

                    for (int i = 0; i < 3; i++)
                    {
                        // A zero id means the slot has no texture, so it keeps "00000000" and no
                        // lookup is made.
                        if (texSetRef[i] != "00000000" && texSetRef[i] != "NULL")
                        {
                            foundResults = inForge.Nodes.Find(texSetRef[i], true);

                            if (foundResults.Length != 0)
                            {
                                foundResults = inForge.Nodes.Find(texSetRef[i], true);

                                if (foundResults.Length != 0)
                                {
                                    // The slot now holds the texture node's display text, and the
                                    // node is kept so that its ancestors can give the folder
                                    // below.
                                    texSetRef[i] = foundResults[0].Text;
                                    texID[i] = foundResults[0];
                                }
                                else
                                {
                                    texSetRef[i] = "NULL";
                                }
                            }
                            else
                            {
                                texSetRef[i] = "NULL";
                            }
                        }
                    }
                }
            }
            finally
            {
                inReader.Close();
                inFile.Close();
            }

            // This runs after the file is closed, because createDDS opens container files itself
            // with no sharing. An existing DDS under the texture node's great-grandparent folder
            // is reused; otherwise createDDS builds one.
            for (int i = 0; i < 3; i++)
            {
                if (texSetRef[i] != "NULL" && texSetRef[i] != "00000000")
                {
                    temp = arxForm.tempDir + "\\" + texID[i].Parent.Parent.Parent.Text + "\\" + texSetRef[i] + ".DDS";
                    if (!File.Exists(temp))
                    {
                        texSetRef[i] = createDDS(texID[i]);
                    }
                    else
                    {
                        texSetRef[i] = temp;
                    }
                }
            }

            return (texSetRef);
        }

        /// <summary>
        /// Reads the header of an expanded .acr file. A leading count of 0 means a single asset: a
        /// child node is added with a four-character type key and a context menu chosen from that
        /// key. Otherwise arxForm.dataStructs is rebuilt from an id table and the record list after
        /// it. Errors are shown, not thrown.
        /// </summary>
        internal static void readDatafile(string strPath, TreeNode tNode)
        {
            byte[] nameData = new byte[1];
            // The node's ImageIndex is used as the forge id stored in every record.
            int forgeID = tNode.ImageIndex;

            if (File.Exists(strPath))
            {
                int pgCount;
                short numP;
                FileStream inFile = new FileStream(strPath, FileMode.Open, FileAccess.Read, FileShare.None);
                BinaryReader inReader = new BinaryReader(inFile);

                if (!arxForm.preLoad)
                {
                    arxWaiting.updateMessageLabel("Reading datafile information ...");
                }

                try
                {
                    numP = inReader.ReadInt16();

                    if (numP == 0)
                    {
                        ContextMenuStrip tempMenu = new ContextMenuStrip();

                        string searchResult = "";
                        string currPath = "";

                        string[] del = new string[] { "\\", "." };
                        string[] searchPath;

                        TreeNode tempNode = tNode;

                        for (int i = 0; i < 4; i++)
                        {
                            // ReadChar decodes UTF-8, so ASCII type letters take one byte each and
                            // the key takes 4 bytes.
                            searchResult = searchResult + inReader.ReadChar();
                        }

                        // The second-to-last segment is the file's base name. Example:
                        // "C:\t\F\abc.acr" splits into C:, t, F, abc and acr, giving "abc".
                        searchPath = strPath.Split(del, System.StringSplitOptions.None);

                        currPath = searchResult;
                        // The key becomes the child's Name and the base name its Text, so the
                        // switch below and later Find calls look at the key.
                        tempNode.Nodes.Add(searchResult, searchPath[searchPath.Length - 2]);
                        tempNode.LastNode.Tag = currPath;

                        // Only the listed keys get a dedicated menu; any other key falls back to
                        // the export menu.
                        switch (tempNode.LastNode.Name)
                        {
                            case "DDS":
                                tempMenu = arxForm.arxImages;
                                break;
                            case "MDL":
                            case "MDL_2":
                                tempMenu = arxForm.arxModels;
                                break;
                            case "SKEL":
                                tempMenu = arxForm.arxSkeletons;
                                break;
                            default:
                                tempMenu = arxForm.arxExport;
                                break;
                        }

                        tempNode.LastNode.ContextMenuStrip = tempMenu;
                    }
                    else
                    {
                        short unCount = 0;

                        pgCount = 0;

                        string[] tempID = new string[numP];
                        // The whole array is replaced, so records from a previously read datafile
                        // are dropped.
                        arxForm.dataStructs = new arxForm.acDataStruct[numP];

                        for (int i = 0; i < numP; i++)
                        {
                            // Each id table entry is 10 bytes: a 4-byte id formatted like the node
                            // names, then 6 skipped bytes.
                            tempID[i] = (string.Format("{0:X4}", inReader.ReadInt32())).PadLeft(8, '0');
                            inReader.BaseStream.Position += 6;
                            if (arxForm.pgMeter)
                            {
                                pgCount++;
                                if (pgCount == arxForm.pgRefresh && i + 1 != numP)
                                {
                                    // pgCount is not reset between this loop and the record loop,
                                    // so one refresh interval can span both loops.
                                    int pgVal = (int)(((double)(i + 1) / (double)numP) * 360);

                                    if (arxForm.waitForm != null)
                                    {
                                        arxWaiting.updateProgress(pgVal);
                                    }

                                    pgCount = 0;
                                }
                            }
                        }

                        // The Int32 gives the length of a block that is skipped without being
                        // read.
                        int sizeP = inReader.ReadInt32();

                        inReader.BaseStream.Position += sizeP;
                        for (int i = 0; i < numP; i++)
                        {
                            arxForm.dataStructs[i] = new arxForm.acDataStruct();
                            arxForm.dataStructs[i].forgeID = forgeID;
                            arxForm.dataStructs[i].dsFileID = tempID[i];
                            // Each record holds three Int32 values, data id, data size and name
                            // length, followed by that many name bytes.
                            arxForm.dataStructs[i].dsDataID = inReader.ReadInt32();
                            arxForm.dataStructs[i].dsDataSize = inReader.ReadInt32();
                            arxForm.dataStructs[i].dsFileNameSize = inReader.ReadInt32();

                            arxForm.dataStructs[i].dsFileName = "";
                            for (int j = 0; j < arxForm.dataStructs[i].dsFileNameSize; j++)
                            {
                                // The name is decoded one byte at a time through ASCII, which
                                // turns bytes above 127 into '?'.
                                nameData[0] = inReader.ReadByte();
                                arxForm.dataStructs[i].dsFileName = arxForm.dataStructs[i].dsFileName +
                                    Encoding.ASCII.GetString(nameData);
                            }

                            // Empty names are numbered in the order they appear: Unnamed_0000,
                            // Unnamed_0001 and so on.
                            if (arxForm.dataStructs[i].dsFileName == "")
                            {
                                arxForm.dataStructs[i].dsFileName = "Unnamed_" + unCount.ToString().PadLeft(4, '0');
                                unCount++;
                            }

                            arxForm.dataStructs[i].dsFileName = common.returnFilename(arxForm.dataStructs[i].dsFileName);

                            // The stored pointer is one byte before the flag byte read next: the
                            // last name byte, or the last byte of the length field when the name
                            // is empty.
                            arxForm.dataStructs[i].dsDataPointer = inReader.BaseStream.Position - 1;

                            // A flag of 1 adds a table: 3 skipped bytes, a count, then 12 bytes
                            // per entry. Example: a count of 2 skips 3 + 4 + 24 = 31 bytes after
                            // the flag.
                            byte tempByte = inReader.ReadByte();
                            if (tempByte == 1)
                            {
                                inReader.BaseStream.Position += 3;

                                int tempCount = inReader.ReadInt32();

                                inReader.BaseStream.Position += 12 * tempCount;
                            }

                            // The record's data is skipped by its size, leaving the stream at the
                            // next record.
                            inReader.BaseStream.Position += arxForm.dataStructs[i].dsDataSize;

                            if (arxForm.pgMeter)
                            {
                                pgCount++;
                                if (pgCount == arxForm.pgRefresh && i + 1 != numP)
                                {
                                    int pgVal = (int)(((double)(i + 1) / (double)numP) * 360);

                                    if (arxForm.waitForm != null)
                                    {
                                        arxWaiting.updateProgress(pgVal);
                                    }

                                    pgCount = 0;
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show("Error reading the DATFILE!\n\n" + ex.Message + "\n\n" + ex.StackTrace, "DATAFILE Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }

                inReader.Close();
                inFile.Close();
            }
            else
            {
                MessageBox.Show("DATAFILE missing!", "Missing File", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Reads a file with a NUL-terminated "scimitar" signature, compared without regard to
        /// case, and fills arxForm.fileStructs. The header gives the forge id, the position of a
        /// block holding the file count, and the offset of the first index table. The tables form a
        /// linked chain that ends at offset -1.
        /// </summary>
        internal static void readForge(string strPath, TreeNode tNode)
        {
            byte[] nameData = new byte[1];
            char nextChar;

            int forgeID = 0, totalFiles = 0;
            int entryCount;
            long firstBlock, tableOffset, nameOffset;
            long firstIndex = 0;

            string signature = "";

            FileStream inFile = new FileStream(strPath, FileMode.Open, FileAccess.Read, FileShare.None);
            BinaryReader inReader = new BinaryReader(inFile);

            if (!arxForm.preLoad)
            {
                arxWaiting.updateMessageLabel("Reading forge file ...");
            }

            try
            {
                // Characters are read until a zero char. A file without one throws
                // EndOfStreamException into the catch.
                while ((nextChar = inReader.ReadChar()) != (char)0)
                {
                    signature = signature + nextChar;
                }

                if (signature.ToLower() == "scimitar")
                {
                    forgeID = inReader.ReadInt32();
                    firstBlock = inReader.ReadInt64();
                    inReader.BaseStream.Position = firstBlock;
                    totalFiles = inReader.ReadInt32();
                    inReader.BaseStream.Position += 28;
                    tableOffset = inReader.ReadInt64();

                    // The array is sized by the header's file count, and entries are placed by
                    // each table's firstIndex. An index past that count throws into the catch,
                    // keeping the entries filled so far.
                    arxForm.fileStructs = new arxForm.acFileStruct[totalFiles];

                    while (tableOffset != -1)
                    {
                        // The table header is read in full before jumping, because tableOffset is
                        // overwritten here with the link to the next table. Its fields are entry
                        // count, 4 skipped bytes, entry block offset, next table offset, first
                        // index, 4 skipped bytes and name block offset.
                        inReader.BaseStream.Position = tableOffset;
                        entryCount = inReader.ReadInt32();
                        inReader.BaseStream.Position += 4;
                        firstBlock = inReader.ReadInt64();
                        tableOffset = inReader.ReadInt64();
                        firstIndex = inReader.ReadInt32();
                        inReader.BaseStream.Position += 4;
                        nameOffset = inReader.ReadInt64();
                        inReader.BaseStream.Position = firstBlock;

                        int pgCount = 0;

                        // Each index entry is 16 bytes: Int64 data pointer, Int32 data id and
                        // Int32 data size.
                        for (int i = (int)firstIndex; i < firstIndex + entryCount; i++)
                        {
                            arxForm.fileStructs[i] = new arxForm.acFileStruct();

                            arxForm.fileStructs[i].forgeID = forgeID;
                            arxForm.fileStructs[i].fileDataPointer = inReader.ReadInt64();
                            arxForm.fileStructs[i].fileDataID = inReader.ReadInt32();
                            arxForm.fileStructs[i].fileDataSize = inReader.ReadInt32();

                            if (arxForm.pgMeter)
                            {
                                pgCount++;
                                if (pgCount == arxForm.pgRefresh && i + 1 != firstIndex + entryCount)
                                {
                                    // The denominator is firstIndex + entryCount, so later tables
                                    // show higher fractions. Example: firstIndex 1000, entryCount
                                    // 1000 and i = 1499 give 1500/2000 × 360 = 270.
                                    int pgVal = (int)(((double)(i + 1) / (double)(firstIndex + entryCount)) * 360);

                                    if (arxForm.waitForm != null)
                                    {
                                        arxWaiting.updateProgress(pgVal);
                                    }
                                    pgCount = 0;
                                }
                            }
                        }

                        inReader.BaseStream.Position = nameOffset;

                        pgCount = 0;

                        // Each name record starts with 4 skipped bytes, the Int64 file id, 28
                        // skipped bytes and the Int32 timestamp, which is 44 bytes. blockPos then
                        // adds 144, so every record spans 188 bytes whatever the name's length.
                        for (int i = (int)firstIndex; i < firstIndex + entryCount; i++)
                        {
                            inReader.BaseStream.Position += 4;
                            arxForm.fileStructs[i].fileID = inReader.ReadInt64();
                            inReader.BaseStream.Position += 28;
                            arxForm.fileStructs[i].timeStamp = inReader.ReadInt32();

                            long blockPos = inReader.BaseStream.Position + 144;

                            arxForm.fileStructs[i].fileName = "";
                            // The name is NUL-terminated and decoded one byte at a time through
                            // ASCII.
                            while ((nameData[0] = inReader.ReadByte()) != 0)
                            {
                                arxForm.fileStructs[i].fileName = arxForm.fileStructs[i].fileName +
                                    Encoding.ASCII.GetString(nameData);
                            }

                            // A nameless entry is named after the forge file's base name plus its
                            // data id in hex. Example: "C:\g\abc.forge" with data id 0x1F gives
                            // "abc_001F".
                            if (arxForm.fileStructs[i].fileName == "")
                            {
                                string[] del = new string[] { "\\", ".", "," };
                                string[] temp = strPath.Split(del, System.StringSplitOptions.None);

                                arxForm.fileStructs[i].fileName = temp[temp.Length - 2] + "_" +
                                    (string.Format("{0:X4}", arxForm.fileStructs[i].fileDataID));
                            }

                            arxForm.fileStructs[i].fileName = common.returnFilename(arxForm.fileStructs[i].fileName);

                            // Jumping to the fixed record end skips any bytes left after the
                            // name's NUL.
                            inReader.BaseStream.Position = blockPos;

                            if (arxForm.pgMeter)
                            {
                                pgCount++;
                                if (pgCount == arxForm.pgRefresh && i + 1 != firstIndex + entryCount)
                                {
                                    int pgVal = (int)(((double)(i + 1) / (double)(firstIndex + entryCount)) * 360);

                                    if (arxForm.waitForm != null)
                                    {
                                        arxWaiting.updateProgress(pgVal);
                                    }

                                    pgCount = 0;
                                }
                            }
                        }
                    }
                }
                else
                {
                    MessageBox.Show("Not a valid forge file!", "Not a Valid File",
                        MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error reading the forge file!\n\n" + ex.Message + "\n\n" + ex.StackTrace,
                    "Forge File Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }

            inReader.Close();
            inFile.Close();
        }

        /// <summary>
        /// Reads one material entry into arxForm.matStruct: a fixed run of ids after offset+3, a
        /// forward scan to a known 32-bit value, then a counted list of parameter entries whose
        /// payload depends on an instruction code. Nothing is caught here, so read errors reach the
        /// caller after the finally closes the file.
        /// </summary>
        internal static void readMaterial(TreeNode tNode)
        {
            long pointer;
            string src, unpack;
            
            string[] del = new string[] { "," };

            unpack = common.returnExtension(tNode);

            string[] tempData;
            TreeNode inForge = common.returnRoot(tNode);
            
            src = arxForm.tempDir + "\\" + tNode.Parent.Parent.Parent.Text + "\\" + tNode.Parent.Parent.Text + "." + unpack;

            tempData = tNode.Tag.ToString().Split(del, System.StringSplitOptions.None);

            pointer = Convert.ToInt64(tempData[2]);

            FileStream material = new FileStream(src, FileMode.Open, FileAccess.Read, FileShare.None);
            BinaryReader reader = new BinaryReader(material);

            try
            {
                // The fixed fields sit at +3 fileID, +7 resType, 2 skipped bytes, +13 shaderRef, 2
                // skipped bytes, +19 and +23 for the two set references and +27 unkRefA, followed
                // by 41 skipped bytes.
                reader.BaseStream.Position = pointer + 3;

                arxForm.matStruct.fileID = (string.Format("{0:X4}", reader.ReadInt32())).PadLeft(8, '0');
                arxForm.matStruct.resType = (string.Format("{0:X4}", reader.ReadInt32())).PadLeft(8, '0');

                reader.BaseStream.Position += 2;

                arxForm.matStruct.shaderRef = (string.Format("{0:X4}", reader.ReadInt32())).PadLeft(8, '0');

                reader.BaseStream.Position += 2;

                arxForm.matStruct.matSetRefA = (string.Format("{0:X4}", reader.ReadInt32())).PadLeft(8, '0');
                arxForm.matStruct.matSetRefB = (string.Format("{0:X4}", reader.ReadInt32())).PadLeft(8, '0');

                arxForm.matStruct.unkRefA = (string.Format("{0:X4}", reader.ReadInt32())).PadLeft(8, '0');

                reader.BaseStream.Position += 41;

                int itStop = reader.ReadInt32();
                // Each failed test reads 4 bytes and steps back 3, a net move of one byte, so
                // every byte offset is tested. The scan has no bound, so without the value it ends
                // with EndOfStreamException.
                while (itStop != -1833345164)
                {
                    reader.BaseStream.Position -= 3;
                    itStop = reader.ReadInt32();
                }

                // unkRefB is always the matched value in hex, because the loop exits only on it.
                arxForm.matStruct.unkRefB = (string.Format("{0:X4}", itStop)).PadLeft(8, '0');

                reader.BaseStream.Position += 12;

                arxForm.matStruct.unkRefH = (string.Format("{0:X4}", reader.ReadInt32())).PadLeft(8, '0');

                reader.BaseStream.Position += 4;

                arxForm.matStruct.unkCount = reader.ReadInt32();

                // Every per-entry array is allocated with the entry count, so an index i always
                // refers to the same entry across them. Slots an instruction does not fill keep
                // their defaults.
                arxForm.matStruct.instruction = new short[arxForm.matStruct.unkCount];

                arxForm.matStruct.unkRefC = new string[arxForm.matStruct.unkCount];
                arxForm.matStruct.unkRefD = new string[arxForm.matStruct.unkCount];
                arxForm.matStruct.unkFloat = new float[arxForm.matStruct.unkCount];
                arxForm.matStruct.unkVector4_1 = new Vector4[arxForm.matStruct.unkCount];
                arxForm.matStruct.unkVector4_2 = new Vector4[arxForm.matStruct.unkCount];

                arxForm.matStruct.unkRefE = new string[arxForm.matStruct.unkCount];
                arxForm.matStruct.unkRefF = new string[arxForm.matStruct.unkCount];

                arxForm.matStruct.unkIntA = new int[arxForm.matStruct.unkCount];
                arxForm.matStruct.unkIntB = new int[arxForm.matStruct.unkCount];
                arxForm.matStruct.unkIntC = new int[arxForm.matStruct.unkCount];
                arxForm.matStruct.unkIntD = new int[arxForm.matStruct.unkCount];

                arxForm.matStruct.unkRefG = new string[arxForm.matStruct.unkCount];
                arxForm.matStruct.unkRefI = new string[arxForm.matStruct.unkCount];

                // Each entry holds two 4-byte ids, 2 skipped bytes and an Int16 instruction,
                // followed by a payload that depends on the instruction.
                for (int i = 0; i < arxForm.matStruct.unkCount; i++)
                {
                    arxForm.matStruct.unkRefC[i] = (string.Format("{0:X4}", reader.ReadInt32())).PadLeft(8, '0');
                    arxForm.matStruct.unkRefD[i] = (string.Format("{0:X4}", reader.ReadInt32())).PadLeft(8, '0');

                    reader.BaseStream.Position += 2;

                    arxForm.matStruct.instruction[i] = reader.ReadInt16();

                    switch (arxForm.matStruct.instruction[i])
                    {
                        // Payload sizes are 4 bytes for code 10, 16 bytes for codes 13 and 14, and
                        // for code 19 a layout chosen by the entry's second id.
                        case 10:
                            arxForm.matStruct.unkFloat[i] = reader.ReadSingle();
                            break;
                        case 13:
                        case 14:
                            arxForm.matStruct.unkVector4_1[i].X = reader.ReadSingle();
                            arxForm.matStruct.unkVector4_1[i].Y = reader.ReadSingle();
                            arxForm.matStruct.unkVector4_1[i].Z = reader.ReadSingle();
                            arxForm.matStruct.unkVector4_1[i].W = reader.ReadSingle();
                            break;
                        case 19:
                            // When the second id matches neither listed value, no payload is
                            // consumed and the next entry is read from the current position.
                            switch (arxForm.matStruct.unkRefD[i])
                            {
                                case "7D08460D":
                                    // This form takes 29 bytes: 1 skipped byte, two ids, two Int32
                                    // values, an Int16, an id, an Int16 and an id. The other form
                                    // takes 42 bytes: two ids, two four-float vectors and an
                                    // Int16.
                                    reader.BaseStream.Position += 1;

                                    arxForm.matStruct.unkRefE[i] = (string.Format("{0:X4}", reader.ReadInt32())).PadLeft(8, '0');
                                    arxForm.matStruct.unkRefF[i] = (string.Format("{0:X4}", reader.ReadInt32())).PadLeft(8, '0');

                                    arxForm.matStruct.unkIntA[i] = reader.ReadInt32();
                                    arxForm.matStruct.unkIntB[i] = reader.ReadInt32();

                                    arxForm.matStruct.unkIntC[i] = reader.ReadInt16();

                                    arxForm.matStruct.unkRefG[i] = (string.Format("{0:X4}", reader.ReadInt32())).PadLeft(8, '0');

                                    arxForm.matStruct.unkIntD[i] = reader.ReadInt16();

                                    arxForm.matStruct.unkRefI[i] = (string.Format("{0:X4}", reader.ReadInt32())).PadLeft(8, '0');
                                    break;
                                case "C52E2125":
                                    arxForm.matStruct.unkRefE[i] = (string.Format("{0:X4}", reader.ReadInt32())).PadLeft(8, '0');
                                    arxForm.matStruct.unkRefF[i] = (string.Format("{0:X4}", reader.ReadInt32())).PadLeft(8, '0');

                                    arxForm.matStruct.unkVector4_1[i].X = reader.ReadSingle();
                                    arxForm.matStruct.unkVector4_1[i].Y = reader.ReadSingle();
                                    arxForm.matStruct.unkVector4_1[i].Z = reader.ReadSingle();
                                    arxForm.matStruct.unkVector4_1[i].W = reader.ReadSingle();

                                    arxForm.matStruct.unkVector4_2[i].X = reader.ReadSingle();
                                    arxForm.matStruct.unkVector4_2[i].Y = reader.ReadSingle();
                                    arxForm.matStruct.unkVector4_2[i].Z = reader.ReadSingle();
                                    arxForm.matStruct.unkVector4_2[i].W = reader.ReadSingle();

                                    arxForm.matStruct.unkIntA[i] = reader.ReadInt16();

                                    break;
                            }
                            break;
                        default:
                            // An unknown code stops the whole read after the message, so the later
                            // entries keep their defaults.
                            MessageBox.Show("New Instruction Found - " + arxForm.matStruct.instruction[i].ToString(), "New Instruction", MessageBoxButtons.OK, MessageBoxIcon.Information);

                            reader.Close();
                            material.Close();
                            return;
                    }
                }
            }
            finally
            {
                reader.Close();
                material.Close();
            }
        }

        /// <summary>
        /// Rebuilds arxForm.acModel from one model entry. Tag field 1 chooses the parser: "mdl"
        /// reads the mesh, vertex, face and material tables, "mdl_s" reads a soft-body list of
        /// counted arrays, and any other value keeps only the three header fields. The file is
        /// opened without sharing and closed in the finally. Several checks return early with a
        /// message, leaving acModel partly filled.
        /// </summary>
        internal static void readModel(TreeNode tNode)
        {
            int vInt, fInt;
            long pointer;
            string currType = "", unpack = "", temp = "", src = "";

            string[] del = new string[] { "," };
            unpack = common.returnExtension(tNode);

            string[] tempData;
            TreeNode inForge = common.returnRoot(tNode);

            // A fresh struct stops values from a previously read model from carrying over. The
            // scale and type defaults are set before anything is read.
            arxForm.acModel = new arxForm.acModelStruct();

            arxForm.acModel.modelScale = 1;
            arxForm.acModel.typeSwitch = 3;

            tempData = tNode.Tag.ToString().Split(del, System.StringSplitOptions.None);

            temp = tempData[1];
            // The header ids start 3 bytes past the stored offset.
            pointer = Convert.ToInt64(tempData[2]) + 3;

            src = arxForm.tempDir + "\\" + tNode.Parent.Parent.Parent.Text + "\\" + tNode.Parent.Parent.Text + "." + unpack;

            FileStream modelChunk = new FileStream(src, FileMode.Open, FileAccess.Read, FileShare.None);
            BinaryReader modelData = new BinaryReader(modelChunk);

            try
            {
                modelData.BaseStream.Position = pointer;

                arxForm.acModel.fileID = (string.Format("{0:X4}", modelData.ReadInt32())).PadLeft(8, '0');
                arxForm.acModel.fileType = (string.Format("{0:X4}", modelData.ReadInt32())).PadLeft(8, '0');
                arxForm.acModel.modelType = modelData.ReadInt32();

                switch (tempData[1].ToLower())
                {
                    case "mdl":
                        // One skipped byte, then a count. When the count is positive, one more
                        // byte is skipped and exactly two sub-blocks are passed over, however
                        // large the count is.
                        modelData.BaseStream.Position += 1;
                        arxForm.acModel.aCount = modelData.ReadInt32();
                        if (arxForm.acModel.aCount > 0)
                        {
                            modelData.BaseStream.Position += 1;
                            for (int i = 0; i < 2; i++)
                            {
                                // Each skipped array is an Int32 count followed by count elements
                                // of a fixed size. Example: a count of 5 with 12-byte elements
                                // skips 60 bytes. Three of the counts must be zero, because their
                                // element size is not handled here.
                                modelData.BaseStream.Position += 12;

                                vInt = modelData.ReadInt32();
                                modelData.BaseStream.Position += vInt * 4;

                                vInt = modelData.ReadInt32();
                                modelData.BaseStream.Position += vInt * 4;

                                vInt = modelData.ReadInt32();

                                if (vInt > 0)
                                {
                                    MessageBox.Show("Undetermined block of model information.", "Model Read Issue", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                                    return;
                                }

                                vInt = modelData.ReadInt32();
                                modelData.BaseStream.Position += vInt * 4;

                                vInt = modelData.ReadInt32();
                                modelData.BaseStream.Position += vInt;

                                vInt = modelData.ReadInt32();
                                modelData.BaseStream.Position += vInt * 12;

                                vInt = modelData.ReadInt32();
                                modelData.BaseStream.Position += vInt * 12;

                                vInt = modelData.ReadInt32();
                                modelData.BaseStream.Position += vInt * 12;

                                vInt = modelData.ReadInt32();
                                modelData.BaseStream.Position += vInt * 12;

                                vInt = modelData.ReadInt32();

                                if (vInt > 0)
                                {
                                    MessageBox.Show("Undetermined block of model information.", "Model Read Issue", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                                    return;
                                }

                                vInt = modelData.ReadInt32();
                                modelData.BaseStream.Position += vInt * 4;

                                vInt = modelData.ReadInt32();
                                modelData.BaseStream.Position += vInt * 4;

                                vInt = modelData.ReadInt32();
                                modelData.BaseStream.Position += vInt * 16;

                                vInt = modelData.ReadInt32();
                                modelData.BaseStream.Position += vInt;

                                vInt = modelData.ReadInt32();
                                if (vInt > 0)
                                {
                                    MessageBox.Show("Undetermined block of model information.", "Model Read Issue", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                                    return;
                                }

                                vInt = modelData.ReadInt32();
                                modelData.BaseStream.Position += vInt * 13;

                                vInt = modelData.ReadInt32();
                                modelData.BaseStream.Position += vInt * 8;

                                vInt = modelData.ReadInt32();
                                modelData.BaseStream.Position += vInt * 4;

                                modelData.BaseStream.Position += 8;
                            }
                        }

                        // The bones are passed over at 40 bytes each and are not stored here.
                        arxForm.acModel.boneCount = modelData.ReadInt32();
                        if (arxForm.acModel.boneCount > 0)
                        {
                            for (int i = 0; i < arxForm.acModel.boneCount; i++)
                            {
                                modelData.BaseStream.Position += 40;
                            }
                        }

                        modelData.BaseStream.Position += 5;

                        currType = (string.Format("{0:X4}", modelData.ReadInt32())).PadLeft(8, '0');

                        // The mesh tables are read only when this type id follows the 5 skipped
                        // bytes; any other id ends the read with an error.
                        if (currType == "FC9E1595")
                        {
                            modelData.BaseStream.Position += 14;

                            // This byte is the vertex stride, which sets both the vertex count and
                            // the per-vertex layout below.
                            arxForm.acModel.vertTableSize = modelData.ReadByte();

                            arxForm.acModel.meshCount = modelData.ReadInt32();
                            arxForm.acModel.meshData = new arxForm.acMeshStruct[arxForm.acModel.meshCount];

                            for (int i = 0; i < arxForm.acModel.meshCount; i++)
                            {
                                // Each mesh record is 32 bytes: 8 skipped, X, 4 skipped, then Y, Z
                                // and W, each an Int32, followed by 4 skipped bytes. Shadow
                                // records below use the same layout.
                                modelData.BaseStream.Position += 8;

                                arxForm.acModel.meshData[i].meshTable.X = modelData.ReadInt32();

                                modelData.BaseStream.Position += 4;

                                arxForm.acModel.meshData[i].meshTable.Y = modelData.ReadInt32();
                                arxForm.acModel.meshData[i].meshTable.Z = modelData.ReadInt32();
                                arxForm.acModel.meshData[i].meshTable.W = modelData.ReadInt32();

                                modelData.BaseStream.Position += 4;
                            }

                            arxForm.acModel.shadowCount = modelData.ReadInt32();
                            arxForm.acModel.shadowData = new arxForm.acMeshStruct[arxForm.acModel.shadowCount];

                            for (int i = 0; i < arxForm.acModel.shadowCount; i++)
                            {
                                modelData.BaseStream.Position += 8;

                                arxForm.acModel.shadowData[i].meshTable.X = modelData.ReadInt32();

                                modelData.BaseStream.Position += 4;

                                arxForm.acModel.shadowData[i].meshTable.Y = modelData.ReadInt32();
                                arxForm.acModel.shadowData[i].meshTable.Z = modelData.ReadInt32();
                                arxForm.acModel.shadowData[i].meshTable.W = modelData.ReadInt32();

                                modelData.BaseStream.Position += 4;
                            }

                            vInt = modelData.ReadInt32();
                            // The vertex count is the buffer's byte length divided by the stride.
                            // Example: 2000 bytes at stride 20 gives 100 vertices. A stride of 0
                            // throws DivideByZeroException to the caller.
                            arxForm.acModel.vertCount = vInt / arxForm.acModel.vertTableSize;
                            arxForm.acModel.vertData = new arxForm.acVertStruct[arxForm.acModel.vertCount];

                            for (int i = 0; i < arxForm.acModel.vertCount; i++)
                            {
                                // Each case consumes exactly the stride in bytes, which keeps the
                                // next vertex aligned. Strides 20 and 24 hold position, normal and
                                // UV; 28 reads the UV as floats; 32 and 36 add four bone indices
                                // and four weights. Any other stride stops with a warning.
                                switch (arxForm.acModel.vertTableSize)
                                {
                                    case 20:
                                        // The Int16 values are stored unscaled, and modelScale is
                                        // only set to 1 at the start.
                                        arxForm.acModel.vertData[i].vertex.X = (short)modelData.ReadInt16();
                                        arxForm.acModel.vertData[i].vertex.Y = (short)modelData.ReadInt16();
                                        arxForm.acModel.vertData[i].vertex.Z = (short)modelData.ReadInt16();

                                        modelData.BaseStream.Position += 2;

                                        arxForm.acModel.vertData[i].normals.X = (short)modelData.ReadInt16();
                                        arxForm.acModel.vertData[i].normals.Y = (short)modelData.ReadInt16();
                                        arxForm.acModel.vertData[i].normals.Z = (short)modelData.ReadInt16();

                                        modelData.BaseStream.Position += 2;

                                        arxForm.acModel.vertData[i].tVert.X = (short)modelData.ReadInt16();
                                        arxForm.acModel.vertData[i].tVert.Y = (short)modelData.ReadInt16();

                                        break;
                                    case 24:
                                        arxForm.acModel.vertData[i].vertex.X = (short)modelData.ReadInt16();
                                        arxForm.acModel.vertData[i].vertex.Y = (short)modelData.ReadInt16();
                                        arxForm.acModel.vertData[i].vertex.Z = (short)modelData.ReadInt16();

                                        modelData.BaseStream.Position += 2;

                                        arxForm.acModel.vertData[i].normals.X = (short)modelData.ReadInt16();
                                        arxForm.acModel.vertData[i].normals.Y = (short)modelData.ReadInt16();
                                        arxForm.acModel.vertData[i].normals.Z = (short)modelData.ReadInt16();

                                        modelData.BaseStream.Position += 6;

                                        arxForm.acModel.vertData[i].tVert.X = (short)modelData.ReadInt16();
                                        arxForm.acModel.vertData[i].tVert.Y = (short)modelData.ReadInt16();
                                        break;
                                    case 28:
                                        arxForm.acModel.vertData[i].vertex.X = (short)modelData.ReadInt16();
                                        arxForm.acModel.vertData[i].vertex.Y = (short)modelData.ReadInt16();
                                        arxForm.acModel.vertData[i].vertex.Z = (short)modelData.ReadInt16();

                                        modelData.BaseStream.Position += 2;

                                        modelData.BaseStream.Position += 6;

                                        arxForm.acModel.vertData[i].normals.X = (short)modelData.ReadInt16();
                                        arxForm.acModel.vertData[i].normals.Y = (short)modelData.ReadInt16();
                                        arxForm.acModel.vertData[i].normals.Z = (short)modelData.ReadInt16();

                                        arxForm.acModel.vertData[i].tVert.X = (float)modelData.ReadSingle();
                                        arxForm.acModel.vertData[i].tVert.Y = (float)modelData.ReadSingle();
                                        break;
                                    case 32:
                                        arxForm.acModel.vertData[i].vertex.X = (short)modelData.ReadInt16();
                                        arxForm.acModel.vertData[i].vertex.Y = (short)modelData.ReadInt16();
                                        arxForm.acModel.vertData[i].vertex.Z = (short)modelData.ReadInt16();

                                        modelData.BaseStream.Position += 2;

                                        arxForm.acModel.vertData[i].normals.X = (short)modelData.ReadInt16();
                                        arxForm.acModel.vertData[i].normals.Y = (short)modelData.ReadInt16();
                                        arxForm.acModel.vertData[i].normals.Z = (short)modelData.ReadInt16();

                                        modelData.BaseStream.Position += 6;

                                        arxForm.acModel.vertData[i].tVert.X = (short)modelData.ReadInt16();
                                        arxForm.acModel.vertData[i].tVert.Y = (short)modelData.ReadInt16();

                                        arxForm.acModel.vertData[i].boneNum.X = modelData.ReadByte();
                                        arxForm.acModel.vertData[i].boneNum.Y = modelData.ReadByte();
                                        arxForm.acModel.vertData[i].boneNum.Z = modelData.ReadByte();
                                        arxForm.acModel.vertData[i].boneNum.W = modelData.ReadByte();

                                        arxForm.acModel.vertData[i].boneWgt.X = modelData.ReadByte();
                                        arxForm.acModel.vertData[i].boneWgt.Y = modelData.ReadByte();
                                        arxForm.acModel.vertData[i].boneWgt.Z = modelData.ReadByte();
                                        arxForm.acModel.vertData[i].boneWgt.W = modelData.ReadByte();
                                        break;
                                    case 36:
                                        arxForm.acModel.vertData[i].vertex.X = (short)modelData.ReadInt16();
                                        arxForm.acModel.vertData[i].vertex.Y = (short)modelData.ReadInt16();
                                        arxForm.acModel.vertData[i].vertex.Z = (short)modelData.ReadInt16();

                                        modelData.BaseStream.Position += 2;

                                        arxForm.acModel.vertData[i].normals.X = (short)modelData.ReadInt16();
                                        arxForm.acModel.vertData[i].normals.Y = (short)modelData.ReadInt16();
                                        arxForm.acModel.vertData[i].normals.Z = (short)modelData.ReadInt16();

                                        modelData.BaseStream.Position += 6;

                                        arxForm.acModel.vertData[i].tVert.X = (short)modelData.ReadInt16();
                                        arxForm.acModel.vertData[i].tVert.Y = (short)modelData.ReadInt16();

                                        modelData.BaseStream.Position += 4;

                                        arxForm.acModel.vertData[i].boneNum.X = modelData.ReadByte();
                                        arxForm.acModel.vertData[i].boneNum.Y = modelData.ReadByte();
                                        arxForm.acModel.vertData[i].boneNum.Z = modelData.ReadByte();
                                        arxForm.acModel.vertData[i].boneNum.W = modelData.ReadByte();

                                        arxForm.acModel.vertData[i].boneWgt.X = modelData.ReadByte();
                                        arxForm.acModel.vertData[i].boneWgt.Y = modelData.ReadByte();
                                        arxForm.acModel.vertData[i].boneWgt.Z = modelData.ReadByte();
                                        arxForm.acModel.vertData[i].boneWgt.W = modelData.ReadByte();
                                        break;
                                    default:
                                        MessageBox.Show("Not yet implemented!\n\nvertTableSize = " + arxForm.acModel.vertTableSize, "Vert Read", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                                        return;
                                }
                            }

                            fInt = modelData.ReadInt32();
                            // The face count is the byte length divided by 6, three UInt16 indices
                            // per face. Example: 600 bytes gives 100 faces.
                            arxForm.acModel.faceCount = fInt / 6;
                            arxForm.acModel.faceData = new arxForm.acFaceStruct[arxForm.acModel.faceCount];

                            for (int i = 0; i < arxForm.acModel.faceCount; i++)
                            {
                                // The first index is stored in Y and the second in X, which swaps
                                // them and so reverses each triangle's winding order.
                                arxForm.acModel.faceData[i].faceIndex.Y = (ushort)modelData.ReadUInt16();
                                arxForm.acModel.faceData[i].faceIndex.X = (ushort)modelData.ReadUInt16();
                                arxForm.acModel.faceData[i].faceIndex.Z = (ushort)modelData.ReadUInt16();
                            }
                        }
                        else
                        {
                            MessageBox.Show("Error reading model file!", "Model Read Issue", MessageBoxButtons.OK, MessageBoxIcon.Error);
                            return;
                        }

                        // There are five counts. Only entries of the fifth kind are passed over;
                        // any other non-zero count stops the read. Each such entry takes 14 bytes,
                        // a flag byte, 4 more bytes when the flag is 1, then 42 bytes, so 57 or 61
                        // in total.
                        arxForm.acModel.CValues = new int[5];
                        for (int i = 0; i < 5; i++)
                        {
                            arxForm.acModel.CValues[i] = modelData.ReadInt32();
                            if (arxForm.acModel.CValues[i] > 0)
                            {
                                switch (i)
                                {
                                    case 4:
                                        for (int j = 0; j < arxForm.acModel.CValues[i]; j++)
                                        {
                                            modelData.BaseStream.Position += 14;
                                            byte blkCheck = modelData.ReadByte();
                                            if (blkCheck == 1)
                                            {
                                                modelData.BaseStream.Position += 4;
                                            }
                                            modelData.BaseStream.Position += 42;
                                        }

                                        break;
                                    default:
                                        MessageBox.Show("Unknown block of information!\nFound at " + (modelData.BaseStream.Position - 4).ToString(), "Unknown Block", MessageBoxButtons.OK, MessageBoxIcon.Error);
                                        return;
                                }
                            }
                        }

                        // After 8 skipped bytes comes the material count. Each material is 2
                        // skipped bytes plus a 4-byte id. materialStruct.materials gets three
                        // empty slots per material, left null here.
                        modelData.BaseStream.Position += 8;
                        arxForm.acModel.materialCount = modelData.ReadInt32();

                        arxForm.acModel.materialId = new string[arxForm.acModel.materialCount];
                        arxForm.materialStruct.materials = new string[arxForm.acModel.materialCount][];

                        for (int i = 0; i < arxForm.acModel.materialCount; i++)
                        {
                            arxForm.materialStruct.materials[i] = new string[3];

                            modelData.BaseStream.Position += 2;
                            arxForm.acModel.materialId[i] = (string.Format("{0:X4}", modelData.ReadInt32())).PadLeft(8, '0');
                        }

                        break;
                    case "mdl_s":
                        // The soft-body path reads a header, then numbered sections, each an Int32
                        // count followed by that many fixed-size elements, in the order listed.
                        arxForm.acModel.softBody = 1;
                        arxForm.acModel.softMesh = new arxForm.acSoftMeshStruct();

                        modelData.BaseStream.Position += 2;
                        arxForm.acModel.softMesh.HeaderId1 = modelData.ReadInt32();
                        arxForm.acModel.softMesh.HeaderType1 = modelData.ReadInt32();
                        modelData.BaseStream.Position += 2;
                        arxForm.acModel.softMesh.ObjectId1 = modelData.ReadInt32();
                        arxForm.acModel.softMesh.UnknownInt = modelData.ReadInt32();

                        modelData.BaseStream.Position += 1;

                        arxForm.acModel.softMesh.HeaderId2 = modelData.ReadInt32();
                        arxForm.acModel.softMesh.HeaderType2 = modelData.ReadInt32();
                        modelData.BaseStream.Position += 2;
                        arxForm.acModel.softMesh.ObjectId2 = modelData.ReadInt32();

                        arxForm.acModel.softMesh.Count1 = modelData.ReadInt32();

                        arxForm.acModel.softMesh.Vector3Array1 = new Vector3[arxForm.acModel.softMesh.Count1];
                        for (int i = 0; i < arxForm.acModel.softMesh.Count1; i++)
                        {
                            arxForm.acModel.softMesh.Vector3Array1[i].X = modelData.ReadSingle();
                            arxForm.acModel.softMesh.Vector3Array1[i].Y = modelData.ReadSingle();
                            arxForm.acModel.softMesh.Vector3Array1[i].Z = modelData.ReadSingle();
                        }

                        arxForm.acModel.softMesh.Count2 = modelData.ReadInt32();
                        arxForm.acModel.softMesh.Vector3Array2 = new Vector3[arxForm.acModel.softMesh.Count2];
                        for (int i = 0; i < arxForm.acModel.softMesh.Count2; i++)
                        {
                            arxForm.acModel.softMesh.Vector3Array2[i].X = modelData.ReadSingle();
                            arxForm.acModel.softMesh.Vector3Array2[i].Y = modelData.ReadSingle();
                            arxForm.acModel.softMesh.Vector3Array2[i].Z = modelData.ReadSingle();
                        }

                        arxForm.acModel.softMesh.Count3 = modelData.ReadInt32();
                        arxForm.acModel.softMesh.ByteBlock3 = new byte[arxForm.acModel.softMesh.Count3];
                        for (int i = 0; i < arxForm.acModel.softMesh.Count3; i++)
                        {
                            arxForm.acModel.softMesh.ByteBlock3[i] = modelData.ReadByte();
                        }

                        arxForm.acModel.softMesh.Count4 = modelData.ReadInt32();
                        arxForm.acModel.softMesh.FloatArray4 = new float[arxForm.acModel.softMesh.Count4];
                        for (int i = 0; i < arxForm.acModel.softMesh.Count4; i++)
                        {
                            arxForm.acModel.softMesh.FloatArray4[i] = modelData.ReadSingle();
                        }

                        arxForm.acModel.softMesh.Count5 = modelData.ReadInt32();
                        arxForm.acModel.softMesh.FloatArray5 = new float[arxForm.acModel.softMesh.Count5];
                        for (int i = 0; i < arxForm.acModel.softMesh.Count5; i++)
                        {
                            arxForm.acModel.softMesh.FloatArray5[i] = modelData.ReadSingle();
                        }

                        arxForm.acModel.softMesh.Count6 = modelData.ReadInt32();
                        arxForm.acModel.softMesh.UShortArray6 = new ushort[arxForm.acModel.softMesh.Count6];
                        for (int i = 0; i < arxForm.acModel.softMesh.Count6; i++)
                        {
                            arxForm.acModel.softMesh.UShortArray6[i] = modelData.ReadUInt16();
                        }

                        arxForm.acModel.softMesh.Count7 = modelData.ReadInt32();
                        arxForm.acModel.softMesh.SoftMeshDataBlocks = new arxForm.acSoftMeshBlock20Struct[arxForm.acModel.softMesh.Count7];
                        for (int i = 0; i < arxForm.acModel.softMesh.Count7; i++)
                        {
                            arxForm.acModel.softMesh.SoftMeshDataBlocks[i].blockID = modelData.ReadInt32();
                            arxForm.acModel.softMesh.SoftMeshDataBlocks[i].blockType = modelData.ReadInt32();
                            arxForm.acModel.softMesh.SoftMeshDataBlocks[i].unkShort_1 = modelData.ReadInt16();
                            arxForm.acModel.softMesh.SoftMeshDataBlocks[i].unkShort_2 = modelData.ReadInt16();
                            arxForm.acModel.softMesh.SoftMeshDataBlocks[i].unkFloat_1 = modelData.ReadSingle();
                            arxForm.acModel.softMesh.SoftMeshDataBlocks[i].unkID = modelData.ReadInt32();
                        }

                        arxForm.acModel.softMesh.Count8 = modelData.ReadInt32();
                        arxForm.acModel.softMesh.SoftMeshExtendedBlocks8 = new arxForm.acSoftMeshBlock31Struct[arxForm.acModel.softMesh.Count8];
                        // The record layout depends on whether the node four levels up has the
                        // text "multi". Its final triple is read as floats there and as Int16
                        // elsewhere, so a record is 4 + 4 + 1 + 4 + 6 + 12 = 31 bytes or 4 + 4 + 1
                        // + 4 + 6 + 6 = 25, which is the vertSpan value.
                        if (tNode.Parent.Parent.Parent.Parent.Text == "multi")
                        {
                            arxForm.acModel.softMesh.vertSpan = 31;
                        }
                        else
                        {
                            arxForm.acModel.softMesh.vertSpan = 25;
                        }
                        for (int i = 0; i < arxForm.acModel.softMesh.Count8; i++)
                        {
                            arxForm.acModel.softMesh.SoftMeshExtendedBlocks8[i].blockID = modelData.ReadInt32();
                            arxForm.acModel.softMesh.SoftMeshExtendedBlocks8[i].blockType = modelData.ReadInt32();
                            arxForm.acModel.softMesh.SoftMeshExtendedBlocks8[i].unkByte_1 = modelData.ReadByte();
                            arxForm.acModel.softMesh.SoftMeshExtendedBlocks8[i].unkFloat_1 = modelData.ReadSingle();
                            arxForm.acModel.softMesh.SoftMeshExtendedBlocks8[i].unkUShort_1.X = modelData.ReadUInt16();
                            arxForm.acModel.softMesh.SoftMeshExtendedBlocks8[i].unkUShort_1.Y = modelData.ReadUInt16();
                            arxForm.acModel.softMesh.SoftMeshExtendedBlocks8[i].unkUShort_1.Z = modelData.ReadUInt16();
                            if (tNode.Parent.Parent.Parent.Parent.Text == "multi")
                            {
                                arxForm.acModel.softMesh.SoftMeshExtendedBlocks8[i].unkFloat_2.X = modelData.ReadSingle();
                                arxForm.acModel.softMesh.SoftMeshExtendedBlocks8[i].unkFloat_2.Y = modelData.ReadSingle();
                                arxForm.acModel.softMesh.SoftMeshExtendedBlocks8[i].unkFloat_2.Z = modelData.ReadSingle();
                            }
                            else
                            {
                                arxForm.acModel.softMesh.SoftMeshExtendedBlocks8[i].unkFloat_2.X = modelData.ReadInt16();
                                arxForm.acModel.softMesh.SoftMeshExtendedBlocks8[i].unkFloat_2.Y = modelData.ReadInt16();
                                arxForm.acModel.softMesh.SoftMeshExtendedBlocks8[i].unkFloat_2.Z = modelData.ReadInt16();
                            }
                        }

                        arxForm.acModel.softMesh.Count9 = modelData.ReadInt32();
                        arxForm.acModel.softMesh.UShortArray9 = new ushort[arxForm.acModel.softMesh.Count9];
                        for (int i = 0; i < arxForm.acModel.softMesh.Count9; i++)
                        {
                            arxForm.acModel.softMesh.UShortArray9[i] = modelData.ReadUInt16();
                        }

                        arxForm.acModel.softMesh.Count10 = modelData.ReadInt32();
                        arxForm.acModel.softMesh.Vector2Array10 = new Vector2[arxForm.acModel.softMesh.Count10];
                        for (int i = 0; i < arxForm.acModel.softMesh.Count10; i++)
                        {
                            arxForm.acModel.softMesh.Vector2Array10[i].X = modelData.ReadSingle();
                            arxForm.acModel.softMesh.Vector2Array10[i].Y = modelData.ReadSingle();
                        }

                        arxForm.acModel.softMesh.Count11 = modelData.ReadInt32();
                        arxForm.acModel.softMesh.IntArray11 = new int[arxForm.acModel.softMesh.Count11];
                        for (int i = 0; i < arxForm.acModel.softMesh.Count11; i++)
                        {
                            arxForm.acModel.softMesh.IntArray11[i] = modelData.ReadInt32();
                        }

                        arxForm.acModel.softMesh.Count12 = modelData.ReadInt32();
                        // Counts 12 and 13 are only reported, and no data is read for them, so the
                        // reads after them continue directly after the count fields.
                        if (arxForm.acModel.softMesh.Count12 > 0)
                        {
                            MessageBox.Show("Count 12 greater than zero!", "Warning", MessageBoxButtons.OK, MessageBoxIcon.Information);
                        }

                        arxForm.acModel.softMesh.Count13 = modelData.ReadInt32();
                        if (arxForm.acModel.softMesh.Count13 > 0)
                        {
                            MessageBox.Show("Count 13 greater than zero!", "Warning", MessageBoxButtons.OK, MessageBoxIcon.Information);
                        }

                        modelData.BaseStream.Position += 1;

                        arxForm.acModel.softMesh.ObjectId3 = modelData.ReadInt32();

                        modelData.BaseStream.Position += 1;
                        break;
                    default:
                        break;
                }
            }
            finally
            {
                modelData.Close();
                modelChunk.Close();
            }
        }

        /// <summary>
        /// Reads the bone records of one skeleton entry into arxForm.skeletonStruct. The bone count
        /// sits 15 bytes past the stored offset. A first pass scans forward for a marker id to find
        /// where each bone starts, and a second pass reads id, link, parent and a 4×4 matrix at
        /// each of those positions. Nothing is caught here.
        /// </summary>
        internal static void readSkeleton(TreeNode tNode)
        {
            byte bType;
            int skelCount;
            long pointer;
            long[] boneOffsets;
            string src;
            string checkInt, currInt;
            string unpack = "";

            string[] del = new string[] { "," };

            unpack = common.returnExtension(tNode);

            string[] tempData;
            TreeNode inForge = common.returnRoot(tNode);

            src = arxForm.tempDir + "\\" + tNode.Parent.Parent.Parent.Text + "\\" + tNode.Parent.Parent.Text + "." + unpack;

            tempData = tNode.Tag.ToString().Split(del, System.StringSplitOptions.None);
            pointer = Convert.ToInt64(tempData[2]);

            FileStream skelDef = new FileStream(src, FileMode.Open, FileAccess.Read, FileShare.None);
            BinaryReader reader = new BinaryReader(skelDef);

            try
            {
                reader.BaseStream.Position = pointer + 15;
                skelCount = reader.ReadInt32();

                // The array is replaced and sized by the stored count, so bones from an earlier
                // skeleton are dropped.
                arxForm.skeletonStruct = new arxForm.acSkeletonStruct[skelCount];

                boneOffsets = new long[skelCount];

                for (int i = 0; i < skelCount; i++)
                {
                    checkInt = (string.Format("{0:X4}", reader.ReadInt32())).PadLeft(8, '0');

                    // A one-byte scan like the one in readMaterial: read 4, step back 3. Each
                    // search resumes after the previous marker, so the bones are found in file
                    // order. A missing marker ends the scan with EndOfStreamException.
                    while (checkInt != "95741049")
                    {
                        reader.BaseStream.Position -= 3;
                        checkInt = (string.Format("{0:X4}", reader.ReadInt32())).PadLeft(8, '0');
                    }

                    // After the marker is read, the position is 4 bytes past it, so subtracting 8
                    // points at the 4-byte bone id that comes before the marker.
                    boneOffsets[i] = reader.BaseStream.Position - 8;
                }

                int r = 0;

                foreach (long boneOffset in boneOffsets)
                {
                    reader.BaseStream.Position = boneOffset;

                    arxForm.skeletonStruct[r].boneID = (string.Format("{0:X4}", reader.ReadInt32())).PadLeft(8, '0');

                    // This re-reads the marker and checks it before any field that depends on it
                    // is trusted.
                    currInt = (string.Format("{0:X4}", reader.ReadInt32())).PadLeft(8, '0');

                    arxForm.skeletonStruct[r].linkTo = (string.Format("{0:X4}", reader.ReadInt32())).PadLeft(8, '0');

                    if (currInt == "95741049")
                    {
                        // A type byte of 3 marks a root bone with no parent id; any other value is
                        // followed by a 4-byte parent id.
                        bType = reader.ReadByte();
                        if (bType == 3)
                        {
                            arxForm.skeletonStruct[r].parent = "ROOT";
                        }
                        else
                        {
                            arxForm.skeletonStruct[r].parent = (string.Format("{0:X4}", reader.ReadInt32())).PadLeft(8, '0');
                        }

                        // A second type byte of 2 is followed by 4 extra bytes that are skipped
                        // before the matrix.
                        bType = reader.ReadByte();
                        if (bType == 2)
                        {
                            reader.BaseStream.Position += 4;
                        }

                        // Sixteen floats are read row by row, M11 to M44, which takes 64 bytes.
                        arxForm.skeletonStruct[r].boneMatrix.M11 = reader.ReadSingle();
                        arxForm.skeletonStruct[r].boneMatrix.M12 = reader.ReadSingle();
                        arxForm.skeletonStruct[r].boneMatrix.M13 = reader.ReadSingle();
                        arxForm.skeletonStruct[r].boneMatrix.M14 = reader.ReadSingle();
                        arxForm.skeletonStruct[r].boneMatrix.M21 = reader.ReadSingle();
                        arxForm.skeletonStruct[r].boneMatrix.M22 = reader.ReadSingle();
                        arxForm.skeletonStruct[r].boneMatrix.M23 = reader.ReadSingle();
                        arxForm.skeletonStruct[r].boneMatrix.M24 = reader.ReadSingle();
                        arxForm.skeletonStruct[r].boneMatrix.M31 = reader.ReadSingle();
                        arxForm.skeletonStruct[r].boneMatrix.M32 = reader.ReadSingle();
                        arxForm.skeletonStruct[r].boneMatrix.M33 = reader.ReadSingle();
                        arxForm.skeletonStruct[r].boneMatrix.M34 = reader.ReadSingle();
                        arxForm.skeletonStruct[r].boneMatrix.M41 = reader.ReadSingle();
                        arxForm.skeletonStruct[r].boneMatrix.M42 = reader.ReadSingle();
                        arxForm.skeletonStruct[r].boneMatrix.M43 = reader.ReadSingle();
                        arxForm.skeletonStruct[r].boneMatrix.M44 = reader.ReadSingle();
                    }
                    else
                    {
                        // The read stops at the first bone whose marker does not match, so later
                        // bones keep their default values.
                        MessageBox.Show("Skeleton error at " + (reader.BaseStream.Position - 4).ToString(), "Skeleton Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        return;
                    }

                    r++;
                }
            }
            finally
            {
                reader.Close();
                skelDef.Close();
            }
        }
    }
}
