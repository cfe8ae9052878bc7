using System;
using System.Text;
using System.Web;

namespace GGdotNet {
	/// <summary>
	/// Base of the GG account services over HTTP
	/// </summary>
	internal abstract class HTTPServices {
		protected readonly GGLite gglite;

		#region Constructor
		internal HTTPServices(GGLite gglite) {
			this.gglite = gglite;
		}
		#endregion

		#region Methods
		protected static Encoding WinEncoding {
			get { return GGLite.WinEncoding; }
		}

		/// <summary>
		/// GG registration hash of the given strings
		/// </summary>
		protected static uint HttpHashCode(string[] values) {
			// The hash starts from all ones and runs over the Windows-encoded bytes of every
			// string in turn, so both the argument order and the encoding change the result.
			int b = -1;
			foreach(string value in values) {
				foreach(byte c in WinEncoding.GetBytes(value)) {
					uint a = ((uint) b ^ c) + ((uint) c << 8);
					b = (int) ((a >> 24) | (a << 8));
				}
			}
			return (uint) (b < 0 ? -b : b);
		}

		/// <summary>
		/// The value as a field of a form
		/// </summary>
		protected static string UrlEncode(string value) {
			return HttpUtility.UrlEncode(value, WinEncoding);
		}
		#endregion
	}
}
