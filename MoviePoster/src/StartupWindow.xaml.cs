/*
 * Sets up the main window by registering a process-wide handler that shows any unhandled exception
 * in a message box, then creating a PosterController and starting it. Any exception thrown by
 * start is written to the console instead, so the constructor still completes.
 */
using System;
using System.Timers;
using System.Windows;
using System.Windows.Controls;

namespace MoviePoster
{
    internal class Startup
    {
        public Startup()
        {

        }

    }

    /// <summary>
    /// Interaction logic for StartupWindow.xaml
    /// </summary>
    public partial class StartupWindow : Window
    {
        public StartupWindow()
        {
            InitializeComponent();
            // Registered before the controller starts, so unhandled exceptions raised from here on
            // reach the message box.
            AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(CurrentDomain_UnhandledException);
            PosterController pc = new PosterController();
            try
            {
                pc.start();
            }
            catch (Exception exc)
            {
                Console.WriteLine("Fatal Error in poster controller: " + exc.Message);
            }
            this.Closing += StartupWindow_Closing;
        }

        private void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            // The empty catch swallows any failure from showing the box, so the handler throws
            // nothing further.
            try
            {
                MessageBox.Show("Unknown Fatal Error: " + e.ExceptionObject.ToString());
            }
            catch
            {

            }
        }

        private void StartupWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
        }

        public void showMessageBox(string message)
        {
            MessageBox.Show(message);
        }

    }
}
