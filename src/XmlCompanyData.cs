using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace Syvetix.EFP
{
    /// <summary>
    /// Stores the values of a Company and gives its child records by element name. The reader
    /// streams, so fields that employees and forms read while loading (ReportingDate, the new-hire
    /// dates, cState) and the Worksites must come before the Employees and Vendors.
    /// </summary>
    public class XmlCompanyData : XmlDataWithStateChildInfo
    {
        public XmlCompanyData(XmlReader reader) : base(reader, null) { }

        #region Boxes
        public string CompanyName => GetStringValue("CompanyName");
        public bool IsSubmitter => GetBoolValue("IsSubmitter");
        public DateTime ReportingDate => GetDateTimeValue("ReportingDate");
        public string PaymentFrequency => GetStringValue("PaymentFrequency");
        public DateTime NewHireStartDate => GetDateTimeValue("NewHireStartDate");
        public DateTime NewHireEndDate => GetDateTimeValue("NewHireEndDate");
        public decimal TotalPayments => Data.ContainsKey("TotalPayments") ? (decimal)Data["TotalPayments"] : 0;
        public decimal Total945TaxAmount => Data.ContainsKey("Total945TaxAmount") ? (decimal)Data["Total945TaxAmount"] : 0;
        public decimal Total941Wages => Data.ContainsKey("Total941Wages") ? (decimal)Data["Total941Wages"] : 0;
        public string cPSDCode => GetStringValue("cPSDCode");
        public string cAddress1 => GetStringValue("cAddress1");
        public string cAddress2 => GetStringValue("cAddress2");
        public string cCity => GetStringValue("cCity");
        public string cState => GetStringValue("cState");
        public string cZip => GetStringValue("cZip");
        public string cZipExtension => GetStringValue("cZipExtension");
        #endregion

        #region Child Lists
        private List<XmlData> ChildList(string name) => Children.ContainsKey(name) ? Children[name] : new List<XmlData>();

        public List<XmlData> Employees => ChildList("Employee");
        public List<XmlData> Vendors => ChildList("Vendor");
        public List<XmlData> Recipients => ChildList("Recipient");
        public List<XmlData> Liabilities => ChildList("Liability");
        public List<XmlData> Payments => ChildList("Payment");
        public List<XmlData> PaymentHistories => ChildList("PaymentHistory");
        public List<XmlData> Company940StateCreditReductions => ChildList("Company940StateCreditReduction");
        public List<XmlData> Company940ScheduleRs => ChildList("Company940ScheduleR");
        public List<XmlData> Company941ScheduleRs => ChildList("Client");
        public List<XmlData> Company1094COtherALEMembers => ChildList("Company1094COtherALEMember");
        public List<XmlData> WorkersCompensations => ChildList("WorkersCompensation");
        public List<XmlData> Totals => ChildList("Total");
        public List<XmlData> EncryptedFields => ChildList("EncryptedField");
        public List<XmlData> EParameters => ChildList("EParameter");

        /// <summary>
        /// The live list, created when missing, so that worksites added to it stay on the company.
        /// </summary>
        public List<XmlData> Worksites
        {
            get
            {
                if (!Children.ContainsKey("Worksite"))
                    Children.Add("Worksite", new List<XmlData>());
                return Children["Worksite"];
            }
        }
        #endregion

        public XmlEmployeeData GetEmployee(string employeeID)
        {
            return Employees.Cast<XmlEmployeeData>().FirstOrDefault(e => e.EmployeeID == employeeID);
        }

        /// <summary>
        /// The data of the worksite with this ID, or an empty dictionary when there is none.
        /// </summary>
        public Dictionary<string, object> GetWorksiteData(string worksiteID)
        {
            XmlWorksiteData worksite = Worksites.Cast<XmlWorksiteData>().FirstOrDefault(w => w.WorksiteID == worksiteID);
            return worksite != null ? worksite.GetData() : new Dictionary<string, object>();
        }

        public IEnumerable<Dictionary<string, object>> GetDataForLocal(string state, string localCode)
        {
            return GetDataForLocalProtected(state, localCode, null);
        }

        public void RebuildLocalCaches()
        {
            foreach (XmlEmployeeData employee in Employees)
            {
                employee.RebuildLocalCaches();
            }
        }

        /// <summary>
        /// What StoreOnCompany stored under this name for the company, or an empty list.
        /// </summary>
        public static List<string> GetCompanyStorage(string companyID, string name)
        {
            if (companyStorage != null && companyStorage.ContainsKey(companyID) && companyStorage[companyID].ContainsKey(name))
                return companyStorage[companyID][name];
            return new List<string>();
        }
    }
}
