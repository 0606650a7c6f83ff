/*
 * Specializes the text effect with its own metadata and an icon that combines embedded XAML with
 * an embedded bitmap. The base constructor runs first, and this constructor then overwrites each
 * Info field it set. The icon is parsed from XAML, and if it holds an element named "image" that
 * element receives the decoded picture.
 */
using System;
using System.Text;

using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

using System.IO;
using System.Windows.Media.Imaging;

namespace melvimex
{
    public sealed class TextFrameEffect : TextEffect
    {

        public TextFrameEffect()
        {
            bool createdInManaged = false;
            try
            {
                Info.Name = MessageTable.get("textTextFrameEffectTitle");
                Info.Auth = "DravoNia inc.";
                Info.DetailInfo = "TextFrame Effect Plugin";
                Info.CharCode = "DravoNia.TextFrame";
                Info.MajorVersion = 1;
                Info.MinorVersion = 0;
                Info.BuildVersion = 0;
                Info.GroupName = MessageTable.get("textMenuArt");

                createdInManaged = true;
            }
            finally
            {
                // Dispose is virtual, so this call, like the one in TextEffect's constructor,
                // reaches this class's override and then the base chain.
                if (createdInManaged == false)
                    Dispose(true);
            }
        }

        private void Dispose_P1()
        {
        }
        private void Dispose_P2()
        {
        }

        public sealed override UIElement CreateIcon()
        {
            try
            {
                Assembly myAssembly = Assembly.GetExecutingAssembly();
                //アセンブリに埋め込まれているリソースのファイル名と、XAMLを読み込む
                using StreamReader sr = new StreamReader(
                    myAssembly.GetManifestResourceStream("TextFrame.xaml")
                    , Encoding.UTF8);
                // Cast to FrameworkElement rather than UIElement because FindName is needed below.
                FrameworkElement response = (FrameworkElement)XamlReader.Load(sr.BaseStream);


                // FindName returns null when no element has that name, leaving the XAML icon
                // unchanged; an element of another type makes the cast throw, which the catch
                // rethrows.
                Image img = (Image)response.FindName("image");
                if (img != null)
                {
                    BitmapFrame bmp = BitmapFrame.Create(myAssembly.GetManifestResourceStream("text.png"));
                    img.Source = bmp;
                }

                return response;
            }
            catch (Exception e)
            {
                Debug.Log("Error accessing resources!" + e.Message);
                Debug.DebugAssert(false);
                throw;

            }
        }

        /// <summary>
        /// These private hooks are separate from TextEffect's; base.Dispose then runs TextEffect's
        /// own hooks before continuing up the chain.
        /// </summary>
        protected sealed override void Dispose(bool fromManaged)
        {
            if (fromManaged)
            {
                try
                {
                    Dispose_P1();
                }
                finally
                {
                    base.Dispose(true);
                }
            }
            else
            {
                try
                {
                    Dispose_P2();
                }
                finally
                {
                    base.Dispose(false);
                }
            }
        }
    }
}
