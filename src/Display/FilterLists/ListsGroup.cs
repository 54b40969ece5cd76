/*
 * Shows the session's accept, session-only and reject cookie filter lists in three list boxes,
 * each with Add, Edit and Delete buttons, plus arrow buttons that send selected entries to another
 * list. Button handlers never touch the list boxes: they call the ExtFilterManager, and after
 * initialize the boxes change only when the manager calls filterLists_ItemAdded or
 * filterLists_ItemRemoved on this panel, which registers itself as a listener. Each entry is shown
 * as text from convertAddressToString and rebuilt into a CookieAddress with CookieAddress.parse
 * whenever a handler acts on it. initialize must run before anything else, since it creates every
 * control and loads the starting entries.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using CCCore;
using Data;
using Display;
using Display.FilterLists;
using FilterLists;
using FilterLists.Ext;
using Util;

namespace Display.FilterLists {
	/// <summary>
	/// The panel is both the view and the IExtListsListener the manager notifies, so list-box
	/// contents follow the manager's changes rather than the clicks themselves.
	/// </summary>
	public class ListsGroup : ProgramGroup, IExtListsListener {

		/// <summary>
		/// Used by all nine Add, Edit and Delete buttons; with left edges at 8, 90 and 173, the
		/// third button ends at 243, level with the right edge of the 235-wide list boxes that
		/// start at x 8.
		/// </summary>
		private const int BUTTON_WIDTH = 70;

		/// <summary>
		/// Splits host and cookie name in the text of a cookie-specific entry, so host H with
		/// cookie N shows as "H;N"; the handlers rebuild addresses from that text with
		/// CookieAddress.parse, so both sides must use the same form.
		/// </summary>
		private const char HOST_COOKIE_DIVIDER = ';';

		/**
		 * Text label associated with the acceptListBox.
		 */
		private Label acceptLabel;

		/**
		 * ListBox accept.
		 */
		private ListBox acceptListBox;

		/**
		 * Add to list button.
		 */
		private Button acceptAddButton;

		/**
		 * Edit a list entry.
		 */
		private Button acceptEditButton;

		/**
		 * Remove from list button.
		 */
		private Button acceptDeleteButton;

		/**
		 * Text label associated with the sessionOnlyListBox.
		 */
		private Label sessionLabel;

		/**
		 * ListBox of session-only domains.
		 */
		private ListBox sessionListBox;

		/**
		 * Add to session-only list button.
		 */
		private Button sessionAddButton;

		/**
		 * Edit session-only button.
		 */
		private Button sessionEditButton;

		/**
		 * Remove from session-only button.
		 */
		private Button sessionDeleteButton;

		/**
		 * Text Label associated with the rejectListBox.
		 */
		private Label rejectLabel;

		/**
		 * ListBox reject.
		 */
		private ListBox rejectListBox;

		/**
		 * Add to list button.
		 */
		private Button rejectAddButton;

		/**
		 * Edit button.
		 */
		private Button rejectEditButton;

		/**
		 * Remove from list button.
		 */
		private Button rejectDeleteButton;

		// arrow buttons
		// left arrow button is hittable if there is a selected item
		// in the reject or session-only lists

		private Button leftAcceptArrowButton;

		// right arrow button is hittable if there is a selected item
		// in the accept list

		private Button rightAcceptArrowButton;

		/// <summary>
		/// Sends the entries selected in rejectListBox to the session-only list; it is enabled by a
		/// selection change in rejectListBox.
		/// </summary>
		private Button leftSessionArrowButton;

		/// <summary>
		/// Sends the entries selected in sessionListBox to the reject list; it is enabled by a
		/// selection change in sessionListBox.
		/// </summary>
		private Button rightSessionArrowButton;

		/// <summary>
		/// Only hands the session to the base; every control field stays null until initialize
		/// runs, so no handler can be used before that.
		/// </summary>
		public ListsGroup(Session s)
			: base(s) {
		}

		/// <summary>
		/// Builds the accept column at the top left, the session-only column below it and the
		/// reject column on the right, then fills each box from getAccepts, getRejects and
		/// getSessionOnly before registering as a listener; later changes arrive only through the
		/// callbacks.
		/// </summary>
		public override void initialize(Size size) {
			base.Size = size;
			ExtFilterManager lm = session.FilterLists;
			createPanelHeader("Cookie Filter Lists", "Add servers to these lists to have Cookie Crusher automatically accept or reject cookies from specified sources.");
			acceptListBox = new ListBox();
			acceptLabel = new Label();
			acceptAddButton = new Button();
			acceptEditButton = new Button();
			acceptDeleteButton = new Button();

			// Accept Cookie List stuff
			// text
			acceptLabel.Text = "Accept with original expiration date from...";
			acceptLabel.AutoSize = true;
			acceptLabel.Location = new Point(8, 78);

			// listBox
			acceptListBox.Location = new Point(8, 93);
			acceptListBox.Size = new Size(235, 75);
			// MultiExtended lets Shift and Ctrl select several entries, which is why the Delete
			// and arrow handlers walk SelectedItems while Edit is enabled only when exactly one
			// entry is selected.
			acceptListBox.SelectionMode = SelectionMode.MultiExtended;
			// Sorted keeps entries alphabetical, so items added later by filterLists_ItemAdded
			// land in sorted position rather than at the end.
			acceptListBox.Sorted = true;
			acceptListBox.BorderStyle = BorderStyle.FixedSingle;
			acceptListBox.SelectedIndexChanged += new EventHandler(acceptListBox_SelectedIndexChanged);
			acceptListBox.KeyDown += new KeyEventHandler(acceptListBox_KeyDown);

			// add button
			acceptAddButton.Text = "Add";
			acceptAddButton.Location = new Point(8, 168);
			acceptAddButton.Width = BUTTON_WIDTH;
			acceptAddButton.BackColor = Color.White;
			acceptAddButton.FlatStyle = FlatStyle.Flat;
			acceptAddButton.Cursor = Cursors.Hand;
			acceptAddButton.Click += new EventHandler(acceptAddButton_Click);

			// edit button
			acceptEditButton.Text = "Edit";
			acceptEditButton.Location = new Point(90, 168);
			// Edit and Delete start disabled and are switched on by
			// acceptListBox_SelectedIndexChanged once the user selects something.
			acceptEditButton.Enabled = false;
			acceptEditButton.Width = BUTTON_WIDTH;
			acceptEditButton.BackColor = Color.White;
			acceptEditButton.FlatStyle = FlatStyle.Flat;
			acceptEditButton.Cursor = Cursors.Hand;
			acceptEditButton.Click += new EventHandler(acceptEditButton_Click);

			// remove button
			acceptDeleteButton.Text = "Delete";
			acceptDeleteButton.Enabled = false;
			acceptDeleteButton.Location = new Point(173, 168);
			acceptDeleteButton.Width = BUTTON_WIDTH;
			acceptDeleteButton.BackColor = Color.White;
			acceptDeleteButton.FlatStyle = FlatStyle.Flat;
			acceptDeleteButton.Cursor = Cursors.Hand;
			acceptDeleteButton.Click += new EventHandler(acceptDeleteButton_Click);

			// ------------------------------------------------------------
			// Session-only Cookie List stuff

			sessionListBox = new ListBox();
			sessionLabel = new Label();
			sessionAddButton = new Button();
			sessionEditButton = new Button();
			sessionDeleteButton = new Button();

			// text
			sessionLabel.Text = "Accept but make session-only from...";
			sessionLabel.Location = new Point(8, 200);
			sessionLabel.AutoSize = true;

			// listbox
			sessionListBox.Location = new Point(8, 215);
			// Same 75-pixel height as the accept box; this column starts at y 200, below the
			// accept buttons at y 168.
			sessionListBox.Size = new Size(235, 75);
			sessionListBox.SelectionMode = SelectionMode.MultiExtended;
			sessionListBox.Sorted = true;
			sessionListBox.BorderStyle = BorderStyle.FixedSingle;
			sessionListBox.SelectedIndexChanged += new EventHandler(sessionListBox_SelectedIndexChanged);
			sessionListBox.KeyDown += new KeyEventHandler(sessionListBox_KeyDown);

			// add button
			sessionAddButton.Text = "Add";
			sessionAddButton.Location = new Point(8, 290);
			sessionAddButton.Width = BUTTON_WIDTH;
			sessionAddButton.BackColor = Color.White;
			sessionAddButton.FlatStyle = FlatStyle.Flat;
			sessionAddButton.Cursor = Cursors.Hand;
			sessionAddButton.Click += new EventHandler(sessionAddButton_Click);

			// edit button
			sessionEditButton.Text = "Edit";
			sessionEditButton.Location = new Point(90, 290);
			sessionEditButton.Enabled = false;
			sessionEditButton.Width = BUTTON_WIDTH;
			sessionEditButton.BackColor = Color.White;
			sessionEditButton.FlatStyle = FlatStyle.Flat;
			sessionEditButton.Cursor = Cursors.Hand;
			sessionEditButton.Click += new EventHandler(sessionEditButton_Click);

			// remove button
			sessionDeleteButton.Text = "Delete";
			sessionDeleteButton.Enabled = false;
			sessionDeleteButton.Location = new Point(173, 290);
			sessionDeleteButton.Width = BUTTON_WIDTH;
			sessionDeleteButton.BackColor = Color.White;
			sessionDeleteButton.FlatStyle = FlatStyle.Flat;
			sessionDeleteButton.Cursor = Cursors.Hand;
			sessionDeleteButton.Click += new EventHandler(sessionDeleteButton_Click);

			// -------------------------------------------------
			// Reject Cookie List stuff
			rejectListBox = new ListBox();
			rejectLabel = new Label();
			rejectAddButton = new Button();
			rejectEditButton = new Button();
			rejectDeleteButton = new Button();

			// Reject Cookie List text
			rejectLabel.Text = "Reject cookies from...";
			rejectLabel.Location = new Point(303, 78);
			rejectLabel.AutoSize = true;

			// Reject Cookie List
			rejectListBox.Location = new Point(303, 93);
			// 196 pixels tall, so the reject box runs from y 93 to 289, spanning both left boxes,
			// and its buttons at y 290 share a row with the session-only buttons.
			rejectListBox.Size = new Size(235, 196);
			rejectListBox.SelectionMode = SelectionMode.MultiExtended;
			rejectListBox.Sorted = true;
			rejectListBox.BorderStyle = BorderStyle.FixedSingle;
			rejectListBox.SelectedIndexChanged += new EventHandler(rejectListBox_SelectedIndexChanged);
			rejectListBox.KeyDown += new KeyEventHandler(rejectListBox_KeyDown);

			// Reject Cookie List add button
			rejectAddButton.Text = "Add";
			rejectAddButton.Location = new Point(302, 290);
			rejectAddButton.Width = BUTTON_WIDTH;
			rejectAddButton.BackColor = Color.White;
			rejectAddButton.FlatStyle = FlatStyle.Flat;
			rejectAddButton.Cursor = Cursors.Hand;
			rejectAddButton.Click += new EventHandler(rejectAddButton_Click);

			// Reject Cookie List edit button
			rejectEditButton.Text = "Edit";
			rejectEditButton.Location = new Point(384, 290);
			rejectEditButton.Enabled = false;
			rejectEditButton.FlatStyle = FlatStyle.Flat;
			rejectEditButton.BackColor = Color.White;
			rejectEditButton.Cursor = Cursors.Hand;
			rejectEditButton.Width = BUTTON_WIDTH;
			rejectEditButton.Click += new EventHandler(rejectEditButton_Click);

			// Reject Cookie List remove button
			rejectDeleteButton.Text = "Delete";
			rejectDeleteButton.Enabled = false;
			rejectDeleteButton.Location = new Point(467, 290);
			rejectDeleteButton.BackColor = Color.White;
			rejectDeleteButton.FlatStyle = FlatStyle.Flat;
			rejectDeleteButton.Width = BUTTON_WIDTH;
			rejectDeleteButton.Cursor = Cursors.Hand;
			rejectDeleteButton.Click += new EventHandler(rejectDeleteButton_Click);

			// -------------------------------------------------------------
			// Load the current filter list entries into the list boxes, in the same text form
			// that filterLists_ItemAdded adds and filterLists_ItemRemoved removes

			CookieAddress[] accepts = lm.getAccepts();
			// ConvertAll produces the same text that convertAddressToString gives the callbacks,
			// so filterLists_ItemRemoved can later find these starting entries by string.
			acceptListBox.Items.AddRange(Array.ConvertAll(accepts, new Converter<CookieAddress, string>(convertAddressToString)));

			CookieAddress[] rejectAddresses = lm.getRejects();
			rejectListBox.Items.AddRange(Array.ConvertAll(rejectAddresses, new Converter<CookieAddress, string>(convertAddressToString)));

			CookieAddress[] sessionOnlyAddresses = lm.getSessionOnly();
			sessionListBox.Items.AddRange(Array.ConvertAll(sessionOnlyAddresses, new Converter<CookieAddress, string>(convertAddressToString)));

			// Add this object to the ExtFilterManager
			// so that the Observer Pattern can do the following:
			// When an address has been added/removed in ExtFilterManager,
			// it will call the appropriate callback function here.
			session.FilterLists.addListsListener(this);

			// -------------------------------------------------------------
			// Setup the arrow buttons
			rightAcceptArrowButton = new Button();
			leftAcceptArrowButton = new Button();
			rightSessionArrowButton = new Button();
			leftSessionArrowButton = new Button();

			// text
			rightAcceptArrowButton.Text = ">>>";
			// The arrow buttons sit at x 248, in the gap between the left boxes ending at 243 and
			// the reject box starting at 303; all four start disabled until a selection exists.
			rightAcceptArrowButton.Location = new Point(248, 100);
			rightAcceptArrowButton.Width = 50;
			rightAcceptArrowButton.Enabled = false;
			rightAcceptArrowButton.BackColor = Color.White;
			rightAcceptArrowButton.FlatStyle = FlatStyle.Flat;
			rightAcceptArrowButton.Cursor = Cursors.Hand;
			rightAcceptArrowButton.Click += new EventHandler(rightAcceptArrowButton_Click);

			leftAcceptArrowButton.Text = "<<<";
			leftAcceptArrowButton.Location = new Point(248, 130);
			leftAcceptArrowButton.Width = 50;
			leftAcceptArrowButton.Enabled = false;
			leftAcceptArrowButton.BackColor = Color.White;
			leftAcceptArrowButton.FlatStyle = FlatStyle.Flat;
			leftAcceptArrowButton.Cursor = Cursors.Hand;
			leftAcceptArrowButton.Click += new EventHandler(leftAcceptArrowButton_Click);

			rightSessionArrowButton.Text = ">>>";
			rightSessionArrowButton.Location = new Point(248, 220);
			rightSessionArrowButton.Width = 50;
			rightSessionArrowButton.Enabled = false;
			rightSessionArrowButton.BackColor = Color.White;
			rightSessionArrowButton.FlatStyle = FlatStyle.Flat;
			rightSessionArrowButton.Cursor = Cursors.Hand;
			rightSessionArrowButton.Click += new EventHandler(rightSessionArrowButton_Click);

			leftSessionArrowButton.Text = "<<<";
			leftSessionArrowButton.Location = new Point(248, 250);
			leftSessionArrowButton.Width = 50;
			leftSessionArrowButton.Enabled = false;
			leftSessionArrowButton.BackColor = Color.White;
			leftSessionArrowButton.FlatStyle = FlatStyle.Flat;
			leftSessionArrowButton.Cursor = Cursors.Hand;
			leftSessionArrowButton.Click += new EventHandler(leftSessionArrowButton_Click);

			// Add controls onto the form
			Control[] controlArray = 
				new Control[]
				{ 
					panelTitle, 
					panelText, 
					panelDividerLine, 
					acceptLabel, 
					acceptListBox, 
					acceptAddButton, 
					acceptEditButton, 
					acceptDeleteButton, 
					sessionLabel, 
					sessionListBox, 
					sessionAddButton, 
					sessionEditButton, 
					sessionDeleteButton, 
					rejectLabel, 
					rejectListBox, 
					rejectAddButton, 
					rejectEditButton, 
					rejectDeleteButton ,
					rightAcceptArrowButton ,
					leftAcceptArrowButton ,
					leftSessionArrowButton ,
					rightSessionArrowButton };
			// None of the controls built above is shown until this single AddRange puts them, with
			// the header, on the panel.
			base.Controls.AddRange(controlArray);
		}

		/// <summary>
		/// Return String representation of an address for adding to a list
		/// </summary>
		private string convertAddressToString(CookieAddress address) {
			// Returns null for a null address; otherwise the host alone, or the host, the divider
			// and the cookie name when the address targets a single cookie.
			string str = null;
			if (address != null) {
				if (address.isCookieSpecific())
					str = address.getCookieHost().ToString() + HOST_COOKIE_DIVIDER +
						address.getCookieName();
				else
					str = address.getCookieHost().ToString();
			}
			return str;
		}

		/// <summary>
		/// Called as a result of the Observer Pattern.
		/// </summary>
		public void filterLists_ItemAdded(
			ExtFilterManager manager,
			CookieAddress ca,
			ExtCookieAction list) {
			// Routes the new entry by which list changed; an action other than ACCEPT, REJECT or
			// SESSION_ONLY adds nothing.
			if (list.Equals(ExtCookieAction.ACCEPT)) {
				acceptListBox.Items.Add(convertAddressToString(ca));
			} else if (list.Equals(ExtCookieAction.REJECT)) {
				rejectListBox.Items.Add(convertAddressToString(ca));
			} else if (list.Equals(ExtCookieAction.SESSION_ONLY)) {
				sessionListBox.Items.Add(convertAddressToString(ca));
			}
		}

		/// <summary>
		/// Called as a result of the Observer Pattern.
		/// </summary>
		public void filterLists_ItemRemoved(
			ExtFilterManager manager,
			CookieAddress ca,
			ExtCookieAction list) {
			// Items.Remove matches by string equality, so the text built here must equal the shown
			// entry; if no entry matches, the box is left unchanged.
			if (list.Equals(ExtCookieAction.ACCEPT)) {
				acceptListBox.Items.Remove(convertAddressToString(ca));
			} else if (list.Equals(ExtCookieAction.REJECT)) {
				rejectListBox.Items.Remove(convertAddressToString(ca));
			} else if (list.Equals(ExtCookieAction.SESSION_ONLY)) {
				sessionListBox.Items.Remove(convertAddressToString(ca));
			}
		}

		/// <summary>
		/// Does nothing; this panel reacts only to the per-item add and remove callbacks.
		/// </summary>
		public void filterLists_PriorToEmpty(ExtFilterManager manager) {
		}

		/// <summary>
		/// Adds through the manager rather than the list box, so the entry appears only when the
		/// manager calls filterLists_ItemAdded; a null dialog result adds nothing.
		/// </summary>
		private void acceptAddButton_Click(object sender, EventArgs e) {
			AddDialog add = new AddDialog();
			CookieAddress ci = add.getResult();

			if (ci != null) {
				session.FilterLists.addAccept(ci);
			}
		}

		/// <summary>
		/// Same steps as acceptAddButton_Click, sent to the reject list.
		/// </summary>
		private void rejectAddButton_Click(object sender, EventArgs e) {
			AddDialog add = new AddDialog();
			CookieAddress ci = add.getResult();

			if (ci != null) {
				session.FilterLists.addReject(ci);
			}
		}

		/// <summary>
		/// Same steps as acceptAddButton_Click, sent to the session-only list.
		/// </summary>
		private void sessionAddButton_Click(object sender, EventArgs e) {
			AddDialog add = new AddDialog();
			CookieAddress ci = add.getResult();

			if (ci != null) {
				session.FilterLists.addSessionOnly(ci);
			}
		}

		/// <summary>
		/// SelectedItem is expected because Edit is enabled only with exactly one selection; the
		/// shown text is parsed back into the old address and given to the dialog as its starting
		/// value.
		/// </summary>
		private void acceptEditButton_Click(object sender, EventArgs e) {
			CookieAddress old = CookieAddress.parse(acceptListBox.SelectedItem.ToString());
			AddDialog edit = new AddDialog(old);
			CookieAddress ci = edit.getResult();

			// take note that if the user escaped from their edit
			// then nothing should happen to the original list
			if (ci != null) {
				// Removing before adding means the box first loses the old text and then gains the
				// new one, so an unchanged result still ends with one entry.
				session.FilterLists.removeAccept(old);
				session.FilterLists.addAccept(ci);
			}
		}

		/// <summary>
		/// Same steps as acceptEditButton_Click, applied to the reject list.
		/// </summary>
		private void rejectEditButton_Click(object sender, EventArgs e) {
			CookieAddress old = CookieAddress.parse(rejectListBox.SelectedItem.ToString());
			AddDialog edit = new AddDialog(old);
			CookieAddress ci = edit.getResult();

			// take note that if the user escaped from their edit
			// then nothing should happen to the original list
			if (ci != null) {
				session.FilterLists.removeReject(old);
				session.FilterLists.addReject(ci);
			}
		}

		/// <summary>
		/// Same steps as acceptEditButton_Click, applied to the session-only list.
		/// </summary>
		private void sessionEditButton_Click(object sender, EventArgs e) {
			CookieAddress old = CookieAddress.parse(sessionListBox.SelectedItem.ToString());
			AddDialog edit = new AddDialog(old);
			CookieAddress ci = edit.getResult();

			// take note that if the user escaped from their edit
			// then nothing should happen to the original list
			if (ci != null) {
				session.FilterLists.removeSessionOnly(old);
				session.FilterLists.addSessionOnly(ci);
			}
		}

		/// <summary>
		/// The loop always reads items[0] and ends only when SelectedItems is empty, so it depends
		/// on adding to the reject list making the entry leave acceptListBox, as
		/// filterLists_ItemRemoved does for an ACCEPT removal; each pass then exposes the next
		/// selected entry.
		/// </summary>
		private void rightAcceptArrowButton_Click(object sender, EventArgs e) {
			ListBox.SelectedObjectCollection items = acceptListBox.SelectedItems;
			ExtFilterManager lm = session.FilterLists;

			while (items.Count > 0) {
				lm.addReject(CookieAddress.parse(items[0].ToString()));
			}

			// The selection is now gone, so the three accept-side buttons that act on it are
			// turned off.
			rightAcceptArrowButton.Enabled = false;
			acceptDeleteButton.Enabled = false;
			acceptEditButton.Enabled = false;
		}

		/// <summary>
		/// Same loop as rightAcceptArrowButton_Click, reading the reject selection and adding each
		/// entry to the accept list.
		/// </summary>
		private void leftAcceptArrowButton_Click(object sender, EventArgs e) {
			ListBox.SelectedObjectCollection items = rejectListBox.SelectedItems;
			ExtFilterManager lm = session.FilterLists;

			while (items.Count > 0) {
				lm.addAccept(CookieAddress.parse(items[0].ToString()));
			}

			// Both left arrows depend on the reject selection, so both are turned off along with
			// the reject Edit and Delete buttons.
			leftAcceptArrowButton.Enabled = false;
			leftSessionArrowButton.Enabled = false;
			rejectDeleteButton.Enabled = false;
			rejectEditButton.Enabled = false;
		}

		/// <summary>
		/// Same loop as rightAcceptArrowButton_Click, reading the session-only selection and adding
		/// each entry to the reject list.
		/// </summary>
		private void rightSessionArrowButton_Click(object sender, EventArgs e) {
			ListBox.SelectedObjectCollection items = sessionListBox.SelectedItems;
			ExtFilterManager lm = session.FilterLists;

			while (items.Count > 0) {
				lm.addReject(CookieAddress.parse(items[0].ToString()));
			}

			rightSessionArrowButton.Enabled = false;
			sessionDeleteButton.Enabled = false;
			sessionEditButton.Enabled = false;
		}

		/// <summary>
		/// Same loop as leftAcceptArrowButton_Click, but each selected reject entry is added to the
		/// session-only list.
		/// </summary>
		private void leftSessionArrowButton_Click(object sender, EventArgs e) {
			ListBox.SelectedObjectCollection items = rejectListBox.SelectedItems;
			ExtFilterManager lm = session.FilterLists;

			while (items.Count > 0) {
				lm.addSessionOnly(CookieAddress.parse(items[0].ToString()));
			}

			leftSessionArrowButton.Enabled = false;
			leftAcceptArrowButton.Enabled = false;
			rejectDeleteButton.Enabled = false;
			rejectEditButton.Enabled = false;
		}

		/// <summary>
		/// Any selection change turns on the arrow and Delete buttons; Edit needs exactly one
		/// selected entry, so selecting two leaves it off.
		/// </summary>
		private void acceptListBox_SelectedIndexChanged(Object sender, EventArgs e) {
			rightAcceptArrowButton.Enabled = true;
			acceptDeleteButton.Enabled = true;
			acceptEditButton.Enabled = (acceptListBox.SelectedItems.Count == 1);
		}

		/// <summary>
		/// The Delete key acts only while the Delete button is enabled, and passes nulls because
		/// the handler reads neither argument.
		/// </summary>
		private void acceptListBox_KeyDown(object source, KeyEventArgs e) {
			if (acceptDeleteButton.Enabled && e.KeyCode == Keys.Delete) {
				acceptDeleteButton_Click(null, null);
			}
		}

		/// <summary>
		/// A reject selection feeds both left arrows, so both are turned on together with Delete,
		/// and Edit only for a single selection.
		/// </summary>
		private void rejectListBox_SelectedIndexChanged(Object sender, EventArgs e) {
			leftAcceptArrowButton.Enabled = true;
			leftSessionArrowButton.Enabled = true;
			rejectDeleteButton.Enabled = true;
			rejectEditButton.Enabled = (rejectListBox.SelectedItems.Count == 1);
		}

		/// <summary>
		/// Same Delete-key rule as acceptListBox_KeyDown, for the reject box.
		/// </summary>
		private void rejectListBox_KeyDown(object source, KeyEventArgs e) {
			if (rejectDeleteButton.Enabled && e.KeyCode == Keys.Delete) {
				rejectDeleteButton_Click(null, null);
			}
		}

		/// <summary>
		/// Same enabling rule as acceptListBox_SelectedIndexChanged, for the session-only box and
		/// its right arrow.
		/// </summary>
		private void sessionListBox_SelectedIndexChanged(Object sender, EventArgs e) {
			rightSessionArrowButton.Enabled = true;
			sessionDeleteButton.Enabled = true;
			sessionEditButton.Enabled = (sessionListBox.SelectedItems.Count == 1);
		}

		/// <summary>
		/// Same Delete-key rule as acceptListBox_KeyDown, for the session-only box.
		/// </summary>
		private void sessionListBox_KeyDown(object source, KeyEventArgs e) {
			if (sessionDeleteButton.Enabled && e.KeyCode == Keys.Delete) {
				sessionDeleteButton_Click(null, null);
			}
		}

		/// <summary>
		/// Removes every selected entry through the manager, then turns off the buttons that need a
		/// selection.
		/// </summary>
		private void acceptDeleteButton_Click(object sender, EventArgs e) {
			// we have to clone because the .removeAccept()
			// call will modify the collection
			object[] selected = new object[acceptListBox.SelectedItems.Count];
			acceptListBox.SelectedItems.CopyTo(selected, 0);
			// With three entries selected, the copied array still holds all three while each
			// removal takes one out of the list box, so every one is parsed and removed once.
			for (int i = 0; i < selected.Length; ++i) {
				session.FilterLists.removeAccept(CookieAddress.parse(selected[i].ToString()));
			}
			rightAcceptArrowButton.Enabled = false;
			acceptDeleteButton.Enabled = false;
			acceptEditButton.Enabled = false;
		}

		/// <summary>
		/// Same steps as acceptDeleteButton_Click for the reject box, then turns off both left
		/// arrows that use its selection.
		/// </summary>
		private void rejectDeleteButton_Click(object sender, EventArgs e) {
			// we have to clone because the .removeReject()
			// call will modify the collection
			object[] selected = new object[rejectListBox.SelectedItems.Count];
			rejectListBox.SelectedItems.CopyTo(selected, 0);
			for (int i = 0; i < selected.Length; ++i) {
				session.FilterLists.removeReject(CookieAddress.parse(selected[i].ToString()));
			}
			leftAcceptArrowButton.Enabled = false;
			leftSessionArrowButton.Enabled = false;
			rejectDeleteButton.Enabled = false;
			rejectEditButton.Enabled = false;
		}

		/// <summary>
		/// Same steps as acceptDeleteButton_Click for the session-only box and its right arrow.
		/// </summary>
		private void sessionDeleteButton_Click(object sender, EventArgs e) {
			// we have to clone because the .removeSessionOnly()
			// call will modify the collection
			object[] selected = new object[sessionListBox.SelectedItems.Count];
			sessionListBox.SelectedItems.CopyTo(selected, 0);
			for (int i = 0; i < selected.Length; ++i) {
				session.FilterLists.removeSessionOnly(CookieAddress.parse(selected[i].ToString()));
			}
			rightSessionArrowButton.Enabled = false;
			sessionDeleteButton.Enabled = false;
			sessionEditButton.Enabled = false;
		}
	}
}
