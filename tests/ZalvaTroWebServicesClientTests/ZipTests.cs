using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using Xunit;
using ZalvaTro.WebServicesShared;

namespace RENRORIX.Tests.ZalvaTroWebServicesClientTests
{
	public class ZipTests
	{
		[Fact]
		public void WriterAndReaderRoundTripFilesFlat()
		{
			var dir = Directory.CreateTempSubdirectory().FullName;
			Directory.CreateDirectory(Path.Combine(dir, "sub"));
			var sources = new List<string> { Path.Combine(dir, "a.txt"), Path.Combine(dir, "sub", "b.txt") };
			File.WriteAllText(sources[0], "alpha");
			File.WriteAllText(sources[1], "beta");
			var zip = Path.Combine(dir, "x.zip");
			File.Create(zip).Dispose();

			new ZipWriter(sources, zip).Execute();
			var outDir = Directory.CreateDirectory(Path.Combine(dir, "out")).FullName;
			var reader = new ZipReader(zip, outDir);
			reader.Execute();

			// Entries come out flat: sub/b.txt lands directly in outDir, and DestPaths follows
			// source order.
			Assert.Equal(new[] { Path.Combine(outDir, "a.txt"), Path.Combine(outDir, "b.txt") }, reader.DestPaths);
			Assert.Equal("alpha", File.ReadAllText(Path.Combine(outDir, "a.txt")));
			Assert.Equal("beta", File.ReadAllText(Path.Combine(outDir, "b.txt")));
			Directory.Delete(dir, true);
		}

		[Fact]
		public void ReaderRefusesEntryOutsideDestination()
		{
			var dir = Directory.CreateTempSubdirectory().FullName;
			var zip = Path.Combine(dir, "evil.zip");
			using (var archive = ZipFile.Open(zip, ZipArchiveMode.Create))
			using (var writer = new StreamWriter(archive.CreateEntry("../escaped.txt").Open()))
				writer.Write("x");
			var outDir = Directory.CreateDirectory(Path.Combine(dir, "out")).FullName;

			Assert.Throws<IOException>(() => new ZipReader(zip, outDir).Execute());
			// The reader must refuse before writing anything, so no file is left outside outDir.
			Assert.False(File.Exists(Path.Combine(dir, "escaped.txt")));
			Directory.Delete(dir, true);
		}
	}
}
