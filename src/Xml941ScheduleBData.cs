using System.Xml;

namespace Syvetix.EFP
{
  public class Xml941ScheduleBData : XmlData
  {
    #region Constructors

    public Xml941ScheduleBData(XmlReader reader, XmlData parent) : base(reader, parent) { }

    #endregion
    #region Boxes

    /// <summary>
    /// Gets the month for these tax liabilities.
    /// </summary>
    public string Month
    {
      // The month is kept as a string and not parsed here.
      get { return GetStringValue("Month"); }
    }
    #endregion
  }
}
