/*
 * Loads button and GPU images from encrypted files in the install directory into static fields,
 * and falls back to images supplied by the caller. Each file is read as bytes, decrypted with
 * ShiftCryptor and decoded; if either of the first two steps returns null, the failure is logged
 * and the default is used. Icons are read directly without decryption.
 */
using System;
using System.Drawing;
using System.IO;

namespace common
{
    public class CustomImages
    {
        /// <summary>
        /// Null until loadImagesForButtons or loadGpuImages runs; each field then holds the decoded
        /// image or the caller's default, which may itself be null.
        /// </summary>
        public static System.Drawing.Image ButtonOn;
        public static System.Drawing.Image ButtonOnDown;
        public static System.Drawing.Image ButtonOff;
        public static System.Drawing.Image ButtonOffDown;
        public static System.Drawing.Image dGpu;
        public static System.Drawing.Image dGpuFaded;
        public static System.Drawing.Image iGpu;
        public static System.Drawing.Image iGpuFaded;

        public static void loadImagesForButtons(Image defButtonOn = null, Image defButtonOnDown = null, Image defButtonOff = null, Image defButtonOffDown = null)
        {
            ButtonOn = getImageForObject("button-on.enc", defButtonOn);
            ButtonOnDown = getImageForObject("button-on-down.enc", defButtonOnDown);
            ButtonOff = getImageForObject("button-off.enc", defButtonOff);
            ButtonOffDown = getImageForObject("button-off-down.enc", defButtonOffDown);
        }

        /// <summary>
        /// Defaults arrive in iGpu, iGpu-faded, dGpu, dGpu-faded order, while the files are read
        /// dGpu first; each default only replaces the image of the same name.
        /// </summary>
        public static void loadGpuImages(Image defIGpu = null, Image defIGpuFaded = null, Image defDGpu = null, Image defDGpuFaded = null)
        {
            dGpu = getImageForObject("dGpu.enc", defDGpu);
            dGpuFaded = getImageForObject("dGpuFaded.enc", defDGpuFaded);
            iGpu = getImageForObject("iGpu.enc", defIGpu);
            iGpuFaded = getImageForObject("iGpuFaded.enc", defIGpuFaded);
        }

        public static Image getImageForObject(string fileName, Image defaultImage = null)
        {
            // Reading GeneralData.m_installDirectory runs GeneralData's static constructor on
            // first use, which throws if the install registry entry is missing.
            String buttonOnPath = GeneralData.m_installDirectory + @"\" + fileName;

            byte[] encyrptedImage = utils.readByteArrayFromFile(buttonOnPath);
            if (encyrptedImage == null)
            {
                Logger.Instance.write("loading " + buttonOnPath + " failed at readByteArrayFromFile");
                return defaultImage;
            }

            byte[] decryptedImage = ShiftCryptor.decryptToByteArray(encyrptedImage);
            if (decryptedImage == null)
            {
                Logger.Instance.write("loading " + buttonOnPath + " failed at decryptToByteArray");
                return defaultImage;
            }

            MemoryStream downButtonStream = new MemoryStream(decryptedImage);
            // The stream stays open because Image.FromStream needs it for the image's lifetime;
            // bytes that do not form a valid image throw instead of returning the default.
            Image image = Image.FromStream(downButtonStream);
            return image;          
        }

        public static Icon getIconForObject(string fileName)
        {
            String iconPath = GeneralData.m_installDirectory + @"\" + fileName;
            // The Icon constructor throws if the file is missing; this method has no fallback.
            Icon decryptedIcon = new Icon(iconPath);
            return decryptedIcon;
        }
    }
}
