/*
 * Typed property views over the `Data` dictionary of `XmlData` records for employee Suta, state
 * W-2, dependent, other-state and local tax figures. Most getters return null or zero when their
 * key is absent. Otherwise they cast directly, so a stored value of another type throws
 * `InvalidCastException`. `XmlEmployeeLocalData` declares the local fields abstract and derives an
 * effective rate from the first period with positive wages and withholding.
 * `XmlEmployeeLocalW2Data` maps those fields onto specific `Data` keys.
 */
using System;
using System.Xml;
using System.Collections.Generic;


namespace Syvetix.EFP
{
	/// <summary>
	/// Suta wage totals per period for one state. Each getter returns zero for an absent key, so
	/// zero and missing can't be told apart.
	/// </summary>
	public class XmlEmployeeSutaData : XmlData
	{
		public XmlEmployeeSutaData(XmlReader reader, XmlData parent)
			: base(reader, parent)
		{
		}

		public string State
		{
			get
			{
				// A present value that is not a string throws on the cast rather than returning
				// null.
				if (Data.ContainsKey("State"))
					return (string)Data["State"];

				return null;
			}
		}

		public decimal MonthlySutaWages
		{
			get
			{
				// The cast unboxes, so the stored value must be a boxed decimal exactly; a boxed
				// double or int throws.
				if (Data.ContainsKey("MonthlySutaWages"))
					return (decimal)Data["MonthlySutaWages"];
				return decimal.Zero;
			}
		}

		public decimal QuarterlySutaWages
		{
			get
			{
				if (Data.ContainsKey("QuarterlySutaWages"))
					return (decimal)Data["QuarterlySutaWages"];
				return decimal.Zero;
			}
		}

		public decimal AnnualSutaWages
		{
			get
			{
				if (Data.ContainsKey("AnnualSutaWages"))
					return (decimal)Data["AnnualSutaWages"];
				return decimal.Zero;
			}
		}

		public decimal QuarterlyTaxableWages
		{
			get
			{
				if (Data.ContainsKey("QuarterlyTaxableWages"))
					return (decimal)Data["QuarterlyTaxableWages"];
				return decimal.Zero;
			}
		}

		public decimal QuarterlySutaExcessWages
		{
			get
			{
				if (Data.ContainsKey("QuarterlySutaExcessWages"))
					return (decimal)Data["QuarterlySutaExcessWages"];
				return decimal.Zero;
			}
		}
	}

	/// <summary>
	/// State wages and tax withheld for monthly, quarterly and annual periods, with the same
	/// zero-on-missing rule.
	/// </summary>
	public class XmlEmployeeStateW2Data : XmlData
	{
		public XmlEmployeeStateW2Data(XmlReader reader, XmlData parent)
			: base(reader, parent)
		{
		}

		public string State
		{
			get
			{
				if (Data.ContainsKey("State"))
					return (string)Data["State"];

				return null;
			}
		}

		public decimal MonthlyStateWages
		{
			get
			{
				// Missing keys read as zero, the same as a recorded zero amount.
				if (Data.ContainsKey("MonthlyStateWages"))
					return (decimal)Data["MonthlyStateWages"];
				return decimal.Zero;
			}
		}

		public decimal MonthlyStateTaxWithheld
		{
			get
			{
				if (Data.ContainsKey("MonthlyStateTaxWithheld"))
					return (decimal)Data["MonthlyStateTaxWithheld"];
				return decimal.Zero;
			}
		}

		public decimal QuarterlyStateWages
		{
			get
			{
				if (Data.ContainsKey("QuarterlyStateWages"))
					return (decimal)Data["QuarterlyStateWages"];
				return decimal.Zero;
			}
		}

		public decimal QuarterlyStateTaxWithheld
		{
			get
			{
				if (Data.ContainsKey("QuarterlyStateTaxWithheld"))
					return (decimal)Data["QuarterlyStateTaxWithheld"];
				return decimal.Zero;
			}
		}

		public decimal AnnualStateWages
		{
			get
			{
				if (Data.ContainsKey("AnnualStateWages"))
					return (decimal)Data["AnnualStateWages"];
				return decimal.Zero;
			}
		}

		public decimal AnnualStateTaxWithheld
		{
			get
			{
				if (Data.ContainsKey("AnnualStateTaxWithheld"))
					return (decimal)Data["AnnualStateTaxWithheld"];
				return decimal.Zero;
			}
		}
	}

	/// <summary>
	/// Exposes only `DependentID`, which is null when the key is absent.
	/// </summary>
	public class XmlDependentData : XmlData
	{
		public XmlDependentData(XmlReader reader, XmlData parent)
			: base(reader, parent)
		{
		}

		public string DependentID
		{
			get
			{
				if (Data.ContainsKey("DependentID"))
					return (string)Data["DependentID"];

				return null;
			}
		}
	}

	/// <summary>
	/// Disability, other, workers compensation and Suta tip figures for one state, each zero when
	/// absent.
	/// </summary>
	public class XmlEmployeeStateOtherData : XmlData
	{
		public XmlEmployeeStateOtherData(XmlReader reader, XmlData parent)
			: base(reader, parent)
		{
		}

		public string State
		{
			get
			{
				if (Data.ContainsKey("State"))
					return (string)Data["State"];

				return null;
			}
		}

		public decimal AnnualDisabilityWages
		{
			get
			{
				if (Data.ContainsKey("AnnualDisabilityWages"))
					return (decimal)Data["AnnualDisabilityWages"];
				return decimal.Zero;
			}
		}

		public decimal AnnualDisabilityTaxWithheld
		{
			get
			{
				if (Data.ContainsKey("AnnualDisabilityTaxWithheld"))
					return (decimal)Data["AnnualDisabilityTaxWithheld"];
				return decimal.Zero;
			}
		}

		public decimal QuarterlyDisabilityWages
		{
			get
			{
				if (Data.ContainsKey("QuarterlyDisabilityWages"))
					return (decimal)Data["QuarterlyDisabilityWages"];
				return decimal.Zero;
			}
		}

		public decimal QuarterlyDisabilityTaxWithheld
		{
			get
			{
				if (Data.ContainsKey("QuarterlyDisabilityTaxWithheld"))
					return (decimal)Data["QuarterlyDisabilityTaxWithheld"];
				return decimal.Zero;
			}
		}

		public decimal QuarterlyOtherWages
		{
			get
			{
				if (Data.ContainsKey("QuarterlyOtherWages"))
					return (decimal)Data["QuarterlyOtherWages"];
				return decimal.Zero;
			}
		}

		public decimal QuarterlyWorkersCompensationWages
		{
			get
			{
				if (Data.ContainsKey("QuarterlyWorkersCompensationWages"))
					return (decimal)Data["QuarterlyWorkersCompensationWages"];
				return decimal.Zero;
			}
		}

		public decimal QuarterlyWorkersCompensationInsurance
		{
			get
			{
				if (Data.ContainsKey("QuarterlyWorkersCompensationInsurance"))
					return (decimal)Data["QuarterlyWorkersCompensationInsurance"];
				return decimal.Zero;
			}
		}

		public decimal QuarterlySutaTips
		{
			get
			{
				// Same unboxing rule: a stored non-decimal value throws here.
				if (Data.ContainsKey("QuarterlySutaTips"))
					return (decimal)Data["QuarterlySutaTips"];
				return decimal.Zero;
			}
		}
	}

	/// <summary>
	/// Base for local tax records. `State`, `LocalCode` and `MunicipalityCode` index `Data`
	/// directly, so an absent key throws `KeyNotFoundException` instead of returning null.
	/// </summary>
	public abstract class XmlEmployeeLocalData : XmlData
	{
		public XmlEmployeeLocalData(XmlReader reader, XmlData parent)
			: base(reader, parent)
		{
		}

		public string State
		{
			get { return (string)Data["State"]; }
		}

		public string LocalCode
		{
			get { return (string)Data["LocalCode"]; }
			// These two setters pass true as `AddData`'s third argument, while the W-2 subclass
			// setters pass false.
			set { AddData("LocalCode", value, true); }
		}

		public string MunicipalityCode
		{
			get { return (string)Data["MunicipalityCode"]; }
			set { AddData("MunicipalityCode", value, true); }
		}


		public abstract string Description { get; set; }
		public abstract string TaxType { get; set; }
		public abstract string PSDCode { get; set; }
		public abstract string Address1 { get; set; }
		public abstract string Address2 { get; set; }
		public abstract string City { get; set; }
		public abstract string HomeState { get; set; }
		public abstract string Zip { get; set; }
		public abstract string ZipExtension { get; set; }
		public abstract string HomePSDCode { get; set; }
		public abstract string WorksiteID { get; set; }
		public abstract decimal MonthlyLocalWages { get;}
		public abstract decimal MonthlyLocalTaxWithheld { get;}
		public abstract decimal QuarterlyLocalWages { get;}
		public abstract decimal QuarterlyLocalTaxWithheld { get;}
		public abstract decimal AnnualLocalWages { get;}
		public abstract decimal AnnualLocalTaxWithheld { get;}
		/// <summary>
		/// Tries monthly, then quarterly, then annual figures and uses the first period whose wages
		/// and withholding are both positive. For example, with monthly wages 0, quarterly wages
		/// 5000 and quarterly withholding 125, the result is 125 / 5000 = 0.025.
		/// </summary>
		public decimal EffectiveTaxRate
		{
			get
			{
				// Requiring both values to be positive avoids dividing by zero and skips a period
				// with wages but no withholding. Monthly wages 1000 with withholding 0 falls
				// through to the quarterly check.
				if (MonthlyLocalWages > 0 && MonthlyLocalTaxWithheld > 0)
				{
					// Rounds to three places with the decimal default of ties to even, so 0.0125
					// becomes 0.012.
					return Math.Round(MonthlyLocalTaxWithheld / MonthlyLocalWages, 3);
				}
				else if (QuarterlyLocalWages > 0 && QuarterlyLocalTaxWithheld > 0)
				{
					return Math.Round(QuarterlyLocalTaxWithheld / QuarterlyLocalWages, 3);
				}
				else if (AnnualLocalWages > 0 && AnnualLocalTaxWithheld > 0)
				{
					return Math.Round(AnnualLocalTaxWithheld / AnnualLocalWages, 3);
				}
				else
				{
					// Zero when no period qualifies, which includes negative amounts.
					return 0;
				}
			}
		}
	}

	/// <summary>
	/// Concrete local W-2 record. `Description` is stored under "LocalDescription", `TaxType` under
	/// "LocalTaxType", home address fields under "lh"-prefixed keys and `WorksiteID` under
	/// "lWorksiteID".
	/// </summary>
	public class XmlEmployeeLocalW2Data : XmlEmployeeLocalData
	{
		public XmlEmployeeLocalW2Data(XmlReader reader, XmlData parent)
			: base(reader, parent)
		{
		}

		public override string PSDCode
		{
			get
			{
				if (Data.ContainsKey("PSDCode"))
					return (string)Data["PSDCode"];
				return null;
			}
			set
			{
				// Unlike the address setters, a null here is passed to `AddData` without removing
				// the existing entry first.
				AddData("PSDCode", value, false);
			}
		}

		public override string Description
		{
			get
			{
				if (Data.ContainsKey("LocalDescription"))
					return (string)Data["LocalDescription"];
				return null;
			}
			set
			{
				AddData("LocalDescription", value, false);
			}
		}

		public override string Address1
		{
			get
			{
				if (Data.ContainsKey("lhAddress1"))
					return (string)Data["lhAddress1"];
				return null;
			}
			set
			{
				// A null value removes the existing entry before `AddData` is called with that
				// null.
				if (value == null) Data.Remove("lhAddress1");
				AddData("lhAddress1", value, false);
			}
		}

		public override string Address2
		{
			get
			{
				if (Data.ContainsKey("lhAddress2"))
					return (string)Data["lhAddress2"];
				return null;
			}
			set
			{
				if (value == null) Data.Remove("lhAddress2");
				AddData("lhAddress2", value, false);
			}
		}

		public override string TaxType
		{
			get
			{
				if (Data.ContainsKey("LocalTaxType"))
					return (string)Data["LocalTaxType"];
				return null;
			}
			set
			{
				// Removing on null lets the getter fall back to null through the missing-key
				// check.
				if (value == null) Data.Remove("LocalTaxType");
				AddData("LocalTaxType", value, false);
			}
		}

		public override string City
		{
			get
			{
				if (Data.ContainsKey("lhCity"))
					return (string)Data["lhCity"];
				return null;
			}
			set
			{
				if (value == null) Data.Remove("lhCity");
				AddData("lhCity", value, false);
			}
		}

		public override string HomeState
		{
			get
			{
				if (Data.ContainsKey("lhState"))
					return (string)Data["lhState"];
				return null;
			}
			set
			{
				if (value == null) Data.Remove("lhState");
				AddData("lhState", value, false);
			}
		}

		public override string Zip
		{
			get
			{
				if (Data.ContainsKey("lhZip"))
					return (string)Data["lhZip"];
				return null;
			}
			set
			{
				if (value == null) Data.Remove("lhZip");
				AddData("lhZip", value, false);
			}
		}

		public override string ZipExtension
		{
			get
			{
				if (Data.ContainsKey("lhZipExtension"))
					return (string)Data["lhZipExtension"];
				return null;
			}
			set
			{
				if (value == null) Data.Remove("lhZipExtension");
				AddData("lhZipExtension", value, false);
			}
		}

		public override string WorksiteID
		{
			get
			{
				if (Data.ContainsKey("lWorksiteID"))
					return (string)Data["lWorksiteID"];
				return null;
			}
			set
			{
				if (value == null) Data.Remove("lWorksiteID");
				AddData("lWorksiteID", value, false);
			}
		}

		public override string HomePSDCode
		{
			get
			{
				if (Data.ContainsKey("lhPSDCode"))
					return (string)Data["lhPSDCode"];
				return null;
			}
			set
			{
				if (value == null) Data.Remove("lhPSDCode");
				AddData("lhPSDCode", value, false);
			}
		}

		/// <summary>
		/// The local wage and withholding getters return zero when absent, which `EffectiveTaxRate`
		/// treats as no data for that period.
		/// </summary>
		public override decimal MonthlyLocalWages
		{
			get
			{
				if (Data.ContainsKey("MonthlyLocalWages"))
					return (decimal)Data["MonthlyLocalWages"];
				return decimal.Zero;
			}
		}

		public override decimal MonthlyLocalTaxWithheld
		{
			get
			{
				if (Data.ContainsKey("MonthlyLocalTaxWithheld"))
					return (decimal)Data["MonthlyLocalTaxWithheld"];
				return decimal.Zero;
			}
		}

		public override decimal QuarterlyLocalWages
		{
			get
			{
				if (Data.ContainsKey("QuarterlyLocalWages"))
					return (decimal)Data["QuarterlyLocalWages"];
				return decimal.Zero;
			}
		}

		public override decimal QuarterlyLocalTaxWithheld
		{
			get
			{
				if (Data.ContainsKey("QuarterlyLocalTaxWithheld"))
					return (decimal)Data["QuarterlyLocalTaxWithheld"];
				return decimal.Zero;
			}
		}

		public override decimal AnnualLocalWages
		{
			get
			{
				if (Data.ContainsKey("AnnualLocalWages"))
					return (decimal)Data["AnnualLocalWages"];
				return decimal.Zero;
			}
		}

		public override decimal AnnualLocalTaxWithheld
		{
			get
			{
				// Annual withholding is the last figure `EffectiveTaxRate` consults.
				if (Data.ContainsKey("AnnualLocalTaxWithheld"))
					return (decimal)Data["AnnualLocalTaxWithheld"];
				return decimal.Zero;
			}
		}
	}
}
