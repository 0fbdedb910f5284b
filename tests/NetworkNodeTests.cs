/*
 * Runs NetworkNode and FormMain.LoginRemoteNode against two sample servers, cuc-hq and cuc-branch,
 * logging into both with the one login and password. Status tests check fields read at
 * construction and by the Update calls. Comparison tests build both nodes' object lists and turn
 * each finding into a sortable "kind type side id" string through Findings, which is compared
 * without regard to order against the fixed HqFindings and BranchFindings. Two tests change
 * database rows through Execute before the code under test runs and put them back in finally, so a
 * failing assertion still restores the data.
 */
using System;
using System.Collections.Generic;
using System.Data.Odbc;
using System.Linq;
using System.Text.RegularExpressions;
using Cisco.Unity.Connection;
using Xunit;

namespace ConnectionNetworkAnalyzer.Tests
{
	/// <summary>
	/// The jobs through NetworkNode against the sample network in the stand-in database (stubs/setup-db.sh).
	/// The tests of one class run one after another, so the two that change the data for a while do not race.
	/// </summary>
	public class NetworkNodeTests
	{
		private const string Login = "cna";
		private const string Password = "cna-sample";

		/// <summary>
		/// What cuc-hq reports against cuc-branch with every check on: kind, whose copy (Local or Remote) and object.
		/// </summary>
		private static readonly string[] HqFindings =
		{
			"Missing Subscriber Local u-baker", "OutOfDate Subscriber Remote u-clark", "Missing Subscriber Remote u-evans",
			"Missing SystemContact Local c-courier", "OutOfDate SystemContact Remote c-lawyer", "Missing SystemContact Remote c-taxi",
			"Missing DistributionList Local dl-sales", "OutOfDate DistributionList Remote dl-managers", "Missing DistributionList Remote dl-old-branch",
			"Missing Partition Local pt-lab", "OutOfDate Partition Remote pt-exec", "Missing Partition Remote pt-retired",
			"Missing Searchspace Local ss-lab", "OutOfDate Searchspace Remote ss-exec", "Missing Searchspace Remote ss-retired",
			"Missing Location Local vp-archive", "Missing Location Remote vp-partner"
		};

		/// <summary>
		/// The branch side reports no Missing findings on the Remote side, so in this data its
		/// orphan check adds nothing.
		/// </summary>
		private static readonly string[] BranchFindings =
		{
			"Missing Subscriber Local u-frost", "OutOfDate Subscriber Remote u-clark",
			"Missing SystemContact Local c-bakery", "OutOfDate SystemContact Remote c-lawyer",
			"Missing DistributionList Local dl-shift", "OutOfDate DistributionList Remote dl-managers",
			"Missing Partition Local pt-store", "OutOfDate Partition Remote pt-exec",
			"Missing Searchspace Local ss-store", "OutOfDate Searchspace Remote ss-exec",
			"Missing Location Local vp-store"
		};

		/// <summary>
		/// Fails the test at once when the login is refused, so later steps never work on an
		/// unconnected server.
		/// </summary>
		private static ConnectionServer LogIn(string pServer)
		{
			var oServer = new ConnectionServer();
			Assert.True(oServer.LoginDatabaseBlocking(Login, Password, pServer));
			return oServer;
		}

		private static void Execute(string pServer, string pSql, params object[] pValues)
		{
			// Each statement uses its own login and closes that connection after running, so the
			// change is in place for the NetworkNode logins that follow.
			var oServer = LogIn(pServer);
			using (var oCommand = new OdbcCommand(pSql, oServer.CxnDbConnection))
			{
				foreach (var oValue in pValues)
				{
					oCommand.Parameters.AddWithValue("", oValue);
				}
				oCommand.ExecuteNonQuery();
			}
			oServer.CxnDbConnection.Close();
		}

		/// <summary>
		/// The home node and its remote node, each with its object lists built, as the window's Compare joins them.
		/// </summary>
		private static NetworkNode[] BuildHqAndBranch()
		{
			var oHome = new NetworkNode(LogIn("cuc-hq"));
			// Single() also checks that the hq directory lists exactly one remote location.
			var oBranch = FormMain.LoginRemoteNode(oHome, oHome.RemoteNetworkNodes.Single());
			Assert.NotNull(oBranch);
			oHome.BuildObjectLists();
			oBranch.BuildObjectLists();
			return new[] { oHome, oBranch };
		}

		private static IEnumerable<string> Findings(NetworkNode pNode, NetworkNode pOtherNode, bool pOrphans, bool pVersions, bool pLists)
		{
			// Cleared first so the node's list holds only this comparison's findings, even when
			// the same node was compared before.
			pNode.ClearNodeDirectoryErrors();
			pNode.CompareNodes(pOtherNode, pOrphans, pVersions, pLists);
			// Each finding becomes its kind, object type, the Description's first word (its side)
			// and the text inside the trailing brackets; for example, an OutOfDate Subscriber
			// whose Description starts with Remote and ends in [u-clark] gives "OutOfDate
			// Subscriber Remote u-clark". Sorting makes the comparison ignore report order.
			return pNode.NodeDirectoryErrors.Select(e => string.Format("{0} {1} {2} {3}", e.InconsistencyType, e.ObjectType,
				e.Description.Split(' ')[0], Regex.Match(e.Description, @"\[(.*)\]$").Groups[1].Value)).OrderBy(f => f);
		}

		[Fact]
		public void NodeStatus_ShowsTheServersNetworkState()
		{
			var oNode = new NetworkNode(LogIn("cuc-hq"));
			oNode.UpdateRetryQueueCount();
			oNode.UpdateNodeObjectCounts();

			Assert.Equal(new[] { "cuc-hq", "127.0.0.2", "14.0.1.10000-1", "Headquarters", "hq.example.com" },
				new[] { oNode.ServerName, oNode.ServerIpAddress, oNode.ConnectionVersion, oNode.LocationName, oNode.SmtpDomain });
			Assert.Equal(NetworkNode.ClusterRoleEnum.Primary, oNode.ClusterRole);
			Assert.Equal(NetworkNode.ClusterStatusEnum.Normal, oNode.ClusterStatus);
			Assert.Equal("cuc-hq-sub", oNode.ClusterPartnerHostName);
			Assert.True(oNode.VpimBridgehead);
			Assert.Equal("Legacy Voicemail [127.0.0.50],Archive Voicemail [127.0.0.51]", oNode.VpimBridgeheadTarget);
			// A retry queue of 7, 5 locations and 13 list memberships come from the
			// UpdateRetryQueueCount and UpdateNodeObjectCounts calls above.
			Assert.Equal(new[] { 7, 5, 13 }, new[] { oNode.RetryQueueSize, oNode.LocationCount, oNode.PublicDistributionListMembershipCount });
			var oRemote = oNode.RemoteNetworkNodes.Single();
			Assert.Equal(new object[] { "loc-br", "cuc-branch", "Branch office", 1, "12.5.1.10000-2" },
				new object[] { oRemote.LocationObjectId, oRemote.HostAddress, oRemote.LocationName, oRemote.DestinationType, oRemote.SystemVersion });
			var oNeighbor = oNode.Neighbors.Single();
			Assert.Equal(new object[] { "loc-br", false, 1480L, 1502L, 25, 1, new DateTime(2026, 12, 14, 5, 40, 0), false },
				new object[] { oNeighbor.LocationObjectId, oNeighbor.IsSynching, oNeighbor.LastUsn, oNeighbor.MaxUsn, oNeighbor.ObjectCount,
					oNeighbor.DirectorySyncronizationRole, oNeighbor.TimeOfLastSync, oNeighbor.WarningMode });
		}

		[Fact]
		public void NodeStatus_StandaloneServerWithoutRetryQueue_HasNoPartnerAndAnEmptyQueue()
		{
			var oNode = new NetworkNode(LogIn("cuc-branch"));
			// A server without a retry queue still counts as a successful read with size 0, and a
			// standalone server reports its partner as {none}.
			Assert.True(oNode.UpdateRetryQueueCount());

			Assert.Equal(0, oNode.RetryQueueSize);
			Assert.Equal(NetworkNode.ClusterStatusEnum.None, oNode.ClusterStatus);
			Assert.Equal("{none}", oNode.ClusterPartnerHostName);
		}

		[Fact]
		public void Refresh_SyncOnlyReadsTheSyncFlag_FullReadsEverything()
		{
			var oNode = new NetworkNode(LogIn("cuc-hq"));
			var oNeighbor = oNode.Neighbors.Single();
			// These values are set by hand so the test can see which fields each kind of refresh
			// rewrites.
			oNeighbor.IsSynching = true;
			oNeighbor.LastUsn = 0;

			Assert.True(oNode.UpdateNeighborNodeList(false));
			Assert.False(oNeighbor.IsSynching);
			// A sync-only refresh leaves LastUsn at the hand-set 0; the full refresh restores 1480
			// from the database.
			Assert.Equal(0, oNeighbor.LastUsn);

			Assert.True(oNode.UpdateNeighborNodeList(true));
			Assert.Equal(1480, oNeighbor.LastUsn);
		}

		[Fact]
		public void CompareNodes_BothWays_ReportsEveryMissingOutOfDateAndOrphanedObject()
		{
			var oNodes = BuildHqAndBranch();

			// Read after BuildObjectLists has run on both nodes.
			Assert.Equal(3, oNodes[0].SubscriberCountLocal);
			Assert.Equal(HqFindings.OrderBy(f => f), Findings(oNodes[0], oNodes[1], true, true, true));
			Assert.Equal(BranchFindings.OrderBy(f => f), Findings(oNodes[1], oNodes[0], true, true, true));
		}

		[Theory]
		[InlineData(false, true, true)]
		[InlineData(true, false, true)]
		[InlineData(true, true, false)]
		public void CompareNodes_CheckTurnedOff_LeavesOnlyItsFindingsOut(bool pOrphans, bool pVersions, bool pLists)
		{
			var oNodes = BuildHqAndBranch();

			// Turning orphans off drops Missing findings on the Remote side, turning versions off
			// drops OutOfDate ones, and turning lists off drops DistributionList ones; of the 17
			// hq findings, that leaves 11, 12 and 14 for the three rows.
			var oExpected = HqFindings.Where(f => (pOrphans || !f.StartsWith("Missing") || !f.Contains(" Remote "))
				&& (pVersions || !f.StartsWith("OutOfDate")) && (pLists || !f.Contains(" DistributionList ")));
			Assert.Equal(oExpected.OrderBy(f => f), Findings(oNodes[0], oNodes[1], pOrphans, pVersions, pLists));
		}

		[Fact]
		public void BuildObjectLists_RowThatFailsToParse_IsSkippedAndTheRestLoaded()
		{
			// Adds a subscriber row plus its matching vw_feederuserobjects row; the test expects
			// it to be left out while the four other branch subscribers load.
			Execute("cuc-branch", "INSERT INTO vw_globalsubscribersearch VALUES (?, ?, ?, ?, ?)", "u-broken", "Broken Row", "2999", "loc-br", "dn-u-broken");
			Execute("cuc-branch", "INSERT INTO vw_feederuserobjects (dignetobjectid) VALUES (?)", "dn-u-broken");
			try
			{
				var oNodes = BuildHqAndBranch();
				Assert.Equal(new[] { "u-adams", "u-clark", "u-dunn", "u-frost" }, oNodes[1].Subscribers.Select(s => s.ObjectId).OrderBy(s => s));
			}
			finally
			{
				Execute("cuc-branch", "DELETE FROM vw_globalsubscribersearch WHERE objectid = ?", "u-broken");
				Execute("cuc-branch", "DELETE FROM vw_feederuserobjects WHERE dignetobjectid = ?", "dn-u-broken");
			}
		}

		[Fact]
		public void Failover_NodeMarkedFailedOver_RunsItsQueriesOnTheClusterPartner()
		{
			// The enum value is stored as its number; with FailedOver set, the node is expected to
			// run its queries on the partner cuc-hq-sub.
			Execute("cuc-hq", "UPDATE vw_vmsserver SET clusterstate = ? WHERE servername = ?", (int)NetworkNode.ClusterStatusEnum.FailedOver, "cuc-hq");
			try
			{
				var oNode = new NetworkNode(LogIn("cuc-hq"));
				Assert.Equal(NetworkNode.ClusterStatusEnum.FailedOver, oNode.ClusterStatus);
				Assert.Equal("cuc-hq-sub", oNode.ConnectionServer.DatabaseServerName);

				// The partner's copy of the cluster's state still says Normal: read there, it ends the failover.
				Assert.True(oNode.UpdateClusterStatus());
				Assert.Equal(NetworkNode.ClusterStatusEnum.Normal, oNode.ClusterStatus);
			}
			finally
			{
				// Restored to Normal in finally, since the other tests expect the hq primary to be
				// in Normal state.
				Execute("cuc-hq", "UPDATE vw_vmsserver SET clusterstate = ? WHERE servername = ?", (int)NetworkNode.ClusterStatusEnum.Normal, "cuc-hq");
			}
		}

		[Fact]
		public void Login_WrongPassword_IsRefused()
		{
			var oServer = new ConnectionServer();

			// A refused login returns false and leaves DatabaseFunctions null.
			Assert.False(oServer.LoginDatabaseBlocking(Login, "wrong-password", "cuc-hq"));
			Assert.Null(oServer.DatabaseFunctions);
		}
	}
}
