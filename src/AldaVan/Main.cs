/*
 * Drives a signing-card session from one window. On load it lists the readers and runs the updater
 * once. When a DPAPI-protected PIN file exists, it replays the open-session and login clicks on
 * the first certificate. A successful login stores the reader, certificate, PIN and TC number in
 * public fields and starts a one-second timer, whose ticks run the file, web-service and update
 * helpers in that order. XmlDosyaImzala logs out after each file and logs in again with the stored
 * values.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Windows.Forms;
using AldaVan.Classes;

namespace AldaVan
{
    public partial class Main : Form
    {
        /// <summary>
        /// The open session, chosen certificate and login state live in this one wrapper, so each
        /// handler acts on whatever was last opened or selected.
        /// </summary>
        public clsImza imzaci = new clsImza();
        /// <summary>
        /// Set only by a successful login (currentPass also by a PIN change); XmlDosyaImzala uses
        /// these to reopen the session and log in again.
        /// </summary>
        public string TCKIMLIKNO = "";
        public string selecedOkuyucu = "";
        public string selecedSertifika = "";
        public string currentPass = "";
        public string CurrentVersion = FileVersionInfo.GetVersionInfo(typeof(Main).Assembly.Location).FileVersion;
        private clsFiles dosyalar;
        private clsWebService webServis;
        private clsUpdate guncelleme;

        public Main()
        {
            InitializeComponent();

            dosyalar = new clsFiles(this);
            webServis = new clsWebService(this);
            guncelleme = new clsUpdate(this);
        }

        private void Main_Load(object sender, EventArgs e)
        {
            cmbOkuyucu.Items.AddRange(imzaci.OkuyucuListesi());
            // Selecting the first reader gives cmbOkuyucu.Text a value for the later SessionOpen;
            // with no readers the text stays empty.
            if (cmbOkuyucu.Items.Count > 0) cmbOkuyucu.SelectedIndex = 0;

            guncelleme.Run();

            // Yeniden başlatma öncesi kaydedilen PIN ile ilk okuyucu ve ilk sertifikada oturum aç
            string restartFile = Application.StartupPath + @"\tempsession.dehakey";
            if (File.Exists(restartFile))
            {
                // Holds Base64 of the PIN's UTF-8 bytes, protected for the current user; if
                // decoding or Unprotect throws, the delete below is skipped and the file stays.
                txtPin.Text = Encoding.UTF8.GetString(ProtectedData.Unprotect(Convert.FromBase64String(File.ReadAllText(restartFile).Trim()), null, DataProtectionScope.CurrentUser));
                File.Delete(restartFile);
                btnOturumAc_Click(sender, e);
                if (cmbSertifika.Items.Count > 0)
                {
                    // btnOturumAc_Click cleared the combo, so moving from -1 to 0 raises
                    // SelectedIndexChanged, which selects the certificate in imzaci before
                    // btnGiris_Click logs in.
                    cmbSertifika.SelectedIndex = 0;
                    btnGiris_Click(sender, e);
                }
            }
        }

        private void btnOturumAc_Click(object sender, EventArgs e)
        {
            string[] sertifikaAd = null;
            cmbSertifika.Items.Clear();

            clsImza.clsSessionCevap cevap = imzaci.SessionOpen(cmbOkuyucu.Text);
            StatusLog(cevap.mesaj, "Oturum", "sondurum");

            // Certificates are asked for only after a successful open; their names come back
            // through the ref argument.
            if (cevap.durum && imzaci.SertifikaListesi(ref sertifikaAd) != null)
            {
                cmbSertifika.Items.AddRange(sertifikaAd);
            }
        }

        private void cmbSertifika_SelectedIndexChanged(object sender, EventArgs e)
        {
            string gecerlilik = "";
            // The certificate is selected first, so the validity and the TC, e-mail and city
            // getters below describe the one just picked.
            imzaci.SertifikaSec(cmbSertifika.Text);
            imzaci.SertifikaOption(ref gecerlilik);

            lblSertifikaBilgi.Text = "Geçerlilik : " + gecerlilik + Environment.NewLine +
                "TC Kimlik No : " + imzaci.SertifikaOption_TC() + Environment.NewLine +
                "E-posta : " + imzaci.SertifikaOption_EMAIL() + Environment.NewLine +
                "Şehir : " + imzaci.SertifikaOption_SEHIR();
        }

        private void btnGiris_Click(object sender, EventArgs e)
        {
            string durum = "";

            if (imzaci.Login(txtPin.Text, ref durum))
            {
                selecedOkuyucu = cmbOkuyucu.Text;
                selecedSertifika = cmbSertifika.Text;
                currentPass = txtPin.Text;
                TCKIMLIKNO = imzaci.SertifikaOption_TC();
                // The checkbox is read once here; changing it later has no effect until the next
                // login.
                imzaci.ValidateCertificate = chkDogrula.Checked;

                tmrZamanlayici.Start();
                StatusLog("Giriş yapıldı. (" + TCKIMLIKNO + ")", "Giriş", "sondurum");
            }
            else
            {
                StatusLog(durum, "Giriş yapılamadı.", "sondurum");
            }
        }

        private void btnSifreDegistir_Click(object sender, EventArgs e)
        {
            if (imzaci.passwordChange(txtPin.Text, txtYeniPin.Text))
            {
                // Later automatic logins use the new PIN; a failed change shows nothing.
                currentPass = txtYeniPin.Text;
                StatusLog("Şifre değiştirildi.", "Şifre", "sondurum");
            }
        }

        private void btnCikis_Click(object sender, EventArgs e)
        {
            imzaci.Logout();
            StatusLog("Oturum kapatıldı.", "Çıkış", "sondurum");
        }

        private void tmrZamanlayici_Tick(object sender, EventArgs e)
        {
            dosyalar.Run();
            webServis.Run();
            guncelleme.Run(currentPass, true);
        }

        /// <summary>
        /// Durum bilgisi; tip "sondurum" son durumu gösterir, "hata" başarısızlara da ekler
        /// </summary>
        public void StatusLog(string mesaj, string baslik, string tip)
        {
            // Example: StatusLog("Oturum kapatıldı.", "Çıkış", "sondurum") shows "Çıkış Oturum
            // kapatıldı."; only the exact type "hata" also adds mesaj to the failure list.
            lblDurum.Text = baslik + " " + mesaj;

            if (tip == "hata")
            {
                LstBasarisiz.Items.Add(mesaj);
            }
        }

        public void showNTFIcon(string text, int ms)
        {
            ntfIcon.ShowBalloonTip(ms, "AldaVan", text, ToolTipIcon.Info);
        }

        /// <summary>
        /// Klasördeki XML dosyalarını imzalar, imzalıyı out klasörüne yazar
        /// </summary>
        public void XmlDosyaImzala(List<string> files, bool isTempPath)
        {
            string loginResult = "";

            foreach (string dosya in files)
            {
                byte imzaret = 0;
                string hatamesaj = "";
                string dosyaAdi = Path.GetFileName(dosya);

                // SessionOpen is tried only when not logged in; if it fails, Imzala still runs
                // with no fresh login.
                if (!imzaci.Loggedin && imzaci.SessionOpen(selecedOkuyucu).durum)
                {
                    imzaci.SertifikaSec(selecedSertifika);
                    imzaci.Login(currentPass, ref loginResult);
                }

                byte[] imzalidosya = imzaci.Imzala(File.ReadAllBytes(dosya), false, dosya, ref imzaret, ref hatamesaj);
                // Logging out after every file means the next one takes the login branch above
                // whenever Loggedin then reads false.
                imzaci.Logout();

                if (imzaret == 0 && imzalidosya != null)
                {
                    // The output folder is chosen by isTempPath and the file name is kept.
                    // Example: for in\a.xml, out\a.xml is written, then a.xml and a.info are
                    // deleted; a missing .info raises no error.
                    File.WriteAllBytes((isTempPath ? dosyalar.klasorUserMainOut : dosyalar.klasorMainOut) + @"\" + dosyaAdi, imzalidosya);
                    File.Delete(dosya);
                    File.Delete(Path.ChangeExtension(dosya, ".info"));
                    lstBasarili.Items.Add("İmzalandı - " + dosyaAdi);
                }
                else
                {
                    LstBasarisiz.Items.Add("İmzalama Yapılamadı! " + dosyaAdi + " - " + hatamesaj);
                }
            }
        }

        public void ExecuteProcess(string file, string args, ProcessWindowStyle style, string msg)
        {
            imzaci.ExecuteProcess(file, args, style, msg);
        }

        public void killProcess(string name)
        {
            imzaci.killProcess(name);
        }
    }
}
