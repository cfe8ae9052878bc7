/*
 * Collects a descriptive status: text, one of four statuses with description, and an optional
 * return time. Nothing is sent from here. The caller reads the properties after the dialog closes
 * with OK. Both buttons close the dialog through their DialogResult alone.
 */
using System;
using System.Windows.Forms;
using GGdotNet;

namespace GGClonePPC2 {
    /// <summary>
    /// Descriptive status: description, status and an optional return time.
    /// </summary>
    public class FormStatus : System.Windows.Forms.Form {
        /// <summary>
        /// The array index equals the combo position, so its order must match the four items added
        /// in InitializeComponent.
        /// </summary>
        private static readonly GGLite.GGUserStatusEnum[] statuses = {
            GGLite.GGUserStatusEnum.usAvailableDesc,
            GGLite.GGUserStatusEnum.usBusyDesc,
            GGLite.GGUserStatusEnum.usInvisibleDesc,
            GGLite.GGUserStatusEnum.usNotAvailableDesc
        };
        private System.Windows.Forms.TextBox textBoxDescription;
        private System.Windows.Forms.ComboBox comboBoxStatus;
        private System.Windows.Forms.CheckBox checkBoxBackLater;
        private System.Windows.Forms.DateTimePicker dateTimePickerBack;
        private System.Windows.Forms.Button buttonOK;
        private System.Windows.Forms.Button buttonCancel;

        public FormStatus() {
            InitializeComponent();
            comboBoxStatus.SelectedIndex = 0;
            // The default return time is one hour from now. StatusDate returns the picker value
            // whether or not BackLater is checked.
            dateTimePickerBack.Value = DateTime.Now.AddHours(1);
        }

        public string StatusDesc {
            get { return textBoxDescription.Text; }
        }

        public GGLite.GGUserStatusEnum Status {
            get { return statuses[comboBoxStatus.SelectedIndex]; }
        }

        public bool BackLater {
            get { return checkBoxBackLater.Checked; }
        }

        public DateTime StatusDate {
            get { return dateTimePickerBack.Value; }
        }

        /// <summary>
        /// The description box has MaxLength 70, which caps the length StatusDesc can return.
        /// </summary>
        private void InitializeComponent() {
            this.textBoxDescription = new System.Windows.Forms.TextBox();
            this.comboBoxStatus = new System.Windows.Forms.ComboBox();
            this.checkBoxBackLater = new System.Windows.Forms.CheckBox();
            this.dateTimePickerBack = new System.Windows.Forms.DateTimePicker();
            this.buttonOK = new System.Windows.Forms.Button();
            this.buttonCancel = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // textBoxDescription
            // 
            this.textBoxDescription.Location = new System.Drawing.Point(4, 6);
            this.textBoxDescription.MaxLength = 70;
            this.textBoxDescription.Multiline = true;
            this.textBoxDescription.Name = "textBoxDescription";
            this.textBoxDescription.Size = new System.Drawing.Size(230, 48);
            this.textBoxDescription.TabIndex = 0;
            // 
            // comboBoxStatus
            // 
            this.comboBoxStatus.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxStatus.Items.Add("Dostępny");
            this.comboBoxStatus.Items.Add("Zajęty");
            this.comboBoxStatus.Items.Add("Niewidoczny");
            this.comboBoxStatus.Items.Add("Niedostępny");
            this.comboBoxStatus.Location = new System.Drawing.Point(4, 60);
            this.comboBoxStatus.Name = "comboBoxStatus";
            this.comboBoxStatus.Size = new System.Drawing.Size(230, 22);
            this.comboBoxStatus.TabIndex = 1;
            // 
            // checkBoxBackLater
            // 
            this.checkBoxBackLater.Location = new System.Drawing.Point(4, 90);
            this.checkBoxBackLater.Name = "checkBoxBackLater";
            this.checkBoxBackLater.Size = new System.Drawing.Size(64, 20);
            this.checkBoxBackLater.TabIndex = 2;
            this.checkBoxBackLater.Text = "Będę:";
            // 
            // dateTimePickerBack
            // 
            this.dateTimePickerBack.CustomFormat = "yyyy-MM-dd HH:mm";
            this.dateTimePickerBack.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
            this.dateTimePickerBack.Location = new System.Drawing.Point(70, 88);
            this.dateTimePickerBack.Name = "dateTimePickerBack";
            this.dateTimePickerBack.Size = new System.Drawing.Size(164, 22);
            this.dateTimePickerBack.TabIndex = 3;
            // 
            // buttonOK
            // 
            this.buttonOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.buttonOK.Location = new System.Drawing.Point(96, 122);
            this.buttonOK.Name = "buttonOK";
            this.buttonOK.Size = new System.Drawing.Size(66, 24);
            this.buttonOK.TabIndex = 4;
            this.buttonOK.Text = "OK";
            // 
            // buttonCancel
            // 
            this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.buttonCancel.Location = new System.Drawing.Point(168, 122);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new System.Drawing.Size(66, 24);
            this.buttonCancel.TabIndex = 5;
            this.buttonCancel.Text = "Anuluj";
            // 
            // FormStatus
            // 
            this.AcceptButton = this.buttonOK;
            this.CancelButton = this.buttonCancel;
            this.ClientSize = new System.Drawing.Size(240, 156);
            this.Controls.Add(this.textBoxDescription);
            this.Controls.Add(this.comboBoxStatus);
            this.Controls.Add(this.checkBoxBackLater);
            this.Controls.Add(this.dateTimePickerBack);
            this.Controls.Add(this.buttonOK);
            this.Controls.Add(this.buttonCancel);
            this.Name = "FormStatus";
            this.Text = "Status opisowy";
            this.ResumeLayout(false);
        }
    }
}
