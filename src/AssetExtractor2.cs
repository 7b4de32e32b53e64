/*
 * Pulls assets out of a forge archive in stages: readForge indexes the forge into
 * arxForm.fileStructs, expandDatafile decompresses one embedded DATAFILE into an .act file under
 * arxForm.tempDir, and readDatafile reads that file's entries into arxForm.dataStructs or adds a
 * single typed child node. The remaining readers take a tree node whose comma-separated Tag holds
 * a byte offset in its third field and parse the expanded file at that offset. They fill shared
 * arxForm fields (matStruct, acModel, materialStruct, skeletonStruct) or write DDS and TGA files
 * next to the expanded file. Paths come from the node's ancestors: Parent.Parent names the
 * expanded file and the node above it names its folder. findMaterial resolves texture IDs through
 * the tree and calls createDDS for textures not yet on disk. Errors are mostly shown in message
 * boxes, but readers that use only try/finally let exceptions reach the caller, and the long loops
 * report progress on a 0 to 360 scale when arxForm.pgMeter is set.
 */
using System;
using System.Collections.Generic;

// Reads datafiles and forge files, and extracts their images, materials, models and skeletons
namespace ARchive_neXt
{
    /// <summary>
    /// Holds only static methods that share state through arxForm's static fields and the files
    /// under arxForm.tempDir, so one call's output is often the next call's input, for example
    /// expandDatafile before readDatafile before the entry readers.
    /// </summary>
    internal class AssetExtractor2
    {
        #region Images
        // Rebuilds a DDS file from a texture entry and returns the path to it, or "" when the entry cannot be read
        internal static string createDDS(System.Windows.Forms.TreeNode tNode)
        {
            // errFound lets the read step record its failure and still fall through to close both
            // streams before returning "", since the catch block does not return by itself.
            bool errFound = false;
            // Starts empty so the variable has a value on every path; when the read fails the
            // method returns before it is written out.
            byte[] imageData = new byte[0];
            int width = 0, height = 0, format = 0, mipCount = 0, dataSize = 0;
            long dataPointer;
            string extension, sourceFile, targetFile;
            // Written one character at a time below; with BinaryWriter's default UTF-8 encoding
            // each of these ASCII characters takes one byte, giving the four-byte DDS magic.
            string[] ddsMagic = new string[] { "D", "D", "S", " " };
            string[] fourCC;
            string[] tagParts;

            // The source is the expanded datafile named after the entry's grandparent node, inside
            // a folder named after the node one level higher, the same folder-and-name scheme
            // expandDatafile writes; the DDS lands in that folder under the entry's own text.
            extension = common.returnExtension(tNode);
            // Tag is split on commas: the second field becomes the output extension and the third
            // is the entry's byte offset in the expanded file. A tag with fewer than three fields
            // throws here, outside any try.
            tagParts = tNode.Tag.ToString().Split(new string[] { "," }, StringSplitOptions.None);
            sourceFile = arxForm.tempDir + "\\" + tNode.Parent.Parent.Parent.Text + "\\" + tNode.Parent.Parent.Text + "." + extension;
            targetFile = arxForm.tempDir + "\\" + tNode.Parent.Parent.Parent.Text + "\\" + tNode.Text + "." + tagParts[1];
            // The header fields start 15 bytes past the stored offset: width at +15, height at
            // +19, format at +27, mip count at +39 and the data size at +247, with the pixel data
            // following at +251.
            dataPointer = Convert.ToInt64(tagParts[2]) + 15L;

            // FileShare.None makes any other open of this file fail while it is held, so callers
            // must close their own readers on it first.
            System.IO.FileStream inStream = new System.IO.FileStream(sourceFile, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.None);
            System.IO.BinaryReader reader = new System.IO.BinaryReader(inStream);
            try
            {
                reader.BaseStream.Position = dataPointer;
                width = reader.ReadInt32();
                height = reader.ReadInt32();
                reader.BaseStream.Position += 4L;
                format = reader.ReadInt32();
                reader.BaseStream.Position += 8L;
                mipCount = reader.ReadInt32();
                reader.BaseStream.Position += 204L;
                dataSize = reader.ReadInt32();
                // Math.Min clamps the read to the bytes left in the file, so a data size larger
                // than the remainder yields a shorter pixel block rather than an exception.
                imageData = reader.ReadBytes((int)Math.Min(dataSize, reader.BaseStream.Length - reader.BaseStream.Position));
            }
            catch (Exception ex)
            {
                errFound = true;
                System.Windows.Forms.MessageBox.Show("Error reading the image file!\n\n" + ex.Message + "\n\n" + ex.StackTrace, "Image Read Error", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand);
            }
            // Closing here rather than in a finally still runs on both paths because the catch
            // above keeps the exception from leaving the method.
            reader.Close();
            inStream.Close();
            // A failed read yields an empty string and leaves the node's Tag and ImageKey
            // unchanged; findMaterial passes this value on as the texture path.
            if (errFound)
                return "";

            // FileMode.Create replaces any earlier file at the target path.
            System.IO.FileStream outStream = new System.IO.FileStream(targetFile, System.IO.FileMode.Create, System.IO.FileAccess.Write, System.IO.FileShare.None);
            System.IO.BinaryWriter writer = new System.IO.BinaryWriter(outStream);
            try
            {
                // The output is the 4-byte magic followed by a 124-byte header: seven ints, eleven
                // reserved ints, a 32-byte pixel format, the caps int and four trailing zero ints,
                // which adds up to 124 when returnDXT yields four characters.
                for (int i = 0; i < ddsMagic.Length; i++)
                    writer.Write(Convert.ToChar(ddsMagic[i]));
                writer.Write(124);          // Header size
                writer.Write(0x000A1007);   // Header flags
                // The DDS header stores height before width, the reverse of the order they were
                // read in.
                writer.Write(height);
                writer.Write(width);
                // The source's data size goes into the header field DDS uses for the linear size
                // of the top level.
                writer.Write(dataSize);
                writer.Write(0);            // Depth
                writer.Write(mipCount);
                for (int i = 0; i < 11; i++)
                    writer.Write(0);        // Reserved
                writer.Write(32);           // Pixel format size
                // Formats 0 and 7 are marked as uncompressed in the pixel-format flags and every
                // other format as FourCC, yet the characters from returnDXT are written in both
                // cases.
                if (format == 0 || format == 7)
                    writer.Write(64);       // Uncompressed RGB
                else
                    writer.Write(4);        // FourCC
                fourCC = common.returnDXT(format);
                for (int i = 0; i < fourCC.Length; i++)
                    writer.Write(Convert.ToChar(fourCC[i]));
                // Bit count plus the four channel masks, all zero; with the size, flags and FourCC
                // this fills the pixel format's 32 bytes.
                for (int i = 0; i < 5; i++)
                    writer.Write(0);        // Bit count and masks
                writer.Write(0x00401008);   // Caps
                // Zeros for the remaining caps ints and the last reserved int, which complete the
                // 124-byte header.
                for (int i = 0; i < 4; i++)
                    writer.Write(0);
                // The pixel data follows the header unchanged; no conversion is made between the
                // source layout and the DDS layout.
                writer.Write(imageData);
            }
            catch (Exception ex)
            {
                System.Windows.Forms.MessageBox.Show("Error writing the image file!\n\n" + ex.Message + "\n\n" + ex.StackTrace, "Image Write Error", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand);
            }
            writer.Flush();
            writer.Close();
            outStream.Close();

            // Once written, ImageKey keeps the old comma-separated tag and Tag becomes
            // parent-name,output-path, so code reading the node afterwards finds the file path in
            // the second Tag field and the original entry data in ImageKey.
            tNode.ImageKey = tNode.Tag.ToString();
            tNode.Tag = tNode.Parent.Name + "," + targetFile;
            return targetFile;
        }

        // Copies a TGA image out of the expanded datafile and returns the path to it
        internal static string createTGA(System.Windows.Forms.TreeNode tNode)
        {
            byte[] imageData;
            int dataSize;
            long dataPointer;
            string sourceFile, targetFile;
            string[] tagParts;

            // Same Tag layout as in createDDS: the second field is the output extension and the
            // third the entry's offset.
            tagParts = tNode.Tag.ToString().Split(new string[] { "," }, StringSplitOptions.None);
            // Unlike the other readers this one always opens the .act file the datafile was
            // expanded into, without asking common.returnExtension for the extension.
            sourceFile = arxForm.tempDir + "\\" + tNode.Parent.Parent.Parent.Text + "\\" + tNode.Parent.Parent.Text + ".act";
            targetFile = arxForm.tempDir + "\\" + tNode.Parent.Parent.Parent.Text + "\\" + tNode.Text + "." + tagParts[1];
            dataPointer = Convert.ToInt64(tagParts[2]);

            System.IO.FileStream inStream = new System.IO.FileStream(sourceFile, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.None);
            System.IO.BinaryReader reader = new System.IO.BinaryReader(inStream);
            try
            {
                // The 4-byte data size sits 39 bytes after the entry's offset and the image bytes
                // follow it directly, so the image is copied verbatim rather than rebuilt as
                // createDDS does.
                reader.BaseStream.Position = dataPointer + 39L;
                dataSize = reader.ReadInt32();
                // Clamped to the bytes left in the file, as in createDDS.
                imageData = reader.ReadBytes((int)Math.Min(dataSize, reader.BaseStream.Length - reader.BaseStream.Position));
            }
            finally
            {
                // There is no catch here, so a read error closes the file and then reaches the
                // caller; only write errors are shown in a message box.
                reader.Close();
                inStream.Close();
            }

            System.IO.FileStream outStream = new System.IO.FileStream(targetFile, System.IO.FileMode.Create, System.IO.FileAccess.Write, System.IO.FileShare.None);
            System.IO.BinaryWriter writer = new System.IO.BinaryWriter(outStream);
            try
            {
                writer.Write(imageData);
            }
            catch (Exception ex)
            {
                System.Windows.Forms.MessageBox.Show("Error writing the image file!\n\n" + ex.Message + "\n\n" + ex.StackTrace, "Image Write Error", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand);
            }
            writer.Flush();
            writer.Close();
            outStream.Close();

            // Tag and ImageKey are rewritten the same way as in createDDS.
            tNode.ImageKey = tNode.Tag.ToString();
            tNode.Tag = tNode.Parent.Name + "," + targetFile;
            return targetFile;
        }
        #endregion

        #region Datafiles
        // Decompresses a DATAFILE out of the forge into the temp folder
        internal static void expandDatafile(string strPath, System.Windows.Forms.TreeNode tNode)
        {
            // One decompressor instance serves every chunk of every block in this call.
            ArchiveX.Archive_XLZO lzo = new ArchiveX.Archive_XLZO();
            int headerSize, progressCount;
            long dataPointer;
            string fileName = "";
            string signature = "";
            string outputFile = "";
            System.IO.FileStream outStream = null;
            // The first Tag field is the datafile's byte offset inside the forge at strPath.
            string[] tagParts = tNode.Tag.ToString().Split(new string[] { "," }, StringSplitOptions.None);
            dataPointer = Convert.ToInt64(tagParts[0]);

            // FileShare.Read lets other readers open the forge at the same time, unlike the
            // FileShare.None used by the entry readers.
            System.IO.FileStream inStream = new System.IO.FileStream(strPath, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.Read);
            System.IO.BinaryReader reader = new System.IO.BinaryReader(inStream);
            // When preLoad is set the waiting form's label is left alone, and the error path below
            // also leaves the form untouched.
            if (!arxForm.preLoad)
                arxWaiting.updateMessageLabel("Decompressing datafile ...");
            try
            {
                reader.BaseStream.Position = dataPointer;
                // The datafile begins with a 4-byte header length; the compressed stream starts
                // right after that many bytes.
                headerSize = reader.ReadInt32();
                reader.BaseStream.Position += headerSize;
                // The 8-byte value becomes 16 upper-case hex digits (X8 gives at least eight,
                // PadLeft fills the rest) and is compared as text with a fixed block signature;
                // the same check is repeated after every block.
                signature = string.Format("{0:X8}", reader.ReadInt64()).PadLeft(16, '0');
                if (signature != "1004FA9957FBAA33")
                {
                    // On a mismatch the waiting form is closed on its own thread through Invoke
                    // and released, and the method returns before touching the tree node or
                    // creating any file.
                    if (!arxForm.preLoad)
                    {
                        arxForm.waitForm.Invoke(new Action(arxForm.waitForm.Close));
                        arxForm.waitForm.Dispose();
                        arxForm.waitForm = null;
                    }
                    reader.Close();
                    inStream.Close();
                    System.Windows.Forms.MessageBox.Show("This is not a compressed DATAFILE, and its contents are unknown.", "Not a Compressed DATAFILE", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Asterisk);
                    return;
                }

                // Each compressed block is made of chunks, which are appended to the output file
                while (signature == "1004FA9957FBAA33")
                {
                    // Block header after the signature: 2 skipped bytes, the compression type byte
                    // handed to the decompressor, two ignored shorts, then the chunk count,
                    // followed by one pair of sizes per chunk.
                    reader.BaseStream.Position += 2L;
                    byte compressionType = reader.ReadByte();
                    reader.ReadInt16();
                    reader.ReadInt16();
                    short chunkCount = reader.ReadInt16();
                    ushort[] compressedSizes = new ushort[chunkCount];
                    ushort[] uncompressedSizes = new ushort[chunkCount];
                    // Each pair lists the uncompressed size first and the compressed size second;
                    // both are unsigned 16-bit, so a chunk holds at most 65535 bytes either way.
                    for (int i = 0; i < chunkCount; i++)
                    {
                        uncompressedSizes[i] = reader.ReadUInt16();
                        compressedSizes[i] = reader.ReadUInt16();
                    }

                    // fileName starts from the node's text on the first block only; later blocks
                    // reuse the value returnFilename produced before, passing it through again.
                    if (fileName == "")
                        fileName = tNode.Text;
                    fileName = common.returnFilename(fileName);
                    // The output goes to tempDir\<parent node text>\<name>.act and the folder is
                    // created on first use.
                    outputFile = arxForm.tempDir + "\\" + tNode.Parent.Text + "\\" + fileName + ".act";
                    if (!System.IO.Directory.Exists(arxForm.tempDir + "\\" + tNode.Parent.Text))
                        System.IO.Directory.CreateDirectory(arxForm.tempDir + "\\" + tNode.Parent.Text);

                    // The progress counter restarts with each block, so the meter shows the share
                    // of the current block's chunks, not of the whole datafile.
                    progressCount = 0;
                    // Append mode puts each block's output after the previous block's, giving one
                    // contiguous decompressed file; a file already at that path is extended rather
                    // than replaced.
                    outStream = new System.IO.FileStream(outputFile, System.IO.FileMode.Append, System.IO.FileAccess.Write, System.IO.FileShare.None);
                    System.IO.BinaryWriter writer = new System.IO.BinaryWriter(outStream);
                    for (int chunk = 0; chunk < chunkCount; chunk++)
                    {
                        byte[] decompressed;
                        // Each chunk is preceded by a 4-byte value that is read and discarded.
                        reader.ReadInt32();
                        byte[] compressed = reader.ReadBytes(compressedSizes[chunk]);
                        // A chunk whose compressed and uncompressed sizes match is stored raw and
                        // copied as is; any other chunk is decompressed with its listed
                        // uncompressed size.
                        if (compressedSizes[chunk] != uncompressedSizes[chunk])
                            decompressed = lzo.Decompress(compressionType, compressed, uncompressedSizes[chunk]);
                        else
                            decompressed = compressed;
                        writer.Write(decompressed);

                        // Progress is reported every pgRefresh chunks on a 0 to 360 scale, never
                        // on the last chunk. For example, with pgRefresh 50 and 200 chunks, the
                        // update after the fiftieth chunk sends 50 / 200 * 360 = 90.
                        if (arxForm.pgMeter)
                        {
                            progressCount++;
                            if (progressCount == arxForm.pgRefresh && chunk + 1 != chunkCount)
                            {
                                int progress = (int)((double)(chunk + 1) / chunkCount * 360d);
                                // The form may already be gone, so the update is only sent while
                                // waitForm is set.
                                if (arxForm.waitForm != null)
                                    arxWaiting.updateProgress(progress);
                                progressCount = 0;
                            }
                        }
                    }
                    // The next 8 bytes decide whether another block follows; anything but the
                    // signature ends the loop, and reading past the end of the stream throws into
                    // the catch below.
                    signature = string.Format("{0:X8}", reader.ReadInt64()).PadLeft(16, '0');
                    writer.Flush();
                    writer.Close();
                    outStream.Close();
                }
                // After the last block the node is marked as expanded: Tag becomes 0, Name becomes
                // "act" and its first child node is removed, which throws into the catch if it has
                // none.
                tNode.Tag = 0;
                tNode.Name = "act";
                tNode.Nodes.RemoveAt(0);
            }
            catch (Exception ex)
            {
                // The output of a block that failed midway is still open
                if (outStream != null)
                    outStream.Close();
                System.Windows.Forms.MessageBox.Show("Error expanding DATAFILE\n\n" + ex.Message + "\n\n" + ex.StackTrace, "DATAFILE Error", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand);
            }
            // These closes are not reached on the early return above, which closes both streams
            // itself.
            reader.Close();
            inStream.Close();
        }

        // Reads the table of contents of an expanded DATAFILE
        internal static void readDatafile(string strPath, System.Windows.Forms.TreeNode tNode)
        {
            // A missing file is only reported, with no change to the tree or to
            // arxForm.dataStructs.
            if (System.IO.File.Exists(strPath))
            {
                int progressCount;
                short entryCount;
                // The file is read sequentially from its start, with FileShare.None keeping other
                // opens out while it is held.
                System.IO.FileStream inStream = new System.IO.FileStream(strPath, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.None);
                System.IO.BinaryReader reader = new System.IO.BinaryReader(inStream);
                if (!arxForm.preLoad)
                    arxWaiting.updateMessageLabel("Reading datafile information ...");
                try
                {
                    // A count of zero marks a file holding one resource with no table of contents;
                    // any other count is followed by that many ID records and then that many data
                    // entries.
                    entryCount = reader.ReadInt16();
                    if (entryCount == 0)
                    {
                        // A single resource, identified by its type tag
                        System.Windows.Forms.ContextMenuStrip contextMenu;
                        string resourceType = "";
                        string[] pathParts;
                        System.Windows.Forms.TreeNode resourceNode = tNode;
                        // The type tag is four characters read with the reader's default UTF-8
                        // decoding, one byte each for ASCII text.
                        for (int i = 0; i < 4; i++)
                            resourceType += reader.ReadChar().ToString();
                        // The node text is the piece before the last dot of the path, for example
                        // tmp\forge\body.act splits into tmp, forge, body and act and yields body.
                        pathParts = strPath.Split(new string[] { "\\", "." }, StringSplitOptions.None);
                        // The child is keyed by the type tag and shown with the file's base name;
                        // its Tag holds the same type tag.
                        resourceNode.Nodes.Add(resourceType, pathParts[pathParts.Length - 2]);
                        resourceNode.LastNode.Tag = resourceType;
                        // The menu is chosen by comparing the child's key against the listed type
                        // names; a tag matching none of them gets the general export menu.
                        switch (resourceNode.LastNode.Name)
                        {
                            case "DDS":
                            case "TGA":
                                contextMenu = arxForm.arxImages;
                                break;
                            case "HDMDL":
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
                        resourceNode.LastNode.ContextMenuStrip = contextMenu;
                    }
                    else
                    {
                        // unnamedCount numbers nameless entries in file order: the first becomes
                        // Unnamed_0000, the next Unnamed_0001, each padded to four digits.
                        int unnamedCount = 0;
                        progressCount = 0;
                        string[] fileIDs = new string[entryCount];
                        // The shared arxForm.dataStructs array is replaced by one sized to this
                        // datafile, so entries from any datafile read earlier are dropped.
                        arxForm.dataStructs = new arxForm.acDataStruct[entryCount];

                        // First the list of file IDs
                        for (int i = 0; i < entryCount; i++)
                        {
                            // Each ID record is 14 bytes plus two per extra item: an 8-byte ID
                            // kept as hex text padded to 16 digits, 4 skipped bytes, a 2-byte
                            // extra count and the skipped extra items. An extra count of 3 makes
                            // the record 20 bytes.
                            fileIDs[i] = string.Format("{0:X4}", reader.ReadInt64()).PadLeft(16, '0');
                            reader.BaseStream.Position += 4L;
                            int extraCount = reader.ReadInt16();
                            reader.BaseStream.Position += extraCount * 2;
                            // Both passes share one progress counter, reported every pgRefresh
                            // entries on a 0 to 360 scale and not on the last entry.
                            if (arxForm.pgMeter)
                            {
                                progressCount++;
                                if (progressCount == arxForm.pgRefresh && i + 1 != entryCount)
                                {
                                    int progress = (int)((double)(i + 1) / entryCount * 360d);
                                    if (arxForm.waitForm != null)
                                        arxWaiting.updateProgress(progress);
                                    progressCount = 0;
                                }
                            }
                        }

                        // Then the data entries themselves
                        for (int i = 0; i < entryCount; i++)
                        {
                            // The second pass reads the data entries in the same order, so entry i
                            // pairs with the i-th ID read above.
                            arxForm.dataStructs[i] = default(arxForm.acDataStruct);
                            arxForm.dataStructs[i].dsFileID = fileIDs[i];
                            // Each entry starts with a data ID, the data size and the name length,
                            // all 4-byte ints, followed by the name one character at a time.
                            arxForm.dataStructs[i].dsDataID = reader.ReadInt32();
                            arxForm.dataStructs[i].dsDataSize = reader.ReadInt32();
                            arxForm.dataStructs[i].dsFileNameSize = reader.ReadInt32();
                            arxForm.dataStructs[i].dsFileName = "";
                            for (int c = 0; c < arxForm.dataStructs[i].dsFileNameSize; c++)
                            {
                                char nameChar = reader.ReadChar();
                                arxForm.dataStructs[i].dsFileName += nameChar.ToString();
                            }
                            if (arxForm.dataStructs[i].dsFileName == "")
                            {
                                arxForm.dataStructs[i].dsFileName = "Unnamed_" + unnamedCount.ToString().PadLeft(4, '0');
                                unnamedCount++;
                            }
                            // Every name, read or generated, is passed through
                            // common.returnFilename before it is stored.
                            arxForm.dataStructs[i].dsFileName = common.returnFilename(arxForm.dataStructs[i].dsFileName);
                            // The stored pointer is one byte before the flag byte read next, that
                            // is the last byte of the name, or of the name length when the name is
                            // empty.
                            arxForm.dataStructs[i].dsDataPointer = reader.BaseStream.Position - 1L;

                            // A flag of 1 means a table sits between the name and the data: 3
                            // bytes, a 4-byte count and 12 bytes per item, all skipped. A count of
                            // 5 skips 3 + 4 + 60 = 67 bytes.
                            byte hasTable = reader.ReadByte();
                            if (hasTable == 1)
                            {
                                reader.BaseStream.Position += 3L;
                                int tableCount = reader.ReadInt32();
                                reader.BaseStream.Position += 12 * tableCount;
                            }
                            // The data is skipped by its stated size, so each entry's size must be
                            // exact for the next entry to be found.
                            reader.BaseStream.Position += arxForm.dataStructs[i].dsDataSize;

                            if (arxForm.pgMeter)
                            {
                                progressCount++;
                                if (progressCount == arxForm.pgRefresh && i + 1 != entryCount)
                                {
                                    int progress = (int)((double)(i + 1) / entryCount * 360d);
                                    if (arxForm.waitForm != null)
                                        arxWaiting.updateProgress(progress);
                                    progressCount = 0;
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    System.Windows.Forms.MessageBox.Show("Error reading the DATFILE!\n\n" + ex.Message + "\n\n" + ex.StackTrace, "DATAFILE Error", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand);
                }
                reader.Close();
                inStream.Close();
            }
            else
            {
                System.Windows.Forms.MessageBox.Show("DATAFILE missing!", "Missing File", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand);
            }
        }

        // Reads the index of a forge file
        internal static void readForge(string strPath, System.Windows.Forms.TreeNode tNode)
        {
            char currentChar;
            int entryCount, forgeID, totalFiles, firstIndex, progressCount;
            long nameTablePointer, indexPointer, entryTablePointer, nextBlockPointer, nextNamePointer;
            string signature = "";
            // The forge is opened with FileShare.None, so it must not be open elsewhere during the
            // read.
            System.IO.FileStream inStream = new System.IO.FileStream(strPath, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.None);
            System.IO.BinaryReader reader = new System.IO.BinaryReader(inStream);
            if (!arxForm.preLoad)
                arxWaiting.updateMessageLabel("Reading forge file ...");
            try
            {
                // The signature is a zero-terminated string at the start of the file, compared
                // case-insensitively with "scimitar".
                while ((currentChar = reader.ReadChar()) != 0)
                    signature += currentChar.ToString();

                if (signature.ToLower() == "scimitar")
                {
                    // After the signature come the forge ID, copied into every entry, and the
                    // 8-byte offset of the index.
                    forgeID = reader.ReadInt32();
                    indexPointer = reader.ReadInt64();
                    reader.BaseStream.Position = indexPointer;
                    totalFiles = reader.ReadInt32();
                    // Each entry record read below is 20 bytes (two longs and an int), so a total
                    // that could not fit in the file, or a negative one, rejects the file before
                    // the array is allocated. For instance 1,000 entries need at least 20,000
                    // bytes.
                    if (totalFiles < 0 || totalFiles * 20L > reader.BaseStream.Length)
                    {
                        System.Windows.Forms.MessageBox.Show("Not a valid forge file!", "Not a Valid File", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand);
                        reader.Close();
                        inStream.Close();
                        return;
                    }
                    // 32 bytes after the total comes the offset of the first index block.
                    reader.BaseStream.Position += 32L;
                    nextBlockPointer = reader.ReadInt64();
                    // fileStructs is replaced and sized by the declared total; zero-size entries
                    // removed below shrink it.
                    arxForm.fileStructs = new arxForm.acFileStruct[totalFiles];
                    // visitedBlocks ends the walk when a block offset repeats, since HashSet.Add
                    // returns false for it, so a chain that loops back stops; an offset of -1 ends
                    // it normally.
                    HashSet<long> visitedBlocks = new HashSet<long>();

                    // The index is split into linked blocks
                    while (nextBlockPointer != -1L && visitedBlocks.Add(nextBlockPointer))
                    {
                        reader.BaseStream.Position = nextBlockPointer;
                        // Block header: entry count, 4 skipped bytes, entry table offset, next
                        // block offset, first index, 4 skipped bytes and name table offset, 40
                        // bytes in all.
                        entryCount = reader.ReadInt32();
                        reader.BaseStream.Position += 4L;
                        entryTablePointer = reader.ReadInt64();
                        nextBlockPointer = reader.ReadInt64();
                        // totalFiles - fileStructs.Length is how many entries earlier blocks
                        // dropped, and each drop moved later slots down by one. If block one
                        // dropped 2 entries and block two declares first index 100, its entries
                        // start at slot 98.
                        firstIndex = reader.ReadInt32() - (totalFiles - arxForm.fileStructs.Length);   // less the entries dropped so far
                        reader.ReadInt32();
                        nameTablePointer = reader.ReadInt64();
                        // droppedAt records, for this block, the slots where a zero-size entry was
                        // removed, so the name pass can step over that entry's name record.
                        List<int> droppedAt = new List<int>();

                        // Data pointers, IDs and sizes
                        reader.BaseStream.Position = entryTablePointer;
                        progressCount = 0;
                        for (int i = firstIndex; i < firstIndex + entryCount; i++)
                        {
                            // Each record is the data offset, the data ID and the data size, 20
                            // bytes in all.
                            arxForm.fileStructs[i] = default(arxForm.acFileStruct);
                            arxForm.fileStructs[i].forgeID = forgeID;
                            arxForm.fileStructs[i].fileDataPointer = reader.ReadInt64();
                            arxForm.fileStructs[i].fileDataID = reader.ReadInt64();
                            arxForm.fileStructs[i].fileDataSize = reader.ReadInt32();
                            // A zero-size entry is cut from the array by copying it through a
                            // List, entryCount drops by one and i steps back, so the next record
                            // fills the same slot. With first index 0 and three records where the
                            // second is empty, slots 0 and 1 end up holding the first and third
                            // records.
                            if (arxForm.fileStructs[i].fileDataSize == 0)
                            {
                                List<arxForm.acFileStruct> fileList = new List<arxForm.acFileStruct>(arxForm.fileStructs);
                                fileList.RemoveAt(i);
                                arxForm.fileStructs = fileList.ToArray();
                                entryCount--;
                                // The next entry takes this slot; the dropped entry's name record is passed over below
                                droppedAt.Add(i);
                                // Consecutive empty records revisit the same slot, so droppedAt
                                // can hold one index several times.
                                i--;
                            }
                            if (arxForm.pgMeter)
                            {
                                progressCount++;
                                // The progress figure is taken relative to the block's end slot,
                                // firstIndex + entryCount, on a 0 to 360 scale.
                                if (progressCount == arxForm.pgRefresh && i + 1 != firstIndex + entryCount)
                                {
                                    int progress = (int)((double)(i + 1) / (firstIndex + entryCount) * 360d);
                                    if (arxForm.waitForm != null)
                                        arxWaiting.updateProgress(progress);
                                    progressCount = 0;
                                }
                            }
                        }

                        // File IDs, time stamps and names
                        reader.BaseStream.Position = nameTablePointer;
                        // The name table holds a record for every entry of the block, including
                        // dropped ones, so records and slots are realigned through droppedAt.
                        progressCount = 0;
                        for (int i = firstIndex; i < firstIndex + entryCount; i++)
                        {
                            // Each name record is 192 bytes: 4 skipped, the 8-byte file ID, 28
                            // skipped, the 4-byte time stamp, then 148 bytes holding the name. One
                            // record is skipped for every drop recorded at this slot before the
                            // slot's own record is read.
                            while (droppedAt.Remove(i))
                                reader.BaseStream.Position += 192L;
                            reader.BaseStream.Position += 4L;
                            arxForm.fileStructs[i].fileID = reader.ReadInt64();
                            reader.BaseStream.Position += 28L;
                            arxForm.fileStructs[i].timeStamp = reader.ReadInt32();
                            nextNamePointer = reader.BaseStream.Position + 148L;
                            arxForm.fileStructs[i].fileName = "";
                            // The name is zero-terminated inside its fixed area; the seek to
                            // nextNamePointer afterwards reaches the next record whatever the
                            // name's length.
                            while ((currentChar = reader.ReadChar()) != 0)
                                arxForm.fileStructs[i].fileName += currentChar.ToString();
                            // A nameless entry is named from the forge's file name and the data ID
                            // in hex, so a forge file base.forge with ID 0x1A2B gives base_1A2B.
                            if (arxForm.fileStructs[i].fileName == "")
                            {
                                string[] pathParts = strPath.Split(new string[] { "\\", ".", "," }, StringSplitOptions.None);
                                arxForm.fileStructs[i].fileName = pathParts[pathParts.Length - 2] + "_" + string.Format("{0:X4}", arxForm.fileStructs[i].fileDataID);
                            }
                            arxForm.fileStructs[i].fileName = common.returnFilename(arxForm.fileStructs[i].fileName);
                            reader.BaseStream.Position = nextNamePointer;
                            if (arxForm.pgMeter)
                            {
                                progressCount++;
                                if (progressCount == arxForm.pgRefresh && i + 1 != firstIndex + entryCount)
                                {
                                    int progress = (int)((double)(i + 1) / (firstIndex + entryCount) * 360d);
                                    if (arxForm.waitForm != null)
                                        arxWaiting.updateProgress(progress);
                                    progressCount = 0;
                                }
                            }
                        }
                    }
                }
                else
                {
                    // A wrong signature is only reported; fileStructs keeps whatever it held
                    // before.
                    System.Windows.Forms.MessageBox.Show("Not a valid forge file!", "Not a Valid File", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand);
                }
            }
            catch (Exception ex)
            {
                // On an exception the entries filled so far stay in fileStructs and later slots
                // keep their default values.
                System.Windows.Forms.MessageBox.Show("Error reading the forge file!\n\n" + ex.Message + "\n\n" + ex.StackTrace, "Forge File Error", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand);
            }
            reader.Close();
            inStream.Close();
        }
        #endregion

        #region Materials
        // Finds the textures of a material, creating the DDS files where needed
        internal static string[] findMaterial(System.Windows.Forms.TreeNode tNode)
        {
            long dataPointer;
            string textureFile, sourceFile, extension, textureSetID;
            // Each of the three slots ends as a DDS path, "NULL" when nothing was resolved, or the
            // empty string createDDS returns when its read fails.
            string[] textures = new string[] { "NULL", "NULL", "NULL" };
            string[] separator = new string[] { "," };
            string[] tagParts;
            extension = common.returnExtension(tNode);
            // The root node is used for the texture search below, so a texture may be found
            // anywhere in the tree.
            System.Windows.Forms.TreeNode rootNode = common.returnRoot(tNode);
            System.Windows.Forms.TreeNode[] textureNodes = new System.Windows.Forms.TreeNode[3];
            System.Windows.Forms.TreeNode[] foundNodes;

            tagParts = tNode.Tag.ToString().Split(separator, StringSplitOptions.None);
            // Same path scheme as the other readers: the material's expanded file inside its
            // folder.
            sourceFile = arxForm.tempDir + "\\" + tNode.Parent.Parent.Parent.Text + "\\" + tNode.Parent.Parent.Text + "." + extension;
            // The texture set ID is an 8-byte value 27 bytes past the entry's offset.
            dataPointer = Convert.ToInt64(tagParts[2]) + 27L;

            System.IO.FileStream inStream = new System.IO.FileStream(sourceFile, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.None);
            System.IO.BinaryReader reader = new System.IO.BinaryReader(inStream);
            try
            {
                reader.BaseStream.Position = dataPointer;
                // IDs are matched as node keys in hex text, padded to 16 digits.
                textureSetID = string.Format("{0:X4}", reader.ReadInt64()).PadLeft(16, '0');
                // The set is searched only under the material's own datafile node, which is why
                // its offset can be read from the file that is already open.
                foundNodes = tNode.Parent.Parent.Nodes.Find(textureSetID, true);
                if (foundNodes.Length != 0)
                {
                    arxForm.arxTexSetName = foundNodes[0].Text;
                    // The set's Tag has the same layout; its three texture IDs start 17 bytes past
                    // its offset, each followed by 2 skipped bytes, a 10-byte stride.
                    tagParts = foundNodes[0].Tag.ToString().Split(separator, StringSplitOptions.None);
                    reader.BaseStream.Position = Convert.ToInt64(tagParts[2]) + 17L;
                    for (int i = 0; i < 3; i++)
                    {
                        textures[i] = string.Format("{0:X4}", reader.ReadInt64()).PadLeft(16, '0');
                        reader.BaseStream.Position += 2L;
                    }
                    for (int i = 0; i < 3; i++)
                    {
                        // Slots still at "NULL" or equal to "00000000" are not searched.
                        if (textures[i] != "00000000" && textures[i] != "NULL")
                        {
                            // Texture IDs are searched across the whole tree; the first match
                            // supplies the name kept in the slot and the node used to build the
                            // file below, and a miss turns the slot into "NULL".
                            foundNodes = rootNode.Nodes.Find(textures[i], true);
                            if (foundNodes.Length != 0)
                            {
                                textures[i] = foundNodes[0].Text;
                                textureNodes[i] = foundNodes[0];
                            }
                            else
                            {
                                textures[i] = "NULL";
                            }
                        }
                    }
                }
            }
            finally
            {
                // Read errors are not caught here and reach the caller after this close. The file
                // is closed before any DDS is built because createDDS opens its source with
                // FileShare.None and the texture may live in this same file.
                reader.Close();
                inStream.Close();
            }

            for (int i = 0; i < 3; i++)
            {
                if (textures[i] != "NULL" && textures[i] != "00000000")
                {
                    // The expected file is tempDir\<texture's folder node text>\<texture
                    // name>.DDS; an existing one is reused, otherwise createDDS builds it and its
                    // returned path goes into the slot.
                    textureFile = arxForm.tempDir + "\\" + textureNodes[i].Parent.Parent.Parent.Text + "\\" + textures[i] + ".DDS";
                    if (!System.IO.File.Exists(textureFile))
                        textures[i] = createDDS(textureNodes[i]);
                    else
                        textures[i] = textureFile;
                }
            }
            return textures;
        }

        // Reads a material into arxForm.matStruct
        internal static void readMaterial(System.Windows.Forms.TreeNode tNode)
        {
            long dataPointer;
            string sourceFile, extension;
            string[] tagParts;
            extension = common.returnExtension(tNode);
            // Same path and Tag scheme as the other entry readers.
            sourceFile = arxForm.tempDir + "\\" + tNode.Parent.Parent.Parent.Text + "\\" + tNode.Parent.Parent.Text + "." + extension;
            tagParts = tNode.Tag.ToString().Split(new string[] { "," }, StringSplitOptions.None);
            dataPointer = Convert.ToInt64(tagParts[2]);

            System.IO.FileStream inStream = new System.IO.FileStream(sourceFile, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.None);
            System.IO.BinaryReader reader = new System.IO.BinaryReader(inStream);
            try
            {
                // Fields follow at fixed distances from offset + 3: the file ID (8 bytes), the
                // type (4), 2 skipped, a shader reference (8), 2 skipped, a set reference (8), 4
                // skipped, two 4-byte values, then further 4-byte values after gaps of 69, 12 and
                // 4 bytes, and finally the entry count.
                reader.BaseStream.Position = dataPointer + 3L;
                // Every reference is stored as hex text, padded to 16 digits for 8-byte values and
                // 8 digits for 4-byte values.
                arxForm.matStruct.fileID = string.Format("{0:X4}", reader.ReadInt64()).PadLeft(16, '0');
                arxForm.matStruct.resType = string.Format("{0:X4}", reader.ReadInt32()).PadLeft(8, '0');
                reader.BaseStream.Position += 2L;
                arxForm.matStruct.shaderRef = string.Format("{0:X4}", reader.ReadInt64()).PadLeft(16, '0');
                reader.BaseStream.Position += 2L;
                arxForm.matStruct.matSetRefA = string.Format("{0:X4}", reader.ReadInt64()).PadLeft(16, '0');
                reader.BaseStream.Position += 4L;
                arxForm.matStruct.matSetRefB = string.Format("{0:X4}", reader.ReadInt32()).PadLeft(8, '0');
                arxForm.matStruct.unkRefA = string.Format("{0:X4}", reader.ReadInt32()).PadLeft(8, '0');
                reader.BaseStream.Position += 69L;
                arxForm.matStruct.unkRefB = string.Format("{0:X4}", reader.ReadInt32()).PadLeft(8, '0');
                reader.BaseStream.Position += 12L;
                arxForm.matStruct.unkRefH = string.Format("{0:X4}", reader.ReadInt32()).PadLeft(8, '0');
                reader.BaseStream.Position += 4L;
                arxForm.matStruct.unkCount = reader.ReadInt32();
                // Each entry takes at least 12 bytes (two 4-byte references, 2 skipped bytes and
                // the 2-byte instruction), so a count needing more than the bytes left, or a
                // negative one, is rejected before any array is allocated.
                if (!countFits(reader, arxForm.matStruct.unkCount, 12L))
                {
                    System.Windows.Forms.MessageBox.Show("Error reading the material!", "Material Read Error", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand);
                    reader.Close();
                    inStream.Close();
                    return;
                }

                // All the arrays are parallel and indexed by entry; fields an entry's instruction
                // does not read keep their defaults of zero, null or a zero vector.
                int count = arxForm.matStruct.unkCount;
                arxForm.matStruct.instruction = new short[count];
                arxForm.matStruct.unkRefC = new string[count];
                arxForm.matStruct.unkRefD = new string[count];
                arxForm.matStruct.unkFloat = new float[count];
                arxForm.matStruct.unkVector4_1 = new Microsoft.DirectX.Vector4[count];
                arxForm.matStruct.unkVector4_2 = new Microsoft.DirectX.Vector4[count];
                arxForm.matStruct.unkRefE = new string[count];
                arxForm.matStruct.unkRefF = new string[count];
                arxForm.matStruct.unkIntA = new int[count];
                arxForm.matStruct.unkIntB = new int[count];
                arxForm.matStruct.unkIntC = new int[count];
                arxForm.matStruct.unkIntD = new int[count];
                arxForm.matStruct.unkRefG = new string[count];
                arxForm.matStruct.unkRefI = new string[count];

                for (int i = 0; i < count; i++)
                {
                    arxForm.matStruct.unkRefC[i] = string.Format("{0:X4}", reader.ReadInt32()).PadLeft(8, '0');
                    arxForm.matStruct.unkRefD[i] = string.Format("{0:X4}", reader.ReadInt32()).PadLeft(8, '0');
                    reader.BaseStream.Position += 2L;
                    arxForm.matStruct.instruction[i] = reader.ReadInt16();
                    // The instruction decides what follows: 10 reads an int and a float (8 bytes),
                    // 13 an int and a four-float vector (20 bytes), and 19 one of two layouts
                    // chosen by the entry's second reference.
                    switch (arxForm.matStruct.instruction[i])
                    {
                        case 10:
                            arxForm.matStruct.unkIntA[i] = reader.ReadInt32();
                            arxForm.matStruct.unkFloat[i] = reader.ReadSingle();
                            break;
                        case 13:
                            arxForm.matStruct.unkIntA[i] = reader.ReadInt32();
                            arxForm.matStruct.unkVector4_1[i].X = reader.ReadSingle();
                            arxForm.matStruct.unkVector4_1[i].Y = reader.ReadSingle();
                            arxForm.matStruct.unkVector4_1[i].Z = reader.ReadSingle();
                            arxForm.matStruct.unkVector4_1[i].W = reader.ReadSingle();
                            break;
                        case 19:
                            // The two known layouts take 55 and 50 bytes; any other reference
                            // value stops the read.
                            switch (arxForm.matStruct.unkRefD[i])
                            {
                                case "7D08460D":
                                    reader.BaseStream.Position += 9L;
                                    arxForm.matStruct.unkRefE[i] = string.Format("{0:X4}", reader.ReadInt32()).PadLeft(8, '0');
                                    arxForm.matStruct.unkRefF[i] = string.Format("{0:X4}", reader.ReadInt32()).PadLeft(8, '0');
                                    reader.BaseStream.Position += 4L;
                                    arxForm.matStruct.unkIntA[i] = reader.ReadInt32();
                                    arxForm.matStruct.unkIntB[i] = reader.ReadInt32();
                                    arxForm.matStruct.unkIntC[i] = reader.ReadInt16();
                                    arxForm.matStruct.unkRefG[i] = string.Format("{0:X4}", reader.ReadInt64()).PadLeft(16, '0');
                                    arxForm.matStruct.unkIntD[i] = reader.ReadInt16();
                                    arxForm.matStruct.unkRefI[i] = string.Format("{0:X4}", reader.ReadInt64()).PadLeft(16, '0');
                                    reader.BaseStream.Position += 4L;
                                    break;
                                case "C52E2125":
                                    arxForm.matStruct.unkRefE[i] = string.Format("{0:X4}", reader.ReadInt64()).PadLeft(16, '0');
                                    reader.BaseStream.Position += 4L;
                                    arxForm.matStruct.unkRefF[i] = string.Format("{0:X4}", reader.ReadInt32()).PadLeft(8, '0');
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
                                default:
                                    // An unknown value ends the read at this entry, leaving it and
                                    // all later entries only partly filled; the streams are closed
                                    // here and once more by the finally block.
                                    System.Windows.Forms.MessageBox.Show("New Block Type - " + arxForm.matStruct.unkRefD[i], "New Block Type", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Asterisk);
                                    reader.Close();
                                    inStream.Close();
                                    return;
                            }
                            break;
                        default:
                            // An unknown instruction is handled the same way, because the length
                            // of its data, and so the start of the next entry, cannot be worked
                            // out.
                            System.Windows.Forms.MessageBox.Show("New Instruction Found - " + arxForm.matStruct.instruction[i].ToString(), "New Instruction", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Asterisk);
                            reader.Close();
                            inStream.Close();
                            return;
                    }
                }
            }
            finally
            {
                reader.Close();
                inStream.Close();
            }
        }
        #endregion

        #region Models
        // Reads a model into arxForm.acModel
        internal static void readModel(System.Windows.Forms.TreeNode tNode)
        {
            short scale;
            int blockCount, faceBytes, vertBytes;
            long dataPointer;
            string blockID = "";
            string sourceFile = "";
            string extension = "";
            string[] tagParts;
            extension = common.returnExtension(tNode);
            // acModel is reset on every call, so a read that stops early leaves only the fields
            // reached so far, on top of the starting values of scale 1 and typeSwitch 3.
            arxForm.acModel = default(arxForm.acModelStruct);
            arxForm.acModel.modelScale = 1f;
            arxForm.acModel.typeSwitch = 3;
            tagParts = tNode.Tag.ToString().Split(new string[] { "," }, StringSplitOptions.None);
            // Fields start 3 bytes past the entry's offset: file ID, file type, model type, 1
            // skipped byte and a count that decides whether the two extra blocks follow.
            dataPointer = Convert.ToInt64(tagParts[2]) + 3L;
            sourceFile = arxForm.tempDir + "\\" + tNode.Parent.Parent.Parent.Text + "\\" + tNode.Parent.Parent.Text + "." + extension;

            System.IO.FileStream inStream = new System.IO.FileStream(sourceFile, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.None);
            System.IO.BinaryReader reader = new System.IO.BinaryReader(inStream);
            try
            {
                reader.BaseStream.Position = dataPointer;
                arxForm.acModel.fileID = string.Format("{0:X4}", reader.ReadInt64()).PadLeft(16, '0');
                arxForm.acModel.fileType = string.Format("{0:X4}", reader.ReadInt32()).PadLeft(8, '0');
                arxForm.acModel.modelType = reader.ReadInt32();
                reader.BaseStream.Position++;
                arxForm.acModel.aCount = reader.ReadInt32();

                // Blocks whose purpose is not yet known are skipped
                if (arxForm.acModel.aCount > 0)
                {
                    // When that count is positive, 1 byte is skipped and the same block layout is
                    // read twice. Its counts are handled three ways: some lists are skipped by a
                    // known item size, some nonzero counts only raise a warning while reading goes
                    // on without skipping anything for them, and some stop the read.
                    reader.BaseStream.Position++;
                    for (int block = 0; block < 2; block++)
                    {
                        reader.BaseStream.Position += 12L;
                        blockCount = reader.ReadInt32();
                        if (blockCount > 0)
                            System.Windows.Forms.MessageBox.Show("Undetermined block of model information.", "Model Read Issue", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Exclamation);
                        blockCount = reader.ReadInt32();
                        // Items of 4 bytes each, skipped.
                        reader.BaseStream.Position += blockCount * 4;
                        blockCount = reader.ReadInt32();
                        if (blockCount > 0)
                        {
                            System.Windows.Forms.MessageBox.Show("Undetermined block of model information.", "Model Read Issue", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Exclamation);
                            return;
                        }
                        blockCount = reader.ReadInt32();
                        reader.BaseStream.Position += blockCount * 4;
                        blockCount = reader.ReadInt32();
                        // Items of 1 byte each, skipped.
                        reader.BaseStream.Position += blockCount;
                        blockCount = reader.ReadInt32();
                        // This and the next three lists use 12-byte items, so a count of 10 skips
                        // 120 bytes.
                        reader.BaseStream.Position += blockCount * 12;
                        blockCount = reader.ReadInt32();
                        reader.BaseStream.Position += blockCount * 12;
                        blockCount = reader.ReadInt32();
                        reader.BaseStream.Position += blockCount * 12;
                        blockCount = reader.ReadInt32();
                        reader.BaseStream.Position += blockCount * 12;
                        blockCount = reader.ReadInt32();
                        // A nonzero count here ends the read with acModel holding only the fields
                        // read so far.
                        if (blockCount > 0)
                        {
                            System.Windows.Forms.MessageBox.Show("Undetermined block of model information.", "Model Read Issue", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Exclamation);
                            return;
                        }
                        blockCount = reader.ReadInt32();
                        reader.BaseStream.Position += blockCount * 4;
                        blockCount = reader.ReadInt32();
                        if (blockCount > 0)
                            System.Windows.Forms.MessageBox.Show("Undetermined block of model information.", "Model Read Issue", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Exclamation);
                        blockCount = reader.ReadInt32();
                        if (blockCount > 0)
                            System.Windows.Forms.MessageBox.Show("Undetermined block of model information.", "Model Read Issue", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Exclamation);
                        blockCount = reader.ReadInt32();
                        if (blockCount > 0)
                            System.Windows.Forms.MessageBox.Show("Undetermined block of model information.", "Model Read Issue", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Exclamation);
                        blockCount = reader.ReadInt32();
                        if (blockCount > 0)
                        {
                            System.Windows.Forms.MessageBox.Show("Undetermined block of model information.", "Model Read Issue", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Exclamation);
                            return;
                        }
                        blockCount = reader.ReadInt32();
                        if (blockCount > 0)
                            System.Windows.Forms.MessageBox.Show("Undetermined block of model information.", "Model Read Issue", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Exclamation);
                        blockCount = reader.ReadInt32();
                        if (blockCount > 0)
                            System.Windows.Forms.MessageBox.Show("Undetermined block of model information.", "Model Read Issue", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Exclamation);
                        blockCount = reader.ReadInt32();
                        if (blockCount > 0)
                            System.Windows.Forms.MessageBox.Show("Undetermined block of model information.", "Model Read Issue", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Exclamation);
                        // 6 bytes close each pass of the block.
                        reader.BaseStream.Position += 6L;
                    }
                }

                // Bone records are 48 bytes each and are skipped; only the count is kept.
                arxForm.acModel.boneCount = reader.ReadInt32();
                if (arxForm.acModel.boneCount > 0)
                {
                    for (int i = 0; i < arxForm.acModel.boneCount; i++)
                        reader.BaseStream.Position += 48L;
                }

                // 9 bytes past the bones comes a block ID, which must equal a fixed value for the
                // geometry to be read; any other value ends the read.
                reader.BaseStream.Position += 9L;
                blockID = string.Format("{0:X4}", reader.ReadInt32()).PadLeft(8, '0');
                if (blockID == "FC9E1595")
                {
                    // vertTableSize is the byte length of one vertex record and selects the layout
                    // read below.
                    reader.BaseStream.Position += 18L;
                    arxForm.acModel.vertTableSize = reader.ReadByte();

                    // Meshes
                    arxForm.acModel.meshCount = reader.ReadInt32();
                    // Mesh records are 36 bytes: 12 skipped, X, 4 skipped, Y, Z, W and 4 skipped;
                    // a count that could not fit in the bytes left is rejected.
                    if (!countFits(reader, arxForm.acModel.meshCount, 36L))
                    {
                        System.Windows.Forms.MessageBox.Show("Error reading model file!", "Model Read Issue", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand);
                        return;
                    }
                    arxForm.acModel.meshData = new arxForm.acMeshStruct[arxForm.acModel.meshCount];
                    for (int i = 0; i < arxForm.acModel.meshCount; i++)
                    {
                        reader.BaseStream.Position += 12L;
                        arxForm.acModel.meshData[i].meshTable.X = reader.ReadInt32();
                        reader.BaseStream.Position += 4L;
                        arxForm.acModel.meshData[i].meshTable.Y = reader.ReadInt32();
                        arxForm.acModel.meshData[i].meshTable.Z = reader.ReadInt32();
                        arxForm.acModel.meshData[i].meshTable.W = reader.ReadInt32();
                        reader.BaseStream.Position += 4L;
                    }

                    // Shadow meshes
                    arxForm.acModel.shadowCount = reader.ReadInt32();
                    // Shadow mesh records use the same 36-byte layout and check.
                    if (!countFits(reader, arxForm.acModel.shadowCount, 36L))
                    {
                        System.Windows.Forms.MessageBox.Show("Error reading model file!", "Model Read Issue", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand);
                        return;
                    }
                    arxForm.acModel.shadowData = new arxForm.acMeshStruct[arxForm.acModel.shadowCount];
                    for (int i = 0; i < arxForm.acModel.shadowCount; i++)
                    {
                        reader.BaseStream.Position += 12L;
                        arxForm.acModel.shadowData[i].meshTable.X = reader.ReadInt32();
                        reader.BaseStream.Position += 4L;
                        arxForm.acModel.shadowData[i].meshTable.Y = reader.ReadInt32();
                        arxForm.acModel.shadowData[i].meshTable.Z = reader.ReadInt32();
                        arxForm.acModel.shadowData[i].meshTable.W = reader.ReadInt32();
                        reader.BaseStream.Position += 4L;
                    }

                    // Vertices, the layout depends on the size of each entry
                    vertBytes = reader.ReadInt32();
                    // A zero record size is rejected before it can be used as a divisor, and the
                    // byte total must fit in the rest of the file.
                    if (arxForm.acModel.vertTableSize == 0 || !countFits(reader, vertBytes, 1L))
                    {
                        System.Windows.Forms.MessageBox.Show("Error reading model file!", "Model Read Issue", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand);
                        return;
                    }
                    // The vertex count is the byte total divided by the record size, so 960 bytes
                    // of 24-byte records give 40 vertices; any remainder is dropped.
                    arxForm.acModel.vertCount = vertBytes / arxForm.acModel.vertTableSize;
                    arxForm.acModel.vertData = new arxForm.acVertStruct[arxForm.acModel.vertCount];
                    // Every case reads exactly vertTableSize bytes, so the stream stays on record
                    // boundaries from one vertex to the next.
                    for (int v = 0; v < arxForm.acModel.vertCount; v++)
                    {
                        switch (arxForm.acModel.vertTableSize)
                        {
                            // In the 16, 20, 24, 28 and 40 byte layouts the fourth short divides
                            // the position, so a stored 16384 with a divisor of 1024 gives 16.
                            case 16:
                                arxForm.acModel.vertData[v].vertex.X = reader.ReadInt16();
                                arxForm.acModel.vertData[v].vertex.Y = reader.ReadInt16();
                                arxForm.acModel.vertData[v].vertex.Z = reader.ReadInt16();
                                scale = reader.ReadInt16();
                                arxForm.acModel.vertData[v].vertex.X /= scale;
                                arxForm.acModel.vertData[v].vertex.Y /= scale;
                                arxForm.acModel.vertData[v].vertex.Z /= scale;
                                reader.BaseStream.Position += 4L;
                                arxForm.acModel.vertData[v].tVert.X = reader.ReadInt16();
                                arxForm.acModel.vertData[v].tVert.Y = reader.ReadInt16();
                                break;
                            case 20:
                                arxForm.acModel.vertData[v].vertex.X = reader.ReadInt16();
                                arxForm.acModel.vertData[v].vertex.Y = reader.ReadInt16();
                                arxForm.acModel.vertData[v].vertex.Z = reader.ReadInt16();
                                scale = reader.ReadInt16();
                                arxForm.acModel.vertData[v].vertex.X /= scale;
                                arxForm.acModel.vertData[v].vertex.Y /= scale;
                                arxForm.acModel.vertData[v].vertex.Z /= scale;
                                arxForm.acModel.vertData[v].normals.X = reader.ReadInt16();
                                arxForm.acModel.vertData[v].normals.Y = reader.ReadInt16();
                                arxForm.acModel.vertData[v].normals.Z = reader.ReadInt16();
                                reader.BaseStream.Position += 2L;
                                arxForm.acModel.vertData[v].tVert.X = reader.ReadInt16();
                                arxForm.acModel.vertData[v].tVert.Y = reader.ReadInt16();
                                break;
                            case 24:
                                arxForm.acModel.vertData[v].vertex.X = reader.ReadInt16();
                                arxForm.acModel.vertData[v].vertex.Y = reader.ReadInt16();
                                arxForm.acModel.vertData[v].vertex.Z = reader.ReadInt16();
                                scale = reader.ReadInt16();
                                arxForm.acModel.vertData[v].vertex.X /= scale;
                                arxForm.acModel.vertData[v].vertex.Y /= scale;
                                arxForm.acModel.vertData[v].vertex.Z /= scale;
                                arxForm.acModel.vertData[v].normals.X = reader.ReadInt16();
                                arxForm.acModel.vertData[v].normals.Y = reader.ReadInt16();
                                arxForm.acModel.vertData[v].normals.Z = reader.ReadInt16();
                                reader.BaseStream.Position += 6L;
                                arxForm.acModel.vertData[v].tVert.X = reader.ReadInt16();
                                arxForm.acModel.vertData[v].tVert.Y = reader.ReadInt16();
                                break;
                            case 28:
                                arxForm.acModel.vertData[v].vertex.X = reader.ReadInt16();
                                arxForm.acModel.vertData[v].vertex.Y = reader.ReadInt16();
                                arxForm.acModel.vertData[v].vertex.Z = reader.ReadInt16();
                                scale = reader.ReadInt16();
                                arxForm.acModel.vertData[v].vertex.X /= scale;
                                arxForm.acModel.vertData[v].vertex.Y /= scale;
                                arxForm.acModel.vertData[v].vertex.Z /= scale;
                                reader.BaseStream.Position += 6L;
                                arxForm.acModel.vertData[v].normals.X = reader.ReadInt16();
                                arxForm.acModel.vertData[v].normals.Y = reader.ReadInt16();
                                arxForm.acModel.vertData[v].normals.Z = reader.ReadInt16();
                                // The 28-byte layout is the only one with texture coordinates as
                                // 4-byte floats; the others use shorts.
                                arxForm.acModel.vertData[v].tVert.X = reader.ReadSingle();
                                arxForm.acModel.vertData[v].tVert.Y = reader.ReadSingle();
                                break;
                            case 32:
                                // The 32 and 36 byte layouts keep positions undivided and skip the
                                // fourth short.
                                arxForm.acModel.vertData[v].vertex.X = reader.ReadInt16();
                                arxForm.acModel.vertData[v].vertex.Y = reader.ReadInt16();
                                arxForm.acModel.vertData[v].vertex.Z = reader.ReadInt16();
                                reader.BaseStream.Position += 2L;
                                arxForm.acModel.vertData[v].normals.X = reader.ReadInt16();
                                arxForm.acModel.vertData[v].normals.Y = reader.ReadInt16();
                                arxForm.acModel.vertData[v].normals.Z = reader.ReadInt16();
                                reader.BaseStream.Position += 6L;
                                arxForm.acModel.vertData[v].tVert.X = reader.ReadInt16();
                                arxForm.acModel.vertData[v].tVert.Y = reader.ReadInt16();
                                // Four bone indices and four weights, one byte each.
                                arxForm.acModel.vertData[v].boneNum.X = reader.ReadByte();
                                arxForm.acModel.vertData[v].boneNum.Y = reader.ReadByte();
                                arxForm.acModel.vertData[v].boneNum.Z = reader.ReadByte();
                                arxForm.acModel.vertData[v].boneNum.W = reader.ReadByte();
                                arxForm.acModel.vertData[v].boneWgt.X = reader.ReadByte();
                                arxForm.acModel.vertData[v].boneWgt.Y = reader.ReadByte();
                                arxForm.acModel.vertData[v].boneWgt.Z = reader.ReadByte();
                                arxForm.acModel.vertData[v].boneWgt.W = reader.ReadByte();
                                break;
                            case 36:
                                arxForm.acModel.vertData[v].vertex.X = reader.ReadInt16();
                                arxForm.acModel.vertData[v].vertex.Y = reader.ReadInt16();
                                arxForm.acModel.vertData[v].vertex.Z = reader.ReadInt16();
                                reader.BaseStream.Position += 2L;
                                arxForm.acModel.vertData[v].normals.X = reader.ReadInt16();
                                arxForm.acModel.vertData[v].normals.Y = reader.ReadInt16();
                                arxForm.acModel.vertData[v].normals.Z = reader.ReadInt16();
                                reader.BaseStream.Position += 6L;
                                arxForm.acModel.vertData[v].tVert.X = reader.ReadInt16();
                                arxForm.acModel.vertData[v].tVert.Y = reader.ReadInt16();
                                reader.BaseStream.Position += 4L;
                                arxForm.acModel.vertData[v].boneNum.X = reader.ReadByte();
                                arxForm.acModel.vertData[v].boneNum.Y = reader.ReadByte();
                                arxForm.acModel.vertData[v].boneNum.Z = reader.ReadByte();
                                arxForm.acModel.vertData[v].boneNum.W = reader.ReadByte();
                                arxForm.acModel.vertData[v].boneWgt.X = reader.ReadByte();
                                arxForm.acModel.vertData[v].boneWgt.Y = reader.ReadByte();
                                arxForm.acModel.vertData[v].boneWgt.Z = reader.ReadByte();
                                arxForm.acModel.vertData[v].boneWgt.W = reader.ReadByte();
                                break;
                            case 40:
                                arxForm.acModel.vertData[v].vertex.X = reader.ReadInt16();
                                arxForm.acModel.vertData[v].vertex.Y = reader.ReadInt16();
                                arxForm.acModel.vertData[v].vertex.Z = reader.ReadInt16();
                                scale = reader.ReadInt16();
                                arxForm.acModel.vertData[v].vertex.X /= scale;
                                arxForm.acModel.vertData[v].vertex.Y /= scale;
                                arxForm.acModel.vertData[v].vertex.Z /= scale;
                                arxForm.acModel.vertData[v].normals.X = reader.ReadInt16();
                                arxForm.acModel.vertData[v].normals.Y = reader.ReadInt16();
                                arxForm.acModel.vertData[v].normals.Z = reader.ReadInt16();
                                reader.BaseStream.Position += 6L;
                                arxForm.acModel.vertData[v].tVert.X = reader.ReadInt16();
                                arxForm.acModel.vertData[v].tVert.Y = reader.ReadInt16();
                                arxForm.acModel.vertData[v].boneNum.X = reader.ReadByte();
                                arxForm.acModel.vertData[v].boneNum.Y = reader.ReadByte();
                                arxForm.acModel.vertData[v].boneNum.Z = reader.ReadByte();
                                arxForm.acModel.vertData[v].boneNum.W = reader.ReadByte();
                                // The 40-byte layout carries a second set of four bone indices and
                                // four weights.
                                arxForm.acModel.vertData[v].boneNum2.X = reader.ReadByte();
                                arxForm.acModel.vertData[v].boneNum2.Y = reader.ReadByte();
                                arxForm.acModel.vertData[v].boneNum2.Z = reader.ReadByte();
                                arxForm.acModel.vertData[v].boneNum2.W = reader.ReadByte();
                                arxForm.acModel.vertData[v].boneWgt.X = reader.ReadByte();
                                arxForm.acModel.vertData[v].boneWgt.Y = reader.ReadByte();
                                arxForm.acModel.vertData[v].boneWgt.Z = reader.ReadByte();
                                arxForm.acModel.vertData[v].boneWgt.W = reader.ReadByte();
                                arxForm.acModel.vertData[v].boneWgt2.X = reader.ReadByte();
                                arxForm.acModel.vertData[v].boneWgt2.Y = reader.ReadByte();
                                arxForm.acModel.vertData[v].boneWgt2.Z = reader.ReadByte();
                                arxForm.acModel.vertData[v].boneWgt2.W = reader.ReadByte();
                                break;
                            default:
                                // Any other record size stops the read before faces, skins and
                                // materials.
                                System.Windows.Forms.MessageBox.Show("Not yet implemented!\n\nvertTableSize = " + arxForm.acModel.vertTableSize, "Vert Read", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Exclamation);
                                return;
                        }
                    }

                    // Faces
                    faceBytes = reader.ReadInt32();
                    if (!countFits(reader, faceBytes, 1L))
                    {
                        System.Windows.Forms.MessageBox.Show("Error reading model file!", "Model Read Issue", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand);
                        return;
                    }
                    // Faces are three unsigned 16-bit indices, 6 bytes each, so 120 bytes give 20
                    // faces.
                    arxForm.acModel.faceCount = faceBytes / 6;
                    arxForm.acModel.faceData = new arxForm.acFaceStruct[arxForm.acModel.faceCount];
                    for (int f = 0; f < arxForm.acModel.faceCount; f++)
                    {
                        // The first index goes into Y and the second into X, which swaps them and
                        // reverses each triangle's winding order.
                        arxForm.acModel.faceData[f].faceIndex.Y = reader.ReadUInt16();
                        arxForm.acModel.faceData[f].faceIndex.X = reader.ReadUInt16();
                        arxForm.acModel.faceData[f].faceIndex.Z = reader.ReadUInt16();
                    }
                }
                else
                {
                    System.Windows.Forms.MessageBox.Show("Error reading model file!", "Model Read Issue", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand);
                    return;
                }

                // Skin bindings
                reader.BaseStream.Position += 8L;
                // Each skin record is 27 skipped bytes, a 4-byte bone count and that many bone
                // bytes, so 31 bytes is its least size.
                blockCount = reader.ReadInt32();
                if (!countFits(reader, blockCount, 31L))
                {
                    System.Windows.Forms.MessageBox.Show("Error reading model file!", "Model Read Issue", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand);
                    return;
                }
                arxForm.acModel.skinData = new arxForm.acSkinStruct[blockCount];
                for (int i = 0; i < blockCount; i++)
                {
                    reader.BaseStream.Position += 27L;
                    // The count is cut to a byte, so a stored value above 255 wraps, 260 becoming
                    // 4, and only that many bone bytes are read.
                    arxForm.acModel.skinData[i].boneCount = (byte)reader.ReadInt32();
                    arxForm.acModel.skinData[i].boneNo = new byte[arxForm.acModel.skinData[i].boneCount];
                    for (int b = 0; b < arxForm.acModel.skinData[i].boneCount; b++)
                        arxForm.acModel.skinData[i].boneNo[b] = reader.ReadByte();
                }

                reader.BaseStream.Position += 8L;
                // modelScale replaces the starting value of 1 only when the read gets this far.
                arxForm.acModel.modelScale = reader.ReadSingle();
                reader.BaseStream.Position += 6L;

                // Materials
                arxForm.acModel.materialCount = reader.ReadInt32();
                // Each material entry is 2 skipped bytes and an 8-byte ID kept as hex text, 10
                // bytes in all.
                if (!countFits(reader, arxForm.acModel.materialCount, 10L))
                {
                    System.Windows.Forms.MessageBox.Show("Error reading model file!", "Model Read Issue", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand);
                    return;
                }
                arxForm.acModel.materialId = new string[arxForm.acModel.materialCount];
                // arxForm.materialStruct.materials is replaced with one three-slot array per
                // material, all slots left null here.
                arxForm.materialStruct.materials = new string[arxForm.acModel.materialCount][];
                for (int i = 0; i < arxForm.acModel.materialCount; i++)
                {
                    arxForm.materialStruct.materials[i] = new string[3];
                    reader.BaseStream.Position += 2L;
                    arxForm.acModel.materialId[i] = string.Format("{0:X4}", reader.ReadInt64()).PadLeft(16, '0');
                }
            }
            finally
            {
                reader.Close();
                inStream.Close();
            }
        }

        // Reads a skeleton into arxForm.skeletonStruct
        internal static void readSkeleton(System.Windows.Forms.TreeNode tNode)
        {
            byte flag;
            int boneCount, boneIndex;
            long dataPointer;
            long[] bonePointers;
            string blockType, sourceFile, extension, signature;
            string[] tagParts;
            extension = common.returnExtension(tNode);
            sourceFile = arxForm.tempDir + "\\" + tNode.Parent.Parent.Parent.Text + "\\" + tNode.Parent.Parent.Text + "." + extension;
            tagParts = tNode.Tag.ToString().Split(new string[] { "," }, StringSplitOptions.None);
            dataPointer = Convert.ToInt64(tagParts[2]);

            System.IO.FileStream inStream = new System.IO.FileStream(sourceFile, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.None);
            System.IO.BinaryReader reader = new System.IO.BinaryReader(inStream);
            try
            {
                // The bone count sits 19 bytes past the entry's offset; the 4-byte check only
                // bounds it by the bytes left.
                reader.BaseStream.Position = dataPointer + 19L;
                boneCount = reader.ReadInt32();
                if (!countFits(reader, boneCount, 4L))
                {
                    System.Windows.Forms.MessageBox.Show("Skeleton error at " + (reader.BaseStream.Position - 4L).ToString(), "Skeleton Error", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand);
                    reader.Close();
                    inStream.Close();
                    return;
                }
                // skeletonStruct is replaced, so bones after a failure keep their default values.
                arxForm.skeletonStruct = new arxForm.acSkeletonStruct[boneCount];
                bonePointers = new long[boneCount];

                // Find where each bone starts by scanning for the bone signature
                for (int i = 0; i < boneCount; i++)
                {
                    // Each search reads 4 bytes and, on no match, steps back 3, moving one byte at
                    // a time until the bone signature appears. If it never does, the read at end
                    // of file throws, and with only a finally here the exception reaches the
                    // caller.
                    signature = string.Format("{0:X4}", reader.ReadInt32()).PadLeft(8, '0');
                    while (signature != "95741049")
                    {
                        reader.BaseStream.Position -= 3L;
                        signature = string.Format("{0:X4}", reader.ReadInt32()).PadLeft(8, '0');
                    }
                    // A bone starts 8 bytes before its signature: with the signature at 1000 the
                    // reader stands at 1004 and the pointer is 992. The next search starts right
                    // after this signature.
                    bonePointers[i] = reader.BaseStream.Position - 12L;
                }

                boneIndex = 0;
                foreach (long bonePointer in bonePointers)
                {
                    reader.BaseStream.Position = bonePointer;
                    // Bone layout: ID at +0, 4 skipped bytes, block type at +8 (the signature
                    // found above), link at +12 and a flag byte at +16.
                    arxForm.skeletonStruct[boneIndex].boneID = string.Format("{0:X4}", reader.ReadInt32()).PadLeft(8, '0');
                    reader.BaseStream.Position += 4L;
                    blockType = string.Format("{0:X4}", reader.ReadInt32()).PadLeft(8, '0');
                    arxForm.skeletonStruct[boneIndex].linkTo = string.Format("{0:X4}", reader.ReadInt32()).PadLeft(8, '0');
                    // Each pointer was placed 8 bytes before a found signature, so this check
                    // matches for every pointer the scan produced.
                    if (blockType == "95741049")
                    {
                        flag = reader.ReadByte();
                        // Flag 3 marks a root bone with no parent field; any other value is
                        // followed by a 4-byte parent ID and 4 skipped bytes.
                        if (flag == 3)
                        {
                            arxForm.skeletonStruct[boneIndex].parent = "ROOT";
                        }
                        else
                        {
                            arxForm.skeletonStruct[boneIndex].parent = string.Format("{0:X4}", reader.ReadInt32()).PadLeft(8, '0');
                            reader.BaseStream.Position += 4L;
                        }
                        flag = reader.ReadByte();
                        // A second flag of 2 adds 8 bytes before the matrix.
                        if (flag == 2)
                            reader.BaseStream.Position += 8L;
                        // The matrix is sixteen floats, 64 bytes, read row by row into M11 through
                        // M44.
                        arxForm.skeletonStruct[boneIndex].boneMatrix.M11 = reader.ReadSingle();
                        arxForm.skeletonStruct[boneIndex].boneMatrix.M12 = reader.ReadSingle();
                        arxForm.skeletonStruct[boneIndex].boneMatrix.M13 = reader.ReadSingle();
                        arxForm.skeletonStruct[boneIndex].boneMatrix.M14 = reader.ReadSingle();
                        arxForm.skeletonStruct[boneIndex].boneMatrix.M21 = reader.ReadSingle();
                        arxForm.skeletonStruct[boneIndex].boneMatrix.M22 = reader.ReadSingle();
                        arxForm.skeletonStruct[boneIndex].boneMatrix.M23 = reader.ReadSingle();
                        arxForm.skeletonStruct[boneIndex].boneMatrix.M24 = reader.ReadSingle();
                        arxForm.skeletonStruct[boneIndex].boneMatrix.M31 = reader.ReadSingle();
                        arxForm.skeletonStruct[boneIndex].boneMatrix.M32 = reader.ReadSingle();
                        arxForm.skeletonStruct[boneIndex].boneMatrix.M33 = reader.ReadSingle();
                        arxForm.skeletonStruct[boneIndex].boneMatrix.M34 = reader.ReadSingle();
                        arxForm.skeletonStruct[boneIndex].boneMatrix.M41 = reader.ReadSingle();
                        arxForm.skeletonStruct[boneIndex].boneMatrix.M42 = reader.ReadSingle();
                        arxForm.skeletonStruct[boneIndex].boneMatrix.M43 = reader.ReadSingle();
                        arxForm.skeletonStruct[boneIndex].boneMatrix.M44 = reader.ReadSingle();
                    }
                    else
                    {
                        System.Windows.Forms.MessageBox.Show("Skeleton error at " + (reader.BaseStream.Position - 4L).ToString(), "Skeleton Error", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand);
                        reader.Close();
                        inStream.Close();
                        return;
                    }
                    boneIndex++;
                }
            }
            finally
            {
                reader.Close();
                inStream.Close();
            }
        }

        // Tells whether count entries of entrySize bytes can still be read from the stream
        private static bool countFits(System.IO.BinaryReader reader, long count, long entrySize)
        {
            // Works in long, so count * entrySize cannot overflow for any int count at the sizes
            // used here. For example, 10 entries of 12 bytes at position 900 in a 1,000-byte
            // stream need 120 bytes with 100 left, so the check fails.
            return count >= 0L && count * entrySize <= reader.BaseStream.Length - reader.BaseStream.Position;
        }
        #endregion
    }
}
