using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace GGClonePPC2.Tests {
    static class Helpers {
        const BindingFlags All = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance;

        /// No settings file; user 1001 with password "tajne", no contacts.
        public static void NewSettings() {
            // Settings live in the static Program.Config, shared by every test, which is why test
            // parallelization is disabled for the assembly.
            System.IO.File.Delete(Program.APP_PATH + "GGClonePPC2.xml");
            Program.Config.Login = 1001;
            Program.Config.Password = "tajne";
            Program.Config.KeepStatus = false;
            Program.Config.ContactList = new ContactList();
        }

        /// The contact dialog, shown, with a GG number and a nickname typed in.
        public static FormContact ContactForm(string number, string nickname) {
            FormContact contact = new FormContact();
            contact.Show();
            Field<TextBox>(contact, "textBoxNumber").Text = number;
            Field<TextBox>(contact, "textBoxNickname").Text = nickname;
            return contact;
        }

        public static T Field<T>(object o, string name) {
            // GetField gives null for an unknown name, so a misspelt field fails here with
            // NullReferenceException.
            return (T) o.GetType().GetField(name, All).GetValue(o);
        }

        public static object Call(object o, string name, params object[] args) {
            return o.GetType().GetMethod(name, All).Invoke(o, args);
        }

        /// Runs the action and waits for the modal dialogs that it opens: each is answered (closed when
        /// there is no answer, kept open while the answer is None); returns their captions and texts.
        public static List<string> Dialogs(Action action, Func<Form, DialogResult> answer = null) {
            List<string> seen = new List<string>();
            List<Form> known = new List<Form>();
            // The control gets its handle on the calling thread, so the timer's BeginInvoke runs
            // check on that thread, where the forms live.
            Control owner = new Control();
            owner.CreateControl();
            MethodInvoker check = delegate {
                foreach (Form f in Forms()) {
                    if (!f.Modal) {
                        continue;
                    }
                    if (!known.Contains(f)) {
                        known.Add(f);
                        // Forms without a msgbox_text field are recorded by their caption only.
                        FieldInfo text = f.GetType().GetField("msgbox_text", All);
                        seen.Add(f.Text + (text != null ? ": " + text.GetValue(f) : ""));
                    }
                    // Without an answer function, every dialog is cancelled; a None answer leaves
                    // it open, so check sees it again on the next tick.
                    DialogResult result = answer == null ? DialogResult.Cancel : answer(f);
                    if (result != DialogResult.None) {
                        f.DialogResult = result;
                    }
                }
            };
            // a thread timer wakes the modal loops of Mono's WinForms, which a WinForms timer does not always
            System.Threading.Timer timer = new System.Threading.Timer(delegate { owner.BeginInvoke(check); }, null, 300, 300);
            try {
                action();
                // The wait needs at least one dialog seen, so an action that opens none always
                // takes the full timeout.
                Wait(() => seen.Count > 0 && Forms().TrueForAll(f => !f.Modal));
            } finally {
                timer.Dispose();
                owner.Dispose();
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
                // DoEvents runs the queued BeginInvoke calls and modal loops on this thread;
                // sleeping alone would never let them run.
                Application.DoEvents();
                System.Threading.Thread.Sleep(50);
            }
            // The condition is checked again after the loop, so a timeout comes back as false for
            // the caller to assert.
            return condition();
        }
    }
}
