/*
 * Starts the Windows Forms message loop with a MainForm as the main window.
 */
using System;
using System.Windows.Forms;

namespace MultiCamServer {
    static class Program {
        [STAThread]
        static void Main() {
            Application.Run(new MainForm());
        }
    }
}
