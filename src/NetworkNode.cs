/*
 * Models one voice messaging server location in a directory network and checks its copy of the
 * directory against another node's copy. All database work goes through the ConnectionServer
 * property. That getter pings the publisher's database address, and once the publisher stops
 * answering it switches to a cluster partner that it logs into on first use, so ClusterStatus also
 * acts as the failover switch. The full constructor loads remote location nodes, neighbor sync
 * rows, cluster role and VPIM gateway data, and throws if any load fails. BuildObjectLists must
 * run on both nodes before CompareNodes, which reads the sets filled there and appends findings to
 * NodeDirectoryErrors.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Linq;
using System.Net.NetworkInformation;
using System.Threading;
using Cisco.Unity.Connection;
using ConnectionNetworkAnalyzer.NetworkAnalyzer;
using IBM.Data.Informix;

namespace ConnectionNetworkAnalyzer
{
	/// <summary>
	/// Equality is by LocationObjectId alone, so two nodes built from different servers of the same
	/// location compare equal.
	/// </summary>
	public class NetworkNode : IEquatable<NetworkNode>
	{
		/// <summary>
		/// Publisher connection given at construction; the getter returns it as long as
		/// ClusterStatus is not FailedOver.
		/// </summary>
		private readonly ConnectionServer _connectionServerPub;
		/// <summary>
		/// Partner connection, created on the first failover and logged in with this node's
		/// LoginName and Password against ClusterPartnerHostName; later calls reuse the same
		/// object.
		/// </summary>
		private ConnectionServer _connectionServerSub;

		#region Public Info
		/// <summary>
		/// Set by UpdateClusterStatus from the haveprimarytoken column of this server's row.
		/// </summary>
		public enum ClusterRoleEnum
		{
			Primary = 0,
			Secondary = 1
		}
		/// <summary>
		/// The numeric values matter, because UpdateClusterStatus casts the clusterstate column
		/// straight to this enum: a column value of 3 becomes FailedOver. Undefined is the value
		/// before UpdateClusterStatus has run.
		/// </summary>
		public enum ClusterStatusEnum
		{
			Undefined = 0,
			None = 1,
			Normal = 2,
			FailedOver = 3
		}

		/// <summary>
		/// Total row count of vw_distributionlistmember, not limited to this location; only
		/// UpdateNodeObjectCounts refreshes it.
		/// </summary>
		public int PublicDistributionListMembershipCount { get; private set; }
		/// <summary>
		/// Row count of vw_Location; only UpdateNodeObjectCounts refreshes it.
		/// </summary>
		public int LocationCount { get; private set; }
		/// <summary>
		/// Recomputed on every read by scanning Subscribers, so it reflects the last
		/// BuildObjectLists run; subscribers homed at other locations are not counted.
		/// </summary>
		public int SubscriberCountLocal { get { return Subscribers.Count(oSubscriber => (oSubscriber.LocationObjectId == LocationObjectId)); } }
		/// <summary>
		/// How long the ConnectionServer getter waits for _lockCommandObject before it logs an
		/// error and returns null: 20 seconds.
		/// </summary>
		private const int LockWaitTimeMs = 20000;

		/// <summary>
		/// Every database call in this class goes through this getter, so each access may wait on
		/// the lock and send a ping. The lock is held only while the server is chosen and is
		/// released before the caller uses the returned object. The getter returns null when the
		/// lock is not obtained within LockWaitTimeMs, when the partner login fails, or when an
		/// exception occurs.
		/// </summary>
		public ConnectionServer ConnectionServer
		{ 
			get
			{
				Cisco.Utility.Logger.Log("[DEBUG] entering ConnectionServer GET property for NetworkNode",true,true,false,true);
				if (!Monitor.TryEnter(_lockCommandObject, LockWaitTimeMs))
				{
					Cisco.Utility.Logger.Log("(error) Could not get lock to db access in NetworkNode property ConnectionServer GET");
					return null;
				}
				try {
					if (ClusterStatus != ClusterStatusEnum.FailedOver)
					{
						if (_connectionServerPub == null) { Cisco.Utility.Logger.Log("[DEBUG] ConnectionServer GET _connectionServerPub is NULL",true,true,false,true); }
						// Without an IP address there is nothing to ping, so the publisher is
						// returned as it is and ClusterStatus is left unchanged.
						if (string.IsNullOrEmpty(_connectionServerPub.DatabaseServerIpAddress)) { Cisco.Utility.Logger.Log("[DEBUG] ConnectionServer GET _connectionServerPub.DatabaseServerIpAddress is NULL", true, true, false, true); return _connectionServerPub; }

						// A successful ping is trusted for 10 seconds. The timestamp starts at
						// construction time. For example, a call 4 seconds after construction
						// returns the publisher without pinging, while a call at 12 seconds pings
						// with a 5000 ms timeout.
						if ((DateTime.Now - _timeOfLastSuccessfulPingToPub).TotalSeconds < 10) {
							Cisco.Utility.Logger.Log("[DEBUG] ConnectionServer GET skipping ping because a recent one succeeded",true,true,false,true);
							return _connectionServerPub; 
						}
							
						Cisco.Utility.Logger.Log("[DEBUG] ConnectionServer GET sending PING to Pub IP",true,true,false,true);
						Cisco.Utility.Logger.Log("[DEBUG] ConnectionServer GET sending PING:" + _connectionServerPub.DatabaseServerIpAddress, true, true, false, true);
						// Send blocks this thread for up to the 5000 ms timeout, and the lock
						// stays held while it waits.
						var oPingReply = _ping.Send(_connectionServerPub.DatabaseServerIpAddress, 5000);
						if (oPingReply == null || oPingReply.Status != IPStatus.Success)
						{
							Cisco.Utility.Logger.Log("[DEBUG] ConnectionServer GET PING to Pub IP failed, status=" + oPingReply.Status, true, true, false, true);
							// FailedOver persists. Later calls skip the publisher branch and go
							// straight to the partner until UpdateClusterStatus writes a new
							// status.
							ClusterStatus = ClusterStatusEnum.FailedOver;
						} else
						{
							_timeOfLastSuccessfulPingToPub = DateTime.Now;
							Cisco.Utility.Logger.Log("[DEBUG] ConnectionServer GET PING to Pub IP worked, returning pub", true, true, false, true);
							return _connectionServerPub;
						}
					}
					// Reached either when the status was already FailedOver or when the ping just
					// failed.
					Cisco.Utility.Logger.Log("[DEBUG] ConnectionServer GET handling failover condition",true,true,false,true);
					if (_connectionServerSub == null) {
						Cisco.Utility.Logger.Log("[DEBUG] ConnectionServer GET creating new _connectionServerSub",true,true,false,true);
						_connectionServerSub = new ConnectionServer(); 
					}
					// Login is tried only while the partner has no DatabaseFunctions and a partner
					// host name is known; UpdateClusterStatus supplies that name. After a
					// successful login the reused object skips this block.
					if (_connectionServerSub.DatabaseFunctions == null && !string.IsNullOrEmpty(ClusterPartnerHostName))
					{
						Cisco.Utility.Logger.Log("[DEBUG] ConnectionServer GET logging into _connectionServerSub",true,true,false,true);
						// LoginDatabaseBlocking waits for the login attempt to finish; a failed
						// login makes the getter return null.
						if (!_connectionServerSub.LoginDatabaseBlocking(LoginName, Password, ClusterPartnerHostName))
						{
							Cisco.Utility.Logger.Log("(error) failed logging into sub server via ODBC in NetworkNode ConnectionServer GET:" + ClusterPartnerHostName);
							return null;
						}
						return _connectionServerSub;
					}
					Cisco.Utility.Logger.Log("[DEBUG] ConnectionServer GET returning new _connectionServerSub",true,true,false,true);
					// The partner can come back without DatabaseFunctions when no host name is
					// known. Callers check DatabaseFunctions for null and stop their work.
					return _connectionServerSub;
				} catch (Exception ec)
				{
					// Breaks only when a debugger is attached; otherwise the error is logged, the
					// finally block releases the lock, and null is returned.
					if (Debugger.IsAttached) { Debugger.Break(); }
					Cisco.Utility.Logger.Log("(error) in ConnectionServer property get:" + ec);
				}
				finally {Monitor.Exit(_lockCommandObject);}
               
				return null;
			}
		}
		
		public string ServerName { get; private set; }
		/// <summary>
		/// Copied from the publisher connection and used again for the partner login on failover.
		/// </summary>
		public string LoginName { get; set; }
		public string Password { get; set; }
		public string ServerIpAddress { get; private set; }
		public string SmtpDomain { get; private set; }
		/// <summary>
		/// Set by UpdateClusterStatus to the ServerName of a vw_VmsServer row whose address is not
		/// ServerIpAddress, or to "{none}" when no such row exists.
		/// </summary>
		public string ClusterPartnerHostName { get; private set; }
		public ClusterRoleEnum ClusterRole{get; private set;}
		/// <summary>
		/// Read by the ConnectionServer getter to choose publisher or partner. Written by the
		/// getter when a ping fails and by UpdateClusterStatus.
		/// </summary>
		public ClusterStatusEnum ClusterStatus { get; private set; }
		/// <summary>
		/// True when vw_locationvpim holds at least one row for this location, as set by
		/// UpdateGatewayStatus.
		/// </summary>
		public bool VpimBridgehead { get; private set; } 
		/// <summary>
		/// Comma-joined "DisplayName [ipAddress]" entries, or "{none}" when no gateway rows were
		/// found.
		/// </summary>
		public string VpimBridgeheadTarget{get; private set; }
		/// <summary>
		/// Only UpdateRetryQueueCount fills this value.
		/// </summary>
		public int RetryQueueSize { get; private set; }
		/// <summary>
		/// Each read goes through the ConnectionServer getter twice, so it can take the lock and
		/// ping; it gives an empty string when no server is available.
		/// </summary>
		public string ConnectionVersion { get { return ConnectionServer != null ? ConnectionServer.UnityVersionString : ""; } }
		public string LocationName
		{
			get
			{
				return ConnectionServer != null ? ConnectionServer.PrimaryLocationDisplayName : string.Empty;
			}
		}
		/// <summary>
		/// Identity of the node. Equals uses it, the remote node query uses it to exclude this
		/// location, and every compare method uses it to decide whether a directory object is local
		/// or remote.
		/// </summary>
		public string LocationObjectId { get; private set; }
		/// <summary>
		/// Filled by ConstructNetworkNodeList; stays null for nodes made with the lightweight
		/// constructor.
		/// </summary>
		public List<RemoteNetworkNode> RemoteNetworkNodes { get; private set; }
		/// <summary>
		/// Null until UpdateNeighborNodeList first runs. A null or empty list makes the next update
		/// rebuild it from scratch.
		/// </summary>
		public List<NeighborNode> Neighbors { get; private set; }

		/// <summary>
		/// BuildObjectLists replaces this set and the sets below with new instances, so references
		/// taken earlier stop seeing updates. The set operations in the compare methods use each
		/// element type's own equality.
		/// </summary>
		public HashSet<Subscriber> Subscribers = new HashSet<Subscriber>();
		public HashSet<PublicDistributionList> PublicDistributionLists = new HashSet<PublicDistributionList>();
		public HashSet<Partition> Partitions = new HashSet<Partition>();
		public HashSet<Contact> Contacts = new HashSet<Contact>();
		public HashSet<SearchSpace> SearchSpaces = new HashSet<SearchSpace>();
		public HashSet<VpimLocation> VpimLocations = new HashSet<VpimLocation>();
		/// <summary>
		/// CompareNodes only appends to this list. Call ClearNodeDirectoryErrors before a new
		/// comparison pass, or findings from earlier passes remain.
		/// </summary>
		public List<NetworkNodeInconsistency> NodeDirectoryErrors = new List<NetworkNodeInconsistency>();
		#endregion

		/// <summary>
		/// Starts at construction time, which puts off the first ping by 10 seconds.
		/// </summary>
		private DateTime _timeOfLastSuccessfulPingToPub = DateTime.Now;
		/// <summary>
		/// One Ping instance is reused for every publisher check; sends happen only while the lock
		/// is held.
		/// </summary>
		private readonly Ping _ping = new Ping();
		/// <summary>
		/// Guards only the ConnectionServer getter's choice of server and the failover state that
		/// the getter updates.
		/// </summary>
		private volatile object _lockCommandObject = new object();

		#region Constructors
		/// <summary>
		/// Full constructor. It copies identity and login data from the connection, then runs four
		/// loads whose order matters: UpdateClusterStatus must run before any failover can log in,
		/// because it sets ClusterPartnerHostName. Any load that returns false throws, so a
		/// half-loaded node never leaves the constructor.
		/// </summary>
		internal NetworkNode(ConnectionServer pConnectionServer)
		{
			Cisco.Utility.Logger.Log("[DEBUG] entering NetworkNode constructor", true, true, false, true);
			// A null connection is rejected before any field is set.
			if (pConnectionServer == null)
				throw new ArgumentException("Invalid Connection server object passed to NetworkNode constructor");

			//save the object id
			LocationObjectId = pConnectionServer.PrimaryLocationObjectId;
			// Stored before the loads below, because they all reach the database through the
			// ConnectionServer getter, which returns this field.
			_connectionServerPub = pConnectionServer;

			ServerName = pConnectionServer.DatabaseServerName;
			LoginName = pConnectionServer.DatabaseLoginName;
			Password = pConnectionServer.DatabaseLoginPassword;
			SmtpDomain = pConnectionServer.PrimaryLocationDomainName;
			ServerIpAddress = pConnectionServer.DatabaseServerIpAddress;

			Cisco.Utility.Logger.Log("[DEBUG] NetworkNode constructor - ConstructNetworkNodeList", true, true, false, true);
			//get a list of all the nodes on the net
			if (!ConstructNetworkNodeList()){
				throw new Exception("Unable to construct list of network nodes in NetworkNode constructor");}

			Cisco.Utility.Logger.Log("[DEBUG] NetworkNode constructor - UpdateNeighborNodeList", true, true, false, true);
			//get a list of all the neighbors on the net
			if (!UpdateNeighborNodeList(false)) {
				throw new Exception("Unable to construct list of neighbors in NetworkNode constructor");}

			Cisco.Utility.Logger.Log("[DEBUG] NetworkNode constructor - UpdateClusterStatus", true, true, false, true);
			//get the cluster status
			if (!UpdateClusterStatus()){
				throw new Exception("Unable to fetch cluster status in NetworkNode constructor");}

			Cisco.Utility.Logger.Log("[DEBUG] NetworkNode constructor - UpdateGatewayStatus", true, true, false, true);
			//get the gateway status
			if (!UpdateGatewayStatus()){
				throw new Exception("Unable to fetch gateway status in NetworkNode constructor");}
		}

		/// <summary>
		/// Lightweight constructor. It stores the given values and runs no queries, so
		/// RemoteNetworkNodes and Neighbors stay null and ClusterStatus stays Undefined; the getter
		/// treats Undefined like any status other than FailedOver.
		/// </summary>
		internal NetworkNode(string pLocationObjectId,string pServerName,string pIpAddress,string pSmtpDomain, string pLogin, string pPassword)
		{
			_connectionServerPub = new ConnectionServer(pLocationObjectId);
			LocationObjectId = pLocationObjectId;
			ServerName = pServerName;
			ServerIpAddress = pIpAddress;
			LoginName = pLogin;
			Password = pPassword;
			SmtpDomain = pSmtpDomain;
		}

		/// <summary>
		/// Get a list of the remote location nodes that bridge to other locations
		/// </summary>
		private bool ConstructNetworkNodeList()
		{
			Cisco.Utility.Logger.Log("[DEBUG] entering ConstructNetworkNodeList",true,true,false,true);
			// The list is replaced before the query runs. A failed query, or a row that fails to
			// parse, leaves it empty or partly filled while the method returns false.
			RemoteNetworkNodes = new List<RemoteNetworkNode>();

			DataTable oTable;
			// The parameter fills the ? placeholder with this node's own location id, so the table
			// holds only the other locations.
			var oQueryResult = ConnectionServer.DatabaseFunctions.FillDataTableBlocking("SELECT " +
				                                                                            "ObjectID," +
				                                                                            "DisplayName," +
				                                                                            "DestinationType," +
				                                                                            "HostAddress, " +
				                                                                            "LastUsnAck, " +
				                                                                            "LastUsnReceived, " +
				                                                                            "LastUsnSent, " +
				                                                                            "SystemVersion " +
				                                                                            "FROM vw_locationvms " +
				                                                                            "WHERE objectid <> ?",
				out oTable,
				false,
				new object[] { LocationObjectId });

			if (!oQueryResult.Successful)
			{
				Cisco.Utility.Logger.Log("(error) fetching details in ConstructNetworkNodeList in NetworkNode.cs:" + oQueryResult);
				return false;
			}

			try
			{
				// One bad row, for example a DestinationType that int.Parse rejects, ends the
				// whole loop through the catch below instead of skipping that row.
				foreach (DataRow oRow in oTable.Rows)
				{
					var oRemoteNode = new RemoteNetworkNode
						{
							DestinationType = int.Parse(oRow["DestinationType"].ToString()),
							HostAddress = oRow["HostAddress"].ToString(),
							LocationName = oRow["DisplayName"].ToString(),
							LocationObjectId = oRow["ObjectId"].ToString(),
							SystemVersion = oRow["SystemVersion"].ToString()
						};
					RemoteNetworkNodes.Add(oRemoteNode);
				}
			} catch (Exception oEC)
			{
				Cisco.Utility.Logger.Log("(error) parsing data for remote nodes in ConstructNetworkNodeList on NetworkNode.cs:" + oEC);
				return false;
			}
			return true;
		}

      /// <summary>
	   /// Update the list of neighbor nodes
	   /// which sit within the Unity directory structure
      /// </summary>
		public bool UpdateNeighborNodeList(bool bFullUpdate)
		{
			Cisco.Utility.Logger.Log("[DEBUG] entering UpdateNeighborNodeList", true, true, false, true);
			// Both getter calls here may ping. A null server, or one that has not been logged
			// into, makes the update fail without touching Neighbors.
			if (ConnectionServer == null || ConnectionServer.DatabaseFunctions == null) { return false; }
			// An empty list counts as a first call, so a location whose last query returned no
			// neighbors is rebuilt on every update, whatever bFullUpdate says.
			if (Neighbors == null || Neighbors.Count == 0)
			{

				//construct a new list...first call
				return ConstructNeighborList();
			}
			// The full refresh rewrites every column of known neighbors. The cheaper path reads
			// only status and LocationObjectId and refreshes IsSynching.
			if (bFullUpdate)
			{
				return UpdateNeighborListFull();
			}
			else
			{
				return UpdateNeighborListSynchCheckOnly();
			}
		}

		/// <summary>
		/// Reads every row of vw_LocalNetwork into new NeighborNode objects. Neighbors is replaced
		/// only after the query succeeds, so a failed query keeps the old list. A parse failure,
		/// such as a TimeOfLastSync that DateTime.Parse rejects, returns false, and the new list
		/// then holds only the rows read before it.
		/// </summary>
		private bool ConstructNeighborList()
		{
			Cisco.Utility.Logger.Log("[DEBUG] entering ConstructNeighborList", true, true, false, true);
			DataTable oTable;
			var oQueryResult = ConnectionServer.DatabaseFunctions.FillDataTableBlocking(
				@"SELECT 
				ObjectID,
				DisplayName,
				LocationObjectId,
				LastUsn, 
				MaxUsn, 
				TimeOfLastSync, 
				ObjectCount, 
				status, 
				WarningMode,
				directorysynchronizationrole
				FROM vw_LocalNetwork",
				out oTable);

			if (!oQueryResult.Successful)
			{
				Cisco.Utility.Logger.Log("(error) fetching neighbor details in ConstructNeighborList in NetworkNode.cs:" + oQueryResult);
				return false;
			}

			Neighbors = new List<NeighborNode>();

			try
			{
				foreach (DataRow oRow in oTable.Rows)
				{
					var oNode = new NeighborNode
					{
						DisplayName = oRow["DisplayName"].ToString(),
						ObjectId = oRow["ObjectId"].ToString(),
						LocationObjectId = oRow["LocationObjectId"].ToString(),
						IsSynching = oRow["status"].ToString().ToBool(),
						LastUsn = oRow["LastUsn"].ToString().ToLong(),
						MaxUsn = oRow["MaxUsn"].ToString().ToLong(),
						ObjectCount = oRow["ObjectCount"].ToString().ToInt(),
						DirectorySyncronizationRole = oRow["directorysynchronizationrole"].ToString().ToInt(),
						TimeOfLastSync = DateTime.Parse(oRow["TimeOfLastSync"].ToString()),
						WarningMode = oRow["WarningMode"].ToString().ToBool()
					};
					Neighbors.Add(oNode);
				}
			} catch (Exception oEC)
			{
				Cisco.Utility.Logger.Log("(error) parsing data for neighbors in ConstructNeighborList on NetworkNode.cs:" + oEC);
				return false;
			}
		    Cisco.Utility.Logger.Log("[DEBUG] exiting ConstructNeighborList", true, true, false, true);
			return true;
		}

		/// <summary>
		/// Re-reads the same columns as ConstructNeighborList but updates existing NeighborNode
		/// objects in place, matched by LocationObjectId. Rows whose location is not already in
		/// Neighbors are logged by the lookup and skipped, so new neighbors appear only after a
		/// rebuild. Neighbors no longer in the view keep their old values. A parse failure stops
		/// the loop, and rows before it stay updated.
		/// </summary>
		private bool UpdateNeighborListFull()
		{
            Cisco.Utility.Logger.Log("[DEBUG] entering UpdateNeightborListFull", true, true, false, true);
			DataTable oTable;
			var oQueryResult = ConnectionServer.DatabaseFunctions.FillDataTableBlocking(
				@"SELECT 
				ObjectID,
				DisplayName,
				LocationObjectId,
				LastUsn, 
				MaxUsn, 
				TimeOfLastSync, 
				ObjectCount, 
				status, 
				WarningMode,
				directorysynchronizationrole
				FROM vw_LocalNetwork",
				out oTable);

			if (!oQueryResult.Successful)
			{
				Cisco.Utility.Logger.Log("(error) fetching neighbor details in UpdateNeighborNodeList in NetworkNode.cs:" + oQueryResult);
				return false;
			}

			try
			{
				foreach (DataRow oRow in oTable.Rows)
				{
					var oNode = GetNeighborByLocationObjectId(oRow["LocationObjectID"].ToString());
                    if (oNode != null)
					{
						oNode.DisplayName = oRow["DisplayName"].ToString();
						oNode.ObjectId = oRow["ObjectId"].ToString();
						// Written with the same value the node was just matched on.
						oNode.LocationObjectId = oRow["LocationObjectId"].ToString();
						oNode.IsSynching = oRow["status"].ToString().ToBool();
						oNode.LastUsn = oRow["LastUsn"].ToString().ToLong();
						oNode.MaxUsn = oRow["MaxUsn"].ToString().ToLong();
						oNode.ObjectCount = oRow["ObjectCount"].ToString().ToInt();
						oNode.DirectorySyncronizationRole = oRow["directorysynchronizationrole"].ToString().ToInt();
						oNode.TimeOfLastSync = DateTime.Parse(oRow["TimeOfLastSync"].ToString());
						oNode.WarningMode = oRow["WarningMode"].ToString().ToBool();
					}
				}
			} catch (Exception oEC)
			{
				Cisco.Utility.Logger.Log("(error) parsing data for neighbors in UpdateNeighborNodeList on NetworkNode.cs:" + oEC);
				return false;
			}
			Cisco.Utility.Logger.Log("[DEBUG] exiting UpdateNeightborListFull", true, true, false, true);
			return true;
		}

		/// <summary>
		/// Refreshes only IsSynching on known neighbors, matched by LocationObjectId; unknown
		/// locations are logged by the lookup and skipped.
		/// </summary>
		private bool UpdateNeighborListSynchCheckOnly()
		{
            Cisco.Utility.Logger.Log("[DEBUG] entering UpdateNeighborListSynchCheckOnly", true, true, false, true);
			DataTable oTable;
			var oQueryResult = ConnectionServer.DatabaseFunctions.FillDataTableBlocking(
				@"SELECT 
				status, 
				LocationObjectId
				FROM vw_LocalNetwork",
				out oTable);

			if (!oQueryResult.Successful)
			{
				Cisco.Utility.Logger.Log("(error) fetching neighbor details in UpdateNeighborListSynchCheckOnly in NetworkNode.cs:" + oQueryResult);
				return false;
			}

			try
			{
				foreach (DataRow oRow in oTable.Rows)
				{
					var oNode = GetNeighborByLocationObjectId(oRow["LocationObjectID"].ToString());
					if (oNode != null)
					{
						oNode.IsSynching = oRow["status"].ToString().ToBool();
					}
				}
			} catch (Exception oEC)
			{
				Cisco.Utility.Logger.Log("(error) parsing data for neighbors in UpdateNeighborListSynchCheckOnly on NetworkNode.cs:" + oEC);
				return false;
			}

			return true;
		}


		/// <summary>
		/// Linear scan with ordinal, case-sensitive string comparison that returns the first match.
		/// A miss breaks into an attached debugger, is logged, and returns null; both update
		/// methods treat null as "skip this row". Null or empty input, or an empty list, returns
		/// null without logging.
		/// </summary>
		private NeighborNode GetNeighborByLocationObjectId(string pLocationObjectId)
		{
			if (Neighbors == null || Neighbors.Count == 0 || string.IsNullOrEmpty(pLocationObjectId))
			{
				return null;
			}

			foreach (var oNode in Neighbors)
			{
				if (pLocationObjectId.Equals(oNode.LocationObjectId))
				{
					return oNode;
				}
			}
			if (Debugger.IsAttached) { Debugger.Break(); }
			Cisco.Utility.Logger.Log("(error) neighbor not found by locationid in GetNeighborByLocationObjectId:" + pLocationObjectId);
			return null;
		}

		/// <summary>
		/// Update the retry queue number
		/// </summary>
		public bool UpdateRetryQueueCount()
		{
			// When no server or database is available, RetryQueueSize is left unchanged and the
			// method returns false.
			if (ConnectionServer == null || ConnectionServer.DatabaseFunctions == null)
			{
				return false;
			}

			// Reads the single value for this location from vw_vnmapLocationHttps and converts it
			// with ToInt. The method returns true once a server was available, whatever the query
			// yields.
			RetryQueueSize =
				ConnectionServer.DatabaseFunctions.GetSingleValueFromQuery("SELECT retryqueuesizecount FROM vw_vnmapLocationHttps WHERE LocationObjectId=?", true, "", LocationObjectId).ToInt();
			return true;
		}

		/// <summary>
		/// Update the gateway information including the bridgehead
		/// </summary>
		public bool UpdateGatewayStatus()
		{
			Cisco.Utility.Logger.Log("[DEBUG] entering UpdateGatewayStatus", true, true, false, true);
			if (ConnectionServer == null || ConnectionServer.DatabaseFunctions == null)
			{
				return false;
			}

		    DataTable oTable;
			var oQueryResult =
				ConnectionServer.DatabaseFunctions.FillDataTableBlocking("SELECT ipAddress, displayname FROM vw_locationvpim WHERE LocationObjectId=?", out oTable, false, LocationObjectId);
			if (!oQueryResult.Successful)
			{
				Cisco.Utility.Logger.Log("(error) fetching details in UpdateGatewayStatus in NetworkNode.cs:" + oQueryResult);
				return false;
			}
			// The flags are reset only after a successful query, so a failed query keeps the
			// previous values.
			VpimBridgehead = false;
			VpimBridgeheadTarget = "";
			
			foreach (DataRow oRow in oTable.Rows)
			{
				VpimBridgehead = true;
				if (!string.IsNullOrEmpty(VpimBridgeheadTarget))
				{
					VpimBridgeheadTarget += ",";
				}
				VpimBridgeheadTarget += string.Format("{0} [{1}]", oRow["DisplayName"], oRow["ipAddress"]);
			}
			// Only an empty table reaches this branch, because every row appends a non-empty
			// bracketed entry.
			if (string.IsNullOrEmpty(VpimBridgeheadTarget))
			{
				VpimBridgeheadTarget = "{none}";
			}
			return true;
		}

		/// <summary>
		/// Update the cluster status
		/// </summary>
		public bool UpdateClusterStatus()
		{
			Cisco.Utility.Logger.Log("[DEBUG] entering UpdateClusterStatus", true, true, false, true);
			// This getter call may itself fail over, in which case the cluster rows are read from
			// the partner.
			if (ConnectionServer == null || ConnectionServer.DatabaseFunctions == null)
			{
				Cisco.Utility.Logger.Log("[DEBUG] UpdateClusterStatus - connection server or DB is null!", true, true, false, true);
				return false;
			}
			Cisco.Utility.Logger.Log("[DEBUG] UpdateClusterStatus - Connection server and db checked for null", true, true, false, true);

			DataTable oTable;
			var oQueryResult =
				ConnectionServer.DatabaseFunctions.FillDataTableBlocking("SELECT ipAddress, ServerName, clusterstate, haveprimarytoken FROM vw_VmsServer", out oTable);
			if (!oQueryResult.Successful)
			{
				Cisco.Utility.Logger.Log("(error) fetching cluster details in UpdateClusterStatus in NetworkNode.cs:" + oQueryResult);
				return false;
			}

			Cisco.Utility.Logger.Log("[DEBUG] UpdateClusterStatus - table fetch made", true, true, false, true);
			// The defaults are written before the rows are read, so an empty table reports a
			// Primary node in Normal status with no partner. Writing Normal also undoes an earlier
			// failover unless this server's row says otherwise: the next ConnectionServer call
			// goes back to pinging the publisher.
			ClusterPartnerHostName = "{none}";
			ClusterRole = ClusterRoleEnum.Primary;
			ClusterStatus = ClusterStatusEnum.Normal;
			
			try
			{
				foreach (DataRow oRow in oTable.Rows)
				{
					// This server's row is found by comparing ipAddress with ServerIpAddress as
					// strings. Every other row is treated as the partner, and when there are
					// several such rows the last one read wins.
					if (oRow["ipAddress"].ToString().Equals(ServerIpAddress))
					{
						if (oRow["haveprimarytoken"].ToString().ToBool())
						{
							ClusterRole = ClusterRoleEnum.Primary;
						}
						else
						{
							ClusterRole = ClusterRoleEnum.Secondary;
						}
						// The integer goes straight into the enum: a clusterstate of 2 gives
						// Normal, and 3 gives FailedOver.
						ClusterStatus = (ClusterStatusEnum)oRow["ClusterState"].ToString().ToInt();
					}
					else
					{
						ClusterPartnerHostName = oRow["ServerName"].ToString();

					}
				}
			} catch (Exception oEC)
			{
				Cisco.Utility.Logger.Log("(error) parsing data for cluster in UpdateClusterStatus on NetworkNode.cs:" + oEC);
				return false;
			}

			return true;
		}

		
		/// <summary>
		/// Build objects list - to be run at the very start
		/// </summary>
		public void BuildObjectLists()
		{
			if (ConnectionServer == null || ConnectionServer.DatabaseFunctions == null)
			{
				return;				
			}
			// All six sets are replaced before any query runs, so a builder that fails leaves its
			// set empty instead of holding the previous run's objects.
			Subscribers = new HashSet<Subscriber>();
			PublicDistributionLists = new HashSet<PublicDistributionList>();
			Partitions = new HashSet<Partition>();
			Contacts = new HashSet<Contact>();
			SearchSpaces = new HashSet<SearchSpace>();
			VpimLocations = new HashSet<VpimLocation>();

			if (ConnectionServer.DatabaseFunctions == null)
			{
				Cisco.Utility.Logger.Log("(error) null database functions reference in BuildObjectLists - server has not been logged into:" + ConnectionServer);
				return;
			}

			// Each builder writes only its own set and logs and returns on its own failure, so the
			// builders after it still run.
			BuildSubscribersList();
			BuildPartitionList();
			BuildPublicDistributionListList();
			BuildContactsList();
			BuildSearchSpaceList();
			BuildVpimLocationList();
		}

		/// <summary>
		/// Joins vw_GlobalSubscriberSearch to vw_FeederUserObjects on dignetobjectid to pair each
		/// subscriber with its object version.
		/// </summary>
		private void BuildSubscribersList()
		{
			Cisco.Utility.Logger.Log("[DEBUG] entering BuildSubscribersList", true, true, false, true);
			if (ConnectionServer == null || ConnectionServer.DatabaseFunctions == null)
			{
				return;
			}

			Cisco.Utility.Logger.Log("    Building subscriber list for:" + ConnectionServer.DatabaseServerName);

			DataTable oTable;
			DbFetchResult oQueryResult = ConnectionServer.DatabaseFunctions.FillDataTableBlocking(
				@"SELECT vw_GlobalSubscriberSearch.DisplayName,
				vw_GlobalSubscriberSearch.ObjectId,
				vw_GlobalSubscriberSearch.DtmfAccessId,
				vw_GlobalSubscriberSearch.LocationObjectId, 
				vw_FeederUserObjects.objectversion
				FROM vw_GlobalSubscriberSearch, vw_FeederUSerObjects
				WHERE vw_FeederUserObjects.dignetobjectid=vw_GlobalSubscriberSearch.dignetobjectid",
				out oTable);
			// A failed query or a null table is logged, and Subscribers stays as the empty set
			// created by BuildObjectLists.
			if (!oQueryResult.Successful || oTable == null)
			{
				Cisco.Utility.Logger.Log("(error) in BuildSubscriberList on NetworkNode.cs:" + oQueryResult);
				return;
			}

			// Rows are handled one at a time: a row whose objectversion int.Parse rejects is
			// logged with its display name and skipped, and the remaining rows are still added.
			foreach (DataRow oRow in oTable.Rows)
			{
				try
				{
					var oSubscriber = new Subscriber(oRow["ObjectId"].ToString(), oRow["DisplayName"].ToString(),
					                                 oRow["DtmfAccessId"].ToString(), oRow["LocationObjectId"].ToString(),
					                                 int.Parse(oRow["ObjectVersion"].ToString()));
					Subscribers.Add(oSubscriber);
				} catch (Exception oEC)
				{
					if (Debugger.IsAttached) { Debugger.Break(); }
					Cisco.Utility.Logger.Log(String.Format("(error) extracting data from row in BuildSubscriberList for subscriber={0}, error={1}", oRow["DisplayName"],oEC));
				}
			}
			Cisco.Utility.Logger.Log("    Finished with subscriber list build");
		}

		/// <summary>
		/// Pairs each contact with its version by matching location and alias in
		/// vw_feedercontactobjects. A failed query also breaks into an attached debugger; rows that
		/// fail are logged and skipped.
		/// </summary>
		private void BuildContactsList()
		{
			Cisco.Utility.Logger.Log("[DEBUG] entering BuildContactsList", true, true, false, true);
			if (ConnectionServer == null || ConnectionServer.DatabaseFunctions == null)
			{
				return;
			}

			Cisco.Utility.Logger.Log("    Building contacts list for:" + ConnectionServer.DatabaseServerName);

			DataTable oTable;
			DbFetchResult oQueryResult = ConnectionServer.DatabaseFunctions.FillDataTableBlocking(
				@"SELECT vw_Contact.DisplayName, 
				vw_Contact.ObjectId, 
				vw_Contact.DtmfAccessId, 
				vw_Contact.LocationObjectId,
				vw_feedercontactobjects.objectversion
				FROM vw_Contact, vw_feedercontactobjects
				WHERE vw_feedercontactobjects.locationobjectid=vw_contact.locationObjectID
				AND vw_feederContactObjects.Alias=vw_Contact.alias",
				out oTable);

			if (!oQueryResult.Successful || oTable == null)
			{
				if (Debugger.IsAttached) { Debugger.Break(); }
				Cisco.Utility.Logger.Log("(error) in BuildContactsList on NetworkNode.cs:" + oQueryResult);
				return;
			}

			foreach (DataRow oRow in oTable.Rows)
			{
				try
				{
					var oContact = new Contact(oRow["ObjectId"].ToString(), oRow["DisplayName"].ToString(), oRow["DtmfAccessId"].ToString(), oRow["LocationObjectId"].ToString(),int.Parse(oRow["objectversion"].ToString()));
					Contacts.Add(oContact);
				} catch (Exception oEC)
				{
					if (Debugger.IsAttached) { Debugger.Break(); }
					Cisco.Utility.Logger.Log("(error) fetching data from row in BuildContactsList:" + oEC);
				}
			}
			Cisco.Utility.Logger.Log("    Finished with contact list build");
		}


		/// <summary>
		/// Loads only lists with AllowContacts=0, pairing each with its version by location and
		/// alias; rows that fail are logged and skipped.
		/// </summary>
		private void BuildPublicDistributionListList()
		{
			Cisco.Utility.Logger.Log("[DEBUG] entering BuildPublicDistributionListList", true, true, false, true);
			if (ConnectionServer == null || ConnectionServer.DatabaseFunctions == null)
			{
				return;
			}

			Cisco.Utility.Logger.Log("    Building public distribution list list for:" + ConnectionServer.DatabaseServerName);

			DataTable oTable;
			DbFetchResult oQueryResult = ConnectionServer.DatabaseFunctions.FillDataTableBlocking(
				@"SELECT vw_DistributionList.DisplayName, 
				vw_DistributionList.ObjectId, 
				vw_DistributionList.DtmfAccessId, 
				vw_DistributionList.LocationObjectId,
				vw_feederlistobjects.ObjectVersion
 				FROM vw_DistributionList, vw_FeederListObjects
 				WHERE vw_DistributionList.AllowContacts=0
				AND vw_DistributionList.LocationObjectId=vw_FeederListObjects.LocationObjectId
				AND vw_DistributionList.Alias = vw_FeederListObjects.Alias", out oTable);

			if (!oQueryResult.Successful || oTable == null)
			{
				Cisco.Utility.Logger.Log("(error) in BuildPublicDistributionListList on NetworkNode.cs:" + oQueryResult);
				return;
			}

			foreach (DataRow oRow in oTable.Rows)
			{
				try
				{
					// PublicDistributionList takes LocationObjectId before DtmfAccessId, the
					// reverse of the Subscriber and Contact constructors.
					var oDistributionList = new PublicDistributionList(oRow["ObjectId"].ToString(),
					                                                   oRow["DisplayName"].ToString(),
					                                                   oRow["LocationObjectId"].ToString(),
					                                                   oRow["DtmfAccessId"].ToString(), int.Parse(oRow["ObjectVersion"].ToString()));
					PublicDistributionLists.Add(oDistributionList);
				} catch (Exception oEC)
				{
					if (Debugger.IsAttached) { Debugger.Break(); }
					Cisco.Utility.Logger.Log("(error) fetching data from row in BuildPublicDistributionListList:" + oEC);
				}
			}
			Cisco.Utility.Logger.Log("    Finished with public list build");
		}

		/// <summary>
		/// Reads through a forward-only IfxDataReader instead of a DataTable, building each
		/// Partition as its row is read; versions are matched by location and name.
		/// </summary>
		private void BuildPartitionList()
		{
			if (ConnectionServer == null || ConnectionServer.DatabaseFunctions == null)
			{
				return;
			}

			Cisco.Utility.Logger.Log("    Building partition list for:" + ConnectionServer.DatabaseServerName);

			IfxDataReader oPartitionDataReader;
			DbFetchResult oQueryResult = ConnectionServer.DatabaseFunctions.FillDataReader(
				@"SELECT vw_Partition.name, 
				vw_Partition.ObjectId, 
				vw_Partition.LocationObjectId,
				vw_FeederPartitionObjects.ObjectVersion
				FROM vw_Partition, vw_FeederPartitionObjects
				WHERE vw_Partition.LocationObjectId=vw_FeederPartitionObjects.LocationObjectID
				AND vw_Partition.Name=vw_FeederPartitionObjects.Name", out oPartitionDataReader);
			if (!oQueryResult.Successful  || oPartitionDataReader == null)
			{
				Cisco.Utility.Logger.Log("(error) in BuildPartitionList on NetworkNode.cs:" + oQueryResult);
				return;
			}

			while (oPartitionDataReader.Read())
			{
				try
				{
					var oPartition = new Partition(oPartitionDataReader["ObjectId"].ToString(), oPartitionDataReader["Name"].ToString(), oPartitionDataReader["LocationObjectId"].ToString(),int.Parse(oPartitionDataReader["ObjectVersion"].ToString()));
					Partitions.Add(oPartition);
				} catch (Exception oEC)
				{
					if (Debugger.IsAttached) { Debugger.Break(); }
					Cisco.Utility.Logger.Log("(error) extracting data from row in BuildPartitionList:" + oEC);
				}
			}
			// The reader is disposed once the loop has read every row.
			oPartitionDataReader.Dispose();

			Cisco.Utility.Logger.Log("    Finished with partition list build");
		}

		/// <summary>
		/// Loads every row of vw_LocationVpim. No version is read, and CheckForMissingVpimLocations
		/// accordingly takes no version flag.
		/// </summary>
		private void BuildVpimLocationList()
		{
			if (ConnectionServer == null || ConnectionServer.DatabaseFunctions == null)
			{
				return;
			}

			Cisco.Utility.Logger.Log("    Building VPIM location list for:" + ConnectionServer.DatabaseServerName);

			IfxDataReader oLocationDataReader;
			DbFetchResult oQueryResult = ConnectionServer.DatabaseFunctions.FillDataReader(
				@"SELECT ObjectId, LocationObjectId, DisplayName FROM vw_LocationVpim", out oLocationDataReader);
			if (!oQueryResult.Successful || oLocationDataReader == null)
			{
				Cisco.Utility.Logger.Log("(error) in BuildVpimLocationList on NetworkNode.cs:" + oQueryResult);
				return;
			}

			while (oLocationDataReader.Read())
			{
				try
				{
					var oLocation = new VpimLocation(oLocationDataReader["ObjectId"].ToString(), oLocationDataReader["DisplayName"].ToString(), oLocationDataReader["LocationObjectId"].ToString());
					VpimLocations.Add(oLocation);
				} catch (Exception oEC)
				{
					if (Debugger.IsAttached) { Debugger.Break(); }
					Cisco.Utility.Logger.Log("(error) extracting data from row in BuildVpimLocationList:" + oEC);
				}
			}
			oLocationDataReader.Dispose();

			Cisco.Utility.Logger.Log("    Finished with VPIM location list build");
		}

		/// <summary>
		/// Same reader pattern as the partition builder, matching search spaces to their versions
		/// by location and name.
		/// </summary>
		private void BuildSearchSpaceList()
		{
			if (ConnectionServer == null || ConnectionServer.DatabaseFunctions == null)
			{
				return;
			}

			Cisco.Utility.Logger.Log("    Building search space list for:" + ConnectionServer.DatabaseServerName);

			IfxDataReader oSearchSpaceDataReader;
			DbFetchResult oQueryResult = ConnectionServer.DatabaseFunctions.FillDataReader(
				@"SELECT vw_SearchSpace.name, 
				vw_SearchSpace.ObjectId, 
				vw_SearchSpace.LocationObjectId,
				vw_FeederSearchSpaceObjects.ObjectVersion
				FROM vw_SearchSpace, vw_FeederSearchSpaceObjects
				WHERE vw_SearchSpace.LocationObjectID = vw_FeederSearchSpaceObjects.LocationObjectId
				AND vw_SearchSpace.Name = vw_FeederSearchSpaceObjects.Name",
				out oSearchSpaceDataReader);
			if (!oQueryResult.Successful || oSearchSpaceDataReader == null)
			{
				Cisco.Utility.Logger.Log("(error) in BuildSearchSpaceList on NetworkNode.cs:" + oQueryResult);
				return;
			}

			while (oSearchSpaceDataReader.Read())
			{
				try
				{
					var oSearchSpace = new SearchSpace(oSearchSpaceDataReader["ObjectId"].ToString(),
					                                   oSearchSpaceDataReader["Name"].ToString(),
					                                   oSearchSpaceDataReader["LocationObjectId"].ToString(),
					                                   int.Parse(oSearchSpaceDataReader["ObjectVersion"].ToString()));
					SearchSpaces.Add(oSearchSpace);
				} catch (Exception oEC)
				{
					if (Debugger.IsAttached) { Debugger.Break(); }
					Cisco.Utility.Logger.Log("(error) fetching data from row in BuildSearchSpaceList:" + oEC);
				}
			}
			oSearchSpaceDataReader.Dispose();
			Cisco.Utility.Logger.Log("    Finished with search space list build");
		}

		#endregion

		/// <summary>
		/// Replaces the list instead of clearing it, so a list handed out earlier keeps its
		/// contents.
		/// </summary>
		public void ClearNodeDirectoryErrors()
		{
			NodeDirectoryErrors = new List<NetworkNodeInconsistency>();
		}

		/// <summary>
		/// Runs each check against pOtherNode, whose sets must already be built, and appends
		/// findings to this node's NodeDirectoryErrors only; the other node's list is not touched.
		/// Distribution lists are compared only when pIncludeDistributionListChecks is true. To
		/// check both directions, call this method on each node.
		/// </summary>
		public void CompareNodes(NetworkNode pOtherNode, bool pIncludeOrphanChecks, bool pIncludeObjectVersionChecks, bool pIncludeDistributionListChecks)
		{
			Cisco.Utility.Logger.Log(string.Format("Comparing nodes {0} and {1}", ServerName, pOtherNode.ServerName));
			CheckForMissingUsers(pOtherNode,pIncludeOrphanChecks,pIncludeObjectVersionChecks);
			CheckForMissingPartitions(pOtherNode,pIncludeOrphanChecks,pIncludeObjectVersionChecks);
			CheckForMissingVpimLocations(pOtherNode,pIncludeOrphanChecks);
			CheckForMissingContacts(pOtherNode, pIncludeOrphanChecks, pIncludeObjectVersionChecks);
			CheckForMissingSearchSpaces(pOtherNode,pIncludeOrphanChecks, pIncludeObjectVersionChecks);
			if (pIncludeDistributionListChecks)
			{
				CheckForMissingLists(pOtherNode,pIncludeOrphanChecks, pIncludeObjectVersionChecks);
			}
		}

		/// <summary>
		/// Checks to see if there are missing users on this node
		/// </summary>
		private void CheckForMissingUsers(NetworkNode pOtherNode, bool pIncludeOrphanChecks, bool pIncludeObjectVersionChecks)
		{
			//find all the local users and then report if they aren't on the remote server
			Cisco.Utility.Logger.Log("    Checking for missing users");

			// The intersection uses Subscriber equality through the HashSet; the local-only set is
			// this node's set minus that intersection.
			var oIntersectUsers = new HashSet<Subscriber>(Subscribers);
			oIntersectUsers.IntersectWith(pOtherNode.Subscribers);

			var oLocalOnlyUsers = new HashSet<Subscriber>(Subscribers);
			oLocalOnlyUsers.ExceptWith(oIntersectUsers);

            //Only care if a local user is missing on the remote 
            foreach (var oUser in oLocalOnlyUsers){
				// A local-only subscriber is reported as missing only when it is homed at this
				// location. Local-only subscribers from other locations are left to the orphan
				// check.
				if(oUser.LocationObjectId == LocationObjectId)
				NodeDirectoryErrors.Add(new NetworkNodeInconsistency(this,
					pOtherNode,
					Cisco.Utility.UnityObjectType.Subscriber, InconsistencyTypeEnum.Missing, "Local subscriber missing on remote node:" + oUser));
			}
			Cisco.Utility.Logger.Log("    Finished");

			if (pIncludeObjectVersionChecks) {

				
				Cisco.Utility.Logger.Log("    Checking object version ID:");
				//Now check for users on both lists, but with different versions
				List<Subscriber> oLocalUsers = Subscribers.ToList();
				List<Subscriber> oRemoteUsers = pOtherNode.Subscribers.ToList();

				// A shared subscriber is reported once, as the local copy, when the two
				// ObjectVersion values differ. For example, local version 4 against remote version
				// 6 gives one OutOfDate entry.
				var oOutOfDateUsers = from oIntersectUser in oIntersectUsers 
					let oLocalUser = oLocalUsers.Find(o=>o.ObjectId == oIntersectUser.ObjectId)
					let oRemoteUser = oRemoteUsers.Find(o=>o.ObjectId == oIntersectUser.ObjectId)
					where !(oLocalUser.ObjectVersion == oRemoteUser.ObjectVersion) select oLocalUser;

				foreach(var oUser in oOutOfDateUsers){NodeDirectoryErrors.Add(new NetworkNodeInconsistency(this,pOtherNode,Cisco.Utility.UnityObjectType.Subscriber,InconsistencyTypeEnum.OutOfDate,"Remote subscriber does not match version number in local DB:"+oUser));}
				Cisco.Utility.Logger.Log("    Finished");
			}

			// With orphan checks turned off, the method ends here.
			if (pIncludeOrphanChecks ==false) {return;}


			Cisco.Utility.Logger.Log("    Checking for orphaned users");
			//Now lets check for users who exist rather here than on the remote server, 
			//but only include these if the user is from a remote source
			//Find mismatched users...those not on both lists
			var oNonMatchingUsers = new HashSet<Subscriber>(Subscribers);
			oNonMatchingUsers.ExceptWith(oIntersectUsers);

            foreach (var oUser in oNonMatchingUsers)			{
				if (oUser.LocationObjectId != LocationObjectId){
					NodeDirectoryErrors.Add(new NetworkNodeInconsistency(this,
						pOtherNode,
						Cisco.Utility.UnityObjectType.Subscriber,InconsistencyTypeEnum.Missing,"Remote subscriber in local DB but not home server:" + oUser));
				}
			}
			Cisco.Utility.Logger.Log("    Finished");
		}


		/// <summary>
		/// Checks to see if there are missing system contacts on this node
		/// </summary>
		private void CheckForMissingContacts(NetworkNode pOtherNode, bool pIncludeOrphanChecks, bool pIncludeObjectVersionChecks)
		{
			//find all the local contacts and then report if they aren't on the remote server
			Cisco.Utility.Logger.Log("    Checking for missing contacts");

			// Same three passes as the subscriber check, applied to system contacts: local
			// contacts missing remotely, version mismatches, then contacts from other locations
			// that the remote node lacks.
			var oIntersectContacts = new HashSet<Contact>(Contacts);
			oIntersectContacts.IntersectWith(pOtherNode.Contacts);

			var oLocalOnlyContacts = new HashSet<Contact>(Contacts);
			oLocalOnlyContacts.ExceptWith(oIntersectContacts);

			//Only care if a local contact is missing on the remote 
			foreach (var oContact in oLocalOnlyContacts)
			{
				if (oContact.LocationObjectId == LocationObjectId)
					NodeDirectoryErrors.Add(new NetworkNodeInconsistency(this,
					                                                     pOtherNode,
					                                                     Cisco.Utility.UnityObjectType.SystemContact,
					                                                     InconsistencyTypeEnum.Missing,
					                                                     "Local contact missing on remote node:" + oContact));
			}
			Cisco.Utility.Logger.Log("    Finished");

			if (pIncludeObjectVersionChecks)
			{

				
				Cisco.Utility.Logger.Log("    Checking object version ID:");
				//Now check for contacts on both lists, but with different versions
				List<Contact> oLocalContacts = Contacts.ToList();
				List<Contact> oRemoteContacts = pOtherNode.Contacts.ToList();

				// Each shared contact is looked up by ObjectId on both sides and reported as the
				// local copy when the versions differ.
				var oOutOfDateContacts = from oIntersectContact in oIntersectContacts
					let oLocal = oLocalContacts.Find(o=>o.ObjectId == oIntersectContact.ObjectId)
					let oRemote = oRemoteContacts.Find(o=>o.ObjectId == oIntersectContact.ObjectId)
					where !(oLocal.ObjectVersion == oRemote.ObjectVersion) select oLocal;

				foreach (var oContact in oOutOfDateContacts)
				{
					NodeDirectoryErrors.Add(new NetworkNodeInconsistency(this,pOtherNode,Cisco.Utility.UnityObjectType.SystemContact,InconsistencyTypeEnum.OutOfDate,"Remote system contact does not match version number in local DB:" + oContact));
				}
				Cisco.Utility.Logger.Log("    Finished");
			}

			if (pIncludeOrphanChecks == false) { return; }


			Cisco.Utility.Logger.Log("    Checking for orphaned contacts");
			//Now lets check for contacts who exist rather here than on the remote server, 
			//but only include these if the contact is from a remote source
			//Find mismatched contacts...those not on both lists
			var oNonMatchingContacts = new HashSet<Contact>(Contacts);
			oNonMatchingContacts.ExceptWith(oIntersectContacts);
			foreach (var oContact in oNonMatchingContacts)
			{
				if (oContact.LocationObjectId != LocationObjectId)
				{
					NodeDirectoryErrors.Add(new NetworkNodeInconsistency(this,
					                                                     pOtherNode,Cisco.Utility.UnityObjectType.SystemContact,InconsistencyTypeEnum.Missing, "Remote contact in local DB but not home server:" + oContact));
				}
			}
			Cisco.Utility.Logger.Log("    Finished");
		}


		/// <summary>
		/// Same passes as the other checks, over public distribution lists; reached only when
		/// CompareNodes is asked for list checks.
		/// </summary>
		private void CheckForMissingLists(NetworkNode pOtherNode, bool pIncludeOrphanChecks, bool pIncludeObjectVersionChecks)
		{
			Cisco.Utility.Logger.Log("    Checking for missing lists");

			var oIntersectLists = new HashSet<PublicDistributionList>(PublicDistributionLists);
			oIntersectLists.IntersectWith(pOtherNode.PublicDistributionLists);

			var oLocalOnlyLists = new HashSet<PublicDistributionList>(PublicDistributionLists);
			oLocalOnlyLists.ExceptWith(oIntersectLists);

            foreach (var oList in oLocalOnlyLists){
				if (oList.LocationObjectId == LocationObjectId)
				{
					NodeDirectoryErrors.Add(new NetworkNodeInconsistency(this,
						pOtherNode,
						Cisco.Utility.UnityObjectType.DistributionList, InconsistencyTypeEnum.Missing, "Local distribution list missing on remote node:" + oList));
				}
			}

			Cisco.Utility.Logger.Log("    Finished");

			if (pIncludeObjectVersionChecks)
			{
				
				Cisco.Utility.Logger.Log("    Checking object version ID:");
				//Now check for lists on both lists, but with different versions
				List<PublicDistributionList> oLocalLists = PublicDistributionLists.ToList();
				List<PublicDistributionList> oRemoteLists = pOtherNode.PublicDistributionLists.ToList();

				// Local and remote copies of each shared list are found by ObjectId; a version
				// difference is reported once, as the local copy.
				var oOutOfDateLists = from oIntersectList in oIntersectLists
					let oLocal = oLocalLists.Find(o=>o.ObjectId == oIntersectList.ObjectId)
					let oRemote = oRemoteLists.Find(o=>o.ObjectId == oIntersectList.ObjectId)
					where !(oLocal.ObjectVersion == oRemote.ObjectVersion) select oLocal;


				foreach (var oList in oOutOfDateLists)
					{
						NodeDirectoryErrors.Add(new NetworkNodeInconsistency(this, pOtherNode, Cisco.Utility.UnityObjectType.DistributionList, InconsistencyTypeEnum.OutOfDate, "Remote distribution list does not match version number in local DB:" + oList));
					}
				Cisco.Utility.Logger.Log("    Finished");
			}

			if (pIncludeOrphanChecks == false) { return; }


			//Now lets check for lists who exist rather here than on the remote server, 
			//but only include these if the list is from a remote source
			Cisco.Utility.Logger.Log("    Checking for orphaned lists");
			var oNonMatchingLists = new HashSet<PublicDistributionList>(PublicDistributionLists);
			oNonMatchingLists.ExceptWith(oIntersectLists);

			foreach (var oList in oNonMatchingLists)
			{
				if (oList.LocationObjectId != LocationObjectId)
				{
					NodeDirectoryErrors.Add(new NetworkNodeInconsistency(this,
						pOtherNode,
						Cisco.Utility.UnityObjectType.DistributionList, InconsistencyTypeEnum.Missing,
						"Remote distribution list in local DB but not home server:" + oList));
				}
			}
			Cisco.Utility.Logger.Log("    Finished");
		}

		/// <summary>
		/// Checks to see if there are missing partitions on this node
		/// </summary>
		private void CheckForMissingPartitions(NetworkNode pOtherNode, bool pIncludeOrphanChecks, bool pIncludeObjectVersionChecks)
		{
			//find all the local partitions and then report if they aren't on the remote server
			Cisco.Utility.Logger.Log("    Checking for missing partitions");

			// Same three passes as the subscriber check, applied to partitions.
			var oIntersectPartitions = new HashSet<Partition>(Partitions);
			oIntersectPartitions.IntersectWith(pOtherNode.Partitions);

			var oLocalOnlyPartitions = new HashSet<Partition>(Partitions);
			oLocalOnlyPartitions.ExceptWith(oIntersectPartitions);

            
            foreach (var oPartition in oLocalOnlyPartitions){
				if (oPartition.LocationObjectId == LocationObjectId)
				{
					NodeDirectoryErrors.Add(new NetworkNodeInconsistency(this,
						pOtherNode,
						Cisco.Utility.UnityObjectType.Partition, 
						InconsistencyTypeEnum.Missing, 
						"Local partition missing on remote node:" + oPartition));
				}
			}
			Cisco.Utility.Logger.Log("    Finished");

			if (pIncludeObjectVersionChecks)
			{
				Cisco.Utility.Logger.Log("    Checking object version ID:");
				//Now check for partitions on both lists, but with different versions
				List<Partition> oLocalPartitions = Partitions.ToList();
				List<Partition> oRemotePartitions = pOtherNode.Partitions.ToList();

				var oOutOfDatePartitions = from oIntersectPartition in oIntersectPartitions
					let oLocal = oLocalPartitions.Find(o=>o.ObjectId == oIntersectPartition.ObjectId)
					let oRemote = oRemotePartitions.Find(o=>o.ObjectId == oIntersectPartition.ObjectId)
					where !(oLocal.ObjectVersion == oRemote.ObjectVersion) select oLocal;

				foreach (var oPartition in oOutOfDatePartitions)
				{
					NodeDirectoryErrors.Add(new NetworkNodeInconsistency(this, pOtherNode, Cisco.Utility.UnityObjectType.Partition, InconsistencyTypeEnum.OutOfDate, "Remote partition does not match version number in local DB:" + oPartition));
				}
				Cisco.Utility.Logger.Log("    Finished");
			}

			// With orphan checks turned off, partitions homed elsewhere that the other node lacks
			// are not reported.
			if (pIncludeOrphanChecks == false) { return; }

			//Now lets check for partitions that exist rather here than on the remote server, 
			//but only include these if the partition is from a remote source
			Cisco.Utility.Logger.Log("    Checking for orphaned partitions");
			//Find mismatched partitions...those not on both lists
			var oNonMatchingPartitions = new HashSet<Partition>(Partitions);
			oNonMatchingPartitions.ExceptWith(oIntersectPartitions);
            foreach (var oPartition in oNonMatchingPartitions){
				if (oPartition.LocationObjectId != LocationObjectId){
					NodeDirectoryErrors.Add(new NetworkNodeInconsistency(this,
						pOtherNode,
						Cisco.Utility.UnityObjectType.Partition, 
						InconsistencyTypeEnum.Missing, 
						"Remote partition in local DB but not home server:" + oPartition));
				}
			}
			Cisco.Utility.Logger.Log("    Finished");
		}

		/// <summary>
		/// Checks to see if there are missing VPIM locations on this node
		/// </summary>
		private void CheckForMissingVpimLocations(NetworkNode pOtherNode, bool pIncludeOrphanChecks)
		{
			//find all the local VPIM locations and then report if they aren't on the remote server
			Cisco.Utility.Logger.Log("    Checking for missing VPIM locations");

			// Only two passes here: local VPIM locations missing remotely and, when requested,
			// entries homed elsewhere that the other node lacks.
			var oIntersectLocations = new HashSet<VpimLocation>(VpimLocations);
			oIntersectLocations.IntersectWith(pOtherNode.VpimLocations);

			var oLocalOnlyLocations = new HashSet<VpimLocation>(VpimLocations);
			oLocalOnlyLocations.ExceptWith(oIntersectLocations);

            foreach (var oVpimLocation in oLocalOnlyLocations){
				if (oVpimLocation.LocationObjectId == LocationObjectId)
					NodeDirectoryErrors.Add(new NetworkNodeInconsistency(this,
						pOtherNode,
						Cisco.Utility.UnityObjectType.Location, InconsistencyTypeEnum.Missing,
						"Local VPIM Location missing on remote node:" + oVpimLocation));
			}
			Cisco.Utility.Logger.Log("    Finished");

			if (pIncludeOrphanChecks == false) { return; }


			Cisco.Utility.Logger.Log("    Checking for orphaned VPIM locations");
			//Now lets check for locations that exist rather here than on the remote server, 
			//but only include these if the location is from a remote source
			var oNonMatchingLocations = new HashSet<VpimLocation>(VpimLocations);
			oNonMatchingLocations.ExceptWith(oIntersectLocations);
            foreach (var oVpimLocation in oNonMatchingLocations){
				if (oVpimLocation.LocationObjectId != LocationObjectId){
					NodeDirectoryErrors.Add(new NetworkNodeInconsistency(this,
						pOtherNode,
						Cisco.Utility.UnityObjectType.Location, InconsistencyTypeEnum.Missing,
						"Remote VPIM location in local DB but not home server:" + oVpimLocation));
				}
			}
			Cisco.Utility.Logger.Log("    Finished");
		}

		/// <summary>
		/// Checks to see if there are missing search spaces on this node
		/// </summary>
		private void CheckForMissingSearchSpaces(NetworkNode pOtherNode, bool pIncludeOrphanChecks, bool pIncludeObjectVersionChecks)
		{
			//find all the local search spaces and then report if they aren't on the remote server
			Cisco.Utility.Logger.Log("    Checking for missing search spaces");

			// Same three passes as the subscriber check, applied to search spaces.
			var oIntersectSearchSpaces = new HashSet<SearchSpace>(SearchSpaces);
			oIntersectSearchSpaces.IntersectWith(pOtherNode.SearchSpaces);

			var oLocalOnlySearchSpaces = new HashSet<SearchSpace>(SearchSpaces);
			oLocalOnlySearchSpaces.ExceptWith(oIntersectSearchSpaces);

            foreach (var oSearchSpace in oLocalOnlySearchSpaces){
				if (oSearchSpace.LocationObjectId == LocationObjectId)
				{
					NodeDirectoryErrors.Add(new NetworkNodeInconsistency(this,
						pOtherNode,
						Cisco.Utility.UnityObjectType.Searchspace, InconsistencyTypeEnum.Missing,
						"Local search space missing on remote node:" + oSearchSpace));
				}
			}
			Cisco.Utility.Logger.Log("    Finished");


			if (pIncludeObjectVersionChecks)
			{
				Cisco.Utility.Logger.Log("    Checking object version ID:");
				//Now check for search spaces on both lists, but with different versions
				List<SearchSpace> oLocalSearchSpaces = SearchSpaces.ToList();
				List<SearchSpace> oRemoteSearchSpaces = pOtherNode.SearchSpaces.ToList();

				var oOutOfDateSpaces = from oIntersectSearchSpace in oIntersectSearchSpaces
					let oLocal = oLocalSearchSpaces.Find(o=>o.ObjectId == oIntersectSearchSpace.ObjectId)
					let oRemote = oRemoteSearchSpaces.Find(o=>o.ObjectId == oIntersectSearchSpace.ObjectId)
					where !(oLocal.ObjectVersion == oRemote.ObjectVersion) select oLocal;

				foreach (var oSearchSpace in oOutOfDateSpaces)
				{
					NodeDirectoryErrors.Add(new NetworkNodeInconsistency(this, pOtherNode, Cisco.Utility.UnityObjectType.Searchspace, InconsistencyTypeEnum.OutOfDate, "Remote search space does not match version number in local DB:" + oSearchSpace));
				}
				Cisco.Utility.Logger.Log("    Finished");
			}

			if (pIncludeOrphanChecks == false) { return; }

			//Now lets check for search spaces that exist rather here than on the remote server, 
			//but only include these if the search space is from a remote source
			Cisco.Utility.Logger.Log("    Checking for orphaned search spaces");
			var oNonMatchingSpaces = new HashSet<SearchSpace>(SearchSpaces);
			oNonMatchingSpaces.ExceptWith(oIntersectSearchSpaces);
            foreach (var oSearchSpace in oNonMatchingSpaces){
				if (oSearchSpace.LocationObjectId != LocationObjectId){
					NodeDirectoryErrors.Add(new NetworkNodeInconsistency(this,
						pOtherNode,
						Cisco.Utility.UnityObjectType.Searchspace, InconsistencyTypeEnum.Missing,
						"Remote search space in local DB but not home server:" + oSearchSpace));
				}
			}
			Cisco.Utility.Logger.Log("    Finished");
		}

		/// <summary>
		/// Both counts are whole-view totals read through whichever server the getter picks,
		/// publisher or partner.
		/// </summary>
		public void UpdateNodeObjectCounts()
		{
			if (ConnectionServer == null || ConnectionServer.DatabaseFunctions == null)
			{
				return;
			}
			UpdateLocationCount();
			UpdatePublicListMembershipCount();
		}

		private void UpdateLocationCount()
		{
			// GetCount runs the COUNT(*) query; the view is not filtered by location.
			LocationCount = ConnectionServer.DatabaseFunctions.GetCount("SELECT COUNT(*) FROM vw_Location");
		}

		private void UpdatePublicListMembershipCount()
		{
			PublicDistributionListMembershipCount = ConnectionServer.DatabaseFunctions.GetCount("SELECT COUNT(*) FROM vw_distributionlistmember");
		}

		#region IEquatable<NetworkNode> Members

		/// <summary>
		/// Two nodes are equal when their LocationObjectId values match; server names and addresses
		/// are ignored.
		/// </summary>
		public bool Equals(NetworkNode other)
		{
			return LocationObjectId == other.LocationObjectId;
		}

		#endregion

		/// <summary>
		/// Returns the server name, the same text CompareNodes writes to its log line.
		/// </summary>
		public override string ToString()
		{
			return ServerName;
		}
	}
}
