/*
 * Splits command-line arguments into switch names and values, then hands each value to the
 * matching registered switch. ParseArgumentsIntoSwitches loops over the arguments and
 * ParseArgument splits each one. Names are lower-cased with the invariant culture before lookup,
 * and arguments naming no registered switch are skipped silently.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
namespace LandaNix.CommandLineParser
{
    public static class CommandLineParser
    {
        public static void ParseArgumentsIntoSwitches(string[] cmd, SortedDictionary<string, CommandLineSwitch> switches)
        {
            for (int i = 0; i < cmd.Length; ++i)
            {
                string switchName;
                string switchValue;
                ParseArgument(cmd[i], out switchName, out switchValue);
                string switchNameKey = switchName.ToLowerInvariant();
                // Plain arguments come back with an empty name, so they reach a switch only
                // through an empty-string key.
                if (switches.ContainsKey(switchNameKey))
                {
                    switches[switchNameKey].AddSwitchValue(switchValue);
                }
            }
        }

        internal static void ParseArgument(string argument, out string switchName, out string switchValue)
        {
            // The empty string or anything not starting with '/' or '-' is a bare value.
            if (argument.Length == 0 || ('/' != argument[0] && '-' != argument[0]))
            {
                switchName = String.Empty;
                switchValue = argument;
                return;
            }

            if (1 == argument.Length)
            {
                throw new ApplicationException(string.Format(CultureInfo.CurrentCulture, "SwitchIsMissing", argument));
            }

            argument = argument.Substring(1);

            // Only the first ':' or '=' splits, so "/out:a=b" gives name "out" and value "a=b".
            int iDelimiter = argument.IndexOfAny(new char[] { ':', '=' });
            if (0 == iDelimiter)
            {
                throw new ApplicationException("DelimiterMayNotStartSwitch");
            }

            if (-1 != iDelimiter)
            {
                switchValue = argument.Substring(iDelimiter + 1);
                switchName = argument.Substring(0, iDelimiter);
            }
            else
            {
                // "/v+" gives name "v" and value "+", while "/+" stays a switch named "+".
                if (argument.Length > 1)
                {
                    if (argument.EndsWith("+", StringComparison.Ordinal) ||
                        argument.EndsWith("-", StringComparison.Ordinal))
                    {
                        switchName = argument.Substring(0, argument.Length - 1);
                        switchValue = argument.Substring(argument.Length - 1);
                        return;
                    }
                }

                switchName = argument;
                switchValue = string.Empty;
            }
        }
    }
}
