/*
 * Provides the single shared "u" command-line switch; its instance is made on first access through
 * Switch.
 */
namespace LandaNix.CommandLineParser
{
	public sealed class UpdatedSwitch : CommandLineSwitch
	{
		private static UpdatedSwitch singleton = null;
		public static UpdatedSwitch Switch
		{
			get
			{
				if (singleton == null)
				{
					singleton = new UpdatedSwitch();
				}
				return singleton;
			}
		}
		/// <summary>
		/// Private so that Switch alone creates instances.
		/// </summary>
		private UpdatedSwitch()
			: base("u", null)
		{
		}

		public override void AddSwitchValue(string value)
		{
			switchValues.Add(value);
		}
	}
}
