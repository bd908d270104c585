/*
 * Reads an XML document of companies, employees, vendors and tax forms into a tree of nodes. Each
 * node holds a typed field dictionary, the names of its identifying keys and its child nodes
 * grouped by element name. The reader constructor stores the element's attributes as keys, copies
 * down the parent's keys, then FillInfo walks the content: attributed elements with a Value become
 * fields, and other attributed elements become child nodes built by reflection through
 * GetDerivedTypeByName. AddData turns each raw string into a DateTime, bool, int, decimal or
 * string, using name rules plus field types fetched lazily from the web service. 1099 box numbers
 * are renamed through service-provided maps keyed by form, box and reporting year, and callers
 * then query, merge or prune the finished tree.
 */
using Syvetix.EFP.EFPCommon;
using Syvetix.EFP.EFPCommon.EFPWebServiceSpace;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Xml;

namespace Syvetix.EFP
{
    /// <summary>
    /// One node per XML element; its fields, keys and children are all filled during construction
    /// from the reader.
    /// </summary>
    public class XmlData
    {
        #region 1099
        /// <summary>
        /// Maps the Type attribute of a Form1099 element to the node name used for it, e.g. "MISC"
        /// becomes "Form1099Misc"; a type missing here becomes "Form1099Old" plus the type.
        /// </summary>
        private static Dictionary<string, string> _old1099TypeMapping = null;
        /// <summary>
        /// Maps a node name to the form label used as the Type part of box keys, so "MISC" ends up
        /// as "1099-MISC" after passing through both maps.
        /// </summary>
        private static Dictionary<string, string> _new1099TypeMapping = null;
        /// <summary>
        /// The two box maps hold the same entries, one keyed by the service's box code and one by
        /// the printed box number; they are always filled together.
        /// </summary>
        private static Dictionary<TypeTFCBoxCodeYearKey, AdditionalFormBoxInfo> _ten99TFCBoxCodeMapping = null;
        private static Dictionary<TypeBoxCodeYearKey, AdditionalFormBoxInfo> _ten99BoxCodeMapping = null;
        /// <summary>
        /// Field name to .NET type name, filled from the service and widened with 1099 box types.
        /// </summary>
        private static Dictionary<string, string> _fieldDataTypes = null;

        /// <summary>
        /// Built on first read and then reused by every instance for the rest of the process.
        /// </summary>
        private static Dictionary<string, string> Old1099TypeMapping
        {
            get
            {
                if (_old1099TypeMapping == null)
                {
                    _old1099TypeMapping = new Dictionary<string, string>();
                    _old1099TypeMapping.Add("MISC", "Form1099Misc");
                    _old1099TypeMapping.Add("NEC", "Form1099Nec");
                    _old1099TypeMapping.Add("INT", "Form1099Int");
                    _old1099TypeMapping.Add("DIV", "Form1099Div");
                    _old1099TypeMapping.Add("PATR", "Form1099Patr");
                    _old1099TypeMapping.Add("OID", "Form1099Oid");
                    _old1099TypeMapping.Add("S", "Form1099S");
                    _old1099TypeMapping.Add("R", "Form1099R");
                    _old1099TypeMapping.Add("B", "Form1099B");
                    _old1099TypeMapping.Add("K", "Form1099K");
                    _old1099TypeMapping.Add("C", "Form1099C");
                    _old1099TypeMapping.Add("1098", "Form1098");
                    _old1099TypeMapping.Add("1098C", "Form1098C");
                    _old1099TypeMapping.Add("1098E", "Form1098E");
                    _old1099TypeMapping.Add("1098T", "Form1098T");
                    _old1099TypeMapping.Add("W2G", "FormW2G");
                    _old1099TypeMapping.Add("1042S", "Form1042S");
                }
                return _old1099TypeMapping;
            }
        }

        private static Dictionary<string, string> New1099TypeMapping
        {
            get
            {
                if (_new1099TypeMapping == null)
                {
                    _new1099TypeMapping = new Dictionary<string, string>();
                    _new1099TypeMapping.Add("Form1099Misc", "1099-MISC");
                    _new1099TypeMapping.Add("Form1099Nec", "1099-NEC");
                    _new1099TypeMapping.Add("Form1099Int", "1099-INT");
                    _new1099TypeMapping.Add("Form1099Div", "1099-DIV");
                    _new1099TypeMapping.Add("Form1099Patr", "1099-PATR");
                    _new1099TypeMapping.Add("Form1099Oid", "1099-OID");
                    _new1099TypeMapping.Add("Form1099S", "1099-S");
                    _new1099TypeMapping.Add("Form1099R", "1099-R");
                    _new1099TypeMapping.Add("Form1099B", "1099-B");
                    _new1099TypeMapping.Add("Form1099K", "1099-K");
                    _new1099TypeMapping.Add("Form1098C", "1098-C");
                    _new1099TypeMapping.Add("Form1098E", "1098-E");
                    _new1099TypeMapping.Add("Form1098T", "1098-T");
                    _new1099TypeMapping.Add("Form1098", "1098");
                    _new1099TypeMapping.Add("FormW2G", "W-2G");
                    _new1099TypeMapping.Add("Form1099C", "1099-C");
                    _new1099TypeMapping.Add("Form1042S", "1042-S");
                }
                return _new1099TypeMapping;
            }
        }
        /// <summary>
        /// Reading either box map may call the web service, and any exception from it passes
        /// through to the caller here.
        /// </summary>
        public static Dictionary<TypeTFCBoxCodeYearKey, AdditionalFormBoxInfo> Ten99TFCBoxCodeMapping
        {
            get
            {
                if (_ten99TFCBoxCodeMapping == null)
                    PopulateTen99FormBoxesInfo();

                return _ten99TFCBoxCodeMapping;
            }
        }

        public static Dictionary<TypeBoxCodeYearKey, AdditionalFormBoxInfo> Ten99BoxCodeMapping
        {
            get
            {
                if (_ten99BoxCodeMapping == null)
                    PopulateTen99FormBoxesInfo();

                return _ten99BoxCodeMapping;
            }
        }


        /// <summary>
        /// Fills both box maps from the web service, keyed by form type, lowercase code and year.
        /// Then every Decimal, Boolean, Int32 or DateTime box name is added to FieldDataTypes, so
        /// AddData types those box values. A duplicate key from the service makes Add throw, and
        /// a failure leaves both maps unset.
        /// </summary>
        private static void PopulateTen99FormBoxesInfo()
        {
            _ten99TFCBoxCodeMapping = new Dictionary<TypeTFCBoxCodeYearKey, AdditionalFormBoxInfo>();
            _ten99BoxCodeMapping = new Dictionary<TypeBoxCodeYearKey, AdditionalFormBoxInfo>();
            try
            {
                foreach (var boxMapping in EFPWebService.Client.Get1099BoxMappingsWithYear())
                {
                    _ten99TFCBoxCodeMapping.Add(new TypeTFCBoxCodeYearKey(boxMapping.Ten99Type, boxMapping.TFCBoxCode.ToLower(), boxMapping.Year), new AdditionalFormBoxInfo(boxMapping.Name, boxMapping.DataType, boxMapping.Box.ToLower(), boxMapping.TFCBoxCode.ToLower()));
                    _ten99BoxCodeMapping.Add(new TypeBoxCodeYearKey(boxMapping.Ten99Type, boxMapping.Box.ToLower(), boxMapping.Year), new AdditionalFormBoxInfo(boxMapping.Name, boxMapping.DataType, boxMapping.Box.ToLower(), boxMapping.TFCBoxCode.ToLower()));
                }

                // Only these four types are recorded; a string box keeps its name out of
                // FieldDataTypes, so AddData falls back to its name rules for that box.
                List<string> numericDataTypes = new List<string>(new string[] { "System.Decimal", "System.Boolean", "System.Int32", "System.DateTime" });
                foreach (AdditionalFormBoxInfo info in _ten99TFCBoxCodeMapping.Values)
                {
                    // The service's own field types win, since names already present are not
                    // overwritten; reading FieldDataTypes here may itself call the service.
                    if (numericDataTypes.Contains(info.DataType) && !FieldDataTypes.ContainsKey(info.BoxName))
                        FieldDataTypes[info.BoxName] = info.DataType;
                }

                foreach (AdditionalFormBoxInfo info in _ten99BoxCodeMapping.Values)
                {
                    if (numericDataTypes.Contains(info.DataType) && !FieldDataTypes.ContainsKey(info.BoxName))
                        FieldDataTypes[info.BoxName] = info.DataType;
                }
            }
            catch
            {
                // Left unset, so the next use asks the service again instead of keeping a
                // partial map.
                _ten99TFCBoxCodeMapping = null;
                _ten99BoxCodeMapping = null;
                throw;
            }
        }

        private static Dictionary<string, string> FieldDataTypes
        {
            get
            {
                if (_fieldDataTypes == null)
                {
                    // Case-insensitive, so a box named "box1a" and a field named "Box1A" share one
                    // entry.
                    Dictionary<string, string> fieldDataTypes = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                    foreach (var dataProviderField in EFPWebService.Client.GetAllDataProviderFields())
                    {
                        // Only value fields with both a name and a type are kept; a repeated name
                        // keeps the last type seen.
                        if (dataProviderField.IsValue && !string.IsNullOrWhiteSpace(dataProviderField.Name) && !string.IsNullOrWhiteSpace(dataProviderField.DataType))
                            fieldDataTypes[dataProviderField.Name] = dataProviderField.DataType;
                    }
                    // Set only once the service has answered, so a failed call is asked again.
                    _fieldDataTypes = fieldDataTypes;
                }
                return _fieldDataTypes;
            }
        }
        #endregion


        // There will be some cases where we want to keep a key out of search parameters, yet have access to it later on
        private List<string> _primaryKeys = new List<string>(); 
        /// <summary>
        /// This node's attribute keys plus those inherited from its parent; exposed as PrimaryKeys.
        /// </summary>
        private List<string> _primaryKeysWithParentPrimaryKeys = new List<string>();
        /// <summary>
        /// IsSubmitter is stored as a field but never becomes a key, so children don't inherit it
        /// and searches can't match on it.
        /// </summary>
        private static List<string> attributesThatAreNotKeys = new List<string>(new string[] { "IsSubmitter" });

        /// <summary>
        /// Shared by every node tree in the process and never cleared here; values accumulate per
        /// company ID and name, duplicates included.
        /// </summary>
        protected static Dictionary<string, Dictionary<string, List<string>>> companyStorage = null;

        #region Constructors
        /// <summary>
        /// Holds this node's fields only. Some readers go through the virtual GetData, while
        /// AddData, AddUnknown1099Box and the pruning methods touch this dictionary directly.
        /// </summary>
        protected Dictionary<string, object> Data = new Dictionary<string, object>();


        /// <summary>
        /// Builds a node with no fields or keys and reads no input, for callers that assemble a
        /// node themselves.
        /// </summary>
        public XmlData(XmlData parent, string name)
        {
            Name = name;
            Parent = parent;
            Children = new Dictionary<string, List<XmlData>>();
        }

        /// <summary>
        /// Expects the reader on the element's start tag. On return the reader sits on the
        /// element's end tag, or on its last attribute if the element is self-closing, so the
        /// parent's loop can carry on.
        /// </summary>
        public XmlData(XmlReader reader, XmlData parent)
        {
            Name = reader.Name;
            Parent = parent;
            // Read before MoveToAttribute, because IsEmptyElement describes the current node and
            // would no longer refer to the element once the reader moves.
            bool isEmpty = reader.IsEmptyElement;

            bool is1099 = false;
            // Form1099 elements are named by their Type attribute, which they must carry: "MISC"
            // gives "Form1099Misc", and an unmapped "XYZ" gives "Form1099OldXYZ".
            if (Name == "Form1099")
            {
                string type = reader["Type"];
                if (Old1099TypeMapping.ContainsKey(type) == false)
                    Name = "Form1099Old"+ type;
                else
                    Name = Old1099TypeMapping[type];
                is1099 = true;
            }
            
            for (int i = 0; i < reader.AttributeCount; i++)
            {
                reader.MoveToAttribute(i);
                if (is1099 && reader.Name == "Type")
                    continue;  // This is an artifact of the layout of the XML we were given.  The Type has already been used to give us and appropriate name for this Context object.  Calling base constructor on current object will overwrite it with 1099.  We also wouldnt want the Type in the data because it is hard coded in the XDP Templates.
                
                // Every attribute, key or not, is stored with isPrimaryKey true, so an empty value
                // is kept as "" rather than dropped.
                if (attributesThatAreNotKeys.Contains(reader.Name) == false)
                {
                    _primaryKeys.Add(reader.Name);
                    _primaryKeysWithParentPrimaryKeys.Add(reader.Name);
                }
                AddData(reader.Name, reader.Value, true);                
            }
            // Each of the parent's keys, which already include the grandparent's, is copied down.
            // The value comes from this node first when it has an attribute of that name,
            // otherwise from the nearest ancestor; a value found nowhere is stored as "".
            if (parent != null)
            {
                foreach (string key in parent.PrimaryKeys)
                {
                    string value = GetValueOnMeOrInMyParents(key)?.ToString();                    
                    AddData(key, value, true);
                    _primaryKeysWithParentPrimaryKeys.Add(key);
                }               
            }            

            // FillInfo is skipped for a self-closing element, which has no content to read.
            Children = new Dictionary<string, List<XmlData>>();
            if (isEmpty == false)
                FillInfo(reader);
        }

        /// <summary>
        /// Walks up from this node; with no CompanyID anywhere up the chain, the ToString call
        /// throws a NullReferenceException.
        /// </summary>
        public string CompanyID
        {
            get
            {
                return GetValueOnMeOrInMyParents("CompanyID").ToString();
            }
        }

        #endregion

        #region Public Methods
        public string Name { get; private set; }

        public override string ToString()
        {
            return string.Format("{0} Keys: {1} Children: {2} Data: {3}", this.Name, this.PrimaryKeys.Count, this.Children.Count, this.Data.Count);
        }

        /// <summary>
        /// Appends the value under the nearest Company ancestor's CompanyID in the static store.
        /// That Company node needs a CompanyID field or the lookup throws, and with no Company
        /// ancestor the value is not stored.
        /// </summary>
        public void StoreOnCompany(string name, string value)
        {
            if (Name == "Company")
            {
                string companyID = Data["CompanyID"].ToString();
                if (companyStorage == null)
                    companyStorage = new Dictionary<string, Dictionary<string, List<string>>>();
                if (companyStorage.ContainsKey(companyID) == false)
                    companyStorage.Add(companyID, new Dictionary<string, List<string>>());

                if (companyStorage[companyID].ContainsKey(name) == false)
                    companyStorage[companyID].Add(name, new List<string>());
                companyStorage[companyID][name].Add(value);                
            }
            else if (Parent != null)
                Parent.StoreOnCompany(name, value);
        }
        /// <summary>
        /// Returns the nearest node named Company, cast to XmlCompanyData, or null when none is
        /// found up the chain.
        /// </summary>
        public XmlCompanyData GetCompanyData()
        {
            if (Name == "Company")
                return (XmlCompanyData)this;
            else if (Parent != null)
                return Parent.GetCompanyData();
            return null;
        }

        #endregion

        #region Protected Methods
        protected XmlData Parent { get; private set; }
        protected Dictionary<string, List<XmlData>> Children { get; set; }

        /// <summary>
        /// Includes inherited parent keys, so a child also matches searches on its ancestors' keys.
        /// </summary>
        public List<string> PrimaryKeys
        {
            get 
            {
                return _primaryKeysWithParentPrimaryKeys;
            }            
        }

        /// <summary>
        /// Looks only at direct children. A group is skipped when its element name contains the
        /// exclusion text, so "Form1099" skips "Form1099Misc". A child matches only if each
        /// parameter names one of its keys and SearchParameter.Equals accepts the child's value; an
        /// empty parameter list matches no child.
        /// </summary>
        private IEnumerable<Dictionary<string, object>> GetChildDataWithSearchParameters(List<SearchParameter> searchParameters, string excludeChildDataWithName = null)
        {
            foreach (var key in Children.Keys)
            {
                if(excludeChildDataWithName == null || key.Contains(excludeChildDataWithName) == false)
                foreach (var child in Children[key])
                {
                    bool matches = false;
                    foreach (var searchParameter in searchParameters)
                    {
                        if (child.PrimaryKeys.Contains(searchParameter.Name) == false)
                        {
                            matches = false;
                            break;
                        }
                        if (searchParameter.Equals(child.GetData()[searchParameter.Name]) == false)
                        {
                            matches = false;
                            break;
                        }
                        matches = true;
                    }
                    if (matches == true)
                        yield return child.GetData();
                }
            }
        }
        /// <summary>
        /// Builds the cartesian product of the option lists in order, e.g. [[A=1],[B=x,B=y]] gives
        /// [A=1,B=x] and [A=1,B=y]. An empty input gives one empty combination, and any empty
        /// option list gives none.
        /// </summary>
        private void FillAllSearchParameterPermutations(List<List<SearchParameter>> listOfLists, List<SearchParameter> prefix, out List<List<SearchParameter>> filledListOfLists)
        {
            filledListOfLists = new List<List<SearchParameter>>();
            if (listOfLists.Count == 0)
            {
                // prefix is shared and changed throughout the recursion, so it is copied here each
                // time a combination is complete.
                List<SearchParameter> s = new List<SearchParameter>();
                foreach (var item in prefix)
                {
                    s.Add(item);
                }
                if (filledListOfLists == null)
                    filledListOfLists = new List<List<SearchParameter>>();
                filledListOfLists.Add(s);
            }
            else
            {
                List<SearchParameter> l = listOfLists[0];
                List<List<SearchParameter>> remainingLists = new List<List<SearchParameter>>();
                // The remaining lists for the recursion, picked out by reference rather than by
                // index.
                foreach (var item in listOfLists)
                {
                    if (item != l)
                        remainingLists.Add(item);
                }
                // Each choice is appended, expanded over the remaining lists, then removed again
                // so the next choice starts from the same prefix.
                foreach (var item in l)
                {
                    prefix.Add(item);

                    FillAllSearchParameterPermutations(remainingLists, prefix, out List<List<SearchParameter>> permutations);
                    foreach (var permutation in permutations)
                    {
                        filledListOfLists.Add(permutation);
                    }
                    prefix.Remove(item);
                }
            }
        }
        /// <summary>
        /// Collects the distinct values of that name among direct children that carry it as a key,
        /// as SearchParameter equality judges them. No such children gives an empty list, which
        /// makes the whole search produce no combinations.
        /// </summary>
        List<SearchParameter> GetValidValuesForNullSearchParameterFromChildren(SearchParameter nullSearchParameter)
        {
            List<SearchParameter> validValuesForNullSearchParameter = new List<SearchParameter>();
            foreach (var key in Children.Keys)
            {
                foreach (var child in Children[key])
                {
                    if(child.PrimaryKeys.Contains(nullSearchParameter.Name) && child.GetData().ContainsKey(nullSearchParameter.Name))
                    {
                        SearchParameter searchParameter = new SearchParameter(nullSearchParameter.Name, child.GetData()[nullSearchParameter.Name]);
                        if (validValuesForNullSearchParameter.Contains(searchParameter) == false)
                        {
                            validValuesForNullSearchParameter.Add(searchParameter);
                        }
                    }
                }
            }
            return validValuesForNullSearchParameter;
        }
        
        /// <summary>
        /// Runs lazily on enumeration. A parameter with a null or empty value is widened to every
        /// value the children hold for it. Each combination then yields this node's data merged
        /// with every matching child's data, a later child overriding an earlier one on the same
        /// field. Example: CompanyID empty with children holding CompanyID 1 and 2 gives two
        /// results, one per company. When no combination matches any child, this node's data alone
        /// is yielded once.
        /// </summary>
        protected IEnumerable<Dictionary<string, object>> GetMyDataAndChildDataWithSearchParameters(List<SearchParameter> searchParameters, string excludeChildrenWithName = null)
        {
            List<List<SearchParameter>> listOfSearchParameterOptions = new List<List<SearchParameter>>();            
            foreach (SearchParameter searchParameter in searchParameters)
            {
                if (searchParameter.Value == null || searchParameter.Value.ToString() == string.Empty)
                {
                    listOfSearchParameterOptions.Add(GetValidValuesForNullSearchParameterFromChildren(searchParameter));
                }
                else
                    listOfSearchParameterOptions.Add(new List<SearchParameter>() { searchParameter });
            }
            List<List<SearchParameter>> listOfListOfSearchParameters = null;
            this.FillAllSearchParameterPermutations(listOfSearchParameterOptions, new List<SearchParameter>(), out listOfListOfSearchParameters);
            Dictionary<string, object> data = new Dictionary<string, object>();
            // Copied into a fresh dictionary so the results never alias this node's live Data.
            data = CombineDictionaries(data, GetData());
            bool foundNoData = true;
            foreach (var permutation in listOfListOfSearchParameters)
            {
                bool foundData = false;
                // Each combination starts again from this node's data, because CombineDictionaries
                // returns a new dictionary and leaves data untouched.
                Dictionary<string, object> dictData = data;                                
                foreach (var childData in GetChildDataWithSearchParameters(permutation, excludeChildrenWithName))
                {
                    dictData = CombineDictionaries(dictData, childData);
                    foundData = true;
                }
                if (foundData)
                {
                    foundNoData = false;
                    yield return dictData;
                }
            }
            if (foundNoData)
                yield return data;
        }

        /// <summary>
        /// Searches this node, then each ancestor in turn, and returns the first value found, which
        /// may itself be null; returns null when no node has the name.
        /// </summary>
        protected object GetValueOnMeOrInMyParents(string name)
        {
            if (GetData().ContainsKey(name))
                return GetData()[name];
            else if (Parent != null)
                return Parent.GetValueOnMeOrInMyParents(name);
            return null;
        }

        /// <summary>
        /// Looks at this node only, not its ancestors; a missing or null field gives null.
        /// </summary>
        protected string GetStringValue(string name)
        {
            if (GetData().ContainsKey(name) && GetData()[name] != null)
            {
                return GetData()[name].ToString();
            }
            return null;
        }

        /// <summary>
        /// True only for a stored bool true; the string "true" or a missing field gives false.
        /// </summary>
        protected bool GetBoolValue(string name)
        {
            if (GetData().ContainsKey(name) && GetData()[name] != null && GetData()[name] is bool && (bool)GetData()[name] == true)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// DateTime.MinValue stands for a missing or non-date value, since AddData keeps unparsable
        /// dates as strings.
        /// </summary>
        protected DateTime GetDateTimeValue(string name)
        {
            if (GetData().ContainsKey(name) && GetData()[name] != null && GetData()[name] is DateTime)
            {
                return (DateTime)GetData()[name];
            }
            return DateTime.MinValue;
        }

        /// <summary>
        /// Stores a raw text value in a typed form, trying rules in a fixed order and stopping at
        /// the first that succeeds. Non-key null or blank values are dropped; key values become ""
        /// and fall through to a stored "".
        /// </summary>
        protected void AddData(string name, string value, bool isPrimaryKey = false)
        {
            if (value == null)
            {
                if (isPrimaryKey)
                {
                    value = "";
                }
                else
                {
                    return;
                }
            }
            
            if (value.Trim().Length == 0 && !isPrimaryKey)
            {
                return;
            }

            // Renames known source names before any type rule, so typing uses the renamed field.
            if (mdsToSnapshotMapping.Keys.Contains(name))
            {
                name = mdsToSnapshotMapping[name];
            }

            if (!Data.ContainsKey(name))
            {
                Data[name] = null;
            }

            
            // Any name containing "Date", or declared as DateTime, is parsed with the current
            // culture; a value that fails to parse falls through to the later rules.
            if (name.Contains("Date") || (FieldDataTypes.ContainsKey(name) && FieldDataTypes[name] == "System.DateTime"))
            {
                DateTime dateTime;
                if (DateTime.TryParse(value, out dateTime))
                {
                    Data[name] = dateTime;
                    return;
                }
            }

            // "Indicator" names and Boolean fields take X, 1, Y, YES and T as true and 0, N, NO
            // and F as false, case-insensitively, plus anything bool.TryParse accepts; "y" becomes
            // true, while "maybe" falls through.
            if (name.Contains("Indicator") || (FieldDataTypes.ContainsKey(name) && FieldDataTypes[name] == "System.Boolean"))
            {
                string upperValue = value.ToUpper();
                if (upperValue == "X" || upperValue == "1" || upperValue == "Y" || upperValue == "YES" || upperValue == "T") { value = "true"; }
                if (upperValue == "0" || upperValue == "N" || upperValue == "NO" || upperValue == "F") { value = "false"; }

                bool result;
                if (bool.TryParse(value, out result))
                {
                    Data[name] = result;
                    return;
                }
            }

            // Int32 fields take whole numbers directly; a decimal such as "3.7" is cast and so
            // truncated to 3.
            if (FieldDataTypes.ContainsKey(name) && FieldDataTypes[name] == "System.Int32")
            {
                int result;
                decimal decimalResult;
                if (int.TryParse(value, out result))
                {
                    Data[name] = result;
                    return;
                }
                else if (decimal.TryParse(value, out decimalResult))
                {
                    Data[name] = (int)decimalResult;
                    return;
                }
            }
            
            // Decimal fields that fail to parse fall on to the name rules; String fields are
            // stored as given.
            if (FieldDataTypes.ContainsKey(name))
            {
                if (FieldDataTypes[name] == "System.Decimal")
                {
                    decimal result;
                    if (decimal.TryParse(value, out result))
                    {
                        Data[name] = result;
                        return;
                    }
                }
                if (FieldDataTypes[name] == "System.String")
                {
                    Data[name] = value;
                    return;
                }
            }

            // Names containing these fragments stay text, which keeps leading zeros in identifiers
            // such as "00123"; the check is case-sensitive.
            foreach (string substring in NonNumericColumnContains)
            {
                if (name.Contains(substring)) {
                    Data[name] = value;
                    return;
                }
            }
            
            {
                decimal result;
                // Anything else that parses as a decimal is stored as one, e.g. "1500" in an
                // untyped field becomes 1500m.
                if (decimal.TryParse(value, out result))
                {
                    Data[name] = result;
                    return;
                }
            }

            // Whatever no rule claimed stays as the original string.
            Data[name] = value;
        }

        /// <summary>
        /// Matched with Contains, so names such as "ZipCode" or "StateIDNumber" qualify as well as
        /// exact matches.
        /// </summary>
        private static List<string> NonNumericColumnContains = new List<string>(new string[] { "SIN", "EIN", "TIN", "Address", "ID", "Code", "Pin", "Number" });

        /// <summary>
        /// Renames that AddData applies, from source field names to the names the rest of the data
        /// uses.
        /// </summary>
        private static Dictionary<string, string> mdsToSnapshotMapping = new Dictionary<string, string>()
        {
            { "wAddress", "wAddress1" },
            { "MonthlyLocalOtherWages", "MonthlyOtherLocalWages" },
            { "MonthlyLocalOtherTaxWithheld", "MonthlyOtherLocalTaxWithheld" },
            { "QuarterlyLocalOtherWages", "QuarterlyOtherLocalWages" },
            { "QuarterlyLocalOtherTaxWithheld", "QuarterlyOtherLocalTaxWithheld" },
            { "AnnualLocalOtherWages", "AnnualOtherLocalWages" },
            { "AnnualLocalOtherTaxWithheld", "AnnualOtherLocalTaxWithheld" }
        };

        #endregion

        #region Public interface
        /// <summary>
        /// Virtual so derived node types can present different data; the lookup helpers above read
        /// through this method.
        /// </summary>
        public virtual Dictionary<string, object> GetData()
        {
            return Data;
        }
        #endregion

        #region Internal Protected Methods
        /// <summary>
        /// Uses the root of the given node's chain. A company root supplies the year of its
        /// ReportingDate; any other root falls back to the year before the current clock year.
        /// </summary>
        internal protected int GetReportingYear(XmlData childNode)
        {
            XmlData topParent = childNode;
            while (topParent.Parent != null)
            {
                topParent = topParent.Parent;
            }
            XmlCompanyData company = topParent as XmlCompanyData;
            if (company != null)
            {
                return company.ReportingDate.Year;
            }
            return DateTime.Now.AddYears(-1).Year;
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Consumes elements until this node's end tag. Each child constructor reads its own
        /// subtree with the same reader, so the loop resumes after it. A 1099 node is renamed, but
        /// its closing tag is still Form1099, hence the first exit test. An element with no
        /// attributes that is not a 1099 form name creates nothing; reading goes on into its
        /// content, so its attributed descendants land on this node.
        /// </summary>
        private void FillInfo(XmlReader reader)
        {
            if (!reader.IsEmptyElement)
            {
                while (reader.Read())
                {
                    if (reader.NodeType == XmlNodeType.Whitespace || reader.NodeType == XmlNodeType.Comment) continue;
                    if ((reader.Name == "Form1099" && reader.NodeType == XmlNodeType.EndElement && Name.StartsWith("Form")) || (reader.Name == this.Name && reader.NodeType == XmlNodeType.EndElement))
                        break;
                    else if (reader.NodeType == XmlNodeType.Element && reader.HasAttributes && reader.Name == "Amount")
                    {
                        // Amount elements become "Box12" plus their code, e.g. Code "DD" gives
                        // field "Box12DD", which is then typed by the usual AddData rules.
                        string key = "Box12" + reader["Code"];
                        string value = reader["Value"];
                        AddData(key, value);
                        continue;
                    }
                    else if (reader.NodeType == XmlNodeType.Element && reader.HasAttributes && (reader.Name == "InfoAmountT4" || reader.Name == "InfoAmountT4A" || reader.Name == "InfoAmountT5"))
                    {
                        // The code is appended to the element name, e.g. InfoAmountT4 with Code
                        // "40" gives "InfoAmountT440".
                        string key = reader.Name + reader["Code"];
                        string value = reader["Value"];
                        AddData(key, value);
                        continue;
                    }
                    else if (reader.NodeType == XmlNodeType.Element && reader.HasAttributes && ( reader.Name.Contains("rl1BoxO") || reader.Name.Contains("rl1AdditionalInfo")))
                    {
                        // The value goes under the element name and the code under the name plus
                        // "Code", which the NonNumericColumnContains rule then keeps as text.
                        string key = reader.Name;
                        string value = reader["Value"];
						string code = reader["Code"];
                        AddData(key, value);
                        AddData(key+"Code", code);						
                        continue;
                    }
                    else if (reader.NodeType == XmlNodeType.Element && reader.HasAttributes && reader.Name == "Box1099")
                    {
                        // Forms without an entry get a type that matches no mapping key, so all
                        // their boxes go through AddUnknown1099Box.
                        string type = null;
                        if (New1099TypeMapping.ContainsKey(this.Name) == false)
                            type = "Unknown1099Type";
                        else
                            type = New1099TypeMapping[this.Name];

                        string box = reader["Number"];
                        // Box keys carry the reporting year, so the same box number can map to
                        // different field names in different years.
                        int year = this.GetReportingYear(this);
                        // Lowercased to match the lowercased codes stored by
                        // PopulateTen99FormBoxesInfo; e.g. Number "1A" on a Form1099Misc node
                        // looks up ("1099-MISC", "1a", year).
                        TypeBoxCodeYearKey k = new TypeBoxCodeYearKey(type, box.ToLower(), year);

                        if (Ten99BoxCodeMapping.ContainsKey(k))
                        {
                            AdditionalFormBoxInfo info = Ten99BoxCodeMapping[k];
                            AddData(info.BoxName, reader["Value"]);                            
                        }
                        else
                        {
                            AddUnknown1099Box("Box1099Code" + k.BoxCode, reader["Value"], k);
                        }
                    }

                    // Any other attributed element with a Value, except EParameter, becomes a
                    // field of this node rather than a child.
                    if (reader.NodeType == XmlNodeType.Element && reader.HasAttributes && reader["Value"] != null && reader.Name != "EParameter")
                    {
                        string key = reader.Name;
                        string value = reader["Value"];
                        // Non-empty values of fields ending in PSDCode are also recorded in the
                        // company store before being added here.
                        if (string.IsNullOrEmpty(value) == false && key.EndsWith("PSDCode"))
                        {
                            this.StoreOnCompany("PSDCode", value);
                        }
                        AddData(key, value);
                    }
                    else if (reader.NodeType == XmlNodeType.Element && !reader.HasAttributes && New1099TypeMapping.ContainsKey(reader.Name))
                    {
                        if (Children.ContainsKey(reader.Name) == false)
                            Children.Add(reader.Name, new List<XmlData>());

                        string name = reader.Name;

                        var type = GetDerivedTypeByName(name);
                        ConstructorInfo con = type.GetConstructor(new Type[] { typeof(XmlReader), typeof(XmlData) });
                        Children[name].Add((XmlData)con.Invoke(new object[] { reader, this }));
                    }                    
                    else if (reader.NodeType == XmlNodeType.Element && reader.HasAttributes && reader.Name == "Form1099")
                    {
                            string type = reader["Type"];
                            string name = null;
                            if (Old1099TypeMapping.ContainsKey(type) == false)
                                name = "Form1099Old" + type;
                            else
                                name = Old1099TypeMapping[type];

                            if (Children.ContainsKey(name) == false)
                                Children.Add(name, new List<XmlData>());
                            ConstructorInfo con = GetDerivedTypeByName(name).GetConstructor(new Type[] { typeof(XmlReader), typeof(XmlData) });
                            Children[name].Add((XmlData)con.Invoke(new object[] { reader, this }));
                    }
                    else if (reader.NodeType == XmlNodeType.Element && reader.HasAttributes)
                    {
                        if (Children.ContainsKey(reader.Name) == false)
                            Children.Add(reader.Name, new List<XmlData>());
                        string name = reader.Name;
                        ConstructorInfo con = GetDerivedTypeByName(name).GetConstructor(new Type[] { typeof(XmlReader), typeof(XmlData) });
                        Children[name].Add((XmlData)con.Invoke(new object[] { reader, this }));
                    }
                }
            }
        }

        /// <summary>
        /// Handles box numbers with no mapping. For three form types in one hard-coded year,
        /// certain boxes are joined with single spaces into one text field, e.g. 1098-T boxes 20,
        /// 21 and 22 with "A", "B" and "C" give VendorName "A B C". These writes go straight to
        /// Data and skip AddData's typing. Any other box goes through AddData under "Box1099Code"
        /// plus its lowercase number.
        /// </summary>
        private void AddUnknown1099Box(string fieldName, string value, TypeBoxCodeYearKey key)
        {
            if (value == null)
                return;
          
            if (key.Type == "1098-T" && key.Year == 2014)
            {
                if (fieldName == "Box1099Code20" || fieldName == "Box1099Code21" || fieldName == "Box1099Code22")
                {
                    if (Data.ContainsKey("VendorName") == false)
                        Data["VendorName"] = "";
                    Data["VendorName"] = (Data["VendorName"]?.ToString() + " " + value).Trim();
                    return;
                }
            }
            else if (key.Type == "1099-S" && key.Year == 2014)
            {
                if (fieldName == "Box1099Code3a" || fieldName == "Box1099Code3b" || fieldName == "Box1099Code3c")
                {
                    if (Data.ContainsKey("AddressOrLegalDescription") == false)
                        Data["AddressOrLegalDescription"] = "";
                    Data["AddressOrLegalDescription"] = (Data["AddressOrLegalDescription"]?.ToString() + " " + value).Trim();
                    return;
                }
            }
            else if (key.Type == "1099-K" && key.Year == 2014)
            {
                if (fieldName == "Box1099Code12b")
                {
                    if (Data.ContainsKey("PSENameAndPhone") == false)
                        Data["PSENameAndPhone"] = "";
                    Data["PSENameAndPhone"] = (Data["PSENameAndPhone"]?.ToString() + " " + value).Trim();
                    return;
                }
            }
            AddData(fieldName, value);
        }

        /// <summary>
        /// Returns a new dictionary with dict1's entries followed by dict2's, so dict2 wins on a
        /// shared key; neither input is changed.
        /// </summary>
        public static Dictionary<string, object> CombineDictionaries(Dictionary<string, object> dict1, Dictionary<string, object> dict2)
        {
            Dictionary<string, object> combinedDict = new Dictionary<string, object>();
            foreach (var key in dict1.Keys)
            {
                combinedDict.Add(key, dict1[key]);
            }
            foreach (var key in dict2.Keys)
            {
                if (combinedDict.ContainsKey(key))
                    combinedDict[key] = dict2[key];
                else
                    combinedDict.Add(key, dict2[key]);
            }
            return combinedDict;
        }

        /// <summary>
        /// Prunes the tree in place. A child is removed when any of its keys has a search parameter
        /// of that name whose value text differs from the child's; the first parameter with that
        /// name decides. Children that survive are pruned the same way. Every parameter value
        /// compared must be non-null.
        /// </summary>
        public void RemoveAnyDataThatDoesntMatchSearchParameters(List<SearchParameter> searchParameters)
        {
            foreach (var key in Children.Keys.ToList())
            {
                // Removals are collected and applied after the loop, because a list can't be
                // changed while it is being enumerated.
                List<XmlData> dataToRemove = new List<XmlData>();
                foreach (var childXmlData in Children[key])
                {
                    bool doesntMatch = false;
                    foreach (string primaryKey in childXmlData.PrimaryKeys)
                    {
                        if (searchParameters.Any(s => s.Name == primaryKey) && searchParameters.Where(s => s.Name == primaryKey).First().Value.ToString() != childXmlData.Data[primaryKey].ToString())
                        {
                            doesntMatch = true;
                            break;
                        }
                    }
                    if (doesntMatch == true)
                        dataToRemove.Add(childXmlData);
                    else
                        childXmlData.RemoveAnyDataThatDoesntMatchSearchParameters(searchParameters);
                    
                }
                foreach (var dataTemp in dataToRemove)
                {
                    Children[key].Remove(dataTemp);
                }
            }
        }
        #endregion

        #region Conditional Logic Helper Methods
        /// <summary>
        /// Keeps only fields whose names are keys of utilizedData; the bool values are not read.
        /// Key fields always stay but don't count as use. Returns whether this node or any
        /// descendant kept a used field, and drops children that kept none.
        /// </summary>
        public bool RemoveUnutilizedData(Dictionary<string, bool> utilizedData)
        {
            List<string> keys = Data.Keys.ToList();
            bool didUseMyself = false;
            foreach (string key in keys) {
                if (!this.PrimaryKeys.Contains(key)) {
                    if (utilizedData.ContainsKey(key)) {
                        didUseMyself = true;
                    }
                    else {
                        Data.Remove(key);
                    }
                }
            }
            foreach (string childKey in Children.Keys.ToList()) {
                // The ToList copies let children be removed while iterating.
                foreach (XmlData child in Children[childKey].ToList()) {
                    bool didUseChild = child.RemoveUnutilizedData(utilizedData);
                    didUseMyself |= didUseChild;
                    if (!didUseChild) {
                        Children[childKey].Remove(child);
                    }
                }
            }
            return didUseMyself;
        }

        /// <summary>
        /// Filled once on first use.
        /// </summary>
        private static Dictionary<string, Type> derivedTypes = new Dictionary<string, Type>();
        /// <summary>
        /// Maps an element name to a node type; unknown names yield XmlData. Every mapped type
        /// needs a public (XmlReader, XmlData) constructor for FillInfo's reflection call.
        /// </summary>
        private static Type GetDerivedTypeByName(string name)
        {
            if (derivedTypes.Count == 0)
            {
                derivedTypes.Add("Company", typeof(XmlCompanyData));
                derivedTypes.Add("Employee", typeof(XmlEmployeeData));
                derivedTypes.Add("Vendor", typeof(XmlVendorData));
                derivedTypes.Add("Recipient", typeof(XmlRecipientData));
                derivedTypes.Add("CanadaT4", typeof(XmlCanadaData));
                derivedTypes.Add("CanadaT4A", typeof(XmlCanadaData));
                derivedTypes.Add("CanadaT5", typeof(XmlCanadaData));
                derivedTypes.Add("Liability", typeof(XmlLiabilityPaymentOrPaymentHistoryData));
                derivedTypes.Add("Payment", typeof(XmlLiabilityPaymentOrPaymentHistoryData));
                derivedTypes.Add("PaymentHistory", typeof(XmlLiabilityPaymentOrPaymentHistoryData));
                derivedTypes.Add("Company940StateCreditReduction", typeof(Xml940StateCreditReductionData));
                derivedTypes.Add("Company940ScheduleR", typeof(Xml940StateCreditReductionData));
                derivedTypes.Add("ScheduleB", typeof(Xml941ScheduleBData));
                derivedTypes.Add("Client", typeof(Xml941ScheduleRData));
                derivedTypes.Add("Company1094COtherALEMember", typeof(Xml1094COtherALEMemberData));
                derivedTypes.Add("Dependent", typeof(XmlDependentData));
                derivedTypes.Add("Worksite", typeof(XmlWorksiteData));
                derivedTypes.Add("WorkersCompensation", typeof(XmlWorkersCompensationData));
                derivedTypes.Add("Total", typeof(XmlTotalData));
                derivedTypes.Add("EncryptedField", typeof(XmlEncryptedFieldData));
                derivedTypes.Add("EParameter", typeof(XmlEParameterData));
                derivedTypes.Add("Form1099", typeof(XmlForm1099WithStateData));
                derivedTypes.Add("Form1099Misc", typeof(XmlForm1099MiscData));
                derivedTypes.Add("Form1099Nec", typeof(XmlForm1099NecData));
                derivedTypes.Add("Form1099Int", typeof(XmlForm1099IntData));
                derivedTypes.Add("Form1099Div", typeof(XmlForm1099DivData));
                derivedTypes.Add("Form1099K", typeof(XmlForm1099KData));
                derivedTypes.Add("Form1099Oid", typeof(XmlForm1099OIDData));
                derivedTypes.Add("Form1099Patr", typeof(XmlForm1099PATRData));
                derivedTypes.Add("Form1099R", typeof(XmlForm1099RData));
                derivedTypes.Add("FormW2G", typeof(XmlFormW2GData));
                derivedTypes.Add("Form1099S", typeof(XmlForm1099SData));
                derivedTypes.Add("Form1098C", typeof(XmlForm1098CData));
                derivedTypes.Add("Form1098E", typeof(XmlForm1098EData));
                derivedTypes.Add("Form1098T", typeof(XmlForm1098TData));
                derivedTypes.Add("Form1042S", typeof(XmlForm1042SData));
                derivedTypes.Add("Form1098", typeof(XmlForm1098Data));
                derivedTypes.Add("Form1099B", typeof(XmlForm1099BData));
                derivedTypes.Add("Form1099C", typeof(XmlForm1099CData));
                derivedTypes.Add("Form1099G", typeof(XmlForm1099WithStateData));
                derivedTypes.Add("Form5498", typeof(XmlForm1099WithStateData));
                derivedTypes.Add("LocalW2", typeof(XmlEmployeeLocalW2Data));
                derivedTypes.Add("LocalOther", typeof(XmlEmployeeLocalOther));
                derivedTypes.Add("Suta", typeof(XmlEmployeeSutaData));
                derivedTypes.Add("StateW2", typeof(XmlEmployeeStateW2Data));
                derivedTypes.Add("StateOther", typeof(XmlEmployeeStateOtherData));
            }
            if (derivedTypes.ContainsKey(name))
            {
                return derivedTypes[name];
            }
            return typeof(XmlData);
        }
        #endregion


        #region 1099
        #region Inner Classes
        /// <summary>
        /// Equality and hashing follow the "Type - Box" text, so two instances holding the same
        /// strings match in a dictionary.
        /// </summary>
        public class TypeBoxKey
        {
            public TypeBoxKey()
            {

            }
            public TypeBoxKey(string type, string box)
            {
                this.Type = type;
                this.Box = box;
            }
            public string Type { get; set; }
            public string Box { get; set; }
            public override string ToString()
            {
                return $"{Type} - {Box}";
            }
            public override int GetHashCode()
            {
                return this.ToString().GetHashCode();
            }
            public override bool Equals(object obj)
            {
                return (obj is TypeBoxKey && ((TypeBoxKey)obj).ToString() == this.ToString());
            }
        }

        /// <summary>
        /// Keyed by form label, the service's box code and year. Equality and hashing go through
        /// the rendered text, so its properties must not change while it sits in a dictionary.
        /// Codes are lowercased by the callers, not here.
        /// </summary>
        public class TypeTFCBoxCodeYearKey
        {
            public TypeTFCBoxCodeYearKey()
            {

            }
            public TypeTFCBoxCodeYearKey(string type, string tfcBoxCode, int year)
            {
                this.Type = type;
                this.TFCBoxCode = tfcBoxCode;
                this.Year = year;
            }
            public string Type { get; set; }
            public string TFCBoxCode { get; set; }
            public int Year { get; set; }
            public override string ToString()
            {
                return $"{Type} - {TFCBoxCode} - {Year}";
            }
            public override int GetHashCode()
            {
                return this.ToString().GetHashCode();
            }
            public override bool Equals(object obj)
            {
                return (obj is TypeTFCBoxCodeYearKey && ((TypeTFCBoxCodeYearKey)obj).ToString() == this.ToString());
            }
        }

        /// <summary>
        /// Same scheme as TypeTFCBoxCodeYearKey, but on the printed box number, e.g. ("1099-MISC",
        /// "1a", year) renders "1099-MISC - 1a - year".
        /// </summary>
        public class TypeBoxCodeYearKey
        {
            public TypeBoxCodeYearKey()
            {

            }
            public TypeBoxCodeYearKey(string type, string boxCode, int year)
            {
                this.Type = type;
                this.BoxCode = boxCode;
                this.Year = year;
            }
            public string Type { get; set; }
            public string BoxCode { get; set; }
            public int Year { get; set; }
            public override string ToString()
            {
                return $"{Type} - {BoxCode} - {Year}";
            }
            public override int GetHashCode()
            {
                return this.ToString().GetHashCode();
            }
            public override bool Equals(object obj)
            {
                return (obj is TypeBoxCodeYearKey && ((TypeBoxCodeYearKey)obj).ToString() == this.ToString());
            }
        }

        /// <summary>
        /// One box mapping entry: BoxName is the field name AddData stores under, and DataType is
        /// the .NET type name that decides typing; PopulateTen99FormBoxesInfo stores both codes
        /// lowercase.
        /// </summary>
        public class AdditionalFormBoxInfo
        {
            public AdditionalFormBoxInfo()
            {
            }

            public AdditionalFormBoxInfo(string boxName, string dataType, string boxCode, string tfcBoxCode)
            {
                this.BoxName = boxName;
                this.DataType = dataType;
                this.BoxCode = boxCode;
                this.TFCBoxCode = tfcBoxCode;
            }
            public string BoxName { get; set; }
            public string DataType { get; set; }
            public string BoxCode { get; set; }
            public string TFCBoxCode { get; set; }
            public override string ToString()
            {
                return $"{BoxName} - {DataType} - {BoxCode} - {TFCBoxCode}";
            }
        }
        #endregion
        #endregion
    }
}
