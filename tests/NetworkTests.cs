/*
 * Runs the program's main form against an in-process GGServer.Server, with other users driven by
 * GGLite clients, and checks login, status, notify lists, messages, pictures and statistics end to
 * end. StandInTests builds the server and accounts 1001 and 2002 in its constructor and points
 * HTTP at it; Dispose closes the form, disconnects peers and stops the server after each test.
 * NetworkTests opens FormMain as 1001 through Form or Connected, then drives its private handlers
 * through Call and Field. Peers report what they see through lists filled by their events, which
 * Last and Wait poll until the expected status arrives.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Net;
using System.Windows.Forms;
using GGdotNet;
using Xunit;
using static GGClonePPC2.Tests.Helpers;

namespace GGClonePPC2.Tests {
    /// The stand-in network with users 1001 and 2002, HTTP pointed at it; other users log in through GGLite.
    public abstract class StandInTests : IDisposable {
        /// <summary>
        /// Clients reach this server through server.HttpPort (as a proxy) and server.GGPort, both
        /// read after Start, not through fixed ports.
        /// </summary>
        protected readonly GGServer.Server server = new GGServer.Server(0, 0);
        /// <summary>
        /// Read by tests while the server writes to it; the constructor wraps it in
        /// TextWriter.Synchronized so those writes are serialized.
        /// </summary>
        protected readonly StringWriter log = new StringWriter();
        /// <summary>
        /// Every GGLite made by Peer is kept here so Dispose can log it out even when a test fails
        /// midway.
        /// </summary>
        private readonly List<GGLite> peers = new List<GGLite>();
        /// <summary>
        /// Set by NetworkTests.Form; a test that closes the form itself sets it to null so Dispose
        /// does not close it twice.
        /// </summary>
        protected FormMain form;

        protected StandInTests() {
            server.Log = TextWriter.Synchronized(log);
            server.AddAccount(1001, "tajne", "jan@example.pl");
            server.AddAccount(2002, "haslo", "zenek@example.pl");
            server.Start();
            WebRequest.DefaultWebProxy = new WebProxy("127.0.0.1", server.HttpPort);
            Helpers.NewSettings();
        }

        public void Dispose() {
            // Closed before server.Stop, so a logout triggered by closing the form still reaches a
            // running server.
            if (form != null) {
                form.Close();
            }
            foreach (GGLite peer in peers) {
                // Peers that already dropped, such as one pushed off by a second login with the
                // same number, are skipped.
                if (peer.ConnectionStatus == GGLite.GGConnectionStatus.csConnected) {
                    peer.GGDisconnect();
                }
            }
            server.Stop();
            // Removes the XML file written to the program's folder, so saved options and contacts
            // do not carry over into the next test.
            File.Delete(Program.APP_PATH + "GGClonePPC2.xml");
        }

        /// Another user, logged in through GGLite; its events are collected in the given lists.
        protected GGLite Peer(int uin, string password, List<GGLite.RecvUserNotifyEventArgs> statuses = null, List<GGLite.RecvNewMsgEventArgs> messages = null, string licence = "GGClonePPC2") {
            // The licence string goes to the GGLite constructor; tests that omit it use the
            // program's own.
            GGLite peer = new GGLite(licence);
            peers.Add(peer);
            peer.Login = uin;
            peer.Password = password;
            peer.UserStatus = GGLite.GGUserStatusEnum.usAvailable;
            peer.FriendsOnly = false;
            peer.ImageFilesPath = Path.GetTempPath();
            // A null list simply drops the event. Both handlers and Last lock the same peer
            // object, so adding to and reading a list never overlap.
            peer.RecvUserNotify += delegate (object s, GGLite.RecvUserNotifyEventArgs e) { lock (peer) { if (statuses != null) statuses.Add(e); } };
            peer.RecvNewMsg += delegate (object s, GGLite.RecvNewMsgEventArgs e) { lock (peer) { if (messages != null) messages.Add(e); } };
            peer.GGInitHost("127.0.0.1", server.GGPort);
            peer.GGConnect();
            // The caller always gets a connected peer; otherwise the test fails here.
            Assert.True(Wait(() => peer.ConnectionStatus == GGLite.GGConnectionStatus.csConnected));
            return peer;
        }

        /// <summary>
        /// Scans statuses from the newest event back to find the latest one for uin. It returns 0
        /// both when no event for uin exists and when 0 was reported, so callers cannot tell those
        /// apart.
        /// </summary>
        protected static int Last(GGLite peer, List<GGLite.RecvUserNotifyEventArgs> statuses, int uin) {
            lock (peer) {
                for (int i = statuses.Count - 1; i >= 0; i--) {
                    if (statuses[i].userUin == uin) {
                        return statuses[i].userStatus;
                    }
                }
            }
            return 0;
        }

    }

    /// The program as user 1001 against the stand-in network.
    public class NetworkTests : StandInTests {
        private FormMain Form() {
            form = new FormMain();
            form.Show();
            return form;
        }

        /// <summary>
        /// Logs the program in: runs the server-address handler, expects its success dialog, then
        /// picks Busy or Available. Any other status argument is treated as Available.
        /// </summary>
        private FormMain Connected(GGLite.GGUserStatusEnum status = GGLite.GGUserStatusEnum.usAvailable) {
            Form();
            Assert.Contains("GGClone for PocketPC 2007: Adres serwera zainicjowany poprawnie.", Dialogs(() => Call(form, "menuItemInitServer_Click", null, EventArgs.Empty)));
            Click(status == GGLite.GGUserStatusEnum.usBusy ? "menuItemBusy" : "menuItemAvailable");
            Assert.True(Wait(() => FormMain.GGLite.ConnectionStatus == GGLite.GGConnectionStatus.csConnected));
            return form;
        }

        private void Click(string menuItem) {
            // Every status item except friends-only goes through menuItemAvailable_Click, with the
            // menu item itself as sender, so the handler tells Busy, Invisible and the rest apart
            // by sender.
            Call(form, menuItem == "menuItemFriendsOnly" ? "menuItemFriendsOnly_Click" : "menuItemAvailable_Click", Field<MenuItem>(form, menuItem), EventArgs.Empty);
        }

        private ToolBarButton StatusButton() {
            return Field<ToolBarButton>(form, "toolBarButtonStatus");
        }

        [Fact]
        public void ServerAddressComesFromAppmsgOrFailureIsTold() {
            Form();
            // Nothing answers on port 1, so the lookup fails and the failure dialog must appear.
            // Restoring the proxy afterwards shows that a later attempt still succeeds on the same
            // form.
            WebRequest.DefaultWebProxy = new WebProxy("127.0.0.1", 1);
            Assert.Contains("GGClone for PocketPC 2007: Nie można zlokalizować adresu serwera.", Dialogs(() => Call(form, "menuItemInitServer_Click", null, EventArgs.Empty)));
            WebRequest.DefaultWebProxy = new WebProxy("127.0.0.1", server.HttpPort);
            Assert.Contains("GGClone for PocketPC 2007: Adres serwera zainicjowany poprawnie.", Dialogs(() => Call(form, "menuItemInitServer_Click", null, EventArgs.Empty)));
            Click("menuItemAvailable");
            Assert.True(Wait(() => FormMain.GGLite.ConnectionStatus == GGLite.GGConnectionStatus.csConnected));
        }

        [Fact]
        public void OwnStatusLogsInChangesAndLogsOut() {
            List<GGLite.RecvUserNotifyEventArgs> seen = new List<GGLite.RecvUserNotifyEventArgs>();
            // The program lists 2002 as buddy while zenek lists 1001 as friend. With friends-only
            // on, zenek should first see 1001 as unavailable.
            Program.Config.ContactList.AddContact(2002, "Zenek", GGLite.GGNotifyUserStatusEnum.nusBuddy);
            GGLite zenek = Peer(2002, "haslo", seen);
            zenek.GGAddUserNotify(1001, GGLite.GGNotifyUserStatusEnum.nusFriend);
            Connected();
            Assert.Equal(0, StatusButton().ImageIndex);
            Assert.True(Wait(() => Last(zenek, seen, 1001) == 0x01), "friends only: a buddy sees unavailable");
            // Each click changes the code zenek sees for 1001: 0x01, then 0x02 after friends-only,
            // 0x03 after busy, back to 0x01 while invisible, 0x02 when available again, and 0x01
            // after logging out. Image indexes 0, 2, 4 and 6 follow the same steps.
            Click("menuItemFriendsOnly");
            Assert.True(Wait(() => Last(zenek, seen, 1001) == 0x02));
            Click("menuItemBusy");
            Assert.True(Wait(() => Last(zenek, seen, 1001) == 0x03));
            Assert.Equal(2, StatusButton().ImageIndex);
            Click("menuItemInvisible");
            Assert.True(Wait(() => Last(zenek, seen, 1001) == 0x01), "invisible is seen as unavailable");
            Assert.Equal(4, StatusButton().ImageIndex);
            Click("menuItemAvailable");
            Assert.True(Wait(() => Last(zenek, seen, 1001) == 0x02));
            Click("menuItemUnAvailable");
            Assert.True(Wait(() => Last(zenek, seen, 1001) == 0x01));
            Assert.Equal(GGLite.GGConnectionStatus.csDisconnected, FormMain.GGLite.ConnectionStatus);
            Assert.Equal(6, StatusButton().ImageIndex);
        }

        [Fact]
        public void KeptStatusReconnectsAfterTheConnectionIsDropped() {
            Program.Config.KeepStatus = true;
            Connected(GGLite.GGUserStatusEnum.usBusy);
            List<string> debug = new List<string>();
            FormMain.GGLite.DebugMessage += delegate (object s, GGLite.DebugMessageEventArgs e) { lock (debug) { debug.Add(e.debugMsg); } };
            // A second login as 1001 while the program is online. With KeepStatus set, the program
            // logs back in and pushes this peer off; the 30 passed to Wait applies to that wait
            // alone.
            GGLite other = Peer(1001, "tajne");
            Assert.True(Wait(() => other.ConnectionStatus == GGLite.GGConnectionStatus.csDisconnected, 30), "the program logs in again");
            Assert.True(Wait(() => FormMain.GGLite.ConnectionStatus == GGLite.GGConnectionStatus.csConnected));
            // The button must return to image 2, the index it shows for busy, proving the kept
            // status was used again.
            Assert.True(Wait(() => StatusButton().ImageIndex == 2));
            Assert.Contains("Connected.", debug);
        }

        [Fact]
        public void DescriptiveStatusIsSentWithReturnTime() {
            List<GGLite.RecvUserNotifyEventArgs> seen = new List<GGLite.RecvUserNotifyEventArgs>();
            Program.Config.ContactList.AddContact(2002, "Zenek", GGLite.GGNotifyUserStatusEnum.nusFriend);
            GGLite zenek = Peer(2002, "haslo", seen);
            zenek.GGAddUserNotify(1001, GGLite.GGNotifyUserStatusEnum.nusBuddy);
            Connected();
            DateTime back = DateTime.Now.AddHours(2);
            // The callback fills the status dialog as a user would (description, combo index 1,
            // return time checked) and confirms with OK.
            Dialogs(() => Call(form, "menuItemDescription_Click", null, EventArgs.Empty), f => {
                Field<TextBox>(f, "textBoxDescription").Text = "na obiedzie";
                Field<ComboBox>(f, "comboBoxStatus").SelectedIndex = 1;
                Field<CheckBox>(f, "checkBoxBackLater").Checked = true;
                Field<DateTimePicker>(f, "dateTimePickerBack").Value = back;
                return DialogResult.OK;
            });
            Assert.True(Wait(() => Last(zenek, seen, 1001) == 0x05));
            GGLite.RecvUserNotifyEventArgs busy = seen.FindLast(e => e.userUin == 1001);
            Assert.Equal("na obiedzie", busy.userStatusDescription);
            // Accepts a return time within 61 minutes of the chosen one; for example, with back at
            // now plus 2 hours, anything from 59 to 181 minutes ahead passes.
            Assert.True(Math.Abs((busy.userStatusReturnTime - back).TotalMinutes) < 61);
            // Image 3 is also the index ProgramTests expects for a contact reporting usBusyDesc.
            Assert.Equal(3, StatusButton().ImageIndex);
        }

        [Fact]
        public void ContactIconsFollowTheirStatusesAndTheNotifyList() {
            List<GGLite.RecvUserNotifyEventArgs> seen = new List<GGLite.RecvUserNotifyEventArgs>();
            GGLite zenek = Peer(2002, "haslo", seen);
            Connected();
            ListView list = Field<ListView>(form, "listViewContacts");
            // Zenek is online before being added, so only the notify request sent on adding can
            // give the list its first icon.
            FormContact add = ContactForm("2002", "Zenek");
            Field<Button>(add, "buttonOK").PerformClick();
            Assert.True(Wait(() => list.Items[0].ImageIndex == 0), "the notify reply shows Zenek available");
            zenek.UserStatus = GGLite.GGUserStatusEnum.usBusy;
            zenek.GGChangeUserStatus();
            Assert.True(Wait(() => list.Items[0].ImageIndex == 2), "busy");
            zenek.GGDisconnect();
            Assert.True(Wait(() => list.Items[0].ImageIndex == 6), "a closed connection is unavailable");

            // Deleting the contact and a fresh zenek login blocking 1001 check that the notify
            // list no longer includes 2002. seen still belongs to the first zenek.
            list.Items[0].Selected = true;
            Call(form, "menuItemContactDelete_Click", null, EventArgs.Empty);
            Assert.Empty(list.Items);
            zenek = Peer(2002, "haslo");
            zenek.GGAddUserNotify(1001, GGLite.GGNotifyUserStatusEnum.nusBlocked);
            Assert.True(Wait(() => Last(zenek, seen, 1001) == 0), "blocked by 1001");
        }

        [Fact]
        public void ImportAddsTheServersListSkippingKnownContacts() {
            GGLite other = Peer(1001, "tajne");
            // Stores two entries on the server's list for 1001 through a separate session. The
            // wait on BytesSend gives the export time to leave before disconnecting.
            other.GGExportContactsList(new[] {
                "Zenon;Nowak;;Zenek;;;2002;zenek@example.pl;0;;0;;0;",
                "Anna;Kowalska;;Ania;;;3003;ania@example.pl;0;;0;;1;"
            });
            Assert.True(Wait(() => log.ToString() != null && other.BytesSend > 100));
            other.GGDisconnect();
            // 2002 is known locally beforehand, so import must add only 3003, leaving two rows,
            // not three.
            Program.Config.ContactList.AddContact(2002, "Zenek", GGLite.GGNotifyUserStatusEnum.nusFriend);
            Connected();
            Call(form, "menuItemContactImportServer_Click", null, EventArgs.Empty);
            ListView list = Field<ListView>(form, "listViewContacts");
            Assert.True(Wait(() => list.Items.Count == 2));
            Assert.Equal("Kowalska", Program.Config.ContactList.GetContact(3003)["surname"]);
        }

        [Fact]
        public void TalksGoBothWaysWithFormatting() {
            List<GGLite.RecvNewMsgEventArgs> got = new List<GGLite.RecvNewMsgEventArgs>();
            Program.Config.ContactList.AddContact(2002, "Zenek", GGLite.GGNotifyUserStatusEnum.nusFriend);
            Connected();
            GGLite zenek = Peer(2002, "haslo", null, got);
            // The message carries a bold format tag; the talk tab must show the text but not the
            // tag.
            zenek.GGSendMessage(1001, "Cześć Janie", (short) 0, "<b>");
            TabControl tabs = Field<TabControl>(form, "tabControlMain");
            // Two fixed tab pages plus the new talk, which is inserted at index 1.
            Assert.True(Wait(() => tabs.TabPages.Count == 3));
            TalkTabPage talk = (TalkTabPage) tabs.TabPages[1];
            Assert.Equal("Zenek", talk.Text);
            TextBox text = (TextBox) talk.Controls[0];
            Assert.True(Wait(() => text.Text.Contains("Cześć Janie")));
            Assert.DoesNotContain("<b>", text.Text);

            ((TextBox) talk.Controls[1].Controls[0]).Text = "Witaj <Zenku> & reszto";
            Call(talk, "buttonSend_Click", null, EventArgs.Empty);
            Assert.True(Wait(() => { lock (zenek) { return got.Count == 1; } }));
            Assert.Equal("Witaj <Zenku> & reszto", got[0].msgBody);
            Assert.Equal(1001, got[0].msgFrom);
            Assert.Contains("Ja (", text.Text);
            Assert.Contains("Witaj <Zenku> & reszto", text.Text);

            ListView list = Field<ListView>(form, "listViewContacts");
            list.Items[0].Selected = true;
            // Opening the same contact from the list must reuse the existing talk, so the tab
            // count stays at 3.
            Call(form, "listViewContacts_ItemActivate", null, EventArgs.Empty);
            Assert.Equal(3, tabs.TabPages.Count);
        }

        [Fact]
        public void MessageForOfflineUserWaitsForItsLogin() {
            // Zenek sends while 1001 is offline. The BytesSend check ensures the message left
            // before the program logs in to collect it.
            GGLite zenek = Peer(2002, "haslo");
            zenek.GGSendMessage(1001, "Jestem offline?");
            Assert.True(Wait(() => zenek.BytesSend > 40));
            Connected();
            TabControl tabs = Field<TabControl>(form, "tabControlMain");
            Assert.True(Wait(() => tabs.TabPages.Count == 3));
            Assert.Contains("Jestem offline?", tabs.TabPages[1].Controls[0].Text);
            // No contact 2002 exists in the list, so the talk tab is titled with the number.
            Assert.Equal("2002", tabs.TabPages[1].Text);
        }

        [Fact]
        public void ReceivedPictureIsSavedAndShownWithItsMessage() {
            Connected();
            GGLite zenek = Peer(2002, "haslo");
            byte[] picture = new byte[4000];
            // Seed 7 fixes the picture bytes so the saved file can be compared byte for byte. Any
            // earlier copy in the program's folder is deleted so only a fresh write can pass.
            new Random(7).NextBytes(picture);
            string path = Path.Combine(Path.GetTempPath(), "obrazek.png");
            File.WriteAllBytes(path, picture);
            File.Delete(Program.APP_PATH + "obrazek.png");
            // Both messages refer to the same picture by size 4000 and crc32 1234, and one
            // GGSendImage with crc 1234 must complete them both, each shown with the saved path in
            // brackets.
            zenek.GGSendMessage(1001, "Zobacz", (short) 6, "<img size=\"4000\" crc32=\"1234\">");
            zenek.GGSendMessage(1001, "Jeszcze raz", (short) 11, "<img size=\"4000\" crc32=\"1234\">");
            using (FileStream image = File.OpenRead(path)) {
                zenek.GGSendImage(1001, image, 1234);
            }
            TabControl tabs = Field<TabControl>(form, "tabControlMain");
            Assert.True(Wait(() => tabs.TabPages.Count == 3 && tabs.TabPages[1].Controls[0].Text.Contains("obrazek.png")));
            Assert.Contains("Zobacz[" + Program.APP_PATH + "obrazek.png]", tabs.TabPages[1].Controls[0].Text);
            Assert.True(Wait(() => tabs.TabPages[1].Controls[0].Text.Contains("Jeszcze raz[" + Program.APP_PATH + "obrazek.png]")), "both messages waiting for the picture");
            Assert.Equal(picture, File.ReadAllBytes(Program.APP_PATH + "obrazek.png"));
        }

        [Fact]
        public void StatsFollowTheTrafficAndExitLogsOut() {
            List<GGLite.RecvUserNotifyEventArgs> seen = new List<GGLite.RecvUserNotifyEventArgs>();
            GGLite zenek = Peer(2002, "haslo", seen);
            zenek.GGAddUserNotify(1001, GGLite.GGNotifyUserStatusEnum.nusFriend);
            Program.Config.ContactList.AddContact(2002, "Zenek", GGLite.GGNotifyUserStatusEnum.nusFriend);
            Connected();
            string shown = null;
            // Each callback call first makes zenek send its status, so traffic can reach the
            // program. DialogResult.None is returned while the received label still ends in a zero
            // packet count; OK is returned once packets are counted.
            Dialogs(() => Call(form, "menuItemProgramStats_Click", null, EventArgs.Empty), f => {
                zenek.GGChangeUserStatus();
                shown = Field<Label>(f, "labelReceived").Text;
                return shown.EndsWith("pakietów: 0") ? DialogResult.None : DialogResult.OK;
            });
            Assert.StartsWith("Odebrano: ", shown);

            Assert.True(Wait(() => Last(zenek, seen, 1001) == 0x02));
            // Closing the main form must log out: zenek sees 0x01 and the shared client ends
            // disconnected. form is nulled so Dispose skips it.
            form.Close();
            form = null;
            Assert.True(Wait(() => Last(zenek, seen, 1001) == 0x01));
            Assert.Equal(GGLite.GGConnectionStatus.csDisconnected, FormMain.GGLite.ConnectionStatus);
        }
    }
}
