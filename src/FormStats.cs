/*
 * Shows traffic for a GGLite connection. Byte totals are read from GGLite each time the labels
 * refresh. Packet counts are kept by this form through its two public handlers, which the caller
 * subscribes to GGLite's packet events. Each handler hands the work to the form's UI thread with
 * BeginInvoke, so the counters and labels change only there.
 */
using System;
using System.Windows.Forms;
using GGdotNet;

namespace GGClonePPC2 {
    /// <summary>
    /// Traffic figures of the GG connection.
    /// </summary>
    public class FormStats : System.Windows.Forms.Form {
        private System.Windows.Forms.Label labelSend;
        private System.Windows.Forms.Label labelReceived;
        private System.Windows.Forms.Button buttonClose;
        private GGLite ggLite;
        /// <summary>
        /// Counting starts at zero when the form is created, so these show only packets seen while
        /// the form exists. The byte totals are GGLite's own.
        /// </summary>
        private int packetsSend = 0;
        private int packetsReceived = 0;

        public FormStats(GGLite ggLite) {
            this.ggLite = ggLite;
            InitializeComponent();
            UpdateStats();
        }

        public void ggLite_SendNewPacket(object sender, GGLite.SendNewPacketEventArgs args) {
            // BeginInvoke needs a window handle. Events raised before the handle exists or after
            // it is gone are dropped and not counted.
            if (IsHandleCreated) {
                GGLite.SendNewPacketHandler ph = new GGLite.SendNewPacketHandler(ggLite_PerformSendNewPacket);
                this.BeginInvoke(ph, new object[] { sender, args });
            }
        }

        private void ggLite_PerformSendNewPacket(object sender, GGLite.SendNewPacketEventArgs args) {
            packetsSend++;
            UpdateStats();
        }

        public void ggLite_RecvNewPacket(object sender, GGLite.RecvNewPacketEventArgs args) {
            if (IsHandleCreated) {
                GGLite.RecvNewPacketHandler ph = new GGLite.RecvNewPacketHandler(ggLite_PerformRecvNewPacket);
                this.BeginInvoke(ph, new object[] { sender, args });
            }
        }

        private void ggLite_PerformRecvNewPacket(object sender, GGLite.RecvNewPacketEventArgs args) {
            packetsReceived++;
            UpdateStats();
        }

        /// <summary>
        /// The constructor calls this after InitializeComponent because the labels must already
        /// exist.
        /// </summary>
        private void UpdateStats() {
            labelSend.Text = "Wysłano: " + ggLite.BytesSend + " B, pakietów: " + packetsSend;
            labelReceived.Text = "Odebrano: " + ggLite.BytesReceived + " B, pakietów: " + packetsReceived;
        }

        private void InitializeComponent() {
            this.labelSend = new System.Windows.Forms.Label();
            this.labelReceived = new System.Windows.Forms.Label();
            this.buttonClose = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // labelSend
            // 
            this.labelSend.Location = new System.Drawing.Point(4, 8);
            this.labelSend.Name = "labelSend";
            this.labelSend.Size = new System.Drawing.Size(230, 20);
            // 
            // labelReceived
            // 
            this.labelReceived.Location = new System.Drawing.Point(4, 34);
            this.labelReceived.Name = "labelReceived";
            this.labelReceived.Size = new System.Drawing.Size(230, 20);
            // 
            // buttonClose
            // 
            this.buttonClose.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.buttonClose.Location = new System.Drawing.Point(168, 64);
            this.buttonClose.Name = "buttonClose";
            this.buttonClose.Size = new System.Drawing.Size(66, 24);
            this.buttonClose.TabIndex = 0;
            this.buttonClose.Text = "Zamknij";
            // 
            // FormStats
            // 
            this.AcceptButton = this.buttonClose;
            this.ClientSize = new System.Drawing.Size(240, 96);
            this.Controls.Add(this.labelSend);
            this.Controls.Add(this.labelReceived);
            this.Controls.Add(this.buttonClose);
            this.Name = "FormStats";
            this.Text = "Statystyki";
            this.ResumeLayout(false);
        }
    }
}
