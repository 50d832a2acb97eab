// Stand-in for the management console's snap-in library: the snap-in, its nodes, views and actions.
using System;
using System.Collections.Generic;
using System.Configuration.Install;
using System.Drawing;
using System.Windows.Forms;

namespace Microsoft.ManagementConsole
{
    [Flags]
    public enum StandardVerbs
    {
        Refresh = 1,
    }

    /// <summary>Reports on an operation the console waits for.</summary>
    public class SyncStatus
    {
    }

    /// <summary>Reports on an operation the console does not wait for.</summary>
    public class AsyncStatus : SyncStatus
    {
    }

    /// <summary>Images the console shows for nodes and actions.</summary>
    public class SnapInImageList
    {
        private readonly List<Icon> m_Icons = new List<Icon>();

        public int Count { get { return m_Icons.Count; } }

        public void Add(Icon icon)
        {
            m_Icons.Add(icon);
        }
    }

    /// <summary>The class the console creates when it loads the snap-in.</summary>
    public abstract class SnapIn
    {
        private readonly SnapInImageList m_SmallImages = new SnapInImageList();
        private readonly SnapInImageList m_LargeImages = new SnapInImageList();

        public ScopeNode RootNode { get; set; }

        public SnapInImageList SmallImages { get { return m_SmallImages; } }

        public SnapInImageList LargeImages { get { return m_LargeImages; } }
    }

    public class ViewDescription
    {
        public string DisplayName { get; set; }
        public Type ViewType { get; set; }
    }

    public class FormViewDescription : ViewDescription
    {
        public Type ControlType { get; set; }
    }

    public class ViewDescriptionCollection : List<ViewDescription>
    {
        public int DefaultIndex { get; set; }
    }

    /// <summary>A node of the console's scope tree.</summary>
    public class ScopeNode
    {
        private readonly ViewDescriptionCollection m_ViewDescriptions = new ViewDescriptionCollection();

        public ScopeNode(bool hideExpandIcon)
        {
        }

        public string DisplayName { get; set; }

        public ViewDescriptionCollection ViewDescriptions { get { return m_ViewDescriptions; } }

        public StandardVerbs EnabledStandardVerbs { get; set; }

        protected virtual void OnRefresh(AsyncStatus status)
        {
        }

        protected virtual void OnAddPropertyPages(PropertyPageCollection propertyPageCollection)
        {
        }

        internal void Refresh()
        {
            OnRefresh(new AsyncStatus());
        }

        /// <summary>
        /// Builds a property sheet from the node's pages and shows it until OK or Cancel.
        /// </summary>
        public DialogResult ShowPropertySheet(string title)
        {
            return CreatePropertySheet(title).Show();
        }

        /// <summary>The sheet the node's pages make, not yet shown.</summary>
        public PropertySheet CreatePropertySheet(string title)
        {
            PropertyPageCollection pages = new PropertyPageCollection();
            OnAddPropertyPages(pages);
            return new PropertySheet(title, pages);
        }

    }

    /// <summary>An item of the actions pane.</summary>
    public class ActionsPaneItem
    {
    }

    public class ActionsPaneExtendedItem : ActionsPaneItem
    {
        public string DisplayName { get; set; }
        public string Description { get; set; }
        public int ImageIndex { get; set; }
    }

    public class Action : ActionsPaneExtendedItem
    {
        public Action(string displayName, string description, int imageIndex)
        {
            DisplayName = displayName;
            Description = description;
            ImageIndex = imageIndex;
        }
    }

    public class ActionsPaneItemCollection : List<ActionsPaneItem>
    {
    }

    /// <summary>A control that a form view hosts and hands itself to when it is created.</summary>
    public interface IFormViewControl
    {
        void Initialize(FormView view);
    }

    /// <summary>A view of a scope node that shows a Windows Forms control.</summary>
    public class FormView
    {
        private readonly ActionsPaneItemCollection m_ActionsPaneItems = new ActionsPaneItemCollection();

        public Control Control { get; internal set; }

        public ScopeNode ScopeNode { get; internal set; }

        public ActionsPaneItemCollection ActionsPaneItems { get { return m_ActionsPaneItems; } }

        protected virtual void OnInitialize(AsyncStatus status)
        {
        }

        protected virtual void OnAction(Action action, AsyncStatus status)
        {
        }

        protected virtual void OnShutdown(SyncStatus status)
        {
        }

        internal void Initialize()
        {
            IFormViewControl viewControl = Control as IFormViewControl;
            if (viewControl != null)
            {
                viewControl.Initialize(this);
            }
            OnInitialize(new AsyncStatus());
        }

        internal void DoAction(Action action)
        {
            OnAction(action, new AsyncStatus());
        }

        internal void Shutdown()
        {
            OnShutdown(new SyncStatus());
        }
    }

    /// <summary>Installs a snap-in's console registration; run by installutil.</summary>
    public class SnapInInstaller : Installer
    {
    }
}
