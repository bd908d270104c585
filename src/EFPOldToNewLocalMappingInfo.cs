namespace Syvetix.EFP
{
	/// <summary>
	/// This class contains the information from the local tax code mapping
	/// </summary>
	public class EFPOldToNewLocalMappingInfo
	{
		/// <summary>
		/// Syvetix Local Tax Code of the Old Locality Tax Code
		/// </summary>
		public string GSLocalTaxCode
		{ get; set; }

		/// <summary>
		/// Reporting Jurisdiction
		/// </summary>
		public string ReportingJurisdiction
		{ get; set; }

		/// <summary>
		/// State
		/// </summary>
		public string State
		{ get; set; }

		/// <summary>
		/// Local Locale Code
		/// </summary>
		public string LocalCode
		{ get; set; }

		/// <summary>
		/// Municipality Code
		/// </summary>
		public string MunicipalityCode
		{ get; set; }

		/// <summary>
		/// PSD Code
		/// </summary>
		public string PSDCode
		{ get; set; }

		/// <summary>
		/// Tax Type
		/// </summary>
		public string TaxType
		{ get; set; }

		/// <summary>
		/// Local Tax Type
		/// </summary>
		public string LocalTaxType
		{ get; set; }

		/// <summary>
		/// Locality Name
		/// </summary>
		public string LocalityName
		{ get; set; }

		/// <summary>
		/// Reporting Jurisdiction Name
		/// </summary>
		public string ReportingJurisdictionName
		{ get; set; }
	}
}
