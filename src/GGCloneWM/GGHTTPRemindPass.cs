/*
 * Asks the service to send a password reminder. A POST body is built from the user id and email, a
 * code from HttpHashCode over the id's decimal text and the email, and the token id and value,
 * then sent to the reminder endpoint. Success is judged by whether the whole reply contains
 * "pwdsend_success". The flag goes to gglite.OnRecvRemindPassword, and any exception goes to
 * gglite.ReportException with no event raised.
 */
using System;
using System.IO;
using System.Net;
using System.Text;

namespace GGdotNet
{
	/// <summary>
	/// Requests a password reminder sent to the account's email
	/// </summary>
	internal class HTTPRemindPassword: HTTPServices
	{
		private readonly int uid;
		private readonly string email;
		private readonly string tokenId;
		private readonly string tokenVal;

		#region Constructor
		/// <summary>
		/// Requests a password reminder sent to the account's email
		/// </summary>
		/// <param name="gglite"></param>
		/// <param name="uid"></param>
		/// <param name="email"></param>
		/// <param name="tokenId"></param>
		/// <param name="tokenVal"></param>
		internal HTTPRemindPassword(GGLite gglite, int uid, string email, string tokenId, string tokenVal) : base(gglite)
		{
			this.uid = uid;
			this.email = email;
			this.tokenId = tokenId;
			this.tokenVal = tokenVal;
		}
		#endregion
	
		#region Connection and methods
		/// <summary>
		/// Sends the password reminder request
		/// </summary>
		internal void PerformGGRemindPassword()
		{
			try
			{
				#region Individual GG post requests
				// Here the id comes first and the email second, the reverse of the email-first
				// order used by the account requests.
				string[] codeValues = new string[]{this.uid.ToString(), this.email}; 
				// Concatenating uid yields the same decimal text as the ToString passed to the
				// hash above.
				string data = "userid=" +  uid
					+ "&email=" + UrlEncode(this.email)
					+ "&code=" + HttpHashCode(codeValues) 
					+ "&tokenid=" + this.tokenId
					+ "&tokenval=" + this.tokenVal;

				// The length set below comes from these encoded bytes, so it matches what is
				// written to the request stream.
				byte[] postData = WinEncoding.GetBytes(data);

				/// sends request
				HttpWebRequest firstRequest = (HttpWebRequest)WebRequest.Create("http://retr.gadu-gadu.pl/appsvc/fmsendpwd3.asp");
				firstRequest.Timeout = 10000;
				firstRequest.ProtocolVersion = HttpVersion.Version10;
				firstRequest.ContentType="application/x-www-form-urlencoded";
				firstRequest.Method="POST";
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

				// Any reply without the marker, such as an error page, is reported as false.
				GGLite.RecvRemindPasswordEventArgs recvRemindPassword = new GGLite.RecvRemindPasswordEventArgs(resultingHTML.IndexOf("pwdsend_success",0) != -1);
				gglite.OnRecvRemindPassword(recvRemindPassword);
			}
			catch(Exception e)
			{
				gglite.ReportException(e);
			}
		}
		#endregion
	}
}
