using System;
using System.Windows.Forms;

namespace OmegaMCMC
{
    static class Program
    {
        /// <summary>
        /// The entry point: runs Form1.
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.Run(new Form1());
        }
    }
}
