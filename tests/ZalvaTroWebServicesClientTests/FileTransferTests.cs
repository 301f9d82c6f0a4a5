using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Threading;
using Xunit;
using ZalvaTro.WebServicesClient;
using ZalvaTro.WebServicesClient.filetransfer;
using ZalvaTro.WebServicesShared;
using static RENRORIX.Tests.ZalvaTroWebServicesClientTests.LocalHttpServer;

namespace RENRORIX.Tests.ZalvaTroWebServicesClientTests
{
	public class FileTransferTests
	{
		/// <summary>
		/// The fixed seed gives the same bytes every run. 10000 is not a multiple of the 4096-byte
		/// chunk.
		/// </summary>
		private static readonly byte[] Data = CreateData(10000);

		static FileTransferTests()
		{
			// The transfer classes log through the program's logger.
			Logging.SetLogger(log4net.LogManager.GetLogger(typeof(FileTransferTests)));
		}

		private static byte[] CreateData(int length)
		{
			var data = new byte[length];
			new Random(7).NextBytes(data);
			return data;
		}

		/// <summary>Serves DownloadChunk from Data and records the offsets asked for.</summary>
		private static void ServeChunk(HttpListenerContext c, System.Xml.XmlElement op, List<long> offsets)
		{
			long offset = long.Parse(Param(op, "offset"));
			int size = int.Parse(Param(op, "bufferSize"));
			lock (offsets) offsets.Add(offset);
			// Clamped to zero past the end, so a request at offset 10000 gets an empty chunk.
			int count = (int)Math.Max(0, Math.Min(size, Data.Length - offset));
			SoapReply(c.Response, "DownloadChunk", $"<DownloadChunkResult>{Convert.ToBase64String(Data, (int)offset, count)}</DownloadChunkResult><fileNotFound>false</fileNotFound>");
		}

		private static Exception Download(LocalHttpServer server, string localPath, bool canResume)
		{
			var service = ClientUtils.CreateFileTransferService(server.Url);
			service.ZalvatroCredentialsValue = new ZalvatroCredentials { Company = "acme", Username = "ann", Password = "pw" };
			var done = new ManualResetEventSlim();
			Exception error = null;
			// Verification is off, so no hash call is made. The 4096-byte initial chunk fixes the
			// offsets asserted below.
			using (var downloader = new FileDownloader(service) { VerifyUponCompletion = false, InitialChunkSize = 4096 })
			{
				// The stream is disposed so the file can be read and deleted afterwards.
				downloader.FileDownloaded += (s, e) => { e.Stream.Dispose(); done.Set(); };
				downloader.Error += (s, e) => { error = e.Error; done.Set(); };
				downloader.DownloadFileAsync(localPath, DirectoryChoice.ZalvatroUdt, "content/a.bin", canResume, !canResume);
				Assert.True(done.Wait(20000));
			}
			return error;
		}

		[Fact]
		public void DownloaderFetchesFileInChunksWithCredentialsHeader()
		{
			string action = null, path = null, user = null, choice = null;
			var offsets = new List<long>();
			using (var server = new LocalHttpServer(c =>
			{
				var op = ReadSoap(c.Request, out var doc);
				action = c.Request.Headers["SOAPAction"];
				path = c.Request.Url.AbsolutePath;
				user = doc.GetElementsByTagName("Username", Ns)[0]?.InnerText;
				choice = Param(op, "directoryChoice");
				ServeChunk(c, op, offsets);
			}))
			{
				var local = Path.GetTempFileName();
				Assert.Null(Download(server, local, false));
				Assert.Equal(Data, File.ReadAllBytes(local));
				// Three chunks cover the 10000 bytes. The request at 10000 gets the empty reply
				// that ends the download.
				Assert.Equal(new List<long> { 0, 4096, 8192, 10000 }, offsets);
				Assert.Equal("\"http://signage.example/DownloadChunk\"", action);
				Assert.Equal("/FileTransferService.asmx", path);
				Assert.Equal("ann", user);
				Assert.Equal("ZalvatroUdt", choice);
				File.Delete(local);
			}
		}

		[Fact]
		public void ServiceFaultWithErrorCodeBecomesAuthenticationException()
		{
			using (var server = new LocalHttpServer(c => SoapFault(c.Response, "Denied",
				$"<ErrorCode xmlns='{Ns}'>AUTHENTICATION</ErrorCode><ErrorMessage xmlns='{Ns}'>Bad password</ErrorMessage>")))
			{
				var local = Path.GetTempFileName();
				// The ErrorCode in the fault detail selects AuthenticationException and fills its
				// code and message.
				var error = Assert.IsType<AuthenticationException>(Download(server, local, false));
				Assert.Equal("AUTHENTICATION", error.ErrorCode);
				Assert.Equal("Bad password", error.Message);
				File.Delete(local);
			}
		}

		[Fact]
		public void ResumeGoesOnFromLocalLengthWhenServerLacksPartialHash()
		{
			var offsets = new List<long>();
			using (var server = new LocalHttpServer(c =>
			{
				var op = ReadSoap(c.Request, out _);
				// This fault has the form a server without the operation returns. Resuming must
				// fall back rather than fail.
				if (op.LocalName == "FileHashPartialSparse")
					SoapFault(c.Response, "Server did not recognize the value of HTTP Header SOAPAction: " + c.Request.Headers["SOAPAction"], "");
				else
					ServeChunk(c, op, offsets);
			}))
			{
				var local = Path.GetTempFileName();
				// The first 6000 bytes are already present locally.
				File.WriteAllBytes(local, Data[..6000]);
				Assert.Null(Download(server, local, true));
				Assert.Equal(Data, File.ReadAllBytes(local));
				// The first chunk asked for starts at the local length rather than at zero.
				Assert.Equal(6000, offsets[0]);
				File.Delete(local);
			}
		}

		[Fact]
		public void TestAuthenticateUsernameReturnsServerVerdict()
		{
			using (var server = new LocalHttpServer(c =>
			{
				var op = ReadSoap(c.Request, out _);
				bool ok = Param(op, "company") == "acme" && Param(op, "username") == "ann" && Param(op, "password") == "pw";
				SoapReply(c.Response, op.LocalName, $"<TestAuthenticateUsernameResult>{(ok ? "success" : "failed")}</TestAuthenticateUsernameResult>");
			}))
			{
				var service = ClientUtils.CreateFileTransferService(server.Url);
				Assert.Equal("success", service.TestAuthenticateUsername("acme", "ann", "pw"));
				Assert.Equal("failed", service.TestAuthenticateUsername("acme", "ann", "nope"));
			}
		}

		[Fact]
		public void CallPastTimeoutFailsWithTimeoutStatus()
		{
			using (var server = new LocalHttpServer(c => Thread.Sleep(3000)))
			{
				var service = ClientUtils.CreateFileTransferService(server.Url);
				// Timeout is in milliseconds: 300 against a handler that sleeps 3000.
				service.Timeout = 300;
				var ex = Assert.Throws<WebException>(() => service.TestAuthenticateUsername("acme", "ann", "pw"));
				Assert.Equal(WebExceptionStatus.Timeout, ex.Status);
			}
		}

		[Fact]
		public void LogClientUploadsZippedLogsAndAsksServerToProcessThem()
		{
			var dir = Directory.CreateTempSubdirectory().FullName;
			var logs = new List<string> { Path.Combine(dir, "a.log"), Path.Combine(dir, "b.log") };
			File.WriteAllText(logs[0], "first log");
			File.WriteAllText(logs[1], "second log");
			var uploaded = new MemoryStream();
			string appendedTo = null, choice = null, processed = null, player = null;
			using (var server = new LocalHttpServer(c =>
			{
				var op = ReadSoap(c.Request, out _);
				switch (op.LocalName)
				{
					case "GetMaxRequestLength":
						// The maximum request length reported here bounds the chunks the client
						// sends.
						SoapReply(c.Response, op.LocalName, "<GetMaxRequestLengthResult>4096</GetMaxRequestLengthResult>");
						break;
					case "AppendChunk":
						// Handlers run on separate tasks, so chunk writes are serialised. Each is
						// placed at its own offset.
						lock (uploaded)
						{
							uploaded.Position = long.Parse(Param(op, "offset"));
							uploaded.Write(Convert.FromBase64String(Param(op, "buffer")));
						}
						appendedTo = Param(op, "fileName");
						choice = Param(op, "directoryChoice");
						SoapReply(c.Response, op.LocalName, "");
						break;
					case "ProcessLogArchive":
						processed = Param(op, "serverFileName");
						player = Param(op, "playerPublicId");
						SoapReply(c.Response, op.LocalName, "");
						break;
				}
			}))
			{
				var profile = new PlayerProfile { Name = "lobby", PublicId = Guid.NewGuid() };
				var done = new ManualResetEventSlim();
				Exception error = null;
				using (var client = new LogClient(server.Url, new ZalvatroCredentials { Company = "acme", Username = "ann", Password = "pw" }))
				{
					client.Ready += (s, e) => client.UploadFilesAsync(logs, dir);
					client.FileUploaded += (s, e) => done.Set();
					client.Error += (s, e) => { error = e.Error; done.Set(); };
					client.StartAsync(profile);
					Assert.True(done.Wait(20000));
				}

				Assert.Null(error);
				Assert.Equal("Upload", choice);
				// The server is asked to process the same file name that the chunks were appended
				// to.
				Assert.Equal(appendedTo, processed);
				Assert.Equal(profile.PublicId.ToString(), player);
				// The name starts with the profile name and "--" and carries a UTC timestamp,
				// checked to within 5 minutes.
				Assert.StartsWith("lobby--", processed);
				Assert.True(SharedUtils.TryParseDateTimeFromLogFileName(processed, out var stamp));
				Assert.True(Math.Abs((DateTime.UtcNow - stamp).TotalMinutes) < 5);

				var zip = Path.Combine(dir, "uploaded.zip");
				File.WriteAllBytes(zip, uploaded.ToArray());
				var outDir = Path.Combine(dir, "out");
				Directory.CreateDirectory(outDir);
				new ZipReader(zip, outDir).Execute();
				// The archive must hold the log files under their own names with their contents.
				Assert.Equal("second log", File.ReadAllText(Path.Combine(outDir, "b.log")));
			}
			Directory.Delete(dir, true);
		}
	}
}
