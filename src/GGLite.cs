/*
 * Implements an instant-messaging protocol client as a component. Public methods build binary
 * packets (a 4-byte type, a 4-byte payload length, then fields in host byte order, with text in
 * code page 1250) and put them on packetQueue, and a writer thread drains that queue onto the TCP
 * stream. A reader thread polls the same stream, decodes each incoming packet by type and raises
 * the matching event, joining multi-part images into files and multi-part contact lists into one
 * string. GGInitHost optionally looks up the server over HTTP; GGConnect then logs in on a worker
 * thread and, once the reply arrives, starts the reader, writer and ping threads. All three loops
 * run only while connectionStatus is csConnected, and GGDisconnect waits for them to clear their
 * fields before closing the socket. Events fire on these background threads, not on the caller's
 * thread.
 */
using System;
using System.Collections;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Drawing;
using System.ComponentModel;
using System.Globalization;

namespace GGdotNet {
	#region GGLite declaration
	public sealed class GGLite : System.ComponentModel.Component {
		/// <summary>
		/// Licence name from the constructor; empty or "DEMO" makes GGSendMessage append a notice
		/// to each body, and AskForLicense reports the part before any '#'.
		/// </summary>
		private string licensedTo = "DEMO";

		#region GGpublic events' delegators
		/// <summary>
		/// Handler signatures for the public events below; each pairs this component as sender with
		/// one of the nested EventArgs classes, except ConnectionStateChanged, which passes
		/// EventArgs.Empty.
		/// </summary>
		public delegate void ConnectionStateChangedHandler(object sender, EventArgs args);
		public delegate void DebugMessageHandler(object sender, GGLite.DebugMessageEventArgs args);
		public delegate void ExceptionOccuredHandler(object sender, GGLite.ExceptionOccuredEventArgs args);
		public delegate void RecvAccountCreateHandler(object sender, GGLite.RecvAccountCreateEventArgs args);
		public delegate void RecvChangeAccountDataHandler(object sender, GGLite.RecvChangeAccountDataEventArgs args);
		public delegate void RecvImageHandler(object sender, GGLite.RecvImageEventArgs args);
		public delegate void RecvNewMsgHandler(object sender, GGLite.RecvNewMsgEventArgs args);
		public delegate void RecvNewPacketHandler(object sender, GGLite.RecvNewPacketEventArgs args);
		public delegate void RecvPubdirReplyHandler(object sender, GGLite.RecvPubdirReplyEventArgs args);
		public delegate void RecvRemindPasswordDataHandler(object sender, GGLite.RecvRemindPasswordEventArgs args);
		public delegate void RecvTokenHandler(object sender, GGLite.RecvTokenEventArgs args);
		public delegate void RecvUserListReplyHandler(object sender, GGLite.RecvUserListReplyEventArgs args);
		public delegate void RecvUserNotifyHandler(object sender, GGLite.RecvUserNotifyEventArgs args);
		public delegate void SendNewPacketHandler(object sender, GGLite.SendNewPacketEventArgs args);
		#endregion

		#region GGStructures
		/// <summary>
		/// Status codes written as-is into login and status packets, plus 0x8000 when FriendsOnly
		/// is set.
		/// </summary>
		public enum GGUserStatusEnum : int
		{
			usNotAvailable = 0x0001,
			usAvailable = 0x0002,
			usBusy = 0x0003,
			usAvailableDesc = 0x0004,
			usBusyDesc = 0x0005,
			usInvisible = 0x0014,
			usNotAvailableDesc = 0x0015,
			usInvisibleDesc = 0x0016,
			usBlocked = 0x0006
		}

		/// <summary>
		/// State driven by ChangeConnectionState: GGInitHost moves csInitializing to csInitialized
		/// or csNotInitialized, GGConnect moves csConnecting to csConnected, and failures or
		/// GGDisconnect give csDisconnected. Only csConnected lets the worker loops and packet
		/// builders run.
		/// </summary>
		public enum GGConnectionStatus : int
		{
			csDisconnected = 1,
			csConnecting = 2,
			csConnected = 3,
			csInitializing = 4,
			csInitialized = 5,
			csNotInitialized = 6
		}

		/// <summary>
		/// Type byte sent in add-notify and remove-notify packets.
		/// </summary>
		public enum GGNotifyUserStatusEnum : int
		{
			nusBuddy = 1,
			nusFriend = 3,
			nusBlocked = 4
		}
		
		/// <summary>
		/// Sub-type codes of the first byte of a user-list reply; the reader compares against the
		/// DEF_GG_USERLIST_*_REPLY constants, which hold the same values.
		/// </summary>
		private enum GGUserListReplyEnum : int
		{
			ulrPutReply = 0x00000000,
			ulrPutMoreReply = 0x00000002,
			ulrGetMoreReply = 0x00000004,
			ulrGetReply = 0x00000006
		}
	
		/// <summary>
		/// Packet type codes. Incoming and outgoing codes are separate sets, so equal values such
		/// as DEF_GG_STATUS and DEF_GG_NEW_STATUS, DEF_GG_SEND_MSG and DEF_GG_DISCONNECTING, or
		/// DEF_GG_REMOVE_NOTIFY and DEF_GG_PUBDIR50_REPLY do not clash; the reader's switch uses
		/// only incoming ones.
		/// </summary>
		private const int DEF_GG_WELCOME = 0x0001;
		private const int DEF_GG_LOGIN = 0x0015;
		private const int DEF_GG_LOGIN_OK = 0x0003;
		private const int DEF_GG_LOGIN_FAILED = 0x0009;
		private const int DEF_GG_LIST_EMPTY = 0x0012;

		private const int DEF_GG_NEW_STATUS = 0x0002;
		private const int DEF_GG_NEW_STATUS6 = 0x000f;
		private const int DEF_GG_STATUS = 0x0002;

		private const int DEF_GG_ADD_NOTIFY = 0x000D;
		private const int DEF_GG_REMOVE_NOTIFY = 0x000E;
		private const int DEF_GG_NOTIFY_REPLY = 0x0011;

		private const int DEF_GG_SEND_MSG = 0x000b;
		private const int DEF_GG_RECV_MSG = 0x000a;

		private const int DEF_GG_PUBDIR50_REQUEST = 0x0014;
		private const int DEF_GG_PUBDIR50_REPLY = 0x000e;

		/// <summary>
		/// PUT, PUT_MORE and GET are the sub-type byte of an outgoing DEF_GG_USERLIST_REQUEST; the
		/// *_REPLY values are the sub-type byte of an incoming DEF_GG_USERLIST_REPLY.
		/// </summary>
		private const int DEF_GG_USERLIST_REQUEST = 0x0016;
		private const int DEF_GG_USERLIST_PUT = 0x0000;
		private const int DEF_GG_USERLIST_PUT_MORE = 0x0001;
		private const int DEF_GG_USERLIST_GET = 0x0002;
		private const int DEF_GG_USERLIST_REPLY = 0x0010;
		private const int DEF_GG_USERLIST_PUT_REPLY = 0x00000000;
		private const int DEF_GG_USERLIST_PUT_MORE_REPLY = 0x00000002;
		private const int DEF_GG_USERLIST_GET_MORE_REPLY = 0x00000004;
		private const int DEF_GG_USERLIST_GET_REPLY = 0x00000006;

		private const int DEF_GG_PING = 0x0008;
		private const int DEF_GG_PONG = 0x0007;

		private const int DEF_GG_DISCONNECTING = 0x000b;

		/// <summary>
		/// GGSendMessage and GGSendImage send with DEF_GG_CLASS_ACK, and GGRequestForImage sends
		/// with DEF_GG_CLASS_MSG.
		/// </summary>
		private const int DEF_GG_CLASS_MSG = 0x0004;
		private const int DEF_GG_CLASS_ACK = 0x0020;
		/// <summary>
		/// Version text put into the host-lookup query in PerformGGInitHost.
		/// </summary>
		private const string DEF_GGLITE_VER = "7, 0, 0, 22";
		/// <summary>
		/// Added to DEF_GG_MM_MASK_NA_NV to form the version field of the login packet.
		/// </summary>
		private const int DEF_GG_CLIENT_VER = 0x00000027;

		/// <summary>
		/// Bit OR-ed into every outgoing status in GGChangeUserStatus and added to the login
		/// version; incoming values are not tested for it.
		/// </summary>
		private const int DEF_GG_MM_MASK_NA_NV = 0x40000000;

		/// <summary>
		/// Every packet in both directions starts with these two 4-byte fields; length counts only
		/// the payload after them, so a packet takes length + 8 bytes on the wire.
		/// </summary>
		private struct GGHeader {
			public int type;
			public int length;
		}

		private struct GGWelcome {
			public int seed;
		}

		/// <summary>
		/// Login payload, written field by field in this order by PerformGGConnect: six ints, two
		/// shorts and three single bytes make 31 fixed bytes, followed by the description, a zero
		/// byte and an optional 4-byte return time.
		/// </summary>
		private struct GGLogin {
			public int uin;
			public int hash;
			public int status;
			public int version;
			public byte unknown;
			public int local_ip;
			public short local_port;
			public int ext_ip;
			public short ext_port;
			public byte image_size;
			public byte unknown2;
		}

		/// <summary>
		/// 12-byte prefix of every outgoing message packet, followed by the code page 1250 body and
		/// a zero byte.
		/// </summary>
		private struct GGSendMsg {
			public int recipient;
			public int seq;
			public int msgclass;
		}

		/// <summary>
		/// 16-byte prefix of an incoming message; the reader keeps only sender and time.
		/// </summary>
		private struct GGRecvMsg {
			public int sender;
			public int seq;
			public int time;
			public int msgclass;
		}

		/// <summary>
		/// Rich-text block header after a message's zero terminator: flag 0x02 means format entries
		/// follow, and length is the byte size of those entries.
		/// </summary>
		private struct GGMsgRichtext {
			public byte flag;
			public short length;
		}

		/// <summary>
		/// One format entry: a character position in the body and a bit set, where 0x01 is bold,
		/// 0x02 italic, 0x04 underline, 0x08 colour with three RGB bytes after it, and 0x80 image
		/// with ten bytes after it.
		/// </summary>
		private struct GGMsgRichtextFormat {
			public short position;
			public byte font;
		}
	
		/// <summary>
		/// Identifies an image by byte size and CRC-32; the pair also keys partial downloads in
		/// filesParts.
		/// </summary>
		private struct GGMsgRichtextImage {
			public uint size;
			public uint crc32;
		}

		/// <summary>
		/// Outgoing status payload: status bits, then description, a zero byte and an optional
		/// return time.
		/// </summary>
		private struct GGNewStatus {
			public int status;
		}

		/// <summary>
		/// Fixed 14-byte part of incoming DEF_GG_NEW_STATUS6 and DEF_GG_NOTIFY_REPLY packets; any
		/// description follows it.
		/// </summary>
		private struct GGNewStatus6 {
			public int uin;
			public byte status;
			public int remote_ip;
			public short remote_port;
			public byte version;
			public byte image_size;
			public byte unknown1;
		}

		/// <summary>
		/// Fixed 8-byte part of incoming DEF_GG_STATUS packets.
		/// </summary>
		private struct GGStatus {
			public int uin;
			public int status;
		}

		/// <summary>
		/// Add-notify and remove-notify payloads are 5 bytes: the contact number and a
		/// GGNotifyUserStatusEnum byte.
		/// </summary>
		private struct GGAddNotify {
			public int uin;
			public byte type;
		}

		private struct GGRemoveNotify {
			public int uin;
			public byte type;
		}

		/// <summary>
		/// Public directory request prefix: one type byte (1, 2 or 3, chosen in GGPublicDir) and a
		/// 4-byte sequence, then null-separated key/value text.
		/// </summary>
		private struct GGPubDir50 {
			public byte type;
			public int seq;
		}

		/// <summary>
		/// A single sub-type byte that is the whole payload of a contact-list download request, or
		/// precedes the text of an upload.
		/// </summary>
		private struct GGUserlistRequest {
			public byte type;
		}

		private struct GGUserlistReply {
			public byte type;
		}
		#endregion

		#region Constructor / Destructor
		/// <summary>
		/// Sets defaults so GGConnect can run without GGInitHost: a fixed server and port, status
		/// usNotAvailable, FriendsOnly on and 255 for MaxImageSize. filesParts is wrapped with
		/// Hashtable.Synchronized because the reader thread and GGDisconnect both change it.
		/// </summary>
		public GGLite(string lic) {
			licensedTo = lic;
			threadQueue = new Queue();
			packetQueue = new Queue();
			filesParts = new Hashtable();
			filesParts = Hashtable.Synchronized(filesParts);
			server = "217.17.41.93";
			port = 8074;
			login = 0;
			password = "";
			userStatusDescription = "";
			maxImageSize = 255;
			imageFilesPath = "";
			userStatus = GGUserStatusEnum.usNotAvailable;
			connectionStatus = GGConnectionStatus.csDisconnected;
			friendsOnly = true;
		}

		private GGLite() {
		}

		/// <summary>
		/// Encodings shared by all instances: outgoing text is turned into UTF-16 bytes and
		/// converted to code page 1250, and incoming text is decoded from 1250. msgCounter is
		/// static too, so the cap in GGSendMessage applies across instances.
		/// </summary>
		static GGLite() {
			WinEncoding = System.Text.Encoding.GetEncoding(1250);
			UnicodeEncoding = System.Text.Encoding.Unicode;
			msgCounter = 0;
		}

		~GGLite() {
		}
		#endregion

		#region GG user's data access
		/// <summary>
		/// The account number; negative values are ignored and the old value is kept. Incoming
		/// status packets for this number decide whether the server is reporting this session as
		/// unavailable.
		/// </summary>
		public int Login {
			get {
				return login;
			}

			set {
				if ((value >= 0) && (value <= System.Int32.MaxValue)) {
					login = value;
				}
			}
		}

		public string Password {
			get { return password; }
			set { password = value; }
		}

		/// <summary>
		/// Sent at login and in GGChangeUserStatus; its character count is used as its byte count,
		/// which holds because code page 1250 encodes each character as one byte.
		/// </summary>
		public string UserStatusDescription {
			get { return userStatusDescription; }
			set { userStatusDescription = value; }
		}

		/// <summary>
		/// When true, 0x8000 is added to the status sent at login and in GGChangeUserStatus.
		/// </summary>
		public bool FriendsOnly {
			get { return friendsOnly; }
			set { friendsOnly = value; }
		}

		/// <summary>
		/// Read only by PerformGGConnect and GGChangeUserStatus; setting it alone changes nothing
		/// on a live connection.
		/// </summary>
		public GGUserStatusEnum UserStatus {
			get { return userStatus; }
			set { userStatus = value; }
		}
		
		/// <summary>
		/// Sent once in the login packet as image_size; a later change takes effect only at the
		/// next connect.
		/// </summary>
		public byte MaxImageSize {
			get { return maxImageSize; }
			set { maxImageSize = value; }
		}

		/// <summary>
		/// Joined to a received image's name by plain string concatenation, so a directory needs
		/// its trailing separator.
		/// </summary>
		public string ImageFilesPath {
			get { return imageFilesPath; }
			set { imageFilesPath = value; }
		}

		/// <summary>
		/// Changed by ChangeConnectionState, by GGDisconnect, and by the reader on
		/// DEF_GG_DISCONNECTING.
		/// </summary>
		public GGConnectionStatus ConnectionStatus
		{
			get { return connectionStatus; }
		}

		/// <summary>
		/// DateTime.MinValue means no return time; any other value adds 4 bytes of Unix seconds
		/// after the description, both at login and in GGChangeUserStatus.
		/// </summary>
		public System.DateTime UserStatusReturnTime {
			get { return userStatusReturnTime; }
			set { userStatusReturnTime = value; }
		}

		public string LicensedTo
		{
			get { return licensedTo; }
		}

		/// <summary>
		/// Read under sendReceiveLock because the writer thread updates this 64-bit counter, and
		/// 64-bit reads are not guaranteed atomic on 32-bit runtimes.
		/// </summary>
		public long BytesSend
		{
			get {
				long ret;
				lock(sendReceiveLock) {
					ret = bytesSend;
				}
				return ret;
			}
		}

		public long BytesReceived
		{
			get {
				long ret;
				lock(sendReceiveLock) {
					ret = bytesReceived;
				}
				return ret;
			}
		}
		#endregion

		#region GG public events
		/// <summary>
		/// Raised by the writer thread just before each queued buffer is written; packetType is
		/// always 0, and packetLength is the buffer size including its 8-byte header.
		/// </summary>
		public event SendNewPacketHandler SendNewPacket;
		public void OnSendNewPacket(GGLite.SendNewPacketEventArgs args) {
			if(SendNewPacket != null)
				SendNewPacket(this, args);
		}

		/// <summary>
		/// Raised by the reader thread after each incoming packet has been fully read, with the
		/// header's type and payload length.
		/// </summary>
		public event RecvNewPacketHandler RecvNewPacket;
		internal void OnRecvNewPacket(GGLite.RecvNewPacketEventArgs args) {
			if(RecvNewPacket != null)
				RecvNewPacket(this, args);
		}

		/// <summary>
		/// Raised on every ChangeConnectionState call, even when the state does not change, so
		/// handlers read ConnectionStatus for the new value. Direct assignments in GGDisconnect and
		/// on DEF_GG_DISCONNECTING do not raise it.
		/// </summary>
		public event ConnectionStateChangedHandler ConnectionStateChanged;
		internal void OnConnectionStateChanged(EventArgs args) {
			if(ConnectionStateChanged != null)
				ConnectionStateChanged(this, args);
		}

		/// <summary>
		/// The public methods and worker threads catch most failures and pass them here through
		/// ReportException, so they are not thrown to callers.
		/// </summary>
		public event ExceptionOccuredHandler ExceptionOccured;
		public event DebugMessageHandler DebugMessage;
		internal void OnDebugMessage(GGLite.DebugMessageEventArgs args) {
			if(DebugMessage != null)
				DebugMessage(this, args);
		}
		internal void OnExceptionOccured(GGLite.ExceptionOccuredEventArgs args) {
			if(ExceptionOccured != null)
				ExceptionOccured(this, args);
		}

		/// <summary>
		/// Raised by the reader for each incoming message packet, image-transfer packets included,
		/// and by AskForLicense with sender 0.
		/// </summary>
		public event RecvNewMsgHandler RecvNewMsg;
		internal void OnRecvNewMsg(GGLite.RecvNewMsgEventArgs args) {
			if(RecvNewMsg != null)
				RecvNewMsg(this, args);
		}

		/// <summary>
		/// Raised for DEF_GG_STATUS, DEF_GG_NEW_STATUS6 and DEF_GG_NOTIFY_REPLY packets;
		/// DEF_GG_STATUS carries no address, so its IP and port are 0.
		/// </summary>
		public event RecvUserNotifyHandler RecvUserNotify;
		internal void OnRecvUserNotify(GGLite.RecvUserNotifyEventArgs args) {
			if(RecvUserNotify != null)
				RecvUserNotify(this, args);
		}

		public event RecvPubdirReplyHandler RecvPubdirReply;
		internal void OnRecvPubdirReply(GGLite.RecvPubdirReplyEventArgs args) {
			if(RecvPubdirReply != null)
				RecvPubdirReply(this, args);
		}

		public event RecvUserListReplyHandler RecvUserListReply;
		internal void OnRecvUserListReply(GGLite.RecvUserListReplyEventArgs args) {
			if(RecvUserListReply != null)
				RecvUserListReply(this, args);
		}

		/// <summary>
		/// The raisers of RecvToken, RecvAccountCreate, RecvChangeAccountData and
		/// RecvRemindPassword are internal and are not called in this class; the HTTP helper
		/// objects built in GGGenerateToken and the methods after it are given this instance.
		/// </summary>
		public event RecvTokenHandler RecvToken;
		internal void OnRecvToken(GGLite.RecvTokenEventArgs args) {
			if(RecvToken != null)
				RecvToken(this, args);
		}

		public event RecvAccountCreateHandler RecvAccountCreate;
		internal void OnRecvAccountCreate(GGLite.RecvAccountCreateEventArgs args) {
			if(RecvAccountCreate != null)
				RecvAccountCreate(this, args);
		}

		public event RecvChangeAccountDataHandler RecvChangeAccountData;
		internal void OnRecvChangeAccountData(GGLite.RecvChangeAccountDataEventArgs args) {
			if(RecvChangeAccountData != null)
				RecvChangeAccountData(this, args);
		}

		public event RecvRemindPasswordDataHandler RecvRemindPassword;
		internal void OnRecvRemindPassword(GGLite.RecvRemindPasswordEventArgs args) {
			if(RecvRemindPassword != null)
				RecvRemindPassword(this, args);
		}

		/// <summary>
		/// Raised by the reader once every part of an image is on disk; path is the file name only,
		/// without ImageFilesPath.
		/// </summary>
		public event RecvImageHandler RecvImage;
		internal void OnRecvImage(GGLite.RecvImageEventArgs args) {
			if(RecvImage != null)
				RecvImage(this, args);
		}
		#endregion

		#region GGBasic functions
		/// <summary>
		/// Converts Unix seconds to local time; for example, 86400 becomes midnight of 2 January
		/// 1970 UTC, shown in the local zone.
		/// </summary>
		private static System.DateTime UTCToDateTime(int time) {
			System.DateTime t = new DateTime(
				1970, 1, 1, 0, 0, 0, DateTimeKind.Utc
				).AddSeconds(time);
			return t.ToLocalTime();
		}

		/// <summary>
		/// Inverse of UTCToDateTime. Convert.ToInt32 rounds fractional seconds to the nearest even
		/// value and throws OverflowException past the 32-bit range, which the callers' catch
		/// blocks report.
		/// </summary>
		private static int DateTimeToSec(System.DateTime time) {
			System.DateTime t = new DateTime(1970, 1, 1, 0, 0, 0, System.DateTimeKind.Utc);
			return System.Convert.ToInt32(time.ToUniversalTime().Subtract(t).TotalSeconds);
		}

		/// <summary>
		/// Login hash over the server's seed: each code page 1250 password byte is folded into hash
		/// by xor, add, subtract and xor with the byte shifted by 0, 8, 16 and 24 bits, then hash
		/// is rotated by its own low five bits. v keeps the previous byte in its top eight bits,
		/// because only its low byte is replaced each round.
		/// </summary>
		private static int GGCalcLoginHash(string password, int seed) {
			uint v;
			uint hash = (uint)seed;
			v = 0;

			byte[] passwordBuffer;
			byte[] winPasswordBuffer;
			passwordBuffer = UnicodeEncoding.GetBytes(password);
			winPasswordBuffer = Encoding.Convert(UnicodeEncoding, WinEncoding, passwordBuffer);

			// Loops over password.Length, which equals the converted buffer's length because code
			// page 1250 gives one byte per character, unrepresentable ones included.
			for (uint x = 0; x < password.Length; x++) {
				v &= 0xffffff00;
				v |= (uint)winPasswordBuffer[x];
				hash ^= v;
				hash += v;
				v <<= 8;
				hash ^= v;
				v <<= 8;
				hash -= v;
				v <<= 8;
				hash ^= v;

				// Rotates left by hash & 0x1f; for example, 0x00000021 rotates by 1 to 0x00000042.
				// When the count is 0, C# masks the right-shift count 32 to 0, so the OR leaves
				// hash unchanged.
				hash = hash << Convert.ToInt32(hash & 0x1f) | hash >> (32 - Convert.ToInt32(hash & 0x1f));
			}
			return (int)hash;
		}

		/// <summary>
		/// NetworkStream.Read may return fewer bytes than asked, so this loops until count bytes
		/// arrive. A return of 0 means the peer closed, and the IOException sends the worker into
		/// its catch, which disconnects.
		/// </summary>
		private void ReadFull(byte[] data, int offset, int count) {
			while(count > 0) {
				int read = networkStream.Read(data, offset, count);
				if(read == 0)
					throw new IOException("GGLite: Connection closed");
				offset += read;
				count -= read;
			}
		}

		/// <summary>
		/// Drains packetQueue onto the socket every 250 ms while connected. Each write runs under
		/// lock(networkStream), the lock the reader holds for a whole incoming packet, so a write
		/// never falls in the middle of a read. Buffers still queued when the status leaves
		/// csConnected are not sent.
		/// </summary>
		private void PacketWriterThread() {
			try {
				while(IsConnected()) {
					while(packetQueue.Count > 0) {
						MemoryStream ms = (MemoryStream)packetQueue.Dequeue();
						lock(sendReceiveLock) {
							// Counts the buffer, header included, plus a fixed 20 bytes per
							// packet.
							bytesSend += ms.Length + 12 + 8;
							OnSendNewPacket(new GGdotNet.GGLite.SendNewPacketEventArgs(0, Convert.ToInt32(ms.Length)));
						}
						lock(networkStream) {
							ms.WriteTo(networkStream);
						}
						ms.Close();
					}
					Thread.Sleep(250);
				}
			}
			catch(Exception ex) {
				ReportException(ex);
			}
			finally {
				// Clears the field before ChangeConnectionState because that call may run
				// GGDisconnect on this same thread, which waits without a current-thread check for
				// this field to become null.
				lock(packetWriterThread) {
					packetWriterThread = null;
				}
				ChangeConnectionState(GGdotNet.GGLite.GGConnectionStatus.csDisconnected);
			}
		}

		/// <summary>
		/// Polls every 250 ms and, when data is waiting, reads one packet under
		/// lock(networkStream): the 8-byte header, then a payload parsed by type. Every branch must
		/// consume exactly header.length bytes, or the next header is read from the middle of a
		/// payload. The scratch buffers live as long as the thread; buffer grows for large message,
		/// directory or list payloads, and userList collects list parts across packets.
		/// </summary>
		private void PacketReaderThread() {
			try {
				GGHeader ggHeader;
				byte[] header = new byte[8];
                		
				GGRecvMsg ggRecvMsg;
				GGMsgRichtextFormat ggMsgRichtextFormat;
				GGMsgRichtextImage ggMsgRichtextImage, ggMsgRichtextDummyImage;
				GGStatus ggStatus;
				GGNewStatus6 ggNewStatus6;
				GGUserlistReply ggUserlistReply;

				byte[] _lint = new byte[4];
				byte[] _sint = new byte[2];
				byte[] _char = new byte[1];
				byte[] buffer = new byte[2048 + 6];
				int bufLen = buffer.Length;
				StringBuilder sb = new StringBuilder();
				StringBuilder userList = new StringBuilder();
				DateTime dt = DateTime.MinValue;
				String msgBody = "";
				byte[] rgb = new byte[3];

				int i = 0;

				while(this.IsConnected()) {
					lock(networkStream) {
						if(networkStream.DataAvailable) {
							ReadFull(header, 0, 8);

							ggHeader.type = BitConverter.ToInt32(header, 0);
							ggHeader.length = BitConverter.ToInt32(header, 4);

							lock(sendReceiveLock) {
								// Counts payload plus the 8-byte header plus a fixed 20 bytes per
								// packet.
								bytesReceived += ggHeader.length + 8 + 20;
							}

							switch(ggHeader.type) {
								// Message packet: 16-byte prefix, then the body up to a zero byte,
								// then an optional rich-text block. bufLen is what remains; for
								// example, a length of 24 leaves 8 bytes, such as "hi", its
								// terminator and a 5-byte block.
								case DEF_GG_RECV_MSG:
									ggRecvMsg.seq = 0;
									ggRecvMsg.msgclass = 0;

									ReadFull(_lint, 0, 4);
									ggRecvMsg.sender = BitConverter.ToInt32(_lint, 0);
									// Reads and discards seq; the next read is the time.
									ReadFull(_lint, 0, 4);
									ReadFull(_lint, 0, 4);
									ggRecvMsg.time = BitConverter.ToInt32(_lint, 0);
									// Reads and discards msgclass.
									ReadFull(_lint, 0, 4);

									bufLen = ggHeader.length - 16;
									if(bufLen > buffer.Length)
										buffer = new byte[bufLen];
									ReadFull(buffer, 0, bufLen);

									// i stops at the first zero or at bufLen, so a body without a
									// terminator is taken whole.
									i = 0;
									while(i < bufLen) {
										if(buffer[i] == 0)
											break;
										i++;
									}
									Char[] msgChars = new Char[WinEncoding.GetCharCount(buffer, 0, i)];
									WinEncoding.GetChars(buffer, 0, i, msgChars, 0);
									msgBody = new String(msgChars);

									// msgFormat reaches handlers as [0] = 0, [1] = the closing
									// tags still open after the last entry, then one (position,
									// markup) pair per format entry, each markup starting with the
									// previous entry's closing tags.
									sb = new StringBuilder(255);
									object[] msgFormat = new object[2];
									msgFormat[0] = (short) 0;
									msgFormat[1] = "";
									String endTag = "";

									// A rich-text block exists only if bytes remain after the
									// terminator; position then points at its flag byte.
									if(bufLen > (i+1)) { // bigger becouse i'm counting from zero
										int position = i+1;
										byte flag = buffer[position++];
										switch(flag) {
											default:
												break;
											// Format list: skip the 2-byte block length, then read
											// entries until the payload ends.
											case 0x02:
												position += 2;
												do {
													// Grows the array by one pair per entry.
													object[] tempFormat = new object[msgFormat.Length+2];
													msgFormat.CopyTo(tempFormat,0);
													msgFormat = tempFormat;

													ggMsgRichtextFormat.position = BitConverter.ToInt16(buffer, position);
													position += 2; 
													ggMsgRichtextFormat.font = buffer[position++];
													msgFormat[(msgFormat.Length-2)] = ggMsgRichtextFormat.position;

													// Closes the previous entry's tags before this entry
													// opens its own.
													sb.Append(endTag);

													// endTag is reset only by a plain entry; otherwise
													// new closers go in front of the old ones. For
													// example, font 0x03 after a plain entry gives
													// markup "<b><i>" and endTag "</i></b>".
													if((ggMsgRichtextFormat.font & 0xff) == 0x00)
														endTag = "";

													if((ggMsgRichtextFormat.font & 0x01) == 0x01) {
														sb.Append("<b>");
														endTag = "</b>" + endTag;
													}

													if((ggMsgRichtextFormat.font & 0x02) == 0x02) {
														sb.Append("<i>");
														endTag = "</i>" + endTag;
													}

													if((ggMsgRichtextFormat.font & 0x04) == 0x04) {
														sb.Append("<u>");
														endTag = "</u>" + endTag;
													}

													// Colour: three bytes follow, written as #rrggbb;
													// for example, 255, 0, 16 gives "#ff0010".
													if((ggMsgRichtextFormat.font & 0x08) == 0x08) {
														rgb[0] = buffer[position++];
														rgb[1] = buffer[position++];
														rgb[2] = buffer[position++];
														sb.Append("<font color=\"#" + rgb[0].ToString("x2") + rgb[1].ToString("x2") + rgb[2].ToString("x2") + "\">");
														endTag = "</font>" + endTag;
													}
													// Image: skip two bytes, read size and CRC-32, ask
													// the sender for the image, and leave an img
													// placeholder with both numbers, the same form
													// GGSendMessage parses.
													if((ggMsgRichtextFormat.font & 0x80) == 0x80) {
														position+=2;
														ggMsgRichtextImage.size = BitConverter.ToUInt32(buffer, position);
														position += 4;
														ggMsgRichtextImage.crc32 = BitConverter.ToUInt32(buffer, position);
														position += 4;
														GGRequestForImage(ggRecvMsg.sender, ggMsgRichtextImage.size, ggMsgRichtextImage.crc32);
														sb.Append("<img size=\"" + ggMsgRichtextImage.size + "\" crc32=\"" + ggMsgRichtextImage.crc32 + "\" />");
													}

													msgFormat[(msgFormat.Length-1)] = sb.ToString();
													msgFormat[1] = endTag;
													sb = sb.Remove(0, sb.Length);
												} while(position < bufLen);
												break;
											// Image-transfer packets. 0x04 is a request carrying
											// only size and CRC and is not answered here, 0x05 is
											// the first part with a file name, and 0x06 is a later
											// part. position is just past the flag.
											case 0x04:
											case 0x06:
											case 0x05:
												GC.Collect();

												ggMsgRichtextDummyImage.size = BitConverter.ToUInt32(buffer, position);
												position += 4;
												ggMsgRichtextDummyImage.crc32 = BitConverter.ToUInt32(buffer, position);
												position += 4;

												// A request, or a packet with nothing after the CRC,
												// needs no further handling.
												if(position < bufLen && flag != 0x04) {
													string FileName = "";
													// Only the first part carries a name;
													// Path.GetFileName drops any directory in it so the
													// file lands directly under ImageFilesPath.
													if(flag == 0x05 && position < bufLen) {
														i = position;
														while(i < bufLen) {
															if(buffer[i] == 0)
																break;
															i++;
														}
														Char[] chars2 = new Char[WinEncoding.GetCharCount(buffer, position, (i-position))];
														WinEncoding.GetChars(buffer, position, (i-position), chars2, 0);
														FileName = Path.GetFileName(new String(chars2));
														position = i+1;
													}
													// Parts are matched by size and CRC; for example,
													// 4000 and 305419896 give the key "4000_305419896".
													// A part that arrives before any 0x05 part creates
													// the cache with that key as its name.
													string imageName = ggMsgRichtextDummyImage.size.ToString() + "_" + ggMsgRichtextDummyImage.crc32.ToString();
													if(FileName.Length == 0)
														FileName = imageName;

													GGFileCache cache;
													if(filesParts.ContainsKey(imageName)) 
														cache = (GGFileCache)filesParts[imageName];
													else {
														cache = new GGFileCache(FileName, ggMsgRichtextDummyImage.size, ggMsgRichtextDummyImage.crc32);
														filesParts.Add(imageName, cache);
													}

													// Appends the part. Once the cached byte count
													// equals the announced size, the file is written,
													// the cache dropped and RecvImage raised. A cache
													// that grows past the size never matches and stays
													// until disconnect.
													if(position < bufLen) {
														cache.ms.Write(buffer, position, (bufLen-position));
														if((cache.size == cache.ms.Length)) {
															try {
																using(System.IO.FileStream fs = File.Create(imageFilesPath + cache.name)) {
																	cache.ms.WriteTo(fs); 
																	fs.Flush();
																}
															}
															finally {
																// Runs even if the file write throws; that exception
																// then reaches the outer catch and disconnects.
																cache.ms.Close();
																filesParts.Remove(imageName);
															}
															RecvImageEventArgs img = new RecvImageEventArgs(cache.name, cache.size, cache.crc32);
															OnRecvImage(img);
														}
													}
												}
												break;
										}
									}
									
									// Raised for every message packet after any image handling,
									// with the time converted to local time.
									RecvNewMsgEventArgs rnm = new RecvNewMsgEventArgs(msgBody, ggRecvMsg.sender, msgFormat, UTCToDateTime(ggRecvMsg.time));

									OnRecvNewMsg(rnm);
									break;
								// Status packet: uin and status, then an optional description up
								// to a zero byte; if more than one byte remains after it, the last
								// four bytes are a Unix return time.
								case DEF_GG_STATUS:
									ReadFull(_lint, 0, 4);
									ggStatus.uin = BitConverter.ToInt32(_lint, 0);
									ReadFull(_lint, 0, 4);
									ggStatus.status = BitConverter.ToInt32(_lint, 0);

									bufLen = ggHeader.length - 8;
									msgBody = "";
									dt = DateTime.MinValue;
									if(bufLen > 0) {
										ReadFull(buffer, 0, bufLen);
										i = 0;
										while(i < bufLen) {
											if(buffer[i] == 0)
												break;
											i++;
										}

										Char[] chars = new Char[WinEncoding.GetCharCount(buffer, 0, i)];
										WinEncoding.GetChars(buffer, 0, i, chars, 0);
										msgBody = new String(chars);
                
										// bufLen > i+1 means bytes exist past the terminator; the
										// time is taken from the packet's last four bytes.
										if(bufLen > (i+1)) {
											int utc = BitConverter.ToInt32(buffer, (bufLen-4));
											dt = UTCToDateTime(utc);
										}
									}
                
									// If the server reports this account itself as not available,
									// the session ends locally.
									if(ggStatus.uin == login) {
										if((ggStatus.status == (int) GGUserStatusEnum.usNotAvailable) || (ggStatus.status == (int) GGUserStatusEnum.usNotAvailableDesc)) {
											this.ChangeConnectionState(GGdotNet.GGLite.GGConnectionStatus.csDisconnected);
										}
									}

									RecvUserNotifyEventArgs rnotify = new RecvUserNotifyEventArgs(ggStatus.uin, ggStatus.status, msgBody, dt, 0, 0);

									OnRecvUserNotify(rnotify);
									break;
								// Both types share a 14-byte fixed part; the uin's top byte is
								// cleared before use.
								case DEF_GG_NEW_STATUS6:
								case DEF_GG_NOTIFY_REPLY:
									ggNewStatus6.unknown1 = 0;
									ReadFull(_lint, 0, 4);
									ggNewStatus6.uin = BitConverter.ToInt32(_lint, 0);
									ReadFull(_char, 0, 1);
									ggNewStatus6.status = _char[0];
									ReadFull(_lint, 0, 4);
									ggNewStatus6.remote_ip = BitConverter.ToInt32(_lint, 0);
									ReadFull(_sint, 0, 2);
									ggNewStatus6.remote_port = BitConverter.ToInt16(_sint, 0);
									ReadFull(_char, 0, 1);
									ggNewStatus6.version = _char[0];
									ReadFull(_char, 0, 1);
									ggNewStatus6.image_size = _char[0];
									ReadFull(_char, 0, 1);

									// Keeps the low 24 bits; for example, 0x40123456 becomes
									// 0x00123456.
									ggNewStatus6.uin &= 0x00ffffff;

									// Fixed part is 4 + 1 + 4 + 2 + 1 + 1 + 1 = 14 bytes.
									bufLen = ggHeader.length - 4 - 1 - 4 - 2 - 1 - 1 - 1;
									msgBody = "";
									dt = DateTime.MinValue;
									if(bufLen > 0) {
										ReadFull(buffer, 0, bufLen);

										// type & 0x11 equals 0x11 only for DEF_GG_NOTIFY_REPLY,
										// since 0x0f & 0x11 is 0x01. Its description starts after
										// one leading byte, while DEF_GG_NEW_STATUS6 text starts
										// at offset 0.
										if((ggHeader.type & DEF_GG_NOTIFY_REPLY) == DEF_GG_NOTIFY_REPLY) {
											i = 1;
											while(i < bufLen) {
												if(buffer[i] == 0)
													break;
												i++;
											}
											Char[] chars = new Char[WinEncoding.GetCharCount(buffer, 1, (i-1))];
											WinEncoding.GetChars(buffer, 1, (i-1), chars, 0);
											msgBody = new String(chars);

											if(bufLen > (i+1)) {
												int utc = BitConverter.ToInt32(buffer, (bufLen-4));
												dt = UTCToDateTime(utc);
											}
										}
										else {
											i = 0;
											while(i < bufLen) {
												if(buffer[i] == 0)
													break;
												i++;
											}
											Char[] chars = new Char[WinEncoding.GetCharCount(buffer, 0, i)];
											WinEncoding.GetChars(buffer, 0, i, chars, 0);
											msgBody = new String(chars);

											if(bufLen > (i+1)) {
												int utc = BitConverter.ToInt32(buffer, (bufLen-4));
												dt = UTCToDateTime(utc);
											}
										}
									}

									// The same self-check as for DEF_GG_STATUS, done on the single
									// status byte.
									if(ggNewStatus6.uin == login) {
										if((ggNewStatus6.status == (int) GGUserStatusEnum.usNotAvailable) || (ggNewStatus6.status == (int) GGUserStatusEnum.usNotAvailableDesc)) {
											this.ChangeConnectionState(GGdotNet.GGLite.GGConnectionStatus.csDisconnected);
										}
									}
                
									RecvUserNotifyEventArgs rn6 = new RecvUserNotifyEventArgs(ggNewStatus6.uin, ggNewStatus6.status, msgBody, dt, ggNewStatus6.remote_ip, ggNewStatus6.remote_port);

									OnRecvUserNotify(rn6);
									break;
								// Directory reply: the type byte and 4-byte seq are discarded, and
								// the rest is null-separated text.
								case DEF_GG_PUBDIR50_REPLY:
									ReadFull(_char, 0, 1);
									ReadFull(_lint, 0, 4);

									bufLen = ggHeader.length - 5;
									if(bufLen > 0) {
										if(bufLen > buffer.Length)
											buffer = new byte[bufLen];
										ReadFull(buffer, 0, bufLen);

										// Each zero byte becomes byte 36, '$' in ASCII, so the
										// keys and values arrive as one '$'-separated string.
										i = 0;
										while(i < bufLen) {
											if(buffer[i] == 0x00)
												buffer[i] = 36;
											i++;
										}
										Char[] chars = new Char[WinEncoding.GetCharCount(buffer, 0, bufLen)];
										WinEncoding.GetChars(buffer, 0, i, chars, 0);
										String pubdirReply = new String(chars);

										RecvPubdirReplyEventArgs rpubdir = new RecvPubdirReplyEventArgs(pubdirReply);

										OnRecvPubdirReply(rpubdir);
									}
									break;
								// Contact-list reply. The first byte marks a partial download,
								// which is appended to userList, or the final part, which is
								// appended, trimmed and raised before userList is reset. Any other
								// sub-type, such as an upload acknowledgement, is read and
								// ignored.
								case DEF_GG_USERLIST_REPLY:
									ReadFull(_char, 0, 1);
									ggUserlistReply.type = _char[0];

									bufLen = ggHeader.length - 1;
									if(bufLen > 0) {
										if(bufLen > buffer.Length)
											buffer = new byte[bufLen];
										ReadFull(buffer, 0, bufLen);
            								
										Char[] chars = new Char[WinEncoding.GetCharCount(buffer, 0, bufLen)];
										WinEncoding.GetChars(buffer, 0, bufLen, chars, 0);
										String userListReply = new String(chars);

										if(ggUserlistReply.type == DEF_GG_USERLIST_GET_MORE_REPLY) {
											userList.Append(userListReply);
										}
										else if(ggUserlistReply.type == DEF_GG_USERLIST_GET_REPLY) {
											userList.Append(userListReply);
										
											RecvUserListReplyEventArgs rulr = new RecvUserListReplyEventArgs(userList.ToString().Trim());
											userList = new StringBuilder();

											OnRecvUserListReply(rulr);
										}
									}
									break;
								// Sets the field directly: the loops end at their next IsConnected
								// check, and the writer's exit raises ConnectionStateChanged.
								case DEF_GG_DISCONNECTING:
									connectionStatus = GGdotNet.GGLite.GGConnectionStatus.csDisconnected;
									break;
								// Unknown types: the payload is read and dropped so the next
								// header stays aligned.
								default:
									bufLen = ggHeader.length;
									if(bufLen > 0)
										ReadFull(buffer, 0, bufLen);
									break;
							}
							RecvNewPacketEventArgs rnp = new GGLite.RecvNewPacketEventArgs(ggHeader.type, ggHeader.length);
							OnRecvNewPacket(rnp);
						}
					}

					// Sleeps outside the lock so the writer can take it between packets; at most
					// one packet is handled per 250 ms cycle.
					Thread.Sleep(250);
				}
			}
			catch(Exception ex) {
				// Stream errors, the closed-connection IOException included, disconnect first and
				// are then reported.
				this.ChangeConnectionState(GGdotNet.GGLite.GGConnectionStatus.csDisconnected);
				this.ReportException(ex);
			}
			finally {
				// GGDisconnect waits for this to become null, except when it runs on this thread
				// from the catch above.
				packetReaderThread = null;
			}
		}
		#endregion

		#region GGLite connection public functions
		/// <summary>
		/// Returns at once; the login runs on connectThread, and its outcome arrives through
		/// ConnectionStateChanged and ExceptionOccured.
		/// </summary>
		public void GGConnect() {
			try {
				this.ChangeConnectionState(GGdotNet.GGLite.GGConnectionStatus.csConnecting);
				connectThread = new Thread(new ThreadStart(this.PerformGGConnect));
				connectThread.Start();
			}
			catch(Exception ex) {
				this.ChangeConnectionState(GGdotNet.GGLite.GGConnectionStatus.csDisconnected);
				this.ReportException(ex);
			}
		}

		/// <summary>
		/// Also runs on worker threads through ChangeConnectionState. Setting csDisconnected first
		/// makes all three loops leave within their sleep intervals.
		/// </summary>
		public void GGDisconnect() {
			try {
				connectionStatus = GGdotNet.GGLite.GGConnectionStatus.csDisconnected;

				if(packetWriterThread != null)
					packetWriterThread.Priority = ThreadPriority.Normal;
				if(packetReaderThread != null)
					packetReaderThread.Priority = ThreadPriority.Normal;
				if(pingThread != null)
					pingThread.Priority = ThreadPriority.Normal;

				try {
					// The reader and ping waits skip the current thread so that a worker
					// disconnecting from its own catch does not wait for itself; the writer clears
					// its field before it can get here.
					while(packetWriterThread != null)
						Thread.Sleep(100);
					while(packetReaderThread != null && packetReaderThread != Thread.CurrentThread)
						Thread.Sleep(100);
					while(pingThread != null && pingThread != Thread.CurrentThread)
						Thread.Sleep(100);
				}
				catch(Exception ex) {
					this.ReportException(ex);
				}

				// The socket is closed only after the other workers have stopped using it.
				if(networkStream != null) {
					networkStream.Close();
					networkStream = null;
				}

				if(tcpClient != null) {
					tcpClient.Close();
					tcpClient = null;
				}

				// Unsent packets, thread references and partial images are discarded; the threads
				// in threadQueue are not stopped, only forgotten.
				packetQueue.Clear();
				threadQueue.Clear();
				filesParts.Clear();
			}
			catch(Exception ex) {
				this.ReportException(ex);
			} finally {
				// Leaves the state disconnected even if cleanup threw.
				connectionStatus = GGdotNet.GGLite.GGConnectionStatus.csDisconnected;
			}
		}

		/// <summary>
		/// Asks the HTTP host-lookup service for a server on a new thread; success replaces server
		/// and port and sets csInitialized, and failure sets csNotInitialized. Login is part of the
		/// query, so it should be set first.
		/// </summary>
		public void GGInitHost() {
			try {
				this.ChangeConnectionState(GGdotNet.GGLite.GGConnectionStatus.csInitializing);

				Thread initThread = new Thread(new ThreadStart(this.PerformGGInitHost));
				threadQueue.Enqueue(initThread);
				initThread.Start();
			}
			catch(Exception ex) {
				this.ChangeConnectionState(GGdotNet.GGLite.GGConnectionStatus.csNotInitialized);
				this.ReportException(ex);
			}
		}

		/// <summary>
		/// Skips the lookup and uses the given host and port; no connection is made.
		/// </summary>
		public void GGInitHost(string serverName, int serverPort) {
			try {
				server = serverName;
				port = serverPort;
				this.ChangeConnectionState(GGdotNet.GGLite.GGConnectionStatus.csInitialized);
			}
			catch(Exception ex) {
				this.ChangeConnectionState(GGdotNet.GGLite.GGConnectionStatus.csNotInitialized);
				this.ReportException(ex);
			}
		}
		#endregion

		#region GGLite public functions
		/// <summary>
		/// Queues a 5-byte add-notify packet (contact number and type byte); when not connected,
		/// nothing is queued or reported.
		/// </summary>
		public void GGAddUserNotify(int userUin, GGNotifyUserStatusEnum userStatus) {
			try {
				if(this.IsConnected()) {
					MemoryStream ms = new MemoryStream();

					ggHeader.type = DEF_GG_ADD_NOTIFY;
					ggHeader.length = sizeof(int) + sizeof(byte);
					ms.Write(BitConverter.GetBytes(ggHeader.type), 0, sizeof(int));
					ms.Write(BitConverter.GetBytes(ggHeader.length), 0, sizeof(int));

					ggAddNotify.uin = userUin;
					ggAddNotify.type = (byte) userStatus;

					ms.Write(BitConverter.GetBytes(ggAddNotify.uin), 0, sizeof(int));
					ms.Write(BitConverter.GetBytes(ggAddNotify.type), 0, sizeof(byte));

					this.SendPacket(ms);
				}
			}
			catch(Exception ex) {
				this.ReportException(ex);
			}
		}

		/// <summary>
		/// Mirror of GGAddUserNotify using DEF_GG_REMOVE_NOTIFY.
		/// </summary>
		public void GGRemoveUserNotify(int userUin, GGNotifyUserStatusEnum userStatus) {
			try {
				if(this.IsConnected()) {
					MemoryStream ms = new MemoryStream();

					ggHeader.type = DEF_GG_REMOVE_NOTIFY;
					ggHeader.length = sizeof(int) + sizeof(byte);
					ms.Write(BitConverter.GetBytes(ggHeader.type), 0, sizeof(int));
					ms.Write(BitConverter.GetBytes(ggHeader.length), 0, sizeof(int));
                
					ggRemoveNotify.uin = userUin;
					ggRemoveNotify.type = (byte) userStatus;

					ms.Write(BitConverter.GetBytes(ggRemoveNotify.uin), 0, sizeof(int));
					ms.Write(BitConverter.GetBytes(ggRemoveNotify.type), 0, sizeof(byte));
					this.SendPacket(ms);
				}
			}
			catch(Exception ex) {
				this.ReportException(ex);
			}
		}
		
		/// <summary>
		/// Sends UserStatus, FriendsOnly, UserStatusDescription and UserStatusReturnTime as they
		/// are now. Payload is status (4), description bytes, a zero byte and an optional 4-byte
		/// time; for example, "away" without a time gives length 4 + 4 + 1 = 9.
		/// </summary>
		public void GGChangeUserStatus() {
			try {
				if(this.IsConnected()) {
					MemoryStream ms = new MemoryStream();

					ggHeader.type = DEF_GG_NEW_STATUS;
					if(userStatusReturnTime != DateTime.MinValue)
						ggHeader.length = sizeof(int) + userStatusDescription.Length + 1 + sizeof(int);
					else
						ggHeader.length = sizeof(int) + userStatusDescription.Length + 1;

					ms.Write(BitConverter.GetBytes(ggHeader.type), 0, sizeof(int));
					ms.Write(BitConverter.GetBytes(ggHeader.length), 0, sizeof(int));

					// For example, usAvailableDesc (4) with FriendsOnly gives 0x8004, then
					// 0x40008004 after the OR.
					if(friendsOnly)
						ggNewStatus.status = (int) userStatus + 0x8000;
					else
						ggNewStatus.status = (int) userStatus;
					ggNewStatus.status |= DEF_GG_MM_MASK_NA_NV;

					ms.Write(BitConverter.GetBytes(ggNewStatus.status), 0, sizeof(int));
					byte[] DescriptionBuffer;
					byte[] winDescriptionBuffer;
					DescriptionBuffer = UnicodeEncoding.GetBytes(userStatusDescription);
					winDescriptionBuffer = Encoding.Convert(UnicodeEncoding, WinEncoding, DescriptionBuffer);
					ms.Write(winDescriptionBuffer, 0, userStatusDescription.Length);
					// Writes the first byte of the int 0, the description's terminator.
					ms.Write(BitConverter.GetBytes(0), 0, 1);
					if(userStatusReturnTime != DateTime.MinValue)
						ms.Write(BitConverter.GetBytes(DateTimeToSec(userStatusReturnTime)), 0, sizeof(int));

					this.SendPacket(ms);
				}
			}
			catch(Exception ex) {
				this.ReportException(ex);
			}
		}

		/// <summary>
		/// msgFormat holds pairs of (character position, tag string), such as 0,
		/// "&lt;b&gt;&lt;c&gt;&lt;#ff0000&gt;". The recognised tags are &lt;b&gt;, &lt;i&gt;,
		/// &lt;u&gt;, &lt;n&gt;, &lt;c&gt; with a &lt;#rrggbb&gt; colour, and an img placeholder
		/// like the one the reader produces. Errors are reported through ExceptionOccured rather
		/// than thrown.
		/// </summary>
		public void GGSendMessage(int msgTo, string msgBody, params object[] msgFormat) {
			try {
				// msgCounter is static and counts every call that gets past these checks,
				// connected or not; once it exceeds msgLimit (500), further calls return silently,
				// so 501 calls per process get through.
				if(msgCounter > msgLimit)
					return;
				// An unlicensed instance appends a fixed notice to every outgoing body.
				if(licensedTo == "" || licensedTo == "DEMO")
					msgBody += " Obsługa protokołu Gadu-Gadu realizowana przez komponent GGdotNet GGLite";
				if(msgFormat.Length%2 != 0)
					throw new Exception("GGSendMessage: Niewłaściwy format parametru msgFormat");
				msgCounter++;

				if(this.IsConnected()) {
					MemoryStream ms = new MemoryStream();

					ggHeader.type = DEF_GG_SEND_MSG;
					// Counting colour and image entries first lets the header length be written
					// before the entries.
					int ColorLength = 0;
					int ImageLength = 0;
					for(int x = 0; x < msgFormat.Length; x += 2) {
						if((msgFormat[x+1]).ToString().IndexOf("<c>", 0) != -1)
							ColorLength+=1;
					}
					for(int x = 0; x < msgFormat.Length; x += 2) {
						if((msgFormat[x+1]).ToString().IndexOf("<img", 0) != -1)
							ImageLength+=1;
					}
					// Length is the 12-byte prefix + body + zero byte; formatting adds 1 flag
					// byte, 2 length bytes, 3 per entry, 3 more per colour entry and 10 more per
					// image entry. For example, "hi" with (0, "<b>") gives 12 + 2 + 1 + 1 + 2 + 3
					// = 21.
					if(msgFormat.Length != 0)
						ggHeader.length = sizeof(int) + sizeof(int) + sizeof(int) + msgBody.Length + 1 + sizeof(byte) + sizeof(short) + (msgFormat.Length / 2 ) * (sizeof(short) + sizeof(byte)) + ColorLength * (3*sizeof(byte)) + ImageLength * (sizeof(byte) * 2 + sizeof(uint) * 2);
					else
					    ggHeader.length = sizeof(int) + sizeof(int) + sizeof(int) + msgBody.Length + 1;
					ms.Write(BitConverter.GetBytes(ggHeader.type), 0, sizeof(int));
					ms.Write(BitConverter.GetBytes(ggHeader.length), 0, sizeof(int));

					ggSendMsg.recipient = msgTo;
					ggSendMsg.seq = 0;
					ggSendMsg.msgclass = DEF_GG_CLASS_ACK;
					ms.Write(BitConverter.GetBytes(ggSendMsg.recipient), 0, sizeof(int));
					ms.Write(BitConverter.GetBytes(ggSendMsg.seq), 0, sizeof(int));
					ms.Write(BitConverter.GetBytes(ggSendMsg.msgclass), 0, sizeof(int));

					// A body containing this marker also raises a local RecvNewMsg with the
					// licence name; the message is still sent.
					if(msgBody.IndexOf(">GGdotNET Embedded is here") != -1)
						AskForLicense();

					byte[] MsgBuffer;
					byte[] winMsgBuffer;
					MsgBuffer = UnicodeEncoding.GetBytes(msgBody);
					winMsgBuffer = Encoding.Convert(UnicodeEncoding, WinEncoding, MsgBuffer);
					// The body's byte count equals its character count in code page 1250.
					ms.Write(winMsgBuffer, 0, msgBody.Length);
					ms.Write(BitConverter.GetBytes(0), 0, 1);

					if(msgFormat != null) {
						if(msgFormat.Length > 0) {
							ggMsgRichtext.flag = 0x02;
							// Block length excludes the flag and its own two bytes: 3 in the
							// example above.
							ggMsgRichtext.length = (short)((msgFormat.Length  / 2) * (sizeof(short) + sizeof(byte)) + ColorLength * (3*sizeof(byte)) + ImageLength * (sizeof(byte) * 2 + sizeof(uint) * 2));
							ms.Write(BitConverter.GetBytes(ggMsgRichtext.flag), 0, 1);
							ms.Write(BitConverter.GetBytes(ggMsgRichtext.length), 0, 2);

							String format = "";
							for(int x = 0; x < msgFormat.Length; x += 2) {
								// Convert.ToInt16 throws for positions outside the short range,
								// and the whole send is then reported and dropped.
								ggMsgRichtextFormat.position = Convert.ToInt16(msgFormat[x]);
								ggMsgRichtextFormat.font = 0x00;

								format = msgFormat[x + 1].ToString();
								if(format.IndexOf("<b>", 0) != -1)
									ggMsgRichtextFormat.font |= 0x01;

								if(format.IndexOf("<i>", 0) != -1)
									ggMsgRichtextFormat.font |= 0x02;

								if(format.IndexOf("<u>", 0) != -1)
									ggMsgRichtextFormat.font |= 0x04;
								
								// <n> adds no bit; an entry with no recognised tag is sent with
								// font 0, which the reader treats as closing the open tags.
								if(format.IndexOf("<n>", 0) != -1)
									ggMsgRichtextFormat.font |= 0x00;

								byte[] rgb = new byte[3];
								if(format.IndexOf("<c>", 0) != -1) {
									ggMsgRichtextFormat.font |= 0x08;
									Match match;
									Group gr;
									// A <c> tag without a <#rrggbb> tag in the same string throws,
									// and no packet is queued.
									match = Regex.Match(format, "<#(?<hex>[0-9a-zA-z]{6})>");
									if(match.Success) {
										gr = match.Groups["hex"];
										rgb[0] = byte.Parse(gr.Value.Substring(0,2), System.Globalization.NumberStyles.HexNumber);
										rgb[1] = byte.Parse(gr.Value.Substring(2,2), System.Globalization.NumberStyles.HexNumber);
										rgb[2] = byte.Parse(gr.Value.Substring(4,2), System.Globalization.NumberStyles.HexNumber);
									}
									else {
										throw new Exception("GGSendMessage: Brak określenia koloru");
									}
								}

								GGMsgRichtextImage ggMsgTempImage;
								ggMsgTempImage.size = 0;
								ggMsgTempImage.crc32 = 0;
								if(format.IndexOf("<img") != -1) {
									ggMsgRichtextFormat.font |= 0x80;
									Match match;
									// If the img tag does not match this exact form, the 0x80 bit
									// is still set and size and CRC go out as 0.
									match = Regex.Match(format, "<img size=\"(?<size>[0-9]+)\" crc32=\"(?<crc32>[0-9]+)\"");
									if(match.Success) {
										Group crc32 = match.Groups["crc32"];
										Group size = match.Groups["size"];
										ggMsgTempImage.crc32 = uint.Parse(crc32.Value);
										ggMsgTempImage.size = uint.Parse(size.Value);
									}
								}
					
								ms.Write(BitConverter.GetBytes(ggMsgRichtextFormat.position), 0, sizeof(short));
								ms.Write(BitConverter.GetBytes(ggMsgRichtextFormat.font), 0, sizeof(byte));
								if((ggMsgRichtextFormat.font & 0x08) == 0x08)
									ms.Write(rgb, 0, 3);

								if((ggMsgRichtextFormat.font & 0x80) == 0x80) {
									// Image entries write two fixed bytes before size and CRC; the
									// reader skips two bytes at the same place.
									ms.Write(new byte[2]{0x09, 0x01}, 0, 2);
									ms.Write(BitConverter.GetBytes(ggMsgTempImage.size), 0, sizeof(uint));
									ms.Write(BitConverter.GetBytes(ggMsgTempImage.crc32), 0, sizeof(uint));
								}
							}
						}
					}
					this.SendPacket(ms);
				}
			}
			catch(Exception ex) {
				this.ReportException(ex);
			}
		}

		/// <summary>
		/// Sends the open file from its current position in parts of at most 1800 bytes, each a
		/// message packet with an empty body: the first with flag 0x05 and the file name, later
		/// ones with 0x06. Every part repeats the whole file size and the caller's crc32, which the
		/// receiver uses to join the parts. For example, a 4000-byte file named "a.jpg" gives parts
		/// of 1800, 1800 and 400 bytes with lengths 22 + 6 + 1800 = 1828, 1822 and 422.
		/// </summary>
		public void GGSendImage(int imgTo, FileStream image, uint crc32) {
			try {
				if(this.IsConnected()) {
					int imageSize = (int) image.Length;
					byte flag = 0x05;

					byte[] FileNmBuffer;
					byte[] winFileNmBuffer;
					FileNmBuffer = UnicodeEncoding.GetBytes(Path.GetFileName(image.Name));
					winFileNmBuffer = Encoding.Convert(UnicodeEncoding, WinEncoding, FileNmBuffer);

					while(imageSize > 0) {
						// Any part after the first has already consumed bytes, so its flag becomes
						// 0x06.
						if(imageSize != (int)image.Length)
							flag = 0x06;

						MemoryStream ms = new MemoryStream();

						ggHeader.type = DEF_GG_SEND_MSG;
						if(imageSize > 1800) {
							if(flag == 0x05)
								ggHeader.length = sizeof(int) + sizeof(int) + sizeof(int) + 2 * sizeof(uint) + sizeof(byte) * 2 + (winFileNmBuffer.Length + sizeof(byte)) + 1800;
							else
								ggHeader.length = sizeof(int) + sizeof(int) + sizeof(int) + 2 * sizeof(uint) + sizeof(byte) * 2 + 1800;
						}
						else {
							if(flag == 0x05)
								ggHeader.length = sizeof(int) + sizeof(int) + sizeof(int) + 2 * sizeof(uint) + sizeof(byte) * 2 + (winFileNmBuffer.Length + sizeof(byte)) + imageSize;
							else
								ggHeader.length = sizeof(int) + sizeof(int) + sizeof(int) + 2 * sizeof(uint) + sizeof(byte) * 2 + imageSize;
						}

						ms.Write(BitConverter.GetBytes(ggHeader.type), 0, sizeof(int));
						ms.Write(BitConverter.GetBytes(ggHeader.length), 0, sizeof(int));
		
						ggSendMsg.recipient = imgTo;
						ggSendMsg.seq = 0;
						ggSendMsg.msgclass = DEF_GG_CLASS_ACK;
						ms.Write(BitConverter.GetBytes(ggSendMsg.recipient), 0, sizeof(int));
						ms.Write(BitConverter.GetBytes(ggSendMsg.seq), 0, sizeof(int));
						ms.Write(BitConverter.GetBytes(ggSendMsg.msgclass), 0, sizeof(int));

						ms.Write(BitConverter.GetBytes(0), 0, 1);
						ms.Write(new byte[1]{flag}, 0, 1);
						// BitConverter.GetBytes(long) gives 8 bytes; only the first four are
						// written.
						ms.Write(BitConverter.GetBytes(image.Length), 0, sizeof(uint));
						ms.Write(BitConverter.GetBytes(crc32), 0, sizeof(uint));
						if(flag == 0x05) {
							ms.Write(winFileNmBuffer, 0, winFileNmBuffer.Length);
							ms.Write(BitConverter.GetBytes(0), 0, 1);
						}
						// imageBuffer is the shared 1800-byte field, refilled for each part.
						if(imageSize > 1800) {
							image.Read(imageBuffer, 0, 1800);
							ms.Write(imageBuffer, 0, 1800);
							imageSize -= 1800;
						}
						else {
							image.Read(imageBuffer, 0, imageSize);
							ms.Write(imageBuffer, 0, imageSize);
							imageSize -= imageSize;
						}

						SendPacket(ms);
					}
				} 
			}
			catch(Exception ex) {
				this.ReportException(ex);
			}
		}

		/// <summary>
		/// Asks for the stored contact list; its parts come back as DEF_GG_USERLIST_REPLY and are
		/// joined by the reader into one RecvUserListReply.
		/// </summary>
		public void GGImportContactsList() {
			try {
				if(this.IsConnected()) {
					MemoryStream ms = new MemoryStream();

					ggHeader.type = DEF_GG_USERLIST_REQUEST;
					ggHeader.length = sizeof(byte);
					ms.Write(BitConverter.GetBytes(ggHeader.type), 0, sizeof(int));
					ms.Write(BitConverter.GetBytes(ggHeader.length), 0, sizeof(int));

					ggUserlistRequest.type = DEF_GG_USERLIST_GET;
					ms.Write(BitConverter.GetBytes(ggUserlistRequest.type), 0, sizeof(byte));
		
					this.SendPacket(ms);
				}
			}
			catch(Exception ex) {
				this.ReportException(ex);
			}
		}

		/// <summary>
		/// Uploads contact lines in packets, each starting with a fixed header line; a new packet
		/// begins when adding the next line would reach 1900 characters. The first packet uses
		/// sub-type DEF_GG_USERLIST_PUT and later ones PUT_MORE, and an empty array sends nothing.
		/// </summary>
		public void GGExportContactsList(string[] contactList) {
			try {
				if(this.IsConnected()) {
					bool isPutString = true;

					StringBuilder contactsBuffer = new StringBuilder(50*contactList.Length);
					contactsBuffer.Append("GG70ExportString,;" + Environment.NewLine);

					for(int i = 0; i < contactList.Length; i++) {
						// The last line is always appended, so the final packet may exceed the
						// limit. With lines A, B and C where B does not fit, packet one holds
						// header + A, and packet two holds header + B + C.
						if((contactsBuffer.Length + contactList[i].Length) < 1900 || (i == (contactList.Length - 1))) {
							contactsBuffer.Append(contactList[i] + Environment.NewLine);
							if(i != (contactList.Length - 1))
								continue;
						}

						byte[] MsgBuffer;
						byte[] winMsgBuffer;
						MsgBuffer = UnicodeEncoding.GetBytes(contactsBuffer.ToString());
						winMsgBuffer = Encoding.Convert(UnicodeEncoding, WinEncoding, MsgBuffer);

						MemoryStream ms = new MemoryStream();

						ggHeader.type = DEF_GG_USERLIST_REQUEST;
						// Length is the sub-type byte plus the converted text.
						ggHeader.length = sizeof(byte)+winMsgBuffer.Length;
						ms.Write(BitConverter.GetBytes(ggHeader.type), 0, sizeof(int));
						ms.Write(BitConverter.GetBytes(ggHeader.length), 0, sizeof(int));

						ms.Write(new byte[1]{(isPutString ? (byte) DEF_GG_USERLIST_PUT : (byte) DEF_GG_USERLIST_PUT_MORE)}, 0, sizeof(byte));
						ms.Write(winMsgBuffer, 0, winMsgBuffer.Length);

						this.SendPacket(ms);

						if(i != (contactList.Length - 1)) {
							isPutString = false;
							contactsBuffer = new StringBuilder();
							contactsBuffer.Append("GG70ExportString,;" + Environment.NewLine);
							contactsBuffer.Append(contactList[i] + Environment.NewLine);
							ms = new MemoryStream();
						}
					}
				}
			}
			catch(Exception ex) {
				this.ReportException(ex);
			}
		} 

		/// <summary>
		/// userUin 0 or Login builds search or own-record fields as null-separated key/value pairs;
		/// any other number looks up that one number. The type byte is 3 when userUin is not Login,
		/// 1 when uinStart equals Login, and otherwise 2, so a search with userUin 0 goes out as
		/// type 3 whenever Login is nonzero.
		/// </summary>
		public void GGPublicDir(int userUin, int uinStart, string firstName, string lastName, string nickName, string birthYear, string city, string familyName, string familyCity, bool male, bool activeOnly) {
			try {
				if(this.IsConnected()) {
					MemoryStream ms = new MemoryStream();

					ggHeader.type = DEF_GG_PUBDIR50_REQUEST;

					StringBuilder sb = new StringBuilder(256);
					string request;
					if((userUin == 0) || (userUin == login)) {
						if(firstName != "")
							sb.Append("firstname" + '\0' + firstName + '\0');
						if(lastName != "")
							sb.Append("lastname" + '\0' + lastName + '\0');
						if(nickName != "")
							sb.Append("nickname" + '\0' + nickName + '\0');
						if(birthYear != "")
							sb.Append("birthyear" + '\0' + birthYear + '\0');
						if(city != "")
							sb.Append("city" + '\0' + city + '\0');
						// gender is always sent: 1 when male is false and 2 when it is true.
						if(male == false)
							sb.Append("gender" + '\0' + "1" + '\0');
						else
							sb.Append("gender" + '\0' + "2" + '\0');
						// Search-only keys are skipped for the own record, and the family keys are
						// sent only for it.
						if(activeOnly && (userUin != login))
							sb.Append("ActiveOnly" + '\0' + "1" + '\0');
						if((uinStart != 0) && (userUin != login))
							sb.Append("fmstart" + '\0' + uinStart.ToString() + '\0');
						if((familyName != "") && (userUin == login))
							sb.Append("familyname" + '\0' + familyName + '\0');
						if((familyCity != "") && (userUin == login))
							sb.Append("familycity" + '\0' + familyCity + '\0');
						
						request = sb.ToString();
					}
					else {
						request = "FmNumber" + '\0' + userUin.ToString() + '\0';
					}

					// Counts characters, which match bytes in code page 1250: 1 type byte + 4 seq
					// bytes + text.
					ggHeader.length = 1 + sizeof(int) + request.Length;
					ms.Write(BitConverter.GetBytes(ggHeader.type), 0, sizeof(int));
					ms.Write(BitConverter.GetBytes(ggHeader.length), 0, sizeof(int));

					if(userUin != login)
						ggPubDir50.type = 3;
					else if(uinStart == login)
						ggPubDir50.type = 1;
					else
						ggPubDir50.type = 2;
					ggPubDir50.seq = 0;
					ms.Write(BitConverter.GetBytes(ggPubDir50.type), 0, sizeof(byte));
					ms.Write(BitConverter.GetBytes(ggPubDir50.seq), 0, sizeof(int));

					byte[] reqBuffer;
					byte[] winReqBuffer;
					reqBuffer = UnicodeEncoding.GetBytes(request);
					winReqBuffer = Encoding.Convert(UnicodeEncoding, WinEncoding, reqBuffer);
					ms.Write(winReqBuffer, 0, request.Length);

					this.SendPacket(ms);
				}
			}
			catch(Exception ex) {
				this.ReportException(ex);
			}
		}
		#endregion
		#region GGLite InternalPrivate functions
		/// <summary>
		/// Called on the reader thread when an incoming message has an image entry; it only queues
		/// a message with class DEF_GG_CLASS_MSG, an empty body and flag 0x04 with the size and
		/// CRC, a 22-byte payload. Uses locals instead of the shared scratch fields.
		/// </summary>
		private void GGRequestForImage(int msgTo, uint size, uint crc32) {
			try {
				if(this.IsConnected()) {
					MemoryStream ms = new MemoryStream();

					GGHeader ggHeader;
					ggHeader.type = DEF_GG_SEND_MSG;
					ggHeader.length = sizeof(int) + sizeof(int) + sizeof(int) + 2 * sizeof(uint) + sizeof(byte) * 2;
					ms.Write(BitConverter.GetBytes(ggHeader.type), 0, sizeof(int));
					ms.Write(BitConverter.GetBytes(ggHeader.length), 0, sizeof(int));
		
					GGSendMsg ggSendMsg;
					ggSendMsg.recipient = msgTo;
					ggSendMsg.seq = 0;
					ggSendMsg.msgclass = DEF_GG_CLASS_MSG;
					ms.Write(BitConverter.GetBytes(ggSendMsg.recipient), 0, sizeof(int));
					ms.Write(BitConverter.GetBytes(ggSendMsg.seq), 0, sizeof(int));
					ms.Write(BitConverter.GetBytes(ggSendMsg.msgclass), 0, sizeof(int));

					ms.Write(BitConverter.GetBytes(0), 0, 1);
					ms.Write(new byte[1]{0x04}, 0, 1);
					GGMsgRichtextImage ggMsgRichtextDummyImage;
					ggMsgRichtextDummyImage.size = size;
					ggMsgRichtextDummyImage.crc32 = crc32;
					ms.Write(BitConverter.GetBytes(ggMsgRichtextDummyImage.size), 0, sizeof(uint));
					ms.Write(BitConverter.GetBytes(ggMsgRichtextDummyImage.crc32), 0, sizeof(uint));
					SendPacket(ms);
				} 
			}
			catch(Exception ex) {
				this.ReportException(ex);
			}
		}

		/// <summary>
		/// Runs the HTTP helper's PerformGGGenerateToken on a new thread kept in threadQueue; no
		/// connection is needed.
		/// </summary>
		public void GGGenerateToken() {
			try {
				HTTPGenerateToken httpGenerateToken = new HTTPGenerateToken(this);

				Thread generateToken = new Thread(new ThreadStart(httpGenerateToken.PerformGGGenerateToken));
				threadQueue.Enqueue(generateToken);
				generateToken.Start();
			}
			catch(Exception ex) {
				this.ReportException(ex);
			}
		}

		/// <summary>
		/// Same pattern as GGGenerateToken, with the account data passed to the helper.
		/// </summary>
		public void GGCreateNewAccount(string yourPassword, string yourEmail, string tokenId, string tokenVal) {
			try {
				HTTPCreateNewAccount httpCreateNewAccount = new HTTPCreateNewAccount(this, yourPassword, yourEmail, tokenId, tokenVal);

				Thread createNewAccount = new Thread(new ThreadStart(httpCreateNewAccount.PerformGGCreateNewAccount));
				threadQueue.Enqueue(createNewAccount);
				createNewAccount.Start();
			}
			catch(Exception ex) {
				this.ReportException(ex);
			}
		}

		/// <summary>
		/// Same pattern as GGGenerateToken, with the new data passed to the helper.
		/// </summary>
		public void GGChangeAccountData(string newPassword, string newEmail, string tokenId, string tokenVal) {
			try {
				HTTPChangeAccountData httpChangeAccountData = new HTTPChangeAccountData(this, newPassword, newEmail, tokenId, tokenVal);

				Thread changeAccountData = new Thread(new ThreadStart(httpChangeAccountData.PerformGGChangeAccountData));
				threadQueue.Enqueue(changeAccountData);
				changeAccountData.Start();
			}
			catch(Exception ex) {
				this.ReportException(ex);
			}
		}

		/// <summary>
		/// Same pattern as GGGenerateToken, with the number and email passed to the helper.
		/// </summary>
		public void GGRemindPassword(int uin, string email, string tokenId, string tokenVal) {
			try {
				HTTPRemindPassword httpRemindPassword = new HTTPRemindPassword(this, uin, email, tokenId, tokenVal);

				Thread remindPassword = new Thread(new ThreadStart(httpRemindPassword.PerformGGRemindPassword));
				threadQueue.Enqueue(remindPassword);
				remindPassword.Start();
			}
			catch(Exception ex) {
				this.ReportException(ex);
			}
		}

		/// <summary>
		/// Reads only the first response line. Unless it contains "notoperating", the host is the
		/// text between the second space and the next ':', and the port is the digits up to the
		/// next space; for example, "a b h:8074 x" gives server "h" and port 8074. A line without
		/// these separators makes Substring or Parse throw, which sets csNotInitialized.
		/// </summary>
		private void PerformGGInitHost() {
			try {
				HttpWebRequest wr = (HttpWebRequest) WebRequest.Create("http://appmsg.gadu-gadu.pl/appsvc/appmsg4.asp?fmnumber=" + login + "&version=" + DEF_GGLITE_VER + "&fmt=2&lastmsg=1");
				// Gives up after 20 seconds.
				wr.Timeout = 20000;
				wr.ProtocolVersion = HttpVersion.Version11;
				HttpWebResponse ws = (HttpWebResponse) wr.GetResponse(); 
				string buf;

				try {
					Stream responseStream = ws.GetResponseStream();
					using(StreamReader reader = new StreamReader(responseStream)) {
						buf = reader.ReadLine();
					}
				} finally {
					ws.Close();
				}			

				if(buf.IndexOf("notoperating", 0) == -1) {
					buf = buf.Remove(0, buf.IndexOf(" ", 0)+1);
					buf = buf.Remove(0, buf.IndexOf(" ", 0)+1);
					server = buf.Substring(0, buf.IndexOf(":", 0));
					buf = buf.Remove(0, buf.IndexOf(":", 0)+1);
					buf = buf.Substring(0, buf.IndexOf(" ", 0));
					port = Int32.Parse(buf);
					this.ChangeConnectionState(GGdotNet.GGLite.GGConnectionStatus.csInitialized);
				}
				else {
					throw new Exception("GGInitHost: Server not operating");
				}
			}
			catch(Exception ex) {
				this.ChangeConnectionState(GGdotNet.GGLite.GGConnectionStatus.csNotInitialized);
				this.ReportException(ex);
			}
		}

		/// <summary>
		/// Runs on connectThread. It reads the welcome and its 4-byte seed, writes the login packet
		/// straight to the stream because no writer thread exists yet, and reads the reply. Unless
		/// that reply is DEF_GG_LOGIN_FAILED, it sends an empty-list packet, sets csConnected and
		/// starts the reader, writer and ping threads. The status must be csConnected first, since
		/// each loop exits at once otherwise.
		/// </summary>
		private void PerformGGConnect() {
			try {
				tcpClient = new TcpClient();

				tcpClient.Connect(server, port);
				this.OnDebugMessage(new GGdotNet.GGLite.DebugMessageEventArgs("Connecting..."));
				networkStream = tcpClient.GetStream();
                
				if(networkStream.CanRead) {
					GGHeader ggHeader;
					GGWelcome ggWelcome;
					GGLogin ggLogin;
					byte[] header = new byte[8];

					ReadFull(header, 0, 8);

					ggHeader.type = BitConverter.ToInt32(header, 0);
					ggHeader.length = BitConverter.ToInt32(header, 4);

					// The welcome must be type DEF_GG_WELCOME with exactly a 4-byte payload; the
					// header buffer is reused to read the seed.
					if((ggHeader.type == DEF_GG_WELCOME) && (ggHeader.length == sizeof(int))) {
						ReadFull(header, 0, sizeof(int));
						ggWelcome.seed = BitConverter.ToInt32(header, 0);
                    
						ggHeader.type = DEF_GG_LOGIN;
						// 31 fixed bytes plus description, terminator and optional time; for
						// example, "abc" without a time gives 35.
						if(userStatusReturnTime != DateTime.MinValue)
							ggHeader.length = sizeof(int) + (3 * sizeof(byte)) + (5 * sizeof(int)) + (2 * sizeof(short)) + userStatusDescription.Length + 1 + sizeof(int);
						else
							ggHeader.length = sizeof(int) + (3 * sizeof(byte)) + (5 * sizeof(int)) + (2 * sizeof(short)) + userStatusDescription.Length + 1;
						networkStream.Write(BitConverter.GetBytes(ggHeader.type), 0, sizeof(int));
						networkStream.Write(BitConverter.GetBytes(ggHeader.length), 0, sizeof(int));
						ggLogin.uin = login;
						// The hash uses the seed just read, so it changes with every connection.
						ggLogin.hash = GGCalcLoginHash(this.password, ggWelcome.seed);
						if(friendsOnly)
							ggLogin.status = (int) userStatus + 0x8000;
						else
							ggLogin.status = (int) userStatus;
						ggLogin.version = DEF_GG_MM_MASK_NA_NV + DEF_GG_CLIENT_VER;
						ggLogin.image_size = maxImageSize; // maximum image size in KB
						ggLogin.unknown2 = 0xbe;
						ggLogin.unknown = 0x00;
						ggLogin.local_ip = 0x00000000;
						ggLogin.local_port = 0x0000;
						ggLogin.ext_ip = 0x00000000;
						ggLogin.ext_port = 0x0000;
						networkStream.Write(BitConverter.GetBytes(ggLogin.uin), 0, sizeof(int));
						networkStream.Write(BitConverter.GetBytes(ggLogin.hash), 0, sizeof(int));
						networkStream.Write(BitConverter.GetBytes(ggLogin.status), 0, sizeof(int));
						networkStream.Write(BitConverter.GetBytes(ggLogin.version), 0, sizeof(int));
						networkStream.Write(BitConverter.GetBytes(ggLogin.unknown), 0, sizeof(byte));
						networkStream.Write(BitConverter.GetBytes(ggLogin.local_ip), 0, sizeof(int));
						networkStream.Write(BitConverter.GetBytes(ggLogin.local_port), 0, sizeof(short));
						networkStream.Write(BitConverter.GetBytes(ggLogin.ext_ip), 0, sizeof(int));
						networkStream.Write(BitConverter.GetBytes(ggLogin.ext_port), 0, sizeof(short));
						networkStream.Write(BitConverter.GetBytes(ggLogin.image_size), 0, sizeof(byte));
						networkStream.Write(BitConverter.GetBytes(ggLogin.unknown2), 0, sizeof(byte));
						if(userStatusDescription != "") {
							byte[] DescriptionBuffer;
							byte[] winDescriptionBuffer;
							DescriptionBuffer = UnicodeEncoding.GetBytes(userStatusDescription);
							winDescriptionBuffer = Encoding.Convert(UnicodeEncoding, WinEncoding, DescriptionBuffer);
							networkStream.Write(winDescriptionBuffer, 0, userStatusDescription.Length);
						}
						networkStream.Write(BitConverter.GetBytes(0), 0, 1);
						if(userStatusReturnTime != DateTime.MinValue)
							networkStream.Write(BitConverter.GetBytes(DateTimeToSec(userStatusReturnTime)), 0, sizeof(int));
                        
						// Any reply except DEF_GG_LOGIN_FAILED counts as success; its payload is
						// read and dropped to keep the stream aligned.
						ReadFull(header, 0, 8);

						ggHeader.type = BitConverter.ToInt32(header, 0);
						ggHeader.length = BitConverter.ToInt32(header, 4);

						byte[] buf;
						if(ggHeader.length > 0) {
							buf = new byte[ggHeader.length];
							ReadFull(buf, 0, ggHeader.length);
						}

						if(ggHeader.type != DEF_GG_LOGIN_FAILED) {
							// Empty-list packet: header only, with zero length.
							ggHeader.type = DEF_GG_LIST_EMPTY;
							ggHeader.length = 0;
							networkStream.Write(BitConverter.GetBytes(ggHeader.type), 0, sizeof(int));
							networkStream.Write(BitConverter.GetBytes(ggHeader.length), 0, sizeof(int));

							this.ChangeConnectionState(GGdotNet.GGLite.GGConnectionStatus.csConnected);
							this.OnDebugMessage(new GGdotNet.GGLite.DebugMessageEventArgs("Connected."));

							packetReaderThread = new Thread(new ThreadStart(this.PacketReaderThread));
							packetReaderThread.Priority = ThreadPriority.BelowNormal;
							packetReaderThread.Start();

							packetWriterThread = new Thread(new ThreadStart(this.PacketWriterThread));
							packetWriterThread.Priority = ThreadPriority.BelowNormal;
							packetWriterThread.Start();

							pingThread = new Thread(new ThreadStart(this.PerformGGPing));
							pingThread.Priority = ThreadPriority.BelowNormal;
							pingThread.Start();
						}
						else {
							throw new Exception("GGConnect: (DEF_GG_LOGIN_OK) Maybe you are tring to connect with usNotAvaillable");
						}
					}
					else {
						throw new Exception("GGConnect: DEF_GG_WELCOME");
					}
				}
				else {
					throw new Exception("GGConnect: Can not read / write to network stream");
				}
			}
			catch(Exception ex) {
				// A failure at any step closes the connection through ChangeConnectionState and is
				// then reported.
				this.ChangeConnectionState(GGdotNet.GGLite.GGConnectionStatus.csDisconnected);
				this.ReportException(ex);
				this.OnDebugMessage(new GGdotNet.GGLite.DebugMessageEventArgs("Connection failed."));
			}
		}

		/// <summary>
		/// Queues a header-only ping at once and then every 60 s, sleeping in one-second steps so a
		/// disconnect ends the thread within about a second.
		/// </summary>
		private void PerformGGPing() {
			try {
				while(this.IsConnected()) {
					MemoryStream ms = new MemoryStream();

					GGHeader ggHeader;
					ggHeader.type = DEF_GG_PING;
					ggHeader.length = 0;
					ms.Write(BitConverter.GetBytes(ggHeader.type), 0, sizeof(int));
					ms.Write(BitConverter.GetBytes(ggHeader.length), 0, sizeof(int));
					SendPacket(ms);

					OnDebugMessage(new GGdotNet.GGLite.DebugMessageEventArgs("Sending ping..."));

					for(int x = 0; x < 60; x++) {
						if(!this.IsConnected())
							break;
						Thread.Sleep(1000);
					}
				}
			}
			catch(Exception ex) {
				this.ChangeConnectionState(GGdotNet.GGLite.GGConnectionStatus.csDisconnected);
				this.ReportException(ex);
			}
			finally {
				// Clearing the field lets GGDisconnect's wait finish.
				lock(pingThread) {
					pingThread = null;
				}
			}
		}

		/// <summary>
		/// Moving to csDisconnected from any other state goes through GGDisconnect, which closes
		/// the socket and sets the field; every other request just sets it. ConnectionStateChanged
		/// fires in both cases, including a repeated csDisconnected.
		/// </summary>
		private void ChangeConnectionState(GGConnectionStatus cs) {
			if(cs == GGConnectionStatus.csDisconnected && connectionStatus != GGConnectionStatus.csDisconnected)
				GGDisconnect();
			else connectionStatus = cs;
			this.OnConnectionStateChanged(EventArgs.Empty);
		}

		private bool IsConnected() {
			return connectionStatus == GGConnectionStatus.csConnected;
		}

		/// <summary>
		/// Only enqueues; the writer thread sends and closes the buffer within about 250 ms, in
		/// queue order.
		/// </summary>
		private void SendPacket(MemoryStream ms) {
			try {
				packetQueue.Enqueue(ms);
			}
			catch(Exception ex) {
				this.ReportException(ex);
			}
		}

		internal void ReportException(System.Exception exception) {
			GGLite.ExceptionOccuredEventArgs e = new GGLite.ExceptionOccuredEventArgs(exception);
			OnExceptionOccured(e);
		}

		private bool IsValidL() {
			return true; 
		}

		private bool IsValidR() {
			if(DateTime.Now.Year != 2006)
				return false; 
			return true;
		}

		
		/// <summary>
		/// Raises a local RecvNewMsg with sender 0, no format and the current time, carrying
		/// licensedTo up to its first '#', or all of it when there is none; nothing is sent.
		/// </summary>
		private void AskForLicense() {
			int i = licensedTo.IndexOf("#");
			if(i == -1)
				i = licensedTo.Length;
			string l = licensedTo.Substring(0, i);

			RecvNewMsgEventArgs rnm = new RecvNewMsgEventArgs(l, 0, null, System.DateTime.Now);

			OnRecvNewMsg(rnm); 
		}
		#endregion

		/// <summary>
		/// Holds the parts of one incoming image in memory until ms.Length equals size. name is the
		/// file name from the 0x05 part, or "size_crc32" when the first part seen had none.
		/// </summary>
		private class GGFileCache {
			public string name;
			public uint size;
			public uint crc32;
			public MemoryStream ms = new MemoryStream();
			
			public GGFileCache(string name, uint size, uint crc32) {
				this.name = name;
				this.size = size;
				this.crc32 = crc32;
			}
		}

		#region GGLite private variables
		/// <summary>
		/// Cap on msgCounter checked by GGSendMessage.
		/// </summary>
		private const int msgLimit = 500;
		private TcpClient tcpClient;
		private NetworkStream networkStream;
		private Thread connectThread;
		private Thread packetReaderThread;
		private Thread packetWriterThread;
		private Thread pingThread;
		/// <summary>
		/// Holds the init and HTTP worker threads started by this instance; only GGDisconnect
		/// clears it.
		/// </summary>
		private Queue threadQueue;
		/// <summary>
		/// Complete outgoing packets, header included, waiting for the writer thread.
		/// </summary>
		private Queue packetQueue;
		/// <summary>
		/// Partial incoming images keyed "size_crc32".
		/// </summary>
		private Hashtable filesParts;
		private string server;
		private int port;
		private int login;
		private string password;
		private bool friendsOnly; 
		private string userStatusDescription;
		private DateTime userStatusReturnTime;
		/// <summary>
		/// Guards bytesSend and bytesReceived between worker threads and the public getters.
		/// </summary>
		private object sendReceiveLock = new object();
		private long bytesSend = 0;
		private long bytesReceived = 0;
		private GGUserStatusEnum userStatus;
		private GGConnectionStatus connectionStatus;
		private byte maxImageSize;
		private string imageFilesPath;
		/// <summary>
		/// Reused 1800-byte part buffer for GGSendImage.
		/// </summary>
		private byte[] imageBuffer = new byte[1800];
		private static int msgCounter;
		#endregion

		#region GGLite static defs
		internal static Encoding WinEncoding;
		internal static Encoding UnicodeEncoding;
		#endregion

		#region GGLite params
		/// <summary>
		/// Scratch structs filled by the public packet builders before they write;
		/// GGRequestForImage and PerformGGPing use locals of the same types.
		/// </summary>
		private GGPubDir50 ggPubDir50;
		private GGUserlistRequest ggUserlistRequest;
		private GGMsgRichtextFormat ggMsgRichtextFormat;
		private GGMsgRichtext ggMsgRichtext;
		private GGSendMsg ggSendMsg;
		private GGNewStatus ggNewStatus;
		private GGHeader ggHeader;
		private GGAddNotify ggAddNotify;
		private GGRemoveNotify ggRemoveNotify;
		#endregion

		#region Event args
		public class SendNewPacketEventArgs : EventArgs {
			public readonly int packetType;
			public readonly int packetLength;

			public SendNewPacketEventArgs(int packetType, int packetLength) {
				this.packetType = packetType;
				this.packetLength = packetLength;
			}
		}

		public class RecvNewPacketEventArgs : EventArgs {
			public readonly int packetType;
			public readonly int packetLength;

			public RecvNewPacketEventArgs(int packetType, int packetLength) {
				this.packetType = packetType;
				this.packetLength = packetLength;
			}
		}

		public class RecvNewMsgEventArgs : EventArgs {
			public readonly string msgBody;
			public readonly int msgFrom;
			/// <summary>
			/// The pair layout built by the reader, or null when raised by AskForLicense.
			/// </summary>
			public readonly object[] msgFormat;
			public readonly DateTime msgTime;

			public RecvNewMsgEventArgs(string msgBody, int msgFrom, object[] msgFormat, DateTime msgTime) {
				this.msgBody = msgBody;
				this.msgFrom = msgFrom;
				this.msgFormat = msgFormat;
				this.msgTime = msgTime;
			}
		}

		public class RecvUserNotifyEventArgs : EventArgs {
			public readonly int userUin;
			public readonly int userStatus;
			public readonly string userStatusDescription;
			/// <summary>
			/// DateTime.MinValue when no return time was sent.
			/// </summary>
			public readonly DateTime userStatusReturnTime;
			/// <summary>
			/// Both are 0 for DEF_GG_STATUS packets; otherwise they hold the values as BitConverter
			/// read them.
			/// </summary>
			public readonly int userRemoteIP;
			public readonly short userRemotePort;

			public RecvUserNotifyEventArgs(int userUin, int userStatus, string userStatusDescription, DateTime userStatusReturnTime, int userRemoteIP, short userRemotePort) {
				this.userUin = userUin;
				this.userStatus = userStatus;
				this.userStatusDescription = userStatusDescription;
				this.userStatusReturnTime = userStatusReturnTime;
				this.userRemoteIP = userRemoteIP;
				this.userRemotePort = userRemotePort;
			}
		}

		public class RecvPubdirReplyEventArgs : EventArgs {
			/// <summary>
			/// The reply text with every zero byte turned into '$'.
			/// </summary>
			public readonly string pubdirReply;

			public RecvPubdirReplyEventArgs(string pubdirReply) {
				this.pubdirReply = pubdirReply;
			}
		}


		public class RecvUserListReplyEventArgs : EventArgs {
			/// <summary>
			/// All received parts joined, with surrounding whitespace trimmed.
			/// </summary>
			public readonly string userListReply;

			public RecvUserListReplyEventArgs(string userListReply) {
				this.userListReply = userListReply;
			}
		}

		public class DebugMessageEventArgs : EventArgs {
			public readonly string debugMsg;

			public DebugMessageEventArgs(string debugMsg) {
				this.debugMsg = debugMsg;
			}
		}

		public class ExceptionOccuredEventArgs : EventArgs {
			public readonly Exception ex;

			public ExceptionOccuredEventArgs(Exception ex) {
				this.ex = ex; 
			}
		}

		public class RecvTokenEventArgs : EventArgs {
			public readonly string tokenId;
			public readonly System.Drawing.Image tokenJpeg;

			public RecvTokenEventArgs(string tokenId, System.Drawing.Image tokenJpeg) {
				this.tokenId = tokenId;
				this.tokenJpeg = tokenJpeg;
			}
		}

		public class RecvAccountCreateEventArgs : EventArgs {
			public readonly int newUin;

			public RecvAccountCreateEventArgs(int newUin) {
				this.newUin = newUin;
			}
		}

		public class RecvChangeAccountDataEventArgs : EventArgs {
			public readonly bool success;

			public RecvChangeAccountDataEventArgs(bool success) {
				this.success = success;
			}
		}

		public class RecvRemindPasswordEventArgs : EventArgs {
			public readonly bool success;

			public RecvRemindPasswordEventArgs(bool success) {
				this.success = success;
			}
		}

		public class RecvImageEventArgs : EventArgs {
			/// <summary>
			/// File name only; the file itself sits under ImageFilesPath.
			/// </summary>
			public readonly string path;
			public readonly uint size;
			public readonly uint crc32;

			public RecvImageEventArgs(string path, uint size, uint crc32) {
				this.path = path;
				this.size = size;
				this.crc32 = crc32;
			}
		}
		#endregion
	}
	#endregion
}
