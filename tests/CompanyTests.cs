/*
 * Checks the company-level queries of XmlDataProvider against one fixture of two companies:
 * loading from a path or from bytes, merging submitter and company rows with state or local
 * sections, and listing company child records. C201 is a plain company with one OH section. C202
 * is the submitter and carries one record of most kinds, so most list queries find exactly one
 * row.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Syvetix.EFP;
using Xunit;

namespace Syvetix.EFP.Tests
{
    public class CompanyTests
    {
        /// <summary>
        /// Holds only Company elements: the first test wraps them in an EFPData root by hand, and
        /// the others hand them to TestXml.Load.
        /// </summary>
        const string Companies = @"
<Company CompanyID='C201'>
  <CompanyName Value='Other Co' />
  <ReportingDate Value='2025-12-31' />
  <StateInfo State='OH'><StateAccountNumber Value='OH-9' /></StateInfo>
</Company>
<Company CompanyID='C202' IsSubmitter='true'>
  <CompanyName Value='Submitter Co' />
  <ReportingDate Value='2025-12-31' />
  <PaymentFrequency Value='Monthly' />
  <NewHireStartDate Value='2025-10-01' />
  <NewHireEndDate Value='2025-12-31' />
  <cZip Value='01234' />
  <StateInfo State='PA'><StateAccountNumber Value='PA-1' /></StateInfo>
  <StateInfo State='OH'><StateAccountNumber Value='OH-1' /></StateInfo>
  <LocalInfo State='PA' LocalCode='US-PA-YorkCollection'><LocalAccountNumber Value='Y-1' /></LocalInfo>
  <LocalInfo State='PA' LocalCode='US-PA-Other' TaxType='LST'><LocalAccountNumber Value='O-1' /></LocalInfo>
  <Company940StateCreditReduction State='CA'><CreditReductionWages Value='7000' /></Company940StateCreditReduction>
  <Company940ScheduleR ClientEIN='111111111'><ScheduleRWages Value='1000' /></Company940ScheduleR>
  <Client ClientEIN='222222222'><ClientWages Value='2000' /></Client>
  <Company1094COtherALEMember OtherALEMemberID='333333333' />
  <Worksite WorksiteID='W1'><wState Value='PA' /></Worksite>
  <WorkersCompensation WCClassCode='8810'><WCPremium Value='45' /></WorkersCompensation>
  <Total TotalName='StateWages' State='PA'><TotalAmount Value='10' /></Total>
  <Total TotalName='StateWages' State='OH'><TotalAmount Value='20' /></Total>
  <EncryptedField FieldName='SSN' KeyType='AES' />
  <EParameter Name='FilerType' DataType='System.String' Value='Agent' />
</Company>";

        [Fact]
        public void LoadsTheSameFileFromPathOrBytesAndRefusesAMissingPath()
        {
            string path = Path.GetTempFileName();
            // Writes the fixture to a temporary file so that the same text can be loaded both
            // ways.
            File.WriteAllText(path, "<EFPData>" + Companies + "</EFPData>");
            XmlDataProvider fromPath = new XmlDataProvider(path);
            // Reads the file back as text and encodes it as UTF-8 before the file is deleted.
            XmlDataProvider fromBytes = new XmlDataProvider(Encoding.UTF8.GetBytes(File.ReadAllText(path)));
            // The file is deleted before the asserts, so the last assert sees a path that no
            // longer exists; Assert.Throws passes only for exactly Exception, not for a subtype.
            File.Delete(path);

            // Companies come back in file order.
            Assert.Equal(new[] { "Other Co", "Submitter Co" }, fromPath.Companies.Select(c => c["CompanyName"]));
            Assert.Equal(fromPath.Companies.Select(c => c["CompanyName"]), fromBytes.Companies.Select(c => c["CompanyName"]));
            Assert.Throws<Exception>(() => new XmlDataProvider(path));
        }

        [Fact]
        public void AnswersSubmitterAndCompanyQueries()
        {
            XmlDataProvider provider = TestXml.Load(Companies);

            Assert.Equal("C202", provider.Submitter.Single()["CompanyID"]);
            // The Canada submitter is expected to be the same company, though the fixture has no
            // Canada section.
            Assert.Equal("C202", provider.SubmitterForCanada.Single()["CompanyID"]);
            Assert.Equal("Submitter Co", provider.SubmitterCompanyName);
            Assert.Equal(new DateTime(2025, 12, 31), provider.ReportingDate);
            Assert.Equal("Monthly", provider.PaymentFrequency);
            Assert.Equal(new DateTime(2025, 10, 1), provider.NewHireStartDate);
            Assert.Equal(new DateTime(2025, 12, 31), provider.NewHireEndDate);
            // The zip is expected back as text, so its leading zero survives.
            Assert.Equal("01234", provider.Companies.Last()["cZip"]);
            // Both companies count for Canada, even without Canada sections.
            Assert.Equal(2, provider.CompaniesForCanada.Count());

            var ohRows = provider.CompaniesForState("OH").ToList();
            // One row per company with an OH section, in file order: C201's account first, then
            // C202's.
            Assert.Equal(new[] { "OH-9", "OH-1" }, ohRows.Select(r => r["StateAccountNumber"]));
            // The second OH row also carries C202's own fields, such as CompanyName.
            Assert.Equal("Submitter Co", ohRows[1]["CompanyName"]);
            Assert.Equal("PA-1", provider.SubmitterForState("PA").Single()["StateAccountNumber"]);

            // Local rows with a tax type are left to the local-other queries.
            Assert.Equal("Y-1", provider.SubmitterForLocal("PA", "US-PA-YorkCollection").Single()["LocalAccountNumber"]);
            // A company with no matching local gives its own row.
            Assert.Equal(new object[] { "C201", "Y-1" }, provider.CompaniesForLocal("PA", "US-PA-YorkCollection").Select(r => r.ContainsKey("LocalAccountNumber") ? r["LocalAccountNumber"] : r["CompanyID"]));
            // Only C201 appears: C202's section for this code carries a TaxType and is not
            // returned, and C202 adds no row of its own either.
            Assert.Equal(new object[] { "C201" }, provider.CompaniesForLocal("PA", "US-PA-Other").Select(r => r["CompanyID"]));
        }

        [Fact]
        public void ListsTheCompanyRecords()
        {
            XmlDataProvider provider = TestXml.Load(Companies);

            Assert.Equal("CA", provider.Company940StateCreditReductions("C202").Single()["State"]);
            Assert.Equal("111111111", provider.Company940ScheduleRs("C202").Single()["ClientEIN"]);
            Assert.Equal("222222222", provider.Company941ScheduleRs("C202").Single()["ClientEIN"]);
            // With null for the company, C202's single member is still expected.
            Assert.Equal("333333333", provider.Company1094COtherALEMembers(null).Single()["OtherALEMemberID"]);
            Assert.Equal("PA", provider.Worksites("C202").Single()["wState"]);
            Assert.Equal("8810", provider.WorkersCompensations("C202").Single()["WCClassCode"]);
            // Both Total rows of C202, for PA and for OH.
            Assert.Equal(2, provider.OverrideTotals("C202").Count());
            // The TotalAmount text "20" is expected back as the decimal 20.
            Assert.Equal(20m, provider.OverrideTotalsForState("C202", "OH").Single()["TotalAmount"]);
            Assert.Equal("AES", provider.EncryptedFields.Single()["KeyType"]);
            Assert.Equal("Agent", provider.EParameters.Single()["Value"]);
            // A company without worksites gives an empty list, not an error.
            Assert.Empty(provider.Worksites("C201"));
        }
    }
}
