/*
 * The "l" switch, a lazily created single instance that records every value the parser adds.
 */
namespace LandaNix.CommandLineParser
{
	public sealed class LoggedSwitch : CommandLineSwitch
	{
		private static LoggedSwitch singleton = null;
		public static LoggedSwitch Switch
		{
			get
			{
				if (singleton == null)
				{
					singleton = new LoggedSwitch();
				}
				return singleton;
			}
		}
		/// <summary>
		/// Private, so Switch is the only instance.
		/// </summary>
		private LoggedSwitch()
			: base("l", null)
		{
		}

		public override void AddSwitchValue(string value)
		{
			switchValues.Add(value);
		}
	}
}
