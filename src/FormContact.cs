/*
 * Adds a new contact or edits an existing row of the contact table, chosen by the constructor
 * used. Without a row, OK adds the contact through Program.Config.ContactList.AddContact. With a
 * row, OK writes the fields into that DataRow in place. Both paths first require a positive number
 * and a nickname that is not blank. A duplicate shows a message and keeps the dialog open. The
 * combo's position is translated to a notify status through one shared array in both directions.
 */
using System;
using System.Data;
using System.Windows.Forms;
using GGdotNet;

namespace GGClonePPC2 {
    /// <summary>
    /// A new contact, or the given contact's data.
    /// </summary>
    public class FormContact : System.Windows.Forms.Form {
        /// <summary>
        /// The array index equals the combo position, so its order must match the items Kumpel,
        /// Przyjaciel and Zablokowany.
        /// </summary>
        private static readonly GGLite.GGNotifyUserStatusEnum[] notifyStatuses = {
            GGLite.GGNotifyUserStatusEnum.nusBuddy,
            GGLite.GGNotifyUserStatusEnum.nusFriend,
            GGLite.GGNotifyUserStatusEnum.nusBlocked
        };
        private System.Windows.Forms.Label labelNumber;
        private System.Windows.Forms.TextBox textBoxNumber;
        private System.Windows.Forms.Label labelNickname;
        private System.Windows.Forms.TextBox textBoxNickname;
        private System.Windows.Forms.ComboBox comboBoxType;
        private System.Windows.Forms.Label labelFirstname;
        private System.Windows.Forms.TextBox textBoxFirstname;
        private System.Windows.Forms.Label labelSurname;
        private System.Windows.Forms.TextBox textBoxSurname;
        private System.Windows.Forms.Label labelEmail;
        private System.Windows.Forms.TextBox textBoxEmail;
        private System.Windows.Forms.Label labelPhone;
        private System.Windows.Forms.TextBox textBoxPhone;
        private System.Windows.Forms.Label labelMobilePhone;
        private System.Windows.Forms.TextBox textBoxMobilePhone;
        private System.Windows.Forms.Button buttonOK;
        private System.Windows.Forms.Button buttonCancel;
        /// <summary>
        /// Null for a new contact. OK uses this to choose between adding a row and editing this
        /// one.
        /// </summary>
        private DataRow contact;

        public FormContact() {
            InitializeComponent();
            // Index 1 selects nusFriend as the default type for a new contact.
            comboBoxType.SelectedIndex = 1;
        }

        public FormContact(DataRow contact) {
            InitializeComponent();
            this.contact = contact;
            textBoxNumber.Text = contact["ggnumber"].ToString();
            textBoxNickname.Text = contact["nickname"].ToString();
            // The row's stored status is turned back into its combo position by finding it in the
            // same array.
            comboBoxType.SelectedIndex = Array.IndexOf(notifyStatuses, (GGLite.GGNotifyUserStatusEnum) contact["notifyStatus"]);
            textBoxFirstname.Text = contact["firstname"].ToString();
            textBoxSurname.Text = contact["surname"].ToString();
            textBoxEmail.Text = contact["email"].ToString();
            textBoxPhone.Text = contact["phone"].ToString();
            textBoxMobilePhone.Text = contact["mobilePhone"].ToString();
        }

        private void buttonOK_Click(object sender, EventArgs e) {
            int ggnumber;
            if (!int.TryParse(textBoxNumber.Text, out ggnumber) || ggnumber <= 0) {
                MessageBox.Show("Numer GG musi być liczbą.", Program.APP_NAME);
                return;
            }
            // A nickname made only of spaces is rejected. An accepted nickname is stored
            // untrimmed.
            if (textBoxNickname.Text.Trim() == "") {
                MessageBox.Show("Podaj pseudonim.", Program.APP_NAME);
                return;
            }
            GGLite.GGNotifyUserStatusEnum notifyStatus = notifyStatuses[comboBoxType.SelectedIndex];
            if (contact == null) {
                // A null return is treated as "already on the list". Surname is passed before
                // first name, so the argument order differs from the form's order.
                if (Program.Config.ContactList.AddContact(ggnumber, textBoxNickname.Text, notifyStatus, textBoxSurname.Text, textBoxFirstname.Text, textBoxEmail.Text, textBoxPhone.Text, textBoxMobilePhone.Text) == null) {
                    MessageBox.Show("Ten kontakt jest już na liście.", Program.APP_NAME);
                    return;
                }
            } else {
                try {
                    // Between BeginEdit and EndEdit the DataRow defers constraint checks. EndEdit
                    // throws ConstraintException if, for example, the number is changed to one
                    // another row already has. CancelEdit then restores the row's previous values.
                    contact.BeginEdit();
                    contact["ggnumber"] = ggnumber;
                    contact["nickname"] = textBoxNickname.Text;
                    contact["notifyStatus"] = notifyStatus;
                    contact["firstname"] = textBoxFirstname.Text;
                    contact["surname"] = textBoxSurname.Text;
                    contact["email"] = textBoxEmail.Text;
                    contact["phone"] = textBoxPhone.Text;
                    contact["mobilePhone"] = textBoxMobilePhone.Text;
                    contact.EndEdit();
                } catch (ConstraintException) {
                    contact.CancelEdit();
                    MessageBox.Show("Ten kontakt jest już na liście.", Program.APP_NAME);
                    return;
                }
            }
            // Reached only after a successful add or edit. Setting DialogResult closes the modal
            // dialog.
            DialogResult = DialogResult.OK;
        }

        private void InitializeComponent() {
            this.labelNumber = new System.Windows.Forms.Label();
            this.textBoxNumber = new System.Windows.Forms.TextBox();
            this.labelNickname = new System.Windows.Forms.Label();
            this.textBoxNickname = new System.Windows.Forms.TextBox();
            this.comboBoxType = new System.Windows.Forms.ComboBox();
            this.labelFirstname = new System.Windows.Forms.Label();
            this.textBoxFirstname = new System.Windows.Forms.TextBox();
            this.labelSurname = new System.Windows.Forms.Label();
            this.textBoxSurname = new System.Windows.Forms.TextBox();
            this.labelEmail = new System.Windows.Forms.Label();
            this.textBoxEmail = new System.Windows.Forms.TextBox();
            this.labelPhone = new System.Windows.Forms.Label();
            this.textBoxPhone = new System.Windows.Forms.TextBox();
            this.labelMobilePhone = new System.Windows.Forms.Label();
            this.textBoxMobilePhone = new System.Windows.Forms.TextBox();
            this.buttonOK = new System.Windows.Forms.Button();
            this.buttonCancel = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // labelNumber
            // 
            this.labelNumber.Location = new System.Drawing.Point(4, 8);
            this.labelNumber.Size = new System.Drawing.Size(90, 20);
            this.labelNumber.Text = "Numer GG:";
            // 
            // textBoxNumber
            // 
            this.textBoxNumber.Location = new System.Drawing.Point(96, 6);
            this.textBoxNumber.Name = "textBoxNumber";
            this.textBoxNumber.Size = new System.Drawing.Size(138, 21);
            this.textBoxNumber.TabIndex = 0;
            // 
            // labelNickname
            // 
            this.labelNickname.Location = new System.Drawing.Point(4, 36);
            this.labelNickname.Size = new System.Drawing.Size(90, 20);
            this.labelNickname.Text = "Pseudonim:";
            // 
            // textBoxNickname
            // 
            this.textBoxNickname.Location = new System.Drawing.Point(96, 34);
            this.textBoxNickname.Name = "textBoxNickname";
            this.textBoxNickname.Size = new System.Drawing.Size(138, 21);
            this.textBoxNickname.TabIndex = 1;
            // 
            // comboBoxType
            // 
            this.comboBoxType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxType.Items.Add("Kumpel");
            this.comboBoxType.Items.Add("Przyjaciel");
            this.comboBoxType.Items.Add("Zablokowany");
            this.comboBoxType.Location = new System.Drawing.Point(96, 62);
            this.comboBoxType.Name = "comboBoxType";
            this.comboBoxType.Size = new System.Drawing.Size(138, 22);
            this.comboBoxType.TabIndex = 2;
            // 
            // labelFirstname
            // 
            this.labelFirstname.Location = new System.Drawing.Point(4, 92);
            this.labelFirstname.Size = new System.Drawing.Size(90, 20);
            this.labelFirstname.Text = "Imię:";
            // 
            // textBoxFirstname
            // 
            this.textBoxFirstname.Location = new System.Drawing.Point(96, 90);
            this.textBoxFirstname.Name = "textBoxFirstname";
            this.textBoxFirstname.Size = new System.Drawing.Size(138, 21);
            this.textBoxFirstname.TabIndex = 3;
            // 
            // labelSurname
            // 
            this.labelSurname.Location = new System.Drawing.Point(4, 120);
            this.labelSurname.Size = new System.Drawing.Size(90, 20);
            this.labelSurname.Text = "Nazwisko:";
            // 
            // textBoxSurname
            // 
            this.textBoxSurname.Location = new System.Drawing.Point(96, 118);
            this.textBoxSurname.Name = "textBoxSurname";
            this.textBoxSurname.Size = new System.Drawing.Size(138, 21);
            this.textBoxSurname.TabIndex = 4;
            // 
            // labelEmail
            // 
            this.labelEmail.Location = new System.Drawing.Point(4, 148);
            this.labelEmail.Size = new System.Drawing.Size(90, 20);
            this.labelEmail.Text = "E-mail:";
            // 
            // textBoxEmail
            // 
            this.textBoxEmail.Location = new System.Drawing.Point(96, 146);
            this.textBoxEmail.Name = "textBoxEmail";
            this.textBoxEmail.Size = new System.Drawing.Size(138, 21);
            this.textBoxEmail.TabIndex = 5;
            // 
            // labelPhone
            // 
            this.labelPhone.Location = new System.Drawing.Point(4, 176);
            this.labelPhone.Size = new System.Drawing.Size(90, 20);
            this.labelPhone.Text = "Telefon:";
            // 
            // textBoxPhone
            // 
            this.textBoxPhone.Location = new System.Drawing.Point(96, 174);
            this.textBoxPhone.Name = "textBoxPhone";
            this.textBoxPhone.Size = new System.Drawing.Size(138, 21);
            this.textBoxPhone.TabIndex = 6;
            // 
            // labelMobilePhone
            // 
            this.labelMobilePhone.Location = new System.Drawing.Point(4, 204);
            this.labelMobilePhone.Size = new System.Drawing.Size(90, 20);
            this.labelMobilePhone.Text = "Komórka:";
            // 
            // textBoxMobilePhone
            // 
            this.textBoxMobilePhone.Location = new System.Drawing.Point(96, 202);
            this.textBoxMobilePhone.Name = "textBoxMobilePhone";
            this.textBoxMobilePhone.Size = new System.Drawing.Size(138, 21);
            this.textBoxMobilePhone.TabIndex = 7;
            // 
            // buttonOK
            // 
            this.buttonOK.Location = new System.Drawing.Point(96, 236);
            this.buttonOK.Name = "buttonOK";
            this.buttonOK.Size = new System.Drawing.Size(66, 24);
            this.buttonOK.TabIndex = 8;
            this.buttonOK.Text = "OK";
            this.buttonOK.Click += new System.EventHandler(this.buttonOK_Click);
            // 
            // buttonCancel
            // 
            this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.buttonCancel.Location = new System.Drawing.Point(168, 236);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new System.Drawing.Size(66, 24);
            this.buttonCancel.TabIndex = 9;
            this.buttonCancel.Text = "Anuluj";
            // 
            // FormContact
            // 
            this.AcceptButton = this.buttonOK;
            this.CancelButton = this.buttonCancel;
            this.ClientSize = new System.Drawing.Size(240, 270);
            this.Controls.Add(this.labelNumber);
            this.Controls.Add(this.textBoxNumber);
            this.Controls.Add(this.labelNickname);
            this.Controls.Add(this.textBoxNickname);
            this.Controls.Add(this.comboBoxType);
            this.Controls.Add(this.labelFirstname);
            this.Controls.Add(this.textBoxFirstname);
            this.Controls.Add(this.labelSurname);
            this.Controls.Add(this.textBoxSurname);
            this.Controls.Add(this.labelEmail);
            this.Controls.Add(this.textBoxEmail);
            this.Controls.Add(this.labelPhone);
            this.Controls.Add(this.textBoxPhone);
            this.Controls.Add(this.labelMobilePhone);
            this.Controls.Add(this.textBoxMobilePhone);
            this.Controls.Add(this.buttonOK);
            this.Controls.Add(this.buttonCancel);
            this.Name = "FormContact";
            this.Text = "Kontakt";
            this.ResumeLayout(false);
        }
    }
}
