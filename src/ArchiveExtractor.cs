/*
 * Reads binary archive data from a game's forge files and turns it into shared data and files on
 * disk. readForge indexes a forge file into arxForm.fileStructs. expandDatafile decompresses a
 * datafile's chunks into an .ac1 file under arxForm.tempDir, and readDatafile indexes entries into
 * arxForm.dataStructs. The other readers take an entry node three levels below a forge node and
 * open tempDir\<great-grandparent Text>\<grandparent Text>.<extension from
 * common.returnExtension>, seeking to the offset in field 2 of the node's comma-separated Tag, so
 * that file must already exist. Results go into static fields of arxForm, and findMaterial chains
 * ID lookups across tree nodes before handing each texture node to createDDS.
 */
using System;
using System.IO;
using System.Windows.Forms;
using ArchiveX;
using Microsoft.DirectX;

namespace ARchive_neXt
{
    /// <summary>
    /// All members are static and pass their results through static fields of arxForm (fileStructs,
    /// dataStructs, matStruct, acModel, skeletonStruct, materialStruct and the name strings), so
    /// each call overwrites what the previous call of the same kind stored, and callers read those
    /// fields afterwards. Every stream here is opened with FileShare.None, so the same file cannot
    /// be open elsewhere while a call runs.
    /// </summary>
    class ArchiveExtractor
    {
        /// <summary>
        /// Builds a DDS file in the temp folder from a texture entry and returns its path. The
        /// node's Tag must be a comma-separated string whose field 1 is the output extension and
        /// field 2 is the texture's offset in the unpacked file. The node must sit three levels
        /// below the forge node, because its great-grandparent names the folder and its grandparent
        /// names the file. On return the old Tag is kept in ImageKey and the Tag is replaced, so
        /// calling this twice on the same node will not parse the second time. A texture that
        /// cannot be read returns "" and leaves the node as it was.
        /// </summary>
        internal static string createDDS(TreeNode tNode)
        {
            // general variables
            bool readFailed = false;    // set when the texture cannot be read
            byte[] imgData = new byte[0]; // data space for image data

            // texture header data
            int texWidth = 0;           // texture width
            int texHeight = 0;          // texture height
            int texFormat = 0;          // texture format
            int texMipCount = 0;        // mipmap count
            int texDataSize = 0;        // texture data size

            long imgPointer = 0; // datafile pointer for start of texture data

            string[] tempArray;     // temporary string array

            string strPath = "";    // forge path on disk
            string ddsPath = "";    // file path on disk

            // get node info
            string strExtension = common.returnExtension(tNode);

            string[] delTokenD = { @"," };
            // A Tag with fewer than three comma fields makes the index accesses below throw before
            // any file is opened, and that exception leaves the method.
            tempArray = tNode.Tag.ToString().Split(delTokenD, System.StringSplitOptions.None);
            // The source is the grandparent's expanded file inside the great-grandparent's folder,
            // while the DDS is written into the same folder under this node's own Text with field
            // 1 as its extension.
            strPath = arxForm.tempDir + "\\" + tNode.Parent.Parent.Parent.Text + "\\" + tNode.Parent.Parent.Text + "." + strExtension;
            ddsPath = arxForm.tempDir + "\\" + tNode.Parent.Parent.Parent.Text + "\\" + tNode.Text + "." + tempArray[1];
            // With a Tag offset of 1000, width is read at 1010, height at 1014, format at 1022,
            // mip count at 1034 and data size at 1081, and the texel data begins at 1085.
            imgPointer = Convert.ToInt64(tempArray[2]) + 10;

            // begin reading texture data
            FileStream fIn = new FileStream(strPath, FileMode.Open, FileAccess.Read, FileShare.None);
            BinaryReader bIn = new BinaryReader(fIn);
            try
            {
                // read file/dds header info
                bIn.BaseStream.Position = imgPointer;
                texWidth = bIn.ReadInt32();  // texture width
                texHeight = bIn.ReadInt32();  // texture height
                bIn.BaseStream.Position += 4;    // skip 4 bytes
                texFormat = bIn.ReadInt32();  // texture type
                bIn.BaseStream.Position += 8;    // skip 8 bytes
                texMipCount = bIn.ReadInt32();  // mipmap count
                bIn.BaseStream.Position += 43;   // skip 43 bytes
                texDataSize = bIn.ReadInt32();  // texture data size
                // Math.Min between the int size and the long remaining length picks the long
                // overload, hence the cast back to int. A size larger than what is left is cut to
                // the remaining bytes, so a size of 5000 with 3000 left reads 3000. A negative
                // size makes ReadBytes throw, and the catch turns that into a failed read.
                imgData = bIn.ReadBytes((int)Math.Min(texDataSize, bIn.BaseStream.Length - bIn.BaseStream.Position));
            }
            catch (Exception e)
            {
                // Any read error, including running past the end of the file, is shown to the user
                // and recorded in readFailed rather than rethrown.
                MessageBox.Show("Error reading the image file!\n\n" + e.Message + "\n\n" + e.StackTrace, "Image Read Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                readFailed = true;
            }
            // The reader is closed outside the try block, so a failed read still releases the
            // file. A failed read writes no DDS and leaves the node as it was.
            bIn.Close();
            fIn.Close();

            // Only a successful read produces output. Otherwise the method returns an empty
            // string, which findMaterial then stores as that texture's path.
            if (readFailed == false)
            {
                // write texture header and data
                FileStream fOut = new FileStream(ddsPath, FileMode.Create, FileAccess.Write, FileShare.None);
                BinaryWriter bOut = new BinaryWriter(fOut);
                try
                {
                    // dds data
                    char[] ddsMagic = { 'D', 'D', 'S', ' ' };   // begin dds header
                    string[] fourCC;                            // FourCC from returnDXT

                    // write dds magic
                    for (int s = 0; s < ddsMagic.Length; s++)
                        bOut.Write(ddsMagic[s]);

                    // write dds header
                    bOut.Write(124);     // dds header length
                    // The four magic chars take one byte each under the writer's default UTF-8
                    // encoding. The header after them must total exactly 124 bytes: seven ints,
                    // eleven reserved ints, a 32-byte pixel format block, then the caps int and
                    // four zero ints. Adding or dropping a write shifts the texel data and breaks
                    // the file.
                    bOut.Write(659463);  // dxt dds flag
                    // The DDS layout stores height before width, which is why these two are
                    // written in the opposite order from how they were read.
                    bOut.Write(texHeight);   // texture height
                    bOut.Write(texWidth);  // texture width
                    // The data size goes into the header field that DDS uses for pitch or linear
                    // size.
                    bOut.Write(texDataSize);  // texture data size
                    bOut.Write(0);     // depth
                    bOut.Write(texMipCount);   // mipmap count
                    for (int r = 0; r < 11; r++)
                        bOut.Write(0);     // 11 blank reserved values
                    bOut.Write(32);    // pixel format size
                    // Formats 0 and 7 get one pixel-format flag value and every other format gets
                    // the other; the four FourCC characters are written in both cases.
                    if ((texFormat == 0) || (texFormat == 7)) bOut.Write(64);    // decoded by direct x
                    else bOut.Write(4);    // compressed format
                    // returnDXT must return exactly four strings of one character each.
                    // Convert.ToChar(string) throws on any other length, and a different count
                    // would change the header size.
                    fourCC = common.returnDXT(texFormat);
                    for (int s = 0; s < fourCC.Length; s++)
                        bOut.Write(Convert.ToChar(fourCC[s]));    // texture type
                    for (int t = 0; t < 5; t++)
                        bOut.Write(0);    // 5 blank reserved values
                    // After the caps flags, four zero ints close the header, and the texel bytes
                    // follow directly at file offset 128 (4 magic plus 124).
                    bOut.Write(4198408);    // caps flags
                    for (int u = 0; u < 4; u++)
                        bOut.Write(0);    // 4 blank reserved values
                    // texture data
                    bOut.Write(imgData);
                }
                catch (Exception e)
                {
                    // A write error is only reported. The writer is still flushed and closed
                    // below, and the method goes on to update the node and return ddsPath.
                    MessageBox.Show("Error writing the image file!\n\n" + e.Message + "\n\n" + e.StackTrace, "Image Write Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                bOut.Flush();
                bOut.Close();
                fOut.Close();
            }
            else return "";

            // update node
            tNode.ImageKey = tNode.Tag.ToString();
            // The replacement Tag joins the parent node's Name and the full DDS path with a comma.
            tNode.Tag = tNode.Parent.Name + "," + ddsPath;

            return ddsPath;
        }

        /// <summary>
        /// Decompresses the chunked data that starts at the offset in field 0 of the node's Tag and
        /// writes it to tempDir\&lt;parent Text&gt;\&lt;name&gt;.ac1. strPath names the source file
        /// on entry and is reused for the output path. The wait-form label is set only when
        /// arxForm.preLoad is false, and progress is sent only when pgMeter is set and a wait form
        /// exists.
        /// </summary>
        internal static void expandDatafile(string strPath, TreeNode tNode)
        {
            // One decompressor instance serves every block of every chunk.
            Archive_XLZO arxXLZO = new Archive_XLZO();    // archive class for XLZO decompression

            // files
            FileStream fIn;
            BinaryReader bIn;
            // fOut starts null so the catch can tell whether an output stream was ever opened.
            FileStream fOut = null;
            BinaryWriter bOut;

            // progress bar
            int refreshCounter;

            // data
            short maxCtrLen;    // value unused
            byte compType;
            short dataBlocks;
            short dataLenMax;   // value unused

            ushort[] dataLen;
            ushort[] bufLen;

            // file names
            string strFileName = "";

            // string checkers
            string chunkMarker = "";

            // pointer for compressed file
            long datafilePointer = 0;

            string[] delToken = { @"," };
            // Only field 0 of the Tag, the start offset of the compressed data, is used here.
            string[] tagFields = tNode.Tag.ToString().Split(delToken, System.StringSplitOptions.None);
            datafilePointer = Convert.ToInt64(tagFields[0]);

            // read datafile compression information
            fIn = new FileStream(strPath, FileMode.Open, FileAccess.Read, FileShare.None);
            bIn = new BinaryReader(fIn);
            if (!arxForm.preLoad)
            { arxWaiting.updateMessageLabel("Decompressing datafile ..."); }
            try
            {
                bIn.BaseStream.Position = datafilePointer + 0x1B8;
                // The Int64 is formatted as uppercase hex with at least 8 digits and padded to 16,
                // so every marker compares as a 16-character string; a value of 0x1234 becomes
                // 0000000000001234.
                chunkMarker = String.Format("{0:X8}", bIn.ReadInt64()).PadLeft(16, '0');

                // check for decompression block id
                if (chunkMarker != "1004FA9957FBAA33")
                {
                    // Without a matching marker nothing is written and the node stays unchanged.
                    // Invoke runs Close on the thread that owns the form, and the field is then
                    // cleared so the progress code's null checks skip it.
                    if (!arxForm.preLoad)
                    {
                        // stop progress bar updates here and close wait form
                        arxForm.waitForm.Invoke(new Action(arxForm.waitForm.Close));
                        arxForm.waitForm.Dispose();
                        arxForm.waitForm = null;
                    }

                    // The reader is closed here because the return leaves the try before the
                    // closing calls at the end of the method run.
                    bIn.Close();
                    fIn.Close();
                    MessageBox.Show("This is not a compressed DATAFILE, and its contents are unknown.", "Not a Compressed DATAFILE",
                        MessageBoxButtons.OK, MessageBoxIcon.Information);
                    return;
                }

                // check for additional decompression blocks
                while (chunkMarker == "1004FA9957FBAA33")
                {
                    // read in header
                    bIn.BaseStream.Position += 2;
                    // Each pass of the loop handles one chunk. Its header holds 2 skipped bytes, a
                    // compression type byte passed to the decompressor, two Int16 values read only
                    // to advance, and the Int16 block count. The marker read after a chunk's last
                    // block decides whether another chunk follows.
                    compType = bIn.ReadByte();
                    maxCtrLen = bIn.ReadInt16(); // value unused (var maxCtrLen)
                    dataLenMax = bIn.ReadInt16(); // value unused (var dataLenMax)
                    // A negative block count makes the array allocations below throw, and the
                    // catch reports it.
                    dataBlocks = bIn.ReadInt16();   // number of data blocks to read

                    // init data arrays
                    dataLen = new ushort[dataBlocks];    // length of decompressed data block
                    bufLen = new ushort[dataBlocks];     // length of compressed data block

                    // get decompressed, compressed data len
                    for (int z = 0; z < dataBlocks; z++)
                    {
                        // The size table lists every block's pair before any block data:
                        // decompressed length first, then compressed length, as UInt16 each, so
                        // neither can exceed 65535 bytes.
                        dataLen[z] = bIn.ReadUInt16();
                        bufLen[z] = bIn.ReadUInt16();
                    }

                    // get file name
                    if (strFileName == "")
                        strFileName = tNode.Text;
                    // On the first chunk the name comes from the node's Text; later chunks reuse
                    // the name kept from the previous pass.
                    strFileName = common.returnFilename(strFileName);

                    // write out compressed data
                    strPath = arxForm.tempDir + "\\" + tNode.Parent.Text + "\\" + strFileName + ".ac1";
                    // The folder is created on demand, so the first expansion under a parent node
                    // sets up the directory that the entry readers later open.
                    if (!Directory.Exists(arxForm.tempDir + "\\" + tNode.Parent.Text))
                        Directory.CreateDirectory(arxForm.tempDir + "\\" + tNode.Parent.Text);

                    // init memory buffers
                    byte[] dataBuffer; // compressed data
                    byte[] decompBuf; // uncompressed data

                    // decompress and write data out
                    refreshCounter = 0;
                    // Append mode lets every chunk of the loop add to one file. It also means an
                    // .ac1 file already on disk is extended rather than replaced.
                    fOut = new FileStream(strPath, FileMode.Append, FileAccess.Write, FileShare.None);
                    bOut = new BinaryWriter(fOut);
                    for (int y = 0; y < dataBlocks; y++)
                    {
                        // Each block is preceded by 4 bytes that are skipped.
                        bIn.BaseStream.Position += 4;
                        dataBuffer = bIn.ReadBytes(bufLen[y]);
                        // Equal lengths mean the block is stored as is and is copied unchanged;
                        // otherwise it is decompressed to dataLen bytes. For example, a bufLen of
                        // 0x0C00 with a dataLen of 0x4000 goes through Decompress, while 0x4000
                        // and 0x4000 is written directly.
                        if (bufLen[y] != dataLen[y])
                            decompBuf = arxXLZO.Decompress(compType, dataBuffer, dataLen[y]);
                        else
                            decompBuf = dataBuffer;
                        bOut.Write(decompBuf);
                        // Progress is reported every pgRefresh blocks while pgMeter is set, and
                        // the last block of a chunk never reports. The counter restarts only when
                        // a report is made, and at the start of each chunk.
                        if (arxForm.pgMeter)
                        {
                            refreshCounter++;
                            if (refreshCounter == arxForm.pgRefresh)
                            {
                                if (y + 1 != dataBlocks)
                                {
                                    // The finished fraction is scaled to 360: after block index 49
                                    // of 200, (49 + 1) / 200 * 360 gives 90.
                                    int progressValue = (int)((((double)y + 1) / dataBlocks) * 360);
                                    if (arxForm.waitForm != null)
                                    {
                                        arxWaiting.updateProgress(progressValue);
                                    }
                                    refreshCounter = 0;
                                }
                            }
                        }
                    }

                    // read for next header
                    chunkMarker = String.Format("{0:X8}", bIn.ReadInt64()).PadLeft(16, '0');
                    // The next marker is read before this chunk's writer is closed; if it does not
                    // match, the loop ends once the file is closed.
                    bOut.Flush();
                    bOut.Close();
                    fOut.Close();
                }
                // Reaching here means every chunk was written. The node's Tag becomes 0, its Name
                // becomes "ac1", and its first child is removed. RemoveAt throws on a node with no
                // children, and the catch reports that after the file is already complete.
                tNode.Tag = 0;
                tNode.Name = "ac1";
                tNode.Nodes.RemoveAt(0);
            }
            catch (Exception e)
            {
                // On an error the output stream is closed if one was ever opened; a stream already
                // closed after an earlier chunk is closed again, which FileStream allows. The tree
                // node is not updated in this case.
                if (fOut != null) fOut.Close();
                MessageBox.Show("Error expanding DATAFILE\n\n" + e.Message + "\n\n" + e.StackTrace, "DATAFILE Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            // The input is closed on every path that reaches the end; the early return above
            // closes it itself.
            bIn.Close();
            fIn.Close();
        }

        /// <summary>
        /// Resolves up to three texture names for the material entry in tNode. It reads an ID at
        /// the entry's offset plus 0xE and finds the tree node whose Name equals it. It then reads
        /// three IDs at that node's offset plus 10 and follows each, through an optional "material
        /// info" node, to a texture node. The returned slots hold DDS paths, "NULL", "00000000", or
        /// "" where createDDS failed. Names met along the way go into arxForm.arxTexSetName,
        /// arxMatInfoName and arxTexMapName.
        /// </summary>
        internal static string[] findMaterial(TreeNode tNode)
        {
            // general variables
            long matPointer;    // datafile pointer for start of material data

            string matPath = "";    // forge path on disk
            string ddsPath = "";    // dds path on disk
            string texSetID = "";   // ID of the texture set entry
            string strExtension = "";   // file extension

            string[] returnTex = { "NULL", "NULL", "NULL" }; // assumed at NULL for optional flags
            string[] delToken = { @"," };

            // nodes to read
            TreeNode rootNode = common.returnRoot(tNode);
            // nodeMat[r] is set whenever slot r ends up holding a node's Text, which the second
            // loop relies on when it reads that node back.
            TreeNode[] nodeMat = new TreeNode[3];
            TreeNode[] nodeRetrieved;

            // identify material from selected node
            strExtension = common.returnExtension(tNode);
            string[] tagTemp = tNode.Tag.ToString().Split(delToken, System.StringSplitOptions.None);
            matPath = arxForm.tempDir + "\\" + tNode.Parent.Parent.Parent.Text + "\\" + tNode.Parent.Parent.Text + "." + strExtension;
            // The ID is read 0xE bytes past the entry's offset: with a Tag offset of 500, it is
            // read at 514.
            matPointer = Convert.ToInt64(tagTemp[2]) + 0xE;

            // begin reading texture data
            FileStream fIn = new FileStream(matPath, FileMode.Open, FileAccess.Read, FileShare.None);
            BinaryReader bIn = new BinaryReader(fIn);

            try
            {
                // find next structure
                bIn.BaseStream.Position = matPointer;
                // IDs are compared as 8-digit uppercase hex strings: 0x3F7 formats as "03F7" and
                // pads to "000003F7". A tree node's Name must have this exact form for Nodes.Find
                // to match it.
                texSetID = String.Format("{0:X4}", bIn.ReadInt32()).PadLeft(8, '0');
                // Find with true searches the whole tree below the root, and only the first match
                // is used when several nodes share the ID.
                nodeRetrieved = rootNode.Nodes.Find(texSetID, true);

                if (nodeRetrieved.Length != 0)
                {
                    arxForm.arxTexSetName = nodeRetrieved[0].Text;
                    // The texture set's offset comes from the found node's Tag but is applied to
                    // the file already open for this material, so both entries must live in that
                    // file.
                    tagTemp = nodeRetrieved[0].Tag.ToString().Split(delToken, System.StringSplitOptions.None);
                    matPointer = Convert.ToInt64(tagTemp[2]) + 10;
                    bIn.BaseStream.Position = matPointer;
                    for (int s = 0; s < 3; s++)
                        returnTex[s] = String.Format("{0:X4}", bIn.ReadInt32()).PadLeft(8, '0');
                    // The info name starts as the raw ID followed by " - " and is replaced by the
                    // node's Text if that ID is found.
                    arxForm.arxMatInfoName = returnTex[0] + " - ";
                    for (int r = 0; r < 3; r++)
                    {
                        // Zero IDs and unset slots are left as they are, and neither value leads
                        // to a texture in the second loop.
                        if (returnTex[r] != "00000000" && returnTex[r] != "NULL")
                        {
                            nodeRetrieved = rootNode.Nodes.Find(returnTex[r], true);
                            if (nodeRetrieved.Length != 0)
                            {
                                if (r == 0)
                                    arxForm.arxMatInfoName = nodeRetrieved[0].Text;
                                // A hit under a parent named "material info" (in any case) adds
                                // one more step: the real texture ID is read 0x60 bytes past that
                                // node's offset, in the same open file.
                                if (nodeRetrieved[0].Parent.Text.ToLower() == "material info")
                                {
                                    tagTemp = nodeRetrieved[0].Tag.ToString().Split(delToken, System.StringSplitOptions.None);
                                    matPointer = Convert.ToInt64(tagTemp[2]) + 0x60;
                                    bIn.BaseStream.Position = matPointer;
                                    returnTex[r] = String.Format("{0:X4}", bIn.ReadInt32()).PadLeft(8, '0');
                                    if (r == 0)
                                        arxForm.arxTexMapName = returnTex[0] + " - ";
                                }
                                // The lookup is repeated with the possibly replaced ID; when no
                                // extra step happened, this finds the same node again.
                                nodeRetrieved = rootNode.Nodes.Find(returnTex[r], true);
                                if (nodeRetrieved.Length != 0)
                                {
                                    if (r == 0)
                                        arxForm.arxTexMapName = nodeRetrieved[0].Text;
                                    // From here on the slot holds the texture node's Text, which
                                    // also names the DDS file checked below.
                                    returnTex[r] = nodeRetrieved[0].Text;
                                    nodeMat[r] = nodeRetrieved[0];
                                }
                                else
                                    returnTex[r] = "NULL";
                            }
                            else
                                returnTex[r] = "NULL";
                        }
                    }
                }
            }
            finally
            {
                // The finally closes the file even when a read or lookup throws; such an exception
                // still leaves the method.
                bIn.Close();
                fIn.Close();
            }

            // see if textures exist, if not, build them
            for (int q = 0; q < 3; q++)
            {
                // Each resolved slot becomes a DDS path. An existing <Text>.DDS in the texture
                // node's great-grandparent folder is reused; otherwise createDDS builds one, and a
                // failed build leaves "" in the slot.
                if (returnTex[q] != "NULL" && returnTex[q] != "00000000")
                {
                    ddsPath = arxForm.tempDir + "\\" + nodeMat[q].Parent.Parent.Parent.Text + "\\" + returnTex[q] + ".DDS";
                    if (!File.Exists(ddsPath))
                        returnTex[q] = createDDS(nodeMat[q]);
                    else returnTex[q] = ddsPath;
                }
            }
            // Slots that were never resolved keep "NULL" or "00000000", so callers must check for
            // those values as well as for a path.
            return returnTex;
        }

        /// <summary>
        /// Reads the header of the datafile at strPath. A zero entry count at the start marks a
        /// single-item file, which becomes one child of tNode with a context menu chosen by its
        /// four-character ID. Any other count fills arxForm.dataStructs with one record per entry,
        /// each stamped with the forge ID taken from tNode.ImageIndex.
        /// </summary>
        internal static void readDatafile(string strPath, TreeNode tNode)
        {
            // integer forge id
            int forgeID = tNode.ImageIndex;

            // read datafile information
            if (File.Exists(strPath))
            {
                // A missing file is reported and nothing changes. Read errors inside are caught
                // and shown, and arxForm.dataStructs may then hold a partly filled array.
                FileStream fIn = new FileStream(strPath, FileMode.Open, FileAccess.Read, FileShare.None);
                BinaryReader bIn = new BinaryReader(fIn);

                // set wait dialog
                if (!arxForm.preLoad)
                {
                    arxWaiting.updateMessageLabel("Reading datafile information ...");
                }

                try
                {
                    // The first Int16 decides the layout: zero means the four characters that
                    // follow are the data ID of the only item.
                    Int16 entryCount = bIn.ReadInt16();
                    if (entryCount == 0)
                    {
                        // set memory objects for TreeView
                        ContextMenuStrip menuStrip;
                        String dataID = "";
                        String subtype = "";
                        String[] delToken = { @"\", "." };
                        // Splitting on backslash and dot makes the second-to-last token the file
                        // name without its extension: dir\item.dat splits into dir, item and dat,
                        // giving item.
                        String[] datafileName = strPath.Split(delToken, System.StringSplitOptions.None);
                        TreeNode tempNode = tNode;
                        for (int t = 0; t < 4; t++)
                            dataID += bIn.ReadChar().ToString();
                        subtype = dataID;
                        // Add(key, text) sets the new node's Name to the data ID, which the switch
                        // below compares, and its Text to the file name.
                        tempNode.Nodes.Add(dataID, datafileName[datafileName.Length - 2]);
                        tempNode.LastNode.Tag = subtype;

                        // set tag for tree node
                        switch (tempNode.LastNode.Name)
                        {
                            case "DDS":
                                menuStrip = arxForm.arxImages;
                                break;
                            case "MDL":
                            case "MDL_2":
                                menuStrip = arxForm.arxModels;
                                break;
                            case "SKEL":
                                menuStrip = arxForm.arxSkeletons;
                                break;
                            // Every ID without its own case gets the generic export menu.
                            default:
                                menuStrip = arxForm.arxExport;
                                break;
                        }
                        tempNode.LastNode.ContextMenuStrip = menuStrip; // context menu strip
                    }
                    else
                    {
                        // progress bar counter
                        int refreshCounter = 0;

                        byte particleFlag;
                        int particleCount;
                        // noName numbers the entries that have no name, counting across the whole
                        // datafile.
                        int noName = 0;
                        // Entries are read in two passes: first entryCount 8-byte list records
                        // whose first four bytes are kept as hex IDs, then the variable-length
                        // entry bodies that follow the list.
                        String[] strDataIDs = new String[entryCount];

                        // The shared array is replaced before any entry is read, so a failed read
                        // leaves it partly filled, with later slots null.
                        arxForm.dataStructs = new arxForm.acDataStruct[entryCount];

                        // build list
                        for (int x = 0; x < entryCount; x++)
                        {
                            // A negative Int32 formats as eight hex digits of its two's
                            // complement, so every ID string here is eight characters long.
                            strDataIDs[x] = String.Format("{0:X4}", bIn.ReadInt32()).PadLeft(8, '0');
                            // The second four bytes of each list record are skipped.
                            bIn.BaseStream.Position += 4;
                            // The same progress rule as in expandDatafile applies: a report every
                            // pgRefresh entries, none for the last entry, and a value of (index +
                            // 1) / entryCount * 360.
                            if (arxForm.pgMeter)
                            {
                                refreshCounter++;
                                if (refreshCounter == arxForm.pgRefresh)
                                {
                                    if (x + 1 != entryCount)
                                    {
                                        int progressValue = (int)((((double)x + 1) / entryCount) * 360);
                                        if (arxForm.waitForm != null)
                                        {
                                            arxWaiting.updateProgress(progressValue);
                                        }
                                        refreshCounter = 0;
                                    }
                                }
                            }
                        }

                        // The counter restarts so the second pass reports on its own schedule.
                        refreshCounter = 0;
                        for (int j = 0; j < entryCount; j++)
                        {
                            arxForm.dataStructs[j] = new arxForm.acDataStruct();
                            arxForm.dataStructs[j].forgeID = forgeID;
                            arxForm.dataStructs[j].dsFileID = strDataIDs[j];
                            // Each body starts with three Int32 values: the data ID, the data
                            // size, and the name length in characters.
                            arxForm.dataStructs[j].dsDataID = bIn.ReadInt32();
                            arxForm.dataStructs[j].dsDataSize = bIn.ReadInt32();
                            arxForm.dataStructs[j].dsFileNameSize = bIn.ReadInt32();

                            // get file name
                            arxForm.dataStructs[j].dsFileName = "";
                            // The name is read one char at a time with the reader's encoding; a
                            // name length of 0 yields the empty string handled next.
                            for (int x = 0; x < arxForm.dataStructs[j].dsFileNameSize; x++)
                            {
                                char s;
                                s = bIn.ReadChar();
                                arxForm.dataStructs[j].dsFileName += s.ToString();
                            }
                            if (arxForm.dataStructs[j].dsFileName == "")
                            {
                                // build new file name
                                arxForm.dataStructs[j].dsFileName = "Unnamed" + "_" + noName.ToString().PadLeft(4, '0');
                                noName++;
                            }

                            // strip special characters from file name
                            arxForm.dataStructs[j].dsFileName = common.returnFilename(arxForm.dataStructs[j].dsFileName);

                            // The stored pointer is one byte before the flag byte read next: a
                            // flag at 0x400 gives a pointer of 0x3FF.
                            arxForm.dataStructs[j].dsDataPointer = bIn.BaseStream.Position - 1;
                            particleFlag = bIn.ReadByte(); // particle system related flag
                            // Flag 1 adds a block before the data: 3 skipped bytes, an Int32
                            // count, and 12 bytes per item, so a count of 2 skips 24 more bytes.
                            // Any other flag value adds nothing.
                            if (particleFlag == 1)
                            {
                                bIn.BaseStream.Position += 3;
                                particleCount = bIn.ReadInt32();
                                bIn.BaseStream.Position += (12 * particleCount);
                            }
                            // Skipping the data size lands on the next entry's body.
                            bIn.BaseStream.Position += arxForm.dataStructs[j].dsDataSize; // size of data
                            if (arxForm.pgMeter)
                            {
                                refreshCounter++;
                                if (refreshCounter == arxForm.pgRefresh)
                                {
                                    if (j + 1 != entryCount)
                                    {
                                        int progressValue = (int)((((double)j + 1) / entryCount) * 360);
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
                }
                catch (Exception e)
                {
                    MessageBox.Show("Error reading the DATFILE!\n\n" + e.Message + "\n\n" + e.StackTrace, "DATAFILE Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                bIn.Close();
                fIn.Close();
            }
            else
                MessageBox.Show("DATAFILE missing!", "Missing File", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        /// <summary>
        /// Parses a forge file's index into arxForm.fileStructs. The file starts with a
        /// NUL-terminated type string that must equal "scimitar" ignoring case, followed by the
        /// forge ID. Two chained pointers lead to a header giving the record count and the offsets
        /// of two tables. Those tables hold one 16-byte data record and one name record per file.
        /// </summary>
        internal static void readForge(string strPath, TreeNode tNode)
        {
            // file specific variables
            string fileType;    // inits a scimitar forge file read
            int forgeID;        // unique id of forge file archive, grabbed from each file in datafile
            int dataCount;      // total files in datafile
            long fileNamePtr;   // enough to store 64bit addresses

            // filename variables
            char filenameChar;  // temporary string variable

            // progress bar operand
            int refreshCounter;

            // get filename
            fileType = "";
            FileStream fIn = new FileStream(strPath, FileMode.Open, FileAccess.Read, FileShare.None);
            BinaryReader bIn = new BinaryReader(fIn);

            // set wait dialog
            if (!arxForm.preLoad)
            {
               arxWaiting.updateMessageLabel("Reading forge file ...");
            }
            try
            {
                // ReadChar uses the reader's default UTF-8 encoding and stops at the first zero
                // character; a file with no zero reaches the end of the stream, and the exception
                // is caught below.
                while ((filenameChar = bIn.ReadChar()) != 0) // returns '\0' at end of string
                {
                    fileType += filenameChar.ToString();
                }
                if (fileType.ToLower() == "scimitar")
                {
                    // The forge ID follows the type string and is copied into every file record
                    // below.
                    forgeID = bIn.ReadInt32();

                    // There are two levels of pointers: the Int64 read here gives a location, and
                    // 0x20 past it another Int64 gives the header position. With a first pointer
                    // of 0x100, the second pointer is read at 0x120.
                    bIn.BaseStream.Position = bIn.ReadInt64() + 0x20;
                    bIn.BaseStream.Position = bIn.ReadInt64();

                    dataCount = bIn.ReadInt32();       // number of header counters

                    // After the count come 4 skipped bytes, the data table offset, 16 skipped
                    // bytes, and the name table offset.
                    bIn.BaseStream.Position += 0x4;
                    long fileDataPtr = bIn.ReadInt64();
                    bIn.BaseStream.Position += 0x10;
                    fileNamePtr = bIn.ReadInt64();

                    // set filename data pointer
                    bIn.BaseStream.Position = fileDataPtr;

                    // init struct for all files in forge
                    checkCount(bIn, dataCount, 16);
                    // The count has already been checked against the bytes left after the data
                    // table offset, at 16 bytes per record. A corrupt count therefore throws
                    // InvalidDataException instead of allocating, and the catch below reports it.
                    arxForm.fileStructs = new arxForm.acFileStruct[dataCount];

                    // progress bar counter
                    refreshCounter = 0;

                    for (int i = 0; i < dataCount; i++)
                    {
                        // Slots are filled in place, so the name pass below can complete the same
                        // records by index.
                        arxForm.fileStructs[i] = new arxForm.acFileStruct();
                        arxForm.fileStructs[i].forgeID = forgeID;
                        // Each data record is 16 bytes: an Int64 data pointer, an Int32 ID and an
                        // Int32 size.
                        arxForm.fileStructs[i].fileDataPointer = bIn.ReadInt64(); // pointer to file data
                        arxForm.fileStructs[i].fileDataID = bIn.ReadInt32();
                        arxForm.fileStructs[i].fileDataSize = bIn.ReadInt32();

                        if (arxForm.pgMeter)
                        {
                            refreshCounter++;
                            if (refreshCounter == arxForm.pgRefresh)
                            {
                                if (i + 1 != dataCount)
                                {
                                    int progressValue = (int)((((double)i + 1) / dataCount) * 360);
                                    if (arxForm.waitForm != null)
                                    {
                                        arxWaiting.updateProgress(progressValue);
                                    }
                                    refreshCounter = 0;
                                }
                            }
                        }
                    }

                    // set filename pointer
                    bIn.BaseStream.Position = fileNamePtr;
                    refreshCounter = 0;

                    for (int j = 0; j < dataCount; j++)
                    {
                        // Name records are 188 bytes: 4 skipped bytes, the Int64 file ID, 28
                        // skipped bytes, the Int32 timestamp, and a 144-byte name area.
                        bIn.BaseStream.Position += 4; // skip the header
                        arxForm.fileStructs[j].fileID = bIn.ReadInt64();
                        bIn.BaseStream.Position += 28;
                        arxForm.fileStructs[j].timeStamp = bIn.ReadInt32();
                        // The end of the name area is fixed before the name is read, so the next
                        // record is found at the same place however long the name is.
                        long nextRecordPos = bIn.BaseStream.Position + 144;

                        arxForm.fileStructs[j].fileName = "";
                        while ((filenameChar = bIn.ReadChar()) != 0) // returns '\0' at end of string
                        {
                            arxForm.fileStructs[j].fileName += filenameChar.ToString();
                        }
                        // An empty name is replaced by the forge file's base name and the data ID
                        // in hex: for data\abc.forge and ID 0x2A, the result is abc_002A.
                        if (arxForm.fileStructs[j].fileName == "")
                        {
                            string[] delToken = { @"\", ".", "," };
                            string[] datafileName = strPath.Split(delToken, System.StringSplitOptions.None);
                            arxForm.fileStructs[j].fileName = datafileName[datafileName.Length - 2] + "_" + String.Format("{0:X4}", arxForm.fileStructs[j].fileDataID);
                        }
                        // strip special characters from file name
                        arxForm.fileStructs[j].fileName = common.returnFilename(arxForm.fileStructs[j].fileName);

                        bIn.BaseStream.Position = nextRecordPos;

                        if (arxForm.pgMeter)
                        {
                            refreshCounter++;
                            if (refreshCounter == arxForm.pgRefresh)
                            {
                                if (j + 1 != dataCount)
                                {
                                    int progressValue = (int)((((double)j + 1) / dataCount) * 360);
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
                else
                {
                    // show a popup to show that this is not a forge file
                    MessageBox.Show("Not a valid forge file!", "Not a Valid File", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
            catch (Exception e)
            {
                // Any exception during parsing, including one from checkCount, is shown here;
                // fileStructs may then be partly filled.
                MessageBox.Show("Error reading the forge file!\n\n" + e.Message + "\n\n" + e.StackTrace, "Forge File Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }

            // close out reader for file
            bIn.Close();
            fIn.Close();
        }

        /// <summary>
        /// Reads the material entry of tNode into the shared arxForm.matStruct. The entry holds six
        /// IDs, one more ID after 29 skipped bytes, and then a count of parameter entries whose
        /// size depends on an instruction code. Reading stops with a message at the first unknown
        /// instruction, and the remaining array slots keep their defaults.
        /// </summary>
        internal static void readMaterial(TreeNode tNode)
        {
            // constant vars
            long matPointer;    // datafile pointer for start of material data
            string strPath = "";     // forge path on disk

            // string vargs
            string strExtension;

            string[] delToken = { @"," };

            // identify material from selected node
            strExtension = common.returnExtension(tNode);
            string[] tagTemp = tNode.Tag.ToString().Split(delToken, System.StringSplitOptions.None);
            strPath = arxForm.tempDir + "\\" + tNode.Parent.Parent.Parent.Text + "\\" + tNode.Parent.Parent.Text + "." + strExtension;
            // No fixed amount is added to the offset here; the first field is read two bytes past
            // it.
            matPointer = Convert.ToInt64(tagTemp[2]);

            // begin reading texture data
            FileStream fIn = new FileStream(strPath, FileMode.Open, FileAccess.Read, FileShare.None);
            BinaryReader bIn = new BinaryReader(fIn);

            try
            {
                // find next structure
                bIn.BaseStream.Position = matPointer + 2;
                // Every ID in matStruct is kept as an 8-digit uppercase hex string, so 255 becomes
                // 000000FF.
                arxForm.matStruct.fileID = String.Format("{0:X4}", bIn.ReadInt32()).PadLeft(8, '0');

                arxForm.matStruct.resType = String.Format("{0:X4}", bIn.ReadInt32()).PadLeft(8, '0');
                arxForm.matStruct.shaderRef = String.Format("{0:X4}", bIn.ReadInt32()).PadLeft(8, '0');
                arxForm.matStruct.matSetRefA = String.Format("{0:X4}", bIn.ReadInt32()).PadLeft(8, '0');
                arxForm.matStruct.matSetRefB = String.Format("{0:X4}", bIn.ReadInt32()).PadLeft(8, '0');
                arxForm.matStruct.unkRefA = String.Format("{0:X4}", bIn.ReadInt32()).PadLeft(8, '0');
                // With the offset at 1000, the first ID is read at 1002 and the six IDs end at
                // 1026. After 29 skipped bytes the next ID is at 1055, and the count follows at
                // 1063.
                bIn.BaseStream.Position += 29;
                arxForm.matStruct.unkRefB = String.Format("{0:X4}", bIn.ReadInt32()).PadLeft(8, '0');
                bIn.BaseStream.Position += 4;
                arxForm.matStruct.unkCount = bIn.ReadInt32();
                // 12 bytes is the smallest entry (two IDs, two skipped bytes and the instruction),
                // so the check rejects counts that could not fit in what remains.
                checkCount(bIn, arxForm.matStruct.unkCount, 12);
                // Every array gets one slot per entry, but each entry fills only the slots its
                // instruction uses; the others keep their default values.
                arxForm.matStruct.instruction = new short[arxForm.matStruct.unkCount];
                arxForm.matStruct.unkRefC = new String[arxForm.matStruct.unkCount];
                arxForm.matStruct.unkRefD = new String[arxForm.matStruct.unkCount];
                arxForm.matStruct.unkFloat = new Single[arxForm.matStruct.unkCount];
                arxForm.matStruct.unkVector4_1 = new Vector4[arxForm.matStruct.unkCount];
                arxForm.matStruct.unkVector4_2 = new Vector4[arxForm.matStruct.unkCount];
                arxForm.matStruct.unkRefE = new String[arxForm.matStruct.unkCount];
                arxForm.matStruct.unkRefF = new String[arxForm.matStruct.unkCount];
                arxForm.matStruct.unkIntA = new int[arxForm.matStruct.unkCount];
                arxForm.matStruct.unkIntB = new int[arxForm.matStruct.unkCount];
                arxForm.matStruct.unkIntC = new int[arxForm.matStruct.unkCount];
                arxForm.matStruct.unkRefG = new String[arxForm.matStruct.unkCount];
                arxForm.matStruct.unkRefI = new String[arxForm.matStruct.unkCount];

                for (int n = 0; n < arxForm.matStruct.unkCount; n++)
                {
                    arxForm.matStruct.unkRefC[n] = String.Format("{0:X4}", bIn.ReadInt32()).PadLeft(8, '0');
                    arxForm.matStruct.unkRefD[n] = String.Format("{0:X4}", bIn.ReadInt32()).PadLeft(8, '0');
                    bIn.BaseStream.Position += 2;
                    arxForm.matStruct.instruction[n] = bIn.ReadInt16();
                    // Beyond the 12-byte start, 0xA adds 4 bytes and 0xD adds 16. 0x13 adds 8,
                    // plus 16 or 34 more for the two known sub-IDs, and nothing more for any other
                    // sub-ID.
                    switch (arxForm.matStruct.instruction[n])
                    {
                        case 0xA:
                            arxForm.matStruct.unkFloat[n] = bIn.ReadSingle();
                            break;
                        case 0xD:
                            arxForm.matStruct.unkVector4_1[n].X = bIn.ReadSingle();
                            arxForm.matStruct.unkVector4_1[n].Y = bIn.ReadSingle();
                            arxForm.matStruct.unkVector4_1[n].Z = bIn.ReadSingle();
                            arxForm.matStruct.unkVector4_1[n].W = bIn.ReadSingle();
                            break;
                        case 0x13:
                            arxForm.matStruct.unkRefE[n] = String.Format("{0:X4}", bIn.ReadInt32()).PadLeft(8, '0');
                            arxForm.matStruct.unkRefF[n] = String.Format("{0:X4}", bIn.ReadInt32()).PadLeft(8, '0');
                            switch (arxForm.matStruct.unkRefF[n])
                            {
                                case "7D08460D":
                                    arxForm.matStruct.unkIntA[n] = bIn.ReadInt32();
                                    arxForm.matStruct.unkIntB[n] = bIn.ReadInt32();
                                    arxForm.matStruct.unkRefG[n] = String.Format("{0:X4}", bIn.ReadInt32()).PadLeft(8, '0');
                                    arxForm.matStruct.unkRefI[n] = String.Format("{0:X4}", bIn.ReadInt32()).PadLeft(8, '0');
                                    break;
                                case "C52E2125":
                                    arxForm.matStruct.unkVector4_1[n].X = bIn.ReadSingle();
                                    arxForm.matStruct.unkVector4_1[n].Y = bIn.ReadSingle();
                                    arxForm.matStruct.unkVector4_1[n].Z = bIn.ReadSingle();
                                    arxForm.matStruct.unkVector4_1[n].W = bIn.ReadSingle();
                                    arxForm.matStruct.unkVector4_2[n].X = bIn.ReadSingle();
                                    arxForm.matStruct.unkVector4_2[n].Y = bIn.ReadSingle();
                                    arxForm.matStruct.unkVector4_2[n].Z = bIn.ReadSingle();
                                    arxForm.matStruct.unkVector4_2[n].W = bIn.ReadSingle();
                                    // This value is read as an Int16 and widened into the int
                                    // array.
                                    arxForm.matStruct.unkIntA[n] = bIn.ReadInt16();
                                    break;
                            }
                            break;
                        default:
                            // An unknown instruction has no known size, so parsing cannot go on.
                            // The method returns, and the finally closes the file again.
                            MessageBox.Show("New Instruction Found - " + arxForm.matStruct.instruction[n].ToString(), "New Instruction",
                                MessageBoxButtons.OK, MessageBoxIcon.Information);
                            bIn.Close();
                            fIn.Close();
                            return;
                    }
                }
            }
            finally
            {
                bIn.Close();
                fIn.Close();
            }
        }

        /// <summary>
        /// Reads the model entry of tNode into a fresh arxForm.acModel. After a header come an
        /// optional reserved block skipped in two passes and a bone table. A signature check guards
        /// the vertex, face, mesh, shadow and skin tables, and a relative offset leads to the
        /// material ID list. Unknown layouts stop with a message and leave acModel holding whatever
        /// was filled so far.
        /// </summary>
        internal static void readModel(TreeNode tNode)
        {
            // general vars
            int unkCount;    // reserved data counter
            long modelPointer;    // datafile pointer for start of material data

            // string vargs
            string strPath = "";     // forge path on disk
            string modelSignature;
            string strExtension;

            string[] delToken = { @"," };

            // model reset
            arxForm.acModel = new arxForm.acModelStruct();
            arxForm.acModel.modelScale = 1.0f;
            arxForm.acModel.typeSwitch = 3;

            // identify material from selected node
            strExtension = common.returnExtension(tNode);
            string[] tagTemp = tNode.Tag.ToString().Split(delToken, System.StringSplitOptions.None);
            // The header starts two bytes past the entry's offset.
            modelPointer = Convert.ToInt64(tagTemp[2]) + 2;
            strPath = arxForm.tempDir + "\\" + tNode.Parent.Parent.Parent.Text + "\\" + tNode.Parent.Parent.Text + "." + strExtension;

            // begin reading texture data
            FileStream fIn = new FileStream(strPath, FileMode.Open, FileAccess.Read, FileShare.None);
            BinaryReader bIn = new BinaryReader(fIn);

            try
            {
                // move to first block
                bIn.BaseStream.Position = modelPointer;
                arxForm.acModel.fileID = String.Format("{0:X4}", bIn.ReadInt32()).PadLeft(8, '0');
                arxForm.acModel.fileType = String.Format("{0:X4}", bIn.ReadInt32()).PadLeft(8, '0');
                arxForm.acModel.modelType = bIn.ReadInt32();
                arxForm.acModel.aCount = bIn.ReadInt32();
                // A positive count means a reserved block follows; it is skipped in two identical
                // passes whatever the count's value.
                if (arxForm.acModel.aCount > 0)
                {
                    bIn.BaseStream.Position++;

                    // read 'type reserved' data
                    for (int p = 0; p < 2; p++)
                    {
                        // Each pass skips 12 bytes and then a series of arrays, each given by a
                        // count and a fixed element size; a count of 5 with 12-byte elements skips
                        // 60 bytes. Two of the counts must be zero because their element size is
                        // not handled, and a nonzero one stops the read.
                        bIn.BaseStream.Position += 12;
                        unkCount = bIn.ReadInt32();
                        bIn.BaseStream.Position += (unkCount * 2);
                        unkCount = bIn.ReadInt32();
                        bIn.BaseStream.Position += (unkCount * 4);
                        unkCount = bIn.ReadInt32();
                        if (unkCount > 0)
                        {
                            MessageBox.Show("Undetermined block of model information.", "Model Read Issue", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                            bIn.Close();
                            fIn.Close();
                            return;
                        }
                        unkCount = bIn.ReadInt32();
                        bIn.BaseStream.Position += (unkCount * 4);
                        unkCount = bIn.ReadInt32();
                        bIn.BaseStream.Position += (unkCount);
                        unkCount = bIn.ReadInt32();
                        bIn.BaseStream.Position += (unkCount * 12);
                        unkCount = bIn.ReadInt32();
                        bIn.BaseStream.Position += (unkCount * 12);
                        unkCount = bIn.ReadInt32();
                        bIn.BaseStream.Position += (unkCount * 12);
                        unkCount = bIn.ReadInt32();
                        bIn.BaseStream.Position += (unkCount * 12);
                        unkCount = bIn.ReadInt32();
                        bIn.BaseStream.Position += (unkCount * 4);
                        unkCount = bIn.ReadInt32();
                        bIn.BaseStream.Position += (unkCount * 4);
                        unkCount = bIn.ReadInt32();
                        bIn.BaseStream.Position += (unkCount * 4);
                        unkCount = bIn.ReadInt32();
                        bIn.BaseStream.Position += (unkCount * 16);
                        unkCount = bIn.ReadInt32();
                        bIn.BaseStream.Position += (unkCount);
                        unkCount = bIn.ReadInt32();
                        bIn.BaseStream.Position += (unkCount * 13);
                        unkCount = bIn.ReadInt32();
                        bIn.BaseStream.Position += (unkCount * 8);
                        unkCount = bIn.ReadInt32();
                        bIn.BaseStream.Position += (unkCount * 4);
                        unkCount = bIn.ReadInt32();
                        if (unkCount > 0)
                        {
                            MessageBox.Show("Undetermined block of model information.", "Model Read Issue", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                            bIn.Close();
                            fIn.Close();
                            return;
                        }
                        // Each pass ends with 7 skipped bytes, after which either the second pass
                        // or the bone count follows.
                        bIn.BaseStream.Position += 7;
                    }
                }

                // build bone table
                arxForm.acModel.boneCount = bIn.ReadInt32();
                if (arxForm.acModel.boneCount > 0)
                {
                    // A bone record is 76 bytes: three 4-byte IDs and sixteen floats.
                    checkCount(bIn, arxForm.acModel.boneCount, 76);
                    arxForm.acModel.boneStruct = new arxForm.acBoneStruct[arxForm.acModel.boneCount];
                    for (int o = 0; o < arxForm.acModel.boneCount; o++)
                    {
                        arxForm.acModel.boneStruct[o].boneID = String.Format("{0:X4}", bIn.ReadInt32()).PadLeft(8, '0');
                        arxForm.acModel.boneStruct[o].boneType = String.Format("{0:X4}", bIn.ReadInt32()).PadLeft(8, '0');
                        arxForm.acModel.boneStruct[o].boneName = String.Format("{0:X4}", bIn.ReadInt32()).PadLeft(8, '0');
                        // The sixteen floats fill the matrix row by row, M11 to M44, and Invert is
                        // called right after, so boneStruct holds the inverted matrix rather than
                        // the stored one.
                        arxForm.acModel.boneStruct[o].transMatrix.M11 = bIn.ReadSingle();
                        arxForm.acModel.boneStruct[o].transMatrix.M12 = bIn.ReadSingle();
                        arxForm.acModel.boneStruct[o].transMatrix.M13 = bIn.ReadSingle();
                        arxForm.acModel.boneStruct[o].transMatrix.M14 = bIn.ReadSingle();
                        arxForm.acModel.boneStruct[o].transMatrix.M21 = bIn.ReadSingle();
                        arxForm.acModel.boneStruct[o].transMatrix.M22 = bIn.ReadSingle();
                        arxForm.acModel.boneStruct[o].transMatrix.M23 = bIn.ReadSingle();
                        arxForm.acModel.boneStruct[o].transMatrix.M24 = bIn.ReadSingle();
                        arxForm.acModel.boneStruct[o].transMatrix.M31 = bIn.ReadSingle();
                        arxForm.acModel.boneStruct[o].transMatrix.M32 = bIn.ReadSingle();
                        arxForm.acModel.boneStruct[o].transMatrix.M33 = bIn.ReadSingle();
                        arxForm.acModel.boneStruct[o].transMatrix.M34 = bIn.ReadSingle();
                        arxForm.acModel.boneStruct[o].transMatrix.M41 = bIn.ReadSingle();
                        arxForm.acModel.boneStruct[o].transMatrix.M42 = bIn.ReadSingle();
                        arxForm.acModel.boneStruct[o].transMatrix.M43 = bIn.ReadSingle();
                        arxForm.acModel.boneStruct[o].transMatrix.M44 = bIn.ReadSingle();
                        arxForm.acModel.boneStruct[o].transMatrix.Invert();
                    }
                }

                // redundant checksum
                bIn.BaseStream.Position += 6;

                // find model data
                modelSignature = String.Format("{0:X4}", bIn.ReadInt32()).PadLeft(8, '0');
                // Anything other than this signature ends the read with an error after the bone
                // table.
                if (modelSignature == "FC9E1595") // model data header signature
                {
                    // build mesh data
                    modelPointer = bIn.ReadInt32() + bIn.BaseStream.Position;
                    bIn.BaseStream.Position += 4;
                    // The vertex record size read here selects the vertex layout below and divides
                    // the vertex data size.
                    arxForm.acModel.vertTableSize = bIn.ReadInt32();
                    int vertDataSize = bIn.ReadInt32();
                    int faceDataSize = bIn.ReadInt32();
                    bIn.BaseStream.Position += 8;
                    arxForm.acModel.meshCount = bIn.ReadInt32();
                    arxForm.acModel.shadowCount = bIn.ReadInt32();

                    // str lookup pointer
                    long strLookup = bIn.ReadInt32() + bIn.BaseStream.Position;

                    // calculate vert, face count
                    arxForm.acModel.faceCount = (faceDataSize / 6);
                    // Counts come from byte sizes: 600 face bytes give 100 triangles of three
                    // 16-bit indices, and 4800 vertex bytes at 24 bytes per vertex give 200
                    // vertices. A vertTableSize of 0 makes this division throw.
                    arxForm.acModel.vertCount = (vertDataSize / arxForm.acModel.vertTableSize);

                    // build vert data
                    checkCount(bIn, arxForm.acModel.vertCount, 1);
                    // The vertex check uses 1 byte per record, the loosest bound, because the real
                    // size is only known per case below.
                    arxForm.acModel.vertData = new arxForm.acVertStruct[arxForm.acModel.vertCount];
                    for (int a = 0; a < arxForm.acModel.vertCount; a++)
                    {
                        switch (arxForm.acModel.vertTableSize)
                        {
                            // A 24-byte vertex holds raw 16-bit position, normal and texture
                            // values with 2 and 6 padding bytes, and 6 + 2 + 6 + 6 + 4 adds up to
                            // 24.
                            case 0x18: // 24 bytes
                                arxForm.acModel.vertData[a].vertex.X = bIn.ReadInt16(); // x vert (2 bytes)
                                arxForm.acModel.vertData[a].vertex.Y = bIn.ReadInt16(); // y vert (2 bytes)
                                arxForm.acModel.vertData[a].vertex.Z = bIn.ReadInt16(); // z vert (2 bytes)
                                bIn.BaseStream.Position += 2;
                                arxForm.acModel.vertData[a].normals.X = bIn.ReadInt16(); // x normal (2 bytes)
                                arxForm.acModel.vertData[a].normals.Y = bIn.ReadInt16(); // y normal (2 bytes)
                                arxForm.acModel.vertData[a].normals.Z = bIn.ReadInt16(); // z normal (2 bytes)
                                bIn.BaseStream.Position += 6;
                                arxForm.acModel.vertData[a].tVert.X = bIn.ReadInt16();
                                arxForm.acModel.vertData[a].tVert.Y = bIn.ReadInt16();
                                break;

                            // A 32-byte vertex has the same layout plus four bone index bytes and
                            // four bone weight bytes. Its positions are divided by 2000, so a
                            // stored 4000 becomes 2.0.
                            case 0x20: // 32 bytes
                                arxForm.acModel.vertData[a].vertex.X = bIn.ReadInt16(); // x vert (2 bytes)
                                arxForm.acModel.vertData[a].vertex.Y = bIn.ReadInt16(); // y vert (2 bytes)
                                arxForm.acModel.vertData[a].vertex.Z = bIn.ReadInt16(); // z vert (2 bytes)
                                arxForm.acModel.vertData[a].vertex.X /= 2000.0f;
                                arxForm.acModel.vertData[a].vertex.Y /= 2000.0f;
                                arxForm.acModel.vertData[a].vertex.Z /= 2000.0f;
                                bIn.BaseStream.Position += 2;
                                arxForm.acModel.vertData[a].normals.X = bIn.ReadInt16(); // x normal (2 bytes)
                                arxForm.acModel.vertData[a].normals.Y = bIn.ReadInt16(); // y normal (2 bytes)
                                arxForm.acModel.vertData[a].normals.Z = bIn.ReadInt16(); // z normal (2 bytes)
                                bIn.BaseStream.Position += 6;
                                arxForm.acModel.vertData[a].tVert.X = bIn.ReadInt16();
                                arxForm.acModel.vertData[a].tVert.Y = bIn.ReadInt16();
                                arxForm.acModel.vertData[a].boneNum.X = bIn.ReadByte();
                                arxForm.acModel.vertData[a].boneNum.Y = bIn.ReadByte();
                                arxForm.acModel.vertData[a].boneNum.Z = bIn.ReadByte();
                                arxForm.acModel.vertData[a].boneNum.W = bIn.ReadByte();
                                arxForm.acModel.vertData[a].boneWgt.X = bIn.ReadByte();
                                arxForm.acModel.vertData[a].boneWgt.Y = bIn.ReadByte();
                                arxForm.acModel.vertData[a].boneWgt.Z = bIn.ReadByte();
                                arxForm.acModel.vertData[a].boneWgt.W = bIn.ReadByte();
                                break;
                            default:
                                // Any other vertex size cannot be stepped over, so reading stops
                                // here.
                                MessageBox.Show("Not yet implemented!\n\nvertTableSize = " + arxForm.acModel.vertTableSize, "Vert Read", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                                bIn.Close();
                                fIn.Close();
                                return;
                        }
                    }

                    // build face data
                    checkCount(bIn, arxForm.acModel.faceCount, 6);
                    arxForm.acModel.faceData = new arxForm.acFaceStruct[arxForm.acModel.faceCount];
                    for (int b = 0; b < arxForm.acModel.faceCount; b++)
                    {
                        // The file's first index goes into Y and the second into X. Swapping the
                        // first two corners reverses each triangle's winding relative to the file.
                        arxForm.acModel.faceData[b].faceIndex.Y = bIn.ReadUInt16();
                        arxForm.acModel.faceData[b].faceIndex.X = bIn.ReadUInt16();
                        arxForm.acModel.faceData[b].faceIndex.Z = bIn.ReadUInt16();
                    }

                    // build mesh headers and data
                    checkCount(bIn, arxForm.acModel.meshCount, 20);
                    // Mesh and shadow tables share one 20-byte record: 4 skipped bytes, then
                    // material ID, first face, face count and first vertex as Int32.
                    arxForm.acModel.meshData = new arxForm.acMeshStruct[arxForm.acModel.meshCount];
                    for (int c = 0; c < arxForm.acModel.meshCount; c++)
                    {
                        bIn.BaseStream.Position += 4;
                        arxForm.acModel.meshData[c].meshTable.X = bIn.ReadInt32(); // material id
                        arxForm.acModel.meshData[c].meshTable.Y = bIn.ReadInt32(); // first face
                        arxForm.acModel.meshData[c].meshTable.Z = bIn.ReadInt32(); // face amount
                        arxForm.acModel.meshData[c].meshTable.W = bIn.ReadInt32(); // first vert
                    }
                    checkCount(bIn, arxForm.acModel.shadowCount, 20);
                    arxForm.acModel.shadowData = new arxForm.acMeshStruct[arxForm.acModel.shadowCount];
                    for (int c = 0; c < arxForm.acModel.shadowCount; c++)
                    {
                        bIn.BaseStream.Position += 4;
                        arxForm.acModel.shadowData[c].meshTable.X = bIn.ReadInt32(); // material id
                        arxForm.acModel.shadowData[c].meshTable.Y = bIn.ReadInt32(); // first face
                        arxForm.acModel.shadowData[c].meshTable.Z = bIn.ReadInt32(); // face amount
                        arxForm.acModel.shadowData[c].meshTable.W = bIn.ReadInt32(); // first vert
                    }

                    // skin data (bone lookup table)
                    checkCount(bIn, arxForm.acModel.meshCount, 7);
                    // There is one skin record per mesh, each 7 bytes plus one byte per bone
                    // index, so a record listing 3 bones takes 10 bytes.
                    arxForm.acModel.skinData = new arxForm.acSkinStruct[arxForm.acModel.meshCount];
                    for (int d = 0; d < arxForm.acModel.meshCount; d++)
                    {
                        bIn.BaseStream.Position += 2;
                        // The bone count byte sets both how many indices follow and the length of
                        // this mesh's boneNo array; 0 gives an empty array.
                        arxForm.acModel.skinData[d].boneCount = bIn.ReadByte(); // number of bones
                        bIn.BaseStream.Position += 4;
                        arxForm.acModel.skinData[d].boneNo = new byte[arxForm.acModel.skinData[d].boneCount];
                        for (int e = 0; e < arxForm.acModel.skinData[d].boneCount; e++)
                        {
                            arxForm.acModel.skinData[d].boneNo[e] = bIn.ReadByte();
                        }
                    }
                }
                else
                {
                    MessageBox.Show("Error reading model file!", "Model Read Issue", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    bIn.Close();
                    fIn.Close();
                    return;
                }

                // move to next struct
                bIn.BaseStream.Position = modelPointer;
                // The material list is reached through the offset saved after the signature rather
                // than by reading on, and it begins 8 bytes past that position.
                bIn.BaseStream.Position += 8;  // next header
                arxForm.acModel.materialCount = bIn.ReadInt32();
                checkCount(bIn, arxForm.acModel.materialCount, 4);
                arxForm.acModel.materialId = new String[arxForm.acModel.materialCount];
                // materials gets one three-slot array per material, left empty here.
                arxForm.materialStruct.materials = new String[arxForm.acModel.materialCount][];
                for (int t = 0; t < arxForm.acModel.materialCount; t++)
                {
                    arxForm.materialStruct.materials[t] = new String[3];
                    // Material IDs use the same 8-digit hex form as every other ID in this file.
                    arxForm.acModel.materialId[t] = String.Format("{0:X4}", bIn.ReadInt32()).PadLeft(8, '0');
                }
            }
            finally
            {
                // The early returns above close the file themselves; the finally still runs after
                // them.
                bIn.Close();
                fIn.Close();
            }
        }

        /// <summary>
        /// Builds arxForm.skeletonStruct from the skeleton entry of tNode. It reads a struct count
        /// 0xE bytes past the entry's offset. It then scans forward byte by byte for that many
        /// copies of a fixed 4-byte marker to find where each bone record starts, and reads each
        /// record's IDs, parent and 4x4 matrix.
        /// </summary>
        internal static void readSkeleton(TreeNode tNode)
        {
            // general vars
            byte typeFlag;
            int structNo;    // number of structs for skeleton

            long skelPointer;       // datafile pointer for start of material data
            long[] skelStructPointer;

            // string vargs
            string strPath = "";     // forge path on disk
            string boneMarker;
            string strExtension;
            string strMarker;

            string[] delToken = { @"," };

            // identify material from selected node
            strExtension = common.returnExtension(tNode);
            string[] tagTemp = tNode.Tag.ToString().Split(delToken, System.StringSplitOptions.None);
            strPath = arxForm.tempDir + "\\" + tNode.Parent.Parent.Parent.Text + "\\" + tNode.Parent.Parent.Text + "." + strExtension;
            skelPointer = Convert.ToInt64(tagTemp[2]);

            // begin reading texture data
            FileStream fIn = new FileStream(strPath, FileMode.Open, FileAccess.Read, FileShare.None);
            BinaryReader bIn = new BinaryReader(fIn);

            try
            {
                // move to first block
                bIn.BaseStream.Position = skelPointer + 0xE;
                structNo = bIn.ReadInt32();
                // At least 4 bytes per struct must remain; this is a loose bound because the scan
                // decides the real record sizes.
                checkCount(bIn, structNo, 4);

                // read through each block and build bone structure
                arxForm.skeletonStruct = new arxForm.acSkeletonStruct[structNo];
                // Record starts are collected first, so the second loop can read every record by
                // absolute position.
                skelStructPointer = new long[structNo];
                for (int a = 0; a < structNo; a++)
                {
                    // The scan reads 4 bytes and, on a miss, steps back 3, so it advances one byte
                    // per try. With the marker at 0x210 and the first read at 0x20E, the third
                    // read matches and leaves Position at 0x214. Reaching the end without a match
                    // throws and leaves the method after the finally.
                    strMarker = String.Format("{0:X4}", bIn.ReadInt32()).PadLeft(8, '0');
                    while (strMarker != "95741049")
                    {
                        bIn.BaseStream.Position -= 3;
                        strMarker = String.Format("{0:X4}", bIn.ReadInt32()).PadLeft(8, '0');
                    }
                    // A record starts 4 bytes before its marker, so 0x214 - 8 gives 0x20C. The
                    // next search begins right after this marker, so records are found in file
                    // order.
                    skelStructPointer[a] = bIn.BaseStream.Position - 8;
                }

                int boneIndex = 0;
                foreach (long bonePointer in skelStructPointer)
                {
                    // Each record holds the bone ID, the marker and a link ID, followed by a type
                    // flag.
                    bIn.BaseStream.Position = bonePointer;
                    arxForm.skeletonStruct[boneIndex].boneID = String.Format("{0:X4}", bIn.ReadInt32()).PadLeft(8, '0');
                    boneMarker = String.Format("{0:X4}", bIn.ReadInt32()).PadLeft(8, '0');
                    arxForm.skeletonStruct[boneIndex].linkTo = String.Format("{0:X4}", bIn.ReadInt32()).PadLeft(8, '0');
                    if (boneMarker == "95741049")
                    {
                        typeFlag = bIn.ReadByte();
                        // Flag 3 marks a root with no parent field. Any other flag is followed by
                        // a 4-byte parent ID, so for non-root bones the 9 skipped bytes and the
                        // matrix sit 4 bytes later.
                        if (typeFlag == 3)
                            arxForm.skeletonStruct[boneIndex].parent = "ROOT";
                        else arxForm.skeletonStruct[boneIndex].parent = String.Format("{0:X4}", bIn.ReadInt32()).PadLeft(8, '0');
                        bIn.BaseStream.Position += 9;
                        // The matrix is stored row by row, M11 to M44, and is kept as read,
                        // without the Invert call that readModel makes.
                        arxForm.skeletonStruct[boneIndex].boneMatrix.M11 = bIn.ReadSingle();
                        arxForm.skeletonStruct[boneIndex].boneMatrix.M12 = bIn.ReadSingle();
                        arxForm.skeletonStruct[boneIndex].boneMatrix.M13 = bIn.ReadSingle();
                        arxForm.skeletonStruct[boneIndex].boneMatrix.M14 = bIn.ReadSingle();
                        arxForm.skeletonStruct[boneIndex].boneMatrix.M21 = bIn.ReadSingle();
                        arxForm.skeletonStruct[boneIndex].boneMatrix.M22 = bIn.ReadSingle();
                        arxForm.skeletonStruct[boneIndex].boneMatrix.M23 = bIn.ReadSingle();
                        arxForm.skeletonStruct[boneIndex].boneMatrix.M24 = bIn.ReadSingle();
                        arxForm.skeletonStruct[boneIndex].boneMatrix.M31 = bIn.ReadSingle();
                        arxForm.skeletonStruct[boneIndex].boneMatrix.M32 = bIn.ReadSingle();
                        arxForm.skeletonStruct[boneIndex].boneMatrix.M33 = bIn.ReadSingle();
                        arxForm.skeletonStruct[boneIndex].boneMatrix.M34 = bIn.ReadSingle();
                        arxForm.skeletonStruct[boneIndex].boneMatrix.M41 = bIn.ReadSingle();
                        arxForm.skeletonStruct[boneIndex].boneMatrix.M42 = bIn.ReadSingle();
                        arxForm.skeletonStruct[boneIndex].boneMatrix.M43 = bIn.ReadSingle();
                        arxForm.skeletonStruct[boneIndex].boneMatrix.M44 = bIn.ReadSingle();
                    }
                    else
                    {
                        MessageBox.Show("Skeleton error at " + (bIn.BaseStream.Position - 4).ToString(), "Skeleton Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        bIn.Close();
                        fIn.Close();
                        return;
                    }
                    boneIndex += 1;
                }
            }
            finally
            {
                bIn.Close();
                fIn.Close();
            }
        }

        /// <summary>
        /// Called right before an array is sized from a count, with the reader at the first record.
        /// The bound divides the remaining bytes by recordSize and rounds down, so with 1000 bytes
        /// and Position at 200, 16-byte records allow at most 50 and a count of 51 throws.
        /// recordSize must be positive. readForge catches the exception; the other readers let it
        /// leave after their finally blocks.
        /// </summary>
        private static void checkCount(BinaryReader bIn, long count, int recordSize)
        {
            // a record count must fit in the data that remains in the file
            if (count < 0 || count > (bIn.BaseStream.Length - bIn.BaseStream.Position) / recordSize)
                throw new InvalidDataException("Record count " + count.ToString() + " exceeds the remaining file data.");
        }
    }
}
