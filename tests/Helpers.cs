using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace GGClonePPC2.Tests {
    static class Helpers {
        const BindingFlags All = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance;

        public static T Field<T>(object o, string name) {
            return (T) o.GetType().GetField(name, All).GetValue(o);
        }

        public static object Call(object o, string name, params object[] args) {
            return o.GetType().GetMethod(name, All).Invoke(o, args);
        }

        /// Runs the action, closing each modal dialog that it opens; returns the dialogs' captions and texts.
        public static List<string> Dialogs(Action action) {
            List<string> seen = new List<string>();
            Timer timer = new Timer();
            timer.Interval = 300;
            timer.Tick += delegate {
                foreach (Form f in Forms()) {
                    if (f.Modal) {
                        FieldInfo text = f.GetType().GetField("msgbox_text", All);
                        seen.Add(f.Text + (text != null ? ": " + text.GetValue(f) : ""));
                        f.Close();
                    }
                }
            };
            timer.Start();
            try {
                action();
            } finally {
                timer.Stop();
            }
            return seen;
        }

        static List<Form> Forms() {
            List<Form> forms = new List<Form>();
            foreach (Form f in Application.OpenForms) {
                forms.Add(f);
            }
            return forms;
        }

        /// Lets queued BeginInvoke calls run until the condition holds.
        public static bool Wait(Func<bool> condition, int seconds = 10) {
            DateTime end = DateTime.Now.AddSeconds(seconds);
            while (!condition() && DateTime.Now < end) {
                Application.DoEvents();
                System.Threading.Thread.Sleep(50);
            }
            return condition();
        }
    }
}
