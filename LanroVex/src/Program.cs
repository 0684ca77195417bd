/*
 * Starts the application with MPSample as its main window.
 */
using System;
using System.Windows.Forms;

namespace LanroVex
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            Application.Run(new MPSample());
        }
    }
}
