/*
 * These tests write a small DEM XML file into a random temporary folder, run Xml2MrServices.Xml2Mr
 * on it and check the Shift-JIS lines of the .mr2 files it produces. Each call to Convert uses the
 * same corners with a given mesh code and tuple list.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using Xunit;

namespace Xml2Mr2.Tests
{
    public class Xml2MrServicesTests : IDisposable
    {
        /// <summary>
        /// xUnit creates a new instance for each test, so each test gets its own folder.
        /// </summary>
        readonly string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        readonly string output;

        public Xml2MrServicesTests()
        {
            output = Path.Combine(folder, "out");
            Directory.CreateDirectory(output);
        }

        public void Dispose()
        {
            // The recursive delete removes the input XML and every output file.
            Directory.Delete(folder, true);
        }

        // 35.0 to 35.008333333 by 139.0 to 139.0125: 6370 * cos(35.0041667°) * 0.0125 * π / 180 ≈
        // 1.14 km across and 6370 * 0.008333333 * π / 180 ≈ 0.93 km down.
        void Convert(string meshCode, string tuples)
        {
            string xmlFile = Path.Combine(folder, "dem.xml");
            File.WriteAllText(xmlFile,
                "<Dataset xmlns:gml=\"http://www.opengis.net/gml/3.2\"><DEM><mesh>" + meshCode + "</mesh>" +
                "<gml:lowerCorner>35.0 139.0</gml:lowerCorner><gml:upperCorner>35.008333333 139.0125</gml:upperCorner>" +
                "<gml:tupleList>\n" + tuples + "\n</gml:tupleList></DEM></Dataset>", Encoding.UTF8);
            new Xml2MrServices().Xml2Mr(xmlFile, output);
        }

        string[] Read(string name)
        {
            return File.ReadAllLines(Path.Combine(output, name), Encoding.GetEncoding("Shift-JIS"));
        }

        [Fact]
        public void SeaCellIsZeroedAndMasked()
        {
            Convert("53394611", "地表面,12.34\n海水面,-9999.00\n地表面,5.60");

            // The sea tuple's -9999.00 comes out as 0 in the elevation file, and as -1 in the mask
            // file where land cells are 0.
            Assert.Equal(new[] { "53394611", "標高", "m", "0", "1125", "750", "1.14", "0.93", "--------", "12.34", "0", "5.60" },
                Read("53394611.mr2"));
            Assert.Equal(new[] { "53394611", "マスク", " ", "0", "1125", "750", "1.14", "0.93", "--------", "0", "-1", "0" },
                Read("53394611_mask.mr2"));
        }

        [Fact]
        public void LandOnlyWritesValuesAndNoMask()
        {
            Convert("53394612", "地表面,12.34\n地表面,5.60");

            Assert.Equal(new[] { "53394612", "標高", "m", "0", "1125", "750", "1.14", "0.93", "--------", "12.34", "5.60" },
                Read("53394612.mr2"));
            // With no sea cells, the mask file is never written.
            Assert.Equal(new[] { "53394612.mr2" }, Directory.GetFiles(output).Select(Path.GetFileName));
        }

        [Fact]
        public void MeshCodeOutsideOutputFolderThrows()
        {
            // A mesh code of "../x" would put the output outside the out folder, so the converter
            // must throw.
            Assert.Throws<InvalidDataException>(() => Convert("../x", "海水面,-9999.00"));
            // Only the input and an empty out folder remain, so no file such as x.mr2 was written
            // beside them.
            Assert.Equal(new[] { "dem.xml", "out" }, Directory.GetFileSystemEntries(folder).Select(Path.GetFileName).OrderBy(n => n));
            Assert.Empty(Directory.GetFileSystemEntries(output));
        }
    }
}
