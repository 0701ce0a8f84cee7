/*
 * Exercises the data-layer stores against table files in a throwaway temporary folder, whose
 * dispensing subfolder holds the master drug table. Each test builds stores on the folder's
 * connection string and calls Save, FindDrug, CreateTable or TruncateTable. It then checks the
 * tables through raw SQL issued by the Execute and Column helpers, which open their own connection
 * each time. Saves run twice with changed objects, showing that a second save updates rows keyed
 * by number or code instead of adding rows. Progress is captured by subscribing Collect to a
 * store's Updated event. The constructor seeds one master drug and Dispose deletes the whole
 * folder, so tests share no state.
 */
using System;
using System.Collections.Generic;
using System.Data.OleDb;
using System.IO;
using Agent.DL;
using Agent.Models;
using Xunit;

namespace Agent.DL.Tests
{
    public class StoreTests : IDisposable
    {
        /// <summary>
        /// Unique per test instance, so each test starts with no table files.
        /// </summary>
        private string _folder;
        /// <summary>
        /// The Data Source is the folder itself, and the tests expect each table as a
        /// &lt;TABLE&gt;.DBF file there.
        /// </summary>
        private string _connection;
        /// <summary>
        /// Points at the dispensing subfolder, which holds only the master DRUG table that script
        /// saving and FindDrug look drugs up in.
        /// </summary>
        private string _masterConnection;
        /// <summary>
        /// Filled by Collect in the order Updated fires, so assertions can index it.
        /// </summary>
        private List<string> _messages = new List<string>();

        public StoreTests()
        {
            // A Guid in N format keeps separate runs from sharing a folder.
            _folder = Path.Combine(Path.GetTempPath(), "agent-dl-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(_folder, "dispensing"));
            _connection = "Provider=VFPOLEDB.1;Data Source=" + _folder;
            _masterConnection = "Provider=VFPOLEDB.1;Data Source=" + Path.Combine(_folder, "dispensing");
            // C(n) widths follow FoxPro syntax; the command layer rewrites them to CHAR(n) before
            // running the statement.
            Execute(_masterConnection, "CREATE TABLE DRUG (DRUGID N(10,0), CODE C(12), DNAME C(42), STRENGTH C(20), AUSTR C(20), APNCODE C(50))");
            // The one master drug has ID 7, code PANA500, AUSTR 12345 and barcode 9300000000001,
            // which the script and FindDrug tests match against.
            Execute(_masterConnection, "INSERT INTO DRUG VALUES (7, 'PANA500', 'PANADOL', '500MG', '12345', '9300000000001')");
        }

        public void Dispose()
        {
            // The recursive delete also removes the dispensing subfolder and any folder a test
            // adds under _folder.
            Directory.Delete(_folder, true);
        }

        [Fact]
        public void PatientSaveInsertsNewAndUpdatesExistingByPNumber()
        {
            Patient ann = new Patient() { PatientId = 1, FirstName = "Ann", LastName = "Lee", Postcode = "0800" };
            Patient bob = new Patient() { PatientId = 2, FirstName = "Bob", LastName = "Day", Postcode = "6000" };
            // Each save uses a fresh store that is disposed before the next, so the second save
            // meets a table already on disk.
            using (PatientStore store = new PatientStore(_connection, _folder))
            {
                // ReturnCode 0 marks success here; the old-layout case below expects -1.
                Assert.Equal(0, store.Save(new List<Patient>() { ann, bob }).ReturnCode);
            }
            ann.FirstName = "Anne";
            using (PatientStore store = new PatientStore(_connection, _folder))
            {
                // Saving Ann again with the same PatientId must update her row, not add a second
                // one.
                store.Save(new List<Patient>() { ann });
            }

            // Two rows, not three: row 1 carries the changed name Anne, and row 2 is untouched.
            Assert.Equal(new[] { "1 Anne 0800", "2 Bob 6000" }, Column(_connection, "SELECT PNUMBER || ' ' || PFIRSTNAME || ' ' || PPOSTCODE FROM PATIENT ORDER BY PNUMBER"));
            // Each table is attached under a schema of its own name, so PATIENT's sqlite_master
            // lists exactly one index, named PNUMBER.
            Assert.Equal(new[] { "PNUMBER" }, Column(_connection, "SELECT name FROM PATIENT.sqlite_master WHERE type = 'index'"));

            string oldFolder = Path.Combine(_folder, "old");
            string oldConnection = "Provider=VFPOLEDB.1;Data Source=" + oldFolder;
            Directory.CreateDirectory(oldFolder);
            // An existing PATIENT table with only two columns, created before any store touches
            // this folder.
            Execute(oldConnection, "CREATE TABLE PATIENT (PNUMBER N(20,0), PSURNAME C(50))");
            using (PatientStore store = new PatientStore(oldConnection, oldFolder))
            {
                // Save reports -1 against that table instead of throwing.
                Assert.Equal(-1, store.Save(new List<Patient>() { ann }).ReturnCode);
            }
        }

        [Fact]
        public void DoctorSaveInsertsNewAndUpdatesExistingByDrCode()
        {
            Doctor kim = new Doctor() { Code = "D1", Name = "Dr Kim", LastName = "Kim" };
            Doctor shaw = new Doctor() { Code = "D2", Name = "Dr Shaw", LastName = "Shaw" };
            using (DoctorStore store = new DoctorStore(_connection, _folder))
            {
                store.Save(new List<Doctor>() { kim, shaw });
            }
            kim.LastName = "Kimball";
            using (DoctorStore store = new DoctorStore(_connection, _folder))
            {
                store.Save(new List<Doctor>() { kim });
            }

            // DRSNAME holds LastName, so D1 shows the update to Kimball and D2 stays Shaw.
            Assert.Equal(new[] { "D1 Kimball", "D2 Shaw" }, Column(_connection, "SELECT DRCODE || ' ' || DRSNAME FROM DOCTOR ORDER BY DRCODE"));
        }

        [Fact]
        public void FacilitySaveInsertsNewAndUpdatesExistingByNCode()
        {
            Facility rose = new Facility() { Code = "N1", Name = "Rose Lodge" };
            Facility bay = new Facility() { Code = "N2", Name = "Bay View" };
            using (FacilityStore store = new FacilityStore(_connection, _folder))
            {
                // Facilities go to the NURSING table, keyed by Code in NCODE, with Name in NNAME.
                store.Save(new List<Facility>() { rose, bay });
            }
            rose.Name = "Rose Court";
            using (FacilityStore store = new FacilityStore(_connection, _folder))
            {
                store.Save(new List<Facility>() { rose });
            }

            Assert.Equal(new[] { "N1 Rose Court", "N2 Bay View" }, Column(_connection, "SELECT NCODE || ' ' || NNAME FROM NURSING ORDER BY NCODE"));
        }

        [Fact]
        public void ScriptSaveTakesMasterCodeKeepsPrivateDrugsAndSkipsUndated()
        {
            Drug panadol = new Drug() { Code = "PANADOL", AltName = "PARACETAMOL" };
            Drug cream = new Drug() { Code = "PRIV01", DrugName = "HOUSE CREAM" };
            // Its Drug.Code PANADOL is not what gets stored: AUSTR 12345 matches the master row,
            // so SDRUGCODE becomes PANA500.
            Script matched = new Script() { ScriptNumber = 100, DrugName = "PANADOL", Drug = panadol, AUSTR = "12345", Qty = 20, DateDispensed = DateTime.Today };
            // AUSTR 999 matches no master drug, so the script keeps its own DrugCode and the drug
            // goes to DRUGPRIV.
            Script priv = new Script() { ScriptNumber = 101, DrugCode = "PRIV01", DrugName = "HOUSE CREAM", Drug = cream, AUSTR = "999", Qty = 1, DateDispensed = DateTime.Today };
            // Without DateDispensed, Save skips it and no row 102 appears, though it still counts
            // in the total of 3 in the progress message.
            Script undated = new Script() { ScriptNumber = 102, DrugName = "PANADOL", Drug = panadol, AUSTR = "12345" };
            using (ScriptStore store = new ScriptStore(_connection, _folder))
            {
                store.Updated += Collect;
                // The master connection is passed per call, so the store reads DRUG from the
                // dispensing folder while writing to _folder.
                store.Save(new List<Script>() { matched, priv, undated }, _masterConnection);
            }
            matched.Qty = 30;
            // Changing the shared Drug object shows on the second save as an updated DRUGPRIV row,
            // not a new one.
            cream.DrugName = "BARRIER CREAM";
            using (ScriptStore store = new ScriptStore(_connection, _folder))
            {
                store.Save(new List<Script>() { matched, priv }, _masterConnection);
            }

            // The first message uses a zero-based position over all three scripts and names the
            // script's DrugName.
            Assert.Equal("0/3 Writing script PANADOL", _messages[0]);
            // Row 100 has the master code and the updated quantity 30; row 101 keeps PRIV01.
            Assert.Equal(new[] { "100 PANA500 30", "101 PRIV01 1" }, Column(_connection, "SELECT SRXNO || ' ' || SDRUGCODE || ' ' || SQTY FROM SCRIPT ORDER BY SRXNO"));
            // Still a single private drug row after two saves, holding the newer name.
            Assert.Equal(new[] { "PRIV01 BARRIER CREAM" }, Column(_connection, "SELECT DCODE || ' ' || DNAME FROM DRUGPRIV"));
            // Saving scripts also leaves DINTGRP and DRUG table files in the working folder.
            Assert.True(File.Exists(Path.Combine(_folder, "DINTGRP.DBF")) && File.Exists(Path.Combine(_folder, "DRUG.DBF")));
        }

        [Fact]
        public void FindDrugMatchesByAustrOrBarcodeAndNeedsAnAustrOfThree()
        {
            using (PractiDrugStore store = new PractiDrugStore(_masterConnection, _folder))
            {
                // Surrounding spaces are trimmed before " 12345 " is matched against AUSTR 12345.
                MasterDrug byAustr = store.FindDrug(new Script() { AUSTR = " 12345 " });
                Assert.Equal(7, byAustr.ID);
                Assert.Equal("PANA500", byAustr.DrugCode);
                // AUSTR 000 matches nothing, so the barcode decides.
                Assert.Equal("PANA500", store.FindDrug(new Script() { AUSTR = "000", Barcode = "9300000000001" }).DrugCode);
                Assert.Null(store.FindDrug(new Script() { AUSTR = "000", Barcode = "000" }));
                // A two-character AUSTR gives null even with a matching barcode, while no AUSTR at
                // all, as on the next line, lets the barcode match.
                Assert.Null(store.FindDrug(new Script() { AUSTR = "12", Barcode = "9300000000001" }));
                Assert.Equal("PANA500", store.FindDrug(new Script() { Barcode = "9300000000001" }).DrugCode);
                // With neither AUSTR nor barcode the lookup returns null instead of throwing.
                Assert.Null(store.FindDrug(new Script()));
            }
        }

        [Fact]
        public void EveryStoreCreatesAndEmptiesItsTable()
        {
            // The stores are not in a using block, so each one is disposed inside the loop.
            ObjectStore[] stores =
            {
                new PatientStore(_connection, _folder), new DoctorStore(_connection, _folder), new FacilityStore(_connection, _folder),
                new ScriptStore(_connection, _folder), new PrivateDrugStore(_connection, _folder), new DrugStore(_connection, _folder),
                new DIntGrp(_connection, _folder)
            };
            // Must stay in the same order as stores, because entry i is the table that store i
            // owns.
            string[] tables = { "PATIENT", "DOCTOR", "NURSING", "SCRIPT", "DRUGPRIV", "DRUG", "DINTGRP" };
            for (int i = 0; i < stores.Length; i++)
            {
                // No table file exists before CreateTable, since the folder is fresh.
                Assert.False(stores[i].isDBFFileExists(tables[i] + ".DBF"));
                stores[i].CreateTable();
                Assert.True(stores[i].isDBFFileExists(tables[i] + ".DBF"));
                // DEFAULT VALUES inserts a row whatever the columns, so one statement serves every
                // table.
                Execute(_connection, "INSERT INTO " + tables[i] + " DEFAULT VALUES");
                Assert.Single(Column(_connection, "SELECT 1 FROM " + tables[i]));
                stores[i].TruncateTable();
                Assert.Empty(Column(_connection, "SELECT 1 FROM " + tables[i]));
                stores[i].Dispose();
            }

            string allergyFolder = Path.Combine(_folder, "allergy");
            string allergyConnection = "Provider=VFPOLEDB.1;Data Source=" + allergyFolder;
            Directory.CreateDirectory(allergyFolder);
            // This separate folder has no DINTGRP table, and TruncateTable there creates the file
            // instead of failing.
            using (AllergyStore store = new AllergyStore(allergyConnection, allergyFolder))
            {
                store.TruncateTable();
                Assert.True(store.isDBFFileExists("DINTGRP.DBF"));
            }
            // The table now holds one row, which the second store's TruncateTable must clear.
            Execute(allergyConnection, "INSERT INTO DINTGRP (DINTCODE) VALUES ('A1')");
            using (AllergyStore store = new AllergyStore(allergyConnection, allergyFolder))
            {
                store.TruncateTable();
            }
            Assert.Empty(Column(allergyConnection, "SELECT DINTCODE FROM DINTGRP"));
        }

        [Fact]
        public void EverySaveReportsItsProgress()
        {
            // Names are trimmed in messages, so " Rose Lodge " reports as Rose Lodge.
            using (FacilityStore store = new FacilityStore(_connection, _folder))
            {
                store.Updated += Collect;
                store.Save(new List<Facility>() { new Facility() { Code = "N1", Name = " Rose Lodge " } });
            }
            using (DoctorStore store = new DoctorStore(_connection, _folder))
            {
                store.Updated += Collect;
                // Doctor messages use Name, not LastName.
                store.Save(new List<Doctor>() { new Doctor() { Code = "D1", Name = "Dr Kim" } });
            }
            using (PatientStore store = new PatientStore(_connection, _folder))
            {
                store.Updated += Collect;
                store.Save(new List<Patient>()
                {
                    new Patient() { PatientId = 1, FirstName = "Ann ", LastName = "Lee" },
                    new Patient() { PatientId = 2, FirstName = "Bob", LastName = "Day" }
                });
            }

            // Each message reads "<index>/<count> Writing <kind> <name>", with patients named by
            // FirstName then LastName, so two patients give 0/2 and 1/2.
            Assert.Equal(new[] { "0/1 Writing facility Rose Lodge", "0/1 Writing doctor Dr Kim", "0/2 Writing patient Ann Lee", "1/2 Writing patient Bob Day" }, _messages);
        }

        private void Collect(object sender, EventArgs e)
        {
            // The cast throws if a store raises Updated with plain EventArgs.
            _messages.Add(((PAgentEventArgs)e).Message);
        }

        private static void Execute(string connection, string sql)
        {
            // A connection per statement keeps nothing open between store calls and checks.
            using (OleDbConnection conn = new OleDbConnection(connection))
            {
                conn.Open();
                OleDbCommand cmd = conn.CreateCommand();
                cmd.CommandText = sql;
                cmd.ExecuteNonQuery();
            }
        }

        private static List<string> Column(string connection, string sql)
        {
            List<string> values = new List<string>();
            using (OleDbConnection conn = new OleDbConnection(connection))
            {
                conn.Open();
                OleDbCommand cmd = conn.CreateCommand();
                cmd.CommandText = sql;
                using (OleDbDataReader rdr = cmd.ExecuteReader())
                {
                    while (rdr.Read())
                    {
                        // Only column 0 is read, as a string, so the queries concatenate columns
                        // into one text value; NULL becomes null in the list.
                        values.Add(rdr.IsDBNull(0) ? null : rdr.GetString(0));
                    }
                }
            }
            return values;
        }
    }
}
