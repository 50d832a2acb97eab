using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

namespace EVTANEX.Tests
{
    /// <summary>
    /// Closes the message boxes the code under test shows and keeps their texts.
    /// </summary>
    public sealed class MessageRecorder : IDisposable
    {
        private readonly Timer m_Timer = new Timer();

        public List<string> Messages { get; private set; }

        public MessageRecorder()
        {
            Messages = new List<string>();
            m_Timer.Interval = 50;
            m_Timer.Tick += delegate
            {
                foreach (Form form in Application.OpenForms.Cast<Form>().Where(f => f.GetType().Name == "MessageBoxForm").ToList())
                {
                    FieldInfo text = form.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
                    Messages.Add((string)text.GetValue(form));
                    form.Close();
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
