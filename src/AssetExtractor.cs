/*
 * Reads a forge container and the data files extracted from it, then decodes single textures,
 * materials, models and skeletons into shared static structures on arxForm. readForge fills
 * arxForm.fileStructs from the forge index. expandDatafile decompresses a datafile's block stream
 * into an .acl file in the temp directory, and readDatafile indexes that file into
 * arxForm.dataStructs or a single child tree node. The asset readers take a tree node whose Tag
 * holds comma-separated fields, rebuild the .acl path from the node's ancestors, seek to the
 * offset in Tag field 2 and fill matStruct, acModel or skeletonStruct. findMaterial resolves a
 * material's texture references and calls createDDS for any texture not yet on disk.
 */
namespace ARchive_neXt {
    using System;
    using System.Drawing;
    using System.Windows.Forms;
    using System.IO;
    using ArchiveX;
    using Microsoft.DirectX;

    /// <summary>
    /// Holds static methods only. Results come back through arxForm's static fields and through the
    /// TreeNode passed in, so a later call of the same reader replaces what an earlier one stored
    /// there.
    /// </summary>
    class AssetExtractor {

        /// <summary>
        /// Checks a count read from the file before it sizes an array or a read. The count must be
        /// non-negative, and count times elementSize must fit in the bytes left after the current
        /// position. The product is taken in long so a large count cannot overflow int and slip
        /// past the test. elementSize is the smallest number of bytes one element takes, so this is
        /// a bound rather than an exact size. Example: 1000 entries of 20 bytes need 20000 bytes;
        /// with 15000 left it throws InvalidDataException. The count is returned unchanged so
        /// callers can read and check in one expression.
        /// </summary>
        private static int checkCount(BinaryReader reader, int count, int elementSize) {
            long remaining = reader.BaseStream.Length - reader.BaseStream.Position;
            // count < 0 is tested first, so a negative count is rejected even though its product
            // would fall below remaining.
            if (count < 0 || (long)count * elementSize > remaining)
                throw new InvalidDataException("Count of " + count + " exceeds the data remaining in the file.");
            return count;
        }

        #region Image Format

        /// <summary>
        /// Reads a texture record from the node's .acl file and writes it out as a DDS file. It
        /// returns the new path, or an empty string if the read failed. The header is rebuilt from
        /// the record's width, height, format, mip count and data size, and the pixel bytes are
        /// copied after it unchanged. On return the node's ImageKey holds its old Tag and Tag is
        /// replaced with "&lt;parent Name&gt;,&lt;output path&gt;", so Tag no longer has the
        /// three-field layout parsed at the top of this method.
        /// </summary>
        internal static string createDDS(TreeNode tNode) {
            bool custHeader = false, errFound = false;
            byte[] tmpData = new byte[0];

            int height = 0, width = 0, dataSize = 0, dataFormat = 0,
                headOffset = 15, mipCount = 0;
            long imgOffset = 0;

            string ext = "", inFilePath = "", outFilePath = "";

            string[] fourCC = new string[4] { "D", "D", "S", " " },
                pfFourCC = new string[2] { "D", "X" },
                splitChar = new string[1] { "," };

            ext = common.returnExtension(tNode);

            TreeNode rootNode = common.returnRoot(tNode);

            // Tag field 1 is the extension given to the output file; field 2 is the record's byte
            // offset inside the .acl file.
            string[] tmpTag = tNode.Tag.ToString().Split(splitChar, StringSplitOptions.None);
            // The input file is named after the node's grandparent and lives in a folder named
            // after its great-grandparent, e.g. tempDir\Forge\Data.<ext> when those nodes are
            // titled Forge and Data.
            inFilePath = arxForm.tempDir + @"\" + tNode.Parent.Parent.Parent.Text + @"\" + tNode.Parent.Parent.Text + "." + ext;

            // The output goes in the same folder, named after the node itself with the extension
            // from Tag field 1.
            outFilePath = arxForm.tempDir + @"\" + tNode.Parent.Parent.Parent.Text + @"\" + tNode.Text
                + "." + tmpTag[1];

            // The texture fields start 15 bytes past the record offset held in Tag; e.g. an offset
            // of 1000 gives a read position of 1015.
            imgOffset = (Convert.ToInt64(tmpTag[2]) + headOffset);

            // With FileShare.None this open throws an IOException if another handle on the file is
            // open; it sits outside the try below, so that exception goes to the caller.
            FileStream theFile = new FileStream(inFilePath, FileMode.Open, FileAccess.Read, FileShare.None);
            BinaryReader reader = new BinaryReader(theFile);

            try {
                // Layout from here: width (4), height (4), 4 skipped, format (4), 8 skipped, mip
                // count (4), 113 skipped, data size (4), then the pixel bytes. Changing any skip
                // shifts every later field.
                reader.BaseStream.Position = imgOffset;
                width = reader.ReadInt32();
                height = reader.ReadInt32();
                reader.BaseStream.Position += 4;
                dataFormat = reader.ReadInt32();
                reader.BaseStream.Position += 8;
                mipCount = reader.ReadInt32();
                reader.BaseStream.Position += 113;
                // The data size is checked against the bytes left, so ReadBytes is never asked for
                // more than the file holds; a bad size throws into the catch below.
                dataSize = checkCount(reader, reader.ReadInt32(), 1);
                tmpData = reader.ReadBytes(dataSize);

            } catch (Exception ex) {
                MessageBox.Show("Error reading the image file!\n\n" + ex.Message.ToString() + "\n\n" + ex.StackTrace.ToString(), "Image Read Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                // The flag lets the streams be closed before returning, since the catch does not
                // return by itself.
                errFound = true;
            }

            reader.Close();
            theFile.Close();

            // A failed read returns an empty string and leaves the node's Tag untouched;
            // findMaterial stores that empty string as the texture path.
            if (errFound)
                return "";

            if (custHeader == false) {
                // FileMode.Create truncates any earlier file of the same name, so extracting again
                // overwrites rather than appends.
                FileStream outFile = new FileStream(outFilePath, FileMode.Create, FileAccess.Write, FileShare.None);
                BinaryWriter writer = new BinaryWriter(outFile);

                try {
                    // BinaryWriter writes each char in its default UTF-8 encoding, one byte per
                    // ASCII character, so these four letters become the four-byte DDS magic.
                    for (int i = 0; i < fourCC.Length; i++) {
                        writer.Write(Convert.ToChar(fourCC[i]));
                    }

                    // Every integer literal below is an int and is written as four little-endian
                    // bytes, so each Write adds one 32-bit header field. 0x7C is 124, the
                    // header-size field that follows the magic.
                    writer.Write(0x7C);

                    writer.Write(0x000A1007);
                    writer.Write(height);
                    writer.Write(width);
                    // The record's data size goes in the header's pitch-or-linear-size field; the
                    // zero after it fills the depth field.
                    writer.Write(dataSize);
                    writer.Write(0x00);

                    writer.Write(mipCount);

                    // Eleven zero ints fill the header's reserved block.
                    for (int i = 0; i < 11; i++) {
                        writer.Write(0);
                    }

                    // Starts the 32-byte pixel-format block, whose first field is its own size.
                    writer.Write(0x20);

                    // Formats 0 and 7 get a different pixel-format flag word from every other
                    // format; the four-character code follows in both cases.
                    if (dataFormat == 0 || dataFormat == 7) {
                        writer.Write(0x40);
                    } else {
                        writer.Write(0x04);
                    }

                    // returnDXT maps the record's format number to the characters of the
                    // pixel-format code. The header layout expects four single-byte characters
                    // here.
                    pfFourCC = common.returnDXT(dataFormat);

                    for (int i = 0; i < pfFourCC.Length; i++) {
                        writer.Write(Convert.ToChar(pfFourCC[i]));
                    }

                    // Five zeros fill the bit count and the four channel masks, which complete the
                    // pixel-format block.
                    for (int i = 0; i < 5; i++) {
                        writer.Write(0x00);
                    }

                    // Capabilities field. The four zeros after it fill the remaining capability
                    // fields and the reserved field, so with a four-byte code the prefix is 128
                    // bytes (4-byte magic plus 124-byte header).
                    writer.Write(0x401008);

                    for (int i = 0; i < 4; i++) {
                        writer.Write(0x00);
                    }

                    // The pixel data is copied as read, with no conversion.
                    writer.Write(tmpData);

                } catch (Exception ex) {
                    MessageBox.Show("Error writing the image file!\n\n" + ex.Message.ToString() + "\n\n" + ex.StackTrace.ToString(), "Image Write Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }

                // Write errors are only reported. The partly written file is still flushed and
                // closed, and its path is still returned below.
                writer.Flush();
                writer.Close();
                outFile.Close();
            }

            // The previous Tag is kept in ImageKey; Tag now holds only the parent's Name and the
            // output path.
            tNode.ImageKey = tNode.Tag.ToString();
            tNode.Tag = tNode.Parent.Name + "," + outFilePath;


            return outFilePath;
        }

        #endregion

        #region Datafiles

        /// <summary>
        /// Decompresses the datafile found in strPath at the offset in the node's Tag field 0, and
        /// appends its contents to tempDir\&lt;parent text&gt;\&lt;name&gt;.acl. After the offset
        /// comes a sequence of blocks, each introduced by the same 8-byte signature. Every block
        /// carries a chunk table of uncompressed and compressed sizes, followed by the chunks. A
        /// chunk is decompressed with Archive_XLZO when its two sizes differ. On success the node
        /// becomes an acl node and its first child is removed; any exception is shown in a message
        /// box.
        /// </summary>
        internal static void expandDatafile(string strPath, TreeNode tNode) {
            Archive_XLZO ax = new Archive_XLZO();
            int counter, sizeRefs;
            long ofs;
            string strDatafileName = "", strCdxIdCheck = "", strFilePath = "";
            FileStream outFile = null;

            string[] split = new string[1] { "," };
            string[] tmpTag = tNode.Tag.ToString().Split(split, StringSplitOptions.None);

            // Tag field 0 is the byte offset of the datafile inside strPath.
            ofs = (Convert.ToInt64(tmpTag[0]));

            FileStream theFile = new FileStream(strPath, FileMode.Open, FileAccess.Read, FileShare.Read);
            BinaryReader reader = new BinaryReader(theFile);

            // The wait form is only updated when not preloading; the same preLoad test guards its
            // closing below.
            if (!arxForm.preLoad) { arxWaiting.updateMessageLabel("Decompressing datafile ..."); }

            try {
                reader.BaseStream.Position = ofs;

                // The datafile starts with a size, and that many bytes are skipped before the
                // first block signature.
                sizeRefs = reader.ReadInt32();

                reader.BaseStream.Position += sizeRefs;
                // The 8 bytes are read as a little-endian Int64 and formatted as hex. X8 gives at
                // least eight digits, and PadLeft brings shorter results up to the sixteen of the
                // signature, so the comparison is always between fixed-width strings.
                strCdxIdCheck = string.Format("{0:X8}", reader.ReadInt64()).PadLeft(16, '0');

                // Without the signature here the data is not treated as compressed: the wait form
                // is closed, the file is released and the method returns without creating any
                // output.
                if (strCdxIdCheck != "1004FA9957FBAA33") {
                    // When not preloading, the wait form is closed through Invoke on its own
                    // thread and the shared reference is cleared before the message is shown.
                    if (!arxForm.preLoad) {
                        arxForm.waitForm.Invoke(new Action(arxForm.waitForm.Close)); arxForm.waitForm.Dispose(); arxForm.waitForm = null;
                    }

                    reader.Close();
                    theFile.Close();

                    MessageBox.Show("This is not a compressed DATAFILE, and its contents are unknown.", "Not a Compressed DATAFILE", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    return;
                }

                // Each pass handles one compressed block. The loop ends when the eight bytes after
                // a block's last chunk are not the signature.
                while (strCdxIdCheck == "1004FA9957FBAA33") {
                    // Block header after the signature: 2 skipped bytes, the compression tag
                    // passed to the decompressor, two shorts not used further, and the chunk
                    // count.
                    reader.BaseStream.Position += 2;

                    byte compTag = reader.ReadByte();

                    // Only the chunk count is used further; it sizes both tables below.
                    short chunkUnknown = reader.ReadInt16(),
                        chunkUnkCount = reader.ReadInt16(),
                        chunks = reader.ReadInt16();

                    ushort[] chunkSize,
                        chunkSizeUncomp;

                    chunkSizeUncomp = new ushort[chunks];
                    chunkSize = new ushort[chunks];

                    // Current storage for chunk information
                    for (int i = 0; i < chunks; i++) {
                        // Each table entry is two ushorts, uncompressed size first, so a chunk is
                        // at most 65535 bytes either way.
                        chunkSizeUncomp[i] = reader.ReadUInt16();
                        chunkSize[i] = reader.ReadUInt16();
                    }

                    // The output name comes from the node text on the first block and is reused
                    // afterwards, so every block of this datafile lands in the same file.
                    if (strDatafileName == "") {
                        strDatafileName = tNode.Text;
                    }

                    strDatafileName = common.returnFilename(strDatafileName);

                    // The folder is named after the parent node's text and is created on first
                    // use.
                    strFilePath = arxForm.tempDir + @"\" + tNode.Parent.Text + @"\" + strDatafileName + ".acl";

                    if (!Directory.Exists(arxForm.tempDir + @"\" + tNode.Parent.Text))
                        Directory.CreateDirectory(arxForm.tempDir + @"\" + tNode.Parent.Text);

                    counter = 0;

                    // FileMode.Append makes each block add to the end of the .acl. An .acl with
                    // the same name left by an earlier call is extended, not replaced.
                    outFile = new FileStream(strFilePath, FileMode.Append, FileAccess.Write, FileShare.None);
                    BinaryWriter writer = new BinaryWriter(outFile);

                    for (int i = 0; i < chunks; i++) {
                        byte[] tmpData, uncompData;
                        int tmpInt;

                        // A four-byte value comes before each chunk's data.
                        tmpInt = reader.ReadInt32();

                        // Read the data into a temporary variable
                        tmpData = reader.ReadBytes(chunkSize[i]);

                        // Equal sizes mark a chunk stored without compression, which is written as
                        // read. Otherwise the compression tag and the expected uncompressed size
                        // go to Archive_XLZO.Decompress.
                        if (chunkSize[i] != chunkSizeUncomp[i]) {
                            uncompData = ax.Decompress(compTag, tmpData, chunkSizeUncomp[i]);
                        } else {
                            uncompData = tmpData;
                        }

                        writer.Write(uncompData);

                        // Progress is reported every pgRefresh chunks on a 0–360 scale and is
                        // skipped on the last chunk; e.g. after chunk index 4 of 10, (4+1)/10*360
                        // = 180.
                        if (arxForm.pgMeter) {
                            counter++;
                            if (counter == arxForm.pgRefresh && i + 1 != chunks) {
                                int pgComp = (int)((double)(i + 1) / chunks * 360);
                                if (arxForm.waitForm != null)
                                    arxWaiting.updateProgress(pgComp);
                                counter = 0;
                            }
                        }
                    }

                    // Reads the eight bytes after the last chunk. If they are the signature, the
                    // loop reads another block from here; otherwise it stops.
                    strCdxIdCheck = string.Format("{0:X8}", reader.ReadInt64()).PadLeft(16, '0');

                    writer.Flush();
                    writer.Close();
                    outFile.Close();
                }

                // Reached only when every block was read. The node is retagged as an extracted acl
                // with Tag 0, and its first child node is removed.
                tNode.Tag = 0;
                tNode.Name = "acl";
                tNode.Nodes.RemoveAt(0);
            } catch (Exception ex) {
                // On any failure the output stream is closed. Bytes already appended stay in the
                // .acl, and the node keeps its previous Tag and Name.
                MessageBox.Show("Error expanding DATAFILE\n\n" + ex.Message.ToString() + "\n\n" + ex.StackTrace.ToString(), "DATAFILE Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                if (outFile != null)
                    outFile.Close();
            }

            reader.Close();
            theFile.Close();
        }

        /// <summary>
        /// Finds the texture set a material points to and returns three texture paths, one per
        /// slot, with "NULL" for a slot that is empty or cannot be resolved. The material's
        /// reference ID is matched against node Names anywhere under the root. That set's three
        /// texture IDs are then read and each is matched to a node. If that node's DDS file already
        /// exists in the temp folder it is reused; otherwise createDDS writes it. The found set's
        /// node text is stored in arxForm.arxTexSetName.
        /// </summary>
        internal static string[] findMaterial(TreeNode tNode) {
            long ofs;
            string matPath = "", idCheck = "", ext = "";
            // Slots start as NULL, so if the set ID is not found all three come back as NULL.
            string[] matIDs = new string[] { "NULL", "NULL", "NULL" },
                split = new string[] { "," };

            ext = common.returnExtension(tNode);

            TreeNode rootNode = common.returnRoot(tNode);
            // Holds the node found for each slot, so its ancestors can give the DDS folder after
            // the reader is closed.
            TreeNode[] foundNodes = new TreeNode[3];

            string[] tmpTag = tNode.Tag.ToString().Split(split, StringSplitOptions.None);
            matPath = arxForm.tempDir + @"\" + tNode.Parent.Parent.Parent.Text + @"\" + tNode.Parent.Parent.Text + "." + ext;

            // The set reference ID lies 27 bytes past the material's record offset from Tag field
            // 2.
            ofs = (Convert.ToInt64(tmpTag[2]) + 27);

            FileStream theFile = new FileStream(matPath, FileMode.Open, FileAccess.Read, FileShare.None);
            BinaryReader reader = new BinaryReader(theFile);

            try {
                reader.BaseStream.Position = ofs;

                // IDs are formatted as sixteen hex digits so they match the node Names used as
                // search keys. Find with true searches every descendant of the root.
                idCheck = string.Format("{0:X4}", reader.ReadInt64()).PadLeft(16, '0');
                TreeNode[] foundNode = rootNode.Nodes.Find(idCheck, true);

                if (foundNode.Length != 0) {
                    // Only the first match is used when several nodes share the ID.
                    arxForm.arxTexSetName = foundNode[0].Text;

                    tmpTag = foundNode[0].Tag.ToString().Split(split, StringSplitOptions.None);

                    // The set's three IDs start 17 bytes past the set's own record offset. They
                    // are read from the file already open; each 8-byte ID is followed by 2 skipped
                    // bytes.
                    ofs = (Convert.ToInt64(tmpTag[2]) + 17);
                    reader.BaseStream.Position = ofs;

                    // Read the correct info from the file and populate the output array
                    for (int i = 0; i < 3; i++) {
                        // Each ID is padded to sixteen hex digits so it can serve as a Find key.
                        matIDs[i] = string.Format("{0:X4}", reader.ReadInt64()).PadLeft(16, '0');
                        reader.BaseStream.Position += 2;
                    }

                    for (int i = 0; i < 3; i++) {
                        // A slot is resolved only if its ID matches a node. The ID string is then
                        // replaced by that node's text, which later names the DDS file.
                        if (matIDs[i] != "00000000" && matIDs[i] != "NULL") {
                            foundNode = rootNode.Nodes.Find(matIDs[i], true);
                            if (foundNode.Length != 0) {
                                foundNode = rootNode.Nodes.Find(matIDs[i], true);
                                if (foundNode.Length != 0) {
                                    matIDs[i] = foundNode[0].Text;
                                    foundNodes[i] = foundNode[0];
                                } else {
                                    matIDs[i] = "NULL";
                                }
                            } else {
                                matIDs[i] = "NULL";
                            }
                        }
                    }
                }
            } finally {
                // The reader is closed before the loop below because createDDS opens .acl files
                // with FileShare.None, and that open would fail while this handle is open on the
                // same file.
                reader.Close();
                theFile.Close();
            }

            // Each resolved slot needs its DDS on disk. An existing tempDir\<folder>\<name>.DDS is
            // reused; otherwise createDDS writes one, and its return value, which is empty on a
            // read error, becomes the slot value.
            for (int i = 0; i < 3; i++) {
                if (matIDs[i] != "NULL" && matIDs[i] != "00000000") {
                    string ddsFile = arxForm.tempDir + @"\" + foundNodes[i].Parent.Parent.Parent.Text + @"\" + matIDs[i] + ".DDS";
                    if (!File.Exists(ddsFile)) {
                        matIDs[i] = createDDS(foundNodes[i]);
                    } else {
                        matIDs[i] = ddsFile;
                    }

                }
            }

            return matIDs;
        }


        /// <summary>
        /// Indexes an extracted .acl file. A leading count of zero means the file holds one
        /// resource: its four-character type tag becomes the Name of a new child node, which is
        /// titled with the file's base name and given the context menu for that type. Otherwise the
        /// file starts with a table of that many 8-byte IDs, followed by the same number of
        /// resource headers. Each header's data ID, size, name and data position are stored in
        /// arxForm.dataStructs, and the data itself is skipped.
        /// </summary>
        internal static void readDatafile(string strPath, TreeNode tNode) {
            char tmpChar;
            int fType = tNode.ImageIndex;

            // A missing file only shows a message; arxForm.dataStructs keeps whatever an earlier
            // call stored.
            if (File.Exists(strPath)) {

                int counter;
                short refCount;

                FileStream theFile = new FileStream(strPath, FileMode.Open, FileAccess.Read, FileShare.None);
                BinaryReader reader = new BinaryReader(theFile);

                if (!arxForm.preLoad) { arxWaiting.updateMessageLabel("Reading datafile information ..."); }

                try {
                    // A negative count is not screened here. Allocating the arrays below with it
                    // throws OverflowException, which lands in the catch.
                    refCount = reader.ReadInt16();

                    // Zero selects the single-resource layout; a positive count selects the table
                    // layout below.
                    if (refCount == 0) {
                        ContextMenuStrip cMenu = new ContextMenuStrip();
                        string strTagID = "", strMemDebug = "";
                        TreeNode tNodeA = tNode;
                        string[] split = new string[2] { @"\", "." }, tmp;

                        // ReadChar decodes with the reader's default UTF-8 encoding, so for an
                        // ASCII tag this consumes exactly four bytes.
                        for (int i = 0; i < 4; i++)
                            strTagID += reader.ReadChar().ToString();

                        // Splitting on backslash and dot leaves the extension last, so the
                        // second-to-last piece is the base name; e.g. C:\tmp\F\Data.acl gives
                        // Data.
                        tmp = strPath.Split(split, StringSplitOptions.None);

                        strMemDebug = strTagID;

                        // The tag string is the child node's Name, its key for Find, and is also
                        // stored as its Tag.
                        tNodeA.Nodes.Add(strTagID, tmp[(tmp.Length - 2)]);
                        tNodeA.LastNode.Tag = strMemDebug;

                        // The type key picks the context menu. MDL and MDL_2 share the model menu,
                        // and any other type gets the generic export menu.
                        switch (tNodeA.LastNode.Name) {
                            case "DDS":
                                cMenu = arxForm.arxImages;
                                break;

                            case "MDL":
                            case "MDL_2":
                                cMenu = arxForm.arxModels;
                                break;

                            case "SKEL":
                                cMenu = arxForm.arxSkeletons;
                                break;

                            default:
                                cMenu = arxForm.arxExport;
                                break;
                        }

                        tNodeA.LastNode.ContextMenuStrip = cMenu;
                    } else {
                        byte compTag;
                        int unk;
                        int conCounter = 0;

                        counter = 0;

                        // arxForm.dataStructs is replaced by a new array of this size on each
                        // call.
                        string[] fileID = new string[refCount];

                        //DATAFILE
                        arxForm.dataStructs = new arxForm.acDataStruct[refCount];

                        for (int i = 0; i < refCount; i++) {
                            // First table: one 14-byte record per resource, made of an 8-byte ID
                            // kept as sixteen hex digits and six skipped bytes.
                            fileID[i] = string.Format("{0:X4}", reader.ReadInt64()).PadLeft(16, '0');
                            reader.BaseStream.Position += 6;
                            // One counter runs across both loops, so the refresh interval counts
                            // IDs and headers alike; values again use a 0–360 scale.
                            if (arxForm.pgMeter) {
                                counter++;
                                if (counter == arxForm.pgRefresh && i + 1 != refCount) {
                                    int pg = (int)((double)(i + 1) / refCount * 360);
                                    if (arxForm.waitForm != null)
                                        arxWaiting.updateProgress(pg);
                                    counter = 0;
                                }
                            }
                        }

                        // Second table: resource headers in the same order as the IDs, so entry i
                        // pairs ID i with header i.
                        for (int i = 0; i < refCount; i++) {
                            arxForm.dataStructs[i] = new arxForm.acDataStruct();
                            // forgeID takes the node's ImageIndex, not a value read from this
                            // file.
                            arxForm.dataStructs[i].forgeID = fType;
                            arxForm.dataStructs[i].dsFileID = fileID[i];
                            arxForm.dataStructs[i].dsDataID = reader.ReadInt32();
                            arxForm.dataStructs[i].dsDataSize = reader.ReadInt32();
                            // The name length is in characters; for ASCII names it equals the byte
                            // count.
                            arxForm.dataStructs[i].dsFileNameSize = reader.ReadInt32();

                            arxForm.dataStructs[i].dsFileName = "";
                            for (int j = 0; j < arxForm.dataStructs[i].dsFileNameSize; j++) {
                                tmpChar = reader.ReadChar();
                                arxForm.dataStructs[i].dsFileName += tmpChar.ToString();
                            }

                            // Empty names are numbered in file order; e.g. the first two unnamed
                            // resources become Unnamed_0000 and Unnamed_0001.
                            if (arxForm.dataStructs[i].dsFileName == "") {
                                arxForm.dataStructs[i].dsFileName += "Unnamed_" + conCounter.ToString().PadLeft(4, '0');
                                conCounter++;
                            }

                            arxForm.dataStructs[i].dsFileName = common.returnFilename(arxForm.dataStructs[i].dsFileName);

                            // Begining of actual Data Block
                            arxForm.dataStructs[i].dsDataPointer = reader.BaseStream.Position - 1;

                            // dsDataPointer, set just above, is one byte before this compression
                            // tag, which is the last byte read before it.
                            compTag = reader.ReadByte();

                            // Tag 1 adds an extra block before the data: 3 bytes, a count, and
                            // that many 12-byte entries, all skipped.
                            if (compTag == 1) {
                                reader.BaseStream.Position += 3;
                                unk = reader.ReadInt32();
                                reader.BaseStream.Position += (unk * 12);
                            }

                            // The data is skipped by its declared size so the next header can be
                            // read; a wrong size shifts every later entry.
                            reader.BaseStream.Position += arxForm.dataStructs[i].dsDataSize;

                            if (arxForm.pgMeter) {
                                counter++;
                                if (counter == arxForm.pgRefresh && i + 1 != refCount) {
                                    int pg = (int)((double)(i + 1) / refCount * 360);
                                    if (arxForm.waitForm != null)
                                        arxWaiting.updateProgress(pg);
                                    counter = 0;
                                }
                            }
                        }
                    }
                } catch (Exception ex) {
                    MessageBox.Show("Error reading the DATFILE!\n\n" + ex.Message.ToString() + "\n\n" + ex.StackTrace.ToString(), "DATAFILE Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                reader.Close();
                theFile.Close();
            } else {
                MessageBox.Show("DATAFILE missing!", "Missing File", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        #endregion

        #region File Read

        /// <summary>
        /// Reads a forge container's index into arxForm.fileStructs. After a null-terminated magic
        /// string and the forge ID, a header offset leads to the total file count and the offset of
        /// the first index block. Index blocks form a chain in which each block gives the next
        /// block's offset, and -1 ends the chain. Each block fills the entries from firstIndex
        /// onward, taking pointer, data ID and size from one table and file ID, timestamp and name
        /// from a second table of fixed-size records. Errors are shown in a message box and leave
        /// fileStructs partly filled.
        /// </summary>
        internal static void readForge(string strPath, TreeNode tNode) {
            char tmpChar;
            int totalFiles, tableCount, entryCount, firstIndex, tableOffset;
            long tableOfs, idOfs, nameOfs, headerOfs, ddataOfs;
            string strCheck = "";

            FileStream theFile = new FileStream(strPath, FileMode.Open, FileAccess.Read, FileShare.None);
            BinaryReader reader = new BinaryReader(theFile);

            if (!arxForm.preLoad) { arxWaiting.updateMessageLabel("Reading forge file ..."); }

            try {
                // The magic is read char by char until a zero byte. A file with no zero byte is
                // read to its end and throws EndOfStreamException into the catch.
                while ((tmpChar = reader.ReadChar()) != '\0') {
                    strCheck += tmpChar.ToString();
                }

                // Basic scan to make sure it's a valid .forge
                if (strCheck.ToLower() == "scimitar") {
                    //Forge ID
                    int forgeID = reader.ReadInt32();

                    // Reading the forge file
                    headerOfs = reader.ReadInt64();

                    // The header offset is absolute. totalFiles is checked at 20 bytes per file,
                    // the size of one data-table entry read below.
                    reader.BaseStream.Position = headerOfs;

                    totalFiles = checkCount(reader, reader.ReadInt32(), 20);

                    // Skip to the IDs, which we'll get after storing the rest
                    reader.BaseStream.Position += 32;
                    // After 32 skipped bytes comes the absolute offset of the first index block.
                    idOfs = reader.ReadInt64();

                    // Every block writes into this one array by absolute index, so firstIndex +
                    // entryCount must not exceed totalFiles; otherwise the assignment throws
                    // IndexOutOfRangeException into the catch.
                    arxForm.fileStructs = new arxForm.acFileStruct[totalFiles];

                    // Blocks are followed until the next-block offset read from the current block
                    // is -1.
                    while (idOfs != -1L) {
                        reader.BaseStream.Position = idOfs;

                        // Index block layout: entry count, 4 skipped bytes, data-table offset,
                        // next-block offset, first array index, table count, name-table offset.
                        entryCount = reader.ReadInt32();

                        reader.BaseStream.Position += 4;

                        ddataOfs = reader.ReadInt64();

                        idOfs = reader.ReadInt64();

                        // Entries of this block go to slots firstIndex through firstIndex +
                        // entryCount - 1.
                        firstIndex = reader.ReadInt32();

                        tableCount = reader.ReadInt32();

                        tableOfs = reader.ReadInt64();

                        reader.BaseStream.Position = ddataOfs;

                        int counter = 0;

                        // Data table: 20 bytes per entry, made of pointer (8), data ID (8) and
                        // size (4).
                        for (int i = firstIndex; i < (firstIndex + entryCount); i++) {
                            arxForm.fileStructs[i] = new arxForm.acFileStruct();

                            arxForm.fileStructs[i].forgeID = forgeID;
                            arxForm.fileStructs[i].fileDataPointer = reader.ReadInt64();
                            arxForm.fileStructs[i].fileDataID = reader.ReadInt64();
                            arxForm.fileStructs[i].fileDataSize = reader.ReadInt32();

                            if (arxForm.pgMeter) {
                                counter++;
                                if (counter == arxForm.pgRefresh && i + 1 != firstIndex + entryCount) {
                                    // Progress is the entry index over the block's end index, so a
                                    // later block starts part way up the 0–360 scale; e.g. index
                                    // 149 in a block ending at 200 gives 150/200*360 = 270.
                                    int pg = (int)((double)(i + 1) / (firstIndex + entryCount) * 360);
                                    if (arxForm.waitForm != null)
                                        arxWaiting.updateProgress(pg);
                                    counter = 0;
                                }
                            }
                        }

                        // The name table is read in the same entry order, so record i describes
                        // the file filled in at index i above.
                        reader.BaseStream.Position = tableOfs;

                        counter = 0;

                        // Each name record holds a 4-byte value, the 8-byte file ID, 28 skipped
                        // bytes, a 4-byte timestamp, and then 148 bytes that begin with the
                        // null-terminated name: 192 bytes in all.
                        for (int i = firstIndex; i < (firstIndex + entryCount); i++) {
                            tableOffset = reader.ReadInt32();

                            // Actually getting the File Hash/ID
                            arxForm.fileStructs[i].fileID = reader.ReadInt64();

                            reader.BaseStream.Position += 28;

                            // The timestamp is stored as read, with no conversion.
                            arxForm.fileStructs[i].timeStamp = reader.ReadInt32();

                            // nameOfs marks the end of this record, so seeking there afterwards
                            // does not depend on how many name bytes were consumed.
                            nameOfs = reader.BaseStream.Position + 148;

                            arxForm.fileStructs[i].fileName = "";
                            while ((tmpChar = reader.ReadChar()) != '\0') {
                                arxForm.fileStructs[i].fileName += tmpChar.ToString();
                            }

                            if (arxForm.fileStructs[i].fileName == "") {
                                string[] split = new string[3] { @"\", ".", "," },
                                    tmp;

                                tmp = strPath.Split(split, StringSplitOptions.None);

                                // Nameless files are named after the forge file and their data ID;
                                // e.g. C:\games\Data.forge with data ID 0x1A2B gives Data_1A2B.
                                arxForm.fileStructs[i].fileName = tmp[(tmp.Length - 2)] + "_" + string.Format("{0:X4}", arxForm.fileStructs[i].fileDataID);
                            }

                            arxForm.fileStructs[i].fileName = common.returnFilename(arxForm.fileStructs[i].fileName);

                            // Jump to the next entry in the table
                            reader.BaseStream.Position = nameOfs;

                            if (arxForm.pgMeter) {
                                counter++;
                                if (counter == arxForm.pgRefresh && i + 1 != firstIndex + entryCount) {
                                    int pg = (int)((double)(i + 1) / (firstIndex + entryCount) * 360);
                                    if (arxForm.waitForm != null)
                                        arxWaiting.updateProgress(pg);
                                    counter = 0;
                                }
                            }
                        }
                    }
                } else {
                    // Not a .forge
                    MessageBox.Show("Not a valid forge file!", "Not a Valid File", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            } catch (Exception ex) {
                MessageBox.Show("Error reading the forge file!\n\n" + ex.Message.ToString() + "\n\n" + ex.StackTrace.ToString(), "Forge File Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }

            reader.Close();
            theFile.Close();
        }

        /// <summary>
        /// Decodes one material record from the node's .acl file into arxForm.matStruct, starting
        /// at the offset in Tag field 2. A fixed header of IDs and references is followed by a
        /// count and that many variable-length entries. Each entry's layout depends on its
        /// instruction code (10, 13 or 19), and 19 is further split by the entry's reference field.
        /// An unknown instruction or sub-block shows a message and stops parsing, leaving the
        /// remaining entries at their default values.
        /// </summary>
        internal static void readMaterial(TreeNode tNode) {
            long ofs;
            string matPath = "", ext = "";
            string[] split = new string[] { "," };

            ext = common.returnExtension(tNode);

            TreeNode rootNode = common.returnRoot(tNode);

            matPath = arxForm.tempDir + @"\" + tNode.Parent.Parent.Parent.Text + @"\" + tNode.Parent.Parent.Text + "." + ext;

            string[] tmpTag = tNode.Tag.ToString().Split(split, StringSplitOptions.None);

            // This offset is used as is; the first field sits 3 bytes past it.
            ofs = (Convert.ToInt64(tmpTag[2]));

            FileStream theFile = new FileStream(matPath, FileMode.Open, FileAccess.Read, FileShare.None);
            BinaryReader reader = new BinaryReader(theFile);

            try {
                //Material ID fields
                reader.BaseStream.Position = ofs + 3; arxForm.matStruct.fileID = string.Format("{0:X4}", reader.ReadInt64()).PadLeft(16, '0');
                // IDs are stored as hex strings: 8-byte values padded to sixteen digits, 4-byte
                // values to eight. The skipped gaps between fields are part of the layout and must
                // stay in step with it.
                arxForm.matStruct.resType = string.Format("{0:X4}", reader.ReadInt32()).PadLeft(8, '0'); reader.BaseStream.Position += 2;
                arxForm.matStruct.shaderRef = string.Format("{0:X4}", reader.ReadInt64()).PadLeft(16, '0'); reader.BaseStream.Position += 2;
                arxForm.matStruct.matSetRefA = string.Format("{0:X4}", reader.ReadInt64()).PadLeft(16, '0'); reader.BaseStream.Position += 4;
                arxForm.matStruct.matSetRefB = string.Format("{0:X4}", reader.ReadInt32()).PadLeft(8, '0');
                arxForm.matStruct.unkRefA = string.Format("{0:X4}", reader.ReadInt32()).PadLeft(8, '0'); reader.BaseStream.Position += 56;
                arxForm.matStruct.unkRefB = string.Format("{0:X4}", reader.ReadInt32()).PadLeft(8, '0'); reader.BaseStream.Position += 12;
                arxForm.matStruct.unkRefH = string.Format("{0:X4}", reader.ReadInt32()).PadLeft(8, '0'); reader.BaseStream.Position += 4;
                // Each entry takes at least 12 bytes (two 4-byte references, 2 skipped bytes, the
                // 2-byte instruction), which bounds the count.
                arxForm.matStruct.unkCount = checkCount(reader, reader.ReadInt32(), 12);

                // All per-entry arrays are sized to the count up front. Each entry fills only the
                // arrays its instruction uses, and the rest keep zero, empty vectors or null.
                arxForm.matStruct.instruction = new Int16[arxForm.matStruct.unkCount];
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

                // Each entry starts with two 4-byte references, 2 skipped bytes and a 2-byte
                // instruction code.
                for (int i = 0; i < arxForm.matStruct.unkCount; i++) {

                    arxForm.matStruct.unkRefC[i] = string.Format("{0:X4}", reader.ReadInt32()).PadLeft(8, '0');
                    arxForm.matStruct.unkRefD[i] = string.Format("{0:X4}", reader.ReadInt32()).PadLeft(8, '0');
                    reader.BaseStream.Position += 2;

                    arxForm.matStruct.instruction[i] = reader.ReadInt16();

                    // The instruction decides how many bytes follow, so it must be known for the
                    // reader to stay aligned with the next entry.
                    switch (arxForm.matStruct.instruction[i]) {
                        // Instruction 10: an int and a float, 8 bytes.
                        case 10:
                            arxForm.matStruct.unkIntA[i] = reader.ReadInt32();
                            arxForm.matStruct.unkFloat[i] = reader.ReadSingle();
                            break;
                        // Instruction 13: an int and a four-float vector, 20 bytes.
                        case 13:
                            arxForm.matStruct.unkIntA[i] = reader.ReadInt32();
                            arxForm.matStruct.unkVector4_1[i].X = reader.ReadSingle();
                            arxForm.matStruct.unkVector4_1[i].Y = reader.ReadSingle();
                            arxForm.matStruct.unkVector4_1[i].Z = reader.ReadSingle();
                            arxForm.matStruct.unkVector4_1[i].W = reader.ReadSingle();
                            break;
                        case 19:
                            // Instruction 19 has two known layouts, chosen by the entry's second
                            // reference; any other value halts the read.
                            switch (arxForm.matStruct.unkRefD[i]) {
                                // 9 skipped bytes, two references, 4 skipped, two ints, a short,
                                // an 8-byte reference, a short and another 8-byte reference.
                                case "7D08460D":
                                    reader.BaseStream.Position += 9;
                                    arxForm.matStruct.unkRefE[i] = string.Format("{0:X4}", reader.ReadInt32()).PadLeft(8, '0');
                                    arxForm.matStruct.unkRefF[i] = string.Format("{0:X4}", reader.ReadInt32()).PadLeft(8, '0');
                                    reader.BaseStream.Position += 4;
                                    arxForm.matStruct.unkIntA[i] = reader.ReadInt32();
                                    arxForm.matStruct.unkIntB[i] = reader.ReadInt32();
                                    arxForm.matStruct.unkIntC[i] = reader.ReadInt16();
                                    arxForm.matStruct.unkRefG[i] = string.Format("{0:X4}", reader.ReadInt64()).PadLeft(16, '0');
                                    arxForm.matStruct.unkIntD[i] = reader.ReadInt16();
                                    arxForm.matStruct.unkRefI[i] = string.Format("{0:X4}", reader.ReadInt64()).PadLeft(16, '0');
                                    break;
                                // Four 4-byte references, two four-float vectors, and a trailing
                                // short stored in unkIntA.
                                case "C52E2125":
                                    arxForm.matStruct.unkRefE[i] = string.Format("{0:X4}", reader.ReadInt32()).PadLeft(8, '0');
                                    arxForm.matStruct.unkRefF[i] = string.Format("{0:X4}", reader.ReadInt32()).PadLeft(8, '0');
                                    arxForm.matStruct.unkRefG[i] = string.Format("{0:X4}", reader.ReadInt32()).PadLeft(8, '0');
                                    arxForm.matStruct.unkRefI[i] = string.Format("{0:X4}", reader.ReadInt32()).PadLeft(8, '0');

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
                                // An unknown entry has no known length, so reading stops here.
                                // matStruct keeps the entries read so far, and the finally block
                                // closes the file.
                                default:
                                    MessageBox.Show("New Block Type - " + arxForm.matStruct.unkRefD[i], "New Block Type", MessageBoxButtons.OK, MessageBoxIcon.Information);
                                    reader.Close();
                                    theFile.Close();
                                    return;
                            }

                            break;
                        // An unknown instruction also has no known length, so parsing ends with
                        // the entries read so far.
                        default:
                            MessageBox.Show("New Instruction Found - " + arxForm.matStruct.instruction[i].ToString(), "New Instruction", MessageBoxButtons.OK, MessageBoxIcon.Information);
                            reader.Close();
                            theFile.Close();
                            return;
                    }
                }
            } finally {
                reader.Close();
                theFile.Close();
            }
        }

        /// <summary>
        /// Decodes a model record from the node's .acl file into a new arxForm.acModel, choosing
        /// the parser by Tag field 1. For "mdl" it walks past optional sub-blocks and bones, then
        /// reads mesh and shadow tables, vertices in one of five strides, triangle indices, the
        /// model scale and material IDs. For "mdl_s" it reads a soft-body layout of counted arrays
        /// and fixed-size blocks into acModel.softMesh. A layout it cannot follow shows a message
        /// and returns early, leaving acModel partly filled; other extensions stop after the common
        /// header.
        /// </summary>
        internal static void readModel(TreeNode tNode) {
            int unk, vertDataSize, faceDataSize;
            long ofs;
            short scale;

            string modelPath = "", idCheck = "", modelExt = "", ext = "";
            string[] split = new string[] { "," };

            ext = common.returnExtension(tNode);

            TreeNode rootNode = common.returnRoot(tNode);

            // acModel is replaced up front, so an early return never mixes in data from a previous
            // model. The scale starts at 1 until it is read from the file, and typeSwitch is set
            // to 3.
            arxForm.acModel = new arxForm.acModelStruct();
            arxForm.acModel.modelScale = 1.0f;
            arxForm.acModel.typeSwitch = 3;

            string[] tmpTag = tNode.Tag.ToString().Split(split, StringSplitOptions.None);

            modelExt = tmpTag[1];
            // The common header (ID, type, model type) begins 3 bytes past the record offset.
            ofs = (Convert.ToInt64(tmpTag[2]) + 3);

            modelPath = arxForm.tempDir + @"\" + tNode.Parent.Parent.Parent.Text + @"\" + tNode.Parent.Parent.Text + "." + ext;

            FileStream theFile = new FileStream(modelPath, FileMode.Open, FileAccess.Read, FileShare.None);
            BinaryReader reader = new BinaryReader(theFile);

            try {
                reader.BaseStream.Position = ofs;

                // fileID and fileType keep the hex-string form used for IDs elsewhere.
                arxForm.acModel.fileID = string.Format("{0:X4}", reader.ReadInt64()).PadLeft(16, '0');
                arxForm.acModel.fileType = string.Format("{0:X4}", reader.ReadInt32()).PadLeft(8, '0');
                arxForm.acModel.modelType = reader.ReadInt32();

                // The extension comparison ignores case.
                switch (modelExt.ToLower()) {
                    case "mdl":
                        reader.BaseStream.Position += 1;
                        // aCount only decides whether the two sub-blocks below are present; its
                        // value is not used as a loop count.
                        arxForm.acModel.aCount = reader.ReadInt32();
                        if (arxForm.acModel.aCount > 0) {
                            reader.BaseStream.Position += 1;

                            // Each of the two sub-blocks is a run of counted lists. Lists the
                            // reader can size are skipped at 4, 1 or 12 bytes per element. For the
                            // other lists any non-zero count means an unknown layout, so a warning
                            // is shown and the method returns.
                            for (int j = 0; j < 2; j++) {

                                reader.BaseStream.Position += 12;

                                unk = reader.ReadInt32();
                                if (unk > 0) {
                                    MessageBox.Show("Undetermined block of model information.", "Model Read Issue", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                                    return;
                                }

                                unk = reader.ReadInt32();
                                // e.g. a count of 5 here skips 20 bytes.
                                reader.BaseStream.Position += (unk * 4);

                                unk = reader.ReadInt32();
                                if (unk > 0) {
                                    MessageBox.Show("Undetermined block of model information.", "Model Read Issue", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                                    return;
                                }

                                unk = reader.ReadInt32();
                                reader.BaseStream.Position += (unk * 4);

                                unk = reader.ReadInt32();
                                reader.BaseStream.Position += unk;

                                unk = reader.ReadInt32();
                                reader.BaseStream.Position += (unk * 12);

                                unk = reader.ReadInt32();
                                reader.BaseStream.Position += (unk * 12);
                                unk = reader.ReadInt32();
                                reader.BaseStream.Position += (unk * 12);

                                unk = reader.ReadInt32();
                                reader.BaseStream.Position += (unk * 12);

                                unk = reader.ReadInt32();
                                if (unk > 0) {
                                    MessageBox.Show("Undetermined block of model information.", "Model Read Issue", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                                    return;
                                }

                                unk = reader.ReadInt32();
                                reader.BaseStream.Position += (unk * 4);

                                unk = reader.ReadInt32();
                                if (unk > 0) {
                                    MessageBox.Show("Undetermined block of model information.", "Model Read Issue", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                                    return;
                                }

                                unk = reader.ReadInt32();
                                if (unk > 0) {
                                    MessageBox.Show("Undetermined block of model information.", "Model Read Issue", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                                    return;
                                }

                                unk = reader.ReadInt32();
                                if (unk > 0) {
                                    MessageBox.Show("Undetermined block of model information.", "Model Read Issue", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                                    return;
                                }

                                unk = reader.ReadInt32();
                                if (unk > 0) {
                                    MessageBox.Show("Undetermined block of model information.", "Model Read Issue", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                                    return;
                                }

                                unk = reader.ReadInt32();
                                if (unk > 0) {
                                    MessageBox.Show("Undetermined block of model information.", "Model Read Issue", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                                    return;
                                }

                                unk = reader.ReadInt32();
                                if (unk > 0) {
                                    MessageBox.Show("Undetermined block of model information.", "Model Read Issue", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                                    return;
                                }

                                unk = reader.ReadInt32();
                                if (unk > 0) {
                                    MessageBox.Show("Undetermined block of model information.", "Model Read Issue", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                                    return;
                                }

                                unk = reader.ReadInt32();
                                if (unk > 0) {
                                    MessageBox.Show("Undetermined block of model information.", "Model Read Issue", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                                    return;
                                }

                                // Six trailing bytes close each sub-block.
                                reader.BaseStream.Position += 6;
                            }
                        }

                        // Bones are not decoded here. Each takes 48 bytes and is skipped, with the
                        // count checked against the file first.
                        arxForm.acModel.boneCount = checkCount(reader, reader.ReadInt32(), 48);
                        if (arxForm.acModel.boneCount > 0) {

                            for (int j = 0; j < arxForm.acModel.boneCount; j++) {
                                reader.BaseStream.Position += 48;
                            }
                        }

                        reader.BaseStream.Position += 9;

                        // After 9 skipped bytes, a 4-byte marker must match the mesh-section
                        // signature.
                        idCheck = string.Format("{0:X4}", reader.ReadInt32()).PadLeft(8, '0');

                        // Only this marker leads on to geometry; anything else is reported as
                        // unreadable and the method returns.
                        if (idCheck == "FC9E1595") {
                            reader.BaseStream.Position += 18;

                            // One byte gives the vertex stride in bytes. It selects the layout in
                            // the vertex loop and divides the vertex data size.
                            arxForm.acModel.vertTableSize = reader.ReadByte();
                            // Mesh records are 36 bytes each: 12 skipped, X, 4 skipped, Y, Z, W, 4
                            // skipped.
                            arxForm.acModel.meshCount = checkCount(reader, reader.ReadInt32(), 36);

                            arxForm.acModel.meshData = new arxForm.acMeshStruct[arxForm.acModel.meshCount];

                            for (int k = 0; k < arxForm.acModel.meshCount; k++) {
                                reader.BaseStream.Position += 12;

                                arxForm.acModel.meshData[k].meshTable.X = reader.ReadInt32();
                                reader.BaseStream.Position += 4;
                                arxForm.acModel.meshData[k].meshTable.Y = reader.ReadInt32();
                                arxForm.acModel.meshData[k].meshTable.Z = reader.ReadInt32();
                                arxForm.acModel.meshData[k].meshTable.W = reader.ReadInt32();
                                reader.BaseStream.Position += 4;
                            }

                            // Shadow meshes use the same 36-byte record.
                            arxForm.acModel.shadowCount = checkCount(reader, reader.ReadInt32(), 36);

                            arxForm.acModel.shadowData = new arxForm.acMeshStruct[arxForm.acModel.shadowCount];

                            for (int k = 0; k < arxForm.acModel.shadowCount; k++) {
                                reader.BaseStream.Position += 12;

                                arxForm.acModel.shadowData[k].meshTable.X = reader.ReadInt32();
                                reader.BaseStream.Position += 4;
                                arxForm.acModel.shadowData[k].meshTable.Y = reader.ReadInt32();
                                arxForm.acModel.shadowData[k].meshTable.Z = reader.ReadInt32();
                                arxForm.acModel.shadowData[k].meshTable.W = reader.ReadInt32();
                                reader.BaseStream.Position += 4;
                            }

                            // vertCount is the data size divided by the stride with any remainder
                            // dropped; e.g. 2000 bytes at stride 0x14 (20) gives 100 vertices. A
                            // stride of 0 throws DivideByZeroException, which leaves the method
                            // after the finally block closes the file.
                            vertDataSize = checkCount(reader, reader.ReadInt32(), 1);

                            arxForm.acModel.vertCount = (vertDataSize / arxForm.acModel.vertTableSize);

                            arxForm.acModel.vertData = new arxForm.acVertStruct[arxForm.acModel.vertCount];

                            // Every case consumes exactly the stride, so the stream stays aligned
                            // from one vertex to the next.
                            for (int k = 0; k < arxForm.acModel.vertCount; k++) {
                                switch (arxForm.acModel.vertTableSize) {
                                    // Stride 16: position shorts, a scale short, 4 skipped bytes,
                                    // two UV shorts. The position is divided by the scale.
                                    case 0x10:
                                        arxForm.acModel.vertData[k].vertex.X = reader.ReadInt16();
                                        arxForm.acModel.vertData[k].vertex.Y = reader.ReadInt16();
                                        arxForm.acModel.vertData[k].vertex.Z = reader.ReadInt16();
                                        scale = reader.ReadInt16();
                                        arxForm.acModel.vertData[k].vertex.X /= scale;
                                        arxForm.acModel.vertData[k].vertex.Y /= scale;
                                        arxForm.acModel.vertData[k].vertex.Z /= scale;
                                        reader.BaseStream.Position += 4;
                                        arxForm.acModel.vertData[k].tVert.X = reader.ReadInt16();
                                        arxForm.acModel.vertData[k].tVert.Y = reader.ReadInt16();
                                        break;
                                    // Stride 20: position and scale, three normal shorts, 2
                                    // skipped bytes, UVs.
                                    case 0x14:
                                        arxForm.acModel.vertData[k].vertex.X = reader.ReadInt16();
                                        arxForm.acModel.vertData[k].vertex.Y = reader.ReadInt16();
                                        arxForm.acModel.vertData[k].vertex.Z = reader.ReadInt16();
                                        scale = reader.ReadInt16();
                                        arxForm.acModel.vertData[k].vertex.X /= scale;
                                        arxForm.acModel.vertData[k].vertex.Y /= scale;
                                        arxForm.acModel.vertData[k].vertex.Z /= scale;
                                        arxForm.acModel.vertData[k].normals.X = reader.ReadInt16();
                                        arxForm.acModel.vertData[k].normals.Y = reader.ReadInt16();
                                        arxForm.acModel.vertData[k].normals.Z = reader.ReadInt16();
                                        reader.BaseStream.Position += 2;
                                        arxForm.acModel.vertData[k].tVert.X = reader.ReadInt16();
                                        arxForm.acModel.vertData[k].tVert.Y = reader.ReadInt16();
                                        break;
                                    // Stride 24: as stride 20, but with 6 skipped bytes before the
                                    // UVs.
                                    case 0x18:
                                        arxForm.acModel.vertData[k].vertex.X = reader.ReadInt16();
                                        arxForm.acModel.vertData[k].vertex.Y = reader.ReadInt16();
                                        arxForm.acModel.vertData[k].vertex.Z = reader.ReadInt16();
                                        scale = reader.ReadInt16();
                                        arxForm.acModel.vertData[k].vertex.X /= scale;
                                        arxForm.acModel.vertData[k].vertex.Y /= scale;
                                        arxForm.acModel.vertData[k].vertex.Z /= scale;
                                        arxForm.acModel.vertData[k].normals.X = reader.ReadInt16();
                                        arxForm.acModel.vertData[k].normals.Y = reader.ReadInt16();
                                        arxForm.acModel.vertData[k].normals.Z = reader.ReadInt16();
                                        reader.BaseStream.Position += 6;
                                        arxForm.acModel.vertData[k].tVert.X = reader.ReadInt16();
                                        arxForm.acModel.vertData[k].tVert.Y = reader.ReadInt16();
                                        break;
                                    // Stride 32: the scale is read but the position is not divided
                                    // by it. After the UVs come four bone-index bytes and four
                                    // bone-weight bytes.
                                    case 0x20:
                                        arxForm.acModel.vertData[k].vertex.X = reader.ReadInt16();
                                        arxForm.acModel.vertData[k].vertex.Y = reader.ReadInt16();
                                        arxForm.acModel.vertData[k].vertex.Z = reader.ReadInt16();
                                        scale = reader.ReadInt16();
                                        arxForm.acModel.vertData[k].normals.X = reader.ReadInt16();
                                        arxForm.acModel.vertData[k].normals.Y = reader.ReadInt16();
                                        arxForm.acModel.vertData[k].normals.Z = reader.ReadInt16();
                                        reader.BaseStream.Position += 6;
                                        arxForm.acModel.vertData[k].tVert.X = reader.ReadInt16();
                                        arxForm.acModel.vertData[k].tVert.Y = reader.ReadInt16();
                                        arxForm.acModel.vertData[k].boneNum.X = reader.ReadByte();
                                        arxForm.acModel.vertData[k].boneNum.Y = reader.ReadByte();
                                        arxForm.acModel.vertData[k].boneNum.Z = reader.ReadByte();
                                        arxForm.acModel.vertData[k].boneNum.W = reader.ReadByte();
                                        arxForm.acModel.vertData[k].boneWgt.X = reader.ReadByte();
                                        arxForm.acModel.vertData[k].boneWgt.Y = reader.ReadByte();
                                        arxForm.acModel.vertData[k].boneWgt.Z = reader.ReadByte();
                                        arxForm.acModel.vertData[k].boneWgt.W = reader.ReadByte();
                                        break;
                                    // Stride 36: as stride 32, with 4 extra bytes skipped between
                                    // the UVs and the bone bytes.
                                    case 0x24:
                                        arxForm.acModel.vertData[k].vertex.X = reader.ReadInt16();
                                        arxForm.acModel.vertData[k].vertex.Y = reader.ReadInt16();
                                        arxForm.acModel.vertData[k].vertex.Z = reader.ReadInt16();
                                        scale = reader.ReadInt16();
                                        arxForm.acModel.vertData[k].normals.X = reader.ReadInt16();
                                        arxForm.acModel.vertData[k].normals.Y = reader.ReadInt16();
                                        arxForm.acModel.vertData[k].normals.Z = reader.ReadInt16();
                                        reader.BaseStream.Position += 6;
                                        arxForm.acModel.vertData[k].tVert.X = reader.ReadInt16();
                                        arxForm.acModel.vertData[k].tVert.Y = reader.ReadInt16();
                                        reader.BaseStream.Position += 4;
                                        arxForm.acModel.vertData[k].boneNum.X = reader.ReadByte();
                                        arxForm.acModel.vertData[k].boneNum.Y = reader.ReadByte();
                                        arxForm.acModel.vertData[k].boneNum.Z = reader.ReadByte();
                                        arxForm.acModel.vertData[k].boneNum.W = reader.ReadByte();
                                        arxForm.acModel.vertData[k].boneWgt.X = reader.ReadByte();
                                        arxForm.acModel.vertData[k].boneWgt.Y = reader.ReadByte();
                                        arxForm.acModel.vertData[k].boneWgt.Z = reader.ReadByte();
                                        arxForm.acModel.vertData[k].boneWgt.W = reader.ReadByte();
                                        break;
                                    // An unhandled stride ends parsing; vertData exists, but
                                    // faces, scale and materials are not read.
                                    default:
                                        MessageBox.Show("Not yet implemented!\n\nvertTableSize = " + arxForm.acModel.vertTableSize, "Vert Read", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                                        return;
                                }

                            }

                            // Faces are triangles of three 2-byte indices, 6 bytes each; e.g. 600
                            // bytes give 100 faces, and any remainder is dropped.
                            faceDataSize = checkCount(reader, reader.ReadInt32(), 1);
                            arxForm.acModel.faceCount = (faceDataSize / 6);

                            arxForm.acModel.faceData = new arxForm.acFaceStruct[arxForm.acModel.faceCount];

                            for (int k = 0; k < arxForm.acModel.faceCount; k++) {
                                // The first index goes into Y and the second into X, so reading X,
                                // Y, Z gives the first two indices of each triangle swapped.
                                arxForm.acModel.faceData[k].faceIndex.Y = reader.ReadUInt16();
                                arxForm.acModel.faceData[k].faceIndex.X = reader.ReadUInt16();
                                arxForm.acModel.faceData[k].faceIndex.Z = reader.ReadUInt16();
                            }
                        } else {
                            // For now we'll just bail out at this point; file too corrupt to be usable
                            MessageBox.Show("Error reading model file!", "Model Read Issue", MessageBoxButtons.OK, MessageBoxIcon.Error);
                            return;
                        }

                        reader.BaseStream.Position += 8;

                        unk = reader.ReadInt32();
                        // A counted run of 0x45-byte (69-byte) records is skipped, e.g. a count of
                        // 2 skips 138 bytes.
                        reader.BaseStream.Position += unk * 0x45;

                        reader.BaseStream.Position += 8;
                        // The model scale replaces the default of 1.0 set at the start.
                        arxForm.acModel.modelScale = reader.ReadSingle();
                        // Each material entry is 2 skipped bytes plus an 8-byte ID, 10 bytes in
                        // all, which bounds the count.
                        arxForm.acModel.materialCount = checkCount(reader, reader.ReadInt32(), 10);

                        arxForm.acModel.materialId = new string[arxForm.acModel.materialCount];
                        // materialStruct.materials gets one three-slot array per material, the
                        // same width as findMaterial's result; only the IDs are read here.
                        arxForm.materialStruct.materials = new string[arxForm.acModel.materialCount][];
                        for (int k = 0; k < arxForm.acModel.materialCount; k++) {
                            arxForm.materialStruct.materials[k] = new string[3];
                            // Material IDs are kept as sixteen-digit hex strings, the key form
                            // findMaterial searches for.
                            reader.BaseStream.Position += 2;
                            arxForm.acModel.materialId[k] = string.Format("{0:X4}", reader.ReadInt64()).PadLeft(16, '0');
                        }
                        break;

                    // Soft-body models: a chain of header IDs, then counted arrays read in a fixed
                    // order. Each count is checked against the size of one element: 12 for a
                    // Vector3, 4 for a float or int, 2 for a ushort, 8 for a Vector2.
                    case "mdl_s":
                        arxForm.acModel.softBody = 1;
                        arxForm.acModel.softMesh = new arxForm.acSoftMeshStruct();

                        reader.BaseStream.Position += 2;

                        arxForm.acModel.softMesh.HeaderId1 = reader.ReadInt64();
                        arxForm.acModel.softMesh.HeaderType1 = reader.ReadInt32();

                        reader.BaseStream.Position += 2;

                        arxForm.acModel.softMesh.ObjectId1 = reader.ReadInt64();
                        arxForm.acModel.softMesh.UnknownInt = reader.ReadInt32();

                        reader.BaseStream.Position += 1;

                        arxForm.acModel.softMesh.HeaderId2 = reader.ReadInt64();
                        arxForm.acModel.softMesh.HeaderType2 = reader.ReadInt32();

                        reader.BaseStream.Position += 2;

                        arxForm.acModel.softMesh.ObjectId2 = reader.ReadInt64();
                        // Vector3 arrays are stored as three floats per element, 12 bytes.
                        arxForm.acModel.softMesh.Count1 = checkCount(reader, reader.ReadInt32(), 12);

                        arxForm.acModel.softMesh.Vector3Array1 = new Vector3[arxForm.acModel.softMesh.Count1];

                        for (int i = 0; i < arxForm.acModel.softMesh.Count1; i++) {
                            arxForm.acModel.softMesh.Vector3Array1[i].X = reader.ReadSingle();
                            arxForm.acModel.softMesh.Vector3Array1[i].Y = reader.ReadSingle();
                            arxForm.acModel.softMesh.Vector3Array1[i].Z = reader.ReadSingle();
                        }

                        arxForm.acModel.softMesh.Count2 = checkCount(reader, reader.ReadInt32(), 12);

                        arxForm.acModel.softMesh.Vector3Array2 = new Vector3[arxForm.acModel.softMesh.Count2];

                        for (int i = 0; i < arxForm.acModel.softMesh.Count2; i++) {
                            arxForm.acModel.softMesh.Vector3Array2[i].X = reader.ReadSingle();
                            arxForm.acModel.softMesh.Vector3Array2[i].Y = reader.ReadSingle();
                            arxForm.acModel.softMesh.Vector3Array2[i].Z = reader.ReadSingle();
                        }

                        // Count 3 is a raw byte count.
                        arxForm.acModel.softMesh.Count3 = checkCount(reader, reader.ReadInt32(), 1);

                        arxForm.acModel.softMesh.ByteBlock3 = new byte[arxForm.acModel.softMesh.Count3];

                        for (int i = 0; i < arxForm.acModel.softMesh.Count3; i++) {
                            arxForm.acModel.softMesh.ByteBlock3[i] = reader.ReadByte();
                        }

                        arxForm.acModel.softMesh.Count4 = checkCount(reader, reader.ReadInt32(), 4);

                        arxForm.acModel.softMesh.FloatArray4 = new float[arxForm.acModel.softMesh.Count4];

                        for (int i = 0; i < arxForm.acModel.softMesh.Count4; i++) {
                            arxForm.acModel.softMesh.FloatArray4[i] = reader.ReadSingle();
                        }

                        arxForm.acModel.softMesh.Count5 = checkCount(reader, reader.ReadInt32(), 4);

                        arxForm.acModel.softMesh.FloatArray5 = new float[arxForm.acModel.softMesh.Count5];

                        for (int i = 0; i < arxForm.acModel.softMesh.Count5; i++) {
                            arxForm.acModel.softMesh.FloatArray5[i] = reader.ReadSingle();
                        }

                        arxForm.acModel.softMesh.Count6 = checkCount(reader, reader.ReadInt32(), 2);

                        arxForm.acModel.softMesh.UShortArray6 = new UInt16[arxForm.acModel.softMesh.Count6];

                        for (int i = 0; i < arxForm.acModel.softMesh.Count6; i++) {
                            arxForm.acModel.softMesh.UShortArray6[i] = reader.ReadUInt16();
                        }

                        // Each of these blocks is 23 bytes: ID (8), type (4), two shorts, a float,
                        // 1 skipped byte and a short.
                        arxForm.acModel.softMesh.Count7 = checkCount(reader, reader.ReadInt32(), 23);

                        arxForm.acModel.softMesh.SoftMeshDataBlocks = new arxForm.acSoftMeshBlock20Struct[arxForm.acModel.softMesh.Count7];

                        for (int i = 0; i < arxForm.acModel.softMesh.Count7; i++) {
                            arxForm.acModel.softMesh.SoftMeshDataBlocks[i].blockID = reader.ReadInt64();
                            arxForm.acModel.softMesh.SoftMeshDataBlocks[i].blockType = reader.ReadInt32();
                            arxForm.acModel.softMesh.SoftMeshDataBlocks[i].unkShort_1 = reader.ReadInt16();
                            arxForm.acModel.softMesh.SoftMeshDataBlocks[i].unkShort_2 = reader.ReadInt16();
                            arxForm.acModel.softMesh.SoftMeshDataBlocks[i].unkFloat_1 = reader.ReadSingle();
                            reader.BaseStream.Position += 1;
                            arxForm.acModel.softMesh.SoftMeshDataBlocks[i].unkID = reader.ReadInt16();
                        }

                        // Extended blocks are 31 bytes: ID, type, a byte, a short, a float, three
                        // ushorts and three shorts. vertSpan records that width.
                        arxForm.acModel.softMesh.Count8 = checkCount(reader, reader.ReadInt32(), 31);

                        arxForm.acModel.softMesh.SoftMeshExtendedBlocks8 = new arxForm.acSoftMeshBlock31Struct[arxForm.acModel.softMesh.Count8];
                        arxForm.acModel.softMesh.vertSpan = 31;

                        for (int i = 0; i < arxForm.acModel.softMesh.Count8; i++) {
                            arxForm.acModel.softMesh.SoftMeshExtendedBlocks8[i].blockID = reader.ReadInt64();
                            arxForm.acModel.softMesh.SoftMeshExtendedBlocks8[i].blockType = reader.ReadInt32();
                            arxForm.acModel.softMesh.SoftMeshExtendedBlocks8[i].unkByte_1 = reader.ReadByte();
                            arxForm.acModel.softMesh.SoftMeshExtendedBlocks8[i].unkShort_1 = reader.ReadInt16();
                            arxForm.acModel.softMesh.SoftMeshExtendedBlocks8[i].unkFloat_1 = reader.ReadSingle();
                            arxForm.acModel.softMesh.SoftMeshExtendedBlocks8[i].unkUShort_1.X = reader.ReadUInt16();
                            arxForm.acModel.softMesh.SoftMeshExtendedBlocks8[i].unkUShort_1.Y = reader.ReadUInt16();
                            arxForm.acModel.softMesh.SoftMeshExtendedBlocks8[i].unkUShort_1.Z = reader.ReadUInt16();
                            arxForm.acModel.softMesh.SoftMeshExtendedBlocks8[i].unkFloat_2.X = reader.ReadInt16();
                            arxForm.acModel.softMesh.SoftMeshExtendedBlocks8[i].unkFloat_2.Y = reader.ReadInt16();
                            arxForm.acModel.softMesh.SoftMeshExtendedBlocks8[i].unkFloat_2.Z = reader.ReadInt16();
                        }

                        arxForm.acModel.softMesh.Count9 = checkCount(reader, reader.ReadInt32(), 2);

                        arxForm.acModel.softMesh.UShortArray9 = new ushort[arxForm.acModel.softMesh.Count9];

                        for (int i = 0; i < arxForm.acModel.softMesh.Count9; i++) {
                            arxForm.acModel.softMesh.UShortArray9[i] = reader.ReadUInt16();
                        }

                        arxForm.acModel.softMesh.Count10 = checkCount(reader, reader.ReadInt32(), 8);

                        arxForm.acModel.softMesh.Vector2Array10 = new Vector2[arxForm.acModel.softMesh.Count10];

                        for (int i = 0; i < arxForm.acModel.softMesh.Count10; i++) {
                            arxForm.acModel.softMesh.Vector2Array10[i].X = reader.ReadSingle();
                            arxForm.acModel.softMesh.Vector2Array10[i].Y = reader.ReadSingle();
                        }

                        arxForm.acModel.softMesh.Count11 = checkCount(reader, reader.ReadInt32(), 4);

                        arxForm.acModel.softMesh.IntArray11 = new int[arxForm.acModel.softMesh.Count11];

                        for (int i = 0; i < arxForm.acModel.softMesh.Count11; i++) {
                            arxForm.acModel.softMesh.IntArray11[i] = reader.ReadInt32();
                        }

                        // Counts 12 and 13 are only reported when non-zero. No elements are read
                        // for them, and the next reads take the bytes straight after each count.
                        arxForm.acModel.softMesh.Count12 = reader.ReadInt32();

                        if (arxForm.acModel.softMesh.Count12 > 0) {
                            MessageBox.Show("Count 12 greater than zero!", "Warning", MessageBoxButtons.OK, MessageBoxIcon.Information);
                        }

                        arxForm.acModel.softMesh.Count13 = reader.ReadInt32();

                        if (arxForm.acModel.softMesh.Count13 > 0) {
                            MessageBox.Show("Count 13 greater than zero!", "Warning", MessageBoxButtons.OK, MessageBoxIcon.Information);
                        }

                        // A final ID between two single skipped bytes ends the soft-body record.
                        reader.BaseStream.Position += 1;

                        arxForm.acModel.softMesh.ObjectId3 = reader.ReadInt64();

                        reader.BaseStream.Position += 1;


                        break;
                    // Other extensions keep only the common header values.
                    default:
                        break;
                }
            } finally {
                reader.Close();
                theFile.Close();
            }
        }

        /// <summary>
        /// Reads a skeleton record from the node's .acl file into arxForm.skeletonStruct. After the
        /// bone count, each bone is found by scanning byte by byte for a fixed 4-byte marker, and
        /// these offsets are collected first. A second pass then reads each bone's ID, link, parent
        /// and 4x4 matrix from those offsets. A marker missing in the second pass shows an error
        /// and stops, leaving later bones at their defaults.
        /// </summary>
        internal static void readSkeleton(TreeNode tNode) {
            byte tByte;
            int boneCount;
            long ofs;
            long[] bOfs;

            string modelPath, idCheck, ext;

            string[] split = new string[] { "," };

            ext = common.returnExtension(tNode);

            TreeNode rootNode = common.returnRoot(tNode);

            modelPath = arxForm.tempDir + @"\" + tNode.Parent.Parent.Parent.Text + @"\" + tNode.Parent.Parent.Text + "." + ext;

            string[] tmpTag = tNode.Tag.ToString().Split(split, StringSplitOptions.None);

            ofs = (Convert.ToInt64(tmpTag[2]));

            FileStream theFile = new FileStream(modelPath, FileMode.Open, FileAccess.Read, FileShare.None);
            BinaryReader reader = new BinaryReader(theFile);

            try {
                // There's a bit of junk in between here
                reader.BaseStream.Position = ofs + 19;
                // The bone count sits 19 bytes past the record offset. Checking it at 4 bytes per
                // bone keeps the arrays within the file size.
                boneCount = checkCount(reader, reader.ReadInt32(), 4);

                // Both arrays hold one entry per bone; skeletonStruct is replaced on every call.
                arxForm.skeletonStruct = new arxForm.acSkeletonStruct[boneCount];
                bOfs = new long[boneCount];

                // Skeleton parsing
                for (int i = 0; i < boneCount; i++) {
                    // Each scan resumes after the previous bone's marker, so each bone finds the
                    // next marker in the file.
                    idCheck = string.Format("{0:X4}", reader.ReadInt32()).PadLeft(8, '0');

                    while (idCheck != "95741049") {
                        // Stepping back 3 after a 4-byte read moves the window forward one byte,
                        // so the marker is found at any alignment. If it never appears, reading
                        // past the end throws EndOfStreamException out of the method after the
                        // file is closed.
                        reader.BaseStream.Position -= 3;
                        idCheck = string.Format("{0:X4}", reader.ReadInt32()).PadLeft(8, '0');
                    }

                    // The position is just after the marker, so minus 12 is 8 bytes before the
                    // marker's start: bone ID (4), 4 skipped bytes, then the marker itself.
                    bOfs[i] = reader.BaseStream.Position - 12;
                }

                int j = 0;

                // j counts bones alongside the foreach, so each offset fills the matching
                // skeletonStruct entry.
                foreach (long boneOfs in bOfs) {
                    reader.BaseStream.Position = boneOfs;

                    arxForm.skeletonStruct[j].boneID = string.Format("{0:X4}", reader.ReadInt32()).PadLeft(8, '0');

                    reader.BaseStream.Position += 4;

                    // Second ID check from the .mdl itself (useful to make sure we're still in the right part of the .skl)
                    idCheck = string.Format("{0:X4}", reader.ReadInt32()).PadLeft(8, '0');

                    // linkTo follows directly after the marker.
                    arxForm.skeletonStruct[j].linkTo = string.Format("{0:X4}", reader.ReadInt32()).PadLeft(8, '0');

                    // Reading the marker again confirms that the stored offset still lines up with
                    // a bone record.
                    if (idCheck == "95741049") {
                        tByte = reader.ReadByte();

                        // Flag byte 3 marks a root bone with no parent field; any other value is
                        // followed by the parent ID and 4 skipped bytes.
                        if (tByte == 3) {
                            arxForm.skeletonStruct[j].parent = "ROOT";
                        } else {
                            arxForm.skeletonStruct[j].parent = string.Format("{0:X4}", reader.ReadInt32()).PadLeft(8, '0');
                            reader.BaseStream.Position += 4;
                        }

                        tByte = reader.ReadByte();

                        // A second flag byte of 2 means 8 more bytes come before the matrix.
                        if (tByte == 2)
                            reader.BaseStream.Position += 8;

                        // The actual matrix for this bone
                        arxForm.skeletonStruct[j].boneMatrix.M11 = reader.ReadSingle();
                        // Sixteen floats fill the matrix row by row, M11 through M44.
                        arxForm.skeletonStruct[j].boneMatrix.M12 = reader.ReadSingle();
                        arxForm.skeletonStruct[j].boneMatrix.M13 = reader.ReadSingle();
                        arxForm.skeletonStruct[j].boneMatrix.M14 = reader.ReadSingle();
                        arxForm.skeletonStruct[j].boneMatrix.M21 = reader.ReadSingle();
                        arxForm.skeletonStruct[j].boneMatrix.M22 = reader.ReadSingle();
                        arxForm.skeletonStruct[j].boneMatrix.M23 = reader.ReadSingle();
                        arxForm.skeletonStruct[j].boneMatrix.M24 = reader.ReadSingle();
                        arxForm.skeletonStruct[j].boneMatrix.M31 = reader.ReadSingle();
                        arxForm.skeletonStruct[j].boneMatrix.M32 = reader.ReadSingle();
                        arxForm.skeletonStruct[j].boneMatrix.M33 = reader.ReadSingle();
                        arxForm.skeletonStruct[j].boneMatrix.M34 = reader.ReadSingle();
                        arxForm.skeletonStruct[j].boneMatrix.M41 = reader.ReadSingle();
                        arxForm.skeletonStruct[j].boneMatrix.M42 = reader.ReadSingle();
                        arxForm.skeletonStruct[j].boneMatrix.M43 = reader.ReadSingle();
                        arxForm.skeletonStruct[j].boneMatrix.M44 = reader.ReadSingle();
                    } else {
                        // Reports where the mismatched marker was read, 4 bytes back from the
                        // stream position.
                        MessageBox.Show("Skeleton error at " + (reader.BaseStream.Position - 4), "Skeleton Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        return;
                    }

                    j++;
                }
            } finally {
                reader.Close();
                theFile.Close();
            }
        }

        #endregion
    }
}
