using System;
using System.Windows.Forms;

namespace InstWorkflow
{
    static class Program
    {
        /// <summary>
        /// The program's start: runs the installation window.
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.Run(new EXEForm());
        }
    }
}
