/*
 * Wraps one employee element and derives company-level summaries from it as it loads. The
 * constructor checks the employee's hire, rehire and first contractor payment dates against the
 * company's new-hire window. It then touches the child-list properties so their lazy caches fill;
 * the SUTA, state W2 and local lists also record states and local codes on the company through
 * StoreOnCompany. Scalar properties read the Data dictionary and fall back to null, zero or
 * DateTime.MinValue. FillBox16s derives the Puerto Rico box 16 slots on demand, and GetData merges
 * worksite fields into the exported dictionary.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Syvetix.EFP.EFPCommon;

namespace Syvetix.EFP
{
  /// <summary>
  /// Stores the values of a Employee
  /// </summary>
  public class XmlEmployeeData : XmlDataWithStateChildInfo
  {
    /// <summary>
    /// Company summaries are recorded once, at construction; later changes to dates or children are
    /// not recorded again unless a cache is cleared, as RebuildLocalCaches does for the local
    /// lists.
    /// </summary>
    public XmlEmployeeData(XmlReader reader, XmlData parent) : base(reader, parent)
    {
      // GetCompanyData supplies the new-hire window, the worksite data and the cState fallback
      // used below.
      var comp = this.GetCompanyData();
      bool isNewHire = false;


      // Both window ends must be set. A missing employee date reads as DateTime.MinValue, and a
      // window start that is not MinValue is always later than that, so absent dates never count.
      // Example: HireDate inside the window with RehireDate at MinValue passes on the first test
      // alone.
      if(comp.NewHireStartDate != DateTime.MinValue && comp.NewHireEndDate != DateTime.MinValue)
      {
        //We're either in the date range for a new hire or a rehire.
        if(((comp.NewHireStartDate <= this.HireDate) && (this.HireDate <= comp.NewHireEndDate)) ||
          ((comp.NewHireStartDate <= this.RehireDate) && (this.RehireDate <= comp.NewHireEndDate)))
        {
          // The contractor test below leaves this flag unchanged.
          isNewHire = true;
          //Store the state for the 941c
          if (this.WorksiteID != null && comp.GetWorksiteData(this.WorksiteID).ContainsKey("wState") && comp.GetWorksiteData(this.WorksiteID)["wState"] != null)
          {
            // The worksite's wState is used when the employee has a WorksiteID whose worksite data
            // holds a non-null wState; otherwise the company's cState is stored.
            this.StoreOnCompany("NewHireStates", comp.GetWorksiteData(this.WorksiteID)["wState"].ToString());
          }
          else
          {
            this.StoreOnCompany("NewHireStates", comp.cState);
          }

        }

        //We're looking for contractors with first pay date for 941c.
        if (comp.NewHireStartDate <= this.ContractFirstPaymentDate && this.ContractFirstPaymentDate <= comp.NewHireEndDate)
        {
          // Same worksite-then-company fallback, but stored under a separate
          // ContractorNewHireStates key and independent of the hire test, so one employee can add
          // to both lists.
          if (this.WorksiteID != null && comp.GetWorksiteData(this.WorksiteID).ContainsKey("wState") && comp.GetWorksiteData(this.WorksiteID)["wState"] != null)
          {
            this.StoreOnCompany("ContractorNewHireStates", comp.GetWorksiteData(this.WorksiteID)["wState"].ToString());
          }
          else
          {
            this.StoreOnCompany("ContractorNewHireStates", comp.cState);
          }
        }
      }

      //Check to see if this employee has suta/w2state/w2local/deps
      _ = this.Suta;
      // These reads, like the Suta read just before, run only for their side effects. Each getter
      // fills its cache on first access, and Suta, StateW2, LocalW2 and LocalOther record states
      // on the company while doing so; StateOther and Dependents only fill lists.
      _ = this.StateW2;
      _ = this.StateOther;
      _ = this.LocalW2;
      _ = this.LocalOther;
      _ = this.Dependents;

      //Employee state employed is really the best measure of this.
      if(string.IsNullOrEmpty(this.StateEmployed) == false && isNewHire)
      {
        // Like the worksite state above, StateEmployed is recorded only for a hire or rehire in
        // the new-hire date range.
        this.StoreOnCompany("NewHireStates", this.StateEmployed);
      }
    }

    /// <summary>
    /// Clears and refills the two local lists, then the combined EmployeeLocals list.
    /// EmployeeLocals must be reset last because it copies the other two lists when built and would
    /// otherwise keep the old entries. Refilling also repeats the StoreOnCompany calls for local
    /// states and codes.
    /// </summary>
    public void RebuildLocalCaches()
    {
      this._localOtherCache = null;
      _ = this.LocalOther;
      this._localW2Cache = null;
      _ = this.LocalW2;
      this._employeeLocalsCache = null;
      _ = this.EmployeeLocals;
    }

    #region Boxes
    /// <summary>
    /// Gets the Employee ID
    /// </summary>
    public string EmployeeID
    {
      get
      {
        // ToString turns the found value into text, so a stored number or other object comes back
        // as its string form.
        return this.GetValueOnMeOrInMyParents("EmployeeID").ToString();
      }
    }

    /// <summary>
    /// Returns DateTime.MinValue when the key is missing, null or not parsable; the constructor
    /// relies on that value to treat a date as absent.
    /// </summary>
    public DateTime HireDate
    {
      get
      {
        DateTime dtOut;
        // TryParse follows the current culture, so a text such as 03/04 reads as month/day or
        // day/month depending on the machine's settings.
        if (Data.ContainsKey("HireDate") && Data["HireDate"] != null && DateTime.TryParse(Data["HireDate"].ToString(), out dtOut))
        {
          return dtOut;
        }
        return DateTime.MinValue;
      }
    }

    public bool Has1095CInfo
    {
      get
      {
        // Any key that contains this text anywhere counts, not only an exact key, so one such key
        // makes this true; an employee with none returns false.
        if (this.Data.Keys.Where(k => k.Contains("OfferOfCoverageCode")).Count() > 0)
        {
          return true;
        }

        return false;
      }
    }

    /// <summary>
    /// Same MinValue fallback as HireDate; the constructor compares it with the new-hire window for
    /// the contractor states.
    /// </summary>
    public DateTime ContractFirstPaymentDate
    {
      get
      {
        DateTime dtOut;
        if (Data.ContainsKey("ContractFirstPaymentDate") && Data["ContractFirstPaymentDate"] != null && DateTime.TryParse(Data["ContractFirstPaymentDate"].ToString(), out dtOut))
        {
          return dtOut;
        }
        return DateTime.MinValue;
      }
    }

    /// <summary>
    /// Same fallback; the constructor treats a rehire inside the window like a hire.
    /// </summary>
    public DateTime RehireDate
    {
      get
      {
        DateTime dtOut;
        if (Data.ContainsKey("RehireDate") && Data["RehireDate"] != null && DateTime.TryParse(Data["RehireDate"].ToString(), out dtOut))
        {
          return dtOut;
        }
        return System.DateTime.MinValue;
      }
    }

    /// <summary>
    /// Same MinValue fallback rule as HireDate.
    /// </summary>
    public DateTime TerminationDate
    {
      get
      {
        DateTime dtOut;
        if (Data.ContainsKey("TerminationDate") && Data["TerminationDate"] != null && DateTime.TryParse(Data["TerminationDate"].ToString(), out dtOut))
        {
          return dtOut;
        }
        return System.DateTime.MinValue;
      }
    }

    /// <summary>
    /// Gets the Employee Address1
    /// </summary>
    public string eAddress1
    {
      get
      {
        if (Data.ContainsKey("eAddress1"))
        {
          // The cast accepts a stored string or null; any other stored type throws
          // InvalidCastException. The other e-prefixed getters below follow the same rule.
          return (string)Data["eAddress1"];
        }
        return null;
      }
    }

    /// <summary>
    /// Gets the Employee Address2
    /// </summary>
    public string eAddress2
    {
      get
      {
        if (Data.ContainsKey("eAddress2"))
        {
          return (string)Data["eAddress2"];
        }
        return null;
      }
    }

    /// <summary>
    /// Gets the Employee City
    /// </summary>
    public string eCity
    {
      get
      {
        if (Data.ContainsKey("eCity"))
        {
          return (string)Data["eCity"];
        }
        return null;
      }
    }

    /// <summary>
    /// Gets the Employee State
    /// </summary>
    public string eState
    {
      get
      {
        if (Data.ContainsKey("eState"))
        {
          return (string)Data["eState"];
        }
        return null;
      }
    }

    /// <summary>
    /// Gets the Employee State where person was Employed
    /// </summary>
    public string StateEmployed
    {
      get
      {
        if (Data.ContainsKey("StateEmployed"))
        {
          return (string)Data["StateEmployed"];
        }
        return null;
      }
    }

    /// <summary>
    /// Gets the Employee Zip
    /// </summary>
    public string eZip
    {
      get
      {
        if (Data.ContainsKey("eZip"))
        {
          return (string)Data["eZip"];
        }
        return null;
      }
    }

    /// <summary>
    /// Gets the Employee Zip Extension
    /// </summary>
    public string eZipExtension
    {
      get
      {
        if (Data.ContainsKey("eZipExtension"))
        {
          return (string)Data["eZipExtension"];
        }
        return null;
      }
    }

    /// <summary>
    /// Gets the Employee PSD Code
    /// </summary>
    public string ePSDCode
    {
      get
      {
        if (Data.ContainsKey("ePSDCode"))
        {
          return (string)Data["ePSDCode"];
        }
        return null;
      }
      set
      {
        AddData("ePSDCode", value);
      }
    }

    /// <summary>
    /// Goes through the box16s and cleans them up so you don't have to for PR.
    /// </summary>
    private void FillBox16s()
    {
      // Called by every box 16 getter and, through one of them, by GetData. The slot 1 code key
      // acts as a done marker, so validation runs again on each call until that slot is filled.
      var pr = new SpecialForPR();
      if(Data.ContainsKey("PRExemptSalaries1Code") == false)
      {
        // The nine PRExemptSalaries amounts, each zero when absent, go to the validator with the
        // reporting year; it returns up to three box results plus an error list.
        var box16Result = pr.ValidatePRBox16Codes(GetReportingYear(this), PRExemptSalariesA, PRExemptSalariesB, PRExemptSalariesC, PRExemptSalariesD, PRExemptSalariesE, PRExemptSalariesF, PRExemptSalariesG, PRExemptSalariesH, PRExemptSalariesI);
        // On any error nothing is stored, so the getters report null codes and zero values, and
        // the next getter call validates again.
        if(box16Result.Errors.Count == 0)
        {
          // Each slot is guarded separately because Data.Add throws on a duplicate key. If Box16
          // is null but Box16a is not, slot 1 stays empty and the method reruns later; these
          // guards then stop slots 2 and 3 from being added twice.
          if(Data.ContainsKey("PRExemptSalaries1Code") == false && box16Result.Box16 != null)
          {
            this.Data.Add("PRExemptSalaries1Code", box16Result.Box16.Code);
            this.Data.Add("PRExemptSalaries1Value", box16Result.Box16.Value);
          }
          if (Data.ContainsKey("PRExemptSalaries2Code") == false && box16Result.Box16a != null)
          {
            this.Data.Add("PRExemptSalaries2Code", box16Result.Box16a.Code);
            this.Data.Add("PRExemptSalaries2Value", box16Result.Box16a.Value);
          }
          if (Data.ContainsKey("PRExemptSalaries3Code") == false && box16Result.Box16b != null)
          {
            this.Data.Add("PRExemptSalaries3Code", box16Result.Box16b.Code);
            this.Data.Add("PRExemptSalaries3Value", box16Result.Box16b.Value);
          }
        }
      }
    }

    /// <summary>
    /// Gets the Employee PR Box16
    /// </summary>
    public string PRExemptSalaries1Code
    {
      get
      {
        // Filling happens lazily here, so reading any box 16 property can add keys to Data.
        this.FillBox16s();
        if (Data.ContainsKey("PRExemptSalaries1Code"))
        {
          return Data["PRExemptSalaries1Code"].ToString();
        }
        return null;
      }
    }
    public decimal PRExemptSalaries1Value
    {
      get
      {
        this.FillBox16s();
        if (Data.ContainsKey("PRExemptSalaries1Value"))
        {
          // Zero when no slot 1 was produced, matching the null code from PRExemptSalaries1Code.
          return (decimal)Data["PRExemptSalaries1Value"];
        }
        return decimal.Zero;
      }
    }

    public string PRExemptSalaries2Code
    {
      get
      {
        this.FillBox16s();
        if (Data.ContainsKey("PRExemptSalaries2Code"))
        {
          return Data["PRExemptSalaries2Code"].ToString();
        }
        return null;
      }
    }
    public decimal PRExemptSalaries2Value
    {
      get
      {
        this.FillBox16s();
        if (Data.ContainsKey("PRExemptSalaries2Value"))
        {
          return (decimal)Data["PRExemptSalaries2Value"];
        }
        return decimal.Zero;
      }
    }

    /// <summary>
    /// Gets the Employee Worksite ID
    /// </summary>
    public string WorksiteID
    {
      get
      {
        if (Data.ContainsKey("WorksiteID"))
        {
          return (string)Data["WorksiteID"];
        }
        return null;
      }
      // The constructor reads WorksiteID to choose the new-hire state, so a value set after
      // construction does not change states already recorded.
      set
      {
        AddData("WorksiteID", value);
      }
    }
    #endregion

    /// <summary>
    /// Returns the export dictionary for this employee, with the box 16 slots filled and, when a
    /// worksite is linked, the worksite fields appended.
    /// </summary>
    public override Dictionary<string, object> GetData()
    {
      // Reading this property runs FillBox16s, so the derived box 16 keys are in Data before it is
      // exported.
      _ = this.PRExemptSalaries1Code;

      //add worksite details
      if (Data.ContainsKey("WorksiteID") && !Data.ContainsKey("WorksiteName"))
      {
        // Reached only when the employee has a WorksiteID key but no WorksiteName key; a stored
        // null id falls through to base.GetData below.
        var worksiteId = (string)Data["WorksiteID"];
        if (worksiteId != null)
        {
          // Parent must be an XmlCompanyData here, or this cast throws InvalidCastException. The
          // merge builds a new dictionary and leaves Data unchanged.
          var parent = (XmlCompanyData)Parent;
          var wsData = parent.GetWorksiteData(worksiteId);

          // Worksite fields are merged in, less those the employee already has, such as CompanyID,
          // WorksiteID and the other company keys; the employee's own value stays.
          return Data.Concat(wsData.Where(w => !Data.ContainsKey(w.Key))).ToDictionary(d => d.Key, d => d.Value);
        }
      }

      return base.GetData();
    }

    #region Special Tags
    /// <summary>
    /// Gets the Employee FederalWages
    /// </summary>
    public decimal FederalWages
    {
      get
      {
        if (Data.ContainsKey("FederalWages"))
        {
          // Unboxing needs the stored object to be exactly a decimal; an int or string value
          // throws InvalidCastException. A missing key yields zero, as in every decimal getter
          // below.
          return (decimal)Data["FederalWages"];
        }
        return decimal.Zero;
      }
    }

    /// <summary>
    /// Gets the Employee FederalTaxWithheld
    /// </summary>
    public decimal FederalTaxWithheld
    {
      get
      {
        if (Data.ContainsKey("FederalTaxWithheld"))
        {
          return (decimal)Data["FederalTaxWithheld"];
        }
        return decimal.Zero;
      }
    }

    /// <summary>
    /// Gets the Employee VIGuamOtherTaxWithheld
    /// </summary>
    public decimal VIGuamOtherTaxWithheld
    {
      get
      {
        if (Data.ContainsKey("VIGuamOtherTaxWithheld"))
        {
          return (decimal)Data["VIGuamOtherTaxWithheld"];
        }
        return decimal.Zero;
      }
    }

    /// <summary>
    /// Gets the Employee VIGuamOtherWages
    /// </summary>
    public decimal VIGuamOtherWages
    {
      get
      {
        if (Data.ContainsKey("VIGuamOtherWages"))
        {
          return (decimal)Data["VIGuamOtherWages"];
        }
        return decimal.Zero;
      }
    }

    /// <summary>
    /// Gets the Employee PuertoRicoWages
    /// </summary>
    public decimal PuertoRicoWages
    {
      get
      {
        if (Data.ContainsKey("PuertoRicoWages"))
        {
          return (decimal)Data["PuertoRicoWages"];
        }
        return decimal.Zero;
      }
    }

    public decimal PuertoRicoCommissions
    {
      get
      {
        if (Data.ContainsKey("PuertoRicoCommissions"))
        {
          return (decimal)Data["PuertoRicoCommissions"];
        }
        return decimal.Zero;
      }
    }

    public decimal PuertoRicoAllowances
    {
      get
      {
        if (Data.ContainsKey("PuertoRicoAllowances"))
        {
          return (decimal)Data["PuertoRicoAllowances"];
        }
        return decimal.Zero;
      }
    }

    public decimal PuertoRicoTips
    {
      get
      {
        if (Data.ContainsKey("PuertoRicoTips"))
        {
          return (decimal)Data["PuertoRicoTips"];
        }
        return decimal.Zero;
      }
    }

    public decimal PuertoRicoReimbursedExpenses
    {
      get
      {
        if (Data.ContainsKey("PuertoRicoReimbursedExpenses"))
        {
          return (decimal)Data["PuertoRicoReimbursedExpenses"];
        }
        return decimal.Zero;
      }
    }

    /// <summary>
    /// Gets the Employee PuertoRicoTaxWithheld
    /// </summary>
    public decimal PuertoRicoTaxWithheld
    {
      get
      {
        if (Data.ContainsKey("PuertoRicoTaxWithheld"))
        {
          return (decimal)Data["PuertoRicoTaxWithheld"];
        }
        return decimal.Zero;
      }
    }

    /// <summary>
    /// Gets the Employee PuertoRicoRetirementFund
    /// </summary>
    public decimal PuertoRicoRetirementFund
    {
      get
      {
        if (Data.ContainsKey("PuertoRicoRetirementFund"))
        {
          return (decimal)Data["PuertoRicoRetirementFund"];
        }
        return decimal.Zero;
      }
    }
    public decimal PRExemptSalariesA
    {
      get
      {
        if (Data.ContainsKey("PRExemptSalariesA"))
        {
          return (decimal)Data["PRExemptSalariesA"];
        }
        return decimal.Zero;
      }
    }
    public decimal PRExemptSalariesB
    {
      get
      {
        if (Data.ContainsKey("PRExemptSalariesB"))
        {
          return (decimal)Data["PRExemptSalariesB"];
        }
        return decimal.Zero;
      }
    }
    public decimal PRExemptSalariesC
    {
      get
      {
        if (Data.ContainsKey("PRExemptSalariesC"))
        {
          return (decimal)Data["PRExemptSalariesC"];
        }
        return decimal.Zero;
      }
    }
    public decimal PRExemptSalariesD
    {
      get
      {
        if (Data.ContainsKey("PRExemptSalariesD"))
        {
          return (decimal)Data["PRExemptSalariesD"];
        }
        return decimal.Zero;
      }
    }
    public decimal PRExemptSalariesE
    {
      get
      {
        if (Data.ContainsKey("PRExemptSalariesE"))
        {
          return (decimal)Data["PRExemptSalariesE"];
        }
        return decimal.Zero;
      }
    }
    public decimal PRExemptSalariesF
    {
      get
      {
        if (Data.ContainsKey("PRExemptSalariesF"))
        {
          return (decimal)Data["PRExemptSalariesF"];
        }
        return decimal.Zero;
      }
    }
    public decimal PRExemptSalariesG
    {
      get
      {
        if (Data.ContainsKey("PRExemptSalariesG"))
        {
          return (decimal)Data["PRExemptSalariesG"];
        }
        return decimal.Zero;
      }
    }
    public decimal PRExemptSalariesH
    {
      get
      {
        if (Data.ContainsKey("PRExemptSalariesH"))
        {
          return (decimal)Data["PRExemptSalariesH"];
        }
        return decimal.Zero;
      }
    }
    public decimal PRExemptSalariesI
    {
      get
      {
        if (Data.ContainsKey("PRExemptSalariesI"))
        {
          return (decimal)Data["PRExemptSalariesI"];
        }
        return decimal.Zero;
      }
    }
    #endregion

    #region Child Lists
    #region Suta Caching
    /// <summary>
    /// Null means not yet built; once built, the list is kept for the life of the object, since
    /// RebuildLocalCaches does not reset it.
    /// </summary>
    private List<XmlEmployeeSutaData> _sutaCache;
    /// <summary>
    /// Gets the SUTA
    /// </summary>
    public List<XmlEmployeeSutaData> Suta
    {
      get
      {
        if (this._sutaCache == null)
        {
          this._sutaCache = new List<XmlEmployeeSutaData>();
          if (base.Children.ContainsKey("Suta"))
          {
            // Each child under the Suta key must be an XmlEmployeeSutaData; the foreach cast
            // throws InvalidCastException on any other type.
            foreach (XmlEmployeeSutaData data in base.Children["Suta"])
            {
              // Each period is checked on its own, so one record can list its state under several
              // keys. Example: annual 1000, quarterly 0 and monthly 250 store the state under
              // AnnualSutaStates and MonthlySutaStates. Zero or negative amounts store nothing,
              // yet the record is still cached.
              if(data.AnnualSutaWages > decimal.Zero)
              {
                this.StoreOnCompany("AnnualSutaStates", data.State);
              }
              if (data.QuarterlySutaWages > decimal.Zero)
              {
                this.StoreOnCompany("QuarterlySutaStates", data.State);
              }
              if (data.MonthlySutaWages > decimal.Zero)
              {
                this.StoreOnCompany("MonthlySutaStates", data.State);
              }
              // Added after the state checks whatever the amounts, so the list holds every Suta
              // child in Children order.
              this._sutaCache.Add(data);
            }
          }
        }
        return this._sutaCache;
      }
    }
    #endregion

    #region StateW2
    private List<XmlEmployeeStateW2Data> _stateW2Cache;
    /// <summary>
    /// Gets the StateW2
    /// </summary>
    public List<XmlEmployeeStateW2Data> StateW2
    {
      get
      {
        if (this._stateW2Cache == null)
        {
          // Same lazy build and per-period state recording as Suta, using the state wage amounts
          // and StateW2 keys.
          this._stateW2Cache = new List<XmlEmployeeStateW2Data>();
          if (base.Children.ContainsKey("StateW2"))
          {
            foreach (XmlEmployeeStateW2Data data in base.Children["StateW2"])
            {
              if(data.AnnualStateWages > decimal.Zero)
              {
                this.StoreOnCompany("AnnualStateW2States", data.State);
              }
              if (data.QuarterlyStateWages > decimal.Zero)
              {
                this.StoreOnCompany("QuarterlyStateW2States", data.State);
              }
              if (data.MonthlyStateWages > decimal.Zero)
              {
                this.StoreOnCompany("MonthlyStateW2States", data.State);
              }
              this._stateW2Cache.Add(data);
            }
          }
        }
        return this._stateW2Cache;
      }
    }
    #endregion

    #region StateOther
    private List<XmlEmployeeStateOtherData> _stateOtherCache;
    /// <summary>
    /// Gets the StateOther
    /// </summary>
    public List<XmlEmployeeStateOtherData> StateOther
    {
      get
      {
        if (this._stateOtherCache == null)
        {
          // Lazily copies the StateOther children; unlike the other state lists, it records
          // nothing on the company.
          this._stateOtherCache = new List<XmlEmployeeStateOtherData>();
          if (base.Children.ContainsKey("StateOther"))
          {
            foreach (XmlEmployeeStateOtherData data in base.Children["StateOther"])
            {
              this._stateOtherCache.Add(data);
            }
          }
        }
        return this._stateOtherCache;
      }
    }
    #endregion

    #region LocalW2
    private List<XmlEmployeeLocalW2Data> _localW2Cache;
    /// <summary>
    /// Gets the LocalW2
    /// </summary>
    public List<XmlEmployeeLocalW2Data> LocalW2
    {
      get
      {
        if (this._localW2Cache == null)
        {
          // Built lazily like Suta, but each positive period records both the state and the local
          // code, under matching state and code keys.
          this._localW2Cache = new List<XmlEmployeeLocalW2Data>();
          if (base.Children.ContainsKey("LocalW2"))
          {
            foreach (XmlEmployeeLocalW2Data data in base.Children["LocalW2"])
            {
              if(data.AnnualLocalWages > decimal.Zero)
              {
                this.StoreOnCompany("AnnualLocalW2States", data.State);
                this.StoreOnCompany("AnnualLocalW2LocalCodes", data.LocalCode);
              }
              if (data.QuarterlyLocalWages > decimal.Zero)
              {
                this.StoreOnCompany("QuarterlyLocalW2States", data.State);
                this.StoreOnCompany("QuarterlyLocalW2LocalCodes", data.LocalCode);
              }
              if (data.MonthlyLocalWages > decimal.Zero)
              {
                this.StoreOnCompany("MonthlyLocalW2States", data.State);
                this.StoreOnCompany("MonthlyLocalW2LocalCodes", data.LocalCode);
              }
              this._localW2Cache.Add(data);
            }
          }
        }
        return this._localW2Cache;
      }
    }
    #endregion

    #region LocalOther
    private List<XmlEmployeeLocalOther> _localOtherCache;
    /// <summary>
    /// Gets the LocalOther
    /// </summary>
    public List<XmlEmployeeLocalOther> LocalOther
    {
      get
      {
        if (this._localOtherCache == null)
        {
          // Same pattern as LocalW2 with LocalOther keys; RebuildLocalCaches resets this field to
          // null so the next read rebuilds it.
          this._localOtherCache = new List<XmlEmployeeLocalOther>();
          if (base.Children.ContainsKey("LocalOther"))
          {
            foreach (XmlEmployeeLocalOther data in base.Children["LocalOther"])
            {
              if(data.AnnualLocalWages > decimal.Zero)
              {
                this.StoreOnCompany("AnnualLocalOtherStates", data.State);
                this.StoreOnCompany("AnnualLocalOtherLocalCodes", data.LocalCode);
              }
              if (data.QuarterlyLocalWages > decimal.Zero)
              {
                this.StoreOnCompany("QuarterlyLocalOtherStates", data.State);
                this.StoreOnCompany("QuarterlyLocalOtherLocalCodes", data.LocalCode);
              }
              if (data.MonthlyLocalWages > decimal.Zero)
              {
                this.StoreOnCompany("MonthlyLocalOtherStates", data.State);
                this.StoreOnCompany("MonthlyLocalOtherLocalCodes", data.LocalCode);
              }
              this._localOtherCache.Add(data);
            }
          }
        }
        return this._localOtherCache;
      }
    }
    #endregion

    #region EmployeeLocals
    private List<XmlEmployeeLocalData> _employeeLocalsCache;
    /// <summary>
    /// Gets the Employee Locals
    /// </summary>
    public List<XmlEmployeeLocalData> EmployeeLocals
    {
      get
      {
        if (this._employeeLocalsCache == null)
        {
          // Takes the LocalW2 entries first, then LocalOther, reading both through their getters
          // so they are built if needed. Being a copy, it goes stale when either source is rebuilt
          // unless this field is cleared too.
          this._employeeLocalsCache = new List<XmlEmployeeLocalData>();
          this._employeeLocalsCache.AddRange(this.LocalW2);
          this._employeeLocalsCache.AddRange(this.LocalOther);
        }
        return this._employeeLocalsCache;
      }
    }
    #endregion

    #region Dependents
    private List<XmlDependentData> _dependentsCache;
    /// <summary>
    /// Gets the Dependents
    /// </summary>
    public List<XmlDependentData> Dependents
    {
      get
      {
        if (this._dependentsCache == null)
        {
          // Children are looked up under the singular Dependent key.
          this._dependentsCache = new List<XmlDependentData>();
          if (base.Children.ContainsKey("Dependent"))
          {
            // Each child must be an XmlDependentData or the foreach cast throws.
            foreach (XmlDependentData data in base.Children["Dependent"])
            {
              this._dependentsCache.Add(data);
            }
          }
        }
        return this._dependentsCache;
      }
    }
    #endregion

    #endregion

    public IEnumerable<Dictionary<string, object>> GetDataForLocal(string state, string localCode, string municipalityCode)
    {
      // Passes the arguments unchanged to the inherited GetDataForLocalProtected.
      return this.GetDataForLocalProtected(state, localCode, municipalityCode);
    }

    public IEnumerable<Dictionary<string, object>> GetDataForLocalOther(string state, string localCode, string municipalityCode, string taxType)
    {
      // Same pass-through, with the extra taxType argument.
      return this.GetDataForLocalOtherProtected(state, localCode, municipalityCode, taxType);
    }
  }
}
