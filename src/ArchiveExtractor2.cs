/*
 * Reads the binary containers and resources of an archive browser: readForge indexes a container
 * whose null-terminated signature reads "scimitar", expandDatafile decompresses a chunked datafile
 * into an .acs file under arxForm.tempDir, and readDatafile lists that file's entries. The
 * resource readers take a TreeNode, rebuild the expanded file's path from the Text of the node's
 * ancestors and from its comma-separated Tag, then seek to fixed offsets to parse textures,
 * materials, models or skeletons. Results go to static arxForm fields or to files in the temp
 * folder. findMaterial chains into createDDS, which may call findTopMip, which can expand and read
 * another datafile and then retry.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Windows.Forms;
using System.Diagnostics;
using System.Threading;
using ArchiveX;
using Microsoft.DirectX;

namespace ARchive_neXt
{
    /// <summary>
    /// Has no fields of its own. Each reader replaces or overwrites an arxForm static such as
    /// fileStructs, dataStructs, matStruct, acModel or skeletonStruct, so a new call discards the
    /// previous result rather than adding to it.
    /// </summary>
    class ArchiveExtractor2
    {
        /// <summary>
        /// Builds a .DDS file for an image entry and returns its path, or an empty string if
        /// reading the source failed. It reads width, height, a format code, the mip count and the
        /// pixel bytes from the expanded datafile, and writes them after a 128-byte DDS magic and
        /// header. For format code 8 it also runs texconv to make a dx9_ copy, and that copy's path
        /// is returned instead. On success the node's Tag is rewritten to point at the new file.
        /// </summary>
        internal static string createDDS(TreeNode tNode)
        {
            bool errFound = false;
            bool topMip = false;
            byte[] imgData = new byte[0];
            byte[] imgTop = new byte[0];
            int width = 0;
            int height = 0;
            int fourCC = 0;
            int mipCount = 0;
            int imgBytes = 0;
            Int64 imgFilePos = 0;

            string dFileExt = "";
            string datafile = "";
            string datPath = "";
            string texPath = "";
            string[] dxtType = { "D", "X" };

            string[] tagSeparator = { "," };
            string[] acTag;

            string[] ddsHeader = { "D", "D", "S", " " };

            TreeNode tRoot = common.returnRoot(tNode);
            dFileExt = common.returnExtension(tNode);
            acTag = tNode.Tag.ToString().Split(tagSeparator, StringSplitOptions.None);
            // The expanded datafile sits at tempDir\<great-grandparent Text>\<grandparent
            // Text>.<ext>. The texture is written beside it under the node's Text, with the second
            // Tag field as its extension; e.g. Tag "a,DDS,5000" and Text "Rock" give …\Rock.DDS.
            datPath = arxForm.tempDir + "\\" + tNode.Parent.Parent.Parent.Text + "\\" + tNode.Parent.Parent.Text + "." + dFileExt;
            texPath = arxForm.tempDir + "\\" + tNode.Parent.Parent.Parent.Text + "\\" + tNode.Text + "." + acTag[1];
            // The third Tag field is the entry's offset, and the image fields start 15 bytes after
            // it. With an offset of 5000, width is read at 5015, height at 5019, the format code
            // at 5027, the mip count at 5039, the other-datafile ID at 5055, the byte count at
            // 5124 and the pixel data from 5128.
            imgFilePos = Convert.ToInt64(acTag[2]) + 15;
            // Throws IOException before any file is opened if the output path resolves outside the
            // temp folder. This call is outside the try, so the exception reaches the caller
            // instead of a message box.
            requireInTempDir(texPath);

            // FileShare.None makes this open fail with IOException while any other stream still
            // holds the datafile. The open is also outside the try.
            FileStream imgStream = new FileStream(datPath, FileMode.Open, FileAccess.Read, FileShare.None);
            BinaryReader imgReader = new BinaryReader(imgStream);
            try
            {
                imgReader.BaseStream.Position = imgFilePos;
                width = imgReader.ReadInt32();
                height = imgReader.ReadInt32();
                imgReader.BaseStream.Position += 4;
                fourCC = imgReader.ReadInt32();
                imgReader.BaseStream.Position += 8;
                mipCount = imgReader.ReadInt32();
                imgReader.BaseStream.Position += 12;
                // The 8-byte ID is formatted as at least eight uppercase hex digits and
                // left-padded to sixteen, so 0x1A2B becomes "0000000000001A2B". A negative value
                // already gives sixteen digits.
                datafile = string.Format("{0,8:X8}", imgReader.ReadInt64()).PadLeft(16, '0');
                imgReader.BaseStream.Position += 61;
                imgBytes = imgReader.ReadInt32();
                imgData = imgReader.ReadBytes(imgBytes);
                // Extra bytes are fetched only when the ID differs from sixteen zeros. imgBytes
                // then grows by their length so the header's size field covers both parts, and
                // topMip makes the writer emit them before imgData.
                if (datafile != "0000000000000000")
                {                                    // Find the top mip in another datafile
                    imgTop = findTopMip(datafile, tNode);
                    imgBytes = imgBytes + imgTop.Length;
                    topMip = true;
                }
            }
            catch (Exception errReadImg)
            {
                // errFound skips the whole write stage and makes the method return an empty
                // string, so any values read so far are discarded.
                errFound = true;
                MessageBox.Show("Error reading the image file!\n\n" + errReadImg.Message + "\n\n" + errReadImg.StackTrace, "Image Read Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            // Both are closed before the output file is created, whether reading succeeded or not.
            imgReader.Close();
            imgStream.Close();

            if (!errFound)
            {                                            // Create new DDS images
                // FileMode.Create truncates an existing file of the same name, so re-extracting a
                // texture replaces the earlier output.
                FileStream texStream = new FileStream(texPath, FileMode.Create, FileAccess.Write, FileShare.None);
                BinaryWriter texWriter = new BinaryWriter(texStream);

                try
                {
                    // Each char goes through the writer's default UTF-8 encoding at one byte per
                    // ASCII character, giving the four-byte magic that precedes the 124-byte
                    // header.
                    for (int i = 0; i < ddsHeader.Length; i++)
                    {                                        // Create DDS Image File
                        texWriter.Write(Convert.ToChar(ddsHeader[i]));
                    }

                    // The header fields follow the DDS layout in order: size (124), flags, height,
                    // width, linear size, depth, mip count, eleven reserved ints, a 32-byte pixel
                    // format, caps and four zero ints. That is 7×4 + 44 + 32 + 4 + 16 = 124 bytes.
                    texWriter.Write(124);
                    texWriter.Write(659463);
                    texWriter.Write(height);
                    texWriter.Write(width);
                    // Written as the linear size; when a top mip was found, this count already
                    // includes its bytes.
                    texWriter.Write(imgBytes);
                    texWriter.Write(0);              // Depth
                    texWriter.Write(mipCount);

                    // Eleven zero ints fill the reserved area, 44 bytes. Changing the count would
                    // shift every later field.
                    for (int i = 0; i < 11; i++)
                    {
                        texWriter.Write(0);
                    }

                    // Starts the 32-byte pixel format: its size, a flags value, four format chars,
                    // then five zero ints (4 + 4 + 4 + 20 = 32).
                    texWriter.Write(32);
                    // Format codes 0 and 7 get the flags value 64, and every other code gets 4.
                    // The four chars that follow are written in both cases.
                    switch (fourCC)
                    {
                        case 0:
                        case 7:                            // Checks for type of DXT compression
                            texWriter.Write(64);
                            break;
                        default:
                            texWriter.Write(4);
                            break;
                    }

                    // The header stays 124 bytes only if returnDXT yields exactly four
                    // one-character strings. Convert.ToChar throws FormatException for a string of
                    // any other length, and the catch below reports it.
                    dxtType = common.returnDXT(fourCC);
                    for (int i = 0; i < dxtType.Length; i++)
                    {
                        texWriter.Write(Convert.ToChar(dxtType[i]));
                    }

                    for (int i = 0; i < 5; i++)
                    {
                        texWriter.Write(0);
                    }

                    // A fixed caps value follows, then four zero ints close the 124-byte header.
                    texWriter.Write(4198408);

                    for (int i = 0; i < 4; i++)
                    {
                        texWriter.Write(0);
                    }

                    // For format code 8, five more ints (20 bytes) are written right after the 128
                    // bytes of magic and header, so the pixel data then starts at byte 148 instead
                    // of 128.
                    switch (fourCC) // Special header for detailmaps
                    {
                        case 8:
                            texWriter.Write(98);
                            texWriter.Write(3);
                            texWriter.Write(0);
                            texWriter.Write(1);
                            texWriter.Write(0);
                            break;
                    }

                    // The bytes from the other datafile go first and this entry's own bytes
                    // follow, in one run with no padding between them.
                    if (topMip)
                    {
                        texWriter.Write(imgTop);
                    }

                    texWriter.Write(imgData);
                }
                catch (Exception errWriteImg)
                {
                    // A write failure only shows a message. errFound stays false, so the method
                    // still rewrites the Tag and returns the path of the partly written file.
                    MessageBox.Show("Error writing the image file!\n\n" + errWriteImg.Message + "\n\n" + errWriteImg.StackTrace, "Image Write Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                // The writer and stream are closed here, before texconv runs, so the converter can
                // open the finished file.
                texWriter.Flush();
                texWriter.Close();
                texStream.Close();

                    // Convert any version 8 detailmaps to be upward compatible with newer games by conversion to version 9
                if (fourCC == 8)
                {
                    // texconv.exe is looked up beside the application's executable. Process.Start
                    // is outside any try, so a missing tool throws to the caller.
                    string texConv = Application.StartupPath + "\\" + "texconv.exe";
                    string texArgs = "";
                    string texOptFlags = "-fl 9.1 -px ";
                    string texOptPrefix = "";
                    string texOptSource = " -f BC3_UNORM \"" + texPath + "\"";
                    // The -px value is the quoted temp subfolder plus "dx9_". With the source
                    // "…\Forge\Rock.DDS", the new texPath below becomes "…\Forge\dx9_Rock.DDS",
                    // and that name is returned and stored in the Tag.
                    texOptPrefix = "\"" + arxForm.tempDir + "\\" + tNode.Parent.Parent.Parent.Text + "\\" + "dx9_\"";
                    texPath = arxForm.tempDir + "\\" + tNode.Parent.Parent.Parent.Text + "\\" + "dx9_" + tNode.Text + "." + acTag[1];
                    // The new path is checked against the temp folder as well, before the
                    // converter is started.
                    requireInTempDir(texPath);
                    texArgs = texOptFlags + texOptPrefix + texOptSource;
                    // WaitForExit blocks the calling thread until the converter ends, so the path
                    // is handed back only after it has finished.
                    using (Process p = Process.Start(texConv, texArgs)) p.WaitForExit();
                }
            }
            // Read failures end here with an empty string and leave the node untouched.
            // findMaterial passes that empty string back in its result.
            if (errFound) return "";
            // The old Tag is kept in ImageKey before Tag becomes "<parent Name>,<output path>".
            // Code that reads the second Tag field afterwards gets the path, not the extension.
            tNode.ImageKey = tNode.Tag.ToString();
            tNode.Tag = tNode.Parent.Name + "," + texPath;
            return texPath;
        }

        /// <summary>
        /// Extracts an image entry as raw bytes. At offset +39 it reads a 4-byte length and copies
        /// that many bytes to a file named after the node, adding no header. It then swaps the Tag
        /// the same way createDDS does and returns the path.
        /// </summary>
        internal static string createTGA(TreeNode tNode)
        {
            bool errFound = false;
            byte[] imgData = new byte[0];
            int imgBytes = 0;
            long imgFilePos = 0;

            string dFileExt = "";
            string datPath = "";
            string texPath = "";

            string[] tagSeparator = { "," };
            string[] acTag;

            dFileExt = common.returnExtension(tNode);
            TreeNode tRoot = common.returnRoot(tNode);
            acTag = tNode.Tag.ToString().Split(tagSeparator, StringSplitOptions.None);
            datPath = arxForm.tempDir + "\\" + tNode.Parent.Parent.Parent.Text + "\\" + tNode.Parent.Parent.Text + "." + dFileExt;
            texPath = arxForm.tempDir + "\\" + tNode.Parent.Parent.Parent.Text + "\\" + tNode.Text + "." + acTag[1];
            // With an entry offset of 5000, the length is read at 5039 and the data starts at
            // 5043.
            imgFilePos = Convert.ToInt64(acTag[2]) + 39;
            requireInTempDir(texPath);

            FileStream imgStream = new FileStream(datPath, FileMode.Open, FileAccess.Read, FileShare.None);
            BinaryReader imgReader = new BinaryReader(imgStream);
            // There is no catch here. A read error closes the file in finally and propagates to
            // the caller before anything is written.
            try
            {
                imgReader.BaseStream.Position = imgFilePos;
                imgBytes = imgReader.ReadInt32();
                imgData = imgReader.ReadBytes(imgBytes);
            }
            finally
            {
                imgReader.Close();
                imgStream.Close();
            }

            if (!errFound)
            {
                FileStream texStream = new FileStream(texPath, FileMode.Create, FileAccess.Write, FileShare.None);
                BinaryWriter texWriter = new BinaryWriter(texStream);

                try
                {
                    // If fewer bytes were available than the stated length, ReadBytes returned a
                    // shorter array and only those bytes are written.
                    texWriter.Write(imgData);
                }
                catch (Exception errWriteImg)
                {
                    MessageBox.Show("Error writing the image file!\n\n" + errWriteImg.Message + "\n\n" + errWriteImg.StackTrace, "Image Write Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                texWriter.Flush();
                texWriter.Close();
                texStream.Close();
            }

            // This runs even after a write error, because that catch only shows a message.
            tNode.ImageKey = tNode.Tag.ToString();
            tNode.Tag = tNode.Parent.Name + "," + texPath;
            return texPath;
        }

        /// <summary>
        /// Decompresses the datafile that starts at the offset in the node's first Tag field,
        /// inside the container at strPath. It walks a chain of chunks, each introduced by the same
        /// 8-byte signature, and appends every chunk's output to tempDir\&lt;parent
        /// Text&gt;\&lt;name&gt;.acs. On success the node gets Name "acs" and Tag 0, and loses its
        /// first child.
        /// </summary>
        internal static void expandDatafile(string strPath, TreeNode tNode)
        {
            Archive_XLZO lzo = new Archive_XLZO();
            int pgRef;
            Int64 filePos;
            string fileName = "";
            string signature = "";
            string strFilePath = "";
            FileStream strmSection = null;

            string[] tagSeparator = {","};
            string[] acTag = tNode.Tag.ToString().Split(tagSeparator, StringSplitOptions.None);

            // The first Tag field is the start offset and the third is the length. The loop stops
            // once the position reaches their sum.
            filePos = Convert.ToInt64(acTag[0]);
            // FileShare.Read lets other readers keep the container open, unlike the readers here
            // that open expanded files with FileShare.None.
            FileStream strmDatafile = new FileStream(strPath, FileMode.Open, FileAccess.Read, FileShare.Read);
            BinaryReader rdrDatafile = new BinaryReader(strmDatafile);

            // When preLoad is set, every call on the wait dialog is skipped.
            if (!arxForm.preLoad) { arxWaiting.updateMessageLabel("Decompressing datafile ..."); }
            try
            {
                rdrDatafile.BaseStream.Position = filePos;
                // Formatted the same way as IDs elsewhere, as at least eight hex digits padded to
                // sixteen, then compared as a string with the expected signature.
                signature = string.Format("{0,8:X8}", rdrDatafile.ReadInt64()).PadLeft(16, '0');
                if (signature != "1004FA9957FBAA33")
                {
                    // Close is run through Invoke on the dialog's own thread. The dialog is then
                    // disposed and the static cleared, so later checks see null.
                    if (!arxForm.preLoad) { arxForm.waitForm.Invoke(new Action(arxForm.waitForm.Close)); arxForm.waitForm.Dispose(); arxForm.waitForm = null; }
                    rdrDatafile.Close();
                    strmDatafile.Close();
                    MessageBox.Show("This is not a compressed DATAFILE, and its contents are unknown.", "Not a Compressed DATAFILE", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    return;
                }
                // Example: for Tag "4096,x,20000", chunks are read while the position is below
                // 24096 and the last signature read matches. Any other 8 bytes after a chunk also
                // end the loop.
                while ((signature == "1004FA9957FBAA33") && (rdrDatafile.BaseStream.Position < Convert.ToInt64(acTag[0]) + Convert.ToInt64(acTag[2])))
                {
                    // The chunk header after the signature is 11 bytes: 2 skipped bytes, a
                    // compression type byte, two 16-bit lengths and a 32-bit fragment count.
                    rdrDatafile.BaseStream.Position += 2;
                    byte compressionType = rdrDatafile.ReadByte();
                    short inLength = rdrDatafile.ReadInt16();
                    short outLength = rdrDatafile.ReadInt16();
                    int fragCount = rdrDatafile.ReadInt32();

                    // The size table has one 8-byte row per fragment: output size, 2 skipped
                    // bytes, input size, 2 skipped bytes. The sizes are unsigned 16-bit, so one
                    // fragment holds at most 65535 bytes in either form.
                    ushort[] fragInSize = new ushort[fragCount];
                    ushort[] fragOutSize = new ushort[fragCount];
                    for (int i = 0; i < fragCount; i++)
                    {
                        fragOutSize[i] = rdrDatafile.ReadUInt16();
                        rdrDatafile.BaseStream.Position += 2;
                        fragInSize[i] = rdrDatafile.ReadUInt16();
                        rdrDatafile.BaseStream.Position += 2;
                    }
                    // fileName keeps its value between chunks. It is derived from the node's Text
                    // on the first chunk and passed through returnFilename again for each later
                    // chunk.
                    if (fileName == "")
                    {
                        fileName = tNode.Text;
                    }
                    fileName = common.returnFilename(fileName);
                    strFilePath = arxForm.tempDir + "\\" + tNode.Parent.Text + "\\" + fileName + ".acs";
                    // Both the folder and the file path are checked against the temp folder. An
                    // IOException here is caught below and reported like any other expansion
                    // error.
                    requireInTempDir(arxForm.tempDir + "\\" + tNode.Parent.Text + "\\");
                    requireInTempDir(strFilePath);
                    // Created only when missing; CreateDirectory also builds any missing parent
                    // folders.
                    if (!Directory.Exists(arxForm.tempDir + "\\" + tNode.Parent.Text))
                    {
                        Directory.CreateDirectory(arxForm.tempDir + "\\" + tNode.Parent.Text);
                    }

                    pgRef = 0;
                    // FileMode.Append adds each chunk after the previous one. An .acs file of the
                    // same name left by an earlier expansion is extended, not replaced.
                    strmSection = new FileStream(strFilePath, FileMode.Append, FileAccess.Write, FileShare.None);
                    BinaryWriter wrtrSection = new BinaryWriter(strmSection);
                    for (int i = 0; i < fragCount; i++)
                    {    
                        byte[] fragOutData;
                        // Each fragment body is preceded by a 4-byte value, which is read to step
                        // past it.
                        int fragSizeCheck = rdrDatafile.ReadInt32();
                        byte[] fragInData = rdrDatafile.ReadBytes(fragInSize[i]);
                        // Equal input and output sizes mark a stored fragment, which is copied as
                        // it is. Otherwise lzo.Decompress gets the chunk's compression type, the
                        // packed bytes and the expected output size.
                        if (fragInSize[i] == fragOutSize[i])
                        {
                            fragOutData = fragInData;
                        }
                        else
                        {
                            fragOutData = lzo.Decompress(compressionType, fragInData, fragOutSize[i]);
                        }
                        wrtrSection.Write(fragOutData);
                        // Progress is pushed every pgRefresh fragments, never on the last one,
                        // scaled to 0–360. With 200 fragments and pgRefresh 50, the updates are
                        // 90, 180 and 270.
                        if (arxForm.pgMeter)
                        {
                            pgRef++;
                            if (pgRef == arxForm.pgRefresh && (i + 1) != fragCount)
                            {
                                int pgCount = (int)(((double)(i + 1) / (double)fragCount) * 360 );
                                if (arxForm.waitForm != null) { arxWaiting.updateProgress(pgCount);}
                                pgRef = 0;
                            }
                        }
                    }
                    // The 8 bytes after the last fragment are read as the next chunk's signature
                    // before the loop condition is tested again.
                    signature = Convert.ToString(string.Format("{0,8:X8}", rdrDatafile.ReadInt64())).PadLeft(16, '0');
                    wrtrSection.Flush();
                    wrtrSection.Close();
                    strmSection.Close();
                }
                // Reached only when no exception occurred. RemoveAt(0) needs the node to have at
                // least one child; otherwise it throws and the catch below reports it.
                tNode.Tag = 0;
                tNode.Name = "acs";
                tNode.Nodes.RemoveAt(0);
            }
            catch (Exception errDF)
            {
                if (strmSection != null) { strmSection.Close(); }    // Output of a section that failed midway
                MessageBox.Show("Error expanding DATAFILE\n\n" + errDF.Message + "\n\n" + errDF.StackTrace, "DATAFILE Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            // Reached after success or after a caught error. The early return on a bad signature
            // closes these itself first.
            rdrDatafile.Close();
            strmDatafile.Close();
        }

        /// <summary>
        /// Throws IOException unless path, once made absolute and normalised by Path.GetFullPath,
        /// starts with the temp folder's own full path. The comparison ignores case.
        /// </summary>
        private static void requireInTempDir(string path)
        {
            // The trailing backslash keeps a sibling folder such as "C:\tmp2\x" from matching a
            // temp folder "C:\tmp".
            string baseDir = Path.GetFullPath(arxForm.tempDir + "\\");
            string fullPath = Path.GetFullPath(path);
            // Example: with temp folder C:\tmp, "C:\tmp\Forge\..\..\x.dds" resolves to "C:\x.dds"
            // and throws, while "C:\tmp\Forge\Rock.dds" passes.
            if (!fullPath.StartsWith(baseDir, StringComparison.OrdinalIgnoreCase))
            {
                throw new IOException("Output path is outside the temporary folder: " + path);
            }
        }

        /// <summary>
        /// Returns three texture file paths for a material, with "NULL" in any slot that has no
        /// texture. It reads an ID at offset +27 of the entry and finds the tree node keyed by that
        /// ID under the grandparent. From that node's data it reads three more IDs and maps each to
        /// a node anywhere in the tree. It then makes sure a .DDS exists for each one, extracting
        /// it with createDDS when the file is absent.
        /// </summary>
        internal static string[] findMaterial(TreeNode tNode)
        {
            Int64 filePos;
            string matPath, datPath, datafile, fileExt;
            string[] matRefs = {"NULL", "NULL", "NULL"};
            string[] tagSeparator = { "," };
            TreeNode[] matNode;
            TreeNode[] imgNode = new TreeNode[3];
            string[] acTag;

            fileExt = common.returnExtension(tNode);

            TreeNode tRoot = common.returnRoot(tNode);
            acTag = tNode.Tag.ToString().Split(tagSeparator, StringSplitOptions.None);
            datPath = arxForm.tempDir + "\\" + tNode.Parent.Parent.Parent.Text + "\\" + tNode.Parent.Parent.Text + "." + fileExt;
            filePos = Convert.ToInt64(acTag[2]) + 27;

            FileStream datStream = new FileStream(datPath, FileMode.Open, FileAccess.Read, FileShare.None);
            BinaryReader datReader = new BinaryReader(datStream);
            try
            {
                datReader.BaseStream.Position = filePos;
                // X4 gives at least four hex digits, which are then padded to sixteen. The result
                // is used as a TreeNode key, so it has to match the Name keys given to nodes
                // elsewhere.
                datafile = string.Format("{0,4:X4}", datReader.ReadInt64()).PadLeft(16, '0');
                // Nodes.Find with true searches all descendants of the grandparent by Name key and
                // returns every match; only the first match is used.
                matNode = tNode.Parent.Parent.Nodes.Find(datafile, true);
                // With no match, all three slots stay "NULL" and the method returns them without
                // touching any file.
                if (matNode.Length != 0)
                {
                    // The matched node's Text is left in arxForm.arxTexSetName.
                    arxForm.arxTexSetName = matNode[0].Text;
                    acTag = matNode[0].Tag.ToString().Split(tagSeparator, StringSplitOptions.None);
                    // The matched node's own third Tag field plus 17 is applied to the reader that
                    // is still open on tNode's datafile.
                    filePos = Convert.ToInt64(acTag[2]) + 17;
                    datReader.BaseStream.Position = filePos;

                    // Three 8-byte IDs, each followed by 2 skipped bytes, so they sit 10 bytes
                    // apart. With an offset of 5000 they are read at 5017, 5027 and 5037.
                    for (int i = 0; i < 3; i++)
                    {
                        matRefs[i] = string.Format("{0,4:X4}", datReader.ReadInt64()).PadLeft(16, '0');
                        datReader.BaseStream.Position += 2;
                    }

                    for (int i = 0; i < 3; i++)
                    {
                        if (matRefs[i] != "00000000" && matRefs[i] != "NULL")
                        {
                            // Each ID is looked up across the whole tree from the root. A hit
                            // stores the node's Text in the slot and keeps the node for
                            // extraction; a miss stores "NULL".
                            matNode = tRoot.Nodes.Find(matRefs[i], true);
                            if (matNode.Length != 0)
                            {
                                matNode = tRoot.Nodes.Find(matRefs[i], true);
                                if (matNode.Length != 0)
                                {
                                    matRefs[i] = matNode[0].Text;
                                    imgNode[i] = matNode[0];
                                }
                                else
                                {
                                    matRefs[i] = "NULL";
                                }
                            }
                            else
                            {
                                matRefs[i] = "NULL";
                            }
                        }
                    }
                }
            }
            finally
            {
                datReader.Close();
                datStream.Close();
            }

            // Extraction runs only after the finally has closed datStream, because createDDS opens
            // datafiles with FileShare.None and would fail on a file this method still held open.
            for (int i = 0; i < 3; i++)
            {
                if (matRefs[i] != "NULL" && matRefs[i] != "00000000")
                {
                    // The expected .DDS path is built from the texture node's great-grandparent
                    // and the slot's Text. An existing file is reused without being extracted
                    // again.
                    matPath = arxForm.tempDir + "\\" + imgNode[i].Parent.Parent.Parent.Text + "\\" + matRefs[i] + ".DDS";
                    if (!File.Exists(matPath))
                    {
                        // createDDS returns "" when reading fails, so a slot can come back empty
                        // rather than "NULL".
                        matRefs[i] = createDDS(imgNode[i]);
                    }
                    else
                    {
                        matRefs[i] = matPath;
                    }
                }
            }
            // Each slot holds a full file path, "NULL", or an empty string from a failed
            // extraction.
            return matRefs;
        }

        /// <summary>
        /// Returns the bytes stored for the entry whose tree key is imgTopMip, or an empty array
        /// when none can be found. If the key is not in the tree yet, it looks for a node named
        /// "&lt;tNode Text&gt;_TopMip" among the children of tNode's great-grandparent. It then
        /// expands that datafile, reads it, calls arxPopData on the node, and tries the lookup
        /// again.
        /// </summary>
        private static byte[] findTopMip(string imgTopMip, TreeNode tNode)
        {
            byte[] imgData = new byte[0];
            int imgBytes;
            long imgFilePos;
            string datafile = "";
            string datPath = "";
            string dFileExt = "";
            string[] tagSeparator = { "," };
            string[] acTag;

            dFileExt = common.returnExtension(tNode);
            TreeNode tRoot = common.returnRoot(tNode);        // Find node containing datafile from parent datafile
            // Find searches every level below the root by Name key.
            TreeNode[] imgNode = tRoot.Nodes.Find(imgTopMip, true);
            if (imgNode.Length != 0)
            {
                datPath = arxForm.tempDir + "\\" + imgNode[0].Parent.Parent.Parent.Text + "\\" + imgNode[0].Parent.Parent.Text + "." + dFileExt;
                acTag = imgNode[0].Tag.ToString().Split(tagSeparator, StringSplitOptions.None);
                // Here the length sits right at offset +15, unlike createDDS, where +15 is where
                // the width starts.
                imgFilePos = Convert.ToInt64(acTag[2]) + 15;

                FileStream imgStream = new FileStream(datPath, FileMode.Open, FileAccess.Read, FileShare.None);
                BinaryReader imgReader = new BinaryReader(imgStream);
                try
                {
                    imgReader.BaseStream.Position = imgFilePos;
                    // The length prefix decides how many bytes are returned; ReadBytes gives fewer
                    // if the file ends first.
                    imgBytes = imgReader.ReadInt32();
                    imgData = imgReader.ReadBytes(imgBytes);

                    // Skips 1 byte after the data and reads one more 8-byte ID into datafile.
                    imgReader.BaseStream.Position += 1;
                    datafile = string.Format("{0,4:X4}", imgReader.ReadInt64()).PadLeft(16, '0');
                }
                finally
                {
                    imgReader.Close();
                    imgStream.Close();
                }
            }
            else
            {
                // Only the direct children of tNode's great-grandparent are scanned, with an exact
                // Text match, e.g. "Rock_TopMip" for a node whose Text is "Rock".
                imgNode = tNode.Parent.Parent.Parent.Nodes.Cast<TreeNode>().Where(r => r.Text == tNode.Text + "_TopMip").ToArray();
                if (imgNode.Length != 0)
                {
                    // The candidate's parent Name is passed as the container path and the
                    // candidate itself as the entry to expand, so the .acs is written to
                    // tempDir\<parent Text>.
                    expandDatafile(imgNode[0].Parent.Name, imgNode[0]);
                    // The expanded file name pairs the candidate's Text with the extension taken
                    // from tNode, not from the candidate.
                    datPath = arxForm.tempDir + "\\" + imgNode[0].Parent.Text + "\\" + imgNode[0].Text + "." + dFileExt;
                    readDatafile(datPath, imgNode[0]);
                    arxForm.arxPopData(imgNode[0]);
                    // The retry repeats the keyed search from the start. It finds data only if a
                    // node keyed imgTopMip is now in the tree.
                    imgData = findTopMip(imgTopMip, tNode);
                }
            }
            // An empty array here makes createDDS add zero bytes and write nothing before its own
            // data.
            return imgData;
        }

        /// <summary>
        /// Reads an expanded datafile at strPath. If its first 16-bit count is zero, the file wraps
        /// one resource, and a child named by the 4-char type is added under tNode with a matching
        /// context menu. Otherwise the count sizes a new arxForm.dataStructs, which is filled from
        /// an ID table followed by entry records. Read failures are shown in a message box.
        /// </summary>
        internal static void readDatafile(string strPath, TreeNode tNode)
        {
            char strChar;
            int tIcon = tNode.ImageIndex;

            // A missing file only shows a message; nothing is created or cleared.
            if (File.Exists(strPath))
            {
                int pgRef;
                short entryCount;
                // Opened outside the try, so a file held by another stream throws IOException to
                // the caller.
                FileStream strmDatafile = new FileStream(strPath, FileMode.Open, FileAccess.Read, FileShare.None);
                BinaryReader rdrDatafile = new BinaryReader(strmDatafile);
                if (!arxForm.preLoad) { arxWaiting.updateMessageLabel("Reading datafile information ..."); }

                    // Read DATAFILE header //

                try
                {
                    // A negative count makes new string[entryCount] throw OverflowException, which
                    // the catch reports.
                    entryCount = rdrDatafile.ReadInt16();                       // Check if the file is a Datafile wrapper
                    if (entryCount == 0)
                    {                                                       // Handles Wrapped File
                        ContextMenuStrip tMenu;
                        string resourceType = "";

                        string[] pathSeparators = { "\\", "." };
                        string[] pathParts;
                        TreeNode resourceNode = tNode;

                        for (int i = 0; i < 4; i++)
                        {
                            // ReadChar decodes with the reader's default UTF-8 encoding, so four
                            // ASCII characters take four bytes. The string becomes both the
                            // child's Name key and its Tag.
                            resourceType += rdrDatafile.ReadChar().ToString();       // Contains the resource type
                        }
                        // The child's Text is the second-last part of the path split on
                        // backslashes and dots. "C:\tmp\Forge\Rock.acs" gives C:, tmp, Forge,
                        // Rock, acs, and so the Text "Rock". A dot in a folder name shifts this.
                        pathParts = strPath.Split(pathSeparators, StringSplitOptions.None);
                        resourceNode.Nodes.Add(resourceType, pathParts[pathParts.Length - 2]);
                        resourceNode.LastNode.Tag = resourceType;
                        // DDS and TGA get the image menu; HDMDL, MDL and MDL_2 get the model menu;
                        // SKEL gets the skeleton menu; every other type gets the export menu.
                        switch (resourceNode.LastNode.Name)
                        {                                              // Handles special decompile requirements for various resource types
                            case "DDS":
                            case "TGA":
                                tMenu = arxForm.arxImages;
                                break;

                            case "HDMDL":
                            case "MDL":
                            case "MDL_2":
                                tMenu = arxForm.arxModels;
                                break;

                            case "SKEL":
                                tMenu = arxForm.arxSkeletons;
                                break;

                            default:
                                tMenu = arxForm.arxExport;
                                break;
                        }

                        resourceNode.LastNode.ContextMenuStrip = tMenu;
                    }
                    else
                    {                                                        // Handles DataFile
                        byte isMipMapped;
                        int unnamedCount=0;
                        int tRef = 0;
                        pgRef = 0;
                        int pCount;

                        // The first pass reads a table of IDs. Each row is an 8-byte ID, 4 skipped
                        // bytes, a 16-bit count and that many 16-bit values, which are skipped; a
                        // row with count 3 is 8 + 4 + 2 + 6 = 20 bytes.
                        string[] fileIDs = new string[entryCount];
                        arxForm.dataStructs = new arxForm.acDataStruct[entryCount];

                        for (int j = 0; j < entryCount; j++)
                        {
                            fileIDs[j] = string.Format("{0,4:X4}", rdrDatafile.ReadInt64()).PadLeft(16, '0');
                            rdrDatafile.BaseStream.Position += 4;
                            pCount = rdrDatafile.ReadInt16();
                            rdrDatafile.BaseStream.Position += pCount * 2;

                            if (arxForm.pgMeter)                                    // Updates the progress bar
                            {
                                pgRef++;
                                if (pgRef == arxForm.pgRefresh && (j + 1) != entryCount)
                                {
                                    // pgRef is not reset before the second pass, so the count of
                                    // progress steps carries over between the two passes.
                                    int pgCount = (int)(((double)(j + 1) / (double)entryCount) * 360);
                                    if (arxForm.waitForm != null) { arxWaiting.updateProgress(pgCount); }
                                    pgRef = 0;
                                }
                            }
                        }

                        // The second pass reads records that follow the ID table directly and
                        // pairs them with IDs by index, so the j-th record gets the j-th ID.
                        for (int j = 0; j < entryCount; j++)
                        {
                            arxForm.dataStructs[j] = new arxForm.acDataStruct();
                            arxForm.dataStructs[j].dsFileID = fileIDs[j];
                            // Each record begins with data ID, data size and name length, 12 bytes
                            // in all, followed by the name characters.
                            arxForm.dataStructs[j].dsDataID = rdrDatafile.ReadInt32();
                            arxForm.dataStructs[j].dsDataSize = rdrDatafile.ReadInt32();
                            arxForm.dataStructs[j].dsFileNameSize = rdrDatafile.ReadInt32();
                            arxForm.dataStructs[j].dsFileName = "";
                            // The name length counts characters read one at a time; a zero length
                            // leaves the name empty.
                            for (int k = 0; k < arxForm.dataStructs[j].dsFileNameSize; k++)
                            {
                                strChar = rdrDatafile.ReadChar();
                                arxForm.dataStructs[j].dsFileName = arxForm.dataStructs[j].dsFileName + strChar;
                            }
                            if (arxForm.dataStructs[j].dsFileName == "")
                            {                                                      // If no name found, create placeholder name
                                // Placeholders are numbered per call in record order:
                                // Unnamed_0000, Unnamed_0001, and so on.
                                arxForm.dataStructs[j].dsFileName = "Unnamed_" + unnamedCount.ToString().PadLeft(4, '0');
                                unnamedCount++;
                            }
                            arxForm.dataStructs[j].dsFileName = common.returnFilename(arxForm.dataStructs[j].dsFileName);
                            // The stored pointer is one byte before the mip-map flag. That is the
                            // last byte of the name, or of the name length when the name is empty.
                            arxForm.dataStructs[j].dsDataPointer = rdrDatafile.BaseStream.Position - 1;
                            isMipMapped = rdrDatafile.ReadByte();
                            // A flag of 1 adds 3 skipped bytes, a 4-byte count and 12 bytes per
                            // counted item. With a count of 5 that is 3 + 4 + 60 = 67 bytes before
                            // the data.
                            if (isMipMapped == 1)
                            {                                                     // Skip Mip Maps if in file
                                rdrDatafile.BaseStream.Position += 3;
                                tRef = rdrDatafile.ReadInt32();
                                rdrDatafile.BaseStream.Position += (12 * tRef);
                            }
                            // The data itself is skipped by its stated size, so the next record
                            // starts right after it. A wrong size puts every later record out of
                            // step.
                            rdrDatafile.BaseStream.Position += arxForm.dataStructs[j].dsDataSize;

                            if (arxForm.pgMeter)                                    // Updates the progress bar
                            {
                                pgRef++;
                                if (pgRef == arxForm.pgRefresh && (j + 1) != entryCount)
                                {
                                    int pgCount = (int)(((double)(j + 1) / (double)entryCount) * 360);
                                    if (arxForm.waitForm != null) { arxWaiting.updateProgress(pgCount); }
                                    pgRef = 0;
                                }
                            }
                        }
                    }
                }
                catch (Exception errReadForge)
                {
                    // Any read error, including reading past the end, ends the pass here, and
                    // dataStructs may be left partly filled.
                    MessageBox.Show("Error reading the DATFILE!\n\n" + errReadForge.Message + "\n\n" + errReadForge.StackTrace, "DATAFILE Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                rdrDatafile.Close();
                strmDatafile.Close();
            }
            else
            {
                MessageBox.Show("DATAFILE missing!", "Missing File", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Indexes a container file into arxForm.fileStructs. After a null-terminated signature
        /// that must read "scimitar" in any letter case, it follows an index pointer to the total
        /// file count. It then walks a linked list of tables, each giving a run of entries and a
        /// run of fixed-size name records for indices from firstIndex onward.
        /// </summary>
        internal static void readForge(string strPath, TreeNode tNode)
        {
            char strChar;
            int totalFiles, fileCount, forgeID, firstIndex, fileTemp, pgRef;
            Int64 indexPointer, entryTablePointer, nameTablePointer, nextTablePointer, nextNamePointer;
            string signature = "";
            FileStream strmForge = new FileStream(strPath, FileMode.Open, FileAccess.Read, FileShare.None);
            BinaryReader rdrForge = new BinaryReader(strmForge);
            if (!arxForm.preLoad) { arxWaiting.updateMessageLabel("Reading forge file ..."); }

                    // Read Forge header -Scimitar only //

            try
            {
                // Characters are read until a zero char. A file without one throws at its end, and
                // the catch reports it.
                while ((strChar = rdrForge.ReadChar()) != 0)
                {
                    signature += strChar.ToString();
                }
                if (signature.ToLower() == "scimitar")
                {
                    // The 4-byte value after the signature's terminator is copied into every entry
                    // as forgeID.
                    forgeID = rdrForge.ReadInt32();

                    indexPointer = rdrForge.ReadInt64();
                    rdrForge.BaseStream.Position = indexPointer;
                    totalFiles = rdrForge.ReadInt32();
                    // The total count is followed by 32 skipped bytes and then the pointer to the
                    // first table.
                    rdrForge.BaseStream.Position += 32;
                    nextTablePointer = rdrForge.ReadInt64();

                    // Sized from the total count. Table entries are written at absolute indices,
                    // so a table whose firstIndex + fileCount exceeds the total throws, and the
                    // catch reports it.
                    arxForm.fileStructs = new arxForm.acFileStruct[totalFiles];
                    // A pointer of -1 ends the chain; each table header holds the pointer to the
                    // next table.
                    while (nextTablePointer != -1)
                    {
                        rdrForge.BaseStream.Position = nextTablePointer;
                        // The table header is 40 bytes: count, 4 skipped bytes, entry table
                        // pointer, next table pointer, first index, one more int and the name
                        // table pointer.
                        fileCount = rdrForge.ReadInt32();
                        rdrForge.BaseStream.Position += 4;
                        entryTablePointer = rdrForge.ReadInt64();
                        nextTablePointer = rdrForge.ReadInt64();
                        firstIndex = rdrForge.ReadInt32();
                        fileTemp = rdrForge.ReadInt32();
                        nameTablePointer = rdrForge.ReadInt64();

                        rdrForge.BaseStream.Position = entryTablePointer;
                        pgRef = 0;
                        // Entry rows are 20 bytes: data pointer (8), data ID (8) and data size
                        // (4).
                        for (int i = firstIndex; i < (firstIndex + fileCount); i++)
                        {
                            arxForm.fileStructs[i] = new arxForm.acFileStruct();
                            arxForm.fileStructs[i].forgeID = forgeID;
                            arxForm.fileStructs[i].fileDataPointer = rdrForge.ReadInt64();            // Store file info to arxFile Structure
                            arxForm.fileStructs[i].fileDataID = rdrForge.ReadInt64();
                            arxForm.fileStructs[i].fileDataSize = rdrForge.ReadInt32();

                            if (arxForm.pgMeter)                                    // Updates the progress bar
                            {
                                pgRef++;
                                if (pgRef == arxForm.pgRefresh && (i + 1) != (firstIndex + fileCount))
                                {
                                    // Progress is measured against firstIndex + fileCount, one
                                    // past this table's last index. For a table with firstIndex
                                    // 100 and fileCount 50, index 124 reports 125 / 150 × 360 =
                                    // 300.
                                    int pgCount = (int)(((double)(i + 1) / (double)(firstIndex + fileCount)) * 360);
                                    if (arxForm.waitForm != null) { arxWaiting.updateProgress(pgCount); }
                                    pgRef = 0;
                                }
                            }
                        }

                        rdrForge.BaseStream.Position = nameTablePointer;
                        pgRef = 0;
                        // Name records have a fixed size of 192 bytes: 4 skipped bytes, the file
                        // ID (8), 28 skipped bytes, a timestamp (4), then a 148-byte area holding
                        // the null-terminated path.
                        for (int j = firstIndex; j < (firstIndex + fileCount); j++)
                        {
                            rdrForge.BaseStream.Position += 4;
                            arxForm.fileStructs[j].fileID = rdrForge.ReadInt64();
                            rdrForge.BaseStream.Position += 28;
                            arxForm.fileStructs[j].timeStamp = rdrForge.ReadInt32();
                            // The next record's position is taken before the name is read, so a
                            // shorter name never shifts later records.
                            nextNamePointer = rdrForge.BaseStream.Position + 148;
                            arxForm.fileStructs[j].fileName = "";
                            while ((strChar = rdrForge.ReadChar()) != 0)          // Read file path
                            {
                                arxForm.fileStructs[j].fileName += strChar.ToString();
                            }
                            if (arxForm.fileStructs[j].fileName == "")            // If no name found, create placeholder name
                            {
                                // The placeholder is built from the container path split on
                                // backslash, dot and comma. "D:\data\Main.forge" gives "Main", and
                                // a data ID of 0x1A2B then yields "Main_1A2B".
                                string[] pathSeparators = { "\\", ".", "," };
                                string[] pathParts = strPath.Split(pathSeparators, StringSplitOptions.None);
                                arxForm.fileStructs[j].fileName = (pathParts[pathParts.Length - 2]) + "_" + string.Format("{0,4:X4}", arxForm.fileStructs[j].fileDataID);
                            }
                            arxForm.fileStructs[j].fileName = common.returnFilename(arxForm.fileStructs[j].fileName);
                            rdrForge.BaseStream.Position = nextNamePointer;

                            if (arxForm.pgMeter)                                    // Updates the progress bar
                            {
                                pgRef++;
                                if (pgRef == arxForm.pgRefresh && (j + 1) != (firstIndex + fileCount))
                                {
                                    int pgCount = (int)(((double)(j + 1) / (double)(firstIndex + fileCount)) * 360);
                                    if (arxForm.waitForm != null) { arxWaiting.updateProgress(pgCount); }
                                    pgRef = 0;

                                }
                            }
                        }
                    }
                }
                else
                {
                    // Nothing is read beyond the signature in this case, and fileStructs keeps its
                    // previous value.
                    MessageBox.Show("Not a valid forge file!", "Not a Valid File", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
            catch (Exception errReadForge)
            {
                // A read error anywhere in the tables ends parsing here. Entries already stored
                // stay in fileStructs, and the rest keep their defaults.
                MessageBox.Show("Error reading the forge file!\n\n" + errReadForge.Message + "\n\n" + errReadForge.StackTrace, "Forge File Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            rdrForge.Close();
            strmForge.Close();
        }

        /// <summary>
        /// Parses a material set entry into arxForm.matStruct: a fixed header of IDs and
        /// references, then unkCount instruction records. Each record's layout depends on its
        /// instruction code and, for code 19, on its unkRefD value. An unknown code or value shows
        /// a message and stops parsing, leaving the later records at their defaults.
        /// </summary>
        internal static void readMaterial(TreeNode tNode)
        {
            int tIcon;
            Int64 filePos;
            string datFile, fileExt;
            string[] tagSeparator = { "," };
            string[] acTag;

            fileExt = common.returnExtension(tNode);

            TreeNode tRoot = common.returnRoot(tNode);
            datFile = arxForm.tempDir + "\\" + tNode.Parent.Parent.Parent.Text + "\\" + tNode.Parent.Parent.Text + "." + fileExt;
            acTag = tNode.Tag.ToString().Split(tagSeparator, StringSplitOptions.None);
            tIcon = tNode.ImageIndex;
            filePos = Convert.ToInt64(acTag[2]);

            FileStream datStream = new FileStream(datFile, FileMode.Open, FileAccess.Read, FileShare.None);
            BinaryReader datReader = new BinaryReader(datStream);
            try
            {

                        // Read matSet header //
                datReader.BaseStream.Position = filePos + 3;
                // Fields start 3 bytes after the entry offset. Each ID becomes uppercase hex, with
                // 8-byte values padded to sixteen digits and 4-byte values to eight.
                arxForm.matStruct.fileID = Convert.ToString(string.Format("{0,4:X4}", datReader.ReadInt64())).PadLeft(16, '0');
                arxForm.matStruct.resType = Convert.ToString(string.Format("{0,4:X4}", datReader.ReadInt32())).PadLeft(8, '0');
                datReader.BaseStream.Position += 2;
                arxForm.matStruct.shaderRef = Convert.ToString(string.Format("{0,4:X4}", datReader.ReadInt64())).PadLeft(16, '0');
                datReader.BaseStream.Position += 2;
                arxForm.matStruct.matSetRefA = Convert.ToString(string.Format("{0,4:X4}", datReader.ReadInt64())).PadLeft(16, '0');
                datReader.BaseStream.Position += 4;
                arxForm.matStruct.matSetRefB = Convert.ToString(string.Format("{0,4:X4}", datReader.ReadInt32())).PadLeft(8, '0');
                arxForm.matStruct.unkRefA = Convert.ToString(string.Format("{0,4:X4}", datReader.ReadInt32())).PadLeft(8, '0');
                datReader.BaseStream.Position += 56;
                arxForm.matStruct.unkRefB = Convert.ToString(string.Format("{0,4:X4}", datReader.ReadInt32())).PadLeft(8, '0');
                datReader.BaseStream.Position += 12;
                arxForm.matStruct.unkRefH = Convert.ToString(string.Format("{0,4:X4}", datReader.ReadInt32())).PadLeft(8, '0');
                // All fourteen per-record arrays are allocated to unkCount before the loop, so an
                // early stop still leaves arrays of full length. A negative count throws
                // OverflowException, and with no catch it reaches the caller.
                arxForm.matStruct.unkCount = datReader.ReadInt32();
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

                // Every record starts with two 4-byte references, 2 skipped bytes and a 16-bit
                // instruction code, 12 bytes before the code-specific part.
                for (int i = 0; i < arxForm.matStruct.unkCount; i++)
                {
                    arxForm.matStruct.unkRefC[i] = Convert.ToString(string.Format("{0,4:X4}", datReader.ReadInt32())).PadLeft(8, '0');
                    arxForm.matStruct.unkRefD[i] = Convert.ToString(string.Format("{0,4:X4}", datReader.ReadInt32())).PadLeft(8, '0');
                    datReader.BaseStream.Position += 2;
                    arxForm.matStruct.instruction[i] = datReader.ReadInt16();
                    // Code 10 adds an int and a float (8 bytes), and code 13 adds an int and four
                    // floats (20 bytes). The code decides how far the reader moves, so the next
                    // record is found only if every code is known.
                    switch (arxForm.matStruct.instruction[i])
                    {
                        case 10:
                            arxForm.matStruct.unkIntA[i] = datReader.ReadInt32();
                            arxForm.matStruct.unkFloat[i] = datReader.ReadSingle();
                            break;

                        case 13:
                            arxForm.matStruct.unkIntA[i] = datReader.ReadInt32();
                            arxForm.matStruct.unkVector4_1[i].X = datReader.ReadSingle();
                            arxForm.matStruct.unkVector4_1[i].Y = datReader.ReadSingle();
                            arxForm.matStruct.unkVector4_1[i].Z = datReader.ReadSingle();
                            arxForm.matStruct.unkVector4_1[i].W = datReader.ReadSingle();
                            break;

                        case 19:
                            // For code 19 the layout is chosen by the record's unkRefD string,
                            // compared as eight uppercase hex digits.
                            switch (arxForm.matStruct.unkRefD[i])
                            {
                                case "7D08460D":                                        // AC Mirage matSet
                                    // This layout reads 49 bytes: 9 skipped, two refs, 4 skipped,
                                    // two ints, a short, an 8-byte ref, another short and another
                                    // 8-byte ref.
                                    datReader.BaseStream.Position += 9;
                                    arxForm.matStruct.unkRefE[i] = Convert.ToString(string.Format("{0,4:X4}", datReader.ReadInt32())).PadLeft(8, '0');
                                    arxForm.matStruct.unkRefF[i] = Convert.ToString(string.Format("{0,4:X4}", datReader.ReadInt32())).PadLeft(8, '0');
                                    datReader.BaseStream.Position += 4;
                                    arxForm.matStruct.unkIntA[i] = datReader.ReadInt32();
                                    arxForm.matStruct.unkIntB[i] = datReader.ReadInt32();
                                    arxForm.matStruct.unkIntC[i] = datReader.ReadInt16();
                                    arxForm.matStruct.unkRefG[i] = Convert.ToString(string.Format("{0,4:X4}", datReader.ReadInt64())).PadLeft(16, '0');
                                    arxForm.matStruct.unkIntD[i] = datReader.ReadInt16();
                                    arxForm.matStruct.unkRefI[i] = Convert.ToString(string.Format("{0,4:X4}", datReader.ReadInt64())).PadLeft(16, '0');
                                    break;

                                case "B4CD5B35":                                        // AC4 matSet
                                    // This layout reads 40 bytes: 12 skipped, a ref, an int, an
                                    // 8-byte ref, 2 skipped, a short and two ints.
                                    datReader.BaseStream.Position += 12;
                                    arxForm.matStruct.unkRefE[i] = Convert.ToString(string.Format("{0,4:X4}", datReader.ReadInt32())).PadLeft(8, '0');
                                    arxForm.matStruct.unkIntA[i] = datReader.ReadInt32();
                                    arxForm.matStruct.unkRefF[i] = Convert.ToString(string.Format("{0,4:X4}", datReader.ReadInt64())).PadLeft(16, '0');
                                    datReader.BaseStream.Position += 2;
                                    arxForm.matStruct.unkIntB[i] = datReader.ReadInt16();
                                    arxForm.matStruct.unkIntC[i] = datReader.ReadInt32();
                                    arxForm.matStruct.unkIntD[i] = datReader.ReadInt32();
                                    break;

                                case "C52E2125":                                        // Revelations matSet
                                    // This layout reads 52 bytes: an 8-byte ref, 4 skipped, a
                                    // 4-byte ref, two four-float vectors, a short and 2 skipped
                                    // bytes.
                                    arxForm.matStruct.unkRefE[i] = Convert.ToString(string.Format("{0,4:X4}", datReader.ReadInt64())).PadLeft(16, '0');
                                    datReader.BaseStream.Position += 4;
                                    arxForm.matStruct.unkRefF[i] = Convert.ToString(string.Format("{0,4:X4}", datReader.ReadInt32())).PadLeft(8, '0');
                                    arxForm.matStruct.unkVector4_1[i].X = datReader.ReadSingle();
                                    arxForm.matStruct.unkVector4_1[i].Y = datReader.ReadSingle();
                                    arxForm.matStruct.unkVector4_1[i].Z = datReader.ReadSingle();
                                    arxForm.matStruct.unkVector4_1[i].W = datReader.ReadSingle();
                                    arxForm.matStruct.unkVector4_2[i].X = datReader.ReadSingle();
                                    arxForm.matStruct.unkVector4_2[i].Y = datReader.ReadSingle();
                                    arxForm.matStruct.unkVector4_2[i].Z = datReader.ReadSingle();
                                    arxForm.matStruct.unkVector4_2[i].W = datReader.ReadSingle();
                                    arxForm.matStruct.unkIntA[i] = datReader.ReadInt16();
                                    datReader.BaseStream.Position += 2;
                                    break;

                                default:
                                    // For an unknown unkRefD the message shows the value, and the
                                    // return leaves this record and all later ones at their
                                    // defaults; the finally closes the reader again.
                                    MessageBox.Show("New Block Type - " + arxForm.matStruct.unkRefD[i], "New Block Type", MessageBoxButtons.OK, MessageBoxIcon.Information);
                                    datReader.Close();
                                    datStream.Close();
                                    return;
                            }
                            break;

                        default:
                            // An unknown instruction code causes the same early stop, and the
                            // message reports the code.
                            MessageBox.Show("New Instruction Found - " + arxForm.matStruct.instruction[i].ToString(), "New Instruction", MessageBoxButtons.OK, MessageBoxIcon.Information);
                            datReader.Close();
                            datStream.Close();
                            return;
                    }
                }
            }
            finally
            {
                datReader.Close();
                datStream.Close();
            }
        }

        /// <summary>
        /// Parses a model entry into a fresh arxForm.acModel. It covers an optional pair of skipped
        /// blocks, the bone matrices, a geometry block whose layout is picked by typeSwitch (0 or
        /// 3) and by vertex stride, then skin bindings, the model scale and the material IDs.
        /// Unknown layouts show a message and return early, leaving acModel partly filled. Read
        /// errors propagate, because there is no catch.
        /// </summary>
        internal static void readModel(TreeNode tNode)
        {
            int refSize, faceSwitch;
            int skelFiles = 0;
            int faceBlocks = 0;
            int unkBlock, unkInt, unkShort;
            Int64 filePos;
            short scale;
            string blockID = "";
            string fileName = "";
            string fileType = "";
            string fileExt = "";
            string[] tagSeparator = { "," };
            string[] acTag;

            fileExt = common.returnExtension(tNode);

            TreeNode tRoot = common.returnRoot(tNode);
            // acModel is replaced first, so values from a previous model are not carried over.
            // modelScale 1 and typeSwitch 3 stand until the file supplies its own values.
            arxForm.acModel = new arxForm.acModelStruct();
            arxForm.acModel.modelScale = 1;
            arxForm.acModel.typeSwitch = 3;
            acTag = tNode.Tag.ToString().Split(tagSeparator, StringSplitOptions.None);
            // The second Tag field, such as HDMDL or MDL, later decides the face index width in
            // the typeSwitch 3 branch.
            fileType = acTag[1];
            // Fields start 3 bytes after the entry offset: an 8-byte ID, a 4-byte type, a 16-bit
            // model type, 1 skipped byte, then the count tested next.
            filePos = Convert.ToInt64(acTag[2]) + 3;

            fileName = arxForm.tempDir + "\\" + tNode.Parent.Parent.Parent.Text + "\\" + tNode.Parent.Parent.Text + "." + fileExt;
            FileStream strmModel = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.None);
            BinaryReader rdrModel = new BinaryReader(strmModel);
            try
            {
                rdrModel.BaseStream.Position = filePos;

                arxForm.acModel.fileID = Convert.ToString(string.Format("{0,4:X4}", rdrModel.ReadInt64())).PadLeft(16, '0');
                arxForm.acModel.fileType = Convert.ToString(string.Format("{0,4:X4}", rdrModel.ReadInt32())).PadLeft(8, '0');
                arxForm.acModel.modelType = rdrModel.ReadInt16();
                rdrModel.BaseStream.Position += 1;
                arxForm.acModel.aCount = rdrModel.ReadInt32();
                // A positive count means two consecutive blocks follow, and the code only moves
                // past them.
                if (arxForm.acModel.aCount > 0)
                {
                    rdrModel.BaseStream.Position += 1;
                    for (int i = 0; i < 2; i++)
                    {
                        // Each block is a run of count-prefixed arrays, skipped by count × element
                        // size (4, 4, 4, 1, 12, 12, 12, 12 and 4 bytes). For example, a count of
                        // 10 before a 12-byte array moves 120 bytes.
                        rdrModel.BaseStream.Position += 13;
                        refSize = rdrModel.ReadInt32();
                        if (refSize > 0)
                        {
                            // Some counts must be zero because no element size is handled for
                            // them. A positive count stops parsing here, and the finally still
                            // closes the file.
                            MessageBox.Show("Undetermined block of model information.", "Block 1 Issue", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                            return;
                        }
                        refSize = rdrModel.ReadInt32();
                        rdrModel.BaseStream.Position += refSize * 4;
                        refSize = rdrModel.ReadInt32();
                        rdrModel.BaseStream.Position += refSize * 4;
                        refSize = rdrModel.ReadInt32();
                        rdrModel.BaseStream.Position += refSize * 4;
                        refSize = rdrModel.ReadInt32();
                        rdrModel.BaseStream.Position += refSize;
                        refSize = rdrModel.ReadInt32();
                        rdrModel.BaseStream.Position += refSize * 12;
                        refSize = rdrModel.ReadInt32();
                        rdrModel.BaseStream.Position += refSize * 12;
                        refSize = rdrModel.ReadInt32();
                        rdrModel.BaseStream.Position += refSize * 12;
                        refSize = rdrModel.ReadInt32();
                        rdrModel.BaseStream.Position += refSize * 12;
                        refSize = rdrModel.ReadInt32();
                        rdrModel.BaseStream.Position += refSize * 4;
                        refSize = rdrModel.ReadInt32();
                        if (refSize > 0)
                        {
                            MessageBox.Show("Undetermined block of model information.", "Block 11 Issue", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                            return;
                        }
                        rdrModel.BaseStream.Position += 1;
                        refSize = rdrModel.ReadInt32();
                        rdrModel.BaseStream.Position += refSize * 4;
                        refSize = rdrModel.ReadInt32();
                        rdrModel.BaseStream.Position += refSize * 2;
                        refSize = rdrModel.ReadInt32();
                        rdrModel.BaseStream.Position += refSize * 2;
                        // Each of the loopCount sub-records needs three zero counts, then skips an
                        // array of 8-byte elements and an array of 4-byte elements.
                        int loopCount = rdrModel.ReadInt32();
                        for (int j = 0; j < loopCount; j++)
                        {
                            refSize = rdrModel.ReadInt32();
                            if (refSize > 0)
                            {
                                MessageBox.Show("Undetermined block of model information.", "Block 15 Issue", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                                return;
                            }
                            refSize = rdrModel.ReadInt32();
                            if (refSize > 0)
                            {
                                MessageBox.Show("Undetermined block of model information.", "Block 16 Issue", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                                return;
                            }
                            rdrModel.BaseStream.Position += 4;
                            refSize = rdrModel.ReadInt32();
                            if (refSize > 0)
                            {
                                MessageBox.Show("Undetermined block of model information.", "Block 17 Issue", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                                return;
                            }
                            rdrModel.BaseStream.Position += 1;
                            refSize = rdrModel.ReadInt32();
                            rdrModel.BaseStream.Position += refSize * 8;
                            refSize = rdrModel.ReadInt32();
                            rdrModel.BaseStream.Position += refSize * 4;
                        }
                        // 12 bytes separate the end of one block from the next, or from the bone
                        // count after the second block.
                        rdrModel.BaseStream.Position += 12;
                    }
                }
                    // Skeleton Bone data //
                arxForm.acModel.boneCount = rdrModel.ReadInt32();
                // Each bone record is 81 bytes: 8 + 4 + 4 bytes of IDs, 64 bytes of matrix and 1
                // skipped byte.
                if (arxForm.acModel.boneCount > 0)
                {
                    arxForm.acModel.boneStruct = new arxForm.acBoneStruct[arxForm.acModel.boneCount];
                    for (int i = 0; i < arxForm.acModel.boneCount; i++)
                    {
                        // Unlike most IDs here, the 8-byte bone ID uses X8; after padding to
                        // sixteen digits the result is the same as with X4.
                        arxForm.acModel.boneStruct[i].boneID = Convert.ToString(string.Format("{0,8:X8}", rdrModel.ReadInt64())).PadLeft(16, '0');
                        arxForm.acModel.boneStruct[i].boneType = Convert.ToString(string.Format("{0,4:X4}", rdrModel.ReadInt32())).PadLeft(8, '0');
                        arxForm.acModel.boneStruct[i].boneName = Convert.ToString(string.Format("{0,4:X4}", rdrModel.ReadInt32())).PadLeft(8, '0');
                        // The 16 floats fill the matrix row by row, from M11 to M44.
                        arxForm.acModel.boneStruct[i].transMatrix.M11 = rdrModel.ReadSingle();
                        arxForm.acModel.boneStruct[i].transMatrix.M12 = rdrModel.ReadSingle();
                        arxForm.acModel.boneStruct[i].transMatrix.M13 = rdrModel.ReadSingle();
                        arxForm.acModel.boneStruct[i].transMatrix.M14 = rdrModel.ReadSingle();
                        arxForm.acModel.boneStruct[i].transMatrix.M21 = rdrModel.ReadSingle();
                        arxForm.acModel.boneStruct[i].transMatrix.M22 = rdrModel.ReadSingle();
                        arxForm.acModel.boneStruct[i].transMatrix.M23 = rdrModel.ReadSingle();
                        arxForm.acModel.boneStruct[i].transMatrix.M24 = rdrModel.ReadSingle();
                        arxForm.acModel.boneStruct[i].transMatrix.M31 = rdrModel.ReadSingle();
                        arxForm.acModel.boneStruct[i].transMatrix.M32 = rdrModel.ReadSingle();
                        arxForm.acModel.boneStruct[i].transMatrix.M33 = rdrModel.ReadSingle();
                        arxForm.acModel.boneStruct[i].transMatrix.M34 = rdrModel.ReadSingle();
                        arxForm.acModel.boneStruct[i].transMatrix.M41 = rdrModel.ReadSingle();
                        arxForm.acModel.boneStruct[i].transMatrix.M42 = rdrModel.ReadSingle();
                        arxForm.acModel.boneStruct[i].transMatrix.M43 = rdrModel.ReadSingle();
                        arxForm.acModel.boneStruct[i].transMatrix.M44 = rdrModel.ReadSingle();
                        rdrModel.BaseStream.Position += 1;
                        // Invert is called on the matrix held in the array element, after all
                        // sixteen values and the skipped byte have been read.
                        arxForm.acModel.boneStruct[i].transMatrix.Invert();
                    }
                }

                // 41 bytes are skipped to reach a block ID. Only one ID value is accepted; any
                // other ends with a read error message.
                rdrModel.BaseStream.Position += 41;
                blockID = Convert.ToString(string.Format("{0,4:X4}", rdrModel.ReadInt32())).PadLeft(8, '0');
                if (blockID == "FC9E1595")
                {
                    rdrModel.BaseStream.Position += 4;
                    // typeSwitch, read 4 bytes after the block ID, selects the geometry layout;
                    // only 0 and 3 are handled.
                    arxForm.acModel.typeSwitch = rdrModel.ReadInt32();
                    faceSwitch = arxForm.acModel.typeSwitch;
                    switch (faceSwitch)
                    {

                        case 0:
                            // The layout 0 header is 14 skipped bytes, the stride, another int, 24
                            // skipped bytes, then two counts and two int arrays of those sizes.
                            rdrModel.BaseStream.Position += 14;
                            arxForm.acModel.vertTableSize = rdrModel.ReadInt32();
                            arxForm.acModel.unkLng2 = rdrModel.ReadInt32();
                            rdrModel.BaseStream.Position += 24;
                            refSize = rdrModel.ReadInt32();
                            faceBlocks = rdrModel.ReadInt32();
                            arxForm.acModel.meshFaceBlocks = new int[refSize];
                            arxForm.acModel.shadowFaceBlocks = new int[faceBlocks];
                            for (int i = 0; i < refSize; i++)
                            {
                                arxForm.acModel.meshFaceBlocks[i] = rdrModel.ReadInt32();
                            }
                            for (int i = 0; i < faceBlocks; i++)
                            {
                                arxForm.acModel.shadowFaceBlocks[i] = rdrModel.ReadInt32();
                            }
                            arxForm.acModel.unkLng = rdrModel.ReadInt32();
                            arxForm.acModel.UnknownByte = rdrModel.ReadByte();
                            refSize = rdrModel.ReadInt32();
                            // The vertex buffer size is divided by the stride, so 3200 bytes at
                            // stride 32 give 100 vertices. A zero stride throws
                            // DivideByZeroException out of the method.
                            arxForm.acModel.vertCount = refSize / arxForm.acModel.vertTableSize;
                            arxForm.acModel.vertData = new arxForm.acVertStruct[arxForm.acModel.vertCount];
                            for (int i = 0; i < arxForm.acModel.vertCount; i++)
                            {
                                // Each case consumes exactly its stride in bytes; stride 32, for
                                // example, is 6 + 2 + 6 + 6 + 4 + 4 + 4. A case that read a
                                // different amount would shift every later vertex.
                                switch (arxForm.acModel.vertTableSize)
                                {
                                    case 16:
                                        arxForm.acModel.vertData[i].vertex.X = rdrModel.ReadInt16();
                                        arxForm.acModel.vertData[i].vertex.Y = rdrModel.ReadInt16();
                                        arxForm.acModel.vertData[i].vertex.Z = rdrModel.ReadInt16();
                                        scale = rdrModel.ReadInt16();
                                        // Strides 16, 20 and 28 divide the three position shorts
                                        // by a fourth short. The other strides in this layout skip
                                        // that short and keep the raw values.
                                        arxForm.acModel.vertData[i].vertex.X = arxForm.acModel.vertData[i].vertex.X / scale;
                                        arxForm.acModel.vertData[i].vertex.Y = arxForm.acModel.vertData[i].vertex.Y / scale;
                                        arxForm.acModel.vertData[i].vertex.Z = arxForm.acModel.vertData[i].vertex.Z / scale;
                                        rdrModel.BaseStream.Position += 4;
                                        arxForm.acModel.vertData[i].tVert.X = rdrModel.ReadInt16();
                                        arxForm.acModel.vertData[i].tVert.Y = rdrModel.ReadInt16();
                                        break;

                                    case 20:
                                        arxForm.acModel.vertData[i].vertex.X = rdrModel.ReadInt16();
                                        arxForm.acModel.vertData[i].vertex.Y = rdrModel.ReadInt16();
                                        arxForm.acModel.vertData[i].vertex.Z = rdrModel.ReadInt16();
                                        scale = rdrModel.ReadInt16();
                                        arxForm.acModel.vertData[i].vertex.X = arxForm.acModel.vertData[i].vertex.X / scale;
                                        arxForm.acModel.vertData[i].vertex.Y = arxForm.acModel.vertData[i].vertex.Y / scale;
                                        arxForm.acModel.vertData[i].vertex.Z = arxForm.acModel.vertData[i].vertex.Z / scale;
                                        arxForm.acModel.vertData[i].normals.X = rdrModel.ReadInt16();
                                        arxForm.acModel.vertData[i].normals.Y = rdrModel.ReadInt16();
                                        arxForm.acModel.vertData[i].normals.Z = rdrModel.ReadInt16();
                                        rdrModel.BaseStream.Position += 2;
                                        arxForm.acModel.vertData[i].tVert.X = rdrModel.ReadInt16();
                                        arxForm.acModel.vertData[i].tVert.Y = rdrModel.ReadInt16();
                                        break;

                                    case 24:
                                        arxForm.acModel.vertData[i].vertex.X = rdrModel.ReadInt16();
                                        arxForm.acModel.vertData[i].vertex.Y = rdrModel.ReadInt16();
                                        arxForm.acModel.vertData[i].vertex.Z = rdrModel.ReadInt16();
                                        rdrModel.BaseStream.Position += 2;
                                        arxForm.acModel.vertData[i].normals.X = rdrModel.ReadInt16();
                                        arxForm.acModel.vertData[i].normals.Y = rdrModel.ReadInt16();
                                        arxForm.acModel.vertData[i].normals.Z = rdrModel.ReadInt16();
                                        rdrModel.BaseStream.Position += 6;
                                        arxForm.acModel.vertData[i].tVert.X = rdrModel.ReadInt16();
                                        arxForm.acModel.vertData[i].tVert.Y = rdrModel.ReadInt16();
                                        break;

                                    case 28:
                                        arxForm.acModel.vertData[i].vertex.X = rdrModel.ReadInt16();
                                        arxForm.acModel.vertData[i].vertex.Y = rdrModel.ReadInt16();
                                        arxForm.acModel.vertData[i].vertex.Z = rdrModel.ReadInt16();
                                        scale = rdrModel.ReadInt16();
                                        arxForm.acModel.vertData[i].vertex.X = arxForm.acModel.vertData[i].vertex.X / scale;
                                        arxForm.acModel.vertData[i].vertex.Y = arxForm.acModel.vertData[i].vertex.Y / scale;
                                        arxForm.acModel.vertData[i].vertex.Z = arxForm.acModel.vertData[i].vertex.Z / scale;
                                        arxForm.acModel.vertData[i].normals.X = rdrModel.ReadInt16();
                                        arxForm.acModel.vertData[i].normals.Y = rdrModel.ReadInt16();
                                        arxForm.acModel.vertData[i].normals.Z = rdrModel.ReadInt16();
                                        rdrModel.BaseStream.Position += 6;
                                        arxForm.acModel.vertData[i].tVert.X = rdrModel.ReadInt16();
                                        arxForm.acModel.vertData[i].tVert.Y = rdrModel.ReadInt16();
                                        rdrModel.BaseStream.Position += 4;
                                        break;

                                    case 32:
                                        arxForm.acModel.vertData[i].vertex.X = rdrModel.ReadInt16();
                                        arxForm.acModel.vertData[i].vertex.Y = rdrModel.ReadInt16();
                                        arxForm.acModel.vertData[i].vertex.Z = rdrModel.ReadInt16();
                                        rdrModel.BaseStream.Position += 2;
                                        arxForm.acModel.vertData[i].normals.X = rdrModel.ReadInt16();
                                        arxForm.acModel.vertData[i].normals.Y = rdrModel.ReadInt16();
                                        arxForm.acModel.vertData[i].normals.Z = rdrModel.ReadInt16();
                                        rdrModel.BaseStream.Position += 6;
                                        arxForm.acModel.vertData[i].tVert.X = rdrModel.ReadInt16();
                                        arxForm.acModel.vertData[i].tVert.Y = rdrModel.ReadInt16();
                                        arxForm.acModel.vertData[i].boneNum.X = rdrModel.ReadByte();
                                        arxForm.acModel.vertData[i].boneNum.Y = rdrModel.ReadByte();
                                        arxForm.acModel.vertData[i].boneNum.Z = rdrModel.ReadByte();
                                        arxForm.acModel.vertData[i].boneNum.W = rdrModel.ReadByte();
                                        arxForm.acModel.vertData[i].boneWgt.X = rdrModel.ReadByte();
                                        arxForm.acModel.vertData[i].boneWgt.Y = rdrModel.ReadByte();
                                        arxForm.acModel.vertData[i].boneWgt.Z = rdrModel.ReadByte();
                                        arxForm.acModel.vertData[i].boneWgt.W = rdrModel.ReadByte();
                                        break;

                                    // Stride 36 is the stride 32 record with 4 extra skipped bytes
                                    // before the bone bytes.
                                    case 36:
                                        arxForm.acModel.vertData[i].vertex.X = rdrModel.ReadInt16();
                                        arxForm.acModel.vertData[i].vertex.Y = rdrModel.ReadInt16();
                                        arxForm.acModel.vertData[i].vertex.Z = rdrModel.ReadInt16();
                                        rdrModel.BaseStream.Position += 2;
                                        arxForm.acModel.vertData[i].normals.X = rdrModel.ReadInt16();
                                        arxForm.acModel.vertData[i].normals.Y = rdrModel.ReadInt16();
                                        arxForm.acModel.vertData[i].normals.Z = rdrModel.ReadInt16();
                                        rdrModel.BaseStream.Position += 6;
                                        arxForm.acModel.vertData[i].tVert.X = rdrModel.ReadInt16();
                                        arxForm.acModel.vertData[i].tVert.Y = rdrModel.ReadInt16();
                                        rdrModel.BaseStream.Position += 4;
                                        arxForm.acModel.vertData[i].boneNum.X = rdrModel.ReadByte();
                                        arxForm.acModel.vertData[i].boneNum.Y = rdrModel.ReadByte();
                                        arxForm.acModel.vertData[i].boneNum.Z = rdrModel.ReadByte();
                                        arxForm.acModel.vertData[i].boneNum.W = rdrModel.ReadByte();
                                        arxForm.acModel.vertData[i].boneWgt.X = rdrModel.ReadByte();
                                        arxForm.acModel.vertData[i].boneWgt.Y = rdrModel.ReadByte();
                                        arxForm.acModel.vertData[i].boneWgt.Z = rdrModel.ReadByte();
                                        arxForm.acModel.vertData[i].boneWgt.W = rdrModel.ReadByte();
                                        break;

                                    // Stride 40 adds a second set of four bone numbers and four
                                    // weights, one byte each. Stride 48 also adds 4 skipped bytes
                                    // before and after those bone bytes.
                                    case 40:
                                        arxForm.acModel.vertData[i].vertex.X = rdrModel.ReadInt16();
                                        arxForm.acModel.vertData[i].vertex.Y = rdrModel.ReadInt16();
                                        arxForm.acModel.vertData[i].vertex.Z = rdrModel.ReadInt16();
                                        rdrModel.BaseStream.Position += 2;
                                        arxForm.acModel.vertData[i].normals.X = rdrModel.ReadInt16();
                                        arxForm.acModel.vertData[i].normals.Y = rdrModel.ReadInt16();
                                        arxForm.acModel.vertData[i].normals.Z = rdrModel.ReadInt16();
                                        rdrModel.BaseStream.Position += 6;
                                        arxForm.acModel.vertData[i].tVert.X = rdrModel.ReadInt16();
                                        arxForm.acModel.vertData[i].tVert.Y = rdrModel.ReadInt16();
                                        arxForm.acModel.vertData[i].boneNum.X = rdrModel.ReadByte();
                                        arxForm.acModel.vertData[i].boneNum.Y = rdrModel.ReadByte();
                                        arxForm.acModel.vertData[i].boneNum.Z = rdrModel.ReadByte();
                                        arxForm.acModel.vertData[i].boneNum.W = rdrModel.ReadByte();
                                        arxForm.acModel.vertData[i].boneNum2.X = rdrModel.ReadByte();
                                        arxForm.acModel.vertData[i].boneNum2.Y = rdrModel.ReadByte();
                                        arxForm.acModel.vertData[i].boneNum2.Z = rdrModel.ReadByte();
                                        arxForm.acModel.vertData[i].boneNum2.W = rdrModel.ReadByte();
                                        arxForm.acModel.vertData[i].boneWgt.X = rdrModel.ReadByte();
                                        arxForm.acModel.vertData[i].boneWgt.Y = rdrModel.ReadByte();
                                        arxForm.acModel.vertData[i].boneWgt.Z = rdrModel.ReadByte();
                                        arxForm.acModel.vertData[i].boneWgt.W = rdrModel.ReadByte();
                                        arxForm.acModel.vertData[i].boneWgt2.X = rdrModel.ReadByte();
                                        arxForm.acModel.vertData[i].boneWgt2.Y = rdrModel.ReadByte();
                                        arxForm.acModel.vertData[i].boneWgt2.Z = rdrModel.ReadByte();
                                        arxForm.acModel.vertData[i].boneWgt2.W = rdrModel.ReadByte();
                                        break;

                                    case 48:
                                        arxForm.acModel.vertData[i].vertex.X = rdrModel.ReadInt16();
                                        arxForm.acModel.vertData[i].vertex.Y = rdrModel.ReadInt16();
                                        arxForm.acModel.vertData[i].vertex.Z = rdrModel.ReadInt16();
                                        rdrModel.BaseStream.Position += 2;
                                        arxForm.acModel.vertData[i].normals.X = rdrModel.ReadInt16();
                                        arxForm.acModel.vertData[i].normals.Y = rdrModel.ReadInt16();
                                        arxForm.acModel.vertData[i].normals.Z = rdrModel.ReadInt16();
                                        rdrModel.BaseStream.Position += 6;
                                        arxForm.acModel.vertData[i].tVert.X = rdrModel.ReadInt16();
                                        arxForm.acModel.vertData[i].tVert.Y = rdrModel.ReadInt16();
                                        rdrModel.BaseStream.Position += 4;
                                        arxForm.acModel.vertData[i].boneNum.X = rdrModel.ReadByte();
                                        arxForm.acModel.vertData[i].boneNum.Y = rdrModel.ReadByte();
                                        arxForm.acModel.vertData[i].boneNum.Z = rdrModel.ReadByte();
                                        arxForm.acModel.vertData[i].boneNum.W = rdrModel.ReadByte();
                                        arxForm.acModel.vertData[i].boneNum2.X = rdrModel.ReadByte();
                                        arxForm.acModel.vertData[i].boneNum2.Y = rdrModel.ReadByte();
                                        arxForm.acModel.vertData[i].boneNum2.Z = rdrModel.ReadByte();
                                        arxForm.acModel.vertData[i].boneNum2.W = rdrModel.ReadByte();
                                        arxForm.acModel.vertData[i].boneWgt.X = rdrModel.ReadByte();
                                        arxForm.acModel.vertData[i].boneWgt.Y = rdrModel.ReadByte();
                                        arxForm.acModel.vertData[i].boneWgt.Z = rdrModel.ReadByte();
                                        arxForm.acModel.vertData[i].boneWgt.W = rdrModel.ReadByte();
                                        arxForm.acModel.vertData[i].boneWgt2.X = rdrModel.ReadByte();
                                        arxForm.acModel.vertData[i].boneWgt2.Y = rdrModel.ReadByte();
                                        arxForm.acModel.vertData[i].boneWgt2.Z = rdrModel.ReadByte();
                                        arxForm.acModel.vertData[i].boneWgt2.W = rdrModel.ReadByte();
                                        rdrModel.BaseStream.Position += 4;
                                        break;

                                    default:
                                        // For an unhandled stride, parsing stops with vertData
                                        // partly filled and no faces read.
                                        MessageBox.Show("Not yet implemented!\n\nvertTableSize = " + arxForm.acModel.vertTableSize, "Vert Read", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                                        return;
                                }
                            }
                            refSize = rdrModel.ReadInt32();
                            // Faces are three 16-bit indices, 6 bytes each, so a 600-byte block
                            // gives 100 faces.
                            arxForm.acModel.facesUsed = refSize / 6;
                            arxForm.acModel.faceData = new arxForm.acFaceStruct[arxForm.acModel.facesUsed];
                            for (int i = 0; i < arxForm.acModel.facesUsed; i++)
                            {
                                arxForm.acModel.faceData[i].faceIndex.Y = rdrModel.ReadUInt16();                            // Face Index is in reversed order so we need to flip it again //
                                arxForm.acModel.faceData[i].faceIndex.X = rdrModel.ReadUInt16();
                                arxForm.acModel.faceData[i].faceIndex.Z = rdrModel.ReadUInt16();
                            }
                            arxForm.acModel.CValues = new int[5];
                            // Five count-prefixed blocks are skipped, each by its own byte count.
                            for (int i = 0; i < 5; i++)
                            {
                                arxForm.acModel.CValues[i] = rdrModel.ReadInt32();
                                rdrModel.BaseStream.Position += arxForm.acModel.CValues[i];
                            }
                            rdrModel.BaseStream.Position += 7;
                            arxForm.acModel.meshCount = rdrModel.ReadInt32();
                            arxForm.acModel.meshData = new arxForm.acMeshStruct[arxForm.acModel.meshCount];
                            arxForm.acModel.faceCount = 0;
                            // Each mesh record is 36 bytes: 12 skipped, X, 4 skipped, Y, Z, W, 4
                            // skipped. faceCount is the sum of all W values.
                            for (int i = 0; i < arxForm.acModel.meshCount; i++)
                            {
                                rdrModel.BaseStream.Position += 12;
                                arxForm.acModel.meshData[i].meshTable.X = rdrModel.ReadInt32();
                                rdrModel.BaseStream.Position += 4;
                                arxForm.acModel.meshData[i].meshTable.Y = rdrModel.ReadInt32();
                                arxForm.acModel.meshData[i].meshTable.Z = rdrModel.ReadInt32();
                                arxForm.acModel.meshData[i].meshTable.W = rdrModel.ReadInt32();
                                rdrModel.BaseStream.Position += 4;
                                arxForm.acModel.faceCount += (int)arxForm.acModel.meshData[i].meshTable.W;
                            }
                            // Shadow records use the same 36-byte layout, but their W values are
                            // not added to faceCount.
                            arxForm.acModel.shadowCount = rdrModel.ReadInt32();
                            arxForm.acModel.shadowData = new arxForm.acMeshStruct[arxForm.acModel.shadowCount];
                            for (int i = 0; i < arxForm.acModel.shadowCount; i++)
                            {
                                rdrModel.BaseStream.Position += 12;
                                arxForm.acModel.shadowData[i].meshTable.X = rdrModel.ReadInt32();
                                rdrModel.BaseStream.Position += 4;
                                arxForm.acModel.shadowData[i].meshTable.Y = rdrModel.ReadInt32();
                                arxForm.acModel.shadowData[i].meshTable.Z = rdrModel.ReadInt32();
                                arxForm.acModel.shadowData[i].meshTable.W = rdrModel.ReadInt32();
                                rdrModel.BaseStream.Position += 4;
                            }
                            // Two more length-prefixed blocks are skipped to reach the skin
                            // bindings.
                            for (int i = 0; i < 2; i++)
                            {
                                unkInt = rdrModel.ReadInt32();
                                rdrModel.BaseStream.Position += unkInt;
                            }
                            break;

                        case 3:
                            // Layout 3 reads the stride as a single byte after 11 skipped bytes.
                            // It reads the mesh and shadow tables before the vertices, the reverse
                            // of layout 0.
                            rdrModel.BaseStream.Position += 11;
                            arxForm.acModel.vertTableSize = rdrModel.ReadByte();
                            arxForm.acModel.meshCount = rdrModel.ReadInt32();
                            arxForm.acModel.meshData = new arxForm.acMeshStruct[arxForm.acModel.meshCount];
                            for (int i = 0; i < arxForm.acModel.meshCount; i++)
                            {
                                rdrModel.BaseStream.Position += 12;
                                arxForm.acModel.meshData[i].meshTable.X = rdrModel.ReadInt32();
                                rdrModel.BaseStream.Position += 4;
                                arxForm.acModel.meshData[i].meshTable.Y = rdrModel.ReadInt32();
                                arxForm.acModel.meshData[i].meshTable.Z = rdrModel.ReadInt32();
                                arxForm.acModel.meshData[i].meshTable.W = rdrModel.ReadInt32();
                                rdrModel.BaseStream.Position += 4;
                            }
                            arxForm.acModel.shadowCount = rdrModel.ReadInt32();
                            arxForm.acModel.shadowData = new arxForm.acMeshStruct[arxForm.acModel.shadowCount];
                            for (int i = 0; i < arxForm.acModel.shadowCount; i++)
                            {
                                rdrModel.BaseStream.Position += 12;
                                arxForm.acModel.shadowData[i].meshTable.X = rdrModel.ReadInt32();
                                rdrModel.BaseStream.Position += 4;
                                arxForm.acModel.shadowData[i].meshTable.Y = rdrModel.ReadInt32();
                                arxForm.acModel.shadowData[i].meshTable.Z = rdrModel.ReadInt32();
                                arxForm.acModel.shadowData[i].meshTable.W = rdrModel.ReadInt32();
                                rdrModel.BaseStream.Position += 4;
                            }
                            refSize = rdrModel.ReadInt32();
                            // A zero stride byte throws DivideByZeroException here too.
                            arxForm.acModel.vertCount = refSize / arxForm.acModel.vertTableSize;
                            arxForm.acModel.vertData = new arxForm.acVertStruct[arxForm.acModel.vertCount];
                            for (int i = 0; i < arxForm.acModel.vertCount; i++)
                            {
                                // In this layout, strides 20, 32 and 40 all divide the positions
                                // by the fourth short, unlike strides 32 and 40 in layout 0, which
                                // skip it.
                                switch (arxForm.acModel.vertTableSize)
                                {
                                    case 20:
                                        arxForm.acModel.vertData[i].vertex.X = rdrModel.ReadInt16();
                                        arxForm.acModel.vertData[i].vertex.Y = rdrModel.ReadInt16();
                                        arxForm.acModel.vertData[i].vertex.Z = rdrModel.ReadInt16();
                                        scale = rdrModel.ReadInt16();
                                        arxForm.acModel.vertData[i].vertex.X = arxForm.acModel.vertData[i].vertex.X / scale;
                                        arxForm.acModel.vertData[i].vertex.Y = arxForm.acModel.vertData[i].vertex.Y / scale;
                                        arxForm.acModel.vertData[i].vertex.Z = arxForm.acModel.vertData[i].vertex.Z / scale;
                                        arxForm.acModel.vertData[i].normals.X = rdrModel.ReadInt16();
                                        arxForm.acModel.vertData[i].normals.Y = rdrModel.ReadInt16();
                                        arxForm.acModel.vertData[i].normals.Z = rdrModel.ReadInt16();
                                        rdrModel.BaseStream.Position += 2;
                                        arxForm.acModel.vertData[i].tVert.X = rdrModel.ReadInt16();
                                        arxForm.acModel.vertData[i].tVert.Y = rdrModel.ReadInt16();
                                        break;

                                    case 32:
                                        arxForm.acModel.vertData[i].vertex.X = rdrModel.ReadInt16();
                                        arxForm.acModel.vertData[i].vertex.Y = rdrModel.ReadInt16();
                                        arxForm.acModel.vertData[i].vertex.Z = rdrModel.ReadInt16();
                                        scale = rdrModel.ReadInt16();
                                        arxForm.acModel.vertData[i].vertex.X = arxForm.acModel.vertData[i].vertex.X / scale;
                                        arxForm.acModel.vertData[i].vertex.Y = arxForm.acModel.vertData[i].vertex.Y / scale;
                                        arxForm.acModel.vertData[i].vertex.Z = arxForm.acModel.vertData[i].vertex.Z / scale;
                                        arxForm.acModel.vertData[i].normals.X = rdrModel.ReadInt16();
                                        arxForm.acModel.vertData[i].normals.Y = rdrModel.ReadInt16();
                                        arxForm.acModel.vertData[i].normals.Z = rdrModel.ReadInt16();
                                        rdrModel.BaseStream.Position += 6;
                                        arxForm.acModel.vertData[i].tVert.X = rdrModel.ReadInt16();
                                        arxForm.acModel.vertData[i].tVert.Y = rdrModel.ReadInt16();
                                        arxForm.acModel.vertData[i].boneNum.X = rdrModel.ReadByte();
                                        arxForm.acModel.vertData[i].boneNum.Y = rdrModel.ReadByte();
                                        arxForm.acModel.vertData[i].boneNum.Z = rdrModel.ReadByte();
                                        arxForm.acModel.vertData[i].boneNum.W = rdrModel.ReadByte();
                                        arxForm.acModel.vertData[i].boneWgt.X = rdrModel.ReadByte();
                                        arxForm.acModel.vertData[i].boneWgt.Y = rdrModel.ReadByte();
                                        arxForm.acModel.vertData[i].boneWgt.Z = rdrModel.ReadByte();
                                        arxForm.acModel.vertData[i].boneWgt.W = rdrModel.ReadByte();
                                        break;

                                    case 40:
                                        arxForm.acModel.vertData[i].vertex.X = rdrModel.ReadInt16();
                                        arxForm.acModel.vertData[i].vertex.Y = rdrModel.ReadInt16();
                                        arxForm.acModel.vertData[i].vertex.Z = rdrModel.ReadInt16();
                                        scale = rdrModel.ReadInt16();
                                        arxForm.acModel.vertData[i].vertex.X = arxForm.acModel.vertData[i].vertex.X / scale;
                                        arxForm.acModel.vertData[i].vertex.Y = arxForm.acModel.vertData[i].vertex.Y / scale;
                                        arxForm.acModel.vertData[i].vertex.Z = arxForm.acModel.vertData[i].vertex.Z / scale;
                                        arxForm.acModel.vertData[i].normals.X = rdrModel.ReadInt16();
                                        arxForm.acModel.vertData[i].normals.Y = rdrModel.ReadInt16();
                                        arxForm.acModel.vertData[i].normals.Z = rdrModel.ReadInt16();
                                        rdrModel.BaseStream.Position += 6;
                                        arxForm.acModel.vertData[i].tVert.X = rdrModel.ReadInt16();
                                        arxForm.acModel.vertData[i].tVert.Y = rdrModel.ReadInt16();
                                        arxForm.acModel.vertData[i].boneNum.X = rdrModel.ReadByte();
                                        arxForm.acModel.vertData[i].boneNum.Y = rdrModel.ReadByte();
                                        arxForm.acModel.vertData[i].boneNum.Z = rdrModel.ReadByte();
                                        arxForm.acModel.vertData[i].boneNum.W = rdrModel.ReadByte();
                                        arxForm.acModel.vertData[i].boneNum2.X = rdrModel.ReadByte();
                                        arxForm.acModel.vertData[i].boneNum2.Y = rdrModel.ReadByte();
                                        arxForm.acModel.vertData[i].boneNum2.Z = rdrModel.ReadByte();
                                        arxForm.acModel.vertData[i].boneNum2.W = rdrModel.ReadByte();
                                        arxForm.acModel.vertData[i].boneWgt.X = rdrModel.ReadByte();
                                        arxForm.acModel.vertData[i].boneWgt.Y = rdrModel.ReadByte();
                                        arxForm.acModel.vertData[i].boneWgt.Z = rdrModel.ReadByte();
                                        arxForm.acModel.vertData[i].boneWgt.W = rdrModel.ReadByte();
                                        arxForm.acModel.vertData[i].boneWgt2.X = rdrModel.ReadByte();
                                        arxForm.acModel.vertData[i].boneWgt2.Y = rdrModel.ReadByte();
                                        arxForm.acModel.vertData[i].boneWgt2.Z = rdrModel.ReadByte();
                                        arxForm.acModel.vertData[i].boneWgt2.W = rdrModel.ReadByte();
                                        break;

                                    default:
                                        MessageBox.Show("Not yet implemented!\n\nvertTableSize = " + arxForm.acModel.vertTableSize, "Vert Read", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                                        return;
                                }
                            }
                            // The face block size is divided by 12 for HDMDL (three 32-bit
                            // indices) or by 6 for MDL (three 16-bit indices). Any other type
                            // leaves faceCount as it was in the fresh acModel.
                            refSize = rdrModel.ReadInt32();
                            switch (fileType)
                            {
                                case "HDMDL":
                                    arxForm.acModel.faceCount = refSize / 12;
                                    break;

                                case "MDL":
                                    arxForm.acModel.faceCount = refSize / 6;
                                    break;
                            }
                            arxForm.acModel.faceData = new arxForm.acFaceStruct[arxForm.acModel.faceCount];
                            for (int i = 0; i < arxForm.acModel.faceCount; i++)
                            {
                                switch (fileType)
                                {
                                    case "HDMDL":
                                        arxForm.acModel.faceData[i].faceIndex.Y = rdrModel.ReadUInt32();        // Face Index is in reversed order so we need to flip it again //
                                        arxForm.acModel.faceData[i].faceIndex.X = rdrModel.ReadUInt32();
                                        arxForm.acModel.faceData[i].faceIndex.Z = rdrModel.ReadUInt32();
                                        break;

                                    case "MDL":
                                        arxForm.acModel.faceData[i].faceIndex.Y = rdrModel.ReadUInt16();        // Face Index is in reversed order so we need to flip it again //
                                        arxForm.acModel.faceData[i].faceIndex.X = rdrModel.ReadUInt16();
                                        arxForm.acModel.faceData[i].faceIndex.Z = rdrModel.ReadUInt16();
                                        break;
                                }
                            }
                            break;

                        default:
                            // Any other typeSwitch value stops parsing after the bones, with no
                            // geometry read.
                            MessageBox.Show("New switchType found: " + faceSwitch, "New Switch", MessageBoxButtons.OK, MessageBoxIcon.Information);
                            return;
                    }
                }
                else
                {
                    // The block ID did not match, so acModel keeps only the header and bone data
                    // read so far.
                    MessageBox.Show("Error reading model file!", "Model Read Issue", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }

                    // Read Binding data for Meshes & Faces //
                refSize = rdrModel.ReadInt32();
                // Skin records are fixed at 286 bytes: 17 skipped, a 16-bit bone count, 11
                // skipped, then a 256-byte table of 16-bit bone numbers.
                arxForm.acModel.skinData = new arxForm.acSkinStruct[refSize];
                for (int i = 0; i < refSize; i++)
                {
                    rdrModel.BaseStream.Position += 17;
                    // The 16-bit count is cast to byte, keeping its low 8 bits, so 300 becomes 44.
                    arxForm.acModel.skinData[i].boneCount = (byte)rdrModel.ReadInt16();
                    rdrModel.BaseStream.Position += 11;
                    arxForm.acModel.skinData[i].boneNo = new byte[arxForm.acModel.skinData[i].boneCount];
                    for (int j = 0; j < arxForm.acModel.skinData[i].boneCount; j++)
                    {
                        arxForm.acModel.skinData[i].boneNo[j] = (byte)rdrModel.ReadInt16();
                    }
                    // Skips the unused rest of the table. With 10 bones, 20 bytes are read and 256
                    // − 20 = 236 are skipped.
                    rdrModel.BaseStream.Position += 256 - (arxForm.acModel.skinData[i].boneCount * 2);
                }
                rdrModel.BaseStream.Position += 8;
                // 8 skipped bytes lead to the model scale, which replaces the default of 1.
                arxForm.acModel.modelScale = rdrModel.ReadSingle();
                arxForm.acModel.materialCount = rdrModel.ReadInt32();
                arxForm.acModel.materialId = new string[arxForm.acModel.materialCount];
                // materials is a new jagged array with one three-slot string array per material,
                // each slot left null.
                arxForm.materialStruct.materials = new string[arxForm.acModel.materialCount][];
                for (int i = 0; i < arxForm.acModel.materialCount; i++)
                {
                    arxForm.materialStruct.materials[i] = new string[3];
                    rdrModel.BaseStream.Position += 2;
                    // Each material ID follows 2 skipped bytes, 10 bytes per material.
                    arxForm.acModel.materialId[i] = Convert.ToString(string.Format("{0,4:X4}", rdrModel.ReadInt64())).PadLeft(16, '0');
                }

            }
            finally
            {
                rdrModel.Close();
                strmModel.Close();
            }
        }

        /// <summary>
        /// Parses a skeleton entry into a new arxForm.skeletonStruct. A first pass scans byte by
        /// byte for a 4-byte marker once per bone and records where each bone starts. A second pass
        /// reads each bone's ID, link, parent and 4×4 matrix from those positions.
        /// </summary>
        internal static void readSkeleton(TreeNode tNode)
        {
            byte boneFlag;
            int boneCount;
            Int64 filePos;
            Int64[] bonePointers;
            string fileName, signature, fileType, fileExt;
            string[] tagSeparator = { "," };
            string[] acTag;

            fileExt = common.returnExtension(tNode);

            TreeNode tRoot = common.returnRoot(tNode);
            fileName = arxForm.tempDir + "\\" + tNode.Parent.Parent.Parent.Text + "\\" + tNode.Parent.Parent.Text + "." + fileExt;
            acTag = tNode.Tag.ToString().Split(tagSeparator, StringSplitOptions.None);
            filePos = Convert.ToInt64(acTag[2]);

                // Read Skeleton header //
            FileStream strmSkeleton = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.None);
            BinaryReader rdrSkeleton = new BinaryReader(strmSkeleton);
            try
            {
                // The bone count sits 19 bytes after the entry offset, and the scan starts right
                // after it.
                rdrSkeleton.BaseStream.Position = filePos + 19;
                boneCount = rdrSkeleton.ReadInt32();
                arxForm.skeletonStruct = new arxForm.acSkeletonStruct[boneCount];

                bonePointers = new Int64[boneCount];
                for (int i = 0; i < boneCount; i++)
                {
                    // The scan for bone i begins where the previous marker ended, so markers are
                    // matched in file order. If none is found before the end, ReadInt32 throws
                    // EndOfStreamException, and it propagates past the finally.
                    signature = Convert.ToString(string.Format("{0,4:X4}", rdrSkeleton.ReadInt32())).PadLeft(8, '0');       // Intro of the boneData block 0x95 0x74 0x10 0x49
                    while (signature != "95741049")
                    {
                        // Stepping back 3 after a 4-byte read advances the window by one byte, so
                        // the marker is found at any alignment.
                        rdrSkeleton.BaseStream.Position -= 3;
                        signature = Convert.ToString(string.Format("{0,4:X4}", rdrSkeleton.ReadInt32())).PadLeft(8, '0');
                    }
                    // The recorded start is 8 bytes before the marker, because the position is 4
                    // past its start. The second pass reads the ID there, skips 4 bytes and meets
                    // the marker.
                    bonePointers[i] = rdrSkeleton.BaseStream.Position - 12;
                }
                int k = 0;      // bone index
                // k indexes skeletonStruct in the same order as the recorded positions.
                foreach (Int64 bonePointer in bonePointers)
                {
                    rdrSkeleton.BaseStream.Position = bonePointer;
                    arxForm.skeletonStruct[k].boneID = Convert.ToString(string.Format("{0,4:X4}", rdrSkeleton.ReadInt32())).PadLeft(8, '0');
                    rdrSkeleton.BaseStream.Position += 4;
                    // Re-reading the marker confirms the recorded position, and the link value
                    // follows it directly.
                    signature = Convert.ToString(string.Format("{0,4:X4}", rdrSkeleton.ReadInt32())).PadLeft(8, '0');
                    arxForm.skeletonStruct[k].linkTo = Convert.ToString(string.Format("{0,4:X4}", rdrSkeleton.ReadInt32())).PadLeft(8, '0');
                    if (signature == "95741049")                        // Intro of the boneData block 0x95 0x74 0x10 0x49
                    {   // Bone Parent // 
                        boneFlag = rdrSkeleton.ReadByte();

                        // The first flag byte decides whether a 4-byte parent ID and 4 skipped
                        // bytes follow. Flag 3 stores "ROOT" as the parent and reads nothing more.
                        if (boneFlag == 3)                              // AC Mirage ROOT bone
                        {
                            arxForm.skeletonStruct[k].parent = "ROOT";
                        }
                        else
                        {
                            arxForm.skeletonStruct[k].parent = Convert.ToString(string.Format("{0,4:X4}", rdrSkeleton.ReadInt32())).PadLeft(8, '0');
                            rdrSkeleton.BaseStream.Position += 4;
                        }

                        // A second flag byte follows; the value 2 skips 8 more bytes before the
                        // matrix.
                        boneFlag = rdrSkeleton.ReadByte();
                        if (boneFlag == 2)                              // Revelations ROOT bone has 8 null bytes after BoneLength
                        {
                            rdrSkeleton.BaseStream.Position += 8;
                        }

                        // Sixteen floats fill the bone matrix row by row, from M11 to M44.
                        arxForm.skeletonStruct[k].boneMatrix.M11 = rdrSkeleton.ReadSingle();
                        arxForm.skeletonStruct[k].boneMatrix.M12 = rdrSkeleton.ReadSingle();
                        arxForm.skeletonStruct[k].boneMatrix.M13 = rdrSkeleton.ReadSingle();
                        arxForm.skeletonStruct[k].boneMatrix.M14 = rdrSkeleton.ReadSingle();                              // Bone Transformation Matrix 
                        arxForm.skeletonStruct[k].boneMatrix.M21 = rdrSkeleton.ReadSingle();
                        arxForm.skeletonStruct[k].boneMatrix.M22 = rdrSkeleton.ReadSingle();
                        arxForm.skeletonStruct[k].boneMatrix.M23 = rdrSkeleton.ReadSingle();
                        arxForm.skeletonStruct[k].boneMatrix.M24 = rdrSkeleton.ReadSingle();
                        arxForm.skeletonStruct[k].boneMatrix.M31 = rdrSkeleton.ReadSingle();
                        arxForm.skeletonStruct[k].boneMatrix.M32 = rdrSkeleton.ReadSingle();
                        arxForm.skeletonStruct[k].boneMatrix.M33 = rdrSkeleton.ReadSingle();
                        arxForm.skeletonStruct[k].boneMatrix.M34 = rdrSkeleton.ReadSingle();
                        arxForm.skeletonStruct[k].boneMatrix.M41 = rdrSkeleton.ReadSingle();
                        arxForm.skeletonStruct[k].boneMatrix.M42 = rdrSkeleton.ReadSingle();
                        arxForm.skeletonStruct[k].boneMatrix.M43 = rdrSkeleton.ReadSingle();
                        arxForm.skeletonStruct[k].boneMatrix.M44 = rdrSkeleton.ReadSingle();
                    }
                    else
                    {
                        // The reported offset is 4 bytes before the current position, where the
                        // link value began. The return leaves the later bones at their defaults.
                        MessageBox.Show("Skeleton error at " + (rdrSkeleton.BaseStream.Position - 4).ToString(), "Skeleton Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        return;
                    }
                    k++;
                }
            }
            finally
            {
                rdrSkeleton.Close();
                strmSkeleton.Close();
            }
        }
    }
}
