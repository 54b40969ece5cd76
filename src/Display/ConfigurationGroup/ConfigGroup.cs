/*
 * A settings page that shows and edits the program's browser-proxy, proxy-chain and startup
 * options, keeping three things in step: the saved session.Settings values, the live objects they
 * drive (Netscape profiles, IE connections, the running proxy's chain target, the registry Run
 * key), and the Enabled states of controls that depend on one another. The constructor only
 * creates the controls. initialize must run next: it lays them out, loads their values from
 * settings and attaches every handler. Each handler then writes one change straight back to
 * settings and applies it at once. All chain set-up and tear-down goes through
 * initalizeChainProxy, which also rewrites the chain group box caption to show the result.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using Microsoft.Win32;
using Data;

namespace Display.ConfigurationGroup
{
	/// <summary>
	/// Relies on the base class for session and createPanelHeader, and for panelText, panelTitle
	/// and panelDividerLine, which initialize adds to Controls.
	/// </summary>
	public class ConfigGroup : ProgramGroup
	{
		/// <summary>
		/// These check boxes gate each other. saveChainCheckBox is enabled only when chaining is on
		/// and at least one browser box is checked. browserOpenCheckBox is enabled when either
		/// browser box is checked.
		/// </summary>
		private CheckBox				netscapeCheckBox,
										ieCheckBox,
										proxyAuthorization,
										saveChainCheckBox,
										proxyChainCheckBox,
										browserOpenCheckBox;
		private RadioButton				startWindowsRadioButton,
										startManualRadioButton;
		/// <summary>
		/// Holds directory path strings taken from session.Netscape. Duplicate checks compare these
		/// strings directly.
		/// </summary>
		private ListBox					netscapeListBox;
		private Button					netscapeAddButton,
										netscapeDeleteButton,
										netscapeDetectButton;
		/// <summary>
		/// Item positions match the positions in session.InternetExplorer.Connections, because
		/// ieListBox_ItemCheck uses e.Index to look up the connection.
		/// </summary>
		private CheckedListBox			ieListBox;
		private GroupBox				proxyChainGroupBox,
										startOptionsGroupBox,
										startDivider;
		private TextBox					proxyAddressTextBox,
										proxyPortTextBox,
										proxyUserName,
										proxyPassword;
		private Label					proxyColonLabel;
		/// <summary>
		/// Kept as a field so dialogBox_FileOK can read FileName while the dialog is open. A new
		/// dialog is created for each Add click and disposed when ShowDialog returns.
		/// </summary>
		private OpenFileDialog			dialogBox;

		// Constructs a new configuration options page
		public ConfigGroup (CCCore.Session s) : base (s)
		{
			// Initialize our embedded controls
			netscapeCheckBox = new CheckBox();
			// Only allocation happens here. Text, values, layout and handlers are all set in
			// initialize, so until it runs no handler can touch settings.
			netscapeListBox = new ListBox();
			netscapeAddButton = new Button();
			netscapeDeleteButton = new Button();
			netscapeDetectButton = new Button();
			ieCheckBox = new CheckBox();
			ieListBox = new CheckedListBox();
			proxyAddressTextBox = new TextBox();
			proxyColonLabel = new Label();
			proxyPortTextBox = new TextBox();
			proxyChainGroupBox = new GroupBox();
			saveChainCheckBox = new CheckBox();
			proxyChainCheckBox = new CheckBox();
			proxyAuthorization = new CheckBox();
			proxyUserName = new TextBox();
			proxyPassword = new TextBox();
			startOptionsGroupBox = new GroupBox();
			startWindowsRadioButton = new RadioButton();
			startManualRadioButton = new RadioButton();
			startDivider = new GroupBox();
			browserOpenCheckBox = new CheckBox();
		}

		// Initialize all embedded control values
		public override void initialize(Size size)
		{
			// Values are read from settings once here. After this, the handlers write changes back
			// through session.Settings.
			CCCore.CCSettings settings = session.Settings;
			int i;

			// Set our group box size
			Size = size;

			// Header title and description
			createPanelHeader(
				"Configuration Options",
				"This page controls basic program operation, such as automating program startup, " +
				"enabling browser configuration and setting up proxy chains. The proxy is currently on " +
				"port " + session.Proxy.Port + "."
				);

			// Netscape preferences
			netscapeCheckBox.Text = "Set Netscape/Mozilla settings for these profiles:";
			// Coordinates are pixels within this page. The IE column starts at x 285, which is
			// this box's width 275 plus 10.
			netscapeCheckBox.Location = new Point(8,75);
			netscapeCheckBox.Width = 275;
			// Checked is assigned before the handler is attached on the next line, so loading does
			// not call setProxy on the Netscape profiles.
			netscapeCheckBox.Checked = settings.netscapeProxySet;
			netscapeCheckBox.CheckedChanged += new EventHandler(netscapeCheckBox_CheckedChanged);
			netscapeCheckBox.FlatStyle = FlatStyle.Flat;

			// Netscape path list box
			netscapeListBox.Location = new Point(netscapeCheckBox.Location.X,100);
			netscapeListBox.Size = new Size (250,90);
			netscapeListBox.Enabled = settings.netscapeProxySet;
			// Paths already known to session.Netscape appear here on load. The Detect button later
			// rebuilds this list from the same getPaths call.
			netscapeListBox.Items.AddRange(session.Netscape.getPaths());
			netscapeListBox.SelectedIndexChanged += new EventHandler(netscapeListBox_SelectedIndexChanged);
			netscapeListBox.HorizontalScrollbar = true;
			// Multiple selection lets one Delete click remove several paths.
			netscapeListBox.SelectionMode = SelectionMode.MultiExtended;
			netscapeListBox.BorderStyle = BorderStyle.FixedSingle;

			// Netscape path add button
			netscapeAddButton.Text = "Add";
			netscapeAddButton.Location = new Point(netscapeListBox.Location.X,185);
			netscapeAddButton.Enabled = settings.netscapeProxySet;
			netscapeAddButton.FlatStyle = FlatStyle.Popup;
			netscapeAddButton.Cursor = Cursors.Hand;
			netscapeAddButton.BackColor = Color.White;
			netscapeAddButton.Click += new EventHandler(netscapeAddButton_Click);

			// Netscape path delete button
			netscapeDeleteButton.Text = "Delete";
			// Starts disabled and is enabled by the first selection change in netscapeListBox.
			netscapeDeleteButton.Enabled = false;
			// Sits 12 pixels to the right of Add. With the default 75-pixel button width that puts
			// it at x 95, and Detect at 95 + 75 + 12 = 182.
			netscapeDeleteButton.Location = new Point(netscapeAddButton.Width + netscapeListBox.Location.X + 12,185);
			netscapeDeleteButton.FlatStyle = FlatStyle.Popup;
			netscapeDeleteButton.Cursor = Cursors.Hand;
			netscapeDeleteButton.BackColor = Color.White;
			netscapeDeleteButton.Click += new EventHandler(netscapeDeleteButton_Click);

			// Netscape path auto-detect button
			netscapeDetectButton.Text = "Detect";
			netscapeDetectButton.Location = new Point(netscapeDeleteButton.Location.X + netscapeDeleteButton.Width + 12,185);
			netscapeDetectButton.FlatStyle = FlatStyle.Popup;
			netscapeDetectButton.Cursor = Cursors.Hand;
			netscapeDetectButton.BackColor = Color.White;
			netscapeDetectButton.Enabled = settings.netscapeProxySet;
			netscapeDetectButton.Click += new EventHandler(netscapeDetectButton_Click);

			// IE preferences
			ieCheckBox.Text = "Set IE settings for these connections:";
			ieCheckBox.Location = new Point(netscapeCheckBox.Width + 10,75);
			ieCheckBox.Width = 275;
			// As with the Netscape box, Checked is set before the handler is attached, so loading
			// does not reconfigure IE.
			ieCheckBox.Checked = settings.internetExplorerProxySet;
			ieCheckBox.CheckedChanged += new EventHandler(ieCheckBox_CheckedChanged);
			ieCheckBox.FlatStyle = FlatStyle.Flat;

			// IE connections list box
			ieListBox.Location = new Point(ieCheckBox.Location.X,100);
			ieListBox.Size = new Size (260,90);
			ieListBox.Enabled = settings.internetExplorerProxySet;
			// Read once here. Row i of the list box is element i of this array.
			Browsers.IE.IEConnection[] connList = session.InternetExplorer.Connections;
			ieListBox.Items.AddRange(connList);
			// Each connection's current active state becomes its check mark. The ItemCheck handler
			// is attached only afterwards, so these calls do not activate or disable anything.
			for (i=0; i<connList.Length; i++) ieListBox.SetItemChecked(i,connList[i].isActive());
			ieListBox.HorizontalScrollbar = true;
			ieListBox.CheckOnClick = true;
			ieListBox.BorderStyle = BorderStyle.FixedSingle;
			ieListBox.ItemCheck += new ItemCheckEventHandler(ieListBox_ItemCheck);
			// If no connection is active, including when there are none, IE setup is shown as off
			// even if the setting said on. The handler is already attached, so this runs
			// ieCheckBox_CheckedChanged: it saves false and clears the IE proxy. The Enabled
			// values it sets on saveChainCheckBox and browserOpenCheckBox are recomputed later in
			// this method.
			if (ieListBox.CheckedItems.Count == 0) ieCheckBox.Checked = false;

			// Proxy address text box
			proxyAddressTextBox.Location = new Point(8,40);
			proxyAddressTextBox.Text = settings.proxyAddress;
			proxyAddressTextBox.Width = 200;
			proxyAddressTextBox.Leave += new EventHandler(proxyAddressTextBox_Leave);

			// Colon label between address and port boxes
			proxyColonLabel.Location = new Point(210,40);
			proxyColonLabel.Text = ":";
			proxyColonLabel.Width = 10;

			// Proxy port text box
			proxyPortTextBox.Location = new Point(220,40);
			proxyPortTextBox.Text = settings.proxyPort.ToString();
			proxyPortTextBox.Width = 30;
			proxyPortTextBox.Leave += new EventHandler(proxyPortTextBox_Leave);

			// Proxy chain check box
			proxyChainCheckBox.Text = "Chain to the following proxy server:";
			proxyChainCheckBox.Location = new Point(8,15);
			proxyChainCheckBox.Width = 250;
			// Checked only when the address is non-empty, the port is above 0 and the setting is
			// enabled. For example, address "host" with port 0 stays unchecked even when
			// proxyChainEnabled is true. An empty address short-circuits, so the port text is not
			// converted.
			proxyChainCheckBox.Checked = ( !(proxyAddressTextBox.Text.Equals("") || Convert.ToInt32(proxyPortTextBox.Text) <= 0) && settings.proxyChainEnabled);
			proxyChainCheckBox.FlatStyle = FlatStyle.Flat;
			// The handler is attached after Checked is set, so loading does not start chaining
			// here. That is done by the explicit initalizeChainProxy call once the group box is
			// built.
			proxyChainCheckBox.CheckedChanged += new EventHandler(proxyChainCheckBox_CheckedChanged);
			proxyAddressTextBox.Enabled = proxyChainCheckBox.Checked;
			proxyPortTextBox.Enabled = proxyChainCheckBox.Checked;

			// Save proxy chain at shutdown check box
			saveChainCheckBox.Location = new Point(8,107);
			// && binds tighter than ||, so this means chain checked and (IE checked or Netscape
			// checked). The three handlers that change these boxes repeat the same expression.
			saveChainCheckBox.Enabled = (proxyChainCheckBox.Checked && ieCheckBox.Checked || proxyChainCheckBox.Checked && netscapeCheckBox.Checked);
			// The saved value is loaded even when the box is disabled, so a disabled box can still
			// show a check.
			saveChainCheckBox.Checked = settings.proxySaveChain;
			saveChainCheckBox.Text = "Save as the HTTP proxy at shutdown";
			saveChainCheckBox.FlatStyle = FlatStyle.Flat;
			saveChainCheckBox.Width = 250;
			saveChainCheckBox.CheckedChanged += new EventHandler(saveChainCheckBox_CheckedChanged);

			// Proxy authorization username box
			proxyUserName.Location = new Point(8,85);
			proxyUserName.Width = 115;
			proxyUserName.Text = settings.proxyUsername;
			proxyUserName.Leave += new EventHandler(proxyUserName_Leave);

			// Proxy authorization password box
			proxyPassword.Location = new Point(133,85);
			proxyPassword.Width = 115;
			proxyPassword.PasswordChar = '*';
			proxyPassword.Text = settings.proxyPassword;
			proxyPassword.Leave += new EventHandler(proxyPassword_Leave);

			// Proxy requires authorization check box
			proxyAuthorization.Text = "This proxy requires authorization:";
			proxyAuthorization.Location = new Point(8,60);
			proxyAuthorization.Width = 250;
			proxyAuthorization.FlatStyle = FlatStyle.Flat;
			proxyAuthorization.Enabled = proxyChainCheckBox.Checked;
			// Checked only when both username and password are non-empty and the setting is on. An
			// empty password alone turns it off.
			proxyAuthorization.Checked = ( !(proxyUserName.Text.Equals("") || proxyPassword.Text.Equals("")) && settings.proxyAuthorization );
			proxyAuthorization.CheckedChanged += new EventHandler(proxyAuthorization_CheckedChanged);
			// When the chain check box toggles proxyAuthorization.Enabled, this handler keeps the
			// username and password boxes in step.
			proxyAuthorization.EnabledChanged += new EventHandler(proxyAuthorization_EnabledChanged);
			proxyUserName.Enabled = (proxyAuthorization.Checked && proxyChainCheckBox.Checked);
			proxyPassword.Enabled = (proxyAuthorization.Checked && proxyChainCheckBox.Checked);
			// At load, stored credentials reach the session only when authorization ends up
			// checked.
			if (proxyAuthorization.Checked) session.setProxyAuthorization(proxyUserName.Text,proxyPassword.Text);

			// Proxy chain group box
			proxyChainGroupBox.Location = new Point(ieListBox.Location.X,180);
			proxyChainGroupBox.Size = new Size(260,135);
			// Starts as not initialized. initalizeChainProxy overwrites this caption with the
			// outcome of each attempt.
			proxyChainGroupBox.Text = "Proxy Chain Settings (not initialized):";
			proxyChainGroupBox.Controls.AddRange(new Control[] {proxyChainCheckBox,
																proxyAddressTextBox,
																proxyColonLabel,
																proxyPortTextBox,
																proxyAuthorization,
																proxyUserName,
																proxyPassword,
																saveChainCheckBox});
			// Uses the stored settings, which equal the text box contents at this point.
			if (proxyChainCheckBox.Checked) initalizeChainProxy(settings.proxyAddress,settings.proxyPort);

			// Options start window option buttons
			startOptionsGroupBox.Location = new Point(8,220);
			startOptionsGroupBox.Size = new Size(260,95);
			startOptionsGroupBox.Text = "General Configuration Settings:";
			startOptionsGroupBox.Controls.AddRange(new Control[] {startWindowsRadioButton,
																	startManualRadioButton,
																	startDivider,
																	browserOpenCheckBox});

			// Windows start radio button
			startWindowsRadioButton.Location = new Point(10,15);
			startWindowsRadioButton.Text = "Start Cookie Crusher with Windows";
			startWindowsRadioButton.FlatStyle = FlatStyle.Flat;
			startWindowsRadioButton.Width = 200;
			startWindowsRadioButton.CheckedChanged += new EventHandler(startWindowsRadioButton_CheckedChanged);
			// The handler is already attached. When windowsStart is true, the change from false
			// fires it, which rewrites the Run value with the current executable path. When
			// windowsStart is false, nothing changes and no event fires.
			startWindowsRadioButton.Checked = settings.windowsStart;

			// Manual start radio button
			startManualRadioButton.Location = new Point(10,35);
			startManualRadioButton.Text = "Start Cookie Crusher manually";
			startManualRadioButton.FlatStyle = FlatStyle.Flat;
			startManualRadioButton.Width = 200;
			startManualRadioButton.CheckedChanged += new EventHandler(startManualRadioButton_CheckedChanged);
			// Set to the opposite of the Windows option. Both buttons share startOptionsGroupBox,
			// so from now on checking one unchecks the other and both handlers run.
			startManualRadioButton.Checked = (startWindowsRadioButton.Checked ? false : true);

			// Start divider group box (used as a decorative line)
			startDivider.Location = new Point(10,55);
			startDivider.Size = new Size(220,8);

			// Browser open warning check box
			browserOpenCheckBox.Location = new Point(10,65);
			browserOpenCheckBox.Width = 200;
			browserOpenCheckBox.Text = "Warn if browser is open";
			browserOpenCheckBox.FlatStyle = FlatStyle.Flat;
			// The browser-open warning is offered only while at least one browser proxy setting is
			// on.
			browserOpenCheckBox.Enabled = (ieCheckBox.Checked || netscapeCheckBox.Checked);
			browserOpenCheckBox.Checked = settings.warnBrowserOpen;
			browserOpenCheckBox.CheckedChanged += new EventHandler(browserOpenCheckBox_CheckedChanged);

			// Add the all components
			this.Controls.AddRange(new Control[] {	panelText,
													panelTitle,
													panelDividerLine,
													netscapeCheckBox,
													netscapeListBox,
													netscapeAddButton,
													netscapeDeleteButton,
													netscapeDetectButton,
													ieCheckBox,
													ieListBox,
													startOptionsGroupBox,
													proxyChainGroupBox
			});
		}

		/// <summary>
		/// Clears chaining when the address is null or empty or the port is 0 or less, for example
		/// ("", 8080) or ("host", 0). Otherwise it asks the running proxy to chain to address:port.
		/// Callers pass (null, 0) to switch chaining off.
		/// </summary>
		private void initalizeChainProxy (string proxyAddress, int proxyPort)
		{
			// Check if we are removeing a proxy chain
			if (proxyAddress == null || proxyAddress.Length == 0 || proxyPort <= 0)
			{
				// ChainedProxy and Chaining are cleared together, so the proxy keeps no stale
				// target.
				session.Proxy.ChainedProxy = null;
				session.Proxy.Chaining = false;
				proxyChainGroupBox.Text = "Proxy Chain Settings (not initialized):";
				return;
			}

			// Otherwise we will try to initalize the chained proxy
			try
			{
				// Chaining is set true only if chainTo returns without throwing.
				session.Proxy.chainTo(proxyAddress,proxyPort);
				session.Proxy.Chaining = true;
				proxyChainGroupBox.Text = "Proxy Chain Settings (initalized):";
			}
			catch
			{
				// Any exception leaves the proxy in the same unchained state as the removal path
				// above, and the user is warned.
				session.Proxy.ChainedProxy = null;
				session.Proxy.Chaining = false;
				proxyChainGroupBox.Text = "Proxy Chain Settings (not initalized):";
				// The dialog title depends on session.Licensed, the same as in the other message
				// boxes on this page.
				MessageBox.Show("Cookie Crusher was unable to initalize the proxy server it is supposed to chain to.  Please check the chained proxy's address and port.",
							(session.Licensed ? Constants.LICENSED_TITLE : Constants.TRIAL_TITLE),
							MessageBoxButtons.OK,
							MessageBoxIcon.Warning
							);
				return;
			}
		}

		// Called when changing the selection on the listbox
		private void netscapeListBox_SelectedIndexChanged(object sender, EventArgs e)
		{			
			// Any selection change enables Delete. A click with nothing selected removes nothing,
			// because the copied selection array is then empty.
			netscapeDeleteButton.Enabled = true;
		}

		// Called when the add button is clicked on the netscape listbox
		private void netscapeAddButton_Click(object sender, EventArgs e)
		{
			// FileOk runs while ShowDialog is still open, so dialogBox is still valid when
			// dialogBox_FileOK reads it.
			dialogBox = new OpenFileDialog();
			dialogBox.ValidateNames = true;
			// Together with ValidateNames, this makes the dialog reject missing or malformed names
			// before FileOk fires.
			dialogBox.CheckFileExists = true;
			dialogBox.FileOk += new CancelEventHandler(dialogBox_FileOK);
			dialogBox.Title = "Browse to a Netscape PREFS.JS file...";
			// Only files named prefs.js are listed.
			dialogBox.Filter = "Netscape Prefs.js (prefs.js) | prefs.js";
			dialogBox.ShowDialog();
			dialogBox.Dispose();
		}

		// Called to add a new netscape path to the list if its not a duplicate
		private void dialogBox_FileOK(object sender, CancelEventArgs e)
		{
			// The directory holding prefs.js is stored, not the file itself. Choosing
			// C:\p\prefs.js stores C:\p.
			string newPath = System.IO.Path.GetDirectoryName(dialogBox.FileName);
			// Items.Contains compares strings with Equals, which is case-sensitive. The same
			// folder typed with different case counts as new.
			if (netscapeListBox.Items.Contains(newPath))
			{
				// If there is a duplicate, give a message
				MessageBox.Show("The path " + newPath + " is already in the box.",
								(session.Licensed ? Constants.LICENSED_TITLE : Constants.TRIAL_TITLE),
								MessageBoxButtons.OK,
								MessageBoxIcon.Information
								);
			}
			else
			{
				// Otherwise, add it
				session.Netscape.addPath(newPath,session.Proxy.Address,session.Proxy.Port);
				// session.Netscape records the path first, with the running proxy's address and
				// port. Only then is it shown, so the list matches what was applied.
				netscapeListBox.Items.Add(newPath);
			}
		}

		// Called to delete the netscape preference path from the system and the listbox
		private void netscapeDeleteButton_Click(object sender, EventArgs e)
		{
			Browsers.Netscape.NetscapeSettings netscape = session.Netscape;

			// Delete all selected items
			object[] selected = new string [netscapeListBox.SelectedItems.Count];
			uint i;
			netscapeListBox.SelectedItems.CopyTo(selected,0);
			for (i=0; i<selected.Length; i++)
			{
				// Each path is removed from the Netscape settings before it is removed from the
				// list.
				netscape.deletePath((string) selected[i]);
				netscapeListBox.Items.Remove(selected[i]);
			}

			// Disabled the delete button
			netscapeDeleteButton.Enabled = false;
		}

		// Called when autodetect button is clicked for netscape
		private void netscapeDetectButton_Click(object sender, EventArgs e)
		{
			// detectPaths adds any directories it finds, using the running proxy's address and
			// port, and returns how many were new.
			Browsers.Netscape.NetscapeSettings netscape = session.Netscape;

			// Run the auto-detect to discover new directories
			int added = netscape.detectPaths(session.Proxy.Address,session.Proxy.Port);

			// Clear and add all again
			netscapeListBox.BeginUpdate();
			// The list is rebuilt from getPaths so it shows exactly what the Netscape settings now
			// hold. BeginUpdate and EndUpdate stop it redrawing for each item.
			netscapeListBox.Items.Clear();
			netscapeListBox.Items.AddRange(netscape.getPaths());
			netscapeListBox.EndUpdate();

			// Give a result
			MessageBox.Show("Number of new directories added: " + added,
							(session.Licensed ? Constants.LICENSED_TITLE : Constants.TRIAL_TITLE),
							MessageBoxButtons.OK,
							MessageBoxIcon.Information
							);
		}

		// Delegate for disabling and enabling connections to the crusher
		private void ieListBox_ItemCheck(object sender, ItemCheckEventArgs e)
		{
			// ItemCheck fires before the check mark changes, so the new state is taken from
			// NewValue, not from the list box.
			bool isChecked = (e.NewValue == CheckState.Checked);
			// e.Index is valid here only because rows were added in Connections order.
			Browsers.IE.IEConnection conn = session.InternetExplorer.Connections[e.Index];
			// A checked connection is pointed at this proxy's address and port. An unchecked one
			// is disabled.
			if (isChecked) conn.activateConnection(session.Proxy.Address,session.Proxy.Port);
			else conn.disableConnection();
		}

		// Delegate for setting Cookie Crusher to automatically run using the registry
		private void startWindowsRadioButton_CheckedChanged(object sender, EventArgs e)
		{		
			// Saved first, then applied to the per-user Run key.
			session.Settings.windowsStart = startWindowsRadioButton.Checked;
			// The Run key is this user's, like the setting itself, so no administrator rights are
			// needed; CreateSubKey opens it for writing, creating it if missing.
			RegistryKey key = Registry.CurrentUser.CreateSubKey("SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Run");
			// Stores this executable's path so Windows starts it at logon. DeleteValue with false
			// does not throw when the value is already absent.
			if (startWindowsRadioButton.Checked) key.SetValue("Cookie Crusher",Application.ExecutablePath);
			else key.DeleteValue("Cookie Crusher",false);
			// Closing releases the registry handle opened by CreateSubKey.
			key.Close();
		}
		/// <summary>
		/// manualStart is stored separately from windowsStart. Switching options runs both
		/// handlers, so the two flags stay opposite.
		/// </summary>
		private void startManualRadioButton_CheckedChanged(object sender, EventArgs e)
		{
			session.Settings.manualStart = startManualRadioButton.Checked;
		}

		// Delegate for disabling the browser checkbox if netscape is disabled and 
		// internet explorer is deactivated
		private void netscapeCheckBox_CheckedChanged(object sender, EventArgs e)
		{
			// Saves the flag, then points every Netscape profile at the running proxy, or passes
			// (null, -1) to clear it.
			session.Settings.netscapeProxySet = netscapeCheckBox.Checked;
			saveChainCheckBox.Enabled = (proxyChainCheckBox.Checked && ieCheckBox.Checked
				|| (proxyChainCheckBox.Checked && netscapeCheckBox.Checked));
			if (netscapeCheckBox.Checked)
			{
				session.Netscape.setProxy(session.Proxy.Address,session.Proxy.Port);
				netscapeListBox.Enabled = true;
				netscapeAddButton.Enabled = true;
				netscapeDetectButton.Enabled = true;
				browserOpenCheckBox.Enabled = true;	
			}
			else
			{
				session.Netscape.setProxy(null,-1);
				netscapeListBox.Enabled = false;
				netscapeAddButton.Enabled = false;
				// Delete is disabled on switch-off but not re-enabled on switch-on. It waits for a
				// new selection.
				netscapeDeleteButton.Enabled = false;
				netscapeDetectButton.Enabled = false;
				// The browser-open warning stays available while IE setup is still on.
				browserOpenCheckBox.Enabled = (ieCheckBox.Checked ? true : false);
			}
		}

		// Delegate for disabling the browser checkbox if netscape is disabled and 
		// internet explorer is deactivated
		private void ieCheckBox_CheckedChanged(object sender, EventArgs e)
		{
			// Mirrors the Netscape handler. setProxy(null, -1) clears the IE proxy, and the list
			// box's Enabled follows this box.
			session.Settings.internetExplorerProxySet = ieCheckBox.Checked;
			ieListBox.Enabled = ieCheckBox.Checked;
			saveChainCheckBox.Enabled = (proxyChainCheckBox.Checked && ieCheckBox.Checked
				|| (proxyChainCheckBox.Checked && netscapeCheckBox.Checked));
			if (ieCheckBox.Checked)
			{
				session.InternetExplorer.setProxy(session.Proxy.Address,session.Proxy.Port);
				browserOpenCheckBox.Enabled = true;
			}
			else
			{
				session.InternetExplorer.setProxy(null,-1);
				browserOpenCheckBox.Enabled = (netscapeCheckBox.Checked ? true : false);
			}
		}

		// Delagate for saving the warn browser open option
		private void browserOpenCheckBox_CheckedChanged(object sender, EventArgs e)
		{
			session.Settings.warnBrowserOpen = browserOpenCheckBox.Checked;
		}

		// Delagate for handling proxy chain checkbox change
		private void proxyChainCheckBox_CheckedChanged(object sender, EventArgs e)
		{
			// Turning chaining on uses the stored address and port, which the Leave handlers keep
			// current. Turning it off passes (null, 0), which clears the chain.
			session.Settings.proxyChainEnabled = proxyChainCheckBox.Checked;
			proxyAddressTextBox.Enabled = proxyChainCheckBox.Checked;
			proxyPortTextBox.Enabled = proxyChainCheckBox.Checked;
			// Changing this fires proxyAuthorization_EnabledChanged, which enables or disables the
			// username and password boxes.
			proxyAuthorization.Enabled = proxyChainCheckBox.Checked;
			saveChainCheckBox.Enabled = (proxyChainCheckBox.Checked && ieCheckBox.Checked
				|| (proxyChainCheckBox.Checked && netscapeCheckBox.Checked));

			// Initalized proxy chain if enabled
			if (proxyChainCheckBox.Checked) initalizeChainProxy(session.Settings.proxyAddress,session.Settings.proxyPort);
			else initalizeChainProxy(null,0);
		}

		// Change the proxy chaining authorization
		private void proxyAuthorization_CheckedChanged(object sender, EventArgs e)
		{
			session.Settings.proxyAuthorization = proxyAuthorization.Checked;
			// proxyAuthorization can only be clicked while enabled, so using Checked alone gives
			// the same result as the EnabledChanged rule.
			proxyUserName.Enabled = proxyAuthorization.Checked;
			proxyPassword.Enabled = proxyAuthorization.Checked;
			if (!proxyAuthorization.Checked)
			{
				// Switching authorization off erases the password in both the box and settings.
				// The username is kept.
				proxyPassword.Text = "";
				session.Settings.proxyPassword = "";
				initalizeChainProxy(session.Settings.proxyAddress,session.Settings.proxyPort);
			}
			else {
				// Both branches rebuild the chain from the stored address and port after the
				// authorization change.
				initalizeChainProxy(session.Settings.proxyAddress,session.Settings.proxyPort);
			}
		}

		// Change the boxes to enabled if we need auth
		private void proxyAuthorization_EnabledChanged(object sender, EventArgs e)
		{
			// The boxes are editable only when authorization is both available and checked. With
			// chaining off they stay disabled, whatever Checked says.
			proxyUserName.Enabled = (proxyAuthorization.Enabled && proxyAuthorization.Checked);
			proxyPassword.Enabled = (proxyAuthorization.Enabled && proxyAuthorization.Checked);
		}

		// Delagate for proxy username has been changed, save the result
		private void proxyUserName_Leave(object sender, EventArgs e)
		{
			// Saved on leaving the box. Both current texts are passed on, so the session always
			// gets the pair together.
			session.Settings.proxyUsername = proxyUserName.Text;
			session.setProxyAuthorization(proxyUserName.Text,proxyPassword.Text);
		}

		// Delagate for proxy password has been changed, save the result
		private void proxyPassword_Leave(object sender, EventArgs e)
		{
			session.Settings.proxyPassword = proxyPassword.Text;
			session.setProxyAuthorization(proxyUserName.Text,proxyPassword.Text);
		}

		// Delagate for proxy address has been changed, save the result
		private void proxyAddressTextBox_Leave(object sender, EventArgs e)
		{
			// The address is stored even if it is empty. A non-numeric port counts as 0. For
			// example, "proxy.local" with port text "abc" gives port 0, so the chain is cleared.
			session.Settings.proxyAddress = proxyAddressTextBox.Text;
			int proxyPort;
			if (!Int32.TryParse(proxyPortTextBox.Text, out proxyPort)) proxyPort = 0;
			if (proxyAddressTextBox.Text.Length > 0 && proxyPort > 0)
				initalizeChainProxy(proxyAddressTextBox.Text,proxyPort);
			else initalizeChainProxy(null,0);
		}

		// Delagate for proxy port has been changed, save the result
		private void proxyPortTextBox_Leave(object sender, EventArgs e)
		{
			int proxyPort;
			if (!Int32.TryParse(proxyPortTextBox.Text, out proxyPort)) proxyPort = 0;
			// Non-numeric text is stored as 0. The address handler then re-evaluates the chain
			// with both fields; it ignores its sender and args, so passing null is fine.
			session.Settings.proxyPort = proxyPort;
			proxyAddressTextBox_Leave(null,null);
		}

		// Delagate for controling if the proxy chain is saved at exit
		private void saveChainCheckBox_CheckedChanged(object sender, EventArgs e)
		{
			// Only stores the flag; nothing is applied immediately.
			session.Settings.proxySaveChain = saveChainCheckBox.Checked;
		}
	}
}
