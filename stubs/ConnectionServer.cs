// Stand-in for the maker's server library, which no registry serves. A server of the network is a PostgreSQL
// database named as the server, on the host that the CNA_DB_HOST setting names (localhost when it is unset),
// reached over ODBC; who the server is, it reads from that database's own data.
using System;
using System.Data;
using System.Data.Odbc;
using Cisco.Utility;

namespace Cisco.Unity.Connection
{
	public class ConnectionServer
	{
		public DatabaseFunctions DatabaseFunctions { get; private set; }
		public OdbcConnection CxnDbConnection { get; private set; }
		public string DatabaseServerName { get; private set; }
		public string DatabaseServerIpAddress { get; private set; }
		public string DatabaseLoginName { get; private set; }
		public string DatabaseLoginPassword { get; private set; }
		public string PrimaryLocationObjectId { get; private set; }
		public string PrimaryLocationDisplayName { get; private set; }
		public string PrimaryLocationDomainName { get; private set; }
		public string UnityVersionString { get; private set; }

		public ConnectionServer()
		{
		}

		public ConnectionServer(string pLocationObjectId)
		{
			PrimaryLocationObjectId = pLocationObjectId;
		}

		/// <summary>
		/// Opens the server's database with the login and password, which PostgreSQL checks. Returns false, with
		/// DatabaseFunctions left null, when the login is refused or the database holds no local location.
		/// </summary>
		public bool LoginDatabaseBlocking(string pLogin, string pPassword, string pServer)
		{
			var oBuilder = new OdbcConnectionStringBuilder { Driver = "PostgreSQL Unicode" };
			oBuilder["Server"] = Environment.GetEnvironmentVariable("CNA_DB_HOST") ?? "localhost";
			oBuilder["Database"] = pServer;
			oBuilder["Uid"] = pLogin;
			oBuilder["Pwd"] = pPassword;
			var oConnection = new OdbcConnection(oBuilder.ConnectionString);
			try
			{
				oConnection.Open();
			}
			catch (OdbcException oEx)
			{
				Logger.Log("(error) login to " + pServer + " refused:" + oEx.Message);
				return false;
			}

			var oFunctions = new DatabaseFunctions(oConnection);
			DataTable oTable;
			var oResult = oFunctions.FillDataTableBlocking("SELECT ObjectId, DisplayName, SmtpDomain, SystemVersion FROM vw_LocationVms WHERE IsLocal = 1", out oTable);
			if (!oResult.Successful || oTable.Rows.Count == 0)
			{
				Logger.Log("(error) no local location found on " + pServer + ":" + oResult);
				oConnection.Close();
				return false;
			}
			PrimaryLocationObjectId = oTable.Rows[0]["ObjectId"].ToString();
			PrimaryLocationDisplayName = oTable.Rows[0]["DisplayName"].ToString();
			PrimaryLocationDomainName = oTable.Rows[0]["SmtpDomain"].ToString();
			UnityVersionString = oTable.Rows[0]["SystemVersion"].ToString();
			DatabaseServerIpAddress = oFunctions.GetSingleValueFromQuery("SELECT IpAddress FROM vw_VmsServer WHERE ServerName = ?", false, "", pServer);
			DatabaseServerName = pServer;
			DatabaseLoginName = pLogin;
			DatabaseLoginPassword = pPassword;
			CxnDbConnection = oConnection;
			DatabaseFunctions = oFunctions;
			return true;
		}
	}
}
