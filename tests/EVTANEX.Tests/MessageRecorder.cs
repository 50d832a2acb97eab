using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

namespace EVTANEX.Tests
{
    /// <summary>
    /// Closes the message boxes the code under test shows and keeps their texts; the dialogs
    /// named in Dialogs are handed to their handler once, as a user would answer them.
    /// </summary>
    public sealed class MessageRecorder : IDisposable
    {
        private readonly Timer m_Timer = new Timer();

        public List<string> Messages { get; private set; }

        public Dictionary<string, Action<Form>> Dialogs { get; private set; }

        private readonly HashSet<Form> m_Handled = new HashSet<Form>();

        /// <summary>Every control below a control, depth first.</summary>
        public static IEnumerable<Control> AllControls(Control control)
        {
            foreach (Control child in control.Controls)
            {
                yield return child;
                foreach (Control grandChild in AllControls(child))
                {
                    yield return grandChild;
                }
            }
        }

        /// <summary>A control of a dialog, by its field name.</summary>
        public static T Field<T>(Control form, string name)
        {
            return (T)form.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
        }

        public MessageRecorder()
        {
            Messages = new List<string>();
            Dialogs = new Dictionary<string, Action<Form>>();
            m_Timer.Interval = 50;
            m_Timer.Tick += delegate
            {
                foreach (Form form in Application.OpenForms.Cast<Form>().Where(f => f.GetType().Name == "MessageBoxForm").ToList())
                {
                    FieldInfo text = form.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
                    Messages.Add((string)text.GetValue(form));
                    form.Close();
                }
                foreach (Form form in Application.OpenForms.Cast<Form>().Where(f => f.Visible && Dialogs.ContainsKey(f.GetType().Name) && !m_Handled.Contains(f)).ToList())
                {
                    m_Handled.Add(form);
                    Dialogs[form.GetType().Name](form);
                }
            };
            m_Timer.Start();
        }

        public void Dispose()
        {
            m_Timer.Dispose();
        }
    }
}
