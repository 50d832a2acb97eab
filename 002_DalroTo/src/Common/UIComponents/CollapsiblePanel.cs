/*
 * Builds a collapsible Windows Forms panel from a header control and a task list placed to the
 * header's right, and keeps the panel's minimum size, borders and child positions in step with
 * them. Most public members forward to the header, which is looked up by name. The header and the
 * list each carry a bool in Tag saying whether they take part in layout, and UpdatePanel reads
 * those flags after almost every change. Collapse and Expand go through the header, whose
 * Collapsed and Expanded events call InternalCollapse or InternalExpand; these either set the
 * height at once or start a timer that steps it, then raise this panel's own events. Nested
 * CollapsiblePanel children are tracked by height, so when one resizes, the controls below it
 * shift and this panel's height follows.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace DalroTo.Common.UIComponents
{
  public class CollapsiblePanel : Panel
  {
    #region members

    /// <summary>
    /// When true, InternalExpand and InternalCollapse hand the height change to animationTimer
    /// instead of setting Height at once.
    /// </summary>
    protected bool showAnimation;
    /// <summary>
    /// Its Tag holds a TimerAction telling AnimationTimer_Tick which way to step; its Interval is
    /// exposed as AnimationDelay.
    /// </summary>
    protected Timer animationTimer;

    /// <summary>
    /// Combination of PanelBorderStyle flags, read by UpdatePanel for sizes and offsets and by
    /// OnPaint for the lines it draws.
    /// </summary>
    protected PanelBorderStyle borderStyle;
    /// <summary>
    /// Rebuilt in OnPaint whenever its colour no longer matches SystemColors.WindowFrame.
    /// </summary>
    protected Pen borderPen;

    /// <summary>
    /// Height to return to on expand. UpdatePanel raises it to the computed minimum, OnResize
    /// copies Height into it while expanded and idle, and sub-panel resizes add their deltas to it.
    /// </summary>
    protected int expandedHeight;
    /// <summary>
    /// MinimumSize of the expanded state, saved by InternalCollapse before the minimum is lowered
    /// and restored by a non-animated InternalExpand.
    /// </summary>
    protected Size expandedMinSize;

    /// <summary>
    /// Last seen height of each directly added CollapsiblePanel, so OnControlResized can work out
    /// how far it grew or shrank.
    /// </summary>
    protected Dictionary<CollapsiblePanel, int> subPanelHeights;

    /// <summary>
    /// Extra pixels added below the task list's preferred height when the expanded minimum height
    /// is computed.
    /// </summary>
    protected const uint ListBottomOffset = 5;
    /// <summary>
    /// Largest height change per timer tick. Collapsing from 230 to a target of 40 goes 180, 130,
    /// 80, 40, and a fifth tick stops the timer.
    /// </summary>
    protected const uint AnimationResizeStep = 50;

    protected const uint BorderSize = 1;

    /// <summary>
    /// Keys under which InitializeComponent names the header and the task list; every accessor
    /// finds them in Controls by these names.
    /// </summary>
    protected const string PanelName = "panelHeader";
    protected const string TaskListName = "taskList";
    #endregion

    #region types

    public delegate void PanelCollapsedEventHandler(CollapsiblePanel sender);
    public delegate void PanelExpandedEventHandler(CollapsiblePanel sender);
    /// <summary>
    /// The task passed is the Task object given to AddTask, recovered from the clicked TaskItem's
    /// Tag.
    /// </summary>
    public delegate void PanelTaskClickedEventHandler(CollapsiblePanel sender, CollapsiblePanel.Task task);
    public delegate void PanelHelpClickedEventHandler(CollapsiblePanel sender);
    public delegate void PanelItemsSizeChangedEventHandler(CollapsiblePanel sender);

    /// <summary>
    /// Caller-side description of one task entry. AddTask copies its image, text and enabled state
    /// into a TaskItem, and Changed carries later edits to that item.
    /// </summary>
    public class Task
    {
      public delegate void TaskChangedEventHandler(Task sender);

      protected Image image;
      protected string text;
      protected object tag;
      protected bool enabled;

      public Task(Image image, string text, object tag)
      {
        this.image = image;
        this.text = text;
        this.tag = tag;
        enabled = true;
      }

      /// <summary>
      /// Leaves tag null; TaskItem_Clicked then still raises TaskClicked, since it tests the Task
      /// itself and not its tag.
      /// </summary>
      public Task(Image image, string text)
      {
        this.image = image;
        this.text = text;
        enabled = true;
      }

      public Image TaskImage
      {
        get { return image; }
        set
        {
          image = value;
          raise_Changed(this);
        }
      }

      public string TaskText
      {
        get { return text; }
        set
        {
          text = value;
          raise_Changed(this);
        }
      }

      public bool Enabled
      {
        get { return enabled; }
        set 
        { 
          enabled = value;
          raise_Changed(this);
        }
      }

      /// <summary>
      /// Unlike the other properties, setting Tag raises no Changed, so nothing is relayed to the
      /// TaskItem.
      /// </summary>
      public object Tag
      {
        get { return tag; }
        set { tag = value; }
      }

      public event TaskChangedEventHandler Changed;
      /// <summary>
      /// Copies the delegate to a local first so that a handler removed between the null check and
      /// the call cannot cause a null invocation.
      /// </summary>
      protected void raise_Changed(Task sender)
      {
        TaskChangedEventHandler l_event = Changed;
        if (l_event != null)
          l_event(sender);
      }

    } // end type Task : Object

    /// <summary>
    /// Values combine. In height calculations FrameBorder wins over HeadBorder, because both are
    /// tested in an else-if chain.
    /// </summary>
    [Flags]
    public enum PanelBorderStyle : uint
    {
      TaskBorder = 0x04,
      FrameBorder = 0x02,
      HeadBorder = 0x01,
      NoBorder = 0x00
    }

    /// <summary>
    /// Stored in animationTimer.Tag to tell the tick handler whether to shrink or grow.
    /// </summary>
    protected enum TimerAction : uint
    {
      ActionCollapse = 0x01,
      ActionExpand = 0x02
    }
    #endregion


    #region events
    /// <summary>
    /// Raised only once the final height is reached, either immediately or on the timer tick that
    /// ends the animation.
    /// </summary>
    public event PanelCollapsedEventHandler Collapsed;
    protected void raise_Collapsed(CollapsiblePanel sender)
    {
      PanelCollapsedEventHandler l_event = Collapsed;
      if (l_event != null)
        l_event(sender);
    }

    public event PanelExpandedEventHandler Expanded;
    protected void raise_Expanded(CollapsiblePanel sender)
    {
      PanelExpandedEventHandler l_event = Expanded;
      if (l_event != null)
        l_event(sender);
    }

    public event PanelTaskClickedEventHandler TaskClicked;
    protected void raise_TaskClicked(CollapsiblePanel sender, CollapsiblePanel.Task task)
    {
      PanelTaskClickedEventHandler l_event = TaskClicked;
      if (l_event != null)
        l_event(sender, task);
    }

    public event PanelHelpClickedEventHandler HelpClicked;
    protected void raise_HelpClicked(CollapsiblePanel sender)
    {
      PanelHelpClickedEventHandler l_event = HelpClicked;
      if (l_event != null)
        l_event(sender);
    }

    /// <summary>
    /// Raised after the header or the task list resizes and the panel has been laid out again.
    /// </summary>
    public event PanelItemsSizeChangedEventHandler ItemsSizeChanged;
    protected void raise_ItemsSizeChanged(CollapsiblePanel sender)
    {
      PanelItemsSizeChangedEventHandler l_event = ItemsSizeChanged;
      if (l_event != null)
        l_event(sender);
    }
    #endregion


    #region properties

    // properties of the panel
    public override bool AutoSize
    {
      get
      {
        return base.AutoSize;
      }
      set
      {
        // The incoming value is ignored and AutoSize is forced off, because UpdatePanel manages
        // MinimumSize itself.
        base.AutoSize = false;
      }
    }

    /// <summary>
    /// The header's Tag is the flag that PanelHeaderHeight reads, so it must always hold a bool.
    /// This setter does not rerun UpdatePanel.
    /// </summary>
    [System.ComponentModel.DefaultValue(true)]
    public bool ShowPanelHeader
    {
      get
      {
        Control l_panel = this.Controls[PanelName];
        return (bool)l_panel.Tag;
      }
      set
      {
        Control l_panel = this.Controls[PanelName];
        l_panel.Tag = value;
        l_panel.Visible = value;
      }
    }

    /// <summary>
    /// Forwarded without a call to UpdatePanel; the image setters below behave the same way.
    /// </summary>
    public bool GradientEnabled
    {
      get
      {
        CollapsiblePanelHeader l_panel = (CollapsiblePanelHeader)this.Controls[PanelName];
        return l_panel.GradientEnabled;
      }
      set
      {
        CollapsiblePanelHeader l_panel = (CollapsiblePanelHeader)this.Controls[PanelName];
        l_panel.GradientEnabled = value;
      }
    }

    [System.ComponentModel.DefaultValue(true)]
    public bool ShowStateGlyph
    {
      get
      {
        CollapsiblePanelHeader l_panel = (CollapsiblePanelHeader)this.Controls[PanelName];
        return l_panel.ShowStateGlyph;
      }
      set
      {
        CollapsiblePanelHeader l_panel = (CollapsiblePanelHeader)this.Controls[PanelName];
        l_panel.ShowStateGlyph = value;
        // UpdatePanel is rerun because it sizes the panel from the header's MinimumSize.
        UpdatePanel();
      }
    }

    [System.ComponentModel.DefaultValue(false)]
    public bool ShowAdditionalGlyph
    {
      get
      {
        CollapsiblePanelHeader l_panel = (CollapsiblePanelHeader)this.Controls[PanelName];
        return l_panel.ShowAdditionalGlyph;
      }
      set
      {
        CollapsiblePanelHeader l_panel = (CollapsiblePanelHeader)this.Controls[PanelName];
        l_panel.ShowAdditionalGlyph = value;
        UpdatePanel();
      }
    }

    public Image AdditionalGlyphImage
    {
      get
      {
        CollapsiblePanelHeader l_panel = (CollapsiblePanelHeader)this.Controls[PanelName];
        return l_panel.AdditionalGlyphImage;
      }
      set
      {
        CollapsiblePanelHeader l_panel = (CollapsiblePanelHeader)this.Controls[PanelName];
        l_panel.AdditionalGlyphImage = value;
      }
    }

    [System.ComponentModel.DefaultValue("BoldCaptionText")]
    public string BoldText
    {
      get
      {
        CollapsiblePanelHeader l_panel = (CollapsiblePanelHeader)this.Controls[PanelName];
        return l_panel.BoldText;
      }
      set
      {
        CollapsiblePanelHeader l_panel = (CollapsiblePanelHeader)this.Controls[PanelName];
        l_panel.BoldText = value;
        UpdatePanel();
      }
    }

    [System.ComponentModel.DefaultValue("NormalCaptionText")]
    public string NormalText
    {
      get
      {
        CollapsiblePanelHeader l_panel = (CollapsiblePanelHeader)this.Controls[PanelName];
        return l_panel.NormalText;
      }
      set
      {
        CollapsiblePanelHeader l_panel = (CollapsiblePanelHeader)this.Controls[PanelName];
        l_panel.NormalText = value;
        UpdatePanel();
      }
    }

    [System.ComponentModel.DefaultValue(true)]
    public bool ShowHelpGlyph
    {
      get
      {
        CollapsiblePanelHeader l_panel = (CollapsiblePanelHeader)this.Controls[PanelName];
        return l_panel.ShowHelpGlyph;
      }
      set
      {
        CollapsiblePanelHeader l_panel = (CollapsiblePanelHeader)this.Controls[PanelName];
        l_panel.ShowHelpGlyph = value;
        UpdatePanel();
      }
    }

    public Image HelpGlyphImage
    {
      get
      {
        CollapsiblePanelHeader l_panel = (CollapsiblePanelHeader)this.Controls[PanelName];
        return l_panel.HelpGlyphImage;
      }
      set
      {
        CollapsiblePanelHeader l_panel = (CollapsiblePanelHeader)this.Controls[PanelName];
        l_panel.HelpGlyphImage = value;
      }
    }

    [System.ComponentModel.DefaultValue("HelpText")]
    public string HelpText
    {
      get 
      {
        CollapsiblePanelHeader l_panel = (CollapsiblePanelHeader)this.Controls[PanelName];
        return l_panel.HelpText;
      }
      set
      {
        CollapsiblePanelHeader l_panel = (CollapsiblePanelHeader)this.Controls[PanelName];
        l_panel.HelpText = value;
        UpdatePanel();
      }
    }

    [System.ComponentModel.DefaultValue(true)]
    public bool CollapseEnabled
    {
      get 
      {
        CollapsiblePanelHeader l_panel = (CollapsiblePanelHeader)this.Controls[PanelName];
        return l_panel.CollapseEnabled;
      }
      set
      {
        CollapsiblePanelHeader l_panel = (CollapsiblePanelHeader)this.Controls[PanelName];
        l_panel.CollapseEnabled = value;
        UpdatePanel();
      }
    }

    /// <summary>
    /// Read only when a collapse or expand starts, so changing it mid-animation does not stop a
    /// running timer.
    /// </summary>
    [System.ComponentModel.DefaultValue(true)]
    public bool ShowAnimation
    {
      get
      {
        return showAnimation;
      }
      set
      {
        showAnimation = value;
      }
    }

    /// <summary>
    /// Milliseconds between animation ticks; InitializeComponent sets it to 30.
    /// </summary>
    [System.ComponentModel.DefaultValue(30)]
    public uint AnimationDelay
    {
      get 
      {
        return (uint)animationTimer.Interval;
      }
      set
      {
        animationTimer.Interval = (int)value;
      }
    }

    // properties of the panel itself
    [System.ComponentModel.DefaultValue(PanelBorderStyle.TaskBorder | PanelBorderStyle.FrameBorder)]
    public PanelBorderStyle PanelBorder
    {
      // UpdatePanel rebuilds sizes and offsets from the new flags and then invalidates, so OnPaint
      // redraws the borders.
      get
      {
        return borderStyle;
      }
      set
      {
        borderStyle = value;
        UpdatePanel();
      }
    }

    // "read-only"
    public bool IsCollapsed
    {
      // Collapse state is owned by the header; this panel keeps no flag of its own.
      get
      {
        CollapsiblePanelHeader l_panel = (CollapsiblePanelHeader)this.Controls[PanelName];
        return l_panel.IsCollapsed;
      }
    }

    /// <summary>
    /// Gives the header's bottom edge in client coordinates, so it includes the one-pixel top
    /// offset of a frame or head border. It is 0 when ShowPanelHeader is false.
    /// </summary>
    public int PanelHeaderHeight
    {
      get
      {
        Control l_panel = this.Controls[PanelName];
        if ((bool)l_panel.Tag == false)
          return 0;

        return (l_panel.Top + l_panel.Height);
      }
    }

    /// <summary>
    /// Measured from the list's left edge to the panel's right edge, so it includes the right frame
    /// line when there is one.
    /// </summary>
    public int TaskListWidth
    {
      get
      {
        Control l_list = this.Controls[TaskListName];

        if ((bool)l_list.Tag == false)
          return 0;

        return (this.Width - l_list.Left);
      }
    }

    /// <summary>
    /// For example, a list 120 high beside a header 40 high gives 80. It is 0 when no tasks are
    /// shown.
    /// </summary>
    public int TaskListHeight
    {
      get
      {
        Control l_panel = this.Controls[PanelName];
        Control l_list = this.Controls[TaskListName];

        if ((bool)l_list.Tag == false)
          return 0;

        return (l_list.Height - l_panel.Height);
      }
    }

    // properties of our children
    public int CustomTaskListWidth
    {
      get
      {
        TaskItemList l_list = (TaskItemList)this.Controls[TaskListName];

        if (l_list == null)
          return 0;

        return l_list.CustomMinimumWidth;
      }
      // The resize handlers are detached while the minimum width changes and UpdatePanel runs, so
      // the resizes this causes do not trigger extra relayouts or ItemsSizeChanged. They are
      // attached again afterwards; delegate equality makes removal by a new delegate work.
      set
      {
        CollapsiblePanelHeader l_panel = (CollapsiblePanelHeader)this.Controls[PanelName];
        TaskItemList l_list = (TaskItemList)this.Controls[TaskListName];

        if (l_list == null)
          return;

        if (l_panel == null)
          return;

        l_panel.Resize -= new EventHandler(OnInternalControlResized);
        l_list.Resize -= new EventHandler(OnInternalControlResized);

        l_list.CustomMinimumWidth = value;
        UpdatePanel();

        l_panel.Resize += new EventHandler(OnInternalControlResized);
        l_list.Resize += new EventHandler(OnInternalControlResized);
      }
    }
    #endregion

    #region methods

    /// <summary>
    /// If anything before the end throws, l_init stays false and the finally block disposes the
    /// half-built panel; the exception still propagates.
    /// </summary>
    public CollapsiblePanel()
    {
      bool l_init = false;

      try
      {
        showAnimation = true;

        // Set before InitializeComponent, because its closing UpdatePanel call sizes the panel
        // from borderStyle.
        borderStyle = PanelBorderStyle.TaskBorder | PanelBorderStyle.FrameBorder;
        borderPen = new Pen(SystemColors.WindowFrame);

        expandedHeight = 0;

        subPanelHeights = new Dictionary<CollapsiblePanel, Int32>();

        InitializeComponent();

        l_init = true;
      }
      finally
      {
        if (!l_init)
          Dispose(true);
      }
    } // end CollapsiblePanel


    // public methods
    public void AddTask(Task task)
    {
      // A null task is ignored without relayout.
      if (task == null)
        return;

      TaskItemList l_list = (TaskItemList)this.Controls[TaskListName];

      // The item copies the task's current values; its Tag points back to the Task, so clicks and
      // Changed events can be matched to it.
      TaskItem l_item = new TaskItem();
      l_item.TaskImage = task.TaskImage;
      l_item.TaskText = task.TaskText;
      l_item.Enabled = task.Enabled;
      l_item.Tag = task;

      l_item.TaskClicked += new TaskItem.TaskItemClickedEventHandler(TaskItem_Clicked);
      // This subscription keeps the panel reachable from the Task until RemoveTask or
      // RemoveAllTasks removes it.
      task.Changed += new Task.TaskChangedEventHandler(Task_Changed);

      l_list.AddTaskItem(l_item);

      // Marks the list as present, which UpdatePanel and OnPaint use to reserve width and draw its
      // border.
      l_list.Tag = true;
      l_list.Visible = true;

      UpdatePanel();
    } // end AddTask
    
    public void RemoveTask(Task task)
    {
      if (task == null)
        return;

      TaskItemList l_list = (TaskItemList)this.Controls[TaskListName];

      // Items are matched by reference, and the loop stops at the first match. If the task is not
      // found, nothing is removed, but the empty check and the relayout still run.
      foreach (TaskItem l_item in l_list.Controls)
      {
        if ((Task)l_item.Tag == task)
        {
          task.Changed -= new Task.TaskChangedEventHandler(Task_Changed);
          l_item.TaskClicked -= new TaskItem.TaskItemClickedEventHandler(TaskItem_Clicked);

          l_list.RemoveTaskItem(l_item);
          break;
        }
      } // end foreach

      // is the list empty after removing the control?
      if (l_list.Controls.Count == 0)
      {
        l_list.Tag = false;
        l_list.Visible = false;
      }

      UpdatePanel();
    } // end RemoveTask

    public void RemoveAllTasks()
    {
      TaskItemList l_list = (TaskItemList)this.Controls[TaskListName];

      // Every item is unsubscribed in both directions before the list is cleared; the cast relies
      // on each item's Tag having been set to a Task by AddTask.
      foreach (TaskItem l_item in l_list.Controls)
      {
        Task l_task = (Task)l_item.Tag;

        l_task.Changed -= new Task.TaskChangedEventHandler(Task_Changed);
        l_item.TaskClicked -= new TaskItem.TaskItemClickedEventHandler(TaskItem_Clicked);
      } // end foreach
      
      l_list.RemoveAllTaskItems();

      l_list.Tag = false;
      l_list.Visible = false;

      UpdatePanel();
    } // end RemoveAllTasks

    /// <summary>
    /// Delegates the state change to the header. This panel resizes in response to the header's
    /// Collapsed and Expanded events, wired in InitializeComponent.
    /// </summary>
    public void Collapse()
    {
      CollapsiblePanelHeader l_panel = (CollapsiblePanelHeader)this.Controls[PanelName];
      l_panel.Collapse();
    }

    public void Expand()
    {
      CollapsiblePanelHeader l_panel = (CollapsiblePanelHeader)this.Controls[PanelName];
      l_panel.Expand();
    }


    // protected methods
    protected void InternalExpand()
    {
      // The animated path leaves controls disabled and MinimumSize at its collapsed value until
      // the final tick, whose UpdatePanel rebuilds the minimum.
      if (showAnimation == true)
      {
        animationTimer.Tag = TimerAction.ActionExpand;
        animationTimer.Enabled = true;
      }
      else
      {
        Height = expandedHeight;
        MinimumSize = expandedMinSize;

        EnableControls(true);
        UpdatePanel();

        raise_Expanded(this);
      }
    }

    protected void InternalCollapse()
    {
      CollapsiblePanelHeader l_panel = (CollapsiblePanelHeader)this.Controls[PanelName];

      // Child controls are disabled before the panel shrinks and are enabled again only once an
      // expansion finishes.
      EnableControls(false);

      expandedMinSize = MinimumSize;

      Size l_size = expandedMinSize;
      // The collapsed minimum keeps the expanded width, and its height is the header's minimum
      // plus border rows: 2 for a frame (top and bottom) or 1 for a head line. For example, 24
      // becomes 26 with FrameBorder.
      l_size.Height = l_panel.MinimumSize.Height;

      if ((borderStyle & PanelBorderStyle.FrameBorder) == PanelBorderStyle.FrameBorder)
        l_size.Height += 2;
      else if ((borderStyle & PanelBorderStyle.HeadBorder) == PanelBorderStyle.HeadBorder)
        l_size.Height += 1;

      // Lowered before Height changes, because Windows Forms clamps Height to MinimumSize.
      MinimumSize = l_size;

      if (showAnimation == true)
      {
        animationTimer.Tag = TimerAction.ActionCollapse;
        animationTimer.Enabled = true;
      }
      else
      {
        Height = l_size.Height;
        UpdatePanel();

        raise_Collapsed(this);
      }
    } // end InternalCollapse

    /// <summary>
    /// Creates the header (Tag true, shown) and an empty task list (Tag false, hidden), adds both
    /// under their lookup names, and routes the header's Collapsed, Expanded and HelpClicked events
    /// plus both Resize events to this panel. It also creates the stopped 30 ms animation timer and
    /// finishes with UpdatePanel, so the initial minimum size is set.
    /// </summary>
    protected void InitializeComponent()
    {
      CollapsiblePanelHeader l_panel = new CollapsiblePanelHeader();
      TaskItemList l_list = new TaskItemList();

      animationTimer = new Timer();

      this.SuspendLayout();

      Controls.Add(l_panel);
      Controls.Add(l_list);

      // timer properties
      animationTimer.Enabled = false;
      animationTimer.Interval = 30;
      animationTimer.Tick += new EventHandler(AnimationTimer_Tick);

      // panel properties
      l_panel.Name = PanelName;
      l_panel.TabStop = true;
      l_panel.TabIndex = 0;
      l_panel.Visible = true;
      l_panel.Tag = true; // signal existence

      l_panel.Collapsed += new CollapsiblePanelHeader.PanelCollapsedEventHandler(PanelHeader_Collapsed);
      l_panel.Expanded += new CollapsiblePanelHeader.PanelExpandedEventHandler(PanelHeader_Expanded);
      l_panel.HelpClicked += new CollapsiblePanelHeader.PanelHelpClickedEventHandler(PanelHeader_HelpClicked);
      l_panel.Resize += new EventHandler(OnInternalControlResized);

      // task list properties
      l_list.Name = TaskListName;
      l_list.TabStop = true;
      l_list.TabIndex = 1;
      l_list.Visible = false; // list is empty, so hide it
      l_list.Tag = false; // means: not there

      l_list.Resize += new EventHandler(OnInternalControlResized);

      DoubleBuffered = true;
      BackColor = Color.Transparent; // make flickerless resizing possible

      this.ResumeLayout(false);

      UpdatePanel();
    } // end InitializeComponent

    /// <summary>
    /// Besides the list's sub-tasks, every child except the header and the list, such as nested
    /// panels, is toggled. The header itself stays enabled.
    /// </summary>
    protected void EnableControls(bool enable)
    {
      TaskItemList l_list = (TaskItemList)this.Controls[TaskListName];
      l_list.SubTasksEnabled = enable;

      // NOTE: also needed to make the sub-panels behave
      foreach (Control l_control in this.Controls)
      {
        if ((string.Compare(l_control.Name, PanelName) != 0) &&
          (string.Compare(l_control.Name, TaskListName) != 0))
        {
          l_control.Enabled = enable;
        }
      } // end foreach
    }

    /// <summary>
    /// Recomputes MinimumSize, updates expandedMinSize and expandedHeight while expanded, then
    /// positions and sizes the header and the list before invalidating. Nearly every setter and
    /// handler ends here.
    /// </summary>
    protected void UpdatePanel()
    {
      CollapsiblePanelHeader l_panel = (CollapsiblePanelHeader)this.Controls[PanelName];
      TaskItemList l_list = (TaskItemList)this.Controls[TaskListName];

      // Returns quietly if either child cannot be found under its name.
      if ((l_list == null) || (l_panel == null))
        return;

      l_list.MinimumTaskHeight = (uint)l_panel.MinimumSize.Height;

      Size l_size = new Size(0, 0);

      // Without a list, the minimum is the header's. With a list, the widths add and the larger
      // height wins: a header of 150x24 and a list of 80x40 give 230x40.
      if ((bool)l_list.Tag == false)
      {
        l_size = l_panel.MinimumSize;
      }
      else
      {
        l_size.Width = l_panel.MinimumSize.Width + l_list.MinimumSize.Width;
        l_size.Height = Math.Max(l_panel.MinimumSize.Height, l_list.MinimumSize.Height);
      }

      if ((borderStyle & PanelBorderStyle.FrameBorder) == PanelBorderStyle.FrameBorder)
        l_size.Height += 2;
      else if ((borderStyle & PanelBorderStyle.HeadBorder) == PanelBorderStyle.HeadBorder)
        l_size.Height += 1;

      // A frame adds 2 for its left and right lines, plus 1 for the separator when a list is shown
      // with TaskBorder. TaskBorder alone adds 2. With FrameBorder and TaskBorder, the example
      // becomes 233 wide and 42 high.
      if ((borderStyle & PanelBorderStyle.FrameBorder) == PanelBorderStyle.FrameBorder)
      {
        l_size.Width += 2;

        if (((borderStyle & PanelBorderStyle.TaskBorder) == PanelBorderStyle.TaskBorder) &&
          ((bool)l_list.Tag == true))
        {
          l_size.Width += 1;
        }
      }
      else if (((borderStyle & PanelBorderStyle.TaskBorder) == PanelBorderStyle.TaskBorder) &&
        ((bool)l_list.Tag == true))
      {
        l_size.Width += 2;
      }

      // Only while expanded does the list's preferred height plus ListBottomOffset count; a
      // preferred height of 60 gives 42+60+5=107. The MinimumSize currently in force acts as a
      // floor here.
      if (IsCollapsed == false)
      {
        if ((bool)l_list.Tag == true)
        {
          // add additional ListBottomOffset pixels to the bottom of the panel
          l_size.Height += (int)l_list.PreferredHeight + (int)ListBottomOffset;
        }

        if (base.MinimumSize.Width > l_size.Width)
          l_size.Width = base.MinimumSize.Width;

        if (base.MinimumSize.Height > l_size.Height)
          l_size.Height = base.MinimumSize.Height;

        expandedMinSize = l_size;

        // Here expandedHeight only grows to fit the content; it never shrinks.
        if (expandedHeight < l_size.Height)
          expandedHeight = l_size.Height;
      }

      MinimumSize = l_size;

      Size l_headerSize = new Size(0, 0);
      Point l_headerOffset = new Point(0, 0);
      l_headerSize.Height = l_panel.MinimumSize.Height;

      // A header shorter than the list is stretched through PreferredHeight to match it; otherwise
      // PreferredHeight is reset to 0.
      if (((bool)l_list.Tag == true) && (l_list.MinimumSize.Height > l_headerSize.Height))
      {
        l_panel.PreferredHeight = (uint)l_list.MinimumSize.Height;
        l_headerSize.Height = l_list.MinimumSize.Height;
      }
      else
        l_panel.PreferredHeight = 0;

      // The three branches cover every flag combination. With no flags or only TaskBorder, the
      // header starts at 0,0. Any FrameBorder combination uses the second branch, and HeadBorder
      // without a frame uses the third.
      if ((borderStyle == 0) || (borderStyle == PanelBorderStyle.TaskBorder))
      {
        l_headerSize.Width = Width;

        l_headerSize.Width -= ((bool)l_list.Tag ? l_list.Width : 0);

        if (((bool)l_list.Tag == true) && ((borderStyle & PanelBorderStyle.TaskBorder) == PanelBorderStyle.TaskBorder))
          l_headerSize.Width -= 2;
      }
      else if ((borderStyle & PanelBorderStyle.FrameBorder) == PanelBorderStyle.FrameBorder)
      {
        // The frame insets the header by one pixel left and top. With Width 233 and a list 80
        // wide, the header gets 233-2-80-1 = 150, since only one separator pixel is needed next to
        // the frame.
        l_headerOffset.X += 1;
        l_headerOffset.Y += 1;

        l_headerSize.Width = Width - 2;

        l_headerSize.Width -= ((bool)l_list.Tag ? l_list.Width : 0);

        if (((bool)l_list.Tag == true) && ((borderStyle & PanelBorderStyle.TaskBorder) == PanelBorderStyle.TaskBorder))
          l_headerSize.Width -= 1;
      }
      else if ((borderStyle & PanelBorderStyle.HeadBorder) == PanelBorderStyle.HeadBorder)
      {
        l_headerOffset.Y += 1;

        l_headerSize.Width = Width;

        l_headerSize.Width -= ((bool)l_list.Tag ? l_list.Width : 0);

        if (((bool)l_list.Tag == true) && ((borderStyle & PanelBorderStyle.TaskBorder) == PanelBorderStyle.TaskBorder))
          l_headerSize.Width -= 2;
      }

      l_panel.Location = l_headerOffset;
      l_panel.Size = l_headerSize;

      Point l_listOffset = new Point(0, 0);
      // The list sits right after the header, one pixel further for the separator line; in the
      // frame example it starts at x 152 and ends just before the right frame line at 232.
      l_listOffset.X = l_headerOffset.X + l_panel.Width;

      if ((borderStyle & PanelBorderStyle.TaskBorder) == PanelBorderStyle.TaskBorder)
        l_listOffset.X += 1;

      if (((borderStyle & PanelBorderStyle.FrameBorder) == PanelBorderStyle.FrameBorder) ||
        ((borderStyle & PanelBorderStyle.HeadBorder) == PanelBorderStyle.HeadBorder))
      {
        l_listOffset.Y += 1;
      }

      l_list.Location = l_listOffset;

      // Forces OnPaint to redraw the borders at the new geometry.
      Invalidate();
    } // end UpdatePanel

    protected override void OnControlAdded(ControlEventArgs e)
    {
      // Only the exact CollapsiblePanel type is tracked, so derived panels and the two internal
      // children are not. Dictionary.Add throws if the same panel is added twice.
      if (e.Control.GetType() == typeof(CollapsiblePanel))
      {
        subPanelHeights.Add((CollapsiblePanel)e.Control, e.Control.Height);
        e.Control.Resize += new EventHandler(OnControlResized);
      }

      base.OnControlAdded(e);
    } // end OnControlAdded

    protected override void OnControlRemoved(ControlEventArgs e)
    {
      if (e.Control.GetType() == typeof(CollapsiblePanel))
      {
        subPanelHeights.Remove((CollapsiblePanel)e.Control);
        e.Control.Resize -= new EventHandler(OnControlResized);
      }

      base.OnControlRemoved(e);
    } // end OnControlRemoved

    protected override void OnResize(EventArgs e)
    {
      base.OnResize(e);

      // While expanded and not animating, a resize becomes the height to restore; intermediate
      // heights during an animation are ignored.
      if ((!IsCollapsed) && (animationTimer.Enabled == false))
        expandedHeight = this.Height;

      if (expandedHeight < MinimumSize.Height)
        expandedHeight = MinimumSize.Height;

      UpdatePanel();
    } // end OnResize

    protected override void OnPaint(PaintEventArgs e)
    {
      // windows may change the system color scheme
      // just delete any old pen objects
      if (borderPen.Color != SystemColors.WindowFrame)
      {
        // The pen is rebuilt when the system colour scheme has changed since it was created.
        borderPen.Dispose();

        borderPen = new Pen(SystemColors.WindowFrame);
      }

      base.OnPaint(e);

      // With no flags, nothing beyond the base paint is drawn.
      if (borderStyle == 0)
        return;

      if ((borderStyle & PanelBorderStyle.HeadBorder) == PanelBorderStyle.HeadBorder)
        e.Graphics.DrawLine(borderPen, 0, 0, Width - 1, 0);

      if ((borderStyle & PanelBorderStyle.FrameBorder) == PanelBorderStyle.FrameBorder)
      {
        // NOTE: this draws a border of (Panel::Width - 2) x (Panel::Height - 2) dimensions!
        e.Graphics.DrawRectangle(borderPen, 0, 0, Width - 1, Height - 1);
      }

      if ((borderStyle & PanelBorderStyle.TaskBorder) == PanelBorderStyle.TaskBorder)
      {
        TaskItemList l_list = (TaskItemList)this.Controls[TaskListName];

        // The rectangle starts one pixel left of the list and is clipped to Height-1, so its
        // bottom edge stays visible when the panel is shorter than the list. With the list at 152
        // and 80 wide, it spans x 151 to 232.
        if ((bool)l_list.Tag == true)
          e.Graphics.DrawRectangle(borderPen, l_list.Left - 1, 0, l_list.Width + 1, Math.Min(l_list.Height + 1, Height - 1));
      }
    } // end OnPaint

    /// <summary>
    /// Attached only to tracked sub-panels by OnControlAdded. Width grows to fit the sub-panel plus
    /// one pixel but never shrinks here.
    /// </summary>
    protected void OnControlResized(object sender, EventArgs resizeArgs)
    {
      CollapsiblePanel l_panel = (CollapsiblePanel)sender;

      // resize the "parent" panel to hold the child node
      // perfectly... but don't shrink it
      if ((l_panel.Left + l_panel.Width) > this.Width)
        this.Width = l_panel.Left + l_panel.Width + 1;

      // are we resizing our own panel at all ?
      if (subPanelHeights.ContainsKey(l_panel) == false)
        return;

      // determine the difference between the new height of the control
      // and the old height stored in our local dictionary
      int l_new = l_panel.Height;
      // For example, a sub-panel at Top 50 collapsing from 100 to 26 gives -74: every control
      // whose Top is below 50 moves up 74 pixels, and this panel loses 74 pixels while expanded.
      int l_old = subPanelHeights[l_panel];
      int l_delta = l_new - l_old;

      if (l_delta == 0)
        return; // hm, assume nothing has happened yet...

      // move all controls "below" the resized control upwards / downwards
      // depending on the delta found out above
      foreach (Control l_item in this.Controls)
      {
        // don's modify the resized panel itself
        if (l_item == sender)
          continue;

        // is the item beneath the resized panel?
        if (l_item.Top > l_panel.Top)
          l_item.Top += l_delta;
      }

      // store the new height...
      subPanelHeights[l_panel] = l_new;

      // Applied even while this panel is collapsed, so the next expand opens to the new content
      // height.
      expandedHeight += l_delta;

      // needed to redraw the border
      if (IsCollapsed == false)
      {
        // Setting the height also runs OnResize, which copies it into expandedHeight again when
        // the panel is idle.
        base.Height += l_delta;
        Invalidate();
      }
    } // end OnControlResized

    /// <summary>
    /// Attached to the header and the list. UpdatePanel resizes the header, which can raise this
    /// handler again from inside it.
    /// </summary>
    protected void OnInternalControlResized(object sender, EventArgs resizeArgs)
    {
      UpdatePanel();

      raise_ItemsSizeChanged(this);
    } // end OnInternalControlResized

    // inherited event handlers
    protected void PanelHeader_Collapsed(object sender)
    {
      // The header's state has already changed when this runs; IsCollapsed reads that state in
      // UpdatePanel.
      InternalCollapse();
    }

    protected void PanelHeader_Expanded(object sender)
    {
      InternalExpand();
    }

    protected void PanelHeader_HelpClicked(object sender)
    {
      raise_HelpClicked(this);
    }

    protected void TaskItem_Clicked(object sender)
    {
      // Items are created only by AddTask, so Tag holds the Task it mirrors.
      TaskItem l_item = (TaskItem)sender;
      Task l_task = (Task)l_item.Tag;

      if (l_task == null)
        return;

      raise_TaskClicked(this, l_task);
    }
    #endregion

    protected void AnimationTimer_Tick(object sender, EventArgs e)
    {
      // The collapse target is the header's current Height plus border rows, not its MinimumSize.
      TimerAction l_action = (TimerAction)animationTimer.Tag;

      if (l_action == TimerAction.ActionCollapse)
      {
        CollapsiblePanelHeader l_panel = (CollapsiblePanelHeader)this.Controls[PanelName];

        int l_height = l_panel.Height;

        if ((borderStyle & PanelBorderStyle.FrameBorder) == PanelBorderStyle.FrameBorder)
          l_height += 2;
        else if ((borderStyle & PanelBorderStyle.HeadBorder) == PanelBorderStyle.HeadBorder)
          l_height += 1;

        if (Height > l_height)
        {
          // The cast to uint cannot wrap, because this branch runs only while Height is above the
          // target.
          Height -= (int)(Math.Min((uint)(Height - l_height), AnimationResizeStep));
        }
        else
        {
          // The timer stops on the tick that finds the target reached; only then is the layout
          // rebuilt and Collapsed raised.
          animationTimer.Enabled = false;

          UpdatePanel();

          raise_Collapsed(this);
        }
      }
      else if (l_action == TimerAction.ActionExpand)
      {
        if (Height < expandedHeight)
        {
          // Growth works because MinimumSize still holds the collapsed value, which allows every
          // intermediate height.
          Height += (int)(Math.Min((uint)(expandedHeight - Height), AnimationResizeStep));
        }
        else
        {
          animationTimer.Enabled = false;

          // Controls come back only now, matching the disabled state that InternalCollapse set.
          EnableControls(true);

          UpdatePanel();

          raise_Expanded(this);
        }
      }
    } // end AnimationTimer_Tick

    /// <summary>
    /// Finds the item mirroring the changed task by reference and copies all three values. It then
    /// relays out, because new text or a new image can change the list's minimum size.
    /// </summary>
    protected void Task_Changed(CollapsiblePanel.Task sender)
    {
      TaskItemList l_list = (TaskItemList)this.Controls[TaskListName];

      foreach (TaskItem l_item in l_list.Controls)
      {
        if (l_item.Tag == sender)
        {
          // relay changes
          l_item.TaskImage = sender.TaskImage;
          l_item.TaskText = sender.TaskText;
          l_item.Enabled = sender.Enabled;

          UpdatePanel();

          break;
        }
      } // end foreach
    } // end Task_Changed
  } // end CollapsiblePanel
}
