/*
 * Keeps a single running instance of the WPF picture viewer by hosting it in the Visual Basic
 * application framework. Main creates the manager and runs it, and for the first process the
 * framework calls OnStartup, which creates and runs the WPF application that shows the main
 * window. Later launches are routed to OnStartupNextInstance in that first process, which
 * activates the existing window and forwards the new command line. The stored WPF application must
 * exist before any next-instance call.
 */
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

    public class SingleInstanceManager : WindowsFormsApplicationBase
    {
        private SingleInstanceApplication myApplication;

        public SingleInstanceManager()
        {
            // Set before Run so the framework checks for an existing instance at startup.
            IsSingleInstance = true;
        }

        protected override bool OnStartup(Microsoft.VisualBasic.ApplicationServices.StartupEventArgs e)
        {
            // first start: run the application, which shows the main window
            myApplication = new SingleInstanceApplication();
            myApplication.Run();
            // WPF Run blocks until the application exits, and returning false then skips the
            // framework's own Windows Forms run loop.
            return false;
        }

        protected override void OnStartupNextInstance(StartupNextInstanceEventArgs e)
        {
            // later start: bring the window up and hand it the new command line
            myApplication.Activate();
            myApplication.PassArguments(e);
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
            // MainWindow is the window created in OnStartup, because WPF makes the first window
            // created the application's MainWindow.
            MainWindow.Activate();
        }

        public void PassArguments(StartupNextInstanceEventArgs e)
        {
            _3D_Picture_Viewer.MainWindow wMainWindow = (_3D_Picture_Viewer.MainWindow)this.MainWindow;
            // The array is sized to the new command line's argument count so that CopyTo fills it
            // exactly.
            string[] saCommandLine = new string[e.CommandLine.Count];
            e.CommandLine.CopyTo(saCommandLine, 0);
            wMainWindow.ProcessArguments(saCommandLine);
        }
    }
}
