/*
 * Sets up log4net's basic console logging and Windows Forms visual styles, then runs the main
 * window on an STA thread until it closes.
 */
using System;
using System.Windows.Forms;
using log4net.Config;

namespace PlcKit
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            BasicConfigurator.Configure();
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new MainWindow());
        }
    }
}
