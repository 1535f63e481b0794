// Yerine geçen kod (stand-in): e-imza kütüphanesinin lisans denetimi. Hiçbir lisansı doğrulayamaz, her zaman reddeder.
using System;
using System.IO;

namespace tr.gov.tubitak.uekae.esya.api.common.util
{
    public static class LicenseUtil
    {
        public static void setLicenseXml(Stream aLicense)
        {
            throw new Exception("Lisans doğrulanamadı.");
        }
    }
}
