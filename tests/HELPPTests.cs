/*
 * Tests VersionManager and GDPR. xUnit builds a new instance for each test, so every test runs in
 * a fresh temporary folder that holds a help subfolder and is set as the current directory.
 * Dispose restores the previous directory and deletes the folder. VersionManager is expected to
 * read help/version.xml relative to the current directory.
 */
using System;
using System.IO;
using System.Xml;
using HELPP;
using Xunit;

namespace Tests
{
    public class HELPPTests : IDisposable
    {
        private readonly string previous = Environment.CurrentDirectory;
        private readonly string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());

        public HELPPTests()
        {
            Directory.CreateDirectory(Path.Combine(folder, "help"));
            Environment.CurrentDirectory = folder;
        }

        public void Dispose()
        {
            Environment.CurrentDirectory = previous;
            Directory.Delete(folder, true);
        }

        [Fact]
        public void VersionFileIsReadWrittenAndReadBack()
        {
            // The file holds one MenuItem, for key {A}, at version 1.0. A key that is not in the
            // file gives an empty string.
            File.WriteAllText("help/version.xml",
                "<HelpVersion><MenuItem PageKey=\"{A}\" CurVer=\"1.0\" Title=\"Topic A\" /></HelpVersion>");
            VersionManager versions = new VersionManager();
            Assert.Equal("1.0", versions.GetVersion("{A}"));
            Assert.Equal("", versions.GetVersion("{B}"));

            XmlDocument help = new XmlDocument();
            help.LoadXml("<Content><Page Key=\"{A}\"><StackPanel><Text /></StackPanel></Page></Content>");
            // Given an element, GetVersion finds the version through the Key of its enclosing Page
            // element, here {A}.
            Assert.Equal("1.0", versions.GetVersion((XmlElement)help.GetElementsByTagName("Text")[0]));

            // SetVersion updates {A} and adds {B}. SaveVersionFile writes both, and a fresh
            // VersionManager reads them back.
            versions.SetVersion("{A}", "Topic A", "1.1");
            versions.SetVersion("{B}", "Topic B", "2.0");
            versions.SaveVersionFile();
            VersionManager reread = new VersionManager();
            Assert.Equal("1.1", reread.GetVersion("{A}"));
            Assert.Equal("2.0", reread.GetVersion("{B}"));
        }

        [Fact]
        public void MissingVersionFileKnowsNoVersion()
        {
            // When help/version.xml does not exist, every key gives an empty string rather than an
            // exception.
            Assert.Equal("", new VersionManager().GetVersion("{A}"));
        }

        [Fact]
        public void AgreementFlagDecidesWhichPageIsSkipped()
        {
            // The flag file lives in the application's base directory, not in the temporary
            // current directory. Its presence changes which page key is returned, and the finally
            // block removes it again.
            string flag = AppDomain.CurrentDomain.BaseDirectory + "SGN";
            string agreement = "{86647839-E7C3-47B1-BCC9-D809C5DF121E}";

            Assert.Equal(agreement, new GDPR().PageKeyToSkipPrivateInformationAgreement());

            File.WriteAllText(flag, "");
            try
            {
                Assert.Equal("{AF59FA39-A45B-4EE3-8C4B-6716EA44FB40}", new GDPR().PageKeyToSkipPrivateInformationAgreement());
            }
            finally
            {
                File.Delete(flag);
            }
            Assert.Equal(agreement, new GDPR().GDPRPageKey());
        }
    }
}
