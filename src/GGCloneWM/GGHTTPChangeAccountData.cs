/*
 * Sends a request to change an account's password and email. The form body holds the current login
 * and password taken from gglite, the new password and email URL-encoded, a code from HttpHashCode
 * over the new email and password, and a token id and value obtained earlier. The body is encoded
 * with WinEncoding and POSTed. The whole reply is read, and success is judged only by whether it
 * contains "reg_success". That flag goes to gglite.OnRecvChangeAccountData, while any exception
 * goes to gglite.ReportException and no event is raised.
 */
using System;
using System.IO;
using System.Text;
using System.Net;

namespace GGdotNet
{
	/// <summary>
	/// Changes account data (password and email)
	/// </summary>
	internal class HTTPChangeAccountData: HTTPServices
	{
		private readonly string password;
		private readonly string email;
		private readonly string tokenId;
		private readonly string tokenVal;

		#region Constructor
		/// <summary>
		/// Changes account data (password and email)
		/// </summary>
		/// <param name="gglite"></param>
		/// <param name="password"></param>
		/// <param name="email"></param>
		/// <param name="tokenId"></param>
		/// <param name="tokenVal"></param>
		internal HTTPChangeAccountData(GGLite gglite, string password, string email, string tokenId, string tokenVal) : base(gglite)
		{
			this.password = password;
			this.email = email;
			this.tokenId = tokenId;
			this.tokenVal = tokenVal;
		}
		#endregion
	
		#region Connection and methods
		/// <summary>
		/// Performs appropirate changes
		/// </summary>
		internal void PerformGGChangeAccountData()
		{
			try
			{
				#region Individual GG post requests
				// The values reach HttpHashCode in this order, email first and then the new
				// password.
				string[] codeValues = new string[]{this.email, this.password}; 
				string data = "fmnumber=" +  gglite.Login
					+ "&fmpwd=" + UrlEncode(gglite.Password)
					+ "&pwd=" + UrlEncode(this.password)
					+ "&email=" + UrlEncode(this.email)
					+ "&code=" + HttpHashCode(codeValues) 
					+ "&tokenid=" + this.tokenId
					+ "&tokenval=" + this.tokenVal;

				// The same WinEncoding is used for these body bytes and for reading the reply.
				byte[] postData = WinEncoding.GetBytes(data);

				/// sends request
				HttpWebRequest firstRequest = (HttpWebRequest)WebRequest.Create("http://register.gadu-gadu.pl/appsvc/fmregister3.asp");
				firstRequest.Timeout = 10000;
				firstRequest.ProtocolVersion = HttpVersion.Version10;
				firstRequest.ContentType="application/x-www-form-urlencoded";
				firstRequest.Method="POST";
				// The length is the byte count after encoding, not the character count of data.
				firstRequest.ContentLength = postData.Length;

				using(Stream userStream = firstRequest.GetRequestStream())
					userStream.Write(postData, 0, postData.Length);

				string resultingHTML;
				/// reads response
				HttpWebResponse myHttpWebResponse = (HttpWebResponse)firstRequest.GetResponse();
				try
				{
					Stream responseStream = myHttpWebResponse.GetResponseStream();
					using (StreamReader readStream = new StreamReader (responseStream, WinEncoding))
					{
						resultingHTML = readStream.ReadToEnd();
					}
				}
				finally
				{
					myHttpWebResponse.Close();
				}
				#endregion

				// IndexOf from 0 searches the whole reply, so any reply without the marker, such
				// as an error page, gives false.
				GGLite.RecvChangeAccountDataEventArgs recvChangeAccountData = new GGLite.RecvChangeAccountDataEventArgs(resultingHTML.IndexOf("reg_success",0) != -1);
				gglite.OnRecvChangeAccountData(recvChangeAccountData);
			}
			catch(Exception e)
			{
				gglite.ReportException(e);
			}
		}
		#endregion
	}
}
