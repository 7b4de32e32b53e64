/*
 * Reads the game's archive data into static state on arxForm: a forge container's index tables,
 * one entry decompressed into a .ac2 file under arxForm.tempDir, the entry list of such a file,
 * and single models, materials, skeletons and textures. Each method is driven by a TreeNode whose
 * comma-separated Tag holds offsets and kinds. The resource readers open an extracted file whose
 * path comes from the node's ancestor texts and common.returnExtension, so that file must already
 * exist in the temp folder. Most parses allocate fresh shared arrays or structures, so a later
 * call replaces what an earlier one left, and long loops report progress to arxWaiting on a 0 to
 * 360 scale. The container readers and createDDS catch parse errors and show a message box, while
 * the model, material, skeleton and material-lookup readers close their file and let exceptions
 * reach the caller.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Forms;
using System.Drawing;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
using Microsoft.Win32;
using ArchiveX;
using FreeImageAPI;
using System.Diagnostics;

namespace ARchive_neXt
{
    /// <summary>
    /// Has only static methods and no fields of its own. Every parse writes through arxForm's
    /// static members, so calls are not independent, and a later read overwrites the shared
    /// structures that an earlier one filled.
    /// </summary>
    class ResourceLoader
    {
        /// <summary>
        /// Validates a length prefix before the caller allocates or reads by it, and does not move
        /// the stream. The count must be non-negative, and count times elementSize must fit in the
        /// bytes left after the current position. The multiplication is done in long, so a huge
        /// count cannot wrap to a small int. With 100 bytes left, 30 four-byte elements need 120
        /// and throw; 25 need exactly 100 and pass. Returns count unchanged, so it can wrap a
        /// ReadInt32 call inline.
        /// </summary>
        private static int checkCount(BinaryReader reader, int count, int elementSize)
        {
            long remaining = reader.BaseStream.Length - reader.BaseStream.Position;

            if (count < 0 || (long)count * elementSize > remaining)
            {
                // The reported position is the one just after the count was read, because nothing
                // has moved the stream since then.
                throw new InvalidDataException("Count " + count + " at " + reader.BaseStream.Position
                                                + " exceeds the data available in the file.");
            }

            return count;
        }

        /// <summary>
        /// Builds a standalone DDS image for a texture node. It reads width, height, format, mip
        /// count and the pixel block from the extracted file, then writes a DDS header followed by
        /// those bytes to tempDir\&lt;great-grandparent text&gt;\&lt;node text&gt;.&lt;tag
        /// kind&gt;. Finally it repoints the node at the new file. It returns that path, or an
        /// empty string when reading fails. The source FileStream is opened outside the try, so a
        /// missing file throws to the caller instead.
        /// </summary>
        internal static string createDDS(TreeNode tNode)
        {
            bool readFailed = false;
            byte[] texData = new byte[0];
            int texWidth = 0, texHeight = 0, texMipMapCount = 0, texFormat = 0, texDataSize = 0;
            long dataOffset = 0;
            string fileExt = "", imgOrgPath = "", imgSavPath = "";
            string[] ddsMagicBytes = {"D", "D", "S", " "};
            string[] ddsFourCC;
            string[] texNodeParsed, splitString = {","};
            fileExt = common.returnExtension(tNode);

            // The tag is split on commas: field 1 becomes the output extension and field 2 the
            // byte offset of the texture record inside the extracted file. A tag with fewer than
            // three fields throws here, outside any try.
            texNodeParsed = tNode.Tag.ToString().Split(splitString, StringSplitOptions.None);
            // The source file is named after the grandparent node and sits in a folder named after
            // the great-grandparent, so the node must be at least three levels deep in the tree.
            imgOrgPath = arxForm.tempDir + "\\" + tNode.Parent.Parent.Parent.Text + "\\"
                                    + tNode.Parent.Parent.Text + "." + fileExt;

            imgSavPath = arxForm.tempDir + "\\" + tNode.Parent.Parent.Parent.Text + "\\"
                                    + tNode.Text + "." + texNodeParsed[1];

            // Fields start 11 bytes past the record offset. Traced from an offset of 100: width at
            // 111, height at 115, four bytes skipped, format at 123, eight skipped, mip count at
            // 135, 44 skipped, data size at 183, and the pixel bytes from 187 on.
            dataOffset = (Convert.ToInt64(texNodeParsed[2]) + 11);

            // Read texture header information

            FileStream textureOrgFile = new FileStream(imgOrgPath, FileMode.Open, FileAccess.Read, FileShare.None);
		    BinaryReader textureOrgReader = new BinaryReader(textureOrgFile);

            try
            {
                textureOrgReader.BaseStream.Position = dataOffset;

                texWidth        = textureOrgReader.ReadInt32();
                texHeight       = textureOrgReader.ReadInt32();
                textureOrgReader.BaseStream.Position += 4;
                texFormat       = textureOrgReader.ReadInt32();
                textureOrgReader.BaseStream.Position += 8;
                texMipMapCount  = textureOrgReader.ReadInt32();
                textureOrgReader.BaseStream.Position += 44;
                texDataSize     = textureOrgReader.ReadInt32();

                // The size prefix is checked against what is left of the file, so a corrupt value
                // is rejected before ReadBytes is asked for more bytes than exist. The throw is
                // caught below like any other read error.
                checkCount(textureOrgReader, texDataSize, 1);
                texData         = textureOrgReader.ReadBytes(texDataSize);
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error reading the image file!\n\n" + ex.Message + "\n\n" + ex.StackTrace,
                                "Image Read Error", MessageBoxButtons.OK, MessageBoxIcon.Error);                    
                // The flag lets the reader be closed on both paths before deciding whether to
                // write. When it is set, nothing is written and the node keeps its old tag.
                readFailed = true;
            }

		    textureOrgReader.Close();
		    textureOrgFile.Close();
            
            if (!readFailed)
            {
                FileStream textureSavFile = new FileStream(imgSavPath, FileMode.Create,
                                                        FileAccess.Write, FileShare.None);
	            BinaryWriter textureSavWriter = new BinaryWriter(textureSavFile);

                try
                {
                    // BinaryWriter encodes each char through its encoding, UTF-8 by default, so
                    // these ASCII letters become one byte each and the file starts with the
                    // four-byte DDS magic.
                    for (int k = 0; k < ddsMagicBytes.Length; k++)
                    {
                        textureSavWriter.Write(Convert.ToChar(ddsMagicBytes[k]));
                    }

                    // What follows is the DDS header structure in standard field order, each value
                    // a little-endian Int32: the structure size 124, a flags word, then height,
                    // width, the linear size (here the raw data length), depth 0 and the mip
                    // count.
                    textureSavWriter.Write(124);
                    textureSavWriter.Write(659463);

                    // Height goes before width because the DDS layout orders them that way, the
                    // reverse of the order they were read from the source record.
                    textureSavWriter.Write(texHeight);
                    textureSavWriter.Write(texWidth);
                    textureSavWriter.Write(texDataSize);
                    textureSavWriter.Write(0);
                    textureSavWriter.Write(texMipMapCount);

                    // Eleven zero Int32 values fill the header's 44-byte reserved area.
                    for (int k = 0; k < 11; k++)
                    {
                        textureSavWriter.Write(0);
                    }

                    // The pixel-format block starts with its own size, 32 bytes, followed by a
                    // flags word chosen from the source format number.
                    textureSavWriter.Write(32);
                    // Formats 0 and 7 write 64 into the pixel-format flags, and every other format
                    // writes 4. The format number is the one read from the source record.
                    switch (texFormat)
                    {
                        case 0:
                        case 7:
                            textureSavWriter.Write(64);
                            break;
                        default:
                            textureSavWriter.Write(0x4);
                            break;
                    }

                    // The four-character code comes from common.returnDXT for the source format.
                    // Convert.ToChar on a string needs exactly one character, so each element must
                    // be a single letter. The following fields line up with the DDS layout only
                    // when exactly four characters are written.
                    ddsFourCC = common.returnDXT(texFormat);
                    for (int k = 0; k < ddsFourCC.Length; k++)
                    {
                        textureSavWriter.Write(Convert.ToChar(ddsFourCC[k]));
                    }

                    // Five zero Int32 values fill the rest of the 32-byte pixel-format block after
                    // the four-character code: the bit count and the four channel masks.
                    for (int k = 0; k < 5; k++)
                    {
                        textureSavWriter.Write(0);
                    }

                    // The capabilities word comes next. Four zero Int32 values then cover the
                    // remaining capability words and the reserved field, closing the 128-byte
                    // header (4-byte magic plus 124-byte structure).
                    textureSavWriter.Write(0x401008);
                    
                    for (int k = 0; k < 4; k++)
                    {
                        textureSavWriter.Write(0);
                    }

                    // The pixel bytes are copied verbatim, with no conversion, directly after the
                    // header.
                    textureSavWriter.Write(texData);
                }
                catch (Exception ex)
                {
                    // A write failure is only reported. Execution still continues to close the
                    // file, update the node and return the path.
                    MessageBox.Show("Error writing the image file!\n\n" + ex.Message + "\n\n" + ex.StackTrace,
                                    "Image Write Error", MessageBoxButtons.OK, MessageBoxIcon.Error); 
                }

                textureSavWriter.Flush();
			    textureSavWriter.Close();
	            textureSavFile.Close();
            }
            else { return ""; }

            // The node's original tag moves into ImageKey, and the tag becomes "<parent
            // name>,<saved path>". The new tag no longer has an offset in field 2, so this method
            // must only run on nodes whose tag still holds the record offset.
            tNode.ImageKey = tNode.Tag.ToString();
            tNode.Tag = (tNode.Parent.Name + "," + imgSavPath);

            return imgSavPath;

        }

        /// <summary>
        /// Decompresses one entry of a container file into tempDir\&lt;parent
        /// text&gt;\&lt;name&gt;.ac2. The entry is a chain of sections, each introduced by the same
        /// 8-byte marker. Each section lists its block sizes and then the blocks, which are either
        /// decompressed through Archive_XLZO or copied as they are. When the chain ends, the node
        /// is turned into an "ac2" node. Errors after the file is opened are shown in a message box
        /// and leave the node's tag and name unchanged.
        /// </summary>
        internal static void expandDatafile(string strPath, TreeNode tNode)
        {
            Archive_XLZO arcXLZO = new Archive_XLZO();

            int refreshCounter, chunkCount;
            long dataOffset;
            string fileName = "", headerCheck = "", filePath = "";
            string[] splitString = {","};
            string[] tagParsed = tNode.Tag.ToString().Split(splitString, StringSplitOptions.None);

            // The first tag field is the entry's byte offset in strPath. Convert.ToInt64 throws on
            // a non-numeric field, and this happens before the try.
            dataOffset = Convert.ToInt64(tagParsed[0]);

            FileStream fileStream = new FileStream(strPath, FileMode.Open, FileAccess.Read, FileShare.None);
            BinaryReader fileReader = new BinaryReader(fileStream);
            FileStream saveFileStream = null;
            
            // The wait window's text is only touched when not preloading. The same flag decides
            // below whether there is a wait form to close.
            if (!(arxForm.preLoad))
            {
                arxWaiting.updateMessageLabel("Decompressing datafile ...");
            }

            try
            {
                // The chunk count sits 0x1B8 bytes into the entry and is followed by that many
                // 8-byte records, which are skipped. For an entry at 4096 with 3 chunks, the count
                // is read at 4536 and the first marker at 4540 + 24 = 4564.
                fileReader.BaseStream.Position = (dataOffset + 0x1B8);
                chunkCount = fileReader.ReadInt32();
                fileReader.BaseStream.Position += (chunkCount * 0x08);

                // The Int64 is formatted as hex and padded to 16 digits. The marker is therefore
                // compared as the little-endian value of the eight bytes, not in their file order.
                headerCheck = string.Format("{0:X8}", fileReader.ReadInt64()).PadLeft(16, '0');
                
                // Without the marker at the first section, nothing is expanded: the wait form is
                // closed if one is shown, the file is closed, and the method returns without
                // writing output or touching the node.
                if (headerCheck != "1004FA9957FBAA33")
                {
                    if (!(arxForm.preLoad))
                    {
                        // Control.Invoke runs Close on the thread that owns the wait form. The
                        // form is then disposed and the shared reference cleared, so other code
                        // checking arxForm.waitForm finds none.
                        arxForm.waitForm.Invoke(new Action(arxForm.waitForm.Close));
                        arxForm.waitForm.Dispose();
                        arxForm.waitForm = null;
                    }

                    fileReader.Close();
                    fileStream.Close();
                    MessageBox.Show("This is not a compressed DATAFILE, and its contents are unknown.", "Not a Compressed DATAFILE",
                                    MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                    return;
                }

                // Each pass handles one section, and the marker read at the end of the pass
                // decides whether another section follows. All sections add to the same output
                // file.
                while (headerCheck == "1004FA9957FBAA33")
                {
                    // Section header after the marker: two skipped bytes, a compression-type byte
                    // passed to the decompressor, and three Int16 values, the last being the block
                    // count. One pair of UInt16 sizes per block follows, decoded size first.
                    fileReader.BaseStream.Position += 0x02;

                    byte compType = fileReader.ReadByte();
                    short decSize, encSize, blockCount;

                    decSize = fileReader.ReadInt16();
                    encSize = fileReader.ReadInt16();
                    blockCount = fileReader.ReadInt16();

                    // Both size arrays are indexed by block. A negative blockCount makes the
                    // allocation throw, which ends up in the catch below.
                    ushort[] encBlockSize = new ushort[blockCount];
                    ushort[] decBlockSize = new ushort[blockCount];

                    // Scan blocks and store the encoded and decoded sizes.
                    for (int i = 0; i < blockCount; i++)
                    {
                        decBlockSize[i] = fileReader.ReadUInt16();
                        encBlockSize[i] = fileReader.ReadUInt16();
                    }

                    // The node text seeds the name only while it is still empty. Each section
                    // passes the current name through common.returnFilename again before building
                    // the output path.
                    if (fileName == "")
                    {

                        fileName = tNode.Text;
                        
                    }
                    
                    fileName = common.returnFilename(fileName);

                    filePath = arxForm.tempDir + "\\" + tNode.Parent.Text + "\\" + fileName + ".ac2";

                    // The per-parent folder under tempDir is created on demand, so that the
                    // FileStream below can create its file.
                    if (!Directory.Exists(arxForm.tempDir + "\\" + tNode.Parent.Text))
                    {
                        Directory.CreateDirectory(arxForm.tempDir + "\\" + tNode.Parent.Text);
                    }

                    // Create the file to decompress data to.
                    refreshCounter  = 0;
                    // Append mode creates the file when absent and otherwise writes at its end.
                    // This is how later sections continue the same .ac2 file after the previous
                    // section's writer was closed, and any content already in the file stays in
                    // front of the new data.
                    saveFileStream = new FileStream(filePath, FileMode.Append, FileAccess.Write, FileShare.None);
                    BinaryWriter saveFileWriter = new BinaryWriter(saveFileStream);

                    // Scan through blocks.
                    for (int i = 0; i < blockCount; i++)
                    {
                        byte[] encData;
                        byte[] decData;

                        // Skip the type info block
                        int blockType = fileReader.ReadInt32();

                        // Each block is preceded by a four-byte value that is read and discarded.
                        // Exactly encBlockSize bytes of stored data follow it.
                        encData = fileReader.ReadBytes(encBlockSize[i]);

                        // Check to see if the block needs decompression. Otherwise just copy the data.
                        if (encBlockSize[i] != decBlockSize[i])
                        {
                            // Blocks whose stored and decoded sizes are equal are taken as
                            // uncompressed and written unchanged. Otherwise Decompress receives
                            // the section's compression type, the stored bytes and the expected
                            // decoded length.
                            decData = arcXLZO.Decompress(compType, encData, decBlockSize[i]);     
                        }
                        else { decData = encData; }
                        
                        saveFileWriter.Write(decData);

                        if (arxForm.pgMeter)
                        {
                            refreshCounter = refreshCounter + 1;

                            // Progress is pushed every pgRefresh blocks, never on the last block,
                            // on a 0 to 360 scale. With 10 blocks and pgRefresh 3, updates go out
                            // after blocks 3, 6 and 9 with 108, 216 and 324. The counter restarts
                            // per section, so the bar follows the current section only.
                            if (refreshCounter == arxForm.pgRefresh && !(i + 1 == blockCount))
                            {
                                int progressValue = (int)((double)(i + 1) / blockCount * 360);

                                if (arxForm.waitForm != null)
                                {
                                    arxWaiting.updateProgress(progressValue);
                                }

                                refreshCounter = 0;
                            }
                        }
                    }

                    // These eight bytes decide whether another section follows; anything other
                    // than the marker ends the loop. Hitting the end of the file here throws, and
                    // the catch reports it while the node stays unmarked.
                    headerCheck = string.Format("{0:X8}", fileReader.ReadInt64()).PadLeft(16, '0');

                    saveFileWriter.Flush();
                    saveFileWriter.Close();
                    saveFileStream.Close();
                }

                // On success the node switches to the expanded state: tag 0, name "ac2", and its
                // first child removed. RemoveAt throws if the node has no children, and the catch
                // reports that.
                tNode.Tag = 0;
                tNode.Name = "ac2";
                tNode.Nodes.RemoveAt(0);

            }
            catch (Exception ex)
            {
                // The current section's output stream is closed so the partial file is released.
                // The input reader is closed after the catch on this path.
                if (saveFileStream != null) { saveFileStream.Close(); }
                MessageBox.Show("Error expanding DATAFILE\n\n" + ex.Message + "\n\n" + ex.StackTrace,
                                "DATAFILE Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }                   

            fileReader.Close();
            fileStream.Close();

        }

        /// <summary>
        /// Resolves the up to three texture references of a material node into DDS file paths. It
        /// reads the material's texture-set id, finds the tree node keyed by it, and reads three
        /// texture ids from that set's record. It looks each id up in the tree and, for every hit,
        /// reuses an existing DDS in tempDir or builds one with createDDS. The returned array
        /// always has three entries, and it also sets the texture-set, info and texture-map names
        /// on arxForm. If the set is not found, all three entries stay "NULL" and only
        /// arxTexSetName-related fields are left as they were.
        /// </summary>
        internal static string[] findMaterial(TreeNode tNode)
        {
            long dataOffset;
            string strImgPath = "", fileExt = "", texSetID = "";
            string[] strTexRef = {"NULL", "NULL", "NULL"};
            string[] splitString = {","};
            fileExt = common.returnExtension(tNode);
            TreeNode tRoot = common.returnRoot(tNode);
            TreeNode[] nFound = new TreeNode[3];

            string[] parsedNode = tNode.Tag.ToString().Split(splitString, StringSplitOptions.None);
            strImgPath = arxForm.tempDir + "\\" + tNode.Parent.Parent.Parent.Text + "\\"
                                            + tNode.Parent.Parent.Text + "." + fileExt;

            // The texture-set id is read 19 bytes past the material record's offset taken from the
            // tag's third field.
            dataOffset = (Convert.ToInt64(parsedNode[2]) + 19);

            FileStream fileStream = new FileStream(strImgPath, FileMode.Open, FileAccess.Read, FileShare.None);
            BinaryReader fileReader = new BinaryReader(fileStream);

            try
            {
                fileReader.BaseStream.Position = dataOffset;
                // X4 gives at least four hex digits and PadLeft makes eight, so 0x1A2B becomes
                // "00001A2B". Negative values already print eight digits.
                texSetID = string.Format("{0:X4}", fileReader.ReadInt32()).PadLeft(8, '0');

                // Find with searchAllChildren set walks the whole tree below the root from
                // common.returnRoot and matches node keys; only the first match is used.
                TreeNode[] nodeCollection = tRoot.Nodes.Find(texSetID, true);

                if (nodeCollection.Length != 0)
                {
                    arxForm.arxTexSetName = nodeCollection[0].Text;
                    parsedNode = nodeCollection[0].Tag.ToString().Split(splitString, StringSplitOptions.None);
                    // The set's record is read from the same open file, at its own tag offset plus
                    // 13. The three ids are six bytes apart (an Int32, then two skipped bytes), so
                    // from offset 500 they are read at 513, 519 and 525.
                    dataOffset = (Convert.ToInt64(parsedNode[2]) + 13);

                    fileReader.BaseStream.Position = dataOffset;

                    for (int i = 0; i < 3; i++)
                    {
                        strTexRef[i] = string.Format("{0:X4}", fileReader.ReadInt32()).PadLeft(8, '0');
                        fileReader.BaseStream.Position += 2;
                    }

                    // The info name starts as the first id plus a separator. It is overwritten
                    // with the first texture's node text when that id resolves.
                    arxForm.arxMatInfoName = strTexRef[0] + " - ";

                    for (int i = 0; i < 3; i++)
                    {
                        // Zero ids are treated as empty slots and skipped. They stay "00000000" in
                        // the result rather than becoming "NULL".
                        if (strTexRef[i] != "00000000" && strTexRef[i] != "NULL")
                        {
                            nodeCollection = tRoot.Nodes.Find(strTexRef[i], true);

                            if (nodeCollection.Length != 0)
                            {
                                if (i == 0) { arxForm.arxMatInfoName = nodeCollection[0].Text; }

                                nodeCollection = tRoot.Nodes.Find(strTexRef[i], true);

                                if (nodeCollection.Length != 0)
                                {
                                    if (i == 0) { arxForm.arxTexMapName = nodeCollection[0].Text; }

                                    // A resolved slot now holds the texture node's text, and
                                    // nFound keeps the node for the DDS step. Slots whose lookup
                                    // fails become "NULL", so the second pass skips them.
                                    strTexRef[i] = nodeCollection[0].Text;
                                    nFound[i] = nodeCollection[0];
                                }
                                else
                                {
                                    strTexRef[i] = "NULL";
                                }
                            }
                            else
                            {
                                strTexRef[i] = "NULL";
                            }
                        }
                    }
                }
            }
            finally
            {
                fileReader.Close();
                fileStream.Close();
            }

            // This pass runs only after the file is closed. createDDS opens extracted files with
            // FileShare.None and could otherwise collide with the handle held above.
            for (int i = 0; i < 3; i++)
            {
                if (strTexRef[i] != "NULL" && strTexRef[i] != "00000000")
                {
                    // The expected path is built the way createDDS names its output: the texture
                    // node's great-grandparent folder, the node text, and here a fixed DDS
                    // extension. The existence test lets repeated lookups reuse a file written
                    // earlier.
                    string strSavPath = arxForm.tempDir + "\\" + nFound[i].Parent.Parent.Parent.Text + "\\" + strTexRef[i] + ".DDS";

                    if (!(File.Exists(strSavPath)))
                    {
                        // createDDS also rewrites the texture node's tag. It returns an empty
                        // string when its read fails, and that value then lands in the result.
                        strTexRef[i] = createDDS(nFound[i]);
                    }
                    else
                    {
                        strTexRef[i] = strSavPath;
                    }
                }
            }

            return strTexRef;

        }

        /// <summary>
        /// Lists the entries of an expanded datafile. A leading count of zero marks a file without
        /// an entry table, which only adds one child node named from the next four characters.
        /// Otherwise the method reads the id table, skips a length-prefixed block, and walks the
        /// records, filling a fresh arxForm.dataStructs array with id, size, name and data
        /// position. An error part-way leaves that array partly filled.
        /// </summary>
        internal static void readDatafile(string strPath, TreeNode tNode)
        {
            char singleChar;
            // The node's image index is stored as forgeID in every record, tying the entries to
            // the node they were listed under.
            int forgeIndex = tNode.ImageIndex;

            if (File.Exists(strPath))
            {
                int refreshCounter = 0;
                short fileCount;

                FileStream fileStream = new FileStream(strPath, FileMode.Open, FileAccess.Read, FileShare.None);
                BinaryReader fileReader = new BinaryReader(fileStream);
                if (!(arxForm.preLoad)) { arxWaiting.updateMessageLabel("Reading datafile information ..."); }                

                try
                {
                    // The first Int16 is the entry count; zero switches to the single-name listing
                    // below.
                    fileCount   = fileReader.ReadInt16();

                    // The 00 00 are placeholders for non-standard files (mostly preassumed data files)
                    // There's not really a standard format for them, so I'm grabbing filenames only.
                    if (fileCount == 0x00)
                    {
                        ContextMenuStrip cMenuName;
                        string tFile = "", strKey = "";
                        string[] splitStrings = {"\\", "."};
                        TreeNode newNode = tNode;

                        // Four characters are read through the reader's UTF-8 decoding and joined.
                        // They become both the child's key and its tag.
                        for (int i = 0; i < 4; i++)
                        {
                            tFile = tFile + fileReader.ReadChar().ToString();
                        }

                        // Splitting on backslash and dot makes the second-to-last piece the file's
                        // base name: "C:\temp\DataPC\ABC.ac2" gives "ABC". A path with no dot
                        // would give the folder name instead.
                        string[] pathParts = strPath.Split(splitStrings, StringSplitOptions.None);
                        strKey = tFile;
                        newNode.Nodes.Add(tFile, pathParts[pathParts.Length - 2]);
                        newNode.LastNode.Tag = strKey;

                        // The context menu is chosen from the child's key, the four characters
                        // just read. Keys matching none of the cases get the export menu.
                        switch (newNode.LastNode.Name)
                        {
                            case "DDS":
                                cMenuName = arxForm.arxImages;
                                break;
                            case "MDL":
                            case "MDL_2":
                                cMenuName = arxForm.arxModels;
                                break;
                            case "SKEL":
                                cMenuName = arxForm.arxSkeletons;
                                break;
                            default:
                                cMenuName = arxForm.arxExport;
                                break;
                        }

                        newNode.LastNode.ContextMenuStrip = cMenuName;

                    }
                    else
                    {
                        refreshCounter = 0;

                        // Scan for fileIDs and store them.
                        string[] strFileID = new string[fileCount];
                        // The shared array is replaced with one slot per entry before any record
                        // is read, so an error part-way leaves later slots null. A negative count
                        // makes the allocation throw, which the catch reports.
                        arxForm.dataStructs = new arxForm.acDataStruct[fileCount];
                        byte particleFlag;

                        // The id table has one 10-byte row per entry: an Int32 id, kept as an
                        // eight-digit hex string, then six skipped bytes.
                        for (int i = 0; i < fileCount; i++)
                        {
                            strFileID[i] = string.Format("{0:X4}", fileReader.ReadInt32()).PadLeft(8, '0');
                            fileReader.BaseStream.Position += 6;

                            if (arxForm.pgMeter)
                            {
                                refreshCounter = refreshCounter + 1;

                                if (refreshCounter == arxForm.pgRefresh && !(i + 1 == fileCount))
                                {
                                    int progressValue = (int)((double)(i + 1) / fileCount * 360);

                                    if (arxForm.waitForm != null)
                                    {
                                        arxWaiting.updateProgress(progressValue);
                                    }

                                    refreshCounter = 0;
                                }
                            }
                        }
                    
                        refreshCounter = 0;
                        int loopCount = 0;

                        // A length-prefixed block follows the id table and is skipped whole; the
                        // records start right after it.
                        int jumpCount = fileReader.ReadInt32();
                        fileReader.BaseStream.Position += jumpCount;

                        int m;

                        // Each record holds an Int32 data id, an Int32 data size and an Int32 name
                        // length, then that many name characters and a flag byte. An optional skip
                        // table follows, then dsDataSize bytes of data.
                        for (m = 0; m < fileCount; m++)
                        {
                            arxForm.dataStructs[m] = new arxForm.acDataStruct();

                            arxForm.dataStructs[m].forgeID      = forgeIndex;
                            arxForm.dataStructs[m].dsFileID     = strFileID[m];
                            arxForm.dataStructs[m].dsDataID     = fileReader.ReadInt32();
                            arxForm.dataStructs[m].dsDataSize   = fileReader.ReadInt32();
                            arxForm.dataStructs[m].dsFileNameSize = fileReader.ReadInt32();

                            arxForm.dataStructs[m].dsFileName   = "";

                            // The name length counts characters rather than bytes. With UTF-8
                            // decoding the two agree only for ASCII names.
                            for (int i = 0; i < arxForm.dataStructs[m].dsFileNameSize; i++)
                            {
                                singleChar = fileReader.ReadChar();
                                arxForm.dataStructs[m].dsFileName   = arxForm.dataStructs[m].dsFileName + singleChar.ToString();
                            }

                            // Nameless entries are numbered in the order they appear,
                            // "Unnamed_0000", "Unnamed_0001" and so on. Named entries do not
                            // advance the counter.
                            if (arxForm.dataStructs[m].dsFileName == "")
                            {
                                arxForm.dataStructs[m].dsFileName   = "Unnamed_" + loopCount.ToString().PadLeft(4, '0');
                                loopCount++;
                            }

                            // Allow for macro expansion if the name is too long.
                            arxForm.dataStructs[m].dsFileName = common.returnFilename(arxForm.dataStructs[m].dsFileName);

                            // The stored pointer is one byte before the flag byte. That is the
                            // last name character, or the last byte of the length field when the
                            // name is empty.
                            arxForm.dataStructs[m].dsDataPointer = fileReader.BaseStream.Position - 1;

                            particleFlag = fileReader.ReadByte();

                            // A 0x01 instance is mostly only where the file has jumps in it, 
                            // most likely a texture file.
                            if (particleFlag == 0x01)
					        {
                                // With the flag set, three bytes are skipped, an Int32 table count
                                // is read, and 12 bytes per table entry are skipped. With a count
                                // of 2, the data starts 3 + 4 + 24 = 31 bytes after the flag.
                                fileReader.BaseStream.Position += 0x03;
						        int skipSize = fileReader.ReadInt32();
						        fileReader.BaseStream.Position += (12 * skipSize);
					        }
					        
                            // Skipping the data size lands on the next record, so a wrong size
                            // shifts every record after it.
                            fileReader.BaseStream.Position += arxForm.dataStructs[m].dsDataSize;

                            if (arxForm.pgMeter)
                            {
                                refreshCounter = refreshCounter + 1;

                                if (refreshCounter == arxForm.pgRefresh && !(m + 1 == fileCount))
                                {
                                    int progressValue = (int)((double)(m + 1) / fileCount * 360);

                                    if (arxForm.waitForm != null)
                                    {
                                        arxWaiting.updateProgress(progressValue);
                                    }

                                    refreshCounter = 0;
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show("Error reading the DATFILE!\n\n" + ex.Message + "\n\n" + ex.StackTrace,
                                        "DATAFILE Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }

                fileReader.Close();
                fileStream.Close();
            
            }
            else
            {
                // A missing path only shows a message; dataStructs keeps its previous contents.
                MessageBox.Show("DATAFILE missing!", "Missing File", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Parses the index of a forge container into a new arxForm.fileStructs array. After a
        /// zero-terminated signature check, it reads the forge id and the offset of the index
        /// header, then takes the total file count from that header. It follows a linked list of
        /// index blocks, each filling the entries from its fileIndex onward from two tables: one
        /// with pointer, id and size, one with file id, timestamp and name. Slots no block covers
        /// stay null, and errors are reported in a message box.
        /// </summary>
        internal static void readForge(string strPath, TreeNode tNode)
        {
            char singleChar;
            int refreshCounter, forgeID, fileCount, fileIndex, tableCount, loopSkipEvery;
            long indexOffset, fileOffset, idOffset, nextIndex;
            string forgeTest = "";

            FileStream fileStream = new FileStream(strPath, FileMode.Open, FileAccess.Read, FileShare.None);
            BinaryReader forgeReader = new BinaryReader(fileStream);
            if (!(arxForm.preLoad)) { arxWaiting.updateMessageLabel("Reading forge file ..."); }
            
            try
            {
                // The signature is read one character at a time up to the first zero character and
                // compared case-insensitively. A file with no zero reads to the end of the stream
                // and throws, which the catch reports.
                while ((singleChar = forgeReader.ReadChar()) != 0x00) { forgeTest = forgeTest + singleChar.ToString(); }

                if (forgeTest.ToLower() == "scimitar")
                {
                    // The forge id after the signature is copied into every entry. The Int64 after
                    // it is the offset of the index header.
                    forgeID = forgeReader.ReadInt32();
                    indexOffset = forgeReader.ReadInt64();

                    forgeReader.BaseStream.Position = indexOffset;
                    fileCount = forgeReader.ReadInt32();

                    // Each entry takes 16 bytes in the entry table, so a count whose 16-byte total
                    // exceeds the whole file is rejected before the array is allocated. The
                    // product is computed in long to avoid overflow.
                    if (fileCount < 0 || (long)fileCount * 16 > forgeReader.BaseStream.Length)
                    {
                        throw new InvalidDataException("Forge file count " + fileCount + " exceeds the file size.");
                    }
                    
                    // 0x1C bytes after the count lies the Int64 offset of the first index block.
                    forgeReader.BaseStream.Position += 0x1C;
                    nextIndex = forgeReader.ReadInt64();

                    // The array is replaced before the blocks are read, and the blocks decide
                    // which slots get filled.
                    arxForm.fileStructs = new arxForm.acFileStruct[fileCount];

                    // Blocks are followed until a block's next offset is -1, so the file, not
                    // fileCount, decides how many blocks are read.
                    while (nextIndex != -1)
                    {
                        forgeReader.BaseStream.Position = nextIndex;

                        // Each block header is 40 bytes: Int32 entry count, four skipped bytes,
                        // Int64 entry-table offset, Int64 next-block offset, Int32 first file
                        // index, an Int32 read into loopSkipEvery, and the Int64 name-table
                        // offset.
                        tableCount = forgeReader.ReadInt32();
                        forgeReader.BaseStream.Position += 0x04;
                        
                        fileOffset = forgeReader.ReadInt64();
                        nextIndex = forgeReader.ReadInt64();

                        fileIndex = forgeReader.ReadInt32();
                        loopSkipEvery = forgeReader.ReadInt32();
                        idOffset = forgeReader.ReadInt64();

                        // The block's range, fileIndex to fileIndex + tableCount - 1, must fit
                        // inside the array sized by fileCount. With fileCount 100, a block at 90
                        // with 10 entries passes, and one with 11 throws.
                        if (fileIndex < 0 || tableCount < 0 || (long)fileIndex + tableCount > fileCount)
                        {
                            throw new InvalidDataException("Forge index block lies outside the file table.");
                        }

                        forgeReader.BaseStream.Position = fileOffset;

                        refreshCounter = 0;
                        // Entry-table rows are 16 bytes: Int64 data pointer, Int32 data id and
                        // Int32 data size.
                        for (int i = fileIndex; i < (fileIndex + tableCount); i++)
                        {
                            arxForm.fileStructs[i] = new arxForm.acFileStruct();

                            arxForm.fileStructs[i].forgeID           = forgeID;

                            arxForm.fileStructs[i].fileDataPointer   = forgeReader.ReadInt64();
                            arxForm.fileStructs[i].fileDataID        = forgeReader.ReadInt32();
                            arxForm.fileStructs[i].fileDataSize      = forgeReader.ReadInt32();

                            if (arxForm.pgMeter)
                            {
                                refreshCounter = refreshCounter + 1;

                                if (refreshCounter == arxForm.pgRefresh && !(i + 1 == (fileIndex + tableCount)))
                                {
                                    // Progress is relative to the end of this block's range rather
                                    // than the whole file. With fileIndex 100 and tableCount 50,
                                    // the entry at index 124 reports 125 / 150 * 360 = 300.
                                    int progressValue = (int)((double)(i + 1) / (fileIndex + tableCount) * 360);

                                    if (arxForm.waitForm != null)
                                    {
                                        arxWaiting.updateProgress(progressValue);
                                    }

                                    refreshCounter = 0;
                                }
                            }
                        }

                        // The name table is read with the same indices, so both tables of a block
                        // must list their entries in the same order.
                        forgeReader.BaseStream.Position = idOffset;

                        refreshCounter = 0;
                        for (int i = fileIndex; i < (fileIndex + tableCount); i++)
                        {
                            // A name record holds four skipped bytes, the Int64 file id, 0x1C
                            // skipped bytes and the Int32 timestamp. A zero-terminated name
                            // follows, read through UTF-8 decoding.
                            forgeReader.BaseStream.Position += 0x04;
                            arxForm.fileStructs[i].fileID            = forgeReader.ReadInt64();

                            forgeReader.BaseStream.Position += 0x1C;
                            arxForm.fileStructs[i].timeStamp = forgeReader.ReadInt32();

                            // storePos marks the end of a fixed 144-byte name area, so each record
                            // is 4 + 8 + 28 + 4 + 144 = 188 bytes. Jumping there after the name
                            // keeps the next record aligned however long the name was.
                            long storePos = forgeReader.BaseStream.Position + 144;

                            arxForm.fileStructs[i].fileName          = "";
                            
                            while ((singleChar = forgeReader.ReadChar()) != 0x00)
                            {
                                arxForm.fileStructs[i].fileName          = arxForm.fileStructs[i].fileName +  singleChar.ToString();
                            }
                            
                            if (arxForm.fileStructs[i].fileName == "")
                            {
                                string[] tString = {"\\", ".", ","};
                                string[] tSplit = strPath.Split(tString, StringSplitOptions.None);
                            
                                // Unnamed entries take the forge file's base name plus the data id
                                // in hex: "D:\games\DataPC.forge" with data id 0x2F gives
                                // "DataPC_002F".
                                arxForm.fileStructs[i].fileName = tSplit[tSplit.Length - 2] + "_" + string.Format("{0:X4}", arxForm.fileStructs[i].fileDataID);
                            }

                            // Allow for macro expansion if the name is too long.
                            arxForm.fileStructs[i].fileName = common.returnFilename(arxForm.fileStructs[i].fileName);

                            forgeReader.BaseStream.Position = storePos;

                            if (arxForm.pgMeter)
                            {
                                refreshCounter = refreshCounter + 1;

                                if (refreshCounter == arxForm.pgRefresh && !(i + 1 == (fileIndex + tableCount)))
                                {
                                    int progressValue = (int)((double)(i + 1) / (fileIndex + tableCount) * 360);

                                    if (arxForm.waitForm != null)
                                    {
                                        arxWaiting.updateProgress(progressValue);
                                    }

                                    refreshCounter = 0;
                                }
                            }
                        } // Completes ID and Name parse
                    }
                }
                else
                {
                    MessageBox.Show("Not a valid forge file!", "Not a Valid File", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }

            }
            catch (Exception ex)
            {
                MessageBox.Show("Error reading the forge file!\n\n" + ex.Message + "\n\n" + ex.StackTrace,
                    "Forge File Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }

            forgeReader.Close();
            fileStream.Close();

        }

        /// <summary>
        /// Parses one material record into arxForm.matStruct. The record has a fixed header of
        /// references, then a counted list of parameter records whose layout depends on an Int16
        /// instruction code. The record is found through the third tag field in the extracted file
        /// named by the node's ancestors. Exceptions reach the caller after the file is closed. An
        /// unknown instruction shows a message and stops parsing, leaving the remaining list
        /// entries at their defaults.
        /// </summary>
        internal static void readMaterial(TreeNode tNode)
        {
            long dataOffset;
            string strMatPath = "";
            string[] splitString = {","};

            string fileExt = common.returnExtension(tNode);
                                
            strMatPath = arxForm.tempDir + "\\" + tNode.Parent.Parent.Parent.Text + "\\"
                                    + tNode.Parent.Parent.Text + "." + fileExt;

            string[] parsedNode = tNode.Tag.ToString().Split(splitString, StringSplitOptions.None);

            dataOffset = (Convert.ToInt64(parsedNode[2]));

            FileStream fileStream = new FileStream(strMatPath, FileMode.Open, FileAccess.Read, FileShare.None);
            BinaryReader fileReader = new BinaryReader(fileStream);

            try
            {
                // Header fields start 3 bytes past the record offset. Each reference is an Int32
                // kept as an eight-digit hex string, and the skips of 2, 41, 12 and 4 bytes step
                // over fields that are not stored.
                fileReader.BaseStream.Position = (dataOffset + 3);
                arxForm.matStruct.fileID       = string.Format("{0:X4}", fileReader.ReadInt32()).PadLeft(8, '0');
                arxForm.matStruct.resType      = string.Format("{0:X4}", fileReader.ReadInt32()).PadLeft(8, '0');
                fileReader.BaseStream.Position += 2;
                arxForm.matStruct.shaderRef    = string.Format("{0:X4}", fileReader.ReadInt32()).PadLeft(8, '0');
                fileReader.BaseStream.Position += 2;
                arxForm.matStruct.matSetRefA   = string.Format("{0:X4}", fileReader.ReadInt32()).PadLeft(8, '0');
                arxForm.matStruct.matSetRefB   = string.Format("{0:X4}", fileReader.ReadInt32()).PadLeft(8, '0');
                arxForm.matStruct.unkRefA      = string.Format("{0:X4}", fileReader.ReadInt32()).PadLeft(8, '0');
                fileReader.BaseStream.Position += 41;
                arxForm.matStruct.unkRefB      = string.Format("{0:X4}", fileReader.ReadInt32()).PadLeft(8, '0');
                fileReader.BaseStream.Position += 12;
                arxForm.matStruct.unkRefH      = string.Format("{0:X4}", fileReader.ReadInt32()).PadLeft(8, '0');
                fileReader.BaseStream.Position += 4;

                // The parameter count is checked at 12 bytes per entry, the size of the smallest
                // record (two Int32 ids, two skipped bytes, the Int16 instruction). All arrays are
                // sized to it, so index i refers to the same parameter in each array.
                arxForm.matStruct.unkCount     = checkCount(fileReader, fileReader.ReadInt32(), 12);
                arxForm.matStruct.instruction  = new short[arxForm.matStruct.unkCount];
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


                for (int i = 0; i < arxForm.matStruct.unkCount; i++)
                {
                    arxForm.matStruct.unkRefC[i] = string.Format("{0:X4}", fileReader.ReadInt32()).PadLeft(8, '0');
                    arxForm.matStruct.unkRefD[i] = string.Format("{0:X4}", fileReader.ReadInt32()).PadLeft(8, '0');
                    fileReader.BaseStream.Position += 2;
                    arxForm.matStruct.instruction[i] = fileReader.ReadInt16();

                    switch (arxForm.matStruct.instruction[i])
                    {
                        // Instruction 0x0A carries one float and 0x0D a four-float vector. The
                        // other fields at that index keep their default values.
                        case 0x0A:
                            arxForm.matStruct.unkFloat[i] = fileReader.ReadSingle();
                            break;
                        case 0x0D:
                            arxForm.matStruct.unkVector4_1[i].X = fileReader.ReadSingle();
                            arxForm.matStruct.unkVector4_1[i].Y = fileReader.ReadSingle();
                            arxForm.matStruct.unkVector4_1[i].Z = fileReader.ReadSingle();
                            arxForm.matStruct.unkVector4_1[i].W = fileReader.ReadSingle();
                            break;
                        // Instruction 0x13 has two known layouts, selected by the second id
                        // (unkRefD). Any other id under 0x13 reads nothing more, so the next
                        // parameter is read from where this one ended.
                        case 0x13:
                            switch (arxForm.matStruct.unkRefD[i])
                            {
                                // This layout is 29 bytes: one skipped byte, two ids, two Int32
                                // values, an Int16, an id, another Int16 and a final id.
                                case "7D08460D":
                                    fileReader.BaseStream.Position += 1;
                                    arxForm.matStruct.unkRefE[i] = string.Format("{0:X4}", fileReader.ReadInt32()).PadLeft(8, '0');
                                    arxForm.matStruct.unkRefF[i] = string.Format("{0:X4}", fileReader.ReadInt32()).PadLeft(8, '0');
                                    arxForm.matStruct.unkIntA[i] = fileReader.ReadInt32();
                                    arxForm.matStruct.unkIntB[i] = fileReader.ReadInt32();
                                    arxForm.matStruct.unkIntC[i] = fileReader.ReadInt16();
                                    arxForm.matStruct.unkRefG[i] = string.Format("{0:X4}", fileReader.ReadInt32()).PadLeft(8, '0');
                                    arxForm.matStruct.unkIntD[i] = fileReader.ReadInt16();
                                    arxForm.matStruct.unkRefI[i] = string.Format("{0:X4}", fileReader.ReadInt32()).PadLeft(8, '0');

                                    break;
                                // This layout is 42 bytes: two ids, two four-float vectors and an
                                // Int16 stored into unkIntA.
                                case "C52E2125":
                                    arxForm.matStruct.unkRefE[i] = string.Format("{0:X4}", fileReader.ReadInt32()).PadLeft(8, '0');
                                    arxForm.matStruct.unkRefF[i] = string.Format("{0:X4}", fileReader.ReadInt32()).PadLeft(8, '0');
                                    arxForm.matStruct.unkVector4_1[i].X = fileReader.ReadSingle();
                                    arxForm.matStruct.unkVector4_1[i].Y = fileReader.ReadSingle();
                                    arxForm.matStruct.unkVector4_1[i].Z = fileReader.ReadSingle();
                                    arxForm.matStruct.unkVector4_1[i].W = fileReader.ReadSingle();
                                    arxForm.matStruct.unkVector4_2[i].X = fileReader.ReadSingle();
                                    arxForm.matStruct.unkVector4_2[i].Y = fileReader.ReadSingle();
                                    arxForm.matStruct.unkVector4_2[i].Z = fileReader.ReadSingle();
                                    arxForm.matStruct.unkVector4_2[i].W = fileReader.ReadSingle();
                                    arxForm.matStruct.unkIntA[i] = fileReader.ReadInt16();
                                    break;
                            }
                            break;
                        // An unknown instruction ends parsing, and matStruct keeps what was filled
                        // so far. The finally block closes the reader again after this explicit
                        // close.
                        default:
                            MessageBox.Show("New Instruction Found - " + arxForm.matStruct.instruction[i].ToString(), "New Instruction",
                                            MessageBoxButtons.OK, MessageBoxIcon.Information);
                            fileReader.Close();
                            fileStream.Close();
                            return;
                    }
                }
            }
            finally
            {
                fileReader.Close();
                fileStream.Close();
            }

        }

        /// <summary>
        /// Parses a model record into a freshly created arxForm.acModel, choosing the layout by the
        /// kind in the second tag field. "mdl" walks skipped header tables, bone entries, meshes,
        /// shadow meshes, vertices, faces, skin data and material ids. "mdl_s" reads a soft-body
        /// mesh made of counted arrays, and any other kind stops after the common id fields.
        /// Unrecognised structures show a message and return early, leaving acModel partly filled.
        /// Exceptions reach the caller after the file is closed.
        /// </summary>
        internal static void readModel(TreeNode tNode)
        {

            int readCount;
            long dataOffset;
            string modelSignature = "", strMdlPath = "", strMdlName = "", fileExt = "";
            string[] splitString = {","};

            fileExt = common.returnExtension(tNode);

            // acModel is replaced before reading, so fields of a previous model do not carry over.
            // Scale 1 and typeSwitch 3 are set as defaults.
            arxForm.acModel = new arxForm.acModelStruct();
            arxForm.acModel.modelScale = 1;
            arxForm.acModel.typeSwitch = 3;

            string[] parsedNode = tNode.Tag.ToString().Split(splitString, StringSplitOptions.None);

            strMdlName = parsedNode[1];

            // The common fields start 3 bytes past the record offset: file id and file type as hex
            // strings, then the Int32 model type.
            dataOffset = (Convert.ToInt64(parsedNode[2]) + 3);

            strMdlPath = arxForm.tempDir + "\\" + tNode.Parent.Parent.Parent.Text + "\\"
                                    + tNode.Parent.Parent.Text + "." + fileExt;

            FileStream fileStream = new FileStream(strMdlPath, FileMode.Open, FileAccess.Read, FileShare.None);
            BinaryReader fileReader = new BinaryReader(fileStream);

            try
            {
                fileReader.BaseStream.Position = dataOffset;        
                arxForm.acModel.fileID     = string.Format("{0:X4}", fileReader.ReadInt32()).PadLeft(8, '0');
                arxForm.acModel.fileType   = string.Format("{0:X4}", fileReader.ReadInt32()).PadLeft(8, '0');
                arxForm.acModel.modelType  = fileReader.ReadInt32();

                // The kind is lowercased, so "MDL" and "mdl" take the same branch.
                switch (parsedNode[1].ToLower())
                {
                    case "mdl":
                        fileReader.BaseStream.Position += 0x01;
                        arxForm.acModel.aCount = fileReader.ReadInt32();

                        // When aCount is positive, one byte is skipped and two identical groups of
                        // count-prefixed tables are stepped over. Each group opens with 13 skipped
                        // bytes, and each count is multiplied by its table's element size (4, 12,
                        // 16, 13, 8 or 1 bytes) to jump past that table.
                        if (arxForm.acModel.aCount > 0)
                        {
                            fileReader.BaseStream.Position += 0x01;   

                            for (int i = 0; i < 2; i++)
                            {
					            fileReader.BaseStream.Position += 13;		

					            readCount = fileReader.ReadInt32();								
					            fileReader.BaseStream.Position += (readCount * 4);
        					
					            readCount = fileReader.ReadInt32();								
					            fileReader.BaseStream.Position += (readCount * 4);
        			
					            // Three counts in each group must be zero, since no element size
					            // is known for them. A non-zero value stops parsing with a warning
					            // instead of misreading every later field.
					            readCount = fileReader.ReadInt32();
					
					            if (readCount > 0)
                                {
                                    MessageBox.Show("Undetermined block of model information.", "Model Read Issue", MessageBoxButtons.OK, MessageBoxIcon.Warning);	
						            return;
					            }
        				
					            readCount = fileReader.ReadInt32();								
					            fileReader.BaseStream.Position += (readCount * 4);						

					            readCount = fileReader.ReadInt32();							
					            fileReader.BaseStream.Position += readCount;							
        					
					            readCount = fileReader.ReadInt32();								
					            fileReader.BaseStream.Position += (readCount * 12);					

					            readCount = fileReader.ReadInt32();							
					            fileReader.BaseStream.Position += (readCount * 12);							
        					
					            readCount = fileReader.ReadInt32();							
					            fileReader.BaseStream.Position += (readCount * 12);							
					
                                readCount = fileReader.ReadInt32();							
					            fileReader.BaseStream.Position += (readCount * 12);
        					
					            readCount = fileReader.ReadInt32();		
					
					            if (readCount > 0)
                                {
                                    MessageBox.Show("Undetermined block of model information.", "Model Read Issue", MessageBoxButtons.OK, MessageBoxIcon.Warning);	
						            return;
					            }
        					
					            readCount = fileReader.ReadInt32();								
					            fileReader.BaseStream.Position += (readCount * 4);							
        					
					            readCount = fileReader.ReadInt32();								
					            fileReader.BaseStream.Position += (readCount * 4);							

					            readCount = fileReader.ReadInt32();								
					            fileReader.BaseStream.Position += (readCount * 16);							

					            readCount = fileReader.ReadInt32();								
					            fileReader.BaseStream.Position += readCount;							

					            readCount = fileReader.ReadInt32();
					
                                if (readCount > 0)
                                {
                                    MessageBox.Show("Undetermined block of model information.", "Model Read Issue", MessageBoxButtons.OK, MessageBoxIcon.Warning);	
						            return;
					            }
        					
					            readCount = fileReader.ReadInt32();								
					            fileReader.BaseStream.Position += (readCount * 13);							

					            readCount = fileReader.ReadInt32();								
					            fileReader.BaseStream.Position += (readCount * 8);								

					            readCount = fileReader.ReadInt32();							
					            fileReader.BaseStream.Position += (readCount * 4);								

                                // Eight trailing bytes close each group.
                                fileReader.BaseStream.Position += 8;
            				}
                        }

			            // Bone entries are 40 bytes each and are only skipped here.
			            arxForm.acModel.boneCount = fileReader.ReadInt32();	

                        if (arxForm.acModel.boneCount > 0)
                        {
                            for (int i = 0; i < arxForm.acModel.boneCount; i++)
					        {
						        fileReader.BaseStream.Position += 40;
					        }
				        }
        				
				        // After five more bytes, a signature id decides whether the mesh section
				        // follows. Any other value shows an error and returns.
				        fileReader.BaseStream.Position += 5;
        				
				        modelSignature   = string.Format("{0:X4}", fileReader.ReadInt32()).PadLeft(8, '0');

				        if (modelSignature == "FC9E1595")
				        {
					        // Fourteen bytes later come the per-vertex size in bytes (a single
					        // byte) and the mesh count.
					        fileReader.BaseStream.Position += 14;		

					        arxForm.acModel.vertTableSize  = fileReader.ReadByte();
					        arxForm.acModel.meshCount	   = fileReader.ReadInt32();			

					        checkCount(fileReader, arxForm.acModel.meshCount, 28);
					        arxForm.acModel.meshData = new arxForm.acMeshStruct[arxForm.acModel.meshCount];

					        // Mesh records are 32 bytes: eight skipped, X, four skipped, then Y, Z
					        // and W, and four skipped at the end. The shadow records below use the
					        // same layout.
					        for (int i = 0; i < arxForm.acModel.meshCount; i++)
					        {
						        fileReader.BaseStream.Position += 8;
						        arxForm.acModel.meshData[i].meshTable.X   = fileReader.ReadInt32();
						        fileReader.BaseStream.Position += 4;
						        arxForm.acModel.meshData[i].meshTable.Y   = fileReader.ReadInt32();
						        arxForm.acModel.meshData[i].meshTable.Z   = fileReader.ReadInt32();
						        arxForm.acModel.meshData[i].meshTable.W   = fileReader.ReadInt32();
					
						        fileReader.BaseStream.Position += 4;
					        }
					
					        arxForm.acModel.shadowCount	    = fileReader.ReadInt32();

					        checkCount(fileReader, arxForm.acModel.shadowCount, 28);
					        arxForm.acModel.shadowData = new arxForm.acMeshStruct[arxForm.acModel.shadowCount];
					
					        for (int i = 0; i < arxForm.acModel.shadowCount; i++)
					        {
						        fileReader.BaseStream.Position += 8;
						        arxForm.acModel.shadowData[i].meshTable.X = fileReader.ReadInt32();
						        fileReader.BaseStream.Position += 4;
						        arxForm.acModel.shadowData[i].meshTable.Y = fileReader.ReadInt32();
						        arxForm.acModel.shadowData[i].meshTable.Z = fileReader.ReadInt32();
						        arxForm.acModel.shadowData[i].meshTable.W = fileReader.ReadInt32();
					
						        fileReader.BaseStream.Position += 4;
					        }
					
					        readCount = fileReader.ReadInt32();

					        checkCount(fileReader, readCount, 1);
					        // The vertex block length is given in bytes, so the count is that
					        // length divided by the per-vertex size; 2000 bytes at 20 each give
					        // 100 vertices. A size of 0 throws DivideByZeroException to the
					        // caller.
					        arxForm.acModel.vertCount = readCount / arxForm.acModel.vertTableSize;
				
					        arxForm.acModel.vertData = new arxForm.acVertStruct[arxForm.acModel.vertCount];		

					        for (int i = 0; i < arxForm.acModel.vertCount; i++)
					        {
						        // The per-vertex size picks the layout. Each layout starts with
						        // three Int16 positions, a two-byte gap and three Int16 normals,
						        // and has two Int16 texture coordinates after a gap. The 20-byte
						        // layout is 6 + 2 + 6 + 2 + 4.
						        switch (arxForm.acModel.vertTableSize)
						        {
							        case 20:
								        //v1
								        arxForm.acModel.vertData[i].vertex.X     = fileReader.ReadInt16();
								        arxForm.acModel.vertData[i].vertex.Y     = fileReader.ReadInt16();
								        arxForm.acModel.vertData[i].vertex.Z     = fileReader.ReadInt16();
							
								        fileReader.BaseStream.Position += 2;
							
                                        //n1
								        arxForm.acModel.vertData[i].normals.X    = fileReader.ReadInt16();
								        arxForm.acModel.vertData[i].normals.Y    = fileReader.ReadInt16();
								        arxForm.acModel.vertData[i].normals.Z    = fileReader.ReadInt16();
							
								        fileReader.BaseStream.Position   += 2;
							
								        //t1
								        arxForm.acModel.vertData[i].tVert.X      = fileReader.ReadInt16();
								        arxForm.acModel.vertData[i].tVert.Y      = fileReader.ReadInt16();
								        break;						
							        // The 24-byte layout matches the 20-byte one but has a
							        // six-byte gap after the normals instead of two.
							        case 24:
								        //v1
								        arxForm.acModel.vertData[i].vertex.X     = fileReader.ReadInt16();
								        arxForm.acModel.vertData[i].vertex.Y     = fileReader.ReadInt16();
								        arxForm.acModel.vertData[i].vertex.Z     = fileReader.ReadInt16();
							
								        fileReader.BaseStream.Position += 2;
							
                                        //n1
								        arxForm.acModel.vertData[i].normals.X    = fileReader.ReadInt16();
								        arxForm.acModel.vertData[i].normals.Y    = fileReader.ReadInt16();
								        arxForm.acModel.vertData[i].normals.Z    = fileReader.ReadInt16();
							
								        fileReader.BaseStream.Position += 6;
							
                                        //t1
								        arxForm.acModel.vertData[i].tVert.X      = fileReader.ReadInt16();
								        arxForm.acModel.vertData[i].tVert.Y      = fileReader.ReadInt16();
								        break;
							        // The 32-byte layout is the 24-byte one plus four bone-index
							        // bytes and four bone-weight bytes.
							        case 32:
								        //v1
								        arxForm.acModel.vertData[i].vertex.X     = fileReader.ReadInt16();
								        arxForm.acModel.vertData[i].vertex.Y     = fileReader.ReadInt16();
								        arxForm.acModel.vertData[i].vertex.Z     = fileReader.ReadInt16();
							
								        fileReader.BaseStream.Position += 2;					

                                        //Weird, but vert size 0x20 files need to be scaled down 2000 times.
								        arxForm.acModel.vertData[i].vertex.X     = arxForm.acModel.vertData[i].vertex.X / 2000;
								        arxForm.acModel.vertData[i].vertex.Y     = arxForm.acModel.vertData[i].vertex.Y / 2000;
								        arxForm.acModel.vertData[i].vertex.Z     = arxForm.acModel.vertData[i].vertex.Z / 2000;

								        //n1
								        arxForm.acModel.vertData[i].normals.X    = fileReader.ReadInt16();
								        arxForm.acModel.vertData[i].normals.Y    = fileReader.ReadInt16();
								        arxForm.acModel.vertData[i].normals.Z    = fileReader.ReadInt16();
							
								        fileReader.BaseStream.Position += 6;
							
                                        //t1
								        arxForm.acModel.vertData[i].tVert.X      = fileReader.ReadInt16();
								        arxForm.acModel.vertData[i].tVert.Y      = fileReader.ReadInt16();

								        //sk1
								        arxForm.acModel.vertData[i].boneNum.X    = fileReader.ReadByte();
								        arxForm.acModel.vertData[i].boneNum.Y    = fileReader.ReadByte();
								        arxForm.acModel.vertData[i].boneNum.Z    = fileReader.ReadByte();
								        arxForm.acModel.vertData[i].boneNum.W    = fileReader.ReadByte();
							
								        //sk2
								        arxForm.acModel.vertData[i].boneWgt.X    = fileReader.ReadByte();
								        arxForm.acModel.vertData[i].boneWgt.Y    = fileReader.ReadByte();
								        arxForm.acModel.vertData[i].boneWgt.Z    = fileReader.ReadByte();
								        arxForm.acModel.vertData[i].boneWgt.W    = fileReader.ReadByte();
								        break;
							        // Any other vertex size stops at the first vertex, leaving all
							        // of vertData at its defaults.
							        default:
								        MessageBox.Show("Not yet implemented!\n\nvertTableSize = " + arxForm.acModel.vertTableSize, 
                                                "Vert Read", MessageBoxButtons.OK, MessageBoxIcon.Warning);
								        return;
					
						        }
					        }

					        readCount = fileReader.ReadInt32();
					        checkCount(fileReader, readCount, 1);
					        // A face is three UInt16 indices, 6 bytes, so the byte length is
					        // divided by 6; 600 bytes give 100 faces.
					        arxForm.acModel.faceCount = readCount / 6;

					        arxForm.acModel.faceData  = new arxForm.acFaceStruct[arxForm.acModel.faceCount];		

					        // Swapping the first two indices of each face reverses the triangle's
					        // winding order.
					        for (int i = 0; i < arxForm.acModel.faceCount; i++)
					        {
                                //Faces are stored YXZ instead of XYZ, and need alteration to
                                //correctly render.
						        arxForm.acModel.faceData[i].faceIndex.Y      = fileReader.ReadUInt16();
						        arxForm.acModel.faceData[i].faceIndex.X      = fileReader.ReadUInt16();
						        arxForm.acModel.faceData[i].faceIndex.Z      = fileReader.ReadUInt16();
				
					        }			
				        }
                        else
                        {
                            MessageBox.Show("Error reading model file!", "Model Read Issue", MessageBoxButtons.OK, MessageBoxIcon.Error);
                            return;
                        }

                        arxForm.acModel.CValues = new int[5];

                        // Five count slots follow the faces. Slots 0 to 3 must be zero, and slot 4
                        // holds the skin-record count; any other non-zero slot shows its position
                        // and stops.
                        for (int i = 0; i < 5; i++)
				        {				
					        arxForm.acModel.CValues[i] = fileReader.ReadInt32();
						
					        if (arxForm.acModel.CValues[i] > 0)
					        {
						        switch (i)
						        {	
							        case 4:
								        checkCount(fileReader, arxForm.acModel.CValues[i], 19);
								        arxForm.acModel.skinData = new arxForm.acSkinStruct[arxForm.acModel.CValues[i]];
							
                                        // Skin records are a fixed 61 bytes: 9 skipped, a
                                        // bone-count byte, 9 skipped, the bone numbers, then
                                        // padding of 42 minus the count. With 4 bones that is 9 +
                                        // 1 + 9 + 4 + 38 = 61, which holds for bone counts up to
                                        // 42.
                                        for (int j = 0; j < arxForm.acModel.CValues[i]; j++)
                                        {
                                            fileReader.BaseStream.Position += 9;
								            arxForm.acModel.skinData[j].boneCount = fileReader.ReadByte();
								            fileReader.BaseStream.Position += 9;
							
								            arxForm.acModel.skinData[j].boneNo    = new byte[arxForm.acModel.skinData[j].boneCount];
							
								            for (int k = 0; k < arxForm.acModel.skinData[j].boneCount; k++)
								            {
									            arxForm.acModel.skinData[j].boneNo[k] = fileReader.ReadByte();							
								            }
							
								            fileReader.BaseStream.Position += (42 - arxForm.acModel.skinData[j].boneCount);
							            }
                                        break;
							        default:
								        MessageBox.Show("Unknown block of information!\nFound at " + (fileReader.BaseStream.Position - 4), "Unknown Block",
                                                            MessageBoxButtons.OK, MessageBoxIcon.Error);
						                return;
						        }	
					        }
				        }

				        // Eight bytes later comes the material count, checked at 6 bytes per
				        // entry: two skipped bytes and an Int32 id each.
				        fileReader.BaseStream.Position += 8;

                        arxForm.acModel.materialCount  = checkCount(fileReader, fileReader.ReadInt32(), 6);
				        arxForm.acModel.materialId     = new string[arxForm.acModel.materialCount];

                        // materialStruct.materials is replaced with one three-slot string array
                        // per material id, and the slots are left null here.
                        arxForm.materialStruct.materials = new string[arxForm.acModel.materialCount][];

                        for (int i = 0; i < arxForm.acModel.materialCount; i++)
                        {
                            arxForm.materialStruct.materials[i]  = new string[3];
                            fileReader.BaseStream.Position += 2;
                            arxForm.acModel.materialId[i]  = string.Format("{0:X4}", fileReader.ReadInt32()).PadLeft(8, '0');
                        }

                        break;
                    // The soft-body layout is a fixed order of headers and count-prefixed arrays.
                    // Each count is checked against its element size before allocation: 12 for
                    // Vector3, 1 for bytes, 4 for floats and ints, 2 for UInt16, 8 for Vector2,
                    // and 20 and 31 for the two block types.
                    case "mdl_s":
                        arxForm.acModel.softBody = 1;
                        arxForm.acModel.softMesh = new arxForm.acSoftMeshStruct();

                        // Header: two skipped bytes, an id and a type, two skipped bytes, an
                        // object id and an Int32, one skipped byte, a second id and type, two
                        // skipped bytes, and a second object id. The first count follows.
                        fileReader.BaseStream.Position  += 2;

                        arxForm.acModel.softMesh.HeaderId1 = fileReader.ReadInt32();
                        arxForm.acModel.softMesh.HeaderType1 = fileReader.ReadInt32();

                        fileReader.BaseStream.Position  += 2;

                        arxForm.acModel.softMesh.ObjectId1       = fileReader.ReadInt32();
                        arxForm.acModel.softMesh.UnknownInt   = fileReader.ReadInt32();

                        fileReader.BaseStream.Position  += 1;   

                        arxForm.acModel.softMesh.HeaderId2 = fileReader.ReadInt32();
                        arxForm.acModel.softMesh.HeaderType2 = fileReader.ReadInt32();

                        fileReader.BaseStream.Position  += 2;

                        arxForm.acModel.softMesh.ObjectId2       = fileReader.ReadInt32();
                        arxForm.acModel.softMesh.Count1    = checkCount(fileReader, fileReader.ReadInt32(), 12);

                        arxForm.acModel.softMesh.Vector3Array1 = new Vector3[arxForm.acModel.softMesh.Count1];

                        for (int i = 0; i < arxForm.acModel.softMesh.Count1; i++)
                        {
                            arxForm.acModel.softMesh.Vector3Array1[i].X = fileReader.ReadSingle();                                   
                            arxForm.acModel.softMesh.Vector3Array1[i].Y = fileReader.ReadSingle();                                   
                            arxForm.acModel.softMesh.Vector3Array1[i].Z = fileReader.ReadSingle();
                        }

                        arxForm.acModel.softMesh.Count2    = checkCount(fileReader, fileReader.ReadInt32(), 12);
                        arxForm.acModel.softMesh.Vector3Array2       = new Vector3[arxForm.acModel.softMesh.Count2];
                    
                        for (int i = 0; i < arxForm.acModel.softMesh.Count2; i++)
                        {
                            arxForm.acModel.softMesh.Vector3Array2[i].X = fileReader.ReadSingle();                                   
                            arxForm.acModel.softMesh.Vector3Array2[i].Y = fileReader.ReadSingle();                                   
                            arxForm.acModel.softMesh.Vector3Array2[i].Z = fileReader.ReadSingle();
                        }

                        arxForm.acModel.softMesh.Count3    = checkCount(fileReader, fileReader.ReadInt32(), 1);
                        arxForm.acModel.softMesh.ByteBlock3        = new byte[arxForm.acModel.softMesh.Count3];
                    
                        for (int i = 0; i < arxForm.acModel.softMesh.Count3; i++)
                        {
                            arxForm.acModel.softMesh.ByteBlock3[i] = fileReader.ReadByte();
                        }

                        arxForm.acModel.softMesh.Count4    = checkCount(fileReader, fileReader.ReadInt32(), 4);
                        arxForm.acModel.softMesh.FloatArray4        = new float[arxForm.acModel.softMesh.Count4];
                    
                        for (int i = 0; i < arxForm.acModel.softMesh.Count4; i++)
                        {
                            arxForm.acModel.softMesh.FloatArray4[i] = fileReader.ReadSingle();
                        }

                        arxForm.acModel.softMesh.Count5    = checkCount(fileReader, fileReader.ReadInt32(), 4);
                        arxForm.acModel.softMesh.FloatArray5        = new float[arxForm.acModel.softMesh.Count5];
                    
                        for (int i = 0; i < arxForm.acModel.softMesh.Count5; i++)
                        {
                            arxForm.acModel.softMesh.FloatArray5[i] = fileReader.ReadSingle();
                        }

                        arxForm.acModel.softMesh.Count6    = checkCount(fileReader, fileReader.ReadInt32(), 2);
                        arxForm.acModel.softMesh.UShortArray6       = new ushort[arxForm.acModel.softMesh.Count6];
                    
                        for (int i = 0; i < arxForm.acModel.softMesh.Count6; i++)
                        {
                            arxForm.acModel.softMesh.UShortArray6[i] = fileReader.ReadUInt16();
                        }

                        // Each 20-byte block holds two Int32 values, two Int16 values, a float and
                        // an Int32.
                        arxForm.acModel.softMesh.Count7    = checkCount(fileReader, fileReader.ReadInt32(), 20);
                        arxForm.acModel.softMesh.SoftMeshDataBlocks      = new arxForm.acSoftMeshBlock20Struct[arxForm.acModel.softMesh.Count7];
                    
                        for (int i = 0; i < arxForm.acModel.softMesh.Count7; i++)
                        {
                            arxForm.acModel.softMesh.SoftMeshDataBlocks[i].blockID = fileReader.ReadInt32();
                            arxForm.acModel.softMesh.SoftMeshDataBlocks[i].blockType = fileReader.ReadInt32();
                            arxForm.acModel.softMesh.SoftMeshDataBlocks[i].unkShort_1 = fileReader.ReadInt16();
                            arxForm.acModel.softMesh.SoftMeshDataBlocks[i].unkShort_2 = fileReader.ReadInt16();
                            arxForm.acModel.softMesh.SoftMeshDataBlocks[i].unkFloat_1 = fileReader.ReadSingle();
                            arxForm.acModel.softMesh.SoftMeshDataBlocks[i].unkID = fileReader.ReadInt32();
                        }

                        // Each 31-byte block holds two Int32 values, one byte, a float, three
                        // UInt16 and three floats. vertSpan records this 31-byte stride on the
                        // model.
                        arxForm.acModel.softMesh.Count8    = checkCount(fileReader, fileReader.ReadInt32(), 31);
                        arxForm.acModel.softMesh.SoftMeshExtendedBlocks8      = new arxForm.acSoftMeshBlock31Struct[arxForm.acModel.softMesh.Count8];
                        arxForm.acModel.softMesh.vertSpan   = 31;
                    
                        for (int i = 0; i < arxForm.acModel.softMesh.Count8; i++)
                        {
                            arxForm.acModel.softMesh.SoftMeshExtendedBlocks8[i].blockID = fileReader.ReadInt32();
                            arxForm.acModel.softMesh.SoftMeshExtendedBlocks8[i].blockType = fileReader.ReadInt32();
                            arxForm.acModel.softMesh.SoftMeshExtendedBlocks8[i].unkByte_1 = fileReader.ReadByte();
                            arxForm.acModel.softMesh.SoftMeshExtendedBlocks8[i].unkFloat_1 = fileReader.ReadSingle();
                            arxForm.acModel.softMesh.SoftMeshExtendedBlocks8[i].unkUShort_1.X = fileReader.ReadUInt16();
                            arxForm.acModel.softMesh.SoftMeshExtendedBlocks8[i].unkUShort_1.Y = fileReader.ReadUInt16();
                            arxForm.acModel.softMesh.SoftMeshExtendedBlocks8[i].unkUShort_1.Z = fileReader.ReadUInt16();
                            arxForm.acModel.softMesh.SoftMeshExtendedBlocks8[i].unkFloat_2.X = fileReader.ReadSingle();
                            arxForm.acModel.softMesh.SoftMeshExtendedBlocks8[i].unkFloat_2.Y = fileReader.ReadSingle();
                            arxForm.acModel.softMesh.SoftMeshExtendedBlocks8[i].unkFloat_2.Z = fileReader.ReadSingle();
                        }

                        arxForm.acModel.softMesh.Count9    = checkCount(fileReader, fileReader.ReadInt32(), 2);
                        arxForm.acModel.softMesh.UShortArray9       = new ushort[arxForm.acModel.softMesh.Count9];
                    
                        for (int i = 0; i < arxForm.acModel.softMesh.Count9; i++)
                        {
                            arxForm.acModel.softMesh.UShortArray9[i] = fileReader.ReadUInt16();
                        }

                        arxForm.acModel.softMesh.Count10 = checkCount(fileReader, fileReader.ReadInt32(), 8);
                        arxForm.acModel.softMesh.Vector2Array10 = new Vector2[arxForm.acModel.softMesh.Count10];
                    
                        for (int i = 0; i < arxForm.acModel.softMesh.Count10; i++)
                        {
                            arxForm.acModel.softMesh.Vector2Array10[i].X = fileReader.ReadSingle();
                            arxForm.acModel.softMesh.Vector2Array10[i].Y = fileReader.ReadSingle();
                        }

                        arxForm.acModel.softMesh.Count11    = checkCount(fileReader, fileReader.ReadInt32(), 4);
                        arxForm.acModel.softMesh.IntArray11        = new int[arxForm.acModel.softMesh.Count11];
                    
                        for (int i = 0; i < arxForm.acModel.softMesh.Count11; i++)
                        {
                            arxForm.acModel.softMesh.IntArray11[i] = fileReader.ReadInt32();
                        }

                        // Counts 12 and 13 have no known element layout. A non-zero value only
                        // raises a notice and nothing is skipped for it, so the trailing fields
                        // are read straight after the count.
                        arxForm.acModel.softMesh.Count12 = fileReader.ReadInt32();

                        if (arxForm.acModel.softMesh.Count12 > 0)
                        {
                            MessageBox.Show("Count 12 greater than zero!", "Warning",
                                            MessageBoxButtons.OK, MessageBoxIcon.Information);
                        }

                        arxForm.acModel.softMesh.Count13 = fileReader.ReadInt32();

                        if (arxForm.acModel.softMesh.Count13 > 0)
                        {
                            MessageBox.Show("Count 13 greater than zero!", "Warning",
                                            MessageBoxButtons.OK, MessageBoxIcon.Information);
                        }

                        // The record ends with a skipped byte, a final object id and another
                        // skipped byte.
                        fileReader.BaseStream.Position += 1;   

                        arxForm.acModel.softMesh.ObjectId3 = fileReader.ReadInt32();

                        fileReader.BaseStream.Position += 1;                      
                        break;
                };
            }
            finally
            {
                fileReader.Close();
                fileStream.Close();
            }
        }

        /// <summary>
        /// Reads the bones of a skeleton record into a new arxForm.skeletonStruct array. A first
        /// pass scans forward for each bone's type marker to find where each bone starts. A second
        /// pass reads the id, link, parent and a 4x4 matrix at each found position. Exceptions,
        /// including running off the end of the file while scanning, reach the caller after the
        /// file is closed.
        /// </summary>
        internal static void readSkeleton(TreeNode tNode)
        {
            byte boneFlag;
            int skCount;
            long dataOffset;
            long[] bonePointers;
            string boneTypeStr = "", strPath = "", last32Check = "", fileExt = "";
            string[] splitString = {","};

            fileExt = common.returnExtension(tNode);

            strPath = arxForm.tempDir + "\\" + tNode.Parent.Parent.Parent.Text + "\\"
                                    + tNode.Parent.Parent.Text + "." + fileExt;

            string[] parsedNode = tNode.Tag.ToString().Split(splitString, StringSplitOptions.None);

            dataOffset = Convert.ToInt64(parsedNode[2]);

            FileStream fileStream = new FileStream(strPath, FileMode.Open, FileAccess.Read, FileShare.None);
            BinaryReader fileReader = new BinaryReader(fileStream);
            
            try
            {
                // The bone count sits 15 bytes past the record offset and is checked at 4 bytes
                // per bone before the arrays are allocated.
                fileReader.BaseStream.Position  = (dataOffset + 15);
                skCount                         = checkCount(fileReader, fileReader.ReadInt32(), 4);
                arxForm.skeletonStruct          = new arxForm.acSkeletonStruct[skCount];

                bonePointers                    = new long[skCount];

                // The scan reads an Int32 and, if it is not the marker, steps back three bytes and
                // reads again, moving one byte at a time until the marker's four bytes match. Each
                // bone's scan starts where the previous marker ended.
                for (int i = 0; i < skCount; i++)
                {
                    last32Check = string.Format("{0:X4}", fileReader.ReadInt32()).PadLeft(8, '0');

                    while (last32Check != "95741049")
                    {
                        fileReader.BaseStream.Position -= 3;
                        last32Check = string.Format("{0:X4}", fileReader.ReadInt32()).PadLeft(8, '0');
                    }

                    // The pointer lands four bytes before the marker, on the bone id. A marker
                    // read ending at 204 covers bytes 200 to 203 and yields the pointer 196.
                    bonePointers[i] = (fileReader.BaseStream.Position - 8);
                }

                int m = 0;

                // m follows the order of bonePointers, so skeletonStruct keeps the order in which
                // the markers appear in the file.
                foreach (long readOffset in bonePointers)
                {
                    fileReader.BaseStream.Position = readOffset;
                        // Each bone begins with its id, the type marker and a link id, all kept as
                        // eight-digit hex strings.
                        arxForm.skeletonStruct[m].boneID    = string.Format("{0:X4}", fileReader.ReadInt32()).PadLeft(8, '0');
				        boneTypeStr                         = string.Format("{0:X4}", fileReader.ReadInt32()).PadLeft(8, '0');
				        arxForm.skeletonStruct[m].linkTo    = string.Format("{0:X4}", fileReader.ReadInt32()).PadLeft(8, '0');
				
				        if (boneTypeStr == "95741049")
				        {					
					        boneFlag = fileReader.ReadByte();
					
					        // Flag 3 marks a root bone with no parent id in the data; any other
					        // value is followed by the parent's id.
					        if (boneFlag == 0x03)
					        {
						        arxForm.skeletonStruct[m].parent    = "ROOT";
					        }
					        else
					        {
						        arxForm.skeletonStruct[m].parent    = string.Format("{0:X4}", fileReader.ReadInt32()).PadLeft(8, '0');
					        }
					
					        // A second flag of 2 means four extra bytes come before the matrix.
					        boneFlag = fileReader.ReadByte();
					
					        if (boneFlag == 0x02)
					        {
						        fileReader.BaseStream.Position      += 4;
					        }
				
                            // The matrix is 16 floats (64 bytes) in row order, M11 through M44.
                            arxForm.skeletonStruct[m].boneMatrix.M11    = fileReader.ReadSingle();
				            arxForm.skeletonStruct[m].boneMatrix.M12    = fileReader.ReadSingle();
				            arxForm.skeletonStruct[m].boneMatrix.M13    = fileReader.ReadSingle();
				            arxForm.skeletonStruct[m].boneMatrix.M14    = fileReader.ReadSingle();

				            arxForm.skeletonStruct[m].boneMatrix.M21    = fileReader.ReadSingle();
				            arxForm.skeletonStruct[m].boneMatrix.M22    = fileReader.ReadSingle();
				            arxForm.skeletonStruct[m].boneMatrix.M23    = fileReader.ReadSingle();
				            arxForm.skeletonStruct[m].boneMatrix.M24    = fileReader.ReadSingle();

				            arxForm.skeletonStruct[m].boneMatrix.M31    = fileReader.ReadSingle();
				            arxForm.skeletonStruct[m].boneMatrix.M32    = fileReader.ReadSingle();
				            arxForm.skeletonStruct[m].boneMatrix.M33    = fileReader.ReadSingle();
				            arxForm.skeletonStruct[m].boneMatrix.M34    = fileReader.ReadSingle();

				            arxForm.skeletonStruct[m].boneMatrix.M41    = fileReader.ReadSingle();
				            arxForm.skeletonStruct[m].boneMatrix.M42    = fileReader.ReadSingle();
				            arxForm.skeletonStruct[m].boneMatrix.M43    = fileReader.ReadSingle();
				            arxForm.skeletonStruct[m].boneMatrix.M44    = fileReader.ReadSingle();
				        }
				        else
				        {
                            // The reported position is the start of the link id just read.
                            // Returning here leaves this entry and all later entries of
                            // skeletonStruct at their defaults.
                            MessageBox.Show("Skeleton error at " + (fileReader.BaseStream.Position - 4), 
                                                "Skeleton Error", MessageBoxButtons.OK, MessageBoxIcon.Error);                    
					        return;
				        }

                    m++;
                }
            }
            finally
            {
                fileReader.Close();
                fileStream.Close();
            }
        }
    }
}
