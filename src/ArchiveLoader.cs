/*
 * Reads the archive files behind a TreeView and extracts resources from them. readForge parses a
 * forge file's index and name table into arxForm.fileStructs, and readDatafile lists a datafile's
 * entries into arxForm.dataStructs or adds one node for a single raw resource. expandDatafile
 * joins a datafile's compressed collections into one .pop file under arxForm.tempDir. The
 * per-resource readers find that extracted file from the node's ancestors, seek to a byte offset
 * held in the node's comma-separated Tag, and fill static fields on arxForm; findMaterial chains
 * material, material-info and texture nodes by hex ID and calls createDDS for each texture file
 * that does not exist yet. The wait form is updated only when arxForm.preLoad is false, and the
 * three file-level readers report errors in message boxes, while readMaterial, readModel,
 * readSkeleton and findMaterial only use try/finally, so their exceptions reach the caller.
 */
using System;
using System.IO;
using System.Windows.Forms;

namespace ARchive_neXt
{
    /// <summary>
    /// Holds no state of its own: every method is static and writes its results to arxForm's static
    /// fields, to TreeNode properties or to files under arxForm.tempDir, so callers read arxForm
    /// after a call rather than a return value, except for createDDS and findMaterial.
    /// </summary>
    internal class ArchiveLoader
    {
        /// <summary>
        /// Creates POP DDS texture in temp folder
        /// </summary>
        /// <param name="tNode">Target DDS node</param>
        internal static string createDDS(TreeNode tNode)
        {
            bool errFound = false;         // Flags a texture that could not be read
            bool mipsTruncated = false;    // Flags truncation of mipmap levels
            byte[] imageBytes = {};        // Image Byte array
            int texWidth = 0;              // texture width
            int texHeight = 0;             // texture height
            int texSize = 0;               // texture size
            int texCompression = 0;        // texture compression type
            int texMipMaps = 0;            // texture mipmap count
            long imageStreamPointer = 0;   // Image Stream read pointer
            string fileExt, srcFile, desFile;
            string[] ddsMagic = {"D", "D", "S", " "};  // DDS magic
            string[] compType = {"D", "X"};            // compression type string
            string[] infoParse = new string[] { ","};

            // The extension returned here only builds the source path below, so it has to match
            // the extension the extracted file was saved with.
            fileExt = common.returnExtension(tNode);

            TreeNode rootNode = common.returnRoot(tNode);
            
            // For a Tag such as "x,DDS,4096" the output file is named tNode.Text + ".DDS" and
            // header reading starts at 4096 + 10 = 4106.
            infoParse = tNode.Tag.ToString().Split(infoParse, StringSplitOptions.None);
            // The great-grandparent's text names the temp subfolder and the grandparent's text
            // names the extracted file; on a node less than three levels deep one of the Parent
            // steps is null and this throws.
            srcFile = arxForm.tempDir + "\\" + tNode.Parent.Parent.Parent.Text + "\\" + tNode.Parent.Parent.Text + "." + fileExt;
            // The DDS is written into the same temp subfolder as its source and named after the
            // texture node itself, not after the file it came from.
            desFile = arxForm.tempDir + "\\" + tNode.Parent.Parent.Parent.Text + "\\" + tNode.Text + "." + infoParse[1];
            // This conversion runs before the try, so a non-numeric offset or a Tag with fewer
            // than three parts throws to the caller instead of being shown in a message box.
            imageStreamPointer = Convert.ToInt64(infoParse[2]);

            // get texture info from file
            FileStream imgStream = new FileStream(srcFile, FileMode.Open, FileAccess.Read, FileShare.None);
            // The stream above is opened with FileShare.None, so opening fails while any other
            // handle on the same file is open; findMaterial closes its own handle before it calls
            // this method for that reason.
            BinaryReader imgReader = new BinaryReader(imgStream);
            try
            {
                // Layout from offset + 10: width, height, 4 skipped bytes, compression code, 8
                // skipped, mip count, 43 skipped, then the data size and the data itself; the
                // skips change Position without reading.
                imgReader.BaseStream.Position = imageStreamPointer + 10;
                texWidth = imgReader.ReadInt32();
                texHeight = imgReader.ReadInt32();
                imgReader.BaseStream.Position += 4;
                texCompression = imgReader.ReadInt32();
                imgReader.BaseStream.Position += 8;
                texMipMaps = imgReader.ReadInt32();
                imgReader.BaseStream.Position += 43;
                texSize = imgReader.ReadInt32();
                // Rejects a negative size or one larger than the bytes left after the size field,
                // so ReadBytes never allocates more than the file could hold; the throw is
                // reported by the catch below like any other read error.
                if (!fitsStream(imgReader, texSize, 1))
                {
                    throw new InvalidDataException("Texture size " + texSize + " exceeds the image data.");
                }
                imageBytes = imgReader.ReadBytes(texSize);
            }
            catch (Exception ex)
            {
                // The flag stops the method before any output file is created, so no empty or
                // half-written DDS is left for the File.Exists check in findMaterial to find.
                errFound = true;
                MessageBox.Show("Error reading the image file!\n\n" + ex.Message + "\n\n" + ex.StackTrace,
                    "Image Read Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            
            // The reader and stream are closed outside the try, so the source is released on both
            // the success and the error path before the output is created.
            imgReader.Close();
            imgStream.Close();

            // no texture file and no new Tag for a texture that could not be read
            if (errFound)
            {
                // findMaterial stores this empty string as the slot's result, so callers get ""
                // rather than a path for a texture that could not be read.
                return "";
            }

            // write image file
            if (!mipsTruncated)
            // No truncation of mip maps
            {
                // FileMode.Create truncates any DDS of the same name left by an earlier call, so
                // the file always holds exactly one header and one payload.
                FileStream desStream = new FileStream(desFile, FileMode.Create, FileAccess.Write, FileShare.None);
                BinaryWriter desWriter = new BinaryWriter(desStream);
                // The header is written in DDS field order, which puts height before width even
                // though the source stores width first; the whole payload size goes into the
                // pitch/linear-size field and the mip count is copied unchanged.
                try
                {
                    // Write DDS Header
                    // DDS Tag 
                    for (int i = 0; i < ddsMagic.Length; i++)
                    {
                        // Convert.ToChar of a one-letter string gives that letter, and
                        // BinaryWriter's default UTF-8 encoding writes an ASCII letter as one
                        // byte, so the magic takes four bytes.
                        desWriter.Write(Convert.ToChar(ddsMagic[i]));
                    }

                    // DDS_Size
                    desWriter.Write(124);

                    // DDS_Flags
                    desWriter.Write(659463);

                    // DDS_Height
                    desWriter.Write(texHeight);

                    // DDS_Width
                    desWriter.Write(texWidth);

                    // DDS_Pitch/LinearSize
                    desWriter.Write(texSize);

                    // DDS_Depth
                    desWriter.Write(0);

                    // mipMapCount
                    desWriter.Write(texMipMaps);

                    // 11 DWORDS of blank to end DDS_Header
                    for (int i = 0; i < 11; i++)
                    {
                        // These eleven zero DWORDs are the reserved area, 44 bytes, which bring
                        // the header to 72 bytes after the magic.
                        desWriter.Write(0);
                    }

                    // DDSPF_DWSIZE
                    desWriter.Write(32);

                    // DDS_PixelFlags
                    if (texCompression == 0 || texCompression == 7)
                    {
                        // DDPF_RGB (uncompressed)
                        desWriter.Write(64);
                    }
                    else
                    {
                        // DDPF_FOURCC
                        desWriter.Write(4);
                    }

                    // DDS_FourCC - Write 4char representing DXT Compression
                    compType = common.returnDXT(texCompression);
                    // common.returnDXT turns the compression code into the FourCC strings, and
                    // each element is written as one character; four one-letter elements fill the
                    // four-byte FourCC field that keeps the later fields at their offsets. Codes 0
                    // and 7 were flagged as uncompressed RGB just above, any other code as FourCC.
                    for (int i = 0; i < compType.Length; i++)
                    {
                        desWriter.Write(Convert.ToChar(compType[i]));
                    }

                    // MipMapLevels, etc - 5 DWORDs of blank.
                    for (int i = 0; i < 5; i++)
                    {
                        // With the size, flags and FourCC DWORDs these five zeros complete a
                        // 32-byte pixel-format block.
                        desWriter.Write(0);
                    }

                    // DXT Flags
                    desWriter.Write(4198408);

                    // Remaining blank DXT heeder data
                    for (int i = 0; i < 4; i++)
                    {
                        // The field before this loop and these four zeros make the last 20 bytes:
                        // 28 bytes of size through mip count, 44 reserved, 32 of pixel format and
                        // 20 here give the 124 declared in DDS_Size, provided the FourCC came out
                        // as four bytes. The texture bytes then follow the 128-byte header
                        // unchanged.
                        desWriter.Write(0);
                    }

                    // Write actual image data
                    // Compressed data
                    desWriter.Write(imageBytes);
                }
                catch (Exception ex)
                {
                    // A write error is shown here and not rethrown, and execution goes on to flush
                    // and close the writer and to update the Tag.
                    MessageBox.Show("Error writing the image file!\n\n" + ex.Message + "\n\n" + ex.StackTrace,
                        "Image Write Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                
                // Flushing before Close makes sure the BinaryWriter's output reaches the
                // FileStream before both are closed in writer-then-stream order.
                desWriter.Flush();
                desWriter.Close();
                desStream.Close();
            }

            // Update Tag with texture filename
            tNode.ImageKey = tNode.Tag.ToString();
            // The original Tag string moves to ImageKey before it is overwritten; the new Tag
            // holds the parent node's Name and the DDS path separated by a comma, so index 1 now
            // holds a full path instead of an extension.
            tNode.Tag = tNode.Parent.Name + "," + desFile;
            return desFile;
        }


        /// <summary>
        /// Expands datafile and updates node tags
        /// </summary>
        /// <param name="strPath">Source datafile</param>
        /// <param name="tNode">Datafile node</param>
        internal static void expandDatafile(string strPath, TreeNode tNode)
        {
            // Joins every compressed collection that starts at the node's data pointer into one
            // .pop file under tempDir\<parent text>, then marks the node as expanded with Tag = 0,
            // Name = "pop" and its first child removed. One decompressor instance serves all
            // blocks of all collections.
            ArchiveX.Archive_XLZO lzo = new ArchiveX.Archive_XLZO();

            int pgMark;
            long dataPointer;
            string signature = "";
            string fileName = "";
            // Declared outside the try so the catch can close the output of a collection that
            // failed partway through.
            FileStream outStream = null;

            string[] infoParse = new string[] { ","};
            infoParse = tNode.Tag.ToString().Split(infoParse, StringSplitOptions.None);
            // Index 0 of the Tag is the decimal byte offset of the entry; the conversion runs
            // before the try, so a bad value throws to the caller.
            dataPointer = Convert.ToInt64(infoParse[0]);

            // FileShare.Read lets other readers keep the datafile open during expansion, unlike
            // the FileShare.None readers elsewhere in this class.
            FileStream datStream = new FileStream(strPath, FileMode.Open, FileAccess.Read, FileShare.Read);
            BinaryReader datReader = new BinaryReader(datStream);

            // update wait form if not preloading tree
            if (!arxForm.preLoad)
            {
                // update wait form message
                arxWaiting.updateMessageLabel("Decompressing datafile ...");
            }

            try
            {
                // Move to LZO Header
                datReader.BaseStream.Position = dataPointer + 440;
                // The collection header is looked for 440 bytes past the entry pointer. Eight
                // bytes are read as a little-endian Int64 and compared as uppercase hex text
                // padded to 16 digits, so the byte order in the file is the reverse of the digits
                // in the literal.
                signature = string.Format("{0:X8}", datReader.ReadInt64()).PadLeft(16, '0');
                if (signature != "1004FA9957FBAA33")
                {
                    // close wait form if not preloading tree
                    if (!arxForm.preLoad)
                    {
                        // Close runs on the wait form's own thread through Invoke; the form is
                        // then disposed and the shared field set to null, so the progress code
                        // elsewhere that checks waitForm != null skips it.
                        arxForm.waitForm.Invoke(new Action(arxForm.waitForm.Close));
                        arxForm.waitForm.Dispose();
                        arxForm.waitForm = null;
                    }

                    // Closed here because the return below skips the Close calls at the end of the
                    // method.
                    datReader.Close();
                    datStream.Close();

                    MessageBox.Show("This is not a compressed DATAFILE, and its contents are unknown.",
                        "Not a Compressed DATAFILE", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    return;
                }

                // Collections follow one another in the file; each pass decodes one and reads the
                // next 8 bytes, and the loop ends at the first 8 bytes that do not match the
                // signature.
                while (signature == "1004FA9957FBAA33") // Found LZO Header, start decoding.
                {
                    // Skip LZO Header Tag (Fxxx)
                    datReader.BaseStream.Position += 2;

                    // After the 2-byte tag the collection header holds a mode byte, which is
                    // passed to Decompress for every block of this collection, two 16-bit fields,
                    // and the signed 16-bit block count.
                    byte mode = datReader.ReadByte();
                    Int16 ukn1 = datReader.ReadInt16();
                    Int16 ukn2 = datReader.ReadInt16();
                    Int16 colCount = datReader.ReadInt16();
                    // Each table entry is two UInt16 values, 4 bytes, so the count must fit that
                    // many 4-byte items in the rest of the file; a negative count also fails, and
                    // the throw is reported by the catch.
                    if (!fitsStream(datReader, colCount, 4))
                    {
                        throw new InvalidDataException("Block count " + colCount + " exceeds the datafile.");
                    }

                    ushort[] blockSize = new ushort[colCount];
                    ushort[] blockRaw = new ushort [colCount];

                    // Get block sizes for collection
                    for (int i = 0; i < colCount; i++)
                    {
                        // Pairs are stored raw size first, then stored size; both are unsigned
                        // 16-bit, so a block is at most 65535 bytes either way.
                        blockRaw[i] = datReader.ReadUInt16();
                        blockSize[i] = datReader.ReadUInt16();
                    }

                    // Only the first collection takes the node text as its name; later collections
                    // keep it, so all collections of the datafile go to the same .pop file.
                    if (fileName == "")
                    {
                        fileName = tNode.Text;
                    }

                    // Clean up file name
                    fileName = common.returnFilename(fileName);

                    // Export to Temp Folder
                    string outFile = arxForm.tempDir + "\\" + tNode.Parent.Text + "\\"
                        + fileName + ".pop";

                    // The temp subfolder is named after the parent node's text, the same
                    // great-grandparent folder the resource readers build their source paths from.
                    if (!Directory.Exists(arxForm.tempDir + "\\" + tNode.Parent.Text))
                    {
                        Directory.CreateDirectory(arxForm.tempDir + "\\" + tNode.Parent.Text);
                    }

                        // Reset progress meter
                        pgMark = 0;
                    
                    // Decompress blocks
                    outStream = new FileStream(outFile, FileMode.Append, FileAccess.Write, FileShare.None);
                    // The stream above opens with FileMode.Append, so each collection is added
                    // after the previous one, and output is also added after whatever a .pop file
                    // of that name already held.
                    BinaryWriter outWriter = new BinaryWriter(outStream);
                    for (int i = 0; i < colCount; i++)
                    {
                        byte[] outBytes;
                        // Each block starts with a 4-byte value followed by blockSize[i] stored
                        // bytes; reading both leaves the reader at the next block.
                        int cSize = datReader.ReadInt32();
                        byte[] inBytes = datReader.ReadBytes(blockSize[i]);

                        // Equal stored and raw sizes mean the block is kept as is; otherwise it is
                        // decompressed with the collection mode and the expected raw size.
                        // Example: stored 0x1200 and raw 0x8000 goes through Decompress, stored
                        // 0x8000 and raw 0x8000 is copied.
                        if (blockSize[i] != blockRaw[i])
                        {
                            outBytes = lzo.Decompress(mode, inBytes, blockRaw[i]);
                        }
                        else
                        {
                            outBytes = inBytes; // Uncompressed data
                        }

                        // Output is written in table order, so the .pop file is the blocks of
                        // every collection laid end to end.
                        outWriter.Write(outBytes);

                        // Update progress meter
                        if (arxForm.pgMeter)
                        {
                            pgMark++;
                            // The meter is updated every pgRefresh blocks and not on the last
                            // block, on a 0 to 360 scale: block 50 of 200 gives 50 / 200 * 360 =
                            // 90.
                            if (pgMark == arxForm.pgRefresh && !(i + 1  == colCount))
                            {
                                int intState = (int)((double)(i + 1) / (double)colCount * 360);
                                
                                // The wait form can already be gone, for example when the
                                // not-compressed branch above cleared the field, so the update is
                                // skipped when it is null.
                                if (arxForm.waitForm != null)
                                {
                                    arxWaiting.updateProgress(intState);
                                }
                                // pgMark was reset to zero before this collection's blocks, so the
                                // counter and the 0 to 360 scale both restart for each collection.
                                pgMark = 0;
                            }
                        }
                    }
                    

                    // Check for more collections
                    signature = string.Format("{0:X8}", datReader.ReadInt64()).PadLeft(16, '0');

                    // The next signature was read before this close; if fewer than 8 bytes remain,
                    // ReadInt64 throws and the catch closes outStream instead, and the node is not
                    // marked as expanded.
                    outWriter.Flush();
                    outWriter.Close();
                    outStream.Close();
                }

                // Finished posting POP files
                // Update Tag - signals that node was decompressed
                tNode.Tag = 0;

                // Convert node name to POP - allows LZO check to find actual file
                tNode.Name = "pop";

                // Remove LZO header page
                tNode.Nodes.RemoveAt(0);
            }
            catch (Exception ex)
            {
                // close the output of a collection that failed midway
                if (outStream != null)
                {
                    outStream.Close();
                }

                // Any failure, including RemoveAt on a node with no children after Tag and Name
                // have already changed, ends here; it is shown and not rethrown.
                MessageBox.Show("Error expanding DATAFILE\n\n" + ex.Message + "\n\n" + ex.StackTrace,
                    "DATAFILE Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            
            // Reached after both success and error; only the not-compressed branch returns early,
            // and it closes these itself.
            datReader.Close();
            datStream.Close();
        }

        /// <summary>
        /// Finds material data associated with Mesh and calls DDS creator
        /// </summary>
        /// <param name="tNode">Target Mesh</param>
        internal static string[] findMaterial(TreeNode tNode)
        {
            // Resolves up to three texture files for a mesh node and returns one string per slot:
            // a DDS path, "NULL" for a reference that could not be resolved, "00000000" for an
            // empty slot, or "" when createDDS could not read the texture. Along the way it sets
            // arxTexSetName, arxMatInfoName and arxTexMapName on arxForm.
            long infoPointer;
            string srcFile, texFile, materialID, fileExt;
            // Every slot starts as "NULL", so a mesh whose material node is not found returns
            // three "NULL" entries.
            string[] matList = { "NULL", "NULL", "NULL" };
            string[] infoParse = new string[] { "," };
            // Runs parallel to matList; an element is set only where a texture node was found and
            // the slot took that node's text.
            TreeNode[] textureNodes = new TreeNode[3];

            fileExt = common.returnExtension(tNode);
            TreeNode rootNode = common.returnRoot(tNode);

            // Every offset read below, including those taken from the material and material-info
            // nodes' Tags, is applied to this one open file of the mesh.
            srcFile = arxForm.tempDir + "\\" + tNode.Parent.Parent.Parent.Text + "\\" + tNode.Parent.Parent.Text + "." + fileExt;

            // Get Material ID
            infoParse = tNode.Tag.ToString().Split(infoParse, StringSplitOptions.None);
            // The material ID lies 14 bytes past the mesh record's offset.
            infoPointer = Convert.ToInt64(infoParse[2]) + 14;
            FileStream thisStream = new FileStream(srcFile, FileMode.Open, FileAccess.Read, FileShare.None);
            BinaryReader thisReader = new BinaryReader(thisStream);
            try
            {
                thisReader.BaseStream.Position = infoPointer;

                // IDs are compared as 8-digit uppercase hex text, the form Nodes.Find matches
                // against node Names: 0x1A2B formats as "1A2B" and pads to "00001A2B", while -1
                // already gives "FFFFFFFF".
                materialID = string.Format("{0:X4}", thisReader.ReadInt32()).PadLeft(8, '0');
                // With true, Find searches every descendant of the root node by Name and can
                // return several nodes; only the first match is used here and below.
                TreeNode[] foundNodes = rootNode.Nodes.Find(materialID, true);
                if (foundNodes.Length != 0) // Found material node  
                {
                    arxForm.arxTexSetName = foundNodes[0].Text;

                    // Read info pointer for material node
                    infoParse = foundNodes[0].Tag.ToString().Split(',');
                    // The material's three references are consecutive Int32 values starting 10
                    // bytes past its record.
                    infoPointer = Convert.ToInt64(infoParse[2]) + 10;
                    thisReader.BaseStream.Position = infoPointer;
                    for (int i = 0; i < 3; i++)
                    {
                        matList[i] = string.Format("{0:X4}", thisReader.ReadInt32()).PadLeft(8, '0');
                    }

                    // Placeholder label of the first reference's hex ID; it is replaced by the
                    // node text when that reference resolves.
                    arxForm.arxMatInfoName = matList[0] + " - ";

                    for (int i = 0; i < 3; i++) // Read three node listings
                    {
                        // A zero reference stays "00000000" and is skipped again in the texture
                        // pass below, so it comes back unchanged.
                        if (matList[i] != "00000000" && matList[i] != "NULL")
                        // Node is not zero or null
                        {
                            foundNodes = rootNode.Nodes.Find(matList[i], true);
                            if (foundNodes.Length != 0)
                            // Found node listing
                            {
                                if (i == 0)
                                // Set current pane for material information
                                {
                                    arxForm.arxMatInfoName = foundNodes[0].Text;
                                }

                                // The parent text is compared in lower case, so any capitalisation
                                // of "Material Info" selects the indirect path.
                                if (foundNodes[0].Parent.Text.ToLower() == "material info")
                                {
                                    // Read info pointer for material info node
                                    infoParse = foundNodes[0].Tag.ToString().Split(',');
                                    // In a material-info record the texture reference sits 96
                                    // bytes past its offset; it replaces the slot's ID and is
                                    // looked up in the next step.
                                    infoPointer = Convert.ToInt64(infoParse[2]) + 96;
                                    thisReader.BaseStream.Position = infoPointer;
                                    matList[i] = string.Format("{0:X4}", thisReader.ReadInt32()).PadLeft(8, '0');

                                    if (i == 0)
                                    // Set current pane for texture map
                                    {
                                        // Placeholder texture label set only for slot 0; it is
                                        // overwritten when the texture node is found.
                                        arxForm.arxTexMapName = matList[0] + " - ";
                                    }
                                }

                                // Get material node for texture
                                foundNodes = rootNode.Nodes.Find(matList[i], true);
                                // When the slot did not go through a material-info node, this
                                // second Find repeats the first lookup and returns the same node,
                                // so the slot takes that node's text.
                                if (foundNodes.Length != 0)
                                {
                                    if (i == 0)
                                    {
                                        arxForm.arxTexMapName = foundNodes[0].Text;
                                    }
                                    matList[i] = foundNodes[0].Text;
                                    textureNodes[i] = foundNodes[0];
                                }
                                else
                                {
                                    matList[i] = "NULL";
                                }
                            }
                            else
                            {
                                matList[i] = "NULL";
                            }
                        }
                    }
                }
            }
            finally
            {
                // Closed before the texture pass because createDDS opens source files with
                // FileShare.None and would fail on a file still held here; exceptions from the
                // reads above still reach the caller after this runs.
                thisReader.Close();
                thisStream.Close();
            }

            // Slots still holding a name here always have their textureNodes entry set, because a
            // slot only keeps a name when its node was found.
            for (int i = 0; i < 3; i++)  // locate each texture file and build DDS if it does not exist
            {
                if (matList[i] != "NULL" && matList[i] != "00000000")
                {
                    // The existence check looks for <name>.DDS in the temp subfolder given by the
                    // texture node's great-grandparent, so a DDS made on an earlier call is reused
                    // without reading the source again.
                    texFile = arxForm.tempDir + "\\" + textureNodes[i].Parent.Parent.Parent.Text + "\\" + matList[i] + ".DDS";
                    if (!File.Exists(texFile))
                    {
                        // createDDS returns the written path or "", and it also rewrites that
                        // texture node's Tag and ImageKey.
                        matList[i] = createDDS(textureNodes[i]);
                    }
                    else
                    {
                        matList[i] = texFile;
                    }
                }
            }

            return matList;
        }
        
        /// <summary>
        /// Reads POP Datafile information and adds nodes
        /// </summary>
        /// <param name="strPath">Datafile path</param>
        /// <param name="tNode">Datafile Node (for nesting)</param>
        internal static void readDatafile(string strPath, TreeNode tNode)
        {
            // Lists the contents of a datafile under tNode or into arxForm.dataStructs. A leading
            // 16-bit count of zero marks a single raw resource, added as one child node whose
            // context menu depends on its 4-character type; any other count is read as a directory
            // of entries. Read errors and a missing file are shown in message boxes and not
            // thrown.
            var picTest = tNode.ImageIndex;

            // Check for Datafile
            if (File.Exists(strPath))
            {
                int pgMark;
                Int16 entryCount;

                // Opened with FileShare.None, so this fails while another handle on the datafile
                // is open.
                FileStream datStream = new FileStream(strPath, FileMode.Open, FileAccess.Read, FileShare.None);
                BinaryReader datReader = new BinaryReader(datStream);

                // update wait form if not preloading tree
                if (!arxForm.preLoad)
                {
                    // update wait form message
                    arxWaiting.updateMessageLabel("Reading datafile information ...");
                }
                
                
                try
                {
                    // Check for raw texture
                    entryCount = datReader.ReadInt16();
                    // Zero selects the raw-resource path; any other value is the number of
                    // directory entries.
                    if (entryCount == 0)
                    {
                        ContextMenuStrip cmSave;
                        string resourceType = "";
                        string[] fileSplitter = new String[] {"\\", "."};

                        TreeNode newParent = tNode;
                        
                        for (int i = 0; i < 4; i++)
                        {
                            // The four characters are decoded with the reader's default UTF-8
                            // encoding and become both the new node's Name and its Tag.
                            resourceType = resourceType + datReader.ReadChar();
                        }

                        // Splitting on backslash and dot makes the second-to-last part the file
                        // name without its extension: "C:\tmp\foo.dat" gives C:, tmp, foo and dat,
                        // so the node text is "foo".
                        string[] pathParts = strPath.Split(fileSplitter, StringSplitOptions.None);

                        // set extension by header id
                        newParent.Nodes.Add(resourceType, pathParts[pathParts.Length - 2]);
                        newParent.LastNode.Tag = resourceType;

                        // set context menu
                        switch (newParent.LastNode.Name)
                        {
                            // The switch is on the new node's Name, which is the type code just
                            // read; any code not listed here gets the generic export menu.
                            case "DDS":
                                cmSave = arxForm.arxImages;
                                break;
                            case "MDL":
                            case "MDL_2":
                                cmSave = arxForm.arxModels;
                                break;
                            case "SKEL":
                                cmSave = arxForm.arxSkeletons;
                                break;
                            default:
                                cmSave = arxForm.arxExport;
                                break;
                        }
                        newParent.LastNode.ContextMenuStrip = cmSave;
                    }
                    else
                    {
                        byte comFlag; // 01 if LZO compressed

                        // If there is a progress meter, reset
                        pgMark = 0;

                        // counter for unnamed files
                        int unnamedCount = 0;

                        // check for compression
                        switch (entryCount)
                        {
                            // Uncompressed
                            default:
                                // Get File Information
                                string[] fileID = new string[entryCount];
                                // Replaces any previous listing. A negative entry count makes the
                                // array allocations here throw, and the catch reports it.
                                arxForm.dataStructs = new arxForm.acDataStruct[entryCount];
                                for (int i = 0; i < entryCount; i++)
                                {
                                    // First pass over an ID table of 8-byte entries: each ID is
                                    // kept as 8-digit hex, and fileID[i] is paired with the i-th
                                    // variable-length record read in the second pass.
                                    fileID[i] = string.Format("{0:X4}", datReader.ReadInt32()).PadLeft(8, '0');
                                    datReader.BaseStream.Position += 4; // Skip unknown DWORD (all 0)
                                    
                                    // Update progress meter
                                    if (arxForm.pgMeter)
                                    {
                                        // Both passes advance the same pgMark counter on the 0 to
                                        // 360 scale: entry 30 of 120 shows 30 / 120 * 360 = 90.
                                        pgMark++;
                                        if (pgMark == arxForm.pgRefresh && !(i + 1  == entryCount))
                                        {
                                            int intState = (int)((double)(i + 1) / (double)entryCount * 360);
                                            
                                            if (arxForm.waitForm != null)
                                            {
                                                arxWaiting.updateProgress(intState);
                                            }
                                            pgMark = 0;
                                        }
                                    }
                                }

                                // Get file name, type, and data pointers
                                for (int i = 0; i < entryCount; i++)
                                {
                                    // Second-pass record layout: Int32 data ID, Int32 data size,
                                    // Int32 name length, the name characters, a flag byte, an
                                    // optional extra table, then the data itself.
                                    arxForm.dataStructs[i] = new arxForm.acDataStruct();
                                    arxForm.dataStructs[i].dsFileID = fileID[i];
                                    arxForm.dataStructs[i].dsDataID = datReader.ReadInt32();
                                    arxForm.dataStructs[i].dsDataSize = datReader.ReadInt32();
                                    arxForm.dataStructs[i].dsFileNameSize = datReader.ReadInt32();
                                    arxForm.dataStructs[i].dsFileName = "";

                                    // The name length counts characters, read one at a time with
                                    // UTF-8 decoding, so a multi-byte character takes more than
                                    // one byte of the file.
                                    for (int j = 0; j < arxForm.dataStructs[i].dsFileNameSize; j++)
                                    {
                                        char inData = datReader.ReadChar();
                                        arxForm.dataStructs[i].dsFileName = arxForm.dataStructs[i].dsFileName + inData;
                                    }

                                    if (arxForm.dataStructs[i].dsFileName == "")
                                    {
                                        // Empty names get a counter that runs across the whole
                                        // file: the first is Unnamed_0000, the next Unnamed_0001.
                                        arxForm.dataStructs[i].dsFileName = "Unnamed_" + unnamedCount.ToString().PadLeft(4, '0');
                                        unnamedCount++;
                                    }

                                    // Clean up file name
                                    arxForm.dataStructs[i].dsFileName = common.returnFilename(arxForm.dataStructs[i].dsFileName);

                                    // Get current file pointer into data block
                                    arxForm.dataStructs[i].dsDataPointer = datReader.BaseStream.Position - 1;

                                    // Get Type Flag
                                    comFlag = datReader.ReadByte();

                                    // dsDataPointer, saved just above, points one byte before this
                                    // flag byte. Flag 1 adds 3 padding bytes and a counted table
                                    // of 12-byte items, so a count of 5 skips 60 bytes; after
                                    // either path dsDataSize bytes are skipped, which leaves the
                                    // reader at the next record.
                                    if (comFlag == 1)
                                    {
                                        // Skip three byte padding
                                        datReader.BaseStream.Position += 3;

                                        // Skip unknown data structure
                                        datReader.BaseStream.Position += datReader.ReadInt32() * 12;
                                    }

                                    // Skip to next file data
                                    datReader.BaseStream.Position += arxForm.dataStructs[i].dsDataSize;

                                    // Update progress meter
                                    if (arxForm.pgMeter)
                                    {
                                        pgMark++;
                                        if (pgMark == arxForm.pgRefresh && !(i + 1 == entryCount))
                                        {
                                            int intState = (int)((double)(i + 1) / (double)entryCount * 360);

                                            if (arxForm.waitForm != null)
                                            {
                                                arxWaiting.updateProgress(intState);
                                            }
                                            pgMark = 0;
                                        }
                                    }
                                }

                                break;
                        }
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show("Error reading the DATFILE!\n\n" + ex.Message + "\n\n" + ex.StackTrace,
                        "DATAFILE Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }

                datReader.Close();
                datStream.Close();
            }
            else
            {
                MessageBox.Show("DATAFILE missing!", "Missing File", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Reads forge file data
        /// </summary>
        /// <param name="strPath">Forge filename (path)</param>
        /// <param name="tNode">Node source</param>
        internal static void readForge(string strPath, TreeNode tNode)
        {
            // Parses a forge file into arxForm.fileStructs: a NUL-terminated signature that must
            // read "scimitar" in any case, an Int64 offset to an index header, a table of 16-byte
            // data entries that follows the header directly, and a name table of fixed 188-byte
            // records at its own offset. Entries in both tables are paired by position.
            char inData;
            int headLength, pgMark, fileCount, dataCount, entryCount;
            long nameTablePointer, fileHeader, indexPointer;
            string signature = "";

            FileStream forgeStream = new FileStream(strPath, FileMode.Open, FileAccess.Read, FileShare.None);
            BinaryReader forgeReader = new BinaryReader(forgeStream);

            // update wait form if not preloading tree
            if (!arxForm.preLoad)
            {
                // update wait form message
                arxWaiting.updateMessageLabel("Reading forge file ...");
            }
            
            try
            {
                // Check for header
                while ((inData = forgeReader.ReadChar()) != 00)
                {
                    signature = signature + inData;
                }

                if (signature.ToLower() == "scimitar")
                {
                    // Skip unknown (non-csn) data
                    forgeReader.BaseStream.Position += 4;
                    // The index header offset is an absolute Int64 read 4 bytes after the
                    // signature's terminating NUL.
                    indexPointer = forgeReader.ReadInt64();

                    // Get file count
                    forgeReader.BaseStream.Position = indexPointer;
                    // Header layout: entry count, 20 skipped, data count, 20 skipped, Int64, 8
                    // skipped, two Int32 counts, the Int64 name-table offset, 8 skipped; the entry
                    // table starts right after that.
                    headLength = forgeReader.ReadInt32();
                    forgeReader.BaseStream.Position += 20;
                    dataCount = forgeReader.ReadInt32();
                    forgeReader.BaseStream.Position += 20;
                    fileHeader = forgeReader.ReadInt64();
                    forgeReader.BaseStream.Position += 8;

                    // Skip to directory information
                    fileCount = forgeReader.ReadInt32();
                    entryCount = forgeReader.ReadInt32();
                    nameTablePointer = forgeReader.ReadInt64();
                    forgeReader.BaseStream.Position += 8;

                    // Get File Information

                    // If there is a progress meter, reset
                    pgMark = 0;

                    // Limit entry count to the data header count
                    if (headLength > dataCount)
                    {
                        // The smaller of the two header counts is used for both tables: 500 and
                        // 480 give 480 entries.
                        headLength = dataCount;
                    }
                    
                    // Each entry is 8 + 4 + 4 = 16 bytes, so the count must fit that many 16-byte
                    // items in the bytes left after the header.
                    if (!fitsStream(forgeReader, headLength, 16))
                    {
                        throw new InvalidDataException("Entry count " + headLength + " exceeds the forge file.");
                    }

                    // Replaces any previous listing; each element is created before its fields are
                    // set.
                    arxForm.fileStructs = new arxForm.acFileStruct[headLength];
                    for (int i = 0; i < headLength; i++)
                    {
                        arxForm.fileStructs[i] = new arxForm.acFileStruct();
                        arxForm.fileStructs[i].fileDataPointer = forgeReader.ReadInt64();
                        arxForm.fileStructs[i].fileDataID = forgeReader.ReadInt32();
                        arxForm.fileStructs[i].fileDataSize = forgeReader.ReadInt32();
                        
                        // Update progress meter
                        if (arxForm.pgMeter)
                        {
                            pgMark++;
                            if (pgMark == arxForm.pgRefresh && !(i + 1  == headLength))
                            {
                                int intState = (int)((double)(i + 1) / (double)headLength * 360);
                                
                                if (arxForm.waitForm != null)
                                {
                                    arxWaiting.updateProgress(intState);
                                }
                                pgMark = 0;
                            }
                        }
                    }

                    // Read filenames and info (timestamp?)
                    forgeReader.BaseStream.Position = nameTablePointer;
                    
                    // Reset progress meter
                    pgMark = 0;
                    // Records are read from the absolute name-table offset, one per entry, in the
                    // same order as the entry table.
                    for (int i = 0; i < headLength; i++)
                    {
                        // Each record is 4 skipped bytes, an Int64 ID, 28 skipped, an Int32 value,
                        // then a 144-byte area holding the NUL-terminated name: 188 bytes in all.
                        forgeReader.BaseStream.Position += 4;
                        arxForm.fileStructs[i].fileID = forgeReader.ReadInt64();
                        forgeReader.BaseStream.Position += 28;
                        arxForm.fileStructs[i].timeStamp = forgeReader.ReadInt32();
                        // Saved before the name is read because names vary in length; jumping back
                        // here afterwards lands on the next record whatever the name's length was.
                        long nextNamePointer = forgeReader.BaseStream.Position + 144;

                        // Read filename
                        arxForm.fileStructs[i].fileName = "";
                        while ((inData = forgeReader.ReadChar()) != 00)
                        {
                            arxForm.fileStructs[i].fileName = arxForm.fileStructs[i].fileName + inData;
                        }

                        // Set a placeholder name is filename is blank
                        if (arxForm.fileStructs[i].fileName == "")
                        {
                            // The placeholder is the forge file's name before its extension plus
                            // the data ID in hex: for "D:\game\DataPC.forge" and ID 0x1A2B it
                            // becomes "DataPC_1A2B".
                            string[] fileSplitter = new String[] {"\\", ".", ","};
                            string[] pathParts = strPath.Split(fileSplitter, StringSplitOptions.None);
                            arxForm.fileStructs[i].fileName = pathParts[pathParts.Length - 2] + "_" + string.Format("{0:X4}", arxForm.fileStructs[i].fileDataID);
                        }

                        arxForm.fileStructs[i].fileName = common.returnFilename(arxForm.fileStructs[i].fileName);

                        // Return to filename pointer
                        forgeReader.BaseStream.Position = nextNamePointer;
                        
                        // Update progress meter
                        if (arxForm.pgMeter)
                        {
                            pgMark++;
                            if (pgMark == arxForm.pgRefresh && !(i + 1  == headLength))
                            {
                                int intState = (int)((double)(i + 1) / (double)headLength * 360);
                                
                                if (arxForm.waitForm != null)
                                {
                                    arxWaiting.updateProgress(intState);
                                }
                                pgMark = 0;
                            }
                        }
                    }
                }
                else
                {
                    // On a signature mismatch nothing is read and arxForm.fileStructs keeps
                    // whatever it held before.
                    MessageBox.Show("Not a valid forge file!", "Not a Valid File", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error reading the forge file!\n\n" + ex.Message + "\n\n" + ex.StackTrace,
                    "Forge File Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            
            forgeReader.Close();
            forgeStream.Close();
        }

        /// <summary>
        /// Reads seven consecutive Int32 IDs, starting 2 bytes past the node's Tag offset, into
        /// arxForm.matStruct as 8-digit uppercase hex text. The source is the extracted file named
        /// by the node's grandparent in the great-grandparent's temp folder, and read errors reach
        /// the caller after the finally closes the file.
        /// </summary>
        internal static void readMaterial(TreeNode tNode)
        {
            long infoPointer;
            string srcFile, fileExt;
            string[] infoParse = new string[] { "," };

            fileExt = common.returnExtension(tNode);
            TreeNode rootNode = common.returnRoot(tNode);

            srcFile = arxForm.tempDir + "\\" + tNode.Parent.Parent.Parent.Text + "\\" + tNode.Parent.Parent.Text + "." + fileExt;

            // Get Material ID
            infoParse = tNode.Tag.ToString().Split(infoParse, StringSplitOptions.None);
            // Converted before the try, so a bad Tag throws before the file is opened.
            infoPointer = Convert.ToInt64(infoParse[2]);
            FileStream thisStream = new FileStream(srcFile, FileMode.Open, FileAccess.Read, FileShare.None);
            BinaryReader thisReader = new BinaryReader(thisStream);
            try
            {

                // The seven fields take 28 bytes from offset + 2; small values such as 0x1A2B
                // format as "1A2B" and pad to "00001A2B", and values with the top bit set already
                // give eight digits.
                thisReader.BaseStream.Position = infoPointer + 2;
                arxForm.matStruct.fileID = string.Format("{0:X4}", thisReader.ReadInt32()).PadLeft(8, '0');
                arxForm.matStruct.resType = string.Format("{0:X4}", thisReader.ReadInt32()).PadLeft(8, '0');
                arxForm.matStruct.shaderRef = string.Format("{0:X4}", thisReader.ReadInt32()).PadLeft(8, '0');
                arxForm.matStruct.matSetRefA = string.Format("{0:X4}", thisReader.ReadInt32()).PadLeft(8, '0');
                arxForm.matStruct.matSetRefB = string.Format("{0:X4}", thisReader.ReadInt32()).PadLeft(8, '0');
                arxForm.matStruct.unkRefA = string.Format("{0:X4}", thisReader.ReadInt32()).PadLeft(8, '0');
                arxForm.matStruct.unkRefB = string.Format("{0:X4}", thisReader.ReadInt32()).PadLeft(8, '0');
                 
            }
            finally
            {
                thisReader.Close();
                thisStream.Close();
            }

        }

        /// <summary>
        /// Parses a model record into a new arxForm.acModel: header IDs, a repeated section that is
        /// skipped, bone matrices, then a block of vertices, faces, mesh and shadow tables and
        /// per-mesh bone lists, and last the material IDs reached through a relative pointer. Any
        /// layout the code does not handle shows a message and returns with acModel partly filled,
        /// while exceptions reach the caller after the finally closes the file.
        /// </summary>
        internal static void readModel(TreeNode tNode)
        {
            int matCount, fcCount, scale;
            int vertSize, faceSize;
            long infoPointer;
            long skinPointer, matPointer;
            string blockID, srcFile, fileExt;
            string[] infoParse = new string[] {","};

            fileExt = common.returnExtension(tNode);

            TreeNode rootNode = common.returnRoot(tNode);

            // The model is replaced before any read, so a failed or stopped read leaves a partly
            // filled new model and none of the previous one's data.
            arxForm.acModel = new arxForm.acModelStruct();
            arxForm.acModel.modelScale = 1;
            arxForm.acModel.typeSwitch = 3;

            // Continue with reading the node tag
            infoParse = tNode.Tag.ToString().Split(infoParse, StringSplitOptions.None);
            var infoType = infoParse[1];
            // The record offset comes from Tag index 2 and is converted before the try.
            infoPointer = Convert.ToInt64(infoParse[2]);
            
            srcFile = arxForm.tempDir + "\\" + tNode.Parent.Parent.Parent.Text + "\\" + tNode.Parent.Parent.Text + "." + fileExt;
            FileStream thisStream = new FileStream(srcFile, FileMode.Open, FileAccess.Read, FileShare.None);
            BinaryReader thisReader = new BinaryReader(thisStream);
            try
            {
            
                // Header from offset + 2: file ID and type as hex text, model type as a number, 2
                // skipped bytes, then the count of repeated sections.
                thisReader.BaseStream.Position = infoPointer + 2;
                arxForm.acModel.fileID = string.Format("{0:X4}", thisReader.ReadInt32()).PadLeft(8, '0');
                arxForm.acModel.fileType = string.Format("{0:X4}", thisReader.ReadInt32()).PadLeft(8, '0');
                arxForm.acModel.modelType = thisReader.ReadInt32();
                thisReader.BaseStream.Position += 2;

                arxForm.acModel.aCount = thisReader.ReadInt32();
                if (arxForm.acModel.aCount > 0)
                {
                
                    // Each repeat is one byte, two sub-blocks and 8 closing bytes; only the reader
                    // position changes, nothing is stored.
                    for (int a = 0; a < arxForm.acModel.aCount; a++)
                    {
                        thisReader.BaseStream.Position += 1;
                        // Each sub-block is a fixed series of counted arrays skipped as count
                        // times the element size, so a count of 10 before 12-byte items skips 120
                        // bytes.
                        for (int b = 0; b < 2; b++)
                        {
                            thisReader.BaseStream.Position += 12;  // no idea what this block is.
                            matCount = thisReader.ReadInt32();
                            thisReader.BaseStream.Position += matCount * 2;       // material IDs
                            matCount = thisReader.ReadInt32();
                            thisReader.BaseStream.Position += matCount * 4;       // face bytes
                            matCount = thisReader.ReadInt32();
                        
                            // undetermined block A
                            if (matCount > 0)
                            {
                                // Counts the code has no element size for must be zero; a nonzero
                                // one shows a warning and returns, leaving acModel with only its
                                // header fields set.
                                MessageBox.Show("Undetermined block of model information.", "Model Read Issue", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                                return;
                            }
                        
                            matCount = thisReader.ReadInt32();
                            thisReader.BaseStream.Position += matCount * 4;       // IDs

                            matCount = thisReader.ReadInt32(); 
                            thisReader.BaseStream.Position += matCount;           // IDs

                            matCount = thisReader.ReadInt32();
                            thisReader.BaseStream.Position += matCount * 12;      // Vertex X3 Float

                            matCount = thisReader.ReadInt32();
                            thisReader.BaseStream.Position += matCount * 12;      // Vertex X3 Float

                            matCount = thisReader.ReadInt32();
                            thisReader.BaseStream.Position += matCount * 12;      // Vertex X3 Float

                            matCount = thisReader.ReadInt32();
                            thisReader.BaseStream.Position += matCount * 12;      // Vertex X3 Float

                            matCount = thisReader.ReadInt32();
                            thisReader.BaseStream.Position += matCount * 4;       // IDs

                            matCount = thisReader.ReadInt32();
                            thisReader.BaseStream.Position += matCount * 4;       // IDs

                            matCount = thisReader.ReadInt32();

                            // undetermined block B
                            if (matCount > 0)
                            {
                                MessageBox.Show("Undetermined block of model information.", "Model Read Issue", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                                return;
                            }

                            matCount = thisReader.ReadInt32();
                        
                            // undetermined block C
                            if (matCount > 0)
                            {
                                MessageBox.Show("Undetermined block of model information.", "Model Read Issue", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                                return;
                            }
                            matCount = thisReader.ReadInt32();
                            if (matCount > 0)
                            {
                                MessageBox.Show("Undetermined block of model information.", "Model Read Issue", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                                return;
                            }                        
                            matCount = thisReader.ReadInt32();
                            if (matCount > 0)
                            {
                                MessageBox.Show("Undetermined block of model information.", "Model Read Issue", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                                return;
                            }
                            matCount = thisReader.ReadInt32();
                            thisReader.BaseStream.Position += matCount * 4;        // anim IDs
                            matCount = thisReader.ReadInt32();
                            thisReader.BaseStream.Position += matCount * 4;        // anim IDs
                            matCount = thisReader.ReadInt32();
                            thisReader.BaseStream.Position += matCount * 4;        // anim IDs
                            matCount = thisReader.ReadInt32();
                            thisReader.BaseStream.Position += matCount * 4;        // anim IDs
                            matCount = thisReader.ReadInt32();
                            thisReader.BaseStream.Position += matCount * 16;       // Color RGB float x4

                            // undetermined block D
                            matCount = thisReader.ReadInt32();
                            thisReader.BaseStream.Position += matCount;
                            matCount = thisReader.ReadInt32();
                            if (matCount > 0)
                            {
                                // Each record here skips 13 bytes, then a counted array of 8-byte
                                // items and a counted array of 4-byte items.
                                for (int c = 0; c < matCount; c++)
                                {
                                    thisReader.BaseStream.Position += 13;
                                    fcCount = thisReader.ReadInt32();
                                    thisReader.BaseStream.Position += fcCount * 8;
                                    fcCount = thisReader.ReadInt32();
                                    thisReader.BaseStream.Position += fcCount * 4;
                                }
                            }
                            matCount = thisReader.ReadInt32();
                        
                            // undetermined block E
                            if (matCount > 0)
                            {
                                MessageBox.Show("Undetermined block of model information.", "Model Read Issue", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                                return;
                            }
                            matCount = thisReader.ReadInt32();
                            if (matCount > 0)
                            {
                                // Each record here is 12 bytes, counted 2-byte items, two counted
                                // arrays of 14-byte items, counted bytes, then 8 more bytes.
                                for (int c = 0; c < matCount; c++)
                                {
                                    thisReader.BaseStream.Position += 12;
                                    fcCount = thisReader.ReadInt32();
                                    thisReader.BaseStream.Position += fcCount * 2;         // Bone IDs
                                    fcCount = thisReader.ReadInt32();
                                    thisReader.BaseStream.Position += fcCount * 14;       // Bone axis
                                    fcCount = thisReader.ReadInt32();
                                    thisReader.BaseStream.Position += fcCount * 14;       // Bone axis
                                    fcCount = thisReader.ReadInt32();
                                    thisReader.BaseStream.Position += fcCount;             // Bone IDs
                                    thisReader.BaseStream.Position += 8;
                                }
                            }
                            // Every sub-block ends with 8 bytes and every repeat with another 8
                            // after its two sub-blocks.
                            thisReader.BaseStream.Position += 8;
                        }

                        thisReader.BaseStream.Position += 8;
                    }
                }
            
                // Each bone is 76 bytes, three Int32 IDs (12) and a 4x4 float matrix (64), and the
                // count must fit that many in the rest of the file.
                arxForm.acModel.boneCount = thisReader.ReadInt32();
                if (!fitsStream(thisReader, arxForm.acModel.boneCount, 76))
                {
                    // This path closes the file before the message; the finally closes it again,
                    // which Close allows.
                    thisReader.Close();
                    thisStream.Close();
                    MessageBox.Show("Error reading model file!", 
                        "Model Read Issue", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }
                if (arxForm.acModel.boneCount > 0)
                {
                    arxForm.acModel.boneStruct = new arxForm.acBoneStruct[arxForm.acModel.boneCount];

                    for (int a = 0; a < arxForm.acModel.boneCount; a++)
                    {
                        // The three IDs are kept as 8-digit hex text, and the 16 floats fill the
                        // matrix row by row from M11 to M44 before Invert is called on it.
                        arxForm.acModel.boneStruct[a].boneID = string.Format("{0:X4}", thisReader.ReadInt32()).PadLeft(8, '0');
                        arxForm.acModel.boneStruct[a].boneType = string.Format("{0:X4}", thisReader.ReadInt32()).PadLeft(8, '0');
                        arxForm.acModel.boneStruct[a].boneName = string.Format("{0:X4}", thisReader.ReadInt32()).PadLeft(8, '0');
                        arxForm.acModel.boneStruct[a].transMatrix.M11 = thisReader.ReadSingle();
                        arxForm.acModel.boneStruct[a].transMatrix.M12 = thisReader.ReadSingle();
                        arxForm.acModel.boneStruct[a].transMatrix.M13 = thisReader.ReadSingle();
                        arxForm.acModel.boneStruct[a].transMatrix.M14 = thisReader.ReadSingle();
                        arxForm.acModel.boneStruct[a].transMatrix.M21 = thisReader.ReadSingle();
                        arxForm.acModel.boneStruct[a].transMatrix.M22 = thisReader.ReadSingle();
                        arxForm.acModel.boneStruct[a].transMatrix.M23 = thisReader.ReadSingle();
                        arxForm.acModel.boneStruct[a].transMatrix.M24 = thisReader.ReadSingle();
                        arxForm.acModel.boneStruct[a].transMatrix.M31 = thisReader.ReadSingle();
                        arxForm.acModel.boneStruct[a].transMatrix.M32 = thisReader.ReadSingle();
                        arxForm.acModel.boneStruct[a].transMatrix.M33 = thisReader.ReadSingle();
                        arxForm.acModel.boneStruct[a].transMatrix.M34 = thisReader.ReadSingle();
                        arxForm.acModel.boneStruct[a].transMatrix.M41 = thisReader.ReadSingle();
                        arxForm.acModel.boneStruct[a].transMatrix.M42 = thisReader.ReadSingle();
                        arxForm.acModel.boneStruct[a].transMatrix.M43 = thisReader.ReadSingle();
                        arxForm.acModel.boneStruct[a].transMatrix.M44 = thisReader.ReadSingle();

                        arxForm.acModel.boneStruct[a].transMatrix.Invert();
                    }
                }
                // Six bytes lie between the bone list and the block ID.
                thisReader.BaseStream.Position += 6;

                // read info data and header
                blockID = string.Format("{0:X4}", 
                    thisReader.ReadInt32()).PadLeft(8, '0');
                // Only this block ID is handled; any other one shows an error and returns before
                // the material IDs are read.
                if (blockID == "FC9E1595")
                {
                    // C# evaluates the left operand first, so the stored Int32 is added to the
                    // position after it was read: an offset of 0x200 read ending at 0x1000 gives
                    // 0x1200.
                    matPointer = thisReader.ReadInt32() + thisReader.BaseStream.Position;   // material ID data pointer
                    thisReader.BaseStream.Position += 4;
                    // vertTableSize is the bytes per vertex, while vertSize and faceSize are the
                    // total bytes of the vertex and face data.
                    arxForm.acModel.vertTableSize = thisReader.ReadInt32();
                    vertSize = thisReader.ReadInt32();
                    faceSize = thisReader.ReadInt32();
                    thisReader.BaseStream.Position += 16;
                    arxForm.acModel.meshCount = thisReader.ReadInt32();
                    arxForm.acModel.shadowCount = thisReader.ReadInt32();
                
                    // Computed the same way as matPointer, from the position just after the Int32
                    // is read.
                    skinPointer= thisReader.ReadInt32() + thisReader.BaseStream.Position ;

                    // vertTableSize must be positive because it divides vertSize below; the sizes
                    // and counts are checked against the bytes left after this header, with 24
                    // bytes for each mesh and shadow entry.
                    if (arxForm.acModel.vertTableSize <= 0
                        || !fitsStream(thisReader, vertSize, 1)
                        || !fitsStream(thisReader, faceSize, 1)
                        || !fitsStream(thisReader, arxForm.acModel.meshCount, 24)
                        || !fitsStream(thisReader, arxForm.acModel.shadowCount, 24))
                    {
                        thisReader.Close();
                        thisStream.Close();
                        MessageBox.Show("Error reading model file!", 
                            "Model Read Issue", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        return;
                    }

                    // A face is three UInt16 indices, 6 bytes, so 600 bytes give 100 faces; a
                    // vertex count of 2400 bytes at a stride of 24 is also 100. Integer division
                    // drops any remainder.
                    arxForm.acModel.faceCount = faceSize / 6;
                    arxForm.acModel.vertCount = vertSize / arxForm.acModel.vertTableSize;

                    arxForm.acModel.vertData = new arxForm.acVertStruct[arxForm.acModel.vertCount];
                    for (int a = 0; a < arxForm.acModel.vertCount; a++)
                    {
                        // Each case reads exactly its stride in bytes, for example 24: 6 position,
                        // 2 skipped, 6 normal, 6 skipped, 4 UV, which keeps the next vertex
                        // aligned. Only strides 12, 24, 28, 32 and 40 are read.
                        switch (arxForm.acModel.vertTableSize)
                        {
                            case 12:
                                arxForm.acModel.vertData[a].vertex.X = thisReader.ReadInt16();
                                arxForm.acModel.vertData[a].vertex.Y = thisReader.ReadInt16();
                                arxForm.acModel.vertData[a].vertex.Z = thisReader.ReadInt16();
                                thisReader.BaseStream.Position += 2;
                                arxForm.acModel.vertData[a].tVert.X = thisReader.ReadInt16();
                                arxForm.acModel.vertData[a].tVert.Y = thisReader.ReadInt16();
                                break;
                            case 24:
                                arxForm.acModel.vertData[a].vertex.X = thisReader.ReadInt16();
                                arxForm.acModel.vertData[a].vertex.Y = thisReader.ReadInt16();
                                arxForm.acModel.vertData[a].vertex.Z = thisReader.ReadInt16();
                                thisReader.BaseStream.Position += 2;
                                arxForm.acModel.vertData[a].normals.X = thisReader.ReadInt16();
                                arxForm.acModel.vertData[a].normals.Y = thisReader.ReadInt16();
                                arxForm.acModel.vertData[a].normals.Z = thisReader.ReadInt16();
                                thisReader.BaseStream.Position += 6;
                                arxForm.acModel.vertData[a].tVert.X = thisReader.ReadInt16();
                                arxForm.acModel.vertData[a].tVert.Y = thisReader.ReadInt16();
                                break;
                            case 28:
                                arxForm.acModel.vertData[a].vertex.X = thisReader.ReadInt16();
                                arxForm.acModel.vertData[a].vertex.Y = thisReader.ReadInt16();
                                arxForm.acModel.vertData[a].vertex.Z = thisReader.ReadInt16();
                                // For stride 28 the fourth 16-bit value divides X, Y and Z of this
                                // vertex; then come 6 skipped bytes, three 16-bit normals and two
                                // float UVs, 28 bytes in all.
                                scale = thisReader.ReadInt16();
                                arxForm.acModel.vertData[a].vertex.X = arxForm.acModel.vertData[a].vertex.X / scale;
                                arxForm.acModel.vertData[a].vertex.Y = arxForm.acModel.vertData[a].vertex.Y / scale;
                                arxForm.acModel.vertData[a].vertex.Z = arxForm.acModel.vertData[a].vertex.Z / scale;
                                thisReader.BaseStream.Position += 6;
                                arxForm.acModel.vertData[a].normals.X = thisReader.ReadInt16();
                                arxForm.acModel.vertData[a].normals.Y = thisReader.ReadInt16();
                                arxForm.acModel.vertData[a].normals.Z = thisReader.ReadInt16();
                                arxForm.acModel.vertData[a].tVert.X = thisReader.ReadSingle();
                                arxForm.acModel.vertData[a].tVert.Y = thisReader.ReadSingle();
                                break;
                            case 32:
                                arxForm.acModel.vertData[a].vertex.X = thisReader.ReadInt16();
                                arxForm.acModel.vertData[a].vertex.Y = thisReader.ReadInt16();
                                arxForm.acModel.vertData[a].vertex.Z = thisReader.ReadInt16();
                                thisReader.BaseStream.Position += 2;
                                arxForm.acModel.vertData[a].normals.X = thisReader.ReadInt16();
                                arxForm.acModel.vertData[a].normals.Y = thisReader.ReadInt16();
                                arxForm.acModel.vertData[a].normals.Z = thisReader.ReadInt16();
                                thisReader.BaseStream.Position += 6;
                                arxForm.acModel.vertData[a].tVert.X = thisReader.ReadInt16();
                                arxForm.acModel.vertData[a].tVert.Y = thisReader.ReadInt16();
                                // Four bone indices and then four weights follow, one byte each,
                                // filling the last 8 bytes of the 32-byte stride.
                                arxForm.acModel.vertData[a].boneNum.X = thisReader.ReadByte();
                                arxForm.acModel.vertData[a].boneNum.Y = thisReader.ReadByte();
                                arxForm.acModel.vertData[a].boneNum.Z = thisReader.ReadByte();
                                arxForm.acModel.vertData[a].boneNum.W = thisReader.ReadByte();
                                arxForm.acModel.vertData[a].boneWgt.X = thisReader.ReadByte();
                                arxForm.acModel.vertData[a].boneWgt.Y = thisReader.ReadByte();
                                arxForm.acModel.vertData[a].boneWgt.Z = thisReader.ReadByte();
                                arxForm.acModel.vertData[a].boneWgt.W = thisReader.ReadByte();
                                break;
                            case 40:
                                // Stride 40 stores the position as floats (12 bytes); the other
                                // fields keep the order of stride 32 with different skips.
                                arxForm.acModel.vertData[a].vertex.X = thisReader.ReadSingle();
                                arxForm.acModel.vertData[a].vertex.Y = thisReader.ReadSingle();
                                arxForm.acModel.vertData[a].vertex.Z = thisReader.ReadSingle();
                                thisReader.BaseStream.Position += 2;
                                arxForm.acModel.vertData[a].normals.X = thisReader.ReadInt16();
                                arxForm.acModel.vertData[a].normals.Y = thisReader.ReadInt16();
                                arxForm.acModel.vertData[a].normals.Z = thisReader.ReadInt16();
                                thisReader.BaseStream.Position += 4;
                                arxForm.acModel.vertData[a].tVert.X = thisReader.ReadSingle();
                                arxForm.acModel.vertData[a].tVert.Y = thisReader.ReadSingle();
                                arxForm.acModel.vertData[a].boneNum.X = thisReader.ReadByte();
                                arxForm.acModel.vertData[a].boneNum.Y = thisReader.ReadByte();
                                arxForm.acModel.vertData[a].boneNum.Z = thisReader.ReadByte();
                                arxForm.acModel.vertData[a].boneNum.W = thisReader.ReadByte();
                                arxForm.acModel.vertData[a].boneWgt.X = thisReader.ReadByte();
                                arxForm.acModel.vertData[a].boneWgt.Y = thisReader.ReadByte();
                                arxForm.acModel.vertData[a].boneWgt.Z = thisReader.ReadByte();
                                arxForm.acModel.vertData[a].boneWgt.W = thisReader.ReadByte();
                                break;
                            default:
                                // An unknown stride returns at the first vertex, so vertData is
                                // allocated but stays at its defaults and faces, meshes and
                                // materials are not read.
                                MessageBox.Show("Not yet implemented!\n\nvertTableSize = " + arxForm.acModel.vertTableSize,
                                "Vert Read", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                                return;
                        }
                    }

                    // get face data
                    arxForm.acModel.faceData = new arxForm.acFaceStruct[arxForm.acModel.faceCount];

                    for (int a = 0; a < arxForm.acModel.faceCount; a++)
                    {
                        // The first stored index goes to Y and the second to X, so X and Y are
                        // swapped relative to file order, which reverses each triangle's winding.
                        arxForm.acModel.faceData[a].faceIndex.Y = thisReader.ReadUInt16();
                        arxForm.acModel.faceData[a].faceIndex.X = thisReader.ReadUInt16();
                        arxForm.acModel.faceData[a].faceIndex.Z = thisReader.ReadUInt16();
                    }

                    // get mesh block info
                    arxForm.acModel.meshData = new arxForm.acMeshStruct[arxForm.acModel.meshCount];
                    // Each mesh entry is 24 bytes: 4 skipped, four Int32 table values, 4 skipped;
                    // the shadow table after it uses the same layout.
                    for (int a = 0; a < arxForm.acModel.meshCount; a++)
                    {
                        thisReader.BaseStream.Position += 4;
                        arxForm.acModel.meshData[a].meshTable.X = thisReader.ReadInt32(); // found face idx size)
                        arxForm.acModel.meshData[a].meshTable.Y = thisReader.ReadInt32(); // found face start marker
                        arxForm.acModel.meshData[a].meshTable.Z = thisReader.ReadInt32(); // ? (refs data in mat/info?)
                        arxForm.acModel.meshData[a].meshTable.W = thisReader.ReadInt32(); // ? (refs data in model?)                   
                        thisReader.BaseStream.Position += 4;
                    }

                    // get shadow mesh block info
                    arxForm.acModel.shadowData = new arxForm.acMeshStruct[arxForm.acModel.shadowCount];
                    for (int a = 0; a < arxForm.acModel.shadowCount; a++)
                    {
                        thisReader.BaseStream.Position += 4;
                        // x = face count
                        // y = face begin mark
                        // z = ? - ref material info?
                        // w = ? - ref material flag?
                        arxForm.acModel.shadowData[a].meshTable.X = thisReader.ReadInt32(); // found shadow idx size)
                        arxForm.acModel.shadowData[a].meshTable.Y = thisReader.ReadInt32(); // found shadow face start marker
                        arxForm.acModel.shadowData[a].meshTable.Z = thisReader.ReadInt32(); // ? (refs data in mat/info?)
                        arxForm.acModel.shadowData[a].meshTable.W = thisReader.ReadInt32(); // ? (refs data in mat/info?)
                        thisReader.BaseStream.Position += 4;
                    }

                    // One skin entry per mesh follows the shadow table: 2 skipped bytes, a bone
                    // count byte, 4 skipped bytes, then that many bone numbers, so a list holds at
                    // most 255 bones.
                    arxForm.acModel.skinData = new arxForm.acSkinStruct[arxForm.acModel.meshCount];
                    for (int a =0; a < arxForm.acModel.meshCount; a++)
                    {
                        thisReader.BaseStream.Position += 2;
                        arxForm.acModel.skinData[a].boneCount = thisReader.ReadByte();
                        thisReader.BaseStream.Position += 4;
                        arxForm.acModel.skinData[a].boneNo = new byte[arxForm.acModel.skinData[a].boneCount];
                        for (int b = 0; b < arxForm.acModel.skinData[a].boneCount; b++)
                        {
                            arxForm.acModel.skinData[a].boneNo[b] = thisReader.ReadByte();
                        }
                    }
                }
                else
                {
                    MessageBox.Show("Error reading model file!", 
                        "Model Read Issue", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    // Returns before the material section, so materialId and
                    // materialStruct.materials keep whatever they held before.
                    return;
                }

                // get texture IDs
                thisReader.BaseStream.Position = matPointer;
                // matPointer always has a value here, because the only other branch returns; the
                // IDs begin 8 bytes past the pointer.
                thisReader.BaseStream.Position += 8;

                // get material ID info size (quantity of material IDs)
                arxForm.acModel.materialCount = thisReader.ReadInt32();
                // Each material ID is 4 bytes, so the count must fit that many in the rest of the
                // file.
                if (!fitsStream(thisReader, arxForm.acModel.materialCount, 4))
                {
                    thisReader.Close();
                    thisStream.Close();
                    MessageBox.Show("Error reading model file!", 
                        "Model Read Issue", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }
                arxForm.acModel.materialId = new string[arxForm.acModel.materialCount];
                // Resized to match the material count, each element a three-string array that this
                // method leaves empty.
                arxForm.materialStruct.materials = new string[arxForm.acModel.materialCount][];

                //get material IDs
                for (int a = 0; a < arxForm.acModel.materialCount; a++)
                {
                    arxForm.materialStruct.materials[a] = new string[3];
                    arxForm.acModel.materialId[a] = string.Format("{0:X4}", thisReader.ReadInt32()).PadLeft(8, '0');
                }
 
            }
            finally
            {
                thisReader.Close();
                thisStream.Close();
            }
        }

        /// <summary>
        /// Fills a new arxForm.skeletonStruct for a skeleton node: a bone count 14 bytes past the
        /// Tag offset, a byte-by-byte search for each bone's block signature, and a second pass
        /// that reads ID, link, parent and a 4x4 matrix at each position found. Exceptions,
        /// including running off the file's end during the search, reach the caller after the
        /// finally closes the file.
        /// </summary>
        internal static void readSkeleton(TreeNode tNode)
        {
            byte boneFlag;
            int boneCount;
            long infoPointer;
            long[] bonePointers;
            string signature, blockType, srcFile, fileExt;
            string[] infoParse = new string[] {","};

            fileExt = common.returnExtension(tNode);

            TreeNode rootNode = common.returnRoot(tNode);

            srcFile = arxForm.tempDir + "\\" + tNode.Parent.Parent.Parent.Text + "\\" + tNode.Parent.Parent.Text + "." + fileExt;

            // Get skeleton info pointer
            infoParse = tNode.Tag.ToString().Split(infoParse, StringSplitOptions.None);
            // Converted before the try, so a bad Tag throws before the file is opened.
            infoPointer = Convert.ToInt64(infoParse[2]);
            FileStream thisStream = new FileStream(srcFile, FileMode.Open, FileAccess.Read, FileShare.None);
            BinaryReader thisReader = new BinaryReader(thisStream);
            try
            {
                thisReader.BaseStream.Position = infoPointer + 14;
                boneCount = thisReader.ReadInt32();
                // This is only a lower bound of 4 bytes per bone; it rejects negative counts and
                // counts the remaining bytes cannot hold before anything is allocated.
                if (!fitsStream(thisReader, boneCount, 4))
                {
                    thisReader.Close();
                    thisStream.Close();
                    MessageBox.Show("Skeleton error at " + (infoPointer + 14),
                        "Skeleton Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }

                arxForm.skeletonStruct = new arxForm.acSkeletonStruct[boneCount];
                bonePointers = new long[boneCount];

                for (int i = 0; i < boneCount; i++)
                {
                    signature = string.Format("{0:X4}", thisReader.ReadInt32())
                        .PadLeft(8, '0');
                    // After a miss the reader steps back 3 bytes before the next 4-byte read, so
                    // the search moves forward one byte at a time; each bone's search starts after
                    // the previous match, so bones are found in file order.
                    while (signature != "95741049")
                
                    {
                        thisReader.BaseStream.Position -= 3;
                        signature = string.Format("{0:X4}", thisReader.ReadInt32()).PadLeft(8, '0');
                    }
                    // After a match the position is 4 bytes past the signature's start; minus 8
                    // lands on the Int32 before it, where the bone's ID sits.
                    bonePointers[i] = thisReader.BaseStream.Position - 8;
                }

                var a = 0;
                foreach (var bonePointer in bonePointers)
                {
                    thisReader.BaseStream.Position = bonePointer;
                    // Second pass: each recorded pointer yields the ID, then the 4-byte block type
                    // found by the search, then the link ID.
                    arxForm.skeletonStruct[a].boneID = string.Format("{0:X4}",
                        thisReader.ReadInt32()).PadLeft(8, '0');

                    blockType = string.Format("{0:X4}", thisReader.ReadInt32()).PadLeft(8, '0');
                    arxForm.skeletonStruct[a].linkTo = string.Format("{0:X4}", thisReader.ReadInt32())
                        .PadLeft(8, '0');

                    if (blockType == "95741049")
                    {
                        // Flag 3 means no parent field follows and the bone is stored as ROOT; any
                        // other flag is followed by the parent ID. The 9-byte skip starts wherever
                        // that leaves the reader, so a root bone's matrix is read 4 bytes earlier.
                        boneFlag = thisReader.ReadByte();
                        if (boneFlag == 3)
                        {
                            arxForm.skeletonStruct[a].parent = "ROOT";
                        }
                        else
                        {
                            arxForm.skeletonStruct[a].parent = string.Format("{0:X4}", thisReader.ReadInt32())
                                .PadLeft(8, '0');
                        }

                        thisReader.BaseStream.Position += 9;

                        // The 16 floats fill the bone matrix row by row from M11 to M44.
                        arxForm.skeletonStruct[a].boneMatrix.M11 = thisReader.ReadSingle();
                        arxForm.skeletonStruct[a].boneMatrix.M12 = thisReader.ReadSingle();
                        arxForm.skeletonStruct[a].boneMatrix.M13 = thisReader.ReadSingle();
                        arxForm.skeletonStruct[a].boneMatrix.M14 = thisReader.ReadSingle();
                        arxForm.skeletonStruct[a].boneMatrix.M21 = thisReader.ReadSingle();
                        arxForm.skeletonStruct[a].boneMatrix.M22 = thisReader.ReadSingle();
                        arxForm.skeletonStruct[a].boneMatrix.M23 = thisReader.ReadSingle();
                        arxForm.skeletonStruct[a].boneMatrix.M24 = thisReader.ReadSingle();
                        arxForm.skeletonStruct[a].boneMatrix.M31 = thisReader.ReadSingle();
                        arxForm.skeletonStruct[a].boneMatrix.M32 = thisReader.ReadSingle();
                        arxForm.skeletonStruct[a].boneMatrix.M33 = thisReader.ReadSingle();
                        arxForm.skeletonStruct[a].boneMatrix.M34 = thisReader.ReadSingle();
                        arxForm.skeletonStruct[a].boneMatrix.M41 = thisReader.ReadSingle();
                        arxForm.skeletonStruct[a].boneMatrix.M42 = thisReader.ReadSingle();
                        arxForm.skeletonStruct[a].boneMatrix.M43 = thisReader.ReadSingle();
                        arxForm.skeletonStruct[a].boneMatrix.M44 = thisReader.ReadSingle();
                    }
                    else
                    {
                        MessageBox.Show("Skeleton error at " + (thisReader.BaseStream.Position - 4),
                            "Skeleton Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        return;
                    }
                    // The index a runs parallel to bonePointers, so skeletonStruct[a] belongs to
                    // the a-th bone found.
                    a++;
                }
            
            }
            finally
            {
                thisReader.Close();
                thisStream.Close();
            }
        }

        /// <summary>
        /// Checks that count items of itemSize bytes lie within the rest of the stream
        /// </summary>
        private static bool fitsStream(BinaryReader reader, long count, int itemSize)
        {
            // Divides the remaining length instead of multiplying count by itemSize, so a huge
            // count cannot overflow the check: with 100 bytes left and 24-byte items, 4 items pass
            // and 5 fail, and a negative count fails.
            return count >= 0 && count <= (reader.BaseStream.Length - reader.BaseStream.Position) / itemSize;
        }

    }
}
