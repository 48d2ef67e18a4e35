/*
 * Checks the static bank-data helpers with fixed inputs and expected outputs: IBAN
 * well-formedness, country names looked up from an IBAN or BIC, building an IBAN from a German
 * bank code and account number, and lookups in the bank-code register by code or by BIC. The last
 * test attaches members to a procedure document and shows that the member checks read that
 * document's useOnlyGermanBankRecords flag.
 */
using Xunit;

namespace SEPAmacher.Tests
{
    public class BankDataTests
    {
        [Fact]
        public void IBANsAreCheckedAgainstTheirCountry()
        {
            // The two IBANs from different countries each pass their own country's pattern. The
            // German one that fails differs from the first only in its check digits.
            Assert.True(IBAN2007Identifier.IsWellFormed("DE89370400440532013000"));
            Assert.True(IBAN2007Identifier.IsWellFormed("FR1420041010050500013M02606"));
            Assert.False(IBAN2007Identifier.IsWellFormed("DE88370400440532013000"));
            // right length for Germany's pattern, wrong for Austria's
            Assert.False(IBAN2007Identifier.IsWellFormed("AT89370400440532013000"));
            // A string with a US prefix is rejected, even though its length is plausible.
            Assert.False(IBAN2007Identifier.IsWellFormed("US64SVBKUS6S3300958879"));
        }

        [Fact]
        public void CountryNamesNeverFail()
        {
            // The IBAN lookup needs only the two country letters, so "NL" alone works, while a
            // single letter falls back to "unbekanntem Land". Names come back in the dative, so
            // they fit after a preposition.
            Assert.Equal("Österreich", CountryInfo.SafeNameByIBAN("AT611904300234573201"));
            Assert.Equal("den Niederlanden", CountryInfo.SafeNameByIBAN("NL"));
            Assert.Equal("dem Vereinigten Königreich", CountryInfo.SafeNameByBIC("NWBKGB2L"));
            Assert.Equal("unbekanntem Land", CountryInfo.SafeNameByBIC("BOFAUS3N"));
            Assert.Equal("unbekanntem Land", CountryInfo.SafeNameByIBAN("D"));
            // isValid agrees with the name lookup above: the BIC with GB at its country position
            // passes and the US one fails.
            Assert.True(new BICIdentifier("NWBKGB2L").isValid());
            Assert.False(new BICIdentifier("BOFAUS3N").isValid());
        }

        [Fact]
        public void BankCodeAndAccountMakeAnIBAN()
        {
            // Worked case: the account number 532013000 is padded to the ten digits 0532013000 and
            // placed after bank code 37040044, with "DE" and check digits 89 in front. A bank code
            // that contains a letter yields an empty string, not an exception.
            Assert.Equal("DE89370400440532013000", Mitgliedsdaten.ConvertBLZKTO2IBAN("37040044", "532013000"));
            Assert.Equal("", Mitgliedsdaten.ConvertBLZKTO2IBAN("3704004X", "532013000"));
            // GetKTO returns the ten-digit account part, padding zero included, and an empty
            // string for a non-German IBAN.
            Assert.Equal("0532013000", IBAN2007Identifier.GetKTO("DE89370400440532013000"));
            Assert.Equal("", IBAN2007Identifier.GetKTO("BE68539007547034"));
        }

        [Fact]
        public void BankCodesLeadToTheirBICs()
        {
            // GetUniqueByBLZ returns an entry only when the code has exactly one BIC. GetByBLZ
            // still finds it and supplies the short name in KurzBez.
            Assert.Equal("COLSDE33XXX", BLZChecker.GetUniqueByBLZ("37050198").BIC);
            Assert.Equal("Sparkasse KölnBonn", BLZChecker.GetByBLZ("37050198").KurzBez);

            // one bank code, two BICs: no unique one, the leading entry comes first
            Assert.Null(BLZChecker.GetUniqueByBLZ("10070000"));
            // The Safe variants return a result with a count rather than null, here the two
            // entries sharing one code.
            Assert.Equal(2, BLZChecker.GetByBLZSafe("10070000").count);
            Assert.Equal("DEUTDEBBXXX", BLZChecker.GetFirstFuehrendByBLZ("10070000").BIC);

            // one BIC of several bank codes
            Assert.Null(BLZChecker.GetUniqueByBIC("COBADEFFXXX"));
            Assert.Equal(2, BLZChecker.GetByBICSafe("COBADEFFXXX").count);
            // A BIC that belongs to a single bank code resolves back to that code; the member test
            // below relies on this.
            Assert.Equal("12030000", BLZChecker.GetUniqueByBIC("BYLADEM1001").BLZ);

            // an entry marked deleted is not known
            Assert.False(BLZChecker.ExistsBLZ("37080040"));
            // The BIC of a deleted entry is unknown as well.
            Assert.False(BLZChecker.ExistsBIC("DRESDEFF370"));
        }

        [Fact]
        public void OnlyGermanBanksWhenTheProcedureAsksForThem()
        {
            SEPAmacherMainDocument doc = new SEPAmacherMainDocument(true);
            // The member's IBAN carries bank code 12030000, which the register above maps to
            // BYLADEM1001. The second member's bank code 20040000 is not checked against the
            // register until the flag is set.
            Mitgliedsdaten known = TestData.Member("Meier", "DE02120300000000202051", "M-1", "10");
            Mitgliedsdaten unknown = TestData.Member("Schulz", "DE20200400000000202051", "M-2", "10");
            Mitgliedsdaten foreign = TestData.Member("Dupont", "FR1420041010050500013M02606", "M-3", "10");
            doc.addMitglied(known);
            doc.addMitglied(unknown);
            doc.addMitglied(foreign);
            // Without the flag, a German bank code missing from the register still passes both
            // checks.
            Assert.True(unknown.isValidIBAN() && unknown.isValidBIC());

            doc.useOnlyGermanBankRecords = true;
            Assert.True(known.isValidIBAN());
            // With the flag set, the German IBAN whose bank code the register lacks now fails,
            // while the French IBAN is still accepted.
            Assert.False(unknown.isValidIBAN());
            Assert.True(foreign.isValidIBAN());
            // a BIC must then be given and, for a German bank, be known
            Assert.False(known.isValidBIC());
            // Only the BIC registered for the IBAN's own bank code passes. The same institute
            // prefix with branch XXX is rejected.
            known.BIC = "BYLADEM1001";
            Assert.True(known.isValidBIC());
            known.BIC = "BYLADEM1XXX";
            Assert.False(known.isValidBIC());
        }
    }
}
