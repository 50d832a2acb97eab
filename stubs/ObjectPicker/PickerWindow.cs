// Stand-in for the Windows picker dialogs: a small window listing directory objects to choose.
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;
using DalroTo.StandIns;

namespace ObjectPickerStandIn
{
    /// <summary>An object of the directory stand-in's store.</summary>
    internal class DirectoryObject
    {
        public string Dn;
        public string Name;
        public string Class;
        public Dictionary<string, string> Properties;

        /// <summary>The entries of the given classes in directory.xml of the stand-ins' data folder.</summary>
        public static List<DirectoryObject> Load(params string[] classes)
        {
            XDocument store = XDocument.Load(StubDataFile.PathOf("directory.xml"));
            return store.Root.Elements("entry")
                .Where(e => classes.Contains((string)e.Attribute("class"), System.StringComparer.OrdinalIgnoreCase))
                .Select(e => new DirectoryObject
                {
                    Dn = (string)e.Attribute("dn"),
                    Name = ((string)e.Attribute("dn")).Split(',')[0].Substring(3),
                    Class = (string)e.Attribute("class"),
                    Properties = e.Elements("property").GroupBy(p => (string)p.Attribute("name")).ToDictionary(g => g.Key, g => g.First().Value),
                })
                .ToList();
        }

        public string Property(string name)
        {
            string value;
            return Properties.TryGetValue(name, out value) ? value : null;
        }
    }

    /// <summary>
    /// The real picker dialogs let the user type and check names and choose object types and
    /// locations; this window offers only a list of the loaded names, with OK and Cancel.
    /// </summary>
    internal class PickerWindow : Form
    {
        private readonly ListBox m_List = new ListBox();
        private readonly List<DirectoryObject> m_Objects;

        public PickerWindow(string title, List<DirectoryObject> objects, bool multiSelect)
        {
            m_Objects = objects;
            Text = title;
            ClientSize = new Size(360, 260);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            m_List.SetBounds(12, 12, 336, 200);
            m_List.SelectionMode = multiSelect ? SelectionMode.MultiExtended : SelectionMode.One;
            m_List.Items.AddRange(objects.Select(o => (object)o.Name).ToArray());
            Button ok = new Button { Text = "OK", DialogResult = DialogResult.OK };
            ok.SetBounds(192, 224, 75, 25);
            Button cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel };
            cancel.SetBounds(273, 224, 75, 25);
            Controls.AddRange(new Control[] { m_List, ok, cancel });
            AcceptButton = ok;
            CancelButton = cancel;
        }

        /// <summary>The chosen objects, or null when the window was cancelled or nothing was chosen.</summary>
        public List<DirectoryObject> Choose()
        {
            if (ShowDialog() != DialogResult.OK || m_List.SelectedIndices.Count == 0)
            {
                return null;
            }
            return m_List.SelectedIndices.Cast<int>().Select(i => m_Objects[i]).ToList();
        }
    }
}
