/*
 * The "r" switch, a lazily created single instance; Launcher passes it when restarting from the
 * tray.
 */
namespace LandaNix.CommandLineParser
{
	public sealed class RestartedSwitch : CommandLineSwitch
	{
		private static RestartedSwitch singleton = null;
		public static RestartedSwitch Switch
		{
			get
			{
				if (singleton == null)
				{
					singleton = new RestartedSwitch();
				}
				return singleton;
			}
		}
		private RestartedSwitch()
			: base("r", null)
		{
		}

		public override void AddSwitchValue(string value)
		{
			// Each added value makes HasValueAdded true.
			switchValues.Add(value);
		}
	}
}
