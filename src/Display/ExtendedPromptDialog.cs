using System;
using System.Drawing;
using System.Windows.Forms;
using CCCore;
using Data;

namespace Display
{
	/// <summary>
	/// Asks the user what to do with cookies that no list or rule decided. It is shown on the main
	/// window's thread while the proxy thread that asks waits for the answer.
	/// </summary>
	public class ExtendedPromptDialog : Form
	{
		private static string[] columnNames = {"Domain", "Name", "Value", "Expires", "Classification", "Action"};
		private const int ACTION_COLUMN = 5;

		private Session session;
		private ListView theView;
		private ExtCookieAction[] actions;
		private bool answered;

		public ExtendedPromptDialog(ClassifiedCookie[] cookies, Session s)
		{
			session = s;
			actions = new ExtCookieAction[cookies.Length];
			Text = "Unknown Cookies";
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = false;
			MinimizeBox = false;
			StartPosition = FormStartPosition.CenterScreen;
			TopMost = true;
			ClientSize = new Size(560, 250);

			Label info = new Label();
			info.Text = "These cookies are not on your lists. Select cookies and choose what to do with them; closing this window rejects them all.";
			info.Location = new Point(8, 8);
			info.Size = new Size(544, 30);

			theView = new ListView();
			theView.View = View.Details;
			theView.FullRowSelect = true;
			theView.Location = new Point(8, 40);
			theView.Size = new Size(544, 165);
			foreach (string name in columnNames)
				theView.Columns.Add(name, 90, HorizontalAlignment.Left);
			for (int i = 0; i < cookies.Length; i++)
			{
				actions[i] = ExtCookieAction.REJECT;
				ListViewItem item = theView.Items.Add(cookies[i].getDomain());
				item.SubItems.AddRange(new string[] {cookies[i].getName(), cookies[i].getValue(),
					cookies[i].SessionOnly ? "Session" : cookies[i].getExpDate().ToString("yyyy/MM/dd"),
					cookies[i].getClassification().ToString(), actions[i].ToString()});
			}

			Controls.AddRange(new Control[] {info, theView,
				createButton("Accept", ExtCookieAction.ACCEPT, 8), createButton("Session Only", ExtCookieAction.SESSION_ONLY, 98),
				createButton("Reject", ExtCookieAction.REJECT, 188), createButton("OK", ExtCookieAction.NONE, 472)});
		}

		/// <summary>
		/// A button that sets the action of the selected cookies (of all when none is selected), or
		/// with NONE confirms the answers.
		/// </summary>
		private Button createButton(string text, ExtCookieAction action, int x)
		{
			Button button = new Button();
			button.Text = text;
			button.Location = new Point(x, 215);
			button.Width = 80;
			button.Click += delegate
			{
				if (action == ExtCookieAction.NONE)
				{
					answered = true;
					Close();
					return;
				}
				for (int i = 0; i < theView.Items.Count; i++)
				{
					if (theView.SelectedIndices.Count == 0 || theView.Items[i].Selected)
					{
						actions[i] = action;
						theView.Items[i].SubItems[ACTION_COLUMN].Text = action.ToString();
					}
				}
			};
			return button;
		}

		/// <summary>
		/// Shows the dialog and waits until it is closed.
		/// </summary>
		/// <returns>One action per cookie, in the order given: ACCEPT, SESSION_ONLY or REJECT</returns>
		public ExtCookieAction[] getResponse()
		{
			Form main = session.GUI;
			if (main != null && main.InvokeRequired)
				main.Invoke(new MethodInvoker(delegate { ShowDialog(); }));
			else
				ShowDialog();
			if (!answered)
			{
				for (int i = 0; i < actions.Length; i++)
					actions[i] = ExtCookieAction.REJECT;
			}
			return actions;
		}
	}
}
