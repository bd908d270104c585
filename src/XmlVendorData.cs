/*
 * Wraps parsed XML nodes for a vendor, its information-return forms, its recipients and Canadian
 * slips as typed views over the shared XmlData tree. Each class is built from an XmlReader and a
 * parent node. Its values come from the base class's Data dictionary and its Children lists, which
 * are keyed by element name. The vendor exposes each form kind as a list drawn from Children: some
 * lists are cast to typed subclasses and cached, and others are returned as raw XmlData. Form and
 * slip nodes merge their own Data with their parent's in GetData, and the filing checks on form
 * classes all go through Check1099BoxesForData.
 */
namespace Syvetix.EFP;
using System;
using System.Collections.Generic;
using System.Xml;
using System.Text.RegularExpressions;

/// <summary>
/// Vendor node; each child form list is looked up by a fixed element name in Children, so the name
/// passed to ContainsKey must match the XML element exactly.
/// </summary>
public class XmlVendorData(XmlReader reader, XmlData parent) : XmlData(reader, parent) {
    public string VendorID => GetStringValue("VendorID");

    /// <summary>
    /// Stays null until Form1099Misc is first read. From then on the same list instance is
    /// returned, so entries added to Children later are not picked up, and anything a caller adds
    /// to the returned list stays in the cache.
    /// </summary>
    private List<XmlForm1099MiscData> _1099Misc;
    public List<XmlForm1099MiscData> Form1099Misc {
        get {
            // The lazy build runs only while the field is null, so the copy from Children happens
            // at most once per instance after it completes.
            if (this._1099Misc == null) {
                this._1099Misc = new List<XmlForm1099MiscData>();
                // With no such child element the cached result is an empty list, never null.
                if (Children.ContainsKey("Form1099Misc")) {
                    // The foreach casts each XmlData explicitly, so a child stored under this key
                    // with any other runtime type throws InvalidCastException on this first read.
                    foreach (XmlForm1099MiscData i in Children["Form1099Misc"]) {
                        this._1099Misc.Add(i);
                    }
                }
            }

            return this._1099Misc;
        }
    }

    private List<XmlForm1099NecData> _1099Nec;
    public List<XmlForm1099NecData> Form1099Nec {
        get {
            if (this._1099Nec == null) {
                this._1099Nec = new List<XmlForm1099NecData>();
                if (Children.ContainsKey("Form1099Nec")) {
                    foreach (XmlForm1099NecData i in Children["Form1099Nec"]) {
                        this._1099Nec.Add(i);
                    }
                }
            }

            return this._1099Nec;
        }
    }

    private List<XmlForm1099IntData> _1099Int;
    public List<XmlForm1099IntData> Form1099Int {
        get {
            if (this._1099Int == null) {
                this._1099Int = new List<XmlForm1099IntData>();
                if (Children.ContainsKey("Form1099Int")) {
                    foreach (XmlForm1099IntData i in Children["Form1099Int"]) {
                        this._1099Int.Add(i);
                    }
                }
            }

            return this._1099Int;
        }
    }

    private List<XmlForm1099DivData> _1099Div;
    public List<XmlForm1099DivData> Form1099Div {
        get {
            if (this._1099Div == null) {
                this._1099Div = new List<XmlForm1099DivData>();
                if (Children.ContainsKey("Form1099Div")) {
                    foreach (XmlForm1099DivData i in Children["Form1099Div"]) {
                        this._1099Div.Add(i);
                    }
                }
            }

            return this._1099Div;
        }
    }

    private List<XmlForm1099SData> _1099S;
    public List<XmlForm1099SData> Form1099S {
        get {
            if (this._1099S == null) {
                this._1099S = new List<XmlForm1099SData>();
                if (Children.ContainsKey("Form1099S")) {
                    foreach (XmlForm1099SData i in Children["Form1099S"]) {
                        this._1099S.Add(i);
                    }
                }
            }

            return this._1099S;
        }
    }

    private List<XmlForm1042SData> _1042S;
    public List<XmlForm1042SData> Form1042S {
        get {
            if (this._1042S == null) {
                this._1042S = new List<XmlForm1042SData>();
                if (Children.ContainsKey("Form1042S")) {
                    foreach (XmlForm1042SData i in Children["Form1042S"]) {
                        this._1042S.Add(i);
                    }
                }
            }

            return this._1042S;
        }
    }

    private List<XmlForm1098Data> _1098;
    public List<XmlForm1098Data> Form1098 {
        get {
            if (this._1098 == null) {
                this._1098 = new List<XmlForm1098Data>();
                if (Children.ContainsKey("Form1098")) {
                    foreach (XmlForm1098Data i in Children["Form1098"]) {
                        this._1098.Add(i);
                    }
                }
            }

            return this._1098;
        }
    }

    private List<XmlForm1098CData> _1098C;
    public List<XmlForm1098CData> Form1098C {
        get {
            if (this._1098C == null) {
                this._1098C = new List<XmlForm1098CData>();
                if (Children.ContainsKey("Form1098C")) {
                    foreach (XmlForm1098CData i in Children["Form1098C"]) {
                        this._1098C.Add(i);
                    }
                }
            }

            return this._1098C;
        }
    }

    private List<XmlForm1098EData> _1098E;
    public List<XmlForm1098EData> Form1098E {
        get {
            if (this._1098E == null) {
                this._1098E = new List<XmlForm1098EData>();
                if (Children.ContainsKey("Form1098E")) {
                    foreach (XmlForm1098EData i in Children["Form1098E"]) {
                        this._1098E.Add(i);
                    }
                }
            }

            return this._1098E;
        }
    }

    private List<XmlForm1098TData> _1098T;
    public List<XmlForm1098TData> Form1098T {
        get {
            if (this._1098T == null) {
                this._1098T = new List<XmlForm1098TData>();
                if (Children.ContainsKey("Form1098T")) {
                    foreach (XmlForm1098TData i in Children["Form1098T"]) {
                        this._1098T.Add(i);
                    }
                }
            }

            return this._1098T;
        }
    }

    private List<XmlForm1099BData> _1099B;
    public List<XmlForm1099BData> Form1099B {
        get {
            if (this._1099B == null) {
                this._1099B = new List<XmlForm1099BData>();
                if (Children.ContainsKey("Form1099B")) {
                    foreach (XmlForm1099BData i in Children["Form1099B"]) {
                        this._1099B.Add(i);
                    }
                }
            }

            return this._1099B;
        }
    }

    private List<XmlForm1099CData> _1099C;
    public List<XmlForm1099CData> Form1099C {
        get {
            if (this._1099C == null) {
                this._1099C = new List<XmlForm1099CData>();
                if (Children.ContainsKey("Form1099C")) {
                    foreach (XmlForm1099CData i in Children["Form1099C"]) {
                        this._1099C.Add(i);
                    }
                }
            }

            return this._1099C;
        }
    }

    private List<XmlForm1099KData> _1099K;
    public List<XmlForm1099KData> Form1099K {
        get {
            if (this._1099K == null) {
                this._1099K = new List<XmlForm1099KData>();
                if (Children.ContainsKey("Form1099K")) {
                    foreach (XmlForm1099KData i in Children["Form1099K"]) {
                        this._1099K.Add(i);
                    }
                }
            }

            return this._1099K;
        }
    }

    /// <summary>
    /// Same lazy, cached pattern as the lists above, but the Children key is spelled "Form1099Oid",
    /// not the property's casing.
    /// </summary>
    private List<XmlForm1099OIDData> _1099OID;
    public List<XmlForm1099OIDData> Form1099OID {
        get {
            if (this._1099OID == null) {
                this._1099OID = new List<XmlForm1099OIDData>();
                // The lookup uses this exact spelling; renaming the property or field does not
                // change which element is read.
                if (Children.ContainsKey("Form1099Oid")) {
                    foreach (XmlForm1099OIDData i in Children["Form1099Oid"]) {
                        this._1099OID.Add(i);
                    }
                }
            }

            return this._1099OID;
        }
    }

    private List<XmlForm1099PATRData> _1099PATR;
    public List<XmlForm1099PATRData> Form1099PATR {
        get {
            if (this._1099PATR == null) {
                this._1099PATR = new List<XmlForm1099PATRData>();
                // As with 1099-OID, the child key is spelled "Form1099Patr" while the property and
                // class use PATR.
                if (Children.ContainsKey("Form1099Patr")) {
                    foreach (XmlForm1099PATRData i in Children["Form1099Patr"]) {
                        this._1099PATR.Add(i);
                    }
                }
            }

            return this._1099PATR;
        }
    }

    private List<XmlForm1099RData> _1099R;
    public List<XmlForm1099RData> Form1099R {
        get {
            if (this._1099R == null) {
                this._1099R = new List<XmlForm1099RData>();
                if (Children.ContainsKey("Form1099R")) {
                    foreach (XmlForm1099RData i in Children["Form1099R"]) {
                        this._1099R.Add(i);
                    }
                }
            }

            return this._1099R;
        }
    }

    /// <summary>
    /// W-2G follows the same cached pattern even though its element name does not start with
    /// Form1099.
    /// </summary>
    private List<XmlFormW2GData> _W2G;
    public List<XmlFormW2GData> FormW2G {
        get {
            if (this._W2G == null) {
                this._W2G = new List<XmlFormW2GData>();
                if (Children.ContainsKey("FormW2G")) {
                    foreach (XmlFormW2GData i in Children["FormW2G"]) {
                        this._W2G.Add(i);
                    }
                }
            }

            return this._W2G;
        }
    }

    /// <summary>
    /// These uncached accessors return the Children list itself when the key exists. When it does
    /// not, they return a fresh empty list on every call, so adding to that empty result has no
    /// effect on the node.
    /// </summary>
    public List<XmlData> Form1099A =>
        Children.ContainsKey("Form1099A") ? Children["Form1099A"] : new List<XmlData>();

    public List<XmlData> Form1099Cap =>
        Children.ContainsKey("Form1099Cap") ? Children["Form1099Cap"] : new List<XmlData>();

    public List<XmlData> Form1099G =>
        Children.ContainsKey("Form1099G") ? Children["Form1099G"] : new List<XmlData>();

    public List<XmlData> Form1099H =>
        Children.ContainsKey("Form1099H") ? Children["Form1099H"] : new List<XmlData>();

    public List<XmlData> Form1099Ltc =>
        Children.ContainsKey("Form1099Ltc") ? Children["Form1099Ltc"] : new List<XmlData>();

    public List<XmlData> Form1099Q =>
        Children.ContainsKey("Form1099Q") ? Children["Form1099Q"] : new List<XmlData>();

    public List<XmlData> Form1099Sa =>
        Children.ContainsKey("Form1099Sa") ? Children["Form1099Sa"] : new List<XmlData>();

    /// <summary>
    /// The same pass-through applies to the 1097, 3921, 3922 and 5498 families that follow; none of
    /// them is cast to a typed subclass.
    /// </summary>
    public List<XmlData> Form1097Btc =>
        Children.ContainsKey("Form1097Btc") ? Children["Form1097Btc"] : new List<XmlData>();

    public List<XmlData> Form3921 =>
        Children.ContainsKey("Form3921") ? Children["Form3921"] : new List<XmlData>();

    public List<XmlData> Form3922 =>
        Children.ContainsKey("Form3922") ? Children["Form3922"] : new List<XmlData>();

    public List<XmlData> Form5498 =>
        Children.ContainsKey("Form5498") ? Children["Form5498"] : new List<XmlData>();

    public List<XmlData> Form5498Esa =>
        Children.ContainsKey("Form5498Esa") ? Children["Form5498Esa"] : new List<XmlData>();

    public List<XmlData> Form5498Sa =>
        Children.ContainsKey("Form5498Sa") ? Children["Form5498Sa"] : new List<XmlData>();

    /// <summary>
    /// Wraps the state in a single search parameter on the "State" field and passes null as the
    /// second argument. Which rows come back, from this node and its descendants, is decided by
    /// GetMyDataAndChildDataWithSearchParameters in the base class.
    /// </summary>
    public IEnumerable<Dictionary<string, object>> GetDataForTypeState(string state) {
        var searchParameters = new List<SearchParameter> { new SearchParameter("State", state) };
        return GetMyDataAndChildDataWithSearchParameters(searchParameters, null);
    }
}

/// <summary>
/// Adds State on top of the shared form behaviour; only the form kinds declared with this base
/// expose a State property.
/// </summary>
public class XmlForm1099WithStateData(XmlReader reader, XmlData parent) : XmlForm1099Data(reader, parent) {
    public string State => GetStringValue("State");
}

public class XmlForm1099Data(XmlReader reader, XmlData parent) : XmlData(reader, parent) {
    /// <summary>
    /// Merges this form's Data with the parent's merged data, so one form row also carries the
    /// vendor fields and those above them. Which side wins on a duplicate key is up to
    /// CombineDictionaries. A null Parent throws here.
    /// </summary>
    public override Dictionary<string, object> GetData() => CombineDictionaries(Data, Parent.GetData());

    /// <summary>
    /// Answers whether any box mapped to the given form type holds a meaningful value. It scans
    /// every mapping entry whose Type equals the argument, reads the box named there from Data, and
    /// returns true at the first box that passes the check for its declared DataType.
    /// </summary>
    public bool Check1099BoxesForData(string type) {
        // Matches digits optionally followed by a dot and only zeros: "7", "7.0" and "7.000"
        // match, while "7.5", "-3" and "" do not. It is rebuilt on every call.
        var rx = new Regex(@"^\d+(\.0+)?$");

        // Keys are compared only on Type here, so every entry with a matching Type is checked,
        // whatever the key's other parts hold.
        foreach (TypeTFCBoxCodeYearKey typeTfcBoxCodeYearKey in XmlData.Ten99TFCBoxCodeMapping.Keys) {
            if (typeTfcBoxCodeYearKey.Type != type) {
                continue;
            }
            
            var boxName = XmlData.Ten99TFCBoxCodeMapping[typeTfcBoxCodeYearKey].BoxName;
            
            // A box that is absent or holds null never counts as data.
            if (!Data.ContainsKey(boxName) || Data[boxName] == null) {
                continue;
            }

            // A DataType string not listed below matches no case and the loop moves on. When a
            // guard's type test fails, that box is skipped rather than throwing.
            switch (XmlData.Ten99TFCBoxCodeMapping[typeTfcBoxCodeYearKey].DataType) {
                // Text boxes are never treated as data, even when non-empty.
                case "System.String":
                    continue;
                // Only a positive decimal counts. For example, 0.00 or -5 is skipped and 12.50
                // returns true.
                case "System.Decimal" when (Data[boxName] is decimal && (decimal)Data[boxName] > 0):
                    return true;
                // A stored true counts; false does not.
                case "System.Boolean" when (Data[boxName] is bool && (bool)Data[boxName]):
                    return true;
                // Any date later than DateTime.MinValue counts; MinValue itself is treated as
                // unset.
                case "System.DateTime" when (Data[boxName] is DateTime && (DateTime)Data[boxName] > DateTime.MinValue):
                    return true;
                // A boxed int counts whatever its value, including 0. Any other non-null value
                // counts when its ToString text passes the regex, so "0" and "3.00" return true
                // and "3.5" does not.
                case "System.Int32" when (Data[boxName] is int || rx.IsMatch(Data[boxName].ToString()!)):
                    return true;
            }
        }

        // Also reached when no entry in the mapping has this Type, or when every matching box is
        // absent, null or fails its check.
        return false;
    }
    
}

public class XmlForm1099MiscData(XmlReader reader, XmlData parent)
    : XmlForm1099WithStateData(reader, parent), IHasDataForFiling {
    /// <summary>
    /// Each accessor returns 0 when the key is absent. A present value must be a boxed decimal: any
    /// other type throws InvalidCastException, and a stored null throws on unboxing.
    /// </summary>
    public decimal Rents => Data.ContainsKey("Rents") ? (decimal)Data["Rents"] : 0;
    public decimal Royalties => Data.ContainsKey("Royalties") ? (decimal)Data["Royalties"] : 0;
    public decimal OtherIncome => Data.ContainsKey("OtherIncome") ? (decimal)Data["OtherIncome"] : 0;
    public decimal FederalIncomeTaxWithheld => Data.ContainsKey("FederalIncomeTaxWithheld") ? (decimal)Data["FederalIncomeTaxWithheld"] : 0;
    public decimal FishingBoatProceeds => Data.ContainsKey("FishingBoatProceeds") ? (decimal)Data["FishingBoatProceeds"] : 0;

    public decimal SubstitutePaymentsInLieuOfDividends =>
        Data.ContainsKey("SubstitutePaymentsInLieuOfDividends")
            ? (decimal)Data["SubstitutePaymentsInLieuOfDividends"]
            : 0;

    public decimal CropInsuranceProceeds => Data.ContainsKey("CropInsuranceProceeds") ? (decimal)Data["CropInsuranceProceeds"] : 0;
    public decimal ForeignTaxPaid => Data.ContainsKey("ForeignTaxPaid") ? (decimal)Data["ForeignTaxPaid"] : 0;
    public decimal ExcessGoldenParachutePayments => Data.ContainsKey("ExcessGoldenParachutePayments") ? (decimal)Data["ExcessGoldenParachutePayments"] : 0;

    /// <summary>
    /// Same rule as the other decimal accessors: missing gives 0, and a wrongly typed value throws.
    /// </summary>
    public decimal GrossProceedsPaidToAttorney => Data.ContainsKey("GrossProceedsPaidToAttorney")
        ? (decimal)Data["GrossProceedsPaidToAttorney"]
        : 0;

    public decimal Section409AIncome => Data.ContainsKey("Section409AIncome") ? (decimal)Data["Section409AIncome"] : 0;
    public decimal StateIncome => Data.ContainsKey("StateIncome") ? (decimal)Data["StateIncome"] : 0;

    /// <summary>
    /// False when the key is absent. A present value must be a boxed bool, or the cast throws.
    /// </summary>
    public bool DirectSalesIndicator => Data.ContainsKey("DirectSalesIndicator") && (bool)Data["DirectSalesIndicator"];

    /// <summary>
    /// The type string must equal the Type values used in Ten99TFCBoxCodeMapping for 1099-MISC. A
    /// mismatch makes this always false.
    /// </summary>
    public bool HasDataForFiling => Check1099BoxesForData("1099-MISC");
}

public class XmlForm1099NecData(XmlReader reader, XmlData parent)
    : XmlForm1099WithStateData(reader, parent), IHasDataForFiling {
    /// <summary>
    /// Reads NEC boxes with the same missing-means-zero rule and unboxing requirement as the MISC
    /// accessors.
    /// </summary>
    public decimal NonEmployeeCompensation => Data.ContainsKey("NonEmployeeCompensation")
        ? (decimal)Data["NonEmployeeCompensation"]
        : 0;

    public decimal FederalIncomeTaxWithheld => Data.ContainsKey("FederalIncomeTaxWithheld")
        ? (decimal)Data["FederalIncomeTaxWithheld"]
        : 0;

    public decimal StateIncome => Data.ContainsKey("StateIncome") ? (decimal)Data["StateIncome"] : 0;
    public decimal StateTaxWithheld => Data.ContainsKey("StateTaxWithheld") ? (decimal)Data["StateTaxWithheld"] : 0;

    /// <summary>
    /// Filing is decided only by the mapped boxes for "1099-NEC", not by the typed accessors above.
    /// </summary>
    public bool HasDataForFiling => Check1099BoxesForData("1099-NEC");
}

/// <summary>
/// DIV and INT nodes carry State and the filing check only; their box values are reached through
/// Data or GetData.
/// </summary>
public class XmlForm1099DivData(XmlReader reader, XmlData parent)
    : XmlForm1099WithStateData(reader, parent), IHasDataForFiling {
    public bool HasDataForFiling => Check1099BoxesForData("1099-DIV");
}

public class XmlForm1099IntData(XmlReader reader, XmlData parent)
    : XmlForm1099WithStateData(reader, parent), IHasDataForFiling {
    public bool HasDataForFiling => Check1099BoxesForData("1099-INT");
}

/// <summary>
/// Form kinds declared on XmlForm1099Data, such as 1099-S, 1042-S, the 1098 family and 1099-C, have
/// no State property.
/// </summary>
public class XmlForm1099SData(XmlReader reader, XmlData parent)
    : XmlForm1099Data(reader, parent), IHasDataForFiling {
    public bool HasDataForFiling => Check1099BoxesForData("1099-S");
}

/// <summary>
/// The 1042-S check still goes through Check1099BoxesForData with its own type string, so it relies
/// on mapping entries typed "1042-S".
/// </summary>
public class XmlForm1042SData(XmlReader reader, XmlData parent)
    : XmlForm1099Data(reader, parent), IHasDataForFiling {
    public bool HasDataForFiling => Check1099BoxesForData("1042-S");
}

public class XmlForm1098Data(XmlReader reader, XmlData parent)
    : XmlForm1099Data(reader, parent), IHasDataForFiling {
    public bool HasDataForFiling => Check1099BoxesForData("1098");
}

public class XmlForm1098CData(XmlReader reader, XmlData parent)
    : XmlForm1099Data(reader, parent), IHasDataForFiling {
    public bool HasDataForFiling => Check1099BoxesForData("1098-C");
}

public class XmlForm1098EData(XmlReader reader, XmlData parent)
    : XmlForm1099Data(reader, parent), IHasDataForFiling {
    public bool HasDataForFiling => Check1099BoxesForData("1098-E");
}

/// <summary>
/// 1098-T derives from the state-bearing base, unlike the other 1098 kinds.
/// </summary>
public class XmlForm1098TData(XmlReader reader, XmlData parent)
    : XmlForm1099WithStateData(reader, parent), IHasDataForFiling {
    public bool HasDataForFiling => Check1099BoxesForData("1098-T");
}

public class XmlForm1099BData(XmlReader reader, XmlData parent)
    : XmlForm1099WithStateData(reader, parent), IHasDataForFiling {
    public bool HasDataForFiling => Check1099BoxesForData("1099-B");
}

public class XmlForm1099CData(XmlReader reader, XmlData parent)
    : XmlForm1099Data(reader, parent), IHasDataForFiling {
    public bool HasDataForFiling => Check1099BoxesForData("1099-C");
}

public class XmlForm1099KData(XmlReader reader, XmlData parent)
    : XmlForm1099WithStateData(reader, parent), IHasDataForFiling {
    public bool HasDataForFiling => Check1099BoxesForData("1099-K");
}

public class XmlForm1099OIDData(XmlReader reader, XmlData parent)
    : XmlForm1099WithStateData(reader, parent), IHasDataForFiling {
    public bool HasDataForFiling => Check1099BoxesForData("1099-OID");
}

public class XmlForm1099PATRData(XmlReader reader, XmlData parent)
    : XmlForm1099WithStateData(reader, parent), IHasDataForFiling {
    public bool HasDataForFiling => Check1099BoxesForData("1099-PATR");
}

public class XmlForm1099RData(XmlReader reader, XmlData parent)
    : XmlForm1099WithStateData(reader, parent), IHasDataForFiling {
    public bool HasDataForFiling => Check1099BoxesForData("1099-R");
}

/// <summary>
/// W-2G also uses the shared filing check, keyed by the type string "W-2G".
/// </summary>
public class XmlFormW2GData(XmlReader reader, XmlData parent)
    : XmlForm1099WithStateData(reader, parent), IHasDataForFiling {
    public bool HasDataForFiling => Check1099BoxesForData("W-2G");
}

/// <summary>
/// Recipient node that exposes its identifier and its Canadian slip children. It uses the same
/// pass-through as the uncached vendor lists: the live Children list when present, a new empty list
/// otherwise.
/// </summary>
public class XmlRecipientData(XmlReader reader, XmlData parent) : XmlData(reader, parent) {
    public string RecipientID => GetStringValue("RecipientID");

    public List<XmlData> CanadaT4s => Children.ContainsKey("CanadaT4") ? Children["CanadaT4"] : new List<XmlData>();

    public List<XmlData> CanadaT4As => Children.ContainsKey("CanadaT4A") ? Children["CanadaT4A"] : new List<XmlData>();

    public List<XmlData> CanadaT5s => Children.ContainsKey("CanadaT5") ? Children["CanadaT5"] : new List<XmlData>();

    /// <summary>
    /// The RL-1 list is read from elements named "RL1Slip", not from a "CanadaRL1" element.
    /// </summary>
    public List<XmlData> CanadaRL1s => Children.ContainsKey("RL1Slip") ? Children["RL1Slip"] : new List<XmlData>();
}

/// <summary>
/// Canadian slip node. Like the form nodes, its GetData merges the slip's fields with the parent's
/// merged data, and it needs a non-null Parent.
/// </summary>
public class XmlCanadaData(XmlReader reader, XmlData parent) : XmlData(reader, parent) {
    public string SlipNumber => GetStringValue("SlipNumber");

    public override Dictionary<string, object> GetData() => CombineDictionaries(Data, Parent.GetData());
}
