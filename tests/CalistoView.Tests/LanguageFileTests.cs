/*
 * Checks the English language resource copied to the test output in two ways. The first checks
 * that its hash processing instruction matches a SHA-1 of the Root element's markup. The second
 * checks that every name of each diagnosis enum has a non-blank text under the same id. Both tests
 * read the path held in File.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using Xunit;

namespace CalistoView.Tests
{
    /// <summary>
    /// The English language file that CalistoView copies beside itself.
    /// </summary>
    public class LanguageFileTests
    {
        /// <summary>
        /// The path is built from the test binary's base directory, so the XML must be copied into
        /// the output's Resources folder for either test to find it.
        /// </summary>
        private static readonly string File = Path.Combine(AppContext.BaseDirectory, "Resources", "English.xml");

        [Fact]
        public void EnglishFile_HashMatchesItsRoot()
        {
            // As MainWindow checks a language file before offering it.
            string hash = null, computed = null;
            using (var reader = XmlReader.Create(File))
            {
                // The loop stops once Root is hashed, so the hash instruction must come before
                // Root in the file; otherwise hash stays null and the assertion fails.
                while (reader.Read() && computed == null)
                {
                    if (reader.NodeType == XmlNodeType.ProcessingInstruction && reader.Name == "hash")
                        hash = reader.Value.Trim();
                    else if (reader.NodeType == XmlNodeType.Element && reader.Name == "Root")
                        computed = Convert.ToHexString(SHA1.HashData(Encoding.UTF8.GetBytes(reader.ReadOuterXml())));
                }
            }

            Assert.Equal(computed, hash, ignoreCase: true);
        }

        [Theory]
        [InlineData(typeof(KeyGasFaultType))]
        [InlineData(typeof(DoernenburgRatioFaultType))]
        [InlineData(typeof(RogersRatioFaultType))]
        [InlineData(typeof(IEC60599FaultType))]
        [InlineData(typeof(DuvalTriangleZone))]
        [InlineData(typeof(IEEEConditionType))]
        public void EnglishFile_HasATextForEveryDiagnosis(Type faultType)
        {
            // ToDictionary throws on a duplicate or missing id, so one bad Res entry fails every
            // case of this theory.
            var texts = XDocument.Load(File).Descendants("Res").ToDictionary(r => (string)r.Attribute("id"), r => r.Value);

            Assert.All(Enum.GetNames(faultType), name => Assert.False(string.IsNullOrWhiteSpace(texts.GetValueOrDefault(name)), name));
            if (faultType == typeof(IEEEConditionType))
            {
                // These three ids must exist, since the indexer throws otherwise, and each text
                // must contain the {0} placeholder.
                Assert.All(new[] { "Condition2", "Condition3", "Condition4" }, id => Assert.Contains("{0}", texts[id]));
            }
        }
    }
}
