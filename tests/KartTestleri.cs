/*
 * Tests the card side of clsImza: a session on Kart1 and the certificate details read from it, a
 * failed and a good PIN login with logout, and PIN change. Each test builds its own clsImza. The
 * PIN change test works on a card in a separate folder named by KART_DIZINI, so the shared Kart1
 * keeps PIN 123456.
 */
using System;
using Xunit;

namespace AldaVan.Tests
{
    /// Akıllı kart: okuyucular, oturum, sertifika bilgileri, PIN ile giriş, PIN değiştirme
    public class KartTestleri : Ortam
    {
        [Fact]
        public void OturumVeSertifikaBilgileri()
        {
            clsImza imzaci = new clsImza();
            string gecerlilik = "";

            Assert.Contains("Kart1", imzaci.OkuyucuListesi());
            System.IO.File.Copy(System.IO.Path.Combine(Klasor, "kartlar", "ca.cer"), System.IO.Path.Combine(Klasor, "kartlar", "Kart1", "ca.cer"), true);     // nitelikli olmayan bir sertifika da kartta
            Assert.True(imzaci.SessionOpen("Kart1").durum);
            // Only the qualified certificate is expected in the list, so the CA certificate just
            // copied onto the card must be left out.
            Assert.Equal(new[] { "Ali Veli" }, SertifikaAdlari(imzaci));
            imzaci.SertifikaSec("Ali Veli");
            Assert.NotNull(imzaci.SertifikaOption(ref gecerlilik));
            // The test expects the validity text to contain the year two years from now.
            Assert.Contains(DateTime.Now.AddYears(2).Year.ToString(), gecerlilik);
            Assert.Equal("12345678950", imzaci.SertifikaOption_TC());
            Assert.Equal("ali.veli@ornek.test", imzaci.SertifikaOption_EMAIL());
            Assert.Equal("ANKARA", imzaci.SertifikaOption_SEHIR());
        }

        [Fact]
        public void TanimsizKartOturumAcmaz()
        {
            Assert.False(new clsImza().SessionOpen("YokBoyleKart").durum);
        }

        [Fact]
        public void DogruVeYanlisPIN()
        {
            clsImza imzaci = new clsImza();
            string durum = "";
            imzaci.SessionOpen("Kart1");
            imzaci.SertifikaSec(SertifikaAdlari(imzaci)[0]);

            Assert.False(imzaci.Login("999999", ref durum));
            Assert.Equal("Girilen PIN geçersiz.", durum);
            Assert.False(imzaci.Loggedin);
            Assert.True(imzaci.Login(PIN, ref durum));
            Assert.True(imzaci.Loggedin);
            Assert.True(imzaci.Logout());
            Assert.False(imzaci.Loggedin);
        }

        [Fact]
        public void PINDegistirme()
        {
            // The PIN change is stored on the card, so it is made on a card in its own folder;
            // changing Kart1 would break the logins of the other tests.
            string dizin = KartYap(System.IO.Path.Combine(Klasor, "kartlar-pin"));
            Environment.SetEnvironmentVariable("KART_DIZINI", dizin);
            try
            {
                clsImza imzaci = GirisYap();
                string durum = "";

                Assert.Equal("Mevcut şifrenizi girmelisiniz!", MesajKutusu(() => Assert.False(imzaci.passwordChange("", "654321"))));
                Assert.Equal("Yeni şifreniz 6(altı) haneden ve rakamlardan oluşmalıdır!", MesajKutusu(() => Assert.False(imzaci.passwordChange(PIN, "12ab56"))));
                // A successful change shows no message box, so MesajKutusu gives null.
                Assert.Null(MesajKutusu(() => Assert.True(imzaci.passwordChange(PIN, "654321"))));

                // A new clsImza with a new session shows the change was kept on the card: the old
                // PIN is refused and 654321 is accepted.
                clsImza yeni = new clsImza();
                yeni.SessionOpen("Kart1");
                Assert.False(yeni.Login(PIN, ref durum));
                Assert.True(yeni.Login("654321", ref durum));
            }
            finally
            {
                Environment.SetEnvironmentVariable("KART_DIZINI", null);
            }
        }

        private static string[] SertifikaAdlari(clsImza imzaci)
        {
            string[] adlar = null;
            imzaci.SertifikaListesi(ref adlar);
            return adlar;
        }
    }
}
