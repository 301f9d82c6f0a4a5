using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using ContentManager.Util;
using Xunit;
using MapLocation = ZalvaTro.Wayfinding.MapLocation;

namespace RENRORIX.Tests.ContentManagerUtilTests
{
    public class UtilTests
    {
        [Fact]
        public void EncryptedTextDecryptsOnlyWithItsPassPhrase()
        {
            // The same text and phrase must give the same cipher text.
            var cipher = CryptNew.Encrypt("s3cret", "phrase");
            Assert.Equal("s3cret", CryptNew.Decrypt(cipher, "phrase"));
            // Addresses holding it are compared as text, so the same text encrypts the same way.
            Assert.Equal(cipher, CryptNew.Encrypt("s3cret", "phrase"));
            // A wrong key fails the padding check, or (now and then) passes it and gives other text.
            string wrong = null;
            try { wrong = CryptNew.Decrypt(cipher, "other"); } catch (CryptographicException) { }
            Assert.NotEqual("s3cret", wrong);

            // The older scheme must round-trip with the same key.
            Assert.Equal("old", CryptDeprecated.Decrypt(CryptDeprecated.Encrypt("old", "k"), "k"));
        }

        [Fact]
        public void SparseHashSamplesTheWholeStream()
        {
            var data = new byte[100000];
            // A fixed seed keeps the data, and so the hash, the same on every run.
            new Random(1).NextBytes(data);
            byte[] hash = CryptNew.SparseHashValue(new MemoryStream(data), 20000, null);
            // A copy in a new stream hashes alike, so the result depends only on the bytes.
            Assert.Equal(hash, CryptNew.SparseHashValue(new MemoryStream((byte[])data.Clone()), 20000, null));

            // The last byte lies in the final sampled block.
            data[data.Length - 1] ^= 0xFF;
            Assert.NotEqual(hash, CryptNew.SparseHashValue(new MemoryStream(data), 20000, null));
        }

        [Fact]
        public void W3CDatesParseWithTheirZone()
        {
            W3CDateTime value;
            Assert.True(W3CDateTime.TryParse("2024-05-01T10:20:30+02:00", out value));
            // Subtracting +02:00 gives 08:20:30 UTC. Comparing in UTC keeps the result the same
            // whatever the machine's zone.
            Assert.Equal(new DateTime(2024, 5, 1, 8, 20, 30, DateTimeKind.Utc), value.Local.ToUniversalTime());

            Assert.True(W3CDateTime.TryParse("2024-05", out value));
            // A year and month alone parse to midnight on the first of that month.
            Assert.Equal(new DateTime(2024, 5, 1), value.Local);

            // An invalid month and non-W3C text both return false instead of throwing.
            Assert.False(W3CDateTime.TryParse("2024-13-01", out value));
            Assert.False(W3CDateTime.TryParse("May 1 2024", out value));
        }

        /// <summary>
        /// A public field, so XmlSerializer writes it. The nested dictionary with object values
        /// checks that value types survive.
        /// </summary>
        public class Holder
        {
            public SerializableDictionary<string, SerializableDictionary<string, object>> Variables;
        }

        [Fact]
        public void SerializableDictionaryKeepsValueTypesThroughXml()
        {
            var holder = new Holder { Variables = new SerializableDictionary<string, SerializableDictionary<string, object>>() };
            holder.Variables["player"] = new SerializableDictionary<string, object> { { "count", 5 }, { "name", "lobby" }, { "on", true } };
            var serializer = new System.Xml.Serialization.XmlSerializer(typeof(Holder));
            var writer = new StringWriter();
            serializer.Serialize(writer, holder);

            var back = (Holder)serializer.Deserialize(new StringReader(writer.ToString()));

            // Equal compares as object here, so the int, string and bool must come back as those
            // types, not as text.
            Assert.Equal(5, back.Variables["player"]["count"]);
            Assert.Equal("lobby", back.Variables["player"]["name"]);
            Assert.Equal(true, back.Variables["player"]["on"]);
        }

        [Fact]
        public void LocationsWithTheSameVariablesInAnotherOrderAreEqualAndHashAlike()
        {
            var a = new MapLocation(1, 2) { Variables = new Dictionary<string, string> { { "Exit", "A" }, { "Lift", "B" } } };
            var b = new MapLocation(1, 2) { Variables = new Dictionary<string, string> { { "lift", "B" }, { "exit", "A" } } };

            // Keys differ in case and in insertion order. Equality and hash must both ignore this,
            // or hashed lookups by location would miss.
            Assert.Equal(a, b);
            Assert.Equal(a.GetHashCode(), b.GetHashCode());
        }

        [Fact]
        public void PerlSubstitutionKeepsEscapedDelimiters()
        {
            string replaceWith;
            // The escaped slash makes the pattern a/b, and the trailing i lets A/B match as well.
            var regex = Text.PerlStyleRegex("s/a\\/b/X/i", out replaceWith);

            Assert.Equal("X and X", regex.Replace("A/B and a/b", replaceWith));
            // A substitution without its closing delimiter gives null instead of throwing.
            Assert.Null(Text.PerlStyleRegex("s/unclosed", out replaceWith));
        }

        [Fact]
        public void MoveFileWithClobberReplacesTheTarget()
        {
            // A unique directory per run keeps runs from clashing; finally removes it whatever the
            // outcome.
            string dir = Path.Combine(Path.GetTempPath(), "contentmanagerutiltests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            try
            {
                string src = Path.Combine(dir, "new.bin");
                string dest = Path.Combine(dir, "old.bin");
                File.WriteAllBytes(src, new byte[] { 1, 2, 3 });
                File.WriteAllBytes(dest, new byte[] { 9 });

                IO.MoveFile(src, dest, clobber: true);

                Assert.False(File.Exists(src));
                Assert.Equal(new byte[] { 1, 2, 3 }, File.ReadAllBytes(dest));
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }
    }
}
