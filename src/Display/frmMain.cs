using System;
using System.Drawing;
using System.Windows.Forms;
using CCCore;
using Data;
using Display.ConfigurationGroup;
using Display.FilterLists;
using Display.FilterRules;
using Display.JavaScript;
using Display.SessionSettings;
using Display.StoredCookies;

namespace Display
{
	/// <summary>
	/// The main window: a chooser beside the six panels, showing one panel at a time, and one tray
	/// icon per IconState.
	/// </summary>
	public class frmMain : Form
	{
		private static Size PANEL_SIZE = new Size(560, 325);
		private const int CHOOSER_WIDTH = 120;
		private const int PAD = 8;
		private static string[] PANEL_NAMES = {"Configuration", "Filter Lists", "Filter Rules", "JavaScript", "Session", "Stored Cookies"};

		private Session session;
		private ListBox chooser;
		private ProgramGroup[] panels;
		private NotifyIcon[] icons;
		private MenuItem disableMenuItem;

		public frmMain(Session s)
		{
			session = s;
			Text = session.Licensed ? Constants.LICENSED_TITLE : Constants.TRIAL_TITLE;
			// the trial stays in force: a copy that is neither licensed nor within it ends here
			if (!session.Licensed && session.UserManager.isBeyondTrialPeriod())
			{
				MessageBox.Show("The " + session.UserManager.TrialPeriod + "-day trial period is over.", Text, MessageBoxButtons.OK, MessageBoxIcon.Stop);
				session.Dispose();
			}
			BackColor = Constants.BACKGROUND_COLOR;
			ClientSize = new Size(CHOOSER_WIDTH + PANEL_SIZE.Width + 3 * PAD, PANEL_SIZE.Height + 2 * PAD);

			disableMenuItem = new MenuItem("&Disable Filtering", new EventHandler(disableMenuItem_Click));
			Menu = new MainMenu(new MenuItem[] {new MenuItem("&File", new MenuItem[] {disableMenuItem,
				new MenuItem("E&xit", new EventHandler(exitMenuItem_Click))})});
			// the saved size comes after the menu, which applies the ClientSize above again
			if (session.Settings.mainWidth > 0 && session.Settings.mainHeight > 0)
				Size = new Size(session.Settings.mainWidth, session.Settings.mainHeight);

			panels = new ProgramGroup[] {new ConfigGroup(session), new ListsGroup(session), new RulesGroup(session),
				new JavaScriptGroup(session), new SessionGroup(session), new CookiesGroup(session)};
			foreach (ProgramGroup panel in panels)
			{
				panel.initialize(PANEL_SIZE);
				panel.Location = new Point(CHOOSER_WIDTH + 2 * PAD, PAD);
				panel.Visible = false;
				Controls.Add(panel);
			}

			chooser = new ListBox();
			chooser.Location = new Point(PAD, PAD);
			chooser.Size = new Size(CHOOSER_WIDTH, PANEL_SIZE.Height);
			chooser.Items.AddRange(PANEL_NAMES);
			chooser.SelectedIndexChanged += new EventHandler(chooser_SelectedIndexChanged);
			Controls.Add(chooser);
			chooser.SelectedIndex = 0;

			icons = new NotifyIcon[Constants.ICON_STATE_SIZE];
			for (int i = 0; i < icons.Length; i++)
			{
				icons[i] = new NotifyIcon();
				// no art exists for the states: each icon is a blank placeholder
				icons[i].Icon = Icon.FromHandle(new Bitmap(16, 16).GetHicon());
				icons[i].Text = Text + " - " + (IconState)i;
			}
			changeIconState(IconState.DEFAULT);

			FormClosing += new FormClosingEventHandler(frmMain_FormClosing);
			FormClosed += new FormClosedEventHandler(frmMain_FormClosed);
		}

		/// <summary>
		/// Shows the tray icon of the state; safe to call from any thread.
		/// </summary>
		public void changeIconState(IconState state)
		{
			if (InvokeRequired)
			{
				BeginInvoke(new MethodInvoker(delegate { changeIconState(state); }));
				return;
			}
			for (int i = 0; i < icons.Length; i++)
				icons[i].Visible = (i == (int)state);
		}

		private void chooser_SelectedIndexChanged(object sender, EventArgs e)
		{
			for (int i = 0; i < panels.Length; i++)
				panels[i].Visible = (i == chooser.SelectedIndex);
		}

		private void disableMenuItem_Click(object sender, EventArgs e)
		{
			session.Settings.DisableFilter = !session.Settings.DisableFilter;
			disableMenuItem.Checked = session.Settings.DisableFilter;
			changeIconState(session.Settings.DisableFilter ? IconState.DISABLE : IconState.UP);
		}

		private void exitMenuItem_Click(object sender, EventArgs e)
		{
			Close();
		}

		private void frmMain_FormClosing(object sender, FormClosingEventArgs e)
		{
			session.Settings.mainWidth = Width;
			session.Settings.mainHeight = Height;
			foreach (NotifyIcon icon in icons)
				icon.Visible = false;
		}

		/// <summary>
		/// Session.Dispose saves the lists, restores the browsers' proxies and ends the process.
		/// </summary>
		private void frmMain_FormClosed(object sender, FormClosedEventArgs e)
		{
			session.Dispose();
		}
	}
}
