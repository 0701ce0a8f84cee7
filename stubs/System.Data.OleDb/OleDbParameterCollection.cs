// Stand-in for System.Data.OleDb (the Windows-only Visual FoxPro OLE DB provider and the dispensing
// system's database): each table is a SQLite file <TABLE>.DBF in the Data Source folder (see OleDbConnection).
using System.Collections.Generic;

namespace System.Data.OleDb
{
    public class OleDbParameterCollection
    {
        private List<OleDbParameter> _items = new List<OleDbParameter>();

        public OleDbParameter this[string parameterName]
        {
            get { return _items.Find(p => p.ParameterName == parameterName); }
        }

        internal OleDbParameter this[int index]
        {
            get { return _items[index]; }
        }

        internal int Count
        {
            get { return _items.Count; }
        }

        public OleDbParameter Add(OleDbParameter parameter)
        {
            _items.Add(parameter);
            return parameter;
        }

        public void Clear()
        {
            _items.Clear();
        }
    }
}
