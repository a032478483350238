/*
 * Starts the Windows Forms app as a single instance. A named Global mutex is held for the whole of
 * Application.Run, so a second launch shows a message and exits. The loaded configuration and the
 * main form are kept in static fields.
 */
using ConfigImendes;
using System;
using System.Windows.Forms;
using System.Threading;

namespace SincronizadorImendes
{
    internal static class Program
    {
        static readonly string mutexName = @"Global\Quasaren.SincronizadorImendes";

        public static ConfigManager.Config config;
        public static Form1 telap;

        [STAThread]
        static void Main()
        {
            using (var mutex = new Mutex(false, mutexName, out bool createdNew))
            {
                if (!createdNew)
                {
                    MessageBox.Show("Há um processo em execução. Feche-o e tente novamente.");
                    return;
                }

                Application.EnableVisualStyles();
                Application.SetCompatibleTextRenderingDefault(false);

                // Loaded before Form1 is constructed, so Program.config is already set while the
                // form is being built.
                config = ConfigManager.Carregar();
                telap = new Form1();
                Application.Run(telap);
            }
        }
    }
}
