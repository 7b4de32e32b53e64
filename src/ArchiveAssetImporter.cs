/*
 * Reads an archive and its datafiles into the static fields of arxForm and into the tree view,
 * then decodes single assets from them. readForge walks the archive's chained index tables into
 * arxForm.fileStructs. expandDatafile joins one datafile's compressed chunks into a file under
 * arxForm.tempDir, and readDatafile then either adds one typed child node or fills
 * arxForm.dataStructs from such a file. The asset readers reopen the tempDir file named after the
 * node's ancestors and seek to the offset kept in the node's comma-separated Tag. The methods pick
 * between two record layouts by whether an index equals 25, called layout 25 below.
 */
using ArchiveX;
using Microsoft.DirectX;
using System;
using System.Globalization;
using System.IO;
using System.Windows.Forms;
namespace ARchive_neXt
{
	internal class ArchiveAssetImporter
	{
		/// <summary>
		/// Rebuilds a DDS texture from an entry and returns the path it wrote, or "" when reading
		/// failed. It reads the dimensions, format code, mip count and pixel payload at the offset
		/// in Tag part 2, then writes a standard DDS header and the payload to
		/// tempDir\&lt;great-grandparent&gt;\&lt;node text&gt;.&lt;Tag part 1&gt;. Write errors are
		/// only reported, so the path is still returned after one.
		/// </summary>
		internal static string createDDS(TreeNode tNode)
		{
			byte[] data = new byte[0];
			// The four DDS magic characters are written one byte each, since they are ASCII.
			string[] header = new string[]
			{
				"D",
				"D",
				"S",
				" "
			};
			// Only a starting value; common.returnDXT replaces it before anything is written.
			string[] dxtHeader = new string[]
			{
				"D",
				"X"
			};
			string[] separator = new string[]
			{
				","
			};
			string ext = string.Empty;
			// Tag holds comma parts: part 1 is the output extension and part 2 is the entry's byte
			// offset in the unpacked datafile.
			string[] tagParts = tNode.Tag.ToString().Split(separator, StringSplitOptions.None);
			ext = common.returnExtension(tNode);
			// The source is the unpacked datafile: the grandparent node names the file and the
			// great-grandparent names its folder under tempDir.
			string src = arxForm.tempDir + "\\" + tNode.Parent.Parent.Parent.Text + "\\" + tNode.Parent.Parent.Text + "." + ext;
			string dest = arxForm.tempDir + "\\" + tNode.Parent.Parent.Parent.Text + "\\" + tNode.Text + "." + tagParts[1];
			int imageIndex = tNode.ImageIndex;
			long pointer;
			// The texture header starts 11 bytes into the entry for layout 25 and 15 bytes
			// otherwise; an offset of 1000 gives 1011 or 1015.
			if (imageIndex == 25)
			{
				pointer = Convert.ToInt64(tagParts[2]) + 11L;
			}
			else
			{
				pointer = Convert.ToInt64(tagParts[2]) + 15L;
			}
			int width = 0;
			int height = 0;
			int dxt = 0;
			int mipCount = 0;
			int size = 0;
			bool errFound = false;
			// The file is opened before the try, with FileShare.None, so a file that is missing or
			// already open makes this throw to the caller instead of showing the message below.
			FileStream input = new FileStream(src, FileMode.Open, FileAccess.Read, FileShare.None);
			BinaryReader binaryReader = new BinaryReader(input);
			try
			{
				// Record read here: width, height, 4 skipped bytes, format code, 8 skipped bytes,
				// mip count, then a gap (48 bytes for layout 25, 117 otherwise) before the payload
				// length and the payload itself.
				binaryReader.BaseStream.Position = pointer;
				width = binaryReader.ReadInt32();
				height = binaryReader.ReadInt32();
				binaryReader.BaseStream.Position += 4L;
				dxt = binaryReader.ReadInt32();
				binaryReader.BaseStream.Position += 8L;
				mipCount = binaryReader.ReadInt32();
				if (imageIndex == 25)
				{
					binaryReader.BaseStream.Position += 48L;
				}
				else
				{
					binaryReader.BaseStream.Position += 117L;
				}
				// size is both the count of payload bytes copied and the DDS linear-size field
				// below; ReadBytes returns fewer bytes without throwing if the file ends early.
				size = binaryReader.ReadInt32();
				data = binaryReader.ReadBytes(size);
			}
			catch (Exception ex)
			{
				MessageBox.Show("Error reading the image file!\n\n" + ex.Message + "\n\n" + ex.StackTrace, "Image Read Error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
				errFound = true;
			}
			// Closed before the error check so the source is released on both paths.
			binaryReader.Close();
			input.Close();
			if (errFound)
			{
				// findMaterial stores this result as it is, so a failed texture shows up there as
				// an empty string.
				return "";
			}
			FileStream output = new FileStream(dest, FileMode.Create, FileAccess.Write, FileShare.None);
			BinaryWriter binaryWriter = new BinaryWriter(output);
			try
			{
				for (int i = 0; i < header.Length; i++)
				{
					binaryWriter.Write(Convert.ToChar(header[i]));
				}
				// Header order follows the DDS standard: magic, header size 124, flags, height,
				// width, linear size, depth, mip count, then 11 reserved dwords.
				binaryWriter.Write(124);
				binaryWriter.Write(659463);
				// DDS stores height ahead of width, the reverse of the order they were read in.
				binaryWriter.Write(height);
				binaryWriter.Write(width);
				binaryWriter.Write(size);
				binaryWriter.Write(0);
				binaryWriter.Write(mipCount);
				for (int i = 0; i < 11; i++)
				{
					binaryWriter.Write(0);
				}
				// Start of the 32-byte pixel-format block: its size, its flags, the four-character
				// code from returnDXT, then five zero dwords for bit count and the four channel
				// masks.
				binaryWriter.Write(32);
				// Format codes 0 and 7 get flags 64 and every other code gets 4; the code itself
				// becomes the four-character code through common.returnDXT.
				if (dxt == 0 || dxt == 7)
				{
					binaryWriter.Write(64);
				}
				else
				{
					binaryWriter.Write(4);
				}
				dxtHeader = common.returnDXT(dxt);
				for (int i = 0; i < dxtHeader.Length; i++)
				{
					binaryWriter.Write(Convert.ToChar(dxtHeader[i]));
				}
				for (int i = 0; i < 5; i++)
				{
					binaryWriter.Write(0);
				}
				// Caps value, followed by four zero dwords that end the header; with a
				// four-character code the header is 128 bytes before the payload.
				binaryWriter.Write(4198408);
				for (int i = 0; i < 4; i++)
				{
					binaryWriter.Write(0);
				}
				binaryWriter.Write(data);
			}
			catch (Exception ex2)
			{
				MessageBox.Show("Error writing the image file!\n\n" + ex2.Message + "\n\n" + ex2.StackTrace, "Image Write Error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
			}
			// Flush and close also run after a write error, which leaves whatever was already
			// written in the file.
			binaryWriter.Flush();
			binaryWriter.Close();
			output.Close();
			// The old Tag moves into ImageKey, which in WinForms also sets ImageIndex to -1. The
			// new Tag is "<parent name>,<dest>", so the node no longer holds the offset form
			// parsed above.
			tNode.ImageKey = tNode.Tag.ToString();
			tNode.Tag = tNode.Parent.Name + "," + dest;
			return dest;
		}

		/// <summary>
		/// Unpacks a datafile stored as a chain of compressed chunks. Starting at the offset in Tag
		/// part 0, it skips a length-prefixed block, then reads chunks for as long as each is
		/// preceded by the 8-byte marker. Blocks are decompressed with Archive_XLZO and appended to
		/// tempDir\&lt;parent text&gt;\&lt;name&gt;.ac3. On success the node is renamed "ac3", its
		/// Tag is set to 0 and its first child is removed.
		/// </summary>
		internal static void expandDatafile(string strPath, TreeNode tNode)
		{
			Archive_XLZO archive_XLZO = new Archive_XLZO();
			string[] separator = new string[]
			{
				","
			};
			// Only the first comma part is used here: the datafile's offset in the archive at
			// strPath.
			string tagOffset = tNode.Tag.ToString().Split(separator, StringSplitOptions.None)[0];
			long pointer = Convert.ToInt64(tagOffset);
			int imageIndex = tNode.ImageIndex;
			FileStream input = new FileStream(strPath, FileMode.Open, FileAccess.Read, FileShare.None);
			BinaryReader binaryReader = new BinaryReader(input);
			string marker = "";
			string fileName = "";
			string outPath = "";
			FileStream output = null;
			// The wait form's label is only touched when arxForm.preLoad is false; the other
			// readers use the same guard.
			if (!arxForm.preLoad)
			{
				arxWaiting.updateMessageLabel("Decompressing datafile ...");
			}
			try
			{
				// For layout 25 the length prefix sits 440 bytes further in and counts 8-byte
				// units, so a prefix of 3 skips 24 bytes instead of 3.
				if (imageIndex == 25)
				{
					pointer += 440L;
				}
				binaryReader.BaseStream.Position = pointer;
				int skipSize = binaryReader.ReadInt32();
				if (imageIndex == 25)
				{
					skipSize *= 8;
				}
				binaryReader.BaseStream.Position += skipSize;
				// The 8 bytes are read as a little-endian long and printed as hex, so the string
				// compared against lists the file's bytes in reverse order. X8 gives at least
				// eight digits, and PadLeft fills shorter values up to 16.
				marker = string.Format(CultureInfo.InvariantCulture, "{0:X8}", binaryReader.ReadInt64()).PadLeft(16, '0');
				// Without the marker at the first chunk nothing is written. Invoke runs Close on
				// the thread that owns the wait form before it is disposed and cleared.
				if (marker != "1004FA9957FBAA33")
				{
					if (!arxForm.preLoad)
					{
						arxForm.waitForm.Invoke(new Action(arxForm.waitForm.Close));
						arxForm.waitForm.Dispose();
						arxForm.waitForm = null;
					}
					binaryReader.Close();
					input.Close();
					MessageBox.Show("This is not a compressed DATAFILE, and its contents are unknown.", "Not a Compressed DATAFILE", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
					return;
				}
				// Chunk header: 2 skipped bytes, the algorithm byte passed to Decompress, two
				// shorts, the block count, then one (uncompressed, compressed) ushort pair per
				// block.
				while (marker == "1004FA9957FBAA33")
				{
					binaryReader.BaseStream.Position += 2L;
					byte algorithm = binaryReader.ReadByte();
					int unkShort1 = binaryReader.ReadInt16();
					int unkShort2 = binaryReader.ReadInt16();
					int blockCount = binaryReader.ReadInt16();
					ushort[] compressedSizes = new ushort[blockCount];
					ushort[] uncompressedSizes = new ushort[blockCount];
					for (int i = 0; i < blockCount; i++)
					{
						uncompressedSizes[i] = binaryReader.ReadUInt16();
						compressedSizes[i] = binaryReader.ReadUInt16();
					}
					// The name is taken from the node text once and then passed through
					// common.returnFilename on every chunk.
					if (fileName == "")
					{
						fileName = tNode.Text;
					}
					fileName = common.returnFilename(fileName);
					outPath = arxForm.tempDir + "\\" + tNode.Parent.Text + "\\" + fileName + ".ac3";
					if (!Directory.Exists(arxForm.tempDir + "\\" + tNode.Parent.Text))
					{
						Directory.CreateDirectory(arxForm.tempDir + "\\" + tNode.Parent.Text);
					}
					int pgCount = 0;
					// FileMode.Append reopens the file for each chunk and adds to its end, so a
					// file left from an earlier run is extended rather than replaced.
					output = new FileStream(outPath, FileMode.Append, FileAccess.Write, FileShare.None);
					BinaryWriter binaryWriter = new BinaryWriter(output);
					for (int j = 0; j < blockCount; j++)
					{
						byte[] block;
						// Each block is led by a 4-byte value that is read past before the block
						// bytes.
						int unkInt = binaryReader.ReadInt32();
						byte[] compressedBlock = binaryReader.ReadBytes(compressedSizes[j]);
						// Equal sizes mark a block stored without compression, so its bytes are
						// copied as they are.
						if (compressedSizes[j] != uncompressedSizes[j])
						{
							block = archive_XLZO.Decompress(algorithm, compressedBlock, uncompressedSizes[j]);
						}
						else
						{
							block = compressedBlock;
						}
						binaryWriter.Write(block);
						// Progress is sent every pgRefresh blocks on a 0–360 scale and skipped on
						// the last block: 10 blocks with pgRefresh 2 give 72, 144, 216 and 288.
						if (arxForm.pgMeter)
						{
							pgCount++;
							if (pgCount == arxForm.pgRefresh)
							{
								if (j + 1 != blockCount)
								{
									int pgVal = (int)((double)(j + 1) / (double)blockCount * 360.0);
									if (arxForm.waitForm != null)
									{
										arxWaiting.updateProgress(pgVal);
									}
									pgCount = 0;
								}
							}
						}
					}
					// The 8 bytes after the last block decide whether another chunk follows; if
					// the file ends here, ReadInt64 throws and the catch reports the error.
					marker = string.Format(CultureInfo.InvariantCulture, "{0:X8}", binaryReader.ReadInt64()).PadLeft(16, '0');
					binaryWriter.Flush();
					binaryWriter.Close();
					output.Close();
				}
				// Marks the node as expanded; removing the first child throws into the catch if
				// the node has no children.
				tNode.Tag = 0;
				tNode.Name = "ac3";
				tNode.Nodes.RemoveAt(0);
			}
			catch (Exception ex)
			{
				// Only the output is closed here; the input reader and stream are closed after the
				// catch on both paths.
				MessageBox.Show("Error expanding DATAFILE\n\n" + ex.Message + "\n\n" + ex.StackTrace, "DATAFILE Error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
				if (output != null)
				{
					output.Close();
				}
			}
			binaryReader.Close();
			input.Close();
		}

		/// <summary>
		/// Resolves a material's three texture slots into DDS file paths. It reads a texture-set ID
		/// from the material entry, finds the node keyed by that ID under the root, and reads three
		/// IDs from that set's entry. Each ID found becomes a node whose DDS is reused or created.
		/// Each slot returns "NULL", "00000000" or a path. The set's text is stored in
		/// arxForm.arxTexSetName.
		/// </summary>
		internal static string[] findMaterial(TreeNode tNode)
		{
			// If the texture set isn't found, all three slots stay "NULL".
			string[] texSetRef = new string[]
			{
				"NULL",
				"NULL",
				"NULL"
			};
			string[] separator = new string[]
			{
				","
			};
			string src = string.Empty;
			string ext = string.Empty;
			string texSetID = string.Empty;
			ext = common.returnExtension(tNode);
			TreeNode rootNode = common.returnRoot(tNode);
			TreeNode[] texNodes = new TreeNode[3];
			string[] tagParts = tNode.Tag.ToString().Split(separator, StringSplitOptions.None);
			int imageIndex = tNode.ImageIndex;
			src = arxForm.tempDir + "\\" + tNode.Parent.Parent.Parent.Text + "\\" + tNode.Parent.Parent.Text + "." + ext;
			long pointer;
			// The texture-set ID lies 19 bytes (layout 25) or 27 bytes past the entry offset and
			// is 4 or 8 bytes wide; a 4-byte 0x1A2B becomes "00001A2B".
			if (imageIndex == 25)
			{
				pointer = Convert.ToInt64(tagParts[2]) + 19L;
			}
			else
			{
				pointer = Convert.ToInt64(tagParts[2]) + 27L;
			}
			TreeNode[] foundResults;
			using (FileStream fileStream = new FileStream(src, FileMode.Open, FileAccess.Read, FileShare.None))
			{
				BinaryReader binaryReader = new BinaryReader(fileStream);
				binaryReader.BaseStream.Position = pointer;
				if (imageIndex == 25)
				{
					texSetID = string.Format(CultureInfo.InvariantCulture, "{0:X4}", binaryReader.ReadInt32()).PadLeft(8, '0');
				}
				else
				{
					texSetID = string.Format(CultureInfo.InvariantCulture, "{0:X4}", binaryReader.ReadInt64()).PadLeft(16, '0');
				}
				// Nodes.Find matches node Names and searches all levels, so IDs work as node keys;
				// only the first match is used.
				foundResults = rootNode.Nodes.Find(texSetID, true);
				if (foundResults.Length != 0)
				{
					arxForm.arxTexSetName = foundResults[0].Text;
					// The set's own Tag offset is used, but the read still happens in the
					// material's file, so the set entry is taken to lie in the same unpacked
					// datafile.
					tagParts = foundResults[0].Tag.ToString().Split(separator, StringSplitOptions.None);
					if (imageIndex == 25)
					{
						pointer = Convert.ToInt64(tagParts[2]) + 13L;
					}
					else
					{
						pointer = Convert.ToInt64(tagParts[2]) + 17L;
					}
					binaryReader.BaseStream.Position = pointer;
					// The three IDs start 13 (layout 25) or 17 bytes past the set's offset, each
					// followed by 2 skipped bytes.
					for (int i = 0; i < 3; i++)
					{
						if (imageIndex == 25)
						{
							texSetRef[i] = string.Format(CultureInfo.InvariantCulture, "{0:X4}", binaryReader.ReadInt32()).PadLeft(8, '0');
						}
						else
						{
							texSetRef[i] = string.Format(CultureInfo.InvariantCulture, "{0:X4}", binaryReader.ReadInt64()).PadLeft(16, '0');
						}
						binaryReader.BaseStream.Position += 2L;
					}
					for (int j = 0; j < 3; j++)
					{
						// IDs equal to "00000000" are left as they are; any other ID becomes the
						// found node's text or "NULL".
						if (!(texSetRef[j] == "00000000"))
						{
							if (!(texSetRef[j] == "NULL"))
							{
								foundResults = rootNode.Nodes.Find(texSetRef[j], true);
								if (foundResults.Length != 0)
								{
									foundResults = rootNode.Nodes.Find(texSetRef[j], true);
									if (foundResults.Length != 0)
									{
										texSetRef[j] = foundResults[0].Text;
										texNodes[j] = foundResults[0];
									}
									else
									{
										texSetRef[j] = "NULL";
									}
								}
								else
								{
									texSetRef[j] = "NULL";
								}
							}
						}
					}
				}
			}
			// A DDS already at tempDir\<texture's great-grandparent>\<name>.DDS is reused.
			// Otherwise createDDS builds one, naming it with the texture's Tag part 1 and
			// returning "" on a read error.
			for (int k = 0; k < 3; k++)
			{
				string path;
				if (!(texSetRef[k] == "NULL"))
				{
					if (!(texSetRef[k] == "00000000"))
					{
						path = arxForm.tempDir + "\\" + texNodes[k].Parent.Parent.Parent.Text + "\\" + texSetRef[k] + ".DDS";
						texSetRef[k] = ((!File.Exists(path)) ? createDDS(texNodes[k]) : path);
					}
				}
			}
			return texSetRef;
		}

		/// <summary>
		/// Reads the directory of an unpacked datafile. A leading count of 0 means the file holds
		/// one asset: its 4-character type becomes the key of a new child node, which gets the
		/// matching context menu. Otherwise it reads the ID table and then one record per entry
		/// into arxForm.dataStructs, keeping each record's name and payload position. A missing
		/// file only shows a message.
		/// </summary>
		internal static void readDatafile(string strPath, TreeNode tNode)
		{
			int imageIndex = tNode.ImageIndex;
			if (File.Exists(strPath))
			{
				FileStream input = new FileStream(strPath, FileMode.Open, FileAccess.Read, FileShare.None);
				BinaryReader binaryReader = new BinaryReader(input);
				if (!arxForm.preLoad)
				{
					arxWaiting.updateMessageLabel("Reading datafile information ...");
				}
				try
				{
					short entryCount = binaryReader.ReadInt16();
					if (entryCount == 0)
					{
						ContextMenuStrip contextMenuStrip = new ContextMenuStrip();
						string fileType = "";
						string tag = "";
						string[] separator = new string[]
						{
							"\\",
							"."
						};
						// Splitting on backslash and dot makes the second-to-last piece the base
						// name: "C:\t\x\abc.bin" gives "abc".
						string[] pathParts = strPath.Split(separator, StringSplitOptions.None);
						TreeNode treeNode = tNode;
						for (int i = 0; i < 4; i++)
						{
							// ReadChar decodes with the reader's default UTF-8, so four ASCII
							// characters take four bytes.
							fileType += binaryReader.ReadChar().ToString();
						}
						tag = fileType;
						treeNode.Nodes.Add(fileType, pathParts[pathParts.Length - 2]);
						treeNode.LastNode.Tag = tag;
						// Menu by type key: "DDS" gets arxImages, "MDL" and "MDL_2" get arxModels,
						// "SKEL" gets arxSkeletons, anything else gets arxExport.
						string name = treeNode.LastNode.Name;
						if (name != null)
						{
							if (!(name == "DDS"))
							{
								if (!(name == "MDL"))
								{
									if (!(name == "MDL_2"))
									{
										if (!(name == "SKEL"))
										{
											contextMenuStrip = arxForm.arxExport;
										}
										else
										{
											contextMenuStrip = arxForm.arxSkeletons;
										}
									}
									else
									{
										contextMenuStrip = arxForm.arxModels;
									}
								}
								else
								{
									contextMenuStrip = arxForm.arxModels;
								}
							}
							else
							{
								contextMenuStrip = arxForm.arxImages;
							}
						}
						treeNode.LastNode.ContextMenuStrip = contextMenuStrip;
					}
					else
					{
						int pgCount = 0;
						int unnamedCount = 0;
						string[] fileIDs = new string[entryCount];
						// Replaces any earlier table in the shared arxForm.dataStructs.
						arxForm.dataStructs = new arxForm.acDataStruct[entryCount];
						for (int j = 0; j < entryCount; j++)
						{
							// ID entries are 4 bytes (layout 25, 8 hex digits) or 8 bytes (16
							// digits), each followed by 6 skipped bytes, so the table takes 10 or
							// 14 bytes per entry.
							if (imageIndex == 25)
							{
								fileIDs[j] = string.Format(CultureInfo.InvariantCulture, "{0:X4}", binaryReader.ReadInt32()).PadLeft(8, '0');
							}
							else
							{
								fileIDs[j] = string.Format(CultureInfo.InvariantCulture, "{0:X4}", binaryReader.ReadInt64()).PadLeft(16, '0');
							}
							binaryReader.BaseStream.Position += 6L;
							// Same progress scheme as expandDatafile: every pgRefresh entries,
							// scaled to 360, with none on the last entry.
							if (arxForm.pgMeter)
							{
								pgCount++;
								if (pgCount == arxForm.pgRefresh)
								{
									if (j + 1 != entryCount)
									{
										int pgVal = (int)((double)(j + 1) / (double)entryCount * 360.0);
										if (arxForm.waitForm != null)
										{
											arxWaiting.updateProgress(pgVal);
										}
										pgCount = 0;
									}
								}
							}
						}
						// Layout 25 has a length-prefixed block between the ID table and the
						// records; here its length counts plain bytes.
						if (imageIndex == 25)
						{
							int skipSize = binaryReader.ReadInt32();
							binaryReader.BaseStream.Position += skipSize;
						}
						// Records pair with the ID table by index, so record k gets fileIDs[k].
						// Each record holds a data ID, a payload size, a name length and the
						// name's characters.
						for (int k = 0; k < entryCount; k++)
						{
							arxForm.dataStructs[k] = default(arxForm.acDataStruct);
							arxForm.dataStructs[k].forgeID = imageIndex;
							arxForm.dataStructs[k].dsFileID = fileIDs[k];
							arxForm.dataStructs[k].dsDataID = binaryReader.ReadInt32();
							arxForm.dataStructs[k].dsDataSize = binaryReader.ReadInt32();
							arxForm.dataStructs[k].dsFileNameSize = binaryReader.ReadInt32();
							arxForm.dataStructs[k].dsFileName = "";
							for (int l = 0; l < arxForm.dataStructs[k].dsFileNameSize; l++)
							{
								char nameChar = binaryReader.ReadChar();
								arxForm.dataStructs[k].dsFileName += nameChar.ToString();
							}
							// Empty names get numbered placeholders such as "Unnamed_0000" and
							// "Unnamed_0001", counted over unnamed entries only.
							if (arxForm.dataStructs[k].dsFileName == "")
							{
								arxForm.dataStructs[k].dsFileName = "Unnamed_" + unnamedCount.ToString().PadLeft(4, '0');
								unnamedCount++;
							}
							arxForm.dataStructs[k].dsFileName = common.returnFilename(arxForm.dataStructs[k].dsFileName);
							// The pointer is kept one byte before the flag byte read next, so the
							// flag sits at dsDataPointer + 1.
							arxForm.dataStructs[k].dsDataPointer = binaryReader.BaseStream.Position - 1L;
							// A flag of 1 adds 3 bytes, a count and that many 12-byte items before
							// the payload; a count of 2 puts the payload 3 + 4 + 24 = 31 bytes
							// after the flag.
							if (binaryReader.ReadByte() == 1)
							{
								binaryReader.BaseStream.Position += 3L;
								int extraCount = binaryReader.ReadInt32();
								binaryReader.BaseStream.Position += 12 * extraCount;
							}
							// Skipping the payload lands on the next record, so each later record
							// depends on dsDataSize being exact.
							binaryReader.BaseStream.Position += (long)arxForm.dataStructs[k].dsDataSize;
							if (arxForm.pgMeter)
							{
								pgCount++;
								if (pgCount == arxForm.pgRefresh)
								{
									if (k + 1 != entryCount)
									{
										int pgVal = (int)((double)(k + 1) / (double)entryCount * 360.0);
										if (arxForm.waitForm != null)
										{
											arxWaiting.updateProgress(pgVal);
										}
										pgCount = 0;
									}
								}
							}
						}
					}
				}
				catch (Exception ex)
				{
					// A read failure, such as a short file, stops the loop; entries already filled
					// stay in dataStructs and the rest keep default values.
					MessageBox.Show("Error reading the DATFILE!\n\n" + ex.Message + "\n\n" + ex.StackTrace, "DATAFILE Error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
				}
				binaryReader.Close();
				input.Close();
				return;
			}
			MessageBox.Show("DATAFILE missing!", "Missing File", MessageBoxButtons.OK, MessageBoxIcon.Hand);
		}

		/// <summary>
		/// Reads an archive whose header starts with the null-terminated signature "scimitar",
		/// matched in any case. Next come an int kept as forgeID and a header offset; the header
		/// gives the file count and the first of a chain of index tables. Each table fills a slice
		/// of arxForm.fileStructs with data pointer, data ID and size, then reads the name records
		/// for the same slice.
		/// </summary>
		internal static void readForge(string strPath, TreeNode tNode)
		{
			FileStream input = new FileStream(strPath, FileMode.Open, FileAccess.Read, FileShare.None);
			BinaryReader binaryReader = new BinaryReader(input);
			if (!arxForm.preLoad)
			{
				arxWaiting.updateMessageLabel("Reading forge file ...");
			}
			try
			{
				string signature = "";
				char c;
				while ((c = binaryReader.ReadChar()) != '\0')
				{
					signature += c.ToString();
				}
				if (signature.ToLower() == "scimitar")
				{
					int forgeID = binaryReader.ReadInt32();
					long headerOffset = binaryReader.ReadInt64();
					binaryReader.BaseStream.Position = headerOffset;
					// fileStructs is sized by this count, so each table's firstIndex + entryCount
					// must stay within it or the catch reports an index error.
					int fileCount = binaryReader.ReadInt32();
					// The first table's offset lies 28 bytes after the count for layout 25 and 32
					// bytes after it otherwise.
					if (forgeID == 25)
					{
						binaryReader.BaseStream.Position += 28L;
					}
					else
					{
						binaryReader.BaseStream.Position += 32L;
					}
					long tableOffset = binaryReader.ReadInt64();
					arxForm.fileStructs = new arxForm.acFileStruct[fileCount];
					// The tables form a linked list: each gives the next one's offset, and -1 ends
					// the chain.
					while (tableOffset != -1L)
					{
						binaryReader.BaseStream.Position = tableOffset;
						// Table header: entry count, 4 skipped bytes, offset of the index records,
						// next table offset, first index into fileStructs, a second int, and
						// offset of the name records.
						int entryCount = binaryReader.ReadInt32();
						binaryReader.BaseStream.Position += 4L;
						long dataOffset = binaryReader.ReadInt64();
						tableOffset = binaryReader.ReadInt64();
						int firstIndex = binaryReader.ReadInt32();
						int secondIndex = binaryReader.ReadInt32();
						long nameOffset = binaryReader.ReadInt64();
						binaryReader.BaseStream.Position = dataOffset;
						int pgCount = 0;
						// Index records lie back to back: an 8-byte pointer, the data ID (4 bytes
						// for layout 25, else 8) and a 4-byte size, so 16 or 20 bytes each.
						for (int i = firstIndex; i < firstIndex + entryCount; i++)
						{
							arxForm.fileStructs[i] = default(arxForm.acFileStruct);
							arxForm.fileStructs[i].forgeID = forgeID;
							arxForm.fileStructs[i].fileDataPointer = binaryReader.ReadInt64();
							if (forgeID == 25)
							{
								arxForm.fileStructs[i].fileDataID = binaryReader.ReadInt32();
							}
							else
							{
								arxForm.fileStructs[i].fileDataID = binaryReader.ReadInt64();
							}
							arxForm.fileStructs[i].fileDataSize = binaryReader.ReadInt32();
							if (arxForm.pgMeter)
							{
								pgCount++;
								if (pgCount == arxForm.pgRefresh)
								{
									if (i + 1 != firstIndex + entryCount)
									{
										// Progress is measured against the end of this table's
										// slice: firstIndex 100 with 50 entries puts i = 124 at
										// 125 / 150 × 360 = 300.
										int pgVal = (int)((double)(i + 1) / (double)(firstIndex + entryCount) * 360.0);
										if (arxForm.waitForm != null)
										{
											arxWaiting.updateProgress(pgVal);
										}
										pgCount = 0;
									}
								}
							}
						}
						binaryReader.BaseStream.Position = nameOffset;
						pgCount = 0;
						for (int j = firstIndex; j < firstIndex + entryCount; j++)
						{
							// Name record: 4 skipped bytes, the 8-byte file ID, 28 skipped bytes,
							// a 4-byte time stamp, then a null-terminated name in a fixed-size
							// field.
							binaryReader.BaseStream.Position += 4L;
							arxForm.fileStructs[j].fileID = binaryReader.ReadInt64();
							binaryReader.BaseStream.Position += 28L;
							arxForm.fileStructs[j].timeStamp = binaryReader.ReadInt32();
							long nextName;
							// The name field ends 144 bytes (layout 25) or 148 bytes after the
							// time stamp, so a record starting at S ends at S + 188 or S + 192,
							// whatever the name's length.
							if (forgeID == 25)
							{
								nextName = binaryReader.BaseStream.Position + 144L;
							}
							else
							{
								nextName = binaryReader.BaseStream.Position + 148L;
							}
							arxForm.fileStructs[j].fileName = "";
							while ((c = binaryReader.ReadChar()) != '\0')
							{
								arxForm.fileStructs[j].fileName += c.ToString();
							}
							// An empty name becomes the archive's base name plus the data ID in
							// hex (at least four digits): "D:\x\Main.forge" with ID 0x1A2B gives
							// "Main_1A2B".
							if (arxForm.fileStructs[j].fileName == "")
							{
								string[] separator = new string[]
								{
									"\\",
									".",
									","
								};
								string[] pathParts = strPath.Split(separator, StringSplitOptions.None);
								arxForm.fileStructs[j].fileName = pathParts[pathParts.Length - 2] + "_" + string.Format(CultureInfo.InvariantCulture, "{0:X4}", arxForm.fileStructs[j].fileDataID);
							}
							arxForm.fileStructs[j].fileName = common.returnFilename(arxForm.fileStructs[j].fileName);
							// Seeking to nextName rather than reading on from the terminator keeps
							// the records aligned.
							binaryReader.BaseStream.Position = nextName;
							if (arxForm.pgMeter)
							{
								pgCount++;
								if (pgCount == arxForm.pgRefresh)
								{
									if (j + 1 != firstIndex + entryCount)
									{
										int pgVal = (int)((double)(j + 1) / (double)(firstIndex + entryCount) * 360.0);
										if (arxForm.waitForm != null)
										{
											arxWaiting.updateProgress(pgVal);
										}
										pgCount = 0;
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
				// An error stops reading at the current table; entries already read stay in
				// fileStructs.
				MessageBox.Show("Error reading the forge file!\n\n" + ex.Message + "\n\n" + ex.StackTrace, "Forge File Error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
			}
			binaryReader.Close();
			input.Close();
		}
		/// <summary>
		/// Parses a material entry into the shared arxForm.matStruct: header IDs printed as hex,
		/// then a counted list of parameter entries. Each entry carries an instruction code that
		/// decides how many bytes follow it. An unknown code shows a message and stops, leaving
		/// matStruct partly filled, because entries carry no length of their own and the next one
		/// can't be found.
		/// </summary>
		internal static void readMaterial(TreeNode tNode)
		{
			string[] separator = new string[]
			{
				","
			};
			string ext = string.Empty;
			ext = common.returnExtension(tNode);
			string path = arxForm.tempDir + "\\" + tNode.Parent.Parent.Parent.Text + "\\" + tNode.Parent.Parent.Text + "." + ext;
			string[] tagParts = tNode.Tag.ToString().Split(separator, StringSplitOptions.None);
			int imageIndex = tNode.ImageIndex;
			long position = Convert.ToInt64(tagParts[2]);
			FileStream input = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.None);
			BinaryReader binaryReader = new BinaryReader(input);
			try
			{
				// Fields start 3 bytes past the offset in Tag part 2. IDs are printed as hex: an
				// int32 of 0x1A gives "0000001A", and a negative value gives its two's complement,
				// so -1 gives "FFFFFFFF".
				binaryReader.BaseStream.Position = position + 3L;
				// Layout 25 header: fileID, resType, 2 skipped, shaderRef, 2 skipped, two set refs
				// and unkRefA (all 4 bytes), 41 skipped, unkRefB, 12 skipped, unkRefH, 4 skipped,
				// then the entry count.
				if (imageIndex == 25)
				{
					arxForm.matStruct.fileID = string.Format(CultureInfo.InvariantCulture, "{0:X4}", binaryReader.ReadInt32()).PadLeft(8, '0');
					arxForm.matStruct.resType = string.Format(CultureInfo.InvariantCulture, "{0:X4}", binaryReader.ReadInt32()).PadLeft(8, '0');
					binaryReader.BaseStream.Position += 2L;
					arxForm.matStruct.shaderRef = string.Format(CultureInfo.InvariantCulture, "{0:X4}", binaryReader.ReadInt32()).PadLeft(8, '0');
					binaryReader.BaseStream.Position += 2L;
					arxForm.matStruct.matSetRefA = string.Format(CultureInfo.InvariantCulture, "{0:X4}", binaryReader.ReadInt32()).PadLeft(8, '0');
					arxForm.matStruct.matSetRefB = string.Format(CultureInfo.InvariantCulture, "{0:X4}", binaryReader.ReadInt32()).PadLeft(8, '0');
					arxForm.matStruct.unkRefA = string.Format(CultureInfo.InvariantCulture, "{0:X4}", binaryReader.ReadInt32()).PadLeft(8, '0');
					binaryReader.BaseStream.Position += 41L;
					arxForm.matStruct.unkRefB = string.Format(CultureInfo.InvariantCulture, "{0:X4}", binaryReader.ReadInt32()).PadLeft(8, '0');
					binaryReader.BaseStream.Position += 12L;
					arxForm.matStruct.unkRefH = string.Format(CultureInfo.InvariantCulture, "{0:X4}", binaryReader.ReadInt32()).PadLeft(8, '0');
					binaryReader.BaseStream.Position += 4L;
					arxForm.matStruct.unkCount = binaryReader.ReadInt32();
					// Every per-entry array is unkCount long, so index i in each belongs to the
					// same entry; slots a code doesn't read keep their default values.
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
					// Each entry starts with two 4-byte refs, 2 skipped bytes and the 2-byte
					// instruction code, and its payload depends on that code.
					for (int i = 0; i < arxForm.matStruct.unkCount; i++)
					{
						arxForm.matStruct.unkRefC[i] = string.Format(CultureInfo.InvariantCulture, "{0:X4}", binaryReader.ReadInt32()).PadLeft(8, '0');
						arxForm.matStruct.unkRefD[i] = string.Format(CultureInfo.InvariantCulture, "{0:X4}", binaryReader.ReadInt32()).PadLeft(8, '0');
						binaryReader.BaseStream.Position += 2L;
						arxForm.matStruct.instruction[i] = binaryReader.ReadInt16();
						switch (arxForm.matStruct.instruction[i])
						{
						// In layout 25, code 10 carries one float, and codes 13 and 14 carry a
						// 16-byte Vector4.
						case 10:
							arxForm.matStruct.unkFloat[i] = binaryReader.ReadSingle();
							break;
						case 13:
						case 14:
							arxForm.matStruct.unkVector4_1[i].X = binaryReader.ReadSingle();
							arxForm.matStruct.unkVector4_1[i].Y = binaryReader.ReadSingle();
							arxForm.matStruct.unkVector4_1[i].Z = binaryReader.ReadSingle();
							arxForm.matStruct.unkVector4_1[i].W = binaryReader.ReadSingle();
							break;
						// What code 19 reads depends on unkRefD. "7D08460D" means a 1-byte gap
						// plus 28 bytes (two refs, two ints, a short, a ref, a short, a ref).
						// "C52E2125" means two refs, two Vector4s and a short, 42 bytes. Any other
						// value reads no payload.
						case 19:
							if (!(arxForm.matStruct.unkRefD[i] == "7D08460D"))
							{
								if (arxForm.matStruct.unkRefD[i] == "C52E2125")
								{
									arxForm.matStruct.unkRefE[i] = string.Format(CultureInfo.InvariantCulture, "{0:X4}", binaryReader.ReadInt32()).PadLeft(8, '0');
									arxForm.matStruct.unkRefF[i] = string.Format(CultureInfo.InvariantCulture, "{0:X4}", binaryReader.ReadInt32()).PadLeft(8, '0');
									arxForm.matStruct.unkVector4_1[i].X = binaryReader.ReadSingle();
									arxForm.matStruct.unkVector4_1[i].Y = binaryReader.ReadSingle();
									arxForm.matStruct.unkVector4_1[i].Z = binaryReader.ReadSingle();
									arxForm.matStruct.unkVector4_1[i].W = binaryReader.ReadSingle();
									arxForm.matStruct.unkVector4_2[i].X = binaryReader.ReadSingle();
									arxForm.matStruct.unkVector4_2[i].Y = binaryReader.ReadSingle();
									arxForm.matStruct.unkVector4_2[i].Z = binaryReader.ReadSingle();
									arxForm.matStruct.unkVector4_2[i].W = binaryReader.ReadSingle();
									arxForm.matStruct.unkIntA[i] = binaryReader.ReadInt16();
								}
							}
							else
							{
								binaryReader.BaseStream.Position += 1L;
								arxForm.matStruct.unkRefE[i] = string.Format(CultureInfo.InvariantCulture, "{0:X4}", binaryReader.ReadInt32()).PadLeft(8, '0');
								arxForm.matStruct.unkRefF[i] = string.Format(CultureInfo.InvariantCulture, "{0:X4}", binaryReader.ReadInt32()).PadLeft(8, '0');
								arxForm.matStruct.unkIntA[i] = binaryReader.ReadInt32();
								arxForm.matStruct.unkIntB[i] = binaryReader.ReadInt32();
								arxForm.matStruct.unkIntC[i] = binaryReader.ReadInt16();
								arxForm.matStruct.unkRefG[i] = string.Format(CultureInfo.InvariantCulture, "{0:X4}", binaryReader.ReadInt32()).PadLeft(8, '0');
								arxForm.matStruct.unkIntD[i] = binaryReader.ReadInt16();
								arxForm.matStruct.unkRefI[i] = string.Format(CultureInfo.InvariantCulture, "{0:X4}", binaryReader.ReadInt32()).PadLeft(8, '0');
							}
							break;
						// An unknown code shows a message and returns; the finally block then
						// closes the reader and file a second time.
						default:
							MessageBox.Show("New Instruction Found - " + arxForm.matStruct.instruction[i].ToString(CultureInfo.InvariantCulture), "New Instruction", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
							binaryReader.Close();
							input.Close();
							return;
						}
					}
				}
				else
				{
					// Other layout: fileID, shaderRef and matSetRefA are 8 bytes wide (16 hex
					// digits). A 4-byte gap follows matSetRefA, and 51 bytes rather than 41 are
					// skipped before unkRefB.
					arxForm.matStruct.fileID = string.Format(CultureInfo.InvariantCulture, "{0:X4}", binaryReader.ReadInt64()).PadLeft(16, '0');
					arxForm.matStruct.resType = string.Format(CultureInfo.InvariantCulture, "{0:X4}", binaryReader.ReadInt32()).PadLeft(8, '0');
					binaryReader.BaseStream.Position += 2L;
					arxForm.matStruct.shaderRef = string.Format(CultureInfo.InvariantCulture, "{0:X4}", binaryReader.ReadInt64()).PadLeft(16, '0');
					binaryReader.BaseStream.Position += 2L;
					arxForm.matStruct.matSetRefA = string.Format(CultureInfo.InvariantCulture, "{0:X4}", binaryReader.ReadInt64()).PadLeft(16, '0');
					binaryReader.BaseStream.Position += 4L;
					arxForm.matStruct.matSetRefB = string.Format(CultureInfo.InvariantCulture, "{0:X4}", binaryReader.ReadInt32()).PadLeft(8, '0');
					arxForm.matStruct.unkRefA = string.Format(CultureInfo.InvariantCulture, "{0:X4}", binaryReader.ReadInt32()).PadLeft(8, '0');
					binaryReader.BaseStream.Position += 51L;
					arxForm.matStruct.unkRefB = string.Format(CultureInfo.InvariantCulture, "{0:X4}", binaryReader.ReadInt32()).PadLeft(8, '0');
					binaryReader.BaseStream.Position += 12L;
					arxForm.matStruct.unkRefH = string.Format(CultureInfo.InvariantCulture, "{0:X4}", binaryReader.ReadInt32()).PadLeft(8, '0');
					binaryReader.BaseStream.Position += 4L;
					arxForm.matStruct.unkCount = binaryReader.ReadInt32();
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
					for (int j = 0; j < arxForm.matStruct.unkCount; j++)
					{
						arxForm.matStruct.unkRefC[j] = string.Format(CultureInfo.InvariantCulture, "{0:X4}", binaryReader.ReadInt32()).PadLeft(8, '0');
						arxForm.matStruct.unkRefD[j] = string.Format(CultureInfo.InvariantCulture, "{0:X4}", binaryReader.ReadInt32()).PadLeft(8, '0');
						binaryReader.BaseStream.Position += 2L;
						arxForm.matStruct.instruction[j] = binaryReader.ReadInt16();
						switch (arxForm.matStruct.instruction[j])
						{
						// In this layout codes 10 and 13 put a 4-byte int, kept in unkIntA, before
						// their value; code 14 stops the read like an unknown code.
						case 10:
							arxForm.matStruct.unkIntA[j] = binaryReader.ReadInt32();
							arxForm.matStruct.unkFloat[j] = binaryReader.ReadSingle();
							break;
						case 13:
							arxForm.matStruct.unkIntA[j] = binaryReader.ReadInt32();
							arxForm.matStruct.unkVector4_1[j].X = binaryReader.ReadSingle();
							arxForm.matStruct.unkVector4_1[j].Y = binaryReader.ReadSingle();
							arxForm.matStruct.unkVector4_1[j].Z = binaryReader.ReadSingle();
							arxForm.matStruct.unkVector4_1[j].W = binaryReader.ReadSingle();
							break;
						case 14:
							MessageBox.Show("New Instruction Found - " + arxForm.matStruct.instruction[j].ToString(CultureInfo.InvariantCulture), "New Instruction", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
							binaryReader.Close();
							input.Close();
							return;
						// Only the "7D08460D" form of code 19 is read here: 9 skipped bytes, two
						// 4-byte refs, 4 skipped, two ints, a short, an 8-byte ref, a short and
						// another 8-byte ref. Any other unkRefD stops with a message.
						case 19:
							if (!(arxForm.matStruct.unkRefD[j] == "7D08460D"))
							{
								MessageBox.Show("New Block Type - " + arxForm.matStruct.unkRefD[j], "New Block Type", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
								binaryReader.Close();
								input.Close();
								return;
							}
							binaryReader.BaseStream.Position += 9L;
							arxForm.matStruct.unkRefE[j] = string.Format(CultureInfo.InvariantCulture, "{0:X4}", binaryReader.ReadInt32()).PadLeft(8, '0');
							arxForm.matStruct.unkRefF[j] = string.Format(CultureInfo.InvariantCulture, "{0:X4}", binaryReader.ReadInt32()).PadLeft(8, '0');
							binaryReader.BaseStream.Position += 4L;
							arxForm.matStruct.unkIntA[j] = binaryReader.ReadInt32();
							arxForm.matStruct.unkIntB[j] = binaryReader.ReadInt32();
							arxForm.matStruct.unkIntC[j] = binaryReader.ReadInt16();
							arxForm.matStruct.unkRefG[j] = string.Format(CultureInfo.InvariantCulture, "{0:X4}", binaryReader.ReadInt64()).PadLeft(16, '0');
							arxForm.matStruct.unkIntD[j] = binaryReader.ReadInt16();
							arxForm.matStruct.unkRefI[j] = string.Format(CultureInfo.InvariantCulture, "{0:X4}", binaryReader.ReadInt64()).PadLeft(16, '0');
							break;
						default:
							MessageBox.Show("New Instruction Found - " + arxForm.matStruct.instruction[j].ToString(CultureInfo.InvariantCulture), "New Instruction", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
							binaryReader.Close();
							input.Close();
							return;
						}
					}
				}
			}
			finally
			{
				binaryReader.Close();
				input.Close();
			}
		}

		/// <summary>
		/// Decodes a model entry into arxForm.acModel after resetting it with scale 1 and
		/// typeSwitch 3. Tag part 1 picks the parser. "mdl" skips several counted blocks and the
		/// bones, then reads mesh tables, vertices, faces and material IDs. "mdl_s" fills
		/// acModel.softMesh, and any other value reads only modelType. Unhandled layouts show a
		/// message and return with acModel partly filled; the finally closes the file on every
		/// path.
		/// </summary>
		internal static void readModel(TreeNode tNode)
		{
			string[] separator = new string[]
			{
				","
			};
			string ext = string.Empty;
			ext = common.returnExtension(tNode);
			string signature = string.Empty;
			string src = string.Empty;
			arxForm.acModel = default(arxForm.acModelStruct);
			arxForm.acModel.modelScale = 1f;
			arxForm.acModel.typeSwitch = 3;
			string[] tagParts = tNode.Tag.ToString().Split(separator, StringSplitOptions.None);
			// The datafile node keeps the forge version: a viewed model's ImageKey resets its own ImageIndex
			int imageIndex = tNode.Parent.Parent.ImageIndex;
			long pointer;
			// The entry header starts 11 bytes (layout 25) or 15 bytes past the Tag offset, the
			// same as in createDDS.
			if (imageIndex == 25)
			{
				pointer = Convert.ToInt64(tagParts[2]) + 11L;
			}
			else
			{
				pointer = Convert.ToInt64(tagParts[2]) + 15L;
			}
			src = arxForm.tempDir + "\\" + tNode.Parent.Parent.Parent.Text + "\\" + tNode.Parent.Parent.Text + "." + ext;
			FileStream input = new FileStream(src, FileMode.Open, FileAccess.Read, FileShare.None);
			BinaryReader binaryReader = new BinaryReader(input);
			try
			{
				binaryReader.BaseStream.Position = pointer;
				arxForm.acModel.modelType = binaryReader.ReadInt32();
				string modelExt = tagParts[1].ToLower();
				if (modelExt == "mdl")
				{
					binaryReader.BaseStream.Position += 1L;
					arxForm.acModel.aCount = binaryReader.ReadInt32();
					// Two blocks of count-prefixed arrays are skipped by element size. Counts the
					// code can't place stop the read when they are nonzero, though some of them
					// are accepted for layout 25. Each block ends with 8 (layout 25) or 6 more
					// bytes.
					if (arxForm.acModel.aCount > 0)
					{
						binaryReader.BaseStream.Position += 1L;
						for (int block = 0; block < 2; block++)
						{
							binaryReader.BaseStream.Position += 12L;
							int count = binaryReader.ReadInt32();
							if (count > 0)
							{
								if (imageIndex != 25)
								{
									MessageBox.Show("Undetermined block of model information.", "Model Read Issue", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
									return;
								}
								binaryReader.BaseStream.Position += count * 4;
							}
							count = binaryReader.ReadInt32();
							binaryReader.BaseStream.Position += count * 4;
							count = binaryReader.ReadInt32();
							if (count > 0)
							{
								MessageBox.Show("Undetermined block of model information.", "Model Read Issue", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
								return;
							}
							count = binaryReader.ReadInt32();
							binaryReader.BaseStream.Position += count * 4;
							count = binaryReader.ReadInt32();
							binaryReader.BaseStream.Position += count;
							count = binaryReader.ReadInt32();
							// Four arrays of 12-byte elements follow; a count of 5 skips 60 bytes.
							binaryReader.BaseStream.Position += count * 12;
							count = binaryReader.ReadInt32();
							binaryReader.BaseStream.Position += count * 12;
							count = binaryReader.ReadInt32();
							binaryReader.BaseStream.Position += count * 12;
							count = binaryReader.ReadInt32();
							binaryReader.BaseStream.Position += count * 12;
							count = binaryReader.ReadInt32();
							if (count > 0)
							{
								MessageBox.Show("Undetermined block of model information.", "Model Read Issue", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
								return;
							}
							count = binaryReader.ReadInt32();
							binaryReader.BaseStream.Position += count * 4;
							count = binaryReader.ReadInt32();
							if (count > 0)
							{
								if (imageIndex != 25)
								{
									MessageBox.Show("Undetermined block of model information.", "Model Read Issue", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
									return;
								}
								binaryReader.BaseStream.Position += count * 4;
							}
							count = binaryReader.ReadInt32();
							if (count > 0)
							{
								if (imageIndex != 25)
								{
									MessageBox.Show("Undetermined block of model information.", "Model Read Issue", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
									return;
								}
								binaryReader.BaseStream.Position += count * 16;
							}
							count = binaryReader.ReadInt32();
							if (count > 0)
							{
								if (imageIndex != 25)
								{
									MessageBox.Show("Undetermined block of model information.", "Model Read Issue", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
									return;
								}
								binaryReader.BaseStream.Position += count;
							}
							count = binaryReader.ReadInt32();
							if (count > 0)
							{
								MessageBox.Show("Undetermined block of model information.", "Model Read Issue", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
								return;
							}
							count = binaryReader.ReadInt32();
							if (count > 0)
							{
								if (imageIndex != 25)
								{
									MessageBox.Show("Undetermined block of model information.", "Model Read Issue", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
									return;
								}
								binaryReader.BaseStream.Position += count * 13;
							}
							count = binaryReader.ReadInt32();
							if (count > 0)
							{
								if (imageIndex != 25)
								{
									MessageBox.Show("Undetermined block of model information.", "Model Read Issue", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
									return;
								}
								binaryReader.BaseStream.Position += count * 8;
							}
							count = binaryReader.ReadInt32();
							if (count > 0)
							{
								if (imageIndex != 25)
								{
									MessageBox.Show("Undetermined block of model information.", "Model Read Issue", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
									return;
								}
								binaryReader.BaseStream.Position += count * 4;
							}
							if (imageIndex == 25)
							{
								binaryReader.BaseStream.Position += 8L;
							}
							else
							{
								binaryReader.BaseStream.Position += 6L;
							}
						}
					}
					// Bone records have a fixed size, 40 bytes for layout 25 and 48 otherwise, and
					// are stepped over here.
					arxForm.acModel.boneCount = binaryReader.ReadInt32();
					if (arxForm.acModel.boneCount > 0)
					{
						for (int i = 0; i < arxForm.acModel.boneCount; i++)
						{
							if (imageIndex == 25)
							{
								binaryReader.BaseStream.Position += 40L;
							}
							else
							{
								binaryReader.BaseStream.Position += 48L;
							}
						}
					}
					if (imageIndex == 25)
					{
						binaryReader.BaseStream.Position += 5L;
					}
					else
					{
						binaryReader.BaseStream.Position += 9L;
					}
					// The mesh section must open with this 4-byte ID, compared as 8 hex digits;
					// any other value ends with an error message.
					signature = string.Format(CultureInfo.InvariantCulture, "{0:X4}", binaryReader.ReadInt32()).PadLeft(8, '0');
					if (signature == "FC9E1595")
					{
						if (imageIndex == 25)
						{
							binaryReader.BaseStream.Position += 14L;
						}
						else
						{
							binaryReader.BaseStream.Position += 18L;
						}
						// vertTableSize is the byte stride of one vertex: it picks the decode case
						// below, and each case reads exactly that many bytes.
						arxForm.acModel.vertTableSize = binaryReader.ReadByte();
						arxForm.acModel.meshCount = binaryReader.ReadInt32();
						arxForm.acModel.meshData = new arxForm.acMeshStruct[arxForm.acModel.meshCount];
						// Each mesh entry is 32 bytes (layout 25) or 36: a gap, X, 4 skipped
						// bytes, Y, Z and W as ints, and 4 more skipped bytes. Shadow entries use
						// the same layout.
						for (int i = 0; i < arxForm.acModel.meshCount; i++)
						{
							if (imageIndex == 25)
							{
								binaryReader.BaseStream.Position += 8L;
							}
							else
							{
								binaryReader.BaseStream.Position += 12L;
							}
							arxForm.acModel.meshData[i].meshTable.X = binaryReader.ReadInt32();
							binaryReader.BaseStream.Position += 4L;
							arxForm.acModel.meshData[i].meshTable.Y = binaryReader.ReadInt32();
							arxForm.acModel.meshData[i].meshTable.Z = binaryReader.ReadInt32();
							arxForm.acModel.meshData[i].meshTable.W = binaryReader.ReadInt32();
							binaryReader.BaseStream.Position += 4L;
						}
						arxForm.acModel.shadowCount = binaryReader.ReadInt32();
						arxForm.acModel.shadowData = new arxForm.acMeshStruct[arxForm.acModel.shadowCount];
						for (int i = 0; i < arxForm.acModel.shadowCount; i++)
						{
							if (imageIndex == 25)
							{
								binaryReader.BaseStream.Position += 8L;
							}
							else
							{
								binaryReader.BaseStream.Position += 12L;
							}
							arxForm.acModel.shadowData[i].meshTable.X = binaryReader.ReadInt32();
							binaryReader.BaseStream.Position += 4L;
							arxForm.acModel.shadowData[i].meshTable.Y = binaryReader.ReadInt32();
							arxForm.acModel.shadowData[i].meshTable.Z = binaryReader.ReadInt32();
							arxForm.acModel.shadowData[i].meshTable.W = binaryReader.ReadInt32();
							binaryReader.BaseStream.Position += 4L;
						}
						// The vertex count is the byte length divided by the stride, so 4800 bytes
						// at stride 24 give 200. A stride of 0 throws DivideByZeroException, which
						// leaves the method because it has only a finally.
						int vertBytes = binaryReader.ReadInt32();
						arxForm.acModel.vertCount = vertBytes / arxForm.acModel.vertTableSize;
						arxForm.acModel.vertData = new arxForm.acVertStruct[arxForm.acModel.vertCount];
						for (int num13 = 0; num13 < arxForm.acModel.vertCount; num13++)
						{
							switch (arxForm.acModel.vertTableSize)
							{
							// Stride 16: three int16 positions, an int16 divisor, 4 skipped bytes
							// and two int16 UVs. The division is in floats, so 16384 over 1024
							// gives 16.0, and a divisor of 0 gives infinity or NaN instead of an
							// exception.
							case 16:
							{
								arxForm.acModel.vertData[num13].vertex.X = (float)binaryReader.ReadInt16();
								arxForm.acModel.vertData[num13].vertex.Y = (float)binaryReader.ReadInt16();
								arxForm.acModel.vertData[num13].vertex.Z = (float)binaryReader.ReadInt16();
								float scale = binaryReader.ReadInt16();
								arxForm.acModel.vertData[num13].vertex.X /= scale;
								arxForm.acModel.vertData[num13].vertex.Y /= scale;
								arxForm.acModel.vertData[num13].vertex.Z /= scale;
								binaryReader.BaseStream.Position += 4L;
								arxForm.acModel.vertData[num13].tVert.X = (float)binaryReader.ReadInt16();
								arxForm.acModel.vertData[num13].tVert.Y = (float)binaryReader.ReadInt16();
								break;
							}
							// Stride 20 adds three int16 normals and 2 skipped bytes; for layout
							// 25 the divisor is read but the positions stay raw.
							case 20:
							{
								arxForm.acModel.vertData[num13].vertex.X = (float)binaryReader.ReadInt16();
								arxForm.acModel.vertData[num13].vertex.Y = (float)binaryReader.ReadInt16();
								arxForm.acModel.vertData[num13].vertex.Z = (float)binaryReader.ReadInt16();
								float scale = binaryReader.ReadInt16();
								if (imageIndex != 25)
								{
									arxForm.acModel.vertData[num13].vertex.X /= scale;
									arxForm.acModel.vertData[num13].vertex.Y /= scale;
									arxForm.acModel.vertData[num13].vertex.Z /= scale;
								}
								arxForm.acModel.vertData[num13].normals.X = (float)binaryReader.ReadInt16();
								arxForm.acModel.vertData[num13].normals.Y = (float)binaryReader.ReadInt16();
								arxForm.acModel.vertData[num13].normals.Z = (float)binaryReader.ReadInt16();
								binaryReader.BaseStream.Position += 2L;
								arxForm.acModel.vertData[num13].tVert.X = (float)binaryReader.ReadInt16();
								arxForm.acModel.vertData[num13].tVert.Y = (float)binaryReader.ReadInt16();
								break;
							}
							// Stride 24 reads like stride 20 but skips 6 bytes after the normals.
							case 24:
							{
								arxForm.acModel.vertData[num13].vertex.X = (float)binaryReader.ReadInt16();
								arxForm.acModel.vertData[num13].vertex.Y = (float)binaryReader.ReadInt16();
								arxForm.acModel.vertData[num13].vertex.Z = (float)binaryReader.ReadInt16();
								float scale = binaryReader.ReadInt16();
								if (imageIndex != 25)
								{
									arxForm.acModel.vertData[num13].vertex.X /= scale;
									arxForm.acModel.vertData[num13].vertex.Y /= scale;
									arxForm.acModel.vertData[num13].vertex.Z /= scale;
								}
								arxForm.acModel.vertData[num13].normals.X = (float)binaryReader.ReadInt16();
								arxForm.acModel.vertData[num13].normals.Y = (float)binaryReader.ReadInt16();
								arxForm.acModel.vertData[num13].normals.Z = (float)binaryReader.ReadInt16();
								binaryReader.BaseStream.Position += 6L;
								arxForm.acModel.vertData[num13].tVert.X = (float)binaryReader.ReadInt16();
								arxForm.acModel.vertData[num13].tVert.Y = (float)binaryReader.ReadInt16();
								break;
							}
							// Stride 28 always divides the positions, skips 6 bytes before the
							// normals, and reads the UVs as two floats rather than int16s.
							case 28:
							{
								arxForm.acModel.vertData[num13].vertex.X = (float)binaryReader.ReadInt16();
								arxForm.acModel.vertData[num13].vertex.Y = (float)binaryReader.ReadInt16();
								arxForm.acModel.vertData[num13].vertex.Z = (float)binaryReader.ReadInt16();
								float scale = binaryReader.ReadInt16();
								arxForm.acModel.vertData[num13].vertex.X /= scale;
								arxForm.acModel.vertData[num13].vertex.Y /= scale;
								arxForm.acModel.vertData[num13].vertex.Z /= scale;
								binaryReader.BaseStream.Position += 6L;
								arxForm.acModel.vertData[num13].normals.X = (float)binaryReader.ReadInt16();
								arxForm.acModel.vertData[num13].normals.Y = (float)binaryReader.ReadInt16();
								arxForm.acModel.vertData[num13].normals.Z = (float)binaryReader.ReadInt16();
								arxForm.acModel.vertData[num13].tVert.X = binaryReader.ReadSingle();
								arxForm.acModel.vertData[num13].tVert.Y = binaryReader.ReadSingle();
								break;
							}
							// Strides 32 and 36 have no divisor: raw int16 positions, normals and
							// UVs, then four bone index bytes and four weight bytes. Stride 36
							// adds 4 skipped bytes before the bone bytes.
							case 32:
							{
								arxForm.acModel.vertData[num13].vertex.X = (float)binaryReader.ReadInt16();
								arxForm.acModel.vertData[num13].vertex.Y = (float)binaryReader.ReadInt16();
								arxForm.acModel.vertData[num13].vertex.Z = (float)binaryReader.ReadInt16();
								binaryReader.BaseStream.Position += 2L;
								arxForm.acModel.vertData[num13].normals.X = (float)binaryReader.ReadInt16();
								arxForm.acModel.vertData[num13].normals.Y = (float)binaryReader.ReadInt16();
								arxForm.acModel.vertData[num13].normals.Z = (float)binaryReader.ReadInt16();
								binaryReader.BaseStream.Position += 6L;
								arxForm.acModel.vertData[num13].tVert.X = (float)binaryReader.ReadInt16();
								arxForm.acModel.vertData[num13].tVert.Y = (float)binaryReader.ReadInt16();
								arxForm.acModel.vertData[num13].boneNum.X = (int)binaryReader.ReadByte();
								arxForm.acModel.vertData[num13].boneNum.Y = (int)binaryReader.ReadByte();
								arxForm.acModel.vertData[num13].boneNum.Z = (int)binaryReader.ReadByte();
								arxForm.acModel.vertData[num13].boneNum.W = (int)binaryReader.ReadByte();
								arxForm.acModel.vertData[num13].boneWgt.X = (int)binaryReader.ReadByte();
								arxForm.acModel.vertData[num13].boneWgt.Y = (int)binaryReader.ReadByte();
								arxForm.acModel.vertData[num13].boneWgt.Z = (int)binaryReader.ReadByte();
								arxForm.acModel.vertData[num13].boneWgt.W = (int)binaryReader.ReadByte();
								break;
							}
							case 36:
							{
								arxForm.acModel.vertData[num13].vertex.X = (float)binaryReader.ReadInt16();
								arxForm.acModel.vertData[num13].vertex.Y = (float)binaryReader.ReadInt16();
								arxForm.acModel.vertData[num13].vertex.Z = (float)binaryReader.ReadInt16();
								binaryReader.BaseStream.Position += 2L;
								arxForm.acModel.vertData[num13].normals.X = (float)binaryReader.ReadInt16();
								arxForm.acModel.vertData[num13].normals.Y = (float)binaryReader.ReadInt16();
								arxForm.acModel.vertData[num13].normals.Z = (float)binaryReader.ReadInt16();
								binaryReader.BaseStream.Position += 6L;
								arxForm.acModel.vertData[num13].tVert.X = (float)binaryReader.ReadInt16();
								arxForm.acModel.vertData[num13].tVert.Y = (float)binaryReader.ReadInt16();
								binaryReader.BaseStream.Position += 4L;
								arxForm.acModel.vertData[num13].boneNum.X = (int)binaryReader.ReadByte();
								arxForm.acModel.vertData[num13].boneNum.Y = (int)binaryReader.ReadByte();
								arxForm.acModel.vertData[num13].boneNum.Z = (int)binaryReader.ReadByte();
								arxForm.acModel.vertData[num13].boneNum.W = (int)binaryReader.ReadByte();
								arxForm.acModel.vertData[num13].boneWgt.X = (int)binaryReader.ReadByte();
								arxForm.acModel.vertData[num13].boneWgt.Y = (int)binaryReader.ReadByte();
								arxForm.acModel.vertData[num13].boneWgt.Z = (int)binaryReader.ReadByte();
								arxForm.acModel.vertData[num13].boneWgt.W = (int)binaryReader.ReadByte();
								break;
							}
							// Any other stride stops the read, leaving the vertex array partly
							// filled and no faces.
							default:
								MessageBox.Show("Not yet implemented!\n\nvertTableSize = " + arxForm.acModel.vertTableSize.ToString(CultureInfo.InvariantCulture), "Vert Read", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
								return;
							}
						}
						// Faces are triangles of three uint16 indices, 6 bytes each, so 600 bytes
						// give 100 faces. The first two indices are swapped on load, which
						// reverses each triangle's winding compared with the file.
						int faceBytes = binaryReader.ReadInt32();
						arxForm.acModel.faceCount = faceBytes / 6;
						arxForm.acModel.faceData = new arxForm.acFaceStruct[arxForm.acModel.faceCount];
						for (int i = 0; i < arxForm.acModel.faceCount; i++)
						{
							arxForm.acModel.faceData[i].faceIndex.Y = binaryReader.ReadUInt16();
							arxForm.acModel.faceData[i].faceIndex.X = binaryReader.ReadUInt16();
							arxForm.acModel.faceData[i].faceIndex.Z = binaryReader.ReadUInt16();
						}
					}
					else
					{
						MessageBox.Show("Error reading model file!", "Model Read Issue", MessageBoxButtons.OK, MessageBoxIcon.Hand);
						return;
					}
					// After the faces come 16 (layout 25) or 8 bytes and then a record count.
					// Layout 25 records are 57 bytes, or 61 when their flag byte is 1; other
					// records are always 69 bytes.
					if (imageIndex == 25)
					{
						binaryReader.BaseStream.Position += 16L;
					}
					else
					{
						binaryReader.BaseStream.Position += 8L;
					}
					int recordCount = binaryReader.ReadInt32();
					if (recordCount > 0)
					{
						if (imageIndex == 25)
						{
							for (int i = 0; i < recordCount; i++)
							{
								binaryReader.BaseStream.Position += 14L;
								if (binaryReader.ReadByte() == 1)
								{
									binaryReader.BaseStream.Position += 4L;
								}
								binaryReader.BaseStream.Position += 42L;
							}
						}
						else
						{
							binaryReader.BaseStream.Position += recordCount * 69;
						}
					}
					binaryReader.BaseStream.Position += 8L;
					// Only the non-25 layout stores a scale here; layout 25 keeps the 1 set at the
					// top.
					if (imageIndex != 25)
					{
						arxForm.acModel.modelScale = binaryReader.ReadSingle();
					}
					arxForm.acModel.materialCount = binaryReader.ReadInt32();
					arxForm.acModel.materialId = new string[arxForm.acModel.materialCount];
					// Gives each material three empty slots in the shared materialStruct, matching
					// materialId by index; each ID is read after 2 skipped bytes.
					arxForm.materialStruct.materials = new string[arxForm.acModel.materialCount][];
					for (int i = 0; i < arxForm.acModel.materialCount; i++)
					{
						arxForm.materialStruct.materials[i] = new string[3];
						binaryReader.BaseStream.Position += 2L;
						if (imageIndex == 25)
						{
							arxForm.acModel.materialId[i] = string.Format(CultureInfo.InvariantCulture, "{0:X4}", binaryReader.ReadInt32()).PadLeft(8, '0');
						}
						else
						{
							arxForm.acModel.materialId[i] = string.Format(CultureInfo.InvariantCulture, "{0:X4}", binaryReader.ReadInt64()).PadLeft(16, '0');
						}
					}
				}
				else if (modelExt == "mdl_s")
				{
					// Soft-mesh layout: IDs are 4 bytes for layout 25 and 8 otherwise, and each
					// count comes before its array. The arrays are two Vector3 lists, bytes, two
					// float lists and ushorts, followed by fixed-size records.
					arxForm.acModel.softBody = 1;
					arxForm.acModel.softMesh = default(arxForm.acSoftMeshStruct);
					binaryReader.BaseStream.Position += 2L;
					if (imageIndex == 25)
					{
						arxForm.acModel.softMesh.HeaderId1 = binaryReader.ReadInt32();
					}
					else
					{
						arxForm.acModel.softMesh.HeaderId1 = binaryReader.ReadInt64();
					}
					arxForm.acModel.softMesh.HeaderType1 = binaryReader.ReadInt32();
					binaryReader.BaseStream.Position += 2L;
					if (imageIndex == 25)
					{
						arxForm.acModel.softMesh.ObjectId1 = binaryReader.ReadInt32();
					}
					else
					{
						arxForm.acModel.softMesh.ObjectId1 = binaryReader.ReadInt64();
					}
					arxForm.acModel.softMesh.UnknownInt = binaryReader.ReadInt32();
					binaryReader.BaseStream.Position += 1L;
					if (imageIndex == 25)
					{
						arxForm.acModel.softMesh.HeaderId2 = binaryReader.ReadInt32();
					}
					else
					{
						arxForm.acModel.softMesh.HeaderId2 = binaryReader.ReadInt64();
					}
					arxForm.acModel.softMesh.HeaderType2 = binaryReader.ReadInt32();
					binaryReader.BaseStream.Position += 2L;
					if (imageIndex == 25)
					{
						arxForm.acModel.softMesh.ObjectId2 = binaryReader.ReadInt32();
					}
					else
					{
						arxForm.acModel.softMesh.ObjectId2 = binaryReader.ReadInt64();
					}
					arxForm.acModel.softMesh.Count1 = binaryReader.ReadInt32();
					arxForm.acModel.softMesh.Vector3Array1 = new Vector3[arxForm.acModel.softMesh.Count1];
					for (int i = 0; i < arxForm.acModel.softMesh.Count1; i++)
					{
						arxForm.acModel.softMesh.Vector3Array1[i].X = binaryReader.ReadSingle();
						arxForm.acModel.softMesh.Vector3Array1[i].Y = binaryReader.ReadSingle();
						arxForm.acModel.softMesh.Vector3Array1[i].Z = binaryReader.ReadSingle();
					}
					arxForm.acModel.softMesh.Count2 = binaryReader.ReadInt32();
					arxForm.acModel.softMesh.Vector3Array2 = new Vector3[arxForm.acModel.softMesh.Count2];
					for (int j = 0; j < arxForm.acModel.softMesh.Count2; j++)
					{
						arxForm.acModel.softMesh.Vector3Array2[j].X = binaryReader.ReadSingle();
						arxForm.acModel.softMesh.Vector3Array2[j].Y = binaryReader.ReadSingle();
						arxForm.acModel.softMesh.Vector3Array2[j].Z = binaryReader.ReadSingle();
					}
					arxForm.acModel.softMesh.Count3 = binaryReader.ReadInt32();
					arxForm.acModel.softMesh.ByteBlock3 = new byte[arxForm.acModel.softMesh.Count3];
					for (int k = 0; k < arxForm.acModel.softMesh.Count3; k++)
					{
						arxForm.acModel.softMesh.ByteBlock3[k] = binaryReader.ReadByte();
					}
					arxForm.acModel.softMesh.Count4 = binaryReader.ReadInt32();
					arxForm.acModel.softMesh.FloatArray4 = new float[arxForm.acModel.softMesh.Count4];
					for (int l = 0; l < arxForm.acModel.softMesh.Count4; l++)
					{
						arxForm.acModel.softMesh.FloatArray4[l] = binaryReader.ReadSingle();
					}
					arxForm.acModel.softMesh.Count5 = binaryReader.ReadInt32();
					arxForm.acModel.softMesh.FloatArray5 = new float[arxForm.acModel.softMesh.Count5];
					for (int m = 0; m < arxForm.acModel.softMesh.Count5; m++)
					{
						arxForm.acModel.softMesh.FloatArray5[m] = binaryReader.ReadSingle();
					}
					arxForm.acModel.softMesh.Count6 = binaryReader.ReadInt32();
					arxForm.acModel.softMesh.UShortArray6 = new ushort[arxForm.acModel.softMesh.Count6];
					for (int n = 0; n < arxForm.acModel.softMesh.Count6; n++)
					{
						arxForm.acModel.softMesh.UShortArray6[n] = binaryReader.ReadUInt16();
					}
					arxForm.acModel.softMesh.Count7 = binaryReader.ReadInt32();
					// Each record has an ID, a 4-byte type, two shorts and a float, then a 4-byte
					// ID for layout 25, or a skipped byte and a 2-byte ID otherwise.
					arxForm.acModel.softMesh.SoftMeshDataBlocks = new arxForm.acSoftMeshBlock20Struct[arxForm.acModel.softMesh.Count7];
					for (int i = 0; i < arxForm.acModel.softMesh.Count7; i++)
					{
						if (imageIndex == 25)
						{
							arxForm.acModel.softMesh.SoftMeshDataBlocks[i].blockID = binaryReader.ReadInt32();
						}
						else
						{
							arxForm.acModel.softMesh.SoftMeshDataBlocks[i].blockID = binaryReader.ReadInt64();
						}
						arxForm.acModel.softMesh.SoftMeshDataBlocks[i].blockType = binaryReader.ReadInt32();
						arxForm.acModel.softMesh.SoftMeshDataBlocks[i].unkShort_1 = binaryReader.ReadInt16();
						arxForm.acModel.softMesh.SoftMeshDataBlocks[i].unkShort_2 = binaryReader.ReadInt16();
						arxForm.acModel.softMesh.SoftMeshDataBlocks[i].unkFloat_1 = binaryReader.ReadSingle();
						if (imageIndex == 25)
						{
							arxForm.acModel.softMesh.SoftMeshDataBlocks[i].unkID = binaryReader.ReadInt32();
						}
						else
						{
							binaryReader.BaseStream.Position += 1L;
							arxForm.acModel.softMesh.SoftMeshDataBlocks[i].unkID = binaryReader.ReadInt16();
						}
					}
					arxForm.acModel.softMesh.Count8 = binaryReader.ReadInt32();
					arxForm.acModel.softMesh.SoftMeshExtendedBlocks8 = new arxForm.acSoftMeshBlock31Struct[arxForm.acModel.softMesh.Count8];
					// vertSpan is set to 31 whatever the records contain.
					arxForm.acModel.softMesh.vertSpan = 31;
					for (int i = 0; i < arxForm.acModel.softMesh.Count8; i++)
					{
						if (imageIndex == 25)
						{
							arxForm.acModel.softMesh.SoftMeshExtendedBlocks8[i].blockID = binaryReader.ReadInt32();
						}
						else
						{
							arxForm.acModel.softMesh.SoftMeshExtendedBlocks8[i].blockID = binaryReader.ReadInt64();
						}
						arxForm.acModel.softMesh.SoftMeshExtendedBlocks8[i].blockType = binaryReader.ReadInt32();
						arxForm.acModel.softMesh.SoftMeshExtendedBlocks8[i].unkByte_1 = binaryReader.ReadByte();
						// The extra short is read only when the index is exactly 27; no other
						// index reads it.
						if (imageIndex == 27)
						{
							arxForm.acModel.softMesh.SoftMeshExtendedBlocks8[i].unkShort_1 = binaryReader.ReadInt16();
						}
						arxForm.acModel.softMesh.SoftMeshExtendedBlocks8[i].unkFloat_1 = binaryReader.ReadSingle();
						arxForm.acModel.softMesh.SoftMeshExtendedBlocks8[i].unkUShort_1.X = binaryReader.ReadUInt16();
						arxForm.acModel.softMesh.SoftMeshExtendedBlocks8[i].unkUShort_1.Y = binaryReader.ReadUInt16();
						arxForm.acModel.softMesh.SoftMeshExtendedBlocks8[i].unkUShort_1.Z = binaryReader.ReadUInt16();
						// The last three values are floats for layout 25 and int16s stored into
						// the float vector otherwise.
						if (imageIndex == 25)
						{
							arxForm.acModel.softMesh.SoftMeshExtendedBlocks8[i].unkFloat_2.X = binaryReader.ReadSingle();
							arxForm.acModel.softMesh.SoftMeshExtendedBlocks8[i].unkFloat_2.Y = binaryReader.ReadSingle();
							arxForm.acModel.softMesh.SoftMeshExtendedBlocks8[i].unkFloat_2.Z = binaryReader.ReadSingle();
						}
						else
						{
							arxForm.acModel.softMesh.SoftMeshExtendedBlocks8[i].unkFloat_2.X = binaryReader.ReadInt16();
							arxForm.acModel.softMesh.SoftMeshExtendedBlocks8[i].unkFloat_2.Y = binaryReader.ReadInt16();
							arxForm.acModel.softMesh.SoftMeshExtendedBlocks8[i].unkFloat_2.Z = binaryReader.ReadInt16();
						}
					}
					arxForm.acModel.softMesh.Count9 = binaryReader.ReadInt32();
					arxForm.acModel.softMesh.UShortArray9 = new ushort[arxForm.acModel.softMesh.Count9];
					for (int i = 0; i < arxForm.acModel.softMesh.Count9; i++)
					{
						arxForm.acModel.softMesh.UShortArray9[i] = binaryReader.ReadUInt16();
					}
					arxForm.acModel.softMesh.Count10 = binaryReader.ReadInt32();
					arxForm.acModel.softMesh.Vector2Array10 = new Vector2[arxForm.acModel.softMesh.Count10];
					for (int i = 0; i < arxForm.acModel.softMesh.Count10; i++)
					{
						arxForm.acModel.softMesh.Vector2Array10[i].X = binaryReader.ReadSingle();
						arxForm.acModel.softMesh.Vector2Array10[i].Y = binaryReader.ReadSingle();
					}
					arxForm.acModel.softMesh.Count11 = binaryReader.ReadInt32();
					arxForm.acModel.softMesh.IntArray11 = new int[arxForm.acModel.softMesh.Count11];
					for (int i = 0; i < arxForm.acModel.softMesh.Count11; i++)
					{
						arxForm.acModel.softMesh.IntArray11[i] = binaryReader.ReadInt32();
					}
					// Counts 12 and 13 only raise a warning; no elements are read for them, so the
					// reads that follow assume both lists are empty.
					arxForm.acModel.softMesh.Count12 = binaryReader.ReadInt32();
					if (arxForm.acModel.softMesh.Count12 > 0)
					{
						MessageBox.Show("Count 12 greater than zero!", "Warning", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
					}
					arxForm.acModel.softMesh.Count13 = binaryReader.ReadInt32();
					if (arxForm.acModel.softMesh.Count13 > 0)
					{
						MessageBox.Show("Count 13 greater than zero!", "Warning", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
					}
					// The soft mesh ends with a byte, a final object ID of 4 or 8 bytes, and one
					// more byte.
					binaryReader.BaseStream.Position += 1L;
					if (imageIndex == 25)
					{
						arxForm.acModel.softMesh.ObjectId3 = binaryReader.ReadInt32();
					}
					else
					{
						arxForm.acModel.softMesh.ObjectId3 = binaryReader.ReadInt64();
					}
					binaryReader.BaseStream.Position += 1L;
				}
			}
			finally
			{
				binaryReader.Close();
				input.Close();
			}
		}
		/// <summary>
		/// Reads a skeleton entry into arxForm.skeletonStruct, one element per bone. It first scans
		/// forward byte by byte for each bone's 4-byte marker to find where each bone record
		/// starts. It then seeks back to each start and reads the bone ID, link, parent and a 4×4
		/// matrix.
		/// </summary>
		internal static void readSkeleton(TreeNode tNode)
		{
			string[] separator = new string[]
			{
				","
			};
			string ext = string.Empty;
			string src = string.Empty;
			string markerID = string.Empty;
			string checkID = string.Empty;
			ext = common.returnExtension(tNode);
			src = arxForm.tempDir + "\\" + tNode.Parent.Parent.Parent.Text + "\\" + tNode.Parent.Parent.Text + "." + ext;
			string[] tagParts = tNode.Tag.ToString().Split(separator, StringSplitOptions.None);
			int imageIndex = tNode.ImageIndex;
			long pointer = Convert.ToInt64(tagParts[2]);
			FileStream input = new FileStream(src, FileMode.Open, FileAccess.Read, FileShare.None);
			BinaryReader binaryReader = new BinaryReader(input);
			try
			{
				// The bone count sits 15 bytes past the Tag offset, plus 4 more outside layout 25.
				binaryReader.BaseStream.Position = pointer + 15L;
				if (imageIndex != 25)
				{
					binaryReader.BaseStream.Position += 4L;
				}
				int boneCount = binaryReader.ReadInt32();
				arxForm.skeletonStruct = new arxForm.acSkeletonStruct[boneCount];
				long[] boneOffsets = new long[boneCount];
				for (int i = 0; i < boneCount; i++)
				{
					// Sliding search: after a 4-byte read that doesn't match, stepping back 3
					// moves the window on by one byte. If the marker never appears, ReadInt32
					// throws at the end of the file and the exception reaches the caller.
					checkID = string.Format(CultureInfo.InvariantCulture, "{0:X4}", binaryReader.ReadInt32()).PadLeft(8, '0');
					while (checkID != "95741049")
					{
						binaryReader.BaseStream.Position -= 3L;
						checkID = string.Format(CultureInfo.InvariantCulture, "{0:X4}", binaryReader.ReadInt32()).PadLeft(8, '0');
					}
					// The marker follows the bone ID, so a record starts 8 bytes before the
					// position after the marker, or 12 when the ID is 8 bytes wide. Each search
					// goes on from the last marker found, so bones are found in file order.
					boneOffsets[i] = binaryReader.BaseStream.Position - 8L;
					if (imageIndex != 25)
					{
						boneOffsets[i] -= 4L;
					}
				}
				int boneIndex = 0;
				for (int j = 0; j < boneOffsets.Length; j++)
				{
					long position = boneOffsets[j];
					binaryReader.BaseStream.Position = position;
					// For 8-byte IDs only the first 4 bytes become boneID; the other 4 are
					// skipped.
					arxForm.skeletonStruct[boneIndex].boneID = string.Format(CultureInfo.InvariantCulture, "{0:X4}", binaryReader.ReadInt32()).PadLeft(8, '0');
					if (imageIndex != 25)
					{
						binaryReader.BaseStream.Position += 4L;
					}
					markerID = string.Format(CultureInfo.InvariantCulture, "{0:X4}", binaryReader.ReadInt32()).PadLeft(8, '0');
					arxForm.skeletonStruct[boneIndex].linkTo = string.Format(CultureInfo.InvariantCulture, "{0:X4}", binaryReader.ReadInt32()).PadLeft(8, '0');
					if (!(markerID == "95741049"))
					{
						MessageBox.Show("Skeleton error at " + (binaryReader.BaseStream.Position - 4L).ToString(CultureInfo.InvariantCulture), "Skeleton Error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
						binaryReader.Close();
						input.Close();
						return;
					}
					// Flag 3 means the bone has no parent ID field and its parent is stored as
					// "ROOT"; any other value is followed by the parent ID.
					byte flag = binaryReader.ReadByte();
					if (flag != 3)
					{
						arxForm.skeletonStruct[boneIndex].parent = string.Format(CultureInfo.InvariantCulture, "{0:X4}", binaryReader.ReadInt32()).PadLeft(8, '0');
						if (imageIndex != 25)
						{
							binaryReader.BaseStream.Position += 4L;
						}
					}
					else
					{
						arxForm.skeletonStruct[boneIndex].parent = "ROOT";
					}
					// A second flag of 2 puts 4 extra bytes (8 outside layout 25) before the
					// matrix.
					flag = binaryReader.ReadByte();
					if (flag == 2)
					{
						binaryReader.BaseStream.Position += 4L;
						if (imageIndex != 25)
						{
							binaryReader.BaseStream.Position += 4L;
						}
					}
					// The 16 floats fill the matrix row by row, from M11 to M44.
					arxForm.skeletonStruct[boneIndex].boneMatrix.M11 = binaryReader.ReadSingle();
					arxForm.skeletonStruct[boneIndex].boneMatrix.M12 = binaryReader.ReadSingle();
					arxForm.skeletonStruct[boneIndex].boneMatrix.M13 = binaryReader.ReadSingle();
					arxForm.skeletonStruct[boneIndex].boneMatrix.M14 = binaryReader.ReadSingle();
					arxForm.skeletonStruct[boneIndex].boneMatrix.M21 = binaryReader.ReadSingle();
					arxForm.skeletonStruct[boneIndex].boneMatrix.M22 = binaryReader.ReadSingle();
					arxForm.skeletonStruct[boneIndex].boneMatrix.M23 = binaryReader.ReadSingle();
					arxForm.skeletonStruct[boneIndex].boneMatrix.M24 = binaryReader.ReadSingle();
					arxForm.skeletonStruct[boneIndex].boneMatrix.M31 = binaryReader.ReadSingle();
					arxForm.skeletonStruct[boneIndex].boneMatrix.M32 = binaryReader.ReadSingle();
					arxForm.skeletonStruct[boneIndex].boneMatrix.M33 = binaryReader.ReadSingle();
					arxForm.skeletonStruct[boneIndex].boneMatrix.M34 = binaryReader.ReadSingle();
					arxForm.skeletonStruct[boneIndex].boneMatrix.M41 = binaryReader.ReadSingle();
					arxForm.skeletonStruct[boneIndex].boneMatrix.M42 = binaryReader.ReadSingle();
					arxForm.skeletonStruct[boneIndex].boneMatrix.M43 = binaryReader.ReadSingle();
					arxForm.skeletonStruct[boneIndex].boneMatrix.M44 = binaryReader.ReadSingle();
					boneIndex++;
				}
			}
			finally
			{
				binaryReader.Close();
				input.Close();
			}
		}
	}
}
