/*
 * Converts one elevation XML document into an mr2 text file named after its mesh code, plus a mask
 * file when any data line holds the sea marker. Xml2Mr reads the mesh code, the two corners and
 * the tuple list. The corners give the tile's east-west and north-south lengths in kilometres,
 * rounded to two places. Each data line is written after a nine-line header as the text after its
 * first comma. Sea values become 0 in the main file, and the mask file marks each line -1 for sea
 * or 0 otherwise. Both files are Shift-JIS and overwrite existing ones.
 */
using System;
using System.Xml;
using System.IO;
using System.Text;
using System.Collections;

namespace Xml2Mr2
{
    public class Xml2MrServices
    {
        const string X_NUM = "1125";
        const string Y_NUM = "750";
        const string VAR_NAME = "標高";
        const string VAR_NAME_SEA = "マスク";
        const string UNIT_NAME = "m";
        const string UNIT_NAME_SEA = " ";
        const string DATA_TYPE = "0";
        const string SEA = "-9999.00";
        /// <summary>
        /// Only the first matching element is read; with no match the indexer yields null and
        /// reading InnerText throws.
        /// </summary>
        string GetValue(XmlNodeList nodeList)
        {
            return nodeList[0].InnerText;      
        }

        /// <summary>
        /// Corner text is two numbers split by a single space, latitude first; parsing uses the
        /// current culture.
        /// </summary>
        double GetLatitude(string input)
        {
            return Convert.ToDouble(input.Split(' ')[0]);
        }

        double GetLongitude(string input)
        {
            return Convert.ToDouble(input.Split(' ')[1]);
        }

        /// <summary>
        /// Arc along the parallel at the mid latitude, with a 6370 km radius and π taken as
        /// 3.14159. Example: latitudes 35.0 and 35.08 with a longitude span of 0.125 give
        /// cos(35.04°) ≈ 0.8182, 0.125/180·3.14159 ≈ 0.0021817, and a length of about 11.37 km.
        /// </summary>
        double CalXLength(double lowLatitude, double upperLatitude, double lowLongitude, double upperLongitude)
        {
            double medLatitude = (upperLatitude + lowLatitude) / 2.0;
            double longitudeDiff = upperLongitude - lowLongitude;
            double radLatitude = medLatitude * Math.PI / 180;
            return 6370 * ( Math.Cos(radLatitude) * longitudeDiff / 180.0 * 3.14159);
        }

        /// <summary>
        /// Example: a span of 0.08° gives 0.08/180·3.14159·6370 ≈ 8.89 km.
        /// </summary>
        double CalYLength(double lowLatitude, double upperLatitude)
        {
            double latitudeDiff = upperLatitude - lowLatitude;
            return 6370 * latitudeDiff / 180 * 3.14159;
        }

        /// <summary>
        /// After this only line breaks separate records, and Trim keeps an empty first or last line
        /// from appearing after the split.
        /// </summary>
        string DeleteAllBlankOfString(string input)
        {
            return input.Trim().Replace(" ","");
        }

        /// <summary>
        /// A line without a comma throws here and stops the whole file.
        /// </summary>
        string GetRealDataFromLine(string input)
        {
            return input.Split(',')[1].Replace("\r","");
        }

        /// <summary>
        /// A substring test, so the marker counts anywhere in a line, including the first field.
        /// </summary>
        bool HasSea(string[] inputs)
        {
            foreach(string input in inputs)
            {
                if (input.Contains(SEA))
                    return true;
            }
            return false;
        }

        ArrayList ProcessDataWithSea(string[] inputs)
        {
            ArrayList outputs = new ArrayList();

            foreach (string input in inputs)
            {
                outputs.Add(input.Replace(SEA, "0"));
            }

            return outputs;
        }

        /// <summary>
        /// An empty folder means the current directory. The trailing separator makes the prefix
        /// test reject sibling folders sharing the prefix, so a mesh code resolving outside the
        /// folder throws.
        /// </summary>
        string GetOutputPath(string outputFolder, string fileName)
        {
            string baseDir = Path.GetFullPath(string.IsNullOrEmpty(outputFolder) ? "." : outputFolder);
            if (!baseDir.EndsWith(Path.DirectorySeparatorChar.ToString()))
                baseDir += Path.DirectorySeparatorChar;
            string fullPath = Path.GetFullPath(Path.Combine(baseDir, fileName));
            if (!fullPath.StartsWith(baseDir, StringComparison.OrdinalIgnoreCase))
                throw new InvalidDataException("Invalid mesh code: " + fileName);
            return fullPath;
        }

        /// <summary>
        /// Called once per data line in order, so mask rows line up with the main file's rows.
        /// </summary>
        string CalDataForMask(string input)
        {
            if (input.Contains(SEA))
                return "-1";
            else
                return "0";
        }

        public void Xml2Mr(string xmlFile, string outputFolder)
        {
            XmlDocument xml = new XmlDocument();
            xml.Load(xmlFile);

            // 开始获取meshcode
            string meshCode = GetValue(xml.GetElementsByTagName("mesh"));

            string lowerCorner = GetValue(xml.GetElementsByTagName("gml:lowerCorner"));
            string upperCorner = GetValue(xml.GetElementsByTagName("gml:upperCorner"));

            double lowerLatitude = GetLatitude(lowerCorner);
            double lowerLongitude = GetLongitude(lowerCorner);
            double upperLatitude = GetLatitude(upperCorner);
            double upperLongitude = GetLongitude(upperCorner);

            double xLength = Math.Round(CalXLength(lowerLatitude, upperLatitude, lowerLongitude, upperLongitude), 2);

            double yLength = Math.Round(CalYLength(lowerLatitude, upperLatitude), 2);

            string tupleListValue = DeleteAllBlankOfString(GetValue(xml.GetElementsByTagName("gml:tupleList")));
            string[] datas = tupleListValue.Split('\n');

            bool isSea = HasSea(datas);
            string outputPath = GetOutputPath(outputFolder, meshCode + ".mr2");
            string maskPath = GetOutputPath(outputFolder, meshCode + "_mask" + ".mr2");

            ArrayList outputData = new ArrayList(datas);

            // The mask is written first, so a failure there leaves no main file for this mesh.
            if (isSea)
            {
                outputData = ProcessDataWithSea(datas);
                using(StreamWriter sw_mask = new StreamWriter(maskPath, false, Encoding.GetEncoding("Shift-JIS")))
                {
                    sw_mask.WriteLine(meshCode);
                    sw_mask.WriteLine(VAR_NAME_SEA);
                    sw_mask.WriteLine(UNIT_NAME_SEA);
                    sw_mask.WriteLine(DATA_TYPE);
                    sw_mask.WriteLine(X_NUM);
                    sw_mask.WriteLine(Y_NUM);
                    sw_mask.WriteLine(xLength.ToString());
                    sw_mask.WriteLine(yLength.ToString());
                    sw_mask.WriteLine("--------");
                    foreach (string input in datas)
                    {
                        sw_mask.WriteLine(CalDataForMask(input));
                    }
                }
            }

            using (StreamWriter sw = new StreamWriter(outputPath, false, Encoding.GetEncoding("Shift-JIS")))
            {
                // Header order: mesh code, variable name, unit, data type, column count, row
                // count, x and y lengths, then the separator; lengths format with the current
                // culture.
                sw.WriteLine(meshCode);
                sw.WriteLine(VAR_NAME);
                sw.WriteLine(UNIT_NAME);
                sw.WriteLine(DATA_TYPE);
                sw.WriteLine(X_NUM);
                sw.WriteLine(Y_NUM);
                sw.WriteLine(xLength.ToString());
                sw.WriteLine(yLength.ToString());
                sw.WriteLine("--------");

                foreach(string data in outputData)
                {
                    sw.WriteLine(GetRealDataFromLine(data));
                }
            }
        }
    }
}
