// Yerine geçen kod (stand-in): e-imza kütüphanesinin CMS (CAdES-BES) imza API'si, System.Security'nin SignedCms'i üzerinde.
using System;
using System.Collections.Generic;
using System.Security.Cryptography.Pkcs;
using System.Security.Cryptography.X509Certificates;
using tr.gov.tubitak.uekae.esya.api.asn.x509;
using tr.gov.tubitak.uekae.esya.api.certificate.validation;
using tr.gov.tubitak.uekae.esya.api.certificate.validation.check.certificate;
using tr.gov.tubitak.uekae.esya.api.certificate.validation.policy;
using tr.gov.tubitak.uekae.esya.api.cmssignature.attribute;
using tr.gov.tubitak.uekae.esya.api.cmssignature.validation;
using tr.gov.tubitak.uekae.esya.api.common.crypto;

namespace tr.gov.tubitak.uekae.esya.api.cmssignature
{
    public interface ISignable
    {
        byte[] getContentData();
    }

    public class SignableByteArray : ISignable
    {
        private byte[] veri;

        public SignableByteArray(byte[] aByteArray) { veri = aByteArray; }
        public byte[] getContentData() { return veri; }
    }
}

namespace tr.gov.tubitak.uekae.esya.api.cmssignature.attribute
{
    public static class EParameters
    {
        public const string P_CERT_VALIDATION_POLICY = "P_CERT_VALIDATION_POLICY";
        public const string P_VALIDATE_CERTIFICATE_BEFORE_SIGNING = "P_VALIDATE_CERTIFICATE_BEFORE_SIGNING";
    }
}

namespace tr.gov.tubitak.uekae.esya.api.cmssignature.validation
{
    public class CertificateValidationException : Exception
    {
        private CertificateStatusInfo durum;

        public CertificateValidationException(CertificateStatusInfo aDurum) : base(aDurum.getDetailedMessage()) { durum = aDurum; }
        public CertificateStatusInfo getCertStatusInfo() { return durum; }
    }
}

namespace tr.gov.tubitak.uekae.esya.api.cmssignature.signature
{
    public enum ESignatureType
    {
        TYPE_BES
    }

    public class BaseSignedData
    {
        private SignedCms cms;

        /// aEncapsulate: içerik imzanın içinde taşınır mı
        public void addContent(ISignable aContent, bool aEncapsulate)
        {
            cms = new SignedCms(new ContentInfo(aContent.getContentData()), !aEncapsulate);
        }

        /// <summary>
        /// aType and aOptionalAttributes are ignored here and only a signing time is added, while
        /// the library puts the given optional attributes into the signature.
        /// </summary>
        public void addSigner(ESignatureType aType, ECertificate aCer, BaseSigner aSigner, List<object> aOptionalAttributes, Dictionary<string, object> aParameters)
        {
            object dogrula;
            if (aParameters.TryGetValue(EParameters.P_VALIDATE_CERTIFICATE_BEFORE_SIGNING, out dogrula) && (bool)dogrula)
            {
                ValidationSystem vs = CertificateValidation.createValidationSystem((ValidationPolicy)aParameters[EParameters.P_CERT_VALIDATION_POLICY]);
                CertificateStatusInfo durum = CertificateValidation.validateCertificate(vs, aCer);
                if (durum.getCertificateStatus() != CertificateStatus.VALID) throw new CertificateValidationException(durum);
            }

            CmsSigner imzalayan = new CmsSigner(aSigner.Anahtar());
            imzalayan.IncludeOption = X509IncludeOption.EndCertOnly;
            imzalayan.SignedAttributes.Add(new Pkcs9SigningTime(DateTime.Now));
            cms.ComputeSignature(imzalayan);
        }

        public byte[] getEncoded() { return cms.Encode(); }
    }
}
