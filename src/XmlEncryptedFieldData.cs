using System.Xml;

namespace Syvetix.EFP
{
  public class XmlEncryptedFieldData : XmlData
  {
    #region Constructors

    public XmlEncryptedFieldData(XmlReader reader, XmlData parent) : base(reader, parent) { }

    #endregion
    #region Boxes

    /// <summary>
    /// Gets the Name of the encrypted field
    /// </summary>
    public string FieldName
    {
      // The name of the field that is stored encrypted.
      get { return GetStringValue("FieldName"); }
    }

    /// <summary>
    /// Gets the key type of the encrypted field
    /// </summary>
    public string KeyType
    {
      // The key type is kept as text, as read from the XML.
      get { return GetStringValue("KeyType"); }
    }
    #endregion
  }
}
