/*
 * These tests check how XmlDataProvider rewrites local tax records. AlterForPaAct32 moves each
 * Pennsylvania local to the reporting code that comes from its worksite's PSD, or from the local's
 * own PSD when the worksite has none. It creates worksites where it needs them and reports PSD
 * codes it cannot place. ConvertOldLocalsToEFPLocals turns old local codes into service codes.
 * Each test loads its own company ID, and every query takes that ID, so a test reads back only the
 * company it loaded.
 */
using System;
using System.Linq;
using Syvetix.EFP;
using Xunit;

namespace Syvetix.EFP.Tests
{
    public class LocalRewriteTests
    {
        /// <summary>
        /// Builds a company with two worksites. W1 has PSD 631401 and W2 has no PSD. E1 lives in
        /// PSD 671401 but works at W1, and E2 works at W2. Any extra employee markup is placed
        /// inside the same Company element, so those employees share these worksites.
        /// </summary>
        static XmlDataProvider LoadAct32Company(string companyID, string otherEmployees = "")
        {
            return TestXml.Load($@"
<Company CompanyID='{companyID}'>
  <CompanyName Value='Act 32 Co' />
  <cAddress1 Value='1 Main St' />
  <cState Value='PA' />
  <cPSDCode Value='671401' />
  <Worksite WorksiteID='W1'><wState Value='PA' /><wPSDCode Value='631401' /></Worksite>
  <Worksite WorksiteID='W2'><wState Value='PA' /></Worksite>
  <Employee EmployeeID='E1'>
    <eAddress1 Value='12 Oak Ave' /><eState Value='PA' /><eZip Value='17403' /><ePSDCode Value='671401' />
    <WorksiteID Value='W1' />
    <LocalW2 State='PA' LocalCode='US-PA-York' MunicipalityCode='M1'>
      <PSDCode Value='671401' /><LocalTaxType Value='Resident' /><AnnualLocalWages Value='1000' /><AnnualLocalTaxWithheld Value='10' />
    </LocalW2>
  </Employee>
  <Employee EmployeeID='E2'>
    <eState Value='PA' /><ePSDCode Value='550101' />
    <WorksiteID Value='W2' />
    <LocalOther State='PA' LocalCode='US-PA-Snyder' MunicipalityCode='M2' TaxType='EIT'>
      <oPSDCode Value='550101' /><oWorksiteID Value='W2' /><AnnualLocalOtherWages Value='1000' /><AnnualLocalOtherTaxWithheld Value='23' />
    </LocalOther>
  </Employee>{otherEmployees}
</Company>");
        }

        [Fact]
        public void RemapsPaLocalsToTheReportingJurisdictionOfTheirWorksite()
        {
            // E1's worksite PSD 631401 differs from its home PSD 671401, which is the case this
            // test checks.
            XmlDataProvider provider = LoadAct32Company("C601");
            provider.AlterForPaAct32();

            // The local record moves to the worksite's jurisdiction, but it keeps E1's home PSD
            // and street address, and its description names both PSDs.
            XmlEmployeeLocalData local = provider.GetEmployeeLocalData("C601", "E1").Single();
            Assert.Equal("US-PA-WashingtonCollection", local.LocalCode);
            Assert.Equal("W1", local.WorksiteID);
            Assert.Equal("671401", local.HomePSDCode);
            Assert.Equal("12 Oak Ave", local.Address1);
            Assert.Contains("The worksite PSD 631401 for this local is different from the effective PSD 671401.", local.Description);
            // The reasoning kept for each rewritten local is keyed by company and employee, and
            // each entry starts with the new code and the municipality code in brackets.
            Assert.StartsWith("[US-PA-WashingtonCollection~M1]", provider.EmployeeGuessingLogicPerAct32Local["C601"]["E1"].Single());
            // W-2 reporting lists the worksite's jurisdiction, while both combined-reporting lists
            // hold only the York collection code.
            Assert.Equal(new[] { "US-PA-WashingtonCollection" }, provider.AllPALocalW2sToReport);
            Assert.Equal(new[] { "US-PA-YorkCollection" }, provider.LocalCodesForAct32CombinedReporting);
            Assert.Equal(new[] { "US-PA-YorkCollection" }, provider.AnnualLocalWithholdingLocalCombinedCodesToShow);
        }

        [Fact]
        public void GivesALocalAtAWorksiteWithoutPsdTheReportingJurisdictionOfItsOwnPsd()
        {
            XmlDataProvider provider = LoadAct32Company("C602");
            provider.AlterForPaAct32();

            // W2 has no wPSDCode, so the jurisdiction comes from the local's oPSDCode 550101. As a
            // LocalOther record, it is counted among the other locals to report.
            Assert.Equal("US-PA-SnyderCollection", provider.GetEmployeeLocalData("C602", "E2").Single().LocalCode);
            Assert.Equal(new[] { "US-PA-SnyderCollection" }, provider.AllPALocalOthersToReport);
        }

        [Fact]
        public void KeepsTheWorksitesItCreatesUsable()
        {
            // E3 has the same home PSD as E1, so it should find the worksite made for E1 instead
            // of causing a second one.
            XmlDataProvider provider = LoadAct32Company("C603", @"
  <Employee EmployeeID='E3'>
    <eState Value='PA' /><ePSDCode Value='671401' /><WorksiteID Value='W1' />
    <LocalW2 State='PA' LocalCode='US-PA-York' MunicipalityCode='M3'><PSDCode Value='671401' /><LocalTaxType Value='Resident' /></LocalW2>
  </Employee>");
            provider.AlterForPaAct32();

            // No worksite has the home PSD 671401 of E1, so one is made at the employee's address,
            // and E3, with the same home PSD, finds it.
            var created = provider.Worksites("C603").Single(w => (string)w["wPSDCode"] == "671401");
            Assert.Equal("GSWS3", created["WorksiteID"]);
            Assert.Equal("671401", created["wPSDCode"]);
            Assert.Equal("12 Oak Ave", created["wAddress1"]);
            // Pruning keeps only wAddress1. The created worksite is still listed first, followed
            // by a worksite that carries the company's street address.
            provider.RemoveUnutilizedData(new System.Collections.Generic.List<string> { "wAddress1" });
            Assert.Equal(new object[] { "12 Oak Ave", "1 Main St" }, provider.Worksites("C603").Select(w => w["wAddress1"]));
        }

        [Fact]
        public void ReportsUnknownPsdCodesAfterTheRemapping()
        {
            XmlDataProvider provider = TestXml.Load(@"
<Company CompanyID='C604'>
  <CompanyName Value='Unknown PSD Co' />
  <Worksite WorksiteID='W1'><wPSDCode Value='671401' /></Worksite>
  <Employee EmployeeID='E1'>
    <eState Value='PA' /><ePSDCode Value='671401' /><WorksiteID Value='W1' />
    <LocalW2 State='PA' LocalCode='US-PA-Nowhere' MunicipalityCode='M1'><PSDCode Value='999999' /></LocalW2>
  </Employee>
</Company>");

            // The PSD 999999 on the local cannot be placed. Assert.Throws needs the exact type
            // Exception, so the specific error must arrive as the inner exception, with the code
            // in its message.
            Exception exception = Assert.Throws<Exception>(() => provider.AlterForPaAct32());
            Assert.IsType<UnrecognizedPSDException>(exception.InnerException);
            Assert.Contains("999999", exception.InnerException.Message);
        }

        [Fact]
        public void ConvertsOldLocalCodesThroughTheServiceMapping()
        {
            XmlDataProvider provider = TestXml.Load(@"
<Company CompanyID='C605'>
  <Employee EmployeeID='E1'>
    <LocalW2 State='OH' LocalCode='OH0130' MunicipalityCode='0130'><AnnualLocalWages Value='10' /></LocalW2>
    <LocalW2 State='OH' LocalCode='OH9999' MunicipalityCode='9999' />
    <LocalW2 State='MI' LocalCode='US-MI-Detroit' MunicipalityCode='D' />
  </Employee>
</Company>");
            // There are three rows: an old Ohio code with a service mapping, an old code with no
            // mapping, and a code that is already in the new form.
            provider.ConvertOldLocalsToEFPLocals();

            // Rows keep their order. OH0130 gets a new code and municipality, OH9999 stays
            // unchanged, and the Michigan code is rewritten while its municipality D is kept.
            Assert.Equal(new[] { "US-OH-Columbus~US-OH-ColumbusRJ", "OH9999~9999", "US-MI-Detriot~D" },
                provider.GetEmployeeLocalData("C605", "E1").Select(l => l.LocalCode + "~" + l.MunicipalityCode));
            // The converted row has AnnualLocalWages of 10, so its new code counts as a local code
            // with data.
            Assert.Contains("US-OH-Columbus", provider.AnnualLocalWithholdingLocalCodesWithData);
        }
    }
}
