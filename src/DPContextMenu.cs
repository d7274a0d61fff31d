/*
 * Adds two shell context-menu commands for any file or folder selection that launch an external
 * program. OnInitialize reads the program path, working directory and a debug flag from the 32-bit
 * view of HKLM\Software\CalteLin into fields that the later callbacks share. OnGetMenuItems shows
 * the commands only when both paths were found, and OnExecuteMenuItem passes the chosen verb, the
 * selected files and the folder on the program's command line.
 */
using System;
using LogicNP.EZShellExtensions;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using System.Windows;
using System.Diagnostics;
using System.Windows.Forms;

namespace caltelin
{
    [TargetExtension("*")]
    [TargetExtension("Folder")]
    [Guid("D2AFA67E-FA57-4456-84DE-B892EAB0F0F4")]
    [ComVisible(true)]
    public class DPContextMenu : ContextMenuExtension
    {
        private bool _debug = false;
        private String _workingDirectory = null;
        private String _executable = null;

        public DPContextMenu()
        {
             
        }

        protected override bool OnInitialize()
        {
            // With no files and no folder there is nothing to act on, so returning false declines
            // the selection.
            if (TargetFiles.Length == 0 && string.IsNullOrEmpty(TargetFolder)) {
                return false;
            }

            // Registry32 selects the 32-bit registry view whatever the bitness of the hosting
            // process.
            RegistryKey localmachine = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32);
            RegistryKey key = localmachine.OpenSubKey(@"Software\CalteLin");

            if (key != null)
            {
                _workingDirectory = (string)key.GetValue("WorkingDirectory");
                _executable = (string)key.GetValue("Executable");
                // Debug falls back to the string False when absent, and Convert.ToBoolean parses
                // True or False without regard to case.
                _debug = Convert.ToBoolean(key.GetValue("Debug","False"));
                key.Close();
            }
            return true;
        }

        protected override void OnGetMenuItems(GetMenuitemsEventArgs e)
        {
            // If the key or either value is missing, no menu items are shown.
            if (null == _workingDirectory || null == _executable)
            {
                return;
            }

            e.Menu.AddItem("Send with CalteLin", "message", "Send files with CalteLin");
            e.Menu.AddItem("Share with CalteLin", "share", "Share files with CalteLin");
        }

        protected override bool OnExecuteMenuItem(ExecuteItemEventArgs e)
        {
            // These verbs are the ones added in OnGetMenuItems; any other verb is left unhandled.
            if (!"message".Equals(e.MenuItem.Verb) && !"share".Equals(e.MenuItem.Verb)) {
                return false; // not handling anything but message or share
            }

            string pattern = "{0} \"{1}\" \"{2}\"";
            string verb = e.MenuItem.Verb;
            // Joining with quote-space-quote inside the pattern's outer quotes gives, for files
            // a.txt and b.txt in folder C:\x with verb share: share "a.txt" "b.txt" "C:\x".
            string files = (TargetFiles != null && TargetFiles.Length != 0? String.Join("\" \"", TargetFiles) : "");
            // An empty folder still passes an empty quoted argument.
            string folder = (string.IsNullOrEmpty(TargetFolder)? "": TargetFolder);
            string parameters = String.Format(pattern, verb, files, folder);

            if (_debug)
            {
                System.Windows.Forms.MessageBox.Show(String.Format("{0} {1}", _executable, parameters));
            }

            ProcessStartInfo startInfoToUse = new ProcessStartInfo(_executable, parameters);
            startInfoToUse.WorkingDirectory = _workingDirectory;
            // Without the shell, _executable has to name an executable file rather than a
            // document.
            startInfoToUse.UseShellExecute = false;
            startInfoToUse.CreateNoWindow = false;

            // Dispose only releases the Process object; the launched program keeps running and is
            // not waited on.
            Process.Start(startInfoToUse).Dispose();
            return true;
        }


        /// <summary>
        /// COM registration calls this to register the class as a context-menu handler through the
        /// library.
        /// </summary>
        [ComRegisterFunction]
        public static void Register(Type t)
        {

            ContextMenuExtension.RegisterExtension(typeof(DPContextMenu));
        }

        [ComUnregisterFunction]
        public static void UnRegister(Type t)
        {

            ContextMenuExtension.UnRegisterExtension(typeof(DPContextMenu));
        }

    }
}
