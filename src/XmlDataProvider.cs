/*
 * Loads payroll and information-return data from XML into XmlCompanyData objects and serves it
 * through the TotalMyselfDataProvider overrides as sequences of field dictionaries, filtered by
 * company, employee, state, local or form. Almost every query walks the companies list that the
 * constructors fill, and a null or empty filter argument means that value is not filtered. Two
 * employee queries cache their results per argument set, and a group of flags remembers which
 * 1099-family forms have fileable data. ConvertOldLocalsToEFPLocals and AlterForPaAct32 rewrite
 * employee locals in place, using mappings and PSD reporting data fetched through
 * EFPCommon.EFPWebService.Client, and then have every company rebuild its local caches. The Has...
 * and ...WithData properties summarize what the loaded data contains, partly from per-company
 * storage that AlterForPaAct32 also writes to.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Linq;
using Syvetix.EFP.EFPCommon.EFPWebServiceSpace;

namespace Syvetix.EFP
{
    /// <summary>
    /// Holds the parsed companies for the provider's lifetime. Every query is an iterator or a
    /// property getter, so the companies list must still be set when a result is enumerated, not
    /// only when the call is made.
    /// </summary>
    [Serializable]
    public class XmlDataProvider : TotalMyselfDataProvider, IDisposable
    {
        /// <summary>
        /// Companies in document order. The submitter queries take the first company whose
        /// IsSubmitter is true, so when more than one company is flagged, this order decides which
        /// one is used.
        /// </summary>
        private List<XmlCompanyData> companies;
        /// <summary>
        /// Maps company ID to employee ID to the HTML description snippets that AlterForPaAct32
        /// records for each local it examines. It is created on the first read of
        /// EmployeeGuessingLogicPerAct32Local.
        /// </summary>
        Dictionary<string, Dictionary<string, List<string>>> companyEmployeeAct32ChangeDescriptions;
        /// <summary>
        /// Distinct PA reporting jurisdictions that AlterForPaAct32 assigned to W-2 locals; the
        /// next field holds the same for locals of type XmlEmployeeLocalOther. Both are replaced
        /// with new empty lists at the start of each AlterForPaAct32 run.
        /// </summary>
        private List<string> _paLocalW2sReportingJurisdictions;
        private List<string> _paLocalOthersReportingJurisdictions;
        /// <summary>
        /// Results of EmployeeForLocal per set of company, employee, state, local and municipality
        /// arguments. An entry is filled on the first request for its key, and no method here
        /// clears it, so later edits to employee locals are not seen for keys already queried.
        /// </summary>
        private Dictionary<CompanyEmployeeStateLocalMuniKey, List<Dictionary<string, object>>> _employeeForLocalCache = null;
        /// <summary>
        /// Employee dictionaries from FederalEmployees per company ID, filled on the first request
        /// and then kept for the provider's lifetime.
        /// </summary>
        private Dictionary<CompanyKey, List<Dictionary<string, object>>> _federalEmployeesCache = null;
        /// <summary>
        /// Maps a local code to the code that replaces it; the IncorrectToCorrectLocalSpellings
        /// property builds it on first use.
        /// </summary>
        private Dictionary<string, string> _incorrectToCorrectLocalSpellings;
        /// <summary>
        /// _haveTraversedfor1099Data is tested by LookFor1099Data. Each flag after it records
        /// whether any vendor has a form of that type with HasDataForFiling, and LookFor1099Data
        /// only ever changes a flag from false to true.
        /// </summary>
        private bool _haveTraversedfor1099Data = false;
        private bool _hasAnnual1099MiscData = false;
        private bool _hasAnnual1099NecData = false;
        private bool _hasAnnual1099IntData = false;
        private bool _hasAnnual1099DivData = false;
        private bool _hasAnnual1099SData = false;
        private bool _hasAnnual1042SData = false;
        private bool _hasAnnual1098Data = false;
        private bool _hasAnnual1098CData = false;
        private bool _hasAnnual1098EData = false;
        private bool _hasAnnual1098TData = false;
        private bool _hasAnnual1099BData = false;
        private bool _hasAnnual1099CData = false;
        private bool _hasAnnual1099KData = false;
        private bool _hasAnnual1099OIDData = false;
        private bool _hasAnnual1099PATRData = false;
        private bool _hasAnnual1099RData = false;
        private bool _hasAnnualW2GData = false;

        /// <summary>
        /// Backs the four AdditionalWageBase overrides, which therefore always yield no rows.
        /// </summary>
        private IEnumerable<Dictionary<string, object>> EmptyData()
        {
            // The condition is false from the start, so the body never runs and the iterator ends
            // at once.
            for (int i = 0; i < 0; i++)
            {
                yield return new Dictionary<string, object>();
            }
        }

        /// <summary>
        /// Fields checked by EmployeeForState: a state row is returned only when at least one of
        /// these keys holds a decimal greater than zero.
        /// </summary>
        private List<string> stateFieldsThatNeedValues = new List<string>
        {
            "AnnualStateWages",
            "AnnualStateTaxWithheld",
            "QuarterlyStateWages",
            "QuarterlyStateTaxWithheld",
            "PeriodSutaWages",
            "QuarterlySutaWages",
            "AnnualSutaWages"
        };

        /// <summary>
        /// Reads the whole document with a forward-only reader and builds one XmlCompanyData for
        /// each non-empty Company element, in document order. Malformed XML throws an XmlException
        /// from Read, and then no provider is created.
        /// </summary>
        public XmlDataProvider(byte[] xmlFile)
        {
            companies = new List<XmlCompanyData>();
            using (MemoryStream stream = new MemoryStream(xmlFile))
            {
                using (XmlTextReader xmlReader = new XmlTextReader(stream))
                {
                    // With a null resolver the reader does not fetch external DTDs or entities
                    // that the document refers to.
                    xmlReader.XmlResolver = null;
                    while (xmlReader.Read())
                    {
                        // Only start tags are handed over, and self-closing Company elements are
                        // skipped. The name test is exact and includes any prefix. XmlCompanyData
                        // reads from the reader's current position, so the outer loop resumes from
                        // wherever that constructor leaves the reader.
                        if (xmlReader.Name == "Company" && xmlReader.NodeType == XmlNodeType.Element && !xmlReader.IsEmptyElement)
                        {
                            companies.Add(new XmlCompanyData(xmlReader));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Does the same parse as the byte-array constructor, reading from a file path instead of a
        /// buffer.
        /// </summary>
        public XmlDataProvider(string path)
        {
            // A missing file gives a plain Exception at once. A file that exists but cannot be
            // opened or parsed still throws from the reader.
            if (!File.Exists(path))
            {
                throw new Exception("XmlDataProvider constructor - source file does not exist");
            }

            companies = new List<XmlCompanyData>();
            using (XmlTextReader xmlReader = new XmlTextReader(path))
            {
                xmlReader.XmlResolver = null;
                while (xmlReader.Read())
                {
                    if (xmlReader.Name == "Company" && xmlReader.NodeType == XmlNodeType.Element && !xmlReader.IsEmptyElement)
                    {
                        companies.Add(new XmlCompanyData(xmlReader));
                    }
                }
            }
        }

        /// <summary>
        /// Wraps a list that is already built. The reference is stored as given, so later changes
        /// the caller makes to the list are seen by every query, and a null list makes those
        /// queries throw.
        /// </summary>
        public XmlDataProvider(List<XmlCompanyData> companies)
        {
            this.companies = companies;
        }

        /// <summary>
        /// Has each company drop the data that does not match the parameters. An empty list changes
        /// nothing, and a null list throws on Count.
        /// </summary>
        public void RemoveAnyDataThatDoesntMatchSearchParameters(List<SearchParameter> searchParameters)
        {
            if (searchParameters.Count > 0)
            {
                foreach (XmlCompanyData company in companies)
                {
                    company.RemoveAnyDataThatDoesntMatchSearchParameters(searchParameters);
                }
            }
        }
        
        

        /// <summary>
        /// Created empty on first read and filled only through
        /// AddEmployeeAct32GuessingLogicDescription. AlterForPaAct32 does not reset it, so a second
        /// run appends to the descriptions of the first.
        /// </summary>
        public Dictionary<string, Dictionary<string, List<string>>> EmployeeGuessingLogicPerAct32Local
        {
            get {
                if (this.companyEmployeeAct32ChangeDescriptions == null)
                {
                    this.companyEmployeeAct32ChangeDescriptions = new Dictionary<string, Dictionary<string, List<string>>>();
                }
                return this.companyEmployeeAct32ChangeDescriptions;
            }
        }
        /// <summary>
        /// Returns the live field, so callers see, and can change, what AlterForPaAct32 collected.
        /// AlterForPaAct32 puts a new list in place when it starts, so a reference taken before a
        /// run does not see that run's entries.
        /// </summary>
        public List<string> AllPALocalW2sToReport
        {
            get {
                if (_paLocalW2sReportingJurisdictions == null)
                {
                    _paLocalW2sReportingJurisdictions = new List<string>();
                }
                return _paLocalW2sReportingJurisdictions;
            }
        }

        /// <summary>
        /// Follows the same lifetime rules as AllPALocalW2sToReport, for locals of type
        /// XmlEmployeeLocalOther.
        /// </summary>
        public List<string> AllPALocalOthersToReport
        {
            get {
                if (_paLocalOthersReportingJurisdictions == null)
                {
                    _paLocalOthersReportingJurisdictions = new List<string>();
                }
                return _paLocalOthersReportingJurisdictions;
            }
        }
        /// <summary>
        /// Turns the list of used field names into a lookup and passes it to every company.
        /// Dictionary.Add throws ArgumentException if a name appears twice in utilizedData, and
        /// this happens before any company is changed.
        /// </summary>
        public void RemoveUnutilizedData(List<string> utilizedData)
        {
            Dictionary<string, bool> utilizedDataLookup = new Dictionary<string, bool>();
            foreach (string d in utilizedData)
            {
                utilizedDataLookup.Add(d, true);
            }
            foreach (XmlCompanyData comp in companies)
            {
                comp.RemoveUnutilizedData(utilizedDataLookup);
            }
        }

        /// <summary>
        /// Yields at most one dictionary, the data of the first company flagged as submitter. With
        /// no submitter the sequence is empty.
        /// </summary>
        public override IEnumerable<Dictionary<string, object>> Submitter
        {
            get
            {
                foreach (XmlCompanyData company in companies)
                {
                    if (company.IsSubmitter)
                    {
                        yield return company.GetData();
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Yields the state rows of the first submitter company only; companies after it are never
        /// examined.
        /// </summary>
        public override IEnumerable<Dictionary<string, object>> SubmitterForState(string state)
        {
            foreach (XmlCompanyData company in companies)
            {
                if (company.IsSubmitter)
                {
                    foreach (Dictionary<string, object> stateData in company.GetDataForState(state))
                    {
                        yield return stateData;
                    }
                    // Stops after the first submitter even when it had no rows for this state, so
                    // a later submitter is never used.
                    break;
                }
            }
        }

        /// <summary>
        /// Gives the same output as Submitter: the first submitter's company data, with no
        /// Canada-specific filtering here.
        /// </summary>
        public override IEnumerable<Dictionary<string, object>> SubmitterForCanada
        {
            get
            {
                foreach (XmlCompanyData company in companies)
                {
                    if (company.IsSubmitter)
                    {
                        yield return company.GetData();
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Yields one dictionary per company, in list order, with no filtering.
        /// </summary>
        public override IEnumerable<Dictionary<string, object>> Companies
        {
            get
            {
                foreach (XmlCompanyData company in companies)
                {
                    yield return company.GetData();
                }
            }
        }

        /// <summary>
        /// For each company, yields one merged dictionary per state row, made by combining the
        /// company fields with that row through XmlData.CombineDictionaries. A company with no rows
        /// for the state contributes nothing, unlike in Companies.
        /// </summary>
        public override IEnumerable<Dictionary<string, object>> CompaniesForState(string state)
        {
            foreach (XmlCompanyData company in companies)
            {
                foreach (Dictionary<string, object> stateData in company.GetDataForState(state))
                {
                    yield return XmlData.CombineDictionaries(company.GetData(), stateData);
                }
            }
        }

        /// <summary>
        /// Gives the same output as Companies.
        /// </summary>
        public override IEnumerable<Dictionary<string, object>> CompaniesForCanada
        {
            get
            {
                foreach (XmlCompanyData company in companies)
                {
                    yield return company.GetData();
                }
            }
        }

        /// <summary>
        /// Yields the local rows of the first submitter only. Like SubmitterForState, it stops
        /// after that company even when the company has no rows.
        /// </summary>
        public override IEnumerable<Dictionary<string, object>> SubmitterForLocal(string state, string localCode)
        {
            foreach (XmlCompanyData company in companies)
            {
                if (company.IsSubmitter)
                {
                    foreach (Dictionary<string, object> localData in company.GetDataForLocal(state, localCode))
                    {
                        yield return localData;
                    }
                    break;
                }
            }
        }

        /// <summary>
        /// Yields local rows from every company without merging in company fields, unlike
        /// CompaniesForState.
        /// </summary>
        public override IEnumerable<Dictionary<string, object>> CompaniesForLocal(string state, string localCode)
        {
            foreach (XmlCompanyData company in companies)
            {
                foreach (Dictionary<string, object> localData in company.GetDataForLocal(state, localCode))
                {
                    yield return localData;
                }
            }
        }

        /// <summary>
        /// Returns the employee local rows that match the arguments, computed once per distinct
        /// argument set. A null or empty companyID matches every company, a null employeeID scans
        /// every employee, and a null or empty state, localCode or municipalityCode skips that
        /// filter. Because this is an iterator, the cache is filled on the first MoveNext, not when
        /// the method is called.
        /// </summary>
        public override IEnumerable<Dictionary<string, object>> EmployeeForLocal(string companyID, string employeeID, string state, string localCode, string municipalityCode)
        {
            if (_employeeForLocalCache == null)
            {
                _employeeForLocalCache = new Dictionary<CompanyEmployeeStateLocalMuniKey, List<Dictionary<string, object>>>();
            }
            // The key holds all five arguments. Whether null and empty strings give equal keys
            // depends on CompanyEmployeeStateLocalMuniKey.
            CompanyEmployeeStateLocalMuniKey cacheKey = new CompanyEmployeeStateLocalMuniKey(companyID, employeeID, state, localCode, municipalityCode);
            
            if (!_employeeForLocalCache.ContainsKey(cacheKey))
            {
                _employeeForLocalCache[cacheKey] = new List<Dictionary<string, object>>();

                foreach (XmlCompanyData company in companies)
                {
                    if (companyID == null || companyID.Length == 0 || company.CompanyID == companyID)
                    {
                        List<XmlData> empsToLookThrough = new List<XmlData>();

                        // A null employee ID scans every employee of the company. Any non-null ID,
                        // empty included, looks up that single employee and filters again below,
                        // where a company without it gives nothing.
                        if (employeeID == null)
                        {
                            empsToLookThrough = company.Employees;
                        }
                        else
                        {
                            empsToLookThrough.Add(company.GetEmployee(employeeID));
                        }

                        foreach (XmlEmployeeData employee in empsToLookThrough)
                        {
                            if (employee != null && (employeeID == null || employeeID.Length == 0 || employee.EmployeeID == employeeID))
                            {
                                // GetDataForLocal already receives the filters; the checks below
                                // apply them again to each returned row, and a given value must be
                                // present under its key and equal as a string.
                                foreach (Dictionary<string, object> localData in employee.GetDataForLocal(state, localCode, municipalityCode))
                                {
                                    // When a state is given, a row without a State key is dropped.
                                    // A State value that is neither a string nor null makes the
                                    // cast throw InvalidCastException.
                                    if (string.IsNullOrEmpty(state) || (localData.ContainsKey("State") && (string)localData["State"] == state))
                                    {
                                        if (string.IsNullOrEmpty(localCode) || (localData.ContainsKey("LocalCode") && (string)localData["LocalCode"] == localCode))
                                        {
                                            if (string.IsNullOrEmpty(municipalityCode) || (localData.ContainsKey("MunicipalityCode") && (string)localData["MunicipalityCode"] == municipalityCode))
                                            {
                                                _employeeForLocalCache[cacheKey].Add(localData);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            // Replays the cached rows. Every call with these arguments gets the same dictionary
            // objects, so a caller that changes one changes it for later callers too.
            foreach (Dictionary<string, object> dict in _employeeForLocalCache[cacheKey])
            {
                yield return dict;
            }
        }

        /// <summary>
        /// Selects companies and employees the same way as EmployeeForLocal and adds a taxType
        /// filter, but keeps no cache, so the data is read again on every enumeration. Rows come
        /// from GetDataForLocalOther and are filtered again here, and a null or empty argument
        /// leaves that field unfiltered.
        /// </summary>
        public override IEnumerable<Dictionary<string, object>> EmployeeForLocalOther(string companyID, string employeeID, string state, string localCode, string municipalityCode, string taxType)
        {
                foreach (XmlCompanyData company in companies)
                {
                    if (companyID == null || companyID.Length == 0 || company.CompanyID == companyID)
                    {
                        List<XmlData> empsToLookThrough = new List<XmlData>();

                        if (employeeID == null)
                        {
                            empsToLookThrough = company.Employees;
                        }
                        else
                        {
                            empsToLookThrough.Add(company.GetEmployee(employeeID));
                        }

                        foreach (XmlEmployeeData employee in empsToLookThrough)
                        {
                            if (employee != null && (employeeID == null || employeeID.Length == 0 || employee.EmployeeID == employeeID))
                            {
                                foreach (Dictionary<string, object> localData in employee.GetDataForLocalOther(state, localCode, municipalityCode, taxType))
                                {
                                    bool stateLocalIsAllNull = state == null && localCode == null && municipalityCode == null && taxType == null;
                                    bool stateIsOnlyNotNull = state != null && localCode == null && municipalityCode == null
                                        && taxType == null && (localCode ?? "").Contains("State") && ((string)localData["State"]) == state;
                                    // Each given argument must match a present key of the row
                                    // exactly. For example, state "PA" with taxType "X" keeps only
                                    // rows whose State is "PA" and whose TaxType is "X".
                                    bool grabAccordingToParams = (string.IsNullOrEmpty(state) || (localData.ContainsKey("State") && (string)localData["State"] == state))
                                        && (string.IsNullOrEmpty(localCode) || (localData.ContainsKey("LocalCode") && (string)localData["LocalCode"] == localCode))
                                        && (string.IsNullOrEmpty(municipalityCode) || (localData.ContainsKey("MunicipalityCode") && (string)localData["MunicipalityCode"] == municipalityCode))
                                        && (string.IsNullOrEmpty(taxType) || (localData.ContainsKey("TaxType") && (string)localData["TaxType"] == taxType));
                                    if (stateLocalIsAllNull || stateIsOnlyNotNull || grabAccordingToParams)
                                    {
                                        yield return localData;
                                    }
                                }
                            }
                        }
                    }
                }
            }

        /// <summary>
        /// With a null employee ID, EmployeeForLocal scans every employee, and the result is cached
        /// under a key that holds a null employee.
        /// </summary>
        public override IEnumerable<Dictionary<string, object>> EmployeesForLocal(string companyID, string state, string localCode, string municipalityCode)
        {
            return EmployeeForLocal(companyID, null, state, localCode, municipalityCode);
        }

        /// <summary>
        /// A null employee ID selects every employee of the matching companies.
        /// </summary>
        public override IEnumerable<Dictionary<string, object>> EmployeesForLocalOther(string companyID, string state, string localCode, string municipalityCode, string taxType)
        {
            return EmployeeForLocalOther(companyID, null, state, localCode, municipalityCode, taxType);
        }

        /// <summary>
        /// Yields the data of every employee of each matching company, with no wage or state
        /// filtering, read again on each enumeration.
        /// </summary>
        public override IEnumerable<Dictionary<string, object>> Employees(string companyID)
        {
            foreach (XmlCompanyData company in companies)
            {
                if (companyID == null || companyID.Length == 0 || company.CompanyID == companyID)
                {
                    foreach (XmlEmployeeData employee in company.Employees)
                    {
                        yield return employee.GetData();
                    }
                }
            }
        }

        /// <summary>
        /// Yields the dependents of each matching employee. Here a null or empty employeeID matches
        /// every employee, and the employee list is scanned instead of looked up with GetEmployee.
        /// </summary>
        public override IEnumerable<Dictionary<string, object>> Dependents(string companyID, string employeeID)
        {
            foreach (XmlCompanyData company in companies)
            {
                if (companyID == null || companyID.Length == 0 || company.CompanyID == companyID)
                {
                    foreach (XmlEmployeeData employee in company.Employees)
                    {
                        if (employeeID == null || employeeID.Length == 0 || employee.EmployeeID == employeeID)
                        {
                            foreach (XmlDependentData dependent in employee.Dependents)
                            {
                                yield return dependent.GetData();
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Works like Employees but caches per company ID. The first enumeration copies each
        /// employee's GetData into a list that later calls replay, so data changed after that point
        /// is not reflected.
        /// </summary>
        public override IEnumerable<Dictionary<string, object>> FederalEmployees(string companyID)
        {
            if (_federalEmployeesCache == null)
            {
                _federalEmployeesCache = new Dictionary<CompanyKey, List<Dictionary<string, object>>>();
            }
            CompanyKey cacheKey = new CompanyKey(companyID);

            if (!_federalEmployeesCache.ContainsKey(cacheKey))
            {
                _federalEmployeesCache[cacheKey] = new List<Dictionary<string, object>>();
                foreach (XmlCompanyData company in companies)
                {
                    if (companyID == null || companyID.Length == 0 || company.CompanyID == companyID)
                    {
                        foreach (XmlEmployeeData employee in company.Employees)
                        {
                            _federalEmployeesCache[cacheKey].Add(employee.GetData());
                        }
                    }
                }
            }
            foreach (Dictionary<string, object> dict in _federalEmployeesCache[cacheKey])
            {
                yield return dict;
            }
        }

        /// <summary>
        /// Yields state rows for the matching employees. A row is kept only when its State matches
        /// (if a state is given) and at least one field in stateFieldsThatNeedValues holds a
        /// positive decimal. For example, AnnualStateWages 0 with QuarterlySutaWages 150 keeps the
        /// row, while a row whose fields are all zero, absent or non-decimal is left out.
        /// </summary>
        public override IEnumerable<Dictionary<string, object>> EmployeeForState(string companyID, string employeeID, string state)
        {
            foreach (XmlCompanyData company in companies)
            {
                if (companyID == null || companyID.Length == 0 || company.CompanyID == companyID)
                {
                    List<XmlData> empsToLookThrough = new List<XmlData>();

                    if( employeeID == null)
                    {
                        empsToLookThrough = company.Employees;
                    }
                    else
                    {
                        empsToLookThrough.Add(company.GetEmployee(employeeID));
                    }

                    foreach (XmlEmployeeData employee in empsToLookThrough)
                    {
                        if (employee != null && (employeeID == null || employeeID.Length == 0 || employee.EmployeeID == employeeID))
                        {
                            foreach (Dictionary<string, object> stateData in employee.GetDataForState(state))
                            {
                                if (state == null || state.Length == 0 || (stateData.ContainsKey("State") && (string)stateData["State"] == state))
                                {
                                    // Skip states with no money. This doesn't apply to the 941, but for the quarterly and annual when a state had no withheld money we don't want it in the irs
                                    // file but we do want it in the state file (among other things).
                                    foreach (string field in stateFieldsThatNeedValues)
                                    {
                                        if (stateData.ContainsKey(field) && stateData[field] is decimal && (decimal)stateData[field] > 0)
                                        {
                                            yield return stateData;
                                            // Stops checking fields once the row is returned, so a
                                            // row with several positive fields is yielded only
                                            // once.
                                            break;
                                        }
                                    }
                                }
                            }        
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Passes a null employee ID, which scans every employee of the matching companies.
        /// </summary>
        public override IEnumerable<Dictionary<string, object>> EmployeesForState(string companyID, string state)
        {
            return EmployeeForState(companyID, null, state);
        }

        /// <summary>
        /// Passes the widest DateTime range, so only jurisdiction, type and subtype narrow the
        /// result, as far as IsMatch applies the dates.
        /// </summary>
        public override IEnumerable<Dictionary<string, object>> Liabilities(string companyID, string jurisdiction, string type, string subType)
        {
            return LiabilitiesBetweenDates(companyID, jurisdiction, type, subType, DateTime.MinValue, DateTime.MaxValue);
        }

        /// <summary>
        /// Yields the liability rows of matching companies that IsMatch accepts for the filters and
        /// date range. IsMatch decides how empty filters and the range bounds are treated.
        /// </summary>
        public override IEnumerable<Dictionary<string, object>> LiabilitiesBetweenDates(string companyID, string jurisdiction, string type, string subType, DateTime start, DateTime end)
        {
            foreach (XmlCompanyData company in companies)
            {
                if (companyID == null || companyID.Length == 0 || company.CompanyID == companyID)
                {
                    foreach (XmlLiabilityPaymentOrPaymentHistoryData liability in company.Liabilities)
                    {
                        if (liability.IsMatch(jurisdiction, type, subType, start, end))
                        {
                            yield return liability.GetData();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Lists payments over the full date range; the matching rules are those of
        /// PaymentsBetweenDates.
        /// </summary>
        public override IEnumerable<Dictionary<string, object>> Payments(string companyID, string jurisdiction, string type, string subType)
        {
            return PaymentsBetweenDates(companyID, jurisdiction, type, subType, DateTime.MinValue, DateTime.MaxValue);
        }

        /// <summary>
        /// Does the same scan as LiabilitiesBetweenDates over each company's Payments list.
        /// </summary>
        public override IEnumerable<Dictionary<string, object>> PaymentsBetweenDates(string companyID, string jurisdiction, string type, string subType, DateTime start, DateTime end)
        {
            foreach (XmlCompanyData company in companies)
            {
                if (companyID == null || companyID.Length == 0 || company.CompanyID == companyID)
                {
                    foreach (XmlLiabilityPaymentOrPaymentHistoryData payment in company.Payments)
                    {
                        if (payment.IsMatch(jurisdiction, type, subType, start, end))
                        {
                            yield return payment.GetData();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Lists payment histories over the full date range.
        /// </summary>
        public override IEnumerable<Dictionary<string, object>> PaymentHistories(string companyID, string jurisdiction, string type, string subType)
        {
            return PaymentHistoriesBetweenDates(companyID, jurisdiction, type, subType, DateTime.MinValue, DateTime.MaxValue);
        }

        /// <summary>
        /// Does the same scan as LiabilitiesBetweenDates over each company's PaymentHistories list.
        /// </summary>
        public override IEnumerable<Dictionary<string, object>> PaymentHistoriesBetweenDates(string companyID, string jurisdiction, string type, string subType, DateTime start, DateTime end)
        {
            foreach (XmlCompanyData company in companies)
            {
                if (companyID == null || companyID.Length == 0 || company.CompanyID == companyID)
                {
                    foreach (XmlLiabilityPaymentOrPaymentHistoryData paymentHistory in company.PaymentHistories)
                    {
                        if (paymentHistory.IsMatch(jurisdiction, type, subType, start, end))
                        {
                            yield return paymentHistory.GetData();
                        }
                    }
                }
            }
        }
        
        /// <summary>
        /// Yields the rows from each matching company's Company940StateCreditReductions, in company
        /// order.
        /// </summary>
        public override IEnumerable<Dictionary<string, object>> Company940StateCreditReductions(string companyID)
        {
            foreach (XmlCompanyData company in companies)
            {
                if (companyID == null || companyID.Length == 0 || company.CompanyID == companyID)
                {
                    foreach (Xml940StateCreditReductionData creditReduction in company.Company940StateCreditReductions) 
                    {
                        yield return creditReduction.GetData();
                    }
                }
            }
        }
        /// <summary>
        /// Yields the rows from each matching company's Company940ScheduleRs list.
        /// </summary>
        public override IEnumerable<Dictionary<string, object>> Company940ScheduleRs(string companyID)
        {
            foreach (XmlCompanyData company in companies)
            {
                if (companyID == null || companyID.Length == 0 || company.CompanyID == companyID)
                {
                    foreach (Xml940StateCreditReductionData scheduleR in company.Company940ScheduleRs)
                    {
                        yield return scheduleR.GetData();
                    }
                }
            }
        }

        /// <summary>
        /// Yields the rows from each matching company's Company941ScheduleRs list.
        /// </summary>
        public override IEnumerable<Dictionary<string, object>> Company941ScheduleRs(string companyID)
        {
            foreach (XmlCompanyData company in companies)
            {
                if (companyID == null || companyID.Length == 0 || company.CompanyID == companyID)
                {
                    if (companyID == null || companyID.Length == 0 || company.CompanyID == companyID)
                    {
                        foreach (Xml941ScheduleRData scheduleR in company.Company941ScheduleRs)
                        {
                            yield return scheduleR.GetData();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Yields the 1094-C other ALE member rows of each matching company.
        /// </summary>
        public override IEnumerable<Dictionary<string, object>> Company1094COtherALEMembers(string companyID)
        {
            foreach (XmlCompanyData company in companies)
            {
                if (companyID == null || companyID.Length == 0 || company.CompanyID == companyID)
                {
                    foreach (Xml1094COtherALEMemberData otherALEMemberData in company.Company1094COtherALEMembers)
                    {
                        yield return otherALEMemberData.GetData();
                    }
                }
            }
        }

        /// <summary>
        /// Yields the worksite rows of each matching company. AlterForPaAct32 can add worksites to
        /// these lists, so results read after that run include the created ones.
        /// </summary>
        public override IEnumerable<Dictionary<string, object>> Worksites(string companyID)
        {
            foreach (XmlCompanyData company in companies)
            {
                if (companyID == null || companyID.Length == 0 || company.CompanyID == companyID)
                {
                    foreach (XmlWorksiteData worksite in company.Worksites)
                    {
                        yield return worksite.GetData();
                    }
                }
            }
        }

        /// <summary>
        /// Yields the workers' compensation rows of each matching company.
        /// </summary>
        public override IEnumerable<Dictionary<string, object>> WorkersCompensations(string companyID)
        {
            foreach (XmlCompanyData company in companies)
            {
                if (companyID == null || companyID.Length == 0 || company.CompanyID == companyID)
                {
                    foreach (XmlWorkersCompensationData workersCompensation in company.WorkersCompensations)
                    { 
                        yield return workersCompensation.GetData();
                    }
                }
            }
        }

        /// <summary>
        /// Yields all override total rows of the matching companies, whatever their state.
        /// </summary>
        public override IEnumerable<Dictionary<string, object>> OverrideTotals(string companyID)
        {
            foreach (XmlCompanyData company in companies)
            {
                if (companyID == null || companyID.Length == 0 || company.CompanyID == companyID)
                {
                    foreach (XmlTotalData total in company.Totals)
                    {
                        yield return total.GetData();
                    }
                }
            }
        }

        /// <summary>
        /// Narrows the override totals by XmlTotalData.State. A null or empty state keeps every
        /// row, and the result is then the same as OverrideTotals.
        /// </summary>
        public override IEnumerable<Dictionary<string, object>> OverrideTotalsForState(string companyID, string state)
        {
            foreach (XmlCompanyData company in companies)
            {
                if (companyID == null || companyID.Length == 0 || company.CompanyID == companyID)
                {
                    foreach (XmlTotalData total in company.Totals)
                    {
                        if (state == null || state.Length == 0 || total.State == state)
                        {
                            yield return total.GetData();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Yields the encrypted-field rows of every company; there is no company filter.
        /// </summary>
        public override IEnumerable<Dictionary<string, object>> EncryptedFields
        {
            get
            {
                foreach (XmlCompanyData company in companies)
                {
                    foreach (XmlEncryptedFieldData encryptedField in company.EncryptedFields)
                    {
                        yield return encryptedField.GetData();
                    }
                }
            }
        }

        /// <summary>
        /// Yields the EParameter rows of every company, also with no company filter.
        /// </summary>
        public override IEnumerable<Dictionary<string, object>> EParameters
        {
            get
            {
                foreach (XmlCompanyData company in companies)
                {
                    foreach (XmlEParameterData eParameter in company.EParameters)
                    {
                        yield return eParameter.GetData();
                    }
                }
            }
        }

        /// <summary>
        /// Yields the vendor rows of each matching company.
        /// </summary>
        public override IEnumerable<Dictionary<string, object>> Vendors(string companyID)
        {
            foreach (XmlCompanyData company in companies)
            {
                if (companyID == null || companyID.Length == 0 || company.CompanyID == companyID)
                {
                    foreach (XmlVendorData vendor in company.Vendors)
                    {
                        yield return vendor.GetData();
                    }
                }
            }
        }

        /// <summary>
        /// Yields Form 1099-MISC rows from every vendor of the matching companies, narrowed to
        /// data.State when a state is given. The other Vendor1099 methods that take a state follow
        /// this same pattern over their own vendor lists.
        /// </summary>
        public override IEnumerable<Dictionary<string, object>> Vendor1099Miscs(string companyID, string state)
        {
            foreach (XmlCompanyData company in companies)
            {
                if (companyID == null || companyID.Length == 0 || company.CompanyID == companyID)
                {
                    foreach (XmlVendorData vendor in company.Vendors)
                    {
                        foreach (XmlForm1099MiscData data in vendor.Form1099Misc)
                        {
                            if (state == null || state.Length == 0 || state == data.State)
                            {
                                yield return data.GetData();
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Applies the same pattern to each vendor's Form1099Nec list.
        /// </summary>
        public override IEnumerable<Dictionary<string, object>> Vendor1099Necs(string companyID, string state)
        {
            foreach (XmlCompanyData company in companies)
            {
                if (companyID == null || companyID.Length == 0 || company.CompanyID == companyID)
                {
                    foreach (XmlVendorData vendor in company.Vendors)
                    {
                        foreach (XmlForm1099NecData data in vendor.Form1099Nec)
                        {
                            if (state == null || state.Length == 0 || state == data.State)
                            {
                                yield return data.GetData();
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The Div, Int, OID, PATR, K, R, B and W-2G methods read their rows as
        /// XmlForm1099WithStateData, which supplies the State used by the filter.
        /// </summary>
        public override IEnumerable<Dictionary<string, object>> Vendor1099Divs(string companyID, string state)
        {
            foreach (XmlCompanyData company in companies)
            {
                if (companyID == null || companyID.Length == 0 || company.CompanyID == companyID)
                {
                    foreach (XmlVendorData vendor in company.Vendors)
                    {
                        foreach (XmlForm1099WithStateData data in vendor.Form1099Div)
                        {
                            if (state == null || state.Length == 0 || state == data.State)
                            {
                                yield return data.GetData();
                            }
                        }
                    }
                }
            }
        }

        public override IEnumerable<Dictionary<string, object>> Vendor1099Ints(string companyID, string state)
        {
            foreach (XmlCompanyData company in companies)
            {
                if (companyID == null || companyID.Length == 0 || company.CompanyID == companyID)
                {
                    foreach (XmlVendorData vendor in company.Vendors)
                    {
                        foreach (XmlForm1099WithStateData data in vendor.Form1099Int)
                        {
                            if (state == null || state.Length == 0 || state == data.State)
                            {
                                yield return data.GetData();
                            }
                        }
                    }
                }
            }
        }

        public override IEnumerable<Dictionary<string, object>> Vendor1099Oids(string companyID, string state)
        {
            foreach (XmlCompanyData company in companies)
            {
                if (companyID == null || companyID.Length == 0 || company.CompanyID == companyID)
                {
                    foreach (XmlVendorData vendor in company.Vendors)
                    {
                        foreach (XmlForm1099WithStateData data in vendor.Form1099OID)
                        {
                            if (state == null || state.Length == 0 || state == data.State)
                            {
                                yield return data.GetData();
                            }
                        }
                    }
                }
            }
        }

        public override IEnumerable<Dictionary<string, object>> Vendor1099Patrs(string companyID, string state)
        {
            foreach (XmlCompanyData company in companies)
            {
                if (companyID == null || companyID.Length == 0 || company.CompanyID == companyID)
                {
                    foreach (XmlVendorData vendor in company.Vendors)
                    {
                        foreach (XmlForm1099WithStateData data in vendor.Form1099PATR)
                        {
                            if (state == null || state.Length == 0 || state == data.State)
                            {
                                yield return data.GetData();
                            }
                        }
                    }
                }
            }
        }

        public override IEnumerable<Dictionary<string, object>> Vendor1099Ks(string companyID, string state)
        {
            foreach (XmlCompanyData company in companies)
            {
                if (companyID == null || companyID.Length == 0 || company.CompanyID == companyID)
                {
                    foreach (XmlVendorData vendor in company.Vendors)
                    {
                        foreach (XmlForm1099WithStateData data in vendor.Form1099K)
                        {
                            if (state == null || state.Length == 0 || state == data.State)
                            {
                                yield return data.GetData();
                            }
                        }
                    }
                }
            }
        }

        public override IEnumerable<Dictionary<string, object>> Vendor1099Rs(string companyID, string state)
        {
            foreach (XmlCompanyData company in companies)
            {
                if (companyID == null || companyID.Length == 0 || company.CompanyID == companyID)
                {
                    foreach (XmlVendorData vendor in company.Vendors)
                    {
                        foreach (XmlForm1099WithStateData data in vendor.Form1099R)
                        {
                            if (state == null || state.Length == 0 || state == data.State)
                            {
                                yield return data.GetData();
                            }
                        }
                    }
                }
            }
        }

        public override IEnumerable<Dictionary<string, object>> Vendor1099Bs(string companyID, string state)
        {
            foreach (XmlCompanyData company in companies)
            {
                if (companyID == null || companyID.Length == 0 || company.CompanyID == companyID)
                {
                    foreach (XmlVendorData vendor in company.Vendors)
                    {
                        foreach (XmlForm1099WithStateData data in vendor.Form1099B)
                        {
                            if (state == null || state.Length == 0 || state == data.State)
                            {
                                yield return data.GetData();
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// W-2G rows come from FormW2G through the same state-aware type as the 1099 lists above.
        /// </summary>
        public override IEnumerable<Dictionary<string, object>> VendorW2Gs(string companyID, string state)
        {
            foreach (XmlCompanyData company in companies)
            {
                if (companyID == null || companyID.Length == 0 || company.CompanyID == companyID)
                {
                    foreach (XmlVendorData vendor in company.Vendors)
                    {
                        foreach (XmlForm1099WithStateData data in vendor.FormW2G)
                        {
                            if (state == null || state.Length == 0 || state == data.State)
                            {
                                yield return data.GetData();
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Yields Form 1099-S rows with no state filter. The 1099-C and 1098-family methods below
        /// use the same company and vendor scan.
        /// </summary>
        public override IEnumerable<Dictionary<string, object>> Vendor1099Ss(string companyID)
        {
            foreach (XmlCompanyData company in companies)
            {
                if (companyID == null || companyID.Length == 0 || company.CompanyID == companyID)
                {
                    foreach (XmlVendorData vendor in company.Vendors)
                    {
                        foreach (XmlData data in vendor.Form1099S)
                        {
                            yield return data.GetData();
                        }
                    }
                }
            }
        }

        public override IEnumerable<Dictionary<string, object>> Vendor1099Cs(string companyID)
        {
            foreach (XmlCompanyData company in companies)
            {
                if (companyID == null || companyID.Length == 0 || company.CompanyID == companyID)
                {
                    foreach (XmlVendorData vendor in company.Vendors)
                    {
                        foreach (XmlData data in vendor.Form1099C)
                        {
                            yield return data.GetData();
                        }
                    }
                }
            }
        }

        public override IEnumerable<Dictionary<string, object>> Vendor1098s(string companyID)
        {
            foreach (XmlCompanyData company in companies)
            {
                if (companyID == null || companyID.Length == 0 || company.CompanyID == companyID)
                {
                    foreach (XmlVendorData vendor in company.Vendors)
                    {
                        foreach (XmlData data in vendor.Form1098)
                        {
                            yield return data.GetData();
                        }
                    }
                }
            }
        }

        public override IEnumerable<Dictionary<string, object>> Vendor1098Cs(string companyID)
        {
            foreach (XmlCompanyData company in companies)
            {
                if (companyID == null || companyID.Length == 0 || company.CompanyID == companyID)
                {
                    foreach (XmlVendorData vendor in company.Vendors)
                    {
                        foreach (XmlData data in vendor.Form1098C)
                        {
                            yield return data.GetData();
                        }
                    }
                }
            }
        }

        public override IEnumerable<Dictionary<string, object>> Vendor1098Es(string companyID)
        {
            foreach (XmlCompanyData company in companies)
            {
                if (companyID == null || companyID.Length == 0 || company.CompanyID == companyID)
                {
                    foreach (XmlVendorData vendor in company.Vendors)
                    {
                        foreach (XmlData data in vendor.Form1098E)
                        {
                            yield return data.GetData();
                        }
                    }
                }
            }
        }

        public override IEnumerable<Dictionary<string, object>> Vendor1098Ts(string companyID)
        {
            foreach (XmlCompanyData company in companies)
            {
                if (companyID == null || companyID.Length == 0 || company.CompanyID == companyID)
                {
                    foreach (XmlVendorData vendor in company.Vendors)
                    {
                        foreach (XmlData data in vendor.Form1098T)
                        {
                            yield return data.GetData();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Yields the recipient rows of each matching company.
        /// </summary>
        public override IEnumerable<Dictionary<string, object>> Recipients(string companyID)
        {
            foreach (XmlCompanyData company in companies)
            {
                if (companyID == null || companyID.Length == 0 || company.CompanyID == companyID)
                {
                    foreach (XmlRecipientData recipient in company.Recipients)
                    {
                        yield return recipient.GetData();
                    }
                }
            }
        }

        /// <summary>
        /// Yields T4 rows from every recipient of the matching companies, without the recipient
        /// fields merged in, unlike RecipientRL1s.
        /// </summary>
        public override IEnumerable<Dictionary<string, object>> RecipientT4s(string companyID)
        {
            foreach (XmlCompanyData company in companies)
            {
                if (companyID == null || companyID.Length == 0 || company.CompanyID == companyID)
                {
                    foreach (XmlRecipientData recipient in company.Recipients)
                    {
                        foreach (XmlCanadaData canadaData in recipient.CanadaT4s)
                        {
                            yield return canadaData.GetData();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Yields T4A rows with the same scan as RecipientT4s.
        /// </summary>
        public override IEnumerable<Dictionary<string, object>> RecipientT4As(string companyID)
        {
            foreach (XmlCompanyData company in companies)
            {
                if (companyID == null || companyID.Length == 0 || company.CompanyID == companyID)
                {
                    foreach (XmlRecipientData recipient in company.Recipients)
                    {
                        foreach (XmlCanadaData canadaData in recipient.CanadaT4As)
                        {
                            yield return canadaData.GetData();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Yields T5 rows with the same scan as RecipientT4s.
        /// </summary>
        public override IEnumerable<Dictionary<string, object>> RecipientT5s(string companyID)
        {
            foreach (XmlCompanyData company in companies)
            {
                if (companyID == null || companyID.Length == 0 || company.CompanyID == companyID)
                {
                    foreach (XmlRecipientData recipient in company.Recipients)
                    {
                        foreach (XmlCanadaData canadaData in recipient.CanadaT5s)
                        {
                            yield return canadaData.GetData();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Yields one combined dictionary per RL1 of each recipient: the recipient's fields first,
        /// then T4 fields for keys not yet present, then that RL1's fields for keys still absent.
        /// Earlier sources win on key clashes, so an RL1 key equal to a recipient or T4 key keeps
        /// the recipient or T4 value. A recipient with no RL1s yields nothing.
        /// </summary>
        public override IEnumerable<Dictionary<string, object>> RecipientRL1s(string companyID)
        {
            foreach (XmlCompanyData company in companies)
            {
                if (companyID == null || companyID.Length == 0 || company.CompanyID == companyID)
                {
                    foreach (XmlRecipientData recipient in company.Recipients)
                    {
                        // Built fresh for each recipient. The same instance is yielded for every
                        // RL1 of that recipient.
                        Dictionary<string, object> allData = new Dictionary<string, object>();
                        foreach (KeyValuePair<string, object> recipientDictionaryKVP in recipient.GetData())
                        {
                            if (!allData.ContainsKey(recipientDictionaryKVP.Key))
                            {
                                allData.Add(recipientDictionaryKVP.Key, recipientDictionaryKVP.Value);
                            }
                        }
                        // Across several T4s, the first T4 that supplies a key wins.
                        foreach (XmlData t4Data in recipient.CanadaT4s)
                        {
                            foreach (KeyValuePair<string, object> t4DictionaryKVP in t4Data.GetData())
                            {
                                if (!allData.ContainsKey(t4DictionaryKVP.Key))
                                {
                                    allData.Add(t4DictionaryKVP.Key, t4DictionaryKVP.Value);
                                }
                            }
                        }
                        // Tracks the keys this RL1 added so they can be taken out again before the
                        // next RL1.
                        Dictionary<string, object> rl1Data = new Dictionary<string, object>();
                        foreach (XmlData rl1XmlData in recipient.CanadaRL1s)
                        {
                            foreach (KeyValuePair<string, object> rl1DictionaryKVP in rl1XmlData.GetData())
                            {
                                if (!allData.ContainsKey(rl1DictionaryKVP.Key) && !rl1Data.ContainsKey(rl1DictionaryKVP.Key))
                                {
                                    rl1Data.Add(rl1DictionaryKVP.Key, rl1DictionaryKVP.Value);
                                }
                            }
                            foreach (KeyValuePair<string, object> rl1DictionaryKVP in rl1Data)
                            {
                                if (!allData.ContainsKey(rl1DictionaryKVP.Key))
                                {
                                    allData.Add(rl1DictionaryKVP.Key, rl1DictionaryKVP.Value);
                                }
                            }
                            // The caller receives allData itself, not a copy, and the RL1 keys are
                            // removed once it asks for the next item. A caller that keeps the
                            // dictionary must copy it first. For example, recipient {Name}, T4
                            // {Box14} and RL1s {BoxA=1} then {BoxA=2} yield {Name, Box14, BoxA=1}
                            // and then the same object holding BoxA=2.
                            yield return allData;
                            foreach (KeyValuePair<string, object> rl1DictionaryKVP in rl1Data)
                            {
                                allData.Remove(rl1DictionaryKVP.Key);
                            }
                            // Cleared so that this RL1's keys do not block the next RL1's keys.
                            rl1Data.Clear();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Does nothing when a submission ends; there is nothing to release or record.
        /// </summary>
        public override void SubmissionCompleted()
        {
        }
        
        /// <summary>
        /// Builds a list of five fixed PSDReportingInfo entries with hard-coded codes,
        /// jurisdictions, names and rates. They have the same type that GetPSDReportingInfos
        /// returns.
        /// </summary>
        private List<PSDReportingInfo> GetPSDInfosForTesting()
        {
            List<PSDReportingInfo> returnList = new List<PSDReportingInfo>();

            PSDReportingInfo info1 = new PSDReportingInfo();
            info1.PSDCode = "550101";
            info1.ReportingJurisdiction = "US-PA-SnyderCollection";
            info1.ResidentJurisdiction = "US-PA-MiddWest/Adams";
            info1.ResidentName = "Midd West School District / Adams Township (Snyder County) Total EIT";
            info1.ResidentTaxRate = .023m;
            info1.NonResidentJurisdiction = "US-PA-Adams(SnyderCounty)";
            info1.NonResidentName = "Adams Township (Snyder County) NR EIT";
            info1.NonResidentTaxRate = .005m;
            returnList.Add(info1);

            PSDReportingInfo info2 = new PSDReportingInfo();
            info2.PSDCode = "631401";
            info2.ReportingJurisdiction = "US-PA-WashingtonCollection";
            info2.ResidentJurisdiction = "US-PA-Washington/EastWshngtn";
            info2.ResidentName = "Washington School District / East Washington Boro (Washington County) Total EIT";
            info2.ResidentTaxRate = .01m;
            info2.NonResidentJurisdiction = "US-PA-EastWshngtn(WshngtnCounty)";
            info2.NonResidentName = "East Washington Boro (Washington County) NR EIT";
            info2.NonResidentTaxRate = .005m;
            returnList.Add(info2);

            PSDReportingInfo info3 = new PSDReportingInfo();
            info3.PSDCode = "631402";
            info3.ReportingJurisdiction = "US-PA-WashingtonCollection";
            info3.ResidentJurisdiction = "US-PA-Washington/Washington";
            info3.ResidentName = "Washington School District / Washington City (Washington County) Total EIT";
            info3.ResidentTaxRate = .01635m;
            info3.NonResidentJurisdiction = "US-PA-WashingtonCity(WashingtonCounty)";
            info3.NonResidentName = "Washington City (Washington County) NR EIT";
            info3.NonResidentTaxRate = .01635m;
            returnList.Add(info3);

            PSDReportingInfo info4 = new PSDReportingInfo();
            info4.PSDCode = "650707";
            info4.ReportingJurisdiction = "US-PA-WestmorelandCollection";
            info4.ResidentJurisdiction = "US-PA-Hempfield/Youngwood";
            info4.ResidentName = "Hempfield Area School District / Youngwood Boro (Westmoreland County) Total EIT";
            info4.ResidentTaxRate = .01m;
            info4.NonResidentJurisdiction = "US-PA-Youngwood(WstmrlndCounty)";
            info4.NonResidentName = "Youngwood Boro (Westmoreland County) NR EIT";
            info4.NonResidentTaxRate = .01m;
            returnList.Add(info4);

            PSDReportingInfo info5 = new PSDReportingInfo();
            info5.PSDCode = "671401";
            info5.ReportingJurisdiction = "US-PA-YorkCollection";
            info5.ResidentJurisdiction = "US-PA-YorkCity/York";
            info5.ResidentName = "York City School District / York City (York County) Total EIT";
            info5.ResidentTaxRate = .01m;
            info5.NonResidentJurisdiction = "US-PA-YorkCity(YorkCounty)";
            info5.NonResidentName = "York City (York County) NR EIT";
            info5.NonResidentTaxRate = .01m;
            returnList.Add(info5);

            return returnList;
        }

        /// <summary>
        /// Maps a local code to the code that replaces it in ConvertOldLocalsToEFPLocals. It is
        /// built once on first access and then kept.
        /// </summary>
        private Dictionary<string, string> IncorrectToCorrectLocalSpellings
        {
            get
            {
                if (this._incorrectToCorrectLocalSpellings == null)
                {
                    this._incorrectToCorrectLocalSpellings = new Dictionary<string, string>();
                    // The key is the code looked for on employee locals, and the value is written
                    // over it.
                    this._incorrectToCorrectLocalSpellings.Add("US-MI-Detroit", "US-MI-Detriot");  
                }
                return this._incorrectToCorrectLocalSpellings;
            }
        }

        /// <summary>
        /// Rewrites employee locals in two passes. The first pass handles codes listed in
        /// IncorrectToCorrectLocalSpellings. The second handles any local whose code lacks the
        /// "US-" prefix, using a mapping fetched once from the web service for all distinct local
        /// and municipality pairs. The service is called only when at least one such local exists,
        /// and companies rebuild their local caches when anything may have changed.
        /// </summary>
        public void ConvertOldLocalsToEFPLocals()
        {
            List<LocalMuni> localCodesToConvert = new List<LocalMuni>();
            bool rebuildLocalCaches = false;
            foreach (XmlCompanyData company in companies)
            {
                foreach (XmlData d in company.Employees)
                {
                    XmlEmployeeData emp = (XmlEmployeeData)d;

                    // For each listed key, only the first local of the employee with that exact
                    // code is rewritten; a second local with the same code keeps it.
                    this.IncorrectToCorrectLocalSpellings.Keys.ToList().ForEach((l) =>
                    {
                        XmlEmployeeLocalData incorrectSpellingLocal = emp.EmployeeLocals.Where(el => el.LocalCode == l).FirstOrDefault();
                        if (incorrectSpellingLocal != null)
                        {
                            incorrectSpellingLocal.LocalCode = this.IncorrectToCorrectLocalSpellings[l];
                            // Any rewrite forces the cache rebuild at the end, even when no
                            // old-style locals are found.
                            rebuildLocalCaches = true;
                        }
                    });

                    if (emp != null && emp.EmployeeLocals != null && emp.EmployeeLocals.Where(e => !e.LocalCode.StartsWith("US-")).ToList().Count() > 0)
                    {
                        // Once an employee has any old-style local, all of that employee's locals
                        // are collected. Contains compares LocalMuni values, and the list is
                        // deduplicated again below.
                        localCodesToConvert.AddRange(emp.EmployeeLocals.Select(e =>
                            new LocalMuni { LocalCode = e.LocalCode, MunicipalityCode = e.MunicipalityCode }).Where(lc => !localCodesToConvert.Contains(lc)));
                    }
                }
            }

            // Removes duplicates by comparing LocalCode and MunicipalityCode directly and keeping
            // the first occurrence, so the service receives each pair once.
            List<LocalMuni> filteredlocalCodesToConvert = new List<LocalMuni>();
            foreach (LocalMuni locMuni in localCodesToConvert)
            {
                if (filteredlocalCodesToConvert.Where(l => l.LocalCode == locMuni.LocalCode && l.MunicipalityCode == locMuni.MunicipalityCode).FirstOrDefault() == null)
                {
                    filteredlocalCodesToConvert.Add(locMuni);
                }
            }
            localCodesToConvert = filteredlocalCodesToConvert;
            if (localCodesToConvert.Count > 0)
            {
                List<EFPOldToNewLocalMappingInfo> localsFound = new List<EFPOldToNewLocalMappingInfo>();
                // One request carries every pair. The result is copied into a list so it can be
                // searched repeatedly below.
                localsFound.AddRange(EFPCommon.EFPWebService.Client.GetOldToNewLocalCodeConversionMapping(localCodesToConvert.ToArray()));
                if (localsFound.Count > 0)
                {
                    // Set as soon as any mapping comes back, even if none matches a local, so
                    // caches are rebuilt whenever the service returns data.
                    rebuildLocalCaches = true;
                    foreach (XmlCompanyData company in companies)
                    {
                        foreach (XmlData d in company.Employees)
                        {
                            XmlEmployeeData emp = (XmlEmployeeData)d;
                            if (emp != null && emp.EmployeeLocals != null && emp.EmployeeLocals.Where(e => !e.LocalCode.StartsWith("US-")).ToList().Count() > 0)
                            {
                                foreach (XmlEmployeeLocalData local in emp.EmployeeLocals.Where(e => !e.LocalCode.StartsWith("US-")).ToList())
                                {
                                    // A mapping applies only when both LocalCode and
                                    // MunicipalityCode match and it carries a TaxType; otherwise
                                    // the local is left as it was. On a match, the local code
                                    // becomes the mapping's TaxType and the municipality code
                                    // becomes its ReportingJurisdiction.
                                    EFPOldToNewLocalMappingInfo mappingData = localsFound.Where(m => m.LocalCode == local.LocalCode && m.MunicipalityCode == local.MunicipalityCode).FirstOrDefault();
                                    if (mappingData != null && !string.IsNullOrEmpty(mappingData.TaxType))
                                    {
                                        local.LocalCode = mappingData.TaxType;
                                        local.MunicipalityCode = mappingData.ReportingJurisdiction;
                                        // For states other than OH and PA, the municipality code
                                        // becomes the trimmed GSLocalTaxCode instead, overwriting
                                        // the value set just above.
                                        if (mappingData.State != "OH" && mappingData.State != "PA")
                                        {
                                            local.MunicipalityCode = mappingData.GSLocalTaxCode.Trim();
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            // Caches are rebuilt only after every employee has been rewritten, so each company
            // rebuilds once.
            if (rebuildLocalCaches)
            {
                foreach (XmlCompanyData company in companies)
                {
                    company.RebuildLocalCaches();
                }
            }
        }
        
        /// <summary>
        /// Finds the first company and employee with exactly these IDs and returns its
        /// EmployeeLocals. An unknown company or employee gives a new empty list instead of null.
        /// </summary>
        public List<XmlEmployeeLocalData> GetEmployeeLocalData(string company, string employeeId)
        {
            XmlCompanyData comp = companies.Where(c => c.CompanyID == company).FirstOrDefault();
            if (comp != null)
            {
                // Cast expects every entry of Employees to be an XmlEmployeeData; an entry of
                // another type throws InvalidCastException.
                XmlEmployeeData emp = comp.Employees.Cast<XmlEmployeeData>().Where(e => e.EmployeeID == employeeId).FirstOrDefault();
                if (emp != null)
                {
                    return emp.EmployeeLocals;
                }
            }
            return new List<XmlEmployeeLocalData>();
        }

        /// <summary>
        /// Appends one description under a company and an employee, creating the inner dictionary
        /// and list when needed. A call with a null or empty ID or description is ignored.
        /// Descriptions keep their call order.
        /// </summary>
        private void AddEmployeeAct32GuessingLogicDescription(string companyid, string employeeid, string description)
        {
            if (string.IsNullOrEmpty(companyid))
            {
                return;
            }
            if (string.IsNullOrEmpty(employeeid))
            {
                return;
            }
            if (string.IsNullOrEmpty(description))
            {
                return;
            }
            if (!EmployeeGuessingLogicPerAct32Local.ContainsKey(companyid))
            {
                EmployeeGuessingLogicPerAct32Local.Add(companyid, new Dictionary<string, List<string>>());
            }
            if(!EmployeeGuessingLogicPerAct32Local[companyid].ContainsKey(employeeid))
            {
                EmployeeGuessingLogicPerAct32Local[companyid].Add(employeeid, new List<string>());
            }
            EmployeeGuessingLogicPerAct32Local[companyid][employeeid].Add(description);
        }

        /// <summary>
        /// Records the local's current LocalCode in the W-2 list, the other list, or both,
        /// depending on its runtime type, and skips codes already present. The two type checks are
        /// separate, and a local of neither type is not recorded.
        /// </summary>
        private void AddPALocalToListOfLocalsToReport(XmlEmployeeLocalData local)
        {
            if( local is XmlEmployeeLocalW2Data)
            {
                if(!AllPALocalW2sToReport.Contains(local.LocalCode))
                {
                    AllPALocalW2sToReport.Add(local.LocalCode);
                }
            }
            if( local is XmlEmployeeLocalOther)
            {
                if(!AllPALocalOthersToReport.Contains(local.LocalCode))
                {
                    AllPALocalOthersToReport.Add(local.LocalCode);
                }
            }
        }

        /// <summary>
        /// Reassigns Pennsylvania employee locals to reporting jurisdictions taken from PSD data.
        /// It gathers PSD codes from company storage and fetches their reporting info once. For
        /// each company it works out an HQ and a main jurisdiction. Then, for each PA local with a
        /// PSD code, it guesses a worksite and a home PSD, sets LocalCode to the chosen reporting
        /// jurisdiction and gives the local a new municipality code. Unrecognized PSD codes are
        /// collected and thrown together at the end.
        /// </summary>
        public void AlterForPaAct32()
        {
            try
            {
                // Each run starts with empty report lists, so jurisdictions from an earlier run do
                // not carry over. The guessing descriptions are not reset.
                _paLocalW2sReportingJurisdictions = new List<string>();
                _paLocalOthersReportingJurisdictions = new List<string>();
                UnrecognizedPSDException unrecognizedPSDExceptions = new UnrecognizedPSDException();

                // Placeholder info for PSD codes that cannot be resolved, with empty jurisdictions
                // and zero rates. Several later lookups fall back to this code, so dictionary
                // indexing finds an entry.
                string UNKNOWN_PSD = "990000";
                PSDReportingInfo unknownPSDInfo = new PSDReportingInfo();
                unknownPSDInfo.PSDCode = UNKNOWN_PSD;
                unknownPSDInfo.ReportingJurisdiction = "";
                unknownPSDInfo.NonResidentJurisdiction = "";
                unknownPSDInfo.NonResidentName = "";
                unknownPSDInfo.NonResidentTaxRate = decimal.Zero;
                unknownPSDInfo.ResidentJurisdiction = "";
                unknownPSDInfo.ResidentName = "";
                unknownPSDInfo.ResidentTaxRate = decimal.Zero;

                // Placeholder for worksites or employees with no PSD code at all, holding the same
                // empty values.
                string BLANK_PSD = "880000";
                PSDReportingInfo blankPSDInfo = new PSDReportingInfo();
                blankPSDInfo.PSDCode = BLANK_PSD;
                blankPSDInfo.ReportingJurisdiction = "";
                blankPSDInfo.NonResidentJurisdiction = "";
                blankPSDInfo.NonResidentName = "";
                blankPSDInfo.NonResidentTaxRate = decimal.Zero;
                blankPSDInfo.ResidentJurisdiction = "";
                blankPSDInfo.ResidentName = "";
                blankPSDInfo.ResidentTaxRate = decimal.Zero;

                List<String> cPSDCodesToGetDataFor = new List<string>();
                foreach (XmlCompanyData companyToConsider in companies)
                {
                    // Reads the values stored under "PSDCode" for each company; duplicates across
                    // companies are removed below.
                    cPSDCodesToGetDataFor.AddRange(Syvetix.EFP.XmlCompanyData.GetCompanyStorage(companyToConsider.CompanyID, "PSDCode").Distinct());
                }
                // Returning here skips the cache rebuild and the unrecognized-PSD check, but the
                // report lists have already been reset to empty.
                if (cPSDCodesToGetDataFor.Count == 0)
                {
                    return; // There is no reason to attempt PA processing if there are not any worksite/employee PSD codes in the data
                }
                cPSDCodesToGetDataFor = cPSDCodesToGetDataFor.Distinct().ToList();

                // The unknown code is always requested, so the service can supply real info for
                // it. The placeholder is used only when the service does not.
                if (!cPSDCodesToGetDataFor.Contains(UNKNOWN_PSD))
                {
                    cPSDCodesToGetDataFor.Add(UNKNOWN_PSD);
                }

                // Possible dangerous data overwriting, be careful of what you name things here.  There were issues with keys being added over and over again.
                Dictionary<string, PSDReportingInfo> PSDReportingInfos = new Dictionary<string, PSDReportingInfo>();
                foreach (PSDReportingInfo info in EFPCommon.EFPWebService.Client.GetPSDReportingInfos(cPSDCodesToGetDataFor.ToArray()))
                {
                    // If the service returns the same code twice, the first entry wins instead of
                    // Add throwing.
                    if (!PSDReportingInfos.ContainsKey(info.PSDCode))
                    {
                        PSDReportingInfos.Add(info.PSDCode, info);
                    }
                }

                // This guarantees there is some data to pick from in the resident vs non-resident 
                // comparison and other logic below, in case the above request did not return it.
                if (!PSDReportingInfos.ContainsKey(UNKNOWN_PSD))
                {
                    PSDReportingInfos.Add(UNKNOWN_PSD, unknownPSDInfo);
                }

                // This guarantees there is some data to pick from in the resident vs non-resident 
                // comparison and other logic below, in case the above request did not return it.
                if (!PSDReportingInfos.ContainsKey(BLANK_PSD))
                {
                    PSDReportingInfos.Add(BLANK_PSD, blankPSDInfo);
                }



                // Per-company pass. All worksite and employee bookkeeping below is local to one
                // company, so worksite IDs only need to be unique within a company.
                foreach (XmlCompanyData localCompany in companies)
                {
                    // Set the company storage for the HQ reporting jurisdiction
                    if(!string.IsNullOrEmpty(localCompany.cPSDCode))
                    {
                        // An HQ code that the service did not return is recorded as unrecognized,
                        // and no HQ jurisdiction is stored.
                        if(PSDReportingInfos.ContainsKey(localCompany.cPSDCode))
                        { 
                            // Stored only for a recognized code.
                            // LocalCodesForAct32CombinedReporting prefers this value over the main
                            // jurisdiction.
                            localCompany.StoreOnCompany("HQReportingJurisdiction", PSDReportingInfos[localCompany.cPSDCode].ReportingJurisdiction);
                        }
                        else
                        {
                            unrecognizedPSDExceptions.AddUnrecognizedPSDInfo(localCompany.CompanyName, "HQ", localCompany.CompanyID, localCompany.cPSDCode);
                        }
                    }

                    // allWorksitesForCompany counts, per worksite ID, one for the worksite itself
                    // plus one for each employee assigned to it. worksiteIdToWorksitePSD maps each
                    // worksite ID to its PSD code, and worksites created later in this method are
                    // added to it.
                    Dictionary<string, int> allWorksitesForCompany = new Dictionary<string, int>();
                    Dictionary<string, string> worksiteIdToWorksitePSD = new Dictionary<string, string>();
                
                    foreach (XmlData worksite in localCompany.Worksites)
                    {
                        XmlWorksiteData xmlWorksite = worksite as XmlWorksiteData;
                        if (xmlWorksite != null)
                        {
                            // If there is no PSD code on the worksite, assign it to the blank PSD
                            if (string.IsNullOrEmpty(xmlWorksite.wPSDCode))
                            {
                                // Writes the blank code onto the worksite itself, so it stays
                                // there after the method ends.
                                xmlWorksite.wPSDCode = BLANK_PSD;
                            }
                            if (xmlWorksite.wPSDCode != null)
                            {
                                // Add throws if two worksites share an ID, and the outer catch
                                // then ends the whole run.
                                worksiteIdToWorksitePSD.Add(xmlWorksite.WorksiteID, xmlWorksite.wPSDCode);
                            }
                            if (!allWorksitesForCompany.ContainsKey(xmlWorksite.WorksiteID))
                            {
                                allWorksitesForCompany.Add(xmlWorksite.WorksiteID, 1);
                            }
                        }
                    }

                    // Create a counter for the number of employees at each worksite
                    foreach (XmlData employeeData in localCompany.Employees)
                    {
                        XmlEmployeeData emp = (XmlEmployeeData)employeeData;

                        // Worksite IDs known only from employees start at 1, the same as defined
                        // worksites. For example, worksite W1 defined with three employees on it
                        // gives W1 a count of 4, while an undefined W9 with two employees gives 2.
                        string wid = emp.WorksiteID;
                        if (wid != null)
                        {
                            if (!allWorksitesForCompany.ContainsKey(wid))
                            {
                                allWorksitesForCompany.Add(wid, 1);
                            }
                            else
                            {
                                allWorksitesForCompany[wid] += 1;
                            }
                        }
                    }
                    // The main PSD is the PSD of the worksite with the highest count among
                    // worksites whose PSD is known. Strict greater-than keeps the first one met on
                    // ties. Worksites known only from employees have no PSD and are ignored. A
                    // worksite given the blank code does qualify, and then the stored main
                    // jurisdiction is the placeholder's empty string.
                    string mainPSD = UNKNOWN_PSD;
                    int max = 0;
                    foreach (String worksiteId in allWorksitesForCompany.Keys)
                    {
                        if (worksiteIdToWorksitePSD.ContainsKey(worksiteId))
                        {
                            string worksitePSD = worksiteIdToWorksitePSD[worksiteId];
                            if (PSDReportingInfos.ContainsKey(worksitePSD))
                            {
                                if (allWorksitesForCompany[worksiteId] > max)
                                {
                                    max = allWorksitesForCompany[worksiteId];
                                    mainPSD = worksitePSD;
                                }
                            }
                            else
                            {
                                // An unrecognized worksite PSD is recorded here once per worksite,
                                // and it may be recorded again per local below.
                                unrecognizedPSDExceptions.AddUnrecognizedPSDInfo(localCompany.CompanyName, "Worksite", worksiteId, worksitePSD);
                            }
                        }
                    }
                    // A storage failure is wrapped in a plain Exception, which the outer catch
                    // wraps again.
                    try
                    {
                        if (mainPSD != UNKNOWN_PSD)
                        {
                            // Skipped when no worksite has a known PSD, which leaves only the HQ
                            // jurisdiction to drive combined reporting.
                            localCompany.StoreOnCompany("MainReportingJurisdiction", PSDReportingInfos[mainPSD].ReportingJurisdiction);
                        }
                    }
                    catch (Exception ex)
                    {
                        throw new Exception("Error storing main reporting jurisdiction in company store", ex);
                    }

                    foreach(XmlData employeeData in localCompany.Employees)
                    {
                        XmlEmployeeData emp = (XmlEmployeeData)employeeData;
                        // Only employees with at least one local whose State is "PA", ignoring
                        // case, are processed.
                        if (emp != null && emp.EmployeeLocals != null && emp.EmployeeLocals.Where(e => e.State.ToUpper() == "PA").ToList().Count() > 0)
                        {
                            string wPSDCode = null;
                            // An employee with no worksite, or with one not in the map, gets the
                            // unknown worksite PSD.
                            if (worksiteIdToWorksitePSD.ContainsKey(emp.WorksiteID ?? string.Empty))
                            {
                                wPSDCode = worksiteIdToWorksitePSD[emp.WorksiteID];
                            }
                            if (wPSDCode == null)
                            {
                                wPSDCode = UNKNOWN_PSD;
                            }
                            // A null home PSD becomes the blank code for employees living outside
                            // PA and the unknown code for those in PA, and it is written onto the
                            // employee. An empty string is not null, so it is kept here and then
                            // treated as unrecognized below.
                            if (emp.ePSDCode == null)
                            {
                                if (emp.eState != "PA")
                                {
                                    emp.ePSDCode = BLANK_PSD;
                                }
                                else
                                {
                                    emp.ePSDCode = UNKNOWN_PSD;
                                }
                            }

                            // Every local of the employee is visited, including non-PA ones, which
                            // the test just below skips.
                            foreach (XmlEmployeeLocalData local in emp.EmployeeLocals)
                            {
                                String description = "";// !! We are going to use this to append information about decisions to the emplocal helperinfo data
                                // Only locals with a PSD code and a "US-PA-" code are considered.
                                // This prefix test is case-sensitive, unlike the State test above.
                                if (!string.IsNullOrEmpty(local.PSDCode) && local.LocalCode.StartsWith("US-PA-"))
                                {
                                    // Philadelphia locals only receive a description; their code,
                                    // PSD, worksite and municipality stay as they are.
                                    if (local.LocalCode == "US-PA-Philadelphia")
                                    {
                                        description = String.Format("[{0}~{1}]: <div style=\"padding-left:20px;\">{2}</div>", local.LocalCode, local.MunicipalityCode, "<p>The effective PSD is Philadelphia.  Since Philadelphia does not fall under Act 32, this local will remain unaffected by this process and should be included in the Philadelphia report.</p>");
                                        this.AddEmployeeAct32GuessingLogicDescription(localCompany.CompanyID, emp.EmployeeID, description);
                                        continue;
                                    }
                                    // Locals of employees with no worksite ID are left unchanged
                                    // and get no description.
                                    if (emp.WorksiteID != null)
                                    {
                                        // Each unresolvable code is recorded and then replaced
                                        // with the unknown code, so the three lookups that follow
                                        // find an entry. The local's and the employee's PSD codes
                                        // are overwritten on the objects themselves.
                                        if (!PSDReportingInfos.ContainsKey(local.PSDCode))
                                        {
                                            unrecognizedPSDExceptions.AddUnrecognizedPSDInfo(localCompany.CompanyName, "Local Code", local.LocalCode, local.PSDCode);
                                            local.PSDCode = UNKNOWN_PSD;
                                        }
                                        if (!PSDReportingInfos.ContainsKey(wPSDCode))
                                        {
                                            unrecognizedPSDExceptions.AddUnrecognizedPSDInfo(localCompany.CompanyName, "Worksite", emp.WorksiteID, wPSDCode);
                                            wPSDCode = UNKNOWN_PSD;
                                        }
                                        if (!PSDReportingInfos.ContainsKey(emp.ePSDCode))
                                        {
                                            unrecognizedPSDExceptions.AddUnrecognizedPSDInfo(localCompany.CompanyName, "Employee", emp.EmployeeID, emp.ePSDCode);
                                            emp.ePSDCode = UNKNOWN_PSD;
                                        }
                                        // lpsdInfo is the local's effective PSD, lworksitePSDInfo
                                        // is the PSD of the employee's assigned worksite, and
                                        // empPSDInfo is the home PSD; all three now resolve to an
                                        // entry.
                                        PSDReportingInfo lpsdInfo = PSDReportingInfos[local.PSDCode];
                                        PSDReportingInfo lworksitePSDInfo = PSDReportingInfos[wPSDCode];
                                        PSDReportingInfo empPSDInfo = PSDReportingInfos[emp.ePSDCode];
                                        // Looks for another worksite, not the employee's own,
                                        // whose PSD equals the local's, preferring the one with
                                        // the most employees; it is the candidate for rule R2 of
                                        // ApplyWorksiteGuessingLogic. Counts start at 1, so any
                                        // such worksite found in the count table beats the
                                        // starting zero.
                                        string otherWorksiteID = null;
                                        int largestNumEmployees = 0;
                                        foreach (String worksitesWithSamePSDAsLocal in worksiteIdToWorksitePSD.Where(p => p.Value == local.PSDCode && p.Key != emp.WorksiteID).Select(l => l.Key).ToList())
                                        {
                                            if (allWorksitesForCompany.ContainsKey(worksitesWithSamePSDAsLocal))
                                            {
                                                if (allWorksitesForCompany[worksitesWithSamePSDAsLocal] > largestNumEmployees)
                                                {
                                                    largestNumEmployees = allWorksitesForCompany[worksitesWithSamePSDAsLocal];
                                                    otherWorksiteID = worksitesWithSamePSDAsLocal;
                                                }
                                            }
                                        }
                                        // Takes the first worksite in map order whose PSD equals
                                        // the employee's home PSD. If there is none, one is
                                        // created at the employee's home address, so rule R4
                                        // always has a worksite to use.
                                        string worksiteIDWithSamePSDasHomePSD = (from p in worksiteIdToWorksitePSD where p.Value == empPSDInfo.PSDCode select p.Key).FirstOrDefault();
                                        if(string.IsNullOrEmpty(worksiteIDWithSamePSDasHomePSD))
                                        {
                                            // Create worksite from home address
                                            XmlWorksiteData createdWorksite = CreateAndAddNewWorksiteWithCompanyAddress(localCompany, empPSDInfo);
                                            // The helper fills in the company address; these lines
                                            // overwrite it with the employee's home address, so
                                            // only the PSD comes from the helper. The new worksite
                                            // is not added to allWorksitesForCompany, so it has no
                                            // employee count.
                                            createdWorksite.wAddress1 = emp.eAddress1;
                                            createdWorksite.wAddress2 = emp.eAddress2;
                                            createdWorksite.wCity = emp.eCity;
                                            createdWorksite.wState = emp.eState;
                                            createdWorksite.wZip = emp.eZip;
                                            createdWorksite.wZipExtension = emp.eZipExtension;
                                            worksiteIDWithSamePSDasHomePSD = createdWorksite.WorksiteID;
                                            // Registered in the map so that later locals in this
                                            // company with the same home PSD reuse this worksite
                                            // instead of creating another.
                                            worksiteIdToWorksitePSD.Add(worksiteIDWithSamePSDasHomePSD, createdWorksite.wPSDCode);
                                        }

                                        // Decided once per local and passed to both guessing steps
                                        // so that they agree.
                                        bool isResidentTax = IsResidentTax(local, lpsdInfo);

                                        string activeWorksiteGuessDescription;
                                        // The effective PSD passed in is the local's own PSD info,
                                        // the worksite PSD belongs to the employee's assigned
                                        // worksite, and the home PSD is the employee's. The
                                        // returned ID is the local's WorksiteID after the call,
                                        // whether it was guessed now or already set.
                                        string localWorksiteID = ApplyWorksiteGuessingLogic(localCompany, emp, wPSDCode, local, lpsdInfo, lworksitePSDInfo, empPSDInfo, otherWorksiteID, worksiteIDWithSamePSDasHomePSD, isResidentTax, out activeWorksiteGuessDescription);
                                        // Each step's text goes into local.Description as plain
                                        // text and into the HTML description recorded for the
                                        // employee.
                                        local.Description += activeWorksiteGuessDescription + "  ";
                                        description += "<p>" + activeWorksiteGuessDescription + "</p>";

                                        // Gather the worksite data for the calculated (or existing) work site id associated with the local
                                        if (!worksiteIdToWorksitePSD.ContainsKey(localWorksiteID))
                                        {
                                            // A worksite created by rule R6 is found here because
                                            // it was added to the company's Worksites. An ID that
                                            // matches no worksite maps to the unknown code.
                                            XmlWorksiteData localWork = localCompany.Worksites.Cast<XmlWorksiteData>().Where(w => w.WorksiteID == localWorksiteID).FirstOrDefault();
                                            if (localWork != null)
                                            {
                                                worksiteIdToWorksitePSD.Add(localWorksiteID, localWork.wPSDCode);
                                            }
                                            else
                                            {
                                                // Mapping to the unknown code keeps the lookup below
                                                // from failing.
                                                worksiteIdToWorksitePSD.Add(localWorksiteID, UNKNOWN_PSD);
                                            }
                                        }
                                        // This worksite PSD code will be used to compare PSD codes below
                                        string WorksitePSDCode = worksiteIdToWorksitePSD[localWorksiteID];
                                        // A worksite PSD the service does not know falls back to
                                        // the unknown code's info.
                                        if (!PSDReportingInfos.ContainsKey(WorksitePSDCode))
                                        {
                                            WorksitePSDCode = UNKNOWN_PSD;
                                        }
                                        PSDReportingInfo worksitePSDInfo = PSDReportingInfos[WorksitePSDCode];

                                        string activeLocalHomeAddressGuessDescription;
                                        // The home PSD guess uses the worksite now tied to the
                                        // local, not the employee's assigned worksite used in the
                                        // worksite guess.
                                        ApplyLocalHomeAddressGuessingLogic(UNKNOWN_PSD, emp, local, lpsdInfo, empPSDInfo, isResidentTax, worksitePSDInfo, out activeLocalHomeAddressGuessDescription);
                                        local.Description += activeLocalHomeAddressGuessDescription + "  ";
                                        description += "<p>" + activeLocalHomeAddressGuessDescription + "</p>";

                                        // Determining and applying the reporting jurisdiction
                                        if (local.LocalCode != worksitePSDInfo.ReportingJurisdiction)
                                        {
                                            // This message only reports a difference. The
                                            // assignment follows below and can still leave the
                                            // code unchanged, for example when the chosen
                                            // jurisdiction is empty.
                                            local.Description += String.Format("The worksite PSD {2} for this local is different from the effective PSD {3}. The reporting jurisdiction will be set to the reporting jurisdiction associated with the worksite PSD. From {0} to {1}.", local.LocalCode, worksitePSDInfo.ReportingJurisdiction, worksitePSDInfo.PSDCode, local.PSDCode);
                                            description += "<p>" + String.Format("The worksite PSD {2} for this local is different from the effective PSD {3}. The reporting jurisdiction will be set to the reporting jurisdiction associated with the worksite PSD. <b>From {0} to {1}.</b>", local.LocalCode, worksitePSDInfo.ReportingJurisdiction, worksitePSDInfo.PSDCode, lpsdInfo.PSDCode) + "</p>";
                                        }
                                        else
                                        {
                                            local.Description += String.Format("The reporting jurisdiction of this local will remain unchanged.");
                                            description += "<p>" + String.Format("<b>The reporting jurisdiction of this local will remain unchanged.</b>") + "</p>";
                                        }

                                        // The reporting jurisdiction comes from the worksite's
                                        // PSD, or from the local's own PSD when the worksite has none.
                                        string localReportingjurisdiction = worksitePSDInfo.ReportingJurisdiction;
                                        if (worksitePSDInfo.PSDCode == BLANK_PSD)
                                        {
                                            localReportingjurisdiction = lpsdInfo.ReportingJurisdiction;
                                        }

                                        // An empty reporting jurisdiction leaves the local code
                                        // unchanged. The unknown PSD placeholder carries an empty
                                        // ReportingJurisdiction, so locals that resolve to it
                                        // keep their old code.
                                        if (!string.IsNullOrEmpty(localReportingjurisdiction))
                                        {
                                            // The new code, not the old one, is what goes into the
                                            // PA report lists.
                                            local.LocalCode = localReportingjurisdiction;
                                            AddPALocalToListOfLocalsToReport(local);
                                        }

                                        // The old municipality code survives only in the recorded
                                        // description. The local gets a new GUID string, so no two
                                        // rewritten locals share a municipality code.
                                        string origMuniCode = local.MunicipalityCode;
                                        local.MunicipalityCode = Guid.NewGuid().ToString();
                                        // The description header pairs the new local code with the
                                        // old municipality code.
                                        description = String.Format("[{0}~{1}]: <div style=\"padding-left:20px;\">{2}</div>", local.LocalCode, origMuniCode, description);
                                        this.AddEmployeeAct32GuessingLogicDescription(localCompany.CompanyID
                                            , emp.EmployeeID, description);
                                    }
                                }
                            }
                        }
                    }
                }

                // Runs for every company after all locals are rewritten and before any
                // unrecognized-PSD error is thrown, so the changes are visible even when the run
                // ends in that error.
                foreach (XmlCompanyData company in companies)
                {
                    company.RebuildLocalCaches();
                }

                // Thrown only after every company is processed, so one exception lists every
                // unrecognized code; ThrowMe on the collector decides whether to throw.
                if (unrecognizedPSDExceptions.ThrowMe)
                {
                    throw unrecognizedPSDExceptions;
                }
            }
            catch (Exception exception)
            {
                // Every failure, including the UnrecognizedPSDException above, reaches callers as
                // the inner exception of this plain Exception, so callers must look at
                // InnerException to tell them apart. Changes already made to locals and worksites
                // are not undone.
                throw new Exception("Error during alter for act 32. See inner exception for details. Stack trace:\r\n" + exception.StackTrace, exception);
            }
        }

        /// <summary>
        /// Fills an empty home address on the local from the employee. When the local has no
        /// HomePSDCode, picks one by rules RA to RU in order and returns the text of the rule used.
        /// RA, RB and RC all pick the effective PSD and differ only in the reason given. For
        /// example, resident tax with equal effective and home PSDs, a resident rate of 0.01 and a
        /// worksite non-resident rate of 0.005 gives RA.
        /// </summary>
        private static void ApplyLocalHomeAddressGuessingLogic(string UNKNOWN_PSD, XmlEmployeeData emp, XmlEmployeeLocalData local, PSDReportingInfo effectivePSDInfo, PSDReportingInfo homePSDInfo, bool isResident, PSDReportingInfo lworksitePSDInfo, out string addressGuessDescription)
        {
            // The address is copied as a whole only when Address1 is empty, so a local with an
            // Address1 but no City keeps its partial address.
            if (string.IsNullOrEmpty(local.Address1))
            {
                local.Address1 = emp.eAddress1;
                local.Address2 = emp.eAddress2;
                local.City = emp.eCity;
                local.HomeState = emp.eState;
                local.Zip = emp.eZip;
                local.ZipExtension = emp.eZipExtension;
            }
            if (string.IsNullOrEmpty(local.HomePSDCode)) 
            {
                // pennsylvania careful logic
                if( isResident && effectivePSDInfo.PSDCode == homePSDInfo.PSDCode &&  homePSDInfo.ResidentTaxRate >= lworksitePSDInfo.NonResidentTaxRate) 
                {
                    // RA needs resident tax, equal effective and home PSDs, and a home resident
                    // rate of at least the worksite non-resident rate. When the rates fail, RB
                    // retests with the effective resident rate, and RC accepts any resident tax.
                    local.HomePSDCode = effectivePSDInfo.PSDCode;
                    addressGuessDescription = String.Format("[RA] The local home PSD code has been determined to be the effective PSD code ({0}) for the following reasons: The tax is being withheld at the resident rate ({1}), the effective PSD code is the same as the employee's home PSD code ({2}), and the resident rate ({3}) associated with the employee's home PSD code is greater than or equal to the non-resident rate ({4}) associated with the local worksite PSD code ({5}).", effectivePSDInfo.PSDCode, effectivePSDInfo.ResidentTaxRate, homePSDInfo.PSDCode, homePSDInfo.ResidentTaxRate, lworksitePSDInfo.NonResidentTaxRate, lworksitePSDInfo.PSDCode);
                }
                // pennsylvania and perhaps other states careful logic
                else if( isResident && effectivePSDInfo.ResidentTaxRate >= lworksitePSDInfo.NonResidentTaxRate)
                {
                    local.HomePSDCode = effectivePSDInfo.PSDCode;
                    addressGuessDescription = String.Format("[RB] The local home PSD code has been determined to be the effective PSD code ({0}) for the following reasons: The tax is being withheld at the resident rate ({1}) and the resident rate associated with the effective PSD code is greater than or equal to the non-resident rate ({2}) associated with the local worksite PSD code.({3})", effectivePSDInfo.PSDCode, effectivePSDInfo.ResidentTaxRate, lworksitePSDInfo.NonResidentTaxRate, lworksitePSDInfo.PSDCode);
                }
                // pennsylvania and perhaps other states logic such as great lakes
                else if (isResident) 
                {
                    local.HomePSDCode = effectivePSDInfo.PSDCode;
                    addressGuessDescription = String.Format("[RC] The local home PSD code has been determined to be the effective PSD code ({0}) because the tax is being withheld at the resident rate ({1}).", effectivePSDInfo.PSDCode, effectivePSDInfo.ResidentTaxRate);
                }
                // pennsylvania logic
                else if( !isResident && lworksitePSDInfo.PSDCode == effectivePSDInfo.PSDCode && homePSDInfo.ResidentTaxRate <= lworksitePSDInfo.NonResidentTaxRate) 
                {
                    // RD is for non-resident tax at a worksite whose PSD equals the effective PSD,
                    // when the home resident rate is not above the worksite non-resident rate. For
                    // example, a home rate of 0.005 against a worksite rate of 0.01 picks the home
                    // PSD.
                    local.HomePSDCode = homePSDInfo.PSDCode;
                    addressGuessDescription = String.Format("[RD] The local home PSD code has been determined to be the employee's home PSD code ({0}) for the following reasons: The tax is being withheld at the non-resident rate ({1}), the effective PSD code ({2}) is the same as the local worksite PSD code, and the resident rate ({3}) associated with the employee's home PSD code is less than or equal to the non-resident rate ({4}) associated with the local worksite PSD code.", homePSDInfo.PSDCode, effectivePSDInfo.NonResidentTaxRate, effectivePSDInfo.PSDCode, homePSDInfo.ResidentTaxRate, lworksitePSDInfo.NonResidentTaxRate);
                }
                // Default not pennsylvania and not resident
                else 
                {
                    // Reached only for non-resident tax that fails RD. The home PSD is set to the
                    // unknown code passed in, not left empty.
                    local.HomePSDCode = UNKNOWN_PSD;
                    addressGuessDescription = "[RU] The local home PSD code is being set to the 'Unknown' PSD code because we are unable to determine a valid suggestion based on the available data.";
                }
            }
            else
            {
                // An existing HomePSDCode is never overwritten.
                addressGuessDescription = "No local home PSD guessing logic was used.";
                // Skip setting the value, it is already there
            }
        }

        /// <summary>
        /// When the local has no WorksiteID, picks one by rules R1 to R6 in order, writes it to the
        /// local and returns it with the reason text; an existing WorksiteID is kept. For
        /// non-resident tax it tries the employee's worksite when its PSD is the local's (R1), then
        /// another worksite with the local's PSD when the home resident rate is not above the
        /// effective non-resident rate (R2), then a new worksite (R6). Resident tax uses R3, R4 or
        /// R5.
        /// </summary>
        private static string ApplyWorksiteGuessingLogic(XmlCompanyData company, XmlEmployeeData emp, string workPSD, XmlEmployeeLocalData local, PSDReportingInfo effectivePSDInfo, PSDReportingInfo worksitePSDInfo, PSDReportingInfo homePSDInfo, string otherWorksiteID, string worksiteIDWithSamePSDasHomePSD, bool isResident, out string worksiteGuessDescription)
        {
            if (string.IsNullOrEmpty(local.WorksiteID))
            {
                if (!isResident && local.PSDCode == workPSD) // pennsylvania logic but seems like a good idea for most states.
                {
                    local.WorksiteID = emp.WorksiteID;
                    worksiteGuessDescription = "[R1] The local worksite id has been determined to be the employee's worksite for the following reasons: The tax is being withheld at a non-resident rate and the effective PSD code matches the employee's worksite PSD code.";
                }
                else if (!isResident && otherWorksiteID != null && homePSDInfo.ResidentTaxRate <= effectivePSDInfo.NonResidentTaxRate)  // pennsylvania logic
                {
                    // Example for R2: non-resident tax, a local PSD that differs from the
                    // employee's worksite PSD, another worksite with the local's PSD, a home
                    // resident rate of 0.01 and an effective non-resident rate of 0.01. Since 0.01
                    // is not greater than 0.01, R2 applies.
                    local.WorksiteID = otherWorksiteID;
                    worksiteGuessDescription = String.Format("[R2] The local worksite id has been determined to be a worksite ID ({0}) with the same PSD ({1}) as the effective PSD but not assigned to the employee for the following reasons: The tax is being withheld at a non-resident rate and the resident rate ({2}) associated with the employee's home PSD code is less than or equal to the non-resident rate ({3}) associated with the effective PSD code.", otherWorksiteID, effectivePSDInfo.PSDCode, homePSDInfo.ResidentTaxRate, effectivePSDInfo.NonResidentTaxRate);
                }
                else if (isResident && effectivePSDInfo.PSDCode == homePSDInfo.PSDCode && effectivePSDInfo.PSDCode == worksitePSDInfo.PSDCode) // pennsylvania but could be argued for general. if these three codes are equal then the resident tax is fitting and the employees current work site works
                {
                    local.WorksiteID = emp.WorksiteID;
                    worksiteGuessDescription = String.Format("[R3] The local worksite id has been determined to be the employee's current worksite ID ({0}) for the following reasons: The tax is being withheld at a resident rate, the effective PSD code ({1}) is the same as the employee's home PSD code, and the effective PSD code matches the employee's worksite PSD code.", emp.WorksiteID, effectivePSDInfo.PSDCode);
                }
                else if (isResident && effectivePSDInfo.PSDCode == homePSDInfo.PSDCode && effectivePSDInfo.ResidentTaxRate < worksitePSDInfo.NonResidentTaxRate) // pennsylvania but seems good in general.  Resident tax rate is lower than worksite tax rate.  Just pick one that has the home resident pscode here since it works and is a lower rate
                {
                    // Reaching R4 means R3 failed, so the employee's worksite PSD differs from the
                    // shared effective and home PSD. The effective resident rate must also be
                    // strictly below the worksite non-resident rate. The caller makes sure
                    // worksiteIDWithSamePSDasHomePSD is set.
                    local.WorksiteID = worksiteIDWithSamePSDasHomePSD;
                    worksiteGuessDescription = String.Format("[R4] The local worksite id has been determined to be a worksite ID ({0}) with the same PSD ({1}) as the employee's home PSD but not the current worksite assigned to the employee ({4}) for the following reasons: The tax is being withheld at a resident rate, the effective PSD code matches the employee's home PSD code, and the resident rate ({2}) associated with the effective PSD code is less than or equal to the non-resident rate ({3}) associated with the employee's current worksite PSD code.", worksiteIDWithSamePSDasHomePSD, homePSDInfo.PSDCode, effectivePSDInfo.ResidentTaxRate, worksitePSDInfo.NonResidentTaxRate, (emp.WorksiteID ?? "Null"));
                }
                // Seems to be a great default unless the situation repeats above or below
                else if( isResident )
                {
                    // R5 catches every resident case not matched above. The employee's WorksiteID
                    // is not null here, because the caller skips employees without one.
                    local.WorksiteID = emp.WorksiteID;
                    worksiteGuessDescription = "[R5] The local worksite id has been determined to be the employee's worksite ID because the tax is being withheld at a resident rate and this is the most valid option given the available data.";
                }
                else // create a work site based on the companies address
                {
                    // create worksite using company properties
                    string newWorksiteID = "GSWS" + (company.Worksites.Count + 1).ToString();
                    // The new ID is "GSWS" plus one more than the current worksite count, for
                    // example "GSWS4" for a company with three worksites. The worksite takes the
                    // effective PSD and the company address and is added to the company.
                    XmlWorksiteData createdWorksite = new XmlWorksiteData(company, newWorksiteID);
                    createdWorksite.wPSDCode = effectivePSDInfo.PSDCode;
                    createdWorksite.wAddress1 = company.cAddress1;
                    createdWorksite.wAddress2 = company.cAddress2;
                    createdWorksite.wCity = company.cCity;
                    createdWorksite.wState = company.cState;
                    createdWorksite.wZip = company.cZip;
                    createdWorksite.wZipExtension = company.cZipExtension;
                    company.Worksites.Add(createdWorksite);
                    local.WorksiteID = newWorksiteID;
                    worksiteGuessDescription = String.Format("[R6] There was not a worksite available to assign to this local so one was created ({0}) using the effective PSD and the Company's address info. The tax is being withheld at a non-resident rate and the effective PSD code is not equal to the PSD code of the worksite currently assigned to the employee.", newWorksiteID);
                }
            }
            else
            {
                // Keeps the existing WorksiteID, which is also what the method returns.
                worksiteGuessDescription = "No worksite guessing logic was applied";
            }
            return local.WorksiteID;
        }

        /// <summary>
        /// Creates a worksite with the given PSD and the company address, adds it to the company's
        /// Worksites and returns it. IDs follow the same pattern as rule R6, so each new worksite
        /// raises the count used for the next ID.
        /// </summary>
        private static XmlWorksiteData CreateAndAddNewWorksiteWithCompanyAddress(XmlCompanyData company, PSDReportingInfo PSDInfo)
        {
            // create worksite using company properties
            string newWorksiteID = "GSWS" + (company.Worksites.Count + 1).ToString();
            XmlWorksiteData createdWorksite = new XmlWorksiteData(company, newWorksiteID);
            createdWorksite.wPSDCode = PSDInfo.PSDCode;
            createdWorksite.wAddress1 = company.cAddress1;
            createdWorksite.wAddress2 = company.cAddress2;
            createdWorksite.wCity = company.cCity;
            createdWorksite.wState = company.cState;
            createdWorksite.wZip = company.cZip;
            createdWorksite.wZipExtension = company.cZipExtension;
            company.Worksites.Add(createdWorksite);
            return createdWorksite;
        }

        /// <summary>
        /// Determines whether the local tax is withheld at the resident rate, based on the tax type or, failing that, the closest matching rate of the effective PSD.
        /// </summary>
        /// <param name="local"></param>
        /// <param name="effectivePSDInfo"></param>
        private static bool IsResidentTax(XmlEmployeeLocalData local, PSDReportingInfo effectivePSDInfo)
        {
            // Defaults to resident when neither the tax type nor the rates say otherwise.
            bool isResident = true;

            // The tax type "Local Services" is always non-resident; this comparison is exact and
            // case-sensitive.
            if (local.TaxType == "Local Services")
            {
                return false;
            }
            else
            {
                // "nonresident" is tested before "resident" because the first contains the second;
                // both tests ignore case.
                if (local.TaxType != null && local.TaxType.ToLower().Contains("nonresident"))
                {
                    return false;
                }
                else if (local.TaxType != null && local.TaxType.ToLower().Contains("resident"))
                {
                    return true;
                }

                // Otherwise the nearer rate wins, and ties go to resident. For example, a resident
                // rate of 0.01, a non-resident rate of 0.005 and an effective rate of 0.008 give
                // differences of 0.002 and 0.003, so resident. An effective rate of 0.006 gives
                // 0.004 against 0.001, so non-resident.
                decimal residentDifference = Math.Abs(effectivePSDInfo.ResidentTaxRate - local.EffectiveTaxRate);
                decimal nonResidentDifference = Math.Abs(effectivePSDInfo.NonResidentTaxRate - local.EffectiveTaxRate);

                if (residentDifference > nonResidentDifference)
                {
                    isResident = false;
                }
            }
            return isResident;
        }

        
        /// <summary>
        /// Yields Form 1042-S rows from every vendor of the matching companies, with no state
        /// filter.
        /// </summary>
        public override IEnumerable<Dictionary<string, object>> Vendor1042Ss(string companyID)
        {
            foreach (XmlCompanyData company in companies)
            {
                if (companyID == null || companyID.Length == 0 || company.CompanyID == companyID)
                {
                    foreach (XmlVendorData vendor in company.Vendors)
                    {
                        foreach (XmlData data in vendor.Form1042S)
                        {
                            yield return data.GetData();
                        }
                    }
                }
            }
        }


        /// <summary>
        /// The four AdditionalWageBase queries have no data in this provider and always yield an
        /// empty sequence.
        /// </summary>
        public override IEnumerable<Dictionary<string, object>> AdditionalWageBase(string jurisdiction, string type, string subType, DateTime reportingDate)
        {
            return EmptyData();
        }

        public override IEnumerable<Dictionary<string, object>> AdditionalWageBaseTotalExcessWages(string companyID, string state, string type, string subType, DateTime reportingDate)
        {
            return EmptyData();
        }

        public override IEnumerable<Dictionary<string, object>> AdditionalWageBaseTotalTaxableWages(string companyID, string state, string type, string subType, DateTime reportingDate)
        {
            return EmptyData();
        }

        public override IEnumerable<Dictionary<string, object>> AdditionalWageBaseTotalTaxAmount(string companyID, string state, string type, string subType, DateTime reportingDate, decimal taxRate)
        {
            return EmptyData();
        }

        /// <summary>
        /// Returns the name of the first submitter company, or null when none is flagged. The next
        /// four properties read from that same company and return DateTime.MinValue or null when
        /// there is no submitter.
        /// </summary>
        public string SubmitterCompanyName
        {
            get
            {
                foreach (XmlCompanyData company in companies)
                {
                    if (company.IsSubmitter)
                    {
                        return company.CompanyName;
                    }
                }
                return null;
            }
        }

        /// <summary>
        /// DateTime.MinValue means that no submitter exists.
        /// </summary>
        public DateTime ReportingDate
        {
            get
            {
                foreach (XmlCompanyData company in companies)
                {
                    if (company.IsSubmitter)
                    {
                        return company.ReportingDate;
                    }
                }
                return DateTime.MinValue;
            }
        }

        public string PaymentFrequency
        {
            get
            {
                foreach (XmlCompanyData company in companies)
                {
                    if (company.IsSubmitter)
                    {
                        return company.PaymentFrequency;
                    }
                }
                return null;
            }
        }

        /// <summary>
        /// The new-hire state properties below treat a MinValue start or end date as having no
        /// new-hire data.
        /// </summary>
        public DateTime NewHireStartDate
        {
            get
            {
                foreach (XmlCompanyData company in companies)
                {
                    if (company.IsSubmitter)
                    {
                        return company.NewHireStartDate;
                    }
                }
                return DateTime.MinValue;
            }
        }

        public DateTime NewHireEndDate
        {
            get
            {
                foreach (XmlCompanyData company in companies)
                {
                    if (company.IsSubmitter)
                    {
                        return company.NewHireEndDate;
                    }
                }
                return DateTime.MinValue;
            }
        }

        /// <summary>
        /// True when any employee local has a code starting with "US-PA-", other than Philadelphia,
        /// with positive annual wages; the first match returns at once. The quarterly and monthly
        /// versions below test their own wage fields the same way.
        /// </summary>
        public bool HasAnnualAct32Data
        {
            get
            {
                foreach (XmlCompanyData company in companies)
                {
                    foreach (XmlData employee in company.Employees)
                    {
                        // The loop body returns on the first element, so the loop works as an Any
                        // test.
                        foreach (XmlEmployeeLocalData xmlEmployeeLocal in ((XmlEmployeeData)employee).EmployeeLocals.Where((XmlEmployeeLocalData el) 
                            => el.LocalCode.StartsWith("US-PA-") && el.LocalCode != "US-PA-Philadelphia" && el.AnnualLocalWages > 0))
                        {
                            return true;
                        }
                    }
                }
                return false;
            }
        }

        public bool HasQuarterlyAct32Data
        {
            get
            {
                foreach (XmlCompanyData company in companies)
                {
                    foreach (XmlData employee in company.Employees)
                    {
                        foreach (XmlEmployeeLocalData xmlEmployeeLocal in ((XmlEmployeeData)employee).EmployeeLocals.Where((XmlEmployeeLocalData el)
                            => el.LocalCode.StartsWith("US-PA-") && el.LocalCode != "US-PA-Philadelphia" && el.QuarterlyLocalWages > 0))
                        {
                            return true;
                        }
                    }
                }
                return false;
            }
        }

        public bool HasMonthlytAct32Data
        {
            get
            {
                foreach (XmlCompanyData company in companies)
                {
                    foreach (XmlData employee in company.Employees)
                    {
                        foreach (XmlEmployeeLocalData xmlEmployeeLocal in ((XmlEmployeeData)employee).EmployeeLocals.Where((XmlEmployeeLocalData el)
                            => el.LocalCode.StartsWith("US-PA-") && el.LocalCode != "US-PA-Philadelphia" && el.MonthlyLocalWages > 0))
                        {
                            return true;
                        }
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// Returns true at the first sign of annual data in any company: 940 payments, 945 tax,
        /// federal or Puerto Rico wages, 1095-C info, or positive annual state or local wages. The
        /// 1099-family flags cover every vendor of every company, so the first company returns true
        /// whenever any vendor anywhere has fileable forms. With no companies the result is false.
        /// </summary>
        public bool HasAnnualData
        {
            get
            {
                foreach (XmlCompanyData company in companies)
                {
                    if (company.TotalPayments > 0)
                    {
                        return true;
                    }
                    if (company.Total945TaxAmount > 0)
                    {
                        return true;
                    }
                    foreach (XmlEmployeeData employee in company.Employees)
                    {
                        if (employee.FederalWages > 0 || employee.PuertoRicoWages > 0)
                        {
                            return true;
                        }
                        if (employee.Has1095CInfo)
                        {
                            return true;
                        }
                        foreach (XmlEmployeeStateW2Data annualState in employee.StateW2)
                        {
                            if (annualState.AnnualStateWages > 0)
                            {
                                return true;
                            }
                        }
                        foreach (XmlEmployeeLocalW2Data annualLocal in employee.LocalW2)
                        {
                            if (annualLocal.AnnualLocalWages > 0)
                            {
                                return true;
                            }
                        }
                        foreach (XmlEmployeeLocalOther annualLocalOther in employee.LocalOther)
                        {
                            if (annualLocalOther.AnnualLocalWages > 0)
                            {
                                return true;
                            }
                        }
                    }
                    // Reading these properties can start a LookFor1099Data scan of every vendor.
                    if (this.HasAnnual1099MiscData || this.HasAnnual1099NecData || this.HasAnnual1099IntData || this.HasAnnual1099DivData || this.HasAnnual1099SData || 
                        this.HasAnnual1042SData || this.HasAnnual1098Data || this.HasAnnual1098CData || this.HasAnnual1098EData || this.HasAnnual1098TData || 
                        this.HasAnnual1099BData || this.HasAnnual1099CData || this.HasAnnual1099KData || this.HasAnnual1099OIDData || this.HasAnnual1099PATRData || 
                        this.HasAnnual1099RData || this.HasAnnualW2GData)
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// Quarterly version of HasAnnualData: company 941 wages, then, per employee, positive
        /// quarterly SUTA, state or local wages.
        /// </summary>
        public bool HasQuarterlyData
        {
            get
            {
                foreach (XmlCompanyData company in companies)
                {
                    if (company.Total941Wages > 0)
                    {
                        return true;
                    }
                    foreach (XmlEmployeeData employee in company.Employees)
                    {
                        foreach (XmlEmployeeSutaData quarterlySuta in employee.Suta)
                        {
                            if (quarterlySuta.QuarterlySutaWages > 0)
                            {
                                return true;
                            }
                        }
                        foreach (XmlEmployeeStateW2Data quarterlyState in employee.StateW2)
                        {
                            if (quarterlyState.QuarterlyStateWages > 0)
                            {
                                return true;
                            }
                        }
                        foreach (XmlEmployeeLocalW2Data quarterlyLocal in employee.LocalW2)
                        {
                            if (quarterlyLocal.QuarterlyLocalWages > 0)
                            {
                                return true;
                            }
                        }
                        foreach (XmlEmployeeLocalOther quarterlyLocalOther in employee.LocalOther)
                        {
                            if (quarterlyLocalOther.QuarterlyLocalWages > 0)
                            {
                                return true;
                            }
                        }
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// Monthly version with no company-level total; only employee SUTA, state and local monthly
        /// wages count.
        /// </summary>
        public bool HasMonthlyData
        {
            get
            {
                foreach (XmlCompanyData company in companies)
                {
                    foreach (XmlEmployeeData employee in company.Employees)
                    {
                        foreach (XmlEmployeeSutaData monthlySuta in employee.Suta)
                        {
                            if (monthlySuta.MonthlySutaWages > 0)
                            {
                                return true;
                            }
                        }
                        foreach (XmlEmployeeStateW2Data monthlyState in employee.StateW2)
                        {
                            if (monthlyState.MonthlyStateWages > 0)
                            {
                                return true;
                            }
                        }
                        foreach (XmlEmployeeLocalW2Data monthlyLocal in employee.LocalW2)
                        {
                            if (monthlyLocal.MonthlyLocalWages > 0)
                            {
                                return true;
                            }
                        }
                        foreach (XmlEmployeeLocalOther monthlyLocalOther in employee.LocalOther)
                        {
                            if (monthlyLocalOther.MonthlyLocalWages > 0)
                            {
                                return true;
                            }
                        }
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// Uses only the company TotalPayments, the same test HasAnnualData starts with.
        /// </summary>
        public bool HasAnnual940Data
        {
            get
            {
                foreach (XmlCompanyData company in companies)
                {
                    if (company.TotalPayments > 0)
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// Checks annual withholding without the Puerto Rico wages that HasAnnualData and
        /// HasAnnualFederalWithholdingData also accept.
        /// </summary>
        public bool HasAnnualWithholdingData
        {
            get
            {
                foreach (XmlCompanyData company in companies)
                {
                    foreach (XmlEmployeeData employee in company.Employees)
                    {
                        if (employee.FederalWages > 0)
                        {
                            return true;
                        }
                        foreach (XmlEmployeeStateW2Data annualState in employee.StateW2)
                        {
                            if (annualState.AnnualStateWages > 0)
                            {
                                return true;
                            }
                        }
                        foreach (XmlEmployeeLocalW2Data annualLocal in employee.LocalW2)
                        {
                            if (annualLocal.AnnualLocalWages > 0)
                            {
                                return true;
                            }
                        }
                        foreach (XmlEmployeeLocalOther annualLocalOther in employee.LocalOther)
                        {
                            if (annualLocalOther.AnnualLocalWages > 0)
                            {
                                return true;
                            }
                        }
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// Counts federal or Puerto Rico wages only; state and local amounts are not considered.
        /// </summary>
        public bool HasAnnualFederalWithholdingData
        {
            get
            {
                foreach (XmlCompanyData company in companies)
                {
                    foreach (XmlEmployeeData employee in company.Employees)
                    {
                        if (employee.FederalWages > 0 || employee.PuertoRicoWages > 0)
                        {
                            return true;
                        }
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// True when any employee has positive VIGuamOtherWages or VIGuamOtherTaxWithheld.
        /// </summary>
        public bool HasAnnualGuamWithholdingData
        {
            get
            {
                foreach (XmlCompanyData company in companies)
                {
                    foreach (XmlEmployeeData employee in company.Employees)
                    {
                        if (employee.VIGuamOtherTaxWithheld > 0 || employee.VIGuamOtherWages > 0)
                        {
                            return true;
                        }
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// Any positive Puerto Rico amount counts as data, and so does a non-empty
        /// PRExemptSalaries1Code even when every amount is zero.
        /// </summary>
        public bool HasAnnualPRWithholdingData
        {
            get
            {
                foreach (XmlCompanyData company in companies)
                {
                    foreach (XmlEmployeeData employee in company.Employees)
                    {
                        if (employee.PuertoRicoWages > 0 || employee.PuertoRicoCommissions > 0 || 
                            employee.PuertoRicoAllowances > 0 || employee.PuertoRicoTips > 0 || 
                            employee.PuertoRicoReimbursedExpenses > 0 || employee.PuertoRicoTaxWithheld > 0 ||
                            employee.PuertoRicoRetirementFund > 0 || !string.IsNullOrEmpty(employee.PRExemptSalaries1Code))
                        {
                            return true;
                        }
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// Sets each 1099-family flag when any vendor of any company has a form of that type with
        /// HasDataForFiling. A flag that is already true skips its form list, and the scan stops
        /// after the vendor at which all seventeen flags are true. Flags only go from false to true
        /// here, so a form removed after it was seen still reads as present.
        /// </summary>
        private void LookFor1099Data()
        {
            if (!this._haveTraversedfor1099Data)
            {
                foreach (XmlCompanyData company in this.companies)
                {
                    foreach (XmlVendorData vendor in company.Vendors)
                    {
                        if (!this._hasAnnual1099MiscData)
                        {
                            foreach (XmlForm1099MiscData misc in vendor.Form1099Misc)
                            {
                                if (misc.HasDataForFiling) { this._hasAnnual1099MiscData = true; }
                            }
                        }
                        if (!this._hasAnnual1099NecData)
                        {
                            foreach (XmlForm1099NecData nec in vendor.Form1099Nec)
                            {
                                if (nec.HasDataForFiling) { this._hasAnnual1099NecData = true; }
                            }
                        }
                        if (!this._hasAnnual1099IntData)
                        {
                            foreach (XmlForm1099IntData interest in vendor.Form1099Int)
                            {
                                if (interest.HasDataForFiling) { this._hasAnnual1099IntData = true; }
                            }
                        }
                        if (!this._hasAnnual1099DivData)
                        {
                            foreach (XmlForm1099DivData dividend in vendor.Form1099Div)
                            {
                                if (dividend.HasDataForFiling) { this._hasAnnual1099DivData = true; }
                            }
                        }
                        if (!this._hasAnnual1099SData)
                        {
                            foreach (XmlForm1099SData form1099S in vendor.Form1099S)
                            {
                                if (form1099S.HasDataForFiling) { this._hasAnnual1099SData = true; }
                            }
                        }
                        if (!this._hasAnnual1098Data)
                        {
                            foreach (XmlForm1098Data form1098 in vendor.Form1098)
                            {
                                if (form1098.HasDataForFiling) { this._hasAnnual1098Data = true; }
                            }
                        }
                        if (!this._hasAnnual1098CData)
                        {
                            foreach (XmlForm1098CData form1098C in vendor.Form1098C)
                            {
                                if (form1098C.HasDataForFiling) { this._hasAnnual1098CData = true; }
                            }
                        }
                        if (!this._hasAnnual1098EData)
                        {
                            foreach (XmlForm1098EData form1098E in vendor.Form1098E)
                            {
                                if (form1098E.HasDataForFiling) this._hasAnnual1098EData = true;
                            }
                        }
                        if (!this._hasAnnual1098TData)
                        {
                            foreach (XmlForm1098TData form1098T in vendor.Form1098T)
                            {
                                if (form1098T.HasDataForFiling) this._hasAnnual1098TData = true;
                            }
                        }
                        if (!this._hasAnnual1099BData)
                        {
                            foreach (XmlForm1099BData form1099B in vendor.Form1099B)
                            {
                                if (form1099B.HasDataForFiling) { this._hasAnnual1099BData = true; }
                            }
                        }
                        if (!this._hasAnnual1099CData)
                        {
                            foreach (XmlForm1099CData form1099C in vendor.Form1099C)
                            {
                                if (form1099C.HasDataForFiling) { this._hasAnnual1099CData = true; }
                            }
                        }
                        if (!this._hasAnnual1099KData)
                        {
                            foreach (XmlForm1099KData form1099K in vendor.Form1099K)
                            {
                                if (form1099K.HasDataForFiling) { this._hasAnnual1099KData = true; }
                            }
                        }
                        if (!this._hasAnnual1099OIDData)
                        {
                            foreach (XmlForm1099OIDData form1099OID in vendor.Form1099OID)
                            {
                                if (form1099OID.HasDataForFiling) { this._hasAnnual1099OIDData = true; }
                            }
                        }
                        if (!this._hasAnnual1099PATRData)
                        {
                            foreach (XmlForm1099PATRData form1099PATR in vendor.Form1099PATR)
                            {
                                if (form1099PATR.HasDataForFiling) { this._hasAnnual1099PATRData = true; }
                            }
                        }
                        if (!this._hasAnnual1099RData)
                        {
                            foreach (XmlForm1099RData form1099R in vendor.Form1099R)
                            {
                                if (form1099R.HasDataForFiling) { this._hasAnnual1099RData = true; }
                            }
                        }
                        if (!this._hasAnnualW2GData)
                        {
                            foreach (XmlFormW2GData formW2G in vendor.FormW2G)
                            {
                                if (formW2G.HasDataForFiling) { this._hasAnnualW2GData = true; }
                            }
                        }
                        if (!this._hasAnnual1042SData)
                        {
                            foreach (XmlForm1042SData form1042S in vendor.Form1042S)
                            {
                                if (form1042S.HasDataForFiling) { this._hasAnnual1042SData = true; }
                            }
                        }
                        // Once all seventeen flags are set, no further vendor can change anything,
                        // so the scan ends.
                        if
                        (this._hasAnnual1099MiscData &&
                                 this._hasAnnual1099NecData &&
                                 this._hasAnnual1099IntData &&
                                 this._hasAnnual1099DivData &&
                                 this._hasAnnual1099SData &&
                                 this._hasAnnual1042SData &&
                                 this._hasAnnual1098Data &&
                                 this._hasAnnual1098CData &&
                                 this._hasAnnual1098EData &&
                                 this._hasAnnual1098TData &&
                                 this._hasAnnual1099BData &&
                                 this._hasAnnual1099CData &&
                                 this._hasAnnual1099KData &&
                                 this._hasAnnual1099OIDData &&
                                 this._hasAnnual1099PATRData &&
                                 this._hasAnnual1099RData &&
                                 this._hasAnnualW2GData
                             )
                        {
                            return;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Drops all company data and forces a garbage collection. Afterwards companies is null, so
        /// any query or property that enumerates it throws NullReferenceException, and a second
        /// call does nothing.
        /// </summary>
        public void ExplicitCleanUp()
        {
            if (this.companies != null)
            {
                this.companies.Clear();
                this.companies = null;
                System.GC.Collect();
            }
        }

        /// <summary>
        /// Implemented explicitly, so it is reached only through an IDisposable reference or a
        /// using statement; it does the same as ExplicitCleanUp.
        /// </summary>
        void IDisposable.Dispose()
        {
            this.ExplicitCleanUp();
        }

        /// <summary>
        /// Each HasAnnual... getter below runs LookFor1099Data first, which can scan every vendor,
        /// and then returns its own flag.
        /// </summary>
        public bool HasAnnual1099MiscData
        {
            get
            {
                this.LookFor1099Data();
                return this._hasAnnual1099MiscData;
            }
        }

        public bool HasAnnual1099NecData
        {
            get
            {
                this.LookFor1099Data();
                return this._hasAnnual1099NecData;
            }
        }

        public bool HasAnnual1099IntData
        {
            get
            {
                this.LookFor1099Data();
                return this._hasAnnual1099IntData;
            }
        }

        public bool HasAnnual1099DivData
        {
            get
            {
                this.LookFor1099Data();
                return this._hasAnnual1099DivData;
            }
        }

        public bool HasAnnual1099PATRData
        {
            get
            {
                this.LookFor1099Data();
                return this._hasAnnual1099PATRData;
            }
        }

        public bool HasAnnual1099SData
        {
            get
            {
                this.LookFor1099Data();
                return this._hasAnnual1099SData;
            }
        }
        public bool HasAnnual1042SData
        {
            get
            {
                this.LookFor1099Data();
                return this._hasAnnual1042SData;
            }
        }
        public bool HasAnnual1098Data
        {
            get
            {
                this.LookFor1099Data();
                return this._hasAnnual1098Data;
            }
        }
        public bool HasAnnual1098CData
        {
            get
            {
                this.LookFor1099Data();
                return this._hasAnnual1098CData;
            }
        }
        public bool HasAnnual1098EData
        {
            get
            {
                this.LookFor1099Data();
                return this._hasAnnual1098EData;
            }
        }
        public bool HasAnnual1098TData
        {
            get
            {
                this.LookFor1099Data();
                return this._hasAnnual1098TData;
            }
        }
        public bool HasAnnual1099BData
        {
            get
            {
                this.LookFor1099Data();
                return this._hasAnnual1099BData;
            }
        }
        public bool HasAnnual1099CData
        {
            get
            {
                this.LookFor1099Data();
                return this._hasAnnual1099CData;
            }
        }
        public bool HasAnnual1099KData
        {
            get
            {
                this.LookFor1099Data();
                return this._hasAnnual1099KData;
            }
        }
        public bool HasAnnual1099OIDData
        {
            get
            {
                this.LookFor1099Data();
                return this._hasAnnual1099OIDData;
            }
        }
        public bool HasAnnual1099RData
        {
            get
            {
                this.LookFor1099Data();
                return this._hasAnnual1099RData;
            }
        }
        public bool HasAnnualW2GData
        {
            get
            {
                this.LookFor1099Data();
                return this._hasAnnualW2GData;
            }
        }

        /// <summary>
        /// Checked directly on employees each time instead of through the vendor scan, so the
        /// result is not kept.
        /// </summary>
        public bool HasAnnual1095CData
        {
            get
            {
                foreach (XmlCompanyData company in companies)
                {
                    foreach (XmlEmployeeData employee in company.Employees)
                    {
                        if (employee.Has1095CInfo)
                        {
                            return true;
                        }
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// Returns the union of every company's stored "AnnualStateW2States" values, with
        /// duplicates removed. The other ...StatesWithData and ...CodesWithData properties do the
        /// same with their own storage keys.
        /// </summary>
        public List<string> AnnualStateWithholdingStatesWithData
        {
            get
            {
                List<string> states = new List<string>();
                // Need to loop through all the companies to make sure we are representing all jursidictions with data
                foreach (XmlCompanyData company in companies)
                {
                    states.AddRange(XmlCompanyData.GetCompanyStorage(company.CompanyID, "AnnualStateW2States"));
                }
                return states.Distinct().ToList();
            }
        }

        public List<string> AnnualStateSutaStatesWithData
        {
            get
            {
                List<string> states = new List<string>();
                // Need to loop through all the companies to make sure we are representing all jursidictions with data
                foreach (XmlCompanyData company in companies)
                {
                    states.AddRange(XmlCompanyData.GetCompanyStorage(company.CompanyID, "AnnualSutaStates"));
                }
                return states.Distinct().ToList();
            }
        }

        public List<string> AnnualLocalWithholdingStatesWithData
        {
            get
            {
                List<string> states = new List<string>();
                // Need to loop through all the companies to make sure we are representing all jursidictions with data
                foreach (XmlCompanyData company in companies)
                {
                    states.AddRange(XmlCompanyData.GetCompanyStorage(company.CompanyID, "AnnualLocalW2States"));
                }
                return states.Distinct().ToList();
            }
        }

        public List<string> AnnualLocalOtherStatesWithData
        {
            get
            {
                List<string> states = new List<string>();
                // Need to loop through all the companies to make sure we are representing all jursidictions with data
                foreach (XmlCompanyData company in companies)
                {
                    states.AddRange(XmlCompanyData.GetCompanyStorage(company.CompanyID, "AnnualLocalOtherStates"));
                }
                return states.Distinct().ToList();
            }
        }

        /// <summary>
        /// Applies the same test as the first step of HasQuarterlyData: company 941 wages only.
        /// </summary>
        public bool HasQuarterly941Data
        {
            get
            {
                foreach (XmlCompanyData company in companies)
                {
                    if (company.Total941Wages > 0)
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        public List<string> QuarterlyStateWithholdingStatesWithData
        {
            get
            {
                List<string> states = new List<string>();
                // Need to loop through all the companies to make sure we are representing all jursidictions with data
                foreach (XmlCompanyData company in companies)
                {
                    states.AddRange(XmlCompanyData.GetCompanyStorage(company.CompanyID, "QuarterlyStateW2States"));
                }
                return states.Distinct().ToList();
            }
        }

        public List<string> QuarterlyStateSutaStatesWithData
        {
            get
            {
                List<string> states = new List<string>();
                // Need to loop through all the companies to make sure we are representing all jursidictions with data
                foreach (XmlCompanyData company in companies)
                {
                    states.AddRange(XmlCompanyData.GetCompanyStorage(company.CompanyID, "QuarterlySutaStates"));
                }
                return states.Distinct().ToList();
            }
        }

        public List<string> QuarterlyLocalWithholdingStatesWithData
        {
            get
            {
                List<string> states = new List<string>();
                // Need to loop through all the companies to make sure we are representing all jursidictions with data
                foreach (XmlCompanyData company in companies)
                {
                    states.AddRange(XmlCompanyData.GetCompanyStorage(company.CompanyID, "QuarterlyLocalW2States"));
                }
                return states.Distinct().ToList();
            }
        }

        public List<string> QuarterlyLocalOtherStatesWithData
        {
            get
            {
                List<string> states = new List<string>();
                // Need to loop through all the companies to make sure we are representing all jursidictions with data
                foreach (XmlCompanyData company in companies)
                {
                    states.AddRange(XmlCompanyData.GetCompanyStorage(company.CompanyID, "QuarterlyLocalOtherStates"));
                }
                return states.Distinct().ToList();
            }
        }

        public List<string> MonthlyStateWithholdingStatesWithData
        {
            get
            {
                List<string> states = new List<string>();
                // Need to loop through all the companies to make sure we are representing all jursidictions with data
                foreach (XmlCompanyData company in companies)
                {
                    states.AddRange(XmlCompanyData.GetCompanyStorage(company.CompanyID, "MonthlyStateW2States"));
                }
                return states.Distinct().ToList();
            }
        }

        public List<string> MonthlyStateSutaStatesWithData
        {
            get
            {
                List<string> states = new List<string>();
                // Need to loop through all the companies to make sure we are representing all jursidictions with data
                foreach (XmlCompanyData company in companies)
                {
                    states.AddRange(XmlCompanyData.GetCompanyStorage(company.CompanyID, "MonthlySutaStates"));
                }
                return states.Distinct().ToList();
            }
        }

        public List<string> MonthlyLocalWithholdingStatesWithData
        {
            get
            {
                List<string> states = new List<string>();
                // Need to loop through all the companies to make sure we are representing all jursidictions with data
                foreach (XmlCompanyData company in companies)
                {
                    states.AddRange(XmlCompanyData.GetCompanyStorage(company.CompanyID, "MonthlyLocalW2States"));
                }
                return states.Distinct().ToList();
            }
        }

        /// <summary>
        /// Returns the local W-2 codes with Act 32 codes folded in. If any code starts with
        /// "US-PA-" and is not Philadelphia, all such codes are removed and replaced by
        /// LocalCodesForAct32CombinedReporting. For example, US-PA-A, US-PA-Philadelphia and
        /// US-OH-B become US-PA-Philadelphia and US-OH-B plus the HQ or main jurisdictions.
        /// </summary>
        public List<string> AnnualLocalWithholdingLocalCombinedCodesToShow
        {
            get
            {
                List<string> localCodes = new List<string>();
                // Need to loop through all the companies to make sure we are representing all jursidictions with data
                foreach (XmlCompanyData company in companies)
                {
                    localCodes.AddRange(XmlCompanyData.GetCompanyStorage(company.CompanyID, "AnnualLocalW2LocalCodes"));
                }

                // Nothing is added when no Act 32 code was removed, so data without PA locals
                // never gains a reporting jurisdiction.
                if (localCodes.RemoveAll(a32 => a32.StartsWith("US-PA-") && a32 != "US-PA-Philadelphia") > 0)
                {
                    localCodes.AddRange(this.LocalCodesForAct32CombinedReporting);
                }

                return localCodes.Distinct().ToList();
            }
        }

        /// <summary>
        /// Uses the same storage key as the combined list above but does not fold, so Act 32 codes
        /// appear as stored.
        /// </summary>
        public List<string> AnnualLocalWithholdingLocalCodesWithData
        {
            get
            {
                List<string> localCodes = new List<string>();
                // Need to loop through all the companies to make sure we are representing all jursidictions with data
                foreach (XmlCompanyData company in companies)
                {
                    localCodes.AddRange(XmlCompanyData.GetCompanyStorage(company.CompanyID, "AnnualLocalW2LocalCodes"));
                }
                return localCodes.Distinct().ToList();
            }
        }

        public List<string> QuarterlyLocalWithholdingLocalCodesWithData
        {
            get
            {
                List<string> localCodes = new List<string>();
                // Need to loop through all the companies to make sure we are representing all jursidictions with data
                foreach (XmlCompanyData company in companies)
                {
                    localCodes.AddRange(XmlCompanyData.GetCompanyStorage(company.CompanyID, "QuarterlyLocalW2LocalCodes"));
                }
                return localCodes.Distinct().ToList();
            }
        }

        /// <summary>
        /// Per company, takes the stored HQ reporting jurisdiction if there is one, otherwise the
        /// main one; a company with neither contributes nothing. These are the key names
        /// AlterForPaAct32 passes to StoreOnCompany, so before that method runs the result may be
        /// empty.
        /// </summary>
        public List<string> LocalCodesForAct32CombinedReporting
        {
            get
            {
                List<string> localCodes = new List<string>();
                // Need to loop through all the companies to make sure we are representing all jursidictions with data
                foreach (XmlCompanyData company in companies)
                {
                    List<string> act32Locals = XmlCompanyData.GetCompanyStorage(company.CompanyID, "HQReportingJurisdiction");
                    if(act32Locals == null || act32Locals.Count == 0)
                    {
                        List<string> fallbackMainReportingLocals = XmlCompanyData.GetCompanyStorage(company.CompanyID, "MainReportingJurisdiction");
                        if (fallbackMainReportingLocals != null && fallbackMainReportingLocals.Count > 0)
                        {
                            localCodes.AddRange(fallbackMainReportingLocals);
                        }
                    }
                    else
                    {
                        localCodes.AddRange(act32Locals);
                    }
                    
                }
                return localCodes.Distinct().ToList();
            }
        }

        /// <summary>
        /// Folds Act 32 codes like AnnualLocalWithholdingLocalCombinedCodesToShow; the annual and
        /// quarterly ...LocalCodesWithData properties do not.
        /// </summary>
        public List<string> MonthlyLocalWithholdingLocalCodesWithData
        {
            get
            {
                List<string> localCodes = new List<string>();
                // Need to loop through all the companies to make sure we are representing all jursidictions with data
                foreach (XmlCompanyData company in companies)
                {
                    localCodes.AddRange(XmlCompanyData.GetCompanyStorage(company.CompanyID, "MonthlyLocalW2LocalCodes"));
                }
                if (localCodes.RemoveAll(a32 => a32.StartsWith("US-PA-") && a32 != "US-PA-Philadelphia") > 0)
                {
                    localCodes.AddRange(this.LocalCodesForAct32CombinedReporting);
                }
                return localCodes.Distinct().ToList();
            }
        }

        public List<string> AnnualLocalOtherLocalCodesWithData
        {
            get
            {
                List<string> localCodes = new List<string>();
                // Need to loop through all the companies to make sure we are representing all jursidictions with data
                foreach (XmlCompanyData company in companies)
                {
                    localCodes.AddRange(XmlCompanyData.GetCompanyStorage(company.CompanyID, "AnnualLocalOtherLocalCodes"));
                }
                return localCodes.Distinct().ToList();
            }
        }

        public List<string> QuarterlyLocalOtherLocalCodesWithData
        {
            get
            {
                List<string> localCodes = new List<string>();
                // Need to loop through all the companies to make sure we are representing all jursidictions with data
                foreach (XmlCompanyData company in companies)
                {
                    localCodes.AddRange(XmlCompanyData.GetCompanyStorage(company.CompanyID, "QuarterlyLocalOtherLocalCodes"));
                }
                return localCodes.Distinct().ToList();
            }
        }

        public List<string> MonthlyLocalOtherLocalCodesWithData
        {
            get
            {
                List<string> localCodes = new List<string>();
                // Need to loop through all the companies to make sure we are representing all jursidictions with data
                foreach (XmlCompanyData company in companies)
                {
                    localCodes.AddRange(XmlCompanyData.GetCompanyStorage(company.CompanyID, "MonthlyLocalOtherLocalCodes"));
                }
                return localCodes.Distinct().ToList();
            }
        }

        /// <summary>
        /// Returns the new-hire states from company storage, plus any state whose row has a
        /// SutaTaxRate that parses to more than zero. If the submitter lacks either new-hire date,
        /// the whole result is an empty list, discarding any states already gathered from companies
        /// before it.
        /// </summary>
        public List<string> NewHireStatesWithData
        {
            get
            {
                List<string> states = new List<string>();
                
                // Need to loop through all the companies to make sure we are representing all jursidictions with data
                foreach (XmlCompanyData company in companies)
                {
                    // If the submitter has no new hire date info, there are no new hire states
                    if (company.IsSubmitter)
                    {
                        if (company.NewHireStartDate == DateTime.MinValue || company.NewHireEndDate == DateTime.MinValue)
                        {
                            return new List<string>();
                        }
                    }
                    states.AddRange(XmlCompanyData.GetCompanyStorage(company.CompanyID, "NewHireStates"));
                    // Sometime other portions of the application cant populate NewHireStates, but they fill out state wages for the companies
                    // and would still like to see the be accepted into the new hires process.  The code below has been written to address that.
                    foreach (Dictionary<string, object> stateData in company.GetDataForState(null))
                    {
                        decimal taxRate;
                        // State and rate must both be present and non-null. The rate is parsed
                        // from its ToString form under the current culture, and a rate of zero or
                        // one that does not parse is ignored.
                        if (stateData.ContainsKey("State") && stateData.ContainsKey("SutaTaxRate") && stateData["State"] != null && stateData["SutaTaxRate"] != null)
                        {
                            if (decimal.TryParse(stateData["SutaTaxRate"].ToString(), out taxRate) && taxRate > 0)
                            {
                                states.Add(stateData["State"].ToString());
                            }
                        }
                    }
                }
                return states.Distinct().ToList();
            }
        }

        /// <summary>
        /// Works like NewHireStatesWithData but reads "ContractorNewHireStates" from storage; the
        /// SUTA-rate fallback still adds the same states as for employees.
        /// </summary>
        public List<string> ContractorNewHireStatesWithData
        {
            get
            {
                List<string> states = new List<string>();

                // Need to loop through all the companies to make sure we are representing all jursidictions with data
                foreach (XmlCompanyData company in companies)
                {
                    // If the submitter has no new hire date info, there are no new hire states
                    if (company.IsSubmitter)
                    {
                        if (company.NewHireStartDate == DateTime.MinValue || company.NewHireEndDate == DateTime.MinValue)
                        {
                            return new List<string>();
                        }
                    }
                    states.AddRange(XmlCompanyData.GetCompanyStorage(company.CompanyID, "ContractorNewHireStates"));
                    // Sometime other portions of the application cant populate NewHireStates, but they fill out state wages for the companies
                    // and would still like to see the be accepted into the new hires process.  The code below has been written to address that.
                    foreach (Dictionary<string, object> stateData in company.GetDataForState(null))
                    {
                        decimal taxRate;
                        if (stateData.ContainsKey("State") && stateData.ContainsKey("SutaTaxRate") && stateData["State"] != null && stateData["SutaTaxRate"] != null)
                        {
                            if (decimal.TryParse(stateData["SutaTaxRate"].ToString(), out taxRate) && taxRate > 0)
                            {
                                states.Add(stateData["State"].ToString());
                            }
                        }
                    }
                }
                return states.Distinct().ToList();
            }
        }
    }
}
