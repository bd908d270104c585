using System.Xml;

namespace Syvetix.EFP
{
  public class Xml940StateCreditReductionData : XmlData
  {
    #region Constructors

    public Xml940StateCreditReductionData(XmlReader reader, XmlData parent) : base(reader, parent) { }

    #endregion
    #region Boxes

    /// <summary>
    /// Gets the Employer's State for this credit reduction state.
    /// </summary>
    public string  State
    {
      // One record per credit-reduction state, read from the State field.
      get { return GetStringValue("State"); }
    }
    #endregion
  }
}
