// Yerine geçen kod (stand-in): e-imza kütüphanesinin XML imza API'si, System.Security'nin SignedXml'i üzerinde.
// Zarflayan (enveloping) imza yazar: belge ds:Object içinde, sertifika KeyInfo'da, imza zamanı imzalı XAdES SigningTime olarak.
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Text;
using System.Xml;
using tr.gov.tubitak.uekae.esya.api.asn.x509;
using tr.gov.tubitak.uekae.esya.api.common.crypto;
using tr.gov.tubitak.uekae.esya.api.xmlsignature.document;
using tr.gov.tubitak.uekae.esya.api.xmlsignature.reference;

namespace tr.gov.tubitak.uekae.esya.api.xmlsignature.config
{
    public class Config
    {
        internal string OzetYontemi;

        /// xml-signature-config okur; algorithms/digest-method referansların özet yöntemidir
        public Config(Stream aStream)
        {
            XmlDocument doc = new XmlDocument();
            doc.Load(aStream);
            XmlNode ozet = doc.GetElementsByTagName("digest-method")[0];
            OzetYontemi = ozet != null ? ozet.InnerText.Trim() : SignedXml.XmlDsigSHA256Url;
        }
    }
}

namespace tr.gov.tubitak.uekae.esya.api.xmlsignature.document
{
    public class Document
    {
        internal byte[] Veri;
    }

    public class InMemoryDocument : Document
    {
        public InMemoryDocument(byte[] aBytes, string aURI, string aMimeType, string aEncoding) { Veri = aBytes; }
    }
}

namespace tr.gov.tubitak.uekae.esya.api.xmlsignature.reference
{
    public static class ReferenceTypes
    {
        public const string SIGNED_PROPERTIES = "http://uri.etsi.org/01903#SignedProperties";
        public const string XADES = "http://uri.etsi.org/01903/v1.3.2#";
    }
}

namespace tr.gov.tubitak.uekae.esya.api.xmlsignature
{
    public class Context
    {
        public config.Config Config { get; set; }
    }

    public class XMLSignature
    {
        private Context baglam;
        private List<Document> belgeler = new List<Document>();
        private KeyInfo anahtarBilgisi = new KeyInfo();
        private XmlElement imza;

        public DateTime SigningTime { get; set; }

        public XMLSignature(Context aContext) { baglam = aContext; }

        public void addDocument(string aURI, string aMimeType, bool aEmbed)
        {
            // In this stub aMimeType and aEmbed are ignored and aURI is read as a local file, so
            // the document is always embedded in a ds:Object. In the library, aEmbed false keeps
            // the document outside the signature and only refers to it by aURI.
            addDocument(new InMemoryDocument(File.ReadAllBytes(aURI), aURI, aMimeType, null));
        }

        public void addDocument(Document aDocument) { belgeler.Add(aDocument); }

        public void addKeyInfo(ECertificate aCertificate) { anahtarBilgisi.AddClause(new KeyInfoX509Data(aCertificate.Sertifika)); }

        public void sign(BaseSigner aSigner)
        {
            X509Certificate2 anahtar = aSigner.Anahtar();
            XmlDocument doc = new XmlDocument();
            doc.PreserveWhitespace = true;
            // Referanslar (#Id) imza belgesinde çözülür: ds:Object'ler imzanın çıktıdaki yerine de konur
            doc.AppendChild(doc.CreateElement("Signature", SignedXml.XmlDsigNamespaceUrl));

            SignedXml sx = new SignedXml(doc);
            sx.SigningKey = anahtar.PrivateKey;
            sx.SignedInfo.SignatureMethod = SignedXml.XmlDsigRSASHA256Url;
            sx.SignedInfo.CanonicalizationMethod = SignedXml.XmlDsigExcC14NTransformUrl;
            sx.KeyInfo = anahtarBilgisi;
            sx.Signature.Id = "Imza";

            for (int i = 0; i < belgeler.Count; i++)
            {
                XmlDocument belge = new XmlDocument();
                belge.PreserveWhitespace = true;
                belge.Load(new MemoryStream(belgeler[i].Veri));
                Ekle(sx, doc, "Belge" + i, doc.ImportNode(belge.DocumentElement, true), null);
            }

            XmlElement ozellikler = doc.CreateElement("xades", "QualifyingProperties", ReferenceTypes.XADES);
            ozellikler.SetAttribute("Target", "#Imza");
            XmlElement imzali = (XmlElement)ozellikler.AppendChild(doc.CreateElement("xades", "SignedProperties", ReferenceTypes.XADES));
            imzali.SetAttribute("Id", "ImzaOzellikleri");
            imzali.AppendChild(doc.CreateElement("xades", "SignedSignatureProperties", ReferenceTypes.XADES))
                .AppendChild(doc.CreateElement("xades", "SigningTime", ReferenceTypes.XADES))
                .InnerText = XmlConvert.ToString(SigningTime, XmlDateTimeSerializationMode.Local);
            Ekle(sx, doc, "ImzaOzellikleri", ozellikler, ReferenceTypes.SIGNED_PROPERTIES);

            sx.ComputeSignature();
            imza = sx.GetXml();
        }

        private void Ekle(SignedXml sx, XmlDocument doc, string id, XmlNode icerik, string tur)
        {
            DataObject nesne = new DataObject();
            nesne.Data = doc.CreateDocumentFragment().AppendChild(icerik).ParentNode.ChildNodes;
            if (tur == null) nesne.Id = id;
            sx.AddObject(nesne);
            doc.DocumentElement.AppendChild(doc.ImportNode(nesne.GetXml(), true));
            Reference referans = new Reference("#" + id);
            referans.DigestMethod = baglam.Config.OzetYontemi;
            referans.AddTransform(new XmlDsigExcC14NTransform());
            if (tur != null) referans.Type = tur;
            sx.AddReference(referans);
        }

        public byte[] write() { return Encoding.UTF8.GetBytes(imza.OuterXml); }
    }
}
