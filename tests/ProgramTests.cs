/*
 * Tests FormMain, its dialogs and the settings and contact classes without a network, calling
 * handlers through Call and reading controls through Field. Every test starts from
 * Helpers.NewSettings in the constructor and loses the saved XML file in Dispose. Contact tests go
 * through Program.Config.ContactList, which the main form's list mirrors. Incoming statuses and
 * packets are fed by calling the GGLite event handlers directly with made-up event args.
 */
using System;
using System.Data;
using System.IO;
using System.Windows.Forms;
using GGdotNet;
using Xunit;
using static GGClonePPC2.Tests.Helpers;

namespace GGClonePPC2.Tests {
    public class ProgramTests : IDisposable {
        /// <summary>
        /// Resets Program.Config before each test; the login it leaves is the 1001 that a rejected
        /// entry must keep.
        /// </summary>
        public ProgramTests() {
            Helpers.NewSettings();
        }

        public void Dispose() {
            File.Delete(Program.APP_PATH + "GGClonePPC2.xml");
        }

        [Fact]
        public void FirstStartOpensOptionsThenMainWindow() {
            // Login 0 means no account, so constructing FormMain opens the options dialog before
            // the main window exists.
            Program.Config.Login = 0;
            FormMain form = null;
            Assert.Contains("Opcje", Dialogs(() => form = new FormMain()));
            TabControl tabs = Field<TabControl>(form, "tabControlMain");
            Assert.Equal(new[] { "Statusy", "Komunikaty" }, new[] { tabs.TabPages[0].Text, tabs.TabPages[1].Text });
            Assert.Equal("Program", form.Menu.MenuItems[0].Text);
            Assert.Equal("Kontakty", form.Menu.MenuItems[1].Text);
            // Image 6 is the status button before any login.
            Assert.Equal(6, Field<ToolBarButton>(form, "toolBarButtonStatus").ImageIndex);
            form.Dispose();
        }

        [Fact]
        public void OptionsAndContactsAreKeptAtExitAndReadBack() {
            FormMain form = new FormMain();
            form.Show();
            FormConfig config = new FormConfig();
            config.Show();
            Field<TextBox>(config, "textBoxLogin").Text = "12x";
            // A login that is not a number is refused with a dialog, and Program.Config keeps its
            // previous value 1001.
            Assert.Contains("GGClone for PocketPC 2007: Numer GG musi być liczbą.", Dialogs(() => Field<Button>(config, "buttonOK").PerformClick()));
            Assert.Equal(1001, Program.Config.Login);
            Field<TextBox>(config, "textBoxLogin").Text = "4321";
            Field<TextBox>(config, "textBoxPassword").Text = "nowe";
            // Combo index 2 must read back as SoundNotifyEnum.snEveryMessage.
            Field<ComboBox>(config, "comboBoxSound").SelectedIndex = 2;
            Field<CheckBox>(config, "checkBoxKeepStatus").Checked = true;
            Field<Button>(config, "buttonOK").PerformClick();
            Assert.Equal(DialogResult.OK, config.DialogResult);
            DataRow dr = Program.Config.ContactList.AddContact(2002, "Zenek", GGLite.GGNotifyUserStatusEnum.nusBlocked);
            // The contact is stored as blocked but online. After saving and reloading, the notify
            // status is kept while the live status returns as usNotAvailable.
            dr["status"] = GGLite.GGUserStatusEnum.usAvailable;

            form.Close();
            // form.Close is what writes the settings; LoadConfig then reads them back into a
            // separate AppSettings.
            AppSettings read = AppSettings.LoadConfig();
            Assert.Equal(4321, read.Login);
            Assert.Equal("nowe", read.Password);
            Assert.True(read.KeepStatus);
            Assert.Equal(AppSettings.SoundNotifyEnum.snEveryMessage, read.SoundNotify);
            DataRow back = read.ContactList.GetContact(2002);
            Assert.Equal(GGLite.GGNotifyUserStatusEnum.nusBlocked, (GGLite.GGNotifyUserStatusEnum) back["notifyStatus"]);
            Assert.Equal(GGLite.GGUserStatusEnum.usNotAvailable, (GGLite.GGUserStatusEnum) back["status"]);
            // AddContact returns null for a number already listed, so the reloaded list still has
            // 2002.
            Assert.Null(read.ContactList.AddContact(2002, "Zenek", GGLite.GGNotifyUserStatusEnum.nusBuddy));
        }

        [Fact]
        public void ContactsAreAddedEditedAndDeletedThroughTheirForm() {
            FormMain form = new FormMain();
            form.Show();
            ListView list = Field<ListView>(form, "listViewContacts");
            FormContact add = ContactForm("2002", "Zenek");
            Field<Button>(add, "buttonOK").PerformClick();
            Assert.Equal("Zenek", list.Items[0].Text);

            FormContact again = ContactForm("2002", "Zenek");
            // Both refusals, the duplicate number and the empty nickname, leave the form without
            // adding a row, so exactly one row remains.
            Assert.Contains("GGClone for PocketPC 2007: Ten kontakt jest już na liście.", Dialogs(() => Field<Button>(again, "buttonOK").PerformClick()));
            Field<TextBox>(again, "textBoxNickname").Text = "";
            Assert.Contains("GGClone for PocketPC 2007: Podaj pseudonim.", Dialogs(() => Field<Button>(again, "buttonOK").PerformClick()));
            Assert.Single(Program.Config.ContactList.Dt.Rows);

            list.Items[0].Selected = true;
            Call(form, "listViewContacts_SelectedIndexChanged", null, EventArgs.Empty);
            FormContact edit = new FormContact((DataRow) list.Items[0].Tag);
            edit.Show();
            Field<TextBox>(edit, "textBoxNickname").Text = "Zenon";
            // Type index 2 must store nusBlocked as the contact's notify status.
            Field<ComboBox>(edit, "comboBoxType").SelectedIndex = 2;
            Field<Button>(edit, "buttonOK").PerformClick();
            Assert.Equal(GGLite.GGNotifyUserStatusEnum.nusBlocked, (GGLite.GGNotifyUserStatusEnum) Program.Config.ContactList.GetContact(2002)["notifyStatus"]);

            Call(form, "menuItemContactDelete_Click", null, EventArgs.Empty);
            Assert.Empty(list.Items);
            Assert.Null(Program.Config.ContactList.GetContact(2002));
            form.Dispose();
        }

        [Fact]
        public void ContactsAreListedAvailableFirstByNicknameWithDescription() {
            FormMain form = new FormMain();
            form.Show();
            ContactList contacts = Program.Config.ContactList;
            contacts.AddContact(3, "Celina", GGLite.GGNotifyUserStatusEnum.nusFriend);
            contacts.AddContact(1, "Adam", GGLite.GGNotifyUserStatusEnum.nusFriend);
            contacts.AddContact(2, "Bartek", GGLite.GGNotifyUserStatusEnum.nusFriend);
            DateTime back = new DateTime(2026, 12, 24, 18, 0, 0);
            // Only Celina gets a status. Although added first and not first by name, she still
            // sorts ahead of Adam and Bartek, who stay in name order.
            Call(form, "ggLite_PerformRecvUserNotify", null, new GGLite.RecvUserNotifyEventArgs(3, (int) GGLite.GGUserStatusEnum.usBusyDesc, "w pracy", back, 0, 0));
            ListView list = Field<ListView>(form, "listViewContacts");
            Assert.Equal(new[] { "Celina", "Adam", "Bartek" }, new[] { list.Items[0].Text, list.Items[1].Text, list.Items[2].Text });
            // Image 3 is for usBusyDesc and image 6 for a contact with no reported status.
            Assert.Equal(3, list.Items[0].ImageIndex);
            Assert.Equal(6, list.Items[1].ImageIndex);
            list.Items[0].Selected = true;
            Call(form, "listViewContacts_SelectedIndexChanged", null, EventArgs.Empty);
            // Selecting a contact with a description puts the description, a line break, the fixed
            // text and the return time's default ToString into the send box. The expected string
            // is built the same way, so it matches in any culture.
            Assert.Equal("w pracy\r\nBędę: " + back, Field<TextBox>(form, "textBoxSendMessage").Text);
            form.Dispose();
        }

        [Fact]
        public void ImportAddsTheExportedContactsAndSkipsKnownOnes() {
            ContactList contacts = new ContactList();
            contacts.AddContact(2002, "Zenek", GGLite.GGNotifyUserStatusEnum.nusFriend);
            int events = 0;
            contacts.ContactAdded += delegate { events++; };
            // The first line is a header. Zenek's 2002 is already known and is skipped, so one row
            // is added and ContactAdded fires once.
            contacts.ImportContacts("GG70ExportString,;\r\n"
                + "Zenon;Nowak;;Zenek;600100200;;2002;zenek@example.pl;0;;0;;0;\r\n"
                + "Anna;Kowalska;;Ania;;;3003;ania@example.pl;0;;0;;1;221234567\r\n");
            Assert.Equal(2, contacts.Dt.Rows.Count);
            DataRow ania = contacts.GetContact(3003);
            Assert.Equal("Ania", ania["nickname"]);
            Assert.Equal("Kowalska", ania["surname"]);
            Assert.Equal("221234567", ania["phone"]);
            // The record for 3003 ends its flags with 1 and must import as nusBuddy, with its last
            // field as the phone.
            Assert.Equal(GGLite.GGNotifyUserStatusEnum.nusBuddy, (GGLite.GGNotifyUserStatusEnum) ania["notifyStatus"]);
            Assert.Equal(1, events);
        }

        [Fact]
        public void DescriptiveStatusGivesStatusDescriptionAndReturnTime() {
            FormStatus status = new FormStatus();
            status.Show();
            Field<TextBox>(status, "textBoxDescription").Text = "zaraz wracam";
            // Combo index 2 gives usInvisibleDesc. BackLater stays false until the checkbox is
            // ticked, and then StatusDate must lie in the future.
            Field<ComboBox>(status, "comboBoxStatus").SelectedIndex = 2;
            Assert.False(status.BackLater);
            Field<CheckBox>(status, "checkBoxBackLater").Checked = true;
            Assert.Equal(GGLite.GGUserStatusEnum.usInvisibleDesc, status.Status);
            Assert.Equal("zaraz wracam", status.StatusDesc);
            Assert.True(status.BackLater);
            Assert.True(status.StatusDate > DateTime.Now);
            status.Dispose();
        }

        [Fact]
        public void StatsShowTrafficWhileOpen() {
            FormStats stats = new FormStats(new GGLite("GGClonePPC2"));
            stats.Show();
            // Feeds one sent and two received packets straight into the form's handlers. The
            // received label is polled with Wait, while the sent one is read once.
            stats.ggLite_SendNewPacket(null, new GGLite.SendNewPacketEventArgs(8, 0));
            stats.ggLite_RecvNewPacket(null, new GGLite.RecvNewPacketEventArgs(7, 0));
            stats.ggLite_RecvNewPacket(null, new GGLite.RecvNewPacketEventArgs(7, 0));
            Label received = Field<Label>(stats, "labelReceived");
            Assert.True(Wait(() => received.Text.EndsWith("pakietów: 2")));
            Assert.EndsWith("pakietów: 1", Field<Label>(stats, "labelSend").Text);
            stats.Dispose();
        }

        [Fact]
        public void AboutBoxNamesTheProgramAndVersion() {
            FormMain form = new FormMain();
            form.Show();
            // The about dialog must include Program.APP_VER, so a version change does not need
            // this test changed.
            Assert.Contains("GGClone for PocketPC 2007: GGClone for PocketPC 2007\r\nWersja: " + Program.APP_VER + "\r\nAutor: Jan Nowak\r\nKontakt: support@vendor.example\r\n", Dialogs(() => Call(form, "menuItemProgramAbout_Click", null, EventArgs.Empty)));
            form.Dispose();
        }

        [Fact]
        public void FailedConnectionIsShownInKomunikaty() {
            FormMain form = new FormMain();
            form.Show();
            // Port 0 lets the system choose a free port; stopping the listener right away leaves
            // that port without a listener, so the connection attempt is refused.
            System.Net.Sockets.TcpListener listener = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
            listener.Start();
            int port = ((System.Net.IPEndPoint) listener.LocalEndpoint).Port;
            listener.Stop();
            FormMain.GGLite.GGInitHost("127.0.0.1", port);
            Call(form, "menuItemAvailable_Click", Field<MenuItem>(form, "menuItemAvailable"), EventArgs.Empty);
            TextBox errors = Field<TextBox>(form, "textBoxErrors");
            // The failure is reported in the textBoxErrors box with the socket error text, and the
            // status button stays at 6.
            Assert.True(Wait(() => errors.Text.Contains("Connection failed.")));
            Assert.Contains("refused", errors.Text);
            Assert.Equal(6, Field<ToolBarButton>(form, "toolBarButtonStatus").ImageIndex);
            form.Dispose();
        }
    }
}
