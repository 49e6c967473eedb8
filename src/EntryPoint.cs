using System;
using System.Collections.Generic;
using System.Windows;
using Microsoft.VisualBasic.ApplicationServices;

namespace SingleInstanceDetection
{
    public class EntryPoint
    {
        [STAThread]
        public static void Main(string[] args)
        {
            SingleInstanceManager sim = new SingleInstanceManager();
            sim.Run(args);
        }
    }

    public class SingleInstanceApplication : System.Windows.Application
    {
        protected override void OnStartup(System.Windows.StartupEventArgs e)
        {
            base.OnStartup(e);
            _3D_Picture_Viewer.MainWindow wMain = new _3D_Picture_Viewer.MainWindow();
            wMain.Show();
        }

        public void Activate()
        {
            MainWindow.Activate();
        }

        public void PassArguments(StartupNextInstanceEventArgs e)
        {
            _3D_Picture_Viewer.MainWindow wMainWindow = (_3D_Picture_Viewer.MainWindow)this.MainWindow;
            string[] saCommandLine = new string[e.CommandLine.Count];
            e.CommandLine.CopyTo(saCommandLine, 0);
            wMainWindow.ProcessArguments(saCommandLine);
        }
    }
}
