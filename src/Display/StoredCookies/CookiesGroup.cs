/*
 * Lists the cookies stored by Internet Explorer or Netscape/Mozilla in a chosen folder, lets the
 * user sort, select and delete them, and keeps a separate list of cookie folders for each browser
 * in the session settings. The constructor only creates the controls, and initialize must run next
 * to lay them out, restore the saved column widths, browser choice and last path, and fill the
 * path box through refreshList. Picking a path creates a cookie reader for the checked browser,
 * keeps its cookies in cookiesList and shows them with displayCookies. Each row keeps its position
 * in cookiesList in a narrow Index column, which deleteButton_Click uses to map selected rows back
 * to cookies. Refresh and delete reuse the reader made by the most recent path selection.
 */
namespace Display.StoredCookies
{
	using System;
	using System.Drawing;
	using System.Windows.Forms;
	using System.IO;
    using global::Util;
    using CCCore;
    using Data;
    using Display.Util;
    using Browsers.Netscape;
    using Browsers.IE;


	/// <summary>
	///  Allows Cookie Crusher's users to view and track their
	///  stored cookies, using either Microsoft Internet Explorer
	///  or Netscape/Mozilla cookie files.
	/// </summary>
	public class CookiesGroup : ProgramGroup
	{
		/// <summary>
		/// Time in milliseconds that the path tooltip stays up, so 30000 keeps it visible for 30
		/// seconds.
		/// </summary>
		private const int PATH_TOOLTIP_DELAY = 30000;
		/// <summary>
		/// Position of the Index column, and also the length of columnDescending, so only columns 0
		/// to 4 have a sort direction.
		/// </summary>
		private const int INDEX = 5;
		/// <summary>
		/// Suffixes added to the sorted column's header: "Domain +" means ascending and "Domain -"
		/// means descending.
		/// </summary>
		private const string ASCENDING_NAME_ADDITION = " +";
		private const string DESCENDING_NAME_ADDITION = " -";
		/// <summary>
		/// All three messages are shown in totalLabel, so each setLabel call replaces the message
		/// shown before it.
		/// </summary>
		private enum LabelType {NETSCAPE_WARNING, EMPTY_PATH, TOTAL_COUNT}
		/// <summary>
		/// Header texts in column order, which must match the sub-items added in displayCookies and
		/// the widths saved in setColumnWidths.
		/// </summary>
		private static string[] columnNames = {"Domain", "Name", "Classification", "Value", "Expires", "Index"};


		/// <summary>
		/// Makes the first visibility change load the remembered path from scratch, while later
		/// changes only refresh the current reader.
		/// </summary>
		private bool
			firstView = true;
		private ListView
			theView;
		private RadioButton
			ieRadioButton,
			netscapeRadioButton;
		private Button
			deleteButton,
			refreshButton,
			selectAllButton;
		private Label
			pathLabel;
		private ComboBox
			path;
		private Button
			addPathButton,
			deletePathButton,
			detectPathButton;
		private OpenFileDialog
			dialogBox;
		private ToolTip
			tooltip;
		private Label
			totalLabel;
		private ListViewSortByColumn
			sorter;
		/// <summary>
		/// Sort direction remembered for each column, so returning to a column restores its last
		/// direction. All entries start false, which means ascending.
		/// </summary>
		private bool[]
			columnDescending;
		/// <summary>
		/// Replaced each time a Netscape path is picked; refreshButton_Click and deleteButton_Click
		/// use the latest one.
		/// </summary>
		private NetscapeCookies
			netscapeCookies;
		private IECookiesWithFileWriting
			ieCookies;
		/// <summary>
		/// Cookies currently shown; row Index values point into this array, so it is replaced in
		/// the same step that passes it to displayCookies.
		/// </summary>
		private ClassifiedCookie[]
			cookiesList;


		/// <summary>
		/// Only creates the controls and attaches the sorter; sizes, positions and data are set
		/// later in initialize.
		/// </summary>
		public CookiesGroup(Session s)
			:base(s)
		{
			this.theView = new ListView();
			this.deleteButton = new Button();
			this.refreshButton = new Button();
			this.selectAllButton = new Button();
			this.ieRadioButton = new RadioButton();
			this.netscapeRadioButton = new RadioButton();
			this.pathLabel = new Label();
			this.path = new ComboBox();
			this.addPathButton = new Button();
			this.deletePathButton = new Button();
			this.detectPathButton = new Button();
			this.tooltip = new ToolTip();
			this.totalLabel = new Label();
			this.columnDescending = new bool[INDEX];
			this.sorter = new ListViewSortByColumn();
			// From here on, theView.Sort() orders rows through the sorter's column and descending
			// fields.
			this.theView.ListViewItemSorter = this.sorter;
		}


		public override void initialize(Size size)
		{
			base.Size = size;

			//create the title labels
			this.createPanelHeader("Stored Cookies", "Choose a browser and select a path from the box to show stored cookies present on your system.  If no path is listed in the box, click \"Add\" and choose a valid cookie location.");

			//create the listview
			this.theView.Size = new Size(530, 130);
			this.theView.Location = new Point(8, 83);
			this.theView.View = View.Details;
			this.theView.Activation = ItemActivation.OneClick;
			this.theView.GridLines = true;
			this.theView.BorderStyle = BorderStyle.FixedSingle;
			this.theView.FullRowSelect = true;
			this.theView.VisibleChanged += new EventHandler(this.theView_VisibleChanged);
			this.theView.ColumnClick += new ColumnClickEventHandler(this.theView_ColumnClick);
			this.theView.LostFocus += new EventHandler(this.theView_LostFocus);
			this.theView.ItemActivate += new EventHandler(this.theView_ItemActivate);
			this.theView.KeyDown += new KeyEventHandler(this.theView_KeyDown);
			ListView.ColumnHeaderCollection theNewColumns = this.theView.Columns;
            theNewColumns.Add(columnNames[0], -1, HorizontalAlignment.Left); theNewColumns.Add(columnNames[1], -1, HorizontalAlignment.Left);
			theNewColumns.Add(columnNames[2], -1, HorizontalAlignment.Left); theNewColumns.Add(columnNames[3], -1, HorizontalAlignment.Left);
			// Width 1 keeps the Index column nearly hidden while it still holds each row's
			// position in cookiesList.
			theNewColumns.Add(columnNames[4], -1, HorizontalAlignment.Left); theNewColumns.Add(columnNames[5], 1, HorizontalAlignment.Left);
			this.columnDescending.Initialize();
			// Runs after the columns exist; any column whose width is 0 is set to 100.
			this.getColumnWidths();

			//create the rest of the controls
            this.netscapeRadioButton.Text = "Netscape/Mozilla";                      this.ieRadioButton.Text = "Internet Explorer";                
            this.netscapeRadioButton.Location = new Point(8, 278);                 this.ieRadioButton.Location = new Point(8, 258);
            this.netscapeRadioButton.FlatStyle = FlatStyle.Flat;
			this.netscapeRadioButton.Size = new Size(125, 20);                     this.ieRadioButton.FlatStyle = FlatStyle.Flat;                      
			// Checked is set before the CheckedChanged handler is attached, so startup does not
			// run netscapeRadioButton_CheckedChanged, which would clear lastPath.
			this.netscapeRadioButton.Checked = this.session.Settings.netscapeStored;      this.ieRadioButton.Size = new Size(125, 20);                           
			this.netscapeRadioButton.CheckedChanged += new EventHandler(this.netscapeRadioButton_CheckedChanged);
			this.ieRadioButton.Checked = !this.netscapeRadioButton.Checked;
			// Fills the path box for the restored browser before the remembered path is assigned
			// at 161.
			this.refreshList();

			this.selectAllButton.Text = "Select All";
			this.selectAllButton.Location = new Point(280, 220);
            this.selectAllButton.BackColor = Color.White;
            this.selectAllButton.FlatStyle = FlatStyle.Popup;
            this.selectAllButton.Cursor = Cursors.Hand;
			this.selectAllButton.Click += new EventHandler(this.selectAllButton_Click);

			this.deleteButton.Text = "Delete";
			this.deleteButton.Location = new Point(370, 220);
			// Delete stays off until a row is activated or Select All is used.
			this.deleteButton.Enabled = false;
            this.deleteButton.BackColor = Color.White;
            this.deleteButton.FlatStyle = FlatStyle.Popup;
            this.deleteButton.Cursor = Cursors.Hand;
			this.deleteButton.Click += new EventHandler(this.deleteButton_Click);

			this.refreshButton.Text = "Refresh";
			this.refreshButton.Location = new Point(460, 220);
			this.refreshButton.Enabled = false;
            this.refreshButton.FlatStyle = FlatStyle.Popup;
            this.refreshButton.Cursor = Cursors.Hand;
			this.refreshButton.BackColor = Color.White;
			this.refreshButton.Click += new EventHandler(this.refreshButton_Click);

			this.pathLabel.Location = new Point(134, 255);
			this.pathLabel.AutoSize = true;
			this.pathLabel.Text = "Click on the box below to select a path:";

			this.setLabel(LabelType.TOTAL_COUNT, 0);
			this.totalLabel.Location = new Point(8, 215);
			this.totalLabel.AutoSize = true;

			this.path.Location = new Point(135, 268);
			this.path.Width = 400;
			// DropDownList lets the user pick only paths already in the list.
			this.path.DropDownStyle = ComboBoxStyle.DropDownList;
			// The handler is attached after this, so setting the remembered path does not load
			// cookies yet; theView_VisibleChanged does that later.
			this.path.Text = this.session.Settings.lastPath;
			this.path.SelectedValueChanged += new EventHandler(this.path_SelectedValueChanged);

			this.addPathButton.Text = "Add Path";
			this.addPathButton.Location = new Point(140, 295);
			this.addPathButton.Width = 100;
			this.addPathButton.BackColor = Color.White;
            this.addPathButton.FlatStyle = FlatStyle.Popup;
            this.addPathButton.Cursor = Cursors.Hand;
			this.addPathButton.Click += new EventHandler(this.addPathButton_Click);

			this.deletePathButton.Text = "Delete Path";
			this.deletePathButton.Location = new Point(247, 295);
			this.deletePathButton.Width = 100;
			this.deletePathButton.BackColor = Color.White;
            this.deletePathButton.FlatStyle = FlatStyle.Popup;
            this.deletePathButton.Cursor = Cursors.Hand;
			this.deletePathButton.Enabled = false;
			this.deletePathButton.Click += new EventHandler(this.deletePathButton_Click);

			this.detectPathButton.Text = "Detect Path";
			this.detectPathButton.Location = new Point(354, 295);
			this.detectPathButton.Width = 100;
			this.detectPathButton.BackColor = Color.White;
			this.detectPathButton.Cursor = Cursors.Hand;
            this.detectPathButton.FlatStyle = FlatStyle.Popup;
            this.detectPathButton.Click += new EventHandler(this.detectPathButton_Click);

			this.tooltip.ShowAlways = true;
			this.tooltip.AutoPopDelay = PATH_TOOLTIP_DELAY;

			//enter the controls to the form
			this.Controls.AddRange(new Control[] {this.panelTitle, this.panelText, this.panelDividerLine, this.theView, this.selectAllButton, this.deleteButton, this.refreshButton, this.ieRadioButton, this.netscapeRadioButton, this.pathLabel, this.path, this.addPathButton, this.deletePathButton, this.detectPathButton, this.totalLabel});
		}


		private void getItems()
		{
			// Paths that no longer exist as directories are skipped. Because saveItems writes the
			// box's contents back, such paths drop out of the settings at the next save.
			string[] paths = this.netscapeRadioButton.Checked ? this.session.Settings.netscapePaths : this.session.Settings.iePaths;
			for (int x=0; x<paths.Length; x++)
				if (Directory.Exists(paths[x]))
					this.path.Items.Add(paths[x].ToString());
		}


		/// <summary>
		/// Writes the path box back to the settings array of the browser that is checked now.
		/// refreshList reloads the box whenever the browser changes, so the list and the array
		/// always belong to the same browser.
		/// </summary>
		private void saveItems()
		{
			CCSettings customization = this.session.Settings;
			if (this.netscapeRadioButton.Checked)
				customization.netscapePaths = ListUtil.listToStringArray(this.path.Items);
			else
				customization.iePaths = ListUtil.listToStringArray(this.path.Items);
		}


		/// <summary>
		/// Rows are built in cookie order, and sub-item x stores the array position. Example:
		/// domain "*.example.com" with path "/shop" becomes "*.example.com/shop", then
		/// "example.com/shop"; with path "/" it stays "example.com".
		/// </summary>
		private void displayCookies(ClassifiedCookie[] cookies)
		{
			this.theView.Items.Clear();
			this.theView.BeginUpdate();
			ListViewItem item = null;
			string domain=null;
			for (int x=0; x<cookies.Length; x++)
			{
				//we need to clean up the domain name, especially if its got a leading period
				domain = cookies[x].getDomain();
				if (!cookies[x].getPath().Equals("/"))
					domain = domain+cookies[x].getPath();

				if (domain.StartsWith("*."))
					domain = domain.Substring(2); //remove the wild domain label

				item = this.theView.Items.Add(domain);
				item.SubItems.AddRange(new string[] {cookies[x].getName(), cookies[x].getClassification().ToString(), cookies[x].getValue(), cookies[x].getExpDate().ToString("yyyy/MM/dd"),
													 x.ToString()});
			}
			this.theView.EndUpdate();
			this.setLabel(LabelType.TOTAL_COUNT, cookies.Length);
			Cursor.Current = Cursors.Default;
			// Reapplies the current sort column and direction to the new rows, then marks that
			// column's header with + or -.
			this.theView.Sort();
			this.theView.Columns[this.sorter.column].Text = columnNames[this.sorter.column]+(this.columnDescending[this.sorter.column] ? DESCENDING_NAME_ADDITION : ASCENDING_NAME_ADDITION);
		}


		/// <summary>
		/// Saves only the first five widths. It is called when the list loses focus, and
		/// getColumnWidths restores them.
		/// </summary>
		private void setColumnWidths()
		{
			CCSettings customization = this.session.Settings;
			ListView.ColumnHeaderCollection columns = this.theView.Columns;
			customization.domainWidth = columns[0].Width;
			customization.nameWidth = columns[1].Width;
			customization.classifyWidth = columns[2].Width;
			customization.valueWidth = columns[3].Width;
			customization.expireWidth = columns[4].Width;
		}


		/// <summary>
		/// Reads the saved widths into the first five columns. The loop then checks all six
		/// columns, so any width of 0 becomes 100.
		/// </summary>
		private void getColumnWidths()
		{
			CCSettings customization = this.session.Settings;
			ListView.ColumnHeaderCollection columns = this.theView.Columns;
			columns[0].Width = customization.domainWidth;
			columns[1].Width = customization.nameWidth;
			columns[2].Width = customization.classifyWidth;
			columns[3].Width = customization.valueWidth;
			columns[4].Width = customization.expireWidth;
			for (int x=0; x<columns.Count; x++)
				if (columns[x].Width == 0)
					columns[x].Width = 100;
		}


		private void setLabel(LabelType label, int total)
		{
			if (label == LabelType.NETSCAPE_WARNING)
			{
				this.totalLabel.ForeColor = Color.Blue;
				this.totalLabel.Text = "Netscape MUST be closed before deleting cookies.";
			}
			else if (label == LabelType.EMPTY_PATH)
			{
				this.totalLabel.ForeColor = Color.Blue;
				this.totalLabel.Text = "Click the \"Detect\" button to find default paths.";
			}
			else if (label == LabelType.TOTAL_COUNT)
			{
				this.totalLabel.ForeColor = Color.Black;
				this.totalLabel.Text = "Total: "+total;
			}
		}


		/// <summary>
		/// Resets the panel to a state with no path chosen: no rows, the path list reloaded for the
		/// checked browser, and the path, refresh and delete buttons turned off. If no folder is
		/// listed, the label points to Detect Path.
		/// </summary>
		private void refreshList()
		{
			this.theView.Items.Clear();
			this.setLabel(LabelType.TOTAL_COUNT, 0);
			this.path.Items.Clear();
			this.getItems();
			this.pathLabel.ForeColor = Color.Blue;
			if (this.path.Items.Count==0)
				this.setLabel(LabelType.EMPTY_PATH, 0);
			this.deletePathButton.Enabled = false;
			this.refreshButton.Enabled = false;
			this.deleteButton.Enabled = false;
			this.tooltip.SetToolTip(this.path, "");
		}


		/// <summary>
		/// On the first visibility change with a remembered path, path_SelectedValueChanged creates
		/// the reader. On later changes, refreshButton_Click re-reads through the existing reader.
		/// </summary>
		private void theView_VisibleChanged(Object sender, EventArgs e)
		{
			this.Cursor = Cursors.WaitCursor;
			if (this.firstView && !this.path.Text.Equals(""))
				this.path_SelectedValueChanged(null, null);
			else if (!this.path.Text.Equals(""))
				this.refreshButton_Click(null, null);
			this.firstView = false;
			this.Cursor = Cursors.Default;
		}


		/// <summary>
		/// Saves column widths whenever the list loses focus, so resizing survives a restart.
		/// </summary>
		private void theView_LostFocus(object sender, EventArgs e)
			{this.setColumnWidths();}


		/// <summary>
		/// Clicking the sorted column flips its direction. Clicking another column removes the old
		/// header's marker, sorts by the new column in its remembered direction and marks it.
		/// Example: with "Domain +", clicking Domain gives "Domain -", and clicking Name then
		/// restores "Domain" and shows "Name +".
		/// </summary>
		private void theView_ColumnClick(Object sender, ColumnClickEventArgs e)
		{
			// The Index column has no entry in columnDescending (length 5), so its clicks are
			// ignored.
			if (e.Column==INDEX) return;
			Cursor.Current = Cursors.WaitCursor;
			if (this.sorter.column == e.Column)
			{
				this.columnDescending[e.Column] = !this.columnDescending[e.Column];
				this.sorter.descending = this.columnDescending[e.Column];
				this.theView.Columns[e.Column].Text = columnNames[e.Column]+(this.columnDescending[e.Column] ? DESCENDING_NAME_ADDITION : ASCENDING_NAME_ADDITION);
			}
			else
			{
				this.theView.Columns[this.sorter.column].Text = columnNames[this.sorter.column];
				this.sorter.column = e.Column;
				this.sorter.descending = this.columnDescending[e.Column];
				this.theView.Columns[e.Column].Text = columnNames[e.Column]+(this.columnDescending[e.Column] ? DESCENDING_NAME_ADDITION : ASCENDING_NAME_ADDITION);
			}
			this.theView.Sort();
			Cursor.Current = Cursors.Default;
		}
	

		//activating an item on the list view (clicking on it, or hitting ENTER on it)
		public void theView_ItemActivate(Object sender, EventArgs e)
			{this.deleteButton.Enabled = true;}


		private void theView_KeyDown(Object sender, KeyEventArgs e)
		{
			// The Delete key works only when the Delete button is enabled.
			if (this.deleteButton.Enabled && e.KeyCode == Keys.Delete)
				this.deleteButton_Click(null, null);
		}


		//the selected path in the combobox has changed
		private void path_SelectedValueChanged(Object sender, EventArgs e)
		{
			// Empty text means no path is chosen; this also covers the calls from
			// theView_VisibleChanged that pass null arguments.
			if (this.path.Text == null || this.path.Text.Equals(""))
				return;

			this.setLabel(LabelType.TOTAL_COUNT, 0);
			this.pathLabel.ForeColor = Color.Black;
			this.deletePathButton.Enabled = true;
			this.refreshButton.Enabled = true;
			this.tooltip.SetToolTip(this.path, this.path.Text);
			Cursor.Current = Cursors.WaitCursor;
			if (this.netscapeRadioButton.Checked)
			{
				// A new reader is built for every selection, replacing the one used by refresh and
				// delete.
				this.netscapeCookies = new NetscapeCookies(this.path.Text);
				this.displayCookies(this.cookiesList = this.netscapeCookies.getCookies());
			}
			else if (this.ieRadioButton.Checked)
			{
				this.ieCookies = new IECookiesWithFileWriting(this.path.Text);
				this.displayCookies(this.cookiesList = this.ieCookies.getCookies());
			}
			// Remembered so the next start can preselect this path.
			this.session.Settings.lastPath = this.path.Text;
		}


		/// <summary>
		/// Fires both when Netscape is checked and when it is unchecked. The path list is reloaded
		/// for the other browser, and lastPath is cleared because it belonged to the previous
		/// browser.
		/// </summary>
		private void netscapeRadioButton_CheckedChanged(Object sender, System.EventArgs e)
		{
			this.refreshList();
			this.session.Settings.lastPath = null;
			this.session.Settings.netscapeStored = this.netscapeRadioButton.Checked;
			// The warning replaces the total or empty-path message that refreshList just set.
			if (this.netscapeRadioButton.Checked && BrowserUtil.isNetscapeRunning())
				this.setLabel(LabelType.NETSCAPE_WARNING, 0);
		}


		/// <summary>
		/// The dialog picks a file, but dialogBox_FileOK keeps only the folder that contains it.
		/// </summary>
		private void addPathButton_Click(object sender, EventArgs e)
		{
			this.dialogBox = new OpenFileDialog();
			this.dialogBox.ValidateNames = true;
			this.dialogBox.CheckPathExists = true;
			this.dialogBox.FileOk += new System.ComponentModel.CancelEventHandler(this.dialogBox_FileOK);
			if (this.netscapeRadioButton.Checked)
			{
				this.dialogBox.Title = "Browse to a Netscape COOKIES.TXT file...";
				this.dialogBox.Filter = "Netscape Cookie File (cookies.txt)|cookies.txt";
			}
			else if (this.ieRadioButton.Checked)
			{
				this.dialogBox.Title = "Browse to an INDEX.DAT file in the cookie directory...";
				this.dialogBox.Filter = "IE Index File (index.dat)|index.dat";
			}
			this.dialogBox.ShowDialog();
		}


		private void dialogBox_FileOK(object sender, System.ComponentModel.CancelEventArgs e)
		{
			// Keeps only the folder of the chosen file, so "a\b\index.dat" becomes "a\b".
			string newPath = Path.GetDirectoryName(this.dialogBox.FileName);
			if (this.path.Items.Contains(newPath))
				MessageBox.Show("The path "+newPath+" is already listed.", this.session.Licensed ? Constants.LICENSED_TITLE : Constants.TRIAL_TITLE, MessageBoxButtons.OK, MessageBoxIcon.Information);
			else
				this.path.Items.Add(newPath);
			// Settings are saved even when the path was already listed.
			this.saveItems();
		}


		private void deletePathButton_Click(object sender, EventArgs e)
		{
			// Removes the path shown in the box and saves the new list for the current browser.
			this.path.Items.Remove(this.path.Text);
			this.saveItems();
			this.deletePathButton.Enabled = false;
		}


		//the user has clicked the "detect path" button - this runs the search for
		//valid browser paths and adds them to the combobox's list
		private void detectPathButton_Click(object sender, EventArgs e)
		{
			int directoriesAdded = 0;
			string[] detected;
			if (this.ieRadioButton.Checked)
				detected = BrowserUtil.getIECookieDirectory();
			else
				detected = BrowserUtil.getNetscapeCookieDirectory();
			for (int x=0; x<detected.Length; x++)
			{
				// IE results are used as they are, while Netscape results are cut to their folder.
				string toAdd = this.ieRadioButton.Checked ? detected[x] : Path.GetDirectoryName(detected[x]);
				// Only paths not already listed are added and counted, so running detection twice
				// reports 0 the second time.
				if (!this.path.Items.Contains(toAdd))
				{
					this.path.Items.Add(toAdd);
					directoriesAdded++;
				}
			}
			this.saveItems();
			MessageBox.Show("Number of new directories added to the path list: "+directoriesAdded, this.session.Licensed ? Constants.LICENSED_TITLE : Constants.TRIAL_TITLE, MessageBoxButtons.OK, MessageBoxIcon.Information);
		}


		private void selectAllButton_Click(Object sender, EventArgs e)
		{
			for (int x=0; x<this.theView.Items.Count; x++)
				this.theView.Items[x].Selected = true;
			// Focuses the list so the Delete key reaches theView_KeyDown.
			this.theView.Select();
			this.deleteButton.Enabled = true;
		}


		/// <summary>
		/// Re-reads cookies through the reader made by the last path selection, and cookiesList is
		/// replaced together with the rows.
		/// </summary>
		private void refreshButton_Click(Object sender, EventArgs e)
		{
			Cursor.Current = Cursors.WaitCursor;
			if (this.ieRadioButton.Checked)
			{
				this.ieCookies.refresh();
				this.displayCookies(this.cookiesList = this.ieCookies.getCookies());
			}
			else
			{
				this.netscapeCookies.refresh();
				this.displayCookies(this.cookiesList = this.netscapeCookies.getCookies());
			}
		}


		/// <summary>
		/// Turns each selected row's Index text back into a position in cookiesList. The reader's
		/// delete returns one flag per cookie in the same order, so flag x belongs to items[x].
		/// </summary>
		private void deleteButton_Click(Object sender, EventArgs e)
		{
			Cursor.Current = Cursors.WaitCursor;
			ListView.SelectedListViewItemCollection selected = theView.SelectedItems;
			ListViewItem[] items = new ListViewItem[selected.Count];
			TLSCookie[] cookies = new TLSCookie[selected.Count];
			bool[] delete = null;
			for (int x=0; x<selected.Count; x++)
			{
				ListViewItem item = selected[x];
				items[x] = item;
				cookies[x] = this.cookiesList[Convert.ToInt16(item.SubItems[INDEX].Text)];
			}
			try
			{
				if (this.ieRadioButton.Checked)
					delete = this.ieCookies.delete(cookies);
				else if (this.netscapeRadioButton.Checked)
					delete = this.netscapeCookies.delete(cookies);
				// Only rows whose cookie was reported deleted are removed; the others stay listed.
				for (int x=0; x<delete.Length; x++)
					if (delete[x] && items[x]!=null)
						this.theView.Items.Remove(items[x]);
			}
			catch (Exception ex)
			{
				MessageBox.Show("The cookies could not be deleted: " + ex.Message, "Delete Cookies", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
			finally
			{
				// An exception from deleting is shown, and the total is recounted from the
				// remaining rows either way.
				this.setLabel(LabelType.TOTAL_COUNT, this.theView.Items.Count);
				Cursor.Current = Cursors.Default;
			}
			// Delete is turned off after every attempt, whether or not it succeeded, until rows
			// are selected again.
			this.deleteButton.Enabled = false;
		}
	}
}
