using System;
using System.Windows.Forms;
using System.Drawing;

namespace DalroTo.Common.UIComponents
{
	/// <summary>
	/// Represents a framework-provided user control
	/// </summary>
	/// <remarks>This control is used as part
	/// of the <see cref="TaskItemList"/> implementation. 
	/// In conjunction with <see cref="CollapsiblePanel"/>,
	/// this implements VB-like Task Lists.</remarks>
	internal class TaskItem : UserControl
	{
		/// <summary>
		/// Represents the method that will handle clicking on a <see cref="TaskItem"/>
		/// </summary>
		/// <param name="sender">The sender of the event</param>
		public delegate void TaskItemClickedEventHandler(object sender);
		/// <summary>
		/// Represents the method that will handle clicking on a <see cref="TaskItem"/>
		/// </summary>
		public event TaskItemClickedEventHandler TaskClicked;

		protected System.Windows.Forms.PictureBox picImage;
		protected LinkLabelHotKey lblTask;

		/// <summary>
		/// Returns or sets the TaskItem's image.
		/// </summary>
		/// <value>An image to show next to the TaskItem text.
		/// The actual value may be <c>null</c>, in which case no
		/// image is displayed. Other than for the
		/// <see cref="TaskText"/> property, there is no way
		/// to explicitly hide the image.
		/// </value>
		public Image TaskImage
		{
			get
			{
				return picImage.Image;
			}
			set
			{
				// Hidden when null, and the label moves left into the image slot so no empty gap
				// is shown.
				picImage.Visible = value != null;
				picImage.Image = value;
				if (value == null)
				{
					lblTask.Left = picImage.Left;
				}
				else
				{
					// Keeps ControlPaddingWidth pixels between the image and the label.
					lblTask.Left = picImage.Left + picImage.Width + (int)ControlPaddingWidth;
				}
				UpdateMinSize();
			}
		}

		/// <summary>
		/// Returns or sets the TaskItem's text
		/// </summary>
		/// <value>The text to display within the
		/// Task Item. The actual value may be
		/// <c>null</c>, in which case no text
		/// is shown.</value>
		/// <remarks>The actual text is displayed
		/// as a Link Label, so there's "hot-key"
		/// support (use the default
		/// ampersand to designate one) and
		/// hovering support build in.</remarks>
		public String TaskText
		{
			get
			{
				return lblTask.Text;
			}
			set
			{
				// Null and empty are stored as String.Empty and hide the label, so UpdateMinSize
				// leaves out its width.
				lblTask.Visible = !String.IsNullOrEmpty(value);
				lblTask.Text = String.IsNullOrEmpty(value) ? String.Empty : value;
				UpdateMinSize();
			}
		}

		/// <summary>
		/// Standard initialization for this control
		/// </summary>
		public TaskItem()
		{
			InitializeComponent();
			UpdateMinSize();
		}

		/// <summary>
		/// Resets the user interface internals (fonts etc)
		/// </summary>
		public void UpdateUI()
		{
			// The label uses AutoSize, so changing the font resizes it before UpdateMinSize
			// measures it.
			lblTask.Font = SystemFonts.MenuFont;
			UpdateMinSize();
		}

		protected void InitializeComponent()
		{
			this.lblTask = new LinkLabelHotKey();
			this.picImage = new System.Windows.Forms.PictureBox();
			((System.ComponentModel.ISupportInitialize)(this.picImage)).BeginInit();
			this.SuspendLayout();
			// 
			// picImage
			// 
			this.picImage.Location = new System.Drawing.Point(5, 3);
			this.picImage.Name = "picImage";
			this.picImage.MaximumSize = new System.Drawing.Size(16, 16);
			this.picImage.MinimumSize = new System.Drawing.Size(16, 16);
			this.picImage.Size = new System.Drawing.Size(16, 16);
			this.picImage.TabStop = false;
			this.picImage.Click += new System.EventHandler(this.PicImage_Click);
			// 
			// lblTask
			// 
			this.lblTask.ActiveLinkColor = System.Drawing.Color.Red;
			this.lblTask.AutoSize = true;
			this.lblTask.Cursor = System.Windows.Forms.Cursors.Hand;
			this.lblTask.Location = picImage.Location;
			this.lblTask.Name = "lblTask";
			this.lblTask.Size = new System.Drawing.Size(31, 13);
			this.lblTask.TabIndex = 1;
			this.lblTask.TabStop = true;
			this.lblTask.Text = "Task";
			this.lblTask.VisitedLinkColor = System.Drawing.Color.Blue;
			this.lblTask.Font = System.Drawing.SystemFonts.MenuFont;
			this.lblTask.LinkBehavior = LinkBehavior.HoverUnderline;
			this.lblTask.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.LblTask_LinkClicked);
			// 
			// TaskItem
			// 
			this.Controls.Add(this.picImage);
			this.Controls.Add(this.lblTask);
			this.Name = "TaskItem";
			this.Cursor = System.Windows.Forms.Cursors.Hand;
			this.BackColor = Color.Transparent;
			this.DoubleBuffered = true;
			((System.ComponentModel.ISupportInitialize)(this.picImage)).EndInit();
			this.ResumeLayout(false);
		}

		// Layout specifications
		protected static UInt32 LeftSpacingWidth;
		protected static UInt32 ControlPaddingWidth;
		protected static UInt32 TopSpacingHeight;

		static TaskItem()
		{
			TopSpacingHeight = 3;
			ControlPaddingWidth = 5;
			LeftSpacingWidth = 5;
		}

		/// <summary>
		/// Adjusts the size of this control according to the Sub-controls width
		/// and height
		/// </summary>
		/// <remarks>This function is called each time
		/// something changes in the user interface.</remarks>
		protected void UpdateMinSize()
		{
			Size tmpSize = new Size();
			tmpSize.Height = Math.Max(lblTask.Height, picImage.Height);
			// The padding is applied above and below. For example, a 13px label beside a 16px
			// image gives 16 + 2*3 = 22.
			tmpSize.Height += 2 * (Int32) TopSpacingHeight;
			// Width starts with the left margin. For example, with an image and a 31px label: 5 +
			// 16 + 5 + 31 + 5 = 62.
			tmpSize.Width = (Int32) LeftSpacingWidth;

			// Add Width of the Image with padding
			if (picImage.Image != null)
			{
				tmpSize.Width += picImage.Width;
				tmpSize.Width += (Int32) ControlPaddingWidth;
			}

			// Add Width of LinkLabel with padding
			if (!String.IsNullOrEmpty(lblTask.Text))
			{
				tmpSize.Width += lblTask.Width;
				tmpSize.Width += (Int32) ControlPaddingWidth;
			}

			// MinimumSize is set before Size so the new size is not clamped by an older, larger
			// minimum.
			MinimumSize = tmpSize;
			Size = tmpSize;
		}

		/// <summary>
		/// Fires TaskClicked when picImage is clicked
		/// </summary>
		protected void PicImage_Click(object sender, EventArgs e)
		{
			if (TaskClicked != null)
			{
				TaskClicked(this);
			}
		}

		/// <summary>
		/// Fires TaskClicked when lblTask is clicked
		/// </summary>
		protected void LblTask_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
		{
			if (TaskClicked != null)
			{
				TaskClicked(this);
			}
		}

		/// <summary>
		/// Adjusts the controls when the size changed
		/// </summary>
		protected override void OnResize(EventArgs e)
		{
			base.OnResize(e);
			// Centres the image and the label vertically in the item whenever its height changes,
			// for example when the list enforces MinimumTaskHeight.
			picImage.Top = Height / 2 - picImage.Height / 2;
			lblTask.Top = Height / 2 - lblTask.Height / 2;
		}
	}
}
