/*
 * Polls a SOAP service for items waiting for owner.TCKIMLIKNO, runs each one through owner.imzaci
 * and reports every outcome back. Run acts only on every sixth call and recreates the client when
 * it is missing or faulted. ws_bildir reuses that same client, so it depends on Run having set it.
 * Items whose ISLEM contains IBYS- or equals EğitimGönder go through ImzalaCades on XML_ASCII; all
 * other items go through Imzala on XML after a session is opened if needed. Each item ends in one
 * ws_bildir call, success or failure, unless an exception stops the batch.
 */
using System;
using System.Text;
using System.Windows.Forms;

namespace AldaVan.Classes
{
    public class clsWebService
    {
        private Main owner;
        private int say = 0;
        private string endpoint = "";
        private wsImzaci.imzaciSoapClient client = null;
        public clsWebService(Main _owner)
        {
            owner = _owner;
        }
        public void Run()
        {
            try
            {
                // Calls 1 to 5 only raise say and return. Call 6 finds say at 5, resets it and
                // polls, so the service is queried once per six calls.
                if (say < 5)
                {
                    say++;
                    return;
                }
                say = 0;
                // A WCF client in the Faulted state cannot be used again, so a new one replaces
                // it.
                if (client == null || client.State == System.ServiceModel.CommunicationState.Faulted)
                {
                    client = new wsImzaci.imzaciSoapClient();
                }
                // owner.TCKIMLIKNO is converted to double for the call. Text that is not numeric
                // throws a FormatException, which the catch at the end logs.
                wsImzaci.out_data_imzaci resultData = client.GetData(Convert.ToDouble(owner.TCKIMLIKNO));
                if (resultData.durum)
                {
                    // Passes for a null list or a non-empty one. An empty array skips the whole
                    // block without any status message, and a null list is reported as a warning
                    // just below.
                    if (resultData.xmldata == null || resultData.xmldata.Length > 0)
                    {
                        string loginResult = "";
                        string gecerlilik = "";
                        byte imzaret = 0;
                        string hatamesaj = "";
                        byte[] imzalidosya = null;
                        //İmzalanacak Reçeteler Alındı...
                        owner.StatusLog("İmzalanacak XML ler alındı. İmzalanıyor... (" + resultData.xmldata?.Length.ToString() + ")", "İmzalanıyor.", "sondurum");
                        Application.DoEvents();

                        if (resultData.xmldata == null)
                        {
                            owner.StatusLog("servisten xmldata null olarak alındı. ", "Uyarı Oluştu", "hata");
                        }
                        else
                        {
                            for (int i = 0; i < resultData.xmldata.Length; i++)
                            {
                                // The per-item results are reset so that values from the previous
                                // item cannot leak into this item's report.
                                imzaret = 0;
                                hatamesaj = "";
                                imzalidosya = null;
                                // SYVORIA tarafından REÇETE mi yoksa Cihaza Özel İmzalama Yapılsın mı?
                                owner.showNTFIcon((i + 1).ToString() + " / " + resultData.xmldata.Length.ToString() + " döküman imzalanıyor...", 500);
                                Application.DoEvents();
                                bool cadesFlag = (resultData.xmldata[i].ISLEM.IndexOf("IBYS-") > -1);
                                if (!cadesFlag)
                                {
                                    switch (resultData.xmldata[i].ISLEM)
                                    {
                                        case "EğitimGönder":
                                            cadesFlag = true;
                                            break;
                                    }
                                }
                                if (cadesFlag)
                                {
                                    /* SYVORIA Tarafindan REÇETE Henüz Özel İmzalama... */
                                    if (resultData.xmldata[i].XML_ASCII == null)
                                    {
                                        owner.StatusLog("servisten XML_ASCII null olarak alındı. ", "Uyarı Oluştu", "hata");
                                    }
                                    else
                                    {
                                        // imzaret and hatamesaj come back through ref. An error is
                                        // logged here only when a non-zero code and a message are
                                        // both present; otherwise a null result is logged. Success
                                        // itself is decided after this branch.
                                        imzalidosya = owner.imzaci.ImzalaCades(resultData.xmldata[i].XML_ASCII, ref imzaret, ref hatamesaj);
                                        if (imzaret != 0 && hatamesaj != "")
                                        {
                                            owner.StatusLog("CADES İmzalama İşlemi Sırasında Hata Oluştu: (" + imzaret.ToString() + ") " + hatamesaj, "Uyarı Oluştu", "hata");
                                        }
                                        else if (imzalidosya == null)
                                        {
                                            owner.StatusLog("CADES İmzalama Sonucu null alındı.", "Uyarı Oluştu", "hata");
                                        }
                                        else
                                        {
                                            // The CAdES result is sent as Base64 text encoded to
                                            // UTF-8 bytes, not as the raw bytes: the bytes 1, 2, 3
                                            // become the text AQID and then the bytes 65, 81, 73,
                                            // 68.
                                            string imzaliBase64 = Convert.ToBase64String(imzalidosya);
                                            imzalidosya = Encoding.UTF8.GetBytes(imzaliBase64);
                                        }
                                    }
                                    Application.DoEvents();
                                }
                                else
                                {
                                    /* SYVORIA Tarafından Cihaz Özel İmzalama İstediler */

                                    /* Cihaza Özel İmzalama Semsesi Açılmadıysa Aç. */
                                    if (!owner.imzaci.Loggedin)
                                    {
                                        // The session, certificate selection and login run only
                                        // when owner.imzaci is not logged in. The outputs of
                                        // SertifikaOption and Login are not checked here, so any
                                        // failure shows up through the code and result of Imzala.
                                        if (owner.imzaci.SessionOpen(owner.selecedOkuyucu).durum)
                                        {
                                            Application.DoEvents();
                                            /* Okuyucu Seçili ise Sertifikayı Seçtir */
                                            owner.imzaci.SertifikaSec(owner.selecedSertifika);
                                            owner.imzaci.SertifikaOption(ref gecerlilik);
                                            Application.DoEvents();
                                            /* Sertifikaya optionu seçili ise de Sertifika Login Yap */
                                            owner.imzaci.Login(owner.currentPass, ref loginResult);
                                        }
                                    }
                                    Application.DoEvents();

                                    /* Sertifika A Login işlemi yapılmış. Şimdi İmzala... */
                                    imzalidosya = owner.imzaci.Imzala(resultData.xmldata[i].XML, true, "", ref imzaret, ref hatamesaj);
                                    Application.DoEvents();
                                    // Logs out after every item on this path.
                                    owner.imzaci.Logout();
                                }
                                Application.DoEvents();

                                // Failure means a non-zero code, a null result or an empty array.
                                // Example: code 3, an empty message and a null result send
                                // İmzalama Yapılamadı! (3) - ((imzalidosya = null)) -  to the
                                // service, with HATAOLUSTU set.
                                if (!(imzaret == 0 && imzalidosya != null) || (imzalidosya != null && imzalidosya.Length == 0))
                                {
                                    /* Cihaza Özel İmzalama İşlemi Tamamlandı Ama Hatalı Geri Döndü... */
                                    string dosyaDurum = "";
                                    if (imzalidosya == null)
                                    {
                                        dosyaDurum = "(imzalidosya = null)";
                                    }
                                    else
                                    {
                                        dosyaDurum = "(imzalidosya.length = 0)";
                                    }
                                    owner.LstBasarisiz.Items.Add("İmzalama Yapılamadı! " + hatamesaj);
                                    ws_bildir(resultData.xmldata[i].GUID, null, true, "İmzalama Yapılamadı! (" + imzaret.ToString() + ") - (" + dosyaDurum + ") - " + hatamesaj);
                                }
                                else
                                {
                                    // Success sends the signed bytes with HATAOLUSTU false and an
                                    // empty message.
                                    ws_bildir(resultData.xmldata[i].GUID, imzalidosya, false, "");
                                }
                                Application.DoEvents();
                            }
                            owner.StatusLog("İmzalama işlemi tamamlandı. ", "İmzalanıyor.", "sondurum");
                        }
                        Application.DoEvents();
                        owner.showNTFIcon("İmzalama işlemi tamamlandı.", 500);
                        Application.DoEvents();

                    }
                }
                else
                {
                    owner.StatusLog("İmzalanacak XML kontrolü yapıldı. (Mevcut değil!)", "İşlem Bekleniyor...", "sondurum");
                    Application.DoEvents();
                }

            }
            catch (Exception err)
            {
                // Any exception, from the poll, a signing call or ws_bildir, ends the current
                // batch; items not yet handled are not reported in this run.
                owner.LstBasarisiz.Items.Add("Hata oluştu (ws) : " + err.Message);
            }
        }
        /// <summary>
        /// Posts one item's outcome through the client created in Run. owner.TCKIMLIKNO and
        /// owner.CurrentVersion go with every report. Exceptions from setData are not caught here
        /// and reach Run's catch.
        /// </summary>
        private void ws_bildir(string guid,byte[] imzalirecete, bool hatali = false, string hatamesaj = "")
        {
            owner.StatusLog("İmzalanan XML gönderiliyor.", "İmzalanıyor.", "sondurum");
            Application.DoEvents();

            wsImzaci.out_data_imzaci resultimza = client.setData(
                new wsImzaci.in_data_imzaci
                {
                    DRTCNO = owner.TCKIMLIKNO,
                    GUID = guid,
                    IMZALIXML = imzalirecete,
                    HATAOLUSTU = hatali,
                    HATAMESAJ = hatamesaj,
                    IMZACI_VERSION = owner.CurrentVersion
                }
            );
            // A false durum goes to the failure list, and so does a true durum with timeout set.
            // Only a true durum without timeout counts as sent.
            if (resultimza.durum)
            {
                if (resultimza.timeout)
                {
                    owner.LstBasarisiz.Items.Add("XML Gönderici Timeout Bildirimi Yaptı - " + guid);
                }
                else
                {
                    owner.lstBasarili.Items.Add("Gönderildi - " + guid);
                }
            }
            else
            {
                owner.LstBasarisiz.Items.Add("İmzali XML İstemciye Gönderilemedi! - " + guid);
            }
        }
    }
}
