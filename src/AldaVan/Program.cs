using System;
using System.Windows.Forms;

namespace AldaVan
{
    static class Program
    {
        /// <summary>
        /// Uygulamanın ana giriş noktası.
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            WindowsFormsSynchronizationContext.AutoInstall = false;    // Mono'da WCF'nin eşzamanlı çağrıları arayüz bağlamında kilitleniyor
            Application.Run(new Main());
        }
    }
}
