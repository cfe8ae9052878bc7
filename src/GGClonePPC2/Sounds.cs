using System.Runtime.InteropServices;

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

	/// <summary>
	/// Plays the sounds embedded in CE OS.
	/// </summary>
	public sealed class Sound
	{
		/// MB_ codes of SystemSound's values
		private static readonly uint[] codes = { 0x40, 0x00, 0x30, 0x10, 0x20 };

		/// <summary>
		/// The codes are indexed by the enum's ordinal, so they must stay in SystemSound's
		/// declaration order; a value outside the enum throws IndexOutOfRangeException.
		/// </summary>
		[DllImport("coredll.dll")]
		private static extern int MessageBeep(uint type);

		public static void Play(SystemSound sound)
		{
			MessageBeep(codes[(int) sound]);
		}

		/// <summary>
		/// Sounds a received message as the SoundNotify setting says.
		/// </summary>
		public static void Notify(AppSettings.SoundNotifyEnum soundNotify, bool newTalk)
		{
			// Every message sounds under snEveryMessage, but under snNewTalk only the first one of
			// a talk does; a new talk gets Asterisk, any other message Beep.
			if (soundNotify == AppSettings.SoundNotifyEnum.snEveryMessage || (newTalk && soundNotify == AppSettings.SoundNotifyEnum.snNewTalk))
			{
				Play(newTalk ? SystemSound.Asterisk : SystemSound.Beep);
			}
		}
	}
}
