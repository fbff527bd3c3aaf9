/*
 * Attaches a debugger to a process chosen by PID and waits for exception events until the debugger
 * disconnects or a dump quota runs out. Start first builds a Config from command-line tokens
 * through the relations table. It then lets config.json in the application's base directory
 * override the same long option names, opens a per-PID file log, and hands off to run. Most
 * settings land in static Config fields readable from anywhere afterwards; only pid, dump_dir and
 * remaining_dump_count live on the Config instance. run opens the target process, attaches,
 * signals an optional named event, loops over wait_dump_event_indefinitely, and detaches in a
 * finally block once attached.
 */
using System.Collections.Generic;
using Watchdog;

namespace WatchdogLib
{
    public static class CrashDumper
    {
        /// <summary>
        /// Start assigns this before calling run and closes it in its own finally block; it stays
        /// null when Start returns early, for example when parsing fails.
        /// </summary>
        public static Logger logger;

        /// <summary>
        /// Static fields are process-wide and keep whatever the last parse or config.json wrote to
        /// them, while pid, dump_dir and remaining_dump_count belong to the instance that try_parse
        /// creates.
        /// </summary>
        public class Config
        {
            /// <summary>
            /// Stays 0 unless a parse succeeds; try_parse rejects a command line without a valid
            /// -p, but config.json can still replace the value afterwards.
            /// </summary>
            public int pid;
            /// <summary>
            /// Not in the relations table; Start assigns it from its own argument after all parsing
            /// is done.
            /// </summary>
            public static string jira_project_key;

            /// <summary>
            /// Start passes this to FileLogger, so a dir-log value from config.json takes effect
            /// before any logging begins.
            /// </summary>
            public static string log_dir = "crashdumper-log";
            public static string cdb_and_sos_files_dir = null;
            public static bool full_dump = false;
            public static bool auto_report = false;
            public static string report_question_body = null;
            public static bool dump_on_breakpoint = false;
            public static bool new_ui = false;
            public static bool dev_mode = false;
            public static string client_log_file = "";
            public static string sync_event_name = null;
            public static bool net6_plus_behavior = false;
            public static bool published_build = false;
            public static bool server_build = false;
            public static string dump_upload_path = null;
            public static string build_folder = null;
            public static string symbol_server_path = null;
            public static string tools_dir = null;
            /// <summary>
            /// "user:password" for the issue tracker's basic auth, given as jira-credentials in
            /// config.json so it is never part of the build.
            /// </summary>
            public static string jira_credentials = "";
            public static bool integration = false; // This flag forces the program to dump. It's useful for integration testing
            
            public string dump_dir = "crashdumper-dump";
            /// <summary>
            /// run decrements this once per wait, so the default of int.MaxValue means the loop in
            /// practice ends only when the debugger disconnects; a value of 0 or below makes run
            /// attach and detach without waiting at all.
            /// </summary>
            public int remaining_dump_count = int.MaxValue;

            /// <summary>
            /// Returns false when arg cannot be converted; flag parsers get null from the command
            /// line and "true" or "false" from config.json.
            /// </summary>
            protected delegate bool Parser(string arg, Config config);

            // args: options, parser, arg_required, is_flag, error_invalid, error_noset
            protected static readonly List<(List<string>, Parser, bool, bool, string, string)> relations
                = new List<(List<string>, Parser, bool, bool, string, string)>
            {
                ( new List<string>{"-p","--pid"}, parse_pid, true,
                    false, "Couldn't parse \"{1} {0}\" to Int32 pid!", "No PID is given!" ),
                ( new List<string>{"-n","--max-dump-count"}, parse_max_dump_count, false,
                    false, "Couldn't parse \"{1} {0}\" to Int32 max dump count!", null ),
                ( new List<string>{"-dl","--dir-log"}, parse_log_dir, false, false, null, null ),
                ( new List<string>{"-dd","--dir-dump"}, parse_dump_dir, false, false, null, null ),
                ( new List<string>{"-mf","--memory-full"}, parse_full_dump, false, true, null, null ),
                ( new List<string>{"-cs","--dir-cdb-sos"}, parse_cdb_sos_dir, false, false, null, null ),
                ( new List<string>{"-qb","--report-question-body"}, parse_report_question_body, false, false, null, null ),
                ( new List<string>{"-bd","--dump-on-breakpoint"}, parse_dump_on_breakpoint, false, true, null, null ),
                ( new List<string>{"-ui", "--new-ui"}, parse_new_ui, false, true, null, null),
                ( new List<string>{"-pu", "--pub"}, parse_publish_mode, false, true, null, null),
                ( new List<string>{ "-sv", "--srv" }, parse_server_mode, false, true, null, null),
                ( new List<string>{"-d","--dev"}, parse_dev_mode, false, true, null, null ),
                ( new List<string>{ "-cl", "--client-log"}, parse_client_log_file, false, false, null, null),
                ( new List<string>{ "-se", "--sync-event-name"}, parse_sync_event_name, false, false, null, null ),
                ( new List<string>{ "-ar", "--auto-report" }, parse_auto_report, false, true, null, null ),
                ( new List<string>{ "-n6", "--net6-plus" }, parse_net6_plus, false, true, null, null ),
                ( new List<string>{"-up", "--upload-path"}, parse_upload_path, false, false, null, null),
                ( new List<string>{"-bf", "--build-folder"}, parse_build_folder, false, false, null, null),
                ( new List<string>{"-sp", "--symbol-server-path"}, parse_symbol_server_path, false, false, null, null),
                ( new List<string>{"-to", "--tools-dir" }, parse_tools_dir, false, false, null, null),
                ( new List<string>{"-ci", "--integration"}, parse_test_integration, false, true, null, null),
                ( new List<string>{"-jc", "--jira-credentials"}, parse_jira_credentials, false, false, null, null),
            };

            /// <summary>
            /// Runs after the command line, so each matching key overrides the command-line value.
            /// Keys are compared with the second alias minus its first two characters, so
            /// "--max-dump-count" matches the key "max-dump-count"; keys that match nothing are
            /// ignored. Returns true when the file is absent, and false on the first parser failure
            /// after printing that entry's error_invalid text.
            /// </summary>
            public bool override_from_json_config_file(string file_path)
            {
                if(!System.IO.File.Exists(file_path))
                {
                    return true;
                }

                var json_text = System.IO.File.ReadAllText(file_path);
                // A JSON document that is just null deserializes to null, so it is replaced by an
                // empty dictionary and the method returns true without changing anything.
                var key_value_json_kvs = Newtonsoft.Json.JsonConvert.DeserializeObject<Dictionary<string,string>>(json_text)
                    ?? new Dictionary<string,string>();

                foreach (var kv in key_value_json_kvs)
                {
                    for(int i=0; i<relations.Count; i++)
                    {
                        // There is no break after a match, so the remaining entries are still
                        // scanned; each long name appears once in the table, so at most one parser
                        // runs per key.
                        if(relations[i].Item1[1].Substring(2) == kv.Key)
                        {
                            // Flag parsers receive the string value here, so "false" turns a flag
                            // off; only parse_pid and parse_max_dump_count can return false.
                            if(!relations[i].Item2(kv.Value, this))
                            {
                                // Format argument {0} is the value and {1} the key, so a key "pid"
                                // with value "abc" prints: Couldn't parse "pid abc" to Int32 pid!
                                System.Console.WriteLine(relations[i].Item5, kv.Value, kv.Key);
                                return false;
                            }
                        }
                    }
                }

                return true;
            }

            /// <summary>
            /// Walks the tokens once and matches each token that starts with "-" against every
            /// alias in relations; unknown options and stray values are skipped silently. Flags
            /// take no value, while other options consume the next token. Returns false only when a
            /// required option, which in this table is only -p, was not set successfully. Example:
            /// "-p 1234 -mf -n 3" yields pid 1234, full_dump true and remaining_dump_count 3.
            /// </summary>
            public static bool try_parse(string[] options, out Config config)
            {
                // The out parameter is assigned even when false is returned, and static fields set
                // by parsers that already ran keep their new values either way.
                config = new Config();

                // Indexed like relations, it marks the options that parsed successfully for the
                // required check below; overrides from config.json never update it.
                bool[] is_exist = new bool[relations.Count];

                // Parsing...
                for( int i=0 ; i<options.Length ; i++ )
                {
                    if(options[i].StartsWith("-"))
                    {
                        // Find option and set
                        for(int k=0 ; k<relations.Count ; k++)
                        {
                            var r = relations[k];
                            if(r.Item1.Contains(options[i]))
                            {
                                // Item4 is is_flag: the parser gets null, which flag_value treats
                                // as on.
                                if(r.Item4)
                                {
                                    r.Item2(null,config);
                                    is_exist[k] = true;
                                    break;
                                }
                                else
                                {
                                    // A value starting with "-" counts as missing, so "-n -1"
                                    // leaves the count unset; "-1" is then examined as an option
                                    // token, matches nothing and is skipped.
                                    if( i+1 >= options.Length || options[i+1].StartsWith("-") )
                                    {
                                        System.Console.WriteLine("No value given for option " + options[i] + "!");
                                        break;
                                    }

                                    // On failure the value token is not consumed, so the outer
                                    // loop visits it next and skips it because it does not start
                                    // with "-". Example: "-p abc" prints the parse error, leaves
                                    // pid unmarked, and the required check then also prints "No
                                    // PID is given!".
                                    if(!r.Item2(options[i+1], config) && r.Item5 != null)
                                    {
                                        System.Console.WriteLine(r.Item5, options[i+1], options[i]);
                                        break;
                                    }    

                                    // Skips the value token the parser just consumed.
                                    i += 1;
                                    is_exist[k] = true;
                                    
                                    break;
                                }
                            }
                        }
                    }
                }

                // Check exist
                for(int i=0;i<relations.Count;i++)
                {
                    var r = relations[i];
                    // Item3 is arg_required and Item6 is error_noset; a required option without
                    // error_noset text still makes the method fail, just without a message.
                    if(r.Item3 && !is_exist[i])
                    {
                        if(r.Item6 != null)
                        {
                            System.Console.WriteLine(r.Item6);
                        }
                        return false;
                    }
                }

                return true;
            }

            /// <summary>
            /// Each string parser from here writes its static field directly, ignores config,
            /// accepts any text and always returns true.
            /// </summary>
            public static bool parse_upload_path( string arg, Config config )
            {
                dump_upload_path = arg;
                return true;
            }

            public static bool parse_jira_credentials( string arg, Config config )
            {
                jira_credentials = arg;
                return true;
            }

            public static bool parse_tools_dir( string arg, Config config )
            {
                tools_dir = arg;
                return true;
            }

            public static bool parse_symbol_server_path( string arg, Config config )
            {
                symbol_server_path = arg;
                return true;
            }

            public static bool parse_build_folder( string arg, Config config )
            {
                build_folder = arg;
                return true;
            }

            public static bool parse_sync_event_name( string arg, Config config )
            {
                sync_event_name = arg;
                return true;
            }

            public static bool parse_report_question_body( string arg, Config config )
            {
                report_question_body = arg;
                return true;
            }

            public static bool parse_client_log_file( string arg, Config config )
            {
                client_log_file = arg;
                return true;
            }
                                   
            public static bool parse_log_dir( string arg, Config c )
            {
                log_dir = arg;
                return true;
            }

            public static bool parse_cdb_sos_dir( string arg, Config config )
            {
                cdb_and_sos_files_dir = arg;
                return true;
            }

            /// <summary>
            /// Unlike the other directory parsers, this writes to the instance, so the value
            /// belongs only to the Config that try_parse returned.
            /// </summary>
            public static bool parse_dump_dir( string arg, Config config ) 
            {
                config.dump_dir = arg;
                return true;
            }

            /// <summary>
            /// Zero or a negative count coming from config.json is accepted, and run then skips
            /// waiting entirely.
            /// </summary>
            public static bool parse_max_dump_count( string arg, Config config ) 
            {
                // On failure the field keeps its value.
                if(!int.TryParse(arg, out int count))
                {
                    return false;
                }
                config.remaining_dump_count = count;
                return true;
            }

            public static bool parse_pid( string arg, Config config ) 
            {
                // On failure the field keeps its value.
                if(!int.TryParse(arg, out int pid))
                {
                    return false;
                }
                config.pid = pid;
                return true;
            }

            // A flag given on the command line is on; config.json may also turn it off.
            private static bool flag_value( string c )
            {
                // Examples: null from the command line gives true, "false" or "False" gives false,
                // "true" gives true, and text bool.TryParse rejects, such as "no" or "0", also
                // gives true.
                return c == null || !bool.TryParse(c, out bool value) || value;
            }

            /// <summary>
            /// Each flag parser stores flag_value's result in its static field and always returns
            /// true, so a flag never fails parsing.
            /// </summary>
            public static bool parse_full_dump( string c, Config config ) 
            {
                full_dump = flag_value(c);
                return true;
            }

            public static bool parse_auto_report( string c, Config config )
            {
                auto_report = flag_value(c);
                return true;
            }

            public static bool parse_test_integration( string c, Config config )
            {
                integration = flag_value(c);
                return true;
            }

            public static bool parse_net6_plus( string c, Config config )
            {
                net6_plus_behavior = flag_value(c);
                return true;
            }            

            public static bool parse_dump_on_breakpoint( string c, Config config )
            {
                dump_on_breakpoint = flag_value(c);
                return true;
            }

            public static bool parse_new_ui( string c, Config config )
            {
                new_ui = flag_value(c);
                return true;
            }

            public static bool parse_publish_mode( string c, Config config )
            {
                published_build = flag_value(c);
                return true;
            }



            public static bool parse_server_mode( string c, Config config )
            {
                server_build = flag_value(c);
                return true;
            }

            public static bool parse_dev_mode( string c, Config config )
            {
                dev_mode = flag_value(c);
                return true;
            }

        } //Config

        /// <summary>
        /// Builds one usage line from fixed text and the current domain's friendly name and shows
        /// it in a WPF message box with an error icon on the default desktop; Start calls it only
        /// when try_parse fails.
        /// </summary>
        private static void show_help_window()
        {
            System.Text.StringBuilder help_msg_sb = new System.Text.StringBuilder();

            help_msg_sb.Append( $"{System.AppDomain.CurrentDomain.FriendlyName} [-p|--pid Int32] ");
            help_msg_sb.Append("[-dd|--dir-dump string] [-dl|--dir-log string] [-n|--max-dump-count Int32] ");
            help_msg_sb.Append("[-mf|--memory-full] [-cs|--dir-cdb-sos string] ");
            help_msg_sb.Append("[-qb|--report-question-body string] ");
            help_msg_sb.Append("[-bd|--dump-on-breakpoint] ");
            help_msg_sb.Append("[-ui|--new-ui] ");
            help_msg_sb.Append("[-d|--dev] ");
            help_msg_sb.Append("[-se|--sync-event-name string] ");
            help_msg_sb.Append("[-ar|--auto-report] ");

            System.Windows.MessageBox.Show(help_msg_sb.ToString(),"Watchdog Usage",
                System.Windows.MessageBoxButton.OK,
                System.Windows.MessageBoxImage.Error,
                System.Windows.MessageBoxResult.OK,
                System.Windows.MessageBoxOptions.DefaultDesktopOnly);
        }

        /// <summary>
        /// The order matters: command-line parsing, then config.json, then jira_project_key, then
        /// the logger, whose directory and file suffix depend on the values read before it. A parse
        /// failure shows the help window, while a config.json failure leaves only the printed error
        /// and writes no log.
        /// </summary>
        public static void Start(string[] options, string jira_project_key, 
            Debugger.BreakpointCallback breakpoint_callback,
            Debugger.ReportInfoCallback report_info_callback, 
            Debugger.DumpCallback dump_callback, 
            object callback_context) 
        {
            if( !Config.try_parse( options, out CrashDumper.Config config ) )
            {
                show_help_window();
                return;
            }

            //Check loading files 
            var json_file_path = System.IO.Path.Combine(
                System.AppDomain.CurrentDomain.BaseDirectory, "config.json"
            );
            if(!config.override_from_json_config_file(json_file_path))
            {
                return;
            }

            Config.jira_project_key = jira_project_key;
           
            // The suffix comes from the final pid, so pid 1234 gives "_1234".
            logger = new FileLogger(CrashDumper.Config.log_dir,"_"+config.pid.ToString());
            logger.write_line($"CrashDumper Configuration");
            logger.write_line($"\tPID: \t\t\t{config.pid}");
            logger.write_line($"\tDump Directory: \t{config.dump_dir}");
            logger.write_line($"\tLog Directory: \t\t{CrashDumper.Config.log_dir}");
            logger.write_line($"\tMaximum Dump Count: \t{config.remaining_dump_count}");
            logger.write_line($"\tFull memory dump: \t{CrashDumper.Config.full_dump}");
            logger.write_line($"\tPublished Build: \t{CrashDumper.Config.published_build}");
            logger.write_line($"\tServer Build: \t{CrashDumper.Config.server_build}");


            // Any exception from run is logged and rethrown unchanged; the finally block flushes
            // and closes the logger whether run returned or threw.
            try
            {
                run(breakpoint_callback, report_info_callback, dump_callback, callback_context, config, logger);
            }
            catch (System.Exception ex)
            {
                logger.error_write_line(ex.ToString());
                throw;
            }
            finally
            {
                logger.flush();
                logger.close();
            }
        }

        
        /// <summary>
        /// The logger parameter shadows the static field of the same name, so everything inside
        /// uses the instance Start passed in.
        /// </summary>
        private static void run(
            Debugger.BreakpointCallback breakpoint_callback,
            Debugger.ReportInfoCallback report_info_callback,
            Debugger.DumpCallback dump_callback,
            object callback_context,
            Config config, 
            Logger logger )
        {
            // Requests only read-memory and query-information rights; detach runs inside this
            // using block, so the handle is disposed only after detaching.
            using (var process_handle = WindowsNative.OpenProcess(
                WindowsNative.ProcessAccessFlags.PROCESS_VM_READ 
                | WindowsNative.ProcessAccessFlags.PROCESS_QUERY_INFORMATION,
                bInheritHandle: false, config.pid))
            {
                // An invalid handle, for example for a PID that no longer exists, ends run before
                // attach, so there is nothing to detach.
                if (process_handle.IsInvalid)
                {
                    logger.error_write_line($"Couldn't open process with PID {config.pid}");
                    return;
                }

                var debugger = new Debugger(config.pid, process_handle, config.dump_dir, 
                    CrashDumper.Config.cdb_and_sos_files_dir, 
                    breakpoint_callback,
                    report_info_callback,
                    dump_callback,
                    callback_context,
                    logger);

                WindowsNative.EXCEPTION_CODE[] exception_codes_watching = null;
                // With dump_on_breakpoint set, EXCEPTION_BREAKPOINT is left out of the array;
                // otherwise all three codes are passed to each wait.
                if(CrashDumper.Config.dump_on_breakpoint)
                {
                    exception_codes_watching = new WindowsNative.EXCEPTION_CODE[]
                    {
                        WindowsNative.EXCEPTION_CODE.EXCEPTION_CLRDBG_NOTIFICATION, 
                        WindowsNative.EXCEPTION_CODE.DBG_CONTROL_C,
                    };
                }
                else
                {
                    exception_codes_watching = new WindowsNative.EXCEPTION_CODE[]
                    {
                        WindowsNative.EXCEPTION_CODE.EXCEPTION_BREAKPOINT, 
                        WindowsNative.EXCEPTION_CODE.EXCEPTION_CLRDBG_NOTIFICATION, 
                        WindowsNative.EXCEPTION_CODE.DBG_CONTROL_C,
                    };
                }


                // attach is called before the try block, so if it throws, neither the
                // ContinueDebugEvent call nor detach runs.
                debugger.attach();
                try
                {
                    // The step is skipped when no name is configured or no event of that name
                    // exists; the event handle is disposed right after it is set.
                    if (CrashDumper.Config.sync_event_name != null &&
                        System.Threading.EventWaitHandle.TryOpenExisting(CrashDumper.Config.sync_event_name, out var out_event))
                    {
                        out_event.Set(); //Ready!
                        out_event.Dispose();
                    }

                    // Each pass waits for one event and uses up one unit of the quota, so with -n
                    // 3 the loop waits at most three times and stops sooner if is_connected turns
                    // false.
                    while (debugger.is_connected() && config.remaining_dump_count > 0)
                    {
                        logger.write_line($"Waiting for an exception event...");
                        debugger.wait_dump_event_indefinitely(exception_codes_watching);
                        --config.remaining_dump_count;
                    }
                }
                catch (System.Exception)
                {
                    // Before rethrowing, the last recorded debug event is continued as not handled
                    // using its process and thread IDs; this catch block runs before the finally
                    // block detaches.
                    WindowsNative.ContinueDebugEvent(debugger.last_debug_event.dwProcessId, debugger.last_debug_event.dwThreadId, WindowsNative.CONTINUE_STATUS.DBG_EXCEPTION_NOT_HANDLED);
                    
                    throw;
                }
                finally
                {
                    // Runs whether the loop ended normally or threw, and wait_open_windows is
                    // called only after detach returns.
                    debugger.detach();
                    debugger.wait_open_windows();
                }
            }
        }

    }

}
