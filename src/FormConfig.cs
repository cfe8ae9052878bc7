/*
 * Edits the program's account, sound and connection options held in Program.Config. The
 * constructor copies the current values into the controls. OK validates the number and only then
 * writes every value back and sets DialogResult. A rejected number keeps the dialog open with
 * nothing changed. Cancel closes through CancelButton and leaves Program.Config untouched.
 */
using System;
using System.Windows.Forms;

namespace GGClonePPC2 {
    /// <summary>
    /// Program's options: GG account, sound notification and connection.
    /// </summary>
    public class FormConfig : System.Windows.Forms.Form {
        private System.Windows.Forms.Label labelLogin;
        private System.Windows.Forms.TextBox textBoxLogin;
        private System.Windows.Forms.Label labelPassword;
        private System.Windows.Forms.TextBox textBoxPassword;
        private System.Windows.Forms.Label labelSound;
        private System.Windows.Forms.ComboBox comboBoxSound;
        private System.Windows.Forms.CheckBox checkBoxKeepStatus;
        private System.Windows.Forms.CheckBox checkBoxForceOpenConnection;
        private System.Windows.Forms.Button buttonOK;
        private System.Windows.Forms.Button buttonCancel;

        public FormConfig() {
            InitializeComponent();
            // A stored number of 0 or less leaves the box empty instead of showing it.
            if (Program.Config.Login > 0) {
                textBoxLogin.Text = Program.Config.Login.ToString();
            }
            textBoxPassword.Text = Program.Config.Password;
            // The combo position and the SoundNotifyEnum value are cast into each other, so the
            // order of the three items must match the enum's numbering.
            comboBoxSound.SelectedIndex = (int) Program.Config.SoundNotify;
            checkBoxKeepStatus.Checked = Program.Config.KeepStatus;
            checkBoxForceOpenConnection.Checked = Program.Config.ForceOpenConnection;
        }

        public int SoundNotifyValue {
            get { return comboBoxSound.SelectedIndex; }
        }

        public bool ForceOpenConnection {
            get { return checkBoxForceOpenConnection.Checked; }
        }

        private void buttonOK_Click(object sender, EventArgs e) {
            int login;
            // Rejects empty text, non-numeric text, 0 and negative numbers. Returning before
            // DialogResult is set keeps the dialog open.
            if (!int.TryParse(textBoxLogin.Text, out login) || login <= 0) {
                MessageBox.Show("Numer GG musi być liczbą.", Program.APP_NAME);
                return;
            }
            Program.Config.Login = login;
            Program.Config.Password = textBoxPassword.Text;
            Program.Config.SoundNotify = (AppSettings.SoundNotifyEnum) SoundNotifyValue;
            Program.Config.KeepStatus = checkBoxKeepStatus.Checked;
            Program.Config.ForceOpenConnection = ForceOpenConnection;
            DialogResult = DialogResult.OK;
        }

        private void InitializeComponent() {
            this.labelLogin = new System.Windows.Forms.Label();
            this.textBoxLogin = new System.Windows.Forms.TextBox();
            this.labelPassword = new System.Windows.Forms.Label();
            this.textBoxPassword = new System.Windows.Forms.TextBox();
            this.labelSound = new System.Windows.Forms.Label();
            this.comboBoxSound = new System.Windows.Forms.ComboBox();
            this.checkBoxKeepStatus = new System.Windows.Forms.CheckBox();
            this.checkBoxForceOpenConnection = new System.Windows.Forms.CheckBox();
            this.buttonOK = new System.Windows.Forms.Button();
            this.buttonCancel = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // labelLogin
            // 
            this.labelLogin.Location = new System.Drawing.Point(4, 8);
            this.labelLogin.Size = new System.Drawing.Size(90, 20);
            this.labelLogin.Text = "Numer GG:";
            // 
            // textBoxLogin
            // 
            this.textBoxLogin.Location = new System.Drawing.Point(96, 6);
            this.textBoxLogin.Name = "textBoxLogin";
            this.textBoxLogin.Size = new System.Drawing.Size(138, 21);
            this.textBoxLogin.TabIndex = 0;
            // 
            // labelPassword
            // 
            this.labelPassword.Location = new System.Drawing.Point(4, 36);
            this.labelPassword.Size = new System.Drawing.Size(90, 20);
            this.labelPassword.Text = "Hasło:";
            // 
            // textBoxPassword
            // 
            this.textBoxPassword.Location = new System.Drawing.Point(96, 34);
            this.textBoxPassword.Name = "textBoxPassword";
            this.textBoxPassword.PasswordChar = '*';
            this.textBoxPassword.Size = new System.Drawing.Size(138, 21);
            this.textBoxPassword.TabIndex = 1;
            // 
            // labelSound
            // 
            this.labelSound.Location = new System.Drawing.Point(4, 64);
            this.labelSound.Size = new System.Drawing.Size(90, 20);
            this.labelSound.Text = "Dźwięk:";
            // 
            // comboBoxSound
            // 
            this.comboBoxSound.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxSound.Items.Add("Nigdy");
            this.comboBoxSound.Items.Add("Nowa rozmowa");
            this.comboBoxSound.Items.Add("Każda wiadomość");
            this.comboBoxSound.Location = new System.Drawing.Point(96, 62);
            this.comboBoxSound.Name = "comboBoxSound";
            this.comboBoxSound.Size = new System.Drawing.Size(138, 22);
            this.comboBoxSound.TabIndex = 2;
            // 
            // checkBoxKeepStatus
            // 
            this.checkBoxKeepStatus.Location = new System.Drawing.Point(4, 92);
            this.checkBoxKeepStatus.Name = "checkBoxKeepStatus";
            this.checkBoxKeepStatus.Size = new System.Drawing.Size(230, 20);
            this.checkBoxKeepStatus.TabIndex = 3;
            this.checkBoxKeepStatus.Text = "Podtrzymuj status";
            // 
            // checkBoxForceOpenConnection
            // 
            this.checkBoxForceOpenConnection.Location = new System.Drawing.Point(4, 118);
            this.checkBoxForceOpenConnection.Name = "checkBoxForceOpenConnection";
            this.checkBoxForceOpenConnection.Size = new System.Drawing.Size(230, 20);
            this.checkBoxForceOpenConnection.TabIndex = 4;
            this.checkBoxForceOpenConnection.Text = "Utrzymuj połączenie otwarte";
            // 
            // buttonOK
            // 
            this.buttonOK.Location = new System.Drawing.Point(96, 150);
            this.buttonOK.Name = "buttonOK";
            this.buttonOK.Size = new System.Drawing.Size(66, 24);
            this.buttonOK.TabIndex = 5;
            this.buttonOK.Text = "OK";
            this.buttonOK.Click += new System.EventHandler(this.buttonOK_Click);
            // 
            // buttonCancel
            // 
            this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.buttonCancel.Location = new System.Drawing.Point(168, 150);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new System.Drawing.Size(66, 24);
            this.buttonCancel.TabIndex = 6;
            this.buttonCancel.Text = "Anuluj";
            // 
            // FormConfig
            // 
            this.AcceptButton = this.buttonOK;
            this.CancelButton = this.buttonCancel;
            this.ClientSize = new System.Drawing.Size(240, 184);
            this.Controls.Add(this.labelLogin);
            this.Controls.Add(this.textBoxLogin);
            this.Controls.Add(this.labelPassword);
            this.Controls.Add(this.textBoxPassword);
            this.Controls.Add(this.labelSound);
            this.Controls.Add(this.comboBoxSound);
            this.Controls.Add(this.checkBoxKeepStatus);
            this.Controls.Add(this.checkBoxForceOpenConnection);
            this.Controls.Add(this.buttonOK);
            this.Controls.Add(this.buttonCancel);
            this.Name = "FormConfig";
            this.Text = "Opcje";
            this.ResumeLayout(false);
        }
    }
}
