/*
 * Keeps one conversation per GG number as a tab page. GetTabPage finds the tab for a number among
 * the control's pages or builds a new one, and the caller must add a new tab to the control
 * itself. Messages arrive as HTML and are printed as plain lines in a read-only box. Sending
 * passes the typed text to the shared GGLite connection and then echoes it through the same
 * printing path.
 */
using System;
using System.Data;
using System.Net;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace GGClonePPC2 {
    /// <summary>
    /// A tab with the talk with one person.
    /// </summary>
    public class TalkTabPage : TabPage {
        private System.Windows.Forms.TextBox textBoxTalk;
        private System.Windows.Forms.TextBox textBoxMessage;
        private System.Windows.Forms.Panel panelSend;
        private System.Windows.Forms.Button buttonSend;
        private System.Windows.Forms.Button buttonClose;
        private int uin;
        /// <summary>
        /// Null when the tab was opened by number alone, and then the title and the nickname fall
        /// back to the number.
        /// </summary>
        private DataRow contact;

        private TalkTabPage(int uin, DataRow contact) {
            this.uin = uin;
            this.contact = contact;
            InitializeComponent();
            this.Text = GetSenderNickname();
        }

        public static TalkTabPage GetTabPage(TabControl tabControl, int uin) {
            return GetTabPage(tabControl, uin, null);
        }

        public static TalkTabPage GetTabPage(TabControl tabControl, DataRow contact) {
            return GetTabPage(tabControl, (int) contact["ggnumber"], contact);
        }

        private static TalkTabPage GetTabPage(TabControl tabControl, int uin, DataRow contact) {
            foreach (TabPage tp in tabControl.TabPages) {
                TalkTabPage talk = tp as TalkTabPage;
                if (talk != null && talk.uin == uin) {
                    return talk;
                }
            }
            return new TalkTabPage(uin, contact);
        }

        public string GetSenderNickname() {
            if (contact != null) {
                return contact["nickname"].ToString();
            }
            return uin.ToString();
        }

        public void PrintMessage(TalkMessage message) {
            string body = Regex.Replace(message.MsgBody, "<img src=\"file://(?<path>[^\"]*)\" />", "[${path}]");
            body = WebUtility.HtmlDecode(Regex.Replace(body, "<[^>]*>", ""));
            textBoxTalk.AppendText(message.Nickname + " (" + message.Time.ToShortTimeString() + "):\r\n" + body + "\r\n");
        }

        private void buttonSend_Click(object sender, EventArgs e) {
            if (textBoxMessage.Text == "") {
                return;
            }
            FormMain.GGLite.GGSendMessage(uin, textBoxMessage.Text);
            // The text is encoded first because PrintMessage treats the body as HTML and decodes
            // its entities.
            PrintMessage(new TalkMessage(Program.Config.Login, "Ja", DateTime.Now, Utils.HtmlEncode(textBoxMessage.Text)));
            textBoxMessage.Text = "";
        }

        private void buttonClose_Click(object sender, EventArgs e) {
            ((TabControl) Parent).TabPages.Remove(this);
            // Once the tab is removed, GetTabPage no longer finds it and builds a fresh tab for
            // this number.
            Dispose();
        }

        private void InitializeComponent() {
            this.textBoxTalk = new System.Windows.Forms.TextBox();
            this.textBoxMessage = new System.Windows.Forms.TextBox();
            this.panelSend = new System.Windows.Forms.Panel();
            this.buttonSend = new System.Windows.Forms.Button();
            this.buttonClose = new System.Windows.Forms.Button();
            this.panelSend.SuspendLayout();
            this.SuspendLayout();
            // 
            // textBoxTalk
            // 
            this.textBoxTalk.Dock = System.Windows.Forms.DockStyle.Fill;
            this.textBoxTalk.Multiline = true;
            this.textBoxTalk.Name = "textBoxTalk";
            this.textBoxTalk.ReadOnly = true;
            this.textBoxTalk.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.textBoxTalk.TabIndex = 0;
            // 
            // panelSend
            // 
            this.panelSend.Controls.Add(this.textBoxMessage);
            this.panelSend.Controls.Add(this.buttonSend);
            this.panelSend.Controls.Add(this.buttonClose);
            this.panelSend.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.panelSend.Name = "panelSend";
            this.panelSend.Size = new System.Drawing.Size(240, 44);
            // 
            // textBoxMessage
            // 
            this.textBoxMessage.Dock = System.Windows.Forms.DockStyle.Fill;
            this.textBoxMessage.Multiline = true;
            this.textBoxMessage.Name = "textBoxMessage";
            this.textBoxMessage.TabIndex = 1;
            // 
            // buttonSend
            // 
            this.buttonSend.Dock = System.Windows.Forms.DockStyle.Right;
            this.buttonSend.Name = "buttonSend";
            this.buttonSend.Size = new System.Drawing.Size(52, 44);
            this.buttonSend.TabIndex = 2;
            this.buttonSend.Text = "Wyślij";
            this.buttonSend.Click += new System.EventHandler(this.buttonSend_Click);
            // 
            // buttonClose
            // 
            this.buttonClose.Dock = System.Windows.Forms.DockStyle.Right;
            this.buttonClose.Name = "buttonClose";
            this.buttonClose.Size = new System.Drawing.Size(52, 44);
            this.buttonClose.TabIndex = 3;
            this.buttonClose.Text = "Zamknij";
            this.buttonClose.Click += new System.EventHandler(this.buttonClose_Click);
            // 
            // TalkTabPage
            // 
            this.Controls.Add(this.textBoxTalk);
            this.Controls.Add(this.panelSend);
            this.panelSend.ResumeLayout(false);
            this.ResumeLayout(false);
        }
    }
}
