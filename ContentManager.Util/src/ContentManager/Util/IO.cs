/*
 * Static helpers for file paths, local files and URLs. The path checks (drive letter, validity,
 * drive type) read only the string or the system drive table. The open and create helpers retry on
 * a one-second sleep until a timeout runs out, the move helper retries until an attempt count runs
 * out, and each logs its last failure through Logging.Logger. Local copies and the clobbering move
 * push bytes through Java file channels and compare the transferred count with the source size.
 * Sources that parse as absolute non-file URIs are fetched with WebClient instead, and the
 * temp-path and file-name helpers only build strings without touching the disk.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;


namespace ContentManager.Util
{
	public static class IO {

		// per http://docs.microsoft.com/en-us/windows/desktop/FileIO/naming-a-file#fully-qualified-vs-relative-paths
		public static bool HasDriveLetter(string fileName)
		{
			// A path needs at least three characters, as in "C:\", so a bare "C:" or a null gives
			// false.
			if (fileName == null || fileName.Length < 3)
			{
				return false;
			}

			// Upper-casing the first character lets "c:\" and "C:\" both pass the A to Z range
			// check.
			char driveLetter = char.ToUpper(fileName[0]);

			return ('A' <= driveLetter && driveLetter <= 'Z') && (fileName[1] == Path.VolumeSeparatorChar) &&
				   ((fileName[2] == Path.DirectorySeparatorChar) || (fileName[2] == Path.AltDirectorySeparatorChar));
		}

		/// <summary>
		/// The result is just whether a file exists at path, so a directory or a missing file gives
		/// false.
		/// </summary>
		public static bool IsOnLocalDrive(string path)
		{
			return File.Exists(path);
		}

		/// <summary>
		/// Same check as IsOnLocalDrive: true only when a file exists at path.
		/// </summary>
		public static bool IsOnLocalHardware(string path)
		{
			return File.Exists(path);
		}

		/// <summary>
		/// Counts both local drive types and network drives, through IsOnLocalOrMappedDrive with
		/// checkMappedDrive set.
		/// </summary>
		public static bool IsOnLocalHardwareOrMappedDrive(string path)
		{
			return IsOnLocalOrMappedDrive(path, true);
		}

		/// <summary>
		/// Finds the drive whose name equals the path root and classifies it by DriveType. A path
		/// without a drive letter, or whose root matches no drive, gives false.
		/// </summary>
		private static bool IsOnLocalOrMappedDrive(string path, bool checkMappedDrive)
		{
			bool isLocalPath = false;

			if (IO.HasDriveLetter(path))
			{
				string sPathRoot = Path.GetPathRoot(path);

				// http://msdn.microsoft.com/en-us/library/system.io.drivetype.aspx

				foreach (DriveInfo di in DriveInfo.GetDrives())
				{
					// DriveInfo.ToString returns the drive name, such as "C:\", which matches
					// Path.GetPathRoot of "C:\dir\a.txt"; the compare ignores case.
					if (String.Compare(di.ToString(), sPathRoot, StringComparison.OrdinalIgnoreCase) == 0)
					{
						isLocalPath = (di.DriveType == DriveType.Fixed ||
									   di.DriveType == DriveType.Ram ||
									   di.DriveType == DriveType.Removable ||
									   di.DriveType == DriveType.CDRom);

						// A local type ends the search. Otherwise, when mapped drives count, a
						// Network drive yields true and any other type, such as Unknown, yields
						// false.
						if (isLocalPath || !checkMappedDrive)
						{
							break;
						}

						// else need to check for other or network drives...
						isLocalPath = (di.DriveType==DriveType.Network);

						break;
					}
				}
			}

			return isLocalPath;
		}

		public static bool IsUrlAFile(string url)
		{
			Uri uri;
			return (!Uri.TryCreate(url, UriKind.Absolute, out uri) || uri.IsFile);
		}

		public static bool IsPathValid(string path)
		{
			if (String.IsNullOrEmpty(path))
			{
				return false;
			}

			// GetFullPath throws on malformed paths; only whether it throws matters, and the
			// resolved path is discarded.
			try
			{
				System.IO.Path.GetFullPath(path); // there was no exception.
				return true;
			}
			catch (System.Exception e)
			{
				// An invalid path is logged at Info level and reported as false instead of
				// propagating the exception.
				Logging.Logger.Info("Invalid path: \""+path+"\".", e);
				return false;
			}
		}

		// http://msdn.microsoft.com/en-us/library/hh678101(v=vs.110).aspx
		// http://msdn.microsoft.com/en-us/library/system.net.httpwebrequest(v=vs.110).aspx

		public static Stream StreamFromUrl(string url, out WebResponse response)
		{
			// The caller receives the response and owns both it and the returned stream, so it
			// must dispose them. GetResponse throws WebException on failure.
			WebRequest request = WebRequest.Create(url);
			response = request.GetResponse();
			return response.GetResponseStream();
		}

		/// <summary>
		/// Keeps only the file name of originalPath and puts it under newDirectory, so "C:\a\b.txt"
		/// with "D:\out" gives "D:\out\b.txt". A null or empty originalPath gives an empty string.
		/// </summary>
		public static string ChangeDirectory(string originalPath, string newDirectory)
		{
			string finalPath = String.Empty;

			if (!String.IsNullOrEmpty(originalPath))
			{
				string file = Path.GetFileName(originalPath);
				finalPath = Path.Combine(newDirectory, file);
			}

			return finalPath;
		}

		/// <summary>
		/// Null or empty input comes back unchanged. Anything else is resolved to an absolute path
		/// against the current directory, and GetFullPath throws on invalid paths.
		/// </summary>
		public static string LongPath(string shortPath)
		{
			if (String.IsNullOrEmpty(shortPath))
			{
				return shortPath;
			}

			return Path.GetFullPath(shortPath);
		}

		public static void EnsureDirectoryExists(string path)
		{
			// CreateDirectory also creates any missing parent directories.
			if (!Directory.Exists(path))
			{
				Directory.CreateDirectory(path);
			}
		}

		/// <summary>
		/// Returns 0 when the UTC write times are within four seconds of each other, otherwise the
		/// sign of DateTime.Compare. For example, 10:00:01 and 10:00:04 compare equal, while
		/// 10:00:01 against 10:00:06 gives a negative result.
		/// </summary>
		public static int CompareLastWriteTime(FileInfo fi1, FileInfo fi2)
		{
			DateTime utcTime1 = fi1.LastWriteTimeUtc;
			DateTime utcTime2 = fi2.LastWriteTimeUtc;

			int compare;

			// http://www.cplusplus.com/reference/ctime/gmtime/ -- avoid local time maladies
			// http://msdn.microsoft.com/en-us/library/system.io.fileinfo.lastwritetimeutc.aspx

			// note daylight savings time issue with odd late Sunday dates:
			{
				TimeSpan ts = (utcTime1 - utcTime2);

				double arbitraryTolerance = 4;

				// Duration takes the absolute value, so the tolerance applies whichever file is
				// newer.
				if (ts.Duration() < TimeSpan.FromSeconds(arbitraryTolerance))
				{
					compare = 0;
				}
				else
				{
					compare = DateTime.Compare(utcTime1, utcTime2);
				}
			}
			return compare;
		}

		/// <summary>
		/// Retries opening path read-only until timeout has elapsed, sleeping one second after each
		/// failure, so a 3-second timeout gives about four attempts. On success the caller owns the
		/// open stream; on failure stream is null and only the last exception is logged.
		/// </summary>
		public static bool TryOpenFile(string path, TimeSpan timeout, out Stream stream)
		{
			stream = null;
			var start = DateTime.UtcNow;
			Exception lastException = null;
			// The elapsed time is checked before each attempt. If no attempt runs, lastException
			// stays null, so nothing is logged and the result is false.
			while (DateTime.UtcNow - start <= timeout)
			{
				try
				{
					stream = new FileStream(path, FileMode.Open, FileAccess.Read);
					break;
				}
				catch (Exception e)
				{
					stream = null;
					lastException = e;
				}

				// A success leaves the loop through break first, so the sleep follows only
				// failures.
				Thread.Sleep(1000);
			}

			if (stream == null && lastException != null)
			{
				Logging.Logger.Info("Exception while trying to open file \""+path+"\"", lastException);
			}

			return stream != null;
		}

		/// <summary>
		/// Same retry loop as TryOpenFile, but File.Create creates the file, or truncates an
		/// existing one, and opens it for writing.
		/// </summary>
		public static bool TryCreateFile(string path, TimeSpan timeout, out Stream stream)
		{
			stream = null;
			var start = DateTime.UtcNow;
			Exception lastException = null;

			while (DateTime.UtcNow - start <= timeout)
			{
				try
				{
					stream = File.Create(path);
					break;
				}
				catch(Exception e)
				{
					stream = null;
					lastException = e;
				}

				Thread.Sleep(1000);
			}

			if (stream == null && lastException != null)
			{
				Logging.Logger.Info("Exception while trying to create file \""+path+"\"", lastException);
			}

			return stream != null;
		}

		// NOTE: copying goes through Java file channels, then the source is deleted
		public static void MoveFile(string srcFileName, string destFileName, bool clobber = false, bool inheritPermissions = false, int maxAttempts = 0)
		{
			// The source is checked once before the loop, so a missing source throws at once
			// instead of using up attempts.
			if (!File.Exists (srcFileName))
			{
				throw new FileNotFoundException("Source file not found.", srcFileName);
			}
				
			// attempts counts tries, and a failure is retried only while attempts is below
			// maxAttempts. So the default 0 and the value 1 both mean a single try, while 3 allows
			// three tries one second apart.
			int attempts = 0;
			do
			{
				attempts++;
				try
				{
					// With clobber, any destination is deleted, the bytes are copied and then the
					// source is deleted. Without clobber, File.Move is used, which fails when the
					// destination already exists.
					if(clobber)
					{
						// Need to delete destFile if it exists
						if(File.Exists(destFileName))
						{
							File.Delete(destFileName);
						}
						
						Java.Nio.Channels.FileChannel source = null;
						Java.Nio.Channels.FileChannel destination = null;
						try
						{
							source = new Java.IO.FileInputStream(srcFileName).Channel;
							destination = new Java.IO.FileOutputStream(destFileName).Channel;
							var originalSize = source.Size ();
							// TransferFrom can move fewer bytes than asked. A short count deletes
							// the partial destination and throws, which sends this attempt to the
							// retry handler.
							var actualSize = destination.TransferFrom(source,0,originalSize);
							if(actualSize != originalSize)
							{
								if(File.Exists(destFileName))
								{
									File.Delete(destFileName);
								}
								Logging.Logger.Warn(string.Format("Did not transfer downloaded file {0} correctly. Transferred {1} of {2} total bytes", srcFileName, actualSize, originalSize));
								throw new System.IO.IOException("MoveFile() could not transfer downloaded file");
							}
						}
						finally
						{
							// The channels are closed in finally so that a failed copy still
							// releases both files before a retry or before the source is deleted.
							if(source != null)
							{
								source.Close();
							}
							if(destination != null)
							{
								destination.Close();
							}
						}
						// The source is removed only after the full size was transferred.
						File.Delete(srcFileName);
					}
					else
					{
						File.Move(srcFileName,destFileName);
					}
				}
				catch (Exception e)
				{
					if(attempts >= maxAttempts)
					{
						Logging.Logger.Warn("Attempted to move file "+attempts+" time(s) from "+"\""+srcFileName+"\" to "+"\""+destFileName+"\" but was unsuccessful. Giving up.", e);
						throw e;
					}
					System.Threading.Thread.Sleep(1000);
					continue;
				}
				break;
			}
			while(true);
		}

		// NOTE: local copies go through Java file channels
		public static void CopyOrDownloadFile(string srcPath, string destPath, bool download = false)
		{
			// check to see if this is really a URL
			Uri resultUri;
			bool downloadFile = Uri.TryCreate(srcPath, UriKind.RelativeOrAbsolute, out resultUri);

			// if it isn't then copy
			if(!downloadFile 
				|| !resultUri.IsAbsoluteUri
			   || resultUri.IsFile)
			{
				// Any existing destination is deleted first, so the copy replaces it rather than
				// writing over part of it.
				if(File.Exists(destPath))
				{
					File.Delete(destPath);
				}

				Java.Nio.Channels.FileChannel source = null;
				Java.Nio.Channels.FileChannel destination = null;
				try
				{
					source = new Java.IO.FileInputStream(srcPath).Channel;
					destination = new Java.IO.FileOutputStream(destPath).Channel;
					var originalSize = source.Size ();
					var actualSize = destination.TransferFrom(source,0,originalSize);
					// A short transfer is logged and raised as an IOException.
					if(actualSize != originalSize)
					{
						Logging.Logger.Warn(string.Format("Did not transfer downloaded file {0} correctly. Transferred {1} of {2} total bytes", srcPath, actualSize, originalSize));
						throw new System.IO.IOException("CopyOrDownloadFile() could not transfer downloaded file");
					}
				}
				finally
				{
					if(source != null)
					{
						source.Close();
					}
					if(destination != null)
					{
						destination.Close();
					}
				}
			}
			else if(download)
			{
				using (var client = new WebClient())
				{
					// DownloadFile writes the whole response to destPath and throws WebException
					// on failure.
					client.DownloadFile(resultUri, destPath);
				}
			}
		}

		/// <summary>
		/// Uses the same local-versus-URL test as CopyOrDownloadFile. A local path gets an open
		/// read-only FileStream, while a remote URL is downloaded in full into a MemoryStream
		/// before returning. Either way the caller must dispose the stream.
		/// </summary>
		public static Stream PathToStream(string srcPath)
		{
			// check to see if this is really a URL
			Uri resultUri;
			bool downloadFile = Uri.TryCreate(srcPath, UriKind.RelativeOrAbsolute, out resultUri);

			// if it isn't then open it as a file
			Stream data = null;

			if (!downloadFile 
				|| !resultUri.IsAbsoluteUri
			   || resultUri.IsFile)
			{
				data = System.IO.File.OpenRead(srcPath);
			}
			else
			{
				using (var client = new WebClient())
				{
					data = new MemoryStream(client.DownloadData(resultUri));
				}
			}
				
			return data;
		}

		/// <summary>
		/// Returns a path to a temporary file that is not currently in use as a file.
		/// </summary>
		/// <returns>The temp path.</returns>
		public static string RandomTempPath()
		{
			return RandomTempPath(null);
		}

		/// <summary>
		/// Returns a path to a temporary file that is not currently in use as a file.
		/// </summary>
		/// <returns>The temp path.</returns>
		/// <param name="extension">Extension.</param>
		public static string RandomTempPath(string extension)
		{
			// GetRandomFileName returns a random name that already has an extension, which
			// ChangeExtension replaces; for example, "png" gives a name ending in ".png". No file
			// is created.
			string name = Path.GetRandomFileName();

			if (!String.IsNullOrEmpty(extension))
			{
				name = Path.ChangeExtension(name, extension);
			}

			return Path.Combine(Path.GetTempPath(), name);
		}

		/// <summary>
		/// Returns a path to a temporary file that is not currently in use as a file.
		/// </summary>
		/// <returns>The temp path.</returns>
		/// <param name="extension">Extension.</param>
		/// <param name = "path"></param>
		public static string RandomTempPath(string extension, string path)
		{
			// Same as the one-argument form, but the name is placed under path instead of the
			// system temp directory.
			string name = Path.GetRandomFileName();

			if (!String.IsNullOrEmpty(extension))
			{
				name = Path.ChangeExtension(name, extension);
			}

			return Path.Combine(path, name);
		}

		/// <summary>
		/// EnumerateFileSystemEntries throws when path does not exist, and Any stops at the first
		/// file or subdirectory found.
		/// </summary>
		public static bool IsDirectoryEmpty(string path)
		{
			return !Directory.EnumerateFileSystemEntries(path).Any();
		}

		// http://msdn.microsoft.com/en-us/library/hyzx0xex.aspx
		public static string CleanFileName(string fileName)
		{

			// Drops every character listed by InvalidFileNameChars, turns any remaining newline or
			// carriage return into a space, and then turns every space into 'A', so "my file"
			// becomes "myAfile".
			char[] invalidChars = InvalidFileNameChars();
			var cleanFileName = new string(fileName.Where(x => !invalidChars.Contains(x)).ToArray());

			cleanFileName = cleanFileName.Replace('\n', ' ').Replace('\r', ' ').Replace(' ', 'A');

			return cleanFileName;
		}

		// NOTE: http://msdn.microsoft.com/en-us/library/system.io.path.getinvalidfilenamechars.aspx
		public static char[] InvalidFileNameChars()
		{
			// Starts from the platform list and appends whichever of the eight listed characters
			// it lacks, so the result holds both sets without duplicates.
			var fileNameChars = Path.GetInvalidFileNameChars().ToList();
			var badNameChars = new List<char> {'<', '>', ':', '"', '/', '|', '?', '*'};

			foreach (var nameChar in badNameChars)
			{
				if (!fileNameChars.Contains(nameChar))					
				{
					fileNameChars.Add(nameChar);
				}
			}

			return fileNameChars.ToArray();
		}
	}
}
