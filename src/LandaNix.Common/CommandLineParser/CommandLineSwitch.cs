/*
 * Base for command-line switches that collect values; a switch counts as given once any value was
 * added.
 */
using System.Collections.Generic;

namespace LandaNix.CommandLineParser
{
	/// <summary>
	/// 命令行开关的基类。名称以小写保存，CommandLineParser 按小写名称查找开关。
	/// </summary>
	public abstract class CommandLineSwitch
	{
		protected List<string> switchValues = new List<string>();

		protected CommandLineSwitch(string name, string description)
		{
			// Lowercased so lookups by lowercase name match, e.g. "L" becomes "l".
			this.Name = name.ToLowerInvariant();
		}

		public string Name { get; private set; }

		public bool HasValueAdded
		{
			get { return this.switchValues.Count > 0; }
		}

		public abstract void AddSwitchValue(string value);
	}
}
