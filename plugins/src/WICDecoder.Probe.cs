using System;
using System.Windows;

namespace melvimex
{
    public sealed partial class WICDecoder
    {
        /// <summary>
        /// Reads the picture size, from the proxy when there is one. WIC is tried first; a file
        /// it can't read, or whose frames together are too large to keep, is loaded as one
        /// texture. Throws TooBigSizeException above 2048 per side.
        /// </summary>
        private unsafe void loadImageMediaInfo(bool force_init) {
            if (this.imageMediaInfo != null && !force_init) {
                return;
            }
            string loadFile = string.IsNullOrEmpty(this.proxyFileUri) ? this.fileUri : this.proxyFileUri;
            int width = 0;
            int height = 0;
            bool animated = false;
            if (!ProbeByWic(loadFile, &width, &height, &animated) || !animated) {
                this.useWicDecoder = false;
                if (!ProbeByTexture(loadFile, &width, &height, &animated)) {
                    throw new NotSupportedFileException("not supported image : " + loadFile);
                }
            }
            this.Width = width;
            this.Height = height;
            this.hasVisual = true;
            this.hasAudio = false;
            this.imageMediaInfo = new Size(width, height);
        }
    }

    /// <summary>
    /// WPF image helpers.
    /// </summary>
    public static class WPFUtil
    {
        /// <summary>
        /// Writes src scaled down to fit in max_width by max_height, keeping its aspect ratio, to
        /// dst, as JPEG for a .jpg name and PNG otherwise. Returns false when src can't be read or dst can't be written.
        /// </summary>
        public static bool downScaleImage(string src, string dst, int max_width, int max_height) {
            try {
                System.Windows.Media.Imaging.BitmapFrame frame = System.Windows.Media.Imaging.BitmapDecoder.Create(new Uri(System.IO.Path.GetFullPath(src)), System.Windows.Media.Imaging.BitmapCreateOptions.PreservePixelFormat, System.Windows.Media.Imaging.BitmapCacheOption.OnLoad).Frames[0];
                double scale = Math.Min(1.0, Math.Min((double)max_width / frame.PixelWidth, (double)max_height / frame.PixelHeight));
                System.Windows.Media.Imaging.TransformedBitmap scaled = new System.Windows.Media.Imaging.TransformedBitmap(frame, new System.Windows.Media.ScaleTransform(scale, scale));
                System.Windows.Media.Imaging.BitmapEncoder encoder;
                if (System.IO.Path.GetExtension(dst).ToLower() == ".jpg") {
                    encoder = new System.Windows.Media.Imaging.JpegBitmapEncoder();
                }
                else {
                    encoder = new System.Windows.Media.Imaging.PngBitmapEncoder();
                }
                encoder.Frames.Add(System.Windows.Media.Imaging.BitmapFrame.Create(scaled));
                using (System.IO.FileStream stream = new System.IO.FileStream(dst, System.IO.FileMode.Create)) {
                    encoder.Save(stream);
                }
                return true;
            }
            catch (Exception e) {
                Debug.Print("downScaleImage failed : " + e.Message);
                return false;
            }
        }
    }
}
