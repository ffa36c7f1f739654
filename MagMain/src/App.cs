/*
 * The program's start: the working directory becomes the program's folder (the help files and the
 * dummy data are read relative to it), then the main window runs.
 */
using System;
using System.Windows;

namespace MagMain
{
    public class App : Application
    {
        [STAThread]
        public static void Main()
        {
            Environment.CurrentDirectory = AppContext.BaseDirectory;
            new App().Run(new MainWindow());
        }
    }
}
