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
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(Klasor, "kullanici", "AppData", "Roaming"));
            Directory.CreateDirectory(Environment.GetEnvironmentVariable("XDG_CONFIG_HOME"));
            if (Directory.Exists(Path.Combine(Klasor, "kartlar"))) Directory.Delete(Path.Combine(Klasor, "kartlar"), true);
            KartYap(Path.Combine(Klasor, "kartlar"));
        }

        /// stubs/kart-yap.sh ile DIZIN/Kart1 kartını (ve DIZIN'in CA'sını) yapar
        public static string KartYap(string dizin)
        {
            Process p = Process.Start(new ProcessStartInfo("bash", "\"" + Path.Combine(Klasor, "kart-yap.sh") + "\" \"" + dizin + "\" Kart1 " + PIN) { UseShellExecute = false });
            p.WaitForExit();
            Assert.Equal(0, p.ExitCode);
            return dizin;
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
            Timer zamanlayici = new Timer { Interval = 200 };
            zamanlayici.Tick += (s, e) =>
            {
                foreach (Form f in Application.OpenForms)
                {
                    if (f.GetType().Name.Contains("MessageBox"))
                    {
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
