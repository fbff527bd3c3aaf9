/*
 * Gathers crash evidence for a game process. Main hands three callbacks to CrashDumper.Start with
 * the tag "BAN"; the breakpoint and report callbacks both return null. The dump callback, given a
 * dump directory, copies logs, configs, the user config and the newest save into it. It then
 * copies call stack files from that directory back to the log directory. Finally it launches an
 * uploader process pointed at the dump directory and waits for that process to exit.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;

using Watchdog;
using WatchdogLib;
using Debugger = WatchdogLib.Debugger;

namespace Bannerlord
{
	class Program
	{
		static void Main(string[] options)
		{
			CrashDumper.Start(options, "BAN", breakpoint_callback, report_info_callback, dump_callback, null);
		}

		/// <summary>
		/// Returns null, so no breakpoint context is produced.
		/// </summary>
		private static object? breakpoint_callback(
			Debugger debugger,
			WindowsNative.DebugEvent debug_event) { return null; }

		private static Debugger.ReportInfoContext? report_info_callback(
			object? brekpoint_context,
			Debugger debugger,
			Debugger.Stack stack) { return null; }

		/// <summary>
		/// Steps run in order with no exception handling here, so a throw from any copy step skips
		/// every step after it, including the uploader.
		/// </summary>
		private static void dump_callback(
			object? context,
			Debugger debugger,
			string dump_directory,
			WindowsNative.DebugEvent debug_event,
			Debugger.Stack stack)
		{
			copy_log_files_to_dir(dump_directory);
			copy_config_files_to_dir(dump_directory);
			copy_user_config(dump_directory);
			copy_last_save_file_to_dir(dump_directory);
			reverse_copy_stack_file_from_dir(dump_directory);
			run_crash_uploader(dump_directory, CrashDumper.Config.auto_report);
		}

		private static void copy_user_config(string dest_dir)
		{
			// A user_config.txt already in the dump directory is kept as is; otherwise the one two
			// levels above the working directory is copied, if it exists.
			bool local_user_config_exists = System.IO.File.Exists(System.IO.Path.Combine(dest_dir, "user_config.txt"));
			if (local_user_config_exists) return;
			else
			{
				string src_user_config_location = System.IO.Path.Combine("..", "..", "user_config.txt");
				bool src_exists = System.IO.File.Exists(src_user_config_location);
				if (src_exists) copy_file_to_dir(src_user_config_location, dest_dir);
			}
		}

		private static void copy_log_files_to_dir(string dest_dir)
		{
			if (!Directory.Exists(CrashDumper.Config.log_dir)) return;

			// Only files whose names start with rgl_log are taken.
			var logs = Directory.GetFiles(CrashDumper.Config.log_dir, "rgl_log*");
			foreach (string log in logs) copy_file_to_dir(log, dest_dir);
		}

		private static void copy_config_files_to_dir(string dest_dir)
		{
			string configs = get_personal_application_folder("Configs");
			if (!Directory.Exists(configs)) return;
			var config_files = Directory.GetFiles(configs);
			foreach (string config_file in config_files)
			{
				// A file of the same name already in the dump directory is left untouched rather
				// than overwritten.
				bool local_copy_exists = File.Exists(Path.Combine(dest_dir, Path.GetFileName(config_file)));
				if (local_copy_exists) continue;
				else copy_file_to_dir(config_file, dest_dir);
			}
		}

		private static void copy_last_save_file_to_dir(string dest_dir)
		{
			string game_saves = get_personal_application_folder("Game Saves");
			string? latest_save_file = null;
			DateTime latest_save_time = DateTime.MinValue;
			if (Directory.Exists(game_saves))
			{
				// Searches all subfolders; the strict greater-than keeps the first file found
				// among equal write times, and with no .sav files nothing is copied.
				var saves = Directory.GetFiles(game_saves, "*.sav", SearchOption.AllDirectories);
				foreach (var save in saves)
				{
					var save_time = File.GetLastWriteTime(save);
					if (save_time > latest_save_time)
					{
						latest_save_time = save_time;
						latest_save_file = save;
					}
				}
			}
			if (latest_save_file != null)
			{
				copy_file_to_dir(latest_save_file, dest_dir);
			}
		}

		private static void reverse_copy_stack_file_from_dir(string source_dir)
		{
			// The guard checks the log directory because it is the destination here; the dump
			// directory is the source.
			if (!Directory.Exists(CrashDumper.Config.log_dir)) return;

			var stack_files = Directory.GetFiles(source_dir, "*call_stack*");

			foreach (string sf in stack_files) copy_file_to_dir(sf, CrashDumper.Config.log_dir);
		}

		private static string get_personal_application_folder(string subfolder = "")
		{
			// With the default empty subfolder, Path.Combine yields the base folder itself.
			string path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments),
									   "Mount and Blade II Bannerlord", subfolder);
			return path;
		}

		private static void copy_file_to_dir(string src, string dir)
		{
			// Overwrite is on, so an existing file of the same name in dir is replaced.
			System.IO.File.Copy(src, System.IO.Path.Combine(dir, System.IO.Path.GetFileName(src)), true);
		}

		private static void run_crash_uploader(string upload_directory, bool no_confirm)
		{
			try
			{
				CrashDumper.logger.write_line("Starting Crash Uploader");

				using Process p = new Process();
				List<string> arguments = new List<string>();
				if (CrashDumper.Config.server_build)
				{
					// For server builds the uploader is a DLL run through the dotnet host, so its
					// path must be the first argument; on any other platform FileName stays unset
					// and Start throws, which the catch below handles.
					if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
					{
						p.StartInfo.FileName = "/usr/bin/dotnet";
					}
					if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
					{
						p.StartInfo.FileName = "dotnet.exe";
					}
					arguments.Add(Path.Combine("..", "CrashUploader.Server", "CrashUploader.Server.dll"));
				}
				else if (CrashDumper.Config.published_build) p.StartInfo.FileName = @"..\CrashUploader.Publish\CrashUploader.Publish.exe";
				else p.StartInfo.FileName = @"..\..\Modules\Test\CrashUploader.Local\CrashUploader.Local.exe";

				// The quotes keep a report folder path with spaces as one argument; all arguments
				// are joined with single spaces.
				arguments.Add("--reportfolder=" + '"' + upload_directory + '"');
				arguments.Add("--dumpserver=" + '"' + @"\\dumpprocessor.example\DumpProcessingFolder" + '"');
				arguments.Add(no_confirm ? "--autoreport" : "");
				if (!CrashDumper.Config.published_build) arguments.Add($@"--commitsymbols ");
				p.StartInfo.Arguments = String.Join(" ", arguments);
				p.StartInfo.CreateNoWindow = true;
				CrashDumper.logger.write_line("Process: \t" + p.StartInfo.FileName);
				CrashDumper.logger.write_line("Arguments: \t" + p.StartInfo.Arguments);
				p.Start();
				// Blocks, so the dump callback returns only after the uploader process ends.
				p.WaitForExit();
			}
			catch (Exception ex)
			{
				// Any failure while starting or running the uploader is logged and swallowed, so
				// it never propagates out of the dump callback.
				CrashDumper.logger.write_line($"Exception Occured: \n{ex}");
				return;
			}
		}
	}
}
