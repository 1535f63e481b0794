/*
 * Drives a smart-card signing workflow: it opens a card session, picks a qualified signing
 * certificate, logs in with the PIN and signs data as XML or as CAdES-BES. A caller is expected to
 * run SessionOpen first, then SertifikaSec (which reads the card through SertifikaListesi) and
 * Login, because Imzala relies on the SmartCard, Session, Slot and SigningCert fields those calls
 * fill and refuses to sign while Loggedin is false. The signing Context is built once and reused
 * until Logout or dispose drop it. When that Context can't be loaded, Imzala saves the PIN
 * encrypted for the current Windows user and restarts the program. ImzalaCades takes a separate
 * route through the SmartCardManager singleton and uses only the stored PIN from this object's
 * login state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Security.Cryptography;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Windows.Forms;
using System.Diagnostics;
using System.Threading;
using Microsoft.Win32;

using tr.gov.tubitak.uekae.esya.api.smartcard.pkcs11;
using tr.gov.tubitak.uekae.esya.api.asn.x509;
using tr.gov.tubitak.uekae.esya.api.cmssignature;
using tr.gov.tubitak.uekae.esya.api.cmssignature.attribute;
using tr.gov.tubitak.uekae.esya.api.cmssignature.signature;
using tr.gov.tubitak.uekae.esya.api.cmssignature.validation;
using tr.gov.tubitak.uekae.esya.api.certificate.validation.check.certificate;
using tr.gov.tubitak.uekae.esya.api.certificate.validation;
using tr.gov.tubitak.uekae.esya.api.crypto.alg;
using tr.gov.tubitak.uekae.esya.api.xmlsignature;
using tr.gov.tubitak.uekae.esya.api.xmlsignature.document;
using tr.gov.tubitak.uekae.esya.api.xmlsignature.reference;
using tr.gov.tubitak.uekae.esya.api.common.crypto;
using tr.gov.tubitak.uekae.esya.api.common.util.bag;
using tr.gov.tubitak.uekae.esya.api.smartcard.winscard;
using tr.gov.tubitak.uekae.esya.api.smartcard.config;
using tr.gov.tubitak.uekae.esya.api.smartcard.util;
using tr.gov.tubitak.uekae.esya.api.certificate.validation.policy;
using tr.gov.tubitak.uekae.esya.api.asn;
using tr.gov.tubitak.uekae.esya.api.common.util;
using log4net;
using AldaVan.Classes;


public partial class clsImza
{
    /// <summary>
    /// Static, so every instance shares these; ImzalaCades and Imzala rebuild the paths from the
    /// startup folder on each call.
    /// </summary>
    protected static string ROOT_DIR;
    protected static string CONFIG;
    protected static string BASE_DIR;
    protected static string POLICY_FILE;
    protected static string POLICY_FILE_CRL;
    protected static string PFX_FILE;
    protected static string PFX_PASS;
    protected static string PIN;
    protected static string LICENSE;

    /// <summary>
    /// Set by SessionOpen from the card type found for the chosen reader; login, logout, signing
    /// and PIN change all go through it.
    /// </summary>
    private SmartCard SmartCard;                 //akıllı kart nesnesi
    /// <summary>
    /// Session handle returned by openSession; it must be open before Login, SertifikaListesi or
    /// Imzala can work.
    /// </summary>
    private long Session;
    /// <summary>
    /// Written in Login's finally block, so it mirrors the last login attempt; Logout clears it and
    /// Imzala stops with Hata 1 while it is false.
    /// </summary>
    public bool Loggedin;                        //karta giriş kontrolü
    /// <summary>
    /// When true, Imzala runs SertifikaDogrula before signing; Logout resets it to false.
    /// </summary>
    public bool ValidateCertificate = false;             //sertifika doğrulama kontrolü
    /// <summary>
    /// Slot id taken from the reader name in SessionOpen and used when the signer is built.
    /// </summary>
    private long Slot;                           //kart slot
    /// <summary>
    /// Receives the detailed status text from SertifikaDogrula.
    /// </summary>
    public string SertifikaDurum = "";
    /// <summary>
    /// Built fresh inside each Imzala call and cleared after signing and on Logout.
    /// </summary>
    private BaseSigner Signer = null;
    private bool LisansLoad = false;
    /// <summary>
    /// Startup folder with a trailing backslash; the license, config, log and restart file paths
    /// are built from it.
    /// </summary>
    public string SystemPath = "";

    /// <summary>
    /// Chosen by SertifikaSec by common name; HKey, Imzala and the SertifikaOption methods read it
    /// and treat null as "nothing selected".
    /// </summary>
    private ECertificate SigningCert = null;
    /// <summary>
    /// Created lazily by Imzala and reused across calls; dispose and Logout set it to null so the
    /// next Imzala loads the config again.
    /// </summary>
    private Context Context = null;
    /// <summary>
    /// PIN from the last successful Login; ImzalaCades uses it to get a signer and Imzala writes it
    /// encrypted to disk before a restart.
    /// </summary>
    public string currentParola = "";

    /// <summary>
    /// Upper-case hex ATR of the card read in the last SessionOpen, kept even if later steps there
    /// fail.
    /// </summary>
    public string xATRCode = "";
    #region "*** İNIT ***"

    /// <summary>
    /// Kontructor metot
    /// </summary>
    public clsImza()
    {
        // StartupPath has no trailing separator, so one is appended here.
        SystemPath = Application.StartupPath + @"\";

        // A new instance starts with LisansLoad false, so the license file is read on
        // construction.
        if (!LisansLoad) LoadLicence();

        dllImport();
    }

    /// <summary>
    /// Nesneyi Temizle
    /// </summary>
    public void dispose()
    {
        Context = null;
    }

    /// <summary>
    /// Any failure (missing file, unreadable license) is swallowed and only recorded as LisansLoad
    /// = false.
    /// </summary>
    private void LoadLicence(bool isbes = false)
    {
        try
        {
            string path = SystemPath + "lisans\\lisans.xml";
            LicenseUtil.setLicenseXml(new FileStream(path, FileMode.Open, FileAccess.Read));

            LisansLoad = true;
        }
        catch
        {
            LisansLoad = false;
        }
    }

    /// <summary>
    /// Kart kütüphanesinin yerel dll'leri programın klasöründe aranır (PATH)
    /// </summary>
    private void dllImport()
    {
        // PATH may be unset, in which case the null is treated as an empty string.
        string path = Environment.GetEnvironmentVariable("PATH") ?? "";

        // The folder is prepended only when its text is not already present (a plain substring
        // match), so repeated constructions don't keep growing PATH.
        if (path.IndexOf(Application.StartupPath) < 0)
        {
            Environment.SetEnvironmentVariable("PATH", Application.StartupPath + Path.PathSeparator + path);
        }
    }

    #endregion

    #region "*** PUBLIC METOT ***"

    /// <summary>
    /// Sertifika Serisi Bilgisi
    /// </summary>
    /// <returns></returns>
    public string HKey()
    {
        // Any failure, including a null SigningCert when no certificate was selected, yields an
        // empty string.
        try
        {
            if (SigningCert.getSubject().getSerialNumberAttribute() == null)
            {
                return "";
            }
            else
            {
                return SigningCert.getSubject().getSerialNumberAttribute().ToString().Trim();
            }

        }
        catch
        {
            return "";
        }
    }

    /// <summary>
    /// Sistemdeki Akıllı Kart Okuyucular
    /// </summary>
    /// <returns></returns>
    public string[] OkuyucuListesi()
    {
        // If listing the terminals throws, the caller gets a one-element array holding an empty
        // string, not null.
        string[] tList = { "" };
        try
        {
            tList = SmartOp.getCardTerminals();
        }
        catch
        {
        }

        return tList;
    }

    /// <summary>
    /// Cades Bes Imzalama
    /// </summary>
    /// <returns></returns>
    public byte[] ImzalaCades(byte[] DosyaByt, ref byte Hata, ref string HataMesaj)
    {
        // Does not use this object's SmartCard or Session; it works through the SmartCardManager
        // singleton with currentParola, so a successful Login must come first to supply the PIN.
        byte[] ret = null;
        FileStream fileStream = null;
        try
        {
            #region "*** CONFIG ***"

            // Backslashes become forward slashes so the paths below can be built with "/".
            ROOT_DIR = Application.StartupPath.Replace(@"\", "/");

            #endregion

            #region "*** IMZALAMA ***"

            POLICY_FILE = ROOT_DIR + "/config/certval-policy-test.xml";

            tr.gov.tubitak.uekae.esya.api.cmssignature.ISignable signable = new SignableByteArray(DosyaByt);

            // The stream is closed after the try block, so it is released on success and after a
            // caught failure alike.
            fileStream = new FileStream(POLICY_FILE, FileMode.Open);
            ValidationPolicy validationPolicy = PolicyReader.readValidationPolicy(fileStream);

            Dictionary<string, Object> parameters = new Dictionary<string, Object>();
            parameters[EParameters.P_CERT_VALIDATION_POLICY] = validationPolicy;
            // The certificate is not validated before signing in this route.
            parameters[EParameters.P_VALIDATE_CERTIFICATE_BEFORE_SIGNING] = false;

            tr.gov.tubitak.uekae.esya.api.asn.x509.ECertificate certificate = SmartCardManager.getInstance().getSignatureCertificate(true, false);

            tr.gov.tubitak.uekae.esya.api.common.crypto.BaseSigner signer = SmartCardManager.getInstance().getSigner(currentParola, certificate);

            tr.gov.tubitak.uekae.esya.api.cmssignature.signature.BaseSignedData bs = new tr.gov.tubitak.uekae.esya.api.cmssignature.signature.BaseSignedData();
            bs.addContent(signable, false);

            // A validation exception here only records the error; logout and encoding still run,
            // so a byte array can come back with Hata set to 1 and callers should check Hata, not
            // only null.
            try
            {
                bs.addSigner(tr.gov.tubitak.uekae.esya.api.cmssignature.signature.ESignatureType.TYPE_BES, certificate, signer, null, parameters);
            }
            catch (CertificateValidationException e)
            {
                Hata = 1;
                HataMesaj = e.getCertStatusInfo().getDetailedMessage();
            }

            SmartCardManager.getInstance().logout();

            ret = bs.getEncoded();

            #endregion
        }
        catch (Exception ex)
        {
            Hata = 1;
            HataMesaj = ex.Message;
        }

        // Placed outside the try so it runs whether signing succeeded or was caught.
        if (fileStream != null)
        {
            fileStream.Close();
            fileStream.Dispose();
            fileStream = null;
        }

        return ret;
    }

    /// <summary>
    /// Imzalama
    /// </summary>
    public byte[] Imzala(byte[] DosyaByt, bool isSocket, string DosyaPath, ref byte Hata, ref string HataMesaj)
    {
        // Result codes in Hata: 0 signed, 1 not logged in or config not loadable, 2 validation
        // failed, 3 unexpected exception, 4 certificate expired; the failure paths return null.
        byte[] imzalanmisVeri = null;

        try
        {
            // The license is read again on every call, whatever LisansLoad says.
            LoadLicence();

            if (!this.Loggedin)
            {
                Hata = 1;
                HataMesaj = "Login Olamadı";
                return imzalanmisVeri;
            }

            #region "*** CONFIG ***"

            ROOT_DIR = Application.StartupPath.Replace(@"\", "/");

            // log4net is reconfigured from the config folder on each call.
            log4net.Config.XmlConfigurator.Configure(new FileInfo(ROOT_DIR + "/config/log4net.xml"));

            string szDosyaDizin = DosyaPath.Split(new string[] { (isSocket == true ? "socket" : "in") }, StringSplitOptions.None)[0].Replace(@"\", "/");    //out or in/socket
            BASE_DIR = "C:/Eimza/in/";
            POLICY_FILE = ROOT_DIR + "/config/certval-policy-test.xml";
            POLICY_FILE_CRL = ROOT_DIR + "/config/certval-policy-test-crl.xml";
            LICENSE = ROOT_DIR + "/lisans/lisans.xml";
            CONFIG = ROOT_DIR + "/config/xmlsignature-config.xml";

            // Only the existence of this file is checked; the Config object below is built from
            // clsConfig.getConfigFile().
            if (!File.Exists(CONFIG))
            {
                MessageBox.Show("Config dosyası mevcut değil!" + Environment.NewLine + "Konum : " + CONFIG);
                return null;
            }

            // True when an earlier call already left a Context with a Config, in which case
            // loading is skipped.
            bool IsConfig = (this.Context != null && this.Context.Config != null);
            string StreamErrMessage = "";

            string readConfigPath = SystemPath + @"\config\xmlsignature-config.xml";

            // Loads the config once; on failure it waits one second and tries one more time,
            // keeping the second error's message for the report.
            if (this.Context == null)    
            {
                try
                {
                    Context = new Context();
                    Context.Config = new tr.gov.tubitak.uekae.esya.api.xmlsignature.config.Config(clsConfig.getConfigFile());
                    IsConfig = true;
                }
                catch
                {
                    Thread.Sleep(1000);
                    try
                    {
                        Context = new Context();
                        Context.Config = new tr.gov.tubitak.uekae.esya.api.xmlsignature.config.Config(clsConfig.getConfigFile());
                        IsConfig = true;
                    }
                    catch (Exception ex)
                    {
                        StreamErrMessage = ex.Message;
                    }
                }
            }           
            // Reached with IsConfig false only when no cached Context existed and both attempts
            // failed.
            if (!IsConfig)
            {
                Hata = 1;
                HataMesaj = "1001 - Config dosyası yüklenemedi! Programı yeniden başlatın. " + CONFIG + Environment.NewLine + StreamErrMessage;

                // The restart path runs only when a PIN is known from Login; without it the call
                // just returns null.
                if (currentParola != "")
                {
                    //Pin Kontrol Et; Session Kapandıysa Sessionı restart edip o şekilde çalıştırıcaz
                    string restartFile = SystemPath + "\\tempsession.dehakey";
                    // Inheritance is switched off and inherited rules are dropped, so the single
                    // explicit rule gives the current Windows user full control and no one else
                    // gets any.
                    FileSecurity restartFileSecurity = new FileSecurity();
                    restartFileSecurity.SetAccessRuleProtection(true, false);
                    restartFileSecurity.AddAccessRule(new FileSystemAccessRule(WindowsIdentity.GetCurrent().User, FileSystemRights.FullControl, AccessControlType.Allow));
                    // FileMode.CreateNew throws when the file exists, so an old copy is deleted
                    // first.
                    if (File.Exists(restartFile))
                    {
                        File.Delete(restartFile);
                    }
                    StreamWriter restartWriter = new StreamWriter(new FileStream(restartFile, FileMode.CreateNew, FileSystemRights.Write, FileShare.None, 4096, FileOptions.None, restartFileSecurity));
                    // The PIN is encrypted with DPAPI in CurrentUser scope, so only the same
                    // Windows user can decrypt it, and is stored as one Base64 line.
                    restartWriter.WriteLine(Convert.ToBase64String(ProtectedData.Protect(Encoding.UTF8.GetBytes(currentParola), null, DataProtectionScope.CurrentUser)));
                    restartWriter.Close();
                    restartWriter = null;
                    if (File.Exists(restartFile))
                    {
                        // Removing ".vshost" makes the path point at the real executable when
                        // running under the debugging host.
                        string currentProcessName = Process.GetCurrentProcess().ProcessName.Replace(".vshost", "");
                        string currentProcessPath = SystemPath + @"\" + currentProcessName + ".exe";
                        restartLogSave("Imzala (1001 - Config dosyası yüklenemedi!) - Stream - " + readConfigPath + " " + StreamErrMessage);
                        // Other copies of the program in this session are killed, a fresh copy is
                        // started and this process exits, so the return null below is not reached
                        // on this branch.
                        killProcess(currentProcessName);
                        ExecuteProcess(currentProcessPath, "", ProcessWindowStyle.Normal, "");
                        Environment.Exit(0);
                    }
                }

                return null;
            }

            #endregion

            #region "*** IMZALAMA ***"

            // The signature is bound to the cached Context and its config.
            XMLSignature signature = new XMLSignature(this.Context);

            signature.SigningTime = System.DateTime.Now;

            // A local .xml file that exists (not from the socket) is added by path; anything else
            // is signed from the bytes in memory. A DosyaPath shorter than three characters throws
            // in Substring and ends up as Hata 3.
            if (isSocket == false && DosyaPath.Substring(DosyaPath.Length - 3, 3).ToLower() == "xml" && File.Exists(DosyaPath))  // socket den değil ise ve dosya .xml ise
            {
                signature.addDocument(DosyaPath, null, true);
            }
            else  // soket dosyası ise veya siar xml dosyası
            {
                Document data = new InMemoryDocument(DosyaByt, "", null, null);
                signature.addDocument(data);
            }

            // The card key is located by the certificate's serial number and used with RSA-SHA256
            // on the current session and slot.
            Signer = new SCSignerWithCertSerialNo(SmartCard, Session, Slot, SigningCert.getSerialNumber().GetData(), SignatureAlg.RSA_SHA256.getName());

            // Expiry is compared with today's date at midnight, so a certificate whose notAfter is
            // today at 15:00 still passes; on expiry the card session is logged out.
            if (Convert.ToDateTime(SigningCert.getNotAfter()) < DateTime.Now.Date)
            {
                Hata = 4;
                HataMesaj = "Sertifikanın geçerlilik tarihi geçersiz.";
                SmartCard.logout(Session);
                return null;
            }

            // If validation fails, Logout clears the login and the validation flag before
            // returning Hata 2.
            if (this.ValidateCertificate == true)
            {
                if (!SertifikaDogrula(this.SigningCert, ref this.SertifikaDurum))
                {
                    Logout();
                    Hata = 2;
                    HataMesaj = "Sertifika doğrulanmadı.";
                    return imzalanmisVeri;
                }
            }

            // Embeds the signing certificate in the signature's KeyInfo.
            signature.addKeyInfo(SigningCert);

            signature.sign(Signer);

            // write() serializes the signed document into the returned bytes.
            imzalanmisVeri = signature.write();

            signature = null;
            Signer = null;

            Hata = 0;
            HataMesaj = "Döküman İmzalandı.";

            #endregion
        }
        catch (Exception ex)
        {
            Hata = 3; // Unexpected
            HataMesaj = "Öngörülmeyen hata oluştu. " + Environment.NewLine + ex.Message;
            return null;
        }

        return imzalanmisVeri;
    }

    /// <summary>
    /// Kills every process in the current Windows session whose name contains projectname as a
    /// case-sensitive substring, except this process; for example "App" would also match
    /// "AppHelper".
    /// </summary>
    public void killProcess(string projectname)
    {
        var processes = Process.GetProcesses();
        var currentSessionID = Process.GetCurrentProcess().SessionId;
        var currentProcessID = Process.GetCurrentProcess().Id;
        var currentSessionProcesses = processes.Where(c => c.SessionId == currentSessionID).ToArray();
        foreach (var pr in currentSessionProcesses)
        {
            if (pr.ProcessName.IndexOf(projectname) > -1 && pr.Id != currentProcessID)
            {
                pr.Kill();
            }
        }
    }

    /// <summary>
    /// restart.log dosyasına log kaydı yazar
    /// restart-log-save
    /// </summary>
    public void restartLogSave(string functionName)
    {
        //restart.log içeriği temizlenmiyor, her satır yazılıyor
        string cacheLog = SystemPath + @"\restart.log";
        // The newest entry goes first: the whole file is read, a timestamped line is put in front
        // and the file is rewritten, since this StreamWriter constructor overwrites the file.
        string currentLogData = "";
        if (System.IO.File.Exists(cacheLog))
        {
            currentLogData = System.IO.File.ReadAllText(cacheLog);
        }
        currentLogData = System.DateTime.Now.ToString() + " - " + functionName + Environment.NewLine + currentLogData;

        System.IO.StreamWriter log = new System.IO.StreamWriter(cacheLog);
        log.WriteLine(currentLogData);
        log.Close();
        log = null;

    }

    /// <summary>
    /// Process Başlatır
    /// </summary>
    public void ExecuteProcess(string FileName, string Parametre = "", ProcessWindowStyle WindowStyle = ProcessWindowStyle.Normal, string HataMesaj = "")
    {
        // Start failures are swallowed and the caller is not told.
        try
        {
            ProcessStartInfo startInfo = new ProcessStartInfo(FileName, Parametre);
            startInfo.WindowStyle = WindowStyle;

            Process.Start(startInfo);
        }
        catch (Exception)
        {
        }
    }
    /// <summary>
    /// Sertifika Doğrulama
    /// </summary>
    /// <returns></returns>
    private bool SertifikaDogrula(ECertificate Sertifika, ref string Durum)
    {
        // Uses the shared cached policy and validates against the current UTC time.
        ValidationPolicy policy = clsCertValidationPolicyManager.getInstance().getValidationPolicy();
        ValidationSystem vs = CertificateValidation.createValidationSystem(policy);
        vs.setBaseValidationTime(DateTime.UtcNow);

        CertificateStatusInfo info = null;

        try
        {
            info = CertificateValidation.validateCertificate(vs, Sertifika);
        }
        catch (Exception e)
        {
            Durum = e.Message;
            return false;
        }

        CertificateStatus status = info.getCertificateStatus();
        Durum = info.getDetailedMessage();

        // Returns true only for VALID; that case also sets ValidateCertificate, and the assignment
        // expression itself yields the true.
        return status == CertificateStatus.VALID ? ValidateCertificate = true : false;
    }

    /// <summary>
    /// Secilen Sunucunun Sertifikasını basma
    /// </summary>
    /// <returns></returns>
    public byte[] SertifikaOption(ref string Gecerlilik)
    {
        // Returns the certificate's encoded bytes, and fills Gecerlilik with "notBefore -
        // notAfter", each date formatted by the current culture with a midnight time part.
        if (SigningCert != null)
        {
            byte[] mBytes = SigningCert.getBytes();

            Gecerlilik = Convert.ToDateTime(SigningCert.getNotBefore()).Date.ToString() + " - " + Convert.ToDateTime(SigningCert.getNotAfter()).Date.ToString();

            return mBytes;
        }

        return null;
    }

    /// <summary>
    /// Secilen Sunucunun Sertifikasından TC NO  
    /// </summary>
    /// <returns></returns>
    public string SertifikaOption_TC()
    {
        // An empty string means no certificate was selected.
        if (SigningCert != null)
        {
            return SigningCert.getSubject().getSerialNumberAttribute();
        }

        return "";
    }

    /// <summary>
    /// Secilen Sunucunun Sertifikasından EMAIL adresi 
    /// </summary>
    /// <returns></returns>
    public string SertifikaOption_EMAIL()
    {
        if (SigningCert != null)
        {
            return SigningCert.getSubject().getEmailAttribute();
        }

        return "";
    }

    /// <summary>
    /// Secilen Sunucunun Sertifikasından İl/Şehir 
    /// </summary>
    /// <returns></returns>
    public string SertifikaOption_SEHIR()
    {
        if (SigningCert != null)
        {
            return SigningCert.getSubject().getLocalityNameAttribute();
        }

        return "";
    }

    /// <summary>
    /// ATR Code to String
    /// </summary>
    public string ByteArrayToString(byte[] ba)
    {
        // Two lower-case hex digits per byte, e.g. {0x3B, 0x7F} gives "3b7f"; SessionOpen
        // upper-cases the result.
        StringBuilder hex = new StringBuilder(ba.Length * 2);
        foreach (byte b in ba)
            hex.AppendFormat("{0:x2}", b);
        return hex.ToString();
    }

    /// <summary>
    /// Session Açar
    /// </summary>
    /// <returns></returns>
    public clsSessionCevap SessionOpen(string Kart)
    {
        // durum stays false unless every step succeeds; mesaj then carries either the success text
        // or the error details.
        clsSessionCevap retVal = new clsSessionCevap();
        string tFile = "";
        try
        {
            // ATR Kodunu Al
            byte[] atr = WinsCard.getAtr(Kart);
            xATRCode = ByteArrayToString(atr).ToUpper();

            #region "*** SmartCard Taki Config Oku ***"

            SmartCardConfigParser mParser = new SmartCardConfigParser();

            // SystemPath already ends with a backslash.
            tFile = SystemPath + @"config\smartcard-config.xml";

            if (!File.Exists(tFile))
            {
                retVal.mesaj = "Config dosyası bulunamadı!" + Environment.NewLine + Environment.NewLine + tFile;
                MessageBox.Show(retVal.mesaj);
                return retVal;
            }

            List<CardTypeConfig> list;
            // The using block closes the config stream as soon as parsing finishes.
            using (FileStream configStream = new FileStream(tFile, FileMode.Open, FileAccess.Read)) list = mParser.readConfig(configStream);

            // Config Dosyasını Akıllı Kart Yüklüyor
            try
            {
                CardType.applyCardTypeConfig(list);
            }
            catch (Exception)
            {
            }

            // First item is the slot id, second the card type detected for the named reader.
            Pair<long, CardType> sc = SmartOp.getSlotAndCardType(Kart);
            this.Slot = sc.getmObj1();

            CardType ct = sc.getmObj2();

            #endregion

            this.SmartCard = new SmartCard(ct);
            this.Session = SmartCard.openSession(this.Slot);

            retVal.durum = true;
            retVal.mesaj = "İşlem başarılı. Oturum açıldı.";
        }
        catch (Exception ex)
        {
            string tHataINN = "";
            // The inner exception's text is appended when present, since the outer message may not
            // carry the cause.
            if (ex.InnerException != null && ex.InnerException.Message != null) tHataINN = ex.InnerException.Message;

            retVal.mesaj = "Hata Oluştu : SessionOpen()" + Environment.NewLine + ex.Message + " " + tHataINN + " " + tFile;
        }
        return retVal;
    }

    /// <summary>
    /// Sertifika Listesi
    /// </summary>
    public List<byte[]> SertifikaListesi(ref string[] SertifikaAd)
    {
        // Returns the card's certificates reduced to qualified ones, and fills SertifikaAd with
        // their common names in the same order. Example: three certificates where the second is
        // not qualified give names [A, null, C], which become [A, C] alongside a list of the first
        // and third certificates.
        List<byte[]> list = null;
        int i = 0;

        ECertificate Sertifika = null;

        try
        {
            list = SmartCard.getSignatureCertificates(this.Session);

            if (list != null && list.Count > 0)
            {
                SertifikaAd = new string[list.Count];

                // The loop walks a copy (ToArray), so removing from list inside it does not
                // disturb the iteration.
                foreach (byte[] certificate in list.ToArray())
                {
                    Sertifika = new ECertificate(certificate);

                    if (Sertifika.isQualifiedCertificate())
                    {
                        SertifikaAd[i] = Sertifika.getSubject().getCommonNameAttribute().ToString();
                    }
                    else
                    {
                        // Nitelikli Değil; listeden çıkar
                        list.Remove(certificate);
                    }

                    // i advances for every certificate, so a removed one leaves a null slot that
                    // is stripped below.
                    i++;
                }

                SertifikaAd = SertifikaAd.Where(ad => ad != null).ToArray();
            }
        }
        catch
        {
            // On any failure the result is null, and SertifikaAd may be left partly filled.
            list = null;
        }

        return list;
    }

    /// <summary>
    /// Sertifika Seç
    /// </summary>
    public void SertifikaSec(string SertifikaAd)
    {
        // An empty name does nothing, and if no qualified certificate's common name matches
        // exactly, SigningCert keeps its previous value; the first match wins.
        string IsmiVer = "";
        int i = 0;

        if (SertifikaAd.Length > 0)
        {
            string[] tList = null;
            ECertificate Sertifika = null;

            // Reads the list from the card again, so only qualified certificates can be selected.
            List<byte[]> list = this.SertifikaListesi(ref tList);

            if (list != null && list.Count > 0)
            {
                foreach (byte[] certificate in list)
                {
                    Sertifika = new ECertificate(certificate);

                    IsmiVer = Sertifika.getSubject().getCommonNameAttribute().ToString();

                    if (IsmiVer == SertifikaAd)
                    {
                        this.SigningCert = Sertifika;
                        Sertifika = null;
                        break;
                    }

                    i++;
                }
            }
        }
    }

    /// <summary>
    /// Kart Şifresi Doğrular
    /// </summary>
    public bool Login(string PIN, ref string Durum)
    {
        // On success the PIN is kept in currentParola and Durum is left unchanged; on failure the
        // PKCS#11 error code in the exception message is mapped to a user text.
        bool mRetVal = false;

        try
        {
            this.SmartCard.login(this.Session, PIN);
            this.currentParola = PIN;

            mRetVal = true;
        }
        catch (Exception ex)
        {
            switch (ex.Message)
            {
                case "CKR_PIN_INCORRECT": Durum = "Girilen PIN geçersiz."; break;
                case "CKR_PIN_LOCKED": Durum = "Şifreniz 3 kez üst üste yanlış girildiği için" + Environment.NewLine + " kartınız bloke olmuştur." + Environment.NewLine + "Lütfen kart sağlayıcınıza başvurunuz."; break;
                // An already-logged-in session still makes this call return false, with an empty
                // status.
                case "CKR_USER_ALREADY_LOGGED_IN": Durum = ""; break;
                default: Durum = "Hata belirtilmedi."; break;                    
            }
        }
        finally
        {
            // Runs after both outcomes, so a failed attempt also clears an earlier login flag.
            this.Loggedin = mRetVal;
        }

        return mRetVal;
    }

    /// <summary>
    /// Kart Şifre Değiştirme
    /// </summary>
    public bool passwordChange(string oldpass, string newpass)
    {
        // Requires an active login, a non-empty old PIN and a new PIN of exactly six digits
        // ("012345" passes, "12345a" does not). After the card accepts the change it logs out and
        // back in with the new PIN, and returns true only if that login succeeds; exceptions give
        // false.
        bool RetVal = false;

        if (this.Loggedin == true)
        {
            try
            {
                if (oldpass == "")
                {
                    System.Windows.Forms.MessageBox.Show("Mevcut şifrenizi girmelisiniz!");
                    return false;
                }

                if (!IsNumeric(newpass) || newpass.Length != 6)
                {
                    System.Windows.Forms.MessageBox.Show("Yeni şifreniz 6(altı) haneden ve rakamlardan oluşmalıdır!");
                    return false;
                }

                this.SmartCard.changePassword(oldpass, newpass, this.Session);

                // Logout also drops the Context through dispose, so the next Imzala reloads its
                // config.
                if (this.Logout() == true)
                {
                    string mMsg = "";
                    this.Login(newpass, ref mMsg);
                    if (this.Loggedin == false)
                    {
                        System.Windows.Forms.MessageBox.Show(mMsg);
                        RetVal = false;
                    }
                    else
                    {
                        RetVal = true;
                    }
                }
            }
            catch (Exception)
            {
            }
        }
        else
        {
            System.Windows.Forms.MessageBox.Show("Oturum kaldınız bulunmamaktadır." + Environment.NewLine + "Lütfen programı kapatıp tekrar deneyin.");
        }

        return RetVal;
    }

    /// <summary>
    /// Sayısal Değer Kontrol
    /// </summary>
    private bool IsNumeric(string data)
    {
        // Blank or whitespace-only input is false; the digit test runs on the untrimmed string, so
        // " 123" is false because of the space.
        bool RetVal = false;

        if (data.Trim() != "")
        {
            RetVal = data.All(c => c >= '0' && c <= '9');
        }

        return RetVal;
    }

    /// <summary>
    /// Sertifika Seri No KONTROL
    /// </summary>
    /// <returns></returns>
    private bool IsKeyTrue(string Key)
    {
        // The expected key comes from the certificate subject's serial number passed through
        // MD5Hash and eImza_Key, and eImza_Key mixes in the current date, so the same Key stops
        // matching as the date changes.
        return Key == eImza_Key(MD5Hash(this.HKey()));
    }

    private string eImza_Key(string MD5)
    {
        string newKey = "";
        int tmp = 0;

        // Input longer than 40 characters yields an empty string.
        if (MD5.Length > 40) return "";

        try
        {
            for (int i = 0; i <= MD5.Length - 1; i++)
            {
                if (i == 0)
                {
                    // The first character is seeded from the current month; each later one is
                    // seeded from the character just produced, the single character left by
                    // Substring(i - 1).
                    tmp = (33 + System.DateTime.Now.Month);
                }
                else
                {
                    tmp = Convert.ToChar(newKey.Substring(i - 1));
                }

                // Addition binds tighter than XOR, so this is (character ± day) ^ seed, with the
                // day subtracted at even positions. For example 'A' (65) at position 0 with day 5
                // and month 1 gives (65 - 5) ^ 34 = 60 ^ 34 = 30.
                newKey += Convert.ToChar(Convert.ToChar(MD5.Substring(i, 1)) + ((i % 2 == 0) ? (System.DateTime.Now.Day) * -1 : (System.DateTime.Now.Day)) ^ tmp);
            }
        }
        catch
        {

        }

        if (!string.IsNullOrEmpty(newKey))
        {
            // The year is prefixed before the final hash, so the result depends on year, month and
            // day.
            newKey = MD5Hash(System.DateTime.Now.Year.ToString() + newKey);
        }

        return newKey;
    }

    /// <summary>
    /// MD5 Hash Değer Veren fonksiyon
    /// </summary>
    /// <param name="s"></param>
    /// <returns></returns>
    private string MD5Hash(string s)
    {
        MD5 md5 = System.Security.Cryptography.MD5.Create();
        string md5dizin = "";

        // ASCII encoding turns every non-ASCII character into '?', which affects the characters
        // produced by eImza_Key.
        byte[] bytes = System.Text.Encoding.ASCII.GetBytes(s);
        byte[] hash = md5.ComputeHash(bytes);

        for (byte i = 0; i <= hash.Length - 1; i++)
        {
            // Each of the 16 hash bytes becomes two upper-case hex digits, giving 32 characters.
            md5dizin += hash[i].ToString("X2");
        }

        return md5dizin;
    }

    /// <summary>
    /// AkıllıKart Logout
    /// </summary>
    public bool Logout()
    {
        // Returns false only when the card logout throws; in that case Loggedin and
        // ValidateCertificate keep their values.
        bool RetVal = true;

        try
        {
            this.Signer = null;
            this.SmartCard.logout(this.Session);
            this.Loggedin = false;
            this.ValidateCertificate = false;
        }
        catch (Exception)
        {
            RetVal = false;
        }

        // Runs in both cases, so the cached Context is always dropped.
        this.dispose();

        return RetVal;
    }
    #endregion

    /// <summary>
    /// Result of SessionOpen: durum is true only when a session was opened, and mesaj holds the
    /// outcome text.
    /// </summary>
    public class clsSessionCevap
    {
        public bool durum = false;
        public string mesaj = "";
    }
}
