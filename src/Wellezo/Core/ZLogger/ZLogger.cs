using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace Wellezo.Core.ZLogger
{
	/// <summary>
	/// Routing of Logger messages to appenders.
	/// </summary>
	public static class ZLogger
	{
		/// <summary>
		/// A set of routing rules, each written "/enable/LEVEL/NAME-REGEX/APPENDER": messages of
		/// LEVEL or more severe from loggers whose name matches NAME-REGEX go to the appender
		/// registered as APPENDER ("console" is built in). "/enable/error/.*/console" sends every
		/// error to the console. Rules that do not read this way are ignored.
		/// </summary>
		public class Config
		{
			private static readonly Dictionary<string, IAppender> Appenders = new Dictionary<string, IAppender>
			{
				{"console", new ConsoleAppender()}
			};

			private static Config _current = new Config(new string[] { "/enable/error/.*/console" });

			private readonly List<Rule> _rules = new List<Rule>();

			public Config(string[] rules)
			{
				if (rules == null)
				{
					return;
				}
				foreach (string text in rules)
				{
					Rule rule = Rule.Parse(text);
					if (rule != null)
					{
						_rules.Add(rule);
					}
				}
			}

			/// <summary>
			/// The rules in force; replacing it changes routing for every logger at once.
			/// </summary>
			public static Config Current
			{
				get { return _current; }
				set { _current = value; }
			}

			/// <summary>
			/// Makes appender reachable under name for the rules of any Config; a second registration
			/// of the name replaces the first.
			/// </summary>
			public static void RegisterAppender(string name, IAppender appender)
			{
				if (name == null)
				{
					return;
				}
				if (appender == null)
				{
					Appenders.Remove(name);
				}
				else
				{
					Appenders[name] = appender;
				}
			}

			/// <summary>
			/// Hands the message to each appender a rule selects, once per appender.
			/// </summary>
			internal void Write(LogLevel level, string loggerName, string message, Exception e)
			{
				List<IAppender> written = new List<IAppender>();
				foreach (Rule rule in _rules)
				{
					IAppender appender;
					if (rule.Matches(level, loggerName)
					    && Appenders.TryGetValue(rule.AppenderName, out appender)
					    && !written.Contains(appender))
					{
						written.Add(appender);
						appender.WriteMessage(level, loggerName, message, e);
					}
				}
			}

			private class Rule
			{
				public LogLevel Level;
				public Regex Name;
				public string AppenderName;

				public static Rule Parse(string text)
				{
					if (string.IsNullOrEmpty(text))
					{
						return null;
					}
					string[] parts = text.Split('/');
					// "/enable/error/.*/console" splits into "", "enable", "error", ".*", "console".
					if (parts.Length != 5 || parts[0].Length != 0 || parts[1] != "enable")
					{
						return null;
					}
					LogLevel level;
					if (!Enum.TryParse(parts[2], true, out level))
					{
						return null;
					}
					Regex name;
					try
					{
						name = new Regex("^(?:" + parts[3] + ")$");
					}
					catch (ArgumentException)
					{
						return null;
					}
					return new Rule { Level = level, Name = name, AppenderName = parts[4] };
				}

				public bool Matches(LogLevel level, string loggerName)
				{
					return level >= Level && Name.IsMatch(loggerName ?? string.Empty);
				}
			}
		}
	}
}
