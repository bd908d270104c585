/*
 * Checks the two pruning calls of XmlDataProvider on one company. RemoveUnutilizedData keeps only
 * the listed fields plus the key attributes, and RemoveAnyDataThatDoesntMatchSearchParameters
 * drops records whose key values differ from the ones given. Both change the provider in place, so
 * later queries and later calls see the pruned data.
 */
using System.Collections.Generic;
using System.Linq;
using Syvetix.EFP;
using Xunit;

namespace Syvetix.EFP.Tests
{
    public class DataPruningTests
    {
        const string Company = @"
<Company CompanyID='C701'>
  <ReportingDate Value='2025-12-31' />
  <Employee EmployeeID='E1'>
    <FirstName Value='Ann' /><LastName Value='Lee' />
    <StateW2 State='PA'><AnnualStateWages Value='10' /></StateW2>
    <StateW2 State='OH'><AnnualStateWages Value='20' /></StateW2>
    <Dependent DependentID='D1'><DependentFirstName Value='Sam' /></Dependent>
  </Employee>
  <Employee EmployeeID='E2'><LastName Value='Roe' /></Employee>
  <Liability Jurisdiction='US' Type='941' SubType='' />
  <Liability Jurisdiction='US' Type='940' SubType='' />
  <Vendor VendorID='V1'><Form1099 Type='MISC'><Box1099 Number='1' Value='5' /></Form1099></Vendor>
</Company>";

        [Fact]
        public void RemoveUnutilizedDataKeepsUsedFieldsAndTheKeys()
        {
            XmlDataProvider provider = TestXml.Load(Company);
            // The asserts show that key attributes such as CompanyID, EmployeeID and DependentID
            // survive without being listed, while the unlisted LastName goes.
            provider.RemoveUnutilizedData(new List<string> { "FirstName", "DependentFirstName" });

            Dictionary<string, object> employee = provider.Employees("C701").Single();
            Assert.Equal(new[] { "CompanyID", "EmployeeID", "FirstName" }, employee.Keys.OrderBy(k => k));
            Assert.Equal(new[] { "CompanyID", "DependentFirstName", "DependentID", "EmployeeID" }, provider.Dependents("C701", "E1").Single().Keys.OrderBy(k => k));
            // The liabilities hold no listed field and are expected to vanish entirely.
            Assert.Empty(provider.Liabilities("C701", null, null, null));
        }

        [Fact]
        public void RemoveAnyDataThatDoesntMatchSearchParametersDropsOtherKeyValues()
        {
            XmlDataProvider provider = TestXml.Load(Company);
            // State must be PA and Type must be 941; the vendor's form has neither key and is
            // expected to stay.
            provider.RemoveAnyDataThatDoesntMatchSearchParameters(new List<SearchParameter> { new SearchParameter("State", "PA"), new SearchParameter("Type", "941") });

            Assert.Equal(new object[] { "PA" }, provider.EmployeeForState("C701", "E1", null).Select(r => r["State"]));
            // Type is read back as the decimal 941, not as text.
            Assert.Equal(new object[] { 941m }, provider.Liabilities("C701", null, null, null).Select(r => r["Type"]));
            Assert.Single(provider.Vendor1099Miscs("C701", null));

            // A second call prunes further: E1 goes because its EmployeeID differs.
            provider.RemoveAnyDataThatDoesntMatchSearchParameters(new List<SearchParameter> { new SearchParameter("EmployeeID", "E2") });
            Assert.Equal(new object[] { "E2" }, provider.Employees("C701").Select(r => r["EmployeeID"]));
        }
    }
}
