/*
 * Gives two cache-key types whose identity is their formatted text. ToString builds the text,
 * GetHashCode hashes it and Equals compares it with the other key's text, so two keys built
 * separately from equal field values find the same dictionary entry.
 */
namespace Syvetix.EFP
{
    /// <summary>
    /// Cache key for per-company query results. Equality and hashing go through ToString.
    /// </summary>
    public class CompanyKey
    {
        public CompanyKey(string companyID)
        {
            this.CompanyID = companyID;
        }
        public string CompanyID { get; set; }
        public override string ToString()
        {
            return $"{CompanyID}";
        }
        public override int GetHashCode()
        {
            return this.ToString().GetHashCode();
        }
        public override bool Equals(object obj)
        {
            // Only another CompanyKey can be equal; a bare string with the same text is not equal,
            // even though its hash matches.
            return (obj is CompanyKey && ((CompanyKey)obj).ToString() == this.ToString());
        }
    }

    /// <summary>
    /// Cache key for an employee's local rows. Equality and hashing go through ToString.
    /// </summary>
    public class CompanyEmployeeStateLocalMuniKey
    {
        public CompanyEmployeeStateLocalMuniKey(string companyID, string employeeID, string state, string localCode, string municipalityCode)
        {
            this.CompanyID = companyID;
            this.EmployeeID = employeeID;
            this.State = state;
            this.LocalCode = localCode;
            this.MunicipalityCode = municipalityCode;
        }
        /// <summary>
        /// The setters are public, but a key must not change while a hash table holds it, because
        /// its hash follows these values.
        /// </summary>
        public string CompanyID { get; set; }
        public string EmployeeID { get; set; }
        public string State { get; set; }
        public string LocalCode { get; set; }
        public string MunicipalityCode { get; set; }
        public override string ToString()
        {
            // Example: ("C1", "E1", "PA", "L1", "M1") gives "C1 - E1 - PA - L1 - M1"; all five
            // fields count, so keys that differ only in municipality stay distinct.
            return $"{CompanyID} - {EmployeeID} - {State} - {LocalCode} - {MunicipalityCode}";
        }
        public override int GetHashCode()
        {
            return this.ToString().GetHashCode();
        }
        public override bool Equals(object obj)
        {
            return (obj is CompanyEmployeeStateLocalMuniKey && ((CompanyEmployeeStateLocalMuniKey)obj).ToString() == this.ToString());
        }
    }
}
