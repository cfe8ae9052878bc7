using System;
using System.IO;
using System.Text;
using System.Net;
using System.Text.RegularExpressions;

namespace GGdotNet
{
	/// <summary>
	/// Creates a new account
	/// </summary>
	internal class HTTPCreateNewAccount: HTTPServices
	{
		private readonly string password;
		private readonly string email;
		private readonly string tokenId;
		private readonly string tokenVal;

		#region Constructor
		/// <summary>
		/// Creates a new account
		/// </summary>
		/// <param name="gglite"></param>
		/// <param name="password"></param>
		/// <param name="email"></param>
		/// <param name="tokenId"></param>
		/// <param name="tokenVal"></param>
		internal HTTPCreateNewAccount(GGLite gglite, string password, string email, string tokenId, string tokenVal) : base(gglite)
		{
			this.password = password;
			this.email = email;
			this.tokenId = tokenId;
			this.tokenVal = tokenVal;
		}
		#endregion
	
		#region Connection and methods
		/// <summary>
		/// Creates a new account
		/// </summary>
		internal void PerformGGCreateNewAccount()
		{
			try
			{
				#region Individual GG post requests
				string[] codeValues = new string[]{this.email, this.password}; 
				string data = "pwd=" + UrlEncode(this.password)
					+ "&email=" + UrlEncode(this.email)
					+ "&code=" + HttpHashCode(codeValues) 
					+ "&tokenid=" + this.tokenId
					+ "&tokenval=" + this.tokenVal;

				byte[] postData = WinEncoding.GetBytes(data);

				/// sends request
				HttpWebRequest firstRequest = (HttpWebRequest)WebRequest.Create("http://register.gadu-gadu.pl/appsvc/fmregister3.asp");
				firstRequest.Timeout = 10000;
				firstRequest.ProtocolVersion = HttpVersion.Version10;
				firstRequest.ContentType="application/x-www-form-urlencoded";
				firstRequest.Method="POST";
				firstRequest.ContentLength = postData.Length;
				firstRequest.UserAgent="Mozilla/4.7 [eng] (Win98; I)";
				firstRequest.Accept="*/*";
				firstRequest.Headers.Add("Pragma", "no-cache");
				// With keep-alive off, the connection is closed after this single request.
				firstRequest.KeepAlive = false;

				using(Stream userStream = firstRequest.GetRequestStream())
					userStream.Write(postData, 0, postData.Length);

				// -1 stands for "no number found", and the event is still raised with it.
				int login = -1;
				/// reads response
				HttpWebResponse myHttpWebResponse = (HttpWebResponse)firstRequest.GetResponse();
				try
				{
					Stream responseStream = myHttpWebResponse.GetResponseStream();
					using (StreamReader readStream = new StreamReader (responseStream, WinEncoding))
					{
						string resultingHTML = readStream.ReadToEnd();
						// For example, a reply containing "reg_success:1234567" captures
						// "1234567". The trailing \.* matches zero or more dots, so it never
						// narrows the match.
						Regex  regexNumberGet = new Regex("reg_success\\:(?<value>\\d+)\\.*");
						Match regexMatch = regexNumberGet.Match(resultingHTML);
						if(regexMatch.Success)
						{
							Group newGroup = regexMatch.Groups["value"];
							// The \d+ pattern guarantees only digits reach here, but a number too
							// large for int makes int.Parse throw OverflowException. That
							// exception is caught below and reported, so no event is raised.
							login = int.Parse(newGroup.Value);
						}
					}
				}
					/// don't forget to close stream
				finally
				{
					myHttpWebResponse.Close();
				}
				#endregion

				GGLite.RecvAccountCreateEventArgs recvAccountCreate = new GGLite.RecvAccountCreateEventArgs(login);
				gglite.OnRecvAccountCreate(recvAccountCreate);
			}
			catch(Exception e)
			{
				gglite.ReportException(e);
			}
		}
		#endregion
	}
}
