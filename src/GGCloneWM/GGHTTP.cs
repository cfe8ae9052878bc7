/*
 * Fetches a token in two HTTP steps: a bodyless POST whose reply lines give a token id and an
 * image address, then a GET of that address with the id attached, decoded into a Bitmap. The id
 * and bitmap go to gglite.OnRecvToken. An exception from either step goes to
 * gglite.ReportException instead, so no event is raised. Both responses are closed in finally
 * blocks even when reading fails.
 */
using System;
using System.Net;
using System.IO;
using System.Drawing;

namespace GGdotNet
{
	/// <summary>
	/// Generates identification number
	/// </summary>
	internal class HTTPGenerateToken: HTTPServices
	{
		#region Constructor
		internal HTTPGenerateToken(GGLite gglite) : base(gglite) {}
		#endregion

		#region Connection and methods
		/// <summary>
		/// Performs connection
		/// </summary>
		internal void PerformGGGenerateToken()
		{
			try
			{
				#region Main communication
				HttpWebRequest tokenRequest;

				/// sends request
				tokenRequest = (HttpWebRequest)WebRequest.Create("http://register.gadu-gadu.pl/appsvc/regtoken.asp");
				tokenRequest.Timeout = 10000;
				tokenRequest.ProtocolVersion = HttpVersion.Version10;
				tokenRequest.ContentType="application/x-www-form-urlencoded";
				tokenRequest.Method="POST";
				// The POST carries no body, so the length is zero and GetRequestStream is never
				// called.
				tokenRequest.ContentLength = 0;

				/// gets response
				HttpWebResponse myHttpWebResponse = (HttpWebResponse)tokenRequest.GetResponse();

				string tokenid, token;
				try
				{
					Stream responseStream = myHttpWebResponse.GetResponseStream();
					using (StreamReader readStream = new StreamReader (responseStream))
					{
						// The first line of the reply is read and discarded; the id and the image
						// address are the second and third lines.
						readStream.ReadLine();
						/// identification number
						tokenid = readStream.ReadLine();
						/// address of the token image
						token = readStream.ReadLine();
					}
				}
					/// don't forget to close stream
				finally
				{
					myHttpWebResponse.Close();
				}
				#endregion

				#region Token image download
				// The id is appended as a query parameter; for example, address "X" and id "42"
				// give "X?tokenid=42".
				tokenRequest = (HttpWebRequest) WebRequest.Create(token + "?tokenid=" + tokenid);
				tokenRequest.Timeout = 10000;
				tokenRequest.ProtocolVersion = HttpVersion.Version11;
				tokenRequest.ContentType="application/x-www-form-urlencoded";
				tokenRequest.Method="GET";
				tokenRequest.Accept = "image/*";

				myHttpWebResponse = (HttpWebResponse)tokenRequest.GetResponse();
				GGLite.RecvTokenEventArgs recvToken = null;
				try
				{
					using(Stream stream = myHttpWebResponse.GetResponseStream())
						recvToken = new GGLite.RecvTokenEventArgs(tokenid, new Bitmap(stream));
				}
				finally
				{
					myHttpWebResponse.Close();
				}
				// The event is raised only after the image response has been closed.
				gglite.OnRecvToken(recvToken);
				#endregion
			}
			catch(Exception e)
			{
				gglite.ReportException(e);
			}
		}
		#endregion
	}
}
