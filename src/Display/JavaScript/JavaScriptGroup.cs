/*
 * Windows Forms panel for JavaScript cookie filtering. A checkbox and two radio buttons write
 * their state into session.Settings, and a two-column list counts how often each URL is reported.
 * The constructor only creates the controls. initialize(Size) lays them out and registers the
 * panel as a listener on session.JavascriptUris; after that, each list_Insert either raises the
 * count of an existing row or adds a new row with count 1, and updates both totals. Column widths
 * are loaded from settings once the headers exist and are saved back whenever the list loses
 * focus.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;
using Util.Collections;

using CCCore;
using Display;
using Display.Util;

namespace Display.JavaScript
{
	public class JavaScriptGroup : ProgramGroup, IListListener
	{
		/// <summary>
		/// Plain header texts. The active sort column gets " +" or " -" appended, and that marker
		/// is removed again when another column is chosen.
		/// </summary>
		private static string[] columnNames	= { "URL", "Count" };
		private const string ASCENDING_NAME_ADDITION   = " +";
		private const string DESCENDING_NAME_ADDITION  = " -";

		/// <summary>
		/// Sort direction remembered per column, so returning to a column keeps its last direction.
		/// Every column starts as false (ascending).
		/// </summary>
		private bool[] columnDescending;
		
		private CheckBox javaScriptEnabled;
		private RadioButton acceptRadioButton;
		private RadioButton rejectRadioButton;
		
		private Label theViewLabel;
		private ListView theView;
		private Label totalURLLabel;
		private Label totalCountLabel;
		private Button clearButton;
		
		private ListViewSortByColumn sorter;
		
		/// <summary>
		/// Counts every insert since the last clear, whereas Items.Count counts distinct URLs.
		/// Inserting a.com twice and b.com once shows Total URL: 2 and Total Count: 3.
		/// </summary>
		private int listview_count=0;

		public JavaScriptGroup(Session s) : base(s)
		{
          javaScriptEnabled		= new CheckBox();
		  acceptRadioButton		= new RadioButton();
		  rejectRadioButton		= new RadioButton();
		  
		  theViewLabel			= new Label();
		  theView				= new ListView();
		  totalURLLabel			= new Label();
		  totalCountLabel		= new Label();
		  
		  clearButton			= new Button();

		  columnDescending		= new bool[columnNames.Length];
		  
		  sorter				= new ListViewSortByColumn();
		  theView.ListViewItemSorter = sorter;
		}
		
		public override void initialize(Size size)
		{
		  this.Size = size;
		  
		  createPanelHeader("JavaScript Cookies",
		  	"If you use a JavaScript-enabled browser, cookies can come from this scripting language.  Cookie Crusher has the capability to handle these cookies using the program's filter lists.");
		
		//====================================================================================
		  CCSettings settings=session.Settings;
		  
		  javaScriptEnabled.Text="Enable JavaScript cookie filtering:";
		  javaScriptEnabled.Location=new Point(8, 83);
		  javaScriptEnabled.FlatStyle=FlatStyle.Flat;
		  javaScriptEnabled.Size=new Size(300, 16);
		  javaScriptEnabled.Checked=settings.JavaScriptFilter;
		  javaScriptEnabled.CheckedChanged+=new EventHandler(javaScriptEnabled_CheckedChanged);
		
		  acceptRadioButton.Text="accept cookies coming from unknown domains";
		  acceptRadioButton.Location=new Point(25, 103);
		  acceptRadioButton.FlatStyle=FlatStyle.Flat;
		  acceptRadioButton.Size=new Size(300, 16);
		  // Both radio buttons can only be changed while filtering is enabled.
		  acceptRadioButton.Enabled=javaScriptEnabled.Checked;
		  acceptRadioButton.Checked=settings.JavaScriptAccept;
		  acceptRadioButton.CheckedChanged+=new EventHandler(acceptRadioButton_CheckedChanged);
		
	      rejectRadioButton.Text="reject cookies coming from unknown domains";
		  rejectRadioButton.Location=new Point(25, 123);
		  rejectRadioButton.FlatStyle=FlatStyle.Flat;
		  rejectRadioButton.Size=new Size(300, 16);
		  rejectRadioButton.Enabled=javaScriptEnabled.Checked;
		  // Only accept has a handler. Checking reject unchecks accept through radio grouping, and
		  // accept's handler then stores false.
		  rejectRadioButton.Checked=!acceptRadioButton.Checked;
		
		//====================================================================================
		  theViewLabel.Text="The following URLs had JavaScript cookie code removed from their pages:";
		  theViewLabel.Location=new Point(8, 150);
		  theViewLabel.AutoSize = true;
		
		  theView.Size=new Size(500, 120);
		  theView.Location=new Point(8, 165);
		  theView.View=View.Details;
		  theView.GridLines=true;
		  theView.BorderStyle=BorderStyle.FixedSingle;
		  theView.FullRowSelect=true;
		  theView.LostFocus+=new EventHandler(theView_LostFocus);
		  theView.ColumnClick+=new ColumnClickEventHandler(theView_ColumnClick);
		  // The headers go on theView.Columns, which getColumnWidths reads straight after. A width
		  // of -2 sizes each column to its header.
		  ListView.ColumnHeaderCollection tempColumns=theView.Columns;
		  tempColumns.Add(columnNames[0], -2, HorizontalAlignment.Left);
		  tempColumns.Add(columnNames[1], -2, HorizontalAlignment.Left);
		  
		  columnDescending.Initialize();
		  getColumnWidths();
		  
		  totalURLLabel.Text="Total URL: 0";
		  totalURLLabel.Location=new Point(8, 287);
		  totalURLLabel.Width=150;
		  
		  totalCountLabel.Text="Total Count: 0";
		  totalCountLabel.Location=new Point(155, 287);
		  totalCountLabel.Width=150;
		
		//====================================================================================
		  clearButton.Text="Clear";
		  clearButton.Location=new Point(430, 290);
		  // Stays disabled until the first insert, and clearing disables it again.
		  clearButton.Enabled=false;
		  clearButton.BackColor=Color.White;
		  clearButton.FlatStyle=FlatStyle.Popup;
		  clearButton.Cursor=Cursors.Hand;
		  clearButton.Click+=new EventHandler(clearButton_Click);

		  session.JavascriptUris.AddListener(this);

		  Control[] toAdd = { panelTitle, panelText, panelDividerLine, 
								javaScriptEnabled, 
								acceptRadioButton,
								rejectRadioButton,
								theViewLabel, theView, totalURLLabel, totalCountLabel,
								clearButton 
		  					};
		  
		  this.Controls.AddRange(toAdd);
		}
		
		private void getColumnWidths()
		{
		  CCSettings settings=session.Settings;
		  
		  ListView.ColumnHeaderCollection col=theView.Columns;
		
		  // A stored width of 0 is replaced by 100 in the loop below.
		  col[0].Width=settings.JavaScriptURLWidth;
		  col[1].Width=settings.JavaScriptCountWidth;
		
		  for (int i=0; i<col.Count; i++)
		    if (col[i].Width==0) col[i].Width=100;
		}
		  
		private void setColumnWidths()
		{
		  CCSettings settings=session.Settings;
		  
		  ListView.ColumnHeaderCollection col=theView.Columns;
		
		  settings.JavaScriptURLWidth=col[0].Width;
		  settings.JavaScriptCountWidth=col[1].Width;
		}
		  
		private void theView_ColumnClick(object sender, ColumnClickEventArgs e)
		{
		  Cursor.Current=Cursors.WaitCursor;
		  
		  // Clicking the current column flips its direction. Clicking another column first
		  // restores the old header's plain text, then sorts by the new column in that column's
		  // remembered direction.
		  if (sorter.column==e.Column)
		  {
		    columnDescending[e.Column] = !columnDescending[e.Column];
		    sorter.descending=columnDescending[e.Column];
		    theView.Columns[e.Column].Text = columnNames[e.Column] + ((columnDescending[e.Column]) ? DESCENDING_NAME_ADDITION : ASCENDING_NAME_ADDITION);
		  }
		  else
		  {
		    theView.Columns[sorter.column].Text=columnNames[sorter.column];
		    sorter.column=e.Column;
		    sorter.descending=columnDescending[e.Column];
		    theView.Columns[e.Column].Text = columnNames[e.Column] + ((columnDescending[e.Column]) ? DESCENDING_NAME_ADDITION : ASCENDING_NAME_ADDITION);
		  }
		
		  theView.Sort();
		  Cursor.Current=Cursors.Default;
		}
		  
		private void theView_LostFocus(object sender, EventArgs e)
		{
		  setColumnWidths();
		}
		
		private void javaScriptEnabled_CheckedChanged(object sender, System.EventArgs e)
		{
		  session.Settings.JavaScriptFilter=javaScriptEnabled.Checked;
		  acceptRadioButton.Enabled=javaScriptEnabled.Checked;
		  rejectRadioButton.Enabled=javaScriptEnabled.Checked;
		}

		private void acceptRadioButton_CheckedChanged(object sender, System.EventArgs e)
		{
		  session.Settings.JavaScriptAccept=acceptRadioButton.Checked;
		}

		private void clearButton_Click(object sender, System.EventArgs e)
		{
		  // Clears the shared session list as well as the view, so the data and the display stay
		  // in step.
		  session.JavascriptUris.Clear();
		  theView.Items.Clear();
		  listview_count=0;
		
		  totalURLLabel.Text="Total URL: 0";
		  totalCountLabel.Text="Total Count: 0";
		  clearButton.Enabled=false;
		}

		//====================================
		//INTERFACE METHODS
		//====================================
		
		public void list_Insert(IList list, object o)
		{
			clearButton.Enabled=true;
			
			string uri = o.ToString();
			
			ListViewItem item = null;
			int count=1;
		    // Linear search for a row whose first cell matches the URL text exactly.
		    for (int i=0;  i<theView.Items.Count;  i++)
			if (theView.Items[i].SubItems[0].Text.Equals(uri))
			  {
				item=theView.Items[i];
				break;
			  }

			if (item!=null)
			  {
				// The count is stored only as cell text, so it is parsed back before being
				// increased.
				count=Convert.ToInt32(item.SubItems[1].Text);
				count++;
				item.SubItems[1].Text=count.ToString();
			  }
			else
			  {
				item = new ListViewItem(uri);
				item.SubItems.Add(count.ToString());
				theView.Items.Add(item);
			  }

			totalURLLabel.Text="Total URL: "+theView.Items.Count;
			totalCountLabel.Text="Total Count: "+(++listview_count);
		}
		
		public void list_Remove(IList list, object o)
		{
		}
	}
}
