using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
using ArchiveX;

namespace ARchive_neXt
{
	/// <summary>
	/// Static readers for the archive formats shown in the tree. Each one reads at offsets taken
	/// from a node's comma-separated tag and stores results in arxForm's static fields, so each
	/// call replaces what the previous call of the same kind left there.
	/// </summary>
	internal class ArchiveExtractor4
	{
		// Make sure a path built from archive names stays inside the temporary folder
		private static string checkTempPath(string filePath)
		{
			// Appending a separator before normalizing and then forcing exactly one keeps a
			// sibling such as "temp2" from passing the prefix test for "temp".
			string basePath = Path.GetFullPath(arxForm.tempDir + "\\").TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
			string fullPath = Path.GetFullPath(filePath);
			// The folder itself, with or without a trailing separator, passes as well as anything
			// under it. Case is ignored.
			if (!fullPath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase) &&
				!String.Equals(fullPath.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar, basePath, StringComparison.OrdinalIgnoreCase))
			{
				throw new IOException("Path is outside the temporary folder: " + filePath);
			}
			// The caller gets its own string back, not the normalized full path.
			return filePath;
		}

		#region -- Create DDS --
		/// <summary>
		/// Rebuilds a standalone DDS file from a texture entry inside an extracted datafile. The
		/// tag needs at least three comma-separated fields: field 1 is the output extension and
		/// field 2 the entry's offset. The node must sit three levels deep, since the paths use its
		/// great-grandparent's text as the folder. Returns the written path, or "" if the entry
		/// could not be read.
		/// </summary>
		internal static string createDDS(TreeNode tNode)
		{
			bool hasMipmaps = false, errFound = false;
			byte[] ddsDataHex = new byte[0];
			int imgHeight = 0, imgWidth = 0;
			int imgType = 0, mipCount = 0;
			int ddsDataSize = 0;
			long readPosition;
			string curFileExt, tFilePath, ddsFilePath;

			// DDS Specific formatting
			string[] ddsMagic = new string[] { "D", "D", "S", " " };
			string[] fourCC = new string[] { "D", "X" };
			string[] tSeps = new string[] { "," };

			// Get the current type of file
			curFileExt = common.returnExtension(tNode);
			TreeNode root = common.returnRoot(tNode);
			string[] nodeTag = tNode.Tag.ToString().Split(tSeps, StringSplitOptions.None);

			// Source file
			tFilePath = arxForm.tempDir + "\\" + tNode.Parent.Parent.Parent.Text + "\\" + tNode.Parent.Parent.Text + "." + curFileExt;

			// Destination file
			ddsFilePath = checkTempPath(arxForm.tempDir + "\\" + tNode.Parent.Parent.Parent.Text + "\\" + tNode.Text + "." + nodeTag[1]);

			readPosition = Convert.ToInt64(nodeTag[2]);

			// The tag parse and this open are outside the try, so a bad offset field or a missing
			// or locked source throws to the caller.
			FileStream arxRead = new FileStream(tFilePath, FileMode.Open, FileAccess.Read, FileShare.None);
			BinaryReader brRead = new BinaryReader(arxRead);

			#region - Get DDS Info -
			try
			{
				// Get the Image Information
				brRead.BaseStream.Position = readPosition + 10;
				// Offsets from the entry start: height at 10, width at 14, type at 22, mip count
				// at 34, data size at 81, data from 85.
				imgHeight = brRead.ReadInt32();
				imgWidth = brRead.ReadInt32();
				brRead.BaseStream.Position += 4;
				imgType = brRead.ReadInt32();
				brRead.BaseStream.Position += 8;
				mipCount = brRead.ReadInt32();

				// Read the DDS data
				brRead.BaseStream.Position += 43;
				ddsDataSize = brRead.ReadInt32();
				ddsDataHex = brRead.ReadBytes(ddsDataSize);
			}
			catch (Exception ex)
			{
				errFound = true;
				MessageBox.Show("Error reading the image file!\n\n" + ex.Message + "\n\n" + ex.StackTrace, "Image Read Error",
					MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
			brRead.Close();
			arxRead.Close();
			#endregion
			// A texture that could not be read gets no file, and its node keeps its tag
			if (errFound)
			{
				return "";
			}
			#region - Create DDS -
			// Generate DDS Header
			if (!hasMipmaps)
			{
				// Create a new DDS File
				FileStream ddsWrite = new FileStream(ddsFilePath, FileMode.Create, FileAccess.Write, FileShare.None);
				BinaryWriter ddsData = new BinaryWriter(ddsWrite);

				try
				{
					// Start writing data
					for (int i = 0; i < ddsMagic.Length; i++)
					{
						// Convert.ToChar needs a one-character string. Under the writer's default
						// UTF-8, each ASCII character takes one byte.
						ddsData.Write(Convert.ToChar(ddsMagic[i]));
					}
					// Each int literal goes through Write(int) and takes four bytes, so every call
					// from here on is one 32-bit header field. After the 4-byte magic the header
					// comes to 124 bytes: 28 up to the mip count, 44 reserved, the 32-byte pixel
					// format, 4 for caps and 16 more, 28+44+32+4+16 = 124.
					ddsData.Write(0x7C);
					// Standard DDS header flags: caps, height, width, pixel format, mip-map count
					// and linear size.
					ddsData.Write(0xA1007);
					ddsData.Write(imgWidth);
					ddsData.Write(imgHeight);
					// With the linear-size flag set, this field is the byte count of the data
					// rather than a row pitch.
					ddsData.Write(ddsDataSize);

					ddsData.Write(0x0);
					ddsData.Write(mipCount);

					// Write fill-in data
					for (int i = 0; i < 11; i++)
					{
						ddsData.Write(0x0);
					}

					// Continue 
					ddsData.Write(0x20);

					// Write flag based on image type
					if (imgType == 0 || imgType == 7)
					{
						// 0x40 is the uncompressed-RGB pixel-format flag and 0x04 the
						// four-character-code flag; types 0 and 7 take the former.
						ddsData.Write(0x40);
					}
					else
					{
						ddsData.Write(0x04);
					}

					// Get and write fourCC types
					fourCC = common.returnDXT(imgType);
					// The pixel format only keeps its 32 bytes if returnDXT yields four
					// one-character strings; any other count shifts every later field and the
					// data.
					for (int i = 0; i < fourCC.Length; i++)
					{
						ddsData.Write(Convert.ToChar(fourCC[i]));
					}

					// More fill-in data
					for (int i = 0; i < 5; i++)
					{
						ddsData.Write(0x0);
					}

					// Caps: complex, texture and mip-map.
					ddsData.Write(0x401008);

					// And more fill in data
					for (int i = 0; i < 4; i++)
					{
						ddsData.Write(0x0);
					}

					// Write the actual DDS data
					ddsData.Write(ddsDataHex);
				}
				catch (Exception ex)
				{
					MessageBox.Show("Error writing the image file!\n\n" + ex.Message + "\n\n" + ex.StackTrace,
						"Image Write Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
				}

				// Flush and close the created DDS file
				ddsData.Flush();
				ddsData.Close();
				ddsWrite.Close();
			}
			#endregion

			// The old tag moves to ImageKey and the new tag holds only the parent's Name and the
			// DDS path. This also runs after a write error. With two fields the tag no longer has
			// the offset at index 2 that this method and the other readers use.
			tNode.ImageKey = tNode.Tag.ToString();
			tNode.Tag = tNode.Parent.Name + "," + ddsFilePath;
			return ddsFilePath;
		}
		#endregion
		#region -- Expand DATAFILE --
		/// <summary>
		/// Decompresses a chain of blocks starting 440 bytes past the offset in the tag's first
		/// field. Every block is appended to one .tfs file named after the node text, in a folder
		/// named after the parent's text. On success the node is renamed "tfs", its tag set to 0
		/// and its first child removed, so it is not expanded again.
		/// </summary>
		internal static void expandDatafile(string strPath, TreeNode tNode)
		{
			Archive_XLZO arxXLZO = new Archive_XLZO();
			int pgCounter;
			long curOffset;
			string newFilename = "";
			string blockMagic, curFilePath;
			FileStream arxTemp = null;

			string[] tSeps = new string[] { "," };
			string[] nodeTag = tNode.Tag.ToString().Split(tSeps, StringSplitOptions.None);

			curOffset = Convert.ToInt64(nodeTag[0]);

			// Grab datafile's information
			FileStream arxRead = new FileStream(strPath, FileMode.Open, FileAccess.Read, FileShare.Read);
			BinaryReader brRead = new BinaryReader(arxRead);

			if (!arxForm.preLoad)
			{
				arxWaiting.updateMessageLabel("Decompressing datafile ...");
			}

			try
			{
				// Compressed datafiles should have this kind of header in front
				brRead.BaseStream.Position = curOffset + 440;
				// X8 on a long gives at least eight digits, so PadLeft restores the leading zeros
				// to make sixteen. The value is little-endian, so the string shows the eight bytes
				// in reverse file order.
				blockMagic = String.Format("{0:X8}", brRead.ReadInt64()).PadLeft(16, '0');

				// Check to see if the file is a .XLZO
				if (blockMagic != "1004FA9957FBAA33")
				{
					if (!arxForm.preLoad)
					{
						// Invoke runs Close on the thread that owns the wait form, which is only
						// shown when not preloading.
						arxForm.waitForm.Invoke(new Action(arxForm.waitForm.Close));
						arxForm.waitForm.Dispose();
						arxForm.waitForm = null;
					}

					// If not don't extract anything, it's an unknown file so
					// it would just mess up and also wouldn't know what it's
					// file extension was
					brRead.Close();
					arxRead.Close();

					MessageBox.Show("This is not a compressed DATAFILE, and its contents are unknown.",
						"Not a Compressed DATAFILE", MessageBoxButtons.OK, MessageBoxIcon.Information);
					return;
				}

				// A block: 2 skipped bytes, a compressor type byte, three Int16 fields, then
				// compCount pairs of lengths, decompressed length first. Its chunks follow
				// directly. A negative compCount makes the allocations throw, and the catch
				// reports it.
				while (blockMagic == "1004FA9957FBAA33")
				{
					// Skip two bytes, then read the compressor type and the block table
					brRead.BaseStream.Position += 2;
					byte compType = brRead.ReadByte();
					Int16 compCount, compSize = brRead.ReadInt16();
					Int16 unCompSize = brRead.ReadInt16();
					compCount = brRead.ReadInt16();
					UInt16[] compLen = new UInt16[compCount];
					UInt16[] decompLen = new UInt16[compCount];

					// Read in the compressed lengths and their decompressed lengths
					for (int i = 0; i < compCount; i++)
					{
						decompLen[i] = brRead.ReadUInt16();
						compLen[i] = brRead.ReadUInt16();
					}

					#region - Filename Check -
					// Copy the filename from the node text
					if (newFilename == "")
					{
						// The name is taken only once, so later blocks reuse it and land in the
						// same file.
						newFilename = tNode.Text;
					}

					// Trim the data section from the actual filename
					newFilename = common.returnFilename(newFilename);

					// Destination file
					curFilePath = checkTempPath(arxForm.tempDir + "\\" + tNode.Parent.Text + "\\" + newFilename + ".tfs");
					string curFolderPath = checkTempPath(arxForm.tempDir + "\\" + tNode.Parent.Text);

					// Create the DATAFILE folder
					if (!Directory.Exists(curFolderPath))
					{
						Directory.CreateDirectory(curFolderPath);
					}
					#endregion

					// Setup progressbar ticks
					pgCounter = 0;

					// Create the temporary file
					arxTemp = new FileStream(curFilePath, FileMode.Append, FileAccess.Write, FileShare.None);
					BinaryWriter brTemp = new BinaryWriter(arxTemp);

					// Start decompressing the datafile
					for (int i = 0; i < compCount; i++)
					{
						byte[] compData;
						byte[] chunkData;
						// Each chunk carries a four-byte prefix that is read past.
						int chunkPrefix = brRead.ReadInt32();

						compData = brRead.ReadBytes(compLen[i]);

						// Equal lengths mark a stored chunk. Otherwise the chunk goes to
						// Decompress with the block's compressor type and the expected size.
						if (!(compLen[i] == decompLen[i]))
						{
							chunkData = arxXLZO.Decompress(compType, compData, decompLen[i]);
						}
						else
						{
							// Uncompressed data we set as is
							chunkData = compData;
						}

						// Write to the temp file
						brTemp.Write(chunkData);

						//Increment the progress meter
						if (arxForm.pgMeter)
						{
							pgCounter++;
							// Progress runs on a 0 to 360 scale, updates every pgRefresh chunks
							// and skips the last chunk. Example: 10 chunks with i = 4 gives 5/10 *
							// 360 = 180. The counter restarts with each block.
							if ((pgCounter == arxForm.pgRefresh) && ((i + 1) != (compCount)))
							{
								int tValue = (int)(((double)(i + 1) / (double)(compCount)) * 360);
								if (arxForm.waitForm != null)
								{
									arxWaiting.updateProgress(tValue);
								}
								pgCounter = 0;
							}
						}
					}

					// Check to see if we have anymore data to extract
					blockMagic = String.Format("{0:X8}", brRead.ReadInt64()).PadLeft(16, '0');

					// Close out temp file
					brTemp.Flush();
					brTemp.Close();
					arxTemp.Close();
				}

				// Clear the node tag so it doesn't attempt to extract anymore, and
				// give it the .TFS node name so it can process correctly.
				tNode.Tag = 0;
				tNode.Name = "tfs";
				// RemoveAt throws if the node has no children, and the catch then reports an error
				// after the .tfs is complete.
				tNode.Nodes.RemoveAt(0);
			}
			catch (Exception ex)
			{
				// A block that failed leaves its temp file open
				if (arxTemp != null)
				{
					arxTemp.Close();
				}
				MessageBox.Show("Error expanding DATAFILE\n\n" + ex.Message + "\n\n" + ex.StackTrace, "DATAFILE Error",
					MessageBoxButtons.OK, MessageBoxIcon.Error);
			}

			brRead.Close();
			arxRead.Close();
		}
		#endregion
		#region -- Find Material --
		/// <summary>
		/// Follows a material node to its texture set, then to up to three texture IDs, and makes a
		/// DDS for each. Each returned slot holds a DDS path, "" when createDDS failed, "00000000"
		/// for an empty slot or "NULL" when nothing was found. Also sets arxTexSetName,
		/// arxMatInfoName and arxTexMapName for slot 0.
		/// </summary>
		internal static string[] findMaterial(TreeNode tNode)
		{
			long readPosition;
			string ddsPath, matFilePath, curFileExt;
			string[] matFileID = new string[] { "NULL", "NULL", "NULL" };

			string[] tSeps = new string[] { "," };

			curFileExt = common.returnExtension(tNode);
			TreeNode root = common.returnRoot(tNode);
			TreeNode[] matNodes = new TreeNode[3];
			TreeNode[] searchResult;

			// Source file
			matFilePath = arxForm.tempDir + "\\" + tNode.Parent.Parent.Parent.Text + "\\" + tNode.Parent.Parent.Text + "." + curFileExt;

			//# Find texture set file for current material
			string[] nodeTag = tNode.Tag.ToString().Split(tSeps, StringSplitOptions.None);

			// The linked ID sits 11 bytes into the entry, the same place readMaterial reads
			// matSetRefA.
			readPosition = Convert.ToInt64(nodeTag[2]) + 11;

			FileStream arxRead = new FileStream(matFilePath, FileMode.Open, FileAccess.Read, FileShare.None);
			BinaryReader brRead = new BinaryReader(arxRead);
			try
			{
				brRead.BaseStream.Position = readPosition;

				// IDs are Int32 values formatted as eight uppercase hex digits to match node
				// Names. Find with true searches the whole tree.
				string curLinkA = String.Format("{0:X4}", brRead.ReadInt32()).PadLeft(8, '0');
				searchResult = root.Nodes.Find(curLinkA, true);

				//# Find material for current material
				if (searchResult.Length != 0)
				{
					// If the set is not found, all three slots stay "NULL" and no DDS is built.
					arxForm.arxTexSetName = searchResult[0].Text;

					// The set's offset comes from its own tag but is read from this method's open
					// file, so the set entry must be in the same datafile. The same holds for the
					// Material Info entries below.
					nodeTag = searchResult[0].Tag.ToString().Split(tSeps, StringSplitOptions.None);
					readPosition = Convert.ToInt64(nodeTag[2]) + 11;

					brRead.BaseStream.Position = readPosition;
				
					for (int i = 0; i < 3; i++)
					{
						// Each ID is followed by one skipped byte: 5 bytes per slot.
						matFileID[i] = String.Format("{0:X4}", brRead.ReadInt32()).PadLeft(8, '0');
						brRead.BaseStream.Position += 1;
					}

					// Find Material Info
					arxForm.arxMatInfoName = matFileID[0] + " - ";
					for (int i = 0; i < 3; i++)
					{
						if ((matFileID[i] != "00000000") && (matFileID[i] != "NULL"))
						{
							// Verify we actually found a material in the solution
							searchResult = root.Nodes.Find(matFileID[i], true);
							if (searchResult.Length != 0)
							{
								if (i == 0)
								{
									arxForm.arxMatInfoName = searchResult[0].Text;
								}

								// Extract material from Material Info if it is the 
								// correct file type - most likely just TEXTURE_MAP
								if (searchResult[0].Parent.Text.ToLower() == "material info")
								{
									nodeTag = searchResult[0].Tag.ToString().Split(tSeps, StringSplitOptions.None);
									readPosition = Convert.ToInt64(nodeTag[2]) + 96;

									// Jump to the TEXTURE_MAP file location
									brRead.BaseStream.Position = readPosition;

									matFileID[i] = String.Format("{0:X4}", brRead.ReadInt32()).PadLeft(8, '0');
									if (i == 0)
									{
										arxForm.arxTexMapName = matFileID[0] + " - ";
									}
								}

								// Locate TEXTURE_MAP
								searchResult = root.Nodes.Find(matFileID[i], true);

								// Verify we actually found a match in the solution
								if (searchResult.Length != 0)
								{
									if (i == 0)
									{
										arxForm.arxTexMapName = searchResult[0].Text;
									}

									// From here the slot holds the node text, which names the DDS
									// file below.
									matFileID[i] = searchResult[0].Text;
									matNodes[i] = searchResult[0];
								}
								else
								{
									matFileID[i] = "NULL";
								}
							}
							else
							{
								matFileID[i] = "NULL";
							}
						}
					}
				}
			}
			finally
			{
				// The reader closes before createDDS runs, since createDDS opens its source with
				// FileShare.None and may need this same file.
				brRead.Close();
				arxRead.Close();
			}

			// Now build our DDS textures for the model
			for (int i = 0; i < 3; i++)
			{
				if ((matFileID[i] != "NULL") && (matFileID[i] != "00000000"))
				{
					// Check to see if we've already created the DDS file
					ddsPath = arxForm.tempDir + "\\" + matNodes[i].Parent.Parent.Parent.Text + "\\" + matFileID[i] + ".DDS";
					if (!File.Exists(ddsPath))
					{
						matFileID[i] = createDDS(matNodes[i]);
					}
					else
					{
						matFileID[i] = ddsPath;
					}
				}
			}

			return matFileID;
		}
		#endregion
		#region -- Read DATAFILE --
		/// <summary>
		/// Reads the entry table of an extracted datafile into arxForm.dataStructs, or adds one
		/// child node when the file holds a single capture. Errors are shown and the file is still
		/// closed.
		/// </summary>
		internal static void readDatafile(string strPath, TreeNode tNode)
		{
			char nameChar;
			int imgIndex = tNode.ImageIndex;

			if (File.Exists(strPath))
			{
				FileStream arxRead = new FileStream(strPath, FileMode.Open, FileAccess.Read, FileShare.None);
				BinaryReader brRead = new BinaryReader(arxRead);

				if (!arxForm.preLoad)
				{
					arxWaiting.updateMessageLabel("Reading datafile information ...");
				}

				try
				{
					// All DATAFILE's should start with '00 00 00 00'
					Int16 varType = brRead.ReadInt16();
					// Any nonzero first value falls through with no message and no change.
					if (varType == 0)
					{
						Int16 typeCount = brRead.ReadInt16();
						if (typeCount == 0)
						{
							ContextMenuStrip capMenu = new ContextMenuStrip();
							string capMagic = "", curIndex;
							string[] tSeps = new string[] { "\\", "." };
							TreeNode capNode = tNode;

							// File is a total capture, add a node and store the CAP
							//  magic in the node's Tag as a label of sorts
							for (int i = 0; i < 4; i++)
							{
								// ReadChar decodes with the reader's default UTF-8, so four ASCII
								// bytes give a four-character magic.
								capMagic += brRead.ReadChar().ToString();
							}

							// Splitting on separators and dots makes the second-to-last piece the
							// file name without extension: C:\tmp\abc.dat gives abc.
							string[] temp = strPath.Split(tSeps, System.StringSplitOptions.None);
							curIndex = capMagic;

							// Add the node for the CAP file, set its context menu based on
							// the CAP type, then set string to tag.
							capNode.Nodes.Add(capMagic, temp[temp.Length - 2]);
							capNode.LastNode.Tag = curIndex;

							switch (capNode.LastNode.Name)
							{
							case "DDS":
								capMenu = arxForm.arxImages;
								break;

							case "MDL":
							case "MDL_2":
								capMenu = arxForm.arxModels;
								break;

							case "SKEL":
								capMenu = arxForm.arxSkeletons;
								break;

							default:
								capMenu = arxForm.arxExport;
								break;
							}

							capNode.LastNode.ContextMenuStrip = capMenu;
						}
						else
						{
							// File is a .DATAFILE or some other collection of CAP files
							byte subType;
							int unnamedCount = 0;
							int pgCounter = 0;
							// dataStructs is replaced wholesale, so entries from a previously read
							// datafile are gone.
							string[] fileID = new string[typeCount];
							arxForm.dataStructs = new arxForm.acDataStruct[typeCount];

							// Sort through the stream of DATA entries
							for (int i = 0; i < typeCount; i++)
							{
								// The index uses 10 bytes per entry: a four-byte ID and six
								// skipped bytes. The records follow directly after it.
								fileID[i] = String.Format("{0:X4}", brRead.ReadInt32()).PadLeft(8, '0');
								brRead.BaseStream.Position += 6;

								//Increment the progress meter
								if (arxForm.pgMeter)
								{
									pgCounter++;
									if ((pgCounter == arxForm.pgRefresh) && ((i + 1) != typeCount))
									{
										int tValue = (int)(((double)(i + 1) / (double)typeCount) * 360);
										if (arxForm.waitForm != null)
										{
											arxWaiting.updateProgress(tValue);
										}
										pgCounter = 0;
									}
								}
							}

							// Read in the data based on the counts of data and
							// the information at the offsets
							for (int i = 0; i < typeCount; i++)
							{
								// A record: data ID, data size, name length, the name, a sub-type
								// byte, a table when the sub-type is 1, then dsDataSize bytes of
								// data.
								arxForm.dataStructs[i] = new arxForm.acDataStruct();
								arxForm.dataStructs[i].dsFileID = fileID[i];
								arxForm.dataStructs[i].dsDataID = brRead.ReadInt32();
								arxForm.dataStructs[i].dsDataSize = brRead.ReadInt32();
								arxForm.dataStructs[i].dsFileNameSize = brRead.ReadInt32();

								arxForm.dataStructs[i].dsFileName = "";
								// The length counts ReadChar characters, which equals bytes only
								// for single-byte characters.
								for (int j = 0; j < arxForm.dataStructs[i].dsFileNameSize; j++)
								{
									nameChar = brRead.ReadChar();
									arxForm.dataStructs[i].dsFileName += nameChar.ToString();
								}

								// Make sure we copy a filename to the node now
								// so we don't end up with any nodes with blank names.
								if (arxForm.dataStructs[i].dsFileName == "")
								{
									// Only unnamed entries advance the counter: the first becomes
									// Unnamed_0000, the next Unnamed_0001.
									arxForm.dataStructs[i].dsFileName = "Unnamed_" + unnamedCount.ToString().PadLeft(4, '0');

									// Up the zStrings
									unnamedCount++;
								}

								// Trim the string just in case
								arxForm.dataStructs[i].dsFileName = common.returnFilename(arxForm.dataStructs[i].dsFileName);

								// Read in the info and match it up with the correct CAP file
								arxForm.dataStructs[i].dsDataPointer = brRead.BaseStream.Position - 1;
								subType = brRead.ReadByte();

								// Not a CAP file, skip some section
								if (subType == 0x1)
								{
									// The sub-type 1 table takes 3 bytes, a count and 12 bytes per
									// item: a count of 5 skips 3+4+60 = 67 bytes. dsDataSize is
									// added afterwards, so it does not cover this table.
									brRead.BaseStream.Position += 3;
									int entryCount = brRead.ReadInt32();
									brRead.BaseStream.Position += (12 * entryCount);
								}

								// Skip to the next CAP file
								brRead.BaseStream.Position += arxForm.dataStructs[i].dsDataSize;

								//Increment the progress meter
								if (arxForm.pgMeter)
								{
									// pgCounter carries over from the index loop, so the first
									// update here can come early.
									pgCounter++;
									if ((pgCounter == arxForm.pgRefresh) && ((i + 1) != typeCount))
									{
										int tValue = (int)(((double)(i + 1) / (double)typeCount) * 360);
										if (arxForm.waitForm != null)
										{
											arxWaiting.updateProgress(tValue);
										}
										pgCounter = 0;
									}
								}
							}
						}
					}
				}
				catch (Exception ex)
				{
					MessageBox.Show("Error reading the DATFILE!\n\n" + ex.Message + "\n\n" + ex.StackTrace, "DATAFILE Error",
						MessageBoxButtons.OK, MessageBoxIcon.Error);
				}

				brRead.Close();
				arxRead.Close();
			}
			else
			{
				MessageBox.Show("DATAFILE missing!", "Missing File", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}
		#endregion
		#region -- Read FORGE --
		/// <summary>
		/// Reads a forge file's header and file table into arxForm.fileStructs. The file must start
		/// with a zero-terminated "scimitar" in any case.
		/// </summary>
		internal static void readForge(string strPath, TreeNode tNode)
		{
			char nameChar;
			int numFiles, pgCounter;
			int maxBase, maxFile, maxUsed, maxUnK1;
			long related, tableOffset;
			string signature = "";

			FileStream arxRead = new FileStream(strPath, FileMode.Open, FileAccess.Read, FileShare.None);
			BinaryReader brRead = new BinaryReader(arxRead);

			if (!arxForm.preLoad)
			{
				arxWaiting.updateMessageLabel("Reading forge file ...");
			}

			try
			{
				// Without a zero character the read hits the end of stream and throws, and the
				// catch reports it.
				while ((nameChar = brRead.ReadChar()) != 0)
				{
					signature += nameChar.ToString();
				}

				if (signature.ToLower() == "scimitar")
				{
					// Move ahead unknown 4 bytes
					brRead.BaseStream.Position += 4;
					related = brRead.ReadInt64();

					// Move to the forge header section
					brRead.BaseStream.Position = related;
					// From the header offset: base count at 0, file count at 24, a second offset
					// at 48, two counts at 64 and 68, the table offset at 72 and the base entries
					// from 88.
					maxBase = brRead.ReadInt32();

					// Move ahead to file ID and skip base count section
					brRead.BaseStream.Position += 20;
					maxFile = brRead.ReadInt32();

					// Move ahead to a related datasection, skip filecount section
					brRead.BaseStream.Position += 20;
					related = brRead.ReadInt64();

					// Move ahead to total allocated and used section
					brRead.BaseStream.Position += 8;
					maxUnK1 = brRead.ReadInt32();
					maxUsed = brRead.ReadInt32();

					// Offset of the file table
					tableOffset = brRead.ReadInt64();
					brRead.BaseStream.Position += 8;
					pgCounter = 0;

					// Never read more entries than the file count allows
					numFiles = maxBase;
					// Example: maxBase 120 and maxFile 100 read 100 entries. A negative count
					// makes the allocation throw.
					if (numFiles > maxFile)
					{
						numFiles = maxFile;
					}

					// Setup and parse the structure base
					arxForm.fileStructs = new arxForm.acFileStruct[numFiles];
					for (int i = 0; i < numFiles; i++)
					{
						// Entries are 16 bytes: an Int64 data pointer, an Int32 ID and an Int32
						// size. Elements are written without construction, which only works
						// because acFileStruct is a value type.
						arxForm.fileStructs[i].fileDataPointer = brRead.ReadInt64();
						arxForm.fileStructs[i].fileDataID = brRead.ReadInt32();
						arxForm.fileStructs[i].fileDataSize = brRead.ReadInt32();

						//Increment the progress meter
						if (arxForm.pgMeter)
						{
							pgCounter++;
							if ((pgCounter == arxForm.pgRefresh) && ((i + 1) != numFiles))
							{
								int tValue = (int)(((double)(i + 1) / (double)numFiles) * 360);
								if (arxForm.waitForm != null)
								{
									arxWaiting.updateProgress(tValue);
								}
								pgCounter = 0;
							}
						}
					}

					// Jump to the file table
					brRead.BaseStream.Position = tableOffset;

					// Setup and parse the allocated file table
					pgCounter = 0;
					// Each table entry is 188 bytes: 4 skipped, an Int64 ID, 28 skipped, an Int32
					// time stamp and a 144-byte name block.
					for (int i = 0; i < numFiles; i++)
					{
						// Add a unk4
						brRead.BaseStream.Position += 4;

						arxForm.fileStructs[i].fileID = brRead.ReadInt64();

						// Next up is multiple unknown bytes 
						brRead.BaseStream.Position += 28;

						arxForm.fileStructs[i].timeStamp = brRead.ReadInt32();

						// The filename sits in a fixed-size block, so remember where the next entry starts
						long fileOffset = brRead.BaseStream.Position + 144;
						arxForm.fileStructs[i].fileName = "";

						while ((nameChar = brRead.ReadChar()) != 0)
						{
							arxForm.fileStructs[i].fileName += nameChar.ToString();
						}

						// If a filename isn't specified, create one based on the forge title and the DDS ID
						if (arxForm.fileStructs[i].fileName == "")
						{
							string[] tSeps = new string[] { "\\", ".", "," };
							string[] tag = strPath.Split(tSeps, System.StringSplitOptions.None);
							// The forge path is split on separators, dots and commas and the
							// second-to-last piece is used: C:\x\data.forge with ID 0x1A2B gives
							// data_1A2B. X4 gives at least four hex digits.
							arxForm.fileStructs[i].fileName = tag[tag.Length - 2] + "_" + String.Format("{0:X4}", arxForm.fileStructs[i].fileDataID);
						}

						// Trim the string just in case
						arxForm.fileStructs[i].fileName = common.returnFilename(arxForm.fileStructs[i].fileName);

						// Prepare the next loop in case there's a filename
						brRead.BaseStream.Position = fileOffset;

						//Increment the progress meter
						if (arxForm.pgMeter)
						{
							pgCounter++;
							if ((pgCounter == arxForm.pgRefresh) && ((i + 1) != numFiles))
							{
								int tValue = (int)(((double)(i + 1) / (double)numFiles) * 360);
								if (arxForm.waitForm != null)
								{
									arxWaiting.updateProgress(tValue);
								}
								pgCounter = 0;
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
				MessageBox.Show("Error reading the forge file!\n\n" + ex.Message + "\n\n" + ex.StackTrace, "Forge File Error",
					MessageBoxButtons.OK, MessageBoxIcon.Error);
			}

			brRead.Close();
			arxRead.Close();
		}
		#endregion
		#region -- Read Material --
		/// <summary>
		/// Reads a material header into arxForm.matStruct: an ID at offset 2, a type at 6, and a
		/// set reference at 11 after one skipped byte. There is no catch, so read errors reach the
		/// caller after the file is closed.
		/// </summary>
		internal static void readMaterial(TreeNode tNode)
		{
			long readPosition;
			string dataTable, curFileExt;

			string[] tSeps = new string[] { "," };

			curFileExt = common.returnExtension(tNode);
			TreeNode root = common.returnRoot(tNode);

			dataTable = arxForm.tempDir + "\\" + tNode.Parent.Parent.Parent.Text + "\\" + tNode.Parent.Parent.Text + "." + curFileExt;

			string[] nodeTag = tNode.Tag.ToString().Split(tSeps, StringSplitOptions.None);
			readPosition = Convert.ToInt64(nodeTag[2]);

			FileStream arxRead = new FileStream(dataTable, FileMode.Open, FileAccess.Read, FileShare.None);
			BinaryReader brRead = new BinaryReader(arxRead);
			try
			{
				// Parse all of the Material headers
				brRead.BaseStream.Position = readPosition + 2;
				arxForm.matStruct.fileID = String.Format("{0:X4}", brRead.ReadInt32()).PadLeft(8, '0');
				arxForm.matStruct.resType = String.Format("{0:X4}", brRead.ReadInt32()).PadLeft(8, '0');
				brRead.BaseStream.Position += 1;
				arxForm.matStruct.matSetRefA = String.Format("{0:X4}", brRead.ReadInt32()).PadLeft(8, '0');
			}
			finally
			{
				brRead.Close();
				arxRead.Close();
			}
		}
		#endregion
		#region -- Read Model --
		/// <summary>
		/// Parses a model entry into a fresh arxForm.acModel: header, skipped animation data,
		/// bones, vertices, faces, mesh, shadow and skin tables, then material IDs. A warning
		/// returns early with acModel only partly filled. There is no catch, so malformed data
		/// throws to the caller after the finally closes the file.
		/// </summary>
		internal static void readModel(TreeNode tNode)
		{
			#region - Variables -
			// Primitive Vars
			int flagCheck, tableRead;
			int dataA, dataB;
			int materialOffset, mainType;

			string mainID, dataTable, curFileExt;
			string[] tSeps = new string[] { "," };
			#endregion

			// Initialize all vars, get the current filetype and set our holders so we know
			// exactly where to look when we're looking for data
			curFileExt = common.returnExtension(tNode);
			TreeNode root = common.returnRoot(tNode);
			arxForm.acModel = new arxForm.acModelStruct();
			arxForm.acModel.modelScale = 1;
			arxForm.acModel.typeSwitch = 3;

			string[] nodeTag = tNode.Tag.ToString().Split(tSeps, StringSplitOptions.None);
			string fileType = nodeTag[1];
			long readPosition = Convert.ToInt64(nodeTag[2]);
			dataTable = arxForm.tempDir + "\\" + tNode.Parent.Parent.Parent.Text + "\\" + tNode.Parent.Parent.Text + "." + curFileExt;

			FileStream arxRead = new FileStream(dataTable, FileMode.Open, FileAccess.Read, FileShare.None);
			BinaryReader brRead = new BinaryReader(arxRead);
			try
			{
				// Start reading in the CAP file
				#region - FileName and Unknown Section -
				brRead.BaseStream.Position = readPosition + 2;
				// ID at offset 2, type at 6, model type at 10, animation count at 16.
				arxForm.acModel.fileID = String.Format("{0:X4}", brRead.ReadInt32()).PadLeft(8, '0');
				arxForm.acModel.fileType = String.Format("{0:X4}", brRead.ReadInt32()).PadLeft(8, '0');

				// Move to a variable location, since there are a couple different
				// types of model files, some with more headers than others
				arxForm.acModel.modelType = brRead.ReadInt32();
				brRead.BaseStream.Position += 2;

				// Read in the Animation Count 
				arxForm.acModel.aCount = brRead.ReadInt32();

				// Check to see if we need to parse any animation data
				if (arxForm.acModel.aCount > 0)
				{
					for (int i = 0; i < arxForm.acModel.aCount; i++)
					{
						// Animation data is only skipped. Each count is followed by that many
						// items, and the multiplier is the item size: a count of 5 under *12 skips
						// 60 bytes. Sections not parsed here must be empty; a positive value stops
						// the whole read.
						brRead.BaseStream.Position += 1;
						for (int j = 0; j < 2; j++)
						{
							brRead.BaseStream.Position += 12;
							tableRead = brRead.ReadInt32();
							brRead.BaseStream.Position += (tableRead * 2);

							tableRead = brRead.ReadInt32();
							brRead.BaseStream.Position += (tableRead * 4);

							// Check flag for rest of undiscovered block
							flagCheck = brRead.ReadInt32();
							if (flagCheck > 0)
							{
								MessageBox.Show("Undetermined block of model information.", "Model Read Issue", MessageBoxButtons.OK, MessageBoxIcon.Warning);
								return;
							}

							tableRead = brRead.ReadInt32();
							brRead.BaseStream.Position += (tableRead * 4);

							tableRead = brRead.ReadInt32();
							brRead.BaseStream.Position += (tableRead);

							tableRead = brRead.ReadInt32();
							brRead.BaseStream.Position += (tableRead * 12);
							tableRead = brRead.ReadInt32();
							brRead.BaseStream.Position += (tableRead * 12);
							tableRead = brRead.ReadInt32();
							brRead.BaseStream.Position += (tableRead * 12);
							tableRead = brRead.ReadInt32();
							brRead.BaseStream.Position += (tableRead * 12);

							tableRead = brRead.ReadInt32();
							brRead.BaseStream.Position += (tableRead * 4);
							tableRead = brRead.ReadInt32();
							brRead.BaseStream.Position += (tableRead * 4);

							// Check flag for rest of undiscovered block
							flagCheck = brRead.ReadInt32();
							if (flagCheck > 0)
							{
								MessageBox.Show("Undetermined block of model information.", "Model Read Issue", MessageBoxButtons.OK, MessageBoxIcon.Warning);
								return;
							}

							// Check flag for rest of undiscovered block
							flagCheck = brRead.ReadInt32();
							if (flagCheck > 0)
							{
								MessageBox.Show("Undetermined block of model information.", "Model Read Issue", MessageBoxButtons.OK, MessageBoxIcon.Warning);
								return;
							}

							// Check flag for rest of undiscovered block
							flagCheck = brRead.ReadInt32();
							if (flagCheck > 0)
							{
								MessageBox.Show("Undetermined block of model information.", "Model Read Issue", MessageBoxButtons.OK, MessageBoxIcon.Warning);
								return;
							}

							// Check flag for rest of undiscovered block
							flagCheck = brRead.ReadInt32();
							if (flagCheck > 0)
							{
								MessageBox.Show("Undetermined block of model information.", "Model Read Issue", MessageBoxButtons.OK, MessageBoxIcon.Warning);
								return;
							}

							tableRead = brRead.ReadInt32();
							brRead.BaseStream.Position += (tableRead * 4);
							tableRead = brRead.ReadInt32();
							brRead.BaseStream.Position += (tableRead * 4);
							tableRead = brRead.ReadInt32();
							brRead.BaseStream.Position += (tableRead * 4);
							tableRead = brRead.ReadInt32();
							brRead.BaseStream.Position += (tableRead * 4);

							tableRead = brRead.ReadInt32();
							brRead.BaseStream.Position += (tableRead * 16);
							tableRead = brRead.ReadInt32();
							brRead.BaseStream.Position += (tableRead);
							tableRead = brRead.ReadInt32();
							if (tableRead > 0)
							{
								for (int x = 0; x < tableRead; x++)
								{
									brRead.BaseStream.Position += 13;
									dataA = brRead.ReadInt32();
									brRead.BaseStream.Position += (dataA * 8);
									dataA = brRead.ReadInt32();
									brRead.BaseStream.Position += (dataA * 4);
								}
							}
							tableRead = brRead.ReadInt32();
							// Check flag for rest of undiscovered block
							if (tableRead > 0)
							{
								MessageBox.Show("Undetermined block of model information.", "Model Read Issue", MessageBoxButtons.OK, MessageBoxIcon.Warning);
								return;
							}

							tableRead = brRead.ReadInt32();
							if (tableRead > 0)
							{
								for (int x = 0; x < tableRead; x++)
								{
									brRead.BaseStream.Position += 12;
									dataA = brRead.ReadInt32();
									brRead.BaseStream.Position += (dataA * 2);
									dataA = brRead.ReadInt32();
									brRead.BaseStream.Position += (dataA * 14);
									dataA = brRead.ReadInt32();
									brRead.BaseStream.Position += (dataA * 14);
									dataA = brRead.ReadInt32();
									brRead.BaseStream.Position += (dataA);
									brRead.BaseStream.Position += 8;
								}
							}

							brRead.BaseStream.Position += 9;
						}
						brRead.BaseStream.Position += 8;
					}
				}
				#endregion

				#region - Get Bone Count and Matrices -
				// Get the total number of bones, parse bone table
				arxForm.acModel.boneCount = brRead.ReadInt32();

				// Check to see if we need to parse any bone data
				if (arxForm.acModel.boneCount > 0)
				{
					// Each bone record is 76 bytes: three Int32 IDs, then sixteen floats filled
					// M11 to M44 in row order.
					arxForm.acModel.boneStruct = new arxForm.acBoneStruct[arxForm.acModel.boneCount];
					for (int i = 0; i < arxForm.acModel.boneCount; i++)
					{
						arxForm.acModel.boneStruct[i].boneID = String.Format("{0:X4}", brRead.ReadInt32()).PadLeft(8, '0');
						arxForm.acModel.boneStruct[i].boneType = String.Format("{0:X4}", brRead.ReadInt32()).PadLeft(8, '0');
						arxForm.acModel.boneStruct[i].boneName = String.Format("{0:X4}", brRead.ReadInt32()).PadLeft(8, '0');

						// Bone Matrix
						arxForm.acModel.boneStruct[i].transMatrix.M11 = brRead.ReadSingle();
						arxForm.acModel.boneStruct[i].transMatrix.M12 = brRead.ReadSingle();
						arxForm.acModel.boneStruct[i].transMatrix.M13 = brRead.ReadSingle();
						arxForm.acModel.boneStruct[i].transMatrix.M14 = brRead.ReadSingle();
						arxForm.acModel.boneStruct[i].transMatrix.M21 = brRead.ReadSingle();
						arxForm.acModel.boneStruct[i].transMatrix.M22 = brRead.ReadSingle();
						arxForm.acModel.boneStruct[i].transMatrix.M23 = brRead.ReadSingle();
						arxForm.acModel.boneStruct[i].transMatrix.M24 = brRead.ReadSingle();
						arxForm.acModel.boneStruct[i].transMatrix.M31 = brRead.ReadSingle();
						arxForm.acModel.boneStruct[i].transMatrix.M32 = brRead.ReadSingle();
						arxForm.acModel.boneStruct[i].transMatrix.M33 = brRead.ReadSingle();
						arxForm.acModel.boneStruct[i].transMatrix.M34 = brRead.ReadSingle();
						arxForm.acModel.boneStruct[i].transMatrix.M41 = brRead.ReadSingle();
						arxForm.acModel.boneStruct[i].transMatrix.M42 = brRead.ReadSingle();
						arxForm.acModel.boneStruct[i].transMatrix.M43 = brRead.ReadSingle();
						arxForm.acModel.boneStruct[i].transMatrix.M44 = brRead.ReadSingle();

						// Invert changes the stored matrix in place, so transMatrix holds the
						// inverse of the file's matrix. readSkeleton keeps its matrices as read.
						arxForm.acModel.boneStruct[i].transMatrix.Invert();
					}
				}
				#endregion

				#region - Get Mesh Vertices and Triangulations -
				// Validate if there is a Mesh table
				brRead.BaseStream.Position += 6;
				// Six bytes after the bones the mesh table must start with this ID; otherwise
				// nothing past the bones is read.
				mainID = String.Format("{0:X4}", brRead.ReadInt32()).PadLeft(8, '0');

				if (mainID == "FC9E1595")
				{
					// Both this offset and mainType are relative to the end of their own field: a
					// value of 0x100 read ending at 0x2000 gives 0x2100. The int cast holds only
					// for positions under 2 GB.
					materialOffset = brRead.ReadInt32() + (int)brRead.BaseStream.Position;
					brRead.BaseStream.Position += 4;

					// vertTableSize is the byte stride of one vertex; dataA and dataB are total
					// byte sizes of the vertex and face data.
					arxForm.acModel.vertTableSize = brRead.ReadInt32();
					dataA = brRead.ReadInt32();
					dataB = brRead.ReadInt32();
					brRead.BaseStream.Position += 12;

					arxForm.acModel.meshCount = brRead.ReadInt32();
					arxForm.acModel.shadowCount = brRead.ReadInt32();
					mainType = brRead.ReadInt32() + (int)brRead.BaseStream.Position;

					// A face is three UInt16 indices, 6 bytes. 2400 bytes at stride 0x18 give 100
					// vertices. A stride of 0 throws DivideByZeroException.
					arxForm.acModel.faceCount = (dataB / 6);
					arxForm.acModel.vertCount = (dataA / arxForm.acModel.vertTableSize);
					arxForm.acModel.vertData = new arxForm.acVertStruct[arxForm.acModel.vertCount];
					for (int i = 0; i < arxForm.acModel.vertCount; i++)
					{
						// Each case must consume exactly its stride: 0xC = 6+2+4, 0x18 =
						// 6+2+6+6+4, 0x1C = 6+2+6+6+8, 0x20 = 6+2+6+6+4+8, 0x28 = 12+2+6+4+8+8.
						switch (arxForm.acModel.vertTableSize)
						{
						case 0xC:
							arxForm.acModel.vertData[i].vertex.X = brRead.ReadInt16();
							arxForm.acModel.vertData[i].vertex.Y = brRead.ReadInt16();
							arxForm.acModel.vertData[i].vertex.Z = brRead.ReadInt16();
							brRead.BaseStream.Position += 2;

							arxForm.acModel.vertData[i].tVert.X = brRead.ReadInt16();
							arxForm.acModel.vertData[i].tVert.Y = brRead.ReadInt16();
							break;

						case 0x18:
							arxForm.acModel.vertData[i].vertex.X = brRead.ReadInt16();
							arxForm.acModel.vertData[i].vertex.Y = brRead.ReadInt16();
							arxForm.acModel.vertData[i].vertex.Z = brRead.ReadInt16();
							brRead.BaseStream.Position += 2;

							arxForm.acModel.vertData[i].normals.X = brRead.ReadInt16();
							arxForm.acModel.vertData[i].normals.Y = brRead.ReadInt16();
							arxForm.acModel.vertData[i].normals.Z = brRead.ReadInt16();
							brRead.BaseStream.Position += 6;

							arxForm.acModel.vertData[i].tVert.X = brRead.ReadInt16();
							arxForm.acModel.vertData[i].tVert.Y = brRead.ReadInt16();
							break;

						case 0x1C:
							// Vertex is followed by its scale divisor
							arxForm.acModel.vertData[i].vertex.X = brRead.ReadInt16();
							arxForm.acModel.vertData[i].vertex.Y = brRead.ReadInt16();
							arxForm.acModel.vertData[i].vertex.Z = brRead.ReadInt16();
							// The division is floating point, so a zero divisor gives infinity or
							// NaN rather than an exception.
							dataA = brRead.ReadInt16();
							arxForm.acModel.vertData[i].vertex.X /= dataA;
							arxForm.acModel.vertData[i].vertex.Y /= dataA;
							arxForm.acModel.vertData[i].vertex.Z /= dataA;
							brRead.BaseStream.Position += 6;

							arxForm.acModel.vertData[i].normals.X = brRead.ReadInt16();
							arxForm.acModel.vertData[i].normals.Y = brRead.ReadInt16();
							arxForm.acModel.vertData[i].normals.Z = brRead.ReadInt16();

							arxForm.acModel.vertData[i].tVert.X = brRead.ReadSingle();
							arxForm.acModel.vertData[i].tVert.Y = brRead.ReadSingle();
							break;

						case 0x20:
							arxForm.acModel.vertData[i].vertex.X = brRead.ReadInt16();
							arxForm.acModel.vertData[i].vertex.Y = brRead.ReadInt16();
							arxForm.acModel.vertData[i].vertex.Z = brRead.ReadInt16();
							brRead.BaseStream.Position += 2;

							arxForm.acModel.vertData[i].normals.X = brRead.ReadInt16();
							arxForm.acModel.vertData[i].normals.Y = brRead.ReadInt16();
							arxForm.acModel.vertData[i].normals.Z = brRead.ReadInt16();
							brRead.BaseStream.Position += 6;

							arxForm.acModel.vertData[i].tVert.X = brRead.ReadInt16();
							arxForm.acModel.vertData[i].tVert.Y = brRead.ReadInt16();

							// Four BYTES each for bone # and weights
							arxForm.acModel.vertData[i].boneNum.X = brRead.ReadByte();
							arxForm.acModel.vertData[i].boneNum.Y = brRead.ReadByte();
							arxForm.acModel.vertData[i].boneNum.Z = brRead.ReadByte();
							arxForm.acModel.vertData[i].boneNum.W = brRead.ReadByte();
							arxForm.acModel.vertData[i].boneWgt.X = brRead.ReadByte();
							arxForm.acModel.vertData[i].boneWgt.Y = brRead.ReadByte();
							arxForm.acModel.vertData[i].boneWgt.Z = brRead.ReadByte();
							arxForm.acModel.vertData[i].boneWgt.W = brRead.ReadByte();
							break;

						case 0x28:
							arxForm.acModel.vertData[i].vertex.X = brRead.ReadSingle();
							arxForm.acModel.vertData[i].vertex.Y = brRead.ReadSingle();
							arxForm.acModel.vertData[i].vertex.Z = brRead.ReadSingle();
							brRead.BaseStream.Position += 2;

							arxForm.acModel.vertData[i].normals.X = brRead.ReadInt16();
							arxForm.acModel.vertData[i].normals.Y = brRead.ReadInt16();
							arxForm.acModel.vertData[i].normals.Z = brRead.ReadInt16();
							brRead.BaseStream.Position += 4;

							arxForm.acModel.vertData[i].tVert.X = brRead.ReadSingle();
							arxForm.acModel.vertData[i].tVert.Y = brRead.ReadSingle();

							// Four BYTES each for bone # and weights
							arxForm.acModel.vertData[i].boneNum.X = brRead.ReadByte();
							arxForm.acModel.vertData[i].boneNum.Y = brRead.ReadByte();
							arxForm.acModel.vertData[i].boneNum.Z = brRead.ReadByte();
							arxForm.acModel.vertData[i].boneNum.W = brRead.ReadByte();
							arxForm.acModel.vertData[i].boneWgt.X = brRead.ReadByte();
							arxForm.acModel.vertData[i].boneWgt.Y = brRead.ReadByte();
							arxForm.acModel.vertData[i].boneWgt.Z = brRead.ReadByte();
							arxForm.acModel.vertData[i].boneWgt.W = brRead.ReadByte();
							break;

						default:
							MessageBox.Show("Not yet implemented!\n\nvertTableSize = " + arxForm.acModel.vertTableSize, "Vert Read", MessageBoxButtons.OK, MessageBoxIcon.Warning);
							return;
						}
					}

					// Get the Face (Triangulations) Data
					arxForm.acModel.faceData = new arxForm.acFaceStruct[arxForm.acModel.faceCount];
					for (int i = 0; i < arxForm.acModel.faceCount; i++)
					{
						// The first two indices are swapped on read, which reverses each
						// triangle's winding.
						arxForm.acModel.faceData[i].faceIndex.Y = brRead.ReadUInt16();
						arxForm.acModel.faceData[i].faceIndex.X = brRead.ReadUInt16();
						arxForm.acModel.faceData[i].faceIndex.Z = brRead.ReadUInt16();
					}

					// Get the Mesh and Shadow tables
					arxForm.acModel.meshData = new arxForm.acMeshStruct[arxForm.acModel.meshCount];
					// Mesh and shadow entries are 24 bytes: 4 skipped, four Int32 values, 4
					// skipped.
					for (int i = 0; i < arxForm.acModel.meshCount; i++)
					{
						brRead.BaseStream.Position += 4;
						arxForm.acModel.meshData[i].meshTable.X = brRead.ReadInt32();
						arxForm.acModel.meshData[i].meshTable.Y = brRead.ReadInt32();
						arxForm.acModel.meshData[i].meshTable.Z = brRead.ReadInt32();
						arxForm.acModel.meshData[i].meshTable.W = brRead.ReadInt32();
						brRead.BaseStream.Position += 4;
					}
					arxForm.acModel.shadowData = new arxForm.acMeshStruct[arxForm.acModel.shadowCount];
					for (int i = 0; i < arxForm.acModel.shadowCount; i++)
					{
						brRead.BaseStream.Position += 4;
						arxForm.acModel.shadowData[i].meshTable.X = brRead.ReadInt32();
						arxForm.acModel.shadowData[i].meshTable.Y = brRead.ReadInt32();
						arxForm.acModel.shadowData[i].meshTable.Z = brRead.ReadInt32();
						arxForm.acModel.shadowData[i].meshTable.W = brRead.ReadInt32();
						brRead.BaseStream.Position += 4;
					}

					// Get the blend bone count information
					arxForm.acModel.skinData = new arxForm.acSkinStruct[arxForm.acModel.meshCount];
					// Skin entries vary in length: 2 skipped, a count byte, 4 skipped, then that
					// many bone bytes; a count of 3 takes 10 bytes.
					for (int i = 0; i < arxForm.acModel.meshCount; i++)
					{
						brRead.BaseStream.Position += 2;
						arxForm.acModel.skinData[i].boneCount = brRead.ReadByte();
						brRead.BaseStream.Position += 4;
						arxForm.acModel.skinData[i].boneNo = new byte[arxForm.acModel.skinData[i].boneCount];
						for (int j = 0; j < arxForm.acModel.skinData[i].boneCount; j++)
						{
							arxForm.acModel.skinData[i].boneNo[j] = brRead.ReadByte();
						}
					}
				}
				else
				{
					MessageBox.Show("Error reading model file!", "Model Read Issue", MessageBoxButtons.OK, MessageBoxIcon.Error);
					return;
				}
				#endregion

				#region - Find the Material List -
				// Move to the new offset
				brRead.BaseStream.Position = materialOffset;

				// The count sits 8 bytes past materialOffset, followed by one skipped byte and the
				// four-byte IDs.
				brRead.BaseStream.Position += 8;

				arxForm.acModel.materialCount = brRead.ReadInt32();
				brRead.BaseStream.Position += 1;
				arxForm.acModel.materialId = new string[arxForm.acModel.materialCount];
				arxForm.materialStruct.materials = new string[arxForm.acModel.materialCount][];

				for (int i = 0; i < arxForm.acModel.materialCount; i++)
				{
					arxForm.materialStruct.materials[i] = new string[3];
					arxForm.acModel.materialId[i] = String.Format("{0:X4}", brRead.ReadInt32()).PadLeft(8, '0');
				}
				#endregion
			}
			finally
			{
				brRead.Close();
				arxRead.Close();
			}
		}
		#endregion
		#region -- Read Skeleton --
		/// <summary>
		/// Reads bone IDs, links, parents and matrices into arxForm.skeletonStruct. Bones are
		/// located by scanning for a header value rather than at fixed offsets. There is no catch:
		/// a header that is never found reads to the end of the stream and throws to the caller.
		/// </summary>
		internal static void readSkeleton(TreeNode tNode)
		{
			byte readBone;
			int boneCount, mainPos;
			long[] boneOffsets;
			string tFilePath, curFileExt, hexCheck;

			string[] tSeps = new string[] { "," };

			curFileExt = common.returnExtension(tNode);
			TreeNode root = common.returnRoot(tNode);
			tFilePath = arxForm.tempDir + "\\" + tNode.Parent.Parent.Parent.Text + "\\" + tNode.Parent.Parent.Text + "." + curFileExt;

			string[] nodeTag = tNode.Tag.ToString().Split(tSeps, StringSplitOptions.None);
			long readPosition = Convert.ToInt64(nodeTag[2]);

			FileStream arxRead = new FileStream(tFilePath, FileMode.Open, FileAccess.Read, FileShare.None);
			BinaryReader brRead = new BinaryReader(arxRead);
			try
			{
				// The bone count sits 14 bytes into the entry. A negative count makes the
				// allocations throw.
				brRead.BaseStream.Position = readPosition + 14;
				boneCount = brRead.ReadInt32();
				arxForm.skeletonStruct = new arxForm.acSkeletonStruct[boneCount];

				boneOffsets = new long[boneCount];
				for (int i = 0; i < boneCount; i++)
				{
					// Search for first header '95 74 10 49'
					hexCheck = String.Format("{0:X4}", brRead.ReadInt32()).PadLeft(8, '0');

					// Step back byte by byte in case the header only matched partially
					while (hexCheck != "95741049")
					{
						// Stepping back 3 after a 4-byte read advances one byte per try, so the
						// header is found at any alignment. The compared string is the
						// little-endian Int32, so the bytes in the file run 49 10 74 95.
						brRead.BaseStream.Position -= 3;
						hexCheck = String.Format("{0:X4}", brRead.ReadInt32()).PadLeft(8, '0');
					}

					// We should be at the beginning of the 1st bone header, so store this for now
					boneOffsets[i] = brRead.BaseStream.Position - 8;
				}

				mainPos = 0;
				// Second pass: boneID, header, linkTo, a parent marker byte, then the parent ID
				// unless the marker is 3, 9 skipped bytes and sixteen floats.
				foreach (long bone in boneOffsets)
				{
					brRead.BaseStream.Position = bone;
					arxForm.skeletonStruct[mainPos].boneID = String.Format("{0:X4}", brRead.ReadInt32()).PadLeft(8, '0');

					hexCheck = String.Format("{0:X4}", brRead.ReadInt32()).PadLeft(8, '0');
					arxForm.skeletonStruct[mainPos].linkTo = String.Format("{0:X4}", brRead.ReadInt32()).PadLeft(8, '0');
					if (hexCheck == "95741049")
					{
						readBone = brRead.ReadByte();
						// A root has no parent ID, so its matrix starts four bytes earlier in the
						// record than a child's.
						if (readBone == 3)
						{
							arxForm.skeletonStruct[mainPos].parent = "ROOT";
						}
						else
						{
							arxForm.skeletonStruct[mainPos].parent = String.Format("{0:X4}", brRead.ReadInt32()).PadLeft(8, '0');
						}
						brRead.BaseStream.Position += 9;

						// Bone Matrix
						arxForm.skeletonStruct[mainPos].boneMatrix.M11 = brRead.ReadSingle();
						arxForm.skeletonStruct[mainPos].boneMatrix.M12 = brRead.ReadSingle();
						arxForm.skeletonStruct[mainPos].boneMatrix.M13 = brRead.ReadSingle();
						arxForm.skeletonStruct[mainPos].boneMatrix.M14 = brRead.ReadSingle();
						arxForm.skeletonStruct[mainPos].boneMatrix.M21 = brRead.ReadSingle();
						arxForm.skeletonStruct[mainPos].boneMatrix.M22 = brRead.ReadSingle();
						arxForm.skeletonStruct[mainPos].boneMatrix.M23 = brRead.ReadSingle();
						arxForm.skeletonStruct[mainPos].boneMatrix.M24 = brRead.ReadSingle();
						arxForm.skeletonStruct[mainPos].boneMatrix.M31 = brRead.ReadSingle();
						arxForm.skeletonStruct[mainPos].boneMatrix.M32 = brRead.ReadSingle();
						arxForm.skeletonStruct[mainPos].boneMatrix.M33 = brRead.ReadSingle();
						arxForm.skeletonStruct[mainPos].boneMatrix.M34 = brRead.ReadSingle();
						arxForm.skeletonStruct[mainPos].boneMatrix.M41 = brRead.ReadSingle();
						arxForm.skeletonStruct[mainPos].boneMatrix.M42 = brRead.ReadSingle();
						arxForm.skeletonStruct[mainPos].boneMatrix.M43 = brRead.ReadSingle();
						arxForm.skeletonStruct[mainPos].boneMatrix.M44 = brRead.ReadSingle();
					}
					else
					{
						MessageBox.Show("Skeleton error at " + ((brRead.BaseStream.Position - 4)).ToString(), "Skeleton Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
						return;
					}

					mainPos++;
				}
			}
			finally
			{
				brRead.Close();
				arxRead.Close();
			}
		}
		#endregion
	}
}
