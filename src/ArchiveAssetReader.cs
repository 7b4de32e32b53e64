/*
 * Reads game archive data into shared arxForm state and turns texture records into DDS files on
 * disk. readForge fills arxForm.fileStructs from a forge file's chunked table, expandDatafile
 * inflates a compressed datafile into a scratch file under arxForm.tempDir, and readDatafile
 * indexes that scratch file into arxForm.dataStructs or adds one typed child node. readMaterial,
 * readModel and readSkeleton decode the record that a TreeNode's comma-separated Tag points at.
 * findMaterial chains material, texture set and texture IDs and calls createDDS, expanding
 * datafiles listed in arxForm.lstData[11] when an ID is not in the tree. Every file stream opened
 * for writing gets its path through checkTempPath.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using ArchiveX;

namespace ARchive_neXt
{
    /// <summary>
    /// All members are static and the class has no fields of its own. The readers put their results
    /// into arxForm's static fields and into tree nodes, so a later call of the same reader
    /// replaces what the earlier one stored.
    /// </summary>
    internal class ArchiveAssetReader
    {
        /// <summary>
        /// Builds a DDS file for a texture node whose record lives in an extracted resource file
        /// and returns its path, or "" if the record cannot be read. Header values and a list of
        /// mip IDs come from the record, and findTopMip turns each nonzero ID into bytes. The
        /// method then writes a header, the mip blocks and the record's own pixel block. Type 9
        /// textures also go through an external converter, and the converted path is returned.
        /// Whenever the read succeeds, the node's Tag is rewritten.
        /// </summary>
        internal static string createDDS(TreeNode tNode)
        {
            bool singleMip = false;
            bool hasMips = false;
            bool errFound = false;
            byte[] imgFull = new byte[0];
            byte[][] imgMips = new byte[0][];
            int imgHeight = 0, imgWidth = 0, dxVersion = 0, mipLevels = 0, dataSize = 0, mipCount = 0;
            long offset = 0;
            string ext, filePath, ddsPath;
            string[] dxCodec = new string[] { "D", "X" };
            string[] arrMips = new string[] { };
            string[] arrSep = new string[] { "," };
            string[] arrSplit;
            string[] ddsHeader = new string[] { "D", "D", "S", " " };
            ext = common.returnExtension(tNode);
            TreeNode root = common.returnRoot(tNode);
            arrSplit = tNode.Tag.ToString().Split(arrSep, StringSplitOptions.None);
            // The resource file is tempDir\<great-grandparent text>\<grandparent text>.<ext>, so
            // the node must sit three levels below its folder node. The DDS goes into that same
            // folder, named after the node, with the Tag's second field as its extension.
            filePath = arxForm.tempDir + "\\" + tNode.Parent.Parent.Parent.Text + "\\" + tNode.Parent.Parent.Text + "." + ext;
            ddsPath = arxForm.tempDir + "\\" + tNode.Parent.Parent.Parent.Text + "\\" + tNode.Text + "." + arrSplit[1];
            // Tag field 2 is the record's start offset in that file, and the texture header begins
            // 15 bytes later. Example: a Tag of "a,DDS,1000" reads from 1015 and writes <node
            // text>.DDS.
            offset = Convert.ToInt64(arrSplit[2]) + 15;
            // The stream is opened before the try with FileShare.None. A missing file or one held
            // open elsewhere therefore throws to the caller instead of reaching the read-error
            // box.
            FileStream fStream = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.None);
            BinaryReader bReader = new BinaryReader(fStream);
            try
            {
                bReader.BaseStream.Position = offset;
                // Height comes before width in the record; the header below writes them in the
                // other order.
                imgHeight = bReader.ReadInt32();
                imgWidth = bReader.ReadInt32();
                bReader.BaseStream.Position += 4;
                dxVersion = bReader.ReadInt32();        // 0 & 7 are DX1, 9 is DX10
                bReader.BaseStream.Position += 8;
                // mipLevels is copied unchanged into the header's mip count. It is separate from
                // mipCount, which counts the ID entries read next.
                mipLevels = bReader.ReadInt32();
                bReader.BaseStream.Position += 14;
                mipCount = bReader.ReadInt32();
                arrMips = new string[mipCount];                             // new array for Mip File ID's
                for (int ctr = 0; ctr < mipCount; ctr++)
                {
                    bReader.BaseStream.Position++;
                    // Each ID follows one skipped byte. {0:X8} prints at least 8 hex digits and
                    // PadLeft widens the result to 16, so 0x1A2B becomes "0000000000001A2B". That
                    // is the form tree node Names and the all-zero check below use.
                    arrMips[ctr] = String.Format("{0:X8}", bReader.ReadInt64()).PadLeft(16, '0');
                }
                bReader.BaseStream.Position += 61;                          // skip ahead to last DXT size integer
                // dataSize starts as the size of this record's own pixel block and is the number
                // of bytes ReadBytes asks for. After the loop below, it also includes every
                // resolved mip.
                dataSize = bReader.ReadInt32();
                imgFull = bReader.ReadBytes(dataSize);
            }
            catch (Exception ex)
            {
                errFound = true;
                MessageBox.Show("Error reading the image file!\n\n" + ex.Message + "\n\n" + ex.StackTrace, "Image Read Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            bReader.Close();
            fStream.Close();                                                // done reading file
            if (errFound)                                                   // a texture that could not be read gets no file and keeps its tag
                return "";
            // The array length equals mipCount, so slot indices match both arrMips and the mip
            // index passed to findTopMip; slots for zero IDs stay null.
            imgMips = new byte[mipCount][];
            for (int ctr = 0; ctr < mipCount; ctr++)
            {
                // Example: a 4096-byte main block plus two nonzero IDs that resolve to 16384 and
                // 65536 bytes gives a header byte count of 86016. A zero ID adds nothing and
                // leaves its slot null.
                if (arrMips[ctr] != "0000000000000000")
                {
                    imgMips[ctr] = findTopMip(ctr, arrMips[ctr], tNode);        // put the mips IDd in arrMips into an array
                    dataSize += imgMips[ctr].Length;                            // recalculate size of image for new header
                    hasMips = true;
                }
            }
            if (!singleMip)
            {
                // checkTempPath throws an IOException before the file is created if ddsPath
                // resolves outside tempDir. That exception is raised outside the try below.
                FileStream ddsStream = new FileStream(checkTempPath(ddsPath), FileMode.Create, FileAccess.Write, FileShare.None);
                BinaryWriter ddsWriter = new BinaryWriter(ddsStream);
                try
                {
                    for (int ctr = 0; ctr < ddsHeader.Length; ctr++)            // DDS 
                    {
                        // Write(char) uses the writer's default UTF-8 encoding, so each ASCII
                        // character here is one byte and the magic takes four.
                        ddsWriter.Write(Convert.ToChar(ddsHeader[ctr]));
                    }

                    // Each Write(int) emits four little-endian bytes. Counting the writes: 7
                    // leading DWORDs, 11 reserved, 8 for the pixel format and 5 at the end make 31
                    // × 4 = 124, which matches the size written here. Adding or dropping a write
                    // shifts every later field.
                    ddsWriter.Write(124);                                       // DWORD (header size)
                    ddsWriter.Write(659463);                                    // DWORD (CAPS)
                    ddsWriter.Write(imgWidth);                                  // DWORD (width)
                    ddsWriter.Write(imgHeight);                                 // DWORD (height)
                    ddsWriter.Write(dataSize);                                  // DWORD (bytes)
                    ddsWriter.Write(0);                                         // DWORD (n/a)
                    ddsWriter.Write(mipLevels);                                 // DWORD (mip count)
                    for (int ctr = 0; ctr < 11; ctr++)      // DWORD (initialize as blank)
                    {
                        ddsWriter.Write(0);
                    }
                    // The 32 is the first of the eight pixel-format DWORDs. dxVersion 0 or 7 takes
                    // the flag value 64; every other value takes 4.
                    ddsWriter.Write(32);                                        // DWORD (dds pixel format flags)
                    if (dxVersion == 0 || dxVersion == 7)
                        ddsWriter.Write(64);
                    else
                        ddsWriter.Write(4);

                    // Convert.ToChar throws unless each returned element is exactly one character.
                    // The header keeps its 124-byte size only if returnDXT supplies four elements.
                    dxCodec = common.returnDXT(dxVersion);                      // DX version -> DXT version (if DX10, use DX9)
                    for (int ctr = 0; ctr < dxCodec.Length; ctr++)              // DWORD (DXT codec; if uncompressed, mask)
                    {
                        ddsWriter.Write(Convert.ToChar(dxCodec[ctr]));
                    }
                    for (int ctr = 0; ctr < 5; ctr++)                           // DWORD (initialize as blank; used by mask if needed)
                    {
                        ddsWriter.Write(0);
                    }
                    ddsWriter.Write(4198408);                                   // DWORD (DDS surface flags)
                    for (int ctr = 0; ctr < 4; ctr++)                           // DWORD (initialize as blank)
                    {
                        ddsWriter.Write(0);
                    }
                    // Only dxVersion 9 adds these five DWORDs, so type 9 pixel data starts at byte
                    // 148. For every other type it starts at 128, the 4-byte magic plus 124.
                    switch (dxVersion)                                          // if DX10, need to add DX10 header
                    {
                        case 9:
                            {
                                ddsWriter.Write(98);
                                ddsWriter.Write(3);
                                ddsWriter.Write(0);
                                ddsWriter.Write(1);
                                ddsWriter.Write(0);
                                break;
                            }
                    }
                    // hasMips is set only when some ID was nonzero. Mip blocks are written in
                    // arrMips order ahead of imgFull, so the record's own block always ends the
                    // file.
                    if (hasMips)
                    {
                        foreach (byte[] dxtMip in imgMips)
                        {
                            if (dxtMip != null)                             // a zero mip ID has no data
                                ddsWriter.Write(dxtMip);
                        }
                    }
                    ddsWriter.Write(imgFull);                                   // end header block; write DXT stream into dds file
                }
                catch (Exception ex)
                {
                    MessageBox.Show("Error writing image file " + tNode.Text + "\n\n" + ex.Message + "\n\n" + ex.StackTrace, "Image Write Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                // These run after the try/catch, so the file is released even when a write fails;
                // the partly written file stays on disk in that case.
                ddsWriter.Flush();
                ddsWriter.Close();
                ddsStream.Close();
                try             // need to convert from DX10 to DX9 for compatibility

                {
                    // For type 9 the external converter next to the executable is started, and the
                    // UI thread blocks in WaitForExit until it ends. A failure to start it is
                    // reported in the catch below.
                    if (dxVersion == 9)
                    {
                        string texconv = Application.StartupPath + "\\texconv.exe";
                        string arguments = "";
                        string optionArgs = "-fl 9.1 -px ";
                        string prefixArg = "";
                        // inputArgs captures ddsPath before it is reassigned, so the converter
                        // reads the file just written while the method returns the prefixed name.
                        string inputArgs = " -f BC3_UNORM \"" + ddsPath + "\"";

                        prefixArg = "\"" + arxForm.tempDir + "\\" + tNode.Parent.Parent.Parent.Text + "\\dx9_\"";
                        // The returned path becomes the dx9_-prefixed file in the same folder,
                        // matching the prefix passed to the converter.
                        ddsPath = arxForm.tempDir + "\\" + tNode.Parent.Parent.Parent.Text + "\\dx9_" + tNode.Text + "." + arrSplit[1];
                        arguments = optionArgs + prefixArg + inputArgs;
                        using (System.Diagnostics.Process texProcess = System.Diagnostics.Process.Start(texconv, arguments))
                            texProcess.WaitForExit();
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show("Error converting " + tNode.Text + " from DX10.\n\n" + ex.Message + "\n\n" + ex.StackTrace, "Image Conversion Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
            // The original Tag moves into ImageKey. The new Tag holds the parent's Name and the
            // written path, not the offset fields this class's readers parse.
            tNode.ImageKey = tNode.Tag.ToString();
            tNode.Tag = tNode.Parent.Name + "," + ddsPath;

            return ddsPath;
        }
        /// <summary>
        /// Builds a DDS for a texture whose record sits in an expanded datafile scratch file, given
        /// as "path;offset", and returns the written path, or the dx9_ path for type 9. Mip IDs are
        /// matched by substring against arxForm.lstData[11]. Each hit is expanded to its own
        /// scratch file and its pixel block is read; IDs with no hit are dropped. Read errors are
        /// not caught here and propagate to the caller.
        /// </summary>
        private static string createDDS(string imageInfo)
        {
            string[] foundInfo;
            byte[] dxtData;
            byte[][] dxtPixels;
            int fnameSize, imgHeight, imgWidth = 0, dxVersion = 0, mipLevels = 0, mipCount = 0, dataSize = 0, mipSize;
            List<string> dataStructs = new List<string>();
            long offset, dataPtr, dataID;
            string resID, fileID, defineStructs, extension, filePath, ddsPath;
            string[] dxCodec = new string[] { "D", "X" };
            string[] arrSplit, nameSplit, arrFiles;
            string[] arrSep = new string[] { ";" };
            string[] nameSep = new string[] { "\\", "." };
            string[] ddsHeader = new string[] { "D", "D", "S", " " };
            // The root comes from the tree's currently selected node, not from a node passed in,
            // so lookups below search whichever tree the selection is in.
            TreeNode root = common.returnRoot(arxForm.treeView.SelectedNode);
            arrSplit = imageInfo.Split(arrSep, StringSplitOptions.None);
            filePath = arrSplit[0];
            nameSplit = filePath.Split(nameSep, StringSplitOptions.None);
            // The path is split on both '\' and '.' and the second-to-last piece is taken. For
            // "C:\T\Tex01.dds" that gives "Tex01", and the output is tempDir\Tex01.DDS.
            ddsPath = arxForm.tempDir + "\\" + nameSplit[nameSplit.Length - 2] + ".DDS";
            // The record starts 8 bytes after the offset with an Int32 name length. The name and
            // 14 more bytes are then skipped to reach the height field.
            offset = Convert.ToInt64(arrSplit[1]) + 8;
            TreeNode[] foundNodes = new TreeNode[] { };
            FileStream fStream = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.None);
            BinaryReader bReader = new BinaryReader(fStream);
            try
            {
                bReader.BaseStream.Position = offset;
                fnameSize = bReader.ReadInt32();
                // After this skip, the reads follow the same field order as the TreeNode overload,
                // from height through the final pixel block.
                bReader.BaseStream.Position += fnameSize + 14;
                imgHeight = bReader.ReadInt32();
                imgWidth = bReader.ReadInt32();
                bReader.BaseStream.Position += 4;
                dxVersion = bReader.ReadInt32();        // 0 & 7 are DX1, 9 is DX10
                bReader.BaseStream.Position += 8;
                mipLevels = bReader.ReadInt32();
                bReader.BaseStream.Position += 14;
                mipCount = bReader.ReadInt32();
                arrFiles = new string[mipCount];                             // new array for Mip File ID's
                for (int ctr = 0; ctr < mipCount; ctr++)
                {
                    bReader.BaseStream.Position++;
                    arrFiles[ctr] = String.Format("{0:X8}", bReader.ReadInt64()).PadLeft(16, '0');
                }
                bReader.BaseStream.Position += 61;                          // skip ahead to last DXT size integer
                dataSize = bReader.ReadInt32();
                dxtData = bReader.ReadBytes(dataSize);
            }
            finally
            {
                bReader.Close();
                fStream.Close();
            }

            foreach (string fileData in arrFiles)
            {
                // lstData[11] entries are ';'-separated. Field 0 is the extension, field 1 the
                // Text of a root child whose Name is the datafile path, field 2 the scratch name,
                // fields 3 and 4 the offset and size, and field 8 the record offset inside the
                // expanded file.
                foreach (string dataInfo in arxForm.lstData[11])
                {
                    // The first entry containing the ID anywhere in its text wins, and break stops
                    // the scan for this ID.
                    if (dataInfo.Contains(fileData))
                    {
                        defineStructs = dataInfo;
                        foundInfo = defineStructs.Split(arrSep, StringSplitOptions.None);
                        // foundNodes[0] requires a root child whose Text equals field 1; with
                        // none, indexing the empty array throws.
                        foundNodes = root.Nodes.Cast<TreeNode>().Where(node => node.Text == foundInfo[1]).ToArray();
                        resID = foundNodes[0].Name;
                        fileID = foundInfo[2];
                        dataPtr = Convert.ToInt64(foundInfo[3]);
                        dataID = Convert.ToInt64(foundInfo[4]);
                        extension = foundInfo[0];
                        // On failure expandDatafile returns "NULL", and that string is still
                        // stored here with ";" and field 8 appended.
                        defineStructs = expandDatafile(resID, fileID, extension, dataPtr, dataID);
                        dataStructs.Add(defineStructs + ";" + foundInfo[8]);
                        break;
                    }
                }
            }

            // dxtPixels is sized to the matched entries, not to mipCount. The loop fills every
            // slot in order, which is why no null check is needed when writing.
            dxtPixels = new byte[dataStructs.Count][];
            int imgCtr = 0;
            foreach (string imgInfo in dataStructs)
            {
                foundInfo = imgInfo.Split(arrSep, StringSplitOptions.None);
                filePath = foundInfo[0];
                // Mip records use the same framing as the main record: +8, an Int32 name length,
                // the name, then 14 bytes. An Int32 size and that many bytes follow.
                offset = Convert.ToInt64(foundInfo[1]) + 8;
                fStream = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.None);
                bReader = new BinaryReader(fStream);
                try
                {
                    bReader.BaseStream.Position = offset;
                    fnameSize = bReader.ReadInt32();
                    bReader.BaseStream.Position += fnameSize + 14;
                    mipSize = bReader.ReadInt32();
                    dxtPixels[imgCtr] = bReader.ReadBytes(mipSize);
                }
                finally
                {
                    bReader.Close();
                    fStream.Close();
                }
                imgCtr++;
                // Each mip's size is added to the header byte count. Example: a 4096-byte main
                // block and mips of 16384 and 65536 bytes give 86016.
                dataSize += mipSize;
            }
            // From here the header writes repeat the TreeNode overload byte for byte, so the
            // 124-byte count and the type 9 extension rules there apply here too.
            FileStream ddsStream = new FileStream(checkTempPath(ddsPath), FileMode.Create, FileAccess.Write, FileShare.None);
            BinaryWriter ddsWriter = new BinaryWriter(ddsStream);
            for (int ctr = 0; ctr < ddsHeader.Length; ctr++)            // DDS 
            {
                ddsWriter.Write(Convert.ToChar(ddsHeader[ctr]));
            }

            ddsWriter.Write(124);                                       // DWORD (header size)
            ddsWriter.Write(659463);                                    // DWORD (CAPS)
            ddsWriter.Write(imgWidth);                                  // DWORD (width)
            ddsWriter.Write(imgHeight);                                 // DWORD (height)
            ddsWriter.Write(dataSize);                                  // DWORD (bytes)
            ddsWriter.Write(0);                                         // DWORD (n/a)
            ddsWriter.Write(mipLevels);                                 // DWORD (mip count)
            for (int ctr = 0; ctr < 11; ctr++)      // DWORD (initialize as blank)
            {
                ddsWriter.Write(0);
            }
            ddsWriter.Write(32);                                        // DWORD (dds pixel format flags)
            if (dxVersion == 0 || dxVersion == 7)
                ddsWriter.Write(64);
            else
                ddsWriter.Write(4);

            dxCodec = common.returnDXT(dxVersion);                      // DX version -> DXT version (if DX10, use DX9)
            for (int ctr = 0; ctr < dxCodec.Length; ctr++)              // DWORD (DXT codec; if uncompressed, mask)
            {
                ddsWriter.Write(Convert.ToChar(dxCodec[ctr]));
            }
            for (int ctr = 0; ctr < 5; ctr++)                           // DWORD (initialize as blank; used by mask if needed)
            {
                ddsWriter.Write(0);
            }
            ddsWriter.Write(4198408);                                   // DWORD (DDS surface flags)
            for (int ctr = 0; ctr < 4; ctr++)                           // DWORD (initialize as blank)
            {
                ddsWriter.Write(0);
            }
            switch (dxVersion)                                          // if DX10, need to add DX10 header
            {
                case 9:
                    {
                        ddsWriter.Write(98);
                        ddsWriter.Write(3);
                        ddsWriter.Write(0);
                        ddsWriter.Write(1);
                        ddsWriter.Write(0);
                        break;
                    }
            }
            // Mip blocks go out in lstData match order, followed by the main block.
            foreach (byte[] dxtMip in dxtPixels)
            {
                ddsWriter.Write(dxtMip);
            }
            ddsWriter.Write(dxtData);                                // end header block; write DXT stream into dds file
            ddsWriter.Flush();
            ddsWriter.Close();
            ddsStream.Close();

            // The conversion works as in the TreeNode overload, but both input and dx9_ output sit
            // directly in tempDir rather than in a subfolder.
            try             // need to convert from DX10 to DX9 for compatibility
            {
                if (dxVersion == 9)
                {
                    string texconv = Application.StartupPath + "\\texconv.exe";
                    string arguments = "";
                    string optionArgs = "-fl 9.1 -px ";
                    string prefixArg = "";
                    string inputArgs = " -f BC3_UNORM \"" + ddsPath + "\"";

                    prefixArg = "\"" + arxForm.tempDir + "\\dx9_\"";
                    ddsPath = arxForm.tempDir + "\\dx9_" + nameSplit[nameSplit.Length - 2] + ".DDS";
                    arguments = optionArgs + prefixArg + inputArgs;
                    using (System.Diagnostics.Process texProcess = System.Diagnostics.Process.Start(texconv, arguments))
                        texProcess.WaitForExit();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error converting " + nameSplit[nameSplit.Length - 2] + " from DX10.\n\n" + ex.StackTrace, "Image Conversion Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            return ddsPath;
        }
        /// <summary>
        /// Inflates the compressed datafile that a tree node points at into tempDir\&lt;parent
        /// text&gt;\&lt;name&gt;.grw. The data is read as a run of blocks, each with its own
        /// header, until the marker changes or the node's length is used up. On success, the node
        /// is marked by setting Tag to 0 and Name to "grw" and removing its first child, which
        /// readDatafile and findTopMip rely on before reading the scratch file.
        /// </summary>
        internal static void expandDatafile(string strPath, TreeNode tNode)
        {
            Archive_XLZO grwXLZO = new Archive_XLZO();
            int pgCtr;
            long offset;
            string fileName = "", blockID, scratchPath;
            string[] arrSep = new string[] { "," };
            string[] arrName = tNode.Tag.ToString().Split(arrSep, StringSplitOptions.None);
            FileStream scratchStream = null;
            // Tag field 0 is the start offset in strPath, and field 2 is the byte length used to
            // end the block loop.
            offset = Convert.ToInt64(arrName[0]);
            FileStream fStream = new FileStream(strPath, FileMode.Open, FileAccess.Read, FileShare.Read);
            BinaryReader bReader = new BinaryReader(fStream);
            // The wait form is only updated when not preloading; arxWaiting is assumed to be
            // showing otherwise.
            if (!arxForm.preLoad)
                arxWaiting.updateMessageLabel("Decompressing datafile ...");
            try
            {
                bReader.BaseStream.Position = offset;
                blockID = String.Format("{0:X8}", bReader.ReadInt64()).PadLeft(16, '0');
                // The first 8 bytes must equal this marker. Otherwise the data is not treated as
                // compressed, the wait form is torn down, and the method returns without touching
                // the node.
                if (blockID != "1004FA9957FBAA33")
                {
                    if (!arxForm.preLoad)
                    {
                        // Close runs through Invoke on the thread that owns the wait form. The
                        // shared reference is then cleared so later progress calls see null.
                        arxForm.waitForm.Invoke((System.Action)arxForm.waitForm.Close);
                        arxForm.waitForm.Dispose();
                        arxForm.waitForm = null;
                    }
                    bReader.Close();
                    fStream.Close();
                    MessageBox.Show(tNode.Text + " is not a compressed DATAFILE, and its contents are unknown.", "Not a Compressed DATAFILE", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    return;
                }
                // After each block the next 8 bytes are read as a marker, and the loop also stops
                // once the position reaches start plus length. Example: offset 5000 and length
                // 70000 stop at position 75000.
                while (blockID == "1004FA9957FBAA33" && bReader.BaseStream.Position < (Convert.ToInt64((arrName[0])) + Convert.ToInt64(arrName[2])))
                {
                    // The block header is 11 bytes after the marker: 2 skipped, a method byte,
                    // three Int16s and 2 skipped. The third Int16 is the chunk count. The private
                    // overload reads an Int32 at the same place, which gives the same value
                    // whenever the two skipped bytes are zero.
                    bReader.BaseStream.Position += 2;
                    byte compMethod = bReader.ReadByte();
                    short blockNum;
                    short blockSets = bReader.ReadInt16();
                    short numBlocks = bReader.ReadInt16();
                    blockNum = bReader.ReadInt16();
                    bReader.BaseStream.Position += 2;
                    // Sizes come as decompressed then compressed UInt16 pairs, so a chunk is at
                    // most 65535 bytes either way.
                    UInt16[] compSizes = new ushort[blockNum];
                    UInt16[] decompSizes = new ushort[blockNum];
                    for (int ctr = 0; ctr < blockNum; ctr++)
                    {
                        decompSizes[ctr] = bReader.ReadUInt16();
                        compSizes[ctr] = bReader.ReadUInt16();
                    }
                    if (fileName == "")
                    {
                        fileName = tNode.Text;
                    }
                    fileName = common.returnFilename(fileName);
                    // The scratch path is validated before its folder is created, and the folder
                    // path itself also passes through checkTempPath.
                    scratchPath = checkTempPath(arxForm.tempDir + "\\" + tNode.Parent.Text + "\\" + fileName + ".grw");
                    if (!Directory.Exists(arxForm.tempDir + "\\" + tNode.Parent.Text))
                    {
                        Directory.CreateDirectory(checkTempPath(arxForm.tempDir + "\\" + tNode.Parent.Text));
                    }
                    pgCtr = 0;
                    // Append mode makes each block's output follow the previous one in a single
                    // scratch file; any content already in that file is kept and extended.
                    scratchStream = new FileStream(scratchPath, FileMode.Append, FileAccess.Write, FileShare.None);
                    BinaryWriter scratchWriter = new BinaryWriter(scratchStream);
                    for (int ctr = 0; ctr < blockNum; ctr++)
                    {
                        byte[] inBuffer;
                        byte[] outBuffer;
                        // Each chunk starts with a 4-byte prefix, which is consumed here so the
                        // compressed bytes follow.
                        int chunkPrefix = bReader.ReadInt32();
                        inBuffer = bReader.ReadBytes(compSizes[ctr]);
                        // Equal sizes mark a stored chunk that is copied as is. Otherwise
                        // Decompress gets the block's method byte and the expected output size.
                        if (compSizes[ctr] != decompSizes[ctr])
                        {
                            outBuffer = grwXLZO.Decompress((short)compMethod, inBuffer, decompSizes[ctr]);
                        }
                        else
                        {
                            outBuffer = inBuffer;
                        }
                        scratchWriter.Write(outBuffer);
                        if (arxForm.pgMeter)
                        {
                            pgCtr++;
                            if (pgCtr == arxForm.pgRefresh && ctr + 1 != blockNum)
                            {
                                // Progress runs on a 0–360 scale and updates every pgRefresh
                                // chunks, except on the last one. Example: chunk 50 of 200 gives
                                // 90.
                                int pgStep = (int)(((ctr + 1) / (double)blockNum) * 360);
                                if (arxForm.waitForm != null)
                                    arxWaiting.updateProgress(pgStep);
                                pgCtr = 0;
                            }
                        }
                    }
                    // The marker is read before the writer closes, so the loop test sees the next
                    // block's marker or the first bytes after the data.
                    blockID = String.Format("{0:X8}", bReader.ReadInt64()).PadLeft(16, '0');
                    scratchWriter.Flush();
                    scratchWriter.Close();
                    scratchStream.Close();
                }
                // RemoveAt(0) needs at least one child; with none it throws, and the catch reports
                // it after the scratch file is written.
                tNode.Tag = 0;
                tNode.Name = "grw";
                tNode.Nodes.RemoveAt(0);
            }
            catch (Exception ex)
            {
                if (scratchStream != null)                                  // a block that failed leaves its scratch file open
                    scratchStream.Close();
                MessageBox.Show("Error expanding DATAFILE\n\n" + ex.Message + "\n\n" + ex.StackTrace, "DATAFILE Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            // These run after the catch as well, so the source file is released on every path
            // except the early non-compressed return, which closes them itself.
            bReader.Close();
            fStream.Close();
        }
        /// <summary>
        /// Inflates a datafile region given by path, offset and size into
        /// tempDir\&lt;fileName&gt;.&lt;fileExt&gt; and returns that path. It returns "NULL" when
        /// the marker does not match or any read, decompress or write fails. It shows message boxes
        /// but touches no tree nodes or wait form, which is why findMaterial and createDDS can call
        /// it repeatedly.
        /// </summary>
        private static string expandDatafile(string strPath, string fileName, string fileExt, long offset, long size)
        {
            Archive_XLZO grwXLZO = new Archive_XLZO();
            string blockID;
            string scratchPath = "";
            FileStream scratchStream = null;
            FileStream fStream = new FileStream(strPath, FileMode.Open, FileAccess.Read, FileShare.Read);
            BinaryReader bReader = new BinaryReader(fStream);
            try
            {
                bReader.BaseStream.Position = offset;
                blockID = String.Format("{0:X8}", bReader.ReadInt64()).PadLeft(16, '0');
                if (blockID != "1004FA9957FBAA33")
                {
                    bReader.Close();
                    fStream.Close();
                    MessageBox.Show(fileName + " is not a compressed DATAFILE, and its contents are unknown.", "Not a Compressed DATAFILE", MessageBoxButtons.OK, MessageBoxIcon.Information);

                    // Callers append ";field8" to this value, so "NULL" travels on as a path
                    // string.
                    return "NULL";
                }
                // The first test happens at offset + 8, so a size of 8 or less skips the loop and
                // returns the initial empty scratchPath.
                while (blockID == "1004FA9957FBAA33" && bReader.BaseStream.Position < (offset + size))
                {
                    bReader.BaseStream.Position += 2;
                    byte compMethod = bReader.ReadByte();
                    short blockNum = bReader.ReadInt16();
                    short blockSets = bReader.ReadInt16();
                    int numSizes = bReader.ReadInt32();
                    UInt16[] compSizes = new ushort[numSizes];
                    UInt16[] decompSizes = new ushort[numSizes];
                    for (int ctr = 0; ctr < numSizes; ctr++)
                    {
                        decompSizes[ctr] = bReader.ReadUInt16();
                        compSizes[ctr] = bReader.ReadUInt16();
                    }
                    // An empty name falls back to "temp", so every unnamed region appends into the
                    // same tempDir\temp.<ext> file.
                    if (fileName == "")
                    {
                        fileName = "temp";
                    }
                    fileName = common.returnFilename(fileName);
                    scratchPath = checkTempPath(arxForm.tempDir + "\\" + fileName + "." + fileExt);
                    scratchStream = new FileStream(scratchPath, FileMode.Append, FileAccess.Write, FileShare.None);
                    BinaryWriter scratchWriter = new BinaryWriter(scratchStream);
                    for (int ctr = 0; ctr < numSizes; ctr++)
                    {
                        byte[] inBuffer;
                        byte[] outBuffer;
                        int chunkPrefix = bReader.ReadInt32();
                        inBuffer = bReader.ReadBytes(compSizes[ctr]);
                        if (compSizes[ctr] != decompSizes[ctr])
                        {
                            outBuffer = grwXLZO.Decompress((short)compMethod, inBuffer, decompSizes[ctr]);
                        }
                        else
                        {
                            outBuffer = inBuffer;
                        }
                        scratchWriter.Write(outBuffer);
                    }
                    blockID = String.Format("{0:X8}", bReader.ReadInt64()).PadLeft(16, '0');
                    scratchWriter.Flush();
                    scratchWriter.Close();
                    scratchStream.Close();
                }
            }
            catch (Exception ex)
            {
                if (scratchStream != null)                                  // a block that failed leaves its scratch file open
                    scratchStream.Close();
                bReader.Close();
                fStream.Close();
                MessageBox.Show("Error expanding DATAFILE\n\n" + ex.Message + "\n\n" + ex.StackTrace, "DATAFILE Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return "NULL";
            }
            bReader.Close();
            fStream.Close();

            return scratchPath;
        }
        /// <summary>
        /// Resolves a material ID to up to three DDS file paths, returning "NULL" in each slot that
        /// cannot be filled. Each step looks in the current tree first and then in
        /// arxForm.lstData[11]. The material record gives a texture set ID, the texture set gives
        /// three texture IDs, and each texture becomes a DDS through createDDS.
        /// arxForm.arxTexSetName is set along the way.
        /// </summary>
        internal static string[] findMaterial(string searchID, TreeNode tNode)
        {
            BinaryReader bReader;
            FileStream fstream;
            int fnameSize;
            List<string> dataDecs = new List<string>();
            List<string> dataDecs2 = new List<string>();
            long dataPtr, dataID, offset;
            string fileID = "", filePath, extName, resID;
            string extension = "";
            string ddsFile;
            string[] arrScatter;
            // The slots start as "NULL". Each ends either as a DDS path or "NULL", and an ID, node
            // text or "path;offset" string in between.
            string[] matStrings = new string[] { "NULL", "NULL", "NULL" };          // just to be safe
            string[] arrSplit = new string[] { ";" };
            string[] arrSep = new string[] { "," };
            extName = common.returnExtension(tNode);                                // get working extension
            string[] foundStrings;
            TreeNode root = common.returnRoot(tNode);
            TreeNode[] texNodes = new TreeNode[3];
            // Nodes.Find with searchAllChildren matches node Name keys anywhere under the root, so
            // IDs must be stored as Names in the 16-hex-digit form.
            TreeNode[] foundNodes = root.Nodes.Find(searchID, true);         // we're looking for the matID within the current file first...
            if (foundNodes.Length != 0)                                             // it's there!
            {
                foundStrings = foundNodes[0].Tag.ToString().Split(arrSep, StringSplitOptions.None);
                filePath = arxForm.tempDir + "\\" + foundNodes[0].Parent.Parent.Parent.Text + "\\" + foundNodes[0].Parent.Parent.Text + "." + extName;
                // The next ID sits 27 bytes into the material record, the same place readMaterial
                // stores as matSetRefA.
                offset = Convert.ToInt64(foundStrings[2]) + 27;
                fstream = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.None);
                bReader = new BinaryReader(fstream);
                try
                {
                    bReader.BaseStream.Position = offset;
                    // searchID is reused and now holds the texture set ID for the next step.
                    searchID = String.Format("{0:X8}", bReader.ReadInt64()).PadLeft(16, '0');
                }
                finally
                {
                    bReader.Close();
                    fstream.Close();
                }
            }
            else                                                                    // not there; lets look for it in the data file...
            {
                                                                                    // ok, lets look in the material set...
                foreach (string dataItem in arxForm.lstData[11])
                {
                    // In the datafile route, the first lstData entry containing the ID is
                    // expanded, and its record is read at field 8 + 8, past the name and 26 bytes,
                    // for the same 8-byte ID.
                    if (dataItem.Contains(searchID))
                    {
                        ddsFile = dataItem;                                             // found a match!
                        arrScatter = ddsFile.Split(arrSplit, StringSplitOptions.None);
                        foundNodes = root.Nodes.Cast<TreeNode>().Where(node => node.Text == arrScatter[1]).ToArray();
                        resID = foundNodes[0].Name;
                        fileID = arrScatter[2];
                        dataPtr = Convert.ToInt64(arrScatter[3]);
                        dataID = Convert.ToInt64(arrScatter[4]);
                        extension = arrScatter[0];
                        ddsFile = expandDatafile(resID, fileID, extension, dataPtr, dataID);
                        dataDecs.Add(ddsFile + ";" + arrScatter[8]);
                        break;
                    }
                }
                foreach (string ddsInfo in dataDecs)
                {
                    arrScatter = ddsInfo.Split(arrSplit, StringSplitOptions.None);
                    filePath = arrScatter[0];
                    offset = Convert.ToInt64(arrScatter[1]) + 8;
                    fstream = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.None);
                    bReader = new BinaryReader(fstream);
                    try
                    {
                        bReader.BaseStream.Position = offset;
                        fnameSize = bReader.ReadInt32();
                        bReader.BaseStream.Position += fnameSize;
                        bReader.BaseStream.Position += 26;
                        searchID = String.Format("{0:X8}", bReader.ReadInt64()).PadLeft(16, '0');
                    }
                    finally
                    {
                        bReader.Close();
                        fstream.Close();
                    }
                }
            }
            // If the material ID was found neither in the tree nor in lstData, searchID still
            // holds the input ID and this step searches for that.
            foundNodes = root.Nodes.Find(searchID, true);                    // ok, now we're looking for the texID within the current file first...
            if (foundNodes.Length != 0)                                             // it's there!
            {
                foundStrings = foundNodes[0].Tag.ToString().Split(arrSep, StringSplitOptions.None);
                filePath = arxForm.tempDir + "\\" + foundNodes[0].Parent.Parent.Parent.Text + "\\" + foundNodes[0].Parent.Parent.Text + "." + extName;
                // Starting at offset+15, each ID follows 2 skipped bytes, so the three IDs sit at
                // record offsets 17, 27 and 37.
                offset = Convert.ToInt64(foundStrings[2]) + 15;
                fstream = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.None);
                bReader = new BinaryReader(fstream);
                try
                {
                    bReader.BaseStream.Position = offset;
                    // The tree route names the texture set after the node's Text, while the
                    // datafile route below uses the lstData scratch name.
                    arxForm.arxTexSetName = foundNodes[0].Text;
                    for (int ctrt = 0; ctrt < 3; ctrt++)
                    {
                        bReader.BaseStream.Position += 2;
                        matStrings[ctrt] = String.Format("{0:X8}", bReader.ReadInt64()).PadLeft(16, '0');
                    }
                }
                finally
                {
                    bReader.Close();
                    fstream.Close();
                }
            }
            else                                                                    // not there; lets look for it in the data file...
            {
                                                                                    // ok, lets look in the texture set...
                foreach (string dataItem in arxForm.lstData[11])
                {
                    // This search mirrors the material step, but the IDs sit after the name plus
                    // 14 bytes, laid out the same way as in the tree record.
                    if (dataItem.Contains(searchID))
                    {
                        ddsFile = dataItem;                                         // found a match!
                        arrScatter = ddsFile.Split(arrSplit, StringSplitOptions.None);
                        foundNodes = root.Nodes.Cast<TreeNode>().Where(node => node.Text == arrScatter[1]).ToArray();
                        resID = foundNodes[0].Name;
                        fileID = arrScatter[2];
                        dataPtr = Convert.ToInt64(arrScatter[3]);
                        dataID = Convert.ToInt64(arrScatter[4]);
                        extension = arrScatter[0];
                        ddsFile = expandDatafile(resID, fileID, extension, dataPtr, dataID);
                        dataDecs2.Add(ddsFile + ";" + arrScatter[8]);
                        break;
                    }
                }
                foreach (string texInfo in dataDecs2)
                {
                    arrScatter = texInfo.Split(arrSplit, StringSplitOptions.None);
                    filePath = arrScatter[0];
                    offset = Convert.ToInt64(arrScatter[1]) + 8;
                    arxForm.arxTexSetName = fileID;
                    fstream = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.None);
                    bReader = new BinaryReader(fstream);
                    try
                    {
                        bReader.BaseStream.Position = offset;
                        fnameSize = bReader.ReadInt32();
                        bReader.BaseStream.Position += fnameSize;
                        bReader.BaseStream.Position += 14;
                        for (int ctrs = 0; ctrs < 3; ctrs++)
                        {
                            bReader.BaseStream.Position += 2;
                            matStrings[ctrs] = String.Format("{0:X8}", bReader.ReadInt64()).PadLeft(16, '0');
                        }
                    }
                    finally
                    {
                        bReader.Close();
                        fstream.Close();
                    }
                }
            }
            for (int ctrt = 0; ctrt < 3; ctrt++)            // look for any textures found; if a grw archive, will need to extract them first
            {
                // All-zero and "NULL" IDs become "NULL" with no texture node. Other IDs become
                // node Text when found in the tree, or "path;offset" when found in lstData.
                if ((matStrings[ctrt] != "0000000000000000") && (matStrings[ctrt] != "NULL"))
                {
                    foundNodes = root.Nodes.Find(matStrings[ctrt], true);        // got truetex file ID's
                    if (foundNodes.Length != 0)                                         // ok, it's there!
                    {
                        // texNodes keeps the found node so the next loop can take the tree route;
                        // matStrings temporarily holds its Text for the file-name check.
                        matStrings[ctrt] = foundNodes[0].Text;
                        texNodes[ctrt] = foundNodes[0];
                    }
                    else                                                                // look for the texture in the datafile...
                    {
                        foreach (string dataItem in arxForm.lstData[11])
                        {
                            if (dataItem.Contains(matStrings[ctrt]))
                            {
                                searchID = dataItem;                                    // found a match!
                                arrScatter = searchID.Split(arrSplit, StringSplitOptions.None);
                                foundNodes = root.Nodes.Cast<TreeNode>().Where(node => node.Text == arrScatter[1]).ToArray();
                                resID = foundNodes[0].Name;
                                fileID = arrScatter[2];
                                dataPtr = Convert.ToInt64(arrScatter[3]);
                                dataID = Convert.ToInt64(arrScatter[4]);
                                extension = arrScatter[0];
                                // expandDatafile's result joined with field 8 forms the
                                // "path;offset" string that the private createDDS overload parses.
                                matStrings[ctrt] = expandDatafile(resID, fileID, extension, dataPtr, dataID);
                                matStrings[ctrt] += ";" + arrScatter[8].ToString();
                                break;
                            }
                        }
                        if (!matStrings[ctrt].Contains(";"))                    // found neither in the tree nor in the search index
                            matStrings[ctrt] = "NULL";
                    }
                }
                else
                {
                    matStrings[ctrt] = "NULL";
                    texNodes[ctrt] = null;
                }
            }
            // Any slot still holding a value is turned into a file path. Tree textures reuse an
            // existing tempDir\<folder>\<text>.DDS or build one from the node, and datafile
            // textures are built from their "path;offset".
            for (int ctrt = 0; ctrt < 3; ctrt++)
            {
                if (matStrings[ctrt] != "NULL" && matStrings[ctrt] != "0000000000000000")
                {
                    if (texNodes[ctrt] != null)
                    {
                        ddsFile = arxForm.tempDir + "\\" + texNodes[ctrt].Parent.Parent.Parent.Text + "\\" + matStrings[ctrt] + ".DDS";
                        if (!File.Exists(ddsFile))
                            matStrings[ctrt] = createDDS(texNodes[ctrt]);                   // create "old school" dds files for already extracted trueTex files
                        else
                            matStrings[ctrt] = ddsFile;
                    }
                    else
                    {
                        matStrings[ctrt] = createDDS(matStrings[ctrt]);                     // create "old school" dds files otherwise
                    }
                }
            }
            return matStrings;
        }
        /// <summary>
        /// Resolves path and tempDir to full paths and throws an IOException unless the path lies
        /// strictly inside tempDir. It returns the path unchanged, not the normalised form.
        /// </summary>
        private static string checkTempPath(string path)
        {
            string baseDir = Path.GetFullPath(arxForm.tempDir + "\\");
            // The trailing separator stops a sibling such as C:\TempX from passing as inside
            // C:\Temp; it also means tempDir itself fails the check.
            if (!baseDir.EndsWith(Path.DirectorySeparatorChar.ToString()))
                baseDir += Path.DirectorySeparatorChar;
            string fullPath = Path.GetFullPath(path);
            // Example: with tempDir C:\T, "C:\T\a\..\b.dds" resolves to C:\T\b.dds and passes,
            // while "C:\T\..\b.dds" resolves to C:\b.dds and throws. The comparison ignores case.
            if (!fullPath.StartsWith(baseDir, StringComparison.OrdinalIgnoreCase))
                throw new IOException("Path lies outside the temporary folder: " + path);
            return path;
        }
        /// <summary>
        /// Returns the pixel bytes of a mip by its ID, or an empty array if it can be found
        /// nowhere. A tree node with that Name is read directly. Otherwise a sibling datafile node
        /// named "&lt;texture&gt;_Mip&lt;index&gt;" is expanded, indexed and added to the tree, and
        /// the lookup is repeated.
        /// </summary>
        private static byte[] findTopMip(int mipIndex, string mipID, TreeNode tNode)
        {
            byte[] imgDXT = new byte[0];
            int dataSize;
            long offset;
            string fileID = "", filePath = "", ext = "";
            string[] arrSep = new string[] { "," };
            ext = common.returnExtension(tNode);
            TreeNode root = common.returnRoot(tNode);
            // The search runs from the root of the texture's own tree, matching Name keys.
            TreeNode[] foundNodes = root.Nodes.Find(mipID, true);
            if (foundNodes.Length != 0)
            {
                filePath = arxForm.tempDir + "\\" + foundNodes[0].Parent.Parent.Parent.Text + "\\" + foundNodes[0].Parent.Parent.Text + "." + ext;
                string[] foundInfo = foundNodes[0].Tag.ToString().Split(arrSep, StringSplitOptions.None);
                // A mip record holds an Int32 size at offset+15 followed directly by that many
                // pixel bytes.
                offset = Convert.ToInt64(foundInfo[2]) + 15;
                FileStream fStream = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.None);
                BinaryReader bReader = new BinaryReader(fStream);
                try
                {
                    bReader.BaseStream.Position = offset;
                    dataSize = bReader.ReadInt32();
                    imgDXT = bReader.ReadBytes(dataSize);
                    bReader.BaseStream.Position++;
                    fileID = String.Format("{0:X4}", bReader.ReadInt64()).PadLeft(16, '0');
                }
                finally
                {
                    bReader.Close();
                    fStream.Close();
                }
            }
            else
            {
                // The fallback looks among the children of the texture's great-grandparent.
                // Example: texture "Rock" at index 1 looks for a node with Text "Rock_Mip1".
                foundNodes = tNode.Parent.Parent.Parent.Nodes.Cast<TreeNode>().Where(r => r.Text == tNode.Text + "_Mip" + mipIndex.ToString()).ToArray();
                if (foundNodes.Length != 0)
                {
                    // The three steps must run in this order: expand the datafile (Parent.Name is
                    // its source path), index the scratch file, then add its entries to the tree
                    // so the repeated Find can see the mip ID.
                    expandDatafile(foundNodes[0].Parent.Name, foundNodes[0]);
                    filePath = arxForm.tempDir + "\\" + foundNodes[0].Parent.Text + "\\" + foundNodes[0].Text + "." + ext;
                    readDatafile(filePath, foundNodes[0]);
                    arxForm.arxPopData(foundNodes[0]);
                    // The repeated call searches the tree again with the same ID and index; its
                    // result is returned as is.
                    imgDXT = findTopMip(mipIndex, mipID, tNode);
                }
            }

            return imgDXT;
        }
        /// <summary>
        /// Indexes an expanded datafile scratch file. A leading count of 0 means a single-format
        /// container, which gets one child node typed by a four-character tag. Any other count
        /// fills a new arxForm.dataStructs array with per-entry IDs, sizes, names and data
        /// pointers. A missing file only shows a message.
        /// </summary>
        internal static void readDatafile(string strPath, TreeNode tNode)
        {
            char nameChar;
            // The node's ImageIndex is used as the forge ID stamped on every entry.
            int forgeID = tNode.ImageIndex;
            if (File.Exists(strPath))
            {
                int counter;
                short fileNum;
                FileStream scStream = new FileStream(strPath, FileMode.Open, FileAccess.Read, FileShare.None);
                BinaryReader bReader = new BinaryReader(scStream);
                if (!arxForm.preLoad)
                    arxWaiting.updateMessageLabel("Reading datafile information ...");
                try
                {
                    fileNum = bReader.ReadInt16();
                    if (fileNum == 0)               // we have an ID'ed file format; a bunch of files stored in a single container; tread lightly...
                    {
                        ContextMenuStrip arxMenu = new ContextMenuStrip();
                        string fileExt = "";
                        string fileFormat = "";
                        string[] arrPath = new string[] { "\\", "." };
                        string[] arrType;
                        TreeNode datafileNode = tNode;
                        // ReadChar decodes with the reader's UTF-8 default, so four ASCII
                        // characters consume four bytes.
                        for (int ctr = 0; ctr < 4; ctr++)
                        {
                            fileExt += bReader.ReadChar().ToString();
                        }
                        arrType = strPath.Split(arrPath, StringSplitOptions.None);
                        fileFormat = fileExt;
                        // The child's key is the four-character tag and its text is the
                        // second-to-last piece of the path split on '\' and '.'. Example:
                        // "C:\T\Pack\Item.grw" gives "Item".
                        datafileNode.Nodes.Add(fileExt, arrType[arrType.Length - 2]);
                        datafileNode.LastNode.Tag = fileFormat;
                        // The context menu is chosen by that key, and keys not listed get the
                        // export menu.
                        switch (datafileNode.LastNode.Name)
                        {
                            case "DDS":
                            case "TGA":
                                arxMenu = arxForm.arxImages;
                                break;
                            case "HDMDL":
                            case "MDL":
                            case "MDL_2":
                                arxMenu = arxForm.arxModels;
                                break;
                            case "SKEL":
                                arxMenu = arxForm.arxSkeletons;
                                break;
                            default:
                                arxMenu = arxForm.arxExport;
                                break;
                        }
                        datafileNode.LastNode.ContextMenuStrip = arxMenu;
                    }
                    else                            // read data as normal...
                    {
                        byte entryFlag;
                        int unnamedCount = 0;
                        counter = 0;
                        int entryCount, strLength;
                        // The IDs are kept from the first pass because the second pass needs them
                        // in the same entry order.
                        string[] fileIDs = new string[fileNum];
                        arxForm.dataStructs = new arxForm.acDataStruct[fileNum];
                        // Pass one reads each entry's 8-byte ID, skips 4 bytes, and skips a name
                        // of strLength × 2 bytes. The stream then rests where pass two's records
                        // begin.
                        for (int ctr = 0; ctr < fileNum; ctr++)       // loop through the first seek until pointers & store
                        {
                            fileIDs[ctr] = String.Format("{0:X4}", bReader.ReadInt64()).PadLeft(16, '0');
                            bReader.BaseStream.Position += 4;
                            strLength = bReader.ReadInt16();
                            bReader.BaseStream.Position += strLength * 2;
                            if (arxForm.pgMeter)
                            {
                                counter++;
                                if (counter == arxForm.pgRefresh && ctr + 1 != fileNum)
                                {
                                    int pgStep = (int)(((ctr + 1) / (double)fileNum) * 360);
                                    if (arxForm.waitForm != null)
                                        arxWaiting.updateProgress(pgStep);
                                    counter = 0;
                                }
                            }
                        }
                        // Pass two reads, per entry, an Int32 data ID, an Int32 size, an Int32
                        // name length and that many characters, then an optional table and the
                        // data itself.
                        for (int ctr = 0; ctr < fileNum; ctr++)       // loop through the second seek to store data.
                        {
                            arxForm.dataStructs[ctr].forgeID = forgeID;
                            arxForm.dataStructs[ctr].dsFileID = fileIDs[ctr];
                            arxForm.dataStructs[ctr].dsDataID = bReader.ReadInt32();
                            arxForm.dataStructs[ctr].dsDataSize = bReader.ReadInt32();
                            arxForm.dataStructs[ctr].dsFileNameSize = bReader.ReadInt32();
                            arxForm.dataStructs[ctr].dsFileName = "";
                            for (int writeCtr = 0; writeCtr < arxForm.dataStructs[ctr].dsFileNameSize; writeCtr++)
                            {
                                nameChar = bReader.ReadChar();
                                arxForm.dataStructs[ctr].dsFileName += nameChar.ToString();
                            }
                            if (arxForm.dataStructs[ctr].dsFileName == "")              // fix for unnamed images
                            {
                                // Entries with empty names are numbered in order: "Unnamed_0000",
                                // "Unnamed_0001", and so on.
                                arxForm.dataStructs[ctr].dsFileName = "Unnamed_" + unnamedCount.ToString().PadLeft(4, '0');
                                unnamedCount++;
                            }
                            arxForm.dataStructs[ctr].dsFileName = common.returnFilename(arxForm.dataStructs[ctr].dsFileName);
                            // The stored pointer is one byte before the flag byte, taken before
                            // the flag and optional table are skipped.
                            arxForm.dataStructs[ctr].dsDataPointer = bReader.BaseStream.Position - 1;
                            entryFlag = bReader.ReadByte();
                            // Flag 1 adds a table: 3 bytes, an Int32 count and 12 bytes per item.
                            // Example: a count of 3 skips 3 + 4 + 36 = 43 bytes.
                            if (entryFlag == 1)
                            {
                                bReader.BaseStream.Position += 3;
                                entryCount = bReader.ReadInt32();
                                bReader.BaseStream.Position += (12 * entryCount);
                            }
                            bReader.BaseStream.Position += arxForm.dataStructs[ctr].dsDataSize;
                            // counter carries over from pass one, so with pgRefresh unchanged the
                            // progress bar runs from 0 to 360 twice.
                            if (arxForm.pgMeter)
                            {
                                counter++;
                                if (counter == arxForm.pgRefresh && ctr + 1 != fileNum)
                                {
                                    int pgStep = (int)(((ctr + 1) / (double)fileNum) * 360);
                                    if (arxForm.waitForm != null)
                                        arxWaiting.updateProgress(pgStep);
                                    counter = 0;
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show("Error reading the DATFILE!\n\n" + ex.Message + "\n\n" + ex.StackTrace, "DATAFILE Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                bReader.Close();
                scStream.Close();
            }
            else
            {
                MessageBox.Show("DATAFILE missing!", "Missing File", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
        /// <summary>
        /// Parses a forge file's table of contents into a new arxForm.fileStructs array sized to
        /// the total file count. It walks a linked list of chunks, each giving entry pointers, IDs,
        /// sizes and a name table. Entries are stored by absolute index, so chunk order does not
        /// matter. Read errors show a message that includes the path.
        /// </summary>
        internal static void readForge(string strPath, TreeNode tNode)
        {
            char nameChar;
            int forgeID, entryCount, totalFiles, counter;
            long startPtr, filesPtr, nextChunk, tempPtr;
            string signature = "";
            FileStream scStream = new FileStream(strPath, FileMode.Open, FileAccess.Read, FileShare.None);
            BinaryReader bReader = new BinaryReader(scStream);
            if (!arxForm.preLoad)
                arxWaiting.updateMessageLabel("Reading forge file ...");
            try
            {
                // The signature is read up to a zero character and compared case-insensitively, so
                // "SCIMITAR" also passes.
                while ((nameChar = bReader.ReadChar()) != 0)
                {
                    signature += nameChar.ToString();
                }
                if (signature.ToLower() != "scimitar")
                {
                    MessageBox.Show("Not a valid forge file!", "Not a Valid File", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    bReader.Close();
                    scStream.Close();
                    return;
                }
                // The forge ID is stored on every entry, and filesPtr leads to the file count and
                // the first chunk pointer 32 bytes further on.
                forgeID = bReader.ReadInt32();
                filesPtr = bReader.ReadInt64();
                bReader.BaseStream.Position = filesPtr;
                totalFiles = bReader.ReadInt32();
                bReader.BaseStream.Position += 32;
                nextChunk = bReader.ReadInt64();
                arxForm.fileStructs = new arxForm.acFileStruct[totalFiles];
                // Each chunk header holds the next chunk's position, and -1 ends the walk.
                while (nextChunk != -1)
                {
                    bReader.BaseStream.Position = nextChunk;
                    entryCount = bReader.ReadInt32();
                    bReader.BaseStream.Position += 4;
                    startPtr = bReader.ReadInt64();
                    nextChunk = bReader.ReadInt64();
                    int firstIndex = bReader.ReadInt32();
                    int chunkSize = bReader.ReadInt32();
                    long nameTableOffset = bReader.ReadInt64();
                    bReader.BaseStream.Position = startPtr;
                    counter = 0;
                    // Each entry is 20 bytes: an Int64 data pointer, an Int64 ID and an Int32
                    // size. firstIndex + entryCount must not exceed totalFiles, or the store
                    // throws and the catch reports it.
                    for (int ctr = firstIndex; ctr < firstIndex + entryCount; ctr++)
                    {
                        arxForm.fileStructs[ctr] = new arxForm.acFileStruct();
                        arxForm.fileStructs[ctr].forgeID = forgeID;
                        arxForm.fileStructs[ctr].fileDataPointer = bReader.ReadInt64();
                        arxForm.fileStructs[ctr].fileDataID = bReader.ReadInt64();
                        arxForm.fileStructs[ctr].fileDataSize = bReader.ReadInt32();
                        if (arxForm.pgMeter)
                        {
                            counter++;
                            if (counter == arxForm.pgRefresh && ctr + 1 != firstIndex + entryCount)
                            {
                                // The ratio uses the chunk's end index rather than totalFiles.
                                // Example: firstIndex 1000, entryCount 500 and ctr 1249 give 1250
                                // / 1500 × 360 = 300.
                                int pgStep = (int)(((ctr + 1) / (double)(firstIndex + entryCount)) * 360);
                                if (arxForm.waitForm != null)
                                    arxWaiting.updateProgress(pgStep);
                                counter = 0;
                            }
                        }
                    }
                    bReader.BaseStream.Position = nameTableOffset;
                    counter = 0;
                    for (int ctr = firstIndex; ctr < firstIndex + entryCount; ctr++)
                    {
                        bReader.BaseStream.Position += 4;
                        arxForm.fileStructs[ctr].fileID = bReader.ReadInt64();
                        bReader.BaseStream.Position += 28;
                        arxForm.fileStructs[ctr].timeStamp = bReader.ReadInt32();
                        // Each name record is 4 + 8 + 28 + 4 bytes before the name plus 148 after
                        // the timestamp, 192 bytes in all. The position jumps there whatever
                        // length the name had.
                        tempPtr = bReader.BaseStream.Position + 148;
                        arxForm.fileStructs[ctr].fileName = "";
                        while ((nameChar = bReader.ReadChar()) != 0)
                        {
                            arxForm.fileStructs[ctr].fileName += nameChar.ToString();
                        }
                        if (arxForm.fileStructs[ctr].fileName == "")            // fix for unnamed models
                        {
                            string[] arrPath = new string[] { "\\", ".", "," };
                            string[] arrType = strPath.Split(arrPath, StringSplitOptions.None);
                            // The path is split on '\', '.' and ',' and joined with the data ID in
                            // at least four hex digits. Example: "D:\g\Data.forge" with ID 0xA1
                            // gives "Data_00A1".
                            arxForm.fileStructs[ctr].fileName = arrType[arrType.Length - 2] + "_" + String.Format("{0:X4}", arxForm.fileStructs[ctr].fileDataID);
                        }
                        arxForm.fileStructs[ctr].fileName = common.returnFilename(arxForm.fileStructs[ctr].fileName);
                        bReader.BaseStream.Position = tempPtr;
                        if (arxForm.pgMeter)
                        {
                            counter++;
                            if (counter == arxForm.pgRefresh && ctr + 1 != firstIndex + entryCount)
                            {
                                int pgStep = (int)(((ctr + 1) / (double)(firstIndex + entryCount)) * 360);
                                if (arxForm.waitForm != null)
                                    arxWaiting.updateProgress(pgStep);
                                counter = 0;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error reading the forge file!\n\n" + strPath + "\n\n" + ex.Message + "\n\n" + ex.StackTrace, "Forge File Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            bReader.Close();
            scStream.Close();
        }
        /// <summary>
        /// Reads a material record's ID, resource type, shader reference and first material set
        /// reference into arxForm.matStruct, using the node's Tag offset in its extracted resource
        /// file.
        /// </summary>
        internal static void readMaterial(TreeNode tNode)
        {
            int rID;
            long offset;
            string filePath, ext;
            string[] arrSep = new string[] { "," };
            ext = common.returnExtension(tNode);
            string[] arrFile;
            TreeNode root = common.returnRoot(tNode);

            filePath = arxForm.tempDir + "\\" + tNode.Parent.Parent.Parent.Text + "\\" + tNode.Parent.Parent.Text + "." + ext;
            arrFile = tNode.Tag.ToString().Split(arrSep, StringSplitOptions.None);
            rID = tNode.ImageIndex;

            offset = Convert.ToInt64(arrFile[2]);
            FileStream fsMat = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.None);
            BinaryReader brMat = new BinaryReader(fsMat);
            try
            {
                // Offsets from the record start: ID at 2, type at 10, shader reference at 17 after
                // 3 skipped bytes, and matSetRefA at 27 after 2 more.
                brMat.BaseStream.Position = offset + 2;
                arxForm.matStruct.fileID = String.Format("{0:X8}", brMat.ReadInt64()).PadLeft(16, '0');
                arxForm.matStruct.resType = String.Format("{0:X4}", brMat.ReadInt32()).PadLeft(8, '0');
                brMat.BaseStream.Position += 3;
                arxForm.matStruct.shaderRef = String.Format("{0:X8}", brMat.ReadInt64()).PadLeft(16, '0');
                brMat.BaseStream.Position += 2;
                arxForm.matStruct.matSetRefA = String.Format("{0:X8}", brMat.ReadInt64()).PadLeft(16, '0');
            }
            finally
            {
                brMat.Close();
                fsMat.Close();
            }
        }
        /// <summary>
        /// Reads a model record into a fresh arxForm.acModel: header, optional bones, then a mesh
        /// block with vertices, faces, mesh and shadow tables, and finally the material IDs.
        /// Unsupported layouts stop with a message and leave acModel partly filled.
        /// materialStruct.materials gets one empty three-slot array per material for later filling.
        /// </summary>
        internal static void readModel(TreeNode tNode)
        {
            int modelCount, byteCount;
            long offset;
            string fileDef = "";
            string meshMarker = "";
            string filePath = "";
            string ext = "";
            string[] arrSep = new string[] { "," };
            ext = common.returnExtension(tNode);
            string[] arrFile;
            TreeNode root = common.returnRoot(tNode);
            // A new struct is assigned before any read, so a failed or stopped read never leaves
            // values from the previous model.
            arxForm.acModel = new arxForm.acModelStruct();
            arxForm.acModel.modelScale = 1.0f;
            arxForm.acModel.typeSwitch = 3;
            arrFile = tNode.Tag.ToString().Split(arrSep, StringSplitOptions.None);

            fileDef = arrFile[1];
            // The record ID starts 2 bytes past the Tag offset, as in readMaterial.
            offset = Convert.ToInt64(arrFile[2]) + 2;
            filePath = arxForm.tempDir + "\\" + tNode.Parent.Parent.Parent.Text + "\\" + tNode.Parent.Parent.Text + "." + ext;
            FileStream mdlStream = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.None);
            BinaryReader mdlReader = new BinaryReader(mdlStream);
            try
            {
                mdlReader.BaseStream.Position = offset;
                arxForm.acModel.fileID = String.Format("{0:X8}", mdlReader.ReadInt64()).PadLeft(16, '0');
                arxForm.acModel.fileType = String.Format("{0:X4}", mdlReader.ReadInt32()).PadLeft(8, '0');
                mdlReader.BaseStream.Position += 3;
                arxForm.acModel.modelType = mdlReader.ReadInt32();
                arxForm.acModel.aCount = mdlReader.ReadInt32();
                // Any nonzero aCount stops reading after the warning, and the finally block
                // releases the file.
                if (arxForm.acModel.aCount > 0)
                {
                    MessageBox.Show("There will be an error viewing this model!", "Model Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    mdlReader.Close();
                    mdlStream.Close();
                }
                else
                {
                    arxForm.acModel.boneCount = mdlReader.ReadInt32();
                    if (arxForm.acModel.boneCount > 0)
                    {
                        // Each bone takes 8 + 4 + 4 bytes, a 64-byte matrix and 2 skipped bytes,
                        // 82 in all.
                        arxForm.acModel.boneStruct = new arxForm.acBoneStruct[arxForm.acModel.boneCount];
                        for (int ctr = 0; ctr < arxForm.acModel.boneCount; ctr++)
                        {
                            arxForm.acModel.boneStruct[ctr].boneID = String.Format("{0:X8}", mdlReader.ReadInt64()).PadLeft(16, '0');
                            arxForm.acModel.boneStruct[ctr].boneType = String.Format("{0:X4}", mdlReader.ReadInt32()).PadLeft(8, '0');
                            arxForm.acModel.boneStruct[ctr].boneName = String.Format("{0:X4}", mdlReader.ReadInt32()).PadLeft(8, '0');
                            arxForm.acModel.boneStruct[ctr].transMatrix.M11 = mdlReader.ReadSingle(); arxForm.acModel.boneStruct[ctr].transMatrix.M12 = mdlReader.ReadSingle(); arxForm.acModel.boneStruct[ctr].transMatrix.M13 = mdlReader.ReadSingle(); arxForm.acModel.boneStruct[ctr].transMatrix.M14 = mdlReader.ReadSingle();
                            arxForm.acModel.boneStruct[ctr].transMatrix.M21 = mdlReader.ReadSingle(); arxForm.acModel.boneStruct[ctr].transMatrix.M22 = mdlReader.ReadSingle(); arxForm.acModel.boneStruct[ctr].transMatrix.M23 = mdlReader.ReadSingle(); arxForm.acModel.boneStruct[ctr].transMatrix.M24 = mdlReader.ReadSingle();
                            arxForm.acModel.boneStruct[ctr].transMatrix.M31 = mdlReader.ReadSingle(); arxForm.acModel.boneStruct[ctr].transMatrix.M32 = mdlReader.ReadSingle(); arxForm.acModel.boneStruct[ctr].transMatrix.M33 = mdlReader.ReadSingle(); arxForm.acModel.boneStruct[ctr].transMatrix.M34 = mdlReader.ReadSingle();
                            arxForm.acModel.boneStruct[ctr].transMatrix.M41 = mdlReader.ReadSingle(); arxForm.acModel.boneStruct[ctr].transMatrix.M42 = mdlReader.ReadSingle(); arxForm.acModel.boneStruct[ctr].transMatrix.M43 = mdlReader.ReadSingle(); arxForm.acModel.boneStruct[ctr].transMatrix.M44 = mdlReader.ReadSingle();
                            mdlReader.BaseStream.Position += 2;
                            // The matrix is inverted in place, so transMatrix holds the inverse of
                            // the stored values.
                            arxForm.acModel.boneStruct[ctr].transMatrix.Invert();
                        }
                    }
                    mdlReader.BaseStream.Position += 41;
                    meshMarker = String.Format("{0:X4}", mdlReader.ReadInt32()).PadLeft(8, '0');
                    // Only this marker value leads into the mesh block; anything else ends with a
                    // message.
                    if (meshMarker == "FC9E1595")
                    {
                        mdlReader.BaseStream.Position += 22;
                        arxForm.acModel.vertTableSize = mdlReader.ReadInt32();
                        mdlReader.BaseStream.Position += 28;
                        arxForm.acModel.meshCount = mdlReader.ReadInt32();
                        arxForm.acModel.shadowCount = mdlReader.ReadInt32();
                        mdlReader.BaseStream.Position += arxForm.acModel.meshCount * 4;
                        modelCount = mdlReader.ReadInt32();
                        mdlReader.BaseStream.Position += modelCount * 4;
                        mdlReader.BaseStream.Position += 1;
                        byteCount = mdlReader.ReadInt32();
                        // The vertex count is the byte count divided by the stride. Example: 3200
                        // bytes with a 32-byte stride give 100 vertices, and any remainder bytes
                        // are not read as vertices.
                        arxForm.acModel.vertCount = byteCount / arxForm.acModel.vertTableSize;
                        arxForm.acModel.vertData = new arxForm.acVertStruct[arxForm.acModel.vertCount];
                        for (int ctr = 0; ctr < arxForm.acModel.vertCount; ctr++)
                        {
                            switch (arxForm.acModel.vertTableSize)
                            {
                                // 6 position bytes, 10 skipped and 4 UV bytes make the 20-byte
                                // stride.
                                case 20:
                                    arxForm.acModel.vertData[ctr].vertex.X = mdlReader.ReadInt16();
                                    arxForm.acModel.vertData[ctr].vertex.Y = mdlReader.ReadInt16();
                                    arxForm.acModel.vertData[ctr].vertex.Z = mdlReader.ReadInt16();
                                    mdlReader.BaseStream.Position += 10;            // skip normals, etc
                                    arxForm.acModel.vertData[ctr].tVert.X = mdlReader.ReadInt16();
                                    arxForm.acModel.vertData[ctr].tVert.Y = mdlReader.ReadInt16();
                                    break;
                                // 6 position bytes, 2 skipped, 6 normal bytes, 6 skipped, 4 UV
                                // bytes, 4 bone indices and 4 weights make 32.
                                case 32:
                                    arxForm.acModel.vertData[ctr].vertex.X = mdlReader.ReadInt16();
                                    arxForm.acModel.vertData[ctr].vertex.Y = mdlReader.ReadInt16();
                                    arxForm.acModel.vertData[ctr].vertex.Z = mdlReader.ReadInt16();
                                    mdlReader.BaseStream.Position += 2;
                                    arxForm.acModel.vertData[ctr].normals.X = mdlReader.ReadInt16();
                                    arxForm.acModel.vertData[ctr].normals.Y = mdlReader.ReadInt16();
                                    arxForm.acModel.vertData[ctr].normals.Z = mdlReader.ReadInt16();
                                    mdlReader.BaseStream.Position += 6;             // get past the first seam
                                    arxForm.acModel.vertData[ctr].tVert.X = mdlReader.ReadInt16();
                                    arxForm.acModel.vertData[ctr].tVert.Y = mdlReader.ReadInt16();
                                    arxForm.acModel.vertData[ctr].boneNum.X = mdlReader.ReadByte();
                                    arxForm.acModel.vertData[ctr].boneNum.Y = mdlReader.ReadByte();
                                    arxForm.acModel.vertData[ctr].boneNum.Z = mdlReader.ReadByte();
                                    arxForm.acModel.vertData[ctr].boneNum.W = mdlReader.ReadByte();
                                    arxForm.acModel.vertData[ctr].boneWgt.X = mdlReader.ReadByte();
                                    arxForm.acModel.vertData[ctr].boneWgt.Y = mdlReader.ReadByte();
                                    arxForm.acModel.vertData[ctr].boneWgt.Z = mdlReader.ReadByte();
                                    arxForm.acModel.vertData[ctr].boneWgt.W = mdlReader.ReadByte();
                                    break;
                                // 6 position bytes, 14 skipped, 4 UV bytes, 8 skipped, 4 bone
                                // indices, 4 weights and 4 skipped make 44.
                                case 44:
                                    arxForm.acModel.vertData[ctr].vertex.X = mdlReader.ReadInt16();
                                    arxForm.acModel.vertData[ctr].vertex.Y = mdlReader.ReadInt16();
                                    arxForm.acModel.vertData[ctr].vertex.Z = mdlReader.ReadInt16();
                                    mdlReader.BaseStream.Position += 14;           // skip normals, etc
                                    arxForm.acModel.vertData[ctr].tVert.X = mdlReader.ReadInt16();
                                    arxForm.acModel.vertData[ctr].tVert.Y = mdlReader.ReadInt16();
                                    mdlReader.BaseStream.Position += 8;             // get past the first seam
                                    arxForm.acModel.vertData[ctr].boneNum.X = mdlReader.ReadByte();
                                    arxForm.acModel.vertData[ctr].boneNum.Y = mdlReader.ReadByte();
                                    arxForm.acModel.vertData[ctr].boneNum.Z = mdlReader.ReadByte();
                                    arxForm.acModel.vertData[ctr].boneNum.W = mdlReader.ReadByte();
                                    arxForm.acModel.vertData[ctr].boneWgt.X = mdlReader.ReadByte();
                                    arxForm.acModel.vertData[ctr].boneWgt.Y = mdlReader.ReadByte();
                                    arxForm.acModel.vertData[ctr].boneWgt.Z = mdlReader.ReadByte();
                                    arxForm.acModel.vertData[ctr].boneWgt.W = mdlReader.ReadByte();
                                    mdlReader.BaseStream.Position += 4;             // get past the second seam
                                    break;
                                // Other strides cannot be stepped through, so reading stops here
                                // with the vertex array only partly filled.
                                default:
                                    MessageBox.Show("Not yet implemented!\n\nvertTableSize = " + arxForm.acModel.vertTableSize, "Vert Read", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                                    mdlReader.Close();
                                    mdlStream.Close();
                                    return;
                            }
                        }
                        byteCount = mdlReader.ReadInt32();
                        // Each face is three UInt16 indices, 6 bytes. Example: 1800 bytes give 300
                        // faces.
                        arxForm.acModel.faceCount = byteCount / 6;
                        arxForm.acModel.faceData = new arxForm.acFaceStruct[arxForm.acModel.faceCount];
                        for (int ctr = 0; ctr < arxForm.acModel.faceCount; ctr++)
                        {
                            // The first stored index goes to Y and the second to X, so each face
                            // keeps the file's indices with the first two swapped.
                            arxForm.acModel.faceData[ctr].faceIndex.Y = mdlReader.ReadUInt16();
                            arxForm.acModel.faceData[ctr].faceIndex.X = mdlReader.ReadUInt16();
                            arxForm.acModel.faceData[ctr].faceIndex.Z = mdlReader.ReadUInt16();
                        }
                        byteCount = mdlReader.ReadInt32();
                        mdlReader.BaseStream.Position += byteCount;
                        mdlReader.BaseStream.Position += 15;
                        // meshCount is read again here and replaces the value read before the
                        // vertices.
                        arxForm.acModel.meshCount = mdlReader.ReadInt32();
                        arxForm.acModel.meshData = new arxForm.acMeshStruct[arxForm.acModel.meshCount];
                        // Each mesh entry is 36 bytes: 12 skipped, X, 4 skipped, then Y, Z, W and
                        // the texture index.
                        for (int ctr = 0; ctr < arxForm.acModel.meshCount; ctr++)
                        {
                            mdlReader.BaseStream.Position += 12;
                            arxForm.acModel.meshData[ctr].meshTable.X = mdlReader.ReadInt32();
                            mdlReader.BaseStream.Position += 4;
                            arxForm.acModel.meshData[ctr].meshTable.Y = mdlReader.ReadInt32();
                            arxForm.acModel.meshData[ctr].meshTable.Z = mdlReader.ReadInt32();
                            arxForm.acModel.meshData[ctr].meshTable.W = mdlReader.ReadInt32();
                            arxForm.acModel.meshData[ctr].textureIndex = mdlReader.ReadInt32();
                        }
                        arxForm.acModel.shadowCount = mdlReader.ReadInt32();
                        arxForm.acModel.shadowData = new arxForm.acMeshStruct[arxForm.acModel.shadowCount];
                        for (int ctr = 0; ctr < arxForm.acModel.shadowCount; ctr++)
                        {
                            mdlReader.BaseStream.Position += 12;
                            arxForm.acModel.shadowData[ctr].meshTable.X = mdlReader.ReadInt32();
                            mdlReader.BaseStream.Position += 4;
                            arxForm.acModel.shadowData[ctr].meshTable.Y = mdlReader.ReadInt32();
                            arxForm.acModel.shadowData[ctr].meshTable.Z = mdlReader.ReadInt32();
                            arxForm.acModel.shadowData[ctr].meshTable.W = mdlReader.ReadInt32();
                            arxForm.acModel.shadowData[ctr].textureIndex = mdlReader.ReadInt32();
                        }
                        mdlReader.BaseStream.Position += 8;
                        modelCount = mdlReader.ReadInt32();
                        // Trailing sub-models are skipped at 286 bytes each.
                        mdlReader.BaseStream.Position += modelCount * 286;
                    }
                    else
                    {
                        MessageBox.Show("Error reading model file!", "Model Read Issue", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        mdlReader.Close();
                        mdlStream.Close();
                        return;
                    }
                    mdlReader.BaseStream.Position += 16;
                    arxForm.acModel.materialCount = mdlReader.ReadInt32();
                    arxForm.acModel.materialId = new string[arxForm.acModel.materialCount];
                    // Each material gets an empty three-element array; only the IDs are read here.
                    arxForm.materialStruct.materials = new string[arxForm.acModel.materialCount][];
                    for (int ctr = 0; ctr < arxForm.acModel.materialCount; ctr++)
                    {
                        // Each material entry is 31 bytes: 14 skipped, the 8-byte ID and 9
                        // skipped.
                        mdlReader.BaseStream.Position += 14;
                        arxForm.materialStruct.materials[ctr] = new string[3];
                        arxForm.acModel.materialId[ctr] = String.Format("{0:X8}", mdlReader.ReadInt64()).PadLeft(16, '0');
                        mdlReader.BaseStream.Position += 9;
                    }
                    mdlReader.Close();
                    mdlStream.Close();
                }
            }
            finally
            {
                mdlReader.Close();
                mdlStream.Close();
            }
        }
        /// <summary>
        /// Reads a skeleton record into a new arxForm.skeletonStruct array, one entry per bone,
        /// with ID, link, parent and bone matrix. Optional parts are skipped according to flag
        /// bytes. A bone whose marker differs stops the loop with a message, leaving later entries
        /// at their defaults.
        /// </summary>
        internal static void readSkeleton(TreeNode tNode)
        {
            byte checkFlag;
            int boneCount;
            long offset;
            string boneMarker, filePath, ext;
            string[] arrSep = new string[] { "," };
            ext = common.returnExtension(tNode);
            string[] arrFile;
            TreeNode root = common.returnRoot(tNode);

            filePath = arxForm.tempDir + "\\" + tNode.Parent.Parent.Parent.Text + "\\" + tNode.Parent.Parent.Text + "." + ext;
            arrFile = tNode.Tag.ToString().Split(arrSep, StringSplitOptions.None);
            offset = Convert.ToInt64(arrFile[2]);
            FileStream skStream = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.None);
            BinaryReader skReader = new BinaryReader(skStream);
            try
            {
                // The bone count sits 19 bytes past the Tag offset.
                skReader.BaseStream.Position = offset + 19;
                boneCount = skReader.ReadInt32();
                arxForm.skeletonStruct = new arxForm.acSkeletonStruct[boneCount];
                for (int ctr = 0; ctr < boneCount; ctr++)
                {
                    // Each bone starts with 1 skipped byte, an 8-byte ID, a 4-byte marker and a
                    // 4-byte link value.
                    skReader.BaseStream.Position += 1;
                    arxForm.skeletonStruct[ctr].boneID = String.Format("{0:X8}", skReader.ReadInt64()).PadLeft(16, '0');
                    boneMarker = String.Format("{0:X4}", skReader.ReadInt32()).PadLeft(8, '0');
                    arxForm.skeletonStruct[ctr].linkTo = String.Format("{0:X4}", skReader.ReadInt32()).PadLeft(8, '0');
                    if (boneMarker == "95741049")
                    {
                        checkFlag = skReader.ReadByte();
                        // Flag 3 marks a root bone with no parent ID stored; any other value is
                        // followed by the parent's 8-byte ID.
                        if (checkFlag == 3)
                        {
                            arxForm.skeletonStruct[ctr].parent = "ROOT";
                        }
                        else
                        {
                            arxForm.skeletonStruct[ctr].parent = String.Format("{0:X8}", skReader.ReadInt64()).PadLeft(16, '0');
                        }
                        checkFlag = skReader.ReadByte();
                        // A second flag of 2 means 8 extra bytes precede the matrix.
                        if (checkFlag == 2)
                        {
                            skReader.BaseStream.Position += 8;
                        }
                    
                        arxForm.skeletonStruct[ctr].boneMatrix.M11 = skReader.ReadSingle(); arxForm.skeletonStruct[ctr].boneMatrix.M12 = skReader.ReadSingle(); arxForm.skeletonStruct[ctr].boneMatrix.M13 = skReader.ReadSingle(); arxForm.skeletonStruct[ctr].boneMatrix.M14 = skReader.ReadSingle();
                        arxForm.skeletonStruct[ctr].boneMatrix.M21 = skReader.ReadSingle(); arxForm.skeletonStruct[ctr].boneMatrix.M22 = skReader.ReadSingle(); arxForm.skeletonStruct[ctr].boneMatrix.M23 = skReader.ReadSingle(); arxForm.skeletonStruct[ctr].boneMatrix.M24 = skReader.ReadSingle();
                        arxForm.skeletonStruct[ctr].boneMatrix.M31 = skReader.ReadSingle(); arxForm.skeletonStruct[ctr].boneMatrix.M32 = skReader.ReadSingle(); arxForm.skeletonStruct[ctr].boneMatrix.M33 = skReader.ReadSingle(); arxForm.skeletonStruct[ctr].boneMatrix.M34 = skReader.ReadSingle();
                        arxForm.skeletonStruct[ctr].boneMatrix.M41 = skReader.ReadSingle(); arxForm.skeletonStruct[ctr].boneMatrix.M42 = skReader.ReadSingle(); arxForm.skeletonStruct[ctr].boneMatrix.M43 = skReader.ReadSingle(); arxForm.skeletonStruct[ctr].boneMatrix.M44 = skReader.ReadSingle();
                        checkFlag = skReader.ReadByte();
                        // The byte after the matrix sets how much to skip before the next bone: 24
                        // bytes for 0, 101 for 1 or 2, and none otherwise.
                        switch (checkFlag)
                        {
                            case 0:
                                {
                                    skReader.BaseStream.Position += 24;
                                    break;
                                }
                            case 1:
                            case 2:
                                {
                                    skReader.BaseStream.Position += 101;
                                    break;
                                }
                            default:
                                {
                                    break;
                                }
                        }
                    }
                    else
                    {
                        // break leaves the loop, so the remaining bones keep default values and
                        // the finally still closes the file.
                        MessageBox.Show("Skeleton error at " + (skReader.BaseStream.Position - 4).ToString(), "Skeleton Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        break;
                    }
                }
            }
            finally
            {
                skReader.Close();
                skStream.Close();
            }
        }
    }
}
