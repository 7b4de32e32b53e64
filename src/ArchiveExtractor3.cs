/*
 * Extracts resources from a packed archive and its nested datafiles, and decodes several record
 * types into static state held on arxForm. readForge reads an archive's index into
 * arxForm.fileStructs. expandDatafile inflates a datafile stored in that archive, group by group
 * and chunk by chunk, into an .acu file under arxForm.tempDir. readDatafile then reads that file's
 * table into arxForm.dataStructs or, for a single-resource file, into one child tree node. The
 * record readers take a node whose Tag is a comma-separated entry and open
 * tempDir\<great-grandparent text>\<grandparent text>.<extension> with FileShare.None; they then
 * seek to the Tag's offset plus a fixed skip, and either write a texture file or fill
 * arxForm.acModel, arxForm.matStruct or arxForm.skeletonStruct. findMaterial closes its reader
 * before it calls createDDS, because that call may open the same file exclusively.
 */
using System;
using System.Drawing;
using System.IO;
using System.Diagnostics;
using System.Threading;
using System.Windows.Forms;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
using FreeImageAPI;

namespace ARchive_neXt
{
    /// <summary>
    /// Has no state of its own. Every method is static and reads or writes shared fields on arxForm
    /// (tempDir, preLoad, pgMeter, pgRefresh, waitForm and the decoded structures), so two calls
    /// that run at the same time would overwrite each other's results.
    /// </summary>
    class ArchiveExtractor3
    {
        /// <summary>
        /// Confines every output path to the temporary folder. Both sides are resolved with
        /// Path.GetFullPath, so ".." segments and relative parts are collapsed before the prefix
        /// test. The root always ends in exactly one directory separator, so a sibling folder such as
        /// "C:\tmp2\x" does not pass as being under "C:\tmp". An empty or null tempDir falls back
        /// to "\", which is the root of the current drive. The path is returned as it was given,
        /// not in its resolved form. Anything outside the root throws IOException before a file is
        /// created.
        /// </summary>
        private static string checkTempPath(string path)
        {
            // Example: a tempDir of "C:\tmp" or "C:\tmp\\" gives the root "C:\tmp\". Trimming
            // comes first, so a tempDir that ends in several separators still gets exactly one.
            string root = Path.GetFullPath(string.IsNullOrEmpty(arxForm.tempDir) ? "\\" : arxForm.tempDir).TrimEnd('\\', '/') + Path.DirectorySeparatorChar;
            // Example: "C:\tmp\a\..\..\x.dds" resolves to "C:\x.dds". It fails the prefix test
            // even though its text starts with the temporary folder.
            string full = Path.GetFullPath(path);
            // The comparison ignores case, as Windows file names do. A relative tempDir or path is
            // resolved against the process's current directory before the two are compared.
            if (!full.StartsWith(root, StringComparison.OrdinalIgnoreCase))
            {
                throw new IOException("Output path lies outside the temporary folder: " + path);
            }
            return path;
        }

        /// <summary>
        /// Rebuilds a standalone DDS file from a texture record held in an expanded datafile. The
        /// node's Tag must still be in its original "a,extension,offset" form: strings[1] gives the
        /// output extension and strings[2] gives the record offset. The node must sit three levels
        /// below the folder node, because Parent.Parent names the expanded file and
        /// Parent.Parent.Parent names the folder. On return, Tag has been rewritten and the output
        /// path is returned. If the record cannot be read, no file is written, Tag is kept and ""
        /// is returned.
        /// </summary>
        internal static string createDDS(TreeNode tNode)
        {
            bool exists = false;
            bool errFound = false;
            byte[] imageData = new byte[0];
            Int32 width = 0;
            Int32 height = 0;
            Int32 dxt = 0;
            Int32 mipCount = 0;
            Int32 dataSize = 0;
            Int64 pos = 0;
            String[] dxttype = null;
            String ext = "";
            String inFile = "";
            String outFile = "";
            // Each entry is a one-character string, which Convert.ToChar requires. BinaryWriter
            // writes each ASCII char as a single byte, so the signature fills offsets 0 to 3.
            String[] magic = new string[] { "D", "D", "S", " " };
            String[] strA = new string[] { "," };

            // ext is the extension of the inflated source file as common.returnExtension gives it
            // for this node. The extension of the file written here comes from the Tag instead.
            ext = common.returnExtension(tNode);
            TreeNode rootNode = common.returnRoot(tNode);
            // Example Tag "a,DDS,40960": strings[1] is "DDS" and strings[2] is "40960".
            // StringSplitOptions.None keeps empty fields, so an empty middle field does not shift
            // the offset out of index 2.
            String[] strings = tNode.Tag.ToString().Split(strA, StringSplitOptions.None);
            // Example: folder node "pack", inflated-file node "items", ext "acu" and tempDir
            // "C:\tmp" give "C:\tmp\pack\items.acu".
            inFile = arxForm.tempDir + "\\" + tNode.Parent.Parent.Parent.Text + "\\" + tNode.Parent.Parent.Text + "." + ext;
            // The texture is written into the same folder as the inflated file and named after
            // this node's text plus the record's own extension. checkTempPath throws before any
            // file is opened if that path falls outside tempDir.
            outFile = checkTempPath(arxForm.tempDir + "\\" + tNode.Parent.Parent.Parent.Text + "\\" + tNode.Text + "." + strings[1]);
            // The header fields start 15 bytes into the record. With a record offset of 1000,
            // width is at 1015, height at 1019, DXT type at 1027, mip count at 1039, data length
            // at 1127, and pixel data starts at 1131.
            pos = (Convert.ToInt64(strings[2]) + 15);

            // FileShare.None makes this open fail while any other stream holds the inflated file,
            // including one left open by a caller.
            FileStream fileIn = new FileStream(inFile, FileMode.Open, FileAccess.Read, FileShare.None);
            BinaryReader binReadIn = new BinaryReader(fileIn);
            try
            {
                binReadIn.BaseStream.Position = pos;
                width = binReadIn.ReadInt32();                          //Texture Width
                height = binReadIn.ReadInt32();                         //Texture Height
                binReadIn.BaseStream.Position += 4;
                dxt = binReadIn.ReadInt32();                            //DXT Type
                binReadIn.BaseStream.Position += 8;
                mipCount = binReadIn.ReadInt32();                       //Mipmap count
                binReadIn.BaseStream.Position += 84;
                dataSize = binReadIn.ReadInt32();                       //Texture Data length
                // If the file ends early, the array that ReadBytes returns can be shorter than
                // dataSize, while dataSize is still written into the header below. If the read
                // fails, nothing is written.
                imageData = binReadIn.ReadBytes(dataSize);
            }
            catch (Exception ex)
            {
                errFound = true;
                MessageBox.Show("Error reading the image file!\n\n" + ex.Message + "\n\n" + ex.StackTrace, "Image Read Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            // The reader is closed outside the try. A read failure therefore still releases the
            // file before the method returns.
            binReadIn.Close();
            fileIn.Close();
            // The empty string tells the caller that nothing was written. findMaterial stores it
            // unchanged in its result array.
            if (errFound) return "";

            if (!exists)
            {
                // FileMode.Create truncates a file left by an earlier extraction of the same node,
                // so the new header does not land in front of old data.
                FileStream fileOut = new FileStream(outFile, FileMode.Create, FileAccess.Write, FileShare.None);
                BinaryWriter binWriteOut = new BinaryWriter(fileOut);
                try
                {
                    for (Int32 i = 0; i < magic.Length; i++)                //Write "DDS "
                    {
                        binWriteOut.Write(Convert.ToChar(magic[i]));
                    }
                    // Per the DDS layout, 124 is the header size. It counts from offset 4 to the
                    // end of the caps fields, which makes 128 bytes with the signature.
                    binWriteOut.Write(124);                                 //Write 124 to the offset 4
                    binWriteOut.Write(659463);                              //Write 659463 to the offset 8
                    binWriteOut.Write(height);                              //Write height
                    binWriteOut.Write(width);                               //Write width
                    // The data length goes into the pitch-or-linear-size field at offset 20, and
                    // the zero after it fills the depth field at 24.
                    binWriteOut.Write(dataSize);                            //Write texture data length
                    binWriteOut.Write(0);                                   //Write 0000 to the offset 24
                    binWriteOut.Write(mipCount);                            //Write mipmap count
                    // Eleven zero ints fill the reserved area at offsets 32 to 75, so the pixel
                    // format block starts at 76 with its own size of 32.
                    for (Int32 j = 0; j < 11; j++)                          //Write the rest of the header
                    {
                        binWriteOut.Write(0);
                    }
                    binWriteOut.Write(32);                                  //Write 32 to the size
                    // Types 0 and 7 write the RGB flag, 64. Every other type writes 4, the flag
                    // DDS uses to say that the four-character code after it is meaningful.
                    if ((dxt == 0) || (dxt == 7))                           //Write the pixel type and flags
                    {
                        binWriteOut.Write(64);                              //IF DXT type is 0 or 7 this is an uncompressed BGRA texture!
                    }
                    else
                    {
                        binWriteOut.Write(4);                               //Else this is a standard DXT Texture >> DXT
                    }
                    // The four-character code at offset 84 comes from common.returnDXT. Each entry
                    // must be a one-character string, and the caps value lands at offset 108 only
                    // if there are exactly four entries.
                    dxttype = common.returnDXT(dxt);                        //Lookup DXT Type to write to file
                    for (Int32 k = 0; k < dxttype.Length; k++)
                    {
                        binWriteOut.Write(Convert.ToChar(dxttype[k]));
                    }
                    for (Int32 l = 0; l < 5; l++)                           //Write bit count and colour masks
                    {
                        binWriteOut.Write(0);
                    }
                    binWriteOut.Write(4198408);                             //Write caps 4198408 to offset 108
                    // These four zero ints cover offsets 112 to 127 and complete the 128-byte
                    // header before any extension.
                    for (Int32 l = 0; l < 4; l++)                           //Write rest of the header
                    {
                        binWriteOut.Write(0);
                    }
                    // Only type 8 gets the 20-byte extension block after the 128-byte header, so
                    // its pixel data starts at offset 148 instead of 128.
                    if (dxt == 8)                                           //Write the header extension
                    {
                        binWriteOut.Write(98);
                        binWriteOut.Write(3);
                        binWriteOut.Write(0);
                        binWriteOut.Write(1);
                        binWriteOut.Write(0);
                    }
                    // imageData holds whatever ReadBytes returned, so the output ends where that
                    // array ends.
                    binWriteOut.Write(imageData);
                }
                catch (Exception ex)
                {
                    // A write failure only shows a message. The streams are still closed, Tag is
                    // still rewritten and the path is still returned, so the caller receives the
                    // path of a partial file.
                    MessageBox.Show("Error writing the image file!\n\n" + ex.Message + "\n\n" + ex.StackTrace, "Image Write Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                binWriteOut.Flush();
                binWriteOut.Close();
                fileOut.Close();

                if (dxt == 8)
                {
                    // Views won't render properly with DX11 textures
                    // to get around this a DX9 counterpart texture is created
                    // by converting the output with texconv.
                    string path = System.Windows.Forms.Application.StartupPath + "\\texconv.exe";
                    string cmd = "";
                    // texconv is asked for feature level 9.1 and BC3_UNORM output. The -px value
                    // carries both the output folder and the "dx9_" file prefix.
                    string args = "-fl 9.1 -px ";
                    string prefixArg = "";
                    string fmtflag = " -f BC3_UNORM \"" + outFile + "\"";

                    // The prefix is wrapped in quotes so that a folder path with spaces stays one
                    // argument.
                    prefixArg = "\"" + arxForm.tempDir + "\\" + tNode.Parent.Parent.Parent.Text + "\\dx9_\"";
                    // outFile now names the converted copy, so both the rewritten Tag and the
                    // returned path point at the dx9_ file, not at the DDS written above.
                    outFile = arxForm.tempDir + "\\" + tNode.Parent.Parent.Parent.Text + "\\dx9_" + tNode.Text + "." + strings[1];

                    // Example with tempDir "C:\tmp", folder "pack" and node "stone" with extension
                    // "dds": -fl 9.1 -px "C:\tmp\pack\dx9_" -f BC3_UNORM "C:\tmp\pack\stone.dds".
                    // If texconv.exe is not beside the executable, Process.Start throws to the
                    // caller before Tag changes.
                    cmd = args + prefixArg + fmtflag;
                    // texconv is waited for, so the dx9_ file is complete before a caller opens
                    // it. A failed conversion still leaves that path missing.
                    using (Process p = Process.Start(path, cmd)) p.WaitForExit();
                }

            }

            // The original "a,extension,offset" Tag is copied into ImageKey before Tag is
            // overwritten, so the record entry stays reachable after this call.
            tNode.ImageKey = tNode.Tag.ToString();
            // Example: parent Name "tex" and output "C:\tmp\pack\stone.dds" give the Tag
            // "tex,C:\tmp\pack\stone.dds".
            tNode.Tag = tNode.Parent.Name + "," + outFile;
            return outFile;
        }

        /// <summary>
        /// Copies a record's payload out of the inflated datafile byte for byte, with no header
        /// built around it, so the record's bytes must already form the output file. The node rules
        /// match createDDS: the Tag must be in its "a,extension,offset" form and the node must sit
        /// three levels below the folder node. On return the old Tag is in ImageKey, and Tag holds
        /// the parent's Name, a comma and the output path.
        /// </summary>
        internal static string createTGA(TreeNode tNode)
        {
            bool exists = false;
            byte[] imageData = new byte[0];
            Int32 dataSize = 0;
            Int64 pos = 0;
            String ext = "";
            String inFile = "";
            String outFile = "";
            String[] strA = new string[] { "," };

            ext = common.returnExtension(tNode);
            TreeNode rootNode = common.returnRoot(tNode);
            String[] strings = tNode.Tag.ToString().Split(strA, StringSplitOptions.None);
            inFile = arxForm.tempDir + "\\" + tNode.Parent.Parent.Parent.Text + "\\" + tNode.Parent.Parent.Text + "." + ext;
            outFile = checkTempPath(arxForm.tempDir + "\\" + tNode.Parent.Parent.Parent.Text + "\\" + tNode.Text + "." + strings[1]);
            // The payload length sits 39 bytes into the record. Example: a record offset of 2000
            // puts the length at 2039 and the payload at 2043.
            pos = (Convert.ToInt64(strings[2]) + 39);

            FileStream fileIn = new FileStream(inFile, FileMode.Open, FileAccess.Read, FileShare.None);
            BinaryReader binReadIn = new BinaryReader(fileIn);
            try
            {
                // Unlike createDDS, this read has no catch. A bad offset or truncated file throws to
                // the caller, after the finally below has closed the input stream.
                binReadIn.BaseStream.Position = pos;
                dataSize = binReadIn.ReadInt32();                       //Texture Image data length
                // ReadBytes can return fewer than dataSize bytes at the end of the file. Only what was
                // read is written out.
                imageData = binReadIn.ReadBytes(dataSize);
            }
            finally
            {
                binReadIn.Close();
                fileIn.Close();
            }

            if (!exists)
            {
                // FileMode.Create replaces any earlier file of the same name. A failure while
                // writing only shows a message, and the path is still returned with Tag rewritten.
                FileStream fileOut = new FileStream(outFile, FileMode.Create, FileAccess.Write, FileShare.None);
                BinaryWriter binWriteOut = new BinaryWriter(fileOut);
                try
                {
                    binWriteOut.Write(imageData);
                }
                catch (Exception ex)
                {
                    MessageBox.Show("Error writing the image file!\n\n" + ex.Message + "\n\n" + ex.StackTrace, "Image Write Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                binWriteOut.Flush();
                binWriteOut.Close();
                fileOut.Close();
            }

            tNode.ImageKey = tNode.Tag.ToString();
            tNode.Tag = tNode.Parent.Name + "," + outFile;
            return outFile;
        }

        /// <summary>
        /// Inflates one datafile stored inside the archive at strPath into tempDir\&lt;parent
        /// text&gt;\&lt;name&gt;.acu. The Tag gives the datafile's start offset in strings[0] and
        /// its length in strings[2]. Groups are read from that start while each begins with the
        /// expected 8-byte marker and the position is below start plus length. On success the node
        /// becomes an inflated-file node. A stream that is not a compressed datafile, or any error,
        /// ends in a message box instead.
        /// </summary>
        internal static void expandDatafile(String strPath, TreeNode tNode)
        {
            //Data files compressed with LZO-XL are expanded block by block through the ArchiveX library

            ArchiveX.Archive_XLZO lzo = new ArchiveX.Archive_XLZO();
            int cnt, progressCount;
            Int64 pos;
            string fileName = "", groupMarker, outFile;
            String[] strA = new string[] { "," };
            // Example Tag "81920,x,524288": groups are read from offset 81920 while the position
            // stays below 606208.
            String[] strings = tNode.Tag.ToString().Split(strA, StringSplitOptions.None);
            FileStream fileOut = null;

            pos = Convert.ToInt64(strings[0]);
            // The archive is opened with FileShare.Read rather than None, so other read-only
            // streams on the archive can stay open during the expansion.
            FileStream fileIn = new FileStream(strPath, FileMode.Open, FileAccess.Read, FileShare.Read);
            BinaryReader binIn = new BinaryReader(fileIn);

            // preLoad false means a wait form is up. Its label is updated here, and it is closed
            // on the marker mismatch below.
            if (!arxForm.preLoad)
            {
                arxWaiting.updateMessageLabel("Decompressing datafile ...");
            }

            try
            {
                binIn.BaseStream.Position = pos;
                // "{0:X8}" prints at least eight hex digits, and PadLeft(16) makes the string a
                // fixed 16 digits; 0x1F becomes "000000000000001F". The eight bytes are read
                // little-endian, so the string shows them in reverse file order.
                groupMarker = string.Format("{0:X8}", binIn.ReadInt64()).PadLeft(16, '0');
                if (groupMarker != "1004FA9957FBAA33")
                {
                    // Close runs through Invoke so that it executes on the thread that owns the
                    // wait form. The form is then disposed and the shared reference cleared.
                    if (!arxForm.preLoad)
                    {
                        arxForm.waitForm.Invoke(new Action(arxForm.waitForm.Close));
                        arxForm.waitForm.Dispose();
                        arxForm.waitForm = null;
                    }
                    // The return below skips the closes that follow the catch, so both streams are
                    // closed here first.
                    binIn.Close();
                    fileIn.Close();
                    MessageBox.Show("This is not a compressed DATAFILE, and its contents are unknown.", "Not a Compressed DATAFILE", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    return;
                }

                // The loop ends at the first group that lacks the marker or once the position
                // reaches start plus length, whichever comes first.
                while ((groupMarker == "1004FA9957FBAA33") && (binIn.BaseStream.Position < (Convert.ToInt64(strings[0]) + Convert.ToInt64(strings[2]))))
                {
                    // Group header after the marker: 2 skipped bytes, the compression-type byte
                    // passed to Decompress, two Int16 fields, the chunk count and 2 more skipped
                    // bytes. That is 11 bytes before the size table.
                    binIn.BaseStream.Position += 2;
                    byte compType = binIn.ReadByte();
                    Int16 unk1 = binIn.ReadInt16();
                    Int16 unk2 = binIn.ReadInt16();
                    // chunkCount is signed. A value above 32767 reads as negative, and the array
                    // allocations below then throw, which ends the expansion through the catch.
                    Int16 chunkCount = binIn.ReadInt16();
                    binIn.BaseStream.Position += 2;
                    // The size table holds one pair of UInt16 values per chunk, expanded size
                    // first and stored size second, 4 bytes per chunk. Three chunks give a 12-byte
                    // table, and no chunk can exceed 65535 bytes either way.
                    ushort[] storedSizes = new ushort[chunkCount];
                    ushort[] expandedSizes = new ushort[chunkCount];
                    for (cnt = 0; cnt < chunkCount; cnt++)
                    {
                        expandedSizes[cnt] = binIn.ReadUInt16();
                        storedSizes[cnt] = binIn.ReadUInt16();
                    }
                    // fileName starts from the node text on the first group, and each group passes
                    // it through common.returnFilename again before the path is built.
                    if (fileName == "")
                    {
                        fileName = tNode.Text;
                    }
                    fileName = common.returnFilename(fileName);
                    // If the parent text or name leads outside tempDir, checkTempPath throws into
                    // the catch below. This happens before the folder or the file is created.
                    outFile = checkTempPath(arxForm.tempDir + "\\" + tNode.Parent.Text + "\\" + fileName + ".acu");
                    if (!Directory.Exists(arxForm.tempDir + "\\" + tNode.Parent.Text))
                    {
                        Directory.CreateDirectory(arxForm.tempDir + "\\" + tNode.Parent.Text);
                    }

                    progressCount = 0;
                    // FileMode.Append reopens the same .acu file for each group, so groups are
                    // joined in file order. An .acu file already there from an earlier expansion
                    // is added to, not replaced.
                    fileOut = new FileStream(outFile, FileMode.Append, FileAccess.Write, FileShare.None);
                    BinaryWriter binOut = new BinaryWriter(fileOut);
                    for (cnt = 0; cnt < chunkCount; cnt++)
                    {
                        byte[] outBuff;
                        // Each chunk starts with a 4-byte value ahead of its stored bytes, so a
                        // chunk takes 4 plus its stored size in the input.
                        Int32 cmpTest = binIn.ReadInt32();
                        byte[] cmpData = binIn.ReadBytes(storedSizes[cnt]);
                        // Equal sizes mark a stored chunk, which is copied as it is; otherwise
                        // ArchiveX is asked for the expanded size using the group's compression
                        // type. Example: stored 4096 and expanded 4096 copies, while stored 1500
                        // and expanded 4096 decompresses.
                        if (storedSizes[cnt] == expandedSizes[cnt])
                        {
                            outBuff = cmpData;
                        }
                        else
                        {
                            outBuff = lzo.Decompress(compType, cmpData, expandedSizes[cnt]);
                        }
                        binOut.Write(outBuff);

                        // With pgMeter on, progress moves every pgRefresh chunks and is scaled to
                        // 0 to 360: chunk 50 of 200 gives 50/200*360 = 90. The last chunk of a
                        // group sends no update, and the counter restarts for each group.
                        if (arxForm.pgMeter)
                        {
                            progressCount++;
                            if ((progressCount == arxForm.pgRefresh) && ((cnt + 1) != chunkCount))
                            {
                                int stateRead = (int)(((double)(cnt + 1) / (double)chunkCount) * 360);
                                if (arxForm.waitForm != null)
                                {
                                    arxWaiting.updateProgress(stateRead);
                                }
                                progressCount = 0;
                            }
                        }
                    }
                    // The next marker is read straight after the last chunk. Every group,
                    // including the final one, must therefore be followed by eight more bytes, or
                    // the read throws into the catch.
                    groupMarker = string.Format("{0:X8}", binIn.ReadInt64()).PadLeft(16, '0');
                    binOut.Flush();
                    binOut.Close();
                    fileOut.Close();
                }
                // These run only after every group has been written, so a failure anywhere above
                // leaves Tag, Name and the child nodes as they were.
                tNode.Tag = 0;
                tNode.Name = "acu";
                tNode.Nodes.RemoveAt(0);
            }
            catch (Exception ex)
            {
                // A group that fails midway leaves its output open: it is closed here.
                if (fileOut != null) fileOut.Close();
                MessageBox.Show("Error expanding DATAFILE\n\n" + ex.Message + "\n\n" + ex.StackTrace, "DATAFILE Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            // These closes serve both the success path and the catch. The early return above does
            // its own closing.
            binIn.Close();
            fileIn.Close();
        }

        /// <summary>
        /// Resolves up to three textures for a material record and makes sure each one has a DDS
        /// file on disk. The material record holds, 27 bytes in, an 8-byte ID that is looked up
        /// among the inflated file's nodes; the text of the node found goes into
        /// arxForm.arxTexSetName. That node's record holds, 17 bytes in, three texture IDs. Each ID
        /// is replaced by a node text and then by a DDS path. The result has three entries: a path,
        /// "NULL" for an unresolved slot, or "" where createDDS failed.
        /// </summary>
        internal static string[] findMaterial(TreeNode tNode)
        {
            Int64 pos;
            string outFile, ext = "", file = "", fileID = "";
            String[] textures = new string[] { "NULL", "NULL", "NULL" };
            String[] strA = new string[] { "," };

            ext = common.returnExtension(tNode);
            TreeNode rootNode = common.returnRoot(tNode);
            TreeNode[] textureNodes = new TreeNode[3];
            String[] strings = tNode.Tag.ToString().Split(strA, StringSplitOptions.None);

            file = arxForm.tempDir + "\\" + tNode.Parent.Parent.Parent.Text + "\\" + tNode.Parent.Parent.Text + "." + ext;
            pos = Convert.ToInt64(strings[2]) + 27;

            FileStream fileIn = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.None);
            BinaryReader binReadIn = new BinaryReader(fileIn);
            try
            {
                binReadIn.BaseStream.Position = pos;
                // The ID becomes a 16-digit padded hex string because Nodes.Find matches it
                // against node Name values. The true argument makes the search include all
                // descendants.
                fileID = string.Format("{0:X4}", binReadIn.ReadInt64()).PadLeft(16, '0');

                // The search covers only the inflated file's subtree, and the found node's offset
                // is read through the same open reader, so the referenced record must be in this
                // same file.
                TreeNode[] binNodes = tNode.Parent.Parent.Nodes.Find(fileID, true);
                if (binNodes.Length != 0)
                {
                    arxForm.arxTexSetName = binNodes[0].Text;
                    strings = binNodes[0].Tag.ToString().Split(strA, StringSplitOptions.None);
                    // Example: a referenced record at offset 5000 puts the three IDs at 5017, 5027
                    // and 5037, each 8 bytes followed by 2 skipped bytes.
                    pos = Convert.ToInt64(strings[2]) + 17;
                    binReadIn.BaseStream.Position = pos;

                    for (Int32 i = 0; i < 3; i++)
                    {
                        textures[i] = string.Format("{0:X4}", binReadIn.ReadInt64()).PadLeft(16, '0');
                        binReadIn.BaseStream.Position += 2;
                    }

                    for (Int32 x = 0; x < 3; x++)
                    {
                        // Slots still "NULL" are skipped. Every other ID is looked up across the
                        // whole tree from the root, so a texture record in another inflated file
                        // can be found. A hit keeps the node's text and the node, and a miss sets
                        // the slot to "NULL".
                        if ((textures[x] != "00000000") && (textures[x] != "NULL"))
                        {
                            binNodes = rootNode.Nodes.Find(textures[x], true);
                            if (binNodes.Length != 0)
                            {
                                binNodes = rootNode.Nodes.Find(textures[x], true);
                                if (binNodes.Length != 0)
                                {
                                    textures[x] = binNodes[0].Text;
                                    textureNodes[x] = binNodes[0];
                                }
                                else
                                {
                                    textures[x] = "NULL";
                                }
                            }
                            else
                            {
                                textures[x] = "NULL";
                            }
                        }
                    }
                }
            }
            finally
            {
                binReadIn.Close();
                fileIn.Close();
            }
            // The finally above has already closed the reader. createDDS opens the inflated file
            // that holds the texture, which may be this same file, with FileShare.None, and that
            // open would fail while this reader was still open.
            for (Int32 y = 0; y < 3; y++)
            {
                // Every slot that reaches this branch was resolved above, so textureNodes[y] is
                // set here.
                if ((textures[y] != "NULL") && (textures[y] != "00000000"))
                {
                    // The expected file name is "<texture node text>.DDS" in the texture's folder.
                    // When it already exists it is reused, and the texture node's Tag is left
                    // unchanged.
                    outFile = arxForm.tempDir + "\\" + textureNodes[y].Parent.Parent.Parent.Text + "\\" + textures[y] + ".DDS";
                    if (!(File.Exists(outFile)))
                    {
                        // createDDS rewrites the texture node's Tag. The File.Exists check above
                        // skips this call for a texture already written, so a Tag already
                        // rewritten by an earlier call is not parsed again.
                        textures[y] = createDDS(textureNodes[y]);
                    }
                    else
                    {
                        textures[y] = outFile;
                    }
                }
            }
            return textures;
        }

        /// <summary>
        /// Reads the table at the start of an inflated datafile. A leading Int16 count of 0 marks a
        /// file with one resource, whose four type characters become the key of one new child node.
        /// Any other count is followed by an ID table of that many entries and then that many data
        /// records, read in order into arxForm.dataStructs. A missing file or an error while
        /// reading the table shows a message box.
        /// </summary>
        internal static void readDatafile(String strPath, TreeNode tNode)
        {
            Int32 cnt = 0;
            // The node's ImageIndex is copied into the forgeID field of every record read below.
            int rootImageKey = tNode.ImageIndex;
            char nameChar;

            if (File.Exists(strPath))
            {
                FileStream fileIn = new FileStream(strPath, FileMode.Open, FileAccess.Read, FileShare.None);
                BinaryReader binReadIn = new BinaryReader(fileIn);
                if (!arxForm.preLoad)
                {
                    arxWaiting.updateMessageLabel("Reading datafile information ...");
                }
                try
                {
                    Int16 fileCount = binReadIn.ReadInt16();
                    if (fileCount == 0)
                    {
                        ContextMenuStrip cm;
                        string resourceType = "";
                        string[] pathSeparators = new string[] { "\\", "." };
                        TreeNode node = tNode;
                        // BinaryReader decodes chars with its default UTF-8 encoding, so each
                        // ASCII type character takes one byte.
                        for (Int32 j = 0; j < 4; j++)
                        {
                            resourceType = resourceType + binReadIn.ReadChar().ToString();
                        }
                        // Example: "C:\tmp\pack\stone.acu" splits on '\' and '.' into ..., "pack",
                        // "stone", "acu", and the second-to-last part, "stone", becomes the
                        // child's text.
                        String[] pathParts = strPath.Split(pathSeparators, StringSplitOptions.None);
                        // Nodes.Add(key, text) sets the child's Name to the type characters, and
                        // that Name is what the switch below tests.
                        node.Nodes.Add(resourceType, pathParts[pathParts.Length - 2]);
                        node.LastNode.Tag = resourceType;

                        // The context menu is chosen from the added child's key, which was set from
                        // the four type characters. A key that is shorter or longer than the case
                        // labels falls to the export menu.
                        switch (node.LastNode.Name)
                        {
                            case "DDS":
                            case "TGA":
                                cm = arxForm.arxImages;
                                break;
                            case "HDMDL":
                            case "MDL":
                            case "MDL_2":
                                cm = arxForm.arxModels;
                                break;
                            case "SKEL":
                                cm = arxForm.arxSkeletons;
                                break;
                            default:
                                cm = arxForm.arxExport;
                                break;
                        }

                        node.LastNode.ContextMenuStrip = cm;
                    }
                    else
                    {
                        byte hasTable;
                        Int32 unnamedCount = 0;
                        // fileCount is signed, so a value above 32767 reads as negative. These
                        // allocations then throw, and the catch reports the error.
                        String[] fileIDs = new String[Convert.ToInt32(fileCount)];
                        arxForm.dataStructs = new arxForm.acDataStruct[Convert.ToInt32(fileCount)];

                        for (Int32 j = 0; j < fileCount; j++)
                        {
                            // Each ID-table entry is an 8-byte ID, 4 skipped bytes, an Int16 count
                            // and count two-byte values. An entry with count 3 therefore takes
                            // 8+4+2+6 = 20 bytes, and only the ID is kept.
                            fileIDs[j] = string.Format("{0:X4}", binReadIn.ReadInt64()).PadLeft(16, '0');
                            binReadIn.BaseStream.Position += 4;
                            Int16 count = binReadIn.ReadInt16();
                            binReadIn.BaseStream.Position += (count * 2);

                            // Each pass scales progress from 0 to 360 on its own. cnt carries over
                            // from one pass to the next, so with pgRefresh 10 and 25 records the
                            // first pass updates at 10 and 20, and the second pass first updates
                            // at 5.
                            if (arxForm.pgMeter)
                            {
                                cnt++;

                                if ((cnt == arxForm.pgRefresh) && ((j + 1) != fileCount))
                                {
                                    int stateRead = (int)(((double)(j + 1) / (double)fileCount) * 360);
                                    if (arxForm.waitForm != null)
                                    {
                                        arxWaiting.updateProgress(stateRead);
                                    }
                                    cnt = 0;
                                }
                            }
                        }

                        // The second pass starts right where the first ended. Records are read in
                        // the same order, so dataStructs[j] pairs with fileIDs[j].
                        for (Int32 j = 0; j < fileCount; j++)
                        {
                            arxForm.dataStructs[j] = new arxForm.acDataStruct();
                            arxForm.dataStructs[j].forgeID = rootImageKey;

                            arxForm.dataStructs[j].dsFileID = fileIDs[j];
                            // Each data record holds three Int32 fields (data ID, data size and
                            // name length), the name characters, a flag byte, an optional table
                            // and then dataSize bytes of data.
                            arxForm.dataStructs[j].dsDataID = binReadIn.ReadInt32();
                            arxForm.dataStructs[j].dsDataSize = binReadIn.ReadInt32();
                            arxForm.dataStructs[j].dsFileNameSize = binReadIn.ReadInt32();
                            arxForm.dataStructs[j].dsFileName = "";
                            // Characters are decoded one at a time, so dsFileNameSize counts
                            // characters read. With the default UTF-8 decoding, a non-ASCII
                            // character uses more than one byte.
                            for (Int32 k = 0; k < (arxForm.dataStructs[j].dsFileNameSize); k++)
                            {
                                nameChar = (binReadIn.ReadChar());
                                arxForm.dataStructs[j].dsFileName = (arxForm.dataStructs[j].dsFileName + nameChar.ToString());
                            }
                            // Empty names are numbered in table order: the first is "Unnamed_0000"
                            // and the next "Unnamed_0001".
                            if (arxForm.dataStructs[j].dsFileName == "")
                            {
                                arxForm.dataStructs[j].dsFileName = "Unnamed_" + unnamedCount.ToString().PadLeft(4, '0');
                                unnamedCount++;
                            }
                            arxForm.dataStructs[j].dsFileName = common.returnFilename(arxForm.dataStructs[j].dsFileName);
                            // The position is taken before the flag byte is read and then moved
                            // back one. dsDataPointer therefore lands on the last name byte, or on
                            // the last byte of the name length when the name is empty.
                            arxForm.dataStructs[j].dsDataPointer = binReadIn.BaseStream.Position - 1;
                            hasTable = binReadIn.ReadByte();

                            // A flag of 1 adds a table of 3 skipped bytes, an Int32 count and 12
                            // bytes per entry. Example: count 4 skips 3+4+48 = 55 bytes past the
                            // flag.
                            if (hasTable == 1)
                            {
                                binReadIn.BaseStream.Position += 3;
                                Int32 fCount = binReadIn.ReadInt32();
                                binReadIn.BaseStream.Position += (12 * fCount);
                            }

                            // The data is skipped, not read. Only its position and size are kept
                            // in the record.
                            binReadIn.BaseStream.Position += (Int64)arxForm.dataStructs[j].dsDataSize;

                            if (arxForm.pgMeter)
                            {
                                cnt++;

                                if ((cnt == arxForm.pgRefresh) && ((j + 1) != fileCount))
                                {
                                    int stateRead = (int)(((double)(j + 1) / (double)fileCount) * 360);
                                    if (arxForm.waitForm != null)
                                    {
                                        arxWaiting.updateProgress(stateRead);
                                    }
                                    cnt = 0;
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show("Error reading the DATFILE!\n\n" + ex.Message + "\n\n" + ex.StackTrace, "DATAFILE Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                binReadIn.Close();
                fileIn.Close();
            }
            else
            {
                MessageBox.Show("DATAFILE missing!", "Missing File", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Reads an archive's index into arxForm.fileStructs. A zero-terminated signature must read
        /// "scimitar" in any case; it is followed by an Int32 ID and the offset of an index, which
        /// gives the total file count and the first of a chain of tables. Each table fills a run of
        /// entries from its start index: positions, IDs and sizes come from one offset, and IDs,
        /// timestamps and names from another. A wrong signature or any read error shows a message
        /// box.
        /// </summary>
        internal static void readForge(String strPath, TreeNode tNode)
        {
            char c;
            string signature = "";
            Int64 indexOffset = 0, tableOffset = 0;
            Int32 forgeID = 0, fileCount = 0, cnt = 0;
            FileStream fs = new FileStream(strPath, FileMode.Open, FileAccess.Read, FileShare.None);
            BinaryReader br = new BinaryReader(fs);

            if (!arxForm.preLoad)
            {
                arxWaiting.updateMessageLabel("Reading forge file ...");
            }

            try
            {
                // The signature is read char by char up to a zero. A file with no zero byte reads
                // to the end, and the EndOfStreamException lands in the catch.
                while ((c = br.ReadChar()) != '\0')
                {
                    signature = signature + c.ToString();
                }

                if (signature.ToLower() == "scimitar")
                {
                    forgeID = br.ReadInt32();
                    indexOffset = br.ReadInt64();

                    br.BaseStream.Position = indexOffset;
                    // Index layout: an Int32 file count, 32 skipped bytes, then the Int64 offset
                    // of the first table. The count sizes fileStructs, so every table's entries
                    // must fall within 0 to fileCount-1, or the store throws
                    // IndexOutOfRangeException into the catch.
                    fileCount = br.ReadInt32();
                    br.BaseStream.Position += 32;
                    tableOffset = br.ReadInt64();
                    arxForm.fileStructs = new arxForm.acFileStruct[fileCount];

                    // The link to the next table is read before this table's entries are stored. A
                    // link of -1 therefore ends the loop only after the current table is done.
                    while (tableOffset != -1)
                    {
                        br.BaseStream.Position = tableOffset;
                        // Table header: fCount, 4 skipped bytes, the entry offset, the next-table
                        // link, the first index, a count read into noFiles, and the name offset,
                        // 40 bytes in all.
                        Int32 fCount = br.ReadInt32();
                        br.BaseStream.Position += 4;
                        Int64 fileOffset = br.ReadInt64();
                        tableOffset = br.ReadInt64();
                        Int32 fileIndex = br.ReadInt32();
                        Int32 noFiles = br.ReadInt32();
                        Int64 nameOffset = br.ReadInt64();
                        
                        // Each entry is 20 bytes: Int64 data position, Int64 data ID and Int32
                        // size. Entries are stored from fileIndex on, so a table with fileIndex
                        // 1000 and fCount 500 fills slots 1000 to 1499.
                        br.BaseStream.Position = fileOffset;
                        cnt = 0;
                        for (Int32 j = fileIndex; j < (fileIndex + fCount); j++)
                        {
                            arxForm.fileStructs[j] = new arxForm.acFileStruct();
                            arxForm.fileStructs[j].forgeID = forgeID;
                            arxForm.fileStructs[j].fileDataPointer = br.ReadInt64();
                            arxForm.fileStructs[j].fileDataID = br.ReadInt64();
                            arxForm.fileStructs[j].fileDataSize = br.ReadInt32();

                            // Progress is measured against fileIndex + fCount, so a later table's
                            // meter starts part of the way in. With fileIndex 1000 and fCount 500,
                            // j+1 = 1100 gives 1100/1500*360 = 264.
                            if (arxForm.pgMeter)
                            {
                                cnt++;

                                if ((cnt == arxForm.pgRefresh) && ((j + 1) != (fileIndex + fCount)))
                                {
                                    int stateRead = (int)(((double)(j + 1) / (double)(fileIndex + fCount)) * 360);
                                    if (arxForm.waitForm != null)
                                    {
                                        arxWaiting.updateProgress(stateRead);
                                    }
                                    cnt = 0;
                                }
                            }
                        }

                        // Name records are 192 bytes apart. Four skipped bytes, the Int64 ID, 28
                        // skipped bytes and the Int32 timestamp take 44 bytes, and the next record
                        // starts 148 bytes later. Example: nameOffset 5000 puts the first name at
                        // 5044 and the second record at 5192.
                        br.BaseStream.Position = nameOffset;
                        cnt = 0;
                        for (Int32 j = fileIndex; j < (fileIndex + fCount); j++)
                        {
                            br.BaseStream.Position += 4;
                            arxForm.fileStructs[j].fileID = br.ReadInt64();
                            br.BaseStream.Position += 28;
                            arxForm.fileStructs[j].timeStamp = br.ReadInt32();
                            Int64 nextNameOffset = (br.BaseStream.Position + 148);

                            arxForm.fileStructs[j].fileName = "";
                            // A name with no zero byte within its area keeps reading into the next
                            // record. The position is then reset from nextNameOffset anyway.
                            while ((c = br.ReadChar()) != '\0')
                            {
                                arxForm.fileStructs[j].fileName = arxForm.fileStructs[j].fileName + c.ToString();
                            }
                            // An empty name is replaced by the archive file's base name, an
                            // underscore and the data ID in hex. Example: "C:\data\pack.forge"
                            // with data ID 0x2A gives "pack_002A" before returnFilename.
                            if (arxForm.fileStructs[j].fileName == "")
                            {
                                string[] pathSeparators = new string[] { "\\", ".", "," };
                                string[] pathParts = strPath.Split(pathSeparators, StringSplitOptions.None);
                                arxForm.fileStructs[j].fileName = pathParts[pathParts.Length - 2] + "_" + string.Format("{0:X4}", arxForm.fileStructs[j].fileDataID);
                            }
                            arxForm.fileStructs[j].fileName = common.returnFilename(arxForm.fileStructs[j].fileName);
                            // Seeking to nextNameOffset keeps the 192-byte stride whatever length
                            // the name had.
                            br.BaseStream.Position = nextNameOffset;

                            if (arxForm.pgMeter)
                            {
                                cnt++;

                                if ((cnt == arxForm.pgRefresh) && ((j + 1) != (fileIndex + fCount)))
                                {
                                    int stateRead = (int)(((double)(j + 1) / (double)(fileIndex + fCount)) * 360);
                                    if (arxForm.waitForm != null)
                                    {
                                        arxWaiting.updateProgress(stateRead);
                                    }
                                    cnt = 0;
                                }
                            }
                        }
                    }
                }
                else
                {
                    MessageBox.Show("Not a valid forge file!", "Not a Valid File", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error reading the forge file!\n\n" + ex.Message + "\n\n" + ex.StackTrace, "Forge File Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            br.Close();
            fs.Close();
        }

        /// <summary>
        /// Decodes a material record into the shared arxForm.matStruct. Fixed header fields are
        /// stored as padded hex strings, followed by unkCount entries whose layout depends on an
        /// Int16 instruction value. An unknown instruction or sub-type shows a message and stops
        /// the read, and later entries keep their default values.
        /// </summary>
        internal static void readMaterial(TreeNode tNode)
        {
            Int32 imageKey;
            Int64 pos;
            string file, ext;
            String[] strA = new string[] { "," };

            ext = common.returnExtension(tNode);
            TreeNode rootNode = common.returnRoot(tNode);
            file = arxForm.tempDir + "\\" + tNode.Parent.Parent.Parent.Text + "\\" + tNode.Parent.Parent.Text + "." + ext;
            String[] strings = tNode.Tag.ToString().Split(strA, StringSplitOptions.None);
            imageKey = tNode.ImageIndex;
            // There is no catch in this method. A bad offset or truncated record throws to the
            // caller, after the finally below has closed the file.
            pos = Convert.ToInt64(strings[2]);
            FileStream fileIn = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.None);
            BinaryReader binReadIn = new BinaryReader(fileIn);
            try
            {
                // Header layout from the record start: 3 skipped, fileID (8), resType (4), 2
                // skipped, shaderRef (8), 2 skipped, matSetRefA (8), 4 skipped, matSetRefB and
                // unkRefA (4 each), 52 skipped, unkRefB, 12 skipped, unkRefH and 4 skipped. That
                // puts the Int32 entry count at offset 123 and the entries from 127.
                binReadIn.BaseStream.Position = pos + 3;
                // X4 prints at least four hex digits, and PadLeft widens the result to 16 for
                // Int64 fields and 8 for Int32 fields. An Int32 of 0x1A gives "001A" and then
                // "0000001A"; a negative Int32 already prints all 8 digits.
                arxForm.matStruct.fileID = string.Format("{0:X4}", binReadIn.ReadInt64()).PadLeft(16, '0');
                arxForm.matStruct.resType = string.Format("{0:X4}", binReadIn.ReadInt32()).PadLeft(8, '0');
                binReadIn.BaseStream.Position += 2;
                arxForm.matStruct.shaderRef = string.Format("{0:X4}", binReadIn.ReadInt64()).PadLeft(16, '0');
                binReadIn.BaseStream.Position += 2;
                arxForm.matStruct.matSetRefA = string.Format("{0:X4}", binReadIn.ReadInt64()).PadLeft(16, '0');
                binReadIn.BaseStream.Position += 4;
                arxForm.matStruct.matSetRefB = string.Format("{0:X4}", binReadIn.ReadInt32()).PadLeft(8, '0');
                arxForm.matStruct.unkRefA = string.Format("{0:X4}", binReadIn.ReadInt32()).PadLeft(8, '0');
                binReadIn.BaseStream.Position += 52;
                arxForm.matStruct.unkRefB = string.Format("{0:X4}", binReadIn.ReadInt32()).PadLeft(8, '0');
                binReadIn.BaseStream.Position += 12;
                arxForm.matStruct.unkRefH = string.Format("{0:X4}", binReadIn.ReadInt32()).PadLeft(8, '0');
                binReadIn.BaseStream.Position += 4;
                arxForm.matStruct.unkCount = (binReadIn.ReadInt32());
                // All fourteen per-entry arrays are sized from unkCount, and a negative count
                // makes these allocations throw to the caller.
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
                for (Int32 i = 0; i < arxForm.matStruct.unkCount; i++)
                {
                    // Every entry starts with 12 bytes: two Int32 fields kept as hex, 2 skipped
                    // bytes and the Int16 instruction. The instruction decides how many bytes
                    // follow.
                    arxForm.matStruct.unkRefC[i] = string.Format("{0:X4}", binReadIn.ReadInt32()).PadLeft(8, '0');
                    arxForm.matStruct.unkRefD[i] = string.Format("{0:X4}", binReadIn.ReadInt32()).PadLeft(8, '0');
                    binReadIn.BaseStream.Position += 2;
                    arxForm.matStruct.instruction[i] = (binReadIn.ReadInt16());
                    switch (arxForm.matStruct.instruction[i])
                    {
                        // Instruction 10 adds 8 bytes (an Int32 and a float), and 13 adds 20 bytes
                        // (an Int32 and four floats).
                        case 10:
                            arxForm.matStruct.unkIntA[i] = binReadIn.ReadInt32();
                            arxForm.matStruct.unkFloat[i] = binReadIn.ReadSingle();
                            break;
                        case 13:
                            arxForm.matStruct.unkIntA[i] = (binReadIn.ReadInt32());
                            arxForm.matStruct.unkVector4_1[i].X = (binReadIn.ReadSingle());
                            arxForm.matStruct.unkVector4_1[i].Y = (binReadIn.ReadSingle());
                            arxForm.matStruct.unkVector4_1[i].Z = (binReadIn.ReadSingle());
                            arxForm.matStruct.unkVector4_1[i].W = (binReadIn.ReadSingle());
                            break;
                        case 19:
                            // Instruction 19 is split by the entry's unkRefD string: the
                            // "7D08460D" form adds 49 bytes and the "C52E2125" form adds 51.
                            // Fields a form does not read keep their defaults for that entry.
                            switch (arxForm.matStruct.unkRefD[i])
                            {
                                case "7D08460D":
                                    binReadIn.BaseStream.Position += 9;
                                    arxForm.matStruct.unkRefE[i] = string.Format("{0:X4}", binReadIn.ReadInt32()).PadLeft(8, '0');
                                    arxForm.matStruct.unkRefF[i] = string.Format("{0:X4}", binReadIn.ReadInt32()).PadLeft(8, '0');
                                    binReadIn.BaseStream.Position += 4;
                                    arxForm.matStruct.unkIntA[i] = (binReadIn.ReadInt32());
                                    arxForm.matStruct.unkIntB[i] = (binReadIn.ReadInt32());
                                    arxForm.matStruct.unkIntC[i] = (binReadIn.ReadInt16());
                                    arxForm.matStruct.unkRefG[i] = string.Format("{0:X4}", binReadIn.ReadInt64()).PadLeft(16, '0');
                                    arxForm.matStruct.unkIntD[i] = (binReadIn.ReadInt16());
                                    arxForm.matStruct.unkRefI[i] = string.Format("{0:X4}", binReadIn.ReadInt64()).PadLeft(16, '0');
                                    break;
                                case "C52E2125":
                                    arxForm.matStruct.unkRefE[i] = string.Format("{0:X4}", binReadIn.ReadInt64()).PadLeft(16, '0');
                                    binReadIn.BaseStream.Position += 4;
                                    arxForm.matStruct.unkRefF[i] = string.Format("{0:X4}", binReadIn.ReadInt32()).PadLeft(8, '0');
                                    arxForm.matStruct.unkVector4_1[i].X = (binReadIn.ReadSingle());
                                    arxForm.matStruct.unkVector4_1[i].Y = (binReadIn.ReadSingle());
                                    arxForm.matStruct.unkVector4_1[i].Z = (binReadIn.ReadSingle());
                                    arxForm.matStruct.unkVector4_1[i].W = (binReadIn.ReadSingle());
                                    arxForm.matStruct.unkVector4_2[i].X = (binReadIn.ReadSingle());
                                    arxForm.matStruct.unkVector4_2[i].Y = (binReadIn.ReadSingle());
                                    arxForm.matStruct.unkVector4_2[i].Z = (binReadIn.ReadSingle());
                                    arxForm.matStruct.unkVector4_2[i].W = (binReadIn.ReadSingle());
                                    arxForm.matStruct.unkIntA[i] = (binReadIn.ReadInt16());
                                    binReadIn.BaseStream.Position += 1;
                                    break;
                                default:
                                    // An unknown sub-type stops the whole read, because the
                                    // entry's length is unknown and the next entry cannot be
                                    // located.
                                    MessageBox.Show("New Block Type - " + arxForm.matStruct.unkRefD[i], "New Block Type", MessageBoxButtons.OK, MessageBoxIcon.Information);
                                    binReadIn.Close();
                                    fileIn.Close();
                                    return;
                            }
                            break;
                        default:
                            // An unknown instruction stops the read for the same reason. The
                            // finally still runs after this return.
                            MessageBox.Show("New Instruction Found - " + arxForm.matStruct.instruction[i].ToString(), "New Instruction", MessageBoxButtons.OK, MessageBoxIcon.Information);
                            binReadIn.Close();
                            fileIn.Close();
                            return;
                    }
                }
            }
            finally
            {
                binReadIn.Close();
                fileIn.Close();
            }
        }

        /// <summary>
        /// Decodes a model record into a new arxForm.acModel and picks the layout from strings[1]
        /// of the Tag, in lower case. The "hdmdl" and "mdl" path skips or rejects an optional
        /// block, then reads bones, a body marker, vertices, faces and mesh tables in one of two
        /// layouts, and finally skin and material lists. "mdl_s" reads a chain of count-prefixed
        /// arrays into softMesh. Unsupported data shows a warning and returns with the model partly
        /// filled; read errors and a zero vertex stride throw to the caller.
        /// </summary>
        internal static void readModel(TreeNode tNode)
        {
            Int64 pos;
            Int32 indexedFaces = 0, i, j;
            Int32 rtlCount = 0, subCount = 0;
            string bodyMarker = "";
            string resType, ext = "", file = "";
            String[] strA = new string[] { "," };
            int cnt;
            Int16 s;

            ext = common.returnExtension(tNode);
            TreeNode rootNode = common.returnRoot(tNode);
            arxForm.acModel = new arxForm.acModelStruct();
            // A new struct is built on each call, so nothing from an earlier model remains.
            // modelScale is 1 and typeSwitch is 3 until the file supplies them.
            arxForm.acModel.modelScale = 1;
            arxForm.acModel.typeSwitch = 3;
            String[] strings = tNode.Tag.ToString().Split(strA, StringSplitOptions.None);
            resType = strings[1];

            // Example: a record at offset 3000 gives fileID at 3003 and fileType at 3011, and the
            // type-specific data starts at 3015.
            pos = Convert.ToInt64(strings[2]) + 3;
            file = arxForm.tempDir + "\\" + tNode.Parent.Parent.Parent.Text + "\\" + tNode.Parent.Parent.Text + "." + ext;
            FileStream fileIn = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.None);
            BinaryReader binReadIn = new BinaryReader(fileIn);
            try
            {
                binReadIn.BaseStream.Position = pos;
                arxForm.acModel.fileID = string.Format("{0:X4}", binReadIn.ReadInt64()).PadLeft(16, '0');
                arxForm.acModel.fileType = string.Format("{0:X4}", binReadIn.ReadInt32()).PadLeft(8, '0');

                // Lower-casing lets "HDMDL", "MDL" and "mdl" share this case. The face-width
                // choice further down compares resType without lower-casing.
                switch (resType.ToLower())
                {
                    case "hdmdl":
                    case "mdl":
                        {
                            binReadIn.BaseStream.Position++;
                            arxForm.acModel.modelType = (binReadIn.ReadInt32());
                            binReadIn.BaseStream.Position++;
                            arxForm.acModel.aCount = (binReadIn.ReadInt32());
                            // A positive aCount means two parts of an optional block follow. They
                            // are skipped unless one of their guarded counts is nonzero, which
                            // ends the read with a warning.
                            if (arxForm.acModel.aCount > 0)
                            {
                                binReadIn.BaseStream.Position++;
                                // Each part: 13 skipped bytes and a count that must be zero, then
                                // nine count-prefixed arrays with 4, 4, 4, 1, 12, 12, 12, 12 and 4
                                // bytes per element. A count of 10 before a 12-byte array skips
                                // 120 bytes.
                                for (i = 0; i < 2; i++)
                                {
                                    binReadIn.BaseStream.Position += 13;
                                    rtlCount = (binReadIn.ReadInt32());
                                    if (rtlCount > 0)
                                    {
                                        MessageBox.Show("Undetermined block of model information.", "Block 1 Issue", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                                        binReadIn.Close();
                                        fileIn.Close();
                                        return;
                                    }
                                    rtlCount = (binReadIn.ReadInt32());
                                    binReadIn.BaseStream.Position += (rtlCount * 4);
                                    rtlCount = (binReadIn.ReadInt32());
                                    binReadIn.BaseStream.Position += (rtlCount * 4);
                                    rtlCount = (binReadIn.ReadInt32());
                                    binReadIn.BaseStream.Position += (rtlCount * 4);
                                    rtlCount = (binReadIn.ReadInt32());
                                    binReadIn.BaseStream.Position += rtlCount;
                                    rtlCount = (binReadIn.ReadInt32());
                                    binReadIn.BaseStream.Position += (rtlCount * 12);
                                    rtlCount = (binReadIn.ReadInt32());
                                    binReadIn.BaseStream.Position += (rtlCount * 12);
                                    rtlCount = (binReadIn.ReadInt32());
                                    binReadIn.BaseStream.Position += (rtlCount * 12);
                                    rtlCount = (binReadIn.ReadInt32());
                                    binReadIn.BaseStream.Position += (rtlCount * 12);
                                    rtlCount = (binReadIn.ReadInt32());
                                    binReadIn.BaseStream.Position += (rtlCount * 4);
                                    rtlCount = (binReadIn.ReadInt32());
                                    if (rtlCount > 0)
                                    {
                                        MessageBox.Show("Undetermined block of model information.", "Block 11 Issue", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                                        binReadIn.Close();
                                        fileIn.Close();
                                        return;
                                    }
                                    // After one skipped byte come three count-prefixed arrays of
                                    // 4-, 2- and 2-byte elements, then the number of sub-entries.
                                    binReadIn.BaseStream.Position++;
                                    rtlCount = (binReadIn.ReadInt32());
                                    binReadIn.BaseStream.Position += (rtlCount * 4);
                                    rtlCount = (binReadIn.ReadInt32());
                                    binReadIn.BaseStream.Position += (rtlCount * 2);
                                    rtlCount = (binReadIn.ReadInt32());
                                    binReadIn.BaseStream.Position += (rtlCount * 2);
                                    subCount = (binReadIn.ReadInt32());
                                    // Each sub-entry has three counts that must be zero, with 4
                                    // skipped bytes after the second and 1 after the third, then
                                    // arrays of 8- and 4-byte elements.
                                    for (j = 0; j < subCount; j++)
                                    {
                                        rtlCount = (binReadIn.ReadInt32());
                                        if (rtlCount > 0)
                                        {
                                            MessageBox.Show("Undetermined block of model information.", "Block 15 Issue", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                                            binReadIn.Close();
                                            fileIn.Close();
                                            return;
                                        }
                                        rtlCount = (binReadIn.ReadInt32());
                                        if (rtlCount > 0)
                                        {
                                            MessageBox.Show("Undetermined block of model information.", "Block 16 Issue", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                                            binReadIn.Close();
                                            fileIn.Close();
                                            return;
                                        }
                                        binReadIn.BaseStream.Position += 4;
                                        rtlCount = (binReadIn.ReadInt32());
                                        if (rtlCount > 0)
                                        {
                                            MessageBox.Show("Undetermined block of model information.", "Block 17 Issue", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                                            binReadIn.Close();
                                            fileIn.Close();
                                            return;
                                        }
                                        binReadIn.BaseStream.Position++;
                                        rtlCount = (binReadIn.ReadInt32());
                                        binReadIn.BaseStream.Position += (rtlCount * 8);
                                        rtlCount = (binReadIn.ReadInt32());
                                        binReadIn.BaseStream.Position += (rtlCount * 4);
                                    }
                                    // 12 bytes close each of the two parts.
                                    binReadIn.BaseStream.Position += 12;
                                }
                            }
                            // Each bone is 81 bytes: an 8-byte ID, two Int32 fields kept as hex,
                            // 16 floats read M11 through M44, and one skipped byte.
                            arxForm.acModel.boneCount = (binReadIn.ReadInt32());
                            if (arxForm.acModel.boneCount > 0)
                            {
                                arxForm.acModel.boneStruct = new arxForm.acBoneStruct[arxForm.acModel.boneCount];

                                for (j = 0; j < arxForm.acModel.boneCount; j++)
                                {
                                    arxForm.acModel.boneStruct[j].boneID = string.Format("{0:X8}", binReadIn.ReadInt64()).PadLeft(16, '0');
                                    arxForm.acModel.boneStruct[j].boneType = string.Format("{0:X4}", binReadIn.ReadInt32()).PadLeft(8, '0');
                                    arxForm.acModel.boneStruct[j].boneName = string.Format("{0:X4}", binReadIn.ReadInt32()).PadLeft(8, '0');
                                    arxForm.acModel.boneStruct[j].transMatrix.M11 = (binReadIn.ReadSingle());
                                    arxForm.acModel.boneStruct[j].transMatrix.M12 = (binReadIn.ReadSingle());
                                    arxForm.acModel.boneStruct[j].transMatrix.M13 = (binReadIn.ReadSingle());
                                    arxForm.acModel.boneStruct[j].transMatrix.M14 = (binReadIn.ReadSingle());
                                    arxForm.acModel.boneStruct[j].transMatrix.M21 = (binReadIn.ReadSingle());
                                    arxForm.acModel.boneStruct[j].transMatrix.M22 = (binReadIn.ReadSingle());
                                    arxForm.acModel.boneStruct[j].transMatrix.M23 = (binReadIn.ReadSingle());
                                    arxForm.acModel.boneStruct[j].transMatrix.M24 = (binReadIn.ReadSingle());
                                    arxForm.acModel.boneStruct[j].transMatrix.M31 = (binReadIn.ReadSingle());
                                    arxForm.acModel.boneStruct[j].transMatrix.M32 = (binReadIn.ReadSingle());
                                    arxForm.acModel.boneStruct[j].transMatrix.M33 = (binReadIn.ReadSingle());
                                    arxForm.acModel.boneStruct[j].transMatrix.M34 = (binReadIn.ReadSingle());
                                    arxForm.acModel.boneStruct[j].transMatrix.M41 = (binReadIn.ReadSingle());
                                    arxForm.acModel.boneStruct[j].transMatrix.M42 = (binReadIn.ReadSingle());
                                    arxForm.acModel.boneStruct[j].transMatrix.M43 = (binReadIn.ReadSingle());
                                    arxForm.acModel.boneStruct[j].transMatrix.M44 = (binReadIn.ReadSingle());
                                    binReadIn.BaseStream.Position++;
                                    // The matrix is inverted in place right after it is read, so
                                    // boneStruct holds the inverse of the stored matrix. The call
                                    // acts on the array element itself, not on a copy.
                                    arxForm.acModel.boneStruct[j].transMatrix.Invert();
                                }
                            }
                            // 41 bytes separate the bones from the 4-byte body marker. Any other
                            // marker ends the read with an error message.
                            binReadIn.BaseStream.Position += 41;
                            bodyMarker = string.Format("{0:X4}", binReadIn.ReadInt32()).PadLeft(8, '0');
                            if (bodyMarker == "FC9E1595")
                            {
                                binReadIn.BaseStream.Position += 4;
                                arxForm.acModel.typeSwitch = (binReadIn.ReadInt32());
                                // Only layouts 0 and 3 are read. Any other value is shown and the
                                // read stops.
                                switch (arxForm.acModel.typeSwitch)
                                {
                                    case 0:
                                        // Layout 0: 14 skipped bytes, the Int32 vertex stride,
                                        // another Int32, 24 skipped bytes, the mesh and shadow
                                        // block counts with their Int32 lists, another Int32 and a
                                        // byte, and finally the vertex table's byte length.
                                        binReadIn.BaseStream.Position += 14;
                                        arxForm.acModel.vertTableSize = binReadIn.ReadInt32();
                                        arxForm.acModel.unkLng2 = binReadIn.ReadInt32();
                                        binReadIn.BaseStream.Position += 24;
                                        Int32 meshBlockCount = binReadIn.ReadInt32();
                                        Int32 shadowBlockCount = binReadIn.ReadInt32();
                                        arxForm.acModel.meshFaceBlocks = new int[meshBlockCount];
                                        arxForm.acModel.shadowFaceBlocks = new int[shadowBlockCount];
                                        for (cnt = 0; cnt < meshBlockCount; cnt++)
                                        {
                                            arxForm.acModel.meshFaceBlocks[cnt] = binReadIn.ReadInt32();
                                        }
                                        for (cnt = 0; cnt < shadowBlockCount; cnt++)
                                        {
                                            arxForm.acModel.shadowFaceBlocks[cnt] = binReadIn.ReadInt32();
                                        }
                                        arxForm.acModel.unkLng = binReadIn.ReadInt32();
                                        arxForm.acModel.UnknownByte = binReadIn.ReadByte();
                                        Int32 vertBytes = binReadIn.ReadInt32();
                                        // The vertex count is the table length divided by the
                                        // stride and rounded down. Example: 32000 bytes at stride
                                        // 20 give 1600 vertices.
                                        arxForm.acModel.vertCount = vertBytes / arxForm.acModel.vertTableSize;
                                        arxForm.acModel.vertData = new arxForm.acVertStruct[arxForm.acModel.vertCount];
                                        for (i = 0; i < arxForm.acModel.vertCount; i++)
                                        {
                                            // Each stride case reads exactly stride bytes per
                                            // vertex, which keeps the reader aligned for the next
                                            // vertex and for the face table. Strides 16, 20 and 28
                                            // divide x, y and z by the fourth Int16, so x = 512
                                            // with a fourth value of 256 stores 2. Strides 24, 32,
                                            // 36, 40 and 48 skip that Int16 and keep the raw
                                            // values.
                                            switch (arxForm.acModel.vertTableSize)
                                            {
                                                // Stride 16: four Int16 position values, 4 skipped
                                                // bytes, then two Int16 texture values, 8+4+4 bytes.
                                                case 16:
                                                    arxForm.acModel.vertData[i].vertex.X = (binReadIn.ReadInt16());
                                                    arxForm.acModel.vertData[i].vertex.Y = (binReadIn.ReadInt16());
                                                    arxForm.acModel.vertData[i].vertex.Z = (binReadIn.ReadInt16());
                                                    s = (binReadIn.ReadInt16());
                                                    arxForm.acModel.vertData[i].vertex.X /= s;
                                                    arxForm.acModel.vertData[i].vertex.Y /= s;
                                                    arxForm.acModel.vertData[i].vertex.Z /= s;
                                                    binReadIn.BaseStream.Position += 4;
                                                    arxForm.acModel.vertData[i].tVert.X = (binReadIn.ReadInt16());
                                                    arxForm.acModel.vertData[i].tVert.Y = (binReadIn.ReadInt16());
                                                    break;
                                                // Stride 20 adds three Int16 normals and 2 skipped
                                                // bytes between the position and texture values.
                                                case 20:
                                                    arxForm.acModel.vertData[i].vertex.X = (binReadIn.ReadInt16());
                                                    arxForm.acModel.vertData[i].vertex.Y = (binReadIn.ReadInt16());
                                                    arxForm.acModel.vertData[i].vertex.Z = (binReadIn.ReadInt16());
                                                    s = (binReadIn.ReadInt16());
                                                    arxForm.acModel.vertData[i].vertex.X /= s;
                                                    arxForm.acModel.vertData[i].vertex.Y /= s;
                                                    arxForm.acModel.vertData[i].vertex.Z /= s;
                                                    arxForm.acModel.vertData[i].normals.X = (binReadIn.ReadInt16());
                                                    arxForm.acModel.vertData[i].normals.Y = (binReadIn.ReadInt16());
                                                    arxForm.acModel.vertData[i].normals.Z = (binReadIn.ReadInt16());
                                                    binReadIn.BaseStream.Position += 2;
                                                    arxForm.acModel.vertData[i].tVert.X = (binReadIn.ReadInt16());
                                                    arxForm.acModel.vertData[i].tVert.Y = (binReadIn.ReadInt16());
                                                    break;
                                                case 24:
                                                    arxForm.acModel.vertData[i].vertex.X = (binReadIn.ReadInt16());
                                                    arxForm.acModel.vertData[i].vertex.Y = (binReadIn.ReadInt16());
                                                    arxForm.acModel.vertData[i].vertex.Z = (binReadIn.ReadInt16());
                                                    binReadIn.BaseStream.Position += 2;
                                                    arxForm.acModel.vertData[i].normals.X = (binReadIn.ReadInt16());
                                                    arxForm.acModel.vertData[i].normals.Y = (binReadIn.ReadInt16());
                                                    arxForm.acModel.vertData[i].normals.Z = (binReadIn.ReadInt16());
                                                    binReadIn.BaseStream.Position += 6;
                                                    arxForm.acModel.vertData[i].tVert.X = (binReadIn.ReadInt16());
                                                    arxForm.acModel.vertData[i].tVert.Y = (binReadIn.ReadInt16());
                                                    break;
                                                case 28:
                                                    arxForm.acModel.vertData[i].vertex.X = (binReadIn.ReadInt16());
                                                    arxForm.acModel.vertData[i].vertex.Y = (binReadIn.ReadInt16());
                                                    arxForm.acModel.vertData[i].vertex.Z = (binReadIn.ReadInt16());
                                                    s = (binReadIn.ReadInt16());
                                                    arxForm.acModel.vertData[i].vertex.X /= s;
                                                    arxForm.acModel.vertData[i].vertex.Y /= s;
                                                    arxForm.acModel.vertData[i].vertex.Z /= s;
                                                    arxForm.acModel.vertData[i].normals.X = (binReadIn.ReadInt16());
                                                    arxForm.acModel.vertData[i].normals.Y = (binReadIn.ReadInt16());
                                                    arxForm.acModel.vertData[i].normals.Z = (binReadIn.ReadInt16());
                                                    binReadIn.BaseStream.Position += 6;
                                                    arxForm.acModel.vertData[i].tVert.X = (binReadIn.ReadInt16());
                                                    arxForm.acModel.vertData[i].tVert.Y = (binReadIn.ReadInt16());
                                                    binReadIn.BaseStream.Position += 4;
                                                    break;
                                                // Strides 32 and up add four bone numbers and four
                                                // weights as single bytes. Strides 40 and 48 add a
                                                // second set of each, read as all numbers and then
                                                // all weights.
                                                case 32:
                                                    arxForm.acModel.vertData[i].vertex.X = (binReadIn.ReadInt16());
                                                    arxForm.acModel.vertData[i].vertex.Y = (binReadIn.ReadInt16());
                                                    arxForm.acModel.vertData[i].vertex.Z = (binReadIn.ReadInt16());
                                                    binReadIn.BaseStream.Position += 2;
                                                    arxForm.acModel.vertData[i].normals.X = (binReadIn.ReadInt16());
                                                    arxForm.acModel.vertData[i].normals.Y = (binReadIn.ReadInt16());
                                                    arxForm.acModel.vertData[i].normals.Z = (binReadIn.ReadInt16());
                                                    binReadIn.BaseStream.Position += 6;
                                                    arxForm.acModel.vertData[i].tVert.X = (binReadIn.ReadInt16());
                                                    arxForm.acModel.vertData[i].tVert.Y = (binReadIn.ReadInt16());
                                                    arxForm.acModel.vertData[i].boneNum.X = (binReadIn.ReadByte());
                                                    arxForm.acModel.vertData[i].boneNum.Y = (binReadIn.ReadByte());
                                                    arxForm.acModel.vertData[i].boneNum.Z = (binReadIn.ReadByte());
                                                    arxForm.acModel.vertData[i].boneNum.W = (binReadIn.ReadByte());
                                                    arxForm.acModel.vertData[i].boneWgt.X = (binReadIn.ReadByte());
                                                    arxForm.acModel.vertData[i].boneWgt.Y = (binReadIn.ReadByte());
                                                    arxForm.acModel.vertData[i].boneWgt.Z = (binReadIn.ReadByte());
                                                    arxForm.acModel.vertData[i].boneWgt.W = (binReadIn.ReadByte());
                                                    break;
                                                case 36:
                                                    arxForm.acModel.vertData[i].vertex.X = (binReadIn.ReadInt16());
                                                    arxForm.acModel.vertData[i].vertex.Y = (binReadIn.ReadInt16());
                                                    arxForm.acModel.vertData[i].vertex.Z = (binReadIn.ReadInt16());
                                                    binReadIn.BaseStream.Position += 2;
                                                    arxForm.acModel.vertData[i].normals.X = (binReadIn.ReadInt16());
                                                    arxForm.acModel.vertData[i].normals.Y = (binReadIn.ReadInt16());
                                                    arxForm.acModel.vertData[i].normals.Z = (binReadIn.ReadInt16());
                                                    binReadIn.BaseStream.Position += 6;
                                                    arxForm.acModel.vertData[i].tVert.X = (binReadIn.ReadInt16());
                                                    arxForm.acModel.vertData[i].tVert.Y = (binReadIn.ReadInt16());
                                                    binReadIn.BaseStream.Position += 4;
                                                    arxForm.acModel.vertData[i].boneNum.X = (binReadIn.ReadByte());
                                                    arxForm.acModel.vertData[i].boneNum.Y = (binReadIn.ReadByte());
                                                    arxForm.acModel.vertData[i].boneNum.Z = (binReadIn.ReadByte());
                                                    arxForm.acModel.vertData[i].boneNum.W = (binReadIn.ReadByte());
                                                    arxForm.acModel.vertData[i].boneWgt.X = (binReadIn.ReadByte());
                                                    arxForm.acModel.vertData[i].boneWgt.Y = (binReadIn.ReadByte());
                                                    arxForm.acModel.vertData[i].boneWgt.Z = (binReadIn.ReadByte());
                                                    arxForm.acModel.vertData[i].boneWgt.W = (binReadIn.ReadByte());
                                                    break;
                                                case 40:
                                                    arxForm.acModel.vertData[i].vertex.X = (binReadIn.ReadInt16());
                                                    arxForm.acModel.vertData[i].vertex.Y = (binReadIn.ReadInt16());
                                                    arxForm.acModel.vertData[i].vertex.Z = (binReadIn.ReadInt16());
                                                    binReadIn.BaseStream.Position += 2;
                                                    arxForm.acModel.vertData[i].normals.X = (binReadIn.ReadInt16());
                                                    arxForm.acModel.vertData[i].normals.Y = (binReadIn.ReadInt16());
                                                    arxForm.acModel.vertData[i].normals.Z = (binReadIn.ReadInt16());
                                                    binReadIn.BaseStream.Position += 6;
                                                    arxForm.acModel.vertData[i].tVert.X = (binReadIn.ReadInt16());
                                                    arxForm.acModel.vertData[i].tVert.Y = (binReadIn.ReadInt16());
                                                    arxForm.acModel.vertData[i].boneNum.X = (binReadIn.ReadByte());
                                                    arxForm.acModel.vertData[i].boneNum.Y = (binReadIn.ReadByte());
                                                    arxForm.acModel.vertData[i].boneNum.Z = (binReadIn.ReadByte());
                                                    arxForm.acModel.vertData[i].boneNum.W = (binReadIn.ReadByte());
                                                    arxForm.acModel.vertData[i].boneNum2.X = (binReadIn.ReadByte());
                                                    arxForm.acModel.vertData[i].boneNum2.Y = (binReadIn.ReadByte());
                                                    arxForm.acModel.vertData[i].boneNum2.Z = (binReadIn.ReadByte());
                                                    arxForm.acModel.vertData[i].boneNum2.W = (binReadIn.ReadByte());
                                                    arxForm.acModel.vertData[i].boneWgt.X = (binReadIn.ReadByte());
                                                    arxForm.acModel.vertData[i].boneWgt.Y = (binReadIn.ReadByte());
                                                    arxForm.acModel.vertData[i].boneWgt.Z = (binReadIn.ReadByte());
                                                    arxForm.acModel.vertData[i].boneWgt.W = (binReadIn.ReadByte());
                                                    arxForm.acModel.vertData[i].boneWgt2.X = (binReadIn.ReadByte());
                                                    arxForm.acModel.vertData[i].boneWgt2.Y = (binReadIn.ReadByte());
                                                    arxForm.acModel.vertData[i].boneWgt2.Z = (binReadIn.ReadByte());
                                                    arxForm.acModel.vertData[i].boneWgt2.W = (binReadIn.ReadByte());
                                                    break;
                                                case 48:
                                                    arxForm.acModel.vertData[i].vertex.X = (binReadIn.ReadInt16());
                                                    arxForm.acModel.vertData[i].vertex.Y = (binReadIn.ReadInt16());
                                                    arxForm.acModel.vertData[i].vertex.Z = (binReadIn.ReadInt16());
                                                    binReadIn.BaseStream.Position += 2;
                                                    arxForm.acModel.vertData[i].normals.X = (binReadIn.ReadInt16());
                                                    arxForm.acModel.vertData[i].normals.Y = (binReadIn.ReadInt16());
                                                    arxForm.acModel.vertData[i].normals.Z = (binReadIn.ReadInt16());
                                                    binReadIn.BaseStream.Position += 6;
                                                    arxForm.acModel.vertData[i].tVert.X = (binReadIn.ReadInt16());
                                                    arxForm.acModel.vertData[i].tVert.Y = (binReadIn.ReadInt16());
                                                    binReadIn.BaseStream.Position += 4;
                                                    arxForm.acModel.vertData[i].boneNum.X = (binReadIn.ReadByte());
                                                    arxForm.acModel.vertData[i].boneNum.Y = (binReadIn.ReadByte());
                                                    arxForm.acModel.vertData[i].boneNum.Z = (binReadIn.ReadByte());
                                                    arxForm.acModel.vertData[i].boneNum.W = (binReadIn.ReadByte());
                                                    arxForm.acModel.vertData[i].boneNum2.X = (binReadIn.ReadByte());
                                                    arxForm.acModel.vertData[i].boneNum2.Y = (binReadIn.ReadByte());
                                                    arxForm.acModel.vertData[i].boneNum2.Z = (binReadIn.ReadByte());
                                                    arxForm.acModel.vertData[i].boneNum2.W = (binReadIn.ReadByte());
                                                    arxForm.acModel.vertData[i].boneWgt.X = (binReadIn.ReadByte());
                                                    arxForm.acModel.vertData[i].boneWgt.Y = (binReadIn.ReadByte());
                                                    arxForm.acModel.vertData[i].boneWgt.Z = (binReadIn.ReadByte());
                                                    arxForm.acModel.vertData[i].boneWgt.W = (binReadIn.ReadByte());
                                                    arxForm.acModel.vertData[i].boneWgt2.X = (binReadIn.ReadByte());
                                                    arxForm.acModel.vertData[i].boneWgt2.Y = (binReadIn.ReadByte());
                                                    arxForm.acModel.vertData[i].boneWgt2.Z = (binReadIn.ReadByte());
                                                    arxForm.acModel.vertData[i].boneWgt2.W = (binReadIn.ReadByte());
                                                    binReadIn.BaseStream.Position += 4;
                                                    break;
                                                // An unknown stride stops the read, because the
                                                // position of every later field depends on it.
                                                default:
                                                    MessageBox.Show("Not yet implemented!\n\nvertTableSize = " + arxForm.acModel.vertTableSize, "Vert Read", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                                                    binReadIn.Close();
                                                    fileIn.Close();
                                                    return;
                                            }
                                        }
                                        Int32 faceBytes = binReadIn.ReadInt32();
                                        // Layout 0 reads 16-bit indices, 6 bytes per face: 1200
                                        // bytes give 200 faces.
                                        indexedFaces = faceBytes / 6;
                                        arxForm.acModel.faceData = new arxForm.acFaceStruct[indexedFaces];
                                        for (i = 0; i < indexedFaces; i++)
                                        {
                                            // The first index of each face goes into Y and the
                                            // second into X, so faceIndex holds them as second,
                                            // first, third.
                                            arxForm.acModel.faceData[i].faceIndex.Y = (binReadIn.ReadUInt16());
                                            arxForm.acModel.faceData[i].faceIndex.X = (binReadIn.ReadUInt16());
                                            arxForm.acModel.faceData[i].faceIndex.Z = (binReadIn.ReadUInt16());
                                        }
                                        arxForm.acModel.facesUsed = indexedFaces;
                                        arxForm.acModel.CValues = new int[5];
                                        // Five length-prefixed blocks follow the faces. Each
                                        // length is kept in CValues and that many bytes are
                                        // skipped; lengths 16, 0, 0, 8 and 0 skip 24 bytes plus
                                        // the five 4-byte lengths.
                                        for (i = 0; i < 5; i++)
                                        {
                                            arxForm.acModel.CValues[i] = binReadIn.ReadInt32();
                                            binReadIn.BaseStream.Position += arxForm.acModel.CValues[i];
                                        }
                                        binReadIn.BaseStream.Position += 7;
                                        arxForm.acModel.meshCount = binReadIn.ReadInt32();
                                        arxForm.acModel.meshData = new arxForm.acMeshStruct[arxForm.acModel.meshCount];
                                        arxForm.acModel.faceCount = 0;
                                        // Each mesh entry is 36 bytes: 12 skipped, X, 4 skipped,
                                        // Y, Z, W and 4 skipped. faceCount is the sum of all the
                                        // meshes' W values, while facesUsed holds the number of
                                        // faces actually read.
                                        for (i = 0; i < arxForm.acModel.meshCount; i++)
                                        {
                                            binReadIn.BaseStream.Position += 12;
                                            arxForm.acModel.meshData[i].meshTable.X = (binReadIn.ReadInt32());
                                            binReadIn.BaseStream.Position += 4;
                                            arxForm.acModel.meshData[i].meshTable.Y = (binReadIn.ReadInt32());
                                            arxForm.acModel.meshData[i].meshTable.Z = (binReadIn.ReadInt32());
                                            arxForm.acModel.meshData[i].meshTable.W = (binReadIn.ReadInt32());
                                            binReadIn.BaseStream.Position += 4;
                                            arxForm.acModel.faceCount += (Int32)arxForm.acModel.meshData[i].meshTable.W;
                                        }
                                        // Shadow entries use the same 36-byte layout and add
                                        // nothing to faceCount.
                                        arxForm.acModel.shadowCount = (binReadIn.ReadInt32());
                                        arxForm.acModel.shadowData = new arxForm.acMeshStruct[arxForm.acModel.shadowCount];
                                        for (i = 0; i < arxForm.acModel.shadowCount; i++)
                                        {
                                            binReadIn.BaseStream.Position += 12;
                                            arxForm.acModel.shadowData[i].meshTable.X = (binReadIn.ReadInt32());
                                            binReadIn.BaseStream.Position += 4;
                                            arxForm.acModel.shadowData[i].meshTable.Y = (binReadIn.ReadInt32());
                                            arxForm.acModel.shadowData[i].meshTable.Z = (binReadIn.ReadInt32());
                                            arxForm.acModel.shadowData[i].meshTable.W = (binReadIn.ReadInt32());
                                            binReadIn.BaseStream.Position += 4;
                                        }
                                        // Two length-prefixed blocks close layout 0 and are
                                        // skipped.
                                        for (i = 0; i < 2; i++)
                                        {
                                            Int32 skipSize = binReadIn.ReadInt32();
                                            binReadIn.BaseStream.Position += skipSize;
                                        }
                                        break;
                                    case 3:
                                        // Layout 3: 11 skipped bytes, a one-byte vertex stride,
                                        // mesh and shadow tables in the same 36-byte form as
                                        // layout 0, then the vertex table's byte length.
                                        binReadIn.BaseStream.Position += 11;
                                        arxForm.acModel.vertTableSize = binReadIn.ReadByte();
                                        arxForm.acModel.meshCount = binReadIn.ReadInt32();
                                        arxForm.acModel.meshData = new arxForm.acMeshStruct[arxForm.acModel.meshCount];
                                        for (i = 0; i < arxForm.acModel.meshCount; i++)
                                        {
                                            binReadIn.BaseStream.Position += 12;
                                            arxForm.acModel.meshData[i].meshTable.X = binReadIn.ReadInt32();
                                            binReadIn.BaseStream.Position += 4;
                                            arxForm.acModel.meshData[i].meshTable.Y = binReadIn.ReadInt32();
                                            arxForm.acModel.meshData[i].meshTable.Z = binReadIn.ReadInt32();
                                            arxForm.acModel.meshData[i].meshTable.W = binReadIn.ReadInt32();
                                            binReadIn.BaseStream.Position += 4;
                                        }
                                        arxForm.acModel.shadowCount = binReadIn.ReadInt32();
                                        arxForm.acModel.shadowData = new arxForm.acMeshStruct[arxForm.acModel.shadowCount];
                                        for (i = 0; i < arxForm.acModel.shadowCount; i++)
                                        {
                                            binReadIn.BaseStream.Position += 12;
                                            arxForm.acModel.shadowData[i].meshTable.X = binReadIn.ReadInt32();
                                            binReadIn.BaseStream.Position += 4;
                                            arxForm.acModel.shadowData[i].meshTable.Y = binReadIn.ReadInt32();
                                            arxForm.acModel.shadowData[i].meshTable.Z = binReadIn.ReadInt32();
                                            arxForm.acModel.shadowData[i].meshTable.W = binReadIn.ReadInt32();
                                            binReadIn.BaseStream.Position += 4;
                                        }
                                        Int32 vertTableBytes = binReadIn.ReadInt32();
                                        arxForm.acModel.vertCount = vertTableBytes / arxForm.acModel.vertTableSize;
                                        arxForm.acModel.vertData = new arxForm.acVertStruct[arxForm.acModel.vertCount];
                                        for (i = 0; i < arxForm.acModel.vertCount; i++)
                                        {
                                            // Layout 3 accepts strides 20, 32 and 40, and unlike
                                            // layout 0 each of them divides x, y and z by the
                                            // fourth Int16.
                                            switch(arxForm.acModel.vertTableSize)
                                            {
                                                case 20:
                                                    arxForm.acModel.vertData[i].vertex.X = (binReadIn.ReadInt16());
                                                    arxForm.acModel.vertData[i].vertex.Y = (binReadIn.ReadInt16());
                                                    arxForm.acModel.vertData[i].vertex.Z = (binReadIn.ReadInt16());
                                                    s = (binReadIn.ReadInt16());
                                                    arxForm.acModel.vertData[i].vertex.X /= s;
                                                    arxForm.acModel.vertData[i].vertex.Y /= s;
                                                    arxForm.acModel.vertData[i].vertex.Z /= s;
                                                    arxForm.acModel.vertData[i].normals.X = (binReadIn.ReadInt16());
                                                    arxForm.acModel.vertData[i].normals.Y = (binReadIn.ReadInt16());
                                                    arxForm.acModel.vertData[i].normals.Z = (binReadIn.ReadInt16());
                                                    binReadIn.BaseStream.Position += 2;
                                                    arxForm.acModel.vertData[i].tVert.X = (binReadIn.ReadInt16());
                                                    arxForm.acModel.vertData[i].tVert.Y = (binReadIn.ReadInt16());
                                                    break;
                                                case 32:
                                                    arxForm.acModel.vertData[i].vertex.X = (binReadIn.ReadInt16());
                                                    arxForm.acModel.vertData[i].vertex.Y = (binReadIn.ReadInt16());
                                                    arxForm.acModel.vertData[i].vertex.Z = (binReadIn.ReadInt16());
                                                    s = (binReadIn.ReadInt16());
                                                    arxForm.acModel.vertData[i].vertex.X /= s;
                                                    arxForm.acModel.vertData[i].vertex.Y /= s;
                                                    arxForm.acModel.vertData[i].vertex.Z /= s;
                                                    arxForm.acModel.vertData[i].normals.X = (binReadIn.ReadInt16());
                                                    arxForm.acModel.vertData[i].normals.Y = (binReadIn.ReadInt16());
                                                    arxForm.acModel.vertData[i].normals.Z = (binReadIn.ReadInt16());
                                                    binReadIn.BaseStream.Position += 6;
                                                    arxForm.acModel.vertData[i].tVert.X = (binReadIn.ReadInt16());
                                                    arxForm.acModel.vertData[i].tVert.Y = (binReadIn.ReadInt16());
                                                    arxForm.acModel.vertData[i].boneNum.X = (binReadIn.ReadByte());
                                                    arxForm.acModel.vertData[i].boneNum.Y = (binReadIn.ReadByte());
                                                    arxForm.acModel.vertData[i].boneNum.Z = (binReadIn.ReadByte());
                                                    arxForm.acModel.vertData[i].boneNum.W = (binReadIn.ReadByte());
                                                    arxForm.acModel.vertData[i].boneWgt.X = (binReadIn.ReadByte());
                                                    arxForm.acModel.vertData[i].boneWgt.Y = (binReadIn.ReadByte());
                                                    arxForm.acModel.vertData[i].boneWgt.Z = (binReadIn.ReadByte());
                                                    arxForm.acModel.vertData[i].boneWgt.W = (binReadIn.ReadByte());
                                                    break;
                                                case 40:
                                                    arxForm.acModel.vertData[i].vertex.X = (binReadIn.ReadInt16());
                                                    arxForm.acModel.vertData[i].vertex.Y = (binReadIn.ReadInt16());
                                                    arxForm.acModel.vertData[i].vertex.Z = (binReadIn.ReadInt16());
                                                    s = (binReadIn.ReadInt16());
                                                    arxForm.acModel.vertData[i].vertex.X /= s;
                                                    arxForm.acModel.vertData[i].vertex.Y /= s;
                                                    arxForm.acModel.vertData[i].vertex.Z /= s;
                                                    arxForm.acModel.vertData[i].normals.X = (binReadIn.ReadInt16());
                                                    arxForm.acModel.vertData[i].normals.Y = (binReadIn.ReadInt16());
                                                    arxForm.acModel.vertData[i].normals.Z = (binReadIn.ReadInt16());
                                                    binReadIn.BaseStream.Position += 6;
                                                    arxForm.acModel.vertData[i].tVert.X = (binReadIn.ReadInt16());
                                                    arxForm.acModel.vertData[i].tVert.Y = (binReadIn.ReadInt16());
                                                    arxForm.acModel.vertData[i].boneNum.X = (binReadIn.ReadByte());
                                                    arxForm.acModel.vertData[i].boneNum.Y = (binReadIn.ReadByte());
                                                    arxForm.acModel.vertData[i].boneNum.Z = (binReadIn.ReadByte());
                                                    arxForm.acModel.vertData[i].boneNum.W = (binReadIn.ReadByte());
                                                    arxForm.acModel.vertData[i].boneNum2.X = (binReadIn.ReadByte());
                                                    arxForm.acModel.vertData[i].boneNum2.Y = (binReadIn.ReadByte());
                                                    arxForm.acModel.vertData[i].boneNum2.Z = (binReadIn.ReadByte());
                                                    arxForm.acModel.vertData[i].boneNum2.W = (binReadIn.ReadByte());
                                                    arxForm.acModel.vertData[i].boneWgt.X = (binReadIn.ReadByte());
                                                    arxForm.acModel.vertData[i].boneWgt.Y = (binReadIn.ReadByte());
                                                    arxForm.acModel.vertData[i].boneWgt.Z = (binReadIn.ReadByte());
                                                    arxForm.acModel.vertData[i].boneWgt.W = (binReadIn.ReadByte());
                                                    arxForm.acModel.vertData[i].boneWgt2.X = (binReadIn.ReadByte());
                                                    arxForm.acModel.vertData[i].boneWgt2.Y = (binReadIn.ReadByte());
                                                    arxForm.acModel.vertData[i].boneWgt2.Z = (binReadIn.ReadByte());
                                                    arxForm.acModel.vertData[i].boneWgt2.W = (binReadIn.ReadByte());
                                                    break;
                                                default:
                                                    MessageBox.Show("Not yet implemented!\n\nvertTableSize = " + arxForm.acModel.vertTableSize, "Vert Read", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                                                    binReadIn.Close();
                                                    fileIn.Close();
                                                    return;
                                            }
                                        }
                                        Int32 faceTableBytes = binReadIn.ReadInt32();
                                        // The face index width follows the type name as written.
                                        // "HDMDL" uses 12 bytes per face (three UInt32) and "MDL"
                                        // 6 bytes (three UInt16), so 1200 bytes give 100 or 200
                                        // faces. Any other spelling leaves faceCount at its
                                        // earlier value, and no index bytes are read.
                                        switch (resType)
                                        {
                                            case "HDMDL":
                                                arxForm.acModel.faceCount = faceTableBytes / 12;
                                                break;
                                            case "MDL":
                                                arxForm.acModel.faceCount = faceTableBytes / 6;
                                                break;
                                        }
                                        arxForm.acModel.faceData = new arxForm.acFaceStruct[arxForm.acModel.faceCount];
                                        for (i = 0; i < arxForm.acModel.faceCount; i++)
                                        {
                                            switch (resType)
                                            {
                                                case "HDMDL":
                                                    arxForm.acModel.faceData[i].faceIndex.Y = (binReadIn.ReadUInt32());
                                                    arxForm.acModel.faceData[i].faceIndex.X = (binReadIn.ReadUInt32());
                                                    arxForm.acModel.faceData[i].faceIndex.Z = (binReadIn.ReadUInt32());
                                                    break;
                                                case "MDL":
                                                    arxForm.acModel.faceData[i].faceIndex.Y = (binReadIn.ReadUInt16());
                                                    arxForm.acModel.faceData[i].faceIndex.X = (binReadIn.ReadUInt16());
                                                    arxForm.acModel.faceData[i].faceIndex.Z = (binReadIn.ReadUInt16());
                                                    break;
                                            }
                                        }
                                        break;
                                    default:
                                        MessageBox.Show("New switchType found: " + arxForm.acModel.typeSwitch.ToString(), "New Switch", MessageBoxButtons.OK, MessageBoxIcon.Information);
                                        binReadIn.Close();
                                        fileIn.Close();
                                        return;
                                }
                            }
                            else
                            {
                                MessageBox.Show("Error reading model file!", "Model Read Issue", MessageBoxButtons.OK, MessageBoxIcon.Error);
                                binReadIn.Close();
                                fileIn.Close();
                                return;
                            }
                            // Skin blocks: a count, then for each block 17 skipped bytes, the bone
                            // count, 11 skipped bytes and the bone numbers. The bone list is
                            // padded to 256 bytes, so each block spans 286 bytes; 5 bones read 10
                            // bytes and skip 246.
                            i = binReadIn.ReadInt32();
                            arxForm.acModel.skinData = new arxForm.acSkinStruct[i];
                            for (j = 0; j < i; j++)
                            {
                                binReadIn.BaseStream.Position += 17;
                                // In the default unchecked context, the (byte) cast keeps only the
                                // low eight bits. A count of 300 becomes 44, and the padding is
                                // worked out from that cut-down count.
                                arxForm.acModel.skinData[j].boneCount = (byte)(binReadIn.ReadInt16());
                                binReadIn.BaseStream.Position += 11;
                                arxForm.acModel.skinData[j].boneNo = new byte[arxForm.acModel.skinData[j].boneCount];
                                for (int x = 0; x < arxForm.acModel.skinData[j].boneCount; x++)
                                {
                                    arxForm.acModel.skinData[j].boneNo[x] = (byte)(binReadIn.ReadInt16());
                                }
                                binReadIn.BaseStream.Position += 256 - (arxForm.acModel.skinData[j].boneCount * 2);
                            }
                            // After 8 skipped bytes come the float model scale, which replaces the
                            // default 1, and the material count.
                            binReadIn.BaseStream.Position += 8;
                            arxForm.acModel.modelScale = (binReadIn.ReadSingle());
                            arxForm.acModel.materialCount = (binReadIn.ReadInt32());
                            arxForm.acModel.materialId = new string[arxForm.acModel.materialCount];
                            // materials gets one three-slot array per material, left with null
                            // entries here. Each material ID on disk is 2 skipped bytes followed
                            // by 8 bytes.
                            arxForm.materialStruct.materials = new string[arxForm.acModel.materialCount][];
                            for (j = 0; j < arxForm.acModel.materialCount; j++)
                            {
                                arxForm.materialStruct.materials[j] = new string[3];
                                binReadIn.BaseStream.Position += 2;
                                arxForm.acModel.materialId[j] = string.Format("{0:X4}", binReadIn.ReadInt64()).PadLeft(16, '0');
                            }
                            break;
                        }
                    // mdl_s reads modelType right after fileType, without the skipped byte the mdl
                    // path has, and sets softBody to 1.
                    case "mdl_s":                                   // is a SoftBody Model?
                        {
                            arxForm.acModel.modelType = (binReadIn.ReadInt32());
                            arxForm.acModel.softBody = 1;
                            arxForm.acModel.softMesh = new arxForm.acSoftMeshStruct();
                            binReadIn.BaseStream.Position += 2;

                            // Header: 2 skipped bytes, an ID, a type, 2 skipped, an object ID, an
                            // Int32, 1 skipped, a second ID and type, 2 skipped and a second
                            // object ID.
                            arxForm.acModel.softMesh.HeaderId1 = (binReadIn.ReadInt64());
                            arxForm.acModel.softMesh.HeaderType1 = (binReadIn.ReadInt32());
                            binReadIn.BaseStream.Position += 2;
                            arxForm.acModel.softMesh.ObjectId1 = (binReadIn.ReadInt64());
                            arxForm.acModel.softMesh.UnknownInt = (binReadIn.ReadInt32());
                            binReadIn.BaseStream.Position += 1;
                            arxForm.acModel.softMesh.HeaderId2 = (binReadIn.ReadInt64());
                            arxForm.acModel.softMesh.HeaderType2 = (binReadIn.ReadInt32());
                            binReadIn.BaseStream.Position += 2;
                            arxForm.acModel.softMesh.ObjectId2 = (binReadIn.ReadInt64());
                            // Counts 1 to 6 each prefix a byte array copied into ByteBlock1 to
                            // ByteBlock6, and count 7 prefixes bytes that are skipped. A negative
                            // count among the first six makes its allocation throw to the caller.
                            arxForm.acModel.softMesh.Count1 = (binReadIn.ReadInt32());
                            arxForm.acModel.softMesh.ByteBlock1 = new byte[arxForm.acModel.softMesh.Count1];

                            for (i = 0; i < arxForm.acModel.softMesh.Count1; i++)
                            {
                                arxForm.acModel.softMesh.ByteBlock1[i] = (binReadIn.ReadByte());
                            }

                            arxForm.acModel.softMesh.Count2 = (binReadIn.ReadInt32());
                            arxForm.acModel.softMesh.ByteBlock2 = new byte[arxForm.acModel.softMesh.Count2];

                            for (i = 0; i < arxForm.acModel.softMesh.Count2; i++)
                            {
                                arxForm.acModel.softMesh.ByteBlock2[i] = (binReadIn.ReadByte());
                            }

                            arxForm.acModel.softMesh.Count3 = (binReadIn.ReadInt32());
                            arxForm.acModel.softMesh.ByteBlock3 = new byte[arxForm.acModel.softMesh.Count3];

                            for (i = 0; i < arxForm.acModel.softMesh.Count3; i++)
                            {
                                arxForm.acModel.softMesh.ByteBlock3[i] = (binReadIn.ReadByte());
                            }

                            arxForm.acModel.softMesh.Count4 = (binReadIn.ReadInt32());
                            arxForm.acModel.softMesh.ByteBlock4 = new byte[arxForm.acModel.softMesh.Count4];

                            for (i = 0; i < arxForm.acModel.softMesh.Count4; i++)
                            {
                                arxForm.acModel.softMesh.ByteBlock4[i] = (binReadIn.ReadByte());
                            }

                            arxForm.acModel.softMesh.Count5 = (binReadIn.ReadInt32());
                            arxForm.acModel.softMesh.ByteBlock5 = new byte[arxForm.acModel.softMesh.Count5];

                            for (i = 0; i < arxForm.acModel.softMesh.Count5; i++)
                            {
                                arxForm.acModel.softMesh.ByteBlock5[i] = (binReadIn.ReadByte());
                            }

                            arxForm.acModel.softMesh.Count6 = (binReadIn.ReadInt32());
                            arxForm.acModel.softMesh.ByteBlock6 = new byte[arxForm.acModel.softMesh.Count6];

                            for (i = 0; i < arxForm.acModel.softMesh.Count6; i++)
                            {
                                arxForm.acModel.softMesh.ByteBlock6[i] = (binReadIn.ReadByte());
                            }

                            arxForm.acModel.softMesh.Count7 = (binReadIn.ReadInt32());
                            binReadIn.BaseStream.Position += arxForm.acModel.softMesh.Count7;

                            arxForm.acModel.softMesh.Count8 = (binReadIn.ReadInt32());
                            arxForm.acModel.softMesh.UShortArray8 = new ushort[arxForm.acModel.softMesh.Count8];

                            for (i = 0; i < arxForm.acModel.softMesh.Count8; i++)
                            {
                                arxForm.acModel.softMesh.UShortArray8[i] = (binReadIn.ReadUInt16());
                            }

                            // The Vector3 arrays take 12 bytes per element (three floats), the
                            // ushort arrays 2 bytes and Vector2Array16 8 bytes.
                            arxForm.acModel.softMesh.Count9 = (binReadIn.ReadInt32());
                            arxForm.acModel.softMesh.Vector3Array9 = new Vector3[arxForm.acModel.softMesh.Count9];

                            for (i = 0; i < arxForm.acModel.softMesh.Count9; i++)
                            {
                                arxForm.acModel.softMesh.Vector3Array9[i].X = (binReadIn.ReadSingle());
                                arxForm.acModel.softMesh.Vector3Array9[i].Y = (binReadIn.ReadSingle());
                                arxForm.acModel.softMesh.Vector3Array9[i].Z = (binReadIn.ReadSingle());
                            }

                            arxForm.acModel.softMesh.Count10 = (binReadIn.ReadInt32());
                            arxForm.acModel.softMesh.Vector3Array10 = new Vector3[arxForm.acModel.softMesh.Count10];

                            for (i = 0; i < arxForm.acModel.softMesh.Count10; i++)
                            {
                                arxForm.acModel.softMesh.Vector3Array10[i].X = (binReadIn.ReadSingle());
                                arxForm.acModel.softMesh.Vector3Array10[i].Y = (binReadIn.ReadSingle());
                                arxForm.acModel.softMesh.Vector3Array10[i].Z = (binReadIn.ReadSingle());
                            }

                            arxForm.acModel.softMesh.Count11 = (binReadIn.ReadInt32());
                            arxForm.acModel.softMesh.UShortArray11 = new ushort[arxForm.acModel.softMesh.Count11];

                            for (i = 0; i < arxForm.acModel.softMesh.Count11; i++)
                            {
                                arxForm.acModel.softMesh.UShortArray11[i] = (binReadIn.ReadUInt16());
                            }

                            arxForm.acModel.softMesh.Count12 = (binReadIn.ReadInt32());
                            arxForm.acModel.softMesh.SoftMeshExtendedBlocks12 = new arxForm.acSoftMeshBlock31Struct[arxForm.acModel.softMesh.Count12];
                            // vertSpan is set to 37, the size of one block read in the loop below:
                            // 8+4+1+2+1+4+1+2+2+12.
                            arxForm.acModel.softMesh.vertSpan = 37;

                            for (i = 0; i < arxForm.acModel.softMesh.Count12; i++)
                            {
                                arxForm.acModel.softMesh.SoftMeshExtendedBlocks12[i].blockID = (binReadIn.ReadInt64());
                                arxForm.acModel.softMesh.SoftMeshExtendedBlocks12[i].blockType = (binReadIn.ReadInt32());
                                arxForm.acModel.softMesh.SoftMeshExtendedBlocks12[i].unkByte_1 = (binReadIn.ReadByte());
                                arxForm.acModel.softMesh.SoftMeshExtendedBlocks12[i].unkShort_1 = (binReadIn.ReadInt16());
                                arxForm.acModel.softMesh.SoftMeshExtendedBlocks12[i].unkByte_2 = (binReadIn.ReadByte());
                                arxForm.acModel.softMesh.SoftMeshExtendedBlocks12[i].unkFloat_1 = (binReadIn.ReadSingle());
                                arxForm.acModel.softMesh.SoftMeshExtendedBlocks12[i].unkByte_3 = (binReadIn.ReadByte());
                                arxForm.acModel.softMesh.SoftMeshExtendedBlocks12[i].unkUShort_2.X = (binReadIn.ReadUInt16());
                                arxForm.acModel.softMesh.SoftMeshExtendedBlocks12[i].unkUShort_2.Y = (binReadIn.ReadUInt16());
                                arxForm.acModel.softMesh.SoftMeshExtendedBlocks12[i].unkFloat_2.X = (binReadIn.ReadSingle());
                                arxForm.acModel.softMesh.SoftMeshExtendedBlocks12[i].unkFloat_2.Y = (binReadIn.ReadSingle());
                                arxForm.acModel.softMesh.SoftMeshExtendedBlocks12[i].unkFloat_2.Z = (binReadIn.ReadSingle());
                            }

                            arxForm.acModel.softMesh.Count13 = (binReadIn.ReadInt32());
                            // Each header block is 16 bytes: an 8-byte ID, an Int32 type and two
                            // UInt16 values.
                            arxForm.acModel.softMesh.SoftMeshHeaderBlocks = new arxForm.acSoftMeshBlock16Struct[arxForm.acModel.softMesh.Count13];

                            for (i = 0; i < arxForm.acModel.softMesh.Count13; i++)
                            {
                                arxForm.acModel.softMesh.SoftMeshHeaderBlocks[i].blockID = (binReadIn.ReadInt64());
                                arxForm.acModel.softMesh.SoftMeshHeaderBlocks[i].blockType = (binReadIn.ReadInt32());
                                arxForm.acModel.softMesh.SoftMeshHeaderBlocks[i].unkUShort_1.X = (binReadIn.ReadUInt16());
                                arxForm.acModel.softMesh.SoftMeshHeaderBlocks[i].unkUShort_1.Y = (binReadIn.ReadUInt16());
                            }

                            arxForm.acModel.softMesh.Count14 = (binReadIn.ReadInt32());
                            arxForm.acModel.softMesh.UShortArray14 = new ushort[arxForm.acModel.softMesh.Count14];
                        
                            for (i = 0; i < arxForm.acModel.softMesh.Count14; i++)
                            {
                                arxForm.acModel.softMesh.UShortArray14[i] = (binReadIn.ReadUInt16());
                            }

                            arxForm.acModel.softMesh.Count15 = (binReadIn.ReadInt32());
                            arxForm.acModel.softMesh.UShortArray15 = new ushort[arxForm.acModel.softMesh.Count15];
                        
                            for (i = 0; i < arxForm.acModel.softMesh.Count15; i++)
                            {
                                arxForm.acModel.softMesh.UShortArray15[i] = (binReadIn.ReadUInt16());
                            }

                            arxForm.acModel.softMesh.Count16 = (binReadIn.ReadInt32());
                            arxForm.acModel.softMesh.Vector2Array16 = new Vector2[arxForm.acModel.softMesh.Count16];
                        
                            for (i = 0; i < arxForm.acModel.softMesh.Count16; i++)
                            {
                                arxForm.acModel.softMesh.Vector2Array16[i].X = (binReadIn.ReadSingle());
                                arxForm.acModel.softMesh.Vector2Array16[i].Y = (binReadIn.ReadSingle());
                            }

                            arxForm.acModel.softMesh.Count17 = (binReadIn.ReadInt32());
                            arxForm.acModel.softMesh.IntArray17 = new int[arxForm.acModel.softMesh.Count17];

                            for (i = 0; i < arxForm.acModel.softMesh.Count17; i++)
                            {
                                arxForm.acModel.softMesh.IntArray17[i] = (binReadIn.ReadInt32());
                            }

                            // Counts 18 and 19 only raise a notice. No bytes are read for their
                            // contents, so the closing fields are read straight after the two
                            // counts.
                            arxForm.acModel.softMesh.Count18 = (binReadIn.ReadInt32());

                            if (arxForm.acModel.softMesh.Count18 > 0)
                            {
                                MessageBox.Show("Count 18 greater than zero!", "Warning", MessageBoxButtons.OK, MessageBoxIcon.Information);
                            }

                            arxForm.acModel.softMesh.Count19 = (binReadIn.ReadInt32());

                            if (arxForm.acModel.softMesh.Count19 > 0)
                            {
                                MessageBox.Show("Count 19 greater than zero!", "Warning", MessageBoxButtons.OK, MessageBoxIcon.Information);
                            }

                            // The record ends with 1 skipped byte, a third object ID and 1 more
                            // skipped byte.
                            binReadIn.BaseStream.Position += 1;
                            arxForm.acModel.softMesh.ObjectId3 = (binReadIn.ReadInt64());
                            binReadIn.BaseStream.Position += 1;
                            break;
                        }
                    // Other types read nothing beyond the shared fileID and fileType.
                    default:
                        {
                            break;
                        }
                }
            }
            finally
            {
                binReadIn.Close();
                fileIn.Close();
            }
        }

        /// <summary>
        /// Reads a skeleton record into arxForm.skeletonStruct. It first finds each bone by
        /// scanning forward for the bone marker, then reads each bone from the position it found.
        /// No exception is caught: a failed scan runs to the end of the stream and throws to the
        /// caller, after the file is closed.
        /// </summary>
        internal static void readSkeleton(TreeNode tNode)
        {
            byte skipByte;
            Int32 boneCount;
            Int64 pos;
            Int64[] bonePointers;
            string signature, blockType, inFile, ext;
            String[] strA = new string[] { "," };

            ext = common.returnExtension(tNode);
            TreeNode rootNode = common.returnRoot(tNode);
            inFile = arxForm.tempDir + "\\" + tNode.Parent.Parent.Parent.Text + "\\" + tNode.Parent.Parent.Text + "." + ext;
            String[] strings = tNode.Tag.ToString().Split(strA, StringSplitOptions.None);
            pos = Convert.ToInt64(strings[2]);
            FileStream fileIn = new FileStream(inFile, FileMode.Open, FileAccess.Read, FileShare.None);
            BinaryReader binReadIn = new BinaryReader(fileIn);
            try
            {

                // The bone count sits 19 bytes into the record, and the marker search starts right
                // after it.
                binReadIn.BaseStream.Position = pos + 19;
                boneCount = (binReadIn.ReadInt32());
                // skeletonStruct is replaced on each call and sized by the bone count, so a
                // negative count throws to the caller.
                arxForm.skeletonStruct = new arxForm.acSkeletonStruct[boneCount];
                bonePointers = new Int64[boneCount];
                for (Int32 i = 0; i < boneCount; i++)
                {
                    // Each ReadInt32 moves 4 bytes and the step back moves 3, a net of 1, so every
                    // byte offset is tested. A marker at 4100 matches with the position at 4104,
                    // which gives a bone pointer of 4092, 8 bytes before the marker. The next
                    // search resumes there, so bones are found in file order.
                    signature = string.Format("{0:X4}", binReadIn.ReadInt32()).PadLeft(8, '0');
                    while (signature != "95741049")
                    {
                        binReadIn.BaseStream.Position -= 3;
                        signature = string.Format("{0:X4}", binReadIn.ReadInt32()).PadLeft(8, '0');
                    }
                    bonePointers[i] = (binReadIn.BaseStream.Position - 12);
                }

                Int32 boneIndex = 0;
                foreach (Int64 bonePointer in bonePointers)
                {
                    // Bone layout from the pointer: an Int32 bone ID, 4 skipped bytes, the block
                    // type at pointer+8 (where the scan found the marker), and linkTo at
                    // pointer+12.
                    binReadIn.BaseStream.Position = bonePointer;
                    arxForm.skeletonStruct[boneIndex].boneID = string.Format("{0:X4}", binReadIn.ReadInt32()).PadLeft(8, '0');
                    binReadIn.BaseStream.Position += 4;
                    blockType = string.Format("{0:X4}", binReadIn.ReadInt32()).PadLeft(8, '0');
                    arxForm.skeletonStruct[boneIndex].linkTo = string.Format("{0:X4}", binReadIn.ReadInt32()).PadLeft(8, '0');
                    if (blockType == "95741049")
                    {
                        skipByte = (binReadIn.ReadByte());
                        // A flag byte of 3 marks a bone with no parent. Otherwise the parent is an
                        // Int32 followed by 4 skipped bytes. A second flag of 2 adds 8 skipped
                        // bytes before the 64-byte matrix.
                        if (skipByte == 3)
                        {
                            arxForm.skeletonStruct[boneIndex].parent = "ROOT";
                        }
                        else
                        {
                            arxForm.skeletonStruct[boneIndex].parent = string.Format("{0:X4}", binReadIn.ReadInt32()).PadLeft(8, '0');
                            binReadIn.BaseStream.Position += 4;
                        }
                        skipByte = (binReadIn.ReadByte());
                        if (skipByte == 2)
                        {
                            binReadIn.BaseStream.Position += 8;
                        }
                        // Unlike the bones in readModel, these matrices are kept as read, with no
                        // inversion.
                        arxForm.skeletonStruct[boneIndex].boneMatrix.M11 = (binReadIn.ReadSingle());
                        arxForm.skeletonStruct[boneIndex].boneMatrix.M12 = (binReadIn.ReadSingle());
                        arxForm.skeletonStruct[boneIndex].boneMatrix.M13 = (binReadIn.ReadSingle());
                        arxForm.skeletonStruct[boneIndex].boneMatrix.M14 = (binReadIn.ReadSingle());
                        arxForm.skeletonStruct[boneIndex].boneMatrix.M21 = (binReadIn.ReadSingle());
                        arxForm.skeletonStruct[boneIndex].boneMatrix.M22 = (binReadIn.ReadSingle());
                        arxForm.skeletonStruct[boneIndex].boneMatrix.M23 = (binReadIn.ReadSingle());
                        arxForm.skeletonStruct[boneIndex].boneMatrix.M24 = (binReadIn.ReadSingle());
                        arxForm.skeletonStruct[boneIndex].boneMatrix.M31 = (binReadIn.ReadSingle());
                        arxForm.skeletonStruct[boneIndex].boneMatrix.M32 = (binReadIn.ReadSingle());
                        arxForm.skeletonStruct[boneIndex].boneMatrix.M33 = (binReadIn.ReadSingle());
                        arxForm.skeletonStruct[boneIndex].boneMatrix.M34 = (binReadIn.ReadSingle());
                        arxForm.skeletonStruct[boneIndex].boneMatrix.M41 = (binReadIn.ReadSingle());
                        arxForm.skeletonStruct[boneIndex].boneMatrix.M42 = (binReadIn.ReadSingle());
                        arxForm.skeletonStruct[boneIndex].boneMatrix.M43 = (binReadIn.ReadSingle());
                        arxForm.skeletonStruct[boneIndex].boneMatrix.M44 = (binReadIn.ReadSingle());
                    }
                    else
                    {
                        // The message shows the stream position minus 4, and the loop stops, so
                        // later skeletonStruct entries keep their defaults.
                        MessageBox.Show("Skeleton error at " + (binReadIn.BaseStream.Position - 4), "Skeleton Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        break;
                    }
                    boneIndex++;
                }
            }
            finally
            {
                binReadIn.Close();
                fileIn.Close();
            }
        }
    }
}
