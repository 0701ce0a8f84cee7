// Stand-in for System.Data.OleDb (the Windows-only Visual FoxPro OLE DB provider and the dispensing
// system's database): each table is a SQLite file <TABLE>.DBF in the Data Source folder (see OleDbConnection).
namespace System.Data.OleDb
{
    public class OleDbParameter
    {
        public OleDbParameter(string name, OleDbType dataType)
        {
            ParameterName = name;
            OleDbType = dataType;
        }

        public string ParameterName { get; set; }
        public OleDbType OleDbType { get; set; }
        public object Value { get; set; }
    }
}
