/*
 * Wraps one liability or payment element and lets callers filter it. The string properties read
 * stored fields, Date picks its field by element name, and IsMatch combines both.
 */
using System;
using System.Xml;

namespace Syvetix.EFP
{
  public class XmlLiabilityPaymentOrPaymentHistoryData : XmlData
  {
    /// <summary>
    /// Creates a new instance of <see cref="XmlLiabilityPaymentOrPaymentHistoryData"/>
    /// </summary>
    public XmlLiabilityPaymentOrPaymentHistoryData(XmlReader reader, XmlData parent)
      : base(reader, parent)
    {
    }

    public string Jurisdiction
    {
      get
      {
        return GetStringValue("Jurisdiction");
      }
    }
    public string Type
    {
      get
      {
        return GetStringValue("Type");
      }
    }
    public string SubType
    {
      get
      {
        return GetStringValue("SubType");
      }
    }

    public DateTime Date
    {
      get
      {
        var fieldName = "PaymentDate";
        // An element named Liability reads LiabilityDate; any other name reads PaymentDate.
        if (Name == "Liability") { fieldName = "LiabilityDate"; }
        return GetDateTimeValue(fieldName);
      }
    }

    /// <summary>
    /// Returns true/false if the LP matches all the given criteria.
    /// </summary>
    public bool IsMatch(string jurisdiction, string type, string subType, DateTime start, DateTime end)
    {
      // A null or empty criterion matches anything. The date range includes both ends, so a Date
      // equal to start or end matches.
      if ((string.IsNullOrEmpty(jurisdiction) || jurisdiction == Jurisdiction) && (string.IsNullOrEmpty(type) || type == Type) && (string.IsNullOrEmpty(subType) || subType == SubType))
        if (start <= Date && Date <= end)
          return true;
      return false;
    }

  }
}
