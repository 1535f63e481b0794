/*
 * Builds an XML signature configuration document from a string constant and returns it as a
 * readable stream. getConfigFile calls configText, writes the text into a new in-memory stream and
 * rewinds it, so a consumer can parse it as it would a file. The text sets the locale, an HTTP
 * timeout, reference resolvers, a timestamp server, the digest method, certificate validation
 * rules and a chain of validator profiles. Nothing is read from disk and no state is kept between
 * calls, so every call returns a fresh, independent stream at position zero.
 */
using System.IO;

namespace AldaVan.Classes
{
    /// <summary>
    /// Static holder with no fields, so there is no cache to clear: an edit to the string takes
    /// effect on the next call.
    /// </summary>
    public static class clsConfig
    {
        /// <summary>
        /// Returns a new MemoryStream that the caller owns. It is left open and positioned at its
        /// start, ready for a single forward read of the whole document.
        /// </summary>
        public static Stream getConfigFile()
        {
            MemoryStream msReturn = new MemoryStream();
            // The writer is not disposed here, because closing a StreamWriter also closes the
            // stream it wraps, which would leave the returned MemoryStream unusable. Its default
            // encoding is UTF-8 without a byte order mark, which matches the encoding named in the
            // XML declaration.
            StreamWriter swWrite = new StreamWriter(msReturn);
            // configText is called afresh on each call, so the stream always holds the current
            // constant text; any settings change must be made in that string.
            swWrite.Write(configText());
            // StreamWriter buffers its output. Without this flush the MemoryStream could still be
            // empty or cut short when it is returned, and the parser would see no document or a
            // truncated one.
            swWrite.Flush();
            // Writing leaves the position at the end of the data. Rewinding to zero makes the
            // first read start at the XML declaration instead of returning no bytes.
            msReturn.Position = 0;
            return msReturn;
        }
        /// <summary>
        /// Concatenates fragments with no line breaks between them, so the resulting XML sits on a
        /// single line. The C-style comments after some fragments belong to the C# source and do
        /// not appear in the output, while the XML comments inside the fragments do.
        /// </summary>
        private static string configText()
        {
            // Worked values: the HTTP connection timeout is 2000 ms, that is 2 seconds; the grace
            // period is 0 seconds; revocation data may be up to 17280000 seconds old, which is
            // 17280000 / 86400 = 200 days. Five resolver classes are listed. Through
            // inherit-validators-from, the profiles form a chain from XMLDSig, which lists no
            // validators, up to XAdES_A: BES lists seven, EPES one, T one, C four, X two, X_L four
            // and A one, plus one entry that is commented out. Two policy files are given as
            // relative paths: a default one and one chosen by the for attribute.
            return "" +
            "<?xml version=\"1.0\" encoding=\"UTF-8\"?>" +
            "<xml-signature-config xmlns=\"http://uekae.tubitak.gov.tr/xml/signature#\">" +
            "    <locale language=\"tr\" country=\"TR\"/>" +
            "    <http>" +
            "        <proxy-host></proxy-host>" +
            "        <proxy-port></proxy-port>" +
            "        <proxy-username></proxy-username>" +
            "        <proxy-password></proxy-password>" +
            "        <basic-authentication-username></basic-authentication-username>" +
            "        <basic-authentication-password></basic-authentication-password>" +
            "        <connection-timeout-in-milliseconds>2000</connection-timeout-in-milliseconds>" + /* HTTP connection timeout */
            "    </http>" +
            "    <!--" +
            "    IdResolver, DOMResolver, HttpResolver, XPointerResolver, FileResolver;" + /* valid values */
            "    -->" +
            "    <resolvers>" +
            "        <resolver class=\"tr.gov.tubitak.uekae.esya.api.xmlsignature.resolver.IdResolver\"/>" +
            "        <resolver class=\"tr.gov.tubitak.uekae.esya.api.xmlsignature.resolver.DOMResolver\"/>" +
            "        <resolver class=\"tr.gov.tubitak.uekae.esya.api.xmlsignature.resolver.HttpResolver\"/>" +
            "        <resolver class=\"tr.gov.tubitak.uekae.esya.api.xmlsignature.resolver.XPointerResolver\"/>" +
            "        <resolver class=\"tr.gov.tubitak.uekae.esya.api.xmlsignature.resolver.FileResolver\"/>" +
            "    </resolvers>" +
            "    <timestamp-server>" +
            "        <host>http://tzd.kamusm.gov.tr</host>" +
            "        <digest-alg>SHA-256</digest-alg>" +
            "        <!-- leave below settings blank, if not ESYA Timestamp Server! -->" +
            "\t\t<!-- for test timestamp account mail to bilgi@kamusm.gov.tr  -->" +
            "        <userid>user_id</userid>" +
            "        <password>password</password>" +
            "    </timestamp-server>" +
            "    <algorithms>" +
            "        <digest-method>http://www.w3.org/2001/04/xmlenc#sha256</digest-method>" +
            "    </algorithms>" +
            "    <validation>" +
            "        <!-- default policy for certificate validation -->" +
            "        <certificate-validation-policy-file>config/certval-policy-test.xml</certificate-validation-policy-file>" +
            "        <certificate-validation-policy-file for=\"MaliMuhurCertificate\">config/certval-policy-malimuhur.xml</certificate-validation-policy-file>" +
            "        <!-- grace period is the time that needs to pass to get exact revocation info-->" +
            "        <grace-period-in-seconds>0</grace-period-in-seconds>" +
            "        <!-- how old revocation data should be accepted? -->" +
            "        <last-revocation-period-in-seconds>17280000</last-revocation-period-in-seconds>" +
            "        <!-- compare resolved policy with the one at policy uri, if indicated -->" +
            "        <check-policy-uri>false</check-policy-uri>" +
            "        <!-- loosening below 2 settings will cause warnings instead of validation failure -->" +
            "        <!-- referenced validation data must be used for cert validation is set true -->" +
            "        <force-strict-reference-use>true</force-strict-reference-use>" +
            "        <!-- validation data must be published after creation ifs set true, requires grace period for signers -->" +
            "        <use-validation-data-published-after-creation>false</use-validation-data-published-after-creation>" +
            "        <validate-certificate-before-signing>false</validate-certificate-before-signing>" +
            "        <validate-timestamp-while-signing>false</validate-timestamp-while-signing>" +
            "        <!-- if there is a signing time in the signature, decide if you want to trust -->" +
            "        <trust-signing-time>false</trust-signing-time>" +
            "        <validators>" +
            "            <!--" +
            "            valid profile types are XMLDSig, XAdES_BES, XAdES_EPES,  XAdES_T," +
            "            XAdES_C, XAdES_X, XAdES_X_L and XAdES_A" +
            "            -->" +
            "            <profile type=\"XMLDSig\">" +
            "            </profile>" +
            "            <profile type=\"XAdES_BES\" inherit-validators-from=\"XMLDSig\">" +
            "                <validator class=\"tr.gov.tubitak.uekae.esya.api.xmlsignature.validator.AllDataObjectsTimeStampValidator\"/>" +
            "                <validator class=\"tr.gov.tubitak.uekae.esya.api.xmlsignature.validator.DataObjectFormatValidator\"/>" +
            "                <validator class=\"tr.gov.tubitak.uekae.esya.api.xmlsignature.validator.IndividualDataObjectsTimeStampValidator\"/>" +
            "                <validator class=\"tr.gov.tubitak.uekae.esya.api.xmlsignature.validator.SigningCertificateValidator\"/>" +
            "                <validator class=\"tr.gov.tubitak.uekae.esya.api.xmlsignature.validator.SigningTimeValidator\"/>" +
            "                <validator class=\"tr.gov.tubitak.uekae.esya.api.xmlsignature.validator.TurkishESigProfileAttributeValidator\"/>" +
            "                <validator class=\"tr.gov.tubitak.uekae.esya.api.xmlsignature.validator.TurkishESigProfileValidator\"/>" +
            "            </profile>" +
            "            <profile type=\"XAdES_EPES\" inherit-validators-from=\"XAdES_BES\" >" +
            "                <validator class=\"tr.gov.tubitak.uekae.esya.api.xmlsignature.validator.SignaturePolicyValidator\"/>" +
            "            </profile>" +
            "            <profile type=\"XAdES_T\" inherit-validators-from=\"XAdES_EPES\">" +
            "                <validator class=\"tr.gov.tubitak.uekae.esya.api.xmlsignature.validator.SignatureTimeStampValidator\"/>" +
            "            </profile>" +
            "            <profile type=\"XAdES_C\" inherit-validators-from=\"XAdES_T\">" +
            "                <validator class=\"tr.gov.tubitak.uekae.esya.api.xmlsignature.validator.CompleteCertificateRefsValidator\"/>" +
            "                <validator class=\"tr.gov.tubitak.uekae.esya.api.xmlsignature.validator.CompleteRevocationRefsValidator\"/>" +
            "                <validator class=\"tr.gov.tubitak.uekae.esya.api.xmlsignature.validator.AttributeCertificateRefsValidator\"/>" +
            "                <validator class=\"tr.gov.tubitak.uekae.esya.api.xmlsignature.validator.AttributeRevocationRefsValidator\"/>" +
            "            </profile>" +
            "            <profile type=\"XAdES_X\" inherit-validators-from=\"XAdES_C\">" +
            "                <validator class=\"tr.gov.tubitak.uekae.esya.api.xmlsignature.validator.SigAndRefsTimestampValidator\"/>" +
            "                <validator class=\"tr.gov.tubitak.uekae.esya.api.xmlsignature.validator.RefsOnlyTimestampValidator\"/>" +
            "            </profile>" +
            "            <profile type=\"XAdES_X_L\" inherit-validators-from=\"XAdES_X\">" +
            "                <validator class=\"tr.gov.tubitak.uekae.esya.api.xmlsignature.validator.CertificateValuesValidator\"/>" +
            "                <validator class=\"tr.gov.tubitak.uekae.esya.api.xmlsignature.validator.RevocationValuesValidator\"/>" +
            "                <validator class=\"tr.gov.tubitak.uekae.esya.api.xmlsignature.validator.AttrAuthoritiesCertValuesValidator\"/>" +
            "                <validator class=\"tr.gov.tubitak.uekae.esya.api.xmlsignature.validator.AttributeRevocationValuesValidator\"/>" +
            "            </profile>" +
            "            <profile type=\"XAdES_A\" inherit-validators-from=\"XAdES_X_L\">" +
            "                <validator class=\"tr.gov.tubitak.uekae.esya.api.xmlsignature.validator.ArchiveTimestampValidator\"/>" +
            "                <!--validator class=\"tr.gov.tubitak.uekae.esya.api.xmlsignature.validator.\"/-->" +
            "            </profile>" +
            "        </validators>" +
            "    </validation>" +
            "    <parameters>" +
            "        <!-- should referenced validation data be written to signature dir, or" +
            "        certvalidation is configured to write that data to somewhere" +
            "        eg local cert store? -->" +
            "        <write-referencedvalidationdata-to-file-on-upgrade value=\"false\"/>" +
            "        " +
            "    </parameters>" +
            "</xml-signature-config>";
        }
    }
}
