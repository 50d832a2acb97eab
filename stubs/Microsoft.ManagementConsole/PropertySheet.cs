// Stand-in for the management console's snap-in library: property pages and the sheet that shows them.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Microsoft.ManagementConsole.Advanced;

namespace Microsoft.ManagementConsole.Advanced
{
    /// <summary>The text, caption, buttons and icon of a message box the console shows.</summary>
    public class MessageBoxParameters
    {
        public string Text { get; set; }
        public string Caption { get; set; }
        public MessageBoxButtons Buttons { get; set; }
        public MessageBoxIcon Icon { get; set; }
    }
}

namespace Microsoft.ManagementConsole
{
    /// <summary>One tab of a property sheet.</summary>
    public class PropertyPage
    {
        private bool m_Dirty;

        public string Title { get; set; }

        public Control Control { get; set; }

        public PropertySheet ParentSheet { get; internal set; }

        /// <summary>Set when the page holds changes; the sheet enables Apply while a page is dirty.</summary>
        public bool Dirty
        {
            get { return m_Dirty; }
            set
            {
                m_Dirty = value;
                if (ParentSheet != null)
                {
                    ParentSheet.UpdateApplyButton();
                }
            }
        }

        protected virtual void OnInitialize()
        {
        }

        protected virtual void OnSetActive()
        {
        }

        protected virtual bool OnApply()
        {
            return true;
        }

        protected virtual bool OnOK()
        {
            return OnApply();
        }

        internal void Initialize() { OnInitialize(); }
        internal void SetActive() { OnSetActive(); }
        internal bool Apply() { return OnApply(); }
        internal bool OK() { return OnOK(); }
    }

    public class PropertyPageCollection : List<PropertyPage>
    {
    }

    /// <summary>
    /// The console's property sheet: a window with a tab for each page and OK, Cancel and Apply.
    /// Apply is enabled while a page is dirty; Apply and OK hand on to every page and clear Dirty
    /// of those that succeed; a page that fails becomes the active tab and the sheet stays open.
    /// </summary>
    public class PropertySheet
    {
        private readonly PropertyPageCollection m_Pages;
        private readonly Form m_Form = new Form();
        private readonly TabControl m_Tabs = new TabControl();
        private readonly Button m_Apply = new Button();

        public PropertySheet(string title, PropertyPageCollection pages)
        {
            m_Pages = pages;
            m_Form.Text = title;
            m_Form.ClientSize = new Size(430, 500);
            m_Form.FormBorderStyle = FormBorderStyle.FixedDialog;
            m_Form.StartPosition = FormStartPosition.CenterScreen;
            m_Tabs.SetBounds(6, 6, 418, 452);

            foreach (PropertyPage page in m_Pages)
            {
                page.ParentSheet = this;
                TabPage tab = new TabPage(page.Title);
                if (page.Control != null)
                {
                    page.Control.Dock = DockStyle.Fill;
                    tab.Controls.Add(page.Control);
                }
                m_Tabs.TabPages.Add(tab);
            }
            foreach (PropertyPage page in m_Pages)
            {
                page.Initialize();
            }

            Button ok = new Button();
            ok.Text = "OK";
            ok.SetBounds(186, 466, 75, 25);
            ok.Click += delegate { if (ApplyPages(true)) { m_Form.DialogResult = DialogResult.OK; } };
            Button cancel = new Button();
            cancel.Text = "Cancel";
            cancel.SetBounds(267, 466, 75, 25);
            cancel.Click += delegate { m_Form.DialogResult = DialogResult.Cancel; };
            m_Apply.Text = "Apply";
            m_Apply.SetBounds(348, 466, 75, 25);
            m_Apply.Click += delegate { ApplyPages(false); };

            m_Form.Controls.AddRange(new Control[] { m_Tabs, ok, cancel, m_Apply });
            m_Form.CancelButton = cancel;
            m_Tabs.SelectedIndexChanged += delegate { ActivePage.SetActive(); };
            m_Form.Shown += delegate { ActivePage.SetActive(); };
            UpdateApplyButton();
        }

        public Form Window { get { return m_Form; } }

        public PropertyPageCollection Pages { get { return m_Pages; } }

        public bool ApplyEnabled { get { return m_Apply.Enabled; } }

        public PropertyPage ActivePage { get { return m_Pages[m_Tabs.SelectedIndex]; } }

        public void SetActivePage(int index)
        {
            if (index >= 0 && index < m_Pages.Count && index != m_Tabs.SelectedIndex)
            {
                m_Tabs.SelectedIndex = index;
            }
        }

        public DialogResult ShowDialog(Form form)
        {
            return form.ShowDialog(m_Form.Visible ? m_Form : null);
        }

        public DialogResult ShowDialog(MessageBoxParameters parameters)
        {
            return MessageBox.Show(parameters.Text, parameters.Caption, parameters.Buttons, parameters.Icon);
        }

        /// <summary>Shows the sheet until OK or Cancel.</summary>
        public DialogResult Show()
        {
            return m_Form.ShowDialog();
        }

        /// <summary>Hands Apply (or OK) to every page in tab order; false at the first page that fails.</summary>
        public bool ApplyPages(bool ok)
        {
            foreach (PropertyPage page in m_Pages)
            {
                if (!(ok ? page.OK() : page.Apply()))
                {
                    SetActivePage(m_Pages.IndexOf(page));
                    return false;
                }
                page.Dirty = false;
            }
            return true;
        }

        internal void UpdateApplyButton()
        {
            m_Apply.Enabled = m_Pages.Exists(p => p.Dirty);
        }
    }
}
