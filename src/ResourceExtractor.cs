using System;
using System.IO;
using ArchiveX;
using Microsoft.DirectX;
using System.Windows.Forms;
using System.Drawing;

namespace ARchive_neXt
{
    /// <summary>
    /// Static readers for .acb datafiles and forge files. Results go to static fields on arxForm
    /// and into TreeNode Tags and names, and each call replaces what an earlier call stored. Most
    /// opens use FileShare.None, so a file still held by another reader cannot be opened.
    /// </summary>
    class ResourceExtractor
    {
        /// <summary>
        /// True when path resolves to a location under tempDir. The base always ends in a
        /// separator, so a sibling such as "C:\T2\a" does not pass as inside "C:\T". The comparison
        /// ignores case, as Windows paths do. tempDir itself, given without a trailing separator,
        /// does not count as inside.
        /// </summary>
        private static bool isInTempDir(string path)
        {
            string baseDir = Path.GetFullPath(arxForm.tempDir + "\\");
            // GetFullPath normally keeps the separator added above; this covers a result that lost
            // it.
            if (!baseDir.EndsWith("\\") && !baseDir.EndsWith("/"))
            {
                baseDir += "\\";
            }
            string fullPath = Path.GetFullPath(path);
            return fullPath.StartsWith(baseDir, StringComparison.OrdinalIgnoreCase);
        }
        /// <summary>
        /// Reads one texture entry from the node's .acb and writes it out as a DDS file in tempDir.
        /// Tag must be "&lt;x&gt;,&lt;extension&gt;,&lt;offset&gt;", and the output is named after
        /// the node Text with that extension. Returns the written path, or "" when reading failed
        /// or the path was refused.
        /// </summary>
        internal static string createDDS(TreeNode tNode)
        {
            bool noWrite = false;
            byte[] textureData = new byte[0];
            int iHeight = 0;
            int iWidth = 0;
            int iFormat = 0;
            int iMip = 0;
            int iSize = 0;
            long textureAddress = 0;
            string extPath = "";
            string acbPath = "";
            string ddsPath = "";
            string[] ddsFlag = new string[4] { "D", "D", "S", " " };
            string[] comFlag;
            string[] splitChar = new string[1] { "," };
            extPath = common.returnExtension(tNode);
            string[] tInfo = tNode.Tag.ToString().Split(splitChar, StringSplitOptions.None);
            // acbPath is tempDir\<great-grandparent Text>\<grandparent Text>.<ext>, so tNode must
            // be at least three levels deep or Parent throws. ddsPath goes in the same directory,
            // named after this node.
            acbPath = arxForm.tempDir + "\\" + tNode.Parent.Parent.Parent.Text + "\\" + tNode.Parent.Parent.Text + "." + extPath;
            ddsPath = arxForm.tempDir + "\\" + tNode.Parent.Parent.Parent.Text + "\\" + tNode.Text + "." + tInfo[1];
            // textureAddress is the Tag offset plus 11. From there come width, height, 4 skipped
            // bytes, format, 8 skipped, mip count, 48 skipped, size, then the data. With offset
            // 1000, width is at 1011, format at 1023, mip count at 1035, size at 1087, and texture
            // data starts at 1091.
            textureAddress = Convert.ToInt64(tInfo[2]) + 11;
            // Images: 11 bytes from start of header
            FileStream acbFS = new FileStream(acbPath, FileMode.Open, FileAccess.Read, FileShare.None);
            // The stream opens before the try, so a missing or locked .acb throws to the caller
            // instead of showing the read-error box. FileShare.None also makes the open fail while
            // any other handle is on the file.
            BinaryReader acbREAD = new BinaryReader(acbFS);

            try
            {
                // 11 bytes past the end of the header look to contains texture information
                acbREAD.BaseStream.Position = textureAddress;

                // Texture Width - 4 bytes
                iWidth = acbREAD.ReadInt32();

                // Texture Height - 4 bytes
                iHeight = acbREAD.ReadInt32();

                // Unknown Flag - 4 bytes
                acbREAD.BaseStream.Position += 4;

                // Texture Compression - 4 bytes
                iFormat = acbREAD.ReadInt32();

                // Texture Unknown Value - 8 bytes
                acbREAD.BaseStream.Position += 8;

                // Texture Mip Map count - 4 bytes
                iMip = acbREAD.ReadInt32();

                // Texture Unknown values - 48 bytes
                acbREAD.BaseStream.Position += 48;

                // Texture Size - 4 bytes
                iSize = acbREAD.ReadInt32();

                // Texture data
                textureData = new byte[iSize];
                // ReadBytes returns a shorter array if the file ends first, so textureData.Length
                // can be below iSize. A negative iSize throws into the catch, and then nothing is
                // written.
                textureData = acbREAD.ReadBytes(iSize);
            }
            catch (Exception re)
            {
                MessageBox.Show("Error reading the image file!\n\n" + re.Message + "\n\n" + re.StackTrace, "Image Read Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                // noWrite makes the method return "" and leaves the node's Tag unchanged.
                noWrite = true;
            }
            // The source is closed before the path check, so it is released on every path,
            // including the early return.
            acbREAD.Close();
            acbFS.Close();

            // ddsPath contains node Text values. GetFullPath resolves any ".." in them, and a name
            // that ends up outside tempDir is refused here before any file is created.
            if (!isInTempDir(ddsPath))
            {
                noWrite = true;
                MessageBox.Show("Error writing the image file!\n\nInvalid file name: " + tNode.Text, "Image Write Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }

            if (noWrite == false)
            {
                // FileMode.Create truncates an existing file of the same name.
                FileStream ddsFS = new FileStream(ddsPath, FileMode.Create, FileAccess.Write, FileShare.None);
                BinaryWriter ddsWRITE = new BinaryWriter(ddsFS);

                // The header below is 4 magic bytes plus 124 bytes. Those 124 are seven ints (28),
                // 11 zero ints (44), 32, the 64/4 field, 4 compression bytes, 5 zero ints (20),
                // the surface value and 4 zero ints (16). Texture data starts at byte 128, so any
                // field change must keep these sizes. Height is written before width, the reverse
                // of the read order.
                try
                {
                    // Flag - 4 bytes
                    for (int i = 0; i < ddsFlag.Length; i++)
                    {
                        // BinaryWriter.Write(char) encodes with UTF-8 by default, so each ASCII
                        // character is one byte. The four entries give the 4-byte magic, the last
                        // being a space.
                        ddsWRITE.Write(Convert.ToChar(ddsFlag[i]));
                    }

                    // Header Size - 4 bytes - 124 always ???
                    ddsWRITE.Write(124);

                    // Header Flags - 4 bytes - 659463 always ???
                    ddsWRITE.Write(659463);

                    // Height - 4 bytes
                    ddsWRITE.Write(iHeight);

                    // Width - 4 bytes
                    ddsWRITE.Write(iWidth);

                    // Texture Size - 4 bytes
                    ddsWRITE.Write(iSize);

                    // Unknown Flag - 4 bytes
                    ddsWRITE.Write(0);

                    // MipCount - ##
                    ddsWRITE.Write(iMip);

                    // Unknown Values - 44 bytes
                    for(int i=0; i<11; i++) {
                        ddsWRITE.Write(0);
                    }

                    // Pixel info - Flags - 4 bytes - always 32?
                    ddsWRITE.Write(32);

                    // Pixel info - Flag 2 - Diabled then (0x00 00 00 00) else 0x04 00 00 00
                    if(iFormat == 0 || iFormat == 7){
                        // Formats 0 and 7 write 64 here and all others write 4. The compression
                        // field below is written for every format.
                        ddsWRITE.Write(64);
                    } else {
                        ddsWRITE.Write(4);
                    }
                    

                    // Pixel info - Texture compression - 4 bytes
                    comFlag = common.returnDXT(iFormat);
                    for (int i = 0; i < comFlag.Length; i++)
                    {
                        // Same one-byte-per-character rule. The header keeps its size only if
                        // returnDXT yields four single ASCII characters.
                        ddsWRITE.Write(Convert.ToChar(comFlag[i]));
                    }

                    // Pixel info - Flags (unknown)- 20 bytes
                    for(int i=0; i<5; i++) {
                        ddsWRITE.Write(0);
                    }

                    // DDS Surface Flags - 4 bytes - ends in C10 when different
                    ddsWRITE.Write(4198408);

                    // DDS Unknown Flags - 16 bytes - last flag is 0000038C
                    for (int i = 0; i < 4; i++)
                    {
                        ddsWRITE.Write(0);
                    }

                    // The texture data - iSize
                    ddsWRITE.Write(textureData);
                }
                catch (Exception de)
                {
                    MessageBox.Show("Error writing the image file!\n\n" + de.Message + "\n\n" + de.StackTrace, "Image Write Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                // Flush and Close also run after a write error. The message is shown, the partial
                // file stays on disk, and the method still rewrites the Tag and returns the path.
                ddsWRITE.Flush();
                ddsWRITE.Close();
                ddsFS.Close();
            } else {
                return "";
            }
            
            // Change the tNode
            tNode.ImageKey = tNode.Tag.ToString();
            // The Tag now reads "<parent Name>,<ddsPath>", and the old Tag is kept in ImageKey.
            // Field 2 no longer holds an offset, so this method can only run while the Tag still
            // has its original form; findMaterial checks for the file on disk before calling.
            tNode.Tag = tNode.Parent.Name + "," + ddsPath;

            return ddsPath;
        }
        /// <summary>
        /// Decompresses the chunks of a datafile into tempDir\&lt;parent Text&gt;\&lt;name&gt;.acb
        /// and then marks the node as an expanded acb. Tag field 0 is the byte offset of the
        /// datafile inside strPath. Chunks are read one after another until the next 8 bytes are
        /// not the marker.
        /// </summary>
        internal static void expandDatafile(string strPath, TreeNode tNode)
        {
            Archive_XLZO DECMP = new Archive_XLZO();
            int intCount;
            long dataStart;
            string fileName = "";
            string chunkMarker = "";
            string tempPath = "";
            string[] splitChar = new string[1] { "," };
            string[] tempInfo = tNode.Tag.ToString().Split(splitChar, StringSplitOptions.None);

            dataStart = Convert.ToInt64(tempInfo[0]);

            FileStream acbFS = new FileStream(strPath, FileMode.Open, FileAccess.Read, FileShare.Read);
            BinaryReader acbREAD = new BinaryReader(acbFS);
            FileStream ddFile = null;

            // Update WaitForm Message
            if(!arxForm.preLoad) {
                arxWaiting.updateMessageLabel("Decompressing datafile ...");
            }

            try
            {
                // The count here gives a number of 8-byte entries that are skipped. A count of 3
                // moves 24 bytes further, to the first chunk marker.
                acbREAD.BaseStream.Position = dataStart + 440;  // 244 Data start block count
                                                                // REF - 224 (Files)
                                                                // REF - 48  (Actual Categories)
                                                                // Source - DataFormats_Types.ksy from Katamari Wiki
                intCount = acbREAD.ReadInt32();

                // Skip up to the file headers - may need to recalculate for REALLY large files
                acbREAD.BaseStream.Position += (intCount * 8);

                // Confirm first bytes are XLZO
                chunkMarker = String.Format("{0:X8}", acbREAD.ReadInt64()).PadLeft(16, '0');
                // ReadInt64 is little-endian and X8 pads to at least 8 digits, so PadLeft(16)
                // gives a fixed 16-digit string. The constant is therefore the marker's bytes in
                // reverse file order.
                if (chunkMarker != "1004FA9957FBAA33")
                {
                    if(!arxForm.preLoad) {
                        // Invoke runs Close on the wait form's own thread before the form is
                        // disposed and cleared. This happens only when not preloading, the same
                        // condition as the message update above.
                        arxForm.waitForm.Invoke(new Action(arxForm.waitForm.Close));
                        arxForm.waitForm.Dispose();
                        arxForm.waitForm = null;
                    }
                    acbREAD.Close();
                    acbFS.Close();
                    MessageBox.Show("This is not a compressed DATAFILE, and its contents are unknown.", "Not a Compressed DATAFILE", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    return;
                }

                // Used for progressbar refresh
                int pgCount = 0;

                // The Category flag still exists within the header
                // this will only expand one category, but will continut to expand all files
                // within that category, no matter the count
                while (chunkMarker == "1004FA9957FBAA33")
                {
                    // Skip the Flag - 1000
                    acbREAD.BaseStream.Position += 2;

                    // Zero or one (0x0D or 0x0E)
                    byte compType = acbREAD.ReadByte();

                    // Unknown Int - 2 bytes
                    short unkINT1 = acbREAD.ReadInt16();

                    // Unknown Int - 2 bytes
                    short unkINT2 = acbREAD.ReadInt16();

                    // Number of compressed blocks - 2 bytes
                    short blockCount = acbREAD.ReadInt16();

                    // Arrays for decompression
                    ushort[] blockSize = new ushort[blockCount];
                    // The chunk header after the marker is 2 skipped bytes, compType, two shorts
                    // and blockCount, then one (original, stored) UInt16 pair per block: 9 +
                    // 4*blockCount bytes. A negative blockCount throws when the arrays are made
                    // and ends in the catch.
                    ushort[] blockOrigin = new ushort[blockCount];

                    for (int i = 0; i < blockCount; i++)
                    {
                        blockOrigin[i] = acbREAD.ReadUInt16();  // Origin size of the compressed block(s)
                        blockSize[i] = acbREAD.ReadUInt16();    // Size of the compressed block(s)
                    }

                    // Update filename on first pass only
                    if (fileName == "")
                    {
                        // fileName is taken from the node only once, so every chunk goes to the
                        // same tempPath.
                        fileName = tNode.Text;
                    }

                    // Remove the extension if it exists
                    fileName = common.returnFilename(fileName);

                    // Give the datafile its own directory
                    tempPath = arxForm.tempDir + "\\" + tNode.Parent.Text + "\\" + fileName + ".acb";

                    // Both the output file and its directory are checked before CreateDirectory,
                    // so neither the parent Text nor the file name can place anything outside
                    // tempDir.
                    if (!isInTempDir(tempPath) || !isInTempDir(arxForm.tempDir + "\\" + tNode.Parent.Text + "\\"))
                    {
                        throw new IOException("Invalid file name: " + fileName);
                    }

                    // Check for directory and create if missing
                    if (!Directory.Exists(arxForm.tempDir + "\\" + tNode.Parent.Text)) {
                        Directory.CreateDirectory(arxForm.tempDir + "\\" + tNode.Parent.Text);
                    }

                    // pgCount restarts for each chunk. The file below opens in Append, so chunks
                    // are added to it in order. A .acb already at tempPath from an earlier run is
                    // appended to as well, not replaced.
                    pgCount = 0;

                    // Create a new file for adding the decompressed data blocks
                    ddFile = new FileStream(tempPath, FileMode.Append, FileAccess.Write, FileShare.None);
                    BinaryWriter ddWRITE = new BinaryWriter(ddFile);

                    // Loop through the decompressed blocks
                    for (int i = 0; i < blockCount; i++)
                    {
                        // ddTemp contains the compressed file's block data
                        byte[] ddTemp;

                        // ddExp contains the expanded blocks
                        byte[] ddExp;

                        // Skip the beginning portion of the decompressed block
                        int unkBYTE = acbREAD.ReadInt32();
                        
                        // Get the block data
                        ddTemp = acbREAD.ReadBytes(blockSize[i]);

                        // Expand it if the stored size differs from the expanded size
                        if (blockOrigin[i] != blockSize[i])
                        {
                            // A block whose stored size equals its original size is copied as is;
                            // otherwise it is decompressed to blockOrigin[i] bytes. Each block is
                            // preceded by a 4-byte value that is read and discarded.
                            ddExp = DECMP.Decompress(compType, ddTemp, blockOrigin[i]);
                        }
                        else
                        {
                            ddExp = ddTemp;
                        }

                        // Append data to the new temp file for that datafile
                        ddWRITE.Write(ddExp);

                        // Update the waitForm progress bar if needed
                        if(arxForm.pgMeter) {
                            // increment the Meter counter
                            pgCount++;

                            // If the meter counter hits our refreshrate, update the progressbar
                            if(pgCount == arxForm.pgRefresh) {
                                // If this equals the value of the meter counter, don't update, as we're done here
                                if(i+1 != blockCount) {
                                    // pContent is our progress scaled to 360
                                    int pContent = (int)(((double)(i + 1) / blockCount) * 360d);
                                    // Check to see if our waitForm still exists, update if it does
                                    if(arxForm.waitForm != null) {
                                        // Updates fire every pgRefresh blocks, except on the last
                                        // block. With pgRefresh 10 and 25 blocks they fire at
                                        // block 10 (144) and block 20 (288). A pgRefresh of 0
                                        // never equals pgCount, so no update happens at all.
                                        arxWaiting.updateProgress(pContent);
                                    }
                                    // Reset the Meter counter
                                    pgCount = 0;
                                }
                            }
                        }
                    }

                    // Check for another block of compression
                    // Search for the XLZO tag 1004FA9957FBAA33
                    chunkMarker = String.Format("{0:X8}", acbREAD.ReadInt64()).PadLeft(16, '0');

                    // The next marker is read before this chunk's writer closes. If the data ends
                    // right after the last block, that read throws, the catch closes ddFile and
                    // shows the error, and the node is not marked expanded.
                    ddWRITE.Flush();
                    ddWRITE.Close();
                    ddFile.Close();
                }

                // Nudge this node to expand the datafile
                tNode.Tag = 0;

                // This change the file's identity so it won't loop forever
                tNode.Name = "acb";

                // Remove the temp label, as we don't need it anymore - file read properly
                tNode.Nodes.RemoveAt(0);
            }
            catch (Exception dde)
            {
                // Only the latest chunk's stream can still be open here; earlier ones were closed
                // at the end of their pass.
                if (ddFile != null) {
                    ddFile.Close();
                }
                MessageBox.Show("Error expanding DATAFILE\n\n" + dde.Message + "\n\n" + dde.StackTrace, "DATAFILE Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            acbREAD.Close();
            acbFS.Close();
        }
        /// <summary>
        /// Resolves a material node to up to three DDS paths, extracting each DDS file that is not
        /// already in tempDir. There is no catch: a failed read reaches the caller after the
        /// finally closes the file.
        /// </summary>
        internal static string[] findMaterial(TreeNode tNode)
        {
            long mtrlStart;
            string extPath = "";
            string acbPath = "";
            string ddsPath = "";
            string ddsRef = "";
            string[] texStruct = new string[3] { "NULL", "NULL", "NULL" };
            string[] mtrlInfo;
            string[] splitChar = new string[1] { "," };
            extPath = common.returnExtension(tNode);
            TreeNode tRoot = common.returnRoot(tNode);
            TreeNode[] matchNodes = new TreeNode[3];

            // acb - Texture
            acbPath = arxForm.tempDir + "\\" + tNode.Parent.Parent.Parent.Text + "\\" + tNode.Parent.Parent.Text + "." + extPath;
            mtrlInfo = tNode.Tag.ToString().Split(splitChar, StringSplitOptions.None);

            // Texture start - 24 bytes from start of find - Identity is 16 bytes earlier
            mtrlStart = Convert.ToInt64(mtrlInfo[2]) + 19;

            // Open the acb file
            FileStream acbFS = new FileStream(acbPath, FileMode.Open, FileAccess.Read, FileShare.None);
            BinaryReader acbREAD = new BinaryReader(acbFS);

            try
            {
                // Texture ID mixed in the first 4 bytes of the body
                acbREAD.BaseStream.Position = mtrlStart;
                // mtrlStart is the Tag offset plus 19. That is the position readMaterial reads as
                // matSetRefA: offset + 3, then 4+4+2+4+2 bytes. The value found there is used as
                // the Name key of the texture-set node.
                ddsRef = String.Format("{0:X4}", acbREAD.ReadInt32()).PadLeft(8, '0');

                // Search the acb file for the ref.
                TreeNode[] testNodes = tRoot.Nodes.Find(ddsRef, true);
                if(testNodes.Length != 0) {
                    // Only the first match is used when several nodes share the key.
                    arxForm.arxTexSetName = testNodes[0].Text;

                    // Get the node information
                    mtrlInfo = testNodes[0].Tag.ToString().Split(splitChar, StringSplitOptions.None);

                    // Set the reading position
                    mtrlStart = Convert.ToInt64(mtrlInfo[2]) + 13;
                    // The three texture IDs sit at the set node's offset + 13, + 19 and + 25. Each
                    // 4-byte ID is followed by 2 skipped bytes.
                    acbREAD.BaseStream.Position = mtrlStart;

                    for(int i = 0; i < 3; i++) {
                        // {0:X4} only sets a minimum of 4 digits, and PadLeft(8,'0') makes every
                        // value 8 hex digits, so 0x1A becomes "0000001A". Nodes.Find matches keys
                        // by this exact text, so node names must be stored in the same format.
                        texStruct[i] = String.Format("{0:X4}", acbREAD.ReadInt32()).PadLeft(8, '0');
                        acbREAD.BaseStream.Position += 2;
                    }

                    for(int i = 0; i < 3; i++) {
                        if(texStruct[i] != "00000000" && texStruct[i] != "NULL") {
                            testNodes = tRoot.Nodes.Find(texStruct[i], true);
                            if(testNodes.Length != 0) {
                                testNodes = tRoot.Nodes.Find(texStruct[i], true);
                                if(testNodes.Length != 0) {
                                    texStruct[i] = testNodes[0].Text;
                                    matchNodes[i] = testNodes[0];
                                } else {
                                    texStruct[i] = "NULL";
                                }
                            } else {
                                texStruct[i] = "NULL";
                            }
                        }
                    }
                }
            }
            finally
            {
                acbREAD.Close();
                acbFS.Close();
            }

            // Expand the DDS files since we've located them
            for(int i = 0; i < 3; i++) {
                // matchNodes[i] is set exactly when texStruct[i] was replaced by a node's Text,
                // and only those entries pass this test, so the Parent chain below starts from a
                // real node. Unresolved IDs hold "NULL" and zero IDs stay "00000000".
                if(texStruct[i] != "NULL" && texStruct[i] != "00000000") {
                    // This finds the file createDDS wrote only when the matched node's Tag
                    // extension is DDS; File.Exists ignores case on Windows. Otherwise createDDS
                    // runs again.
                    ddsPath = arxForm.tempDir + "\\" + matchNodes[i].Parent.Parent.Parent.Text + "\\" + texStruct[i] + ".DDS";
                    if(!File.Exists(ddsPath)) {
                        // createDDS returns "" when reading failed or the path was refused, so a
                        // slot can hold an empty string.
                        texStruct[i] = ResourceExtractor.createDDS(matchNodes[i]);
                    } else {
                        texStruct[i] = ddsPath;
                    }
                }
            }

            return texStruct;
        }
        /// <summary>
        /// Reads a datafile's header. A zero file count at offset 0 adds one child node keyed by
        /// the next 4 characters. Otherwise arxForm.dataStructs is rebuilt with one entry per file,
        /// each carrying the node's ImageIndex as forgeID.
        /// </summary>
        internal static void readDatafile(string strPath, TreeNode tNode)
        {
            byte[] nameByte = new byte[1];
            int forgeID = tNode.ImageIndex;
                
            if (File.Exists(strPath))
            {
                int intCount, intSize, unkCount;
                short fileCount;
                // Only a missing file is handled above. An open that fails for another reason,
                // such as a lock, throws to the caller because the open is outside the try.
                FileStream acbFS = new System.IO.FileStream(strPath, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.None);
                BinaryReader acbREAD = new System.IO.BinaryReader(acbFS);

                // Update WaitForm Message
                if(!arxForm.preLoad) {
                    arxWaiting.updateMessageLabel("Reading datafile information ...");
                }

                try
                {
                    acbREAD.BaseStream.Position = 0;
                    fileCount = acbREAD.ReadInt16();

                    // Not nudged yet, load the root terminal
                    if (fileCount == 0)
                    {
                        ContextMenuStrip ctx;
                        string dataName = "";
                        string dataPath = "";
                        string[] splitChar = new string[2] { "\\", "." };
                        string[] infoChar;
                        TreeNode tArchive = tNode;

                        for (int i = 0; i < 4; i++)
                        {
                            // ReadChar decodes with the reader's default UTF-8 encoding. The four
                            // characters become both the child node's key and its Tag.
                            dataName += acbREAD.ReadChar().ToString();
                        }

                        // Splitting on '\\' and '.' makes the second-to-last piece the file name
                        // without its last extension: "C:\T\abc.acb" gives "abc", and
                        // "C:\T\a.b.acb" gives "b".
                        infoChar = strPath.Split(splitChar, StringSplitOptions.None);

                        dataPath = dataName;
                        tArchive.Nodes.Add(dataName, infoChar[infoChar.Length - 2]);
                        tArchive.LastNode.Tag = dataPath;

                        // The menu is chosen by the key just added, and any key not listed gets
                        // arxExport.
                        switch (tArchive.LastNode.Name)
                        {
                            case "DDS":
                                ctx = arxForm.arxImages;
                                break;
                            case "MDL":
                            case "MDL_2":
                                ctx = arxForm.arxModels;
                                break;
                            case "SKEL":
                                ctx = arxForm.arxSkeletons;
                                break;
                            default:
                                ctx = arxForm.arxExport;
                                break;
                        }
                        tArchive.LastNode.ContextMenuStrip = ctx;

                    } else {
                        byte flagBYTE;
                        int unnamedCount = 0;
                        int pgCount = 0;

                        intCount = 0;
                        intSize = 0;

                        // intCount = file count (count of filenames)
                        // intSize = filename table size (-4)

                        // File count - 2 bytes
                        string[] pdFileID = new string[fileCount];

                        // dataStructs is replaced on every call, so earlier entries are dropped
                        // even if this read fails partway. The index table that follows has 10
                        // bytes per file: a 4-byte ID and 6 skipped bytes.
                        arxForm.dataStructs = new arxForm.acDataStruct[fileCount];

                        // These are the first-level files that are contained in the header
                        for (int i = 0; i < fileCount; i++)
                        {
                            // File index within the node table - 4 bytes
                            pdFileID[i] = String.Format("{0:X4}", acbREAD.ReadInt32()).PadLeft(8, '0');

                            // Unknown 6 bytes
                            acbREAD.BaseStream.Position += 6;

                            // Update the waitForm progress bar if needed
                            if(arxForm.pgMeter) {
                                // increment the Meter counter
                                pgCount++;

                                // If the meter counter hits our refreshrate, update the progressbar
                                if(pgCount == arxForm.pgRefresh) {
                                    // If this equals the value of the meter counter, don't update, as we're done here
                                    if(i+1 != fileCount) {
                                        // pContent is our progress scaled to 360
                                        int pContent = (int)(((double)(i + 1) / fileCount) * 360d);
                                        // Check to see if our waitForm still exists, update if it does
                                        if(arxForm.waitForm != null) {
                                            arxWaiting.updateProgress(pContent);
                                        }
                                        // Reset the Meter counter
                                        pgCount = 0;
                                    }
                                }
                            }
                        }

                        // 4 bytes for the Respective data table
                        intCount = acbREAD.ReadInt32();

                        // This block can be skipped since we know the link-ref for each

                        // Skips over the respective data section within the header
                        // This bock contains the metadata for each file
                        acbREAD.BaseStream.Position += intCount;

                        // Begin reading the info for the data
                        for (int i = 0; i < fileCount; i++)
                        {
                            // Each entry is a position, a size and a name length (4 bytes each),
                            // then the name, an optional timestamp block, and dsDataSize bytes of
                            // data that are skipped.
                            arxForm.dataStructs[i] = new arxForm.acDataStruct();

                            // Add the forge reference;
                            arxForm.dataStructs[i].forgeID = forgeID;

                            // Datafile link-ref - node of the other tree
                            arxForm.dataStructs[i].dsFileID = pdFileID[i];

                            // DDS/MDL/MDL_S/SKEL/ATX Position in file - 4 bytes
                            arxForm.dataStructs[i].dsDataID = acbREAD.ReadInt32();

                            // DDS/MDL/MDL_S/SKEL/ATX file size - 4 bytes
                            arxForm.dataStructs[i].dsDataSize = acbREAD.ReadInt32();

                            // DDS/MDL/MDL_S/SKEL/ATX file name length - 4 bytes
                            arxForm.dataStructs[i].dsFileNameSize = acbREAD.ReadInt32();

                            // DDS/MDL/MDL_S/SKEL/ATX file name
                            arxForm.dataStructs[i].dsFileName = "";
                            // Bytes are decoded one at a time as ASCII, so any byte above 0x7F
                            // becomes '?'. A zero or negative length leaves the name empty.
                            for (int j = 0; j < arxForm.dataStructs[i].dsFileNameSize; j++)
                            {
                                nameByte[0] = acbREAD.ReadByte();
                                arxForm.dataStructs[i].dsFileName += System.Text.Encoding.ASCII.GetString(nameByte);
                            }

                            // If the filename was empty, default as "Unnamed_00ZZ"
                            if (arxForm.dataStructs[i].dsFileName == "")
                            {
                                // Empty names become Unnamed_0000, Unnamed_0001 and so on,
                                // numbered per call in table order.
                                arxForm.dataStructs[i].dsFileName = "Unnamed_" + unnamedCount.ToString().PadLeft(4, '0');
                                unnamedCount++;
                            }

                            // Remove the extension if it exists
                            arxForm.dataStructs[i].dsFileName = common.returnFilename(arxForm.dataStructs[i].dsFileName);

                            // DDS/MDL/MDL_S/SKEL/ATX data pointer - add 1 byte to ref the following data
                            arxForm.dataStructs[i].dsDataPointer = acbREAD.BaseStream.Position-1;

                            // Skip past the potential DDS header - 11 bytes if it exists ...
                            flagBYTE = acbREAD.ReadByte();
                            // dsDataPointer is one byte before this flag byte. With flag 1 the
                            // block is 3 bytes, a count, and 12 bytes per timestamp, so a count of
                            // 2 skips 31 bytes after the flag.
                            if (flagBYTE == 0x01)
                            {
                                // 01 00 00 00 - Unknown
                                acbREAD.BaseStream.Position += 3;

                                // Timestamp count - 4 bytes
                                unkCount = acbREAD.ReadInt32();

                                // Timestamp block - 12 bytes
                                acbREAD.BaseStream.Position += (12 * unkCount);
                            }

                            // Size of entry - *** verify this ***
                            acbREAD.BaseStream.Position += arxForm.dataStructs[i].dsDataSize;

                            // Update the waitForm progress bar if needed
                            if(arxForm.pgMeter) {
                                // increment the Meter counter
                                pgCount++;

                                // If the meter counter hits our refreshrate, update the progressbar
                                if(pgCount == arxForm.pgRefresh) {
                                    // If this equals the value of the meter counter, don't update, as we're done here
                                    if(i+1 != fileCount) {
                                        // pContent is our progress scaled to 360
                                        int pContent = (int)(((double)(i + 1) / fileCount) * 360d);
                                        // Check to see if our waitForm still exists, update if it does
                                        if(arxForm.waitForm != null) {
                                            // pgCount is not reset after the first loop, so the
                                            // first refresh here can come sooner than pgRefresh
                                            // entries. The bar also runs from 0 to 360 a second
                                            // time.
                                            arxWaiting.updateProgress(pContent);
                                        }
                                        // Reset the Meter counter
                                        pgCount = 0;
                                    }
                                }
                            }
                        }
                    }
                }
                catch (Exception re)
                {
                    MessageBox.Show("Error reading the DATFILE!\n\n" + re.Message + "\n\n" + re.StackTrace, "DATAFILE Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                acbREAD.Close();
                acbFS.Close();
            } else {
                MessageBox.Show("DATAFILE missing!", "Missing File", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
        /// <summary>
        /// Reads a forge file's subsection tables into arxForm.fileStructs. The header is a
        /// null-terminated tag that must be "scimitar" in any case, then an int ID copied into
        /// every entry, then the offset of the first table.
        /// </summary>
        internal static void readForge(string strPath, System.Windows.Forms.TreeNode tNode)
        {
            byte[] nameByte = new byte[1];
            char bChar;
            int forgeID = 0;
            int fileCNT = 0;
            int subCNT = 0;
            int subOFF = 0;
            long dataOFF = 0;
            long subOFFSET = 0;
            string forgeTag = "";
            
            FileStream acbFS = new System.IO.FileStream(strPath, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.None);
            BinaryReader acbREAD = new BinaryReader(acbFS);

            // Update WaitForm Message
            if(!arxForm.preLoad) {
                arxWaiting.updateMessageLabel("Reading forge file ...");
            }

            try
            {
                // File header
                while ((bChar = acbREAD.ReadChar()) != 0)
                {
                    // The tag ends at the first null character. A file without one reaches end of
                    // stream, which lands in the catch.
                    forgeTag += bChar.ToString();
                }
                
                if(forgeTag.ToLower() == "scimitar") {
                    // 1 - identifier       4 bytes (int: always 1)
                    forgeID = acbREAD.ReadInt32();

                    // Skip past the forgeTag's null terminator to get at the 8 byte long
                    subOFFSET = acbREAD.ReadInt64();

                    // 2 - nOffset          8 bytes
                    // 3 - unknown          16 bytes
                    // 4 - nOffset2         8 bytes
                    acbREAD.BaseStream.Position = subOFFSET;

                    // Total file count     4 bytes
                    fileCNT = acbREAD.ReadInt32();

                    // 5 - unknown          24 bytes
                    // 6 - nOffset3         8 bytes
                    acbREAD.BaseStream.Position += 28;

                    // Length of last subsection    8 bytes
                    subOFFSET = acbREAD.ReadInt64();

                    // Create an array for the data accumulated and added to each node
                    arxForm.fileStructs = new arxForm.acFileStruct[fileCNT];
                    
                    // fileStructs is sized by the first fileCNT only; the value read again in each
                    // subsection does not resize it. subOFF + subCNT must stay within that size,
                    // otherwise indexing throws and the catch ends the read. The chain of
                    // subsections ends at a next offset of -1, and each subsection header is 40
                    // bytes.
                    while (subOFFSET != -1)
                    {
                        // Move to the subsection - check for multiple subsections
                        acbREAD.BaseStream.Position = subOFFSET;

                        // Count within the subsection       4 bytes
                        subCNT = acbREAD.ReadInt32();

                        // unknown int                        4 bytes
                        acbREAD.BaseStream.Position += 4;

                        // Save the subOffset3                8 bytes
                        dataOFF = acbREAD.ReadInt64();

                        // Save the next subOffsetLength      8 bytes
                        subOFFSET = acbREAD.ReadInt64();

                        // Some kind of count ...             4 bytes
                        subOFF = acbREAD.ReadInt32();      // subsection in forge tree

                        // Some kind of count ...             4 bytes
                        fileCNT = acbREAD.ReadInt32();      // total file count of the forge
                                
                        // Save the 7 nMetaSection Length     8 bytes
                        long nameOFF = acbREAD.ReadInt64();

                        // Move to the file metadata
                        acbREAD.BaseStream.Position = dataOFF;
                        int pgCount = 0;

                        // Data entries are 16 bytes each (8-byte pointer, 4-byte ID, 4-byte size)
                        // and fill indices subOFF through subOFF+subCNT-1.
                        for (int i = subOFF; i < (subOFF+subCNT); i++)
                        {
                            // More data is accumulated by querying the Scimitar AVL tree for each node

                            // File offset - can find content from this address? To compare referenced values?
                            arxForm.fileStructs[i] = new arxForm.acFileStruct();
                            arxForm.fileStructs[i].forgeID = forgeID;
                            arxForm.fileStructs[i].fileDataPointer = acbREAD.ReadInt64();

                            // FileID to reference in the InstanceIndex node of forge file
                            arxForm.fileStructs[i].fileDataID = acbREAD.ReadInt32();

                            // The filesize for the file
                            arxForm.fileStructs[i].fileDataSize = acbREAD.ReadInt32();

                            // Update the waitForm progress bar if needed
                            if(arxForm.pgMeter) {
                                // increment the Meter counter
                                pgCount++;

                                // If the meter counter hits our refreshrate, update the progressbar
                                if(pgCount == arxForm.pgRefresh) {
                                    // If this equals the value of the meter counter, don't update, as we're done here
                                    if(i+1 != (subOFF+subCNT)) {
                                        // pContent is our progress scaled to 360
                                        int pContent = (int)(((double)(i + 1) / (subOFF + subCNT)) * 360d);
                                        // Check to see if our waitForm still exists, update if it does
                                        if(arxForm.waitForm != null) {
                                            // Progress is i+1 over subOFF+subCNT, so later
                                            // subsections start high. With subOFF 100, subCNT 100
                                            // and pgRefresh 50, the first update is at i=149:
                                            // 150/200*360 = 270.
                                            arxWaiting.updateProgress(pContent);
                                        }
                                        // Reset the Meter counter
                                        pgCount = 0;
                                    }
                                }
                            }
                        }

                        // Move to the metaSection
                        acbREAD.BaseStream.Position = nameOFF;

                        // Reset the count
                        pgCount = 0;

                        // We can get more file information from this acbSub
                        for (int i = subOFF; i < (subOFF+subCNT); i++)
                        {
                            // Skip the unknown int                      4 bytes
                            acbREAD.BaseStream.Position += 4;

                            // FileID int64 - matches InstanceIndex node value         8 bytes
                            arxForm.fileStructs[i].fileID = acbREAD.ReadInt64();

                            // Hashing table stuff - we skip over this       28 bytes
                            acbREAD.BaseStream.Position += 28;

                            // File timestamp here???
                            arxForm.fileStructs[i].timeStamp = acbREAD.ReadInt32();

                            // Each name-section entry spans 188 bytes: 44 read before the name and
                            // 144 from here. Jumping to tmpPOS keeps entries aligned whatever the
                            // name length, so the k-th entry of a subsection starts at nameOFF +
                            // 188*k.
                            long tmpPOS = acbREAD.BaseStream.Position + 144;

                            // Read the filename
                            arxForm.fileStructs[i].fileName = "";
                            while ((nameByte[0] = acbREAD.ReadByte()) != 0)
                            {
                                arxForm.fileStructs[i].fileName += System.Text.Encoding.ASCII.GetString(nameByte);
                            }

                            // Filenames appear here ... lol - MDL, DDS, ATX only ... no AUDIO here ...
                            if (arxForm.fileStructs[i].fileName == "")
                            {
                                // Generate a name from the forge filename and the file's data ID
                                // Only really useful for identifying MDL, SKEL, DDS, and ATX
                                string[] splitChar = new string[] { "\\", ".", "," };
                                string[] tempSplit = strPath.Split(splitChar, StringSplitOptions.None);

                                // Unnamed files get the forge file name plus the data ID in at
                                // least 4 hex digits: "C:\g\abc.forge" with ID 0x1A gives
                                // "abc_001A".
                                arxForm.fileStructs[i].fileName = tempSplit[tempSplit.Length - 2] + "_" + String.Format("{0:X4}", arxForm.fileStructs[i].fileDataID);
                            }

                            // Remove the extension if it exists
                            arxForm.fileStructs[i].fileName = common.returnFilename(arxForm.fileStructs[i].fileName);

                            acbREAD.BaseStream.Position = tmpPOS;

                            // Update the waitForm progress bar if needed
                            if(arxForm.pgMeter) {
                                // increment the Meter counter
                                pgCount++;

                                // If the meter counter hits our refreshrate, update the progressbar
                                if(pgCount == arxForm.pgRefresh) {
                                    // If this equals the value of the meter counter, don't update, as we're done here
                                    if(i+1 != (subOFF+subCNT)) {
                                        // pContent is our progress scaled to 360
                                        int pContent = (int)(((double)(i + 1) / (subOFF + subCNT)) * 360d);
                                        // Check to see if our waitForm still exists, update if it does
                                        if(arxForm.waitForm != null) {
                                            arxWaiting.updateProgress(pContent);
                                        }
                                        // Reset the Meter counter
                                        pgCount = 0;
                                    }
                                }
                            }
                        }
                    }
                } else {
                    // A file with any other tag leaves fileStructs as it was.
                    MessageBox.Show("Not a valid forge file!", "Not a Valid File", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
            catch (Exception re)
            {
                MessageBox.Show("Error reading the forge file!\n\n" + re.Message + "\n\n" + re.StackTrace, "Forge File Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            acbREAD.Close();
            acbFS.Close();
        }
        /// <summary>
        /// Reads the material at the node's Tag offset into arxForm.matStruct. Fixed fields run
        /// from offset + 3 to the instruction count at offset + 96, and instruction records start
        /// at offset + 100. There is no catch, so read errors reach the caller after the finally
        /// closes the file.
        /// </summary>
        internal static void readMaterial(TreeNode tNode)
        {
            long mtrlStart;
            string mtrlOrg;
            string extPath = "";
            string[] mtrlInfo;
            string[] splitChar = new string[1] { "," };
            extPath = common.returnExtension(tNode);

            // acb - Texture
            mtrlOrg = arxForm.tempDir + "\\" + tNode.Parent.Parent.Parent.Text + "\\" + tNode.Parent.Parent.Text + "." + extPath;
            mtrlInfo = tNode.Tag.ToString().Split(splitChar, StringSplitOptions.None);

            // Texture start - 24 bytes from start of find - Identity is 16 bytes earlier
            mtrlStart = Convert.ToInt64(mtrlInfo[2]);

            // Open the acb file
            FileStream acbFS = new FileStream(mtrlOrg, FileMode.Open, FileAccess.Read, FileShare.None);
            BinaryReader acbREAD = new BinaryReader(acbFS);

            try
            {
                // Move to the material section - 86 bytes past the file section
                acbREAD.BaseStream.Position = mtrlStart + 3;

                // File ID so we can connect node information together
                arxForm.matStruct.fileID = String.Format("{0:X4}", acbREAD.ReadInt32()).PadLeft(8, '0');

                // The resource type - might be best to pass this along to the OpenGL renderer?
                arxForm.matStruct.resType = String.Format("{0:X4}", acbREAD.ReadInt32()).PadLeft(8, '0');

                // Skip the rest of the flag
                acbREAD.BaseStream.Position += 2;

                // Get the shader reference - like a converter from one type to another?
                arxForm.matStruct.shaderRef = String.Format("{0:X4}", acbREAD.ReadInt32()).PadLeft(8, '0');

                // Skip the rest of the shader block
                acbREAD.BaseStream.Position += 2;

                // Material format - node on parent table that tells what format the material is in - possibly a pixelshader config?
                arxForm.matStruct.matSetRefA = String.Format("{0:X4}", acbREAD.ReadInt32()).PadLeft(8, '0');

                // Not sure what this is yet ... Maybe some kind of morphine props?
                arxForm.matStruct.matSetRefB = String.Format("{0:X4}", acbREAD.ReadInt32()).PadLeft(8, '0');

                // Another node on parent table that acts like a potential renderer flag?
                arxForm.matStruct.unkRefA = String.Format("{0:X4}", acbREAD.ReadInt32()).PadLeft(8, '0');

                // Skip unknown info and floats we don't know about
                acbREAD.BaseStream.Position += 41;
            
                // Could also be a reference to a pixel shader?
                arxForm.matStruct.unkRefB = String.Format("{0:X4}", acbREAD.ReadInt32()).PadLeft(8, '0');
            
                // Skip unknown info and floats we don't know about
                acbREAD.BaseStream.Position += 12;

                // Could also be a reference ...
                arxForm.matStruct.unkRefH = String.Format("{0:X4}", acbREAD.ReadInt32()).PadLeft(8, '0');

                // Skip unknown position indicator
                acbREAD.BaseStream.Position += 4;

                // Some kind of instruction counter?
                arxForm.matStruct.unkCount = acbREAD.ReadInt32();

                // We build some arrays from the count that we just captured
                arxForm.matStruct.instruction  = new short[arxForm.matStruct.unkCount];
                // Every array is sized by unkCount, which comes from the file. A negative count
                // throws OverflowException to the caller.
                arxForm.matStruct.unkRefC      = new string[arxForm.matStruct.unkCount];
                arxForm.matStruct.unkRefD      = new string[arxForm.matStruct.unkCount];
                arxForm.matStruct.unkFloat     = new float[arxForm.matStruct.unkCount];
                arxForm.matStruct.unkVector4_1 = new Vector4[arxForm.matStruct.unkCount];
                arxForm.matStruct.unkVector4_2 = new Vector4[arxForm.matStruct.unkCount];
                arxForm.matStruct.unkRefE      = new string[arxForm.matStruct.unkCount];
                arxForm.matStruct.unkRefF      = new string[arxForm.matStruct.unkCount];
                arxForm.matStruct.unkIntA      = new int[arxForm.matStruct.unkCount];
                arxForm.matStruct.unkIntB      = new int[arxForm.matStruct.unkCount];
                arxForm.matStruct.unkIntC      = new int[arxForm.matStruct.unkCount];
                arxForm.matStruct.unkIntD      = new int[arxForm.matStruct.unkCount];
                arxForm.matStruct.unkRefG      = new string[arxForm.matStruct.unkCount];
                arxForm.matStruct.unkRefI      = new string[arxForm.matStruct.unkCount];
            
                // Loop through the instructions to find usable references
                for(int i=0; i<arxForm.matStruct.unkCount; i++) {

                    // Each record starts with refC, refD, 2 skipped bytes and the instruction
                    // code, 12 bytes in all. The payload length depends on the code.
                    arxForm.matStruct.unkRefC[i] = String.Format("{0:X4}", acbREAD.ReadInt32()).PadLeft(8, '0');
                    arxForm.matStruct.unkRefD[i] = String.Format("{0:X4}", acbREAD.ReadInt32()).PadLeft(8, '0');
                    acbREAD.BaseStream.Position += 2;

                    arxForm.matStruct.instruction[i] = acbREAD.ReadInt16();

                    switch (arxForm.matStruct.instruction[i]) {
                        // Payload sizes are 4 bytes for 0x000A, 16 for 0x000D and 0x000E, and for
                        // 0x0013 either 29 bytes ("7D08460D") or 42 ("C52E2125"). A 0x0013 record
                        // with any other refD reads no payload, so the next record is read from
                        // the current position.
                        case 0x000A:
                            // Captured value (keep):   float float       //potential toon value?
                            arxForm.matStruct.unkFloat[i] = acbREAD.ReadSingle(); 
                            break;

                        // Most of the data we care about will occur in the following instructions
                        case 0x000D:
                        case 0x000E:
                            // Captured value (keep):   float float float float    // Vector 4D
                            arxForm.matStruct.unkVector4_1[i].X = acbREAD.ReadSingle();
                            arxForm.matStruct.unkVector4_1[i].Y = acbREAD.ReadSingle();
                            arxForm.matStruct.unkVector4_1[i].Z = acbREAD.ReadSingle();
                            arxForm.matStruct.unkVector4_1[i].W = acbREAD.ReadSingle();
                            break;

                        // We can read into the info contained at instruction 0x0013 and extract some interesting data
                        case 0x0013:
                            switch (arxForm.matStruct.unkRefD[i]) {
                                case "7D08460D":
                                    // Skip the 00?
                                    acbREAD.BaseStream.Position += 1;

                                    // Captured value (keep):   int int int int
                                    arxForm.matStruct.unkRefE[i] = String.Format("{0:X4}", acbREAD.ReadInt32()).PadLeft(8, '0');
                                    arxForm.matStruct.unkRefF[i] = String.Format("{0:X4}", acbREAD.ReadInt32()).PadLeft(8, '0');
                                    arxForm.matStruct.unkIntA[i] = acbREAD.ReadInt32();
                                    arxForm.matStruct.unkIntB[i] = acbREAD.ReadInt32();

                                    // Captured value (keep):   short ... Likely a flag in material format table
                                    arxForm.matStruct.unkIntC[i] = acbREAD.ReadInt16();

                                    // Captured value (keep):   int
                                    arxForm.matStruct.unkRefG[i] = String.Format("{0:X4}", acbREAD.ReadInt32()).PadLeft(8, '0');

                                    // Captured value (keep):   short
                                    arxForm.matStruct.unkIntD[i] = acbREAD.ReadInt16();

                                    // Captured value (keep):   int
                                    arxForm.matStruct.unkRefI[i] = String.Format("{0:X4}", acbREAD.ReadInt32()).PadLeft(8, '0');

                                    break;
                                case "C52E2125":
                                    // Captured value (keep):   int int
                                    arxForm.matStruct.unkRefE[i] = String.Format("{0:X4}", acbREAD.ReadInt32()).PadLeft(8, '0');
                                    arxForm.matStruct.unkRefF[i] = String.Format("{0:X4}", acbREAD.ReadInt32()).PadLeft(8, '0');

                                    // Captured value (keep):   vector4 vector4
                                    arxForm.matStruct.unkVector4_1[i].X = acbREAD.ReadSingle();
                                    arxForm.matStruct.unkVector4_1[i].Y = acbREAD.ReadSingle();
                                    arxForm.matStruct.unkVector4_1[i].Z = acbREAD.ReadSingle();
                                    arxForm.matStruct.unkVector4_1[i].W = acbREAD.ReadSingle();
                                    arxForm.matStruct.unkVector4_2[i].X = acbREAD.ReadSingle();
                                    arxForm.matStruct.unkVector4_2[i].Y = acbREAD.ReadSingle();
                                    arxForm.matStruct.unkVector4_2[i].Z = acbREAD.ReadSingle();
                                    arxForm.matStruct.unkVector4_2[i].W = acbREAD.ReadSingle();

                                    // Captured value (keep):   int
                                    arxForm.matStruct.unkIntA[i] = acbREAD.ReadInt16();
                                    break;
                            }
                            break;

                        default:
                                MessageBox.Show("New Instruction Found - " + arxForm.matStruct.instruction[i].ToString(), "New Instruction", MessageBoxButtons.OK, MessageBoxIcon.Information);
                                // The finally block closes the reader and stream again; closing an
                                // already closed stream has no effect.
                                acbREAD.Close();
                                acbFS.Close();
                                return;
                    }
                }
            }
            finally
            {
                acbREAD.Close();
                acbFS.Close();
            }
        }
        /// <summary>
        /// Parses an MDL or MDL_S entry into a fresh arxForm.acModel, chosen by Tag field 1 in
        /// lower case. Any other extension stops after modelType. Early returns leave acModel
        /// partly filled, and the finally always closes the file.
        /// </summary>
        internal static void readModel(TreeNode tNode)
        {
            // Loop for skeleton count in MDL and MDL_SKUS
            // 2C 08 09 25
            // 5 conditions in switch for 4 long values
            // anomaly 00 00 00 00 00 00 80 3F FF FF 7F 7F

            int vCount, fCount;
            int intSize;
            short recordFlag;
            long mtrlStart;
            string mtrlOrg, mtrlPath;
            string extPath = "";
            string[] mtrlInfo;
            string[] splitChar = new string[1] { "," };
            extPath = common.returnExtension(tNode);

            // Create global model structure
            arxForm.acModel = new arxForm.acModelStruct();

            // Set the default scale for the model
            arxForm.acModel.modelScale = 1f;

            // Determine if the model is texture based, flat only, or not textured
            arxForm.acModel.typeSwitch = 3;

            // acb - MDL/MDL_S
            mtrlInfo = tNode.Tag.ToString().Split(splitChar, StringSplitOptions.None);
            mtrlPath = mtrlInfo[1];

            // MDL_S start (mtrlType) - 11 bytes from start
            mtrlStart = Convert.ToInt64(mtrlInfo[2]) + 11;

            // Open the acb file
            FileStream acbFS = new FileStream(mtrlOrg = arxForm.tempDir + "\\" + tNode.Parent.Parent.Parent.Text + "\\" + tNode.Parent.Parent.Text + "." + extPath, FileMode.Open, FileAccess.Read, FileShare.None);
            // mtrlOrg is assigned inside the constructor call. It is the same
            // tempDir\<great-grandparent>\<grandparent>.<ext> path the other readers build.
            BinaryReader acbREAD = new BinaryReader(acbFS);

            try
            {
                // Move to the files position
                acbREAD.BaseStream.Position = mtrlStart;

                // Soft Model or Skinned Model?
                arxForm.acModel.modelType = acbREAD.ReadInt32();

                // Read according to the modelType
                switch(mtrlInfo[1].ToLower()) {
                    // Default model type
                    case "mdl":
                        arxForm.acModel.aCount = 0;
                    
                        // Skip flag indicator - 0x01
                        acbREAD.BaseStream.Position += 1;

                        // Read the count of how many a-triggers are in the model
                        arxForm.acModel.aCount = acbREAD.ReadInt32();
                        // The block inside is walked exactly twice, whatever aCount holds. Each
                        // step reads a count and skips count times an element size, so a count of
                        // 3 at a 12-byte step skips 36 bytes. Three counts must be zero. A
                        // non-zero one stops the read with acModel partly filled, and the finally
                        // still closes the file.
                        if (arxForm.acModel.aCount > 0) {
                            // Skip past the a-trigger indicator - 0x03
                            acbREAD.BaseStream.Position += 1;

                            // Read to see if we stumbled onto a bone section - sHeader needs a count
                            for (int i = 0; i < 2; i++) {
                                // Skip the first part of the header (02 00 00 00)
                                acbREAD.BaseStream.Position += 12;

                                // Skip past the first model struct (1st 2nd) - 4 bytes
                                intSize = acbREAD.ReadInt32();
                                acbREAD.BaseStream.Position += (intSize * 4);

                                // Skip past the second model struct (1st 2nd) - 4 bytes
                                intSize = acbREAD.ReadInt32();
                                acbREAD.BaseStream.Position += (intSize * 4);

                                // Skip past the third model struct (1st) - 4 bytes
                                intSize = acbREAD.ReadInt32();
                                if (intSize > 0)
                                {
                                    MessageBox.Show("Undetermined block of model information.", "Model Read Issue", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                                    return;
                                }

                                // Skip past the third model struct (2nd) - 4 bytes
                                intSize = acbREAD.ReadInt32(); 
                                acbREAD.BaseStream.Position += (intSize * 4);

                                // Skip past the fourth model struct (1st) - 4 bytes
                                intSize = acbREAD.ReadInt32();
                                // This count is a byte length, not an element count, and is
                                // skipped as is. The same holds for the count after the 16-byte
                                // step.
                                acbREAD.BaseStream.Position += intSize;

                                // Skip past the fourth model struct (2nd) - 4 bytes
                                intSize = acbREAD.ReadInt32();
                                acbREAD.BaseStream.Position += (intSize * 12);

                                // Skip past the fourth model struct (3rd) - 4 bytes
                                intSize = acbREAD.ReadInt32();
                                acbREAD.BaseStream.Position += (intSize * 12);

                                // Skip past the fourth model struct (4th) - 4 bytes
                                intSize = acbREAD.ReadInt32();
                                acbREAD.BaseStream.Position += (intSize * 12);

                                // Skip past the fourth model struct (5th) - 4 bytes
                                intSize = acbREAD.ReadInt32();
                                acbREAD.BaseStream.Position += (intSize * 12);

                                // Skip past the fifth model struct (1st) - 4 bytes
                                intSize = acbREAD.ReadInt32();
                                if (intSize > 0)
                                {
                                    MessageBox.Show("Undetermined block of model information.", "Model Read Issue", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                                    return;
                                }

                                // Skip past the sixth model struct (1st) - 4 bytes
                                intSize = acbREAD.ReadInt32();
                                acbREAD.BaseStream.Position += (intSize * 4);

                                // Skip past the sixth model struct (2nd) - 4 bytes
                                intSize = acbREAD.ReadInt32();
                                acbREAD.BaseStream.Position += (intSize * 4);

                                // Skip past the seventh model struct (1st) - 4 bytes
                                intSize = acbREAD.ReadInt32();
                                acbREAD.BaseStream.Position += (intSize * 16);

                                // Skip past the eighth model struct (1st) - 4 bytes
                                intSize = acbREAD.ReadInt32();
                                acbREAD.BaseStream.Position += (intSize);

                                // Skip past the ninth model struct (1st) - 4 bytes
                                intSize = acbREAD.ReadInt32();
                                if (intSize > 0)
                                {
                                    MessageBox.Show("Undetermined block of model information.", "Model Read Issue", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                                    return;
                                }

                                // Ends off at the TEXTURE struct
                                intSize = acbREAD.ReadInt32();
                                acbREAD.BaseStream.Position += (intSize * 13);

                                // Skip past the eleventh model struct (1st) - 4 bytes
                                intSize = acbREAD.ReadInt32();
                                acbREAD.BaseStream.Position += (intSize * 8);

                                // Skip past the twelfth model struct (1st) - 4 bytes
                                intSize = acbREAD.ReadInt32();
                                acbREAD.BaseStream.Position += (intSize * 4);

                                // Skip the flag indicator
                                acbREAD.BaseStream.Position += 8;
                            }
                        }

                        // Get the boneCount for the bone section
                        arxForm.acModel.boneCount = acbREAD.ReadInt32();
                        // After the bone table, 5 bytes are skipped and the next int must format
                        // as "FC9E1595". Otherwise the read stops with an error before any vertex
                        // data is read.
                        if (arxForm.acModel.boneCount > 0) {
                            // Bones are skipped at 40 bytes each, so 5 bones move Position by 200.
                            for (int i = 0; i < arxForm.acModel.boneCount; i++) {
                                acbREAD.BaseStream.Position += 40;
                            }
                        }
                        // Some models have textures in their root, look for a flag
                        acbREAD.BaseStream.Position += 5;

                        // Switch from texture model to flat model
                        string modelSignature = String.Format("{0:X4}", acbREAD.ReadInt32()).PadLeft(8, '0');

                        // A model with a body flag here!
                        if (modelSignature == "FC9E1595")
                        {
                            // This is the vertex size - 20, 24, or 32
                            acbREAD.BaseStream.Position += 14;

                            // Vert size - 1 byte
                            arxForm.acModel.vertTableSize = acbREAD.ReadByte();

                            // Read meshcount for the model
                            arxForm.acModel.meshCount = acbREAD.ReadInt32();

                            // Create structures to hold mesh data
                            arxForm.acModel.meshData = new arxForm.acMeshStruct[arxForm.acModel.meshCount];

                            // Body Mesh (multiple of 20 byte struct total)
                            for (int i = 0; i < arxForm.acModel.meshCount; i++)
                            {
                                // Skip the unknown int at start - 4 bytes
                                // Skip the first face count - 4 bytes
                                acbREAD.BaseStream.Position += 8;

                                // Tells us the body part/mesh id - 4 bytes
                                arxForm.acModel.meshData[i].meshTable.X = acbREAD.ReadInt32(); 
                            
                                // Skip the unknown int 2 at start - 4 bytes
                                acbREAD.BaseStream.Position += 4;

                                // Vertex start - 4 bytes
                                arxForm.acModel.meshData[i].meshTable.Y = acbREAD.ReadInt32(); 
                            
                                // Vertex count - 4 bytes
                                arxForm.acModel.meshData[i].meshTable.Z = acbREAD.ReadInt32();

                                // Face start - 4 bytes
                                arxForm.acModel.meshData[i].meshTable.W = acbREAD.ReadInt32();   
                            
                                // Skip the delimeter/first face count - 4 bytes
                                acbREAD.BaseStream.Position += 4;
                            }

                            // Shadow Mesh (multiple of 20 byte struct total)
                            arxForm.acModel.shadowCount = acbREAD.ReadInt32();
                            // Mesh entries above and shadow entries here each consume 32 bytes: 8
                            // skipped, X, 4 skipped, Y, Z, W, 4 skipped. Three entries move
                            // Position by 96.
                            arxForm.acModel.shadowData = new arxForm.acMeshStruct[arxForm.acModel.shadowCount];
                            for (int i = 0; i < arxForm.acModel.shadowCount; i++)
                            {
                                // Skip the flag and face count at start - 8 bytes
                                acbREAD.BaseStream.Position += 8;

                                // Tells us the body part/mesh id - 4 bytes
                                arxForm.acModel.shadowData[i].meshTable.X = acbREAD.ReadInt32();

                                // Skip the unknown int 2 at start - 4 bytes
                                acbREAD.BaseStream.Position += 4;

                                // Vertex start - 4 bytes
                                arxForm.acModel.shadowData[i].meshTable.Y = acbREAD.ReadInt32();

                                // Vertex count - 4 bytes
                                arxForm.acModel.shadowData[i].meshTable.Z = acbREAD.ReadInt32();

                                // Face start - 4 bytes
                                arxForm.acModel.shadowData[i].meshTable.W = acbREAD.ReadInt32();
                        
                                // Skip the delimeter/first face count - 4 bytes
                                acbREAD.BaseStream.Position += 4;
                            }

                            // Global vert count
                            vCount = acbREAD.ReadInt32();
                            // vCount is a byte length: 2400 bytes with vertTableSize 24 gives 100
                            // vertices. Integer division drops a remainder without skipping it, so
                            // any leftover bytes are read next as fCount. A vertTableSize of 0
                            // throws DivideByZeroException, which no catch here handles.
                            arxForm.acModel.vertCount = vCount / arxForm.acModel.vertTableSize;

                            // Create structures to hold vertex data
                            arxForm.acModel.vertData = new arxForm.acVertStruct[arxForm.acModel.vertCount];

                            // Each case must consume exactly vertTableSize bytes. 20 = 6 position
                            // + 2 pad + 6 normal + 2 pad + 4 UV; 24 widens the second pad to 6; 32
                            // adds 4 bone index bytes and 4 weight bytes. With vertCount 0 this
                            // loop never runs, so an unsupported size is not reported.
                            for (int i = 0; i < arxForm.acModel.vertCount; i++)
                            {
                                // Dynamically read the vertexData according to the type
                                switch(arxForm.acModel.vertTableSize) {

                                    // 20 byte vertData
                                    case 20:
                                        arxForm.acModel.vertData[i].vertex.X = acbREAD.ReadInt16();
                                        arxForm.acModel.vertData[i].vertex.Y = acbREAD.ReadInt16();
                                        arxForm.acModel.vertData[i].vertex.Z = acbREAD.ReadInt16();
                                        acbREAD.BaseStream.Position += 2;
                                        arxForm.acModel.vertData[i].normals.X = acbREAD.ReadInt16();
                                        arxForm.acModel.vertData[i].normals.Y = acbREAD.ReadInt16();
                                        arxForm.acModel.vertData[i].normals.Z = acbREAD.ReadInt16();
                                        acbREAD.BaseStream.Position += 2;
                                        arxForm.acModel.vertData[i].tVert.X = acbREAD.ReadInt16();
                                        arxForm.acModel.vertData[i].tVert.Y = acbREAD.ReadInt16();
                                        break;

                                    // 24 byte vertData
                                    case 24:
                                        arxForm.acModel.vertData[i].vertex.X = acbREAD.ReadInt16();
                                        arxForm.acModel.vertData[i].vertex.Y = acbREAD.ReadInt16();
                                        arxForm.acModel.vertData[i].vertex.Z = acbREAD.ReadInt16();
                                        acbREAD.BaseStream.Position += 2;
                                        arxForm.acModel.vertData[i].normals.X = acbREAD.ReadInt16();
                                        arxForm.acModel.vertData[i].normals.Y = acbREAD.ReadInt16();
                                        arxForm.acModel.vertData[i].normals.Z = acbREAD.ReadInt16();
                                        acbREAD.BaseStream.Position += 6;
                                        arxForm.acModel.vertData[i].tVert.X = acbREAD.ReadInt16();
                                        arxForm.acModel.vertData[i].tVert.Y = acbREAD.ReadInt16();
                                        break;

                                    // 32 byte vertData
                                    case 32:
                                        arxForm.acModel.vertData[i].vertex.X = acbREAD.ReadInt16();
                                        arxForm.acModel.vertData[i].vertex.Y = acbREAD.ReadInt16();
                                        arxForm.acModel.vertData[i].vertex.Z = acbREAD.ReadInt16();
                                        acbREAD.BaseStream.Position += 2;
                                        arxForm.acModel.vertData[i].normals.X = acbREAD.ReadInt16();
                                        arxForm.acModel.vertData[i].normals.Y = acbREAD.ReadInt16();
                                        arxForm.acModel.vertData[i].normals.Z = acbREAD.ReadInt16();
                                        acbREAD.BaseStream.Position += 6;
                                        arxForm.acModel.vertData[i].tVert.X = acbREAD.ReadInt16();
                                        arxForm.acModel.vertData[i].tVert.Y = acbREAD.ReadInt16();
                                        arxForm.acModel.vertData[i].boneNum.X = acbREAD.ReadByte();
                                        arxForm.acModel.vertData[i].boneNum.Y = acbREAD.ReadByte();
                                        arxForm.acModel.vertData[i].boneNum.Z = acbREAD.ReadByte();
                                        arxForm.acModel.vertData[i].boneNum.W = acbREAD.ReadByte();
                                        arxForm.acModel.vertData[i].boneWgt.X = acbREAD.ReadByte();
                                        arxForm.acModel.vertData[i].boneWgt.Y = acbREAD.ReadByte();
                                        arxForm.acModel.vertData[i].boneWgt.Z = acbREAD.ReadByte();
                                        arxForm.acModel.vertData[i].boneWgt.W = acbREAD.ReadByte();
                                        break;

                                    default:
                                        MessageBox.Show("Not yet implemented!\n\nvertTableSize = " + arxForm.acModel.vertTableSize, "Vert Read", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                                        return;
                                }
                            }

                            // Global face count
                            fCount = acbREAD.ReadInt32();
                            // fCount is also a byte length: 600 bytes gives 100 triangles of three
                            // UInt16 each.
                            arxForm.acModel.faceCount = fCount / 6; // Faces have 3 ushort values

                            // Create structures to hold face data
                            arxForm.acModel.faceData = new arxForm.acFaceStruct[arxForm.acModel.faceCount];

                            for (int i = 0; i < arxForm.acModel.faceCount; i++)
                            {
                                // The first index in the file goes to Y and the second to X. Each
                                // stored triangle therefore has the reverse winding of its on-disk
                                // order, and code reading faceIndex relies on this.
                                arxForm.acModel.faceData[i].faceIndex.Y = acbREAD.ReadUInt16();
                                arxForm.acModel.faceData[i].faceIndex.X = acbREAD.ReadUInt16();
                                arxForm.acModel.faceData[i].faceIndex.Z = acbREAD.ReadUInt16();
                            }                     

                        } else {
                            MessageBox.Show("Error reading model file!", "Model Read Issue", MessageBoxButtons.OK, MessageBoxIcon.Error);
                            return;
                        }

                        // Extra data when not a soft model
                        arxForm.acModel.CValues = new int[5];
                        // Five counts follow the faces. Only the one at index 4 has a known
                        // layout, and any other non-zero count stops the read.
                        for (int i = 0; i < 5; i++)
                        {
                            arxForm.acModel.CValues[i] = acbREAD.ReadInt32();
                            if (arxForm.acModel.CValues[i] > 0)
                            {
                                // Position-4 in the message below is where the offending count was
                                // read.
                                switch (i)
                                {
                                    // This array is a count for something???
                                    // I know there are a lot of counted values in the models pg.2
                                    // GK84spaceHead is about 3FF (1023) bytes into the block, and has 1023 (0-1022)
                                    // x3 vertices is 3069 (0-3068); then 180 entries are in the Array 1 block
                                    // multiple of 45 in count 13 A-Array1 block, 1024 + 4614 + 20 (offset) = 5658
                                    //  character correlated successfully with the forge, Camera=82, Wing=4096
                                    case 4:
                                        // Each record is 14 bytes, a flag byte, 4 more bytes only
                                        // when the flag is 1, then 42 bytes: 57 or 61 bytes in
                                        // all. Two records with one flagged advance 118 bytes.
                                        for (int j = 0; j < arxForm.acModel.CValues[i]; j++)
                                        {
                                            acbREAD.BaseStream.Position += 14;
                                            recordFlag = acbREAD.ReadByte();
                                            if (recordFlag == 1)
                                            {
                                                acbREAD.BaseStream.Position += 4;
                                            }
                                            acbREAD.BaseStream.Position += 42;
                                        }
                                        break;

                                    default:
                                        MessageBox.Show("Unknown block of information!\nFound at " + (acbREAD.BaseStream.Position - 4).ToString(), "Unknown Block", MessageBoxButtons.OK, MessageBoxIcon.Error);
                                        return;
                                }
                            }
                        }

                        acbREAD.BaseStream.Position += 8;   // 20 AB 06 E8 AB A5 AB AB - unknown block of info

                        // Get the materialsCount
                        arxForm.acModel.materialCount = acbREAD.ReadInt32();
                        arxForm.acModel.materialId = new string[arxForm.acModel.materialCount];

                        // texStruct - holds the Diffuse, Ambient, and Distortion DDS names
                        arxForm.materialStruct.materials = new string[arxForm.acModel.materialCount][];

                        // Each material entry is 6 bytes: 2 skipped, then a 4-byte ID written as 8
                        // hex digits. materialStruct.materials gets one empty three-slot row per
                        // material, and is replaced on every call.
                        for (int i = 0; i < arxForm.acModel.materialCount; i++)
                        {
                            arxForm.materialStruct.materials[i] = new string[3];
                            acbREAD.BaseStream.Position += 2;
                            arxForm.acModel.materialId[i] = String.Format("{0:X4}", acbREAD.ReadInt32()).PadLeft(8, '0');
                        }
                    break;

                    // Soft Model type - returns mvaStruct and mvbStruct
                    case "mdl_s":
                        // The reads below fill softMesh strictly in file order, and each array is
                        // preceded by its 4-byte count.
                        arxForm.acModel.softBody = 1;
                        arxForm.acModel.softMesh = new arxForm.acSoftMeshStruct();

                        // Soft Model 1 - Flag
                        acbREAD.BaseStream.Position += 2;

                        // ID - 4 bytes
                        arxForm.acModel.softMesh.HeaderId1 = acbREAD.ReadInt32();
                        // Header type - 4 bytes
                        arxForm.acModel.softMesh.HeaderType1 = acbREAD.ReadInt32();

                        //Padding?? - 2 bytes
                        acbREAD.BaseStream.Position += 2;

                        // ID - 4 bytes
                        arxForm.acModel.softMesh.ObjectId1 = acbREAD.ReadInt32();
                        // Count - 4 bytes
                        arxForm.acModel.softMesh.UnknownInt = acbREAD.ReadInt32();

                        // Skip the flag
                        acbREAD.BaseStream.Position += 1;

                        // Soft Model 2 - Flag
                        // ID - 4 bytes
                        arxForm.acModel.softMesh.HeaderId2 = acbREAD.ReadInt32();
                        // Header type - 4 bytes
                        arxForm.acModel.softMesh.HeaderType2 = acbREAD.ReadInt32();

                        // Padding ??
                        acbREAD.BaseStream.Position += 2;

                        // ID or Count - 4 bytes
                        arxForm.acModel.softMesh.ObjectId2 = acbREAD.ReadInt32();
                        // Count - 4 bytes
                        arxForm.acModel.softMesh.Count1 = acbREAD.ReadInt32();
                        // 3 float struct vert list
                        arxForm.acModel.softMesh.Vector3Array1 = new Vector3[arxForm.acModel.softMesh.Count1];
                        for(int i = 0; i<arxForm.acModel.softMesh.Count1; i++) {
                            arxForm.acModel.softMesh.Vector3Array1[i].X = acbREAD.ReadSingle();
                            arxForm.acModel.softMesh.Vector3Array1[i].Y = acbREAD.ReadSingle();
                            arxForm.acModel.softMesh.Vector3Array1[i].Z = acbREAD.ReadSingle();
                        }

                        // Count - 4 bytes
                        arxForm.acModel.softMesh.Count2 = acbREAD.ReadInt32();
                        // 3 float struct vert list
                        arxForm.acModel.softMesh.Vector3Array2 = new Vector3[arxForm.acModel.softMesh.Count2];
                        for(int i = 0; i<arxForm.acModel.softMesh.Count2; i++) {
                            arxForm.acModel.softMesh.Vector3Array2[i].X = acbREAD.ReadSingle();
                            arxForm.acModel.softMesh.Vector3Array2[i].Y = acbREAD.ReadSingle();
                            arxForm.acModel.softMesh.Vector3Array2[i].Z = acbREAD.ReadSingle();
                        }
                    
                        // Count - 4 bytes
                        arxForm.acModel.softMesh.Count3 = acbREAD.ReadInt32();
                        arxForm.acModel.softMesh.ByteBlock3 = new byte[arxForm.acModel.softMesh.Count3];
                        for(int i = 0; i<arxForm.acModel.softMesh.Count3; i++) {
                            // 1 Byte Value - Colors or Weights?
                            arxForm.acModel.softMesh.ByteBlock3[i] = acbREAD.ReadByte();
                        }

                        // Count - 4 bytes
                        arxForm.acModel.softMesh.Count4 = acbREAD.ReadInt32();
                        arxForm.acModel.softMesh.FloatArray4 = new float[arxForm.acModel.softMesh.Count4];
                        for(int i = 0; i<arxForm.acModel.softMesh.Count4; i++) {
                            // 4 bytes
                            arxForm.acModel.softMesh.FloatArray4[i] = acbREAD.ReadSingle();
                        }

                        // Count - 4 bytes
                        arxForm.acModel.softMesh.Count5 = acbREAD.ReadInt32();
                        arxForm.acModel.softMesh.FloatArray5 = new float[arxForm.acModel.softMesh.Count5];
                        for(int i = 0; i<arxForm.acModel.softMesh.Count5; i++) {
                            // 4 bytes
                            arxForm.acModel.softMesh.FloatArray5[i] = acbREAD.ReadSingle();
                        }

                        // Count - 4 bytes
                        arxForm.acModel.softMesh.Count6 = acbREAD.ReadInt32();
                        arxForm.acModel.softMesh.UShortArray6 = new ushort[arxForm.acModel.softMesh.Count6];
                        for(int i = 0; i<arxForm.acModel.softMesh.Count6; i++) {
                            // 2 bytes
                            arxForm.acModel.softMesh.UShortArray6[i] = acbREAD.ReadUInt16();
                        }

                        // Model Info Block 20 byte struct
                        // Count - 4 bytes
                        arxForm.acModel.softMesh.Count7 = acbREAD.ReadInt32();
                        arxForm.acModel.softMesh.SoftMeshDataBlocks = new arxForm.acSoftMeshBlock20Struct[arxForm.acModel.softMesh.Count7];
                        // Each Count7 entry is 20 bytes: 4+4+2+2+4+4.
                        for(int i = 0; i<arxForm.acModel.softMesh.Count7; i++) {
                            arxForm.acModel.softMesh.SoftMeshDataBlocks[i].blockID = acbREAD.ReadInt32();
                            arxForm.acModel.softMesh.SoftMeshDataBlocks[i].blockType = acbREAD.ReadInt32();
                            arxForm.acModel.softMesh.SoftMeshDataBlocks[i].unkShort_1 = acbREAD.ReadInt16();
                            arxForm.acModel.softMesh.SoftMeshDataBlocks[i].unkShort_2 = acbREAD.ReadInt16();
                            arxForm.acModel.softMesh.SoftMeshDataBlocks[i].unkFloat_1 = acbREAD.ReadSingle();
                            arxForm.acModel.softMesh.SoftMeshDataBlocks[i].unkID = acbREAD.ReadInt32();
                        }

                        // Floats for UI and Characters 25 byte struct ... ? 31 byte struct for multi?
                        // Count - 4 bytes
                        arxForm.acModel.softMesh.Count8 = acbREAD.ReadInt32();
                        arxForm.acModel.softMesh.SoftMeshExtendedBlocks8 = new arxForm.acSoftMeshBlock31Struct[arxForm.acModel.softMesh.Count8];
                        // vertSpan must equal the bytes each Count8 entry uses below. That is
                        // 4+4+1+4+6 = 19, plus three floats (12) when the great-great-grandparent
                        // Text is "multi", or three Int16 (6) otherwise, giving 31 or 25. The node
                        // must have four ancestors or Parent throws. This test and the one in the
                        // loop must agree.
                        if(tNode.Parent.Parent.Parent.Parent.Text == "multi") {
                            arxForm.acModel.softMesh.vertSpan = 31;
                        } else {
                            arxForm.acModel.softMesh.vertSpan = 25;
                        }
                        for(int i = 0; i<arxForm.acModel.softMesh.Count8; i++) {
                            arxForm.acModel.softMesh.SoftMeshExtendedBlocks8[i].blockID = acbREAD.ReadInt32();
                            arxForm.acModel.softMesh.SoftMeshExtendedBlocks8[i].blockType = acbREAD.ReadInt32();
                            arxForm.acModel.softMesh.SoftMeshExtendedBlocks8[i].unkByte_1 = acbREAD.ReadByte();
                            arxForm.acModel.softMesh.SoftMeshExtendedBlocks8[i].unkFloat_1 = acbREAD.ReadSingle();
                            arxForm.acModel.softMesh.SoftMeshExtendedBlocks8[i].unkUShort_1.X = acbREAD.ReadUInt16();
                            arxForm.acModel.softMesh.SoftMeshExtendedBlocks8[i].unkUShort_1.Y = acbREAD.ReadUInt16();
                            arxForm.acModel.softMesh.SoftMeshExtendedBlocks8[i].unkUShort_1.Z = acbREAD.ReadUInt16();
                            // Same "multi" test as above. The else branch reads 6 bytes of Int16
                            // converted to float, keeping the entry at 25 bytes.
                            if(tNode.Parent.Parent.Parent.Parent.Text == "multi") {
                                arxForm.acModel.softMesh.SoftMeshExtendedBlocks8[i].unkFloat_2.X = acbREAD.ReadSingle();
                                arxForm.acModel.softMesh.SoftMeshExtendedBlocks8[i].unkFloat_2.Y = acbREAD.ReadSingle();
                                arxForm.acModel.softMesh.SoftMeshExtendedBlocks8[i].unkFloat_2.Z = acbREAD.ReadSingle();
                            } else {
                                arxForm.acModel.softMesh.SoftMeshExtendedBlocks8[i].unkFloat_2.X = acbREAD.ReadInt16();
                                arxForm.acModel.softMesh.SoftMeshExtendedBlocks8[i].unkFloat_2.Y = acbREAD.ReadInt16();
                                arxForm.acModel.softMesh.SoftMeshExtendedBlocks8[i].unkFloat_2.Z = acbREAD.ReadInt16();
                            }
                        }

                        // 9
                        // Count - 4 bytes
                        arxForm.acModel.softMesh.Count9 = acbREAD.ReadInt32();
                        arxForm.acModel.softMesh.UShortArray9 = new ushort[arxForm.acModel.softMesh.Count9];
                        for(int i = 0; i<arxForm.acModel.softMesh.Count9; i++) {
                            // 2 bytes
                            arxForm.acModel.softMesh.UShortArray9[i] = acbREAD.ReadUInt16();
                        }

                        // 10
                        // Count - 4 bytes
                        arxForm.acModel.softMesh.Count10 = acbREAD.ReadInt32();
                        arxForm.acModel.softMesh.Vector2Array10 = new Vector2[arxForm.acModel.softMesh.Count10];
                        for(int i = 0; i<arxForm.acModel.softMesh.Count10; i++) {
                            // 2 float struct vert list
                            arxForm.acModel.softMesh.Vector2Array10[i].X = acbREAD.ReadSingle();
                            arxForm.acModel.softMesh.Vector2Array10[i].Y = acbREAD.ReadSingle();
                        }

                        // 11
                        // Count - 4 bytes
                        arxForm.acModel.softMesh.Count11 = acbREAD.ReadInt32();
                        arxForm.acModel.softMesh.IntArray11 = new int[arxForm.acModel.softMesh.Count11];
                        for(int i = 0; i<arxForm.acModel.softMesh.Count11; i++) {
                            // 4 bytes
                            arxForm.acModel.softMesh.IntArray11[i] = acbREAD.ReadInt32();
                        }

                        // Verified that these blocks are empty
                        // Count - 4 bytes    
                        arxForm.acModel.softMesh.Count12 = acbREAD.ReadInt32();
                        // These two counts only raise a warning. No bytes are skipped for them, so
                        // ObjectId3 is read from directly after Count13 whatever the counts hold.
                        if (arxForm.acModel.softMesh.Count12 > 0) {
                            MessageBox.Show("Count 12 greater than zero!", "Warning", MessageBoxButtons.OK, MessageBoxIcon.Information);
                        }
                        // Count - 4 bytes
                        arxForm.acModel.softMesh.Count13 = acbREAD.ReadInt32();
                        if (arxForm.acModel.softMesh.Count13 > 0) {
                            MessageBox.Show("Count 13 greater than zero!", "Warning", MessageBoxButtons.OK, MessageBoxIcon.Information);
                        }

                        // Since we don't have to mess with these blocks, we'll save the id's and skip to the Texture Model
                        // Flag - 1 byte
                        acbREAD.BaseStream.Position += 1;
                        // ID - 4 bytes
                        arxForm.acModel.softMesh.ObjectId3 = acbREAD.ReadInt32();
                        // Flag - 1 byte
                        acbREAD.BaseStream.Position += 1;

                        // We now have verified that the model can be exported to an obj UI
                        // We have also assumed without proof that the model information 
                        // (Count 8 Blocks) for MDL_S has extra padding (+6bytes) vs what
                        // we see in a normal MDL for texturing purposes.
                    break;
                }
            }
            finally
            {
                acbREAD.Close();
                acbFS.Close();
            }
        }
        /// <summary>
        /// Reads the bone list at the node's Tag offset into arxForm.skeletonStruct. The bone count
        /// sits at offset + 15, and the marker search starts right after it, at offset + 19. No
        /// catch: errors reach the caller after the file is closed.
        /// </summary>
        internal static void readSkeleton(TreeNode tNode)
        {
            byte bFlag;
            int skCount;
            long skStart;
            long[] skPTR;
            string boneMarker, extPath, acbPath;
            string[] mtrlInfo;
            string[] splitChar = new string[1] { "," };
            extPath = common.returnExtension(tNode);

            // acb - MDL_S
            acbPath = arxForm.tempDir + "\\" + tNode.Parent.Parent.Parent.Text + "\\" + tNode.Parent.Parent.Text + "." + extPath;

            mtrlInfo = tNode.Tag.ToString().Split(splitChar, StringSplitOptions.None);
            skStart = Convert.ToInt64(mtrlInfo[2]);

            // Open the acb file
            FileStream acbFS = new FileStream(acbPath, FileMode.Open, FileAccess.Read, FileShare.None);
            BinaryReader acbREAD = new BinaryReader(acbFS);

            try
            {
                // Seek to the skeleton count
                acbREAD.BaseStream.Position = skStart + 15;

                // Get the bone count
                skCount = acbREAD.ReadInt32();
                // A negative skCount throws OverflowException when the arrays are made.
                arxForm.skeletonStruct = new arxForm.acSkeletonStruct[skCount];

                // Set the var
                skPTR = new long[skCount];

                // Count skeleton start blocks ahead of time and find the ptr
                for (int i = 0; i < skCount; i++) {
                    boneMarker = String.Format("{0:X4}", acbREAD.ReadInt32()).PadLeft(8, '0');
                    // Sliding search for the bone marker. Each miss backs up 3 of the 4 bytes just
                    // read, so the window moves one byte at a time: a miss at p reads p..p+3 and
                    // leaves Position at p+1. If the marker never appears, ReadInt32 reaches end
                    // of stream, and the exception leaves this method because it has only a
                    // finally.
                    while (boneMarker != "95741049") {
                        acbREAD.BaseStream.Position -= 3;
                        boneMarker = String.Format("{0:X4}", acbREAD.ReadInt32()).PadLeft(8, '0');
                    }
                    // Get the pointer to the start of that block
                    skPTR[i] = acbREAD.BaseStream.Position-8;
                }

                // Loop through the skeleton blocks
                int skStep = 0;
                // Each pointer was taken as Position-8 right after a marker was read, so it is the
                // 4-byte field just before that marker. Reading from it gives boneID, then the
                // marker, then linkTo. The next search starts just past the previous marker, so no
                // marker is counted twice.
                foreach (long skVal in skPTR)
                {
                    // Get the bone id
                    acbREAD.BaseStream.Position = skVal;

                    // Bone Name - 4 bytes , convert it to hex
                    arxForm.skeletonStruct[skStep].boneID = String.Format("{0:X4}", acbREAD.ReadInt32()).PadLeft(8, '0');

                    // Push past and get the flag
                    boneMarker = String.Format("{0:X4}", acbREAD.ReadInt32()).PadLeft(8, '0');

                    // Get the linkTo reference - 4 bytes , convert it to hex
                    arxForm.skeletonStruct[skStep].linkTo = String.Format("{0:X4}", acbREAD.ReadInt32()).PadLeft(8, '0');

                    // Push past the head and look for the bone info
                    if (boneMarker == "95741049")
                    {
                        // Bone parent - 1 byte
                        bFlag = acbREAD.ReadByte();
                        // Flag 3 marks a root bone with no parent ID. Any other flag is followed
                        // by a 4-byte parent ID.
                        if (bFlag == 3) {
                            arxForm.skeletonStruct[skStep].parent = "ROOT";
                        } else {
                            arxForm.skeletonStruct[skStep].parent = String.Format("{0:X4}", acbREAD.ReadInt32()).PadLeft(8, '0');
                        }
                    
                        // 3 Float Bone pos separated by 2 - 1 byte flag of 02
                        bFlag = acbREAD.ReadByte();
                        // A flag of 2 is followed by 4 skipped bytes. The 64-byte matrix comes
                        // next, in order M11 through M44.
                        if (bFlag == 2) {
                            acbREAD.BaseStream.Position += 4;
                        }

                        // Get the bone matrix
                        arxForm.skeletonStruct[skStep].boneMatrix.M11 = acbREAD.ReadSingle();
                        arxForm.skeletonStruct[skStep].boneMatrix.M12 = acbREAD.ReadSingle();
                        arxForm.skeletonStruct[skStep].boneMatrix.M13 = acbREAD.ReadSingle();
                        arxForm.skeletonStruct[skStep].boneMatrix.M14 = acbREAD.ReadSingle();

                        arxForm.skeletonStruct[skStep].boneMatrix.M21 = acbREAD.ReadSingle();
                        arxForm.skeletonStruct[skStep].boneMatrix.M22 = acbREAD.ReadSingle();
                        arxForm.skeletonStruct[skStep].boneMatrix.M23 = acbREAD.ReadSingle();
                        arxForm.skeletonStruct[skStep].boneMatrix.M24 = acbREAD.ReadSingle();

                        arxForm.skeletonStruct[skStep].boneMatrix.M31 = acbREAD.ReadSingle();
                        arxForm.skeletonStruct[skStep].boneMatrix.M32 = acbREAD.ReadSingle();
                        arxForm.skeletonStruct[skStep].boneMatrix.M33 = acbREAD.ReadSingle();
                        arxForm.skeletonStruct[skStep].boneMatrix.M34 = acbREAD.ReadSingle();

                        arxForm.skeletonStruct[skStep].boneMatrix.M41 = acbREAD.ReadSingle();
                        arxForm.skeletonStruct[skStep].boneMatrix.M42 = acbREAD.ReadSingle();
                        arxForm.skeletonStruct[skStep].boneMatrix.M43 = acbREAD.ReadSingle();
                        arxForm.skeletonStruct[skStep].boneMatrix.M44 = acbREAD.ReadSingle();

                    } else {
                        MessageBox.Show("Skeleton error at " + (acbREAD.BaseStream.Position-4).ToString(), "Skeleton Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        return;
                    }
                 
                    skStep++;
                }
            }
            finally
            {
                acbREAD.Close();
                acbFS.Close();
            }
        }
    }
}
