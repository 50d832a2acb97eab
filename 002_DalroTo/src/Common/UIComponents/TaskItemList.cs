using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;

namespace DalroTo.Common.UIComponents
{
	/// <summary>
	/// Implements a vertically stackable list of <see cref="TaskItem">TaskItems</see>.
	/// </summary>
	internal class TaskItemList : UserControl
	{
		protected TaskItem mainTask;
		protected UInt32 preferredHeight;
		protected UInt32 minimumTaskHeight;
		protected Int32 customMinWidth;
		protected Font referenceFont;

		protected const UInt32 InitialWidth = 10;
		protected const UInt32 InitialHeight = 10;

		/// <summary>
		/// Returns the calculated preferredHeight.
		/// </summary>
		/// <seealso cref="PreferredHeight"/>
		public UInt32 PreferredHeight
		{
			get
			{
				return preferredHeight;
			}
		}

		/// <summary>
		/// Returns or sets the minimum height of a task item.
		/// </summary>
		public UInt32 MinimumTaskHeight
		{
			get
			{
				return minimumTaskHeight;
			}
			set
			{
				minimumTaskHeight = value;
				UpdateDimensions();
			}
		}

		/// <summary>
		/// Returns or sets whether one subtask is enabled.
		/// </summary>
		/// <remarks>Setting this property has effect only when the 
		/// TaskItemList contains more than one task.</remarks>
		/// <returns><c>True</c> if any subtask is enabled, <c>false</c> otherwise.</returns>
		public Boolean SubTasksEnabled
		{
			get
			{
				Boolean state = false;
				foreach (Control ctrl in this.Controls)
				{
					// Throws InvalidCastException if any child is not a TaskItem; every loop over
					// Controls here relies on that.
					TaskItem task = (TaskItem)ctrl;
					if (task != mainTask)
					{
						// OR over the subtasks: true if at least one is enabled, false when only
						// the main task exists.
						state |= task.Enabled;
					}
				}
				return state;
			}
			set
			{
				Boolean tristateTrue = true;
				foreach (Control ctrl in this.Controls)
				{
					TaskItem task = (TaskItem)ctrl;
					if (task != mainTask)
					{
						// If set to TRUE, use the enabled state
						// from the corresponding task.
						if (value == tristateTrue)
						{
							// Requires every non-main task's Tag to hold a CollapsiblePanel.Task;
							// a null Tag throws when reading Enabled.
							CollapsiblePanel.Task cTask = (CollapsiblePanel.Task) task.Tag;
							task.Enabled = cTask.Enabled;
						}
						else
						{
							task.Enabled = value;
						}
					}
				}
			}
		}

		/// <summary>
		/// Returns or sets a custom minimum width for this TaskItemList.
		/// </summary>
		/// <remarks>The actual minimum width of this TaskItemList is the 
		/// maximum of this customMinimumWidth and the width calculated
		/// from its child tasks. If a custom minimum width is set, set it
		/// to zero to enable auto-calculated minimum width again.</remarks>
		public Int32 CustomMinimumWidth
		{
			get
			{
				return customMinWidth;
			}
			set
			{
				// Values not above the width calculated from the tasks reset to zero, which means
				// use that width; the old custom width is cleared first so it is not compared.
				customMinWidth = 0;
				UpdateDimensions();
				if (value > MinimumSize.Width)
				{
					customMinWidth = value;
				}
				else
				{
					customMinWidth = 0;
				}
				UpdateDimensions();
			}
		}

		/// <summary>
		/// Initializes a new instance of the TaskItemList class.
		/// </summary>
		public TaskItemList()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Adds a single task item to this list.
		/// <see cref="TaskItemList.RemoveTaskItem">RemoveTaskItem()</see> can be
		/// used to remove a previously added task item.
		/// </summary>
		/// <param name="task">The TaskItem to add to this list</param>
		public void AddTaskItem(TaskItem task)
		{
			Int32 taskTop = 0;
			UInt32 tabIndex = 0;
			foreach (TaskItem taskItem in this.Controls)
			{
				// This does not necessarily work since top task(s)
				// can be hidden.
				// -> Show()/Hide() has to be called AFTER the control
				// is added to the TaskItemList.
				taskTop = Math.Max(taskTop, taskItem.Top + taskItem.Height);
				// Tab indices follow collection order, so the new task gets the next index after
				// all existing ones.
				taskItem.TabIndex = (Int32) tabIndex++;
			}

			/* +++ Critical section +++ */
			// We do not know how many individual changes
			// will be made to the collection here, so use
			// SuspendLayout() and ResumeLayout() to ensure
			// only a single layout change is made.
			// This optimizes performance and prevents from
			// flickering.
			SuspendLayout();
			// The control is added before Location and Visible are set; calling Show or Hide
			// before this point is lost when the task is added.
			this.Controls.Add(task);
			task.Location = new Point(0, taskTop);
			task.TabIndex = (Int32)tabIndex;
			task.TabStop = true;
			task.Visible = true;
			// The height is provisional; UpdateDimensions below sets the same value again and
			// restacks every task.
			task.Height = Math.Max(task.MinimumSize.Height, (Int32) minimumTaskHeight);
			ResumeLayout(false);

			// This sets main task to the FIRST task added. So
			// you need to add the main task first.
			if (mainTask == null)
			{
				// The first task added becomes the main task and is excluded from SubTasksEnabled.
				mainTask = task;
			}
			UpdateDimensions();
		}

		/// <summary>
		/// Removes a single task item from this list.
		/// </summary>
		/// <param name="task">The TaskItem to remove from the list</param>
		/// <remarks>Calling RemoveTaskItem with a task that
		/// was not previously added (using 
		/// <see cref="TaskItemList.AddTaskItem">AddTaskItem(TaskItem task)</see>)
		/// will have no effect. When the <see cref="TaskItem">Task Item</see>
		/// is successfully removed, UpdateDimensions() is called.</remarks>
		public void RemoveTaskItem(TaskItem task)
		{
			const Boolean FOUND = true;
			Boolean found = false;
			UInt32 lastTaskTop = 0;
			UInt32 tabIndex = 0;

			/* +++ Critical section +++ */
			// We have to iterate over all the Controls in
			// order to (1) find the task bound to the param
			// and (2) relocate and re-index all subsequently
			// added items.
			SuspendLayout();
			foreach (TaskItem taskItem in this.Controls)
			{
				if (task == taskItem)
				{
					found = true;
					// From the removed task onward, each later task takes the previous one's Top,
					// closing the gap. For example, tops 0, 20, 40 with the middle task removed
					// become 0, 20.
					lastTaskTop = (UInt32) taskItem.Top;
				}
				else
				{
					// The removed task consumes no tab index, so the remaining indices stay
					// contiguous from 0.
					taskItem.TabIndex = (Int32) tabIndex++;
				}
				if (found == FOUND && task != taskItem)
				{
					// Tricky part!
					// One is subsequently shifted up.
					UInt32 tmpTop = (UInt32) taskItem.Top;
					taskItem.Top = (Int32) lastTaskTop;
					lastTaskTop = tmpTop;

				}
			}

			// No such task found -> return
			if (found == false)
			{
				// Every SuspendLayout must be matched, including on this early return.
				ResumeLayout(false);
				return;
			}

			this.Controls.Remove(task);
			ResumeLayout(false);

			if (Object.ReferenceEquals(mainTask, task))
			{
				// Promotes the first remaining child to main task, or null when the list becomes
				// empty.
				mainTask = this.Controls.Count > 0 ? (TaskItem)this.Controls[0] : null;
			}
			UpdateDimensions();
		}

		/// <summary>
		/// Removes all task items from this list.
		/// </summary>
		public void RemoveAllTaskItems()
		{
			SuspendLayout();
			this.Controls.Clear();
			ResumeLayout(false);

			mainTask = null;
			UpdateDimensions();
		}

		protected void InitializeComponent()
		{
			Name = "TaskItemList";
			Cursor = Cursors.Hand;
			MinimumSize = new Size((int)InitialWidth, (int)InitialHeight);
			BackColor = Color.Transparent;
			DoubleBuffered = true;

			// Do not immediately call UpdateDimensions,
			// many fields are not initialized at this point.
			referenceFont = SystemFonts.MenuFont;
			minimumTaskHeight = 0;
			preferredHeight = 0;
			customMinWidth = 0;
		}

		protected void UpdateDimensions()
		{
			preferredHeight = 0;
			int preferredWidth = (int)InitialWidth;
			int minimumHeight = (int)InitialHeight;

			if (mainTask != null)
			{
				// The main task's height, with the minimum applied, is the list's minimum height
				// even when other tasks are taller.
				int mainTaskHeight = mainTask.MinimumSize.Height > minimumTaskHeight ? mainTask.MinimumSize.Height : (int) minimumTaskHeight;
				minimumHeight = mainTaskHeight;
			}

			/* +++ Critical section +++ */
			// We need to iterate over all controls to determine
			// the maximum possible width. The width of the
			// control is set in the same iteration.
			foreach (TaskItem taskItem in this.Controls)
			{
				preferredWidth = Math.Max(preferredWidth, taskItem.Width);
				// Each task is forced to max(its own minimum height, MinimumTaskHeight), so
				// heights may only grow beyond their content.
				taskItem.Height = (taskItem.MinimumSize.Height > minimumTaskHeight) ? taskItem.MinimumSize.Height : (int)minimumTaskHeight;
				preferredHeight += (uint) taskItem.Height;
			}

			/* +++ Critical section +++ */
			// We need to iterate over all controls to adjust
			// the vertical location of the controls.
			/* Tab index is set in AddTaskItem / RemoveTaskItem. */
			UInt32 nextTop = 0;
			foreach (TaskItem taskItem in this.Controls)
			{
				// Tops are recomputed in collection order with no gaps, overriding any positions
				// set in Add or Remove.
				taskItem.Top = (int) nextTop;
				nextTop += (uint) taskItem.Height;
			}

			if (customMinWidth > preferredWidth)
			{
				preferredWidth = customMinWidth;
			}
			MinimumSize = new Size(preferredWidth, minimumHeight);
			// An empty list keeps its initial size because minimumHeight defaults to InitialHeight.
			this.Size = new Size(preferredWidth, (int) (preferredHeight > 0 ? preferredHeight : (UInt32) minimumHeight));
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			// Detects a change to the system menu font at paint time and re-lays out every task to
			// match.
			Font menuFont = SystemFonts.MenuFont;
			if (!referenceFont.Equals(menuFont))
			{
				referenceFont = menuFont;
				foreach (TaskItem taskItem in this.Controls)
				{
					taskItem.UpdateUI();
				}
				UpdateDimensions();
			}
			else
			{
				menuFont.Dispose();
			}
		}
	}
}
