/*
 * Checks shared UI parts by themselves, outside the console. The tests cover a CollapsiblePanel
 * and its events, FormProgress closing and cancelling, and ComputerPicker with its dialog answered
 * by recorder callbacks. They also cover how CompareListViewItems orders empty cells.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using DalroTo.Common.Tests;
using DalroTo.Common.UIComponents;
using DalroTo.Common.UIComponents.ObjectPicker;
using DalroTo.Cyrarix.Controls;
using DalroTo.VelmeBex.EVTANEX;
using Xunit;

namespace EVTANEX.Tests
{
    public class UiComponentTests
    {
        [Fact]
        public void CollapsiblePanelCollapsesExpandsAndReportsTasksAndHelp()
        {
            using (Form form = new Form())
            {
                CollapsiblePanel panel = new CollapsiblePanel();
                // With animation off, IsCollapsed can be checked right after each Collapse and
                // Expand call.
                panel.ShowAnimation = false;
                panel.Controls.Add(new ListBox { Height = 120 });
                form.Controls.Add(panel);
                form.Show();
                // Each handler appends one word, so the final string records which events fired
                // and in what order.
                string events = string.Empty;
                panel.Collapsed += p => events += "collapsed ";
                panel.Expanded += p => events += "expanded ";
                panel.HelpClicked += p => events += "help ";
                CollapsiblePanel.Task clicked = null;
                panel.TaskClicked += (p, t) => clicked = t;

                panel.Collapse();
                Assert.True(panel.IsCollapsed);
                panel.Expand();
                Assert.False(panel.IsCollapsed);

                CollapsiblePanel.Task task = new CollapsiblePanel.Task(null, "Do it", "tag");
                panel.AddTask(task);
                TaskItem item = MessageRecorder.AllControls(panel).OfType<TaskItem>().Single();
                // The click handlers are non-public instance methods, so they are called by
                // reflection with the sender each expects: the TaskItem for a task click and the
                // panel for help.
                typeof(CollapsiblePanel).GetMethod("TaskItem_Clicked", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(panel, new object[] { item });
                typeof(CollapsiblePanel).GetMethod("PanelHeader_HelpClicked", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(panel, new object[] { panel });
                Assert.Same(task, clicked);
                // Collapse and Expand raise one event each and the help call adds one more, giving
                // "collapsed expanded help ".
                Assert.Equal("collapsed expanded help ", events);
            }
        }

        [Fact]
        public void ProgressFormClosesWhenToldAndReportsCancel()
        {
            using (FormProgress progress = new FormProgress())
            {
                // DelayedClose runs from Shown, once the dialog is up, and ShowDialog then returns
                // the result passed to it.
                progress.Shown += delegate { progress.DelayedClose(DialogResult.OK); };
                Assert.Equal(DialogResult.OK, progress.ShowDialog());
            }
            using (FormProgress progress = new FormProgress())
            {
                bool cancelled = false;
                progress.CancelButtonPressedEvent += delegate { cancelled = true; };
                progress.Shown += delegate
                {
                    // Pressing Cancel must raise CancelButtonPressedEvent and leave the button
                    // disabled, as the asserts after the dialog check.
                    MessageRecorder.Field<Button>(progress, "btnCancel").PerformClick();
                    progress.DelayedClose(DialogResult.OK);
                };
                progress.ShowDialog();
                Assert.True(cancelled);
                Assert.False(MessageRecorder.Field<Button>(progress, "btnCancel").Enabled);
            }
        }

        [Fact]
        public void ComputerPickerListsTheDirectoryComputers()
        {
            ObjectPickerStandIn.ComRegistration.Register();
            using (new StubData())
            using (MessageRecorder recorder = new MessageRecorder())
            {
                // Dialogs maps a window name to a callback for that dialog. The first callback
                // picks the first list entry and accepts, giving PRINTSRV. The second cancels, and
                // the picker then returns null.
                recorder.Dialogs["PickerWindow"] = f =>
                {
                    f.Controls.OfType<ListBox>().Single().SelectedIndex = 0;
                    f.AcceptButton.PerformClick();
                };
                Assert.Equal(new[] { "PRINTSRV" }, new ComputerPicker(true).ShowComputerPicker(IntPtr.Zero));
                recorder.Dialogs["PickerWindow"] = f => f.CancelButton.PerformClick();
                Assert.Null(new ComputerPicker(true).ShowComputerPicker(IntPtr.Zero));
            }
            // The flags are read through the subclass without showing any dialog and are compared
            // as raw numbers.
            Assert.Equal(new uint[] { 0x101, 0x800 }, new ComputerPickerFlags().Flags);
        }

        private class ComputerPickerFlags : ComputerPicker
        {
            public ComputerPickerFlags() : base(true) { }
            /// <summary>
            /// Reads scopeInitInfo after the base constructor has run with true.
            /// </summary>
            public uint[] Flags { get { return new[] { scopeInitInfo.flScope, scopeInitInfo.FilterFlags.Uplevel.flBothModes }; } }
        }

        [Fact]
        public void EmptyCellsSortAfterTheFilledOnesAndAsEqualToEachOther()
        {
            ListViewItem empty1 = new ListViewItem(new[] { "1", "" }), empty2 = new ListViewItem(new[] { "2", "" }), filled = new ListViewItem(new[] { "3", "x" });
            // Compares column 1: an empty cell sorts after a filled one (1, and -1 when swapped),
            // and two empty cells compare equal (0) whatever their first column.
            CompareListViewItems comparer = new CompareListViewItems(1, false, false);
            Assert.Equal(0, comparer.Compare(empty1, empty2));
            Assert.Equal(1, comparer.Compare(empty1, filled));
            Assert.Equal(-1, comparer.Compare(filled, empty1));
        }
    }
}
