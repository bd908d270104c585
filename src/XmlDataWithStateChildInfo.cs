/*
 * Looks up records in this node and its children by state and local codes, through the inherited
 * `GetMyDataAndChildDataWithSearchParameters`. Each query builds a `SearchParameter` list whose
 * keys depend on whether the node's `Name` is "Company". `GetDataForLocalProtected` either gathers
 * children keyed by all three local keys or searches and then drops records that carry a non-empty
 * `TaxType`. `GetDataForLocalOtherProtected` instead adds `TaxType` as a search criterion.
 */
using System;
using System.Xml;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Syvetix.EFP
{
	public class XmlDataWithStateChildInfo : XmlData
	{
		public XmlDataWithStateChildInfo(XmlReader reader, XmlData parent)
			: base(reader, parent)
		{
		}

		/// <summary>
		/// Searches with `State` as the only parameter and passes "Local" as the second argument,
		/// where the local queries pass null.
		/// </summary>
		public virtual IEnumerable<Dictionary<string, object>> GetDataForState(string state)
		{
			List<SearchParameter> parameters = new List<SearchParameter>();
			parameters.Add(new SearchParameter("State", state));
			return GetMyDataAndChildDataWithSearchParameters(parameters, "Local");
		}

		/// <summary>
		/// An iterator, so nothing runs until enumeration. With all three arguments null it walks
		/// every child list and yields `GetData()` of each child whose primary keys include
		/// `State`, `LocalCode` and `MunicipalityCode`.
		/// </summary>
		protected virtual IEnumerable<Dictionary<string, object>> GetDataForLocalProtected(string state, string localCode, string municipalityCode)
		{
			if (state == null && localCode == null && municipalityCode == null)
			{
				foreach (string name in Children.Keys)
				{
					foreach (XmlData child in Children[name])
					{
						if (child.PrimaryKeys.Contains("State") &&
							child.PrimaryKeys.Contains("LocalCode") &&
							child.PrimaryKeys.Contains("MunicipalityCode"))
						{
							yield return child.GetData();
						}
					}
				}
			}
			else
			{
				List<SearchParameter> parameters = new List<SearchParameter>();
				parameters.Add(new SearchParameter("State", state));
				// A "Company" node filters on `State` and only a non-null `LocalCode`. Any other
				// node adds `LocalCode` and `MunicipalityCode` even when they are null.
				if (Name == "Company")
				{
					if (localCode != null) parameters.Add(new SearchParameter("LocalCode", localCode));
				}
				else
				{
					parameters.Add(new SearchParameter("LocalCode", localCode));
					parameters.Add(new SearchParameter("MunicipalityCode", municipalityCode));
				}

				var results = GetMyDataAndChildDataWithSearchParameters(parameters, null).ToList();
				foreach (Dictionary<string, object> data in results)
				{
					// Keeps a record whose `TaxType` is absent, not a string, or empty. For
					// example, "" passes and "X" is dropped.
					if (!data.ContainsKey("TaxType") || !(data["TaxType"] is string) || string.IsNullOrEmpty((string)data["TaxType"]))
						yield return data;
				}
			}
		}

		/// <summary>
		/// Same parameter rules as `GetDataForLocalProtected`, plus `TaxType` for non-Company
		/// nodes. A "Company" node ignores `taxType`.
		/// </summary>
		protected virtual IEnumerable<Dictionary<string, object>> GetDataForLocalOtherProtected(string state, string localCode, string municipalityCode, string taxType)
		{
			List<SearchParameter> parameters = new List<SearchParameter>();
			parameters.Add(new SearchParameter("State", state));
			if (Name == "Company")
			{
				if (localCode != null) parameters.Add(new SearchParameter("LocalCode", localCode));
			}
			else
			{
				parameters.Add(new SearchParameter("LocalCode", localCode));
				parameters.Add(new SearchParameter("MunicipalityCode", municipalityCode));
				parameters.Add(new SearchParameter("TaxType", taxType));
			}
			return GetMyDataAndChildDataWithSearchParameters(parameters, null);
		}
	}
}
