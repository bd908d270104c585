// Stand-in for the EFP web service, which cannot be reached from here. It answers the four calls
// that this library makes from the tables of one XML data file: the file named by the environment
// variable EFP_SERVICE_DATA, else EFPServiceData.xml beside the assembly. Each row is an element
// whose attributes fill the same-named properties of the row type.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Syvetix.EFP.EFPCommon.EFPWebServiceSpace;

namespace Syvetix.EFP.EFPCommon
{
    public static class EFPWebService
    {
        public static class Client
        {
            public static Form1099BoxMapping[] Get1099BoxMappingsWithYear()
            {
                return Rows<Form1099BoxMapping>("Form1099BoxMapping").ToArray();
            }

            public static DataProviderField[] GetAllDataProviderFields()
            {
                return Rows<DataProviderField>("DataProviderField").ToArray();
            }

            public static EFPOldToNewLocalMappingInfo[] GetOldToNewLocalCodeConversionMapping(LocalMuni[] locals)
            {
                return Rows<EFPOldToNewLocalMappingInfo>("OldToNewLocalMapping")
                    .Where(m => locals.Contains(new LocalMuni { LocalCode = m.LocalCode, MunicipalityCode = m.MunicipalityCode })).ToArray();
            }

            public static PSDReportingInfo[] GetPSDReportingInfos(string[] psdCodes)
            {
                return Rows<PSDReportingInfo>("PSDReportingInfo").Where(p => psdCodes.Contains(p.PSDCode)).ToArray();
            }

            private static IEnumerable<T> Rows<T>(string elementName) where T : new()
            {
                string path = Environment.GetEnvironmentVariable("EFP_SERVICE_DATA");
                if (string.IsNullOrEmpty(path))
                    path = Path.Combine(AppContext.BaseDirectory, "EFPServiceData.xml");
                foreach (XElement element in XDocument.Load(path).Root.Elements(elementName))
                {
                    T row = new T();
                    foreach (XAttribute attribute in element.Attributes())
                    {
                        var property = typeof(T).GetProperty(attribute.Name.LocalName);
                        property.SetValue(row, Convert.ChangeType(attribute.Value, property.PropertyType, CultureInfo.InvariantCulture));
                    }
                    yield return row;
                }
            }
        }
    }
}

namespace Syvetix.EFP.EFPCommon.EFPWebServiceSpace
{
    // Row types of the EFP web service stand-in.
    public class Form1099BoxMapping
    {
        public string Ten99Type { get; set; }
        public int Year { get; set; }
        public string Box { get; set; }
        public string TFCBoxCode { get; set; }
        public string Name { get; set; }
        public string DataType { get; set; }
    }

    public class DataProviderField
    {
        public string Name { get; set; }
        public string DataType { get; set; }
        public bool IsValue { get; set; }
    }

    public class PSDReportingInfo
    {
        public string PSDCode { get; set; }
        public string ReportingJurisdiction { get; set; }
        public string ResidentJurisdiction { get; set; }
        public string ResidentName { get; set; }
        public decimal ResidentTaxRate { get; set; }
        public string NonResidentJurisdiction { get; set; }
        public string NonResidentName { get; set; }
        public decimal NonResidentTaxRate { get; set; }
    }
}
