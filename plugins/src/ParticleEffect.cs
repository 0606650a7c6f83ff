/*
 * A particle-effect plugin that fills in its descriptive info and initializes itself on
 * construction. It copies itself by sharing its resource and deep-copying its parameters, and
 * draws by alpha-blending processed output onto the target. Its icon is built from a XAML layout
 * embedded in the assembly, and an embedded bitmap is placed into any element named "image".
 * Disposal runs one of two empty hooks and then hands the same flag to the base class.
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
    public sealed partial class ParticleEffect : ParticleEffectElement
    {
        private ParticleEffectElementResource resource;

        public ParticleEffect()
        {
            // The flag stays false if any step throws, so the finally block disposes the
            // half-built instance before the exception propagates.
            bool createdInManaged = false;
            try
            {
                Info.Name = ParticlePropertySetting.TextTitle;
                Info.Auth = "DravoNia inc.";
                Info.DetailInfo = "Particle Effect Plugin";
                Info.CharCode = "DravoNia.Particle";
                Info.MajorVersion = 1;
                Info.MinorVersion = 0;
                Info.BuildVersion = 0;
                Info.GroupName = MessageTable.get("textMenuEffect");

                initialize(false);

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

        public sealed override object deepCopy()
        {
            ParticleEffect newInstance = new ParticleEffect();
            // The copy shares the same resource object with the original, while the parameter list
            // is deep-copied.
            newInstance.SetPluginResource(resource);
            newInstance.ParamList = this.paramDeepCopy();
            return newInstance;
        }

        public sealed override bool OnDraw(Texture input, TargetTexture output, DrawSchedule info)
        {
            // Returns true whatever procAndRender produces; only an exception reports a failure.
            procAndRender(input, output, info, DrawArg.DestColorOp.AlphaBlend, true);
            return true;
        }

        public sealed override void SetPluginResource(PluginResource res)
        {
            // A resource of any other type makes this cast throw InvalidCastException before the
            // field is changed.
            ParticleEffectElementResource resource = (ParticleEffectElementResource)res;
            this.resource = resource;
            setParticleEffectPluginResource(resource, false);
        }

        public sealed override UIElement CreateIcon()
        {
            try
            {
                Assembly myAssembly = Assembly.GetExecutingAssembly();
                //アセンブリに埋め込まれているリソースのファイル名と、XAMLを読み込む
                using StreamReader sr = new StreamReader(
                    myAssembly.GetManifestResourceStream("Particle.xaml")
                    , Encoding.UTF8);
                FrameworkElement response = (FrameworkElement)XamlReader.Load(sr.BaseStream);


                Image img = (Image)response.FindName("image");
                // The bitmap is loaded only when the layout contains an element named "image".
                if (img != null)
                {
                    BitmapFrame bmp = BitmapFrame.Create(myAssembly.GetManifestResourceStream("decosta.png"));
                    img.Source = bmp;
                }

                return response;
            }
            catch (Exception e)
            {
                // Logs and asserts, then rethrows with the original stack trace.
                Debug.Log("Error accessing resources!" + e.Message);
                Debug.DebugAssert(false);
                throw;

            }
        }

        protected sealed override void Dispose(bool fromManaged)
        {
            // Whichever hook runs, the finally block still passes the flag on to base.Dispose if
            // that hook throws.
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
