/*
 * Checks three static helpers of AliOss: reading one part of a version XML into a DataSet,
 * counting upload parts for a length, and unpacking a zip into a folder. Each test builds its
 * input in memory or in a TestFolder, so nothing depends on files next to the program.
 */
using System.Data;
using System.IO;
using System.Xml;
using ICSharpCode.SharpZipLib.Zip;
using IxteRix.Common;
using Xunit;

namespace IxteRix.Tests
{
    public class AliOssTests
    {
        /// <summary>
        /// Two rows share the data element, so the row filter decides which version table is read;
        /// the log holds a backslash and an n, not a line break, because the string is verbatim.
        /// </summary>
        private const string VerInfo = @"<root>
  <head><baseVer>1.0.0.0</baseVer></head>
  <data>
    <row id='etrimp_version'><version><versionnum>2.1.0</versionnum><log>sc</log></version></row>
    <row id='hszs_version'><version><versionnum>2.1.21</versionnum><log>line1\nline2</log></version></row>
  </data>
</root>";

        [Fact]
        public void ConvertXMLToDataSet_ReadsHeadAndTheChosenRow()
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(VerInfo);

            DataSet head = AliOss.ConvertXMLToDataSet(doc, "head", "");
            Assert.Equal("1.0.0.0", head.Tables["head"].Rows[0]["baseVer"].ToString());

            DataSet row = AliOss.ConvertXMLToDataSet(doc, "data", "row[@id='hszs_version']");
            DataRow[] dr = row.Tables["version"].Select(" versionnum = '2.1.21'");
            Assert.Equal(@"line1\nline2", dr[0]["log"].ToString());

            // A filter that matches no row and an element that does not exist both give null
            // rather than an empty DataSet.
            Assert.Null(AliOss.ConvertXMLToDataSet(doc, "data", "row[@id='lxtssb_version']"));
            Assert.Null(AliOss.ConvertXMLToDataSet(doc, "missing", ""));
        }

        /// <summary>
        /// Parts round up: 10 by 4 is 2.5, so 3; an exact 8 by 4 gives 2; length 0 gives 0.
        /// </summary>
        [Theory]
        [InlineData(10, 4, 3)]
        [InlineData(8, 4, 2)]
        [InlineData(0, 4, 0)]
        public void CalPartCount_RoundsUp(long length, long partSize, int parts)
        {
            Assert.Equal(parts, AliOss.CalPartCount(length, partSize));
        }

        [Fact]
        public void UnSysZip_ExtractsIntoTheGivenFolder()
        {
            using (TestFolder folder = new TestFolder())
            {
                string zip = Path.Combine(folder.Path, "TSSB_SC_2.1.0.zip");
                using (ZipOutputStream s = new ZipOutputStream(File.Create(zip)))
                {
                    s.PutNextEntry(new ZipEntry("Update.exe"));
                    s.Write(new byte[] { 77, 90 }, 0, 2);
                }

                // The archive path and the target folder go in one object array, in that order.
                AliOss.UnSysZip(new object[] { zip, folder.Path });

                Assert.Equal(new byte[] { 77, 90 }, File.ReadAllBytes(Path.Combine(folder.Path, "Update.exe")));
            }
        }
    }
}
