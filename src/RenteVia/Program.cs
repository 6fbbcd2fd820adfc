/*
 * Starts the Windows Forms application: it loads the shared default context for RenteVia, creates
 * the single SyvonixVistaConfig form, applies any command-line options to it and runs it as the
 * main window. Options are ';'-separated key|value pairs that set the form's three paths before
 * InitFormWithCommandLine is called.
 */
using System;
using System.Windows.Forms;
using SyvonixCommon;
using RenteVia;

namespace RenteVia
{
    static class Program
    {
        public static SyvonixVistaConfig MainForm = null;

        /// <summary>
        /// Main entry point
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            SyvonixCommon.AppContext.LoadDefaultContext("RenteVia", false);
            MainForm = new SyvonixVistaConfig();
            
            // The first argument is the executable however it was started; the options are the
            // rest, unquoted and joined again by spaces.
            string[] arArgs = Environment.GetCommandLineArgs();
            // With only the executable in the arguments the count is zero, so the result is empty
            // and the form starts without command-line setup.
            string sOption = String.Join(" ", arArgs, 1, arArgs.Length - 1).Trim();

            if (sOption != String.Empty)
            {
                string[] arCommand = sOption.Split(new char[]{';'});
                for (int i=0;i<arCommand.Length;i++)
                {
                    string[] arOption = arCommand[i].Split(new char[]{'|'});
                    // Segments without exactly one '|' are ignored, so a value that itself
                    // contains '|' is dropped; keys match case-insensitively and a later duplicate
                    // key overwrites an earlier one.
                    if (arOption.Length != 2) continue;
                    if (arOption[0].ToLower() == "ctrl") MainForm.CtrlPath = arOption[1];
                    if (arOption[0].ToLower() == "qes") MainForm.QesPath = arOption[1];
                    if (arOption[0].ToLower() == "web") MainForm.SyvonixVistaPath = arOption[1];
                }
                MainForm.InitFormWithCommandLine();
            }
            
            Application.Run(MainForm);
        }                
    }
}
