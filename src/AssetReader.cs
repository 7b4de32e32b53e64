/*
 * Reads the binary containers behind a TreeView of archive entries and turns parts of them into
 * static state on arxForm or into files under arxForm.tempDir. readForge walks a header and a
 * chain of index blocks into arxForm.fileStructs. expandDatafile follows a chain of signed
 * compressed chunks and appends the decompressed blocks to an .ac4 file, and readDatafile indexes
 * a datafile's entries into arxForm.dataStructs or, when its leading count is zero, adds one child
 * node. readMaterial, readModel and readSkeleton each parse one entry, found at the offset held in
 * the node's comma-separated Tag, into arxForm.matStruct, arxForm.acModel and
 * arxForm.skeletonStruct. createDDS wraps a texture entry in a DDS header, and findMaterial
 * follows a model's material set to up to three such textures. Throughout, a node ImageIndex (or
 * forge header value) of 26 selects the layout with 4-byte IDs and narrower records, and any other
 * value selects 8-byte IDs and wider records.
 */
using System;
using System.Windows.Forms;
using System.IO;
using Microsoft.DirectX;

namespace ARchive_neXt
{
    /// <summary>
    /// Holds only static methods and no fields; apart from return values, every result lands in
    /// arxForm's static members, in the TreeNode passed in, or in files under arxForm.tempDir, so
    /// callers read the outcome from those places after a call.
    /// </summary>
    class AssetReader
    {
        /// <summary>
        /// Guards a count read from the file before it sizes an array or a read: elementSize is the
        /// smallest number of bytes one element can take, so the check is a lower bound that
        /// rejects impossible counts early, not an exact size match.
        /// </summary>
        private static int checkCount(BinaryReader reader, int count, int elementSize)
        {
            // Only bytes from the current position to the end are counted, so the count must be
            // read immediately before the elements it describes for the check to mean anything.
            long remaining = reader.BaseStream.Length - reader.BaseStream.Position;

            // The cast to long keeps the product from wrapping: a count of 200,000,000 with
            // elementSize 12 is 2,400,000,000, which exceeds int.MaxValue but compares correctly
            // as a long. Negative counts are rejected outright.
            if (count < 0 || (long)count * elementSize > remaining)
                throw new InvalidDataException("Count of " + count.ToString() + " exceeds the remaining data.");

            // On success the count comes back unchanged, so calls can be written inline around the
            // ReadInt32 that produced it; on failure the InvalidDataException goes to whatever
            // catch surrounds the caller.
            return count;
        }

        /// <summary>
        /// Reads the texture header fields and pixel bytes of one entry from its datafile, then
        /// writes a DDS file built from those fields to tempDir and returns its path, or "" if the
        /// read fails. On the path that writes the file, it rewrites the node's Tag, so it expects
        /// a node whose Tag still has the offset in its third field; after one such call, Tag holds
        /// only two fields.
        /// </summary>
        internal static string createDDS(TreeNode tNode)
        {
            bool hasData = false, errFound = false;
            byte[] imageByteArray = new byte[0];
            int forgeIndex, imageWidth = 0, imageHeight = 0, imageFormat = 0, imageFileSize = 0, imageMipCount = 0;
            long dataOffset = 0;
            string extReturn = "";
            string datFilepath = "";
            string imageFilepath = "";
            // Each one-character string is written as a single char; BinaryWriter's default UTF-8
            // encoding writes one byte per ASCII character, so these four become the four-byte DDS
            // magic.
            string[] fileHeader = new string[] { "D", "D", "S", " " };
            string[] imageDXT = new string[] { "D", "X" };
            string[] dataSpliter = new string[] { "," };

            extReturn = common.returnExtension(tNode);

            TreeNode rootPath = common.returnRoot(tNode);

            // Tag fields used here: index 1 is the extension given to the output file, and index 2
            // is the entry's byte offset inside the datafile.
            string[] tagVars = tNode.Tag.ToString().Split(dataSpliter, StringSplitOptions.None);
            forgeIndex = tNode.ImageIndex;

            // The datafile path has the same tempDir\folder\name.ext shape that expandDatafile
            // writes to, with the folder taken from the great-grandparent node and the name from
            // the grandparent; a node fewer than three levels deep makes Parent null and throws
            // here.
            datFilepath = arxForm.tempDir + "\\" + tNode.Parent.Parent.Parent.Text + "\\" + tNode.Parent.Parent.Text + "." + extReturn;
            imageFilepath = arxForm.tempDir + "\\" + tNode.Parent.Parent.Parent.Text + "\\" + tNode.Text + "." + tagVars[1];

            // The header fields start 11 bytes past the entry offset in the ImageIndex 26 layout
            // and 15 bytes past it otherwise, four bytes further for the wider layout.
            if (forgeIndex == 26)
                dataOffset = Convert.ToInt64(tagVars[2]) + 11;
            else
                dataOffset = Convert.ToInt64(tagVars[2]) + 15;

            // The stream is opened outside the try, so a missing or locked datafile throws
            // straight to the caller; FileShare.None keeps any other open of this file failing
            // until the close calls below.
            FileStream fsDat = new FileStream(datFilepath, FileMode.Open, FileAccess.Read, FileShare.None);
            BinaryReader brDat = new BinaryReader(fsDat);
            try
            {
                brDat.BaseStream.Position = dataOffset;

                // The source stores width before height; the DDS header written below puts height
                // first, so the two are swapped back into DDS order there.
                imageWidth = brDat.ReadInt32();
                imageHeight = brDat.ReadInt32();

                // Four bytes between height and format are passed over without being read.
                brDat.BaseStream.Position += 4;

                imageFormat = brDat.ReadInt32();

                // Eight more bytes are skipped before the mip count.
                brDat.BaseStream.Position += 8;

                imageMipCount = brDat.ReadInt32();

                switch (forgeIndex)
                {
                    case 26:
                        {
                            // The remaining header is 109 bytes in the 26 layout and 113
                            // otherwise; the position then sits on the 32-bit byte length of the
                            // pixel data.
                            brDat.BaseStream.Position += 109;
                            break;
                        }
                    default:
                        {
                            brDat.BaseStream.Position += 113;
                            break;
                        }
                }

                // checkCount makes sure the stated size fits in the rest of the file, so ReadBytes
                // gets the full amount; a negative or oversized length throws
                // InvalidDataException, which the catch below turns into an error box and an empty
                // return.
                imageFileSize = checkCount(brDat, brDat.ReadInt32(), 1);
                imageByteArray = brDat.ReadBytes(imageFileSize);
            }
            catch (Exception e)
            {
                // Any read failure, including an offset past the end of the file, lands here; the
                // flag defers the return until both streams have been closed.
                MessageBox.Show("Error reading the image file!\n\n" + e.Message + "\n\n" + e.StackTrace, "Image Read Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                errFound = true;
            }

            // The datafile is closed before anything is written, on both the success and the error
            // path, which releases the FileShare.None lock for other readers.
            brDat.Close();
            fsDat.Close();

            // Returning "" leaves the node's Tag and ImageKey untouched, so the node still carries
            // its original offset and can be read again.
            if (errFound)
                return "";

            if (!hasData)
            {
                // FileMode.Create truncates an existing file, so a repeated call replaces the
                // earlier DDS rather than appending to it.
                FileStream fsImage = new FileStream(imageFilepath, FileMode.Create, FileAccess.Write, FileShare.None);
                BinaryWriter brImage = new BinaryWriter(fsImage);

                try
                {
                    for (int i = 0; i < fileHeader.Length; i++)
                        brImage.Write(Convert.ToChar(fileHeader[i]));

                    // Every integer literal here is an int, so each Write emits four little-endian
                    // bytes; the sequence follows the DDS header field order: header size, flags,
                    // height, width, linear size, depth and mip count.
                    brImage.Write(0x7C);
                    brImage.Write(0xA1007);
                    brImage.Write(imageHeight);
                    brImage.Write(imageWidth);
                    // The linear-size slot receives the full pixel-data byte count read from the
                    // entry, and the following zero fills the depth slot.
                    brImage.Write(imageFileSize);
                    brImage.Write(0);
                    brImage.Write(imageMipCount);

                    // Eleven zero dwords fill the reserved area between the mip count and the
                    // pixel-format structure.
                    for (int i = 0; i < 11; i++)
                        brImage.Write(0);

                    // The pixel-format structure starts with its own size, 32 bytes.
                    brImage.Write(32);

                    // Formats 0 and 7 get pixel-format flags 0x40; every other format value gets
                    // 4.
                    if (imageFormat == 0 || imageFormat == 7)
                        brImage.Write(0x40);
                    else
                        brImage.Write(4);

                    // The characters returned by common.returnDXT are written one byte each into
                    // the four-character-code slot, so the header only stays aligned when that
                    // array holds four single-character ASCII strings.
                    imageDXT = common.returnDXT(imageFormat);
                    for (int i = 0; i < imageDXT.Length; i++)
                        brImage.Write(Convert.ToChar(imageDXT[i]));

                    // Five zero dwords fill the bit-count and the four mask fields that end the
                    // pixel-format structure.
                    for (int i = 0; i < 5; i++)
                        brImage.Write(0);

                    brImage.Write(0x401008);

                    // The caps value above and these four zeros complete the header, giving 4
                    // magic bytes plus 124 header bytes, so the pixel data starts at byte 128.
                    for (int i = 0; i < 4; i++)
                        brImage.Write(0);

                    // The pixel bytes are copied unchanged; no conversion or mip splitting happens
                    // here.
                    brImage.Write(imageByteArray);
                }
                catch (Exception e)
                {
                    // A write failure is only reported; the method still flushes, closes and
                    // returns the path, so callers get a path even when the file may be
                    // incomplete.
                    MessageBox.Show("Error writing the image file!\n\n" + e.Message + "\n\n" + e.StackTrace, "Image Write Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }

                brImage.Flush();
                brImage.Close();
                fsImage.Close();
            }

            // The original Tag text is parked in ImageKey before Tag is replaced with "<parent
            // Name>,<image path>", so the offset information stays reachable from the node after
            // this call.
            tNode.ImageKey = tNode.Tag.ToString();
            tNode.Tag = tNode.Parent.Name + "," + imageFilepath;

            return imageFilepath;
        }

        /// <summary>
        /// Decompresses the chunk chain that starts at the offset in the node's first Tag field and
        /// appends every block to tempDir\&lt;parent text&gt;\&lt;name&gt;.ac4. On success the
        /// node's Tag becomes 0, its Name "ac4" and its first child is removed; if the first chunk
        /// signature does not match, the wait form is closed and an information box is shown
        /// instead, leaving the node as it was.
        /// </summary>
        internal static void expandDatafile(string strPath, TreeNode tNode)
        {
            // One decompressor instance is reused for every block of every chunk.
            ArchiveX.Archive_XLZO a_XLZO = new ArchiveX.Archive_XLZO();

            int forgeIndex, pgMeterVal, skipSize;
            long nextOffset;
            string xlzoCheck = "";
            string tempStr = "";
            string datsFilepath = "";
            string[] dataSpliter = new string[] { "," };
            // Here the first Tag field is the start offset of the entry inside the source file.
            string[] tagVars = tNode.Tag.ToString().Split(dataSpliter, StringSplitOptions.None);
            FileStream fsDats = null;

            nextOffset = Convert.ToInt64(tagVars[0]);

            forgeIndex = tNode.ImageIndex;
            
            // FileShare.Read lets other readers open the source file while it is being expanded.
            FileStream fsDat = new FileStream(strPath, FileMode.Open, FileAccess.Read, FileShare.Read);
            BinaryReader brDat = new BinaryReader(fsDat);

            // When arxForm.preLoad is set, no wait-form text updates are made.
            if (!arxForm.preLoad)
                arxWaiting.updateMessageLabel("Decompressing datafile ...");

            try
            {
                // The 26 layout places its length field 0x01B8 bytes past the stored offset; other
                // layouts place it directly at the offset.
                if (forgeIndex == 26)
                    nextOffset += 0x01B8;

                brDat.BaseStream.Position = nextOffset;

                // The 32-bit value here gives the size of a region to skip before the first chunk
                // signature.
                skipSize = brDat.ReadInt32();

                // In the 26 layout the value counts 8-byte units, so a stored 3 skips 24 bytes;
                // other layouts use it as a byte count.
                if (forgeIndex == 26)
                    skipSize *= 8;

                brDat.BaseStream.Position += skipSize;

                // The 8-byte signature is read as a little-endian long and turned into hex text;
                // X8 gives at least eight digits and PadLeft brings every value to sixteen, so the
                // comparison is against a fixed-width string.
                xlzoCheck = string.Format("{0:X8}", brDat.ReadInt64()).PadLeft(16, '0');

                // A mismatch on the first chunk means there is nothing to expand: the wait form is
                // closed on its own thread through Invoke, disposed and cleared, the source is
                // closed, and the method returns before any output file is created.
                if (xlzoCheck != "1004FA9957FBAA33")
                {
                    if (!arxForm.preLoad)
                    {
                        arxForm.waitForm.Invoke(new Action(arxForm.waitForm.Close));
                        arxForm.waitForm.Dispose();
                        arxForm.waitForm = null;
                    }

                    brDat.Close();
                    fsDat.Close();

                    MessageBox.Show("This is not a compressed DATAFILE, and its contents are unknown.", "Not a Compressed DATAFILE", MessageBoxButtons.OK, MessageBoxIcon.Information);

                    return;
                }

                // Each pass handles one chunk; the loop continues as long as the 8 bytes that
                // follow a chunk carry the same signature.
                while (xlzoCheck == "1004FA9957FBAA33")
                {
                    // Two bytes before the level byte are passed over; the level byte is handed to
                    // Decompress for every block of this chunk.
                    brDat.BaseStream.Position += 2;

                    byte level = brDat.ReadByte();

                    short blockCount;
                    short decompressedBufferSize_2 = brDat.ReadInt16();
                    short decompressedBufferSize_1 = brDat.ReadInt16();

                    // The block count sizes the two size tables; a negative value makes the array
                    // allocation throw, which the catch reports.
                    blockCount = brDat.ReadInt16();

                    ushort[] compressedSize = new ushort[blockCount];
                    ushort[] decompressedSize = new ushort[blockCount];

                    // The size table stores pairs in the order decompressed size then compressed
                    // size, each an unsigned 16-bit value, so no block can exceed 65,535 bytes
                    // either way.
                    for (int i = 0; i < blockCount; i++)
                    {
                        decompressedSize[i] = brDat.ReadUInt16();
                        compressedSize[i] = brDat.ReadUInt16();
                    }

                    // The output name is seeded from the node text on the first chunk only; later
                    // chunks pass the already processed name through common.returnFilename again.
                    if (tempStr == "")
                        tempStr = tNode.Text;

                    tempStr = common.returnFilename(tempStr);

                    datsFilepath = arxForm.tempDir + "\\" + tNode.Parent.Text + "\\" + tempStr + ".ac4";

                    // The per-archive folder under tempDir is created on demand before the first
                    // output file is opened.
                    if (!Directory.Exists(arxForm.tempDir + "\\" + tNode.Parent.Text))
                        Directory.CreateDirectory(arxForm.tempDir + "\\" + tNode.Parent.Text);

                    pgMeterVal = 0;

                    // FileMode.Append opens the output at its end, so each chunk's blocks land
                    // after the previous chunk's blocks in the same .ac4 file.
                    fsDats = new FileStream(datsFilepath, FileMode.Append, FileAccess.Write, FileShare.None);
                    BinaryWriter bwDats = new BinaryWriter(fsDats);

                    for (int i = 0; i < blockCount; i++)
                    {
                        byte[] compressedBlock = new byte[compressedSize[i]];
                        byte[] decompressedBlock = new byte[decompressedSize[i]];

                        // Each block is preceded by a 4-byte value that is read only to move past
                        // it.
                        int unknown_0 = brDat.ReadInt32();

                        compressedBlock = brDat.ReadBytes(compressedSize[i]);

                        // Equal compressed and decompressed sizes mark a stored block, which is
                        // written as is; any other pair is decompressed to exactly the stated
                        // decompressed size.
                        if (compressedSize[i] != decompressedSize[i])
                            decompressedBlock = a_XLZO.Decompress(level, compressedBlock, decompressedSize[i]);
                        else
                            decompressedBlock = compressedBlock;

                        bwDats.Write(decompressedBlock);

                        if (arxForm.pgMeter)
                        {
                            pgMeterVal++;

                            // Progress is pushed every arxForm.pgRefresh blocks except on the last
                            // block; with 10 blocks and i = 4 the step is (5 / 10) × 360 = 180.
                            if (pgMeterVal == arxForm.pgRefresh && (i + 1) != blockCount)
                            {
                                int currentStep = (int)(((double)(i + 1) / (double)blockCount) * 360);

                                if(arxForm.waitForm != null)
                                    arxWaiting.updateProgress(currentStep);

                                pgMeterVal = 0;
                            }
                        }
                    }

                    // The next signature is read before the output is closed; a non-matching value
                    // ends the loop, and reaching end of file here throws EndOfStreamException
                    // into the catch below.
                    xlzoCheck = string.Format("{0:X8}", brDat.ReadInt64()).PadLeft(16, '0');

                    bwDats.Flush();
                    bwDats.Close();
                    fsDats.Close();
                }

                // These three changes only happen after the whole chain has been written; the
                // first child node is removed, which throws if the node has none.
                tNode.Tag = 0;
                tNode.Name = "ac4";
                tNode.Nodes.RemoveAt(0);
            }
            catch (Exception e)
            {
                MessageBox.Show("Error expanding DATAFILE\n\n" + e.Message + "\n\n" + e.StackTrace, "DATAFILE Error", MessageBoxButtons.OK, MessageBoxIcon.Error);

                // fsDats is only non-null once a chunk's output file has been opened; the source
                // reader is closed below on every path except the early return above.
                if (fsDats != null)
                    fsDats.Close();
            }

            brDat.Close();
            fsDat.Close();
        }

        /// <summary>
        /// Returns three entries describing a model's textures: each is the path of a DDS file,
        /// "NULL", or an ID left as read. It reads a material-set ID from the node's entry, finds
        /// the tree node whose Name equals that ID, reads three texture IDs from the set's entry,
        /// resolves each to a texture node, and then reuses or creates the DDS for it. Lookup
        /// failures yield "NULL"; read exceptions reach the caller after the file is closed.
        /// </summary>
        internal static string[] findMaterial(TreeNode tNode)
        {
            int forgeIndex;
            long dataOffset;
            string datFilepath, imageFilepath, matSetID;
            string extReturn = "";
            // Every slot starts as "NULL", which is also what the caller gets back for all three
            // when the material set is not found.
            string[] texsMatFiles = new string[] { "NULL", "NULL", "NULL" };
            string[] dataSpliter = new string[] { "," };

            extReturn = common.returnExtension(tNode);

            TreeNode rootPath = common.returnRoot(tNode);
            // Holds the resolved texture nodes so the second phase, after the datafile is closed,
            // can build paths and call createDDS.
            TreeNode[] tNodes = new TreeNode[3];

            string[] tagVars = tNode.Tag.ToString().Split(dataSpliter, StringSplitOptions.None);
            forgeIndex = tNode.ImageIndex;

            datFilepath = arxForm.tempDir + "\\" + tNode.Parent.Parent.Parent.Text + "\\" + tNode.Parent.Parent.Text + "." + extReturn;

            // The material-set reference sits 19 bytes past the entry offset in the 26 layout and
            // 27 bytes past it otherwise.
            if (forgeIndex == 26)
                dataOffset = Convert.ToInt64(tagVars[2]) + 19;
            else
                dataOffset = Convert.ToInt64(tagVars[2]) + 27;

            // Like createDDS, the file is opened outside the try, so a missing datafile throws to
            // the caller.
            FileStream fsDat = new FileStream(datFilepath, FileMode.Open, FileAccess.Read, FileShare.None);
            BinaryReader brDat = new BinaryReader(fsDat);

            try
            {
                brDat.BaseStream.Position = dataOffset;

                // IDs are turned into zero-padded hex text, 8 digits for 4-byte IDs and 16 for
                // 8-byte IDs; for example a read value of 0x1A2B becomes "00001A2B" in the 26
                // layout.
                if (forgeIndex == 26)
                    matSetID = string.Format("{0:X4}", brDat.ReadInt32()).PadLeft(8, '0');
                else
                    matSetID = string.Format("{0:X4}", brDat.ReadInt64()).PadLeft(16, '0');

                // TreeNodeCollection.Find matches node Name keys and, with true, searches every
                // level below the root, so tree nodes must be keyed by the same hex text produced
                // here.
                TreeNode[] matSetFound = rootPath.Nodes.Find(matSetID, true);

                if (matSetFound.Length != 0)
                {
                    // The set's display text is stored on arxForm as a side effect, before any
                    // texture is resolved.
                    arxForm.arxTexSetName = matSetFound[0].Text;

                    tagVars = matSetFound[0].Tag.ToString().Split(dataSpliter, StringSplitOptions.None);
                
                    // The set node's Tag supplies its own entry offset; its three texture IDs
                    // begin 13 bytes in for the 26 layout and 17 bytes in otherwise.
                    if (forgeIndex == 26)
                        dataOffset = Convert.ToInt64(tagVars[2]) + 13;
                    else
                        dataOffset = Convert.ToInt64(tagVars[2]) + 17;

                    brDat.BaseStream.Position = dataOffset;

                    // The three IDs are stored back to back, each followed by two bytes that are
                    // skipped.
                    for (int i = 0; i < 3; i++)
                    {
                        if (forgeIndex == 26)
                            texsMatFiles[i] = string.Format("{0:X4}", brDat.ReadInt32()).PadLeft(8, '0');
                        else
                            texsMatFiles[i] = string.Format("{0:X4}", brDat.ReadInt64()).PadLeft(16, '0');
                    
                        brDat.BaseStream.Position += 2;
                    }

                    for (int i = 0; i < 3; i++)
                    {
                        // An ID written as "00000000" or a slot still at "NULL" is left as it is.
                        if (texsMatFiles[i] != "00000000" && texsMatFiles[i] != "NULL")
                        {
                            matSetFound = rootPath.Nodes.Find(texsMatFiles[i], true);

                            if (matSetFound.Length != 0)
                            {
                                TreeNode[] texFound = rootPath.Nodes.Find(texsMatFiles[i], true);

                                if (texFound.Length != 0)
                                {
                                    // The slot now holds the texture node's display text, which
                                    // the second phase uses as the DDS file name.
                                    texsMatFiles[i] = texFound[0].Text;
                                    tNodes[i] = texFound[0];
                                }
                                else
                                    texsMatFiles[i] = "NULL";
                            }
                            else
                                texsMatFiles[i] = "NULL";
                        }
                    }
                }
            }
            finally
            {
                // The datafile must be closed before the loop below, because createDDS opens
                // datafiles with FileShare.None and the texture may live in this same file.
                brDat.Close();
                fsDat.Close();
            }

            // Only slots that resolved to a texture name are turned into paths; the others are
            // returned unchanged.
            for (int i = 0; i < 3; i++)
            {
                if (texsMatFiles[i] != "NULL" && texsMatFiles[i] != "00000000")
                {
                    // The expected DDS path is built from the texture node's great-grandparent
                    // text and its display text, so an existing file from an earlier call is found
                    // again without rereading the datafile.
                    imageFilepath = arxForm.tempDir + "\\" + tNodes[i].Parent.Parent.Parent.Text + "\\" + texsMatFiles[i] + ".DDS";

                    // createDDS returns "" if its read fails, so a slot can also come back empty.
                    if (!File.Exists(imageFilepath))
                        texsMatFiles[i] = createDDS(tNodes[i]);
                    else
                        texsMatFiles[i] = imageFilepath;
                }
            }

            return texsMatFiles;
        }

        /// <summary>
        /// Indexes a datafile that begins with a 16-bit entry count. A zero count marks a single
        /// typed entry, which becomes one child node with a context menu picked by its type; any
        /// other count rebuilds arxForm.dataStructs with each entry's IDs, sizes, name and data
        /// pointer. Errors are shown in a message box and nothing is rethrown.
        /// </summary>
        internal static void readDatafile(string strPath, TreeNode tNode)
        {
            char nextChar;

            int forgeIndex = tNode.ImageIndex;

            if (File.Exists(strPath))
            {
                int pgMeterVal;
                short datsCount;
                
                FileStream fsDat = new FileStream(strPath, FileMode.Open, FileAccess.Read, FileShare.None);
                BinaryReader brDat = new BinaryReader(fsDat);

                if (!arxForm.preLoad)
                    arxWaiting.updateMessageLabel("Reading datafile information ...");

                try
                {
                    // The leading 16-bit count decides between the single-entry form and the
                    // indexed form; a negative value makes the ID array allocation throw into the
                    // catch.
                    datsCount = brDat.ReadInt16();

                    if (datsCount == 0)
                    {
                        ContextMenuStrip contextMenu = new ContextMenuStrip();
                        string datsType = "";
                        string datsName = "";
                        string[] dataSpliter = new string[] { "\\", "." };
                        string[] tempSpliter;

                        // The new child is added directly under the node passed in.
                        TreeNode newDats = tNode;

                        // Four characters are read as the entry type; the type becomes the child's
                        // Name key and also its Tag.
                        for (int i = 0; i < 4; i++)
                        {
                            datsType += brDat.ReadChar().ToString();
                        }

                        // The child's text is the second-to-last piece of the path split on
                        // backslashes and dots; for "C:\tmp\x\name.ac4" the pieces end in "name",
                        // "ac4", giving "name".
                        tempSpliter = strPath.Split(dataSpliter, StringSplitOptions.None);

                        datsName = datsType;
                        newDats.Nodes.Add(datsType, tempSpliter[tempSpliter.Length - 2]);
                        newDats.LastNode.Tag = datsName;

                        // The type string picks the context menu: "DDS" gets the image menu, "MDL"
                        // and "MDL_2" the model menu, "SKEL" the skeleton menu, and anything else
                        // the generic export menu.
                        switch (newDats.LastNode.Name)
                        {
                            case "DDS":
                                contextMenu = arxForm.arxImages;
                                break;
                            case "MDL":
                            case "MDL_2":
                                contextMenu = arxForm.arxModels;
                                break;
                            case "SKEL":
                                contextMenu = arxForm.arxSkeletons;
                                break;
                            default:
                                contextMenu = arxForm.arxExport;
                                break;
                        }

                        newDats.LastNode.ContextMenuStrip = contextMenu;
                    }
                    else
                    {
                        pgMeterVal = 0;

                        byte countCheck;
                        int unnamedCount = 0, unknownsSize;
                        string[] datsIDs = new string[datsCount];

                        // The previous arxForm.dataStructs array is replaced, so entries from an
                        // earlier datafile are dropped as soon as this branch starts.
                        arxForm.dataStructs = new arxForm.acDataStruct[datsCount];

                        for (int i = 0; i < datsCount; i++)
                        {
                            // First pass: one ID record per entry. In the 26 layout a record is a
                            // 4-byte ID plus 6 skipped bytes; otherwise it is an 8-byte ID, 4
                            // skipped bytes and a 16-bit count of 2-byte items that are skipped
                            // too.
                            if (forgeIndex == 26)
                            {
                                datsIDs[i] = string.Format("{0:X4}", brDat.ReadInt32()).PadLeft(8, '0');

                                brDat.BaseStream.Position += 6;
                            }
                            else
                            {
                                datsIDs[i] = string.Format("{0:X4}", brDat.ReadInt64()).PadLeft(16, '0');

                                brDat.BaseStream.Position += 4;

                                unknownsSize = brDat.ReadInt16();
                                
                                brDat.BaseStream.Position += unknownsSize * 2;
                            }

                            // The progress counter is not reset between the two passes, so the
                            // refresh cadence carries over from this loop into the next one.
                            if (arxForm.pgMeter)
                            {
                                pgMeterVal++;

                                if (pgMeterVal == arxForm.pgRefresh && (i + 1) != datsCount)
                                {
                                    int currentStep = (int)(((double)(i + 1) / (double)datsCount) * 360);

                                    if (arxForm.waitForm != null)
                                        arxWaiting.updateProgress(currentStep);

                                    pgMeterVal = 0;
                                }
                            }
                        }

                        // The 26 layout has an extra length-prefixed region between the ID records
                        // and the entry data, skipped here.
                        if (forgeIndex == 26)
                        {
                            unknownsSize = brDat.ReadInt32();

                            brDat.BaseStream.Position += unknownsSize;
                        }

                        // Second pass: entries are read in the same order as the IDs, so entry i
                        // pairs with datsIDs[i].
                        for (int i = 0; i < datsCount; i++)
                        {
                            arxForm.dataStructs[i] = new ARchive_neXt.arxForm.acDataStruct();

                            arxForm.dataStructs[i].forgeID = forgeIndex;
                            arxForm.dataStructs[i].dsFileID = datsIDs[i];
                            // Each entry starts with a 32-bit data ID, a 32-bit data size and a
                            // 32-bit name length, in that order.
                            arxForm.dataStructs[i].dsDataID = brDat.ReadInt32();
                            arxForm.dataStructs[i].dsDataSize = brDat.ReadInt32();
                            arxForm.dataStructs[i].dsFileNameSize = brDat.ReadInt32();
                            arxForm.dataStructs[i].dsFileName = "";

                            // The name is read one char at a time for the stated length; no
                            // terminator is expected.
                            for (int j = 0; j < arxForm.dataStructs[i].dsFileNameSize; j++)
                            {
                                nextChar = brDat.ReadChar();
                                arxForm.dataStructs[i].dsFileName += nextChar.ToString();
                            }

                            // Empty names get sequential placeholders, Unnamed_0000, Unnamed_0001
                            // and so on, counted only among unnamed entries of this file.
                            if (arxForm.dataStructs[i].dsFileName == "")
                            {
                                arxForm.dataStructs[i].dsFileName = "Unnamed_" + unnamedCount.ToString().PadLeft(4, '0');
                                unnamedCount++;
                            }

                            arxForm.dataStructs[i].dsFileName = common.returnFilename(arxForm.dataStructs[i].dsFileName);

                            // The stored pointer is one byte before the flag byte read next, that
                            // is the last byte of the name, or of the name-length field when the
                            // name is empty.
                            arxForm.dataStructs[i].dsDataPointer = brDat.BaseStream.Position - 1;

                            countCheck = brDat.ReadByte();

                            // A flag of 1 marks an extra table: 3 bytes are skipped, then a 32-bit
                            // count of 12-byte records is skipped; any other flag value means no
                            // table.
                            if (countCheck == 1)
                            {
                                brDat.BaseStream.Position += 3;

                                unknownsSize = brDat.ReadInt32();
                                brDat.BaseStream.Position += 12 * unknownsSize;
                            }

                            // The entry data is skipped by its stated size, which leaves the
                            // position on the next entry's header.
                            brDat.BaseStream.Position += arxForm.dataStructs[i].dsDataSize;

                            if (arxForm.pgMeter)
                            {
                                pgMeterVal++;

                                if (pgMeterVal == arxForm.pgRefresh && (i + 1) != datsCount)
                                {
                                    int currentStep = (int)(((double)(i + 1) / (double)datsCount) * 360);

                                    if (arxForm.waitForm != null)
                                        arxWaiting.updateProgress(currentStep);

                                    pgMeterVal = 0;
                                }
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    MessageBox.Show("Error reading the DATFILE!\n\n" + e.Message + "\n\n" + e.StackTrace, "DATAFILE Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            
                brDat.Close();
                fsDat.Close();
            }
            else
                MessageBox.Show("DATAFILE missing!", "Missing File", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        /// <summary>
        /// Reads a forge file's index into arxForm.fileStructs. The file must begin with the
        /// null-terminated tag "scimitar" in any letter case, followed by a layout value and the
        /// offset of a header that holds the total entry count and the first index block. Index
        /// blocks form a linked list, each with an array of fixed-size data records and a separate
        /// array of name records; entries whose data size is zero are removed from the array and
        /// their name records skipped. Errors are shown in a message box.
        /// </summary>
        internal static void readForge(string strPath, TreeNode tNode)
        {
            char nextChar;
            int forgeEnum, datsCount, entryCount, pgMeterVal;
            long initialBlockOffset, dataOffset, nextBlockOffset, datsNamesOffset, nextStructOffset;

            string forgeString = "";
            FileStream fs = new FileStream(strPath, FileMode.Open, FileAccess.Read, FileShare.None);
            BinaryReader br = new BinaryReader(fs);

            if (!arxForm.preLoad)
                arxWaiting.updateMessageLabel("Reading forge file ...");

            try
            {
                // The tag is read char by char until a zero char; a file without one reads until
                // end of stream and throws into the catch.
                while ((nextChar = br.ReadChar()) != 0x00)
                    forgeString += nextChar.ToString();

                if (forgeString.ToLower() == "scimitar")
                {
                    // This value plays the role ImageIndex plays elsewhere: 26 selects the 4-byte
                    // ID layout, and it is copied into every entry's forgeID.
                    forgeEnum = br.ReadInt32();

                    initialBlockOffset = br.ReadInt64();
                    br.BaseStream.Position = initialBlockOffset;
                    // The total entry count only has to fit within the remaining bytes at one byte
                    // per entry; it sizes the array before any zero-size entries are removed.
                    datsCount = checkCount(br, br.ReadInt32(), 1);

                    // The offset of the first index block sits 28 bytes after the count in the 26
                    // layout and 32 bytes after it otherwise.
                    if (forgeEnum == 26)
                        br.BaseStream.Position += 28;
                    else
                        br.BaseStream.Position += 32;

                    nextBlockOffset = br.ReadInt64();

                    arxForm.fileStructs = new arxForm.acFileStruct[datsCount];

                    // An offset of -1 ends the chain; any other value is treated as the absolute
                    // position of the next block header.
                    while (nextBlockOffset != -1)
                    {
                        br.BaseStream.Position = nextBlockOffset;
                        // Block header layout: entry count, 4 skipped bytes, offset of the data
                        // records, offset of the next block, the block's first global index, a
                        // second 32-bit value, and the offset of the name records.
                        entryCount = br.ReadInt32();
                        br.BaseStream.Position += 4;
                        dataOffset = br.ReadInt64();
                        nextBlockOffset = br.ReadInt64();
                        // The first index is lowered by the entries of size zero already dropped from the array
                        forgeString = (br.ReadInt32() - (datsCount - arxForm.fileStructs.Length)).ToString() + "," + br.ReadInt32().ToString();
                        datsNamesOffset = br.ReadInt64();
                        // The position moves to the data records only after the whole header,
                        // including the name-records offset, has been read.
                        br.BaseStream.Position = dataOffset;

                        string[] forgeNumbers2 = forgeString.Split(new string[] { "," }, StringSplitOptions.None);
                        pgMeterVal = 0;
                        System.Collections.Generic.List<int> droppedAt = new System.Collections.Generic.List<int>();

                        // The upper bound is recomputed on every pass, so lowering entryCount
                        // together with i-- keeps every record read. With first index 0 and 3
                        // records where record 0 has size zero: record 0 is dropped, entryCount
                        // becomes 2, record 1 fills slot 0, record 2 fills slot 1, and the loop
                        // stops.
                        for (int i = Convert.ToInt32(forgeNumbers2[0]); i < Convert.ToInt32(forgeNumbers2[0]) + entryCount; i++)
                        {
                            arxForm.fileStructs[i] = new ARchive_neXt.arxForm.acFileStruct();

                            arxForm.fileStructs[i].forgeID = forgeEnum;

                            // Each data record is an 8-byte pointer, a 4- or 8-byte data ID, and a
                            // 32-bit size.
                            arxForm.fileStructs[i].fileDataPointer = br.ReadInt64();

                            if (forgeEnum == 26)
                                arxForm.fileStructs[i].fileDataID = br.ReadInt32();
                            else
                                arxForm.fileStructs[i].fileDataID = br.ReadInt64();

                            arxForm.fileStructs[i].fileDataSize = br.ReadInt32();

                            // Removing an element copies the whole array into a list and back, and
                            // the global offset applied to the next block's first index grows by
                            // one.
                            if (arxForm.fileStructs[i].fileDataSize == 0)
                            {
                                System.Collections.Generic.List<arxForm.acFileStruct> tempList = new System.Collections.Generic.List<arxForm.acFileStruct>(arxForm.fileStructs);
                                tempList.RemoveAt(i);
                                arxForm.fileStructs = tempList.ToArray();

                                entryCount--;
                                // The next entry takes this slot; the dropped entry's name record is passed over below
                                droppedAt.Add(i);
                                i--;
                            }

                            if (arxForm.pgMeter)
                            {
                                pgMeterVal++;

                                // The progress fraction is measured against the block's absolute
                                // end index, not its own length; with first index 48, entryCount
                                // 50 and i = 72 it gives 73 / 98 × 360 ≈ 268.
                                if (pgMeterVal == arxForm.pgRefresh && (i + 1) != (Convert.ToInt32(forgeNumbers2[0]) + entryCount))
                                {
                                    int currentStep = (int)(((double)(i + 1) / ((double)Convert.ToInt32(forgeNumbers2[0]) + (double)entryCount)) * 360);

                                    if (arxForm.waitForm != null)
                                        arxWaiting.updateProgress(currentStep);

                                    pgMeterVal = 0;
                                }
                            }
                        }

                        // Name records are read for the same index range as the data records,
                        // after the data-record loop has settled the final entryCount.
                        br.BaseStream.Position = datsNamesOffset;
                        pgMeterVal = 0;

                        for (int i = Convert.ToInt32(forgeNumbers2[0]); i < Convert.ToInt32(forgeNumbers2[0]) + entryCount; i++)
                        {
                            // Each recorded drop at this slot skips one whole name record; two
                            // consecutive zero-size records both recorded as slot 5 cause two
                            // skips before slot 5 is filled.
                            while (droppedAt.Remove(i))
                                br.BaseStream.Position += forgeEnum == 26 ? 188 : 192;

                            // A name record is 4 skipped bytes, an 8-byte file ID, 28 skipped
                            // bytes, a 32-bit timestamp, then the name area; with 0x90 or 0x94
                            // more bytes that makes 188 bytes in the 26 layout and 192 otherwise,
                            // the same strides used for dropped records.
                            br.BaseStream.Position += 4;
                            arxForm.fileStructs[i].fileID = br.ReadInt64();
                            br.BaseStream.Position += 28;
                            arxForm.fileStructs[i].timeStamp = br.ReadInt32();

                            if (forgeEnum == 26)
                                nextStructOffset = br.BaseStream.Position + 0x90;
                            else
                                nextStructOffset = br.BaseStream.Position + 0x94;

                            arxForm.fileStructs[i].fileName = "";

                            // The name is null-terminated inside its fixed area; its length does
                            // not affect where the next record starts.
                            while ((nextChar = br.ReadChar()) != 0x00)
                                arxForm.fileStructs[i].fileName += nextChar.ToString();

                            // A nameless entry is named after the forge file: for
                            // "D:\games\data.forge" split on backslash, dot and comma the
                            // second-to-last piece is "data", giving "data_" followed by the data
                            // ID in hex.
                            if (arxForm.fileStructs[i].fileName == "")
                            {
                                string[] dataSpliter = new string[] { "\\", ".", "," };
                                string[] tempSpliter = strPath.Split(dataSpliter, StringSplitOptions.None);
                                arxForm.fileStructs[i].fileName = tempSpliter[tempSpliter.Length - 2] + "_" + string.Format("{0:X4}", arxForm.fileStructs[i].fileDataID);
                            }

                            arxForm.fileStructs[i].fileName = common.returnFilename(arxForm.fileStructs[i].fileName);

                            // The position jumps to the fixed record boundary computed before the
                            // name was read, so record spacing holds whatever the name length.
                            br.BaseStream.Position = nextStructOffset;

                            if (arxForm.pgMeter)
                            {
                                pgMeterVal++;

                                if (pgMeterVal == arxForm.pgRefresh && (i + 1) != (Convert.ToInt32(forgeNumbers2[0]) + entryCount))
                                {
                                    int currentStep = (int)(((double)(i + 1) / ((double)Convert.ToInt32(forgeNumbers2[0]) + (double)entryCount)) * 360);
                                    
                                    if(arxForm.waitForm != null)
                                        arxWaiting.updateProgress(currentStep);

                                    pgMeterVal = 0;
                                }
                            }
                        }
                    }
                }
                else
                    MessageBox.Show("Not a valid forge file!", "Not a Valid File", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            catch (Exception e)
            {
                // Any exception during the walk, including checkCount failures and reads past the
                // end, ends the whole read here; entries filled before the failure stay in
                // arxForm.fileStructs.
                MessageBox.Show("Error reading the forge file!\n\n" + e.Message + "\n\n" + e.StackTrace, "Forge File Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }

            br.Close();
            fs.Close();
        }

        /// <summary>
        /// Parses one material entry into the shared arxForm.matStruct: a header of hex-text
        /// references followed by a counted list of typed parameter records held in parallel
        /// arrays. Each record carries an instruction value that decides how many bytes follow it,
        /// so an instruction or block kind the code does not handle stops parsing with an
        /// information box, leaving the earlier records filled. Exceptions reach the caller after
        /// the file is closed.
        /// </summary>
        internal static void readMaterial(TreeNode tNode)
        {
            int forgeIndex;
            long dataOffset;
            string datFilepath, extReturn;
            string[] dataSpliter = new string[] { "," };
            string[] tagVars;
            TreeNode rootNode = tNode;

            extReturn = common.returnExtension(tNode);
            rootNode = common.returnRoot(tNode);

            // The datafile path is built the same way as in createDDS, so the node must sit at
            // least three levels deep.
            datFilepath = arxForm.tempDir + "\\" + tNode.Parent.Parent.Parent.Text + "\\" + tNode.Parent.Parent.Text + "." + extReturn;

            tagVars = tNode.Tag.ToString().Split(dataSpliter, StringSplitOptions.None);
            forgeIndex = tNode.ImageIndex;
            dataOffset = Convert.ToInt64(tagVars[2]);

            FileStream fsDat = new FileStream(datFilepath, FileMode.Open, FileAccess.Read, FileShare.None);
            BinaryReader brDat = new BinaryReader(fsDat);

            try
            {
                // The material header starts 3 bytes past the entry offset in both layouts.
                brDat.BaseStream.Position = dataOffset + 3;

                if (forgeIndex == 26)
                {
                    // In the 26 layout the header is a file ID, a resource type, a shader
                    // reference and three further references, with two-byte gaps after the type
                    // and the shader reference.
                    arxForm.matStruct.fileID = string.Format("{0:X4}", brDat.ReadInt32()).PadLeft(8, '0');
                    arxForm.matStruct.resType = string.Format("{0:X4}", brDat.ReadInt32()).PadLeft(8, '0');

                    brDat.BaseStream.Position += 2;

                    arxForm.matStruct.shaderRef = string.Format("{0:X4}", brDat.ReadInt32()).PadLeft(8, '0');

                    brDat.BaseStream.Position += 2;

                    arxForm.matStruct.matSetRefA = string.Format("{0:X4}", brDat.ReadInt32()).PadLeft(8, '0');
                    arxForm.matStruct.matSetRefB = string.Format("{0:X4}", brDat.ReadInt32()).PadLeft(8, '0');
                    arxForm.matStruct.unkRefA = string.Format("{0:X4}", brDat.ReadInt32()).PadLeft(8, '0');

                    // 41 bytes separate the last reference from the next one in this layout; the
                    // wide layout uses 63 at the matching point.
                    brDat.BaseStream.Position += 41;

                    arxForm.matStruct.unkRefB = string.Format("{0:X4}", brDat.ReadInt32()).PadLeft(8, '0');

                    brDat.BaseStream.Position += 12;

                    arxForm.matStruct.unkRefH = string.Format("{0:X4}", brDat.ReadInt32()).PadLeft(8, '0');

                    brDat.BaseStream.Position += 4;

                    // Each parameter record takes at least 12 bytes (two 4-byte references, 2
                    // skipped bytes and the 2-byte instruction), which is the lower bound passed
                    // to checkCount.
                    arxForm.matStruct.unkCount = checkCount(brDat, brDat.ReadInt32(), 12);

                    // All fourteen arrays share one index: record i's values sit at index i, and
                    // slots its instruction does not use stay at their default values.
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

                    for (int i = 0; i < arxForm.matStruct.unkCount; i++)
                    {
                        arxForm.matStruct.unkRefC[i] = string.Format("{0:X4}", brDat.ReadInt32()).PadLeft(8, '0');
                        arxForm.matStruct.unkRefD[i] = string.Format("{0:X4}", brDat.ReadInt32()).PadLeft(8, '0');

                        brDat.BaseStream.Position += 2;

                        arxForm.matStruct.instruction[i] = brDat.ReadInt16();

                        // In the 26 layout instruction 10 carries one float, 13 and 14 carry four
                        // floats, and 19 depends on the record's second reference; any other
                        // instruction stops the parse.
                        switch (arxForm.matStruct.instruction[i])
                        {
                            case (10): // Single floats
                                {
                                    arxForm.matStruct.unkFloat[i] = brDat.ReadSingle();
                                    break;
                                }
                            case (13):
                            case (14):
                                {
                                    arxForm.matStruct.unkVector4_1[i].X = brDat.ReadSingle();
                                    arxForm.matStruct.unkVector4_1[i].Y = brDat.ReadSingle();
                                    arxForm.matStruct.unkVector4_1[i].Z = brDat.ReadSingle();
                                    arxForm.matStruct.unkVector4_1[i].W = brDat.ReadSingle();
                                    break;
                                }
                            case (19):
                                {
                                    // For instruction 19 only the two block kinds below are read;
                                    // a record whose second reference matches neither reads
                                    // nothing more, so the next record starts directly after its
                                    // instruction.
                                    switch (arxForm.matStruct.unkRefD[i])
                                    {
                                        case ("7D08460D"):
                                            {
                                                // This block kind has one byte to skip before its
                                                // references; the other kind starts with them
                                                // immediately.
                                                brDat.BaseStream.Position += 1;

                                                arxForm.matStruct.unkRefE[i] = string.Format("{0:X4}", brDat.ReadInt32()).PadLeft(8, '0');
                                                arxForm.matStruct.unkRefF[i] = string.Format("{0:X4}", brDat.ReadInt32()).PadLeft(8, '0');

                                                arxForm.matStruct.unkIntA[i] = brDat.ReadInt32();
                                                arxForm.matStruct.unkIntB[i] = brDat.ReadInt32();

                                                arxForm.matStruct.unkIntC[i] = brDat.ReadInt16();

                                                arxForm.matStruct.unkRefG[i] = string.Format("{0:X4}", brDat.ReadInt32()).PadLeft(8, '0');

                                                arxForm.matStruct.unkIntD[i] = brDat.ReadInt16();

                                                arxForm.matStruct.unkRefI[i] = string.Format("{0:X4}", brDat.ReadInt32()).PadLeft(8, '0');
                                                break;
                                            }
                                        case ("C52E2125"):
                                            {
                                                arxForm.matStruct.unkRefE[i] = string.Format("{0:X4}", brDat.ReadInt32()).PadLeft(8, '0');
                                                arxForm.matStruct.unkRefF[i] = string.Format("{0:X4}", brDat.ReadInt32()).PadLeft(8, '0');

                                                arxForm.matStruct.unkVector4_1[i].X = brDat.ReadSingle();
                                                arxForm.matStruct.unkVector4_1[i].Y = brDat.ReadSingle();
                                                arxForm.matStruct.unkVector4_1[i].Z = brDat.ReadSingle();
                                                arxForm.matStruct.unkVector4_1[i].W = brDat.ReadSingle();

                                                arxForm.matStruct.unkVector4_2[i].X = brDat.ReadSingle();
                                                arxForm.matStruct.unkVector4_2[i].Y = brDat.ReadSingle();
                                                arxForm.matStruct.unkVector4_2[i].Z = brDat.ReadSingle();
                                                arxForm.matStruct.unkVector4_2[i].W = brDat.ReadSingle();

                                                arxForm.matStruct.unkIntA[i] = brDat.ReadInt16();
                                                break;
                                            }
                                    }
                                    break;
                                }
                            default:
                                {
                                    // An unhandled instruction ends the parse after a message;
                                    // matStruct keeps everything read so far, including arrays
                                    // sized for records that were never filled.
                                    MessageBox.Show("New Instruction Found - " + arxForm.matStruct.instruction[i].ToString(), "New Instruction", MessageBoxButtons.OK, MessageBoxIcon.Information);
                                    brDat.Close();
                                    fsDat.Close();
                                    return;
                                }
                        }
                    }
                }
                else
                {
                    // The wide layout uses 8-byte file, shader and first set references, and has 4
                    // extra bytes before the second set reference.
                    arxForm.matStruct.fileID = string.Format("{0:X4}", brDat.ReadInt64()).PadLeft(16, '0');
                    arxForm.matStruct.resType = string.Format("{0:X4}", brDat.ReadInt32()).PadLeft(8, '0');

                    brDat.BaseStream.Position += 2;

                    arxForm.matStruct.shaderRef = string.Format("{0:X4}", brDat.ReadInt64()).PadLeft(16, '0');

                    brDat.BaseStream.Position += 2;

                    arxForm.matStruct.matSetRefA = string.Format("{0:X4}", brDat.ReadInt64()).PadLeft(16, '0');

                    brDat.BaseStream.Position += 4;

                    arxForm.matStruct.matSetRefB = string.Format("{0:X4}", brDat.ReadInt32()).PadLeft(8, '0');
                    arxForm.matStruct.unkRefA = string.Format("{0:X4}", brDat.ReadInt32()).PadLeft(8, '0');

                    brDat.BaseStream.Position += 63;

                    arxForm.matStruct.unkRefB = string.Format("{0:X4}", brDat.ReadInt32()).PadLeft(8, '0');

                    brDat.BaseStream.Position += 12;

                    arxForm.matStruct.unkRefH = string.Format("{0:X4}", brDat.ReadInt32()).PadLeft(8, '0');

                    brDat.BaseStream.Position += 4;

                    arxForm.matStruct.unkCount = checkCount(brDat, brDat.ReadInt32(), 12);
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

                    for (int i = 0; i < arxForm.matStruct.unkCount; i++)
                    {
                        arxForm.matStruct.unkRefC[i] = string.Format("{0:X4}", brDat.ReadInt32()).PadLeft(8, '0');
                        arxForm.matStruct.unkRefD[i] = string.Format("{0:X4}", brDat.ReadInt32()).PadLeft(8, '0');

                        brDat.BaseStream.Position += 2;

                        arxForm.matStruct.instruction[i] = brDat.ReadInt16();

                        switch (arxForm.matStruct.instruction[i])
                        {
                            // In the wide layout every handled instruction starts its payload with
                            // a 32-bit integer, stored in unkIntA before the float or vector
                            // values.
                            case (10): // Single floats
                                {
                                    arxForm.matStruct.unkIntA[i] = brDat.ReadInt32();
                                    arxForm.matStruct.unkFloat[i] = brDat.ReadSingle();
                                    break;
                                }
                            // Only 13 carries a vector here; 14, accepted in the 26 layout, falls
                            // through to the unknown-instruction message in this one.
                            case (13): // Int, Vector 4
                                {
                                    arxForm.matStruct.unkIntA[i] = brDat.ReadInt32();
                                    arxForm.matStruct.unkVector4_1[i].X = brDat.ReadSingle();
                                    arxForm.matStruct.unkVector4_1[i].Y = brDat.ReadSingle();
                                    arxForm.matStruct.unkVector4_1[i].Z = brDat.ReadSingle();
                                    arxForm.matStruct.unkVector4_1[i].W = brDat.ReadSingle();
                                    break;
                                }
                            case (19):
                                {
                                    switch (arxForm.matStruct.unkRefD[i])
                                    {
                                        // The wide form of this block skips 9 bytes first, has 4
                                        // extra skipped bytes after its references, uses 8-byte
                                        // values for unkRefG and unkRefI, and ends with 4 padding
                                        // bytes.
                                        case ("7D08460D"):
                                            {
                                                brDat.BaseStream.Position += 9;

                                                arxForm.matStruct.unkRefE[i] = string.Format("{0:X4}", brDat.ReadInt32()).PadLeft(8, '0');
                                                arxForm.matStruct.unkRefF[i] = string.Format("{0:X4}", brDat.ReadInt32()).PadLeft(8, '0');

                                                brDat.BaseStream.Position += 4;

                                                arxForm.matStruct.unkIntA[i] = brDat.ReadInt32();
                                                arxForm.matStruct.unkIntB[i] = brDat.ReadInt32();

                                                arxForm.matStruct.unkIntC[i] = brDat.ReadInt16();

                                                arxForm.matStruct.unkRefG[i] = string.Format("{0:X4}", brDat.ReadInt64()).PadLeft(16, '0');

                                                arxForm.matStruct.unkIntD[i] = brDat.ReadInt16();

                                                arxForm.matStruct.unkRefI[i] = string.Format("{0:X4}", brDat.ReadInt64()).PadLeft(16, '0');

                                                brDat.BaseStream.Position += 4;

                                                break;
                                            }
                                        // Unlike the 26 layout, an unknown block kind under
                                        // instruction 19 stops the parse here.
                                        default:
                                            {
                                                MessageBox.Show("New Block Type - " + arxForm.matStruct.unkRefD[i], "New Block Type", MessageBoxButtons.OK, MessageBoxIcon.Information);
                                                brDat.Close();
                                                fsDat.Close();
                                                return;
                                            }
                                    }
                                    break;
                                }
                            default:
                                {
                                    MessageBox.Show("New Instruction Found - " + arxForm.matStruct.instruction[i].ToString(), "New Instruction", MessageBoxButtons.OK, MessageBoxIcon.Information);
                                    brDat.Close();
                                    fsDat.Close();
                                    return;
                                }
                        }
                    }
                }
            }
            finally
            {
                brDat.Close();
                fsDat.Close();
            }
        }

        /// <summary>
        /// Rebuilds arxForm.acModel from one model entry, choosing the parser by the extension in
        /// the node's second Tag field. For "mdl" it skips a counted preamble and bone records,
        /// then reads mesh and shadow tables, vertices by stride, faces, a model scale and material
        /// IDs; for "mdl_s" it fills a soft-body structure of counted arrays. Unhandled data ends
        /// the read early with a message box, leaving acModel partly filled, and exceptions reach
        /// the caller after the file is closed.
        /// </summary>
        internal static void readModel(TreeNode tNode)
        {
            int index, forgeIndex, countVal;
            long dataOffset;
            short vertScale;
            string datFilepath, extReturn, fileExt;
            string[] dataSpliter = new string[] { "," };
            string[] tagVars;
            TreeNode rootNode = tNode;

            extReturn = common.returnExtension(tNode);
            rootNode = common.returnRoot(tNode);

            // A new model structure is created on every call, so nothing from a previous model
            // survives, including one whose read stopped early.
            arxForm.acModel = new ARchive_neXt.arxForm.acModelStruct();

            arxForm.acModel.modelScale = 1;
            arxForm.acModel.typeSwitch = 3;

            tagVars = tNode.Tag.ToString().Split(dataSpliter, StringSplitOptions.None);
            forgeIndex = tNode.ImageIndex;
            fileExt = tagVars[1];
            // The model header starts 3 bytes past the entry offset in both layouts.
            dataOffset = Convert.ToInt64(tagVars[2]) + 3;

            datFilepath = arxForm.tempDir + "\\" + tNode.Parent.Parent.Parent.Text + "\\" + tNode.Parent.Parent.Text + "." + extReturn;
            FileStream fsDat = new FileStream(datFilepath, FileMode.Open, FileAccess.Read, FileShare.None);
            BinaryReader brDat = new BinaryReader(fsDat);

            try
            {
                brDat.BaseStream.Position = dataOffset;

                if (forgeIndex == 26)
                    arxForm.acModel.fileID = string.Format("{0:X4}", brDat.ReadInt32()).PadLeft(8, '0');
                else
                    arxForm.acModel.fileID = string.Format("{0:X4}", brDat.ReadInt64()).PadLeft(16, '0');

                arxForm.acModel.fileType = string.Format("{0:X4}", brDat.ReadInt32()).PadLeft(8, '0');
                arxForm.acModel.modelType = brDat.ReadInt32();

                // Only "mdl" and "mdl_s" are parsed past the header; any other extension leaves
                // acModel with just the ID, type and defaults.
                switch (tagVars[1].ToLower())
                {
                    case "mdl":
                        {
                            brDat.BaseStream.Position += 1;

                            // A positive count means the two-pass preamble below is present; zero
                            // or less skips straight to the bone count.
                            arxForm.acModel.aCount = brDat.ReadInt32();

                            if (arxForm.acModel.aCount > 0)
                            {
                                brDat.BaseStream.Position += 1;

                                // Each of the two passes is a fixed sequence of count-prefixed
                                // arrays; each count is followed by count × record size bytes, and
                                // arrays whose record size is only handled for the 26 layout, or
                                // not at all, stop the read with a warning when non-empty.
                                for (int xx = 0; xx < 2; xx++)
                                {
                                    brDat.BaseStream.Position += 12;

                                    countVal = brDat.ReadInt32();

                                    if (countVal > 0)
                                    {
                                        if (forgeIndex == 26)
                                            brDat.BaseStream.Position += countVal * 4;
                                        else
                                        {
                                            MessageBox.Show("Undetermined block of model information.", "Model Read Issue", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                                            // Returning inside the try still runs the finally, so
                                            // the file is closed on every early exit.
                                            return;
                                        }
                                    }

                                    countVal = brDat.ReadInt32();
                                    brDat.BaseStream.Position += countVal * 4;

                                    countVal = brDat.ReadInt32();

                                    if (countVal > 0)
                                    {
                                        MessageBox.Show("Undetermined block of model information.", "Model Read Issue", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                                        return;
                                    }

                                    countVal = brDat.ReadInt32();
                                    brDat.BaseStream.Position += countVal * 4;

                                    countVal = brDat.ReadInt32();
                                    // This array has one-byte records, so the count is the byte
                                    // length.
                                    brDat.BaseStream.Position += countVal;

                                    countVal = brDat.ReadInt32();
                                    brDat.BaseStream.Position += countVal * 12;

                                    countVal = brDat.ReadInt32();
                                    brDat.BaseStream.Position += countVal * 12;

                                    countVal = brDat.ReadInt32();
                                    brDat.BaseStream.Position += countVal * 12;

                                    countVal = brDat.ReadInt32();
                                    brDat.BaseStream.Position += countVal * 12;

                                    countVal = brDat.ReadInt32();

                                    if (countVal > 0)
                                    {
                                        MessageBox.Show("Undetermined block of model information.", "Model Read Issue", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                                        return;
                                    }

                                    countVal = brDat.ReadInt32();
                                    brDat.BaseStream.Position += countVal * 4;

                                    countVal = brDat.ReadInt32();
                                    if (countVal > 0)
                                    {
                                        if (forgeIndex == 26)
                                            brDat.BaseStream.Position += countVal * 4;
                                        else
                                        {
                                            MessageBox.Show("Undetermined block of model information.", "Model Read Issue", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                                            return;
                                        }
                                    }

                                    countVal = brDat.ReadInt32();
                                    if (countVal > 0)
                                    {
                                        if (forgeIndex == 26)
                                            brDat.BaseStream.Position += countVal * 16;
                                        else
                                        {
                                            MessageBox.Show("Undetermined block of model information.", "Model Read Issue", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                                            return;
                                        }
                                    }

                                    countVal = brDat.ReadInt32();
                                    if (countVal > 0)
                                    {
                                        if (forgeIndex == 26)
                                            brDat.BaseStream.Position += countVal;
                                        else
                                        {
                                            MessageBox.Show("Undetermined block of model information.", "Model Read Issue", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                                            return;
                                        }
                                    }

                                    countVal = brDat.ReadInt32();
                                    if (countVal > 0)
                                    {
                                        MessageBox.Show("Undetermined block of model information.", "Model Read Issue", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                                        return;
                                    }

                                    countVal = brDat.ReadInt32();
                                    if (countVal > 0)
                                    {
                                        if (forgeIndex == 26)
                                            brDat.BaseStream.Position += countVal * 13;
                                        else
                                        {
                                            MessageBox.Show("Undetermined block of model information.", "Model Read Issue", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                                            return;
                                        }
                                    }

                                    countVal = brDat.ReadInt32();
                                    if (countVal > 0)
                                    {
                                        if (forgeIndex == 26)
                                            brDat.BaseStream.Position += countVal * 8;
                                        else
                                        {
                                            MessageBox.Show("Undetermined block of model information.", "Model Read Issue", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                                            return;
                                        }
                                    }

                                    countVal = brDat.ReadInt32();
                                    if (countVal > 0)
                                    {
                                        if (forgeIndex == 26)
                                            brDat.BaseStream.Position += countVal * 4;
                                        else
                                        {
                                            MessageBox.Show("Undetermined block of model information.", "Model Read Issue", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                                            return;
                                        }
                                    }

                                    // Each pass ends with 8 trailing bytes in the 26 layout and 6
                                    // in the other.
                                    if (forgeIndex == 26)
                                        brDat.BaseStream.Position += 8;
                                    else
                                        brDat.BaseStream.Position += 6;
                                }
                            }

                            // Bones are skipped, not parsed: 40 bytes each in the 26 layout and 48
                            // otherwise, so 10 bones move the position 400 or 480 bytes.
                            arxForm.acModel.boneCount = brDat.ReadInt32();

                            if (arxForm.acModel.boneCount > 0)
                            {
                                for (int xx = 0; xx < arxForm.acModel.boneCount; xx++)
                                {
                                    if (forgeIndex == 26)
                                        brDat.BaseStream.Position += 40;
                                    else
                                        brDat.BaseStream.Position += 48;
                                }
                            }

                            if (forgeIndex == 26)
                                brDat.BaseStream.Position += 5;
                            else
                                brDat.BaseStream.Position += 9;

                            // The mesh section must start with a fixed 32-bit marker; the hex
                            // literal exceeds int.MaxValue, so it needs an unchecked cast to
                            // compare against the signed value read.
                            index = brDat.ReadInt32();

                            if (index == unchecked((int)0xFC9E1595))
                            {
                                if (forgeIndex == 26)
                                    brDat.BaseStream.Position += 14;
                                else
                                    brDat.BaseStream.Position += 18;

                                // This byte is the size of one vertex record and selects the
                                // vertex case below; only 16, 20, 24, 28, 32 and 36 are handled.
                                arxForm.acModel.vertTableSize = brDat.ReadByte();

                                // A mesh record is 32 bytes in the 26 layout (8 skipped, X, 4
                                // skipped, Y, Z, W, 4 skipped) and 36 otherwise, so 32 is the
                                // lower bound for the check.
                                arxForm.acModel.meshCount = checkCount(brDat, brDat.ReadInt32(), 32);
                                arxForm.acModel.meshData = new ARchive_neXt.arxForm.acMeshStruct[arxForm.acModel.meshCount];

                                for (int xx = 0; xx < arxForm.acModel.meshCount; xx++)
                                {
                                    if (forgeIndex == 26)
                                        brDat.BaseStream.Position += 8;
                                    else
                                        brDat.BaseStream.Position += 12;

                                    arxForm.acModel.meshData[xx].meshTable.X = brDat.ReadInt32();

                                    brDat.BaseStream.Position += 4;

                                    arxForm.acModel.meshData[xx].meshTable.Y = brDat.ReadInt32();
                                    arxForm.acModel.meshData[xx].meshTable.Z = brDat.ReadInt32();
                                    arxForm.acModel.meshData[xx].meshTable.W = brDat.ReadInt32();

                                    brDat.BaseStream.Position += 4;
                                }

                                // Shadow records have exactly the same layout as mesh records and
                                // fill a separate array.
                                arxForm.acModel.shadowCount = checkCount(brDat, brDat.ReadInt32(), 32);
                                arxForm.acModel.shadowData = new ARchive_neXt.arxForm.acMeshStruct[arxForm.acModel.shadowCount];

                                for (int xx = 0; xx < arxForm.acModel.shadowCount; xx++)
                                {
                                    if (forgeIndex == 26)
                                        brDat.BaseStream.Position += 8;
                                    else
                                        brDat.BaseStream.Position += 12;

                                    arxForm.acModel.shadowData[xx].meshTable.X = brDat.ReadInt32();

                                    brDat.BaseStream.Position += 4;

                                    arxForm.acModel.shadowData[xx].meshTable.Y = brDat.ReadInt32();
                                    arxForm.acModel.shadowData[xx].meshTable.Z = brDat.ReadInt32();
                                    arxForm.acModel.shadowData[xx].meshTable.W = brDat.ReadInt32();

                                    brDat.BaseStream.Position += 4;
                                }

                                // This value is the vertex buffer length in bytes; dividing by the
                                // stride gives the vertex count, so 2,400 bytes at stride 24 yield
                                // 100 vertices, and a stride of 0 throws.
                                index = checkCount(brDat, brDat.ReadInt32(), 1);

                                arxForm.acModel.vertCount = index / arxForm.acModel.vertTableSize;
                                arxForm.acModel.vertData = new ARchive_neXt.arxForm.acVertStruct[arxForm.acModel.vertCount];

                                for (int xx = 0; xx < arxForm.acModel.vertCount; xx++)
                                {
                                    // Each case consumes exactly the stride in bytes, which keeps
                                    // the position on the next vertex.
                                    switch (arxForm.acModel.vertTableSize)
                                    {
                                        // 16 bytes: three 16-bit coordinates, a 16-bit scale, 4
                                        // skipped bytes and two 16-bit texture coordinates.
                                        case (16):
                                            {
                                                arxForm.acModel.vertData[xx].vertex.X = brDat.ReadInt16();
                                                arxForm.acModel.vertData[xx].vertex.Y = brDat.ReadInt16();
                                                arxForm.acModel.vertData[xx].vertex.Z = brDat.ReadInt16();

                                                vertScale = brDat.ReadInt16();

                                                // Coordinates are stored as integers divided by the
                                                // per-vertex scale; a raw 1024 with scale 256
                                                // becomes 4.
                                                arxForm.acModel.vertData[xx].vertex.X /= vertScale;
                                                arxForm.acModel.vertData[xx].vertex.Y /= vertScale;
                                                arxForm.acModel.vertData[xx].vertex.Z /= vertScale;

                                                brDat.BaseStream.Position += 4;

                                                arxForm.acModel.vertData[xx].tVert.X = brDat.ReadInt16();
                                                arxForm.acModel.vertData[xx].tVert.Y = brDat.ReadInt16();
                                                break;
                                            }
                                        // 20 bytes: position and scale, three 16-bit normal
                                        // components, 2 skipped bytes, then two 16-bit texture
                                        // coordinates.
                                        case (20):
                                            {
                                                arxForm.acModel.vertData[xx].vertex.X = brDat.ReadInt16();
                                                arxForm.acModel.vertData[xx].vertex.Y = brDat.ReadInt16();
                                                arxForm.acModel.vertData[xx].vertex.Z = brDat.ReadInt16();

                                                vertScale = brDat.ReadInt16();

                                                arxForm.acModel.vertData[xx].vertex.X /= vertScale;
                                                arxForm.acModel.vertData[xx].vertex.Y /= vertScale;
                                                arxForm.acModel.vertData[xx].vertex.Z /= vertScale;

                                                arxForm.acModel.vertData[xx].normals.X = brDat.ReadInt16();
                                                arxForm.acModel.vertData[xx].normals.Y = brDat.ReadInt16();
                                                arxForm.acModel.vertData[xx].normals.Z = brDat.ReadInt16();

                                                brDat.BaseStream.Position += 2;

                                                arxForm.acModel.vertData[xx].tVert.X = brDat.ReadInt16();
                                                arxForm.acModel.vertData[xx].tVert.Y = brDat.ReadInt16();
                                                break;
                                            }
                                        // 24 bytes: as the 20-byte layout but with 6 skipped bytes
                                        // after the normals.
                                        case (24):
                                            {
                                                arxForm.acModel.vertData[xx].vertex.X = brDat.ReadInt16();
                                                arxForm.acModel.vertData[xx].vertex.Y = brDat.ReadInt16();
                                                arxForm.acModel.vertData[xx].vertex.Z = brDat.ReadInt16();

                                                vertScale = brDat.ReadInt16();

                                                arxForm.acModel.vertData[xx].vertex.X /= vertScale;
                                                arxForm.acModel.vertData[xx].vertex.Y /= vertScale;
                                                arxForm.acModel.vertData[xx].vertex.Z /= vertScale;

                                                arxForm.acModel.vertData[xx].normals.X = brDat.ReadInt16();
                                                arxForm.acModel.vertData[xx].normals.Y = brDat.ReadInt16();
                                                arxForm.acModel.vertData[xx].normals.Z = brDat.ReadInt16();

                                                brDat.BaseStream.Position += 6;

                                                arxForm.acModel.vertData[xx].tVert.X = brDat.ReadInt16();
                                                arxForm.acModel.vertData[xx].tVert.Y = brDat.ReadInt16();
                                                break;
                                            }
                                        // 28 bytes: position and scale, 6 skipped bytes, normals,
                                        // then texture coordinates as two 32-bit floats.
                                        case (28):
                                            {
                                                arxForm.acModel.vertData[xx].vertex.X = brDat.ReadInt16();
                                                arxForm.acModel.vertData[xx].vertex.Y = brDat.ReadInt16();
                                                arxForm.acModel.vertData[xx].vertex.Z = brDat.ReadInt16();

                                                vertScale = brDat.ReadInt16();

                                                arxForm.acModel.vertData[xx].vertex.X /= vertScale;
                                                arxForm.acModel.vertData[xx].vertex.Y /= vertScale;
                                                arxForm.acModel.vertData[xx].vertex.Z /= vertScale;

                                                brDat.BaseStream.Position += 6;

                                                arxForm.acModel.vertData[xx].normals.X = brDat.ReadInt16();
                                                arxForm.acModel.vertData[xx].normals.Y = brDat.ReadInt16();
                                                arxForm.acModel.vertData[xx].normals.Z = brDat.ReadInt16();

                                                arxForm.acModel.vertData[xx].tVert.X = brDat.ReadSingle();
                                                arxForm.acModel.vertData[xx].tVert.Y = brDat.ReadSingle();

                                                break;
                                            }
                                        // 32 bytes: position, scale, normals, 6 skipped bytes,
                                        // 16-bit texture coordinates, then four bone indices and
                                        // four bone weights as single bytes; the scale is read but
                                        // the coordinates are kept undivided.
                                        case (32):
                                            {
                                                arxForm.acModel.vertData[xx].vertex.X = brDat.ReadInt16();
                                                arxForm.acModel.vertData[xx].vertex.Y = brDat.ReadInt16();
                                                arxForm.acModel.vertData[xx].vertex.Z = brDat.ReadInt16();

                                                vertScale = brDat.ReadInt16();

                                                arxForm.acModel.vertData[xx].normals.X = brDat.ReadInt16();
                                                arxForm.acModel.vertData[xx].normals.Y = brDat.ReadInt16();
                                                arxForm.acModel.vertData[xx].normals.Z = brDat.ReadInt16();

                                                brDat.BaseStream.Position += 6;

                                                arxForm.acModel.vertData[xx].tVert.X = brDat.ReadInt16();
                                                arxForm.acModel.vertData[xx].tVert.Y = brDat.ReadInt16();

                                                arxForm.acModel.vertData[xx].boneNum.X = brDat.ReadByte();
                                                arxForm.acModel.vertData[xx].boneNum.Y = brDat.ReadByte();
                                                arxForm.acModel.vertData[xx].boneNum.Z = brDat.ReadByte();
                                                arxForm.acModel.vertData[xx].boneNum.W = brDat.ReadByte();

                                                arxForm.acModel.vertData[xx].boneWgt.X = brDat.ReadByte();
                                                arxForm.acModel.vertData[xx].boneWgt.Y = brDat.ReadByte();
                                                arxForm.acModel.vertData[xx].boneWgt.Z = brDat.ReadByte();
                                                arxForm.acModel.vertData[xx].boneWgt.W = brDat.ReadByte();
                                                break;
                                            }
                                        // 36 bytes: the 32-byte layout with 4 extra skipped bytes
                                        // between the texture coordinates and the bone bytes, and
                                        // likewise no scale division.
                                        case (36):
                                            {
                                                arxForm.acModel.vertData[xx].vertex.X = brDat.ReadInt16();
                                                arxForm.acModel.vertData[xx].vertex.Y = brDat.ReadInt16();
                                                arxForm.acModel.vertData[xx].vertex.Z = brDat.ReadInt16();

                                                vertScale = brDat.ReadInt16();

                                                arxForm.acModel.vertData[xx].normals.X = brDat.ReadInt16();
                                                arxForm.acModel.vertData[xx].normals.Y = brDat.ReadInt16();
                                                arxForm.acModel.vertData[xx].normals.Z = brDat.ReadInt16();

                                                brDat.BaseStream.Position += 6;

                                                arxForm.acModel.vertData[xx].tVert.X = brDat.ReadInt16();
                                                arxForm.acModel.vertData[xx].tVert.Y = brDat.ReadInt16();

                                                brDat.BaseStream.Position += 4;

                                                arxForm.acModel.vertData[xx].boneNum.X = brDat.ReadByte();
                                                arxForm.acModel.vertData[xx].boneNum.Y = brDat.ReadByte();
                                                arxForm.acModel.vertData[xx].boneNum.Z = brDat.ReadByte();
                                                arxForm.acModel.vertData[xx].boneNum.W = brDat.ReadByte();

                                                arxForm.acModel.vertData[xx].boneWgt.X = brDat.ReadByte();
                                                arxForm.acModel.vertData[xx].boneWgt.Y = brDat.ReadByte();
                                                arxForm.acModel.vertData[xx].boneWgt.Z = brDat.ReadByte();
                                                arxForm.acModel.vertData[xx].boneWgt.W = brDat.ReadByte();
                                                break;
                                            }
                                        // An unhandled stride ends the read after a warning, with
                                        // vertData allocated but only partly filled.
                                        default:
                                            {
                                                MessageBox.Show("Not yet implemented!\n\nvertTableSize = " + arxForm.acModel.vertTableSize, "Vert Read", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                                                return;
                                            }
                                    }
                                }

                                // The face block length is in bytes, and each face is three 16-bit
                                // indices, 6 bytes; 600 bytes give 100 faces.
                                countVal = checkCount(brDat, brDat.ReadInt32(), 1);
                                arxForm.acModel.faceCount = countVal / 6;
                                arxForm.acModel.faceData = new ARchive_neXt.arxForm.acFaceStruct[arxForm.acModel.faceCount];

                                for (int xx = 0; xx < arxForm.acModel.faceCount; xx++)
                                {
                                    // The first index of each triple is stored in Y and the second
                                    // in X, so X and Y are swapped relative to file order while Z
                                    // keeps the third.
                                    arxForm.acModel.faceData[xx].faceIndex.Y = brDat.ReadUInt16();
                                    arxForm.acModel.faceData[xx].faceIndex.X = brDat.ReadUInt16();
                                    arxForm.acModel.faceData[xx].faceIndex.Z = brDat.ReadUInt16();
                                }
                            }
                            else
                            {
                                // A missing mesh marker ends the read before any mesh, vertex or
                                // face data is set.
                                MessageBox.Show("Error reading model file!", "Model Read Issue", MessageBoxButtons.OK, MessageBoxIcon.Error);
                                return;
                            }

                            brDat.BaseStream.Position += 8;

                            // Records in this counted block are skipped at 61 bytes each in the 26
                            // layout and 69 otherwise.
                            countVal = brDat.ReadInt32();

                            if (countVal > 0)
                            {
                                if (forgeIndex == 26)
                                    brDat.BaseStream.Position += countVal * 61;
                                else
                                    brDat.BaseStream.Position += countVal * 69;
                            }

                            brDat.BaseStream.Position += 8;

                            // The model scale read here replaces the default of 1 set at the
                            // start.
                            arxForm.acModel.modelScale = brDat.ReadSingle();

                            // Each material record is 2 skipped bytes plus a 4- or 8-byte ID, so 6
                            // bytes is the lower bound for the check.
                            arxForm.acModel.materialCount = checkCount(brDat, brDat.ReadInt32(), 6);
                            arxForm.acModel.materialId = new string[arxForm.acModel.materialCount];
                            // Every material also gets a three-entry string slot in
                            // arxForm.materialStruct, left empty here; the whole jagged array is
                            // replaced on each "mdl" read.
                            arxForm.materialStruct.materials = new string[arxForm.acModel.materialCount][];

                            for (int i = 0; i < arxForm.acModel.materialCount; i++)
                            {
                                arxForm.materialStruct.materials[i] = new string[3];

                                brDat.BaseStream.Position += 2;

                                if (forgeIndex == 26)
                                    arxForm.acModel.materialId[i] = string.Format("{0:X4}", brDat.ReadInt32()).PadLeft(8, '0');
                                else
                                    arxForm.acModel.materialId[i] = string.Format("{0:X4}", brDat.ReadInt64()).PadLeft(16, '0');
                            }
                            break;
                        }
                    case "mdl_s":
                        {
                            // The soft-body flag and a fresh soft mesh structure are set before
                            // any soft-body field is read.
                            arxForm.acModel.softBody = 1;
                            arxForm.acModel.softMesh = new ARchive_neXt.arxForm.acSoftMeshStruct();

                            // The soft-body header is two identifier blocks, each a 2-byte gap, a
                            // 4- or 8-byte ID, a 32-bit type, another 2-byte gap and a 4- or
                            // 8-byte object ID; the first is followed by a 32-bit value and one
                            // skipped byte.
                            brDat.BaseStream.Position += 2;

                            if (forgeIndex == 26)
                                arxForm.acModel.softMesh.HeaderId1 = brDat.ReadInt32();
                            else
                                arxForm.acModel.softMesh.HeaderId1 = brDat.ReadInt64();
                            arxForm.acModel.softMesh.HeaderType1 = brDat.ReadInt32();

                            brDat.BaseStream.Position += 2;

                            if (forgeIndex == 26)
                                arxForm.acModel.softMesh.ObjectId1 = brDat.ReadInt32();
                            else
                                arxForm.acModel.softMesh.ObjectId1 = brDat.ReadInt64();

                            arxForm.acModel.softMesh.UnknownInt = brDat.ReadInt32();

                            brDat.BaseStream.Position += 1;

                            if (forgeIndex == 26)
                                arxForm.acModel.softMesh.HeaderId2 = brDat.ReadInt32();
                            else
                                arxForm.acModel.softMesh.HeaderId2 = brDat.ReadInt64();
                            arxForm.acModel.softMesh.HeaderType2 = brDat.ReadInt32();

                            brDat.BaseStream.Position += 2;

                            if (forgeIndex == 26)
                                arxForm.acModel.softMesh.ObjectId2 = brDat.ReadInt32();
                            else
                                arxForm.acModel.softMesh.ObjectId2 = brDat.ReadInt64();

                            // Each following array is a 32-bit count and its records; the element
                            // size passed to checkCount is the record's byte size: 12 for three
                            // floats, 1 for bytes, 4 for floats or ints, 2 for 16-bit values and 8
                            // for two floats.
                            arxForm.acModel.softMesh.Count1 = checkCount(brDat, brDat.ReadInt32(), 12);
                            arxForm.acModel.softMesh.Vector3Array1 = new Vector3[arxForm.acModel.softMesh.Count1];
                            for (int i = 0; i < arxForm.acModel.softMesh.Count1; i++)
                            {
                                arxForm.acModel.softMesh.Vector3Array1[i].X = brDat.ReadSingle();
                                arxForm.acModel.softMesh.Vector3Array1[i].Y = brDat.ReadSingle();
                                arxForm.acModel.softMesh.Vector3Array1[i].Z = brDat.ReadSingle();
                            }

                            arxForm.acModel.softMesh.Count2 = checkCount(brDat, brDat.ReadInt32(), 12);
                            arxForm.acModel.softMesh.Vector3Array2 = new Vector3[arxForm.acModel.softMesh.Count2];
                            for (int i = 0; i < arxForm.acModel.softMesh.Count2; i++)
                            {
                                arxForm.acModel.softMesh.Vector3Array2[i].X = brDat.ReadSingle();
                                arxForm.acModel.softMesh.Vector3Array2[i].Y = brDat.ReadSingle();
                                arxForm.acModel.softMesh.Vector3Array2[i].Z = brDat.ReadSingle();
                            }

                            arxForm.acModel.softMesh.Count3 = checkCount(brDat, brDat.ReadInt32(), 1);
                            arxForm.acModel.softMesh.ByteBlock3 = new byte[arxForm.acModel.softMesh.Count3];
                            for (int i = 0; i < arxForm.acModel.softMesh.Count3; i++)
                            {
                                arxForm.acModel.softMesh.ByteBlock3[i] = brDat.ReadByte();
                            }

                            arxForm.acModel.softMesh.Count4 = checkCount(brDat, brDat.ReadInt32(), 4);
                            arxForm.acModel.softMesh.FloatArray4 = new float[arxForm.acModel.softMesh.Count4];
                            for (int i = 0; i < arxForm.acModel.softMesh.Count4; i++)
                            {
                                arxForm.acModel.softMesh.FloatArray4[i] = brDat.ReadSingle();
                            }

                            arxForm.acModel.softMesh.Count5 = checkCount(brDat, brDat.ReadInt32(), 4);
                            arxForm.acModel.softMesh.FloatArray5 = new float[arxForm.acModel.softMesh.Count5];
                            for (int i = 0; i < arxForm.acModel.softMesh.Count5; i++)
                            {
                                arxForm.acModel.softMesh.FloatArray5[i] = brDat.ReadSingle();
                            }

                            arxForm.acModel.softMesh.Count6 = checkCount(brDat, brDat.ReadInt32(), 2);
                            arxForm.acModel.softMesh.UShortArray6 = new ushort[arxForm.acModel.softMesh.Count6];
                            for (int i = 0; i < arxForm.acModel.softMesh.Count6; i++)
                            {
                                arxForm.acModel.softMesh.UShortArray6[i] = brDat.ReadUInt16();
                            }

                            // A record here is 20 bytes in the 26 layout (4-byte ID, type, two
                            // shorts, float, 4-byte ID) and 23 bytes otherwise (8-byte ID, type,
                            // two shorts, float, 1 skipped byte, 2-byte ID).
                            arxForm.acModel.softMesh.Count7 = checkCount(brDat, brDat.ReadInt32(), 20);
                            arxForm.acModel.softMesh.SoftMeshDataBlocks = new ARchive_neXt.arxForm.acSoftMeshBlock20Struct[arxForm.acModel.softMesh.Count7];
                            for (int i = 0; i < arxForm.acModel.softMesh.Count7; i++)
                            {
                                if (forgeIndex == 26)
                                    arxForm.acModel.softMesh.SoftMeshDataBlocks[i].blockID = brDat.ReadInt32();
                                else
                                    arxForm.acModel.softMesh.SoftMeshDataBlocks[i].blockID = brDat.ReadInt64();
                                arxForm.acModel.softMesh.SoftMeshDataBlocks[i].blockType = brDat.ReadInt32();
                                arxForm.acModel.softMesh.SoftMeshDataBlocks[i].unkShort_1 = brDat.ReadInt16();
                                arxForm.acModel.softMesh.SoftMeshDataBlocks[i].unkShort_2 = brDat.ReadInt16();
                                arxForm.acModel.softMesh.SoftMeshDataBlocks[i].unkFloat_1 = brDat.ReadSingle();
                                if (forgeIndex == 26)
                                    arxForm.acModel.softMesh.SoftMeshDataBlocks[i].unkID = brDat.ReadInt32();
                                else
                                {
                                    brDat.BaseStream.Position += 1;
                                    arxForm.acModel.softMesh.SoftMeshDataBlocks[i].unkID = brDat.ReadInt16();
                                }
                            }

                            // The 26 layout record is 47 bytes (4-byte ID, type, byte, float,
                            // three ushorts, seven floats); other layouts read 29 bytes, or 31
                            // when the value is 27 because of the extra short, which is why 29 is
                            // the lower bound and vertSpan records 47 or 31.
                            arxForm.acModel.softMesh.Count8 = checkCount(brDat, brDat.ReadInt32(), 29);
                            arxForm.acModel.softMesh.SoftMeshExtendedBlocks8 = new ARchive_neXt.arxForm.acSoftMeshBlock31Struct[arxForm.acModel.softMesh.Count8];
                            if (forgeIndex == 26)
                                arxForm.acModel.softMesh.vertSpan = 47;
                            else
                                arxForm.acModel.softMesh.vertSpan = 31;
                            for (int i = 0; i < arxForm.acModel.softMesh.Count8; i++)
                            {
                                if (forgeIndex == 26)
                                    arxForm.acModel.softMesh.SoftMeshExtendedBlocks8[i].blockID = brDat.ReadInt32();
                                else
                                    arxForm.acModel.softMesh.SoftMeshExtendedBlocks8[i].blockID = brDat.ReadInt64();
                                arxForm.acModel.softMesh.SoftMeshExtendedBlocks8[i].blockType = brDat.ReadInt32();
                                arxForm.acModel.softMesh.SoftMeshExtendedBlocks8[i].unkByte_1 = brDat.ReadByte();
                                // The extra 16-bit field is read only when the value is exactly
                                // 27, not for every non-26 layout.
                                if (forgeIndex == 27)
                                    arxForm.acModel.softMesh.SoftMeshExtendedBlocks8[i].unkShort_1 = brDat.ReadInt16();
                                arxForm.acModel.softMesh.SoftMeshExtendedBlocks8[i].unkFloat_1 = brDat.ReadSingle();
                                arxForm.acModel.softMesh.SoftMeshExtendedBlocks8[i].unkUShort_1.X = brDat.ReadUInt16();
                                arxForm.acModel.softMesh.SoftMeshExtendedBlocks8[i].unkUShort_1.Y = brDat.ReadUInt16();
                                arxForm.acModel.softMesh.SoftMeshExtendedBlocks8[i].unkUShort_1.Z = brDat.ReadUInt16();
                                if (forgeIndex == 26)
                                {
                                    arxForm.acModel.softMesh.SoftMeshExtendedBlocks8[i].unkFloat_2.X = brDat.ReadSingle();
                                    arxForm.acModel.softMesh.SoftMeshExtendedBlocks8[i].unkFloat_2.Y = brDat.ReadSingle();
                                    arxForm.acModel.softMesh.SoftMeshExtendedBlocks8[i].unkFloat_2.Z = brDat.ReadSingle();
                                    arxForm.acModel.softMesh.SoftMeshExtendedBlocks8[i].unkFloat_3.X = brDat.ReadSingle();
                                    arxForm.acModel.softMesh.SoftMeshExtendedBlocks8[i].unkFloat_3.Y = brDat.ReadSingle();
                                    arxForm.acModel.softMesh.SoftMeshExtendedBlocks8[i].unkFloat_3.Z = brDat.ReadSingle();
                                    arxForm.acModel.softMesh.SoftMeshExtendedBlocks8[i].unkFloat_3.W = brDat.ReadSingle();
                                }
                                else
                                {
                                    // In the non-26 layouts the three components are 16-bit
                                    // integers stored into the float fields, and unkFloat_3 is not
                                    // read.
                                    arxForm.acModel.softMesh.SoftMeshExtendedBlocks8[i].unkFloat_2.X = brDat.ReadInt16();
                                    arxForm.acModel.softMesh.SoftMeshExtendedBlocks8[i].unkFloat_2.Y = brDat.ReadInt16();
                                    arxForm.acModel.softMesh.SoftMeshExtendedBlocks8[i].unkFloat_2.Z = brDat.ReadInt16();
                                }
                            }

                            arxForm.acModel.softMesh.Count9 = checkCount(brDat, brDat.ReadInt32(), 2);
                            arxForm.acModel.softMesh.UShortArray9 = new ushort[arxForm.acModel.softMesh.Count9];
                            for (int i = 0; i < arxForm.acModel.softMesh.Count9; i++)
                            {
                                arxForm.acModel.softMesh.UShortArray9[i] = brDat.ReadUInt16();
                            }

                            arxForm.acModel.softMesh.Count10 = checkCount(brDat, brDat.ReadInt32(), 8);
                            arxForm.acModel.softMesh.Vector2Array10 = new Vector2[arxForm.acModel.softMesh.Count10];
                            for (int i = 0; i < arxForm.acModel.softMesh.Count10; i++)
                            {
                                arxForm.acModel.softMesh.Vector2Array10[i].X = brDat.ReadSingle();
                                arxForm.acModel.softMesh.Vector2Array10[i].Y = brDat.ReadSingle();
                            }

                            arxForm.acModel.softMesh.Count11 = checkCount(brDat, brDat.ReadInt32(), 4);
                            arxForm.acModel.softMesh.IntArray11 = new int[arxForm.acModel.softMesh.Count11];
                            for (int i = 0; i < arxForm.acModel.softMesh.Count11; i++)
                            {
                                arxForm.acModel.softMesh.IntArray11[i] = brDat.ReadInt32();
                            }

                            // This count has no element size known here, so it only triggers a
                            // warning; nothing is skipped for it and the next count is read
                            // directly after it.
                            arxForm.acModel.softMesh.Count12 = brDat.ReadInt32();
                            if (arxForm.acModel.softMesh.Count12 > 0)
                            {
                                MessageBox.Show("Count 12 greater than zero!", "Warning", MessageBoxButtons.OK, MessageBoxIcon.Information);
                            }

                            // These records use the same per-layout sizes and fields as the
                            // earlier extended blocks.
                            arxForm.acModel.softMesh.Count13 = checkCount(brDat, brDat.ReadInt32(), 29);
                            arxForm.acModel.softMesh.SoftMeshExtendedBlocks13 = new ARchive_neXt.arxForm.acSoftMeshBlock31Struct[arxForm.acModel.softMesh.Count13];
                            if (forgeIndex == 26)
                                arxForm.acModel.softMesh.vertSpan = 47;
                            else
                                arxForm.acModel.softMesh.vertSpan = 31;
                            for (int i = 0; i < arxForm.acModel.softMesh.Count13; i++)
                            {
                                if (forgeIndex == 26)
                                    arxForm.acModel.softMesh.SoftMeshExtendedBlocks13[i].blockID = brDat.ReadInt32();
                                else
                                    arxForm.acModel.softMesh.SoftMeshExtendedBlocks13[i].blockID = brDat.ReadInt64();
                                arxForm.acModel.softMesh.SoftMeshExtendedBlocks13[i].blockType = brDat.ReadInt32();
                                arxForm.acModel.softMesh.SoftMeshExtendedBlocks13[i].unkByte_1 = brDat.ReadByte();
                                if (forgeIndex == 27)
                                    arxForm.acModel.softMesh.SoftMeshExtendedBlocks13[i].unkShort_1 = brDat.ReadInt16();
                                arxForm.acModel.softMesh.SoftMeshExtendedBlocks13[i].unkFloat_1 = brDat.ReadSingle();
                                arxForm.acModel.softMesh.SoftMeshExtendedBlocks13[i].unkUShort_1.X = brDat.ReadUInt16();
                                arxForm.acModel.softMesh.SoftMeshExtendedBlocks13[i].unkUShort_1.Y = brDat.ReadUInt16();
                                arxForm.acModel.softMesh.SoftMeshExtendedBlocks13[i].unkUShort_1.Z = brDat.ReadUInt16();
                                if (forgeIndex == 26)
                                {
                                    arxForm.acModel.softMesh.SoftMeshExtendedBlocks13[i].unkFloat_2.X = brDat.ReadSingle();
                                    arxForm.acModel.softMesh.SoftMeshExtendedBlocks13[i].unkFloat_2.Y = brDat.ReadSingle();
                                    arxForm.acModel.softMesh.SoftMeshExtendedBlocks13[i].unkFloat_2.Z = brDat.ReadSingle();
                                    arxForm.acModel.softMesh.SoftMeshExtendedBlocks13[i].unkFloat_3.X = brDat.ReadSingle();
                                    arxForm.acModel.softMesh.SoftMeshExtendedBlocks13[i].unkFloat_3.Y = brDat.ReadSingle();
                                    arxForm.acModel.softMesh.SoftMeshExtendedBlocks13[i].unkFloat_3.Z = brDat.ReadSingle();
                                    arxForm.acModel.softMesh.SoftMeshExtendedBlocks13[i].unkFloat_3.W = brDat.ReadSingle();
                                }
                                else
                                {
                                    arxForm.acModel.softMesh.SoftMeshExtendedBlocks13[i].unkFloat_2.X = brDat.ReadInt16();
                                    arxForm.acModel.softMesh.SoftMeshExtendedBlocks13[i].unkFloat_2.Y = brDat.ReadInt16();
                                    arxForm.acModel.softMesh.SoftMeshExtendedBlocks13[i].unkFloat_2.Z = brDat.ReadInt16();
                                }
                            }

                            // The soft-body entry ends with one skipped byte, a 4- or 8-byte
                            // object ID and 3 trailing bytes.
                            brDat.BaseStream.Position += 1;

                            if (forgeIndex == 26)
                                arxForm.acModel.softMesh.ObjectId3 = brDat.ReadInt32();
                            else
                                arxForm.acModel.softMesh.ObjectId3 = brDat.ReadInt64();

                            brDat.BaseStream.Position += 3;
                            break;
                        }
                }
            }
            finally
            {
                brDat.Close();
                fsDat.Close();
            }
        }

        /// <summary>
        /// Rebuilds arxForm.skeletonStruct from one skeleton entry in two passes. The first pass
        /// scans forward byte by byte for a fixed 4-byte marker once per bone and records where
        /// each bone record starts; the second pass revisits those offsets to read each bone's ID,
        /// link, parent and 4×4 matrix. Exceptions, including a scan that runs off the end of the
        /// file, reach the caller after the file is closed.
        /// </summary>
        internal static void readSkeleton(TreeNode tNode)
        {
            byte heads;
            int forgeIndex, boneCount;
            long datOffset;
            long[] boneOffsets;
            string headsStr, datFilepath, extReturn, snippetID;
            string[] dataSpliter = new string[] { "," };
            string[] tagVars;
            TreeNode rootNode = tNode;

            extReturn = common.returnExtension(tNode);
            rootNode = common.returnRoot(tNode);

            datFilepath = arxForm.tempDir + "\\" + tNode.Parent.Parent.Parent.Text + "\\" + tNode.Parent.Parent.Text + "." + extReturn;

            tagVars = tNode.Tag.ToString().Split(dataSpliter, StringSplitOptions.None);
            forgeIndex = tNode.ImageIndex;
            datOffset = Convert.ToInt64(tagVars[2]);

            FileStream fsDat = new FileStream(datFilepath, FileMode.Open, FileAccess.Read, FileShare.None);
            BinaryReader brDat = new BinaryReader(fsDat);

            try
            {
                // The bone count sits 15 bytes past the entry offset in the 26 layout and 19 bytes
                // past it otherwise.
                brDat.BaseStream.Position = datOffset + 15;

                if (forgeIndex != 26)
                    brDat.BaseStream.Position += 4;

                // Each bone needs at least 4 bytes, the lower bound passed to checkCount; the
                // result sizes both the skeleton array and the offset list.
                boneCount = checkCount(brDat, brDat.ReadInt32(), 4);

                arxForm.skeletonStruct = new ARchive_neXt.arxForm.acSkeletonStruct[boneCount];

                boneOffsets = new long[boneCount];

                for (int i = 0; i < boneCount; i++)
                {
                    snippetID = string.Format("{0:X4}", brDat.ReadInt32()).PadLeft(8, '0');

                    // On a miss the position steps back 3 of the 4 bytes just read, so each retry
                    // starts one byte later; from position P a miss leaves the next read at P + 1.
                    while (snippetID != "95741049")
                    {
                        brDat.BaseStream.Position -= 3;
                        snippetID = string.Format("{0:X4}", brDat.ReadInt32()).PadLeft(8, '0');
                    }

                    // The marker ends at the current position, and the bone record starts 8 bytes
                    // earlier in the 26 layout (4-byte ID, then the marker) or 12 bytes earlier
                    // otherwise, where 4 more bytes follow the ID.
                    boneOffsets[i] = brDat.BaseStream.Position - 8;

                    if (forgeIndex != 26)
                        boneOffsets[i] -= 4;
                }

                int idx = 0;

                // The second pass uses only the recorded offsets, so the order of bones in
                // skeletonStruct is the order in which the scan found the markers.
                foreach (long boneOffset in boneOffsets)
                {
                    brDat.BaseStream.Position = boneOffset;

                    arxForm.skeletonStruct[idx].boneID = string.Format("{0:X4}", brDat.ReadInt32()).PadLeft(8, '0');

                    if (forgeIndex != 26)
                        brDat.BaseStream.Position += 4;

                    // The marker is read again here, and the link value after it is stored before
                    // the marker is checked.
                    headsStr = string.Format("{0:X4}", brDat.ReadInt32()).PadLeft(8, '0');

                    arxForm.skeletonStruct[idx].linkTo = string.Format("{0:X4}", brDat.ReadInt32()).PadLeft(8, '0');

                    if (headsStr == "95741049")
                    {
                        heads = brDat.ReadByte();

                        // A first flag byte of 3 marks the root bone; any other value is followed
                        // by the parent's 32-bit ID, plus 4 skipped bytes in the non-26 layouts.
                        if (heads == 3)
                            arxForm.skeletonStruct[idx].parent = "ROOT";
                        else
                        {
                            arxForm.skeletonStruct[idx].parent = string.Format("{0:X4}", brDat.ReadInt32()).PadLeft(8, '0');

                            if (forgeIndex != 26)
                                brDat.BaseStream.Position += 4;
                        }

                        heads = brDat.ReadByte();

                        // A second flag byte of 2 means 4 more bytes (8 in the non-26 layouts)
                        // precede the matrix; any other value means the matrix starts right away.
                        if (heads == 2)
                        {
                            brDat.BaseStream.Position += 4;
                            if (forgeIndex != 26)
                                brDat.BaseStream.Position += 4;
                        }

                        // Sixteen floats fill the matrix row by row, M11 to M14 first and M41 to
                        // M44 last.
                        arxForm.skeletonStruct[idx].boneMatrix.M11 = brDat.ReadSingle();
                        arxForm.skeletonStruct[idx].boneMatrix.M12 = brDat.ReadSingle();
                        arxForm.skeletonStruct[idx].boneMatrix.M13 = brDat.ReadSingle();
                        arxForm.skeletonStruct[idx].boneMatrix.M14 = brDat.ReadSingle();
                        arxForm.skeletonStruct[idx].boneMatrix.M21 = brDat.ReadSingle();
                        arxForm.skeletonStruct[idx].boneMatrix.M22 = brDat.ReadSingle();
                        arxForm.skeletonStruct[idx].boneMatrix.M23 = brDat.ReadSingle();
                        arxForm.skeletonStruct[idx].boneMatrix.M24 = brDat.ReadSingle();
                        arxForm.skeletonStruct[idx].boneMatrix.M31 = brDat.ReadSingle();
                        arxForm.skeletonStruct[idx].boneMatrix.M32 = brDat.ReadSingle();
                        arxForm.skeletonStruct[idx].boneMatrix.M33 = brDat.ReadSingle();
                        arxForm.skeletonStruct[idx].boneMatrix.M34 = brDat.ReadSingle();
                        arxForm.skeletonStruct[idx].boneMatrix.M41 = brDat.ReadSingle();
                        arxForm.skeletonStruct[idx].boneMatrix.M42 = brDat.ReadSingle();
                        arxForm.skeletonStruct[idx].boneMatrix.M43 = brDat.ReadSingle();
                        arxForm.skeletonStruct[idx].boneMatrix.M44 = brDat.ReadSingle();
                    }
                    else
                    {
                        // The reported position is the start of the value that was expected to be
                        // the marker; returning here leaves later bones at their default values.
                        MessageBox.Show("Skeleton error at " + (brDat.BaseStream.Position - 4).ToString(), "Skeleton Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        return;
                    }

                    idx++;
                }
            }
            finally
            {
                brDat.Close();
                fsDat.Close();
            }
        }
    }
}
