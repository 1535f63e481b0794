/*
 * Sets up what every test class shares by inheriting from it. The static constructor runs once: it
 * removes folders left by an earlier run, moves the per-user settings folder under the program's
 * folder and makes the Kart1 card. The helpers make further cards, start the server process, log
 * in, and read and close message boxes. The tests share environment variables and folders, so they
 * run one at a time.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace AldaVan.Tests
{
    /// Testlerin ortamı (test sınıfları bundan türer): programın klasöründeki kartlar/Kart1 (PIN 123456, CA'sına politika güvenir)
    public abstract class Ortam
    {
        public const string PIN = "123456";
        public static readonly string Klasor = AppDomain.CurrentDomain.BaseDirectory;

        static Ortam()
        {
            WindowsFormsSynchronizationContext.AutoInstall = false;     // Program.Main'deki gibi
            foreach (string eski in new[] { "kartlar", "kullanici" })
            {
                if (Directory.Exists(Path.Combine(Klasor, eski))) Directory.Delete(Path.Combine(Klasor, eski), true);
            }
            // On Mono the application-data folder follows XDG_CONFIG_HOME, so the program's
            // per-user files land under kullanici and are removed with it on the next run.
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Directory.CreateDirectory(Path.Combine(Klasor, "kullanici", "AppData", "Roaming")).FullName);
            KartYap(Path.Combine(Klasor, "kartlar"));
        }

        /// stubs/kart-yap.sh ile DIZIN/Kart1 kartını (ve DIZIN'in CA'sını) yapar
        public static string KartYap(string dizin)
        {
            // The script gets the folder, the card name and the PIN; a non-zero exit fails the
            // calling test at once.
            Process p = Process.Start(new ProcessStartInfo("bash", "\"" + Path.Combine(Klasor, "kart-yap.sh") + "\" \"" + dizin + "\" Kart1 " + PIN) { UseShellExecute = false });
            p.WaitForExit();
            Assert.Equal(0, p.ExitCode);
            return dizin;
        }

        /// Yerine geçen sunucuları (stubs/Sunucu) ayrı bir süreçte başlatır, hazır olunca verir
        public static Process SunucuBaslat(string imzaciKlasoru, string guncellemeKlasoru)
        {
            Process p = Process.Start(new ProcessStartInfo("mono", "Sunucu.exe \"" + imzaciKlasoru + "\" \"" + guncellemeKlasoru + "\"")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                WorkingDirectory = Klasor
            });
            // The server writes one line once its SOAP host is open, so reading that line waits
            // until the imzaci service can take calls.
            p.StandardOutput.ReadLine();
            return p;
        }

        /// Kart1'de oturum açar, sertifikayı seçer ve PIN ile giriş yapar
        public static clsImza GirisYap()
        {
            clsImza imzaci = new clsImza();
            string[] adlar = null;
            string durum = "";
            Assert.True(imzaci.SessionOpen("Kart1").durum);
            Assert.NotNull(imzaci.SertifikaListesi(ref adlar));
            imzaci.SertifikaSec(adlar[0]);
            Assert.True(imzaci.Login(PIN, ref durum), durum);
            return imzaci;
        }

        /// Mesaj kutusunu kapatır, metnini verir (kutu açılmazsa null)
        public static string MesajKutusu(Action islem)
        {
            string metin = null;
            // A Windows Forms timer ticks on the UI thread, and a shown MessageBox runs its own
            // message loop, so the tick fires while islem is still blocked in the box.
            Timer zamanlayici = new Timer { Interval = 200 };
            zamanlayici.Tick += (s, e) =>
            {
                foreach (Form f in Application.OpenForms)
                {
                    if (f.GetType().Name.Contains("MessageBox"))
                    {
                        // The box text is read through the private field msgbox_text of the form
                        // found by its type name.
                        metin = (string)f.GetType().GetField("msgbox_text", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(f);
                        f.Close();
                        return;
                    }
                }
            };
            zamanlayici.Start();
            islem();
            zamanlayici.Dispose();
            return metin;
        }
    }
}
