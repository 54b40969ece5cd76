/*
 * Builds and runs the "Session Statistics" settings page, which lists each cookie the session's
 * cookie jar has recorded with its domain, expiry, name, classification, action, value and time. A
 * radio group picks which actions to show and an "Ignore" group of check boxes hides cookie types;
 * each choice is saved into the session settings as it changes, and a click on it rebuilds the
 * list from the jar. The page also registers as a jar listener, so new cookies that pass the same
 * filters are appended as they arrive. Once a row is activated, the three "Add to ... List"
 * buttons turn selected rows into filter-list entries, shaped by the shared right-click menu mode.
 * The constructor only creates the controls; initialize must run afterwards to lay them out, load
 * saved settings and wire the handlers.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;

using Display.Util;
using CCCore;
using CCCore.Ext;

using Data;

namespace Display.SessionSettings
{
	/// <summary>
	/// SessionGroup handles the "Program Settings/Session Statistics" page.
	/// </summary>
	public class SessionGroup : ProgramGroup, IExtCookieJarListener
	{
		/// <summary>
		/// Suffixes for the header of the column the list is sorted by: " +" for ascending and " -"
		/// for descending, as applied in displaySession and theView_ColumnClick.
		/// </summary>
		private const String ASCENDING_NAME_ADDITION = " +";
		private const String DESCENDING_NAME_ADDITION = " -";
		/// <summary>
		/// The order here sets each column's index, which is shared by the header text, the
		/// sorter's column number, columnDescending and the order of sub-items written in
		/// addCookieToList.
		/// </summary>
		private static String[] columnNames = {"Domain", "Expires", "Name", "Classification", "Action", "Value", "Time"};

		private ListView theView;
		private Label totalLabel;

		private Label displayLabel;
		private RadioButton acceptRadioButton;
		private RadioButton sessionRadioButton;
		private RadioButton rejectRadioButton;
		private RadioButton allRadioButton;
		private GroupBox divider;

		private Label filterLabel;
		private CheckBox adCheckBox;
		private CheckBox siteCheckBox;
		private CheckBox ecommerceCheckBox;
		private CheckBox unknownCheckBox;

		private Button acceptButton;
		private Button sessionButton;
		private Button rejectButton;
		private Button clearButton;

		private Button refreshButton;

		private ListViewSortByColumn sorter;
		private ContextMenu popupMenu;
		/// <summary>
		/// A menu item's index is the address mode stored in sessionMenuItem and tested in
		/// addToManager: 0 domain, 1 domain plus cookie name, 2 wildcard domain, 3 wildcard domain
		/// plus cookie name.
		/// </summary>
		private MenuItem[] menuItems = {new MenuItem("Domain"), new MenuItem("Domain + Cookie"),
			new MenuItem("Wildcard Domain"), new MenuItem("Wildcard Domain + Cookie")};

		private ToolTip buttonToolTip;

		private ExtCookieJar cookies;
		/// <summary>
		/// Keeps each column's last direction even while another column is the sort key, so
		/// returning to a column restores its earlier order.
		/// </summary>
		private bool[] columnDescending;

		public SessionGroup(Session s) : base(s)
		{
			theView = new ListView();
			totalLabel = new Label();

			displayLabel = new Label();
			acceptRadioButton = new RadioButton();
			sessionRadioButton = new RadioButton();
			rejectRadioButton = new RadioButton();
			allRadioButton = new RadioButton();
			divider = new GroupBox();

			filterLabel = new Label();
			adCheckBox = new CheckBox();
			siteCheckBox = new CheckBox();
			ecommerceCheckBox = new CheckBox();
			unknownCheckBox = new CheckBox();

			acceptButton = new Button();
			rejectButton = new Button();
			sessionButton = new Button();
			clearButton = new Button();

			refreshButton = new Button();

			popupMenu = new ContextMenu(menuItems);			

			// The page reads and empties this same jar that it later subscribes to in initialize.
			cookies = s.Jar;
			// One per column; the sorter and the header text index this array by column.
			columnDescending = new bool[columnNames.Length];

			sorter = new ListViewSortByColumn();
			// The view sorts through this sorter; its column and descending fields are changed
			// only by theView_ColumnClick.
			theView.ListViewItemSorter = sorter;

			buttonToolTip = new ToolTip();
		}

		public override void initialize(Size size)
		{
			Size = size;
			createPanelHeader("Session Statistics", "This group details every cookie handled during the current session and allows you to add cookies or domains to the filter lists.");

			// view which cookies were displayed
			theView.Size = new Size(430, 180);
			theView.Location = new Point(8, 83);
			theView.View = View.Details;
			theView.Activation = ItemActivation.Standard;
			theView.FullRowSelect = true;
			theView.BorderStyle = BorderStyle.FixedSingle;
			theView.GridLines = true;
			theView.Columns.Add(columnNames[0], -1, HorizontalAlignment.Left);
			theView.Columns.Add(columnNames[1], -1, HorizontalAlignment.Left);
			theView.Columns.Add(columnNames[2], -1, HorizontalAlignment.Left);
			theView.Columns.Add(columnNames[3], -1, HorizontalAlignment.Left);
			theView.Columns.Add(columnNames[4], -1, HorizontalAlignment.Left);
			theView.Columns.Add(columnNames[5], -1, HorizontalAlignment.Left);
			theView.Columns.Add(columnNames[6], -1, HorizontalAlignment.Left);
			columnDescending.Initialize();
			// Must follow the Columns.Add calls above, because getColumnWidths indexes all seven
			// headers.
			getColumnWidths();
			theView.LostFocus += new EventHandler(theView_LostFocus);
			theView.ColumnClick += new ColumnClickEventHandler(theView_ColumnClick);
			theView.ItemActivate += new EventHandler(theView_ItemActivate);

			totalLabel.Text = "Total: 0";
			totalLabel.Location = new Point(8, 265);

			// display settings
			displayLabel.Text = "Display:";
			displayLabel.Location = new Point(443, 83);
			displayLabel.Font = new Font(displayLabel.Font.Name, displayLabel.Font.Size, FontStyle.Bold);
			displayLabel.TextAlign = ContentAlignment.TopLeft;
			displayLabel.Height = 20;
			displayLabel.AutoSize = true;

			acceptRadioButton.Text = "accepts";
			acceptRadioButton.Location = new Point(448, 103);
			acceptRadioButton.Height = 15;
			acceptRadioButton.FlatStyle = FlatStyle.Flat;
			// Each saved value is applied before the CheckedChanged handler is attached, so
			// loading the page does not write the same value back to the settings.
			acceptRadioButton.Checked = session.Settings.sessionAccepts;
			acceptRadioButton.CheckedChanged += new EventHandler(acceptRadioButton_CheckedChanged);
			acceptRadioButton.Click += new EventHandler(acceptRadioButton_Click);

			sessionRadioButton.Text = "session accepts";
			sessionRadioButton.Location = new Point(448, 118);
			sessionRadioButton.Height = 15;
			sessionRadioButton.FlatStyle = FlatStyle.Flat;
			sessionRadioButton.Checked = session.Settings.sessionSessionAccepts;
			sessionRadioButton.CheckedChanged += new EventHandler(sessionRadioButton_CheckedChanged);
			sessionRadioButton.Click += new EventHandler(sessionRadioButton_Click);

			rejectRadioButton.Text = "rejects";
			rejectRadioButton.Location = new Point(448, 133);
			rejectRadioButton.Height = 15;
			rejectRadioButton.FlatStyle = FlatStyle.Flat;
			rejectRadioButton.Checked = session.Settings.sessionRejects;
			rejectRadioButton.CheckedChanged += new EventHandler(rejectRadioButton_CheckedChanged);
			rejectRadioButton.Click += new EventHandler(rejectRadioButton_Click);

			allRadioButton.Text = "all";
			allRadioButton.Location = new Point(448, 148);
			allRadioButton.Height = 15;
			allRadioButton.FlatStyle = FlatStyle.Flat;
			// "all" is checked when none of "accepts", "session accepts" and "rejects" was saved.
			allRadioButton.Checked = !(acceptRadioButton.Checked || sessionRadioButton.Checked || rejectRadioButton.Checked);
			allRadioButton.CheckedChanged += new EventHandler(allRadioButton_CheckedChanged);
			allRadioButton.Click += new EventHandler(allRadioButton_Click);

			divider.Size = new Size(75, 1);
			divider.Location = new Point(455, 168);

			// filter settings
			filterLabel.Text = "Ignore:";
			filterLabel.Font = new Font(filterLabel.Font.Name, filterLabel.Font.Size, FontStyle.Bold);
			filterLabel.TextAlign = ContentAlignment.TopLeft;
			filterLabel.Location = new Point(443, 173);
			filterLabel.Height = 20;
			filterLabel.AutoSize = true;

			adCheckBox.Text = "Ads";
			adCheckBox.FlatStyle = FlatStyle.Flat;
			adCheckBox.Location = new Point(448, 190);
			adCheckBox.Height = 15;
			adCheckBox.Checked = session.Settings.sessionAds;
			adCheckBox.CheckedChanged += new EventHandler(adCheckBox_CheckedChanged);
			adCheckBox.Click += new EventHandler(adCheckBox_Click);

			siteCheckBox.Text = "Tracking";
			siteCheckBox.FlatStyle = FlatStyle.Flat;
			siteCheckBox.Location = new Point(448, 205);
			siteCheckBox.Height = 15;
			siteCheckBox.Checked = session.Settings.sessionTracking;
			siteCheckBox.CheckedChanged += new EventHandler(siteCheckBox_CheckedChanged);
			siteCheckBox.Click += new EventHandler(siteCheckBox_Click);

			ecommerceCheckBox.Text = "E-Commerce";
			ecommerceCheckBox.FlatStyle = FlatStyle.Flat;
			ecommerceCheckBox.Location = new Point(448, 220);
			ecommerceCheckBox.Height = 15;
			ecommerceCheckBox.Checked = session.Settings.sessionECommerce;
			ecommerceCheckBox.CheckedChanged += new EventHandler(ecommerceCheckBox_CheckedChanged);
			ecommerceCheckBox.Click += new EventHandler(ecommerceCheckBox_Click);

			unknownCheckBox.Text = "Unknown";
			unknownCheckBox.FlatStyle = FlatStyle.Flat;
			unknownCheckBox.Location = new Point(448, 235);
			unknownCheckBox.Height = 15;
			unknownCheckBox.Checked = session.Settings.sessionUnknown;
			unknownCheckBox.CheckedChanged += new EventHandler(unknownCheckBox_CheckedChanged);
			unknownCheckBox.Click += new EventHandler(unknownCheckBox_Click);

			// setting buttons
			acceptButton.Text = "Add to Accept List";
			acceptButton.Location = new Point(10, 290);
			acceptButton.Width = 120;
			// The three add buttons start disabled and are enabled only by theView_ItemActivate,
			// then disabled again after each add.
			acceptButton.Enabled = false;
			// One menu is shared by all three add buttons, so the chosen address mode applies to
			// whichever button is clicked.
			acceptButton.ContextMenu = popupMenu;
			acceptButton.FlatStyle = FlatStyle.Popup;
			acceptButton.BackColor = Color.White;
			acceptButton.Cursor = Cursors.Hand;
			acceptButton.Click += new EventHandler(acceptButton_Click);

			sessionButton.Text = "Add to Session-Only List";
			sessionButton.Location = new Point(140, 290);
			sessionButton.Width = 120;
			sessionButton.Enabled = false;
			sessionButton.ContextMenu = popupMenu;
			sessionButton.FlatStyle = FlatStyle.Popup;
			sessionButton.BackColor = Color.White;
			sessionButton.Cursor = Cursors.Hand;
			sessionButton.Click += new EventHandler(sessionButton_Click);

			rejectButton.Text = "Add to Reject List";
			rejectButton.Location = new Point(270, 290);
			rejectButton.Width = 120;
			rejectButton.Enabled = false;
			rejectButton.ContextMenu = popupMenu;
			rejectButton.FlatStyle = FlatStyle.Popup;
			rejectButton.BackColor = Color.White;
			rejectButton.Cursor = Cursors.Hand;
			rejectButton.Click += new EventHandler(rejectButton_Click);

			// context menu
			menuItems[session.Settings.sessionMenuItem].Checked = true;
			menuItems[0].Click += new EventHandler(menuItemsDomain_Click);
			menuItems[1].Click += new EventHandler(menuItemsDomainCookie_Click);
			menuItems[2].Click += new EventHandler(menuItemsWildCard_Click);
			menuItems[3].Click += new EventHandler(menuItemsWildCardCookie_Click);

			// button tool tips
			buttonToolTip.SetToolTip(acceptButton, "Right-click to adjust filter list parameters");
			buttonToolTip.SetToolTip(rejectButton, "Right-click to adjust filter list parameters");
			buttonToolTip.SetToolTip(sessionButton, "Right-click to adjust filter list parameters");

			clearButton.Text = "Clear Entire List";
			clearButton.Location = new Point(400, 290);
			clearButton.Width = 120;
			clearButton.Enabled = false;
			clearButton.BackColor = Color.White;
			clearButton.FlatStyle = FlatStyle.Popup;
			clearButton.Cursor = Cursors.Hand;
			clearButton.Click += new EventHandler(clearButton_Click);

			// From here on the jar calls extCookieJar_Insert for each new cookie, so the list can
			// grow while the page is open.
			session.Jar.addListener(this);

			Control[] ctrls = {panelTitle, panelText, panelDividerLine, theView, totalLabel,
				displayLabel, adCheckBox, siteCheckBox, ecommerceCheckBox, unknownCheckBox,
				acceptButton, sessionButton, rejectButton, clearButton, refreshButton,
				divider, filterLabel, acceptRadioButton, sessionRadioButton, rejectRadioButton, allRadioButton};
			Controls.AddRange(ctrls);
		}

		/// <summary>
		/// Appends a cookie only when both filters pass: its action matches the checked radio
		/// button (or "all" is checked), and its type is one whose "Ignore" box is unchecked. For
		/// example, a REJECT cookie of type AD is shown with "rejects" checked and "Ads" unchecked,
		/// but not with "accepts" checked. The new row is placed by the view's sorter, and the
		/// total and clear button are updated either way.
		/// </summary>
		public void extCookieJar_Insert(ExtCookieJar jar, TLSCookie cookie, Data.ExtCookieAction action)
		{
			ClassifiedCookie c = (ClassifiedCookie)cookie;
			CookieType ct = c.getClassification().getType();
			if (
				((action == Data.ExtCookieAction.ACCEPT && acceptRadioButton.Checked) ||
				(action == Data.ExtCookieAction.SESSION_ONLY && sessionRadioButton.Checked) ||
				(action == Data.ExtCookieAction.REJECT && rejectRadioButton.Checked) ||
				(allRadioButton.Checked))
				&&
				((!adCheckBox.Checked && ct.Equals(CookieType.AD)) ||
				(!siteCheckBox.Checked && ct.Equals(CookieType.SITETRACKING)) ||
				(!ecommerceCheckBox.Checked && ct.Equals(CookieType.ECOMMERCE)) ||
				(!unknownCheckBox.Checked && ct.Equals(CookieType.UNKNOWN)))
				)
			{
				addCookieToList(action, c);
			}
			totalLabel.Text = "Total: " + theView.Items.Count;
			if (theView.Items.Count > 0)
				clearButton.Enabled = true;
		}

		/// <summary>
		/// Left empty; clearButton_Click clears the view and total itself before emptying the jar.
		/// </summary>
		public void extCookieJar_PriorToEmpty(ExtCookieJar jar)
		{
		}

		/// <summary>
		/// Reads seven saved widths into the headers by index; a saved width of 0 becomes 100
		/// pixels, so a column with no stored width is still visible. setColumnWidths writes back
		/// using the same setting-to-index pairs, so the round trip keeps each column's width.
		/// </summary>
		private void getColumnWidths()
		{
			CCSettings settings = session.Settings;
			ListView.ColumnHeaderCollection c = theView.Columns;
			c[0].Width = settings.sessionDomainWidth;
			c[1].Width = settings.sessionNameWidth;
			c[2].Width = settings.sessionActionWidth;
			c[3].Width = settings.sessionTimeWidth;
			c[4].Width = settings.sessionTypeWidth;
			c[5].Width = settings.sessionValueWidth;
			c[6].Width = settings.sessionExpiresWidth;
			for (int i=0; i<c.Count; i++)
				if (c[i].Width == 0) c[i].Width = 100;
		}

		/// <summary>
		/// Copies current header widths into the settings; called when the view loses focus.
		/// </summary>
		private void setColumnWidths()
		{
			CCSettings settings = session.Settings;
			ListView.ColumnHeaderCollection c = theView.Columns;
			settings.sessionDomainWidth = c[0].Width;
			settings.sessionNameWidth = c[1].Width;
			settings.sessionActionWidth = c[2].Width;
			settings.sessionTimeWidth = c[3].Width;
			settings.sessionTypeWidth = c[4].Width;
			settings.sessionValueWidth = c[5].Width;
			settings.sessionExpiresWidth = c[6].Width;
		}

		/// <summary>
		/// Rebuilds the whole list from the jar. Each action is loaded when "all" or its own radio
		/// button is checked, in the order reject, accept, session-only. The update is wrapped in
		/// BeginUpdate/EndUpdate so the view repaints once, then the list is sorted by the current
		/// sorter column and that header gets its +/- suffix.
		/// </summary>
		private void displaySession()
		{
			Cursor.Current = Cursors.WaitCursor;
			theView.Items.Clear();
			theView.BeginUpdate();
			if (allRadioButton.Checked || rejectRadioButton.Checked)
				populateList(Data.ExtCookieAction.REJECT);
			if (allRadioButton.Checked || acceptRadioButton.Checked)
				populateList(Data.ExtCookieAction.ACCEPT);
			if (allRadioButton.Checked || sessionRadioButton.Checked)
				populateList(Data.ExtCookieAction.SESSION_ONLY);
			totalLabel.Text = "Total: " + theView.Items.Count;
			theView.EndUpdate();
			Cursor.Current = Cursors.Default;
			theView.Sort();
			// Re-marks the sort column after a rebuild, using the direction kept in
			// columnDescending.
			theView.Columns[sorter.column].Text = columnNames[sorter.column] + (columnDescending[sorter.column] ? DESCENDING_NAME_ADDITION : ASCENDING_NAME_ADDITION);
		}

		/// <summary>
		/// Gathers the jar's cookies for one action, one list for each cookie type whose "Ignore"
		/// box is unchecked, and adds them in the order ads, tracking, e-commerce, unknown. count
		/// ends between 0 and 4; with every box checked nothing is added.
		/// </summary>
		private void populateList(Data.ExtCookieAction action)
		{
			ArrayList[] lists = new ArrayList[Constants.TYPE_SIZE];
			int count = 0;
			if (!adCheckBox.Checked)
				lists[count++] = cookies.getCookies(action, CookieType.AD);
			if (!siteCheckBox.Checked)
				lists[count++] = cookies.getCookies(action, CookieType.SITETRACKING);
			if (!ecommerceCheckBox.Checked)
				lists[count++] = cookies.getCookies(action, CookieType.ECOMMERCE);
			if (!unknownCheckBox.Checked)
				lists[count++] = cookies.getCookies(action, CookieType.UNKNOWN);
			for (int i=0; i<count; i++)
			{
				ArrayList list = lists[i];
				for (int j=0; j<list.Count; j++)
					addCookieToList(action, (ClassifiedCookie)list[j]);
			}
		}

		/// <summary>
		/// The first column holds the domain, with the path appended unless it is just "/": domain
		/// "example.com" with path "/shop" is shown as "example.com/shop". addToManager later
		/// splits that text at the first '/', so this format is what it relies on.
		/// </summary>
		private void addCookieToList(Data.ExtCookieAction action, ClassifiedCookie cookie)
		{
			String domain = cookie.getDomain();
			if (cookie.getPath() != "/")
				domain += cookie.getPath();
			ListViewItem it = theView.Items.Add(domain);
			// Session-only cookies show "End of session"; the others show their expiry date as
			// year/month/day.
			String expires = (cookie.SessionOnly ? "End of session" : cookie.getExpDate().ToString("yyyy/MM/dd"));
			// Sub-items must follow columnNames from index 1. The action column is the first
			// letter of the enum name, e.g. ACCEPT gives "A", SESSION_ONLY "S" and REJECT "R".
			it.SubItems.AddRange(new string[] {expires, cookie.getName(), cookie.getClassification().ToString(), Enum.Format(typeof(ExtCookieAction), action, "G").Substring(0, 1), cookie.getValue(), cookie.getCreationDate().ToLongTimeString()});
		}

		/// <summary>
		/// Unchecks every menu item so that the click handler that follows leaves exactly one item
		/// checked.
		/// </summary>
		private void clearMenu()
		{
			for (int i=0; i<menuItems.Length; i++)
				menuItems[i].Checked = false;
		}

		private CookieAddress[] addToManager()
		{
			System.Windows.Forms.ListView.SelectedListViewItemCollection items = theView.SelectedItems;
			CookieAddress[] added = new CookieAddress[items.Count];

			for (int i=0; i<items.Count; i++)
			{
				// IndexOf > 0 means a '/' after the first character; text with no '/' is used
				// whole.
				String address = (items[i].Text.IndexOf('/') > 0 ? items[i].Text.Substring(0, items[i].Text.IndexOf('/')) : items[i].Text);
				address = (address.StartsWith(".")) ? address.Substring(1) : address;
				address = address.Trim();
				if (menuItems[0].Checked)
				{
					added[i] = new CookieAddress(new HostName(address));
				}
				else if (menuItems[1].Checked)
				{
					added[i] = new CookieAddress(new HostName(address), items[i].SubItems[2].Text);
				}
				else if (menuItems[2].Checked)
				{
					address = (address.StartsWith("www.")) ? address.Substring(4) : address;
					added[i] = new CookieAddress(new HostName("*." + address));
				}
				else if (menuItems[3].Checked)
				{
					address = (address.StartsWith("www.")) ? address.Substring(4) : address;
					added[i] = new CookieAddress(new HostName("*." + address), items[i].SubItems[2].Text);
				}
			}

			// Clears the selection so the same rows are not added twice by a later click.
			theView.SelectedItems.Clear();
			return added;
		}

		// set up the event handlers
		// ----------------------------
		// on lose focus, store widths
		public void theView_LostFocus(Object sender, EventArgs e)
		{
			// Saving on focus loss keeps the settings in step with any header resizing done in the
			// view.
			setColumnWidths();
		}

		// sorts ListView by column
		private void theView_ColumnClick(object sender, ColumnClickEventArgs e)
		{
			Cursor.Current = Cursors.WaitCursor;
			// A click on the current sort column flips its direction. A click on another column
			// removes the suffix from the old header and sorts by the new one in that column's
			// remembered direction; e.g. column 2 last used descending resumes as descending.
			if (sorter.column == e.Column)
			{
				columnDescending[e.Column] = !columnDescending[e.Column];
				sorter.descending = columnDescending[e.Column];
				theView.Columns[e.Column].Text = columnNames[e.Column] + (columnDescending[e.Column] ? DESCENDING_NAME_ADDITION : ASCENDING_NAME_ADDITION);
			}
			else
			{
				theView.Columns[sorter.column].Text = columnNames[sorter.column];
				sorter.column = e.Column;
				sorter.descending = columnDescending[e.Column];
				theView.Columns[e.Column].Text = columnNames[e.Column] + (columnDescending[e.Column] ? DESCENDING_NAME_ADDITION : ASCENDING_NAME_ADDITION);
			}
			// Sort is applied here after the sorter fields change, because changing them alone
			// does not reorder the view.
			theView.Sort();
			Cursor.Current = Cursors.Default;
		}

		// activates all buttons
		public void theView_ItemActivate(Object sender, EventArgs e)
		{
			// Item activation in the view is what enables adding; the buttons act on all selected
			// rows, not only the activated one.
			acceptButton.Enabled = true;
			sessionButton.Enabled = true;
			rejectButton.Enabled = true;
		}

		// empties the session cookie list
		public void clearButton_Click(Object sender, EventArgs e)
		{
			DialogResult result;
			result = MessageBox.Show("This will delete the ENTIRE list, not only the displayed cookies.  Are you sure you want to clear the list?", session.Licensed ? Constants.LICENSED_TITLE : Constants.TRIAL_TITLE, MessageBoxButtons.YesNo, MessageBoxIcon.Warning);
			if (result == DialogResult.Yes)
			{
				theView.Items.Clear();
				// Empties the whole jar, so even cookies hidden by the current filters are
				// removed, as the prompt warns.
				cookies.empty();
				totalLabel.Text = "Total: 0";
				clearButton.Enabled = false;
				acceptButton.Enabled = false;
				sessionButton.Enabled = false;
				rejectButton.Enabled = false;

				// Forces a garbage collection and waits for pending finalizers once the cleared
				// cookies are no longer referenced by the view or the jar.
				GC.Collect();
				GC.WaitForPendingFinalizers();
			}
		}

		// checkbox handlers
		public void acceptRadioButton_CheckedChanged(object sender, EventArgs e)
		{
			// CheckedChanged only saves the state; the list is rebuilt by the matching Click
			// handler below.
			session.Settings.sessionAccepts = acceptRadioButton.Checked;
		}

		public void acceptRadioButton_Click(object sender, EventArgs e)
		{
			// Rebuilds the list with the new display choice; each radio and check box Click
			// handler below does the same.
			displaySession();
		}

		public void sessionRadioButton_CheckedChanged(object sender, EventArgs e)
		{
			session.Settings.sessionSessionAccepts = sessionRadioButton.Checked;
		}

		public void sessionRadioButton_Click(object sender, EventArgs e)
		{
			displaySession();
		}

		public void rejectRadioButton_CheckedChanged(object sender, EventArgs e)
		{
			session.Settings.sessionRejects = rejectRadioButton.Checked;
		}

		public void rejectRadioButton_Click(object sender, EventArgs e)
		{
			displaySession();
		}

		public void allRadioButton_CheckedChanged(object sender, EventArgs e)
		{
			// Saves the "all" state in its own setting, while initialize works out "all" from the
			// other three.
			session.Settings.sessionAll = allRadioButton.Checked;
		}

		public void allRadioButton_Click(object sender, EventArgs e)
		{
			displaySession();
		}

		public void adCheckBox_CheckedChanged(object sender, EventArgs e)
		{
			// A checked "Ignore" box hides that type, so true here means ads are left out of the
			// list.
			session.Settings.sessionAds = adCheckBox.Checked;
		}

		public void adCheckBox_Click(object sender, EventArgs e)
		{
			displaySession();
		}

		public void siteCheckBox_CheckedChanged(object sender, EventArgs e)
		{
			session.Settings.sessionTracking = siteCheckBox.Checked;
		}

		public void siteCheckBox_Click(object sender, EventArgs e)
		{
			displaySession();
		}

		public void ecommerceCheckBox_CheckedChanged(object sender, EventArgs e)
		{
			session.Settings.sessionECommerce = ecommerceCheckBox.Checked;
		}

		public void ecommerceCheckBox_Click(object sender, EventArgs e)
		{
			displaySession();
		}

		public void unknownCheckBox_CheckedChanged(object sender, EventArgs e)
		{
			session.Settings.sessionUnknown = unknownCheckBox.Checked;
		}

		public void unknownCheckBox_Click(object sender, EventArgs e)
		{
			displaySession();
		}

		public void acceptButton_Click(object sender, EventArgs e)
		{
			// add info to the list
			session.FilterLists.addAccept(addToManager());
			acceptButton.Enabled = false;
			sessionButton.Enabled = false;
			rejectButton.Enabled = false;
		}

		public void sessionButton_Click(object sender, EventArgs e)
		{
			session.FilterLists.addSessionOnly(addToManager());
			acceptButton.Enabled = false;
			sessionButton.Enabled = false;
			rejectButton.Enabled = false;
		}

		public void rejectButton_Click(object sender, EventArgs e)
		{
			// add info to the list
			session.FilterLists.addReject(addToManager());
			acceptButton.Enabled = false;
			sessionButton.Enabled = false;
			rejectButton.Enabled = false;
		}

		// store what the newly selected menu item is and what the others should be
		public void menuItemsDomain_Click(Object sender, EventArgs e)
		{
			// Each menu handler unchecks all items, checks its own and saves its index, so
			// addToManager always sees the mode last chosen by the user.
			clearMenu();
			menuItems[0].Checked = true;
			session.Settings.sessionMenuItem = 0;
		}

		public void menuItemsDomainCookie_Click(Object sender, EventArgs e)
		{
			clearMenu();
			menuItems[1].Checked = true;
			session.Settings.sessionMenuItem = 1;
		}

		public void menuItemsWildCard_Click(Object sender, EventArgs e)
		{
			clearMenu();
			menuItems[2].Checked = true;
			session.Settings.sessionMenuItem = 2;
		}

		public void menuItemsWildCardCookie_Click(Object sender, EventArgs e)
		{
			clearMenu();
			menuItems[3].Checked = true;
			session.Settings.sessionMenuItem = 3;
		}
	}
}
