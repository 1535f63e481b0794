/*
 * Keeps one shared card session, opened lazily on the first terminal where slot lookup, card type
 * and session opening all succeed. Callers pick a signing certificate and log in to get an
 * RSA-SHA256 signer for it. Logging out drops the instance, so the next getInstance opens a new
 * session.
 */
using System;

using tr.gov.tubitak.uekae.esya.api.asn.x509;
using tr.gov.tubitak.uekae.esya.api.common.crypto;
using tr.gov.tubitak.uekae.esya.api.common.util.bag;
using tr.gov.tubitak.uekae.esya.api.crypto.alg;
using tr.gov.tubitak.uekae.esya.api.smartcard.pkcs11;

public class SmartCardManager
{
    private static SmartCardManager instance;
    private SmartCard smartCard;
    private long session;
    private long slot;

    /// <summary>
    /// Kartı takılı ilk okuyucuda oturum açar
    /// </summary>
    private SmartCardManager()
    {
        // Any failure on a terminal is swallowed and the next one is tried; with no terminals, or
        // all of them failing, the constructor throws.
        foreach (string terminal in SmartOp.getCardTerminals())
        {
            try
            {
                Pair<long, CardType> sc = SmartOp.getSlotAndCardType(terminal);
                slot = sc.getmObj1();
                smartCard = new SmartCard(sc.getmObj2());
                session = smartCard.openSession(slot);
                return;
            }
            catch (Exception)
            {
            }
        }

        throw new Exception("Kart takılı okuyucu bulunamadı.");
    }

    public static SmartCardManager getInstance()
    {
        if (instance == null)
        {
            instance = new SmartCardManager();
        }

        return instance;
    }

    /// <summary>
    /// Karttaki ilk imza sertifikası (checkIsQualified: nitelikli, checkBeingNonQualified: niteliksiz olmalı)
    /// </summary>
    public ECertificate getSignatureCertificate(bool checkIsQualified, bool checkBeingNonQualified)
    {
        foreach (byte[] bytes in smartCard.getSignatureCertificates(session))
        {
            ECertificate cert = new ECertificate(bytes);

            // Flags: (false,false) takes the first certificate, (true,false) the first qualified
            // one and (false,true) the first non-qualified one; (true,true) matches none, so it
            // always ends in the throw below.
            if ((!checkIsQualified || cert.isQualifiedCertificate()) && (!checkBeingNonQualified || !cert.isQualifiedCertificate()))
            {
                return cert;
            }
        }

        throw new Exception("Kartta uygun imza sertifikası bulunamadı.");
    }

    /// <summary>
    /// Karta giriş yapar ve sertifikanın imzalayıcısını verir
    /// </summary>
    public BaseSigner getSigner(string pin, ECertificate cert)
    {
        smartCard.login(session, pin);

        return new SCSignerWithCertSerialNo(smartCard, session, slot, cert.getSerialNumber().GetData(), SignatureAlg.RSA_SHA256.getName());
    }

    /// <summary>
    /// Karttan çıkış; sonraki getInstance() oturumu yeniden açar
    /// </summary>
    public void logout()
    {
        smartCard.logout(session);
        instance = null;
    }
}
