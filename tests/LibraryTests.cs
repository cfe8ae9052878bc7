using System;
using System.Collections.Generic;
using System.Net;
using System.Text.RegularExpressions;
using GGdotNet;
using Xunit;
using static GGClonePPC2.Tests.Helpers;

namespace GGClonePPC2.Tests {
    /// The GGLite library as its callers use it, against the stand-in network.
    public class LibraryTests : StandInTests {
        [Fact]
        public void AddressFromAppmsgAndLoginWithWrongPasswordFails() {
            GGLite gg = new GGLite("GGClonePPC2");
            List<string> debug = new List<string>();
            gg.DebugMessage += delegate (object s, GGLite.DebugMessageEventArgs e) { lock (debug) { debug.Add(e.debugMsg); } };
            gg.ExceptionOccured += delegate (object s, GGLite.ExceptionOccuredEventArgs e) { lock (debug) { debug.Add(e.ex.Message); } };
            gg.Login = 1001;
            gg.Password = "zle";
            gg.UserStatus = GGLite.GGUserStatusEnum.usAvailable;
            gg.GGInitHost();
            // The appmsg lookup runs in the background, so the test waits for csInitialized before
            // it connects.
            Assert.True(Wait(() => gg.ConnectionStatus == GGLite.GGConnectionStatus.csInitialized));
            gg.GGConnect();
            Assert.True(Wait(() => { lock (debug) { return debug.Contains("Connection failed."); } }));
            Assert.Equal(GGLite.GGConnectionStatus.csDisconnected, gg.ConnectionStatus);
            Assert.Contains("Login of 1001 failed", log.ToString());
            // The first debug line is skipped, and only the lines after it must match exactly.
            Assert.Equal(new[] { "GGConnect: (DEF_GG_LOGIN_OK) Maybe you are tring to connect with usNotAvaillable", "Connection failed." }, debug.GetRange(1, debug.Count - 1));
        }

        [Fact]
        public void FormattedMessageArrivesWithFormatsAtTheirCharactersAndDemoFooter() {
            List<GGLite.RecvNewMsgEventArgs> got = new List<GGLite.RecvNewMsgEventArgs>();
            GGLite zenek = Peer(2002, "haslo", null, got);
            GGLite demo = Peer(1001, "tajne", null, null, "DEMO");
            string zone = System.Environment.GetEnvironmentVariable("TZ");
            // Switching to a zone far from UTC shows that the received time is turned into local
            // time; ClearCachedData makes TimeZoneInfo read TZ again.
            System.Environment.SetEnvironmentVariable("TZ", "Asia/Tokyo");
            TimeZoneInfo.ClearCachedData();
            try {
                // The formats come as position and tag pairs: bold from character 0, then italics
                // and colour 0a0b0c from character 6.
                demo.GGSendMessage(2002, "Witaj swiecie", (short) 0, "<b>", (short) 6, "<i><c><#0a0b0c>");
                demo.GGSendMessage(2002, new string('x', 2100));
                Assert.True(Wait(() => { lock (zenek) { return got.Count == 2; } }));
                Assert.True(Math.Abs((got[0].msgTime - DateTime.Now).TotalMinutes) < 1, "the time is local");
            } finally {
                System.Environment.SetEnvironmentVariable("TZ", zone);
                TimeZoneInfo.ClearCachedData();
            }
            // The sender was made with "DEMO", and the body arrives with the library's footer
            // after a space.
            Assert.Equal("Witaj swiecie Obsługa protokołu Gadu-Gadu realizowana przez komponent GGdotNet GGLite", got[0].msgBody);
            // Items 2 to 5 of msgFormat are the two pairs; at the second pair, the earlier bold is
            // closed before the new tags open.
            Assert.Equal(new object[] { (short) 0, "<b>", (short) 6, "</b><i><font color=\"#0a0b0c\">" }, new[] { got[0].msgFormat[2], got[0].msgFormat[3], got[0].msgFormat[4], got[0].msgFormat[5] });
            Assert.StartsWith(new string('x', 2100) + " Obsługa", got[1].msgBody);
        }

        [Fact]
        public void LongContactListIsExportedInPartsAndImportedWhole() {
            GGLite jan = Peer(1001, "tajne");
            string[] contacts = new string[80];
            for (int i = 0; i < contacts.Length; i++) {
                // About 55 characters per entry times 80 gives well over 2000, so the server
                // returns the list in 2000-character parts.
                contacts[i] = "Imie" + i + ";Nazwisko;;Nick" + i + ";;;" + (3000 + i) + ";nick" + i + "@example.pl;0;;0;;0;";
            }
            string list = null;
            jan.RecvUserListReply += delegate (object s, GGLite.RecvUserListReplyEventArgs e) { list = e.userListReply; };
            jan.GGExportContactsList(contacts);
            jan.GGImportContactsList();
            Assert.True(Wait(() => list != null));
            ContactList imported = new ContactList();
            // All 80 contacts must parse back, so no part may be lost or cut at a join.
            imported.ImportContacts(list);
            Assert.Equal(80, imported.Dt.Rows.Count);
            Assert.Equal("Nick79", imported.GetContact(3079)["nickname"]);
        }

        [Fact]
        public void PublicDirectoryIsWrittenReadAndSearched() {
            GGLite jan = Peer(1001, "tajne");
            GGLite zenek = Peer(2002, "haslo");
            List<string> replies = new List<string>();
            zenek.RecvPubdirReply += delegate (object s, GGLite.RecvPubdirReplyEventArgs e) { lock (replies) { replies.Add(e.pubdirReply); } };
            jan.GGPublicDir(1001, 1001, "Jan", "Nowak", "janek", "1980", "Gdańsk", "", "", true, false);
            zenek.GGPublicDir(2002, 2002, "Zenon", "Kowal", "zenek", "1975", "Łódź", "", "", true, false);
            zenek.GGPublicDir(2002, 0, "", "", "", "", "", "", "", true, false);
            Assert.True(Wait(() => { lock (replies) { return replies.Count == 1; } }));
            // The directory fields arrive separated by $ where the server puts NUL characters.
            Assert.Contains("FmNumber$2002$", replies[0]);
            Assert.Contains("city$Łódź$", replies[0]);
            // This is a search by the nickname janek: only 1001 may match, with status 2 as zenek
            // sees it.
            zenek.GGPublicDir(0, 0, "", "", "janek", "", "", "", "", true, true);
            Assert.True(Wait(() => { lock (replies) { return replies.Count == 2; } }));
            Assert.Contains("FmNumber$1001$FmStatus$2$", replies[1]);
            Assert.DoesNotContain("2002", replies[1]);
        }

        [Fact]
        public void AccountsAreCreatedChangedAndRemindedWithTheToken() {
            GGLite gg = new GGLite("GGClonePPC2");
            List<object> answers = new List<object>();
            string tokenId = null;
            gg.RecvToken += delegate (object s, GGLite.RecvTokenEventArgs e) { tokenId = e.tokenId; lock (answers) { answers.Add(e.tokenJpeg.Width); } };
            gg.RecvAccountCreate += delegate (object s, GGLite.RecvAccountCreateEventArgs e) { lock (answers) { answers.Add(e.newUin); } };
            gg.RecvChangeAccountData += delegate (object s, GGLite.RecvChangeAccountDataEventArgs e) { lock (answers) { answers.Add(e.success); } };
            gg.RecvRemindPassword += delegate (object s, GGLite.RecvRemindPasswordEventArgs e) { lock (answers) { answers.Add(e.success); } };
            Func<int, bool> count = n => Wait(() => { lock (answers) { return answers.Count == n; } });
            gg.GGGenerateToken();
            Assert.True(count(1));
            Assert.Equal(60, answers[0]);
            // The token's code is read from the server log, where regtoken writes it.
            string code = Regex.Match(log.ToString(), "Token " + tokenId + ": (\\w+)").Groups[1].Value;

            // A wrong token code is refused and reported as number -1.
            gg.GGCreateNewAccount("nowe1", "nowy@example.pl", tokenId, "zly");
            Assert.True(count(2));
            Assert.Equal(-1, answers[1]);
            // The & would split the form field if it were not URL-encoded, and the server's hash
            // would then fail; with the right code, the first free number 1000 is given.
            gg.GGCreateNewAccount("nowe&1", "nowy@example.pl", tokenId, code);
            Assert.True(count(3));
            Assert.Equal(1000, answers[2]);

            gg.Login = 1000;
            gg.Password = "nowe&1";
            // =, + and % must also survive URL encoding for the hash to match.
            gg.GGChangeAccountData("nowe=2+%", "inny+gg@example.pl", tokenId, code);
            Assert.True(count(4));
            Assert.Equal(true, answers[3]);
            gg.GGRemindPassword(1000, "nowy@example.pl", tokenId, code);
            Assert.True(count(5));
            // The old e-mail no longer matches the account, so this reminder fails.
            Assert.Equal(false, answers[4]);
            gg.GGRemindPassword(1000, "inny+gg@example.pl", tokenId, code);
            Assert.True(count(6));
            Assert.Equal(true, answers[5]);
            Assert.Contains("Password of 1000 sent to inny+gg@example.pl", log.ToString());
            // The last check logs in as 1000 with the changed password.
            Peer(1000, "nowe=2+%");
        }
    }
}
