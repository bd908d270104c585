/*
 * These tests check the provider's flags and lists that say which filing periods and which states
 * or local codes have data. They also check how Act 32 locals are separated from Philadelphia and
 * other locals. Each test loads inline company XML and reads the flags and lists right away,
 * without running AlterForPaAct32.
 */
using System.Linq;
using Syvetix.EFP;
using Xunit;

namespace Syvetix.EFP.Tests
{
    public class PeriodAndJurisdictionTests
    {
        /// <summary>
        /// Gives nonzero local wages for all three periods, so one local record counts as annual,
        /// quarterly and monthly data at once.
        /// </summary>
        const string Wages = "<AnnualLocalWages Value='10' /><QuarterlyLocalWages Value='5' /><MonthlyLocalWages Value='2' />";

        [Fact]
        public void TellsWhichPeriodsHaveData()
        {
            // Holds federal, 940, 941, territory, 1095-C and Act 32 local data, so each flag
            // checked below should be true.
            XmlDataProvider full = TestXml.Load($@"
<Company CompanyID='C501'>
  <TotalPayments Value='100' />
  <Total941Wages Value='100' />
  <Employee EmployeeID='E1'>
    <FederalWages Value='100' />
    <VIGuamOtherWages Value='1' />
    <PuertoRicoTips Value='1' />
    <OfferOfCoverageCodeAll12Months Value='1E' />
    <LocalW2 State='PA' LocalCode='US-PA-YorkCollection' MunicipalityCode='M1'>{Wages}</LocalW2>
  </Employee>
</Company>");
            // Holds only a Philadelphia local. This separates the generic period flags from the
            // federal, territory and Act 32 flags.
            XmlDataProvider philadelphiaOnly = TestXml.Load($@"
<Company CompanyID='C502'>
  <Employee EmployeeID='E1'><LocalW2 State='PA' LocalCode='US-PA-Philadelphia' MunicipalityCode='M1'>{Wages}</LocalW2></Employee>
</Company>");

            // Assert.All applies Assert.True to each flag in the array, so the test fails on any
            // false flag.
            Assert.All(new[] { full.HasAnnualData, full.HasQuarterlyData, full.HasMonthlyData, full.HasAnnual940Data, full.HasAnnualWithholdingData,
                full.HasAnnualFederalWithholdingData, full.HasAnnualGuamWithholdingData, full.HasAnnualPRWithholdingData, full.HasAnnual1095CData,
                full.HasQuarterly941Data, full.HasAnnualAct32Data, full.HasQuarterlyAct32Data, full.HasMonthlytAct32Data }, Assert.True);
            Assert.All(new[] { philadelphiaOnly.HasAnnualData, philadelphiaOnly.HasQuarterlyData, philadelphiaOnly.HasMonthlyData, philadelphiaOnly.HasAnnualWithholdingData }, Assert.True);
            // Philadelphia is outside Act 32.
            Assert.All(new[] { philadelphiaOnly.HasAnnual940Data, philadelphiaOnly.HasAnnualFederalWithholdingData, philadelphiaOnly.HasAnnualGuamWithholdingData,
                philadelphiaOnly.HasAnnualPRWithholdingData, philadelphiaOnly.HasAnnual1095CData, philadelphiaOnly.HasQuarterly941Data,
                philadelphiaOnly.HasAnnualAct32Data, philadelphiaOnly.HasQuarterlyAct32Data, philadelphiaOnly.HasMonthlytAct32Data }, Assert.False);
        }

        [Fact]
        public void ListsTheJurisdictionsWithData()
        {
            // E2 has NJ state wages of 0 and a contractor payment date. VA has a SUTA rate of 0,
            // while DE's rate is nonzero.
            XmlDataProvider provider = TestXml.Load($@"
<Company CompanyID='C503' IsSubmitter='true'>
  <cState Value='MD' />
  <NewHireStartDate Value='2025-10-01' />
  <NewHireEndDate Value='2025-12-31' />
  <StateInfo State='DE'><SutaTaxRate Value='0.02' /></StateInfo>
  <StateInfo State='VA'><SutaTaxRate Value='0' /></StateInfo>
  <Worksite WorksiteID='W1'><wState Value='PA' /></Worksite>
  <Employee EmployeeID='E1'>
    <WorksiteID Value='W1' />
    <HireDate Value='2025-11-03' />
    <StateEmployed Value='NJ' />
    <StateW2 State='PA'><AnnualStateWages Value='10' /><QuarterlyStateWages Value='5' /><MonthlyStateWages Value='2' /></StateW2>
    <Suta State='PA'><AnnualSutaWages Value='10' /><QuarterlySutaWages Value='5' /><MonthlySutaWages Value='2' /></Suta>
    <LocalW2 State='PA' LocalCode='US-PA-YorkCollection' MunicipalityCode='M1'>{Wages}</LocalW2>
    <LocalW2 State='PA' LocalCode='US-PA-Philadelphia' MunicipalityCode='M2'>{Wages}</LocalW2>
    <LocalOther State='OH' LocalCode='US-OH-Columbus' MunicipalityCode='M3' TaxType='City'><AnnualLocalOtherWages Value='10' /><QuarterlyLocalOtherWages Value='5' /><MonthlyLocalOtherWages Value='2' /></LocalOther>
  </Employee>
  <Employee EmployeeID='E2'>
    <StateEmployed Value='VA' />
    <ContractFirstPaymentDate Value='2025-12-01' />
    <StateW2 State='NJ'><AnnualStateWages Value='0' /></StateW2>
  </Employee>
</Company>");

            // All nine state lists name only PA. E2's NJ wages of 0 do not add NJ.
            Assert.All(new[] { provider.AnnualStateWithholdingStatesWithData, provider.AnnualStateSutaStatesWithData, provider.AnnualLocalWithholdingStatesWithData,
                provider.QuarterlyStateWithholdingStatesWithData, provider.QuarterlyStateSutaStatesWithData, provider.QuarterlyLocalWithholdingStatesWithData,
                provider.MonthlyStateWithholdingStatesWithData, provider.MonthlyStateSutaStatesWithData, provider.MonthlyLocalWithholdingStatesWithData },
                states => Assert.Equal(new[] { "PA" }, states));
            // OH comes only from the LocalOther record, so it appears in the local-other lists but
            // not in the local withholding lists.
            Assert.Equal(new[] { "OH" }, provider.AnnualLocalOtherStatesWithData);
            Assert.Equal(new[] { "OH" }, provider.QuarterlyLocalOtherStatesWithData);
            // Codes are listed in the order they appear in the document.
            Assert.Equal(new[] { "US-PA-YorkCollection", "US-PA-Philadelphia" }, provider.AnnualLocalWithholdingLocalCodesWithData);
            Assert.Equal(new[] { "US-PA-YorkCollection", "US-PA-Philadelphia" }, provider.QuarterlyLocalWithholdingLocalCodesWithData);
            // Act 32 locals give way to the combined reporting codes, none before AlterForPaAct32.
            Assert.Equal(new[] { "US-PA-Philadelphia" }, provider.AnnualLocalWithholdingLocalCombinedCodesToShow);
            // The monthly list leaves out the York collection local even though its monthly wages
            // are nonzero.
            Assert.Equal(new[] { "US-PA-Philadelphia" }, provider.MonthlyLocalWithholdingLocalCodesWithData);
            // The combined-reporting list is filled only by the Act 32 rewrite, so it is empty
            // here.
            Assert.Empty(provider.LocalCodesForAct32CombinedReporting);
            Assert.All(new[] { provider.AnnualLocalOtherLocalCodesWithData, provider.QuarterlyLocalOtherLocalCodesWithData, provider.MonthlyLocalOtherLocalCodesWithData },
                codes => Assert.Equal(new[] { "US-OH-Columbus" }, codes));
            // A new hire counts in its worksite's state and its state employed, a contractor with no
            // worksite in the company's state only.
            Assert.Equal(new[] { "PA", "NJ", "DE" }, provider.NewHireStatesWithData);
            // E2 is employed in VA, but only MD, the company state, and DE appear.
            Assert.Equal(new[] { "MD", "DE" }, provider.ContractorNewHireStatesWithData);
        }
    }
}
