// Stand-in for the Gadu-Gadu network, which cannot be reached from here: a small working GG
// network on 127.0.0.1, written from what GGLite.cs and GGCloneWM/*.cs send and read.
// - HTTP, reached as a proxy (http_proxy): the absolute URLs of appmsg (the server's address),
//   register (tokens, new accounts, new password and e-mail) and retr (password reminders).
// - TCP: the hub that logs users in and relays statuses, messages, pictures, contact lists and
//   the public directory.
// State is kept in memory. Token codes and sent reminders are written to the console.
// Start: mono GGServer.exe [--http-port 8080] [--gg-port 8074] [--account UIN:PASSWORD[:EMAIL]]...
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Web;

namespace GGServer {
	public class Account {
		public string Password;
		public string Email;
		public Dictionary<string, string> PublicData = new Dictionary<string, string>();
		public StringBuilder UserList = new StringBuilder();
		public List<byte[]> Pending = new List<byte[]>();

		public Account(string password, string email) {
			Password = password;
			Email = email;
		}
	}

	class Session {
		public readonly int Uin;
		public readonly TcpClient Client;
		public int Status = 0x01;
		public bool FriendsOnly;
		public string Description = "";
		public byte[] ReturnTime;
		public Dictionary<int, byte> Notify = new Dictionary<int, byte>();

		public Session(int uin, TcpClient client) {
			Uin = uin;
			Client = client;
		}

		public void Send(int type, byte[] body) {
			try {
				Server.Write(Client.GetStream(), type, body);
			}
			catch(Exception) {
				Client.Close();
			}
		}
	}

	public class Server {
		#region GG packets
		private const int GG_WELCOME = 0x01;
		private const int GG_LOGIN = 0x15;
		private const int GG_LOGIN_OK = 0x03;
		private const int GG_LOGIN_FAILED = 0x09;
		private const int GG_NEW_STATUS = 0x02;
		private const int GG_STATUS = 0x02;
		private const int GG_ADD_NOTIFY = 0x0d;
		private const int GG_REMOVE_NOTIFY = 0x0e;
		private const int GG_NOTIFY_REPLY = 0x11;
		private const int GG_SEND_MSG = 0x0b;
		private const int GG_RECV_MSG = 0x0a;
		private const int GG_DISCONNECTING = 0x0b;
		private const int GG_PUBDIR50_REQUEST = 0x14;
		private const int GG_PUBDIR50_REPLY = 0x0e;
		private const int GG_USERLIST_REQUEST = 0x16;
		private const int GG_USERLIST_REPLY = 0x10;
		private const int GG_PING = 0x08;
		private const int GG_PONG = 0x07;
		private const int NOT_AVAILABLE = 0x01;
		#endregion

		private static readonly Encoding Win = Encoding.GetEncoding(1250);
		private readonly Dictionary<int, Account> accounts = new Dictionary<int, Account>();
		private readonly Dictionary<int, Session> sessions = new Dictionary<int, Session>();
		private readonly Dictionary<string, string> tokens = new Dictionary<string, string>();
		private readonly Random random = new Random();
		private readonly TcpListener http;
		private readonly TcpListener gg;
		public TextWriter Log = Console.Out;

		public Server(int httpPort, int ggPort) {
			http = new TcpListener(IPAddress.Loopback, httpPort);
			gg = new TcpListener(IPAddress.Loopback, ggPort);
		}

		public int HttpPort {
			get { return ((IPEndPoint) http.LocalEndpoint).Port; }
		}

		public int GGPort {
			get { return ((IPEndPoint) gg.LocalEndpoint).Port; }
		}

		public void AddAccount(int uin, string password, string email) {
			lock(this) {
				accounts[uin] = new Account(password, email);
			}
		}

		public void Start() {
			http.Start();
			gg.Start();
			Accept(http, HandleHttp);
			Accept(gg, HandleGG);
		}

		public void Stop() {
			http.Stop();
			gg.Stop();
			lock(this) {
				foreach(Session s in sessions.Values)
					s.Client.Close();
			}
		}

		private static void Accept(TcpListener listener, Action<TcpClient> handle) {
			Thread accept = new Thread(delegate() {
				try {
					while(true) {
						TcpClient client = listener.AcceptTcpClient();
						Thread t = new Thread(delegate() { handle(client); });
						t.IsBackground = true;
						t.Start();
					}
				}
				catch(SocketException) {
				}
			});
			accept.IsBackground = true;
			accept.Start();
		}

		#region HTTP
		private void HandleHttp(TcpClient client) {
			try {
				NetworkStream stream = client.GetStream();
				string[] request = ReadLine(stream).Split(' ');
				int length = 0;
				for(string header = ReadLine(stream); header != ""; header = ReadLine(stream)) {
					if(header.StartsWith("Content-Length:", StringComparison.OrdinalIgnoreCase))
						length = int.Parse(header.Substring(15).Trim());
				}
				Uri uri = new Uri(request[1]);
				Dictionary<string, string> form = Form(uri.Query.TrimStart('?') + "&" + Win.GetString(Read(stream, length)));
				string contentType = "text/html";
				byte[] answer;
				lock(this) {
					switch(Path.GetFileName(uri.AbsolutePath)) {
						case "appmsg4.asp":
							// The real appmsg service names a server of the GG network, but this
							// stub always points clients at the loopback address and at this
							// process's own GG port.
							answer = Win.GetBytes("0 0 127.0.0.1:" + GGPort + " 127.0.0.1\r\n");
							break;
						case "regtoken.asp":
							string id = random.Next(100000, 999999).ToString();
							tokens[id] = random.Next(0x10000, 0xfffff).ToString("x");
							Log.WriteLine("Token " + id + ": " + tokens[id]);
							answer = Win.GetBytes("60 24 5\r\n" + id + "\r\nhttp://register.gadu-gadu.pl/appsvc/tokenpic.asp\r\n");
							break;
						case "tokenpic.asp":
							answer = TokenPicture(tokens[Get(form, "tokenid")]);
							contentType = "image/png";
							break;
						case "fmregister3.asp":
							answer = Win.GetBytes(Register(form));
							break;
						case "fmsendpwd3.asp":
							answer = Win.GetBytes(RemindPassword(form));
							break;
						default:
							answer = Win.GetBytes("error");
							break;
					}
				}
				byte[] head = Encoding.ASCII.GetBytes("HTTP/1.0 200 OK\r\nContent-Type: " + contentType + "\r\nContent-Length: " + answer.Length + "\r\nConnection: close\r\n\r\n");
				stream.Write(head, 0, head.Length);
				stream.Write(answer, 0, answer.Length);
			}
			catch(Exception e) {
				Log.WriteLine("HTTP: " + e.Message);
			}
			finally {
				client.Close();
			}
		}

		private static byte[] TokenPicture(string code) {
			using(Bitmap bitmap = new Bitmap(60, 24))
			using(Graphics g = Graphics.FromImage(bitmap))
			using(Font font = new Font(FontFamily.GenericMonospace, 12)) {
				g.Clear(Color.White);
				g.DrawString(code, font, Brushes.Black, 2, 2);
				MemoryStream ms = new MemoryStream();
				bitmap.Save(ms, ImageFormat.Png);
				return ms.ToArray();
			}
		}

		private bool TokenAndHashOk(Dictionary<string, string> form, params string[] hashed) {
			string code;
			return tokens.TryGetValue(Get(form, "tokenid"), out code)
				&& code.Equals(Get(form, "tokenval"), StringComparison.OrdinalIgnoreCase)
				&& Get(form, "code") == HttpHash(hashed).ToString();
		}

		private string Register(Dictionary<string, string> form) {
			string password = Get(form, "pwd");
			string email = Get(form, "email");
			if(password == "" || !TokenAndHashOk(form, email, password))
				return "error";
			int uin;
			if(form.ContainsKey("fmnumber")) {
				Account account;
				if(!int.TryParse(form["fmnumber"], out uin) || !accounts.TryGetValue(uin, out account) || account.Password != Get(form, "fmpwd"))
					return "error";
				account.Password = password;
				account.Email = email;
				Log.WriteLine("Account " + uin + ": new password and e-mail " + email);
			}
			else {
				// New accounts get the lowest free number from 1000 up, whereas the real
				// registration service hands out numbers of its own.
				for(uin = 1000; accounts.ContainsKey(uin); uin++) {
				}
				accounts[uin] = new Account(password, email);
				Log.WriteLine("Account " + uin + " created for " + email);
			}
			return "reg_success:" + uin;
		}

		private string RemindPassword(Dictionary<string, string> form) {
			int uin;
			Account account;
			string email = Get(form, "email");
			if(!int.TryParse(Get(form, "userid"), out uin) || !accounts.TryGetValue(uin, out account) || account.Email != email || !TokenAndHashOk(form, uin.ToString(), email))
				return "error";
			Log.WriteLine("Password of " + uin + " sent to " + email);
			return "pwdsend_success";
		}

		private static Dictionary<string, string> Form(string data) {
			Dictionary<string, string> form = new Dictionary<string, string>();
			foreach(string pair in data.Split('&')) {
				int i = pair.IndexOf('=');
				if(i > 0)
					form[pair.Substring(0, i)] = HttpUtility.UrlDecode(pair.Substring(i + 1), Win);
			}
			return form;
		}

		private static string Get(Dictionary<string, string> form, string key) {
			string value;
			return form.TryGetValue(key, out value) ? value : "";
		}

		private static uint HttpHash(string[] values) {
			int b = -1;
			foreach(string value in values) {
				foreach(byte c in Win.GetBytes(value)) {
					uint a = ((uint) b ^ c) + ((uint) c << 8);
					b = (int) ((a >> 24) | (a << 8));
				}
			}
			return (uint) (b < 0 ? -b : b);
		}

		private static string ReadLine(Stream stream) {
			StringBuilder line = new StringBuilder();
			for(int c = stream.ReadByte(); c != '\n'; c = stream.ReadByte()) {
				if(c < 0)
					throw new EndOfStreamException();
				if(c != '\r')
					line.Append((char) c);
			}
			return line.ToString();
		}
		#endregion

		#region GG
		private void HandleGG(TcpClient client) {
			NetworkStream stream = client.GetStream();
			Session me = null;
			try {
				int seed = random.Next();
				Write(stream, GG_WELCOME, BitConverter.GetBytes(seed));
				int type;
				byte[] p = ReadPacket(stream, out type);
				int uin = BitConverter.ToInt32(p, 0);
				Account account;
				lock(this) {
					if(type != GG_LOGIN || !accounts.TryGetValue(uin, out account) || LoginHash(account.Password, seed) != BitConverter.ToInt32(p, 4)) {
						Log.WriteLine("Login of " + uin + " failed");
						Write(stream, GG_LOGIN_FAILED, new byte[0]);
						return;
					}
					Session old;
					if(sessions.TryGetValue(uin, out old)) {
						old.Send(GG_DISCONNECTING, new byte[0]);
						old.Client.Close();
					}
					me = new Session(uin, client);
					sessions[uin] = me;
					me.Send(GG_LOGIN_OK, new byte[0]);
					foreach(byte[] message in account.Pending)
						me.Send(GG_RECV_MSG, message);
					account.Pending.Clear();
					SetStatus(me, BitConverter.ToInt32(p, 8), p, 31);
				}
				while(true) {
					p = ReadPacket(stream, out type);
					lock(this) {
						Handle(me, account, type, p);
					}
				}
			}
			catch(Exception) {
			}
			finally {
				lock(this) {
					if(me != null && sessions[me.Uin] == me) {
						sessions.Remove(me.Uin);
						me.Status = NOT_AVAILABLE;
						Broadcast(me);
					}
				}
				client.Close();
			}
		}

		private void Handle(Session me, Account account, int type, byte[] p) {
			switch(type) {
				case GG_ADD_NOTIFY:
				case GG_REMOVE_NOTIFY:
					int uin = BitConverter.ToInt32(p, 0);
					if(type == GG_ADD_NOTIFY)
						me.Notify[uin] = p[4];
					else
						me.Notify.Remove(uin);
					Session other;
					if(sessions.TryGetValue(uin, out other)) {
						if(type == GG_ADD_NOTIFY && SeenStatus(other, me.Uin) != NOT_AVAILABLE)
							me.Send(GG_NOTIFY_REPLY, NotifyReply(other, me.Uin));
						if(other.Notify.ContainsKey(me.Uin))
							other.Send(GG_STATUS, StatusPacket(me, other.Uin));
					}
					break;
				case GG_NEW_STATUS:
					SetStatus(me, BitConverter.ToInt32(p, 0), p, 4);
					break;
				case GG_SEND_MSG:
					int recipient = BitConverter.ToInt32(p, 0);
					byte[] message = new byte[p.Length + 4];
					BitConverter.GetBytes(me.Uin).CopyTo(message, 0);
					Array.Copy(p, 4, message, 4, 4);
					BitConverter.GetBytes((int) (DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalSeconds).CopyTo(message, 8);
					Array.Copy(p, 8, message, 12, p.Length - 8);
					Session to;
					if(sessions.TryGetValue(recipient, out to))
						to.Send(GG_RECV_MSG, message);
					else if(accounts.ContainsKey(recipient))
						accounts[recipient].Pending.Add(message);
					break;
				case GG_USERLIST_REQUEST:
					if(p[0] == 0x00)
						account.UserList.Length = 0;
					if(p[0] <= 0x01) {
						account.UserList.Append(Win.GetString(p, 1, p.Length - 1));
						me.Send(GG_USERLIST_REPLY, new byte[] { (byte) (p[0] * 2) });
					}
					else {
						string list = account.UserList.ToString();
						int at = 0;
						for(; list.Length - at > 2000; at += 2000)
							me.Send(GG_USERLIST_REPLY, Join(new byte[] { 0x04 }, Win.GetBytes(list.Substring(at, 2000))));
						me.Send(GG_USERLIST_REPLY, Join(new byte[] { 0x06 }, Win.GetBytes(list.Substring(at))));
					}
					break;
				case GG_PUBDIR50_REQUEST:
					me.Send(GG_PUBDIR50_REPLY, PublicDir(me, account, p));
					break;
				case GG_PING:
					me.Send(GG_PONG, new byte[0]);
					break;
			}
		}

		private void SetStatus(Session me, int status, byte[] p, int at) {
			me.Status = status & 0xff;
			me.FriendsOnly = (status & 0x8000) != 0;
			int end = Array.IndexOf(p, (byte) 0, at);
			if(end < 0)
				end = p.Length;
			me.Description = Win.GetString(p, at, end - at);
			me.ReturnTime = p.Length >= end + 5 ? new byte[] { p[end + 1], p[end + 2], p[end + 3], p[end + 4] } : null;
			Broadcast(me);
		}

		private void Broadcast(Session me) {
			foreach(Session other in sessions.Values) {
				if(other != me && other.Notify.ContainsKey(me.Uin))
					other.Send(GG_STATUS, StatusPacket(me, other.Uin));
			}
		}

		/// <summary>
		/// Status of a user as another one sees it: invisible, friends only and blocked show unavailable
		/// </summary>
		private static int SeenStatus(Session user, int watcher) {
			byte type;
			user.Notify.TryGetValue(watcher, out type);
			if(user.Status == 0x14 || user.Status == 0x16 || (type & 0x04) != 0 || (user.FriendsOnly && (type & 0x02) == 0))
				return NOT_AVAILABLE;
			return user.Status;
		}

		private static byte[] Description(Session user, int status) {
			if(status != 0x04 && status != 0x05 && status != 0x15)
				return new byte[0];
			return Join(Win.GetBytes(user.Description), new byte[1], user.ReturnTime ?? new byte[0]);
		}

		private static byte[] StatusPacket(Session user, int watcher) {
			int status = SeenStatus(user, watcher);
			return Join(BitConverter.GetBytes(user.Uin), BitConverter.GetBytes(status), Description(user, status));
		}

		private static byte[] NotifyReply(Session user, int watcher) {
			int status = SeenStatus(user, watcher);
			byte[] description = Description(user, status);
			return Join(BitConverter.GetBytes(user.Uin), new byte[] { (byte) status, 0, 0, 0, 0, 0, 0, 0x27, 255, 0 },
				description.Length > 0 ? new byte[] { (byte) Win.GetByteCount(user.Description) } : new byte[0], description);
		}

		private byte[] PublicDir(Session me, Account account, byte[] p) {
			string[] fields = Win.GetString(p, 5, p.Length - 5).Split('\0');
			byte type = p[0];
			StringBuilder reply = new StringBuilder();
			if(type == 0x01) {
				for(int i = 0; i + 1 < fields.Length; i += 2)
					account.PublicData[fields[i]] = fields[i + 1];
			}
			else if(type == 0x02) {
				Entry(reply, me.Uin, account, me.Uin);
			}
			else {
				foreach(KeyValuePair<int, Account> found in accounts) {
					if(Matches(found.Key, found.Value, fields, me.Uin))
						Entry(reply, found.Key, found.Value, me.Uin);
				}
				type = 0x05;
			}
			return Join(new byte[] { type }, BitConverter.GetBytes(BitConverter.ToInt32(p, 1)), Win.GetBytes(reply.ToString()));
		}

		private bool Matches(int uin, Account account, string[] fields, int watcher) {
			for(int i = 0; i + 1 < fields.Length; i += 2) {
				string value;
				switch(fields[i]) {
					case "FmNumber":
						if(fields[i + 1] != uin.ToString())
							return false;
						break;
					case "fmstart":
						if(uin < int.Parse(fields[i + 1]))
							return false;
						break;
					case "ActiveOnly":
						if(Status(uin, watcher) == NOT_AVAILABLE)
							return false;
						break;
					default:
						if(!account.PublicData.TryGetValue(fields[i], out value) || !value.Equals(fields[i + 1], StringComparison.OrdinalIgnoreCase))
							return false;
						break;
				}
			}
			return true;
		}

		private int Status(int uin, int watcher) {
			Session session;
			return sessions.TryGetValue(uin, out session) ? SeenStatus(session, watcher) : NOT_AVAILABLE;
		}

		private void Entry(StringBuilder reply, int uin, Account account, int watcher) {
			if(reply.Length > 0)
				reply.Append('\0');
			reply.Append("FmNumber\0" + uin + "\0FmStatus\0" + Status(uin, watcher) + "\0");
			foreach(KeyValuePair<string, string> field in account.PublicData)
				reply.Append(field.Key + "\0" + field.Value + "\0");
		}

		private static int LoginHash(string password, int seed) {
			uint hash = (uint) seed;
			uint v = 0;
			foreach(byte c in Win.GetBytes(password)) {
				v = (v & 0xffffff00) | c;
				hash ^= v;
				hash += v;
				v <<= 8;
				hash ^= v;
				v <<= 8;
				hash -= v;
				v <<= 8;
				hash ^= v;
				int r = (int) (hash & 0x1f);
				hash = (hash << r) | (hash >> (32 - r));
			}
			return (int) hash;
		}

		private static byte[] ReadPacket(Stream stream, out int type) {
			byte[] header = Read(stream, 8);
			type = BitConverter.ToInt32(header, 0);
			return Read(stream, BitConverter.ToInt32(header, 4));
		}

		internal static void Write(Stream stream, int type, byte[] body) {
			byte[] packet = Join(BitConverter.GetBytes(type), BitConverter.GetBytes(body.Length), body);
			lock(stream) {
				stream.Write(packet, 0, packet.Length);
			}
		}
		#endregion

		private static byte[] Read(Stream stream, int length) {
			byte[] data = new byte[length];
			for(int read = 0; read < length; ) {
				int n = stream.Read(data, read, length - read);
				if(n <= 0)
					throw new EndOfStreamException();
				read += n;
			}
			return data;
		}

		private static byte[] Join(params byte[][] parts) {
			MemoryStream ms = new MemoryStream();
			foreach(byte[] part in parts)
				ms.Write(part, 0, part.Length);
			return ms.ToArray();
		}

		public static void Main(string[] args) {
			int httpPort = 8080;
			int ggPort = 8074;
			List<string> accounts = new List<string>();
			for(int i = 0; i + 1 < args.Length; i += 2) {
				if(args[i] == "--http-port")
					httpPort = int.Parse(args[i + 1]);
				else if(args[i] == "--gg-port")
					ggPort = int.Parse(args[i + 1]);
				else if(args[i] == "--account")
					accounts.Add(args[i + 1]);
			}
			Server server = new Server(httpPort, ggPort);
			foreach(string account in accounts) {
				string[] a = (account + "::").Split(':');
				server.AddAccount(int.Parse(a[0]), a[1], a[2]);
			}
			server.Start();
			Console.WriteLine("GGServer: HTTP proxy on 127.0.0.1:" + server.HttpPort + ", GG on 127.0.0.1:" + server.GGPort);
			Thread.Sleep(Timeout.Infinite);
		}
	}
}
