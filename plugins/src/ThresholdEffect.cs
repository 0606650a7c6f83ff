/*
 * Thresholds each color channel of the input image to full or zero and blends that result back
 * over the source by an animated intensity, optionally reducing it to one gray value and limiting
 * it through a mask. CreatePluginResource assembles six pixel shaders once, one per combination of
 * color or gray with no mask, mask or inverted mask; SetPluginResource stores that shared object
 * on each instance. OnCreateInstanceResource builds the quad vertex and OnClearInstanceResource
 * frees it, and OnDraw reads both the resource and the vertex.
 */
using System;
using System.Collections.Generic;
using System.Text;

using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

using System.IO;

namespace melvimex
{
    /// <summary>
    /// Holds the six shader variants that OnDraw chooses among; the WithMask and WithInvMask ones
    /// sample a second texture as the mask.
    /// </summary>
    public sealed class ThresholdEffectResource : ParticleEffectElementResource
    {
        public PixelShader BWShader;
        public PixelShader ColorShader;
        public PixelShader BWShaderWithMask;
        public PixelShader ColorShaderWithMask;
        public PixelShader BWShaderWithInvMask;
        public PixelShader ColorShaderWithInvMask;
    }

    [EffectElementPriority(51.0)]
    public sealed class ThresholdEffect : CustomParticleEffectElement
    {
        /// <summary>
        /// Set only by SetPluginResource; the local of the same name in CreatePluginResource does
        /// not touch it.
        /// </summary>
        private ThresholdEffectResource resource;
        /// <summary>
        /// Full-rectangle geometry built per instance in OnCreateInstanceResource and disposed in
        /// OnClearInstanceResource.
        /// </summary>
        private Vertex vertex;

        public ThresholdEffect()
        {
            bool createdInManaged = false;
            try
            {
                Info.Name = MessageTable.get("textThresholdEffectTitle");
                Info.Auth = "DravoNia inc.";
                Info.DetailInfo = "Threshold Effect Plugin";
                Info.CharCode = "DravoNia.Threshold";
                Info.MajorVersion = 1;
                Info.MinorVersion = 0;
                Info.BuildVersion = 0;
                Info.GroupName = MessageTable.get("textMenuEffect");
                // OnDraw reads intensity, threshold and the black-and-white flag by position as
                // ParamList[0], [1] and [2], so the order of these three Add calls must not
                // change.
                ParamDouble intensityParam = new ParamDouble(MessageTable.get("textEffectIntensity"), "Intensity", 1.0, 0.0, 0.5);
                intensityParam.AnimationIsEnable = true;
                intensityParam.isPercentValue = true;
                ParamList.Add(intensityParam);

                ParamDouble thresholdParam = new ParamDouble(MessageTable.get("textThresholdEffectThreshold")
                                                      , "Threshold", 1.0, 0.0, 0.3);
                thresholdParam.AnimationIsEnable = true;
                ParamList.Add(thresholdParam);

                ParamCheckBox bwParam = new ParamCheckBox(MessageTable.get("textThresholdEffectBW"), "BlackAndWhite", false, "");
                ParamList.Add(bwParam);


                initialize();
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
            // A fresh instance gets its own default parameters, then shares this object's resource
            // rather than building new shaders, and its parameter list is replaced by
            // paramDeepCopy's result.
            ThresholdEffect newInstance = new ThresholdEffect();
            newInstance.SetPluginResource(resource);
            newInstance.ParamList = this.paramDeepCopy();
            return newInstance;
        }


        public sealed override bool OnDraw(Texture input, TargetTexture output, DrawSchedule info)
        {
            // Each value is sampled at the frame's render time, so animated intensity and
            // threshold can change from frame to frame.
            float val = (float)((ParamDouble)ParamList[0]).GetValue(info.renderTime);
            float th = (float)((ParamDouble)ParamList[1]).GetValue(info.renderTime);
            bool bw = ((ParamCheckBox)ParamList[2]).GetValue(info.renderTime);
            // Zero intensity would leave every pixel equal to the source after the final blend, so
            // drawing is skipped and false is returned.
            if (val == 0.0)
                return false;

            // Both switches are read by name as their unanimated values, unlike the three
            // parameters above.
            bool hasMask = ((ParamCheckBox)findParam("EffectPenSwitch")).ValueNotAnimated;
            bool invMask = ((ParamCheckBox)findParam("InvertMask")).ValueNotAnimated;
            if (hasMask)
            {
                // The mask is rendered per draw into a new texture sized like the output, passed
                // to the shader as Texture1 and disposed once Drawing.Draw has returned.
                TargetTexture msk = new TargetTexture(output.Width, output.Height, output.actualWidth, output.actualHeight, ColorFmt.A8R8G8B8);
                procAndRender(null, msk, info, DrawArg.DestColorOp.CopyColor);
                DrawArg arg = new DrawArg();
                arg.Vertex = vertex;
                arg.RenderingTarget = output;
                arg.Texture0 = input;
                arg.Texture1 = msk;
                // Selects one of four masked variants: black-and-white picks the gray shaders, and
                // invMask picks the ones that use 1 minus the mask.
                if (bw)
                    if (invMask) arg.PixelShader = resource.BWShaderWithInvMask;
                    else arg.PixelShader = resource.BWShaderWithMask;
                else
                    if (invMask) arg.PixelShader = resource.ColorShaderWithInvMask;
                    else arg.PixelShader = resource.ColorShaderWithMask;
                List<Vector4> psc = new List<Vector4>();
                arg.PixelShaderConstant = psc;
                // c0 holds the threshold, c1 and c2 the values written for channels at or above
                // and below it, and c3 the intensity, whose alpha of 0 makes the blend keep the
                // source alpha. Example: threshold 0.3, intensity 0.5, a channel of 0.5 becomes 1
                // and then 0.5 × 1 + 0.5 × 0.5 = 0.75.
                psc.Add(new Vector4(th, th, th, th));
                psc.Add(new Vector4(1.0f, 1.0f, 1.0f, 1.0f));
                psc.Add(new Vector4(0.0f, 0.0f, 0.0f, 0.0f));
                psc.Add(new Vector4(val, val, val, 0.0f));
                Drawing.Draw(arg);
                if (msk != null) msk.Dispose();
            }
            else
            {
                DrawArg arg = new DrawArg();
                arg.Vertex = vertex;
                arg.RenderingTarget = output;
                arg.Texture0 = input;
                // Same constant layout as the masked path, but with no mask texture the shader
                // applies the effect to every pixel.
                if (bw)
                    arg.PixelShader = resource.BWShader;
                else
                    arg.PixelShader = resource.ColorShader;
                List<Vector4> psc = new List<Vector4>();
                arg.PixelShaderConstant = psc;
                psc.Add(new Vector4(th, th, th, th));
                psc.Add(new Vector4(1.0f, 1.0f, 1.0f, 1.0f));
                psc.Add(new Vector4(0.0f, 0.0f, 0.0f, 0.0f));
                psc.Add(new Vector4(val, val, val, 0.0f));
                Drawing.Draw(arg);
            }
            return true;
        }

        public sealed override PluginResource CreatePluginResource()
        {
            // This local shadows the field; the new object reaches this.resource only when passed
            // to SetPluginResource.
            ThresholdEffectResource resource = new ThresholdEffectResource();

            // Per channel: r1 = pixel minus threshold, cmp writes c1 where r1 is at least 0 and c2
            // otherwise, then lrp mixes that with the source by c3. Example: threshold 0.3, pixel
            // (0.5, 0.1, 0.3) becomes (1, 0, 1) before the blend.
            string color = "   ps_1_3                                                          \n                                                                                        \n                        tex         t0                                                  \n"
															+ "\t\t\t\t\t\tmov\t\t\tr0, t0\t\t\t\t\t\t\t\t\t\t\t\t\n"
                                                          + "                        sub         r1, r0, c0                                          \n                        cmp         r0.rgb, r1, c1, c2                                  \n"
															+ "\t\t\t\t\t\tlrp\t\t\tr0, c3, r0, t0\t\t\t\t\t\t\t\t\t\t\n"
                                                          + "                    ";
            // After thresholding, dp3 against c4 sums the channels weighted by c4's first three
            // values into one gray level; (1, 0, 1) gives 0.299 + 0.114 = 0.413.
            string bw = "   ps_1_3                                                      \n                                                                                    \n                        def         c4,  0.299,  0.587,  0.114,  0.000              \n                                                                                    \n                        tex         t0                                              \n"
															+ "\t\t\t\t\t\tmov\t\t\tr0, t0\t\t\t\t\t\t\t\t\t\t\t\t\n"
                                                        + "                        sub         r1, r0, c0                                      \n                        cmp         r0.rgb, r1, c1, c2                              \n                        dp3         r0, r0, c4                                      \n"
															+ "\t\t\t\t\t\tlrp\t\t\tr0, c3, r0, t0\t\t\t\t\t\t\t\t\t\t\n"
                                                        + "                    ";


            resource.ColorShader = new PixelShader(color);
            resource.BWShader = new PixelShader(bw);

            // Adds a second lrp using the mask sample t1 as the weight: mask 1 keeps the effect,
            // mask 0 restores the source, 0.25 gives a quarter of the effect.
            string colorWithMask = "   ps_1_3                                                          \n                                                                                        \n                        tex         t0                                                  \n"
									+ "\t\t\t\t\t\ttex\t\t\tt1\t\t\t\t\t\t\t\t\t\t\t\t\t\n"
									+ "\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\n"
									+ "\t\t\t\t\t\tmov\t\t\tr0, t0\t\t\t\t\t\t\t\t\t\t\t\t\n"
                                                                    +"                        sub         r1, r0, c0                                          \n                        cmp         r0.rgb, r1, c1, c2                                  \n"
									+ "\t\t\t\t\t\tlrp\t\t\tr0, c3, r0, t0\t\t\t\t\t\t\t\t\t\t\n"
									+ "\t\t\t\t\t\tlrp\t\t\tr0, t1, r0, t0\t\t\t\t\t\t\t\t\t\t\n"
                                                                    +"                    ";
            string bwWithMask = "   ps_1_3                                                      \n                                                                                    \n                        def         c4,  0.299,  0.587,  0.114,  0.000              \n                                                                                    \n                        tex         t0                                              \n                        tex         t1                                              \n"
									+ "\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\n"
									+ "\t\t\t\t\t\tmov\t\t\tr0, t0\t\t\t\t\t\t\t\t\t\t\t\t\n"
                                                        + "                        sub         r1, r0, c0                                      \n                        cmp         r0.rgb, r1, c1, c2                              \n                        dp3         r0, r0, c4                                      \n"
									+ "\t\t\t\t\t\tlrp\t\t\tr0, c3, r0, t0\t\t\t\t\t\t\t\t\t\t\n"
									+ "\t\t\t\t\t\tlrp\t\t\tr0, t1, r0, t0\t\t\t\t\t\t\t\t\t\t\n"
                                                        + "                    ";

            resource.ColorShaderWithMask = new PixelShader(colorWithMask);
            resource.BWShaderWithMask = new PixelShader(bwWithMask);

            // Identical to the mask version except the final weight is 1-t1, so where the mask is
            // 1 the source shows through and where it is 0 the full effect does.
            string colorWithInvMask = "   ps_1_3                                                          \n                                                                                        \n                        tex         t0                                                  \n"
									+ "\t\t\t\t\t\ttex\t\t\tt1\t\t\t\t\t\t\t\t\t\t\t\t\t\n"
									+ "\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\n"
									+ "\t\t\t\t\t\tmov\t\t\tr0, t0\t\t\t\t\t\t\t\t\t\t\t\t\n"
                                                                    +"                        sub         r1, r0, c0                                          \n                        cmp         r0.rgb, r1, c1, c2                                  \n"
									+ "\t\t\t\t\t\tlrp\t\t\tr0, c3, r0, t0\t\t\t\t\t\t\t\t\t\t\n"
									+ "\t\t\t\t\t\tlrp\t\t\tr0, 1-t1, r0, t0\t\t\t\t\t\t\t\t\t\t\n"
                                                                    +"                    ";
            string bwWithInvMask = "   ps_1_3                                                      \n                                                                                    \n                        def         c4,  0.299,  0.587,  0.114,  0.000              \n                                                                                    \n                        tex         t0                                              \n                        tex         t1                                              \n"
									+ "\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\n"
									+ "\t\t\t\t\t\tmov\t\t\tr0, t0\t\t\t\t\t\t\t\t\t\t\t\t\n"
                                                        + "                        sub         r1, r0, c0                                      \n                        cmp         r0.rgb, r1, c1, c2                              \n                        dp3         r0, r0, c4                                      \n"
									+ "\t\t\t\t\t\tlrp\t\t\tr0, c3, r0, t0\t\t\t\t\t\t\t\t\t\t\n"
									+ "\t\t\t\t\t\tlrp\t\t\tr0, 1-t1, r0, t0\t\t\t\t\t\t\t\t\t\t\n"
                                                        + "                    ";

            resource.ColorShaderWithInvMask = new PixelShader(colorWithInvMask);
            resource.BWShaderWithInvMask = new PixelShader(bwWithInvMask);


            // Lets the base class fill its own part of the shared resource before it is returned.
            base.createParticleEffectPluginResource(resource);

            return resource;
        }

        public sealed override void SetPluginResource(PluginResource res)
        {
            // A resource of any other type makes this cast throw InvalidCastException;
            // base.SetPluginResource receives the same object.
            ThresholdEffectResource resource = (ThresholdEffectResource)res;
            this.resource = resource;
            base.SetPluginResource(resource);
        }

        public sealed override void OnCreateInstanceResource(DrawSchedule schd, AudioSetting setting)
        {
            // The rectangle takes SourceElement's width and height at creation time; OnDraw reuses
            // it until OnClearInstanceResource runs.
            vertex = Drawing.CreateRectVertex(2, SourceElement.Width, SourceElement.Height);

            base.OnCreateInstanceResource(schd, setting);
            // The state is set only after the base call returns, so an exception there leaves it
            // unchanged.
            InstanceResourceState = ResourceState.Created;
        }

        public sealed override void OnClearInstanceResource()
        {
            // Nulling the field lets a second clear skip disposal instead of disposing the same
            // vertex twice.
            if (vertex != null)
                vertex.Dispose();
            vertex = null;
            base.OnClearInstanceResource();
            InstanceResourceState = ResourceState.None;
        }

        /// <summary>
        /// Same embedded-XAML loading as TextEffect.CreateIcon, with Threshold.xaml as the resource
        /// name.
        /// </summary>
        public sealed override UIElement CreateIcon()
        {
            try
            {
                Assembly myAssembly = Assembly.GetExecutingAssembly();
                //アセンブリに埋め込まれているリソースのファイル名と、XAMLを読み込む
                using StreamReader sr = new StreamReader(
                    myAssembly.GetManifestResourceStream("Threshold.xaml")
                    , Encoding.UTF8);
                return (UIElement)XamlReader.Load(sr.BaseStream);
            }
            catch (Exception e)
            {
                Debug.Log("Error accessing resources!" + e.Message);
                Debug.DebugAssert(false);
                throw;
            }
        }

        protected sealed override void Dispose(bool fromManaged)
        {
            // Runs this class's private hook for the given path, then always the base Dispose in
            // finally, even if the hook throws.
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
