using System.Xml;

namespace Syvetix.EFP
{
  /// <summary>
  /// Contains the values stored in an Worksite
  /// </summary>
  public class XmlWorksiteData : XmlData
  {
    #region Constructors
    /// <summary>
    /// Creates a new instance of <see cref="XmlWorksiteData" />
    /// </summary>
    public XmlWorksiteData(XmlReader reader, XmlData parent) : base(reader, parent) { }

    /// <summary>
    /// Builds a worksite with no XML source; WorksiteID is set after the base constructor so it
    /// goes into Data.
    /// </summary>
    public XmlWorksiteData(XmlData parent, string worksiteID) : base(parent, "Worksite")
    {
      WorksiteID = worksiteID;
    }
  #endregion


  #region Boxes
  /// <summary>
  /// Gets the Worksite ID
  /// </summary>
    public string WorksiteID
    {
      get
      {
        return GetStringValue("WorksiteID");
      }
      set
      {
        // Unlike the other setters, this one passes true to AddData.
        AddData("WorksiteID", value, true);
      }
    }
    /// <summary>
    /// Gets the Worksite PSD Code
    /// </summary>
    public string wPSDCode
    {
      get
      {
        // A missing key reads as null rather than throwing.
        if (Data.ContainsKey("wPSDCode"))
        {
          return (string)Data["wPSDCode"];
        }
        return null;
      }
      set
      {
        AddData("wPSDCode", value);
      }
    }

    /// <summary>
    /// Gets the Worksite Address1
    /// </summary>
    public string wAddress1
    {
      get
      {
        if (Data.ContainsKey("wAddress1"))
        {
          return (string)Data["wAddress1"];
        }
        return null;
      }
      set
      {
        AddData("wAddress1", value);
      }
    }

    /// <summary>
    /// Gets the Worksite Address2
    /// </summary>
    public string wAddress2
    {
      get
      {
        if (Data.ContainsKey("wAddress2"))
        {
          return (string)Data["wAddress2"];
        }
        return null;
      }
      set
      {
        AddData("wAddress2", value);
      }
    }

    /// <summary>
    /// Gets the Worksite City
    /// </summary>
    public string wCity
    {
      get
      {
        if (Data.ContainsKey("wCity"))
        {
          return (string)Data["wCity"];
        }
        return null;
      }
      set
      {
        AddData("wCity", value);
      }
    }

    /// <summary>
    /// Gets the Worksite State
    /// </summary>
    public string wState
    {
      get
      {
        if (Data.ContainsKey("wState"))
        {
          return (string)Data["wState"];
        }
        return null;
      }
      set
      {
        AddData("wState", value);
      }
    }

    /// <summary>
    /// Gets the Worksite Zip
    /// </summary>
    public string wZip
    {
      get
      {
        if (Data.ContainsKey("wZip"))
        {
          return (string)Data["wZip"];
        }
        return null;
      }
      set
      {
        AddData("wZip", value);
      }
    }

    /// <summary>
    /// Gets the Worksite Zip Extension
    /// </summary>
    public string wZipExtension
    {
      get
      {
        if (Data.ContainsKey("wZipExtension"))
        {
          return (string)Data["wZipExtension"];
        }
        return null;
      }
      set
      {
        AddData("wZipExtension", value);
      }
    }

    #endregion
  }
}
