using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.IO.Compression;
using System.Linq;
using PrivaLor.ComEnum;
using PrivaLor.Model;

namespace PrivaLor.Util
{
    public class TimeSpanHelper
    {
        /// <summary>Milliseconds, the clock CodeStruct.RecvTime uses.</summary>
        public long GetTimeSpanReturnInt64() { return DateTime.Now.Ticks / 10000; }
    }

    public class LanguageHelper
    {
        /// <summary>Applies a language: Lang.languageflag takes the LanguageTypeEnum value (0 English, 1 Chinese, 2 Italian).</summary>
        public void SetLanguage(LanguageTypeEnum type)
        {
            Header.LanguageType = type;
            Lang.languageflag = (int)type;
        }

        /// <summary>No language chosen yet: the language App_Startup has set (Chinese) applies.</summary>
        public void InitLanguage()
        {
            SetLanguage((LanguageTypeEnum)Lang.languageflag);
        }
    }

    public class FileHelper
    {
        public void DeleteFile(string dir) { Directory.Delete(dir, true); }
    }

    public class ZipFloClass
    {
        /// <summary>Zips the folder with its own name as the root entry (name_list/conf.json ...).</summary>
        public void ZipFile(string dir, string zip)
        {
            System.IO.Compression.ZipFile.CreateFromDirectory(dir, zip, CompressionLevel.Optimal, true);
        }
    }

    public class PictureDealHelper
    {
        /// <summary>Saves sFile as a JPEG of the given quality to dFile, lowering the quality by 10 until it is at most size KB.</summary>
        public static bool CompressImage(string sFile, string dFile, int quality, int size, bool first)
        {
            if (first && new FileInfo(sFile).Length <= size * 1024)
            {
                File.Copy(sFile, dFile, true);
                return true;
            }
            using (Bitmap bmp = new Bitmap(sFile))
            {
                EncoderParameters ep = new EncoderParameters(1);
                ep.Param[0] = new EncoderParameter(Encoder.Quality, (long)quality);
                bmp.Save(dFile, ImageCodecInfo.GetImageEncoders().First(c => c.FormatID == ImageFormat.Jpeg.Guid), ep);
            }
            if (new FileInfo(dFile).Length > size * 1024 && quality > 10)
            {
                return CompressImage(sFile, dFile, quality - 10, size, false);
            }
            return true;
        }
    }

    public class TftpFile
    {
        /// <summary>Packs a file the way the device takes it over TFTP: TftpDownFileModel head (36 bytes), payload metadata, the file.</summary>
        public static void Encrypt(string src, string dst)
        {
            byte[] data = File.ReadAllBytes(src);
            TftpDownFileModel model = new TftpDownFileModel();
            TftpDownFileModel.Headers head = model.CreateHeaders();
            head.arrLen = data.Length;
            using (FileStream fs = File.Create(dst))
            {
                byte[] h = TftpDownFileModel.Headers.Model2Data(head);
                byte[] m = TftpDownFileModel.Payloadmetadata.Model2Data(model.CreatePayloadmetadata(data.Length));
                fs.Write(h, 0, h.Length);
                fs.Write(m, 0, m.Length);
                fs.Write(data, 0, data.Length);
            }
        }
    }
}
