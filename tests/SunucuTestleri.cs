/*
 * Runs clsWebService and clsUpdate against the server process started by Ortam.SunucuBaslat. Each
 * test works in a new folder named with a GUID, so files from another run are never seen. The
 * server is killed in a finally block even when an assertion fails.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.Cryptography.Pkcs;
using System.Text;
using AldaVan.Classes;
using Xunit;

namespace AldaVan.Tests
{
    /// imzaci servisinden gelen belgelerin imzalanması ve güncelleme denetimi, yerine geçen sunuculara karşı
    public class SunucuTestleri : Ortam
    {
        [Fact]
        public void ServistekiBelgelerImzalanipGeriGonderilir()
        {
            string klasor = Path.Combine(Klasor, "imzaci-" + Guid.NewGuid().ToString("N"));
            string bekleyen = Path.Combine(klasor, "bekleyen", "12345678950");
            Directory.CreateDirectory(bekleyen);
            byte[] recete = Encoding.UTF8.GetBytes("<recete><no>7</no></recete>");
            // Pending files are named GUID.ISLEM in the folder of the TC number. The test expects
            // an XML signature back for g1 and a base64 CMS over the same bytes for g2.
            File.WriteAllBytes(Path.Combine(bekleyen, "g1.RECETE"), recete);
            File.WriteAllBytes(Path.Combine(bekleyen, "g2.IBYS-Recete"), recete);

            Main main = new Main { imzaci = GirisYap(), selecedOkuyucu = "Kart1", selecedSertifika = "Ali Veli", currentPass = PIN, TCKIMLIKNO = "12345678950" };
            clsWebService servis = new clsWebService(main);
            Process sunucu = SunucuBaslat(klasor, klasor);
            try
            {
                // Run is called six times, and the test expects both documents to be signed and
                // sent back within these calls.
                for (int i = 0; i < 6; i++) servis.Run();
            }
            finally
            {
                sunucu.Kill();
                sunucu.WaitForExit();
                main.Dispose();
            }

            Assert.Empty(main.LstBasarisiz.Items);
            Assert.Equal("7", ImzaTestleri.XmlDogrula(File.ReadAllBytes(Path.Combine(klasor, "imzali", "g1")))["no"].InnerText);
            SignedCms cms = new SignedCms(new ContentInfo(recete), true);
            cms.Decode(Convert.FromBase64String(File.ReadAllText(Path.Combine(klasor, "imzali", "g2"))));
            cms.CheckSignature(true);
            Assert.Equal(new[] { "Gönderildi - g1", "Gönderildi - g2" }, main.lstBasarili.Items.Cast<string>().OrderBy(s => s));
            Assert.Empty(Directory.GetFiles(bekleyen));

            // With the server killed, later runs cannot reach the service; the test expects
            // exactly one failure entry, starting with the ws error text.
            for (int i = 0; i < 6; i++) servis.Run();
            Assert.StartsWith("Hata oluştu (ws) : ", Assert.Single(main.LstBasarisiz.Items.Cast<string>()));
        }

        [Fact]
        public void EksikKurulumDosyasiIndirilir()
        {
            string klasor = Path.Combine(Klasor, "guncelleme-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(klasor);
            byte[] kurulum = new byte[3000];
            // The fixed seed gives the same 3000 bytes on every run.
            new Random(1).NextBytes(kurulum);
            File.WriteAllBytes(Path.Combine(klasor, "SYVORIA_Installer.exe"), kurulum);
            string indirilen = Path.Combine(Klasor, "SYVORIA_Installer.exe");
            File.Delete(indirilen);

            Process sunucu = SunucuBaslat(klasor, klasor);
            try
            {
                using (Main main = new Main()) new clsUpdate(main).Run();
                Assert.Equal(kurulum, File.ReadAllBytes(indirilen));

                // sürümü farklı kurulum indirilemezse program açılışta kapanmaz
                File.Copy(Path.Combine(Klasor, "AldaVan.exe"), indirilen, true);
                // The local installer is now a copy of AldaVan.exe and the server's copy is empty.
                // The program started next must still be running after eight seconds and must have
                // removed the local installer.
                File.WriteAllBytes(Path.Combine(klasor, "SYVORIA_Installer.exe"), new byte[0]);
                Process program = Process.Start(new ProcessStartInfo("mono", "AldaVan.exe") { UseShellExecute = false, WorkingDirectory = Klasor });
                Assert.False(program.WaitForExit(8000));
                program.Kill();
                Assert.False(File.Exists(indirilen));
            }
            finally
            {
                sunucu.Kill();
                sunucu.WaitForExit();
                File.Delete(indirilen);
                // reinstall.info is removed together with the installer so the next run starts
                // without either file.
                File.Delete(Path.Combine(Klasor, "reinstall.info"));
            }
        }
    }
}
