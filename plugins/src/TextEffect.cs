/*
 * Supplies a text effect's name, author, identifier, version and menu group, and builds its menu
 * icon by parsing embedded XAML. The drawing, copy and resource overrides return fixed values
 * without touching their arguments. Dispose sends managed and unmanaged cleanup to separate
 * private hooks and then always forwards to the base class.
 */
using System;
using System.Text;

using System.Reflection;
using System.Windows;
using System.Windows.Markup;

using System.IO;

namespace melvimex
{
    public class TextEffect : EffectElement
    {
        public TextEffect()
        {
            // Stays false unless every Info assignment succeeds; the finally block uses it to
            // dispose a half-built object before the exception leaves the constructor.
            bool createdInManaged = false;
            try
            {
                Info.Name = MessageTable.get("textTextEffectTitle");
                Info.Auth = "DravoNia inc.";
                Info.DetailInfo = "Text Effect Plugin";
                Info.CharCode = "DravoNia.Text";
                Info.MajorVersion = 1;
                Info.MinorVersion = 0;
                Info.BuildVersion = 0;
                Info.GroupName = MessageTable.get("textMenuArt") ;

                createdInManaged = true;
            }
            finally
            {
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

        public override object deepCopy()
        {
            return null;
        }

        public override bool OnDraw(Texture input, TargetTexture output, DrawSchedule info)
        {
            return true;
        }

        public override PluginResource CreatePluginResource()
        {
            return null;
        }

        public override void SetPluginResource(PluginResource res)
        {
        }

        public override void OnCreateInstanceResource(DrawSchedule schd, AudioSetting setting)
        {
        }

        public override void OnClearInstanceResource()
        {
        }

        public override UIElement CreateIcon()
        {
            try
            {
                Assembly myAssembly = Assembly.GetExecutingAssembly();


                //アセンブリに埋め込まれているリソースのファイル名と、XAMLを読み込む
                using StreamReader sr = new StreamReader(
                    myAssembly.GetManifestResourceStream("Text.xaml")
                    , Encoding.UTF8);
                // XamlReader parses the raw BaseStream, so the reader's UTF-8 setting plays no
                // part; the using declaration closes the stream only after Load has returned.
                return (UIElement)XamlReader.Load(sr.BaseStream);
            }
            catch (Exception e)
            {
                // Any failure, including a resource name that yields no stream, is logged and
                // asserted, then rethrown to the caller unchanged.
                Debug.Log("Error accessing resources!" + e.Message);
                Debug.DebugAssert(false);
                throw;
            }
        }

        protected override void Dispose(bool fromManaged)
        {
            if (fromManaged)
            {
                try
                {
                    Dispose_P1();
                }
                finally
                {
                    // Runs in finally so base cleanup still happens if the hook throws.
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
