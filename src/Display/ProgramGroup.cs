/*
 * Base panel for the program's option screens. It builds a bold blue centered title, an info label
 * and a divider in a fixed layout at the top of the panel, and it offers helpers to place further
 * dividers. Subclasses implement initialize(Size) to build their own content.
 */
using System.Drawing;
using System.Windows.Forms;
using CCCore;
using Data;

namespace Display {
	/// <summary>
	/// a common superclass to lookup, block, and filter panels
	/// </summary>
	public abstract class ProgramGroup : Panel {
		
		protected static int TITLE_FONT = 12;
		protected static int RIGHT_PAD  = 20;
		protected static int DIVIDER_LENGTH = 33;
		
		protected Label panelTitle;
		protected Label panelText;
		protected GroupBox panelDividerLine;

		protected Session session;

		public ProgramGroup(Session s) : base() {
			panelText = new Label();
			panelTitle = new Label();
			panelDividerLine = new GroupBox();
			session = s;
		}

		public abstract void initialize(Size size);

		protected void createPanelHeader(string titleText, string infoText) {
      
			// set up important features of the title and info fields:
			panelTitle.Font = new Font("Arial",TITLE_FONT, 
				System.Drawing.FontStyle.Bold);
			panelTitle.Location = new Point(0, 0);
			// Widths come from the panel's current Width, so the panel must be sized before
			// createPanelHeader runs; resizing it later does not update them.
			panelTitle.Width = this.Width;
			panelTitle.TextAlign = ContentAlignment.MiddleCenter;
			panelTitle.Text = titleText;
			panelTitle.ForeColor = Constants.BLUE_COLOR;
							
			// Vertical layout: the title sits at 0, the text spans 28 to 63 (height 35), and the
			// divider sits at 63, so content below it should start past 71.
			panelText.Location = new Point(0, 28);
			panelText.Size = new Size(this.Width - RIGHT_PAD,35);
			panelText.Text = infoText;

			panelDividerLine.Size = new Size(this.Width - RIGHT_PAD,8);
			panelDividerLine.Location = new Point(0,63); 
			
			//add to this panel's collection

			this.Controls.AddRange( new Control[] { panelTitle,
				panelText,
				panelDividerLine } );

		}  // method createPanelHeader(...)

		protected void printDivider(GroupBox divider, int x, int y) {
      
			// Divider width is Width minus 90; the two-argument overload places the divider at x =
			// DIVIDER_LENGTH (33).
			divider.Size = new Size(this.Width - 90, 8);
			divider.Location = new Point(x, y);
		}

		protected void printDivider(GroupBox divider, int y) {
			printDivider(divider, DIVIDER_LENGTH, y);
		}
	}  // class ProgramGroup

} // namespace Display
