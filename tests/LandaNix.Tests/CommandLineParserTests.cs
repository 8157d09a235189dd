/*
 * Checks how CommandLineParser.ParseArgumentsIntoSwitches hands argument strings to the switches
 * in a sorted dictionary. Parse registers switches named "Data", "x" and an empty name, each
 * recording the values it receives, so the tests can read back what reached which switch or see
 * that the parser threw.
 */
using System;
using System.Collections.Generic;
using LandaNix.CommandLineParser;
using Xunit;

namespace LandaNix.Tests
{
    public class CommandLineParserTests
    {
        /// <summary>
        /// Fills the inherited switchValues list as well as Values, so the base class's own members
        /// see the values too.
        /// </summary>
        private sealed class RecordingSwitch : CommandLineSwitch
        {
            public readonly List<string> Values = new List<string>();

            public RecordingSwitch(string name) : base(name, null)
            {
            }

            public override void AddSwitchValue(string value)
            {
                switchValues.Add(value);
                Values.Add(value);
            }
        }

        private static Dictionary<string, RecordingSwitch> Parse(params string[] args)
        {
            var recorded = new Dictionary<string, RecordingSwitch>();
            var switches = new SortedDictionary<string, CommandLineSwitch>();
            foreach (var name in new[] { "Data", "x", "" })
            {
                var s = new RecordingSwitch(name);
                recorded[name] = s;
                switches.Add(s.Name, s);
            }
            CommandLineParser.CommandLineParser.ParseArgumentsIntoSwitches(args, switches);
            return recorded;
        }

        [Fact]
        public void SwitchesMatchLowerCasedWithEitherDelimiterOrSignSuffix()
        {
            // Traced: "/DATA" reaches "Data" despite its case and keeps "a|b" whole; "-x=1", "/x+"
            // and "-x-" give x the values 1, + and -; "/unknown:3" lands in none of the three;
            // "plain", having no switch character, goes to the empty-named switch.
            var s = Parse("/DATA:a|b", "-x=1", "/x+", "-x-", "/unknown:3", "plain");
            Assert.Equal(new[] { "a|b" }, s["Data"].Values);
            Assert.True(s["Data"].HasValueAdded);
            Assert.Equal(new[] { "1", "+", "-" }, s["x"].Values);
            Assert.Equal(new[] { "plain" }, s[""].Values);
        }

        [Fact]
        public void BareSwitchAddsEmptyValue()
        {
            var s = Parse("/x");
            Assert.Equal(new[] { "" }, s["x"].Values);
            Assert.False(s["Data"].HasValueAdded);
        }

        [Fact]
        public void SwitchCharacterAloneOrLeadingDelimiterIsRejected()
        {
            // A switch character with no name after it, alone or followed straight by a delimiter,
            // throws ApplicationException.
            Assert.Throws<ApplicationException>(() => Parse("/"));
            Assert.Throws<ApplicationException>(() => Parse("-:value"));
        }
    }
}
