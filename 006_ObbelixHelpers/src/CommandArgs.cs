using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Obbelix.Helpers
{
    /// <summary>
    /// Command line args
    /// </summary>
    public sealed class CommandArgs
    {
        #region Const

        /// <summary>
        /// Prefix of each key
        /// </summary>
        private const string KeyPrefix = "-";

        /// <summary>
        /// Pre (build-in) registered key to display help information
        /// </summary>
        internal const string HelpKey = "help";

        #endregion

        #region Fields

        /// <summary>
        /// Registered args
        /// </summary>
        private readonly Dictionary<string, Arg> args = new Dictionary<string, Arg>();

        #endregion

        #region Constructor

        /// <summary>
        /// CommandArgs object constructor
        /// </summary>
        public CommandArgs()
        {
            // The help key is registered before any caller key, so registering "help" again throws
            // on the duplicate dictionary key, and it is listed first in the help text.
            Register(HelpKey, "Display help information", Need.Optional);
        }

        #endregion

        #region PublicType

        /// <summary>
        /// Represents arg need type
        /// </summary>
        public enum Need
        {
            /// <summary>
            /// Argument is required and can't be ignrored
            /// </summary>
            Required,

            /// <summary>
            /// Argument is optional and can be ignrored
            /// </summary>
            Optional
        }

        /// <summary>
        /// Represents arg info
        /// </summary>
        public sealed class Arg
        {
            /// <summary>
            /// Arg info constructor
            /// </summary>
            internal Arg()
            {
            }



            /// <summary>
            /// Arg key
            /// </summary>
            public string Key
            {
                get;
                internal set;
            }

            /// <summary>
            /// Arg description
            /// </summary>
            public string Description
            {
                get;
                internal set;
            }

            /// <summary>
            /// Arg example value
            /// </summary>
            public string ExampleValue
            {
                get;
                internal set;
            }

            /// <summary>
            /// Arg default value
            /// </summary>
            public string DefaultValue
            {
                get;
                internal set;
            }

            /// <summary>
            /// Need type of this arg
            /// </summary>
            public Need Need
            {
                get;
                internal set;
            }

            /// <summary>
            /// Parser for this arg
            /// </summary>
            internal ParseDelegate Parse
            {
                get;
                set;
            }

            /// <summary>
            /// Never null after Register, because a params array is empty when no values are
            /// passed; the help text loops over it without a null check.
            /// </summary>
            public string[] DescriptionValues
            {
                get;
                internal set;
            }
        }

        /// <summary>
        /// Represents arg data
        /// </summary>
        public sealed class ArgData
        {
            /// <summary>
            /// ArgData constructor
            /// </summary>
            /// <param name="arg">Received arg info from system</param>
            /// <param name="value">Parsed value from origin text</param>
            internal ArgData(Arg arg, object value = null)
            {
                // ensure argument value from system is valid (not null)
                if (arg == null)
                {
                    // Every ArgData must point at a registered arg so that lookups by Arg.Key
                    // work.
                    throw new ArgumentNullException(nameof(arg));
                }

                // ensure parsed value is valid too (not null)
                if (arg.Parse != null && value == null)
                {
                    // An arg with a parser must always carry a value, since a null return from a
                    // parser is how failure is signalled; flag args with no parser keep a null
                    // value.
                    throw new ArgumentNullException(nameof(value));
                }

                // store received arg info from system
                this.Arg = arg;

                // and parsed value
                this.Value = value;
            }



            /// <summary>
            /// Received arg info from system
            /// </summary>
            public Arg Arg
            {
                get;
            }

            /// <summary>
            /// Parsed value from origin text
            /// </summary>
            public object Value
            {
                get;
            }
        }

        /// <summary>
        /// Represents a parse result
        /// </summary>
        public sealed class ParseResult
        {
            /// <summary>
            /// Result memebrs constructor
            /// </summary>
            public ParseResult()
            {
            }



            /// <summary>
            /// Optional notice of parsing
            /// </summary>
            public string Notice
            {
                get;
                internal set;
            }

            /// <summary>
            /// Is fatal error happened while parsing
            /// </summary>
            public bool IsFatalError
            {
                get;
                internal set;
            }

            /// <summary>
            /// Pointer to origin CommandArgs object
            /// </summary>
            internal CommandArgs Parent
            {
                get;
                set;
            }

            /// <summary>
            /// Parsed args
            /// </summary>
            public List<ArgData> Args { get; } = new List<ArgData>();
        }
        #endregion

        #region PublicDelegate

        /// <summary>
        /// Represents method
        /// - for parse arg value from origin text
        /// </summary>
        /// <param name="arg">Received arg data from system</param>
        /// <param name="text">Origin text from command arg [next after key]</param>
        /// <returns>Parsed arg value</returns>
        public delegate object ParseDelegate(Arg arg, string text);

        #endregion

        #region Methods

        /// <summary>
        /// Register new arg
        /// </summary>
        /// <param name="key">Key, for example 'e' in '-e sssss.exe'</param>
        /// <param name="description">Description of key, for example 'Exe name'</param>
        /// <param name="need">
        /// Specify need of key,
        /// if not specified then key must be required
        /// </param>
        /// <param name="parse">
        /// Callback to value parse or null to ignore value parsing
        /// </param>
        /// <param name="exampleValue">Example value of the arg</param>
        /// <param name="defaultValue">
        /// Default value of the arg,
        /// if this arg is required and not found in input - it'll be used by default
        /// </param>
        /// <param name="descriptionValues">
        /// List of descriptions for possible values of arg
        /// </param>
        public void Register(string key, string description, Need need = Need.Required, ParseDelegate parse = null, string exampleValue = null, string defaultValue = null, params string[] descriptionValues)
        {
            if (string.IsNullOrWhiteSpace(key))
            {
                throw new ArgumentNullException(nameof(key));
            }

            if (string.IsNullOrWhiteSpace(description))
            {
                throw new ArgumentNullException(nameof(description));
            }

            // Dictionary.Add throws ArgumentException on a duplicate key, so each key can be
            // registered only once; keys are compared case-sensitively.
            args.Add(key, new Arg
            {
                Key = key,
                Need = need,
                Parse = parse,
                Description = description,
                DefaultValue = defaultValue,
                ExampleValue = exampleValue,
                DescriptionValues = descriptionValues
            });
        }

        /// <summary>
        /// Parse input args for registered args
        /// </summary>
        /// <param name="args">Input args</param>
        /// <returns>Parsed arg values</returns>
        public ParseResult Parse(string[] args)
        {
            // instantiate parse result
            var result = new ParseResult()
            {
                Parent = this
            };

            // Warnings and fatal messages collect here and end up in ParseResult.Notice whether or
            // not parsing succeeds.
            var notice = new StringBuilder();

            // itarete all received args
            for (var i = 0; i < args.Length; i++)
            {
                // get current arg
                var key = args[i];

                // detect key by prefix
                if (!key.StartsWith(KeyPrefix))
                {
                    // key not found! (shift iteration)
                    append($"Expected key, but found \"{key}\", ignored",
                        Array.Empty<object>(), notice);
                    // A stray value is reported but not fatal, for example "x" in "-a x y" with
                    // "-a" as a flag gives a notice for both "x" and "y".
                    continue;
                }

                // skip prefix symbols from the key string
                key = key.Substring(KeyPrefix.Length);

                // Try to get registred arg for this key
                if (!this.args.TryGetValue(key, out Arg registeredArg))
                {
                    // report issie about this received key string
                    append($"Key \"{key}\" is unknown, ignored",
                        Array.Empty<object>(), notice);
                    // An unknown key is skipped on its own, so a value after it is seen as a stray
                    // value and gets its own notice.
                    continue;
                }

                // Is this arg has value (to parse)?
                if (registeredArg.Parse == null)
                {
                    // no! append parse result and continue next args iteration
                    // its all with this key for this case
                    result.Args.Add(new ArgData(registeredArg));
                    // A flag arg has no parser, so it takes no following value and the next
                    // element is read as a key.
                    continue;
                }

                // try to parse value of this arg
                // move next value by shifting iteration
                if (++i >= args.Length)
                {
                    // [fatal] we've reaches end of args while we're expects next value for this key!
                    append($"Expected value for key \"{key}\" but reached the end of args!",
                        Array.Empty<object>(), notice);
                    // A missing trailing value is fatal; finalize clears every arg collected so
                    // far, so callers never see a partial result.
                    return finalize(true, notice, result);
                }

                // get parsed value
                var value = registeredArg.Parse(registeredArg, args[i]);
                // A parser must return null to reject text, since any non-null object, including a
                // boxed zero or false, counts as a parsed value.
                if (value == null)
                {
                    // [fatal] arg value parse has failed!
                    append($"Failed parse value \"{args[i]}\" for key \"{key}\"!",
                        Array.Empty<object>(), notice);
                    return finalize(true, notice, result);
                }

                // add arg value to args collection in parse result
                result.Args.Add(new ArgData(registeredArg, value));
            }

            // required arg 'help' wasn't found,
            // but if arg 'help' is passed then nothing to do
            if (result.IsHelpRequired())
            {
                // Help wins over the required checks, so "-help" alone never fails for missing
                // required args. The same test also holds when nothing was passed, because All is
                // true on an empty list, so an empty command line skips the required check and
                // asks for help.
                return finalize(false, notice, result);
            }

            // check for required args required args
            // to find them in collected results
            foreach (var requiredArg in Args
                .Where(a => a.Need == Need.Required))
            {
                // find required arg
                if (result.Args.FirstOrDefault(d => d.Arg == requiredArg) == null)
                {
                    // required arg is not found!
                    // get default value
                    var defaultValue = requiredArg.GetDefaultValue();

                    // Is default value specified?
                    if (defaultValue != null)
                    {
                        // yes, it's was specified, not our problem! :D
                        append($"Required arg with key \"{requiredArg.Key}\" not found and forced to " +
                            $"default value \"{requiredArg.DefaultValue}\"",
                            Array.Empty<object>(), notice);
                        // The default is added as if it had been passed, so GetValue and Contains
                        // cannot tell it from user input; only the notice records it.
                        result.Args.Add(new ArgData(requiredArg, defaultValue));
                        // A required arg passed more than once adds one ArgData per time; only the
                        // first match is used by GetValue.
                        continue;
                    }

                    // default value is omited, we really got problem!
                    append($"Required arg with key \"{requiredArg.Key}\" not found and is not has default value!",
                        Array.Empty<object>(), notice);
                    // The first required arg with no default stops the loop, so later missing
                    // required args are not reported.
                    return finalize(true, notice, result);
                }
            }

            // finalize parsing process
            return finalize(false, notice, result);
        }

        /// <summary>
        /// Allow to print formated message
        /// </summary>
        /// <param name="format">String format to print (similar to String.Format)</param>
        /// <param name="args">Arguments for print (similar to String.Format)</param>
        /// <param name="sb">Notice buffer to print to</param>
        private static void append(string format, object[] args, StringBuilder sb)
        {
            // The message is already interpolated, so with no args it is appended as plain text
            // and a literal brace in user input is kept as it is.
            if (args.Length == 0)
            {
                sb.Append(format);
            }
            else
            {
                sb.AppendFormat(format, args);
            }
            sb.Append(Environment.NewLine);
        }

        /// <summary>
        /// Finalization method
        /// </summary>
        /// <param name="isFatalError">
        /// True if fatal error occured while parsing
        /// </param>
        /// <param name="notice">Collected notice of parsing</param>
        /// <param name="result">ParseResult object to finalize</param>
        /// <returns>Finalized ParseResult object</returns>
        private static ParseResult finalize(
            bool isFatalError, StringBuilder notice, ParseResult result)
        {
            // if error has occuried then clear result and return it
            if (isFatalError)
            {
                // On a fatal error the Args list is emptied, but the notice is kept for reporting.
                result.Args.Clear();
            }

            // setup fielf data
            result.IsFatalError = isFatalError;
            result.Notice = notice.ToString();

            // return result as is
            return result;
        }

        #endregion

        /// <summary>
        /// Help documentation
        /// </summary>
        public string Help
        {
            get
            {
                // instantiate string buffer
                var sb = new StringBuilder();

                // register list of usage values
                if (args.Count > 0)
                {
                    sb.AppendLine("List of arguments:");
                    foreach (var arg in args.Values)
                    {
                        // One line per arg in registration order, for example "-e [required] - Exe
                        // name".
                        sb.AppendFormat("{0}{1} [{2}] - {3}{4}",
                            KeyPrefix, arg.Key, arg.Need.ToString().ToLowerInvariant(),
                            arg.Description, Environment.NewLine);

                        // is arg is has value?
                        if (arg.Parse != null)
                        {
                            // Extra lines show only for args with a parser, because a flag has no
                            // value to describe.
                            void TabOutput(string text)
                            {
                                sb.AppendFormat("    {0}{1}", text, Environment.NewLine);
                            }

                            foreach (var description in arg.DescriptionValues)
                            {
                                TabOutput(description);
                            }
                            if (arg.DefaultValue != null)
                            {
                                TabOutput($"Default value: \"{arg.DefaultValue}\"");
                            }
                            if (arg.ExampleValue != null)
                            {
                                TabOutput($"Example value: \"{arg.ExampleValue}\"");
                            }
                        }
                    }
                }

                // register list of exit code descriptions
                if (DescriptionExitCodes.Count > 0)
                {
                    sb.AppendLine("List of exit codes:");
                    foreach (var pair in DescriptionExitCodes)
                    {
                        sb.AppendFormat("{0} - {1}{2}",
                            pair.Key, pair.Value, Environment.NewLine);
                    }
                }
                // Exit code lines follow dictionary order, which is insertion order only while no
                // entry has been removed.
                return sb.ToString();
            }
        }

        /// <summary>
        /// Descriptions for exit codes
        /// </summary>
        public Dictionary<int, string> DescriptionExitCodes { get; }
            = new Dictionary<int, string>();

        /// <summary>
        /// Registered named parameters
        /// </summary>
        public Arg[] Args => args.Values.ToArray();
    }

    /// <summary>
    /// Reprents helper methods for CommandArgs
    /// </summary>
    public static class CommandArgsHelper
    {
        /// <summary>
        /// Returns default value for arg,
        /// or null if not specified and cast string value to arg type.
        /// It's cast string into descripted by arg.Pharse type
        /// </summary>
        /// <returns>Default value for arg, or null if not specified</returns>
        public static object GetDefaultValue(this CommandArgs.Arg arg)
        {
            // is null?
            if (arg.DefaultValue == null ||
                arg.Parse == null)
            {
                // yes
                return null;
            }

            // get value
            var value = arg.Parse(arg, arg.DefaultValue);
            // A default that the arg's own parser rejects is a setup error, not a user error, so
            // it throws instead of adding a notice.
            if (value == null)
            {
                // fatal error
                throw new InvalidOperationException();
            }

            // as is
            return value;
        }



        /// <summary>
        /// True when every parsed arg is the help key, and also for an empty result, because All is
        /// true on an empty sequence.
        /// </summary>
        internal static bool IsHelpRequired(this CommandArgs.ParseResult result)
        {
            return result.Args.All(a => a.Arg.Key == CommandArgs.HelpKey);
        }

        /// <summary>
        /// Some tasks after parsing process is finished,
        /// but you need to process the value parse results [from "result" object].
        /// Return result arg if after-process without breakpoints.
        /// </summary>
        /// <param name="result">Parse result</param>
        /// <returns>
        /// Same as argument "result" object
        /// if there is no breakpoints in after-process.
        /// Null if has breakpoints - the process of application must be stopped.
        /// </returns>
        public static CommandArgs.ParseResult AfterParse(this CommandArgs.ParseResult result)
        {
            // is_fatal_error?
            if (result.IsFatalError)
            {
                // yes, print error and help info and end with error
                Model.Log.Message(result.Notice, Model.LoggerLevel.Error);
                // Help is printed after a fatal error so the user sees the valid keys next to the
                // error.
                Model.Log.Message(result.Parent.Help, Model.LoggerLevel.Info);
                return null;
            }

            // no, show notice of parsing if is it
            if (!string.IsNullOrEmpty(result.Notice))
            {
                Model.Log.Message(result.Notice, Model.LoggerLevel.Warning);
            }

            // print help information if this requested
            if (result.IsHelpRequired())
            {
                // Help already ran through required-arg checking, so a null return here means the
                // run is meant to stop, not that it failed.
                Model.Log.Message(result.Parent.Help, Model.LoggerLevel.Info);
                return null;
            }

            // not breackpoints, return result object as-is
            return result;
        }
        /// <summary>
        /// Returns value by given key
        /// </summary>
        /// <typeparam name="T">Value type</typeparam>
        /// <param name="result">Parse result</param>
        /// <param name="key">Arg key</param>
        /// <returns>Value of type <T></returns>
        public static T GetValue<T>(this CommandArgs.ParseResult result, string key)
        {
            // check key name
            if (string.IsNullOrEmpty(key))
            {
                throw new ArgumentNullException(nameof(key));
            }

            // First throws InvalidOperationException when the key was not parsed; call Contains
            // first for optional args. A flag has a null Value.
            return result.Args.First(d => d.Arg.Key == key).Value.ChangeType<T>();
        }

        /// <summary>
        /// Check if required arg record is exists or not.
        /// Make sure if application arg is passed and don't care about arg value.
        /// </summary>
        /// <param name="result">Parse result</param>
        /// <param name="key">Key name to find</param>
        /// <returns>
        /// True if required arg record exists or false if not.
        /// </returns>
        public static bool Contains(this CommandArgs.ParseResult result, string key)
        {
            // check key name
            if (string.IsNullOrEmpty(key))
            {
                throw new ArgumentNullException(nameof(key));
            }

            // True for a flag, a parsed value or a required arg filled from its default.
            return result.Args.Any(a => a.Arg.Key == key);
        }
    }
}
