/*
 * Builds the address dialog in code, placing a header strip, server and optional cookie text
 * boxes, and OK, Cancel and Help buttons on one panel that fills the form. The text boxes start
 * from the address field when it is set, and the change and click handlers are attached before the
 * form appears. The method ends by showing the form modally, so it returns only once the dialog
 * has closed.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Data;

namespace Display.FilterLists
{
	public partial class AddDialog
	{
		/// <summary>
		/// Builds the dialog, fills it in from address when there is one, and shows it until OK or
		/// Cancel closes it.
		/// </summary>
		private void initalize()
		{
			dialogBox = new Form();
			dialogBox.Text = "Cookie Address";
			dialogBox.FormBorderStyle = FormBorderStyle.FixedDialog;
			dialogBox.MaximizeBox = false;
			dialogBox.MinimizeBox = false;
			dialogBox.StartPosition = FormStartPosition.CenterParent;
			dialogBox.ClientSize = new Size(330, 150);

			panel = new Panel();
			panel.Dock = DockStyle.Fill;

			// no header art exists, so the picture is a blank placeholder
			headerPicture = new PictureBox();
			headerPicture.Location = new Point(0, 0);
			headerPicture.Size = new Size(330, 30);
			headerPicture.BackColor = Constants.BACKGROUND_COLOR;

			serverLabel = new Label();
			serverLabel.Text = "Server:";
			serverLabel.Location = new Point(8, 43);
			serverLabel.Width = 100;
			serverTextBox = new TextBox();
			serverTextBox.Location = new Point(110, 40);
			serverTextBox.Width = 210;
			// With no address the box starts empty; otherwise it shows the address's cookie host
			// as text.
			serverTextBox.Text = address == null ? "" : address.getCookieHost().ToString();
			serverTextBox.TextChanged += new EventHandler(serverTextBox_TextChanged);

			cookieLabel = new Label();
			cookieLabel.Text = "Cookie (optional):";
			cookieLabel.Location = new Point(8, 73);
			cookieLabel.Width = 100;
			cookieTextBox = new TextBox();
			cookieTextBox.Location = new Point(110, 70);
			cookieTextBox.Width = 210;
			// The cookie box is filled only for a cookie-specific address, so an address covering
			// a whole host leaves it blank.
			cookieTextBox.Text = (address == null || !address.isCookieSpecific()) ? "" : address.getCookieName();
			cookieTextBox.TextChanged += new EventHandler(cookieTextBox_TextChanged);

			okButton = new Button();
			okButton.Text = "OK";
			okButton.Location = new Point(80, 110);
			// OK starts enabled only when a server is already filled in, as when an existing
			// address is edited.
			okButton.Enabled = serverTextBox.Text.Length > 0;
			okButton.Click += new EventHandler(okButton_Click);
			cancelButton = new Button();
			cancelButton.Text = "Cancel";
			cancelButton.Location = new Point(165, 110);
			cancelButton.Click += new EventHandler(cancelButton_Click);
			helpButton = new Button();
			helpButton.Text = "Help";
			helpButton.Location = new Point(250, 110);
			helpButton.Click += new EventHandler(helpButton_Click);

			panel.Controls.AddRange(new Control[] {headerPicture, serverLabel, serverTextBox, cookieLabel, cookieTextBox, okButton, cancelButton, helpButton});
			dialogBox.Controls.Add(panel);
			// These let Enter press OK and Esc press Cancel.
			dialogBox.AcceptButton = okButton;
			dialogBox.CancelButton = cancelButton;
			// ShowDialog blocks here until the form closes, so initalize returns only after the
			// user has finished with it.
			dialogBox.ShowDialog();
		}
	}
}
