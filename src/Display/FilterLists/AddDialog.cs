/*
 * Lets the user enter a server and an optional cookie name and turns them into a CookieAddress,
 * which the caller reads with getResult after the form closes. OK builds the address and closes
 * the form, Cancel sets the result to null, and an invalid entry shows an error and leaves the
 * form open.
 */
using System;

using System.Resources;

using System.Windows.Forms;




using Data;

using Util;



namespace Display.FilterLists

{
	/// <summary>

	/// This dialog lets the user enter a cookie address (a server and an

	/// optional cookie name) to add to a filter list.

	/// </summary>

	public partial class AddDialog

	{



	#region attributes

		private Form    dialogBox;

		private Panel   panel;



		// header picture

		private PictureBox headerPicture;

		

		// server labels

		private Label   serverLabel;

		private TextBox serverTextBox;



		// cookie name (optional)

		private Label   cookieLabel;

		private TextBox cookieTextBox;



		// button labels

		private Button  okButton;

		private Button  cancelButton;

		private Button  helpButton;



		// the resulting address

		private CookieAddress address;

	#endregion

		

	#region methods

		public AddDialog(CookieAddress address)

		{

			this.address = address;

			initalize();

		}



		public AddDialog()

		{

			initalize();

		}





		/// <summary>
		/// Null after Cancel, the new address after a successful OK, otherwise whatever the
		/// constructor stored.
		/// </summary>
		public CookieAddress getResult()

		{

			return address;

		}



		private void okButton_Click(object sender, EventArgs e)

		{

			try

			{

				// An empty cookie name builds an address for the server alone.
				if (cookieTextBox.Text.Length>0)

					address = new CookieAddress(new HostName(serverTextBox.Text),cookieTextBox.Text);

				else

					address = new CookieAddress(new HostName(serverTextBox.Text));

				

				// Reached only if construction succeeded; on an exception the form stays open and
				// address keeps its previous value.
				dialogBox.Close();

			}

			catch

			{

				MessageBox.Show("You have entered an invalid address.  Please try " +

					"again, or click \"Cancel\" to not add anything to the list.",

					"Cookie Address Error",MessageBoxButtons.OK,MessageBoxIcon.Error);

			}

		}





		private void serverTextBox_TextChanged(object sender, EventArgs e)

		{

			if (serverTextBox.Text.Length>0)

				okButton.Enabled = true;

			else

				okButton.Enabled = false;

		}



		/// <summary>
		/// Only the server text decides whether OK is enabled, because the cookie name is optional.
		/// </summary>
		private void cookieTextBox_TextChanged(object sender, EventArgs e)

		{

			if (serverTextBox.Text.Length>0)

				okButton.Enabled = true;

			else

				okButton.Enabled = false;			

		}





		private void cancelButton_Click(object sender, EventArgs e)

		{

			address = null;

			dialogBox.Close();

		}



		private void helpButton_Click(object sender, EventArgs e)

		{

			Help.ShowHelp(dialogBox, Application.StartupPath+Constants.HELP_FILENAME, HelpNavigator.Topic, "filters_panel.htm");

		}

	#endregion

	}

}
