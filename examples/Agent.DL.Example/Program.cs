/*
 * Sets up a timestamped temp folder with a master folder and an export folder, and creates a DRUG
 * table holding one row in the master folder. It then saves facilities, doctors, patients and
 * scripts through the Agent.DL stores, one store at a time. Each store is built on the export
 * connection and folder, has Print attached to Updated, saves its list and is disposed before the
 * next one is created. Only ScriptStore also gets the master connection, and at the end the
 * program lists the export folder's DBF files.
 */
using System;
using System.Collections.Generic;
using System.Data.OleDb;
using System.IO;
using Agent.DL;
using Agent.Models;

namespace Agent.DL.Example
{
    public class Program
    {
        public static void Main(string[] args)
        {
            // The yyyyMMddHHmmss stamp only changes once a second, so it gives a separate root
            // only to runs started in different seconds.
            string root = Path.Combine(Path.GetTempPath(), "agent-dl-example-" + DateTime.Now.ToString("yyyyMMddHHmmss"));
            string masterFolder = Path.Combine(root, "dispensing");
            string exportFolder = Path.Combine(root, "export");
            Directory.CreateDirectory(masterFolder);
            Directory.CreateDirectory(exportFolder);
            // Data Source is a folder, so tables in it are addressed by name, and master data
            // stays apart from what the stores write.
            string masterConnection = "Provider=VFPOLEDB.1;Data Source=" + masterFolder;
            string exportConnection = "Provider=VFPOLEDB.1;Data Source=" + exportFolder;

            // The dispensing system's master DRUG table, as that system would hold it.
            using (OleDbConnection conn = new OleDbConnection(masterConnection))
            {
                conn.Open();
                OleDbCommand cmd = conn.CreateCommand();
                // N(10,0) is a ten-digit number with no decimals, and C(n) is a fixed-width
                // character field of n characters.
                cmd.CommandText = "CREATE TABLE DRUG (DRUGID N(10,0), CODE C(12), DNAME C(42), STRENGTH C(20), AUSTR C(20), APNCODE C(50))";
                cmd.ExecuteNonQuery();
                // CODE PANA500 and AUSTR 12345 match the panadol Drug and scripts 100 and 102
                // below.
                cmd.CommandText = "INSERT INTO DRUG VALUES (1, 'PANA500', 'PANADOL', '500MG', '12345', '9300000000001')";
                cmd.ExecuteNonQuery();
            }

            Drug panadol = new Drug() { Code = "PANA500", DrugName = "PANADOL", AltName = "PARACETAMOL", PackSize = 20 };
            // No DRUG row has code PRIV01, and script 101's AUSTR 999 matches no row either.
            Drug cream = new Drug() { Code = "PRIV01", DrugName = "HOUSE CREAM", AltName = "CREAM", Form = "CRM", PackSize = 1 };

            FacilityStore facilityStore = new FacilityStore(exportConnection, exportFolder);
            facilityStore.Updated += Print;
            facilityStore.Save(new List<Facility>()
            {
                new Facility() { Code = "N1", Name = "Rose Lodge" },
                new Facility() { Code = "N2", Name = "Bay View" }
            });
            facilityStore.Dispose();

            DoctorStore doctorStore = new DoctorStore(exportConnection, exportFolder);
            doctorStore.Updated += Print;
            doctorStore.Save(new List<Doctor>()
            {
                new Doctor() { Code = "D1", Name = "Dr Kim", FirstName = "Jae", LastName = "Kim" },
                new Doctor() { Code = "D2", Name = "Dr Shaw", FirstName = "Ava", LastName = "Shaw" }
            });
            doctorStore.Dispose();

            PatientStore patientStore = new PatientStore(exportConnection, exportFolder);
            patientStore.Updated += Print;
            // FacilityCode N1 and N2 are the facility codes saved above, and Bob's DOB and
            // Postcode stay null.
            patientStore.Save(new List<Patient>()
            {
                new Patient() { PatientId = 1, FirstName = "Ann", LastName = "Lee", FacilityCode = "N1", Postcode = "0800", DOB = new DateTime(1940, 3, 2) },
                new Patient() { PatientId = 2, FirstName = "Bob", LastName = "Day", FacilityCode = "N2" }
            });
            patientStore.Dispose();

            ScriptStore scriptStore = new ScriptStore(exportConnection, exportFolder);
            scriptStore.Updated += Print;
            // Only script 101 sets DrugCode, and script 102 leaves DateDispensed null.
            scriptStore.Save(new List<Script>()
            {
                new Script() { ScriptNumber = 100, PatientId = 1, DrugName = "PANADOL", Drug = panadol, AUSTR = "12345", Qty = 20, DateDispensed = DateTime.Today },
                new Script() { ScriptNumber = 101, PatientId = 2, DrugCode = "PRIV01", DrugName = "HOUSE CREAM", Drug = cream, AUSTR = "999", Qty = 1, DateDispensed = DateTime.Today },
                new Script() { ScriptNumber = 102, PatientId = 2, DrugName = "PANADOL", Drug = panadol, AUSTR = "12345", Qty = 20 }
            }, masterConnection);
            scriptStore.Dispose();

            // GetFiles returns full paths, and only files ending in .DBF are listed.
            Console.WriteLine("Wrote " + string.Join(", ", Directory.GetFiles(exportFolder, "*.DBF")));
        }

        private static void Print(object sender, EventArgs e)
        {
            // The direct cast throws InvalidCastException if an Updated event passes any other
            // EventArgs type.
            Console.WriteLine(((PAgentEventArgs)e).Message);
        }
    }
}
