// Example: the GGdotNet GGLite component used as a caller would, against the stand-in network
// (stubs/GGServer on 127.0.0.1). Usage: mono GGLiteExample.exe RECIPIENT_UIN
using System;
using System.Drawing.Imaging;
using System.IO;
using System.Net;
using System.Threading;
using GGdotNet;

class GGLiteExample {
	/// <summary>
	/// Handlers call Set and Main waits on this event. AutoResetEvent releases one WaitOne per Set.
	/// A Set that arrives while Main is not waiting stays pending, so the next WaitOne returns at
	/// once. Each wait gives up after 10 s. Main ignores the timeout result everywhere except the
	/// connect loop.
	/// </summary>
	static readonly AutoResetEvent answered = new AutoResetEvent(false);
	/// <summary>
	/// Filled by the RecvToken handler. The same id is then sent with the typed code for account
	/// creation, the data change and the password reminder.
	/// </summary>
	static string tokenId;
	/// <summary>
	/// Stays -1 until RecvAccountCreate reports a number. The check after account creation stops
	/// the run when it is still 0 or less.
	/// </summary>
	static int newUin = -1;
	/// <summary>
	/// Incremented only through Interlocked in the packet handlers, and read by Main for the final
	/// summary.
	/// </summary>
	static int packetsSend, packetsReceived;

	static void Main(string[] args) {
		// The recipient number is required. A missing or non-numeric argument throws here, before
		// any object exists.
		int recipient = int.Parse(args[0]);
		// Every WebRequest in the process now goes through this proxy, not only those made by
		// GGLite.
		WebRequest.DefaultWebProxy = new WebProxy("127.0.0.1", 8080);
		GGLite gg = new GGLite("DEMO");
		gg.ExceptionOccured += delegate(object s, GGLite.ExceptionOccuredEventArgs e) { Console.WriteLine("Exception: " + e.ex.Message); };
		// Every connection state change signals the event. This is why the host lookup is followed
		// by two waits and the connect step loops.
		gg.ConnectionStateChanged += delegate { Console.WriteLine("Connection: " + gg.ConnectionStatus); answered.Set(); };
		gg.RecvToken += delegate(object s, GGLite.RecvTokenEventArgs e) {
			tokenId = e.tokenId;
			// The token image is also the picture that is later sent to the recipient.
			e.tokenJpeg.Save("token.png", ImageFormat.Png);
			Console.WriteLine("Token " + e.tokenId + " saved in token.png");
			answered.Set();
		};
		gg.RecvAccountCreate += delegate(object s, GGLite.RecvAccountCreateEventArgs e) { newUin = e.newUin; Console.WriteLine("New account: " + e.newUin); answered.Set(); };
		gg.RecvChangeAccountData += delegate(object s, GGLite.RecvChangeAccountDataEventArgs e) { Console.WriteLine("Account data changed: " + e.success); answered.Set(); };
		gg.RecvRemindPassword += delegate(object s, GGLite.RecvRemindPasswordEventArgs e) { Console.WriteLine("Password reminder sent: " + e.success); answered.Set(); };
		gg.RecvPubdirReply += delegate(object s, GGLite.RecvPubdirReplyEventArgs e) { Console.WriteLine("Public directory: " + e.pubdirReply); answered.Set(); };
		gg.RecvUserListReply += delegate(object s, GGLite.RecvUserListReplyEventArgs e) { Console.WriteLine("Contact list on the server:\n" + e.userListReply); answered.Set(); };
		gg.RecvUserNotify += delegate(object s, GGLite.RecvUserNotifyEventArgs e) { Console.WriteLine("Status of " + e.userUin + ": " + (GGLite.GGUserStatusEnum) e.userStatus + " " + e.userStatusDescription); };
		gg.RecvNewMsg += delegate(object s, GGLite.RecvNewMsgEventArgs e) { Console.WriteLine("Message from " + e.msgFrom + ": " + e.msgBody); };
		gg.RecvImage += delegate(object s, GGLite.RecvImageEventArgs e) { Console.WriteLine("Picture: " + e.path); };
		gg.SendNewPacket += delegate { Interlocked.Increment(ref packetsSend); };
		gg.RecvNewPacket += delegate { Interlocked.Increment(ref packetsReceived); };

		gg.GGGenerateToken();
		answered.WaitOne(10000);
		Console.Write("Code from token.png: ");
		string code = Console.ReadLine().Trim();

		gg.GGCreateNewAccount("example1", "example@example.pl", tokenId, code);
		answered.WaitOne(10000);
		if (newUin <= 0)
			return;
		gg.Login = newUin;
		gg.Password = "example1";
		// Only ConnectionStateChanged can signal during this step. The two waits let up to two
		// state changes pass, each waited for at most 10 s.
		gg.GGInitHost();
		answered.WaitOne(10000);
		answered.WaitOne(10000);
		gg.UserStatus = GGLite.GGUserStatusEnum.usAvailable;
		gg.GGConnect();
		// Re-checks the state after each signal. The loop ends once connected, or after 10 s with
		// no signal.
		while (gg.ConnectionStatus != GGLite.GGConnectionStatus.csConnected && answered.WaitOne(10000)) {
		}

		// Writes this account's own directory entry. Its reply also signals the event. If that
		// reply arrives during the sleep, the signal stays pending and satisfies the next wait
		// early.
		gg.GGPublicDir(newUin, newUin, "Jan", "Przykładowy", "janek", "1980", "Gdańsk", "", "", true, false);
		Thread.Sleep(1000);
		// The first search is by number, the second by the nickname written above.
		gg.GGPublicDir(newUin, 0, "", "", "", "", "", "", "", true, false);
		answered.WaitOne(10000);
		gg.GGPublicDir(0, 0, "", "", "janek", "", "", "", "", true, false);
		answered.WaitOne(10000);

		// Fields are separated by ';'. The recipient's number is the seventh field. Only the
		// import that follows waits for an answer.
		gg.GGExportContactsList(new string[] { "Jan;Kowalski;;Janek;;;" + recipient + ";jan@example.pl;0;;0;;0;" });
		gg.GGImportContactsList();
		answered.WaitOne(10000);

		// Adds the recipient with the friend type, so its status changes arrive through
		// RecvUserNotify.
		gg.GGAddUserNotify(recipient, GGLite.GGNotifyUserStatusEnum.nusFriend);
		// Each short is followed by a tag. "Witaj " is 6 characters long, so the second tag starts
		// at the second word.
		gg.GGSendMessage(recipient, "Witaj z przykładu GGLite", (short) 0, "<b>", (short) 6, "<i>");
		byte[] picture = File.ReadAllBytes("token.png");
		// 6 is the length of "Token:", so the picture tag sits at the end of the text. The size
		// and checksum in the tag are computed from the same bytes that GGSendImage sends next.
		gg.GGSendMessage(recipient, "Token:", (short) 6, "<img size=\"" + picture.Length + "\" crc32=\"" + Crc32(picture) + "\">");
		using (FileStream image = File.OpenRead("token.png"))
			gg.GGSendImage(recipient, image, Crc32(picture));
		// A fixed 3 s pause, because no handler here signals that the sends are finished.
		Thread.Sleep(3000);

		gg.GGChangeAccountData("example2", "example2@example.pl", tokenId, code);
		answered.WaitOne(10000);
		// Keeps the local password in step with the one just sent to the server.
		gg.Password = "example2";
		gg.GGRemindPassword(newUin, "example2@example.pl", tokenId, code);
		answered.WaitOne(10000);

		// Byte totals come from GGLite itself, while packet counts come from this program's event
		// handlers.
		Console.WriteLine("Sent " + gg.BytesSend + " bytes in " + packetsSend + " packets, received " + gg.BytesReceived + " bytes in " + packetsReceived + " packets");
		gg.GGDisconnect();
	}

	/// <summary>
	/// Bitwise CRC without a table. It starts from all ones and complements at the end, so empty
	/// input returns 0. -(int)(crc &amp; 1) is either 0 or all ones, which XORs in the constant
	/// only when the low bit is 1.
	/// </summary>
	static uint Crc32(byte[] data) {
		uint crc = 0xffffffff;
		foreach (byte b in data) {
			crc ^= b;
			for (int i = 0; i < 8; i++)
				crc = (crc >> 1) ^ (0xedb88320 & (uint) -(int) (crc & 1));
		}
		return ~crc;
	}
}
