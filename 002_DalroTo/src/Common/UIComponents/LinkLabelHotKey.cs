using System.Windows.Forms;

namespace DalroTo.Common.UIComponents
{
	// HotKey-enabled LinkLabel.
	// Displays with the alternate cursor if one is set and the cursor lies over the label.
	// This is an exact replacement for System.Windows.Forms.LinkLabel
	internal class LinkLabelHotKey : LinkLabel
	{
		protected Cursor labelCursor;
		protected Cursor alternateCursor;

		public Cursor AlternateCursor
		{
			get
			{
				return alternateCursor;
			}
			set
			{
				alternateCursor = value;
				// A null value falls back to the saved label cursor rather than leaving the
				// previous alternate in place.
				OverrideCursor = alternateCursor == null ? labelCursor : alternateCursor;
			}
		}

		public LinkLabelHotKey()
		{
			this.UseMnemonic = true;
			this.LinkBehavior = LinkBehavior.HoverUnderline;

			// Assign label cursor and set the alternate cursor to none
			this.alternateCursor = null;
			// Remembered so that clearing AlternateCursor restores the cursor the label had when
			// constructed.
			this.labelCursor = this.Cursor;
		}

		// Set focus when activation Hotkey is hit
		protected override bool ProcessMnemonic(char charCode)
		{
			// If (this Control is Selectable && is a mnemonic
			if (this.CanSelect && System.Windows.Forms.Control.IsMnemonic(charCode, this.Text))
			{
				// Assumes at least one link exists; Links[0] is the whole text unless links were
				// edited.
				OnLinkClicked(new LinkLabelLinkClickedEventArgs(this.Links[0]));
				return true;
			}

			return false;
		}

		protected override void OnMouseMove(MouseEventArgs e)
		{
			base.OnMouseMove(e);
			// Reapplied on every move because the base LinkLabel resets OverrideCursor while
			// hovering links.
			if (this.alternateCursor != null)
			{
				// Set label cursor to the alternate cursor
				this.OverrideCursor = this.alternateCursor;
			}
		}
	}
}
