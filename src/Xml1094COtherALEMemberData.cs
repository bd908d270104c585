/*
 * Wraps one XML element through the base XmlData constructor and exposes its single stored
 * OtherALEMemberID value as a string.
 */
using System.Xml;

namespace Syvetix.EFP
{
  public class Xml1094COtherALEMemberData : XmlData
  {
    #region Constructors

    public Xml1094COtherALEMemberData(XmlReader reader, XmlData parent) : base(reader, parent) { }

    #endregion
    #region Boxes

    /// <summary>
    /// Gets the EIN of the 1094 member.
    /// </summary>
    public string OtherALEMemberID
    {
      get { return GetStringValue("OtherALEMemberID"); }
    }
    #endregion
  }
}
