// Stand-in for Microsoft.WindowsCE.Forms, the device's shell (notification balloon and
// soft input panel), which exists only on Windows Mobile. It holds only the members that
// GGClonePPC2 uses; a notification made visible is written to standard output.
using System;
using System.ComponentModel;
using System.Drawing;

namespace Microsoft.WindowsCE.Forms {
    public class BalloonChangedEventArgs : EventArgs {
        private bool visible;

        public BalloonChangedEventArgs(bool visible) {
            this.visible = visible;
        }

        public bool Visible {
            get { return visible; }
        }
    }

    public delegate void BalloonChangedEventHandler(object sender, BalloonChangedEventArgs e);

    public class Notification : Component {
        private bool visible;

        public string Caption { get; set; }
        public string Text { get; set; }
        public Icon Icon { get; set; }
        public int InitialDuration { get; set; }

        public event BalloonChangedEventHandler BalloonChanged;

        public bool Visible {
            get { return visible; }
            set {
                visible = value;
                if (value) {
                    Console.WriteLine("Notification: " + Caption + ": " + Text);
                }
            }
        }
    }

    public class InputPanel : Component {
        public event EventHandler EnabledChanged;

        public bool Enabled { get; set; }

        public Rectangle VisibleDesktop {
            get { return new Rectangle(0, 0, 240, 188); }
        }
    }
}
