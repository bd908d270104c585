using System.Xml;

namespace Syvetix.EFP
{
	/// <summary>
	/// LocalOther element is used to provide local tax details for local jurisdictions that are Optional to this container
	/// </summary>
	public class XmlEmployeeLocalOther : XmlEmployeeLocalData
	{
		/// <summary>
		/// Construct function
		/// </summary>
		/// <param name="reader">The reader object for latest xml data</param>
		/// <param name="parent">The parent object</param>
		public XmlEmployeeLocalOther(XmlReader reader, XmlData parent)
			: base(reader, parent)
		{
		}

		/// <summary>
		/// PSDCode element holds the code of the Public Service Division
		/// </summary>
		public override string PSDCode
		{
			get
			{
				// A missing key yields null rather than throwing, so optional elements absent from
				// the XML read as null.
				if (Data.ContainsKey("oPSDCode"))
				{
					// Setters store through AddData with false, whose effect is defined in the
					// base class; the getter only casts what is stored.
					return (string)Data["oPSDCode"];
				}
				return null;
			}
			set
			{
				AddData("oPSDCode", value, false);
			}
		}

		/// <summary>
		/// TaxType element is used for code sorting
		/// </summary>
		public override string TaxType
		{
			get
			{
				if (Data.ContainsKey("TaxType"))
				{
					return (string)Data["TaxType"];
				}
				return null;
			}
			set
			{
				AddData("TaxType", value, false);
			}
		}

		/// <summary>
		/// Description element holds the local business tax description
		/// </summary>
		public override string Description
		{
			get
			{
				if (Data.ContainsKey("LocalOtherDescription"))
				{
					return (string)Data["LocalOtherDescription"];
				}
				return null;
			}
			set
			{
				AddData("LocalOtherDescription", value, false);
			}
		}

		/// <summary>
		/// Address1 element holds the first line of the postal address
		/// </summary>
		public override string Address1
		{
			get
			{
				// Address keys carry an "oh" prefix, PSD and worksite keys an "o" prefix, keeping
				// this record's entries apart from other local records sharing the same key names.
				if (Data.ContainsKey("ohAddress1"))
				{
					return (string)Data["ohAddress1"];
				}
				return null;
			}
			set
			{
				AddData("ohAddress1", value, false);
			}
		}

		/// <summary>
		/// Address2 element holds the second line of the postal address
		/// </summary>
		public override string Address2
		{
			get
			{
				if (Data.ContainsKey("ohAddress2"))
				{
					return (string)Data["ohAddress2"];
				}
				return null;
			}
			set
			{
				AddData("ohAddress2", value, false);
			}
		}

		/// <summary>
		/// City element holds the city of the address
		/// </summary>
		public override string City
		{
			get
			{
				if (Data.ContainsKey("ohCity"))
				{
					return (string)Data["ohCity"];
				}
				return null;
			}
			set
			{
				AddData("ohCity", value, false);
			}
		}

		/// <summary>
		/// HomeState element holds the state of the address
		/// </summary>
		public override string HomeState
		{
			get
			{
				if (Data.ContainsKey("ohState"))
				{
					return (string)Data["ohState"];
				}
				return null;
			}
			set
			{
				AddData("ohState", value, false);
			}
		}

		/// <summary>
		/// Zip element holds the Zip code of the address
		/// </summary>
		public override string Zip
		{
			get
			{
				if (Data.ContainsKey("ohZip"))
				{
					return (string)Data["ohZip"];
				}
				return null;
			}
			set
			{
				AddData("ohZip", value, false);
			}
		}

		/// <summary>
		/// ZipExtension element holds the extended zip code of the address
		/// </summary>
		public override string ZipExtension
		{
			get
			{
				if (Data.ContainsKey("ohZipExtension"))
				{
					return (string)Data["ohZipExtension"];
				}
				return null;
			}
			set
			{
				AddData("ohZipExtension", value, false);
			}
		}

		/// <summary>
		/// WorksiteID element is a unique identifier that is provided by the employer
		/// </summary>
		public override string WorksiteID
		{
			get
			{
				if (Data.ContainsKey("oWorksiteID"))
				{
					return (string)Data["oWorksiteID"];
				}
				return null;
			}
			set
			{
				AddData("oWorksiteID", value, false);
			}
		}

		/// <summary>
		/// HomePSDCode element holds the home code of the Public Service Division
		/// </summary>
		public override string HomePSDCode
		{
			get
			{
				if (Data.ContainsKey("ohPSDCode"))
				{
					return (string)Data["ohPSDCode"];
				}
				return null;
			}
			set
			{
				AddData("ohPSDCode", value, false);
			}
		}

		/// <summary>
		/// Amount of monthly local wages reported as payroll.
		/// </summary>
		public override decimal MonthlyLocalWages
		{
			get
			{
				// Wage and withholding amounts have no setter here, so they come only from the
				// base class loading the XML; an absent element reads as 0, not null.
				if (Data.ContainsKey("MonthlyOtherLocalWages"))
				{
					// The stored value must already be a boxed decimal; any other stored type
					// makes this unboxing cast throw InvalidCastException.
					return (decimal)Data["MonthlyOtherLocalWages"];
				}
				return 0;
			}
		}

		/// <summary>
		/// Amount of local tax withheld reported as payroll local tax deductions.
		/// </summary>
		public override decimal MonthlyLocalTaxWithheld
		{
			get
			{
				// Keys use the "Other" infix, such as MonthlyOtherLocalTaxWithheld, so these
				// totals stay separate from the base local totals.
				if (Data.ContainsKey("MonthlyOtherLocalTaxWithheld"))
				{
					return (decimal)Data["MonthlyOtherLocalTaxWithheld"];
				}
				return 0;
			}
		}

		/// <summary>
		/// Amount of quarterly local wages reported for the local business tax.
		/// </summary>
		public override decimal QuarterlyLocalWages
		{
			get
			{
				if (Data.ContainsKey("QuarterlyOtherLocalWages"))
				{
					return (decimal)Data["QuarterlyOtherLocalWages"];
				}
				return 0;
			}
		}

		/// <summary>
		/// Amount of local tax taken out of employee
		/// </summary>
		public override decimal QuarterlyLocalTaxWithheld
		{
			get
			{
				if (Data.ContainsKey("QuarterlyOtherLocalTaxWithheld"))
				{
					return (decimal)Data["QuarterlyOtherLocalTaxWithheld"];
				}
				return 0;
			}
		}

		/// <summary>
		/// Amount of annual local wages actually paid for the local business tax.
		/// </summary>
		public override decimal AnnualLocalWages
		{
			get
			{
				if (Data.ContainsKey("AnnualOtherLocalWages"))
				{
					return (decimal)Data["AnnualOtherLocalWages"];
				}
				return 0;
			}
		}

		/// <summary>
		/// Amount of annual local tax withheld reported as payroll local tax deductions
		/// </summary>
		public override decimal AnnualLocalTaxWithheld
		{
			get
			{
				if (Data.ContainsKey("AnnualOtherLocalTaxWithheld"))
				{
					return (decimal)Data["AnnualOtherLocalTaxWithheld"];
				}
				return 0;
			}
		}
	}
}
