/*
 * Turns command-line arguments into a DatasourceConfig. ParseCmdlineArgs groups each dash option
 * with the tokens that follow it, ParseDsConfig applies every pair to a new or given config, and
 * ApplyConfigOptions validates each value and prints the resulting settings. GetCmdlineHelp
 * formats the CmdlineHelp table for display.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LadybugCore.Model;

namespace LadybugCore.Utilities
{
    public class DatasourceConfigParser
    {
        /// <summary>
        /// Poll periods must be strictly greater than this value, both here and in DataSource.
        /// </summary>
        public static int MIN_POLL_PERIOD_MS = 10;

        /// <summary>
        /// Used only for help text; options such as -m or -perf are not matched in
        /// ApplyConfigOptions, so they change nothing there.
        /// </summary>
        public static Dictionary<string, string> CmdlineHelp = new Dictionary<string, string> {
            { "-m", "input meta file"},
            { "-o", "output meta file"},
            { "-hl", "output meta file"},
            { "-csv", "output csv file"},
            { "-h,-help", "display help"},
            { "-perf", "auto start perfCounter polling"},
            { "-spt", "auto start SPT polling"},
            { "-sdf", "auto start SDF polling"}
        };

        public static string GetCmdlineHelp()
        {
            return string.Join("\n", CmdlineHelp.Select((c) => c.Key + ": " + c.Value));
        }
        /// <summary>
        /// Option names are matched case-insensitively, unknown options change nothing, and the
        /// current settings are printed after every option.
        /// </summary>
        private static void ApplyConfigOptions(DatasourceConfig config, string option, string value)
        {
            switch (option.ToLower())
            {
                case "-p":
                case "-poll":
                    int result;
                    // For example, "-p 500" sets 500 ms, while "-p 10" or "-p abc" is rejected and
                    // keeps the previous period.
                    if (int.TryParse(value, out result) && result > MIN_POLL_PERIOD_MS)
                    {
                        config.PollPeriodms = result;
                        break;
                    }
                    Console.WriteLine("Invalid poll period (ms) defined: " + result);
                    break;
                case "-s":
                case "-storage":
                    // The value must be the number of a defined STORAGE_MODE member; member names
                    // fail TryParse and are rejected.
                    if (int.TryParse(value, out result) && Enum.IsDefined(typeof(DatasourceConfig.STORAGE_MODE), result))
                    {
                        config.StorageMode = (DatasourceConfig.STORAGE_MODE)result;
                        break;
                    }
                    Console.WriteLine("Invalid storage mode defined: " + result);
                    break;
                case "-f":
                case "-file":
                    config.OutputFile = value;
                    break;
                case "-ip":
                case "-serverip":
                    config.ServerIP = value;
                    break;
                case "-c":
                case "-collection":
                    if (int.TryParse(value, out result) && Enum.IsDefined(typeof(DatasourceConfig.COLLECTION_MODE), result))
                    {
                        config.CollectionMode = (DatasourceConfig.COLLECTION_MODE)result;
                        break;
                    }
                    Console.WriteLine("Invalid collection mode defined: " + result);
                    break;
                case "-csv":
                    config.TranslateToCsv = true;
                    break;
                case "-h":
                case "-help":
                    Console.WriteLine(GetCmdlineHelp());
                    break;
            }
            Console.WriteLine("poll period (ms) :" + config.PollPeriodms);
            Console.WriteLine("default collection mode :" + config.CollectionMode);
            Console.WriteLine("storage mode :" + config.StorageMode);
            Console.WriteLine("ip :" + config.ServerIP);
            Console.WriteLine("translate to csv :" + config.TranslateToCsv);
        }

        /// <summary>
        /// Example: {"-f", "out", "log", "-csv"} gives -f → "outlog" and -csv → "". Following
        /// tokens are joined without separators, and tokens before the first dash option are
        /// skipped. A repeated option makes Add throw ArgumentException.
        /// </summary>
        public static Dictionary<string, string> ParseCmdlineArgs(string[] args)
        {
            Dictionary<string, string> result = new Dictionary<string, string>();
            if (args != null && args.Length > 0)
            {
                string key = "";
                int i = 0;
                while (i < args.Length)
                {
                    if (args[i].StartsWith("-"))
                    {
                        key = args[i];
                        string value = "";
                        i++;
                        while (i < args.Length && !args[i].StartsWith("-"))
                        {
                            value += args[i];
                            i++;
                        }
                        result.Add(key, value);
                    }
                    else
                    {
                        i++;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// With no config given, a new one is built; otherwise the given config is changed in place
        /// and returned.
        /// </summary>
        public static DatasourceConfig ParseDsConfig(string[] args, DatasourceConfig config = null)
        {
            if (config == null)
            {
                config = new DatasourceConfig();
            }
            foreach (KeyValuePair<string, string> pair in ParseCmdlineArgs(args))
            {
                ApplyConfigOptions(config, pair.Key, pair.Value);
            }
            return config;
        }
    }
}
