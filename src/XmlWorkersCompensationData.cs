/*
 * Wraps one XML element through the base XmlData constructor and exposes its stored WCClassCode
 * value as a string.
 */
using System.Xml;

namespace Syvetix.EFP
{
  public class XmlWorkersCompensationData : XmlData
  {
    #region Constructors

    public XmlWorkersCompensationData(XmlReader reader, XmlData parent) : base(reader, parent) { }

    #endregion

    #region Boxes

    /// <summary>
    /// Gets the workers compensation class code
    /// </summary>
    public string WCClassCode
    {
      get { return GetStringValue("WCClassCode"); }
    }
    #endregion
  }
}
