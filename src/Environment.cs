namespace GGdotNet {
	/// <summary>
	/// The line ending of the GG protocol texts
	/// </summary>
	internal sealed class Environment {
		public const string NewLine = "\r\n";
	}
}
