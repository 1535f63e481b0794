/*
 * Creates the working folder trees and scans their input folders for XML files. One tree sits at a
 * fixed drive path; the other sits under the user profile and is created only when the OS major
 * version is 6 or later. The constructor must run before Run, because it both creates the folders
 * and turns the per-user paths into absolute ones. Run reads the per-user input folder first and
 * falls back to the fixed one only when the first holds no XML. It then hands the files that have
 * a matching .info file to owner.XmlDosyaImzala.
 */
using System;
using System.Collections.Generic;

namespace AldaVan.Classes
{
    public class clsFiles
    {
        private Main owner;
        public string klasorMain = @"C:\eimza";
        public string klasorMainSocket = @"C:\eimza\socket";
        public string klasorMainIn = @"C:\eimza\in";
        public string klasorMainOut = @"C:\eimza\out";
        /// <summary>
        /// The per-user paths start as rooted fragments. The constructor prefixes them with the
        /// profile folder only on OS major version 6 or later; otherwise they stay as written and
        /// point at the root of the current drive.
        /// </summary>
        public string klasorUserMain = @"\eimza";
        public string klasorUserMainSocket = @"\eimza\socket";
        public string klasorUserMainIn = @"\eimza\in";
        public string klasorUserMainOut = @"\eimza\out";
        public clsFiles(Main _owner)
        {
            owner = _owner;

            // A missing root gets its in and out folders at once. The checks below still cover a
            // root that exists without some of its subfolders, and the socket folder is created
            // only by that later check.
            if (!System.IO.Directory.Exists(klasorMain))
            {
                System.IO.Directory.CreateDirectory(klasorMain);
                System.IO.Directory.CreateDirectory(klasorMainIn);
                System.IO.Directory.CreateDirectory(klasorMainOut);
            }
            if (!System.IO.Directory.Exists(klasorMainIn)) System.IO.Directory.CreateDirectory(klasorMainIn);
            if (!System.IO.Directory.Exists(klasorMainOut)) System.IO.Directory.CreateDirectory(klasorMainOut);
            if (!System.IO.Directory.Exists(klasorMainSocket)) System.IO.Directory.CreateDirectory(klasorMainSocket);

            // Climbs up from the roaming application data folder. For example,
            // C:\Users\name\AppData\Roaming gives C:\Users\name\AppData here, and the extra step
            // below gives C:\Users\name, so the per-user root becomes C:\Users\name\eimza.
            string userTempPath = System.IO.Directory.GetParent(System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData)).FullName;
            if (System.Environment.OSVersion.Version.Major >= 6)
            {
                userTempPath = System.IO.Directory.GetParent(userTempPath).ToString();
                klasorUserMain = userTempPath + klasorUserMain;
                klasorUserMainIn = userTempPath + klasorUserMainIn;
                klasorUserMainOut = userTempPath + klasorUserMainOut;
                klasorUserMainSocket = userTempPath + klasorUserMainSocket;
                if (!System.IO.Directory.Exists(klasorUserMain))
                {
                    System.IO.Directory.CreateDirectory(klasorUserMain);
                    System.IO.Directory.CreateDirectory(klasorUserMainIn);
                    System.IO.Directory.CreateDirectory(klasorUserMainOut);
                    System.IO.Directory.CreateDirectory(klasorUserMainSocket);
                }
                if (!System.IO.Directory.Exists(klasorUserMainIn)) System.IO.Directory.CreateDirectory(klasorUserMainIn);
                if (!System.IO.Directory.Exists(klasorUserMainOut)) System.IO.Directory.CreateDirectory(klasorUserMainOut);
                if (!System.IO.Directory.Exists(klasorUserMainSocket)) System.IO.Directory.CreateDirectory(klasorUserMainSocket);
            }
        }
        public bool Run()
        {
            bool hatamesaj = false;
            try
            {
                string[] dosyaListxml = System.IO.Directory.GetFiles(klasorUserMainIn, "*.xml");
                string targetDosyaAdi = null;
                string[] yolParcalari = null;
                bool isTempPath = false;
                if (dosyaListxml.Length == 0)
                {
                    //C:/eimza/in liste al
                    dosyaListxml = System.IO.Directory.GetFiles(klasorMainIn, "*.xml");
                    // isTempPath tells Run which input folder to look in for the .info partners.
                    // It is false when the fixed folder supplied files. It also becomes true when
                    // that folder is empty too, but then the empty list means no file is
                    // processed.
                    isTempPath = dosyaListxml.Length == 0; //ilk tur ise C:/eimza/in isTempPath = false; olur
                }
                else
                {
                    isTempPath = true;
                }

                if (dosyaListxml.Length > 0)
                {
                    List<string> xmlDosyalari = new List<string>();
                    for (int i = 0; i <= dosyaListxml.Length - 1; i++)
                    {
                        // Splits on both separator kinds and keeps the last segment as the bare
                        // file name; a path ending in in\r1.xml gives r1.xml.
                        yolParcalari = dosyaListxml[i].Split(new[] { @"\", "/" }, StringSplitOptions.None);
                        targetDosyaAdi = yolParcalari[yolParcalari.Length - 1];
                        // An XML file is taken only when a .info file of the same name sits in the
                        // same folder: r1.xml needs r1.info. Files without their partner are left
                        // untouched and will be seen again by the next call.
                        if (System.IO.File.Exists((isTempPath ? klasorUserMainIn : klasorMainIn) + "\\" + targetDosyaAdi.Replace(".xml", ".info")))
                        {
                            xmlDosyalari.Add(dosyaListxml[i]);
                        }
                    }

                    if (xmlDosyalari.Count > 0)
                    {
                        owner.showNTFIcon(xmlDosyalari.Count.ToString() + " döküman İmzalanıyor...", 500);
                        System.Windows.Forms.Application.DoEvents();
                        owner.XmlDosyaImzala(xmlDosyalari, isTempPath);
                    }
                }
            }
            catch(Exception err)
            {
                hatamesaj = true;
                owner.LstBasarisiz.Items.Add("Hata oluştu (dosya) : " + err.Message);
            }
            // True means an exception was caught and logged. False is returned both after handing
            // files over and when nothing was found.
            return hatamesaj;
        }
    }
}
