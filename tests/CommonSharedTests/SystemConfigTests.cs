/*
 * Exercises SystemConfig's load-or-create cycle in a throwaway directory under the temp path. A
 * first load writes defaults, and after a save two different loaders read the same values back.
 * Passwords must be stored encrypted, and an unparsable file is set aside. It also covers two
 * MiscUtilityFunctions helpers, file copy and MD5 hashing. The constructor makes a fresh directory
 * for each test instance and Dispose deletes it recursively, so tests share no files.
 */
using System;
using System.IO;
using CommonShared;
using Xunit;

namespace RENRORIX.Tests.CommonSharedTests
{
    // SystemConfig keeps its file path and root directory in static fields, so these run one at a time.
    [Collection("SystemConfig")]
    public class SystemConfigTests : IDisposable
    {
        /// <summary>
        /// A GUID in N format (32 hex digits, no dashes) makes the directory unique per test
        /// instance, so leftovers from an earlier run cannot be loaded by the next.
        /// </summary>
        private readonly string _Root = Path.Combine(Path.GetTempPath(), "commonsharedtests-" + Guid.NewGuid().ToString("N"));

        public SystemConfigTests()
        {
            Directory.CreateDirectory(_Root);
        }

        public void Dispose()
        {
            Directory.Delete(_Root, true);
        }

        [Fact]
        public void CreatesSavesAndReadsBackTheConfigWithEncryptedPasswords()
        {
            string file = Path.Combine(_Root, "SystemConfig.xml");

            // No file yet: a default config is created and saved, with a default script list.
            SystemConfig created = SystemConfig.Load(_Root, "SystemConfig.xml");
            Assert.True(File.Exists(file));
            Assert.True(File.Exists(Path.Combine(_Root, "Scripts", "ScriptList.xml")));
            Assert.Equal("deploy1.xml", created.Scripts.Scripts[0].FileName);

            var deployment = new DeploymentDataConfig { User = "player", Password = "s3cret pass" };
            deployment.DeploymentURL.SetDeploymentURLData("Lobby", "https", "cm.example", "db", "svc");
            var parameter = new ParameterPair("table", "42");
            parameter.EncryptValue();
            deployment.AdditionalParameters.Add(parameter);
            created.CachedDeploymentData.Add(deployment);
            created.ZalvatroServicesConnectionProperties.Password = "other pass";
            created.Pins.Add(new PinEntry("Manager", "1234", 0));
            created.ScheduledRestartTime = "7:05";
            // The hash is taken before Save and compared again inside the loop, so saving and
            // loading other instances must not change the hash of this one.
            string hash = created.GetSystemConfigHash();
            Assert.Equal(hash, created.GetSystemConfigHash());
            created.Save();

            string text = File.ReadAllText(file);
            // The whole saved text is scanned, so a plain password in any element or attribute
            // would fail the test.
            Assert.DoesNotContain("s3cret pass", text);
            Assert.DoesNotContain("other pass", text);

            // The same file is read through Load and through LoadWithXmlReader, and every
            // assertion in the loop runs once for each, so the two loaders must agree.
            foreach (SystemConfig read in new[] { SystemConfig.Load(_Root, "SystemConfig.xml"), SystemConfig.LoadWithXmlReader(_Root, "SystemConfig.xml") })
            {
                DeploymentDataConfig readDeployment = Assert.Single(read.CachedDeploymentData);
                Assert.Equal("s3cret pass", readDeployment.Password);
                Assert.True(readDeployment.Active);
                Assert.Equal("other pass", read.ZalvatroServicesConnectionProperties.Password);
                // The time was set as 7:05 and reads back as 07:05, so hours come back padded to
                // two digits.
                Assert.Equal("07:05", read.ScheduledRestartTime);
                Assert.Contains(read.Pins, p => p.PINID == "Manager" && p.PINNumber == "1234" && p.PINCategory == 0);
                ParameterPair readParameter = Assert.Single(readDeployment.AdditionalParameters);
                Assert.True(readParameter.EncryptedValue);
                // The parameter was encrypted before it was added, so both sides of this
                // comparison hold the encrypted form, and its EncryptedValue flag must survive the
                // round trip.
                Assert.Equal(parameter.Value, readParameter.Value);
                Assert.Equal(hash, created.GetSystemConfigHash());

                string url = readDeployment.DeploymentURL.BuildDeploymentUrl(true, false, readDeployment.AdditionalParameters);
                // Only the end of the URL is checked: client, sign and format come in that order,
                // followed by the encrypted parameter shown as four asterisks.
                Assert.EndsWith("?client=db&sign=Lobby&format=xml&table=****", url);
            }
        }

        [Fact]
        public void PasswordsThatDoNotDecryptLoadAsEmpty()
        {
            var deployment = new DeploymentDataConfig { Password = "pw" };
            // ExtendedProperties carries the password in its stored form; the assertion only shows
            // that this differs from the plain text.
            string stored = deployment.ExtendedProperties;
            Assert.NotEqual("pw", stored);

            // Made with the deployment key, so the connection's own key cannot read it.
            var connection = new ZalvatroServicesConnectionProperties { ExtendedProperties = stored };
            Assert.Equal(string.Empty, connection.Password);
        }

        [Fact]
        public void AnUnreadableFileIsKeptAsCorruptAndReplacedByDefaults()
        {
            string file = Path.Combine(_Root, "SystemConfig.xml");
            // An unclosed tag makes the XML unparsable, which sends Load down its corrupt-file
            // path.
            File.WriteAllText(file, "<SystemConfig><Pins");

            SystemConfig config = SystemConfig.Load(_Root, "SystemConfig.xml");

            Assert.NotNull(config);
            // The unreadable content must reappear byte for byte under the same name with _corrupt
            // appended, and the returned config falls back to exactly one default PIN.
            Assert.Equal("<SystemConfig><Pins", File.ReadAllText(file + "_corrupt"));
            Assert.Equal(SystemConfig.GetDefaultPins()[0].PINNumber, Assert.Single(config.Pins).PINNumber);
        }

        [Fact]
        public void CopyFileCopiesTheWholeFile()
        {
            string source = Path.Combine(_Root, "a.bin");
            string target = Path.Combine(_Root, "b.bin");
            // 200000 bytes from a fixed seed give repeatable content. The target starts with other
            // text, so a copy that appended or left old bytes behind would not match.
            var data = new byte[200000];
            new Random(3).NextBytes(data);
            File.WriteAllBytes(source, data);
            File.WriteAllText(target, "old");

            MiscUtilityFunctions.CopyFile(source, target);

            Assert.Equal(data, File.ReadAllBytes(target));
        }

        [Fact]
        public void FileHashIsTheStandardMD5HexWithItsLeadingZeros()
        {
            // MD5 of "abc" is 900150983CD24FB0D6963F7D28E17F72: its second byte is 01.
            string file = Path.Combine(_Root, "abc.txt");
            File.WriteAllText(file, "abc");

            Assert.Equal("900150983CD24FB0D6963F7D28E17F72", MiscUtilityFunctions.CalculateMD5Hash(file));
        }
    }
}
