/*
 * Scales a bitmap file to a given width and height and writes it as JPEG into a stream, lowering
 * the encoder quality until the output fits a byte limit. SaveToJpeg loads and resizes the image,
 * then _SaveToJpeg re-encodes into that same stream on every pass. SaveToJpegAsync runs this work
 * on the thread pool and afterwards calls the shared static convertJpegFinishHandler with the
 * stream, whether or not the conversion succeeded.
 */
using System;
using System.Text;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Threading.Tasks;

namespace ResConvert
{
    public static  class JpegConvert
    {
        public delegate void ConvertJpegFinishHandler(Stream stream);
        /// <summary>
        /// Static, so all callers share it; SaveToJpegAsync invokes it with the target stream after
        /// each conversion attempt, failed ones included, and skips it when it is null.
        /// </summary>
        public static ConvertJpegFinishHandler convertJpegFinishHandler;

        /// <summary>
        /// Returns the first installed encoder whose MIME type matches exactly, or null when none
        /// matches.
        /// </summary>
        private static ImageCodecInfo GetCodecInfo(string mimeType) {
            ImageCodecInfo[] CodecInfo = ImageCodecInfo.GetImageEncoders();
            foreach (ImageCodecInfo ici in CodecInfo) {
                if (ici.MimeType == mimeType)
                    return ici;
            }

            return null;
        }

        private static void _SaveToJpeg(Bitmap bt, Stream stream,int maxSize) {
            EncoderParameters eps = new EncoderParameters(1);
            System.Drawing.Imaging.Encoder myEncoder = System.Drawing.Imaging.Encoder.Quality;

            // Quality starts at 100 and drops by 2 after each pass, so at most 50 encodings run
            // (100, 98, ..., 2). The loop stops once the stream length is at or below maxSize, or
            // right after the pass at quality 2.
            int quality = 100;
            do {
                Console.WriteLine(string.Format("quality:{0}",quality));
                eps.Param[0] = new EncoderParameter(myEncoder, quality);
                // The stream is rewound and truncated before every pass, so only the latest
                // encoding remains and its Length is the size tested by the loop condition.
                stream.Position = 0;
                stream.SetLength(0);
                bt.Save(stream, GetCodecInfo("image/jpeg"), eps);
                quality-=2;
                Console.WriteLine(string.Format("stream :{0}", stream.Length));
            }
            while ((stream.Length > maxSize) && quality>0);
        }

        public static void SaveToJpeg(string bmpPath, Stream fs, int w, int h, int maxSize) {
            long time = DateTime.UtcNow.Ticks;

            if (bmpPath == null) {
                throw new ArgumentNullException("bmpPath");
            }

            if (fs == null) {
                throw new ArgumentNullException("fs");
            }

            Bitmap bt_src;
            Bitmap bt_des;
            try {
                bt_src = new Bitmap(bmpPath);
                // The resized copy is what gets encoded, so the source bitmap can be disposed
                // right after the copy is made.
                bt_des = new Bitmap(bt_src, w, h);
                bt_src.Dispose();
            }
            catch (FileNotFoundException e) {
                throw e;
            }

            _SaveToJpeg(bt_des, fs, maxSize);

            // One tick is 100 ns, so elapsed ticks divided by 100000 prints the time in units of
            // 10 ms.
            Console.WriteLine(string.Format("time:{0}", (DateTime.UtcNow.Ticks - time) / 100000));
        }

        public static void SaveToMemory(string bmpPath, Stream fs, int w, int h, int maxSize)
        {
            long time = DateTime.UtcNow.Ticks;

            if (bmpPath == null)
            {
                throw new ArgumentNullException("bmpPath");
            }

            if (fs == null)
            {
                throw new ArgumentNullException("fs");
            }
        }

        /// <summary>
        /// Declared async void, so callers cannot await it. Exceptions from SaveToJpeg are caught
        /// and printed, and completion is signalled only through convertJpegFinishHandler.
        /// </summary>
        public async static void SaveToJpegAsync(string bmpPath, FileStream fs, int w, int h, int maxSize)
        {
            try
            {
                await Task.Run(() =>
                    {
                        SaveToJpeg(bmpPath, fs, w, h, maxSize);
                    });
            }
            catch (Exception e)
            {
                Console.WriteLine(string.Format("convert error:{0}", e.Message));
            }
            if (convertJpegFinishHandler != null)
            {
                convertJpegFinishHandler(fs);
            }
        }
    }
}
