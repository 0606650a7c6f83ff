/*
 * Adds a clipping effect that uses a rendered mask to set the alpha of an input texture.
 * CreatePluginResource builds four pixel shaders, and SetPluginResource keeps them in a resource
 * that copies share. OnCreateInstanceResource builds the quad vertex and OnClearInstanceResource
 * frees it, so a draw needs the create step first. Each OnDraw renders the mask into a temporary
 * texture. It then draws the input through a shader chosen by the preview state and the InvertMask
 * value.
 */
namespace melvimex
{
    using Microsoft.VisualC.StlClr;
    using System;
    using System.Collections.Generic;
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
    /// ColorChangeEffect carries 101.0 in the same attribute, so the two effects can be told apart
    /// by this value.
    /// </summary>
    [EffectElementPriorityAttribute(100.0)]
    public sealed class ClippingEffect : CustomParticleEffectElement
    {
        /// <summary>
        /// Holds the shared shader set given by SetPluginResource; deepCopy passes it on instead of
        /// building new shaders.
        /// </summary>
        private ClippingEffectResource resource;
        /// <summary>
        /// Per-instance quad used by OnDraw; it is null until OnCreateInstanceResource runs and
        /// after OnClearInstanceResource.
        /// </summary>
        private Vertex vertex;

        public ClippingEffect()
        {
            // If any setup step throws, the partly built object is disposed and the exception is
            // rethrown to the caller.
            try
            {
                this.Info.Name = MessageTable.get("textClippingEffectTitle");
                this.Info.Auth = "DravoNia inc.";
                this.Info.DetailInfo = "Clipping Effect";
                this.Info.CharCode = "DravoNia.Clipping";
                this.Info.MajorVersion = 1;
                this.Info.MinorVersion = 0;
                this.Info.BuildVersion = 0;
                this.Info.GroupName = MessageTable.get("textMenuEffect");
                // The key "Opacity" is the name OnDraw looks up with findParam, so the two must
                // stay the same.
                ParamDouble opacityParam = new ParamDouble(MessageTable.get("TextEffectOpacity"), "Opacity", 1.0, 0.0, 1.0);
                opacityParam.AnimationIsEnable = true;
                opacityParam.isPercentValue = true;
                this.ParamList.Add(opacityParam);
                // Runs after Opacity has been added to ParamList, so the base setup sees that
                // parameter.
                this.initialize();
                this.paramEffectPenSwitch.ValueNotAnimated = true;
            }
            catch (Exception)
            {
                this.Dispose(true);
                throw;
            }
        }

        public sealed override object deepCopy()
        {
            // The constructor first builds default parameters, and then paramDeepCopy replaces
            // them with copies of this instance's values. The vertex is not copied, so the copy
            // needs its own OnCreateInstanceResource.
            ClippingEffect effect = new ClippingEffect();
            effect.SetPluginResource(this.resource);
            effect.ParamList = this.paramDeepCopy();
            return effect;
        }

        public sealed override bool OnDraw(Texture input, TargetTexture output, DrawSchedule info)
        {
            // InvertMask is compared against this true value, so a checked box selects the
            // inverted shaders.
            bool posiNega = true;
            ParamDouble param = (ParamDouble) this.findParam("Opacity");
            // transparency is the inverted opacity. Opacity 1 (the default) gives 0; opacity 0
            // gives 1, which skips drawing below.
            double transparency = 1.0 - param.GetValue(info.renderTime);
            // Returning false tells the caller nothing was drawn, and it also skips creating the
            // temporary texture.
            if (transparency >= 1.0)
            {
                return false;
            }
            // Temporary mask target with the same size as the output and an alpha channel, created
            // fresh on every draw.
            TargetTexture target = new TargetTexture(output.Width, output.Height, output.actualWidth, output.actualHeight, ColorFmt.A8R8G8B8);
            // With a null input, the mask content is rendered into the temporary target with a
            // Copy operation, and the shaders later sample it as Texture1.
            this.procAndRender(null, target, info, DrawArg.DestColorOp.Copy);
            DrawArg arg = new DrawArg {
                RenderingTarget = output,
                Vertex = this.vertex,
                Texture0 = input,
                Texture1 = target
            };
            float v = 0f;
            if (info.isRootElement && !info.isStrictMode)
            {
                // Preview dims rather than hides masked-out pixels: the floor of 0.3 keeps them
                // visible. Example: opacity 0.5 gives transparency 0.5 and v = 0.5*0.7+0.3 = 0.65;
                // opacity 1 gives v 0.3.
                v = (float) ((transparency * 0.7) + 0.3);
                if (((ParamCheckBox) this.findParam("InvertMask")).GetValue(info.renderTime) == posiNega)
                {
                    arg.PixelShader = this.resource.invColor2AlphaPreview;
                }
                else
                {
                    arg.PixelShader = this.resource.color2AlphaPreview;
                }
            }
            else
            {
                // Plain shaders add c0 to the mask sample, so a higher transparency raises the mask
                // value; at transparency 0 the mask is the sampled red unchanged.
                v = (float) transparency;
                if (((ParamCheckBox) this.findParam("InvertMask")).GetValue(info.renderTime) == posiNega)
                {
                    arg.PixelShader = this.resource.invColor2Alpha;
                }
                else
                {
                    arg.PixelShader = this.resource.color2Alpha;
                }
            }
            // The shaders receive this as c0. In the preview shaders, c0 scales the input colour
            // where the mask is zero; for example v 0.3 leaves 30 percent of the colour there,
            // while the mask red alone sets the alpha.
            List<Vector4> list = new List<Vector4>();
            arg.PixelShaderConstant = list;
            list.Add(new Vector4(v, v, v, 1f));
            Drawing.Draw(arg);
            if (target != null)
            {
                // Releases the per-draw mask texture once Drawing.Draw has used it.
                target.Dispose();
            }
            return true;
        }

        public sealed override PluginResource CreatePluginResource()
        {
            // Each shader samples the input at t0 and the mask at t1, then writes the mask's red
            // channel, or one minus it, into the output alpha.
            ClippingEffectResource resource = new ClippingEffectResource();
            string asm = "   ps_1_4                                          \n                                                                        \n                        texld       r0,  t0                                  \n                        texld       r1,  t1                                  \n\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\n\t\t\t\t\t\tadd\t\t\tr1, r1, c0\t\t\t\t\t\t\t\n\t\t\t\t\t\tmov\t\t\tr0.a, r1.r\t\t\t\t\t\t\t\n                    ";
            resource.color2Alpha = new PixelShader(asm);
            string invAsm = "   ps_1_4                                          \n                                                                        \n                        texld       r0,  t0                                  \n                        texld       r1,  t1                                  \n\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\n\t\t\t\t\t\tadd\t\t\tr1, r1, c0\t\t\t\t\t\t\t\n\t\t\t\t\t\tmov\t\t\tr0.a, 1-r1.r\t\t\t\t\t\t\t\n                    ";
            resource.invColor2Alpha = new PixelShader(invAsm);
            // Preview variant: lrp blends the full input colour and the c0-scaled colour by the
            // mask red. With mask 1 the full colour is kept; with mask 0 only the scaled colour
            // remains.
            string previewAsm = "   ps_1_4                                          \n                                                                        \n                        texld       r0,  t0                                  \n                        texld       r1,  t1                                  \n\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\n\t\t\t\t\t\tmul\t\t\tr2, r0, c0\t\t\t\t\t\t\t\n\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\n\t\t\t\t\t\tlrp\t\t\tr0, r1.r, r0, r2\t\t\t\t\t\n\t\t\t\t\t\tmov\t\t\tr0.a, r1.r\t\t\t\t\t\t\t\n                    ";
            resource.color2AlphaPreview = new PixelShader(previewAsm);
            string invPreviewAsm = "   ps_1_4                                          \n                                                                        \n                        def\t\t\tc1, 0.3, 0.3, 0.3, 1.0              \n                                                                        \n                        texld       r0,  t0                                  \n                        texld       r1,  t1                                  \n\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\n\t\t\t\t\t\tmul\t\t\tr2, r0, c0\t\t\t\t\t\t\t\n\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\n\t\t\t\t\t\tlrp\t\t\tr0, 1-r1.r, r0, r2\t\t\t\t\t\n\t\t\t\t\t\tmov\t\t\tr0.a, 1-r1.r\t\t\t\t\t\t\t\n                    ";
            resource.invColor2AlphaPreview = new PixelShader(invPreviewAsm);
            // Passes the shader set to the base class before returning it, so every instance can
            // share it.
            base.createParticleEffectPluginResource(resource);
            return resource;
        }

        public sealed override void SetPluginResource(PluginResource res)
        {
            // The cast throws InvalidCastException if the resource came from a different effect's
            // CreatePluginResource.
            ClippingEffectResource resource = (ClippingEffectResource) res;
            this.resource = resource;
            base.SetPluginResource(resource);
        }

        public sealed override void OnCreateInstanceResource(DrawSchedule schd, AudioSetting setting)
        {
            // The quad takes its size from SourceElement, so it has to be rebuilt if that
            // element's size changes.
            this.vertex = Drawing.CreateRectVertex(2, this.SourceElement.Width, this.SourceElement.Height, true);
            this.InstanceResourceState = ResourceState.Created;
            base.OnCreateInstanceResource(schd, setting);
        }

        /// <summary>
        /// Leaves state None so the host knows it has to call OnCreateInstanceResource before
        /// the next draw.
        /// </summary>
        public sealed override void OnClearInstanceResource()
        {
            // The null check makes a repeated clear, or a clear before any create, harmless.
            if (this.vertex != null)
            {
                this.vertex.Dispose();
                this.vertex = null;
            }
            this.InstanceResourceState = ResourceState.None;
            base.OnClearInstanceResource();
        }

        public sealed override UIElement CreateIcon()
        {
            try
            {
                // Looks up resources by their manifest names in the assembly that holds this code.
                Assembly executingAssembly = Assembly.GetExecutingAssembly();
                using StreamReader reader = new StreamReader(executingAssembly.GetManifestResourceStream("Clipping.xaml"), Encoding.UTF8);
                // XamlReader reads the raw stream, so the StreamReader's UTF-8 setting is not what
                // decodes the markup.
                FrameworkElement element = (FrameworkElement) XamlReader.Load(reader.BaseStream);
                Image image = (Image) element.FindName("image");
                // If the markup has no element named "image", the icon is returned without a
                // bitmap.
                if (image != null)
                {
                    BitmapFrame frame = BitmapFrame.Create(executingAssembly.GetManifestResourceStream("Clipping.png"));
                    image.Source = frame;
                }
                return element;
            }
            catch (Exception exception)
            {
                // A missing resource ends up here, because the StreamReader constructor throws on
                // a null stream. The error is logged and asserted, then rethrown.
                Debug.Log("Error accessing resources!" + exception.Message);
                Debug.DebugAssert(false);
                throw;
            }
        }

        protected sealed override void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            // Both branches only forward the disposing flag to the base class; this class adds no
            // cleanup of its own.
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
