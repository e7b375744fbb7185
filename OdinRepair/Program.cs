/*
 * Turns on visual styles and runs Form_OdinRepair as the main window on a single-threaded
 * apartment until that window closes.
 */
using System;
using System.Windows.Forms;


using OdinRepair.Common;

namespace OdinRepair
{
    static class Program
    {
        /// <summary>
        /// 应用程序的主入口点。
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new Form_OdinRepair());
        }


    }
}
