using System.Xml;

namespace Syvetix.EFP
{
  public class XmlTotalData : XmlData
  {
    #region Constructors

    public XmlTotalData(XmlReader reader, XmlData parent) : base(reader, parent) { }

    #endregion
    #region Boxes

    /// <summary>
    /// Gets the Name of the Total
    /// </summary>
    public string TotalName
    {
      // The name says which total this record holds.
      get { return GetStringValue("TotalName"); }
    }

    /// <summary>
    /// Gets the State of the Total
    /// </summary>
    public string State
    {
      // The state that this total applies to.
      get { return GetStringValue("State"); }
    }

    #endregion
  }
}
