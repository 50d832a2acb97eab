using System;
using System.Windows.Forms;
using System.Drawing;

namespace DalroTo.Common.UIComponents
{
	// Represents a container for user controls.
	// This implements a gradient background (similar to ToolBox headers).
	// The gradient is switched on by default.
	internal class GradientPanel : System.Windows.Forms.Panel
	{
		protected Boolean gradientEnabled;

		// Returns or sets whether to paint the gradient background
		public Boolean GradientEnabled
		{
			get
			{
				return gradientEnabled;
			}
			set
			{
				gradientEnabled = value;
				Invalidate();
			}
		}

		public GradientPanel()
		{
			DoubleBuffered = true;
			gradientEnabled = true;
		}

		// Paint additional gradient background if enabled
		protected override void OnPaint(PaintEventArgs e)
		{
			// Runs the base paint first, so the gradient is drawn over it and fills the whole
			// client area.
			base.OnPaint(e);

			// Draw background if needed
			if (!gradientEnabled)
			{
				return;
			}

			Color endColour = SystemColors.ControlDark;
			Color startColour = SystemColors.Control;
			// Shades vertically from the system control colour at the top to its dark variant at
			// the bottom.
			Brush brush = new System.Drawing.Drawing2D.LinearGradientBrush(this.ClientRectangle, startColour, endColour, System.Drawing.Drawing2D.LinearGradientMode.Vertical);
			e.Graphics.FillRectangle(brush, this.ClientRectangle);
			// Disposed explicitly because a new GDI+ brush is created on every paint.
			brush.Dispose();
		}
	}
}
