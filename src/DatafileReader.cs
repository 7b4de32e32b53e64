/*
 * Reads archive data into temp files and into static fields shared through arxForm. readForge
 * follows a forge file's chain of index tables and fills arxForm.fileStructs with data pointers,
 * IDs, sizes, timestamps and names. expandDatafile copies one datafile region into a .fh temp file
 * block by block, decompressing chunks with Archive_XLZO. readDatafile then parses such a file
 * into arxForm.dataStructs, or into a single child node. createDDS and readModel find their source
 * file from the node's ancestors and a pointer in its comma-separated Tag, then write a DDS file
 * or fill arxForm.acModel. Progress goes to arxWaiting when arxForm.pgMeter is set.
 */
using System;
using System.Windows.Forms;
using System.Diagnostics;
using System.IO;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;

using ArchiveX;

namespace ARchive_neXt
{
    /// <summary>
    /// Holds only static methods and keeps no state of its own. Everything it reads or fills lives
    /// in static fields of arxForm, so each call replaces the results of the previous call of the
    /// same kind.
    /// </summary>
    internal class DatafileReader
    {
        // extract and convert image in memory to DDS
        // this has to be done for all image files because we don't know in advance if they are compressed
        internal static string createDDS(TreeNode tNode)
        {
            // errFound is set only by the read catch, and it stops the DDS file from being
            // written.
            bool dx9convert = false, errFound = false;

            byte[] imgData = new byte[0], imgBuffer = new byte[0];
            int  imgWidth = 0, imgHeight = 0, mipCount = 0, imgType = 0, imgLength = 0;

            long imgPointer;

            string ext, imgSrc, imgDst;

            // Each one-character string is written as a char. For these ASCII characters that is
            // one byte each, so the file starts with the four-byte DDS magic.
            string[] ddsHB = {"D", "D", "S", " "};
            string[] dxtHB = {"D", "X"};
            string[] sep = {","};
       

            // The extension comes from common.returnExtension and is used only to name the source
            // file below.
            ext = common.returnExtension(tNode);
            string[] nodeTag;
            TreeNode root = common.returnRoot(tNode);

            // Tag fields are split on commas. Field 1 selects the layout ("dds" or "dds_2") and
            // field 2 is the entry's pointer. For example, "x,dds,1000" reads the entry at 1000 as
            // the "dds" layout.
            nodeTag = tNode.Tag.ToString().Split(sep,StringSplitOptions.None);
            // Source path is tempDir\<great-grandparent text>\<grandparent text>.<ext>. The node
            // must therefore be at least three levels deep, or Parent is null here.
            imgSrc = arxForm.tempDir + "\\" + tNode.Parent.Parent.Parent.Text + "\\" + tNode.Parent.Parent.Text + "." + ext;

            // temp location for the ddsImg image
            imgDst = tempPath(arxForm.tempDir + "\\" + tNode.Parent.Parent.Parent.Text + "\\" + tNode.Text + "." + nodeTag[1]);

            // The stream open and the tempPath check sit outside the try. A missing or locked
            // source file, or a destination outside the temp directory, throws to the caller
            // instead of showing a message box.
            imgPointer = Convert.ToInt64(nodeTag[2]);
            // FileShare.None opens the file exclusively, so the call throws if the file is already
            // open elsewhere without sharing.
            FileStream fs = new FileStream(imgSrc, FileMode.Open, FileAccess.Read, FileShare.None);
            BinaryReader br = new BinaryReader(fs);

            try
            {
                // read image datafile
                switch (nodeTag[1].ToLower())
                {
                    // read only needed image header information for DDS and TGA
                    case "dds":
                        // "dds" layout: type at pointer+17. Reading it moves to pointer+21, and
                        // the 72-byte skip puts the length at pointer+93. For pointer 1000 that is
                        // type at 1017, length at 1093 and pixel data from 1097. Width, height, 12
                        // skipped bytes and the mip count follow the data.
                        br.BaseStream.Position = imgPointer + 17;

                        imgType = br.ReadInt32();

                        br.BaseStream.Position += 72;

                        imgLength = br.ReadInt32();
                        imgData = br.ReadBytes(imgLength);
                        imgWidth = br.ReadInt32();
                        imgHeight = br.ReadInt32();

                        br.BaseStream.Position += 12;

                        mipCount = br.ReadInt32();
                        break;
                    // "dds_2" layout: the length comes first at pointer+37, then data, width,
                    // height, 12 skipped bytes and the mip count. The type is last, after 9 more
                    // bytes, so it is read after the pixel data, unlike "dds".
                    case "dds_2":
                        br.BaseStream.Position = imgPointer + 37;

                        imgLength = br.ReadInt32();
                        imgData = br.ReadBytes(imgLength);

                        imgWidth = br.ReadInt32();
                        imgHeight = br.ReadInt32();

                        br.BaseStream.Position += 12;

                        mipCount = br.ReadInt32();

                        br.BaseStream.Position += 9;

                        imgType = br.ReadInt32();
                        // Any other type string matches no case. Length, sizes and type stay zero
                        // and imgData stays empty, so the writer below produces a header with no
                        // pixel data.
                        break;                    
                }
            }
            catch (Exception ex)
            {
                errFound = true;
                MessageBox.Show("Error reading the image file!\n\n" + ex.Message + "\n\n" + ex.StackTrace, "Image Read Error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
            }

            // The reader is closed before any writing, whether or not the read failed. The source
            // was opened exclusively, so it stays locked until this point.
            br.Close();
            fs.Close();

            // an image that could not be read gets no file, and its node keeps its tag
            if (errFound) { return ""; }

            if (!dx9convert)
            {
                // let's create the uncompressed DDS image 
                // we need to build a complete DDS header
                FileStream fs2 = new FileStream(imgDst, FileMode.Create, FileAccess.Write, FileShare.None);
                BinaryWriter bw = new BinaryWriter(fs2);
                try
                {
                    //DDSImg header 1
                    for (int i = 0; i < ddsHB.Length; i++)
                    {
                        bw.Write(Convert.ToChar(ddsHB[i]));
                    }
                    // Following the magic, the fields are written in DDS header order: header
                    // size, flags, height, width, linear size (the data length), depth and mip
                    // count.
                    bw.Write(124);
                    bw.Write(659463);
                    bw.Write(imgHeight);
                    bw.Write(imgWidth);
                    bw.Write(imgLength);

                    // A depth of 0 is written because only flat images are produced.
                    bw.Write(0);

                    bw.Write(mipCount);

                    // header padding
                    for (int i = 0; i < 11; i++) { bw.Write(0); }

                    // Start of the pixel-format block, which begins with its own size.
                    bw.Write(32);

                    // The pixel-format flag is chosen by imgType: types 0 and 7 get one value, and
                    // every other type gets the other.
                    if ((imgType == 0) || (imgType == 7))
                    { bw.Write(64); }
                    else { bw.Write(4); }

                    // The character strings are taken from common.returnDXT, which replaces the
                    // initial value. Each string goes through Convert.ToChar, which throws on any
                    // string that is not exactly one character, and that exception lands in the
                    // write catch.
                    dxtHB = common.returnDXT(imgType);

                    for (int i = 0; i < dxtHB.Length; i++)
                    {
                        bw.Write(Convert.ToChar(dxtHB[i]));
                    }


                    // header padding
                    for (int i = 0; i < 5; i++) { bw.Write(0); }

                    bw.Write(4198408);

                    // header padding
                    for (int i = 0; i < 4; i++) { bw.Write(0); }


                    // use DX10 formats
                    switch (imgType)
                    {
                        // Only type 16 gets five extra ints (20 bytes) between the 128-byte header
                        // and the pixel data. Every other type has its data start directly at byte
                        // 128.
                        case 16:  // DXT5
                            // DDSImg header 2
                            bw.Write(98);
                            bw.Write(3);
                            bw.Write(0);
                            bw.Write(1);
                            bw.Write(0);

                            break;

                        default:
                            break;
                    }

                    // Pixel data is copied exactly as read; its length is the one written in the
                    // linear-size field.
                    bw.Write(imgData);
                }
                catch (Exception ex)
                {
                    // A write failure only shows a message. The code still closes the file,
                    // updates the node's tag and returns the path, so a partial file may be left
                    // and reported.
                    MessageBox.Show("Error writing the image file!\n\n" + ex.Message + "\n\n" + ex.StackTrace, "Image Write Error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                }

                // Flushing and closing happen before texconv runs. Otherwise the converter could
                // read a file whose bytes are not yet on disk, or fail on the still-open handle.
                bw.Flush();
                bw.Close();
                fs2.Close();

                // we need to run the DXT5 DDSImg through texconv
                if (imgType == 16)
                {
                    // texconv.exe is expected next to the application's executable. Process.Start
                    // throws if it is missing, and nothing here catches that.
                    string exePath = Application.StartupPath + "\\texconv.exe";
                    string args = "";
                    string argsCmd = "-fl 9.1 -px ";
                    string argsOut = "";
                    string argsEnd = " -f BC3_UNORM \"" + imgDst + "\"";

                    // The output prefix is the archive folder plus "dx9_". It is passed after -px
                    // so the converted file lands beside the input with that prefix added.
                    argsOut = "\"" + arxForm.tempDir + "\\" + tNode.Parent.Parent.Parent.Text + "\\dx9_\"";
                    // imgDst is rebuilt with the same dx9_ prefix. The path returned and stored in
                    // the tag therefore names the converted file, not the one just written.
                    imgDst = tempPath(arxForm.tempDir + "\\" + tNode.Parent.Parent.Parent.Text + "\\dx9_" + tNode.Text + "." + nodeTag[1]);
                    args = argsCmd + argsOut + argsEnd;

                    // WaitForExit blocks this thread until the conversion ends, so the converted
                    // file is complete before the path is handed back.
                    using (Process texProcess = Process.Start(exePath, args)) { texProcess.WaitForExit(); }
                }
            }

            // The original tag string is kept in ImageKey. Tag becomes "<parent name>,<image
            // path>", so after this call the tag no longer has the type and pointer fields read
            // above.
            tNode.ImageKey = tNode.Tag.ToString();
            tNode.Tag = tNode.Parent.Name + "," + imgDst;

            return imgDst;
        }

        // makes sure a path built from archive names resolves inside the temp directory
        private static string tempPath(string path)
        {
            // The base directory is normalised: trailing slashes are trimmed and exactly one
            // separator is added. This keeps "C:\tmp\" from accepting "C:\tmp2\x". A null or empty
            // tempDir falls back to the root of the current drive.
            string baseDir = Path.GetFullPath(string.IsNullOrEmpty(arxForm.tempDir) ? "\\" : arxForm.tempDir).TrimEnd('\\', '/') + Path.DirectorySeparatorChar;
            // GetFullPath resolves ".." segments taken from archive or node names. For example,
            // "C:\tmp\a\..\..\x" becomes "C:\x" and fails the prefix test.
            string fullPath = Path.GetFullPath(path);

            if (!fullPath.StartsWith(baseDir, StringComparison.OrdinalIgnoreCase))
            {
                throw new IOException("Path lies outside of the temp directory: " + path);
            }

            // The caller's path string is returned unchanged, not the normalised one, so built
            // paths keep their original form.
            return path;
        }

        // expands the compressed datafiles
        internal static void expandDatafile(string strPath, TreeNode tNode)
        {
            // don't forget to include Archive_X dll file

            Archive_XLZO arxLZO = new Archive_XLZO();
            int iMeter;

            long offset;

            string fileName = "";
            string blockMagic, tempFile;
            FileStream fs2 = null;

            string[] sep = { "," };
            string[] nodeTag = tNode.Tag.ToString().Split(sep, StringSplitOptions.None);

            // For this method, tag field 0 is the region's start offset and field 2 its length.
            offset = Convert.ToInt64(nodeTag[0]);

            // FileShare.Read lets other readers keep the archive open while it is expanded.
            FileStream fs = new FileStream(strPath, FileMode.Open, FileAccess.Read, FileShare.Read);
            BinaryReader br = new BinaryReader(fs);

            if (!arxForm.preLoad) { arxWaiting.updateMessageLabel("Decompressing datafile ..."); }

            try
            {
                br.BaseStream.Position = offset;
                // Eight bytes are read as a little-endian Int64 and formatted as hex. "X8" gives
                // at least eight digits, and PadLeft brings the string to a full 16 so it can be
                // compared with the fixed block marker.
                blockMagic = (string.Format("{0:X8}", br.ReadInt64())).PadLeft(16, '0');

                // A wrong first marker closes the wait form through Invoke, because it belongs to
                // the UI thread, and disposes it. The return comes before the tag and name are
                // changed, so the node stays as it was.
                if (blockMagic != "1004FA9957FBAA33")
                {
                    if (!arxForm.preLoad) 
                    {
                        arxForm.waitForm.Invoke(new Action(arxForm.waitForm.Close));
                        arxForm.waitForm.Dispose();
                        arxForm.waitForm = null;
                    }

                    br.Close();
                    fs.Close();
                    MessageBox.Show("This is not a compressed DATAFILE, and its contents are unknown.", "Not a Compressed DATAFILE", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    return;
                }

                // Blocks are read while each starts with the marker and the position is still
                // before offset + length. For offset 100 and length 5000, reading stops once the
                // position reaches 5100.
                while ((blockMagic == "1004FA9957FBAA33") && (br.BaseStream.Position < Convert.ToInt64(nodeTag[0]) + Convert.ToInt64(nodeTag[2])))
                {
                    // Each block header holds 2 skipped bytes, the compression method byte, two
                    // shorts and a chunk count read as Int16. A negative count makes the array
                    // allocation throw, and the catch below handles it.
                    br.BaseStream.Position += 2;
                    byte compMethod = br.ReadByte();

                    short unkA = br.ReadInt16();
                    short unkB = br.ReadInt16();
                    int chunkCount = br.ReadInt16();

                    ushort[] compLen = new ushort[chunkCount];
                    ushort[] decompLen = new ushort[chunkCount];
                    // The size table stores decompressed then compressed length for each chunk,
                    // with both as 16-bit values. One chunk therefore expands to at most 65535
                    // bytes.
                    for (int i = 0; i < chunkCount; i++)
                    {
                        decompLen[i] = br.ReadUInt16();
                        compLen[i] = br.ReadUInt16();
                    }

                    // The node text seeds the name only for the first block. After that,
                    // common.returnFilename is applied again to its own earlier result on every
                    // block.
                    if (fileName == "") { fileName = tNode.Text; }                 
                    fileName = common.returnFilename(fileName);

                    // The temp file is tempDir\<parent text>\<name>.fh. The directory is created
                    // on demand, and tempPath throws into the catch if the name escapes tempDir.
                    tempFile = tempPath(arxForm.tempDir + "\\" + tNode.Parent.Text + "\\" + fileName + ".fh");
                    if (!Directory.Exists(arxForm.tempDir + "\\" + tNode.Parent.Text))
                    {
                        Directory.CreateDirectory(arxForm.tempDir + "\\" + tNode.Parent.Text);
                    }

                    iMeter = 0;

                    // FileMode.Append adds every block to the same .fh file. A file left by an
                    // earlier expansion of the same name is appended to, not replaced.
                    fs2 = new FileStream(tempFile, FileMode.Append, FileAccess.Write, FileShare.None);
                    BinaryWriter bw = new BinaryWriter(fs2);

                    for (int i = 0; i < chunkCount; i++)
                    {
                        byte[] compData;
                        byte[] chunkData;

                        int chunkPrefix = br.ReadInt32();

                        compData = br.ReadBytes(compLen[i]);

                        // Equal lengths mean the chunk is stored uncompressed and is copied as is.
                        // Otherwise it is decompressed with the block's method byte to its
                        // expected size.
                        if (compLen[i] != decompLen[i])
                        {
                            chunkData = arxLZO.Decompress(compMethod, compData, decompLen[i]);
                        }
                        else
                        {
                            chunkData = compData;
                        }

                        bw.Write(chunkData);

                        // let's handle the progress bar now
                        if (arxForm.pgMeter)
                        {
                            iMeter += 1;

                            // did we hit the refresh point?
                            if (iMeter == arxForm.pgRefresh)
                            {
                                // exit if it's the end of the read
                                if (i + 1 != chunkCount)
                                {
                                    int pgNow = (int)(((i + 1.0) / (1.0 * chunkCount)) * 360.0);
                                    if (arxForm.waitForm != null) { arxWaiting.updateProgress(pgNow); }
                                    iMeter = 0;
                                }
                            }
                        }
                    }

                    // The next block's marker is read straight after the last chunk. It is what
                    // ends the loop when the data that follows is not another block.
                    blockMagic = (string.Format("{0:X8}", br.ReadInt64())).PadLeft(16, '0');

                    // Each block closes its writer, and the next block reopens the same file in
                    // append mode.
                    bw.Flush();
                    bw.Close();
                    fs2.Close();
                }

                // ignore compressDatafile and expandDatafile values
                tNode.Tag = 0;

                // replace node name to disable context menus
                tNode.Name = "fh";

                // remove the dummy subnode
                tNode.Nodes.RemoveAt(0);
            }
            catch (Exception ex)
            {
                // a block that failed leaves its temp file open
                if (fs2 != null) { fs2.Close(); }
                // On failure the tag, name and dummy child node are left unchanged, because the
                // updates after the loop are skipped.
                MessageBox.Show("Error expanding DATAFILE\n\n" + ex.Message + "\n\n" + ex.StackTrace, "DATAFILE Error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
            }

            // The archive stream is closed on both success and failure. Only the unknown-marker
            // path closes it earlier and returns.
            br.Close();
            fs.Close();
        }

        // reads the datafile or *.fh file data in structures
        internal static void readDatafile(string strPath, TreeNode tNode)
        {
            char nameChar;

            int rootIndex = tNode.ImageIndex;

            if (File.Exists(strPath))
            {
                int iMeter;

                short dataCount;

                // The file is opened exclusively, so expandDatafile's output must already be
                // closed.
                FileStream fs = new FileStream(strPath, FileMode.Open, FileAccess.Read, FileShare.None);
                BinaryReader br = new BinaryReader(fs);

                if (!arxForm.preLoad) { arxWaiting.updateMessageLabel("Reading datafile information ..."); }

                try
                {
                    // The first Int16 is an entry count. Zero marks a file holding a single item,
                    // and a negative count throws when the arrays are sized.
                    dataCount = br.ReadInt16();

                    if (dataCount == 0)
                    {
                        // this is a single type file
                        ContextMenuStrip newMS = new ContextMenuStrip();

                        string acID = "";
                        string endNode = "";
                        string[] sep = { "\\", "." };
                        string[] acFile;

                        TreeNode newNode  = tNode;

                        // Four characters form the item's ID. For ASCII text each one is a single
                        // byte under BinaryReader's default UTF-8 decoding.
                        for (int i = 0; i < 4; i++)
                        {
                            acID = acID + Convert.ToString(br.ReadChar());
                        }

                        // Splitting on backslash and dot leaves the bare file name second from the
                        // end. For example, "C:\t\ab\item.fh" gives "item".
                        acFile = strPath.Split(sep, StringSplitOptions.None);
                        endNode = acID;

                        // The new child's key (Name) is the four-character ID and its text is the
                        // file name. The ID is stored in its Tag as well.
                        newNode.Nodes.Add(acID, acFile[acFile.Length - 2]);
                        newNode.LastNode.Tag = endNode;

                        // The context menu is chosen by the child's Name. Anything not listed gets
                        // arxExport.
                        switch (newNode.LastNode.Name)
                        {
                            case "DDS":
                            case "TGA":
                                newMS = arxForm.arxImages;
                                break;
                            case "HDMDL":
                            case "MDL":
                            case "MDL_2":
                                newMS = arxForm.arxModels;
                                break;
                            case "SKEL":
                                newMS = arxForm.arxSkeletons;
                                break;
                            default:
                                newMS = arxForm.arxExport;
                                break;
                        }

                        newNode.LastNode.ContextMenuStrip = newMS;
                    }
                    else
                    {
                        // this appears to be a datafile
                        // read the available data and pointers now
                        int unnamedCount = 0;

                        iMeter = 0;

                        // The entry table comes first: an 8-byte ID plus 4 skipped bytes per
                        // entry, 12 bytes each. The entries themselves follow, so IDs are
                        // collected before any entry is read. arxForm.dataStructs is replaced by
                        // this call.
                        string[] fileIDs = new string[dataCount];
                        arxForm.dataStructs = new arxForm.acDataStruct[dataCount];

                        for (int i = 0; i < dataCount; i++)
                        {
                            // "X4" sets only a minimum of four digits; PadLeft brings every ID to
                            // 16 hex digits.
                            fileIDs[i] = (string.Format("{0:X4}", br.ReadInt64())).PadLeft(16, '0');
                            br.BaseStream.Position += 4;

                            // let's handle the progress bar now
                            if (arxForm.pgMeter)
                            {
                                iMeter += 1;

                                // did we hit the refresh point?
                                if (iMeter == arxForm.pgRefresh)
                                {
                                    // exit if it's the end of the read
                                    if (i + 1 != dataCount)
                                    {
                                        int pgNow = (int)(((i + 1.0) / (1.0 * dataCount)) * 360.0);
                                        if (arxForm.waitForm != null) { arxWaiting.updateProgress(pgNow); }
                                        iMeter = 0;
                                    }
                                }
                            }
                        }

                        for (int i = 0; i < dataCount; i++)
                        {
                            arxForm.dataStructs[i] = new arxForm.acDataStruct();
                            arxForm.dataStructs[i].dsFileID = fileIDs[i];
                            // Each entry holds data ID, data size, name length, that many name
                            // characters and then the data bytes.
                            arxForm.dataStructs[i].dsDataID = br.ReadInt32();
                            arxForm.dataStructs[i].dsDataSize = br.ReadInt32();
                            arxForm.dataStructs[i].dsFileNameSize = br.ReadInt32();
                            arxForm.dataStructs[i].dsFileName = "";

                            for (int j = 0; j < arxForm.dataStructs[i].dsFileNameSize; j++)
                            {
                                nameChar = br.ReadChar();
                                arxForm.dataStructs[i].dsFileName += nameChar.ToString();
                            }

                            // Some files don't have names.
                            // Count them and provide them with a default name + count.
                            if (arxForm.dataStructs[i].dsFileName == "")
                            {
                                // Entries with an empty name are numbered in the order they occur:
                                // "Unnamed_0000", "Unnamed_0001" and so on. The counter advances
                                // only for unnamed entries.
                                arxForm.dataStructs[i].dsFileName = "Unnamed_" + unnamedCount.ToString().PadLeft(4, '0');
                                unnamedCount += 1;
                            }


                            arxForm.dataStructs[i].dsFileName = common.returnFilename(arxForm.dataStructs[i].dsFileName);

                            // set the datapointer and skip over the data for now
                            arxForm.dataStructs[i].dsDataPointer = br.BaseStream.Position - 1;
                            // The data is skipped, not read. A size reaching past the end only
                            // moves the position, and the next read then throws into the catch.
                            br.BaseStream.Position += arxForm.dataStructs[i].dsDataSize;

                            // let's handle the progress bar now
                            if (arxForm.pgMeter)
                            {
                                iMeter += 1;

                                // did we hit the refresh point?
                                if (iMeter == arxForm.pgRefresh)
                                {
                                    // exit if it's the end of the read
                                    if (i+1 != dataCount)
                                    {
                                        int pgNow = (int)(((i + 1.0) / (1.0 * dataCount)) * 360.0);
                                        if (arxForm.waitForm != null) { arxWaiting.updateProgress(pgNow); }
                                        iMeter = 0;
                                    }
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // A failure part way leaves arxForm.dataStructs holding the entries built so
                    // far, with null elements after them.
                    MessageBox.Show("Error reading the DATFILE!\n\n" + ex.Message + "\n\n" + ex.StackTrace, "DATAFILE Error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                }

                br.Close();
                fs.Close();
            }
            else
            {
                // The datafile is missing.
                MessageBox.Show("DATAFILE missing!", "Missing File", MessageBoxButtons.OK, MessageBoxIcon.Hand);
            }
        }

        // reads the Scimitar data to find all the TOC references
        // the end result should be an association between the datafile and the file IDs
        // we don't have metadata means filenames though. they need to be extracted later.
        internal static void readForge(string strPath, TreeNode tNode)
        {
            char nameChar;

            int forgeID, nameCheckB, iMeter, entryCount, unkInt, firstIndex, nameCheckA, timeStamp, totalFiles;

            long nextEntry, indexOffset, nameTableOffset, nextTable, headerOffset;

            string signature = "";

            FileStream fs = new FileStream(strPath, FileMode.Open, FileAccess.Read, FileShare.None);
            BinaryReader br = new BinaryReader(fs);

            if (!arxForm.preLoad) { arxWaiting.updateMessageLabel("Reading forge file ..."); }

            try
            {
                // The signature is read up to the first NUL character and compared without regard
                // to case.
                while ((nameChar = br.ReadChar()) != 0)
                {
                    signature += nameChar.ToString();
                }

                // we only support this type of forge file
                if (signature.ToLower() == "scimitar")
                {
                    // Header: forge ID, then an Int64 offset to the table header. That header
                    // holds the total file count, 32 skipped bytes and the offset of the first
                    // index table.
                    forgeID = br.ReadInt32();
                    headerOffset = br.ReadInt64();
                    br.BaseStream.Position = headerOffset;
                    totalFiles = br.ReadInt32();
                    br.BaseStream.Position += 32;
                    nextTable = br.ReadInt64();

                    // The array is sized once from totalFiles. Each table writes its entries at
                    // firstIndex onward, so an index past the count throws into the catch.
                    arxForm.fileStructs = new arxForm.acFileStruct[totalFiles];

                    // Tables form a chain through their next-table offset, and -1 ends it.
                    while (nextTable != -1)
                    {
                        // Table header: entry count, 4 skipped bytes, index offset, next-table
                        // offset, first index, 4 more bytes and the name-table offset.
                        br.BaseStream.Position = nextTable;

                        entryCount = br.ReadInt32();

                        br.BaseStream.Position += 4;

                        indexOffset = br.ReadInt64();
                        nextTable = br.ReadInt64();

                        firstIndex = br.ReadInt32();

                        unkInt = br.ReadInt32();

                        nameTableOffset = br.ReadInt64();

                        // Index records are 20 bytes each: data pointer (8), data ID (8) and data
                        // size (4).
                        br.BaseStream.Position = indexOffset;
                        iMeter = 0;
                        for (int i = firstIndex; i < firstIndex + entryCount; i++)
                        {
                            arxForm.fileStructs[i] = new arxForm.acFileStruct();
                            arxForm.fileStructs[i].forgeID = forgeID;
                            arxForm.fileStructs[i].fileDataPointer = br.ReadInt64();
                            arxForm.fileStructs[i].fileDataID = br.ReadInt64();
                            arxForm.fileStructs[i].fileDataSize = br.ReadInt32();

                            if (arxForm.pgMeter)
                            {
                                iMeter += 1;

                                // did we hit the refresh point?
                                if (iMeter == arxForm.pgRefresh)
                                {
                                    // exit if it's the end of the read
                                    if (i + 1 != firstIndex + entryCount)
                                    {
                                        // The fraction is measured against firstIndex +
                                        // entryCount, so a later table starts its bar partway. For
                                        // a first table of 1000 entries with pgRefresh 100, i = 99
                                        // reports 36.
                                        int pgNow = (int)(((i + 1.0) / (1.0 * (firstIndex + entryCount))) * 360.0);
                                        if (arxForm.waitForm != null) { arxWaiting.updateProgress(pgNow); }
                                        iMeter = 0;
                                    }
                                }
                            }
                        }

                        // Name records have a fixed stride. After reading 44 bytes, the next
                        // record is 148 bytes on, so 192 bytes each, whatever the name's length.
                        br.BaseStream.Position = nameTableOffset;
                        iMeter = 0;
                        for (int i = firstIndex; i < firstIndex + entryCount; i++)
                        {
                            br.BaseStream.Position += 4;
                            arxForm.fileStructs[i].fileID = br.ReadInt64();
                            br.BaseStream.Position += 16;

                            nameCheckA = br.ReadInt32();
                            nameCheckB = br.ReadInt32();

                            br.BaseStream.Position += 4;
                            timeStamp = br.ReadInt32();
                            arxForm.fileStructs[i].timeStamp = timeStamp;
                            nextEntry = br.BaseStream.Position + 148;
                            arxForm.fileStructs[i].fileName = "";

                            // is there any filename data?
                            if ((nameCheckA == -1) && (nameCheckB == -1))
                            {
                                totalFiles -= 1;
                            }
                            else
                            {
                                // The name runs to a NUL character and can use at most the
                                // record's remaining 148 bytes before the position is reset.
                                while ((nameChar = br.ReadChar()) != 0)
                                {
                                    arxForm.fileStructs[i].fileName += nameChar.ToString();
                                }

                                // some files don't have filename data that we can locate
                                // let's give them a filename by the name of the forge + data ID
                                if (arxForm.fileStructs[i].fileName == "")
                                {
                                    string[] acFile;
                                    string[] sep = { "\\", ".", "," };

                                    acFile = strPath.Split(sep, StringSplitOptions.None);
                                    // The fallback name is the forge file's base name plus the
                                    // data ID in hex. For "C:\g\abc.forge" and ID 0x1F2E that is
                                    // "abc_1F2E".
                                    arxForm.fileStructs[i].fileName = acFile[acFile.Length - 2] + "_" + string.Format("{0:X4}", arxForm.fileStructs[i].fileDataID);
                                }

                                arxForm.fileStructs[i].fileName = common.returnFilename(arxForm.fileStructs[i].fileName);

                            }

                            br.BaseStream.Position = nextEntry;

                            if (arxForm.pgMeter)
                            {
                                iMeter += 1;

                                // did we hit the refresh point?
                                if (iMeter == arxForm.pgRefresh)
                                {
                                    // exit if it's the end of the read
                                    if (i + 1 != firstIndex + entryCount)
                                    {
                                        int pgNow = (int)(((i + 1.0) / (1.0 * (firstIndex + entryCount))) * 360.0);
                                        if (arxForm.waitForm != null) { arxWaiting.updateProgress(pgNow); }
                                        iMeter = 0;
                                    }
                                }
                            }
                        }
                    }
                }
                else
                {
                    MessageBox.Show("Not a valid forge file!", "Not a Valid File", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                }
            }
            catch (Exception ex)
            {
                // The error message includes the path, so several forge files can be told apart.
                MessageBox.Show("Error reading the forge file!\n\n" + strPath + "\n\n" + ex.Message + "\n\n" + ex.StackTrace, "Forge File Error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
            }

            br.Close();
            fs.Close();
        }

        // extracts the model information
        internal static void readModel(TreeNode tNode)
        {
            short switchSize;

            int headerSize = 0;
            int meshWriter, meshReader = 0;
            int bSize, cSize, dSize, eSize, fSize, gSize, hSize, iSize, jSize, headerEnd, endSize, testVar, uVar, pVar, qVar, rVar, sVar, tVar, zVar;

            long endPointer;

            string pathStart, modelPath, meshMarker, modelType, xTest;

            string ext, acSrc;
            string[] nodeTag;

            string[] sep = { "," };

            ext = common.returnExtension(tNode);
            TreeNode root = common.returnRoot(tNode);


            // make a new acModel
            arxForm.acModel = new arxForm.acModelStruct();
            // These defaults stay in acModel only if the read stops before the type byte is read.
            arxForm.acModel.modelScale = 1.0f;
            arxForm.acModel.typeSwitch = 3;

            // Tag field 1 is the model type and field 2 the pointer. One is added to the pointer
            // because readDatafile records pointers one byte before the data.
            nodeTag = tNode.Tag.ToString().Split(sep,StringSplitOptions.None);
            modelType = nodeTag[1];
            endPointer = Convert.ToInt64(nodeTag[2]) + 1;
            // Same source file naming as createDDS: the great-grandparent folder and the
            // grandparent's text plus extension.
            modelPath = arxForm.tempDir + "\\" + tNode.Parent.Parent.Parent.Text + "\\" + tNode.Parent.Parent.Text + "." + ext;

            FileStream fs = new FileStream(modelPath, FileMode.Open, FileAccess.Read, FileShare.None);
            BinaryReader br = new BinaryReader(fs);
            // There is no catch. Read errors propagate to the caller after the finally block
            // closes the streams.
            try
            {
                // pull some data from the start of the model file
                br.BaseStream.Position = endPointer;
                // The start of the model data holds an 8-byte file ID and a 4-byte file type, both
                // stored as zero-padded hex strings.
                arxForm.acModel.fileID = (string.Format("{0:X4}", br.ReadInt64())).PadLeft(16, '0');
                arxForm.acModel.fileType = (string.Format("{0:X4}", br.ReadInt32())).PadLeft(8, '0');

                // Only "mdl" is parsed. Any other type, or a non-zero block-A count, warns and
                // returns with acModel only partly filled.
                switch (nodeTag[1].ToLower())
                {
                    case "mdl":
                        arxForm.acModel.aCount = br.ReadInt32();

                        // cut loose if there is any A data, because I don't know how to deal with it
                        if (arxForm.acModel.aCount != 0)
                        {
                            br.Close();
                            fs.Close();
                            MessageBox.Show("There will be an error viewing this model.\n\nBlock A count is greater than zero.", "Model Issue", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                            return;
                        }
                        break;
                    default:
                        br.Close();
                        fs.Close();
                        MessageBox.Show("There will be an error viewing this modxel.\n\nNew model type found: " + nodeTag[1], "Model Issue", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        return;
                }

                arxForm.acModel.boneCount = br.ReadInt32();

                // if any bones are found, break up the data further
                if (arxForm.acModel.boneCount > 0)
                {
                    // Each bone is 80 bytes: an 8-byte ID, two 4-byte values and sixteen floats.
                    // The floats are read row by row into M11..M44, and the matrix is inverted
                    // right after.
                    arxForm.acModel.boneStruct = new arxForm.acBoneStruct[arxForm.acModel.boneCount];

                    for (int i = 0; i < arxForm.acModel.boneCount; i++)
                    {
                        arxForm.acModel.boneStruct[i].boneID = (string.Format("{0:X8}", br.ReadInt64())).PadLeft(16, '0');
                        arxForm.acModel.boneStruct[i].boneType = (string.Format("{0:X4}", br.ReadInt32())).PadLeft(8, '0');
                        arxForm.acModel.boneStruct[i].boneName = (string.Format("{0:X4}", br.ReadInt32())).PadLeft(8, '0');
                        arxForm.acModel.boneStruct[i].transMatrix.M11 = br.ReadSingle();
                        arxForm.acModel.boneStruct[i].transMatrix.M12 = br.ReadSingle();
                        arxForm.acModel.boneStruct[i].transMatrix.M13 = br.ReadSingle();
                        arxForm.acModel.boneStruct[i].transMatrix.M14 = br.ReadSingle();
                        arxForm.acModel.boneStruct[i].transMatrix.M21 = br.ReadSingle();
                        arxForm.acModel.boneStruct[i].transMatrix.M22 = br.ReadSingle();
                        arxForm.acModel.boneStruct[i].transMatrix.M23 = br.ReadSingle();
                        arxForm.acModel.boneStruct[i].transMatrix.M24 = br.ReadSingle();
                        arxForm.acModel.boneStruct[i].transMatrix.M31 = br.ReadSingle();
                        arxForm.acModel.boneStruct[i].transMatrix.M32 = br.ReadSingle();
                        arxForm.acModel.boneStruct[i].transMatrix.M33 = br.ReadSingle();
                        arxForm.acModel.boneStruct[i].transMatrix.M34 = br.ReadSingle();
                        arxForm.acModel.boneStruct[i].transMatrix.M41 = br.ReadSingle();
                        arxForm.acModel.boneStruct[i].transMatrix.M42 = br.ReadSingle();
                        arxForm.acModel.boneStruct[i].transMatrix.M43 = br.ReadSingle();
                        arxForm.acModel.boneStruct[i].transMatrix.M44 = br.ReadSingle();

                        // Matrix transformations will use the inverted version of this stored data
                        arxForm.acModel.boneStruct[i].transMatrix.Invert();
                    }
                }

                // let's jump to the mesh data
                arxForm.acModel.typeSwitch = br.ReadByte();
                xTest = (string.Format("{0:X8}", br.ReadInt64())).PadLeft(16, '0');
                br.BaseStream.Position += 10;
                meshMarker = (string.Format("{0:X4}", br.ReadInt32())).PadLeft(8, '0');

                if (meshMarker == "FC9E1595")
                {
                    switch (arxForm.acModel.typeSwitch)
                    {
                        case 3:
                            pathStart = br.ReadInt32() + (br.BaseStream.Position) + "";
                            br.BaseStream.Position += 8;
                            // The size block: vertex table size and five section sizes (b to f),
                            // 16 skipped bytes, three more sizes, mesh and shadow counts, and 12
                            // skipped bytes.
                            arxForm.acModel.vertTableSize = br.ReadInt32();
                            bSize = br.ReadInt32();
                            cSize = br.ReadInt32();
                            dSize = br.ReadInt32();
                            eSize = br.ReadInt32();
                            fSize = br.ReadInt32();
                            br.BaseStream.Position += 16;
                            gSize = br.ReadInt32();
                            hSize = br.ReadInt32();
                            iSize = br.ReadInt32();
                            arxForm.acModel.meshCount = br.ReadInt32();
                            arxForm.acModel.shadowCount = br.ReadInt32();
                            br.BaseStream.Position += 12;

                            jSize = br.ReadInt32() + (int)(br.BaseStream.Position);
                            // headerEnd is the position just after the size block.
                            headerEnd = (int)(br.BaseStream.Position);

                            // Sections b to f are skipped by their summed sizes to reach the mesh
                            // tables.
                            br.BaseStream.Position += bSize + cSize + dSize + eSize + fSize;

                            // build the mesh table structures
                            arxForm.acModel.meshData = new arxForm.acMeshStruct[arxForm.acModel.meshCount * hSize];

                            for (int i = 0; i < arxForm.acModel.meshCount * hSize; i++)
                            {
                                br.BaseStream.Position += 4;
                                arxForm.acModel.meshData[i].meshTable.X = br.ReadInt32();
                                arxForm.acModel.meshData[i].meshTable.Y = br.ReadInt32();
                                arxForm.acModel.meshData[i].meshTable.Z = br.ReadInt32();
                                arxForm.acModel.meshData[i].meshTable.W = br.ReadInt32();
                                arxForm.acModel.meshData[i].textureIndex = br.ReadInt32();
                                br.BaseStream.Position += 8;
                            }

                            // skip the vertDAT pointers
                            for (int i = 0; i < arxForm.acModel.meshCount; i++)
                            {
                                // 28 bytes are skipped per mesh, not per record.
                                br.BaseStream.Position += 28;
                            }

                            // build the mesh table structures
                            arxForm.acModel.shadowData = new arxForm.acMeshStruct[arxForm.acModel.shadowCount * hSize];
                            for (int i = 0; i < arxForm.acModel.shadowCount * hSize; i++)
                            {
                                br.BaseStream.Position += 4;
                                arxForm.acModel.shadowData[i].meshTable.X = br.ReadInt32();
                                arxForm.acModel.shadowData[i].meshTable.Y = br.ReadInt32();
                                arxForm.acModel.shadowData[i].meshTable.Z = br.ReadInt32();
                                arxForm.acModel.shadowData[i].meshTable.W = br.ReadInt32();
                                arxForm.acModel.shadowData[i].textureIndex = br.ReadInt32();
                                br.BaseStream.Position += 8;
                            }

                            // skip the vertDAT pointers
                            for (int i = 0; i < arxForm.acModel.shadowCount; i++)
                            {
                                br.BaseStream.Position += 28;
                            }

                            br.BaseStream.Position = headerEnd;

                            break;

                        default:
                            br.Close();
                            fs.Close();
                            // Any type byte other than 3 warns and returns, leaving the mesh
                            // fields unset.
                            MessageBox.Show("There will be an error viewing this model.\n\nNew switchType found: " + arxForm.acModel.typeSwitch, "Model Issue", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                            return;
                    }

                }
                else
                {
                    br.Close();
                    fs.Close();
                    MessageBox.Show("Error reading model file!", "Model Read Issue", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                    return;
                }
            }
            finally
            {
                // The finally block runs on every exit, including the early returns that already
                // closed the streams. Closing an already closed stream does nothing.
                br.Close();
                fs.Close();
            }
        }
    }
}
