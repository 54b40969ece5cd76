/*
 * Builds a settings panel whose check boxes, combo box and radio buttons take their starting state
 * from the session's CCSettings and write each change straight back to it. initialize must run
 * once after construction: it sizes the panel, then creates, positions and seeds each control from
 * settings, attaches the handlers and adds the controls to the panel. The enable helpers tie
 * dependent controls to their parents. The rule override box is usable only while one of the three
 * cookie-type rules is checked. The expiration combo and its override box are usable only while
 * the expiration rule is checked. Disabling a dependent box also clears it, which resets its
 * setting through its handler.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using CCCore;

namespace Display.FilterRules
{
	/// <summary>
	/// Settings panel with the rules for filtering cookies not found in the filter lists.
	/// </summary>
	public class RulesGroup : ProgramGroup
	{
		#region ******************** CONTROLS ********************

		/// <summary>
		/// These initializers are replaced in initialize. The enable helpers read these fields, so
		/// initialize creates the controls in an order where each helper's inputs already hold
		/// their settings.
		/// </summary>
		CheckBox adBox = new CheckBox();
		CheckBox siteBox = new CheckBox();
		CheckBox commerceBox = new CheckBox();
		GroupBox dividerLine2 = new GroupBox();
		CheckBox expireBox = new CheckBox();
		ComboBox expireComboBox = new ComboBox();
		CheckBox overrideBox = new CheckBox();
		CheckBox expireOverrideBox = new CheckBox();
		GroupBox dividerLine3 = new GroupBox();
		Label unknownLabel = new Label();
		RadioButton acceptRadio = new RadioButton();
		RadioButton rejectRadio = new RadioButton();
		RadioButton promptRadio = new RadioButton();
        RadioButton acceptSessionRadio = new RadioButton();

		#endregion ******************** CONTROLS ********************

		#region ******************** CONSTRUCTORS ********************

		public RulesGroup(Session s) : base(s)
		{ }

		#endregion ******************** CONSTRUCTORS ********************

		/// <summary>
		/// One time initialization
		/// </summary>
		public override void initialize(Size size)
		{
			CCSettings settings = session.Settings;
			// Size is set before any layout so that this.Width, used for the column widths below,
			// equals size.Width. For example, with size.Width - RIGHT_PAD = 400, each half-width
			// box is 200 wide and the second column starts at x = 208.
			this.Size = size;

			createPanelHeader("How to Control Unlisted Cookies", 
				"If Cookie Crusher encounters a cookie not found in either your accept or reject list, the "+
				"program will filter the unknown cookie based on the rules below.");

			#region ******************** CONTROL INITIALIZATION ********************

			#region ********** ROW 1 **********
			adBox = new CheckBox();
			adBox.Text = "Reject an Internet advertisement cookie";
			adBox.Location = new Point(8, 83);
			adBox.FlatStyle = FlatStyle.Flat;
			adBox.Size = new Size((size.Width - RIGHT_PAD)/2, 16);
			adBox.Checked = settings.adCookie;
			adBox.CheckedChanged += new EventHandler(this.adBox_CheckedChanged);

			siteBox = new CheckBox();
			siteBox.Text = "Reject a site tracking cookie";
			siteBox.Location = new Point(adBox.Width + 8, 83);
			siteBox.FlatStyle = FlatStyle.Flat;
			siteBox.Size = new Size((this.Width - RIGHT_PAD)/2, 16);
			siteBox.Checked = settings.siteCookie;
			siteBox.CheckedChanged += new EventHandler(this.siteBox_CheckedChanged);
			#endregion

			#region ********** ROW 2 **********
			commerceBox = new CheckBox();
			commerceBox.Text = "Accept an e-commerce cookie";
			commerceBox.Location = new Point(8, 103);
			commerceBox.FlatStyle = FlatStyle.Flat;
			commerceBox.Size = new Size((this.Width - RIGHT_PAD)/2, 16);
			commerceBox.Checked = settings.ecommerceCookie;
			commerceBox.CheckedChanged += new EventHandler(this.commerceBox_CheckedChanged);

			overrideBox = new CheckBox();
			// No handler is attached to this box yet, so if enableOverride clears it here the
			// settings are not touched. The Checked assignment below then loads typeOverride
			// regardless.
			overrideBox.Enabled = enableOverride();
			overrideBox.Text = "Override the filter lists with these rules";
			overrideBox.Location = new Point(commerceBox.Width + 8, 103);
			overrideBox.FlatStyle = FlatStyle.Flat;
			overrideBox.Size = new Size((this.Width - RIGHT_PAD)/2, 16);
			overrideBox.Checked = settings.typeOverride;
			overrideBox.CheckedChanged += new EventHandler(this.overrideBox_CheckedChanged);
			#endregion

			dividerLine2 = new GroupBox();
			// Rows sit 20 pixels apart: the rule rows at 83 and 103, this divider at 123, the
			// expiration rows at 143 and 163, a second divider at 183, then the label and the
			// radio rows.
			printDivider(dividerLine2, 123);

			#region ******************** EXPIRATION FILTERING ********************

			expireBox = new CheckBox();
			expireBox.Text = "Accept a cookie that expires";
			expireBox.Location = new Point(8, 143);
			expireBox.FlatStyle = FlatStyle.Flat;
			expireBox.Width = (this.Width - RIGHT_PAD)/3;
			expireBox.Checked = settings.expireFilter;
			expireBox.CheckedChanged += new EventHandler(this.expireBox_CheckedChanged);

			expireOverrideBox = new CheckBox();
			expireOverrideBox.Enabled = enableExpirationInfo();
			expireOverrideBox.Text = "Override the filter lists with this rule";
			expireOverrideBox.Location = new Point(8, 163);
			expireOverrideBox.FlatStyle = FlatStyle.Flat;
			expireOverrideBox.Width = (this.Width - RIGHT_PAD);
			expireOverrideBox.Checked = settings.expireOverride;
			expireOverrideBox.CheckedChanged += new EventHandler(this.expireOverrideBox_CheckedChanged);

			// The item order defines the meaning of the stored expireIndex: 0 is the current
			// session and 5 is a month.
			string[] items = new String[] 
				{"within the current session", "within a day", "within three days", "within a week", 
					"within two weeks", "within a month"};
			expireComboBox = new ComboBox();
			// Unlike the call above, this one runs after expireOverrideBox has its handler, which
			// is what the comment in enableExpirationInfo relies on.
			expireComboBox.Enabled = enableExpirationInfo();
			expireComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
			expireComboBox.Items.AddRange(items);
			expireComboBox.Location = new Point(expireBox.Width+8, 143);
			expireComboBox.Size = new Size(160, 21);
			expireComboBox.BackColor = Color.White;
			// getExpireIndex has to yield 0 through 5 to match the six items.
			expireComboBox.SelectedIndex = getExpireIndex();
			expireComboBox.SelectedIndexChanged += new EventHandler(this.expireComboBox_SelectedIndexChanged);
			#endregion

			dividerLine3 = new GroupBox();
			printDivider(dividerLine3, 183);

			#region ******************** RADIO BUTTONS ********************

			unknownLabel = new Label();
			unknownLabel.Text = "If none of the selected rules apply to a cookie, "+
				"Cookie Crusher will...";
			unknownLabel.Location = new Point(0, 203);
			unknownLabel.Size = new Size(this.Width - RIGHT_PAD, 35);

			acceptRadio = new RadioButton();
			acceptRadio.Text = "accept the cookie";
			acceptRadio.Location = new Point(48, 223);
			acceptRadio.FlatStyle = FlatStyle.Flat;
			acceptRadio.Size = new Size(225, 16);
			acceptRadio.Checked = settings.acceptUnknown;
			acceptRadio.CheckedChanged += new EventHandler(this.acceptRadio_CheckedChanged);

            acceptSessionRadio = new RadioButton();
            acceptSessionRadio.Text = "accept the cookie as session-only";
            acceptSessionRadio.Location = new Point(48, 240);
            acceptSessionRadio.FlatStyle = FlatStyle.Flat;
            acceptSessionRadio.Size = new Size(225, 16);
            acceptSessionRadio.Checked = settings.acceptUnknownAsSessionOnly;
            acceptSessionRadio.CheckedChanged += new EventHandler(this.acceptSessionRadio_CheckedChanged);

			rejectRadio = new RadioButton();
			rejectRadio.Text = "reject the cookie";
			rejectRadio.Location = new Point(acceptRadio.Width+100, 240);
			rejectRadio.FlatStyle = FlatStyle.Flat;
			rejectRadio.Size = new Size((this.Width - RIGHT_PAD)/3, 16);
			rejectRadio.Checked = settings.rejectUnknown;
			rejectRadio.CheckedChanged += new EventHandler(this.rejectRadio_CheckedChanged);

			promptRadio = new RadioButton();
			promptRadio.Text = "prompt for confirmation";
			promptRadio.Location = new Point(acceptRadio.Width+100, 223);
			promptRadio.FlatStyle = FlatStyle.Flat;
			promptRadio.Size = new Size((this.Width - RIGHT_PAD)/3, 16);
			// Prompt is selected when settings mark none of the other three, so settings with all
			// three flags off still show a selection.
			promptRadio.Checked = !(acceptRadio.Checked || rejectRadio.Checked || acceptSessionRadio.Checked);
			promptRadio.CheckedChanged += new EventHandler(this.promptRadio_CheckedChanged);

			#endregion ******************** RADIO BUTTONS ********************

			#endregion ******************** CONTROL INITIALIZATION ********************

			// All four radio buttons get this panel as their parent, so WinForms keeps them
			// mutually exclusive. Checking one unchecks the previous one, both handlers fire, and
			// one setting becomes true while the other becomes false.
			this.Controls.AddRange(new System.Windows.Forms.Control[] 
				{this.panelTitle, this.panelText, this.panelDividerLine,
					// filter rules
					this.adBox, this.siteBox, this.commerceBox, this.overrideBox,
					// divider
					this.dividerLine2,
					// expiration info
					this.expireBox, this.expireComboBox, this.expireOverrideBox,
					// divider
					this.dividerLine3,
					// default format info
					this.unknownLabel, this.acceptRadio, this.rejectRadio, 
					this.promptRadio, this.acceptSessionRadio
				});

			// be sure the radio buttons stay on top of the panel
			for(int i = 0; i < showRadioButtons().Length; i++)
				showRadioButtons()[i].BringToFront();
		}

		/// <summary>
		/// Returns the radio buttons that must stay on top of the panel.
		/// </summary>
		public Control[] showRadioButtons()
		{
			// Builds a new array on each call, holding the accept, reject and prompt buttons.
			return new Control[] {this.acceptRadio, this.rejectRadio, this.promptRadio};
		}

		private int getExpireIndex()
		{
			// If reading expireIndex throws, the combo falls back to the first item, the
			// current-session choice.
			int index = 0;
			CCSettings settings = session.Settings;
			try { index = settings.expireIndex; }
			catch { index = 0; }
			return index;
		}

		private bool enableOverride()
		{
			// Returns whether the rule override box may be used. When all three cookie-type boxes
			// are unchecked it also clears overrideBox, and once that box's handler is attached
			// this writes typeOverride = false.
			if(adBox.Checked || siteBox.Checked || commerceBox.Checked)
				return true;
			else
			{
				overrideBox.Checked = false;
				return false;
			}
		}

		private bool enableExpirationInfo()
		{
			// Returns whether the expiration combo and its override box may be used; both follow
			// expireBox.
			if(expireBox.Checked)
				return true;
			else
			{
				// Clearing expireOverrideBox here also resets expireOverride through its handler once
				// initialisation is done.
				expireOverrideBox.Checked = false;
				return false;
			}
		}

		#region ******************** CONTROLS EVENT HANDLERS ********************

		private void adBox_CheckedChanged(object sender, EventArgs e)
		{
			// Enablement is recomputed before the setting is stored. Unchecking the last of the
			// three type boxes therefore clears typeOverride before adCookie is saved as false.
			this.overrideBox.Enabled = this.enableOverride();
			this.session.Settings.adCookie = this.adBox.Checked;
		}

		private void siteBox_CheckedChanged(object sender, EventArgs e)
		{
			// Same order as the ad handler: override enablement first, then the stored flag.
			this.overrideBox.Enabled = this.enableOverride();
			this.session.Settings.siteCookie = this.siteBox.Checked;
		}

		private void commerceBox_CheckedChanged(object sender, EventArgs e)
		{
			// Same order as the ad handler: override enablement first, then the stored flag.
			this.overrideBox.Enabled = this.enableOverride();
			this.session.Settings.ecommerceCookie = this.commerceBox.Checked;
		}

		private void overrideBox_CheckedChanged(object sender, EventArgs e)
		{ this.session.Settings.typeOverride = this.overrideBox.Checked; }

		private void expireBox_CheckedChanged(object sender, EventArgs e)
		{
			// Both dependents follow expireBox. The second call returns the same value and finds
			// the override box already cleared, so Checked does not change again and no second
			// change event is raised.
			this.expireOverrideBox.Enabled = this.enableExpirationInfo();
			this.expireComboBox.Enabled = this.enableExpirationInfo();
			this.session.Settings.expireFilter = this.expireBox.Checked;
		}

		private void expireOverrideBox_CheckedChanged(object sender, EventArgs e)
		{ this.session.Settings.expireOverride = this.expireOverrideBox.Checked; }

		private void rejectRadio_CheckedChanged(object sender, EventArgs e)
		{ this.session.Settings.rejectUnknown = this.rejectRadio.Checked; }

		private void acceptRadio_CheckedChanged(object sender, EventArgs e)
		{ this.session.Settings.acceptUnknown = this.acceptRadio.Checked; }

		private void acceptSessionRadio_CheckedChanged(object sender, EventArgs e)
		{ this.session.Settings.acceptUnknownAsSessionOnly = this.acceptSessionRadio.Checked; }

		/// <summary>
		/// initialize does not write promptUnknown. It sets the prompt button's state before this
		/// handler is attached, from the other three flags, so promptUnknown changes only when the
		/// user moves the selection.
		/// </summary>
		private void promptRadio_CheckedChanged(object sender, EventArgs e)
		{ this.session.Settings.promptUnknown = this.promptRadio.Checked; }

		private void expireComboBox_SelectedIndexChanged(object sender, EventArgs e)
		{ 
			CCSettings settings = this.session.Settings;
			// Stores the selected position, 0 to 5, in the order of the items array built in
			// initialize.
			settings.expireIndex = this.expireComboBox.SelectedIndex; 
		}
		#endregion ******************** CONTROLS EVENT HANDLERS ********************
	}
}
