/*
 * Provides the single shared "ucd" command-line switch, which keeps each value given to it.
 */
namespace LandaNix.CommandLineParser
{
	public sealed class UpdateCacheDirSwitch : CommandLineSwitch
	{
		private static UpdateCacheDirSwitch singleton = null;
		public static UpdateCacheDirSwitch Switch
		{
			get
			{
				// Built on first read; later reads return the same object.
				if (singleton == null)
				{
					singleton = new UpdateCacheDirSwitch();
				}
				return singleton;
			}
		}

		private UpdateCacheDirSwitch()
			: base("ucd", null)
		{
		}

		public override void AddSwitchValue(string value)
		{
			switchValues.Add(value);
		}
	}
}
