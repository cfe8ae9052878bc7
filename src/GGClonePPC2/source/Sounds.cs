namespace GGClonePPC2
{
	/// <summary>
	/// Sounds embedded in CE OS.
	/// </summary>
	public enum SystemSound
	{
		/// <summary>
		/// MB_ICONASTERISK
		/// </summary>
		Asterisk,
		/// <summary>
		/// MB_OK
		/// </summary>
		Beep,
		/// <summary>
		/// MB_ICONEXCLAMATION
		/// </summary>
		Exclamation,
		/// <summary>
		/// MB_ICONHAND
		/// </summary>
		Hand,
		/// <summary>
		/// MB_ICONQUESTION
		/// </summary>
		Question
	}
}
