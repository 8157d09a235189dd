namespace LandaNix
{
	/// <summary>
	/// Version of the current OS.
	/// </summary>
	public enum OSVersion
	{
		Unknown,
		PreWinXP,
		WinXP,
		Win2003,
		WinVista,
		Win7,
		Win8,
		/// <summary>
		/// Versions after the Windows 8 release. Windows 8.1, 10 etc.
		/// </summary>
		PostWin8
	}
}
