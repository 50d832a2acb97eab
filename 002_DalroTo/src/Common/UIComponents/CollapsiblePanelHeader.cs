/*
 * A header bar for a collapsible panel: a gradient background panel holding a state glyph, an
 * optional extra glyph, bold and normal caption links, and a help glyph and help link, all created
 * in InitializeComponent and later found by name. Clicks on the background, the two left glyphs or
 * the caption links flip the collapsed state through HandleCollapse and raise Collapsed or
 * Expanded, while the help glyph or help link raises HelpClicked. Each child's Tag holds a bool
 * visibility flag that the Show and text properties set and UpdatePanelHeader reads to decide
 * which children appear, where they sit and how tall the header must be. Layout is redone on
 * resize, on property changes, and when painting finds that the system fonts have changed.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using DalroTo.Common.Native;

namespace DalroTo.Common.UIComponents
{
	internal class CollapsiblePanelHeader : System.Windows.Forms.UserControl
	{
		public delegate void PanelCollapsedEventHandler(object sender);
		public delegate void PanelExpandedEventHandler(object sender);
		public delegate void PanelHelpClickedEventHandler(object sender);

		public event PanelCollapsedEventHandler Collapsed;
		public event PanelExpandedEventHandler Expanded;
		public event PanelHelpClickedEventHandler HelpClicked;

		/// <summary>
		/// Starts false, which matches the expanded image the state glyph shows at start;
		/// HandleCollapse is the only method that flips it, and Collapse and Expand set it first.
		/// </summary>
		protected bool isCollapsed;
		protected bool isCollapseEnabled;
		/// <summary>
		/// Zero means the height follows the content; a positive value is used for vertical
		/// centring and becomes the height the header grows to.
		/// </summary>
		protected int preferredHeight;

		protected System.Drawing.Image imgCollapsed;
		protected System.Drawing.Image imgExpanded;
		protected System.Drawing.Image imgHelp;

		protected const uint VerticalSpacing = 3;	// spacing between glyphs
		protected const uint ControlPadding = 5;	// padding between controls
		protected const uint GlyphHeight = 16;
		protected const uint GlyphWidth = 16;
		protected const uint BaseMinHeight = 24;

		/// <summary>
		/// Children are looked up by these names through Controls[...], so each must equal the Name
		/// assigned in InitializeComponent or the casts in the properties get null.
		/// </summary>
		protected const string PanelName = "gradientPanel";
		protected const string PicStateName = "picStateGlyph";
		protected const string PicAddName = "picAdditionalGlyph";
		protected const string LblBoldName = "lblBoldCaption";
		protected const string LblNormalName = "lblNormalCaption";
		protected const string PicHelpName = "picHelpGlyph";
		protected const string LblHelpName = "lblHelp";

		protected void raise_Collapsed(object sender)
		{
			// Copying the delegate to a local first means a handler removed between the null check
			// and the call cannot leave a null to invoke.
			PanelCollapsedEventHandler handler = Collapsed;
			if (handler != null)
			{
				handler(sender);
			}
		}

		protected void raise_Expanded(object sender)
		{
			PanelExpandedEventHandler handler = Expanded;
			if (handler != null)
			{
				handler(sender);
			}
		}

		protected void raise_HelpClicked(object sender)
		{
			PanelHelpClickedEventHandler handler = HelpClicked;
			if (handler != null)
			{
				handler(sender);
			}
		}

		/// <summary>
		/// allows the gradientBackground to be switched on/off
		/// </summary>
		[DefaultValue(true)]
		public bool GradientEnabled
		{
			get
			{
				// The gradient panel is a direct child of this control, unlike the other children,
				// which GetControl finds inside the panel.
				GradientPanel gp = (GradientPanel)Controls[PanelName];
				return gp.GradientEnabled;
			}
			set
			{
				GradientPanel gp = (GradientPanel)Controls[PanelName];
				gp.GradientEnabled = value;
				Invalidate();
			}
		}

		/// <summary>
		/// allows the collapse state picture box to be disabled
		/// </summary>
		[DefaultValue(true)]
		public bool ShowStateGlyph
		{
			get
			{
				PictureBox pb = (PictureBox)GetControl(PicStateName);
				// Tag holds the visibility flag set in InitializeComponent or by the setter below;
				// UpdatePanelHeader reads the same flag to show or hide the glyph.
				return (bool)pb.Tag; // hack do not use this anymore
			}
			set
			{
				PictureBox pb = (PictureBox)GetControl(PicStateName);
				pb.Tag = value; // hack do not use this anymore
				UpdatePanelHeader();
			}
		}

		/// <summary>
		/// allows the additional glyph picture box to be disabled
		/// </summary>
		[DefaultValue(false)]
		public bool ShowAdditionalGlyph
		{
			get
			{
				PictureBox pb = (PictureBox)GetControl(PicAddName);
				return (bool)pb.Tag; // hack do not use this anymore
			}
			set
			{
				PictureBox pb = (PictureBox)GetControl(PicAddName);
				pb.Tag = value; // hack do not use this anymore
				UpdatePanelHeader();
			}
		}

		/// <summary>
		/// allows the additional glyph image to be changed :)
		/// </summary>
		public Image AdditionalGlyphImage
		{
			get
			{
				PictureBox pb = (PictureBox)GetControl(PicAddName);
				return pb.Image;
			}
			set
			{
				PictureBox pb = (PictureBox)GetControl(PicAddName);
				pb.Image = value;
			}
		}

		/// <summary>
		/// allows the text of the bold lable to be changed
		/// </summary>
		[DefaultValue("BoldCaptionText")]
		public string BoldText
		{
			get
			{
				LinkLabelHotKey ll = (LinkLabelHotKey)GetControl(LblBoldName);
				return ll.Text;
			}
			set
			{
				LinkLabelHotKey ll = (LinkLabelHotKey)GetControl(LblBoldName);
				ll.Text = value;
				// A null or empty caption sets the flag to false, so UpdatePanelHeader hides the
				// label and leaves no gap or padding for it.
				ll.Tag = !String.IsNullOrEmpty(value); // hack do not use this anymore
				UpdatePanelHeader();
			}
		}

		/// <summary>
		/// allows the text of the normal lable to be changed
		/// </summary>
		[DefaultValue("NormalCaptionText")]
		public string NormalText
		{
			get
			{
				LinkLabelHotKey ll = (LinkLabelHotKey)GetControl(LblNormalName);
				return ll.Text;
			}
			set
			{
				LinkLabelHotKey ll = (LinkLabelHotKey)GetControl(LblNormalName);
				ll.Text = value;
				ll.Tag = !String.IsNullOrEmpty(value); // hack do not use this anymore
				UpdatePanelHeader();
			}
		}

		/// <summary>
		/// allows the help glyph picture box to be disabled
		/// </summary>
		[DefaultValue(true)]
		public bool ShowHelpGlyph
		{
			get
			{
				PictureBox pb = (PictureBox)GetControl(PicHelpName);
				return (bool)pb.Tag; // hack do not use this anymore
			}
			set
			{
				PictureBox pb = (PictureBox)GetControl(PicHelpName);
				pb.Tag = value; // hack do not use this anymore
				UpdatePanelHeader();
			}
		}

		/// <summary>
		/// allows the help glyph image to be changed :)
		/// </summary>
		public Image HelpGlyphImage
		{
			get
			{
				PictureBox pb = (PictureBox)GetControl(PicHelpName);
				return pb.Image;
			}
			set
			{
				PictureBox pb = (PictureBox)GetControl(PicHelpName);
				pb.Image = value;
			}
		}

		/// <summary>
		/// allows the text of the help lable to be changed
		/// </summary>
		[DefaultValue("HelpText")]
		public string HelpText
		{
			get
			{
				LinkLabelHotKey ll = (LinkLabelHotKey)GetControl(LblHelpName);
				return ll.Text;
			}
			set
			{
				LinkLabelHotKey ll = (LinkLabelHotKey)GetControl(LblHelpName);
				ll.Text = value;
				ll.Tag = !String.IsNullOrEmpty(value); // hack do not use this anymore
				UpdatePanelHeader();
			}
		}

		public bool IsCollapsed
		{
			get
			{
				return isCollapsed;
			}
		}

		public uint PreferredHeight
		{
			get
			{
				return (uint)this.preferredHeight;
			}
			set
			{
				// Setting 0 returns to content-driven height; a positive value makes
				// UpdatePanelHeader raise the header to at least this height.
				this.preferredHeight = (int)value;
				this.UpdatePanelHeader();
			}
		}

		[DefaultValue(true)]
		public bool CollapseEnabled
		{
			get
			{
				return isCollapseEnabled;
			}
			set
			{
				// When enabled, the background and both left glyphs show a hand cursor and the
				// caption links stay in the tab order; when disabled, they show the default cursor
				// and drop out of tabbing. The help glyph and link are left alone, since help
				// clicks still work while collapsing is disabled.
				this.isCollapseEnabled = value;
				GradientPanel gp = (GradientPanel)Controls[PanelName];
				PictureBox pbState = (PictureBox)GetControl(PicStateName);
				PictureBox pbAdd = (PictureBox)GetControl(PicAddName);
				LinkLabelHotKey llBold = (LinkLabelHotKey)GetControl(LblBoldName);
				LinkLabelHotKey llNormal = (LinkLabelHotKey)GetControl(LblNormalName);
				this.Cursor =
					gp.Cursor =
					pbState.Cursor =
					pbAdd.Cursor = (!value) ? Cursors.Default : Cursors.Hand;
				llBold.AlternateCursor =
					llNormal.AlternateCursor = (value) ? null : Cursors.Default;
				llBold.TabStop = value;
				llNormal.TabStop = value;
			}
		}

		public CollapsiblePanelHeader()
		{
			// If InitializeComponent throws, for example because an image is missing from the
			// resources, success stays false and the finally block disposes the partly built
			// control before the exception leaves the constructor.
			bool success = false;
			try
			{
				this.isCollapsed = false;
				this.imgCollapsed = null;
				this.imgExpanded = null;
				this.imgHelp = null;
				this.preferredHeight = 0;
				this.isCollapseEnabled = true;
				this.InitializeComponent();

				success = true;
			}
			finally
			{
				if (!success)
				{
					base.Dispose(true);
				}
			}
		}

		/// <summary>
		/// collapse method to collapse the control from outside :)
		/// </summary>
		public void Collapse()
		{
			// HandleCollapse flips the state, so setting the opposite value first makes this call
			// always end collapsed and always raise Collapsed, even when already collapsed. With
			// collapsing disabled the state stays as it is.
			if (!this.isCollapseEnabled) return;
			isCollapsed = false; // not necessary to collapse from outside 
			HandleCollapse();
		}

		/// <summary>
		/// expand method to expand the control from outside :)
		/// </summary>
		public void Expand()
		{
			if (!this.isCollapseEnabled) return;
			// Marking the header collapsed first lets HandleCollapse flip it to expanded, so
			// Expanded is raised even when the header was already expanded.
			isCollapsed = true; // not necessary to expand from outside
			HandleCollapse();
		}

		/// <summary>
		/// Toggles the state, swaps the state glyph to the matching image, then raises the event
		/// for the new state; returns without any change while collapsing is disabled.
		/// </summary>
		protected void HandleCollapse()
		{
			if (!this.isCollapseEnabled) return;

			PictureBox pbState = (PictureBox)GetControl(PicStateName);

			if (isCollapsed)
			{
				isCollapsed = false;
				pbState.Image = imgExpanded;
				raise_Expanded(this);
			}
			else
			{
				isCollapsed = true;
				pbState.Image = imgCollapsed;
				raise_Collapsed(this);
			}
		}

		/// <summary>
		/// Loads the collapsed, expanded and help images from the assembly resources, throwing if
		/// any one is missing, then builds the children inside the gradient panel in left-to-right
		/// order. The positions and summed width computed here give only a first minimum size: each
		/// child's width plus 5 of padding, plus 5 more. The extra glyph starts hidden on top of
		/// the state glyph with its flag false. The final call to UpdatePanelHeader recomputes
		/// every position from the visibility flags.
		/// </summary>
		protected void InitializeComponent()
		{
			System.Reflection.Assembly tpResAssembly = System.Reflection.Assembly.GetExecutingAssembly();

			System.Resources.ResourceManager tpResManager = new System.Resources.ResourceManager("DalroTo.Common.UIComponents.Resources", tpResAssembly);
			if (tpResManager == null)
			{
				throw new System.Exception("Resource stream 'DalroTo.Common.UIComponents.Resources' not found.");
			}

			this.imgCollapsed = (Image)tpResManager.GetObject("CollapsedHorizontal");
			if (this.imgCollapsed == null)
			{
				throw new System.Exception("CollapsedHorizontal image not found in resource stream.");
			}
			this.imgExpanded = (Image)tpResManager.GetObject("ExpandedHorizontal");
			if (this.imgExpanded == null)
			{
				throw new System.Exception("ExpandedHorizontal image not found in resource stream.");
			}
			this.imgHelp = (Image)tpResManager.GetObject("Help");
			if (this.imgHelp == null)
			{
				throw new System.Exception("Help image not found in resource stream.");
			}


			GradientPanel gradientPanel = new GradientPanel();
			PictureBox picStateGlyph = new PictureBox();
			PictureBox picAddGlyph = new PictureBox();
			LinkLabelHotKey lblBold = new LinkLabelHotKey();
			LinkLabelHotKey lblNormal = new LinkLabelHotKey();
			PictureBox picHelp = new PictureBox();
			LinkLabelHotKey lblHelp = new LinkLabelHotKey();
			gradientPanel.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(picStateGlyph)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(picAddGlyph)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(picHelp)).BeginInit();
			SuspendLayout();
			//
			// gradientPanel
			//
			gradientPanel.Controls.Add(picStateGlyph);
			gradientPanel.Controls.Add(picAddGlyph);
			gradientPanel.Controls.Add(lblBold);
			gradientPanel.Controls.Add(lblNormal);
			gradientPanel.Controls.Add(picHelp);
			gradientPanel.Controls.Add(lblHelp);
			gradientPanel.Cursor = Cursors.Hand;
			gradientPanel.GradientEnabled = true;
			gradientPanel.Location = new System.Drawing.Point(0, 0);
			gradientPanel.Name = PanelName;
			gradientPanel.TabIndex = 0;
			gradientPanel.Click += new System.EventHandler(this.ChildControl_Click);

			//
			// picStateGlyph
			//
			UInt32 controlVerticalPosition = 0;
			UInt32 controlHorizontalPosition = 0;
			UInt32 curControlsHeight = GlyphHeight;
			UInt32 curControlsWidth = GlyphWidth;
			UInt32 contentMinWidth = 0;

			picStateGlyph.Name = PicStateName;
			picStateGlyph.BackColor = System.Drawing.Color.Transparent;
			picStateGlyph.Cursor = Cursors.Hand;
			picStateGlyph.Location = new System.Drawing.Point((int)ControlPadding, this.Height/2 - (int)(curControlsHeight/2));
			picStateGlyph.MaximumSize = new System.Drawing.Size((int)curControlsWidth, (int)curControlsHeight);
			picStateGlyph.MinimumSize = new System.Drawing.Size((int)curControlsWidth, (int)curControlsHeight);
			picStateGlyph.Size = new System.Drawing.Size((int)curControlsWidth, (int)curControlsHeight);
			picStateGlyph.TabStop = false;
			picStateGlyph.Image = imgExpanded;
			picStateGlyph.Click += new System.EventHandler(this.ChildControl_Click);
			picStateGlyph.Tag = true; // hack do not use this anymore

			contentMinWidth += curControlsWidth + ControlPadding;
			controlHorizontalPosition = (UInt32)(picStateGlyph.Left + picStateGlyph.Width + ControlPadding);

			//
			// picAddGlyph
			//
			picAddGlyph.Name = PicAddName;
			picAddGlyph.BackColor = System.Drawing.Color.Transparent;
			picAddGlyph.Cursor = Cursors.Hand;
			picAddGlyph.Location = new System.Drawing.Point(picStateGlyph.Left, picStateGlyph.Top);
			picAddGlyph.MaximumSize = new System.Drawing.Size((int)curControlsWidth, (int)curControlsHeight);
			picAddGlyph.MinimumSize = new System.Drawing.Size((int)curControlsWidth, (int)curControlsHeight);
			picAddGlyph.Size = new System.Drawing.Size((int)curControlsWidth, (int)curControlsHeight);
			picAddGlyph.TabStop = false;
			picAddGlyph.Image = null;
			picAddGlyph.Visible = false;
			picAddGlyph.Tag = false; // hack do not use this anymore
			picAddGlyph.Click += new System.EventHandler(this.ChildControl_Click);

			//
			// lblBold
			//
			lblBold.Name = LblBoldName;
			lblBold.ActiveLinkColor = System.Drawing.Color.Black;
			lblBold.BackColor = System.Drawing.Color.Transparent;
			lblBold.LinkColor = System.Drawing.Color.Black;
			lblBold.VisitedLinkColor = System.Drawing.Color.Black;
			lblBold.AutoSize = true;
			lblBold.Cursor = Cursors.Hand;
			lblBold.Font = System.Drawing.SystemFonts.CaptionFont;
			lblBold.LinkColor = System.Drawing.SystemColors.ControlText;
			lblBold.LinkBehavior = LinkBehavior.NeverUnderline;
			lblBold.Text = "BoldCaption";
			lblBold.Tag = true; // hack do not use this anymore
			lblBold.TabIndex = 1;
			lblBold.TabStop = true;
			lblBold.LinkClicked += new LinkLabelLinkClickedEventHandler(this.HotkeyLabel_LinkClicked);

			controlHorizontalPosition = (UInt32)(picAddGlyph.Left + picAddGlyph.Width + ControlPadding);
			lblBold.Location = new System.Drawing.Point((int)controlHorizontalPosition, this.Height/2 - lblBold.Height/2);
			contentMinWidth += (UInt32)(lblBold.Width + ControlPadding);

			//
			// lblNormal
			//
			lblNormal.Name = LblNormalName;
			lblNormal.ActiveLinkColor = System.Drawing.Color.Black;
			lblNormal.BackColor = System.Drawing.Color.Transparent;
			lblNormal.LinkColor = System.Drawing.Color.Black;
			lblNormal.VisitedLinkColor = System.Drawing.Color.Black;
			lblNormal.AutoSize = true;
			lblNormal.Cursor = Cursors.Hand;
			lblNormal.Font = System.Drawing.SystemFonts.MenuFont;
			lblNormal.LinkColor = System.Drawing.SystemColors.ControlText;
			lblNormal.LinkBehavior = LinkBehavior.NeverUnderline;
			lblNormal.Text = "NormalCaption";
			lblNormal.Tag = true; // hack do not use this anymore
			lblNormal.TabIndex = 2;
			lblNormal.TabStop = true;
			lblNormal.LinkClicked += new LinkLabelLinkClickedEventHandler(this.HotkeyLabel_LinkClicked);

			controlHorizontalPosition = (UInt32)(lblBold.Left + lblBold.Width + ControlPadding);
			lblNormal.Location = new System.Drawing.Point((int)controlHorizontalPosition, this.Height/2 - lblNormal.Height/2);
			contentMinWidth += (UInt32)(lblNormal.Width + ControlPadding);

			controlHorizontalPosition = (UInt32)(lblNormal.Left + lblNormal.Width + ControlPadding);

			//
			// picHelpGlyph
			//
			picHelp.Name = PicHelpName;
			picHelp.BackColor = System.Drawing.Color.Transparent;
			picHelp.Cursor = Cursors.Hand;
			picHelp.Location = new System.Drawing.Point((int)controlHorizontalPosition, picStateGlyph.Top);
			picHelp.MaximumSize = new System.Drawing.Size((int)curControlsWidth, (int)curControlsHeight);
			picHelp.MinimumSize = new System.Drawing.Size((int)curControlsWidth, (int)curControlsHeight);
			picHelp.Size = new System.Drawing.Size((int)curControlsWidth, (int)curControlsHeight);
			picHelp.TabStop = false;
			picHelp.Image = imgHelp;
			picHelp.Tag = true; // hack do not use this anymore
			picHelp.Click += new System.EventHandler(this.ChildControl_Click);

			contentMinWidth += (UInt32)(picHelp.Width + ControlPadding);

			//
			// lblHelp
			//
			lblHelp.Name = LblHelpName;
			lblHelp.ActiveLinkColor = System.Drawing.Color.Red;
			lblHelp.BackColor = System.Drawing.Color.Transparent;
			lblHelp.LinkColor = System.Drawing.Color.Blue;
			lblHelp.VisitedLinkColor = System.Drawing.Color.Blue;
			lblHelp.AutoSize = true;
			lblHelp.Cursor = Cursors.Hand;
			lblHelp.Font = System.Drawing.SystemFonts.MenuFont;
			lblHelp.LinkBehavior = LinkBehavior.HoverUnderline;
			lblHelp.Text = "HelpText";
			lblHelp.Tag = true; // hack do not use this anymore
			lblHelp.TabIndex = 2;
			lblHelp.TabStop = true;
			lblHelp.LinkClicked += new LinkLabelLinkClickedEventHandler(this.HotkeyLabel_LinkClicked);

			controlHorizontalPosition = (UInt32)(picHelp.Left + picHelp.Width + ControlPadding);
			lblHelp.Location = new System.Drawing.Point((int)controlHorizontalPosition, this.Height/2 - lblHelp.Height/2);
			contentMinWidth += (UInt32)(lblHelp.Width + ControlPadding);

			//
			// UC: CollapsiblePanelHeader
			//
			this.Name = "CollapsiblePanelHeader";
			this.Controls.Add(gradientPanel);
			Size minTotalPanelSize = new System.Drawing.Size((int)contentMinWidth+5, (int)BaseMinHeight);
			DoubleBuffered = true;
			Cursor = Cursors.Hand;
			MinimumSize = minTotalPanelSize;
			this.Size = minTotalPanelSize;
			gradientPanel.ResumeLayout(false);
			gradientPanel.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(picStateGlyph)).EndInit();
			((System.ComponentModel.ISupportInitialize)(picAddGlyph)).EndInit();
			((System.ComponentModel.ISupportInitialize)(picHelp)).EndInit();
			ResumeLayout(false);


			UpdatePanelHeader();
		}

		/// <summary>
		/// Returns null for a null or empty name; otherwise searches the gradient panel's children,
		/// not this control's.
		/// </summary>
		protected object GetControl(string controlName)
		{
			if (string.IsNullOrEmpty(controlName))
				return null;

			GradientPanel gp = (GradientPanel)Controls[PanelName];
			return gp.Controls[controlName];
		}

		protected override void OnResize(EventArgs e)
		{
			base.OnResize(e);

			// Re-running the layout keeps the help glyph and link aligned to the right edge as the
			// width changes.
			UpdatePanelHeader();
		}

		/// <summary>
		/// The height starts at BaseMinHeight, 24, and rises to the tallest visible child plus a
		/// margin of 6; for example, a 20-pixel label gives 26, while a 16-pixel glyph gives 22 and
		/// leaves 24. Visible left-group children are then placed from x = 0, each adding 5 of
		/// padding before its width, and the help items are aligned to the right edge.
		/// </summary>
		protected void UpdatePanelHeader()
		{
			UInt32 curWidth = 0;
			// BaseMinHeight is the floor of the computed height before DPI scaling.
			Size minSize = new Size(0, (int)BaseMinHeight);
			GradientPanel gradientPanel = (GradientPanel)Controls[PanelName];
			PictureBox picStateGlyph = (PictureBox)GetControl(PicStateName);
			PictureBox picAddGlyph = (PictureBox)GetControl(PicAddName);
			LinkLabelHotKey lblBold = (LinkLabelHotKey)GetControl(LblBoldName);
			LinkLabelHotKey lblNormal = (LinkLabelHotKey)GetControl(LblNormalName);
			PictureBox picHelp = (PictureBox)GetControl(PicHelpName);
			LinkLabelHotKey lblHelp = (LinkLabelHotKey)GetControl(LblHelpName);
			gradientPanel.Location = new Point(0, 0);
			gradientPanel.Size = this.Size;

			int textMargin = 6;
			if ((bool)picStateGlyph.Tag)
			{
				minSize.Height = Math.Max(minSize.Height, picStateGlyph.Height + textMargin);
			}
			if ((bool)picAddGlyph.Tag)
			{
				minSize.Height = Math.Max(minSize.Height, picAddGlyph.Height + textMargin);
			}
			if ((bool)lblBold.Tag)
			{
				minSize.Height = Math.Max(minSize.Height, lblBold.Height + textMargin);
			}
			if ((bool)lblNormal.Tag)
			{
				minSize.Height = Math.Max(minSize.Height, lblNormal.Height + textMargin);
			}

			if ((bool)picHelp.Tag)
			{
				minSize.Height = Math.Max(minSize.Height, picHelp.Height + textMargin);
			}
			if ((bool)lblHelp.Tag)
			{
				minSize.Height = Math.Max(minSize.Height, lblHelp.Height + textMargin);
			}

			int defaultDPI = 96;
			// Reads the vertical DPI from the desktop window's device context and releases the
			// context afterwards; if no context is returned, 96 is kept and no scaling happens.
			IntPtr hDC = User32.GetWindowDC(User32.GetDesktopWindow());
			if (hDC != IntPtr.Zero)
			{
				defaultDPI = Gdi32.GetDeviceCaps(hDC, Gdi32.LOGPIXELSY);
				User32.ReleaseDC(User32.GetDesktopWindow(), hDC);
			}

			if (defaultDPI != 96)
			{
				// The scaling uses integer arithmetic, so 26 at 120 DPI gives 26 * 120 / 96 = 32
				// after truncation.
				minSize.Height = minSize.Height * defaultDPI / 96;
			}

			if ((bool)picStateGlyph.Tag)
			{
				// A positive preferredHeight replaces the computed height as the band the glyph is
				// centred in.
				int curHeight = (preferredHeight <= 0) ? minSize.Height : preferredHeight;
				curWidth += ControlPadding;
				picStateGlyph.Visible = true;
				// The glyph is centred using GlyphHeight, not the control's actual height.
				picStateGlyph.Location = new Point((int)curWidth, curHeight/2 - (int)GlyphHeight/2);
				curWidth += (uint)picStateGlyph.Width;
			}
			else
			{
				picStateGlyph.Visible = false;
			}
			if ((bool)picAddGlyph.Tag)
			{
				int curHeight = (preferredHeight <= 0) ? minSize.Height : preferredHeight;
				curWidth += ControlPadding;
				picAddGlyph.Visible = true;
				picAddGlyph.Location = new Point((int)curWidth, curHeight/2 - (int)GlyphHeight/2);
				curWidth += (uint)picAddGlyph.Width;
			}
			else
			{
				picAddGlyph.Visible = false;
			}
			if ((bool)lblBold.Tag)
			{
				int curHeight = (preferredHeight <= 0) ? minSize.Height : preferredHeight;
				curWidth += ControlPadding;
				lblBold.Visible = true;
				lblBold.Location = new Point((int)curWidth, curHeight/2 - lblBold.Height/2);
				curWidth += (uint)lblBold.Width;
			}
			else
			{
				lblBold.Visible = false;
			}
			if ((bool)lblNormal.Tag)
			{
				int curHeight = (preferredHeight <= 0) ? minSize.Height : preferredHeight;
				curWidth += ControlPadding;
				lblNormal.Visible = true;
				lblNormal.Location = new Point((int)curWidth, curHeight/2 - lblNormal.Height/2);
				curWidth += (uint)lblNormal.Width;
			}
			else
			{
				lblNormal.Visible = false;
			}

			// This is the width reserved on the right for the visible help items, each counted as
			// its width plus 5.
			UInt32 curAdditionalWidth = 0;
			curAdditionalWidth += (uint)((lblHelp.Tag.Equals(true)) ? lblHelp.Width + ControlPadding : 0);
			curAdditionalWidth += (uint)((picHelp.Tag.Equals(true)) ? picHelp.Width + ControlPadding : 0);

			// The minimum width is the left group, plus the reserved help width, plus a trailing 5
			// of padding.
			minSize.Width = (int)(curWidth + curAdditionalWidth) + (int)ControlPadding;
			// For example, with Width 300, a 16-pixel help glyph and a 40-pixel help link, the
			// reserve is 21 + 45 = 66, so curWidth starts at 229. The glyph lands at 234 and the
			// link at 255, ending at 295, which is 5 short of the right edge.
			curWidth = (uint)(this.Width - ControlPadding) - curAdditionalWidth;

			if ((bool)picHelp.Tag)
			{
				int curHeight = (preferredHeight <= 0) ? minSize.Height : preferredHeight;
				curWidth += ControlPadding;
				picHelp.Visible = true;
				picHelp.Location = new Point((int)curWidth, curHeight/2 - picHelp.Height/2);
				curWidth += (uint)picHelp.Width;
			}
			else
			{
				picHelp.Visible = false;
			}
			if ((bool)lblHelp.Tag)
			{
				int curHeight = (preferredHeight <= 0) ? minSize.Height : preferredHeight;
				curWidth += ControlPadding;
				lblHelp.Visible = true;
				lblHelp.Location = new Point((int)curWidth, curHeight/2 - lblHelp.Height/2);
				curWidth += (uint)lblHelp.Width;
			}
			else
			{
				lblHelp.Visible = false;
			}

			MinimumSize = minSize;
			// With no preferred height, the header shrinks to the computed minimum. With a
			// preferred height, the header grows to it when shorter but is never shrunk to it when
			// taller.
			if (preferredHeight == 0)
			{
				if (this.Height > minSize.Height)
				{
					this.Height = minSize.Height;
				}
			}
			else
			{
				if (this.Height <= preferredHeight)
				{
					this.Height = preferredHeight;
				}
			}

			Invalidate();
		}

		protected void ChildControl_Click(object sender, EventArgs e)
		{
			// The help glyph raises HelpClicked; clicks on the background panel, the state glyph
			// or the extra glyph toggle the state.
			if (sender == GetControl(PicHelpName))
			{
				raise_HelpClicked(this);
			}
			else
			{
				HandleCollapse();
			}
		}

		protected void HotkeyLabel_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
		{
			// The help link raises HelpClicked; the bold and normal caption links toggle the
			// state.
			if (sender == GetControl(LblHelpName))
			{
				raise_HelpClicked(this);
			}
			else
			{
				HandleCollapse();
			}
		}


		/// <summary>
		/// Each paint resets the caption fonts and colours to the current system values, so they
		/// follow system setting changes. Only a font change triggers a relayout, because it can
		/// alter label sizes, while a colour change cannot.
		/// </summary>
		protected override void OnPaint(System.Windows.Forms.PaintEventArgs e)
		{
			base.OnPaint(e);
			bool doUpdate = false;
			LinkLabelHotKey lblBold = (LinkLabelHotKey)GetControl(LblBoldName);
			LinkLabelHotKey lblNormal = (LinkLabelHotKey)GetControl(LblNormalName);
			LinkLabelHotKey lblHelp = (LinkLabelHotKey)GetControl(LblHelpName);
			if (!lblBold.Font.Equals(SystemFonts.CaptionFont))
			{
				lblBold.Font = SystemFonts.CaptionFont;
				doUpdate = true;
			}
			if (lblBold.LinkColor != SystemColors.ControlText)
			{
				lblBold.LinkColor = SystemColors.ControlText;
			}
			if (!lblNormal.Font.Equals(SystemFonts.MenuFont))
			{
				lblNormal.Font = SystemFonts.MenuFont;
				doUpdate = true;
			}
			if (lblNormal.LinkColor != SystemColors.ControlText)
			{
				lblNormal.LinkColor = SystemColors.ControlText;
			}
			if (!lblHelp.Font.Equals(SystemFonts.MenuFont))
			{
				lblHelp.Font = SystemFonts.MenuFont;
				doUpdate = true;
			}
			if (doUpdate)
			{
				UpdatePanelHeader();
			}
		}
	}
}
