// Stand-in for the Informix driver's data reader, which no registry serves: the calls the program makes, over
// the ODBC reader.
using System;
using System.Data.Odbc;

namespace IBM.Data.Informix
{
	public class IfxDataReader : IDisposable
	{
		private readonly OdbcDataReader _reader;

		internal IfxDataReader(OdbcDataReader pReader)
		{
			_reader = pReader;
		}

		public object this[string pColumnName] { get { return _reader[pColumnName]; } }

		public bool Read()
		{
			return _reader.Read();
		}

		public void Dispose()
		{
			_reader.Dispose();
		}
	}
}
