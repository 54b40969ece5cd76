/*
 * Shows a fixed-size modal question with a bold header, a reason text, the question itself and up
 * to two check boxes, and reports the answer. Yes records itself in the yes field and closes the
 * form; No closes it through its DialogResult and leaves yes false. getResponse shows the box and,
 * once it closes, reads that field and both check boxes.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Data;

namespace Display
{
	/// <summary>
	/// A modal yes/no question with up to two options to tick; a null option hides its box.
	/// </summary>
	public class frmYesNoBox : Form
	{
		private const int WIDTH = 400;
		private const int PAD = 8;

		private CheckBox option1Box, option2Box;
		/// <summary>
		/// Stays false unless Yes is clicked, so closing by the title bar or with Esc counts as No.
		/// </summary>
		private bool yes;

		public frmYesNoBox(string title, string header, string reason, string question, string option1, string option2)
		{
			Text = title;
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = false;
			MinimizeBox = false;
			StartPosition = FormStartPosition.CenterScreen;
			ClientSize = new Size(WIDTH, 230);

			Label headerLabel = new Label();
			headerLabel.Text = header;
			headerLabel.Font = new Font("Arial", 10, FontStyle.Bold);
			headerLabel.ForeColor = Constants.BLUE_COLOR;
			headerLabel.Location = new Point(PAD, PAD);
			headerLabel.Size = new Size(WIDTH - 2 * PAD, 20);

			Label reasonLabel = new Label();
			reasonLabel.Text = reason;
			reasonLabel.Location = new Point(PAD, 32);
			reasonLabel.Size = new Size(WIDTH - 2 * PAD, 80);

			Label questionLabel = new Label();
			questionLabel.Text = question;
			questionLabel.Location = new Point(PAD, 116);
			questionLabel.Size = new Size(WIDTH - 2 * PAD, 30);

			option1Box = createOption(option1, 146);
			option2Box = createOption(option2, 168);

			Button yesButton = new Button();
			yesButton.Text = "Yes";
			// The buttons sit on either side of the middle: with WIDTH 400, Yes starts at x 115
			// and No at x 210.
			yesButton.Location = new Point(WIDTH / 2 - 85, 195);
			yesButton.Click += new EventHandler(yesButton_Click);

			Button noButton = new Button();
			noButton.Text = "No";
			noButton.Location = new Point(WIDTH / 2 + 10, 195);
			// A DialogResult lets No close the modal form without a click handler.
			noButton.DialogResult = DialogResult.No;

			AcceptButton = yesButton;
			CancelButton = noButton;
			Controls.AddRange(new Control[] {headerLabel, reasonLabel, questionLabel, option1Box, option2Box, yesButton, noButton});
		}

		private CheckBox createOption(string text, int y)
		{
			CheckBox box = new CheckBox();
			box.Text = text;
			// A hidden box is never ticked, so getResponse reports false for an option that was
			// not given.
			box.Visible = (text != null);
			box.Location = new Point(PAD, y);
			box.Width = WIDTH - 2 * PAD;
			return box;
		}

		/// <summary>
		/// Shows the box until it is answered.
		/// </summary>
		/// <returns>{ Yes was pressed, option 1 ticked, option 2 ticked }</returns>
		public bool[] getResponse()
		{
			ShowDialog();
			return new bool[] {yes, option1Box.Checked, option2Box.Checked};
		}

		private void yesButton_Click(object sender, EventArgs e)
		{
			yes = true;
			Close();
		}
	}
}
