namespace AldaVan
{
    partial class Main
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                ntfIcon.Visible = false;    // Mono'da görünür NotifyIcon sonlandırıcıda çöker
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.lblOkuyucu = new System.Windows.Forms.Label();
            this.cmbOkuyucu = new System.Windows.Forms.ComboBox();
            this.btnOturumAc = new System.Windows.Forms.Button();
            this.lblSertifika = new System.Windows.Forms.Label();
            this.cmbSertifika = new System.Windows.Forms.ComboBox();
            this.lblSertifikaBilgi = new System.Windows.Forms.Label();
            this.lblPin = new System.Windows.Forms.Label();
            this.txtPin = new System.Windows.Forms.TextBox();
            this.btnGiris = new System.Windows.Forms.Button();
            this.chkDogrula = new System.Windows.Forms.CheckBox();
            this.lblYeniPin = new System.Windows.Forms.Label();
            this.txtYeniPin = new System.Windows.Forms.TextBox();
            this.btnSifreDegistir = new System.Windows.Forms.Button();
            this.btnCikis = new System.Windows.Forms.Button();
            this.lblBasarili = new System.Windows.Forms.Label();
            this.lstBasarili = new System.Windows.Forms.ListBox();
            this.lblBasarisiz = new System.Windows.Forms.Label();
            this.LstBasarisiz = new System.Windows.Forms.ListBox();
            this.lblDurum = new System.Windows.Forms.Label();
            this.ntfIcon = new System.Windows.Forms.NotifyIcon(this.components);
            this.tmrZamanlayici = new System.Windows.Forms.Timer(this.components);
            this.SuspendLayout();
            // 
            // lblOkuyucu
            // 
            this.lblOkuyucu.AutoSize = true;
            this.lblOkuyucu.Location = new System.Drawing.Point(12, 15);
            this.lblOkuyucu.Name = "lblOkuyucu";
            this.lblOkuyucu.Size = new System.Drawing.Size(73, 13);
            this.lblOkuyucu.TabIndex = 0;
            this.lblOkuyucu.Text = "Kart Okuyucu";
            // 
            // cmbOkuyucu
            // 
            this.cmbOkuyucu.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbOkuyucu.Location = new System.Drawing.Point(100, 12);
            this.cmbOkuyucu.Name = "cmbOkuyucu";
            this.cmbOkuyucu.Size = new System.Drawing.Size(300, 21);
            this.cmbOkuyucu.TabIndex = 1;
            // 
            // btnOturumAc
            // 
            this.btnOturumAc.Location = new System.Drawing.Point(410, 10);
            this.btnOturumAc.Name = "btnOturumAc";
            this.btnOturumAc.Size = new System.Drawing.Size(118, 23);
            this.btnOturumAc.TabIndex = 2;
            this.btnOturumAc.Text = "Oturum Aç";
            this.btnOturumAc.UseVisualStyleBackColor = true;
            this.btnOturumAc.Click += new System.EventHandler(this.btnOturumAc_Click);
            // 
            // lblSertifika
            // 
            this.lblSertifika.AutoSize = true;
            this.lblSertifika.Location = new System.Drawing.Point(12, 44);
            this.lblSertifika.Name = "lblSertifika";
            this.lblSertifika.Size = new System.Drawing.Size(48, 13);
            this.lblSertifika.TabIndex = 3;
            this.lblSertifika.Text = "Sertifika";
            // 
            // cmbSertifika
            // 
            this.cmbSertifika.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbSertifika.Location = new System.Drawing.Point(100, 41);
            this.cmbSertifika.Name = "cmbSertifika";
            this.cmbSertifika.Size = new System.Drawing.Size(428, 21);
            this.cmbSertifika.TabIndex = 4;
            this.cmbSertifika.SelectedIndexChanged += new System.EventHandler(this.cmbSertifika_SelectedIndexChanged);
            // 
            // lblSertifikaBilgi
            // 
            this.lblSertifikaBilgi.Location = new System.Drawing.Point(100, 68);
            this.lblSertifikaBilgi.Name = "lblSertifikaBilgi";
            this.lblSertifikaBilgi.Size = new System.Drawing.Size(428, 56);
            this.lblSertifikaBilgi.TabIndex = 5;
            // 
            // lblPin
            // 
            this.lblPin.AutoSize = true;
            this.lblPin.Location = new System.Drawing.Point(12, 133);
            this.lblPin.Name = "lblPin";
            this.lblPin.Size = new System.Drawing.Size(25, 13);
            this.lblPin.TabIndex = 6;
            this.lblPin.Text = "PIN";
            // 
            // txtPin
            // 
            this.txtPin.Location = new System.Drawing.Point(100, 130);
            this.txtPin.Name = "txtPin";
            this.txtPin.PasswordChar = '*';
            this.txtPin.Size = new System.Drawing.Size(120, 20);
            this.txtPin.TabIndex = 7;
            // 
            // btnGiris
            // 
            this.btnGiris.Location = new System.Drawing.Point(230, 128);
            this.btnGiris.Name = "btnGiris";
            this.btnGiris.Size = new System.Drawing.Size(90, 23);
            this.btnGiris.TabIndex = 8;
            this.btnGiris.Text = "Giriş";
            this.btnGiris.UseVisualStyleBackColor = true;
            this.btnGiris.Click += new System.EventHandler(this.btnGiris_Click);
            // 
            // chkDogrula
            // 
            this.chkDogrula.AutoSize = true;
            this.chkDogrula.Location = new System.Drawing.Point(330, 132);
            this.chkDogrula.Name = "chkDogrula";
            this.chkDogrula.Size = new System.Drawing.Size(115, 17);
            this.chkDogrula.TabIndex = 9;
            this.chkDogrula.Text = "Sertifikayı doğrula";
            this.chkDogrula.UseVisualStyleBackColor = true;
            // 
            // lblYeniPin
            // 
            this.lblYeniPin.AutoSize = true;
            this.lblYeniPin.Location = new System.Drawing.Point(12, 162);
            this.lblYeniPin.Name = "lblYeniPin";
            this.lblYeniPin.Size = new System.Drawing.Size(50, 13);
            this.lblYeniPin.TabIndex = 10;
            this.lblYeniPin.Text = "Yeni PIN";
            // 
            // txtYeniPin
            // 
            this.txtYeniPin.Location = new System.Drawing.Point(100, 159);
            this.txtYeniPin.Name = "txtYeniPin";
            this.txtYeniPin.PasswordChar = '*';
            this.txtYeniPin.Size = new System.Drawing.Size(120, 20);
            this.txtYeniPin.TabIndex = 11;
            // 
            // btnSifreDegistir
            // 
            this.btnSifreDegistir.Location = new System.Drawing.Point(230, 157);
            this.btnSifreDegistir.Name = "btnSifreDegistir";
            this.btnSifreDegistir.Size = new System.Drawing.Size(90, 23);
            this.btnSifreDegistir.TabIndex = 12;
            this.btnSifreDegistir.Text = "Şifre Değiştir";
            this.btnSifreDegistir.UseVisualStyleBackColor = true;
            this.btnSifreDegistir.Click += new System.EventHandler(this.btnSifreDegistir_Click);
            // 
            // btnCikis
            // 
            this.btnCikis.Location = new System.Drawing.Point(410, 157);
            this.btnCikis.Name = "btnCikis";
            this.btnCikis.Size = new System.Drawing.Size(118, 23);
            this.btnCikis.TabIndex = 13;
            this.btnCikis.Text = "Oturumu Kapat";
            this.btnCikis.UseVisualStyleBackColor = true;
            this.btnCikis.Click += new System.EventHandler(this.btnCikis_Click);
            // 
            // lblBasarili
            // 
            this.lblBasarili.AutoSize = true;
            this.lblBasarili.Location = new System.Drawing.Point(12, 192);
            this.lblBasarili.Name = "lblBasarili";
            this.lblBasarili.Size = new System.Drawing.Size(44, 13);
            this.lblBasarili.TabIndex = 14;
            this.lblBasarili.Text = "Başarılı";
            // 
            // lstBasarili
            // 
            this.lstBasarili.FormattingEnabled = true;
            this.lstBasarili.Location = new System.Drawing.Point(12, 208);
            this.lstBasarili.Name = "lstBasarili";
            this.lstBasarili.Size = new System.Drawing.Size(254, 212);
            this.lstBasarili.TabIndex = 15;
            // 
            // lblBasarisiz
            // 
            this.lblBasarisiz.AutoSize = true;
            this.lblBasarisiz.Location = new System.Drawing.Point(274, 192);
            this.lblBasarisiz.Name = "lblBasarisiz";
            this.lblBasarisiz.Size = new System.Drawing.Size(52, 13);
            this.lblBasarisiz.TabIndex = 16;
            this.lblBasarisiz.Text = "Başarısız";
            // 
            // LstBasarisiz
            // 
            this.LstBasarisiz.FormattingEnabled = true;
            this.LstBasarisiz.Location = new System.Drawing.Point(274, 208);
            this.LstBasarisiz.Name = "LstBasarisiz";
            this.LstBasarisiz.Size = new System.Drawing.Size(254, 212);
            this.LstBasarisiz.TabIndex = 17;
            // 
            // lblDurum
            // 
            this.lblDurum.Location = new System.Drawing.Point(12, 428);
            this.lblDurum.Name = "lblDurum";
            this.lblDurum.Size = new System.Drawing.Size(516, 30);
            this.lblDurum.TabIndex = 18;
            this.lblDurum.Text = "İşlem Bekleniyor...";
            // 
            // ntfIcon
            // 
            this.ntfIcon.Icon = System.Drawing.SystemIcons.Application;
            this.ntfIcon.Text = "AldaVan";
            this.ntfIcon.Visible = true;
            // 
            // tmrZamanlayici
            // 
            this.tmrZamanlayici.Interval = 1000;
            this.tmrZamanlayici.Tick += new System.EventHandler(this.tmrZamanlayici_Tick);
            // 
            // Main
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(540, 466);
            this.Controls.Add(this.lblDurum);
            this.Controls.Add(this.LstBasarisiz);
            this.Controls.Add(this.lblBasarisiz);
            this.Controls.Add(this.lstBasarili);
            this.Controls.Add(this.lblBasarili);
            this.Controls.Add(this.btnCikis);
            this.Controls.Add(this.btnSifreDegistir);
            this.Controls.Add(this.txtYeniPin);
            this.Controls.Add(this.lblYeniPin);
            this.Controls.Add(this.chkDogrula);
            this.Controls.Add(this.btnGiris);
            this.Controls.Add(this.txtPin);
            this.Controls.Add(this.lblPin);
            this.Controls.Add(this.lblSertifikaBilgi);
            this.Controls.Add(this.cmbSertifika);
            this.Controls.Add(this.lblSertifika);
            this.Controls.Add(this.btnOturumAc);
            this.Controls.Add(this.cmbOkuyucu);
            this.Controls.Add(this.lblOkuyucu);
            this.Name = "Main";
            this.Text = "AldaVan";
            this.Load += new System.EventHandler(this.Main_Load);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Label lblOkuyucu;
        private System.Windows.Forms.ComboBox cmbOkuyucu;
        private System.Windows.Forms.Button btnOturumAc;
        private System.Windows.Forms.Label lblSertifika;
        private System.Windows.Forms.ComboBox cmbSertifika;
        private System.Windows.Forms.Label lblSertifikaBilgi;
        private System.Windows.Forms.Label lblPin;
        private System.Windows.Forms.TextBox txtPin;
        private System.Windows.Forms.Button btnGiris;
        private System.Windows.Forms.CheckBox chkDogrula;
        private System.Windows.Forms.Label lblYeniPin;
        private System.Windows.Forms.TextBox txtYeniPin;
        private System.Windows.Forms.Button btnSifreDegistir;
        private System.Windows.Forms.Button btnCikis;
        private System.Windows.Forms.Label lblBasarili;
        public System.Windows.Forms.ListBox lstBasarili;
        private System.Windows.Forms.Label lblBasarisiz;
        public System.Windows.Forms.ListBox LstBasarisiz;
        private System.Windows.Forms.Label lblDurum;
        private System.Windows.Forms.NotifyIcon ntfIcon;
        private System.Windows.Forms.Timer tmrZamanlayici;
    }
}
