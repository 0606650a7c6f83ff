/*
 * Adds a colour-change effect that runs the input through one HLSL pixel shader loaded from file.
 * That shader is shared through ColorChangeEffectResource. OnDraw sets the animated hue and
 * saturation values on the shared shader before each draw. The quad vertex follows the same
 * create-then-clear cycle as the clipping effect, so OnCreateInstanceResource has to run before
 * drawing.
 */
namespace melvimex
{
    using Microsoft.VisualC.StlClr;
    using System;
    using System.IO;
    using System.Reflection;
    using System.Resources;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;
    using System.Text;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Markup;
    using System.Windows.Media.Imaging;
    using System.Windows.Resources;
    using System.Windows.Threading;

    /// <summary>
    /// Shared resource holding the single compiled colour shader used by every ColorChangeEffect
    /// that receives it.
    /// </summary>
    public sealed class ColorChangeEffectResource : ParticleEffectElementResource
    {
        /// <summary>
        /// Stays null until CreatePluginResource loads it; OnDraw dereferences it without a check.
        /// </summary>
        public PixelShaderHLSL ColorShader;

        public ColorChangeEffectResource()
        {
        }
    }

    [EffectElementPriorityAttribute(101.0)]
    public sealed class ColorChangeEffect : SimpleParticleEffectElement
    {
        private ColorChangeEffectResource resource;
        private Vertex vertex;

        public ColorChangeEffect()
        {
            try
            {
                this.Info.Name = MessageTable.get("textColorChangeEffectTitle");
                this.Info.Auth = "DravoNia inc.";
                this.Info.DetailInfo = "ColorChange Effect Plugin";
                this.Info.CharCode = "DravoNia.ColorChange";
                this.Info.MajorVersion = 1;
                this.Info.MinorVersion = 0;
                this.Info.BuildVersion = 0;
                this.Info.GroupName = MessageTable.get("textMenuEffect");
                // OnDraw reads Hue by position, so it has to stay the first entry added to
                // ParamList.
                ParamDouble hueParam = new ParamDouble(MessageTable.get("textColorChangeEffectHue"), "Hue", 1.0, 0.0, 0.0);
                hueParam.AnimationIsEnable = true;
                this.ParamList.Add(hueParam);
                // Saturation has to stay the second entry, because OnDraw reads it at index 1;
                // inserting a parameter earlier would shift both reads.
                ParamDouble saturationParam = new ParamDouble(MessageTable.get("textColorChangeEffectSaturation"), "Saturation", 1.0, -1.0, 0.0);
                saturationParam.AnimationIsEnable = true;
                this.ParamList.Add(saturationParam);
                // Called after both parameters are added, so the base setup sees them.
                base.initialize();
            }
            catch (Exception)
            {
                this.Dispose(true);
                throw;
            }
        }

        public sealed override object deepCopy()
        {
            ColorChangeEffect effect = new ColorChangeEffect();
            effect.SetPluginResource(this.resource);
            effect.ParamList = this.paramDeepCopy();
            return effect;
        }

        public sealed override bool OnDraw(Texture input, TargetTexture output, DrawSchedule info)
        {
            // Reads the parameters by index rather than by key, which ties this code to the order
            // used in the constructor.
            ParamDouble hueParam = (ParamDouble) base.ParamList[0];
            ParamDouble saturationParam = (ParamDouble) base.ParamList[1];
            float hue = (float) hueParam.GetValue(info.renderTime);
            float saturation = (float) saturationParam.GetValue(info.renderTime);
            // The values are written into the shared shader right before the draw, so each
            // instance's own values apply to its own draw.
            this.resource.ColorShader.SetFloat("hue", hue);
            this.resource.ColorShader.SetFloat("saturation", saturation);
            // The value term is always 0 here; only hue and saturation are animated.
            this.resource.ColorShader.SetFloat("value", 0f);
            DrawArg arg = new DrawArg {
                Vertex = this.vertex,
                RenderingTarget = output,
                Texture0 = input,
                PixelShader = this.resource.ColorShader
            };
            Drawing.Draw(arg);
            // Always reports that a draw happened; unlike the clipping effect, there is no case
            // that skips drawing.
            return true;
        }

        public sealed override PluginResource CreatePluginResource()
        {
            ColorChangeEffectResource resource = new ColorChangeEffectResource();
            // The shader path is relative, so the working directory is reset first to make it
            // resolve.
            Engine.resetCurrentDir();
            resource.ColorShader = new PixelShaderHLSL("plugins\\ColorChange.fx");
            base.createParticleEffectPluginResource(resource);
            return resource;
        }

        public sealed override void SetPluginResource(PluginResource res)
        {
            ColorChangeEffectResource resource = (ColorChangeEffectResource) res;
            this.resource = resource;
            base.SetPluginResource(resource);
        }

        /// <summary>
        /// Unlike the clipping effect, the state is set to Created only after the base call returns.
        /// </summary>
        public sealed override void OnCreateInstanceResource(DrawSchedule schd, AudioSetting setting)
        {
            // This uses the shorter CreateRectVertex overload with 1 and no third argument, unlike
            // the clipping effect's quad.
            this.vertex = Drawing.CreateRectVertex(1, this.SourceElement.Width, this.SourceElement.Height);
            base.OnCreateInstanceResource(schd, setting);
            this.InstanceResourceState = ResourceState.Created;
        }

        public sealed override void OnClearInstanceResource()
        {
            if (this.vertex != null)
            {
                this.vertex.Dispose();
                this.vertex = null;
            }
            // Base cleanup runs before the state is marked None.
            base.OnClearInstanceResource();
            this.InstanceResourceState = ResourceState.None;
        }

        public sealed override UIElement CreateIcon()
        {
            try
            {
                Assembly executingAssembly = Assembly.GetExecutingAssembly();
                using StreamReader reader = new StreamReader(executingAssembly.GetManifestResourceStream("ColorChange.xaml"), Encoding.UTF8);
                FrameworkElement element = (FrameworkElement) XamlReader.Load(reader.BaseStream);
                Image image = (Image) element.FindName("image");
                if (image != null)
                {
                    BitmapFrame frame = BitmapFrame.Create(executingAssembly.GetManifestResourceStream("color_change.png"));
                    image.Source = frame;
                }
                return element;
            }
            catch (Exception exception)
            {
                Debug.Log("Error accessing resources!" + exception.Message);
                Debug.DebugAssert(false);
                throw;
            }
        }

        protected sealed override void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            // Only forwards the disposing flag to the base class.
            if (disposing)
            {
                try
                {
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
                }
                finally
                {
                    base.Dispose(false);
                }
            }
        }
    }
}
