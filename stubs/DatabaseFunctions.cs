// Stand-in for the maker's database functions: runs the callers' SQL as it is, with its ? parameters, over the
// server's ODBC connection, and hands back what the database returned.
using System;
using System.Data;
using System.Data.Odbc;
using Cisco.Utility;
using IBM.Data.Informix;

namespace Cisco.Unity.Connection
{
	public class DatabaseFunctions
	{
		private readonly OdbcConnection _connection;

		internal DatabaseFunctions(OdbcConnection pConnection)
		{
			_connection = pConnection;
		}

		private OdbcCommand NewCommand(string pQuery, object[] pParameters)
		{
			var oCommand = new OdbcCommand(pQuery, _connection);
			foreach (var oParameter in pParameters)
			{
				oCommand.Parameters.AddWithValue("", oParameter);
			}
			return oCommand;
		}

		/// <summary>
		/// pFlag is taken as the callers pass it; the stand-in has no use for it.
		/// </summary>
		public DbFetchResult FillDataTableBlocking(string pQuery, out DataTable pTable, bool pFlag = false, params object[] pParameters)
		{
			pTable = new DataTable();
			try
			{
				using (var oAdapter = new OdbcDataAdapter(NewCommand(pQuery, pParameters)))
				{
					oAdapter.Fill(pTable);
				}
				return new DbFetchResult(null);
			}
			catch (OdbcException oEx)
			{
				pTable = null;
				return new DbFetchResult(oEx.Message);
			}
		}

		public DbFetchResult FillDataReader(string pQuery, out IfxDataReader pReader)
		{
			try
			{
				pReader = new IfxDataReader(NewCommand(pQuery, new object[0]).ExecuteReader());
				return new DbFetchResult(null);
			}
			catch (OdbcException oEx)
			{
				pReader = null;
				return new DbFetchResult(oEx.Message);
			}
		}

		/// <summary>
		/// The first column of the first row as text; pDefaultValue when there is no row or the query fails.
		/// pFlag is taken as the callers pass it; the stand-in has no use for it.
		/// </summary>
		public string GetSingleValueFromQuery(string pQuery, bool pFlag, string pDefaultValue, params object[] pParameters)
		{
			try
			{
				using (var oCommand = NewCommand(pQuery, pParameters))
				{
					var oValue = oCommand.ExecuteScalar();
					return oValue == null ? pDefaultValue : oValue.ToString();
				}
			}
			catch (OdbcException oEx)
			{
				Logger.Log("(error) in GetSingleValueFromQuery:" + oEx.Message);
				return pDefaultValue;
			}
		}

		/// <summary>
		/// -1 when the count fails.
		/// </summary>
		public int GetCount(string pQuery)
		{
			return int.Parse(GetSingleValueFromQuery(pQuery, false, "-1"));
		}
	}
}
