using System.Xml;

namespace Syvetix.EFP
{
  public class XmlEParameterData : XmlData
  {
    #region Constructors

    public XmlEParameterData(XmlReader reader, XmlData parent) : base(reader, parent) { }

    #endregion
    #region Boxes

    /// <summary>
    /// Gets the Name of the EParameter
    /// </summary>
    public string EParameterName
    {
      // The property is named EParameterName, but it reads the XML field "Name".
      get { return GetStringValue("Name"); }
    }

    /// <summary>
    /// Gets the DataType of the EParameter
    /// </summary>
    public string DataType
    {
      get { return GetStringValue("DataType"); }
    }

    /// <summary>
    /// Gets the Value of the EParameter
    /// </summary>
    public string Value
    {
      // Value is always returned as a string; DataType holds its type name and nothing here
      // converts it.
      get { return GetStringValue("Value"); }
    }
    #endregion
  }
}
