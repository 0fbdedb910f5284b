/*
 * Logs into the server given on the command line, builds a NetworkNode for it and shows that
 * node's status as text; any failure during this start shows a message and calls
 * GlobalItems.FinalExit(false). The File menu rereads parts of the node's state, or compares its
 * directory with each remote node's, passing the three Options items as the orphan, version and
 * list check flags. ShowStatus rebuilds the whole text from _homeNode each time and appends
 * whatever report it is given, so a refresh replaces a comparison report shown earlier. _homeNode
 * is set only during Load, and every menu handler reads it.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using ConnectionNetworkAnalyzer.NetworkAnalyzer;

namespace ConnectionNetworkAnalyzer
{
	/// <summary>
	/// The main window: logs into the server named on the command line and shows the state of its network node,
	/// and the differences that a comparison of the nodes' directories finds.
	/// </summary>
	public class FormMain : Form
	{
		/// <summary>
		/// No wrapping, both scroll bars and a fixed-width font, since each status and finding line
		/// is long and is written as one line per item.
		/// </summary>
		private readonly TextBox _textStatus = new TextBox { Multiline = true, ReadOnly = true, WordWrap = false, ScrollBars = ScrollBars.Both, Dock = DockStyle.Fill, Font = new Font(FontFamily.GenericMonospace, 9) };
		/// <summary>
		/// Starts checked and toggles on click; CompareNodes reads Checked on each run, so a change
		/// applies to the next comparison.
		/// </summary>
		private readonly ToolStripMenuItem _menuOrphanChecks = new ToolStripMenuItem("Orphan checks") { Checked = true, CheckOnClick = true };
		private readonly ToolStripMenuItem _menuVersionChecks = new ToolStripMenuItem("Object version checks") { Checked = true, CheckOnClick = true };
		private readonly ToolStripMenuItem _menuListChecks = new ToolStripMenuItem("Distribution list checks") { Checked = true, CheckOnClick = true };
		private NetworkNode _homeNode;

		public FormMain()
		{
			Text = "Connection Network Analyzer";
			Size = new Size(1000, 700);
			var oMenu = new MenuStrip();
			oMenu.Items.Add(new ToolStripMenuItem("File", null,
				new ToolStripMenuItem("Refresh", null, (s, e) => RefreshNode(false)),
				new ToolStripMenuItem("Full refresh", null, (s, e) => RefreshNode(true)),
				new ToolStripMenuItem("Compare nodes", null, (s, e) => CompareNodes()),
				new ToolStripMenuItem("Exit", null, (s, e) => GlobalItems.FinalExit(true))));
			oMenu.Items.Add(new ToolStripMenuItem("Options", null, _menuOrphanChecks, _menuVersionChecks, _menuListChecks));
			oMenu.Items.Add(new ToolStripMenuItem("Help", null, new ToolStripMenuItem("Help", null, (s, e) => GlobalItems.OpenHelpFile())));
			Controls.Add(_textStatus);
			Controls.Add(oMenu);
			MainMenuStrip = oMenu;
			// The login waits for Load, so the menu and text box are already added when ShowStatus
			// first fills the text.
			Load += (s, e) => LoginAndShowHomeNode();
			// Closing goes through FinalExit, which ends the process on "Yes"; "No" keeps the window open.
			FormClosing += (s, e) => { e.Cancel = true; GlobalItems.FinalExit(true); };
		}

		private void LoginAndShowHomeNode()
		{
			// Program joined the arguments with single spaces; splitting again with empty entries
			// removed gives server, login and password in that order, and any words past the third
			// are ignored.
			var oArguments = (GlobalItems.CLIArguments ?? "").Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
			if (oArguments.Length < 3)
			{
				MessageBox.Show("Start the program as: ConnectionNetworkAnalyzer.exe server login password");
				GlobalItems.FinalExit(false);
				return;
			}
			// The call takes login, password, then server, which is a different order from the
			// command line's.
			if (!GlobalItems.CurrentConnectionServer.LoginDatabaseBlocking(oArguments[1], oArguments[2], oArguments[0]))
			{
				MessageBox.Show("Unable to log into the database of " + oArguments[0]);
				GlobalItems.FinalExit(false);
				return;
			}
			try
			{
				_homeNode = new NetworkNode(GlobalItems.CurrentConnectionServer);
			}
			catch (Exception oEx)
			{
				MessageBox.Show(oEx.Message);
				GlobalItems.FinalExit(false);
				return;
			}
			// Only the retry queue and object counts are read here; UpdateClusterStatus and
			// UpdateGatewayStatus are called only by Full refresh.
			_homeNode.UpdateRetryQueueCount();
			_homeNode.UpdateNodeObjectCounts();
			ShowStatus("");
		}

		private void RefreshNode(bool pFullRefresh)
		{
			// Per the tests, false rereads only each neighbour's sync flag, while true rereads the
			// whole row, such as LastUsn.
			_homeNode.UpdateNeighborNodeList(pFullRefresh);
			if (pFullRefresh)
			{
				_homeNode.UpdateClusterStatus();
				_homeNode.UpdateGatewayStatus();
				_homeNode.UpdateNodeObjectCounts();
			}
			_homeNode.UpdateRetryQueueCount();
			// The empty report drops any comparison text shown before.
			ShowStatus("");
		}

		/// <summary>
		/// Compares the home node's directory with each remote node's, both ways, with the options' checks.
		/// </summary>
		private void CompareNodes()
		{
			Cursor = Cursors.WaitCursor;
			var oReport = new StringBuilder(Environment.NewLine + "Directory comparison:" + Environment.NewLine);
			// Built once before the loop and reused against every remote node.
			_homeNode.BuildObjectLists();
			foreach (var oRemote in _homeNode.RemoteNetworkNodes)
			{
				var oNode = LoginRemoteNode(_homeNode, oRemote);
				if (oNode == null)
				{
					oReport.AppendLine("  Unable to log into " + oRemote.HostAddress + ", not compared");
					continue;
				}
				oNode.BuildObjectLists();
				// Both lists are cleared before each pair, so the count and the lines cover this
				// pair only; in the sample network the hq side finds 17 and the branch side 11,
				// printed as 28 inconsistencies.
				_homeNode.ClearNodeDirectoryErrors();
				oNode.ClearNodeDirectoryErrors();
				_homeNode.CompareNodes(oNode, _menuOrphanChecks.Checked, _menuVersionChecks.Checked, _menuListChecks.Checked);
				oNode.CompareNodes(_homeNode, _menuOrphanChecks.Checked, _menuVersionChecks.Checked, _menuListChecks.Checked);
				oReport.AppendLine(string.Format("  {0} and {1}: {2} inconsistencies", _homeNode, oNode, _homeNode.NodeDirectoryErrors.Count + oNode.NodeDirectoryErrors.Count));
				foreach (var oError in _homeNode.NodeDirectoryErrors.Concat(oNode.NodeDirectoryErrors))
				{
					oReport.AppendLine("  " + oError);
				}
			}
			ShowStatus(oReport.ToString());
			Cursor = Cursors.Default;
		}

		/// <summary>
		/// The node of a remote location, logged into with the home node's login; null when the login is refused.
		/// </summary>
		internal static NetworkNode LoginRemoteNode(NetworkNode pHomeNode, RemoteNetworkNode pRemote)
		{
			// Reuses the home node's login name and password for the remote server; a refused
			// login returns null instead of a node.
			var oNode = new NetworkNode(pRemote.LocationObjectId, pRemote.HostAddress, pRemote.HostAddress, "", pHomeNode.LoginName, pHomeNode.Password);
			return oNode.ConnectionServer.LoginDatabaseBlocking(oNode.LoginName, oNode.Password, oNode.ServerName) ? oNode : null;
		}

		private void ShowStatus(string pReport)
		{
			var oText = new StringBuilder();
			oText.AppendLine(string.Format("Server: {0} ({1}), version {2}", _homeNode.ServerName, _homeNode.ServerIpAddress, _homeNode.ConnectionVersion));
			oText.AppendLine(string.Format("Location: {0}, SMTP domain {1}", _homeNode.LocationName, _homeNode.SmtpDomain));
			oText.AppendLine(string.Format("Cluster: role {0}, status {1}, partner {2}", _homeNode.ClusterRole, _homeNode.ClusterStatus, _homeNode.ClusterPartnerHostName));
			oText.AppendLine(string.Format("VPIM bridgehead: {0}, target {1}", _homeNode.VpimBridgehead, _homeNode.VpimBridgeheadTarget));
			oText.AppendLine(string.Format("Retry queue: {0}, locations: {1}, list memberships: {2}, local subscribers: {3}",
				_homeNode.RetryQueueSize, _homeNode.LocationCount, _homeNode.PublicDistributionListMembershipCount, _homeNode.SubscriberCountLocal));
			oText.AppendLine("Remote nodes:");
			foreach (var oRemote in _homeNode.RemoteNetworkNodes)
			{
				oText.AppendLine(string.Format("  {0} [{1}] host {2}, destination type {3}, version {4}", oRemote.LocationName, oRemote.LocationObjectId, oRemote.HostAddress, oRemote.DestinationType, oRemote.SystemVersion));
			}
			oText.AppendLine("Neighbours:");
			foreach (var oNeighbor in _homeNode.Neighbors)
			{
				oText.AppendLine(string.Format("  {0} [{1}]: {2}, USN {3} of {4}, {5} objects, role {6}, last sync {7}, warning mode {8}",
					oNeighbor.DisplayName, oNeighbor.LocationObjectId, oNeighbor.IsSynching ? "synching" : "NOT synching", oNeighbor.LastUsn, oNeighbor.MaxUsn,
					oNeighbor.ObjectCount, oNeighbor.DirectorySyncronizationRole, oNeighbor.TimeOfLastSync, oNeighbor.WarningMode));
			}
			// The node's status always comes first, and the report, which may be empty, follows
			// it.
			_textStatus.Text = oText + pReport;
		}
	}
}
