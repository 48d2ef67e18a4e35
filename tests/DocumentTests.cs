/*
 * Exercises SEPAmacherMainDocument end to end. Covered are saving and reading a procedure back,
 * CSV import and export, the free licence's member limit, command-based editing with undo,
 * prepared deletions, mandate uniqueness, sorting, field parsing, SEPA XML output per schema
 * version and sequence type, the batch log and creditor checks. xUnit builds a new DocumentTests
 * instance for every test, so each test gets its own folder in dir and calls
 * TestData.FreshSettings in the constructor before any document is made. The tests assume the free
 * licence, which SEPAmacherForm.SEPASettings reports through a static member.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SEPAmacher.Tests
{
    public class DocumentTests
    {
        /// <summary>
        /// A new folder per test, so procedure files, CSVs and SEPA files from one test never meet
        /// those of another.
        /// </summary>
        private readonly string dir = TestData.NewFolder();

        public DocumentTests()
        {
            TestData.FreshSettings(true);
        }

        [Fact]
        public void ProcedureIsSavedAndReadBackWithHistoryMembersAndBackups()
        {
            // The third member's mandate "m-1" differs from the first member's "M-1" only in case.
            // The read-back check below shows the two counted as one mandate.
            SEPAmacherMainDocument doc = TestData.ProcedureWithMembers(dir);
            doc.checkUniqueMandat = true;
            doc.getMitgliedAt(2).Mandat = "m-1";
            doc.saveSmart();
            Assert.True(doc.createSEPARecord(Path.Combine(dir, "sepa.xml")));

            SEPAmacherMainDocument read;
            // The read-back copy must match the saved procedure in ID, name, member order, the one
            // recorded SEPA file and the creation counter.
            Assert.Equal(2, SEPAmacherDocumentFactory.readDocSafe(doc.docPath, out read));
            Assert.Equal(doc.ID, read.ID);
            Assert.Equal("Sportverein Musterstadt e.V.", read.Name);
            Assert.Equal(new[] { "Meier", "Schulz", "Bauer" }, read.Mitglieder.Select(m => m.Name));
            Assert.IsType<SEPAFileLastSchrift2016>(Assert.Single(read.SEPAFileList));
            // The counter is the number of the next file. It stands at 2 after one file was
            // written; a test further down finds it at 1 when none was.
            Assert.Equal(2, read.SEPACreationCounter);
            // the mandate index is rebuilt: "M-1" and "m-1" name one mandate of two accounts
            Assert.False(read.isUniqueMandat(read.getMitgliedAt(0)));
            Assert.True(read.isUniqueMandat(read.getMitgliedAt(1)));

            // the second save of the session keeps the first file as a backup
            Assert.Single(new BackupManager(doc.ID).backups);
        }

        [Fact]
        public void SaveIfDirtySavesOnlyAChangedProcedure()
        {
            SEPAmacherMainDocument doc = TestData.Procedure(dir);
            // A fresh procedure with nothing changed is not written at all. Adding a member marks
            // it dirty, and only then does saveIfDirty create the file.
            doc.saveIfDirty(false);
            Assert.False(File.Exists(doc.docPath));

            doc.addMitglied(TestData.Member("Meier", "DE02120300000000202051", "M-1", "10"));
            doc.saveIfDirty(false);
            Assert.True(File.Exists(doc.docPath));
        }

        [Fact]
        public void AFailedSaveLeavesTheChangesToBeSaved()
        {
            // the procedure's folder is gone for now, as on a stick that was pulled
            SEPAmacherMainDocument doc = TestData.ProcedureWithMembers(Path.Combine(dir, "Stick"));
            // Saving into a folder that does not exist is expected to show a message rather than
            // throw out of saveSmart.
            Assert.NotNull(TestData.ShownMessage(doc.saveSmart));

            Directory.CreateDirectory(Path.Combine(dir, "Stick"));
            // The dirty state outlives the failed save: once the folder exists, saveIfDirty writes
            // the procedure without any further edit.
            doc.saveIfDirty(false);
            Assert.True(File.Exists(doc.docPath));
        }

        [Fact]
        public void MemberListIsImportedAppendedReplacedAndImportedAgain()
        {
            // The rows cover a quoted name containing a comma, an ISO date, a decimal comma inside
            // quotes, an empty first name and an IBAN that cannot be valid.
            string csv = TestData.WriteFile(dir, "mitglieder.csv",
                "Name,Vorname,IBAN,Mandat,Mandatsdatum,Betrag,Verwendungszweck",
                "Meier,Anna,DE02120300000000202051,M-1,2013-03-01,\"12,50\",Beitrag",
                "\"Schulz, Berta\",,DE02500105170137075030,M-2,01.03.2013,30,Beitrag",
                "Falsch,Fritz,DE00123,M-3,01.03.2013,5,Beitrag");
            SEPAmacherMainDocument doc = TestData.Procedure(dir);

            // Replacing with importAllRecords still at its default keeps the invalid row, giving 3
            // members. The date is stored as dd.MM.yyyy and "12,50" as the cent string "1250".
            doc.importSource(null, csv, true);
            Assert.Equal(3, doc.getMitgliedsCount());
            Assert.Equal("Schulz, Berta", doc.getMitgliedAt(1).Name);
            Assert.Equal("01.03.2013", doc.getMitgliedAt(0).Mandatsdatum);
            Assert.Equal("1250", doc.getMitgliedAt(0).Betrag);
            // Only the file name of the source is kept, without its folder.
            Assert.Equal("mitglieder.csv", doc.getImportSourceName());

            doc.importAllRecords = false;
            // Appending with importAllRecords off drops the invalid row: 3 + 2 = 5.
            doc.importSource(null, csv, false);
            Assert.Equal(5, doc.getMitgliedsCount());

            File.AppendAllLines(csv, new[] { "Bauer,,DE02100500000054540402,M-4,01.03.2013,7,Beitrag" });
            // Importing again rereads the same file and replaces the table. The two appended
            // copies disappear, the invalid row stays out, and the newly appended row is taken.
            doc.importSourceAgain(null);
            Assert.Equal(new[] { "Meier", "Schulz, Berta", "Bauer" }, doc.Mitglieder.Select(m => m.Name));
        }

        [Fact]
        public void ImportStaysWithinTheLicencesMemberLimit()
        {
            // the free licence: at most 10 members a procedure
            SEPAmacherMainDocument doc = TestData.ProcedureWithMembers(dir);
            // Assert.Throws<Exception> requires exactly System.Exception, not a subclass. Twelve
            // rows exceed the limit, so the table and the empty source name are left as they were.
            Exception ex = Assert.Throws<Exception>(() => doc.importSource(null, TestData.MemberList(dir, "zwoelf.csv", 12), true));
            Assert.Contains("höchstens 10", ex.Message);
            Assert.Equal(new[] { "Meier", "Schulz", "Bauer" }, doc.Mitglieder.Select(m => m.Name));
            Assert.Equal("", doc.getImportSourceName());

            // "ersetzen" counts only the rows taken, appending the members already there too
            doc.importSource(null, TestData.MemberList(dir, "acht.csv", 8), true);
            doc.importSource(null, TestData.MemberList(dir, "zwei.csv", 2), false);
            // 8 replaced plus 2 appended reaches the limit of 10 exactly; one more appended row is
            // rejected and the count stays 10.
            Assert.Equal(10, doc.getMitgliedsCount());
            Assert.Throws<Exception>(() => doc.importSource(null, TestData.MemberList(dir, "eins.csv", 1), false));
            Assert.Equal(10, doc.getMitgliedsCount());

            // rows left out as invalid do not count
            string csv = TestData.MemberList(dir, "ungueltig.csv", 10);
            File.AppendAllLines(csv, new[] { "Falsch;;DE00123;;M-11;01.03.2013;10;Beitrag", "Falsch;;DE00124;;M-12;01.03.2013;10;Beitrag" });
            doc.importAllRecords = false;
            // The file has 12 rows, but with importAllRecords off the two invalid ones are not
            // taken. Only 10 count, and the replace succeeds.
            doc.importSource(null, csv, true);
            Assert.Equal(10, doc.getMitgliedsCount());
        }

        [Fact]
        public void BankCodeAndAccountColumnsBecomeAnIBAN()
        {
            string csv = TestData.WriteFile(dir, "alt.csv", "Nachname,BLZ,Kontonummer,Betrag", "Meier,37040044,532013000,10");
            SEPAmacherMainDocument doc = TestData.Procedure(dir);
            doc.importSource(null, csv, true);
            // "Nachname" is accepted as the name header, and the BLZ and Kontonummer columns are
            // combined into the same IBAN that ConvertBLZKTO2IBAN builds from these numbers.
            Assert.Equal("DE89370400440532013000", doc.getMitgliedAt(0).IBAN);
        }

        [Fact]
        public void ImportWithoutKnownHeadersFailsAndKeepsTheTable()
        {
            string csv = TestData.WriteFile(dir, "ohne.csv", "a;b;c", "1;2;3");
            SEPAmacherMainDocument doc = TestData.ProcedureWithMembers(dir);
            // None of the headers is recognized. The import throws and leaves the existing three
            // members untouched.
            Assert.Throws<Exception>(() => doc.importSource(null, csv, true));
            Assert.Equal(3, doc.getMitgliedsCount());
        }

        [Fact]
        public void ExcelTablesNeedExcel()
        {
            ExcelImporter excel = new ExcelImporter(dir);
            Assert.False(excel.available);
            // With Excel unavailable, importing an .xlsx fails with a message that mentions Excel.
            Exception ex = Assert.Throws<Exception>(() => TestData.Procedure(dir).importSource(excel, Path.Combine(dir, "liste.xlsx"), true));
            Assert.Contains("Excel", ex.Message);
        }

        [Fact]
        public void ExportedTableIsReadBackUnchanged()
        {
            SEPAmacherMainDocument doc = TestData.ProcedureWithMembers(dir);
            // The purpose text contains a double quote and a semicolon, so the export must quote
            // and escape them for the import to read the same eight fields back.
            doc.getMitgliedAt(0).Zweck = "Beitrag \"2024\"; Halbjahr";
            doc.getMitgliedAt(1).DatumErstLastschrift = "02.04.2014";
            string csv = Path.Combine(dir, "export.csv");
            doc.exportCSV(csv);

            SEPAmacherMainDocument copy = TestData.Procedure(dir);
            copy.importSource(null, csv, true);
            for (int i = 0; i < 3; i++)
            {
                Mitgliedsdaten a = doc.getMitgliedAt(i), b = copy.getMitgliedAt(i);
                Assert.Equal(new[] { a.Name, a.Vorname, a.IBAN, a.Mandat, a.Mandatsdatum, a.DatumErstLastschrift, a.Betrag, a.Zweck },
                             new[] { b.Name, b.Vorname, b.IBAN, b.Mandat, b.Mandatsdatum, b.DatumErstLastschrift, b.Betrag, b.Zweck });
            }
        }

        [Fact]
        public void TableEditsGoThroughTheCommands()
        {
            SEPAmacherMainDocument doc = TestData.ProcedureWithMembers(dir);
            Commands commands = new Commands();

            Mitgliedsdaten changed = new Mitgliedsdaten(doc.getMitgliedAt(1));
            changed.Mandat = "M-1";
            // CmdChangeData puts the given object itself at index 1 rather than copying its
            // fields, which Assert.Same checks. Its mandate now duplicates that of member 0.
            commands.doIt(doc, new CmdChangeData(1, changed));
            Assert.Same(changed, doc.getMitgliedAt(1));
            doc.checkUniqueMandat = true;
            Assert.False(doc.isUniqueMandat(doc.getMitgliedAt(0)));

            CmdDelete delete = new CmdDelete(0);
            // Deleting index 0 moves the changed member to index 0, and its mandate becomes unique
            // again. undoIt puts the deleted member back at the front.
            commands.doIt(doc, delete);
            Assert.True(doc.isUniqueMandat(doc.getMitgliedAt(0)));
            delete.undoIt();
            Assert.Equal("Meier", doc.getMitgliedAt(0).Name);

            CmdAddData add = new CmdAddData(-1, TestData.Member("Neu", "DE02370501980001802057", "M-9", "1"));
            commands.doIt(doc, add);
            // Index -1 appends, and the command records where the member landed: index 3 of four
            // members.
            Assert.Equal(3, add.index);

            commands.doIt(doc, new CmdEnable(3));
            commands.doIt(doc, new CmdPrepareDelete(2));
            // After CmdEnable(3) the new member is disabled, and CmdPrepareDelete(2) only marks
            // member 2 as deleted without removing it.
            Assert.False(doc.getMitgliedAt(3).Enabled);
            Assert.True(doc.getMitgliedAt(2).Deleted);

            // undo takes back the latest edit first
            commands.undo();
            // One undo reverts only the deletion mark. The disable done before it stays.
            Assert.False(doc.getMitgliedAt(2).Deleted);
            Assert.False(doc.getMitgliedAt(3).Enabled);
        }

        [Fact]
        public void PreparedDeletionsRemoveMembersAndSEPAFiles()
        {
            SEPAmacherMainDocument doc = TestData.ProcedureWithMembers(dir);
            Assert.True(doc.createSEPARecord(Path.Combine(dir, "sepa.xml")));
            // Toggling member 2 twice leaves it unmarked, so only member 1 and the marked SEPA
            // file are removed by deletePreparedRecords.
            doc.toogleMitgliedDelete(1);
            doc.toogleMitgliedDelete(2);
            doc.toogleMitgliedDelete(2);
            doc.SEPAFileList[0].Deleted = true;

            doc.deletePreparedRecords();
            Assert.Equal(new[] { "Meier", "Bauer" }, doc.Mitglieder.Select(m => m.Name));
            Assert.Equal(0, doc.sepaCount);
        }

        [Fact]
        public void MandatesAreUniqueUnlessTwoValidAccountsShareThem()
        {
            SEPAmacherMainDocument doc = TestData.ProcedureWithMembers(dir);
            doc.checkUniqueMandat = true;
            Mitgliedsdaten meier = doc.getMitgliedAt(0), schulz = doc.getMitgliedAt(1), bauer = doc.getMitgliedAt(2);

            schulz.Mandat = "M-1";
            // Two different valid accounts sharing "M-1" make the mandate ambiguous, and that
            // alone makes the first member invalid for SEPA.
            Assert.False(doc.isUniqueMandat(meier));
            Assert.False(meier.isValidSEPA(false, doc));

            // the same account may carry a mandate twice
            schulz.IBAN = meier.IBAN;
            Assert.True(doc.isUniqueMandat(meier));

            // a member that is invalid anyway does not make the mandate ambiguous
            schulz.IBAN = bauer.IBAN;
            // An amount of 0 makes the other member invalid, so its mandate no longer counts; with
            // 100 it counts again. Removing that member restores uniqueness.
            schulz.Betrag = "0";
            Assert.True(doc.isUniqueMandat(meier));
            schulz.Betrag = "100";
            Assert.False(doc.isUniqueMandat(meier));

            doc.RemoveMitgliedAt(1);
            Assert.True(doc.isUniqueMandat(meier));
        }

        [Fact]
        public void AutomaticMandatesFillOnlyEmptyOnesWithFreeReferences()
        {
            SEPAmacherMainDocument doc = TestData.ProcedureWithMembers(dir);
            doc.getMitgliedAt(0).Mandat = "M000001";
            doc.getMitgliedAt(1).Mandat = "";
            doc.getMitgliedAt(2).Mandat = "";
            // Only empty mandates are filled. M000001 is taken, so the other two get the next free
            // numbers, M000002 and M000003.
            doc.autoMandat();
            Assert.Equal(new[] { "M000001", "M000002", "M000003" }, doc.Mitglieder.Select(m => m.Mandat));
        }

        [Fact]
        public void SortingComparesNumbersAndDatesByValue()
        {
            SEPAmacherMainDocument doc = TestData.ProcedureWithMembers(dir);
            doc.getMitgliedAt(0).Mandatsdatum = "02.01.2013";
            doc.getMitgliedAt(1).Mandatsdatum = "01.02.2012";
            doc.getMitgliedAt(2).Mandatsdatum = "2014-01-01";

            // false sorts by amount upward and true sorts names downward. The mandate dates are
            // compared as dates, so the mixed dd.MM.yyyy and ISO forms order by year: second
            // member, first, third.
            doc.sortByBetrag(false);
            Assert.Equal(new[] { "Bauer", "Meier", "Schulz" }, doc.Mitglieder.Select(m => m.Name));
            doc.sortByName(true);
            Assert.Equal(new[] { "Schulz", "Meier", "Bauer" }, doc.Mitglieder.Select(m => m.Name));
            doc.sortByMandatsDatum(false);
            Assert.Equal(new[] { "Schulz", "Meier", "Bauer" }, doc.Mitglieder.Select(m => m.Name));

            // an impossible date is no date and sorts first
            doc.getMitgliedAt(2).Mandatsdatum = "31.02.2013";
            // A day that does not exist in its month fails as a date, so that member sorts ahead
            // of all valid dates and isValidMandatsdatum is false for it.
            doc.sortByMandatsDatum(false);
            Assert.Equal(new[] { "Bauer", "Schulz", "Meier" }, doc.Mitglieder.Select(m => m.Name));
            Assert.False(doc.getMitgliedAt(0).isValidMandatsdatum());
        }

        [Fact]
        public void DatesAndAmountsAreTakenAsTyped()
        {
            Mitgliedsdaten md = TestData.Member("Meier", "DE02120300000000202051", "M-1", " 12,50 €");
            // Spaces and the euro sign are dropped and the decimal comma read, so " 12,50 €"
            // becomes 1250 cents and "€12" becomes 1200.
            Assert.Equal("1250", md.Betrag);
            md.set(Mitgliedsdaten.FIELD.BETRAG, "€12");
            Assert.Equal("1200", md.Betrag);

            // slashes put the month first, whether the year has two digits or four
            md.set(Mitgliedsdaten.FIELD.MANDATSDATUM, "03/15/2013");
            Assert.Equal("15.03.2013", md.Mandatsdatum);
            md.set(Mitgliedsdaten.FIELD.MANDATSDATUM, "03/15/13");
            // The two-digit year gives the same stored value as the four-digit one.
            Assert.Equal("15.03.2013", md.Mandatsdatum);
        }

        [Fact]
        public void ControlSumCountsValidMembersOnly()
        {
            SEPAmacherMainDocument doc = TestData.ProcedureWithMembers(dir);
            doc.getMitgliedAt(1).IBAN = "DE00";
            int countValid;
            // "DE00" makes member 1 invalid, so only the other two amounts add up to 1975 cents,
            // and countValid reports them.
            Assert.Equal(1975, doc.calcValidCtrlSumInCent(out countValid));
            Assert.Equal(2, countValid);
        }

        [Theory]
        [InlineData(false, "2.6", "pain.008.002.02")]
        [InlineData(false, "2.7", "pain.008.003.02")]
        [InlineData(false, "3.0", "pain.008.001.02")]
        [InlineData(false, "RB 6.0", "pain.008.001.02")]
        [InlineData(true, "2.6", "pain.001.002.03")]
        [InlineData(true, "2.7", "pain.001.003.03")]
        [InlineData(true, "3.0", "pain.001.001.03")]
        public void SEPAFileIsWrittenInTheChosenVersion(bool transfer, string version, string schema)
        {
            SEPAmacherMainDocument doc = TestData.ProcedureWithMembers(dir);
            // With the third member disabled, two transactions remain, worth 4250 cents and
            // written as 42.50 in CtrlSum. "RB 6.0" yields the same schema as 3.0.
            doc.getMitgliedAt(2).Enabled = false;
            doc.getMitgliedAt(0).BIC = "BYLADEM1001";
            doc.TransactionType = transfer ? "UEBERWEISUNG" : SEPAmacherMainDocument.LASTSCHRIFT;
            doc.SEPAFileVersion = version;
            string path = Path.Combine(dir, "sepa.xml");

            Assert.True(doc.createSEPARecord(path));
            XmlNamespaceManager ns;
            XmlDocument xml = TestData.ReadSEPAFile(path, out ns);
            Assert.Equal("urn:iso:std:iso:20022:tech:xsd:" + schema, xml.DocumentElement.NamespaceURI);
            Assert.Equal("2", xml.SelectSingleNode("//p:GrpHdr/p:NbOfTxs", ns).InnerText);
            Assert.Equal("42.50", xml.SelectSingleNode("//p:GrpHdr/p:CtrlSum", ns).InnerText);
            if (!transfer)
                Assert.Equal("FRST", xml.SelectSingleNode("//p:PmtTpInf/p:SeqTp", ns).InnerText);
            else
                Assert.Equal("CdtrAgt", xml.SelectSingleNode("//p:CdtTrfTxInf/p:Amt", ns).NextSibling.LocalName);
            // A written file raises the counter from 1 to 2 and is recorded once in sepaCount.
            Assert.Equal(2, doc.SEPACreationCounter);
            Assert.Equal(1, doc.sepaCount);
        }

        [Fact]
        public void SequenceTypesFollowTheDebitDates()
        {
            SEPAmacherMainDocument doc = TestData.ProcedureWithMembers(dir);
            string collection = doc.ausfuehrDatum.ToShortDateString();
            string path = Path.Combine(dir, "sepa.xml");
            XmlNamespaceManager ns;

            // a first debit stores its date, so the member takes part in recurring debits later on
            Assert.True(doc.createSEPARecord(path));
            // The first-debit date stored is the collection date in its short-date form.
            Assert.Equal(collection, doc.getMitgliedAt(0).DatumErstLastschrift);
            // a member first debited on that date is not debited there again as the last time
            doc.getMitgliedAt(0).DatumLetztLastschrift = collection;
            doc.ausfuehrArt = ELastSchriftType.Letztlastschrift;
            // The only qualifying member would have its first and last debit on the same
            // collection date, so no file is written.
            Assert.False(doc.createSEPARecord(path));
            doc.getMitgliedAt(0).DatumLetztLastschrift = "";

            doc.ausfuehrDatum = doc.ausfuehrDatum.AddMonths(1);
            doc.getMitgliedAt(2).DatumLetztLastschrift = doc.ausfuehrDatum.ToShortDateString();
            doc.ausfuehrArt = ELastSchriftType.Folgelastschrift;
            // A month later, the third member's last-debit date equals the collection date. The
            // recurring run therefore takes 2 members, and the final run takes that one member
            // with FNAL.
            Assert.True(doc.createSEPARecord(path));
            Assert.Equal("2", TestData.ReadSEPAFile(path, out ns).SelectSingleNode("//p:GrpHdr/p:NbOfTxs", ns).InnerText);

            doc.ausfuehrArt = ELastSchriftType.Letztlastschrift;
            Assert.True(doc.createSEPARecord(path));
            XmlDocument xml = TestData.ReadSEPAFile(path, out ns);
            Assert.Equal("FNAL", xml.SelectSingleNode("//p:PmtTpInf/p:SeqTp", ns).InnerText);
            Assert.Equal("1", xml.SelectSingleNode("//p:GrpHdr/p:NbOfTxs", ns).InnerText);

            doc.ausfuehrArt = ELastSchriftType.Einmallastschrift;
            Assert.True(doc.createSEPARecord(path));
            // A one-off debit is written with sequence type OOFF.
            Assert.Equal("OOFF", TestData.ReadSEPAFile(path, out ns).SelectSingleNode("//p:PmtTpInf/p:SeqTp", ns).InnerText);
        }

        [Fact]
        public void AutomaticDebitsNeedTheirLicence()
        {
            SEPAmacherMainDocument doc = TestData.ProcedureWithMembers(dir);
            doc.getMitgliedAt(0).DatumErstLastschrift = "01.01.2014";
            doc.ausfuehrArt = ELastSchriftType.Automatik;
            Assert.True(doc.createSEPARecord(Path.Combine(dir, "sepa.xml")));
            // the free licence makes one block of all members instead of first and recurring ones
            SammelLastschrift2016 file = (SammelLastschrift2016)doc.SEPAFileList[0].sammelAuftrag;
            Assert.Equal(1, file.GetPmntInstructionInfoCount());
            // One member already has a first-debit date while the others do not. Still one payment
            // block holds all three transactions, and the count comes back as the string "3".
            Assert.Equal("3", file.getTransactionCount());
        }

        [Fact]
        public void NoFileWhenNoMemberQualifies()
        {
            SEPAmacherMainDocument doc = TestData.ProcedureWithMembers(dir);
            doc.ausfuehrArt = ELastSchriftType.Folgelastschrift;
            string path = Path.Combine(dir, "sepa.xml");
            // No member has had a first debit, so a recurring run finds none. No file is written,
            // and neither sepaCount nor the counter moves from its start.
            Assert.False(doc.createSEPARecord(path));
            Assert.False(File.Exists(path));
            Assert.Equal(0, doc.sepaCount);
            Assert.Equal(1, doc.SEPACreationCounter);

            // nor when the file cannot be written
            doc.ausfuehrArt = ELastSchriftType.Erstlastschrift;
            // The target folder does not exist, so the write fails, createSEPARecord returns false
            // and nothing is recorded.
            Assert.False(doc.createSEPARecord(Path.Combine(dir, "fehlt", "sepa.xml")));
            Assert.Equal(0, doc.sepaCount);
        }

        [Fact]
        public void BatchStepsWriteFileAndLog()
        {
            // the steps SEPAmacherForm runs for "sepam csv -pd:date" once AllowBatchMode lets it
            Assert.False(SEPAmacherForm.SEPASettings.getLicense().AllowBatchMode);
            string csv = TestData.WriteFile(dir, "lauf.csv", "Name;IBAN;Mandat;Mandatsdatum;Betrag;Zweck",
                "Meier;DE02120300000000202051;M-1;01.03.2013;12,50;Beitrag");
            SEPAmacherMainDocument doc = TestData.Procedure(dir);
            doc.importSource(null, csv, true);
            doc.ausfuehrDatum = new DateTime(2030, 1, 15);
            // The SEPA file goes next to the CSV under the same name with an .xml extension.
            Assert.True(doc.createSEPARecord(Path.ChangeExtension(csv, "xml")));

            StringWriter log = new StringWriter();
            // The log of the newest file goes to a StringWriter. It is HTML, with the count, the
            // sequence type with version 3.0, the CORE mode and batch booking in its cells.
            doc.SEPAFileList.Last().sammelAuftrag.writeLogFile(log, doc.SEPAFileList.Last());
            Assert.Contains("Anzahl genutzter Datensätze:</td><td>1", log.ToString());
            Assert.Contains("Erstlastschrift (3.0)", log.ToString());
            Assert.Contains("Normal (CORE)", log.ToString());
            Assert.Contains("Sammelbuchung", log.ToString());
        }

        [Fact]
        public void CreditorChecksAndSettingTexts()
        {
            SEPAmacherMainDocument doc = TestData.Procedure(dir);
            // A new procedure's creditor data passes as a whole. After an ID that
            // isValidCreditorID rejects, for either of these two IDs, isValidCreditor fails too.
            Assert.True(doc.isValidCreditor());
            doc.CreditorID = "DE99ZZZ09999999999";
            Assert.False(doc.isValidCreditorID());
            doc.CreditorID = "DE98ZZZABCDEFGHIJKLMNOPQRSTUVWXYZAB";
            Assert.False(doc.isValidCreditorID());
            Assert.False(doc.isValidCreditor());
            Assert.True(doc.isValidDebitor());
            doc.BIC = "COBADEFF";
            // An eight-character BIC is accepted, while one with XX in the country position is
            // not. A name containing angle brackets fails isValidName.
            Assert.True(doc.isValidBIC());
            doc.BIC = "COBAXXFF";
            Assert.False(doc.isValidBIC());
            doc.Name = "Verein <Test>";
            Assert.False(doc.isValidName());

            doc.TransactionMode = "fast";
            doc.SEPAFileVersion = "2.7";
            // The fast mode is set and reported, yet isEffectiveFastTransaction stays false under
            // this licence.
            Assert.True(doc.isFastTransaction());
            // the free licence has no transaction selection, so no fast debit is written
            Assert.False(doc.isEffectiveFastTransaction());
            doc.TransactionMode = "business";
            Assert.True(doc.isBusinessTransaction());
            doc.InstructionPriority = "HIGH";
            Assert.True(doc.isHighInstructionPriority());

            // The helpers turn stored setting values into the German display texts used in the
            // log, e.g. code URGP with priority HIGH becomes "Eilüberweisung (URGP), hohe
            // Priorität".
            Assert.Equal("Einzelbuchung", SEPAmacherMainDocument.GetBatchBookingString("false"));
            Assert.Equal("Sammelbuchung", SEPAmacherMainDocument.GetBatchBookingString("true"));
            Assert.Equal("Firmenlastschrift (B2B)", SEPAmacherMainDocument.GetTransactionModeString("B2B", ""));
            Assert.Equal("Eilüberweisung (URGP), hohe Priorität", SEPAmacherMainDocument.GetTransactionModeString("URGP", "HIGH"));
        }
    }
}
