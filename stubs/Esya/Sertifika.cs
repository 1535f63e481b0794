// Yerine geçen kod (stand-in): e-imza kütüphanesinin sertifika ve sertifika doğrulama API'si.
// Politika dosyası güvenilen sertifikaları adlandırır: <policy><trusted-certificate>kartlar/ca.cer</trusted-certificate></policy>
// (göreli yollar programın klasörüne göre). Sertifika, temel zamanda geçerliyse ve güvenilen bir sertifika
// tarafından verilmişse (imzası doğrulanarak) VALID sayılır.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Xml;
using tr.gov.tubitak.uekae.esya.api.asn;
using tr.gov.tubitak.uekae.esya.api.asn.x509;
using tr.gov.tubitak.uekae.esya.api.certificate.validation.check.certificate;
using tr.gov.tubitak.uekae.esya.api.certificate.validation.policy;
using tr.gov.tubitak.uekae.esya.api.common.util.bag;

namespace tr.gov.tubitak.uekae.esya.api.asn
{
    /// DER okuyucu ve ASN.1 tam sayısı
    public class Asn1BigInteger
    {
        private byte[] veri;

        public Asn1BigInteger(byte[] aVeri) { veri = aVeri; }
        public byte[] GetData() { return veri; }

        /// i konumundaki öğenin etiketini verir; i içeriğin başına, son içeriğin sonuna gelir
        internal static int DerOku(byte[] b, ref int i, out int son)
        {
            int etiket = b[i++], uzunluk = b[i++];
            if (uzunluk > 0x80)
            {
                int n = uzunluk - 0x80;
                for (uzunluk = 0; n > 0; n--) uzunluk = uzunluk * 256 + b[i++];
            }
            son = i + uzunluk;
            return etiket;
        }
    }
}

namespace tr.gov.tubitak.uekae.esya.api.asn.x509
{
    public class ECertificate
    {
        internal readonly X509Certificate2 Sertifika;

        public ECertificate(byte[] aCertBytes) { Sertifika = new X509Certificate2(aCertBytes); }

        public EName getSubject() { return new EName(Sertifika.SubjectName.RawData); }
        public Asn1BigInteger getSerialNumber() { return new Asn1BigInteger(Sertifika.GetSerialNumber().Reverse().ToArray()); }
        public DateTime getNotBefore() { return Sertifika.NotBefore; }
        public DateTime getNotAfter() { return Sertifika.NotAfter; }
        public byte[] getBytes() { return Sertifika.RawData; }

        /// qcStatements eklentisi (1.3.6.1.5.5.7.1.3) varsa nitelikli sertifikadır
        public bool isQualifiedCertificate() { return Sertifika.Extensions["1.3.6.1.5.5.7.1.3"] != null; }
    }

    public class EName
    {
        private readonly Dictionary<string, string> oznitelikler = new Dictionary<string, string>();

        /// Name ::= SEQUENCE OF SET OF SEQUENCE { OID, değer }
        internal EName(byte[] der)
        {
            int i = 0, son, kumeSon, oidSon, degerSon;
            Asn1BigInteger.DerOku(der, ref i, out son);
            while (i < son)
            {
                Asn1BigInteger.DerOku(der, ref i, out kumeSon);
                while (i < kumeSon)
                {
                    Asn1BigInteger.DerOku(der, ref i, out oidSon);   // SEQUENCE
                    Asn1BigInteger.DerOku(der, ref i, out oidSon);   // OID
                    StringBuilder oid = new StringBuilder(der[i] / 40 + "." + der[i] % 40);
                    long parca = 0;
                    for (i++; i < oidSon; i++)
                    {
                        parca = parca * 128 + (der[i] & 0x7F);
                        if (der[i] < 0x80) { oid.Append("." + parca); parca = 0; }
                    }
                    Asn1BigInteger.DerOku(der, ref i, out degerSon);
                    oznitelikler[oid.ToString()] = Encoding.UTF8.GetString(der, i, degerSon - i);
                    i = degerSon;
                }
            }
        }

        private string Bul(string oid)
        {
            string deger;
            return oznitelikler.TryGetValue(oid, out deger) ? deger : null;
        }

        public string getCommonNameAttribute() { return Bul("2.5.4.3"); }
        public string getSerialNumberAttribute() { return Bul("2.5.4.5"); }
        public string getEmailAttribute() { return Bul("1.2.840.113549.1.9.1"); }
        public string getLocalityNameAttribute() { return Bul("2.5.4.7"); }
    }
}

namespace tr.gov.tubitak.uekae.esya.api.certificate.validation.policy
{
    public class ValidationPolicy
    {
        internal List<string> Guvenilenler = new List<string>();
    }

    public static class PolicyReader
    {
        public static ValidationPolicy readValidationPolicy(string path)
        {
            using (FileStream akis = new FileStream(path, FileMode.Open, FileAccess.Read))
            {
                return readValidationPolicy(akis);
            }
        }

        public static ValidationPolicy readValidationPolicy(Stream akis)
        {
            XmlDocument doc = new XmlDocument();
            doc.Load(akis);
            ValidationPolicy politika = new ValidationPolicy();
            foreach (XmlElement e in doc.GetElementsByTagName("trusted-certificate"))
            {
                politika.Guvenilenler.Add(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, e.InnerText.Trim()));
            }
            return politika;
        }
    }
}

namespace tr.gov.tubitak.uekae.esya.api.certificate.validation.check.certificate
{
    public enum CertificateStatus
    {
        VALID,
        NOT_VALID
    }
}

namespace tr.gov.tubitak.uekae.esya.api.certificate.validation
{
    public class ValidationSystem
    {
        internal ValidationPolicy Politika;
        internal DateTime Zaman = DateTime.UtcNow;

        public void setBaseValidationTime(DateTime aTime) { Zaman = aTime.ToUniversalTime(); }
    }

    public class CertificateStatusInfo : Pair<CertificateStatus, string>
    {
        internal CertificateStatusInfo(CertificateStatus aDurum, string aMesaj) : base(aDurum, aMesaj) { }

        public CertificateStatus getCertificateStatus() { return getmObj1(); }
        public string getDetailedMessage() { return getmObj2(); }
    }

    public static class CertificateValidation
    {
        public static ValidationSystem createValidationSystem(ValidationPolicy policy)
        {
            return new ValidationSystem { Politika = policy };
        }

        /// <summary>
        /// This stub only compares the base time with the validity period and then looks for one
        /// certificate named in the policy whose subject equals the issuer and whose RSA key
        /// verifies the tbsCertificate signature with SHA-256 and PKCS#1 padding. The library
        /// follows the policy through the chain and its revocation checks, so passing here proves
        /// less, and no other key or hash type can give VALID here.
        /// </summary>
        public static CertificateStatusInfo validateCertificate(ValidationSystem vs, ECertificate cert)
        {
            X509Certificate2 s = cert.Sertifika;
            if (vs.Zaman < s.NotBefore.ToUniversalTime() || vs.Zaman > s.NotAfter.ToUniversalTime())
                return new CertificateStatusInfo(CertificateStatus.NOT_VALID, "Sertifika geçerlilik süresi dışında.");

            // Certificate ::= SEQUENCE { tbsCertificate, signatureAlgorithm, signatureValue BIT STRING }
            byte[] der = s.RawData;
            int i = 0, son, tbsBas;
            Asn1BigInteger.DerOku(der, ref i, out son);
            tbsBas = i;
            Asn1BigInteger.DerOku(der, ref i, out son);
            byte[] tbs = der.Skip(tbsBas).Take(son - tbsBas).ToArray();
            i = son;
            Asn1BigInteger.DerOku(der, ref i, out son);
            i = son;
            Asn1BigInteger.DerOku(der, ref i, out son);
            byte[] imza = der.Skip(i + 1).Take(son - i - 1).ToArray();

            foreach (string dosya in vs.Politika.Guvenilenler)
            {
                X509Certificate2 kok = new X509Certificate2(dosya);
                if (kok.SubjectName.RawData.SequenceEqual(s.IssuerName.RawData)
                    && ((RSA)kok.PublicKey.Key).VerifyData(tbs, imza, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1))
                    return new CertificateStatusInfo(CertificateStatus.VALID, "Sertifika geçerli.");
            }
            return new CertificateStatusInfo(CertificateStatus.NOT_VALID, "Sertifika güvenilen bir sertifika tarafından verilmemiş.");
        }
    }
}
