using System;
using System.Windows.Forms;

namespace ConverterConfigurator
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            // Under Mono a WCF reply awaited on the UI thread (Activate, Deactivate) is otherwise posted to that same thread.
            WindowsFormsSynchronizationContext.AutoInstall = false;
            Application.Run(new Form1());
        }
    }
}
