// Stand-in for System.Data.OleDb (the Windows-only Visual FoxPro OLE DB provider and the dispensing
// system's database): each table is a SQLite file <TABLE>.DBF in the Data Source folder (see OleDbConnection).
namespace System.Data.OleDb
{
    public enum OleDbType
    {
        Integer,
        Decimal,
        Date,
        VarChar
    }
}
