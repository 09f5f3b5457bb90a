/*
 * Entry point of the dialog process. It starts native logging, parses the required --option-file
 * argument and loads the launch options from that file. With an autosend email it writes a user
 * info file and sends the pending files without any UI. Otherwise it waits for the crashed
 * process, sets culture and theme, and runs the main window. In both paths PendingFiles.Prepare
 * runs before the branch and PendingFiles.Wait after it, and the exit code is 1 only when argument
 * parsing fails or an exception escapes.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using CommandLine;
using cer_dialog.strings;
using cer_dialog.utils;
using Microsoft.Win32;
using Newtonsoft.Json;

namespace cer_dialog
{
    public class CommandlineOptions
    {
        [Option("option-file", Required = true, HelpText = "Specifies the launch option file path")]
        public string OptionFile { get; set; }

        /// <summary>
        /// Cached after the first successful parse, so later reads do not touch the file again.
        /// </summary>
        private Options m_launchOptions;
        public Options LaunchOptions
        {
            get
            {
                if (m_launchOptions != null)
                {
                    return m_launchOptions;
                }
                try
                {
                    string str = File.ReadAllText(OptionFile);
                    m_launchOptions = JsonConvert.DeserializeObject<Options>(str);
                    return m_launchOptions;
                }
                catch (Exception e)
                {
                    Log.Message(Level.Error, "Failed to parse launch options from file " + OptionFile + ", " + e.Message);
                    // The fallback instance is not cached, and its getters give locale 1033 and
                    // the Light theme.
                    return new Options();
                }
                finally
                {
                    // The file is deleted after the first read whether parsing succeeded or not. A
                    // later read after a failure therefore finds no file and returns another
                    // default Options.
                    if (File.Exists(OptionFile))
                    {
                        File.Delete(OptionFile);
                    }
                }
            }
        }
    }

    public class Log
    {
        [DllImport("dialog_lib.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        public static extern void LogInit( string logFilePath );
        [DllImport("dialog_lib.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        public static extern void LogInfo( string msg );
        [DllImport("dialog_lib.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        public static extern void LogWarn( string msg );
        [DllImport("dialog_lib.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        public static extern void LogError( string msg );

        public static void Init(string logFilePath)
        {
            LogInit(logFilePath);
        }

        /// <summary>
        /// Any level other than the three handled here writes nothing.
        /// </summary>
        public static void Message(Level level, string msg)
        {
	        switch (level)
	        {
                case Level.Error: LogError(msg); break;
                case Level.Warn: LogWarn(msg); break;
                case Level.Info: LogInfo(msg); break;
            }
        }
    }

    class StartupApp
    {
        [STAThread]
        public static int Main( string[] args )
        {
            // Logging is initialized first, so every later message, including parse failures,
            // reaches the log file.
            Log.Init("dialog.log");
            Log.LogInfo("================= dialog started =================");

            int retVal = 0;
            try
            {
                Parser.Default.ParseArguments<CommandlineOptions>(args)
                    .WithParsed(opts =>
                    {
                        var options = opts.LaunchOptions;
                        // Prepare runs before either branch, and PendingFiles.Wait is called only
                        // after the autosend or the window's message loop has finished.
                        PendingFiles.Prepare(options);

                        if (!string.IsNullOrEmpty(options.AutosendEmail))
                        {
                            var reportFile = UserInfoFile.Create(options.ReportFolder,
                                                        options.AutosendEmail, options.SubscriptionEmail,
                                                        options.UserComment, options.ViewTestData,
                                                        options.ComputerName, options.LocaleID);
                            PendingFiles.Send(reportFile);
                        }
                        else
                        {
                            int pid = options.CrashedProcessID;
                            if (pid != 0)
                            {
                                // Wait until the crashed process exits
                                try
                                {
                                    Log.Message(Level.Info, string.Format("wait for crashed process to exit ({0})", pid));
                                    Process process = Process.GetProcessById(pid);
                                    // Waits at most 30000 ms, which is 30 seconds. A pid that no
                                    // longer exists makes GetProcessById throw, and the empty
                                    // catch ignores this so the dialog still opens.
                                    process.WaitForExit(30000);
                                }
                                catch { }
                                finally
                                {
                                    Log.Message(Level.Info, string.Format("stop waiting crashed process ({0})", pid));
                                }
                            }
                            // Culture comes from LocaleID, which is already limited to the
                            // supported list, and is set before any window is created.
                            TranslationSource.Instance.CurrentCulture = new System.Globalization.CultureInfo(options.LocaleID);
                            var app = new App();
                            // Theme is the normalized name, so the resource URIs that SetTheme
                            // builds always name one of the Light, Dark or Blue files.
                            app.SetTheme(options.Theme);

                            // It seems the tray icon friendly name comes from a certain cache somewhere,
                            // keep deleting it so that it can forcefully trigger the iconic info popup event
                            DeleteFriendlyAppNameFromMUICache();

                            // Run blocks on the message loop until the application shuts down.
                            app.Run(new MainWindow(options));
                        }
                        PendingFiles.Wait();
                    })
                    .WithNotParsed(errs =>
                    {
                        Log.Message(Level.Error, "Failed to parse command-line arguments: " + string.Join("\n", errs));
                        // retVal is captured by the lambda, so this assignment sets Main's return
                        // value.
                        retVal = 1;
                    });
            }
            catch ( Exception e )
            {
                Log.Message(Level.Error, "CER dialog exit with exception: " + e.Message);
                retVal = 1;
            }

            Log.LogInfo("================= dialog stopped =================");
            return retVal;
        }

        /// <summary>
        /// Removes this executable's FriendlyAppName entry from the current user's MuiCache
        /// registry key if it is present, and only logs any failure.
        /// </summary>
        private static void DeleteFriendlyAppNameFromMUICache()
        {
            try
            {
                string registryKey = @"Software\Classes\Local Settings\Software\Microsoft\Windows\Shell\MuiCache";
                // The value name searched for is the executing assembly's full path plus
                // ".FriendlyAppName", and Equals compares it case-sensitively.
                string friendlyAppNameKey = Assembly.GetExecutingAssembly().Location + ".FriendlyAppName";

                // The key is opened writable so that DeleteValue is allowed. If the key is
                // missing, OpenSubKey returns null and nothing is done.
                using (RegistryKey rk = Registry.CurrentUser.OpenSubKey(registryKey, true))
                {
                    if (rk != null)
                    {
                        foreach (string keyName in rk.GetValueNames())
                        {
                            if (keyName.Equals(friendlyAppNameKey))
                            {
                                rk.DeleteValue(keyName);
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Log.Message(Level.Error, "Failed to delete friendly app name from MUI cache: " + e.Message);
            }
        }
    }
}
