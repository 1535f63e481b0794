/*
 * Tests the signing calls of clsImza on the Kart1 card made by Ortam. XML signatures are checked
 * with SignedXml and CAdES output with SignedCms, against the same document bytes. Certificate
 * validation is tried with a trusted CA and then an untrusted one. XmlDogrula is also used by
 * SunucuTestleri, so results from the server are checked the same way.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.Pkcs;
using System.Security.Cryptography.Xml;
using System.Text;
using System.Xml;
using Xunit;

namespace AldaVan.Tests
{
    /// İmzalama: XML (Imzala), sertifika doğrulama, CAdES (ImzalaCades) ve in klasörü
    public class ImzaTestleri : Ortam
    {
        private static readonly byte[] Belge = Encoding.UTF8.GetBytes("<recete><no>42</no><ilac>Aspirin</ilac></recete>");

        /// İmzalı XML'i doğrular, içindeki belgeyi verir
        public static XmlElement XmlDogrula(byte[] imzali)
        {
            XmlDocument doc = new XmlDocument { PreserveWhitespace = true };
            doc.Load(new MemoryStream(imzali));
            SignedXml sx = new SignedXml(doc);
            sx.LoadXml(doc.DocumentElement);
            // CheckSignature with no arguments takes the key from the signature's own KeyInfo, so
            // this proves the bytes match that certificate, not that the certificate is trusted.
            Assert.True(sx.CheckSignature());
            Assert.Contains("SigningTime", doc.OuterXml);
            return (XmlElement)doc.GetElementsByTagName("recete")[0];
        }

        [Fact]
        public void XmlImzalanirVeDogrulanir()
        {
            // hata starts at 9, and is set to 9 again before the second call. Imzala is not
            // expected to return 9, so each check for 0 proves that call set it.
            byte hata = 9;
            string mesaj = "";
            clsImza imzaci = GirisYap();
            byte[] imzali = imzaci.Imzala(Belge, true, "", ref hata, ref mesaj);

            Assert.Equal(0, hata);
            Assert.Equal("Aspirin", XmlDogrula(imzali)["ilac"].InnerText);

            hata = 9;
            imzali = imzaci.Imzala(Belge, true, "", ref hata, ref mesaj);     // çıkış yapmadan ikinci imza
            Assert.Equal(0, hata);
            XmlDogrula(imzali);
        }

        [Fact]
        public void GirisYapilmadanImzalanmaz()
        {
            byte hata = 9;
            string mesaj = "";
            // A fresh clsImza has no session and no login, so Imzala gives null and hata 1.
            Assert.Null(new clsImza().Imzala(Belge, true, "", ref hata, ref mesaj));
            Assert.Equal(1, hata);
        }

        [Fact]
        public void CadesImzaIcerigiDogrular()
        {
            byte hata = 0;
            string mesaj = "";
            byte[] cms = GirisYap().ImzalaCades(Belge, ref hata, ref mesaj);

            Assert.Equal(0, hata);
            // The true argument marks the CMS as detached, with Belge supplied as its content, so
            // the check fails if the signature was made over other bytes.
            SignedCms imza = new SignedCms(new ContentInfo(Belge), true);
            imza.Decode(cms);
            imza.CheckSignature(true);
            Assert.Contains("12345678950", imza.SignerInfos[0].Certificate.Subject);
            // 1.2.840.113549.1.9.5 is the PKCS #9 signingTime attribute, required here among the
            // signed attributes.
            Assert.Contains(imza.SignerInfos[0].SignedAttributes.Cast<CryptographicAttributeObject>(), a => a.Oid.Value == "1.2.840.113549.1.9.5");
        }

        [Fact]
        public void SertifikaDogrulama()
        {
            byte hata = 9;
            string mesaj = "";
            clsImza imzaci = GirisYap();
            imzaci.ValidateCertificate = true;
            clsCertValidationPolicyManager.getInstance().reset();
            Assert.True(imzaci.Imzala(Belge, true, "", ref hata, ref mesaj) != null, mesaj + imzaci.SertifikaDurum);
            Assert.Equal(0, hata);

            // KART_DIZINI points the next login at a card made in another folder with its own CA,
            // which the policy does not name. Imzala must therefore stop with hata 2. The finally
            // block clears the variable so later tests use the default cards.
            Environment.SetEnvironmentVariable("KART_DIZINI", KartYap(Path.Combine(Klasor, "kartlar-guvenilmeyen")));
            try
            {
                imzaci = GirisYap();
                imzaci.ValidateCertificate = true;
                Assert.Null(imzaci.Imzala(Belge, true, "", ref hata, ref mesaj));
                Assert.Equal(2, hata);
                Assert.Contains("güvenilen", imzaci.SertifikaDurum);
            }
            finally
            {
                Environment.SetEnvironmentVariable("KART_DIZINI", null);
            }
        }

        [Fact]
        public void InKlasorundekiXmlImzalanir()
        {
            using (Main main = new Main { selecedOkuyucu = "Kart1", selecedSertifika = "Ali Veli", currentPass = PIN })
            {
                Classes.clsFiles dosyalar = new Classes.clsFiles(main);
                // Only a.xml has an .info file beside it. The test expects only that file to be
                // signed into the out folder and removed from in together with its .info file,
                // while b.xml stays untouched.
                File.WriteAllBytes(dosyalar.klasorUserMainIn + "/a.xml", Belge);
                File.WriteAllText(dosyalar.klasorUserMainIn + "/a.info", "");
                File.WriteAllBytes(dosyalar.klasorUserMainIn + "/b.xml", Belge);

                dosyalar.Run();

                Assert.Equal("42", XmlDogrula(File.ReadAllBytes(dosyalar.klasorUserMainOut + "/a.xml"))["no"].InnerText);
                Assert.False(File.Exists(dosyalar.klasorUserMainIn + "/a.xml") || File.Exists(dosyalar.klasorUserMainIn + "/a.info"));
                Assert.True(File.Exists(dosyalar.klasorUserMainIn + "/b.xml"));
                Assert.False(File.Exists(dosyalar.klasorUserMainOut + "/b.xml"));
                Assert.Equal("İmzalandı - a.xml", Assert.Single(main.lstBasarili.Items));
            }
        }
    }
}
