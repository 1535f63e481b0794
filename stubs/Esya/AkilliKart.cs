// Yerine geçen kod (stand-in): e-imza kütüphanesinin akıllı kart API'si. Gerçek kart yerine "klasör kart" kullanır:
// okuyucular KART_DIZINI ortam değişkeninin (yoksa programın yanındaki "kartlar" klasörünün) alt klasörleridir;
// bir kart klasöründe atr (ATR, hex), sertifikalar (*.cer, DER) ve anahtar.pfx (özel anahtar, parolası PIN) bulunur.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Xml;
using tr.gov.tubitak.uekae.esya.api.common.crypto;
using tr.gov.tubitak.uekae.esya.api.common.util.bag;
using tr.gov.tubitak.uekae.esya.api.smartcard.config;
using tr.gov.tubitak.uekae.esya.api.smartcard.util;
using tr.gov.tubitak.uekae.esya.api.smartcard.winscard;

namespace tr.gov.tubitak.uekae.esya.api.smartcard.util
{
    public static class KartKlasoru
    {
        public static string Dizin()
        {
            return Environment.GetEnvironmentVariable("KART_DIZINI") ?? Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "kartlar");
        }

        public static string[] Okuyucular()
        {
            if (!Directory.Exists(Dizin())) return new string[0];
            return Directory.GetDirectories(Dizin()).Select(Path.GetFileName).OrderBy(s => s, StringComparer.Ordinal).ToArray();
        }
    }
}

namespace tr.gov.tubitak.uekae.esya.api.smartcard.winscard
{
    public static class WinsCard
    {
        public static byte[] getAtr(string terminal)
        {
            string hex = File.ReadAllText(Path.Combine(KartKlasoru.Dizin(), terminal, "atr")).Trim();
            return Enumerable.Range(0, hex.Length / 2).Select(i => Convert.ToByte(hex.Substring(i * 2, 2), 16)).ToArray();
        }
    }
}

namespace tr.gov.tubitak.uekae.esya.api.smartcard.config
{
    public class CardTypeConfig
    {
        public string Ad;
        public List<string> ATRler;
    }

    public class SmartCardConfigParser
    {
        /// <card-type name="..."><atr>HEX</atr>...</card-type> öğelerini okur
        public List<CardTypeConfig> readConfig(Stream akis)
        {
            XmlDocument doc = new XmlDocument();
            doc.Load(akis);
            return doc.GetElementsByTagName("card-type").Cast<XmlElement>().Select(k => new CardTypeConfig
            {
                Ad = k.GetAttribute("name"),
                ATRler = k.GetElementsByTagName("atr").Cast<XmlElement>().Select(a => a.InnerText.Trim().ToUpper()).ToList()
            }).ToList();
        }
    }
}

namespace tr.gov.tubitak.uekae.esya.api.common.util.bag
{
    public class Pair<T1, T2>
    {
        private T1 mObj1;
        private T2 mObj2;

        public Pair(T1 aObj1, T2 aObj2)
        {
            mObj1 = aObj1;
            mObj2 = aObj2;
        }

        public T1 getmObj1() { return mObj1; }
        public T2 getmObj2() { return mObj2; }
    }
}

namespace tr.gov.tubitak.uekae.esya.api.common.crypto
{
    public abstract class BaseSigner
    {
        /// <summary>
        /// This stub's BaseSigner only hands out the key for its own CMS code; the library's
        /// BaseSigner signs data through its sign method.
        /// </summary>
        internal abstract X509Certificate2 Anahtar();
    }
}

namespace tr.gov.tubitak.uekae.esya.api.crypto.alg
{
    public class SignatureAlg
    {
        public static readonly SignatureAlg RSA_SHA256 = new SignatureAlg("RSA-with-SHA256");
        private string ad;

        private SignatureAlg(string aAd) { ad = aAd; }
        public string getName() { return ad; }
    }
}

namespace tr.gov.tubitak.uekae.esya.api.smartcard.pkcs11
{
    public class CardType
    {
        private static List<CardTypeConfig> turler = new List<CardTypeConfig>();
        internal CardTypeConfig Tur;

        public static void applyCardTypeConfig(List<CardTypeConfig> liste)
        {
            turler = liste;
        }

        internal static CardType Bul(string atr)
        {
            CardTypeConfig tur = turler.FirstOrDefault(t => t.ATRler.Contains(atr));
            if (tur == null) throw new Exception("Kart tipi tanınmadı. ATR : " + atr);
            return new CardType { Tur = tur };
        }
    }

    public static class SmartOp
    {
        public static string[] getCardTerminals()
        {
            return KartKlasoru.Okuyucular();
        }

        public static Pair<long, CardType> getSlotAndCardType(string terminal)
        {
            CardType tur = CardType.Bul(BitConverter.ToString(WinsCard.getAtr(terminal)).Replace("-", ""));
            // The slot here is the terminal's position in the sorted folder list, while the
            // library returns the PKCS#11 slot ID from the card driver.
            return new Pair<long, CardType>(Array.IndexOf(getCardTerminals(), terminal), tur);
        }
    }

    public class SmartCard
    {
        private class Oturum
        {
            public string Klasor;
            public X509Certificate2 Anahtar;
        }

        private static long sonOturum = 0;
        private readonly Dictionary<long, Oturum> oturumlar = new Dictionary<long, Oturum>();

        /// <summary>
        /// The card type is ignored in this stub; the library uses it to load that card's PKCS#11
        /// driver.
        /// </summary>
        public SmartCard(CardType aCardType)
        {
        }

        public long openSession(long slot)
        {
            long no = System.Threading.Interlocked.Increment(ref sonOturum);
            oturumlar[no] = new Oturum { Klasor = Path.Combine(KartKlasoru.Dizin(), SmartOp.getCardTerminals()[slot]) };
            return no;
        }

        public void login(long session, string pin)
        {
            if (oturumlar[session].Anahtar != null) throw new Exception("CKR_USER_ALREADY_LOGGED_IN");
            oturumlar[session].Anahtar = AnahtarAc(oturumlar[session].Klasor, pin);
        }

        public void logout(long session)
        {
            oturumlar[session].Anahtar = null;
        }

        public List<byte[]> getSignatureCertificates(long session)
        {
            return Directory.GetFiles(oturumlar[session].Klasor, "*.cer").OrderBy(s => s, StringComparer.Ordinal).Select(File.ReadAllBytes).ToList();
        }

        public void changePassword(string oldPin, string newPin, long session)
        {
            string klasor = oturumlar[session].Klasor;
            File.WriteAllBytes(Path.Combine(klasor, "anahtar.pfx"), AnahtarAc(klasor, oldPin).Export(X509ContentType.Pkcs12, newPin));
        }

        /// Oturumdaki, seri numarası verilen sertifikanın özel anahtarı (giriş gerekir)
        internal X509Certificate2 Anahtar(long session, byte[] seriNo)
        {
            X509Certificate2 anahtar = oturumlar[session].Anahtar;
            if (anahtar == null) throw new Exception("CKR_USER_NOT_LOGGED_IN");
            if (!anahtar.GetSerialNumber().Reverse().SequenceEqual(seriNo)) throw new Exception("CKR_KEY_HANDLE_INVALID");
            return anahtar;
        }

        private static X509Certificate2 AnahtarAc(string klasor, string pin)
        {
            try
            {
                return new X509Certificate2(Path.Combine(klasor, "anahtar.pfx"), pin, X509KeyStorageFlags.Exportable);
            }
            catch (CryptographicException)
            {
                throw new Exception("CKR_PIN_INCORRECT");
            }
        }
    }

    public class SCSignerWithCertSerialNo : BaseSigner
    {
        private SmartCard kart;
        private long oturum;
        private byte[] seriNo;

        /// <summary>
        /// The slot ID and the algorithm are ignored here, so the signature's algorithm comes from
        /// the CMS code; the library's signer signs with aSigningAlg.
        /// </summary>
        public SCSignerWithCertSerialNo(SmartCard aSmartCard, long aSessionID, long aSlotID, byte[] aSerialNumber, string aSigningAlg)
        {
            kart = aSmartCard;
            oturum = aSessionID;
            seriNo = aSerialNumber;
        }

        internal override X509Certificate2 Anahtar()
        {
            return kart.Anahtar(oturum, seriNo);
        }
    }
}
