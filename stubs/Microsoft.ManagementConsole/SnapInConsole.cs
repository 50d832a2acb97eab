// Stand-in for the management console itself: loads a snap-in assembly, creates the class marked
// SnapInSettings and shows its root node, the node's default form view with its control, the
// actions pane items and the Refresh and Properties verbs in one window.
using System;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;

namespace Microsoft.ManagementConsole
{
    public class SnapInConsole
    {
        private readonly Form m_Window = new Form();
        private readonly FlowLayoutPanel m_ActionsPane = new FlowLayoutPanel();

        public SnapIn SnapIn { get; private set; }

        public FormView View { get; private set; }

        public Form Window { get { return m_Window; } }

        /// <summary>Loads the snap-in and creates the default view of its root node.</summary>
        public SnapInConsole(string assemblyPath)
        {
            Assembly assembly = Assembly.LoadFrom(assemblyPath);
            foreach (Type type in assembly.GetTypes())
            {
                if (type.IsDefined(typeof(SnapInSettingsAttribute), false))
                {
                    SnapIn = (SnapIn)Activator.CreateInstance(type);
                    break;
                }
            }
            if (SnapIn == null)
            {
                throw new InvalidOperationException("No class marked SnapInSettings in " + assemblyPath);
            }

            ScopeNode root = SnapIn.RootNode;
            // Only a form view as the default view is supported here, while the real console also
            // shows list and message views.
            FormViewDescription description = (FormViewDescription)root.ViewDescriptions[root.ViewDescriptions.DefaultIndex];
            View = (FormView)Activator.CreateInstance(description.ViewType);
            View.ScopeNode = root;
            View.Control = (Control)Activator.CreateInstance(description.ControlType);
            View.Control.Dock = DockStyle.Fill;

            m_Window.Text = "Console - " + root.DisplayName;
            m_Window.ClientSize = new Size(1000, 650);
            TreeView tree = new TreeView();
            tree.Dock = DockStyle.Left;
            tree.Width = 180;
            tree.Nodes.Add(root.DisplayName);
            m_ActionsPane.Dock = DockStyle.Right;
            m_ActionsPane.Width = 180;
            m_ActionsPane.FlowDirection = FlowDirection.TopDown;
            m_ActionsPane.BorderStyle = BorderStyle.FixedSingle;
            m_Window.Controls.Add(View.Control);
            m_Window.Controls.Add(tree);
            m_Window.Controls.Add(m_ActionsPane);

            View.Initialize();
            FillActionsPane();
            m_Window.FormClosed += delegate { View.Shutdown(); };
        }

        private void FillActionsPane()
        {
            Label title = new Label();
            title.Text = "Actions";
            title.Font = new Font(title.Font, FontStyle.Bold);
            m_ActionsPane.Controls.Add(title);
            foreach (ActionsPaneItem item in View.ActionsPaneItems)
            {
                Action action = item as Action;
                if (action != null)
                {
                    AddActionLink(action.DisplayName, delegate { View.DoAction(action); });
                }
            }
            if ((View.ScopeNode.EnabledStandardVerbs & StandardVerbs.Refresh) != 0)
            {
                AddActionLink("Refresh", delegate { Refresh(); });
            }
            // Properties is offered here whatever EnabledStandardVerbs holds, while the real
            // console offers it only when that verb is enabled.
            AddActionLink("Properties", delegate { View.ScopeNode.ShowPropertySheet(View.ScopeNode.DisplayName + " Properties"); });
        }

        private void AddActionLink(string text, EventHandler onClick)
        {
            LinkLabel link = new LinkLabel();
            link.Text = text;
            link.AutoSize = true;
            link.Click += onClick;
            m_ActionsPane.Controls.Add(link);
        }

        /// <summary>The console's Refresh verb.</summary>
        public void Refresh()
        {
            View.ScopeNode.Refresh();
        }

        /// <summary>Runs an item of the actions pane.</summary>
        public void RunAction(Action action)
        {
            View.DoAction(action);
        }

        public void Run()
        {
            Application.Run(m_Window);
        }
    }
}
