namespace Syvetix.EFP
{
	/// <summary>
	/// Local contains the local code and the municipality number for the local
	/// </summary>
	public class LocalMuni
	{
		/// <summary>
		/// Holds the Local Code
		/// </summary>
		public string LocalCode
		{ get; set; }

		/// <summary>
		/// Holds the Municipality Code
		/// </summary>
		public string MunicipalityCode
		{ get; set; }

		/// <summary>
		/// Returns the hascode based on the LocalCode and MunicipalityCode Properties
		/// </summary>
		/// <returns>Returns a hash code for the object</returns>
		public override int GetHashCode()
		{
			// Concatenation means "12"+"3" and "1"+"23" hash alike; that is allowed because Equals
			// still compares the two codes separately, and equal objects always hash alike.
			return (LocalCode + MunicipalityCode).GetHashCode();
		}

		/// <summary>
		/// Compares one Local Muni object to another
		/// </summary>
		/// <param name="obj">The Local Muni object to compare</param>
		/// <returns>True if they are the same, false if not</returns>
		public override bool Equals(object obj)
		{
			// Any non-LocalMuni, including null, is unequal; a null code on both sides counts as
			// equal.
			LocalMuni c = obj as LocalMuni;
			if (c == null) { return false; }
			return c.LocalCode == LocalCode && c.MunicipalityCode == MunicipalityCode;
		}
	}
}
