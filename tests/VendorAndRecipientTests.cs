/*
 * These tests check the provider's vendor and recipient queries. They cover one query per 1099,
 * 1098, W-2G and 1042-S form kind, the naming of numbered boxes from the reporting year's
 * mappings, and fields joined from 2014 boxes. They also cover retrying the service data after a
 * failed load, and the Canadian T4, T4A, T5 and RL-1 slip rows. Box mappings and field types come
 * from service data, so a query's output depends on the ReportingDate in the loaded company.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Syvetix.EFP;
using Xunit;

namespace Syvetix.EFP.Tests
{
    public class VendorAndRecipientTests
    {
        [Fact]
        public void GivesEachFormKindFromItsOwnQuery()
        {
            // Lists the 17 form kinds, each of which has its own query below.
            string[] kinds = { "MISC", "NEC", "INT", "DIV", "PATR", "OID", "S", "R", "B", "K", "C", "1098", "1098C", "1098E", "1098T", "W2G", "1042S" };
            // Each form carries State PA and a FormKind of F plus its kind, so every row shows
            // which form it came from.
            string forms = string.Concat(kinds.Select(k => $"<Form1099 Type='{k}'><State Value='PA' /><FormKind Value='F{k}' /></Form1099>"));
            XmlDataProvider provider = TestXml.Load($"<Company CompanyID='C401'><ReportingDate Value='2025-12-31' /><Vendor VendorID='V1'><VendorName Value='Acme' />{forms}</Vendor></Company>");
            // These queries also filter by state. The remaining kinds, listed next, take only a
            // company ID.
            var withState = new Dictionary<string, Func<string, string, IEnumerable<Dictionary<string, object>>>>
            {
                ["MISC"] = provider.Vendor1099Miscs, ["NEC"] = provider.Vendor1099Necs, ["INT"] = provider.Vendor1099Ints,
                ["DIV"] = provider.Vendor1099Divs, ["PATR"] = provider.Vendor1099Patrs, ["OID"] = provider.Vendor1099Oids,
                ["R"] = provider.Vendor1099Rs, ["B"] = provider.Vendor1099Bs, ["K"] = provider.Vendor1099Ks, ["W2G"] = provider.VendorW2Gs,
            };
            var withoutState = new Dictionary<string, Func<string, IEnumerable<Dictionary<string, object>>>>
            {
                ["S"] = provider.Vendor1099Ss, ["C"] = provider.Vendor1099Cs, ["1098"] = provider.Vendor1098s, ["1098C"] = provider.Vendor1098Cs,
                ["1098E"] = provider.Vendor1098Es, ["1098T"] = provider.Vendor1098Ts, ["1042S"] = provider.Vendor1042Ss,
            };

            Assert.Equal("Acme", provider.Vendors("C401").Single()["VendorName"]);
            foreach (var query in withState)
            {
                // Single fails if a query returns any of the other 16 forms, and the vendor's name
                // is joined onto the row.
                Dictionary<string, object> row = query.Value("C401", "PA").Single();
                Assert.Equal("F" + query.Key, row["FormKind"]);
                Assert.Equal("Acme", row["VendorName"]);
                // With OH as the filter, the PA form is left out.
                Assert.Empty(query.Value("C401", "OH"));
            }
            foreach (var query in withoutState)
            {
                Assert.Equal("F" + query.Key, query.Value("C401").Single()["FormKind"]);
            }
        }

        [Fact]
        public void NamesBoxesThroughTheMappingsOfTheReportingYear()
        {
            XmlDataProvider provider = TestXml.Load(@"
<Company CompanyID='C402'>
  <ReportingDate Value='2025-12-31' />
  <Vendor VendorID='V1'>
    <Form1099 Type='MISC'><Box1099 Number='1' Value='2400' /><Box1099 Number='7' Value='X' /></Form1099>
    <Form1099 Type='NEC'><Box1099 Number='1' Value='0' /></Form1099>
    <Form1099 Type='W2G'><Box1099 Number='1' Value='1200' /></Form1099>
  </Vendor>
</Company>");

            // A null state filter still returns the row. Box 1 is named Rents and parsed as a
            // decimal, while the letter in box 7 stays a string under Box1099Code7.
            Dictionary<string, object> misc = provider.Vendor1099Miscs("C402", null).Single();
            Assert.Equal(2400m, misc["Rents"]);
            Assert.Equal("X", misc["Box1099Code7"]);
            Assert.Equal(1200m, provider.VendorW2Gs("C402", null).Single()["GrossWinnings"]);
            Assert.True(provider.HasAnnual1099MiscData);
            Assert.True(provider.HasAnnualW2GData);
            // An amount of zero is nothing to file.
            Assert.False(provider.HasAnnual1099NecData);
        }

        /// <summary>
        /// Clears three private static caches by reflection, so the next load must fetch the
        /// service data again.
        /// </summary>
        [Fact]
        public void AsksTheServiceAgainAfterAFailedCall()
        {
            // As on first use in a new process, with the service unreachable.
            foreach (string cache in new[] { "_fieldDataTypes", "_ten99TFCBoxCodeMapping", "_ten99BoxCodeMapping" })
                typeof(XmlData).GetField(cache, BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            string company = @"
<Company CompanyID='C405'>
  <ReportingDate Value='2025-12-31' /><cZip Value='01234' />
  <Vendor VendorID='V1'><Form1099 Type='MISC'><Box1099 Number='1' Value='2400' /></Form1099></Vendor>
</Company>";
            // Points the service data at a file that does not exist, so both the load and the
            // mapping lookup throw.
            Environment.SetEnvironmentVariable("EFP_SERVICE_DATA", Path.Combine(Path.GetTempPath(), "missing-EFPServiceData.xml"));
            try
            {
                Assert.ThrowsAny<Exception>(() => TestXml.Load(company));
                Assert.ThrowsAny<Exception>(() => XmlData.Ten99BoxCodeMapping);
            }
            finally
            {
                Environment.SetEnvironmentVariable("EFP_SERVICE_DATA", null);
            }

            // With the setting restored, loading succeeds. This shows that the failed attempt left
            // nothing cached.
            XmlDataProvider provider = TestXml.Load(company);
            // The zip code stays the string 01234, with its leading zero.
            Assert.Equal("01234", provider.Companies.Single()["cZip"]);
            Assert.Equal(2400m, provider.Vendor1099Miscs("C405", null).Single()["Rents"]);
        }

        [Fact]
        public void JoinsThe2014BoxesThatShareOneField()
        {
            // In 2014, boxes 20 and 21 of a 1098-T fill one field, and so do boxes 3a and 3B of a
            // 1099-S. Their values are joined with a space, and the mixed case of 3a and 3B still
            // matches.
            XmlDataProvider provider = TestXml.Load(@"
<Company CompanyID='C403'>
  <ReportingDate Value='2014-12-31' />
  <Vendor VendorID='V1'>
    <Form1099 Type='1098T'><Box1099 Number='20' Value='State' /><Box1099 Number='21' Value='University' /></Form1099>
    <Form1099 Type='S'><Box1099 Number='3a' Value='12 Main St' /><Box1099 Number='3B' Value='Lot 4' /></Form1099>
  </Vendor>
</Company>");

            Assert.Equal("State University", provider.Vendor1098Ts("C403").Single()["VendorName"]);
            Assert.Equal("12 Main St Lot 4", provider.Vendor1099Ss("C403").Single()["AddressOrLegalDescription"]);
        }

        [Fact]
        public void GivesRecipientsAndTheirCanadianSlips()
        {
            XmlDataProvider provider = TestXml.Load(@"
<Company CompanyID='C404'>
  <Recipient RecipientID='R1'>
    <RecipientName Value='Jean' />
    <CanadaT4 SlipNumber='1'><InfoAmountT4 Code='40' Value='100' /></CanadaT4>
    <CanadaT4A SlipNumber='2' />
    <CanadaT5 SlipNumber='3' />
    <RL1Slip SlipNumber='4'><rl1BoxO Code='RA' Value='50' /></RL1Slip>
    <RL1Slip SlipNumber='5'><rl1AdditionalInfo Code='201' Value='7' /></RL1Slip>
  </Recipient>
</Company>");

            Assert.Equal("Jean", provider.Recipients("C404").Single()["RecipientName"]);
            Dictionary<string, object> t4 = provider.RecipientT4s("C404").Single();
            // An InfoAmountT4 with code 40 becomes the key InfoAmountT440, holding a decimal, and
            // the recipient's name is joined onto the row.
            Assert.Equal(100m, t4["InfoAmountT440"]);
            Assert.Equal("Jean", t4["RecipientName"]);
            // SlipNumber comes back as a string taken from the attribute.
            Assert.Equal("2", provider.RecipientT4As("C404").Single()["SlipNumber"]);
            Assert.Equal("3", provider.RecipientT5s("C404").Single()["SlipNumber"]);

            // Each RL-1 row holds the recipient and T4 data, and only its own RL-1 boxes.
            List<Dictionary<string, object>> rl1s = provider.RecipientRL1s("C404").Select(r => new Dictionary<string, object>(r)).ToList();
            // The code of an rl1BoxO entry is stored under rl1BoxOCode, next to the T4 amount.
            Assert.Equal("RA", rl1s[0]["rl1BoxOCode"]);
            Assert.Equal(100m, rl1s[0]["InfoAmountT440"]);
            // The second slip has no rl1BoxO key, and its additional-info code 201 is stored as a
            // decimal.
            Assert.False(rl1s[1].ContainsKey("rl1BoxO"));
            Assert.Equal(7m, rl1s[1]["rl1AdditionalInfo"]);
        }
    }
}
