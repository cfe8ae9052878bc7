/*
 * Runs the main window of an instant-messaging client: it shows the contact list with status
 * icons, opens talk tabs for incoming messages and drives connecting, disconnecting and status
 * changes through a GGLite instance. Every GGLite event handler hands its work to the form's UI
 * thread with BeginInvoke, and the matching Perform method does the actual work. Incoming messages
 * that name images not yet received wait in msgQueue until the image arrives and is recorded in
 * imageQueue. Status changes go through SetMyStatus, which updates menus and the toolbar icon, and
 * through ChangeMyStatus, which connects, disconnects or sends the new status. The
 * disconnectedManually flag decides whether a lost connection is re-established automatically.
 */
using System;
using System.Drawing;
using System.Collections;
using System.Windows.Forms;
using System.Data;
using GGdotNet;

namespace GGClonePPC2 {
    public class FormMain : System.Windows.Forms.Form {
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.MainMenu mainMenu;
        private ContextMenu contextMenuStatus;
        private System.Windows.Forms.TextBox textBoxSendMessage;
        private System.Windows.Forms.TabControl tabControlMain;
        private System.Windows.Forms.TabPage tabPageStatus;
        private System.Windows.Forms.TabPage tabPageErrors;
        private System.Windows.Forms.ListView listViewContacts;
        private System.Windows.Forms.MenuItem menuItemContacts;
        private System.Windows.Forms.MenuItem menuItemContactAdd;
        private System.Windows.Forms.MenuItem menuItemContactImportServer;
        private System.Windows.Forms.ToolBar toolBarMain;
        private System.Windows.Forms.ToolBarButton toolBarButtonStatus;
        private System.Windows.Forms.MenuItem menuItemAvailable;
        private System.Windows.Forms.MenuItem menuItemBusy;
        private System.Windows.Forms.MenuItem menuItemInvisible;
        private System.Windows.Forms.MenuItem menuItemDescription;
        private System.Windows.Forms.MenuItem menuItemFriendsOnly;
        private System.Windows.Forms.MenuItem menuItemUnAvailable;
        private System.Windows.Forms.TextBox textBoxErrors;
        private System.Windows.Forms.ImageList imageList;
        private System.Windows.Forms.MenuItem menuItemProgram;
        private System.Windows.Forms.MenuItem menuItemProgramExit;
        private System.Windows.Forms.MenuItem menuItemProgramAbout;
        private System.Windows.Forms.MenuItem menuItemConfig;
        private System.Windows.Forms.MenuItem menuItemInitServer;
        private System.Windows.Forms.MenuItem menuItemContactDelete;
        private Microsoft.WindowsCE.Forms.Notification notificationTalk;
        private System.Windows.Forms.MenuItem menuItemContactEdit;
        /// <summary>
        /// Static field that exposes the form's client instance to other code; the constructor
        /// points it at ggLite.
        /// </summary>
        public static GGLite GGLite;
        private GGLite ggLite = new GGLite("GGClonePPC2");

        private Microsoft.WindowsCE.Forms.InputPanel inputPanel;
        private System.Windows.Forms.MenuItem menuItemProgramStats;
        /// <summary>
        /// Maps an image key of the form "size/crc32" to the received file path, which is later
        /// prefixed with Program.APP_PATH. CheckForImageReady builds its keys in the same format.
        /// </summary>
        private Hashtable imageQueue = new Hashtable();
        /// <summary>
        /// TalkMessage objects whose bodies still hold image placeholders with no entry in
        /// imageQueue, kept in arrival order.
        /// </summary>
        private ArrayList msgQueue = new ArrayList();

        public FormMain() {
            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();
            GGLite = ggLite;
            this.Text = "GGClone for PocketPC 2007";

            // The order of the Add calls fixes image indices 0 to 8. UserStatusToImageIndex,
            // SetMyStatus and the blocked-contact override (index 8) rely on that order, so a new
            // icon must be appended and not inserted.
            System.Reflection.Assembly _assembly = System.Reflection.Assembly.GetExecutingAssembly();
            System.IO.Stream imgStream = _assembly.GetManifestResourceStream("GGClonePPC2.icons.dostepny.BMP");
            imageList.Images.Add(new Bitmap(imgStream));
            imgStream = _assembly.GetManifestResourceStream("GGClonePPC2.icons.dostepnydesc.BMP");
            imageList.Images.Add(new Bitmap(imgStream));
            imgStream = _assembly.GetManifestResourceStream("GGClonePPC2.icons.zajety.BMP");
            imageList.Images.Add(new Bitmap(imgStream));
            imgStream = _assembly.GetManifestResourceStream("GGClonePPC2.icons.zajetydesc.BMP");
            imageList.Images.Add(new Bitmap(imgStream));
            imgStream = _assembly.GetManifestResourceStream("GGClonePPC2.icons.niewidoczny.BMP");
            imageList.Images.Add(new Bitmap(imgStream));
            imgStream = _assembly.GetManifestResourceStream("GGClonePPC2.icons.niewidocznydesc.BMP");
            imageList.Images.Add(new Bitmap(imgStream));
            imgStream = _assembly.GetManifestResourceStream("GGClonePPC2.icons.niedostepny.BMP");
            imageList.Images.Add(new Bitmap(imgStream));
            imgStream = _assembly.GetManifestResourceStream("GGClonePPC2.icons.niedostepnydesc.BMP");
            imageList.Images.Add(new Bitmap(imgStream));
            imgStream = _assembly.GetManifestResourceStream("GGClonePPC2.icons.banned.BMP");
            imageList.Images.Add(new Bitmap(imgStream));

            // Index 6 is the icon UserStatusToImageIndex gives usNotAvailable, so the toolbar
            // starts out showing offline.
            toolBarButtonStatus.ImageIndex = 6;

            notificationTalk.Caption = "GGClone for PocketPC 2007";
            notificationTalk.Icon = Icon;
            // A missing or invalid configuration opens the options dialog instead. In that case
            // the power requirement below is not requested during startup, even if the dialog
            // turns ForceOpenConnection on.
            if (!Program.Config.IsValidConfig()) {
                FormConfig formConfig = new FormConfig();
                try {
                    formConfig.ShowDialog();
                } finally {
                    formConfig.Dispose();
                }
            } else if (Program.Config.ForceOpenConnection) {
                Program.SetPowerRequirement("{98C5250D-C29A-4985-AE5F-AFE5367E5006}",0,4097,IntPtr.Zero,0);
            }
            // The handlers are attached before the OnContactAdded call at the end of the
            // constructor, so that call reaches ContactList_ContactAdded and fills the list.
            Program.Config.ContactList.ContactAdded += new ContactList.ContactAddedDelegate(ContactList_ContactAdded);
            ggLite.ConnectionStateChanged += new GGLite.ConnectionStateChangedHandler(ggLite_ConnectionStateChanged);
            ggLite.ExceptionOccured += new GGLite.ExceptionOccuredHandler(ggLite_ExceptionOccured);
            ggLite.RecvUserListReply += new GGLite.RecvUserListReplyHandler(ggLite_RecvUserListReply);
            ggLite.RecvUserNotify += new GGLite.RecvUserNotifyHandler(ggLite_RecvUserNotify);
            ggLite.RecvNewMsg += new GGLite.RecvNewMsgHandler(ggLite_RecvNewMsg);
            ggLite.RecvImage += new GGLite.RecvImageHandler(ggLite_RecvImage);
            ggLite.DebugMessage += new GGLite.DebugMessageHandler(ggLite_DebugMessage);
            ggLite.Login = Program.Config.Login;
            ggLite.Password = Program.Config.Password;
            // The constructor does not connect. It only presets the status and the friends-only
            // flag. The first real status choice goes through ChangeMyStatus, which calls
            // GGConnect. FriendsOnly = true matches the menu item that the designer creates
            // already checked.
            ggLite.UserStatus = GGLite.GGUserStatusEnum.usInvisible;
            ggLite.FriendsOnly = true;
            ggLite.ImageFilesPath = Program.APP_PATH;
            ggLite.MaxImageSize = 255;

            // A null row tells ContactList_ContactAdded to rebuild the whole list from the contact
            // table rather than append one item.
            Program.Config.ContactList.OnContactAdded(new ContactList.ContactAddedEA(null));
        }

        /// <summary>
        /// BeginInvoke queues the call and returns at once, so the thread raising the event does
        /// not wait for the UI update. Every ggLite_X handler below follows this pattern with its
        /// ggLite_PerformX counterpart.
        /// </summary>
        private void ggLite_DebugMessage(object sender, GGLite.DebugMessageEventArgs args) {
            GGLite.DebugMessageHandler ph = new GGLite.DebugMessageHandler(ggLite_PerformDebugMessage);
            this.BeginInvoke(ph, new object[] { sender, args });
        }

        private void ggLite_PerformDebugMessage(object sender, GGLite.DebugMessageEventArgs args) {
            // Appends one timestamped line. textBoxErrors_TextChanged empties the box once it
            // grows past 1024 characters.
            textBoxErrors.Text += DateTime.Now.ToShortTimeString() + ": " + args.debugMsg + "\r\n";
        }

        private void ggLite_RecvImage(object sender, GGLite.RecvImageEventArgs args) {
            GGLite.RecvImageHandler ph = new GGLite.RecvImageHandler(ggLite_PerformRecvImage);
            this.BeginInvoke(ph, new object[] { sender, args });
        }

        /// <summary>
        /// The key matches the one CheckForImageReady builds. For example, size 2048 and crc32
        /// 12345 give "2048/12345". When the key already exists, the first recorded path is kept.
        /// </summary>
        private void ggLite_PerformRecvImage(object sender, GGLite.RecvImageEventArgs args) {
            String key= args.size.ToString() + "/" + args.crc32;
            if (!imageQueue.ContainsKey(key)) {
                imageQueue.Add(key, args.path);
            }
            // The loop enumerates a snapshot from ToArray because messages are removed from
            // msgQueue inside it, and removing from an ArrayList being enumerated throws. Each
            // queued message that is now complete is printed to its sender's tab and dropped from
            // the queue.
            foreach (TalkMessage tk in msgQueue.ToArray()) {
                if (CheckForImageReady(tk)) {
                    TalkTabPage tp = GetTalkPage(tk.MsgFrom);
                    tp.PrintMessage(tk);
                    msgQueue.Remove(tk);
                }
            }
        }

        /// <summary>
        /// Returns the talk tab for a sender. A known contact's row is used when one exists, and
        /// the bare number is used otherwise. A tab not yet in the control is inserted before the
        /// last page, so the tab that is last stays last. Only a newly inserted tab raises the
        /// notification balloon.
        /// </summary>
        private TalkTabPage GetTalkPage(int uin) {
            TalkTabPage tp;
            DataRow drContact = Program.Config.ContactList.GetContact(uin);
            if (drContact == null) {
                tp = TalkTabPage.GetTabPage(tabControlMain, uin);
            } else {
                tp = TalkTabPage.GetTabPage(tabControlMain, drContact);
            }
            if (!tabControlMain.TabPages.Contains(tp)) {
                tabControlMain.TabPages.Insert(tabControlMain.TabPages.Count - 1, tp);
                notificationTalk.Text = "Nowa rozmowa z " + tp.GetSenderNickname();
                notificationTalk.InitialDuration = 3600;
                notificationTalk.Visible = true;
            }
            return tp;
        }

        private void ggLite_RecvNewMsg(object sender, GGLite.RecvNewMsgEventArgs args) {
            GGLite.RecvNewMsgHandler ph = new GGLite.RecvNewMsgHandler(ggLite_PerformRecvNewMsg);
            this.BeginInvoke(ph, new object[] { sender, args });
        }

        /// <summary>
        /// Turns msgFormat, read as pairs of (start position, markup), into markup. The pairs are
        /// walked from last to first, and each HTML-encoded slice from its position up to the
        /// previous cut is prepended with that pair's markup. Positions below zero or past the
        /// current cut are skipped. The first pair's markup is then appended at the end. Example:
        /// "abcdef" with {0,"&lt;A&gt;",3,"&lt;B&gt;"} gives "&lt;B&gt;def", then
        /// "&lt;A&gt;abc&lt;B&gt;def", then "&lt;A&gt;abc&lt;B&gt;def&lt;A&gt;". Without msgFormat
        /// the body is used as received, without encoding.
        /// </summary>
        private void ggLite_PerformRecvNewMsg(object sender, GGLite.RecvNewMsgEventArgs args) {
            string msg = args.msgBody;
            if (args.msgFormat != null) {
                int msg_end_pos = msg.Length;
                System.Text.StringBuilder result = new System.Text.StringBuilder(256);
                for (int i = args.msgFormat.Length - 2; i >= 0; i -= 2) {
                    short f_last = (short) args.msgFormat[i];
                    if (f_last < 0 || f_last > msg_end_pos) {
                        continue;
                    }
                    result.Insert(0, args.msgFormat[i + 1] + Utils.HtmlEncode(msg.Substring(f_last, msg_end_pos - f_last)));
                    msg_end_pos = f_last;
                }
                if (args.msgFormat.Length > 1) {
                    result.Append((string) args.msgFormat[1]);
                }
                msg = result.ToString();
            }
            // An empty result stops here, before any tab is opened or any sound is played.
            if (msg == "") {
                return;
            }
            // The tab count is taken before GetTalkPage, so Sound.Notify is told true exactly when
            // this message opened a new tab.
            int talks = tabControlMain.TabPages.Count;
            TalkTabPage tp = GetTalkPage(args.msgFrom);
            Sound.Notify(Program.Config.SoundNotify, tabControlMain.TabPages.Count > talks);
            TalkMessage tk = new TalkMessage(args.msgFrom, tp.GetSenderNickname(), args.msgTime, msg);
            // A message with all its images available is printed at once. Otherwise it waits in
            // msgQueue until ggLite_PerformRecvImage finds it ready.
            if (CheckForImageReady(tk)) {
                tp.PrintMessage(tk);
                return;
            }
            msgQueue.Add(tk);
        }

        /// <summary>
        /// Rewrites each image placeholder whose key is in imageQueue into an img tag pointing at
        /// the local file, and returns false at the first placeholder still missing. Replacements
        /// made before that point stay in tk.MsgBody, so a later call only meets the placeholders
        /// that remain. A body without placeholders returns true. The matches come from the body as
        /// it was when the method was called.
        /// </summary>
        private bool CheckForImageReady(TalkMessage tk) {
            foreach (System.Text.RegularExpressions.Match match in System.Text.RegularExpressions.Regex.Matches(tk.MsgBody, @"<img size=""(?<size>\d+)"" crc32=""(?<crc32>\d+)"" />")) {
                // The regex admits only digits, but uint.Parse throws OverflowException for values
                // above 4294967295. Parsing also normalizes the key, so "007" becomes "7", while
                // Replace below still uses the raw digits from the match.
                uint size = uint.Parse(match.Groups["size"].Value);
                uint crc32 = uint.Parse(match.Groups["crc32"].Value);
                string key = size.ToString() + "/" + crc32.ToString();
                if (imageQueue.ContainsKey(key)) {
                    tk.MsgBody = tk.MsgBody.Replace(@"<img size=""" + match.Groups["size"].Value + @""" crc32=""" + match.Groups["crc32"].Value + @""" />", "<img src=\"file://" + Program.APP_PATH + (string) imageQueue[key] + "\" />");
                } else {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Opening a contact adds its talk tab without the notification that GetTalkPage raises for
        /// incoming messages. It does not switch to the tab.
        /// </summary>
        private void listViewContacts_ItemActivate(object sender, EventArgs e) {
            if (listViewContacts.SelectedIndices.Count > 0) {
                DataRow drRecvContact = (DataRow) listViewContacts.Items[listViewContacts.SelectedIndices[0]].Tag;
                TalkTabPage tp = TalkTabPage.GetTabPage(tabControlMain, drRecvContact);
                if (!tabControlMain.TabPages.Contains(tp)) {
                    tabControlMain.TabPages.Insert(tabControlMain.TabPages.Count - 1, tp);
                }
            }
        }

        private void ggLite_RecvUserNotify(object sender, GGLite.RecvUserNotifyEventArgs args) {
            GGLite.RecvUserNotifyHandler ph = new GGLite.RecvUserNotifyHandler(ggLite_PerformRecvUserNotify);
            this.BeginInvoke(ph, new object[] { sender, args });
        }

        /// <summary>
        /// Updates the first row whose ggnumber equals the sender's number, then re-sorts. An
        /// unknown number changes no row but still triggers UpdateSortContacts. int.Parse throws if
        /// a ggnumber cell is not numeric.
        /// </summary>
        private void ggLite_PerformRecvUserNotify(object sender, GGLite.RecvUserNotifyEventArgs args) {
            foreach (DataRow dr in Program.Config.ContactList.Dt.Rows) {
                if (int.Parse(dr["ggnumber"].ToString()) == args.userUin) {
                    GGLite.GGUserStatusEnum userStatus = (GGLite.GGUserStatusEnum) args.userStatus;
                    dr["status"] = userStatus;
                    dr["statusDescription"] = args.userStatusDescription;
                    dr["statusReturnTime"] = args.userStatusReturnTime;
                    break;
                }
            }
            UpdateSortContacts();
        }

        /// <summary>
        /// Any status not listed below keeps the default index 6, the offline icon.
        /// </summary>
        private int UserStatusToImageIndex(GGLite.GGUserStatusEnum userStatus) {
            int imageIndex = 6;
            switch (userStatus) {
                case GGLite.GGUserStatusEnum.usAvailable:
                    imageIndex = 0;
                    break;
                case GGLite.GGUserStatusEnum.usAvailableDesc:
                    imageIndex = 1;
                    break;
                case GGLite.GGUserStatusEnum.usBusy:
                    imageIndex = 2;
                    break;
                case GGLite.GGUserStatusEnum.usBusyDesc:
                    imageIndex = 3;
                    break;
                case GGLite.GGUserStatusEnum.usInvisible:
                    imageIndex = 4;
                    break;
                case GGLite.GGUserStatusEnum.usInvisibleDesc:
                    imageIndex = 5;
                    break;
                case GGLite.GGUserStatusEnum.usNotAvailable:
                    imageIndex = 6;
                    break;
                case GGLite.GGUserStatusEnum.usNotAvailableDesc:
                    imageIndex = 7;
                    break;
                case GGLite.GGUserStatusEnum.usBlocked:
                    imageIndex = 8;
                    break;
            }
            return imageIndex;
        }

        /// <summary>
        /// A null row rebuilds the whole list, and any other row is appended as one item. In both
        /// paths a blocked notify status overrides the status icon with index 8. Each contact is
        /// registered with GGAddUserNotify only while connected, because
        /// ggLite_PerformConnectionStateChanged registers every contact once the connection comes
        /// up.
        /// </summary>
        private void ContactList_ContactAdded(object sender, ContactList.ContactAddedEA args) {
            if (args.Dr == null) {
                listViewContacts.BeginUpdate();
                listViewContacts.Items.Clear();
                foreach (DataRow dr in Program.Config.ContactList.Dt.Rows) {
                    ListViewItem liContact = new ListViewItem(dr["nickname"].ToString());
                    liContact.ImageIndex = UserStatusToImageIndex((GGLite.GGUserStatusEnum) dr["status"]);
                    if ((GGLite.GGNotifyUserStatusEnum) dr["notifyStatus"] == GGLite.GGNotifyUserStatusEnum.nusBlocked) {
                        liContact.ImageIndex = 8;
                    }
                    liContact.Tag = dr;
                    listViewContacts.Items.Add(liContact);
                    if (ggLite.ConnectionStatus == GGLite.GGConnectionStatus.csConnected) {
                        ggLite.GGAddUserNotify(int.Parse(dr["ggnumber"].ToString()), (GGLite.GGNotifyUserStatusEnum) dr["notifyStatus"]);
                    }
                }
                listViewContacts.EndUpdate();
            } else {
                ListViewItem liContact = new ListViewItem(args.Dr["nickname"].ToString());
                liContact.ImageIndex = UserStatusToImageIndex((GGLite.GGUserStatusEnum) args.Dr["status"]);
                if ((GGLite.GGNotifyUserStatusEnum)args.Dr["notifyStatus"] == GGLite.GGNotifyUserStatusEnum.nusBlocked) {
                    liContact.ImageIndex = 8;
                }
                liContact.Tag = args.Dr;
                if (ggLite.ConnectionStatus == GGLite.GGConnectionStatus.csConnected) {
                    ggLite.GGAddUserNotify(int.Parse(args.Dr["ggnumber"].ToString()), (GGLite.GGNotifyUserStatusEnum)args.Dr["notifyStatus"]);
                }
                listViewContacts.Items.Add(liContact);
            }
            UpdateSortContacts();
        }

        /// <summary>
        /// Recomputes every icon from the row stored in the item's Tag, then empties the control
        /// and adds the items back in ListViewSorter order. Callers that change row status or
        /// nickname rely on this to refresh both icons and order.
        /// </summary>
        private void UpdateSortContacts() {
            listViewContacts.BeginUpdate();
            ArrayList alTemp = new ArrayList();
            foreach (ListViewItem liUpdate in listViewContacts.Items) {
                DataRow dr = (DataRow) liUpdate.Tag;
                liUpdate.ImageIndex = UserStatusToImageIndex((GGLite.GGUserStatusEnum) dr["status"]);
                if ((GGLite.GGNotifyUserStatusEnum) dr["notifyStatus"] == GGLite.GGNotifyUserStatusEnum.nusBlocked) {
                    liUpdate.ImageIndex = 8;
                }
                alTemp.Add(liUpdate);
            }
            listViewContacts.Items.Clear();
            alTemp.Sort(new ListViewSorter());
            foreach (ListViewItem lv in alTemp) {
                listViewContacts.Items.Add(lv);
            }
            listViewContacts.EndUpdate();
        }

        /// <summary>
        /// Sorts offline contacts (usNotAvailable or usNotAvailableDesc) after all others, and by
        /// nickname within each of these two groups. Other statuses are not ordered among
        /// themselves. For example, Zed (busy) and Ala (invisible) sort as Ala, Zed, while Bob
        /// (offline) sorts after both. A blocked contact sorts by its status value, not by its
        /// icon.
        /// </summary>
        private class ListViewSorter : IComparer {
            public int Compare(object x, object y) {
                DataRow drX = (DataRow) ((ListViewItem) x).Tag;
                DataRow drY = (DataRow) ((ListViewItem) y).Tag;
                GGLite.GGUserStatusEnum statusX = (GGLite.GGUserStatusEnum) drX["status"];
                GGLite.GGUserStatusEnum statusY = (GGLite.GGUserStatusEnum) drY["status"];
                if (statusX != statusY) {
                    if (statusX == GGLite.GGUserStatusEnum.usNotAvailable || statusX == GGLite.GGUserStatusEnum.usNotAvailableDesc) {
                        if (statusY != GGLite.GGUserStatusEnum.usNotAvailable && statusY != GGLite.GGUserStatusEnum.usNotAvailableDesc) {
                            return 1;
                        }
                    }
                    if (statusY == GGLite.GGUserStatusEnum.usNotAvailable || statusY == GGLite.GGUserStatusEnum.usNotAvailableDesc) {
                        if (statusX != GGLite.GGUserStatusEnum.usNotAvailable && statusX != GGLite.GGUserStatusEnum.usNotAvailableDesc) {
                            return -1;
                        }
                    }
                    // The two statuses differ but fall into the same group, either both offline or
                    // both not offline, so the nickname decides.
                    return drX["nickname"].ToString().CompareTo(drY["nickname"].ToString());
                } else {
                    return drX["nickname"].ToString().CompareTo(drY["nickname"].ToString());
                }
            }
        }

        private void ggLite_RecvUserListReply(object sender, GGLite.RecvUserListReplyEventArgs args) {
            GGLite.RecvUserListReplyHandler ph = new GGLite.RecvUserListReplyHandler(ggLite_PerformRecvUserListReply);
            this.BeginInvoke(ph, new object[] { sender, args });
        }

        /// <summary>
        /// Hands the list received from the server to the contact list. Any list update follows
        /// from whatever that import raises.
        /// </summary>
        private void ggLite_PerformRecvUserListReply(object sender, GGLite.RecvUserListReplyEventArgs args) {
            Program.Config.ContactList.ImportContacts(args.userListReply);
        }

        private void ggLite_ExceptionOccured(object sender, GGLite.ExceptionOccuredEventArgs args) {
            GGLite.ExceptionOccuredHandler ph = new GGLite.ExceptionOccuredHandler(ggLite_PerformExceptionOccured);
            this.BeginInvoke(ph, new object[] { sender, args });
        }

        private void ggLite_PerformExceptionOccured(object sender, GGLite.ExceptionOccuredEventArgs args) {
            // The stack trace is written before the message.
            textBoxErrors.Text += args.ex.StackTrace + "\r\n" + args.ex.Message + "\r\n";
        }

        private void ggLite_ConnectionStateChanged(object sender, System.EventArgs args) {
            GGLite.ConnectionStateChangedHandler ph = new GGLite.ConnectionStateChangedHandler(ggLite_PerformConnectionStateChanged);
            this.BeginInvoke(ph, new object[] { sender, args });
        }

        /// <summary>
        /// Reacts to the new connection state. After an unplanned disconnect with KeepStatus on,
        /// the contacts are marked offline and, after a one-second wait, a reconnect starts;
        /// ggLite.UserStatus is left as it was. After a disconnect made through SetMyStatus the
        /// flag is set, so the else branch only shows the offline state. The Initialized and
        /// NotInitialized branches report the outcome of GGInitHost.
        /// </summary>
        private void ggLite_PerformConnectionStateChanged(object sender, System.EventArgs args) {
            if (ggLite.ConnectionStatus == GGLite.GGConnectionStatus.csDisconnected) {
                menuItemContactImportServer.Enabled = false;
                if (!disconnectedManually && Program.Config.KeepStatus) {
                    menuItemUnAvailable.Checked = true;
                    toolBarButtonStatus.ImageIndex = 6;
                    Program.Config.ContactList.SetAllOffline();
                    SetContactsOffline();
                    System.Threading.Thread.Sleep(1000);
                    ggLite.GGConnect();
                } else {
                    // SetMyStatus with usNotAvailable also sets disconnectedManually. With
                    // KeepStatus off, any disconnect therefore leaves the flag set until the next
                    // successful connect.
                    SetMyStatus(GGLite.GGUserStatusEnum.usNotAvailable);
                }
            } else if (ggLite.ConnectionStatus == GGLite.GGConnectionStatus.csConnected) {
                // The contact registrations are sent again on every connect, which also covers
                // contacts added while offline.
                foreach (DataRow dr in Program.Config.ContactList.Dt.Rows) {
                    ggLite.GGAddUserNotify(int.Parse(dr["ggnumber"].ToString()), (GGLite.GGNotifyUserStatusEnum) dr["notifyStatus"]);
                }
                // Re-applies the current status without realChange, only to refresh the menu
                // checks and the toolbar icon.
                SetMyStatus(ggLite.UserStatus);
                menuItemContactImportServer.Enabled = true;
                disconnectedManually = false;
            } else if (ggLite.ConnectionStatus == GGLite.GGConnectionStatus.csInitialized) {
                MessageBox.Show("Adres serwera zainicjowany poprawnie.", "GGClone for PocketPC 2007");
            } else if (ggLite.ConnectionStatus == GGLite.GGConnectionStatus.csNotInitialized) {
                MessageBox.Show("Nie można zlokalizować adresu serwera.", "GGClone for PocketPC 2007");
            }
        }

        /// <summary>
        /// One handler serves the four plain status items and picks the status by comparing the
        /// sender.
        /// </summary>
        private void menuItemAvailable_Click(object sender, System.EventArgs e) {
            if (sender == menuItemAvailable) {
                SetMyStatus(GGLite.GGUserStatusEnum.usAvailable, true);
            } else if (sender == menuItemBusy) {
                SetMyStatus(GGLite.GGUserStatusEnum.usBusy, true);
            } else if (sender == menuItemInvisible) {
                SetMyStatus(GGLite.GGUserStatusEnum.usInvisible, true);
            } else if (sender == menuItemUnAvailable) {
                SetMyStatus(GGLite.GGUserStatusEnum.usNotAvailable, true);
            }
        }

        /// <summary>
        /// Set whenever an offline status is applied through SetMyStatus and cleared on a
        /// successful connect. When a disconnect event arrives, this flag decides between
        /// reconnecting and staying offline.
        /// </summary>
        private bool disconnectedManually = false;

        /// <summary>
        /// Updates the UI and ggLite.UserStatus without contacting the server.
        /// </summary>
        private void SetMyStatus(GGLite.GGUserStatusEnum status) {
            SetMyStatus(status, false);
        }

        /// <summary>
        /// Sets ggLite.UserStatus, then clears every status check and checks the one for the new
        /// status. The description variants check the Description item. Both offline variants also
        /// set disconnectedManually and mark all contacts offline. With realChange, a false result
        /// from ChangeMyStatus reverts to the previous status through the non-network overload. For
        /// example, choosing Niedostępny while already disconnected puts the old status back.
        /// </summary>
        private void SetMyStatus(GGLite.GGUserStatusEnum status, bool realChange) {
            GGLite.GGUserStatusEnum preStatus = ggLite.UserStatus;
            ggLite.UserStatus = status;
            menuItemAvailable.Checked = false;
            menuItemBusy.Checked = false;
            menuItemInvisible.Checked = false;
            menuItemUnAvailable.Checked = false;
            menuItemDescription.Checked = false;
            switch (status) {
                case GGLite.GGUserStatusEnum.usAvailable:
                    menuItemAvailable.Checked = true;
                    toolBarButtonStatus.ImageIndex = 0;
                    break;
                case GGLite.GGUserStatusEnum.usBusy:
                    menuItemBusy.Checked = true;
                    toolBarButtonStatus.ImageIndex = 2;
                    break;
                case GGLite.GGUserStatusEnum.usInvisible:
                    menuItemInvisible.Checked = true;
                    toolBarButtonStatus.ImageIndex = 4;
                    break;
                case GGLite.GGUserStatusEnum.usNotAvailable:
                    menuItemUnAvailable.Checked = true;
                    toolBarButtonStatus.ImageIndex = 6;
                    disconnectedManually = true;
                    Program.Config.ContactList.SetAllOffline();
                    SetContactsOffline();
                    break;
                case GGLite.GGUserStatusEnum.usAvailableDesc:
                    menuItemDescription.Checked = true;
                    toolBarButtonStatus.ImageIndex = 1;
                    break;
                case GGLite.GGUserStatusEnum.usBusyDesc:
                    menuItemDescription.Checked = true;
                    toolBarButtonStatus.ImageIndex = 3;
                    break;
                case GGLite.GGUserStatusEnum.usInvisibleDesc:
                    menuItemDescription.Checked = true;
                    toolBarButtonStatus.ImageIndex = 5;
                    break;
                case GGLite.GGUserStatusEnum.usNotAvailableDesc:
                    menuItemDescription.Checked = true;
                    toolBarButtonStatus.ImageIndex = 7;
                    disconnectedManually = true;
                    Program.Config.ContactList.SetAllOffline();
                    SetContactsOffline();
                    break;
            }
            menuItemFriendsOnly.Checked = ggLite.FriendsOnly;
            if (realChange) {
                if (!ChangeMyStatus(status)) {
                    SetMyStatus(preStatus);
                }
            }
        }

        /// <summary>
        /// Returns true only when it started a network action. While disconnected or only
        /// initialized, an offline choice returns false and any other status starts GGConnect.
        /// While connected, an offline choice disconnects and any other status sends the change.
        /// Any other connection state returns false, so the caller reverts.
        /// </summary>
        private bool ChangeMyStatus(GGLite.GGUserStatusEnum status) {
            bool result = false;
            if (ggLite.ConnectionStatus == GGLite.GGConnectionStatus.csDisconnected ||
                ggLite.ConnectionStatus == GGLite.GGConnectionStatus.csInitialized ||
                ggLite.ConnectionStatus == GGLite.GGConnectionStatus.csNotInitialized) {
                switch(status) {
                    case GGLite.GGUserStatusEnum.usNotAvailable:
                    case GGLite.GGUserStatusEnum.usNotAvailableDesc:
                        break;
                    default:
                        result = true;
                        ggLite.UserStatus = status;
                        ggLite.GGConnect();
                        break;
                }
            } else if (ggLite.ConnectionStatus == GGLite.GGConnectionStatus.csConnected)  {
                if (status == GGLite.GGUserStatusEnum.usNotAvailable || status == GGLite.GGUserStatusEnum.usNotAvailableDesc) {
                    result = true;
                    ggLite.GGDisconnect();
                } else {
                    result = true;
                    ggLite.GGChangeUserStatus();
                }
            }
            return result;
        }

        /// <summary>
        /// Re-applies the current status through the network path so the server receives the
        /// toggled flag. If ChangeMyStatus declines, only the status is reverted, and the toggled
        /// flag stays.
        /// </summary>
        private void menuItemFriendsOnly_Click(object sender, System.EventArgs e) {
            ggLite.FriendsOnly = !ggLite.FriendsOnly;
            menuItemFriendsOnly.Checked = ggLite.FriendsOnly;
            SetMyStatus(ggLite.UserStatus, true);
        }

        /// <summary>
        /// This item is enabled only while connected: the connect branch enables it and the
        /// disconnect branch disables it.
        /// </summary>
        private void menuItemContactImportServer_Click(object sender, System.EventArgs e) {
            ggLite.GGImportContactsList();
        }

        private void menuItemProgramAbout_Click(object sender, System.EventArgs e) {
            MessageBox.Show("GGClone for PocketPC 2007\r\nWersja: " + Program.APP_VER + "\r\nAutor: Jan Nowak\r\nKontakt: support@vendor.example\r\n", "GGClone for PocketPC 2007", MessageBoxButtons.OK, MessageBoxIcon.None, MessageBoxDefaultButton.Button1);
        }

        /// <summary>
        /// Nothing is applied unless the dialog returns OK. On OK, the login and password are
        /// copied into ggLite, the sound setting is stored and the power requirement is requested
        /// if ForceOpenConnection is on. The dialog is disposed even if any of this throws.
        /// </summary>
        private void menuItemConfig_Click(object sender, System.EventArgs e) {
            FormConfig formConfig = new FormConfig();
            try {
                if (formConfig.ShowDialog() == DialogResult.OK) {
                    ggLite.Login = Program.Config.Login;
                    ggLite.Password = Program.Config.Password;
                    Program.Config.SoundNotify = (AppSettings.SoundNotifyEnum) formConfig.SoundNotifyValue;
                    if (formConfig.ForceOpenConnection) {
                        Program.SetPowerRequirement("{98C5250D-C29A-4985-AE5F-AFE5367E5006}", 0, 4097, IntPtr.Zero, 0);
                    }
                }
            } finally {
                formConfig.Dispose();
            }
        }

        private void menuItemProgramExit_Click(object sender, System.EventArgs e) {
            Close();
        }

        /// <summary>
        /// When the user does not choose back-later, DateTime.MinValue is stored as the return
        /// time. listViewContacts_SelectedIndexChanged reads that same value on contact rows as "no
        /// return time".
        /// </summary>
        private void menuItemDescription_Click(object sender, System.EventArgs e) {
            FormStatus formStatus = new FormStatus();
            try {
                if (formStatus.ShowDialog() == DialogResult.OK) {
                    ggLite.UserStatusDescription = formStatus.StatusDesc;
                    if (formStatus.BackLater) {
                        ggLite.UserStatusReturnTime = formStatus.StatusDate;
                    } else {
                        ggLite.UserStatusReturnTime = DateTime.MinValue;
                    }
                    SetMyStatus(formStatus.Status, true);
                }
            } finally {
                formStatus.Dispose();
            }
        }

        /// <summary>
        /// Edit and Delete are enabled only while an item is selected, and
        /// menuItemContactEdit_Click depends on that. The bottom box shows the contact's
        /// description and, when one is set, a line with its return time. A null, DBNull or
        /// MinValue return time adds no line.
        /// </summary>
        private void listViewContacts_SelectedIndexChanged(object sender, System.EventArgs e) {
            if (listViewContacts.SelectedIndices.Count > 0) {
                menuItemContactDelete.Enabled = true;
                menuItemContactEdit.Enabled = true;
                DataRow dr = (DataRow) listViewContacts.Items[listViewContacts.SelectedIndices[0]].Tag;
                textBoxSendMessage.Text = dr["statusDescription"].ToString();
                if (dr["statusReturnTime"] != null && !(dr["statusReturnTime"] is DBNull)) {
                    DateTime returnTime = (DateTime) dr["statusReturnTime"];
                    if (returnTime != DateTime.MinValue) {
                        textBoxSendMessage.Text += GGdotNet.Environment.NewLine + "Będę: " + returnTime.ToString();
                    }
                }
            } else {
                menuItemContactDelete.Enabled = false;
                menuItemContactEdit.Enabled = false;
            }
        }

        /// <summary>
        /// The outcome comes back through ConnectionStateChanged as csInitialized or
        /// csNotInitialized, and each is shown as a message box.
        /// </summary>
        private void menuItemInitServer_Click(object sender, System.EventArgs e) {
            ggLite.GGInitHost();
        }

        private void menuItemContactAdd_Click(object sender, System.EventArgs e) {
            FormContact formContact = new FormContact();
            try {
                formContact.ShowDialog();
            } finally {
                formContact.Dispose();
            }
        }

        /// <summary>
        /// Unregisters notifications for the number first, then drops the row from the contact
        /// list, then removes the selected item and clears the description box.
        /// </summary>
        private void menuItemContactDelete_Click(object sender, System.EventArgs e) {
            if (listViewContacts.SelectedIndices.Count > 0) {
                DataRow dr = (DataRow) listViewContacts.Items[listViewContacts.SelectedIndices[0]].Tag;
                ggLite.GGRemoveUserNotify(int.Parse(dr["ggnumber"].ToString()), (GGLite.GGNotifyUserStatusEnum) dr["notifyStatus"]);
                Program.Config.ContactList.RemoveContact(dr);
                listViewContacts.Items.Remove(listViewContacts.Items[listViewContacts.SelectedIndices[0]]);
                textBoxSendMessage.Text = "";
            }
        }

        /// <summary>
        /// FormContact edits the row in place, so after OK the nickname is read back from the same
        /// row. The notify registration is sent again with the edited values, and the list is
        /// re-sorted because the nickname may have changed.
        /// </summary>
        private void menuItemContactEdit_Click(object sender, System.EventArgs e) {
            DataRow dr = (DataRow) listViewContacts.Items[listViewContacts.SelectedIndices[0]].Tag;
            FormContact formContact = new FormContact(dr);
            try {
                if (formContact.ShowDialog() == DialogResult.OK) {
                    listViewContacts.Items[listViewContacts.SelectedIndices[0]].Text = dr["nickname"].ToString();
                    ggLite.GGAddUserNotify(int.Parse(dr["ggnumber"].ToString()), (GGLite.GGNotifyUserStatusEnum) dr["notifyStatus"]);
                    UpdateSortContacts();
                }
            } finally {
                formContact.Dispose();
            }
        }

        /// <summary>
        /// Every caller first runs ContactList.SetAllOffline, so the row statuses that
        /// UpdateSortContacts reads agree with the offline icons set here.
        /// </summary>
        private void SetContactsOffline() {
            listViewContacts.BeginUpdate();
            foreach (ListViewItem lvi in listViewContacts.Items) {
                lvi.ImageIndex = UserStatusToImageIndex(GGLite.GGUserStatusEnum.usNotAvailable);
            }
            listViewContacts.EndUpdate();
            UpdateSortContacts();
        }

        /// <summary>
        /// While the input panel is shown, the tab control stops filling the form and takes the
        /// height of the visible desktop. When the panel is hidden, the control fills the form
        /// again.
        /// </summary>
        private void inputPanel_EnabledChanged(object sender, System.EventArgs e) {
            if (inputPanel.Enabled) {
                tabControlMain.Dock = DockStyle.None;
                tabControlMain.Height = inputPanel.VisibleDesktop.Height;
            } else {
                tabControlMain.Dock = DockStyle.Fill;
            }
        }

        /// <summary>
        /// Contacts are marked offline before saving, so the stored configuration holds no online
        /// statuses. A disconnect is sent unless already disconnected.
        /// </summary>
        private void FormMain_Closed(object sender, System.EventArgs e) {
            Program.Config.ContactList.SetAllOffline();
            Program.Config.SaveConfig();
            if (ggLite.ConnectionStatus != GGLite.GGConnectionStatus.csDisconnected) {
                ggLite.GGDisconnect();
            }
        }

        /// <summary>
        /// The stats dialog receives packet events only while it is open. The handlers are removed
        /// in finally before disposal. Removing them through new delegate instances works because
        /// delegates with the same target and method compare equal.
        /// </summary>
        private void menuItemProgramStats_Click(object sender, System.EventArgs e) {
            FormStats formStats = new FormStats(ggLite);
            try {
                ggLite.SendNewPacket+=new GGLite.SendNewPacketHandler(formStats.ggLite_SendNewPacket);
                ggLite.RecvNewPacket+=new GGLite.RecvNewPacketHandler(formStats.ggLite_RecvNewPacket);
                formStats.ShowDialog();
            } finally {
                ggLite.SendNewPacket-=new GGLite.SendNewPacketHandler(formStats.ggLite_SendNewPacket);
                ggLite.RecvNewPacket-=new GGLite.RecvNewPacketHandler(formStats.ggLite_RecvNewPacket);
                formStats.Dispose();
            }
        }

        /// <summary>
        /// Clearing Visible when the balloon closes lets the next new conversation show the
        /// notification again by setting Visible to true.
        /// </summary>
        private void notificationTalk_BalloonChanged(object sender, Microsoft.WindowsCE.Forms.BalloonChangedEventArgs e) {
            if (!e.Visible) {
                notificationTalk.Visible = false;
            }
        }

        private void toolBarMain_ButtonClick(object sender, ToolBarButtonClickEventArgs e) {

        }

        /// <summary>
        /// Clearing the text raises TextChanged once more, but with length 0 it stops there.
        /// </summary>
        private void textBoxErrors_TextChanged(object sender, EventArgs e) {
            if (textBoxErrors.TextLength > 1024) {
                textBoxErrors.Text = "";
            }
        }

        protected override void Dispose( bool disposing ) {
            if( disposing ) {
                if (components != null) {
                    components.Dispose();
                }
            }
            base.Dispose( disposing );
        }

        #region Windows Form Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent() {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormMain));
            this.mainMenu = new System.Windows.Forms.MainMenu();
            this.menuItemProgram = new System.Windows.Forms.MenuItem();
            this.menuItemProgramExit = new System.Windows.Forms.MenuItem();
            this.menuItemProgramAbout = new System.Windows.Forms.MenuItem();
            this.menuItemProgramStats = new System.Windows.Forms.MenuItem();
            this.menuItemInitServer = new System.Windows.Forms.MenuItem();
            this.menuItemConfig = new System.Windows.Forms.MenuItem();
            this.menuItemContacts = new System.Windows.Forms.MenuItem();
            this.menuItemContactAdd = new System.Windows.Forms.MenuItem();
            this.menuItemContactEdit = new System.Windows.Forms.MenuItem();
            this.menuItemContactDelete = new System.Windows.Forms.MenuItem();
            this.menuItemContactImportServer = new System.Windows.Forms.MenuItem();
            this.textBoxSendMessage = new System.Windows.Forms.TextBox();
            this.tabControlMain = new System.Windows.Forms.TabControl();
            this.tabPageStatus = new System.Windows.Forms.TabPage();
            this.listViewContacts = new System.Windows.Forms.ListView();
            this.imageList = new System.Windows.Forms.ImageList();
            this.tabPageErrors = new System.Windows.Forms.TabPage();
            this.textBoxErrors = new System.Windows.Forms.TextBox();
            this.toolBarMain = new System.Windows.Forms.ToolBar();
            this.toolBarButtonStatus = new System.Windows.Forms.ToolBarButton();
            this.contextMenuStatus = new System.Windows.Forms.ContextMenu();
            this.menuItemAvailable = new System.Windows.Forms.MenuItem();
            this.menuItemBusy = new System.Windows.Forms.MenuItem();
            this.menuItemInvisible = new System.Windows.Forms.MenuItem();
            this.menuItemUnAvailable = new System.Windows.Forms.MenuItem();
            this.menuItemDescription = new System.Windows.Forms.MenuItem();
            this.menuItemFriendsOnly = new System.Windows.Forms.MenuItem();
            this.notificationTalk = new Microsoft.WindowsCE.Forms.Notification();
            this.inputPanel = new Microsoft.WindowsCE.Forms.InputPanel();
            this.tabControlMain.SuspendLayout();
            this.tabPageStatus.SuspendLayout();
            this.tabPageErrors.SuspendLayout();
            this.SuspendLayout();
            // 
            // mainMenu
            // 
            this.mainMenu.MenuItems.Add(this.menuItemProgram);
            this.mainMenu.MenuItems.Add(this.menuItemContacts);
            // 
            // menuItemProgram
            // 
            this.menuItemProgram.MenuItems.Add(this.menuItemProgramExit);
            this.menuItemProgram.MenuItems.Add(this.menuItemProgramAbout);
            this.menuItemProgram.MenuItems.Add(this.menuItemProgramStats);
            this.menuItemProgram.MenuItems.Add(this.menuItemInitServer);
            this.menuItemProgram.MenuItems.Add(this.menuItemConfig);
            this.menuItemProgram.Text = "Program";
            // 
            // menuItemProgramExit
            // 
            this.menuItemProgramExit.Text = "Zakończ";
            this.menuItemProgramExit.Click += new System.EventHandler(this.menuItemProgramExit_Click);
            // 
            // menuItemProgramAbout
            // 
            this.menuItemProgramAbout.Text = "O programie";
            this.menuItemProgramAbout.Click += new System.EventHandler(this.menuItemProgramAbout_Click);
            // 
            // menuItemProgramStats
            // 
            this.menuItemProgramStats.Text = "Statystyki...";
            this.menuItemProgramStats.Click += new System.EventHandler(this.menuItemProgramStats_Click);
            // 
            // menuItemInitServer
            // 
            this.menuItemInitServer.Text = "Inicjacja serwera";
            this.menuItemInitServer.Click += new System.EventHandler(this.menuItemInitServer_Click);
            // 
            // menuItemConfig
            // 
            this.menuItemConfig.Text = "Opcje...";
            this.menuItemConfig.Click += new System.EventHandler(this.menuItemConfig_Click);
            // 
            // menuItemContacts
            // 
            this.menuItemContacts.MenuItems.Add(this.menuItemContactAdd);
            this.menuItemContacts.MenuItems.Add(this.menuItemContactEdit);
            this.menuItemContacts.MenuItems.Add(this.menuItemContactDelete);
            this.menuItemContacts.MenuItems.Add(this.menuItemContactImportServer);
            this.menuItemContacts.Text = "Kontakty";
            // 
            // menuItemContactAdd
            // 
            this.menuItemContactAdd.Text = "Dodaj";
            this.menuItemContactAdd.Click += new System.EventHandler(this.menuItemContactAdd_Click);
            // 
            // menuItemContactEdit
            // 
            this.menuItemContactEdit.Enabled = false;
            this.menuItemContactEdit.Text = "Edytuj";
            this.menuItemContactEdit.Click += new System.EventHandler(this.menuItemContactEdit_Click);
            // 
            // menuItemContactDelete
            // 
            this.menuItemContactDelete.Enabled = false;
            this.menuItemContactDelete.Text = "Usuń";
            this.menuItemContactDelete.Click += new System.EventHandler(this.menuItemContactDelete_Click);
            // 
            // menuItemContactImportServer
            // 
            this.menuItemContactImportServer.Enabled = false;
            this.menuItemContactImportServer.Text = "Import z serwera";
            this.menuItemContactImportServer.Click += new System.EventHandler(this.menuItemContactImportServer_Click);
            // 
            // textBoxSendMessage
            // 
            this.textBoxSendMessage.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.textBoxSendMessage.Location = new System.Drawing.Point(0, 205);
            this.textBoxSendMessage.Multiline = true;
            this.textBoxSendMessage.Name = "textBoxSendMessage";
            this.textBoxSendMessage.ReadOnly = true;
            this.textBoxSendMessage.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.textBoxSendMessage.Size = new System.Drawing.Size(240, 40);
            this.textBoxSendMessage.TabIndex = 0;
            // 
            // tabControlMain
            // 
            this.tabControlMain.Controls.Add(this.tabPageStatus);
            this.tabControlMain.Controls.Add(this.tabPageErrors);
            this.tabControlMain.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tabControlMain.Location = new System.Drawing.Point(0, 0);
            this.tabControlMain.Name = "tabControlMain";
            this.tabControlMain.SelectedIndex = 0;
            this.tabControlMain.Size = new System.Drawing.Size(240, 268);
            this.tabControlMain.TabIndex = 1;
            // 
            // tabPageStatus
            // 
            this.tabPageStatus.Controls.Add(this.listViewContacts);
            this.tabPageStatus.Controls.Add(this.textBoxSendMessage);
            this.tabPageStatus.Location = new System.Drawing.Point(0, 0);
            this.tabPageStatus.Name = "tabPageStatus";
            this.tabPageStatus.Size = new System.Drawing.Size(240, 245);
            this.tabPageStatus.Text = "Statusy";
            // 
            // listViewContacts
            // 
            this.listViewContacts.Activation = System.Windows.Forms.ItemActivation.TwoClick;
            this.listViewContacts.Dock = System.Windows.Forms.DockStyle.Fill;
            this.listViewContacts.Location = new System.Drawing.Point(0, 0);
            this.listViewContacts.Name = "listViewContacts";
            this.listViewContacts.Size = new System.Drawing.Size(240, 205);
            this.listViewContacts.SmallImageList = this.imageList;
            this.listViewContacts.TabIndex = 0;
            this.listViewContacts.View = System.Windows.Forms.View.List;
            this.listViewContacts.ItemActivate += new System.EventHandler(this.listViewContacts_ItemActivate);
            this.listViewContacts.SelectedIndexChanged += new System.EventHandler(this.listViewContacts_SelectedIndexChanged);
            // 
            // imageList
            // 
            this.imageList.ImageSize = new System.Drawing.Size(16, 16);
            // 
            // tabPageErrors
            // 
            this.tabPageErrors.Controls.Add(this.textBoxErrors);
            this.tabPageErrors.Location = new System.Drawing.Point(0, 0);
            this.tabPageErrors.Name = "tabPageErrors";
            this.tabPageErrors.Size = new System.Drawing.Size(240, 245);
            this.tabPageErrors.Text = "Komunikaty";
            // 
            // textBoxErrors
            // 
            this.textBoxErrors.Dock = System.Windows.Forms.DockStyle.Fill;
            this.textBoxErrors.Location = new System.Drawing.Point(0, 0);
            this.textBoxErrors.Multiline = true;
            this.textBoxErrors.Name = "textBoxErrors";
            this.textBoxErrors.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.textBoxErrors.Size = new System.Drawing.Size(240, 245);
            this.textBoxErrors.TabIndex = 0;
            this.textBoxErrors.TextChanged += new System.EventHandler(this.textBoxErrors_TextChanged);
            // 
            // toolBarMain
            // 
            this.toolBarMain.Buttons.Add(this.toolBarButtonStatus);
            this.toolBarMain.ImageList = this.imageList;
            this.toolBarMain.Name = "toolBarMain";
            this.toolBarMain.ButtonClick += new System.Windows.Forms.ToolBarButtonClickEventHandler(this.toolBarMain_ButtonClick);
            // 
            // toolBarButtonStatus
            // 
            this.toolBarButtonStatus.DropDownMenu = this.contextMenuStatus;
            this.toolBarButtonStatus.Style = System.Windows.Forms.ToolBarButtonStyle.DropDownButton;
            this.toolBarButtonStatus.ToolTipText = "Zmień status";
            // 
            // contextMenuStatus
            // 
            this.contextMenuStatus.MenuItems.Add(this.menuItemAvailable);
            this.contextMenuStatus.MenuItems.Add(this.menuItemBusy);
            this.contextMenuStatus.MenuItems.Add(this.menuItemInvisible);
            this.contextMenuStatus.MenuItems.Add(this.menuItemUnAvailable);
            this.contextMenuStatus.MenuItems.Add(this.menuItemDescription);
            this.contextMenuStatus.MenuItems.Add(this.menuItemFriendsOnly);
            // 
            // menuItemAvailable
            // 
            this.menuItemAvailable.Text = "Dostępny";
            this.menuItemAvailable.Click += new System.EventHandler(this.menuItemAvailable_Click);
            // 
            // menuItemBusy
            // 
            this.menuItemBusy.Text = "Zajęty";
            this.menuItemBusy.Click += new System.EventHandler(this.menuItemAvailable_Click);
            // 
            // menuItemInvisible
            // 
            this.menuItemInvisible.Text = "Niewidoczny";
            this.menuItemInvisible.Click += new System.EventHandler(this.menuItemAvailable_Click);
            // 
            // menuItemUnAvailable
            // 
            this.menuItemUnAvailable.Text = "Niedostępny";
            this.menuItemUnAvailable.Click += new System.EventHandler(this.menuItemAvailable_Click);
            // 
            // menuItemDescription
            // 
            this.menuItemDescription.Text = "Opisowy...";
            this.menuItemDescription.Click += new System.EventHandler(this.menuItemDescription_Click);
            // 
            // menuItemFriendsOnly
            // 
            this.menuItemFriendsOnly.Checked = true;
            this.menuItemFriendsOnly.Text = "Tylko dla przyjaciół";
            this.menuItemFriendsOnly.Click += new System.EventHandler(this.menuItemFriendsOnly_Click);
            // 
            // notificationTalk
            // 
            this.notificationTalk.Icon = ((System.Drawing.Icon)(resources.GetObject("notificationTalk.Icon")));
            this.notificationTalk.Text = "";
            this.notificationTalk.BalloonChanged += new Microsoft.WindowsCE.Forms.BalloonChangedEventHandler(this.notificationTalk_BalloonChanged);
            // 
            // inputPanel
            // 
            this.inputPanel.EnabledChanged += new System.EventHandler(this.inputPanel_EnabledChanged);
            // 
            // FormMain
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.AutoScroll = true;
            this.ClientSize = new System.Drawing.Size(240, 268);
            this.Controls.Add(this.tabControlMain);
            this.Controls.Add(this.toolBarMain);
            this.Menu = this.mainMenu;
            this.Name = "FormMain";
            this.Text = "FormMain";
            this.Closed += new System.EventHandler(this.FormMain_Closed);
            this.tabControlMain.ResumeLayout(false);
            this.tabPageStatus.ResumeLayout(false);
            this.tabPageErrors.ResumeLayout(false);
            this.ResumeLayout(false);

        }
        #endregion
    }
}
