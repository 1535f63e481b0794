// Yerine geçen sunucular (stand-in), bu makinede (localhost):
// - imzaci SOAP servisi (programın kendi wsImzaci sözleşmesiyle): KLASOR/bekleyen/TCKIMLIKNO/GUID.ISLEM dosyaları
//   imzalanmayı bekleyen belgelerdir; sonuçlar KLASOR/imzali/GUID (hata ise GUID.hata) olarak kalır.
// - güncelleme sunucusu: fileinfo.php ve getfile.php, bir klasördeki dosyalar için.
// Kullanım: mono Sunucu.exe IMZACI_KLASORU GUNCELLEME_KLASORU
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.ServiceModel;
using System.Text;
using AldaVan.wsImzaci;

namespace AldaVan.Sunucu
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single)]
    public class ImzaciServisi : imzaciSoap
    {
        private string klasor;

        public ImzaciServisi(string aKlasor) { klasor = aKlasor; }

        public out_data_imzaci GetData(double TCKIMLIKNO)
        {
            string dizin = Path.Combine(klasor, "bekleyen", TCKIMLIKNO.ToString("0"));
            xml_data_imzaci[] bekleyenler = (Directory.Exists(dizin) ? Directory.GetFiles(dizin) : new string[0]).Select(dosya =>
            {
                string ad = Path.GetFileName(dosya);
                byte[] veri = File.ReadAllBytes(dosya);
                return new xml_data_imzaci { GUID = ad.Substring(0, ad.IndexOf('.')), ISLEM = ad.Substring(ad.IndexOf('.') + 1), XML = veri, XML_ASCII = veri };
            }).ToArray();
            return new out_data_imzaci { durum = bekleyenler.Length > 0, xmldata = bekleyenler };
        }

        public out_data_imzaci setData(in_data_imzaci data)
        {
            string dizin = Path.Combine(klasor, "bekleyen", data.DRTCNO);
            string bekleyen = Directory.Exists(dizin) ? Directory.GetFiles(dizin, data.GUID + ".*").FirstOrDefault() : null;
            if (bekleyen == null) return new out_data_imzaci { durum = true, timeout = true };

            string sonuc = Path.Combine(klasor, "imzali", data.GUID);
            Directory.CreateDirectory(Path.GetDirectoryName(sonuc));
            if (data.HATAOLUSTU) File.WriteAllText(sonuc + ".hata", data.HATAMESAJ);
            else File.WriteAllBytes(sonuc, data.IMZALIXML);
            File.Delete(bekleyen);
            return new out_data_imzaci { durum = true };
        }
    }

    public static class Sunucular
    {
        private const string ImzaciAdresi = "http://localhost:8731/imzaci.asmx";
        private const string GuncellemeAdresi = "http://localhost:8732/appupdate/aldavan_install/";

        /// fileinfo.php?file=AD : "AD|boyut|FileVersion" (AldaVan.exe için klasördeki tüm dosyalar, önce AldaVan.exe, "~" ile), yoksa "nofile"
        /// getfile.php?file=/AD : dosyanın baytları, virgülle ayrılmış onluk sayılar
        private static void GuncellemeSunucusu(string klasor)
        {
            HttpListener dinleyici = new HttpListener();
            dinleyici.Prefixes.Add(GuncellemeAdresi);
            dinleyici.Start();
            while (true)
            {
                HttpListenerContext istek = dinleyici.GetContext();
                try { Cevapla(istek, klasor); }
                catch (Exception) { }
            }
        }

        private static void Cevapla(HttpListenerContext istek, string klasor)
        {
            string ad = (istek.Request.QueryString["file"] ?? "").TrimStart('/');
            string cevap = "nofile";
            if (File.Exists(Path.Combine(klasor, ad)))
            {
                if (istek.Request.Url.AbsolutePath.EndsWith("getfile.php")) cevap = string.Join(",", File.ReadAllBytes(Path.Combine(klasor, ad)));
                else if (ad == "AldaVan.exe") cevap = string.Join("~", Directory.GetFiles(klasor).Select(Path.GetFileName).OrderBy(d => d != ad).Select(d => Bilgi(klasor, d)));
                else cevap = Bilgi(klasor, ad);
            }
            else if (istek.Request.Url.AbsolutePath.EndsWith("getfile.php"))
            {
                istek.Response.StatusCode = 404;
            }
            byte[] veri = Encoding.UTF8.GetBytes(cevap);
            istek.Response.OutputStream.Write(veri, 0, veri.Length);
            istek.Response.Close();
        }

        private static string Bilgi(string klasor, string ad)
        {
            string yol = Path.Combine(klasor, ad);
            return ad + "|" + new FileInfo(yol).Length + "|" + FileVersionInfo.GetVersionInfo(yol).FileVersion;
        }

        static void Main(string[] args)
        {
            ServiceHost sunucu = new ServiceHost(new ImzaciServisi(args[0]), new Uri(ImzaciAdresi));
            sunucu.AddServiceEndpoint(typeof(imzaciSoap), new BasicHttpBinding { MaxReceivedMessageSize = 67108864 }, "");
            sunucu.Open();
            Console.WriteLine("imzaci servisi : " + ImzaciAdresi + ", güncelleme sunucusu : " + GuncellemeAdresi);
            GuncellemeSunucusu(args[1]);
        }
    }
}
