/*
 * Typed XmlData wrapper for one element, adding no members of its own.
 */
using System.Xml;

namespace Syvetix.EFP
{
  public class Xml941ScheduleRData : XmlData
  {
    #region Constructors

    public Xml941ScheduleRData(XmlReader reader, XmlData parent) : base(reader, parent) { }

    #endregion
  }
}
