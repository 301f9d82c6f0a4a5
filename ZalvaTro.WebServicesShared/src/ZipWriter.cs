/*
 * Packs a list of files into a new zip archive, storing each flat under its own file name at the
 * fastest compression level. If reading one file's bytes fails, the error is logged and that entry
 * is left empty. Any other failure is logged and ends the run without rethrowing, so callers never
 * see an exception and the archive may be partial.
 */
using System;
using System.Collections.Generic;
using log4net;
using System.IO;
using System.IO.Compression;
using ContentManager.Util;

namespace ZalvaTro.WebServicesShared
{
	public class ZipWriter
	{
		/// <summary>
		/// The constructor fills this by copying the caller's list, so later changes to that list
		/// are not seen.
		/// </summary>
		public readonly List<String> SourcePaths = new List<String>();

		public readonly String ZipPath;

		ILog _Log;

		public ZipWriter(List<string> sourcePaths, String zipPath)
		{
			SourcePaths.AddRange(sourcePaths);
			ZipPath = zipPath;
			_Log = UtilityFunctions.Logger;
		}

		public void Execute()
		{
			try
			{
				// FileMode.Create makes the zip file or empties an existing one. Sharing modes let other
				// processes keep using it.
				using (var outputFileStream = new FileStream(ZipPath, FileMode.Create, FileAccess.ReadWrite, FileShare.ReadWrite | FileShare.Delete))
				{
					using (var archive = new ZipArchive(outputFileStream, ZipArchiveMode.Create))
					{
						foreach (var sourcePath in SourcePaths)
						{

							var fi = new FileInfo(sourcePath);

							// Only the file name is kept, so two sources with the same name in
							// different folders produce two entries with one name.
							var entryHandle = archive.CreateEntry(fi.Name, CompressionLevel.Fastest);
							if (entryHandle != null)
							{
								using (var stream = entryHandle.Open())
								{
									// Opening the source sits outside the inner try, so a missing
									// file ends the whole run through the outer catch.
									using (var inputFileStream = new FileStream(sourcePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
									{
										using (var binaryReader = new BinaryReader(inputFileStream))
										{
											byte[] bytes = null;
											try
											{
												// The whole file is read into one array, so memory
												// use grows with the largest source file.
												bytes = new byte[inputFileStream.Length];
												if (bytes.Length == inputFileStream.Length)
												{
													bytes = binaryReader.ReadBytes(bytes.Length);
													stream.Write(bytes, 0, bytes.Length);
												}
												else
												{
													_Log.Error("not enough memory to create destination byte array");
												}
											}
											catch (Exception ex)
											{
												_Log.Error(ex);
											}
											finally
											{
												bytes = null;
											}
										}
									}
								}
							}
						}
					}
				}
			}
			catch (Exception ex)
			{
				_Log.Error("ZipWriter failed to Execute", ex);
			}
		}
	}
}
