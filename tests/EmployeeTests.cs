/*
 * Checks the employee-level queries of XmlDataProvider: employee and state rows, local and
 * local-other rows, liability and payment filters with date ranges, and the Puerto Rico box 16
 * fields. The main fixture puts its worksite before the employees, as the streaming company reader
 * needs. A second company, C303, is appended to check queries that name no company.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Syvetix.EFP;
using Xunit;

namespace Syvetix.EFP.Tests
{
    public class EmployeeTests
    {
        /// <summary>
        /// PeriodEndDate is a date attribute on the Company, and the state-row test expects it
        /// handed down as a DateTime. NJ wages are zero so that NJ gives no state row.
        /// </summary>
        const string Company = @"
<Company CompanyID='C301' IsSubmitter='true' PeriodEndDate='2025-12-31'>
  <ReportingDate Value='2025-12-31' />
  <Worksite WorksiteID='W1'><wState Value='PA' /><wZip Value='01701' /></Worksite>
  <Employee EmployeeID='E1'>
    <FirstName Value='Ann' />
    <WorksiteID Value='W1' />
    <FederalWages Value='5000' />
    <StateW2 State='PA'><AnnualStateWages Value='5000' /></StateW2>
    <StateW2 State='NJ'><AnnualStateWages Value='0' /></StateW2>
    <Suta State='PA'><AnnualSutaWages Value='4000' /></Suta>
    <LocalW2 State='PA' LocalCode='US-PA-YorkCollection' MunicipalityCode='671401'><AnnualLocalWages Value='100' /></LocalW2>
    <LocalOther State='PA' LocalCode='US-PA-York' MunicipalityCode='M2' TaxType='LST'><AnnualLocalOtherWages Value='52' /></LocalOther>
    <Dependent DependentID='D1'><DependentFirstName Value='Sam' /></Dependent>
  </Employee>
  <Employee EmployeeID='E2'>
    <FirstName Value='Raj' />
    <StateW2 State='OH'><AnnualStateWages Value='300' /></StateW2>
  </Employee>
  <Liability Jurisdiction='US' Type='941' SubType='FIT'><LiabilityDate Value='2025-03-31' /></Liability>
  <Liability Jurisdiction='PA' Type='SIT' SubType=''><LiabilityDate Value='2025-06-30' /></Liability>
  <Payment Jurisdiction='US' Type='941' SubType='FIT'><PaymentDate Value='2025-04-15' /></Payment>
  <PaymentHistory Jurisdiction='US' Type='940' SubType=''><PaymentDate Value='2025-01-31' /></PaymentHistory>
</Company>";
        /// <summary>
        /// This company has an employee but no E1, so queries that name no company must skip it.
        /// </summary>
        const string OtherCompany = "<Company CompanyID='C303'><Employee EmployeeID='E7' /></Company>";

        [Fact]
        public void AnswersEmployeeAndStateQueries()
        {
            XmlDataProvider provider = TestXml.Load(Company + OtherCompany);

            // Employees come back in file order.
            Assert.Equal(new object[] { "E1", "E2" }, provider.Employees("C301").Select(e => e["EmployeeID"]));
            // Both employees count as federal, though only E1 has FederalWages.
            Assert.Equal(2, provider.FederalEmployees("C301").Count());
            // E1's WorksiteID W1 brings the worksite's wState into the employee row.
            Assert.Equal("PA", provider.Employees("C301").First()["wState"]);
            Assert.Equal("Sam", provider.Dependents("C301", "E1").Single()["DependentFirstName"]);

            // NJ has no money, so only the PA row is given; the worksite's fields come with it.
            Dictionary<string, object> paRow = provider.EmployeeForState("C301", "E1", null).Single();
            Assert.Equal("PA", paRow["State"]);
            // The PA Suta section is merged into the PA state row.
            Assert.Equal(4000m, paRow["AnnualSutaWages"]);
            Assert.Equal("01701", paRow["wZip"]);
            // A company key that is not text is handed on to the children, and the worksite's copy
            // does not clash with the employee's own.
            Assert.Equal(new DateTime(2025, 12, 31), paRow["PeriodEndDate"]);
            // Only E2 has an OH section.
            Assert.Equal(new object[] { "E2" }, provider.EmployeesForState("C301", "OH").Select(e => e["EmployeeID"]));
            // With no company named, a company without the employee adds nothing.
            Assert.Equal("PA", provider.EmployeeForState(null, "E1", null).Single()["State"]);
        }

        [Fact]
        public void AnswersEmployeeLocalQueries()
        {
            XmlDataProvider provider = TestXml.Load(Company + OtherCompany);

            // With all five key parts named, the one YorkCollection row is found, and its wages
            // come back as a decimal.
            Assert.Equal(100m, provider.EmployeeForLocal("C301", "E1", "PA", "US-PA-YorkCollection", "671401").Single()["AnnualLocalWages"]);
            // A local with a tax type is a local-other row and is left out here.
            Assert.Equal(new object[] { "US-PA-YorkCollection" }, provider.EmployeesForLocal("C301", "PA", null, null).Select(r => r["LocalCode"]));
            // The element is AnnualLocalOtherWages, but the asserted key is AnnualOtherLocalWages,
            // so the row is expected under that other name.
            Assert.Equal(52m, provider.EmployeeForLocalOther("C301", "E1", "PA", "US-PA-York", "M2", "LST").Single()["AnnualOtherLocalWages"]);
            Assert.Equal(new object[] { "LST" }, provider.EmployeesForLocalOther("C301", "PA", null, null, null).Select(r => r["TaxType"]));
            // Both of E1's locals, in file order: the W2 local, then the other.
            Assert.Equal(new[] { "US-PA-YorkCollection", "US-PA-York" }, provider.GetEmployeeLocalData("C301", "E1").Select(l => l.LocalCode));
            // An unknown employee gives an empty list rather than an error.
            Assert.Empty(provider.GetEmployeeLocalData("C301", "E9"));
            // With null for company, local and municipality, E1 still has exactly one row of each
            // kind.
            Assert.Single(provider.EmployeeForLocal(null, "E1", "PA", null, null));
            Assert.Single(provider.EmployeeForLocalOther(null, "E1", "PA", null, null, null));
        }

        [Fact]
        public void FiltersLiabilitiesAndPaymentsByJurisdictionTypeAndDate()
        {
            XmlDataProvider provider = TestXml.Load(Company);

            // Null filters match both liabilities.
            Assert.Equal(2, provider.Liabilities("C301", null, null, null).Count());
            Assert.Equal("US", provider.Liabilities("C301", null, "941", "FIT").Single()["Jurisdiction"]);
            // Both ends of the date range are included.
            Assert.Equal("PA", provider.LiabilitiesBetweenDates("C301", null, null, null, new DateTime(2025, 4, 1), new DateTime(2025, 6, 30)).Single()["Jurisdiction"]);
            Assert.Single(provider.Payments("C301", "US", "941", null));
            Assert.Empty(provider.Payments("C301", "PA", null, null));
            // The range is open from 2025-05-01, and the only payment, dated 2025-04-15, lies
            // before it.
            Assert.Empty(provider.PaymentsBetweenDates("C301", null, null, null, new DateTime(2025, 5, 1), DateTime.MaxValue));
            Assert.Single(provider.PaymentHistories("C301", "US", "940", null));
            // A one-day range on the history's own date still finds it.
            Assert.Single(provider.PaymentHistoriesBetweenDates("C301", null, null, null, new DateTime(2025, 1, 31), new DateTime(2025, 1, 31)));
        }

        [Fact]
        public void FillsPuertoRicoBox16FromTheExemptSalaries()
        {
            XmlDataProvider provider = TestXml.Load(@"
<Company CompanyID='C302'>
  <ReportingDate Value='2025-12-31' />
  <Worksite WorksiteID='W1'><wState Value='PR' /></Worksite>
  <Employee EmployeeID='P1'><WorksiteID Value='W1' /><PRExemptSalariesA Value='1000' /><PRExemptSalariesC Value='500' /><PRExemptSalariesI Value='0' /></Employee>
  <Employee EmployeeID='P2'><PRExemptSalariesA Value='1' /><PRExemptSalariesB Value='2' /><PRExemptSalariesC Value='3' /><PRExemptSalariesD Value='4' /></Employee>
</Company>");

            List<Dictionary<string, object>> rows = provider.Employees("C302").ToList();
            // P1 works at a worksite, whose fields come with the boxes.
            Assert.Equal("PR", rows[0]["wState"]);
            // As in ValidatePRBox16Codes, the amounts above zero fill the boxes in code order, so
            // A (1000) comes first and C (500) second.
            Assert.Equal("A", rows[0]["PRExemptSalaries1Code"]);
            Assert.Equal(1000m, rows[0]["PRExemptSalaries1Value"]);
            Assert.Equal("C", rows[0]["PRExemptSalaries2Code"]);
            Assert.Equal(500m, rows[0]["PRExemptSalaries2Value"]);
            Assert.False(rows[0].ContainsKey("PRExemptSalaries3Code"));
            // More than three codes with amounts is an error, and no box is filled.
            Assert.False(rows[1].ContainsKey("PRExemptSalaries1Code"));
            Assert.True(provider.HasAnnualPRWithholdingData);
        }
    }
}
