/*
 * Provides the single shared "d" command-line switch, storing its values unchecked and
 * unconverted.
 */
namespace LandaNix.CommandLineParser
{
	public sealed class UpdateDataSwitch : CommandLineSwitch
	{
		private static UpdateDataSwitch singleton = null;
		public static UpdateDataSwitch Switch
		{
			get
			{
				if (singleton == null)
				{
					singleton = new UpdateDataSwitch();
				}
				return singleton;
			}
		}
		private UpdateDataSwitch()
			: base("d", null)
		{
		}

		/// <summary>
		/// Appends the raw value to the inherited switchValues collection.
		/// </summary>
		public override void AddSwitchValue(string value)
		{
			switchValues.Add(value);
		}
	}
}
