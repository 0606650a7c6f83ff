/*
 * Implements an edge-highlighting effect. The constructor registers the intensity and thickness
 * parameters, and CreatePluginResource compiles a vertex and pixel shader pair that instances
 * share. OnCreateInstanceResource builds a quad sized to the source element. On each frame, OnDraw
 * samples the input at the centre and at four taps offset by thickness pixels, and the pixel
 * shader blends the edge response into the original by intensity. OnDraw needs both the quad and
 * the shader resource from SetPluginResource to exist first.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media.Imaging;
using System.Reflection;
using System.IO;
using System.Runtime.InteropServices;


namespace melvimex
{
    [EffectElementPriority(52.0)]
    public sealed class EdgeEffect : SimpleParticleEffectElement
    {
        /// <summary>
        /// Shared shader pair assigned in SetPluginResource; deepCopy passes this same object to
        /// each copy instead of compiling new shaders.
        /// </summary>
        EdgeEffectResource pResource;

        /// <summary>
        /// Quad owned by this instance; it is created in OnCreateInstanceResource and disposed in
        /// OnClearInstanceResource.
        /// </summary>
        Vertex pVertex;

        public EdgeEffect()
        {
            // Stays false if any step below throws, so the finally block disposes the base before
            // the exception propagates.
            bool createdInManaged = false;
            try
            {
                Info.Name = MessageTable.get("textEdgeEffectTitle");
                Info.Auth = "DravoNia inc.";
                Info.DetailInfo = "Edge Effect Plugin";
                Info.CharCode = "DravoNia.Edge";
                Info.MajorVersion = 1;
                Info.MinorVersion = 0;
                Info.BuildVersion = 0;
                Info.GroupName = MessageTable.get("textMenuEffect");

                // Intensity is ParamList[0] and thickness is ParamList[1]; OnDraw reads them by
                // these indices, so this Add order must be kept.
                ParamDouble pIntensity = new ParamDouble(MessageTable.get("textEffectIntensity"), "Intensity", 1, 0, 0.5);
                pIntensity.AnimationIsEnable = true;
                pIntensity.isPercentValue = true;
                ParamList.Add(pIntensity);

                ParamDouble pThickness = new ParamDouble(MessageTable.get("textEdgeEffectThickness"), "Thickness", 30, 1, 4);
                pThickness.AnimationIsEnable = true;
                ParamList.Add(pThickness);

                initialize();

                createdInManaged = true;
            }
            finally
            {
                if (!createdInManaged)
                    base.Dispose(true);
            }
        }

        void OnParamChanged()
        {
        }

        void OnLoadParam()
        {
        }

        public override object deepCopy()
        {
            // The constructor builds a default parameter list, which the copied list then
            // replaces; the shader resource is shared, not recreated.
            EdgeEffect newEffect = new EdgeEffect();
            newEffect.SetPluginResource(pResource);
            newEffect.ParamList = paramDeepCopy();
            return newEffect;
        }
        
        //-------------------------
        /// <summary>
        /// エフェクトの描画
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public override bool OnDraw(Texture input, TargetTexture output, DrawSchedule info)
        {
            DrawArg arg = new DrawArg();

            float thickness = (float)((ParamDouble)ParamList[1]).GetValue(info.renderTime);
            float intensity = (float)((ParamDouble)ParamList[0]).GetValue(info.renderTime);
            // With zero intensity the final lrp would return the input unchanged, so drawing is
            // skipped and false is returned.
            if (intensity == 0)
                return false;

            arg.Vertex = pVertex;
            arg.RenderingTarget = output;
            // All five samplers read the same input; only the texture coordinates emitted by the
            // vertex shader differ between them.
            arg.Texture0 = input;
            arg.Texture1 = input;
            arg.Texture2 = input;
            arg.Texture3 = input;
            arg.Texture4 = input;
            EdgeEffectResource res = pResource;
            arg.PixelShader = res.pixelShader;
            arg.VertexShader = res.vertexShader;

            List<Vector4> vsc = new List<Vector4>();
            arg.VertexShaderConstant = vsc;
            double width = this.SourceElement.Width;
            double height = this.SourceElement.Height;

            // c0 is the centre tap; c1 to c4 shift by thickness pixels along negative x, negative
            // y, positive x and positive y in UV units, e.g. thickness 4 on an 800-wide source
            // gives c1.x = -0.005.
            vsc.Add(new Vector4(0, 0, 0, 0));
            double n = -thickness;
            vsc.Add(new Vector4((float)(n / width), 0, 0, 0));
            vsc.Add(new Vector4(0, (float)(n / height), 0, 0));
            vsc.Add(new Vector4((float)(thickness / width), 0, 0, 0));
            vsc.Add(new Vector4(0, (float)(thickness / height), 0, 0));
            
            // The vertex shader reads this matrix from c5, so it must come after the five offset
            // vectors.
            Matrix44 centerMat = Drawing.getTargetCenterViewProjectionMatrix(arg.RenderingTarget);
            Drawing.MatrixToVertexShaderConstant(vsc, centerMat);
            
            List<Vector4> psc = new List<Vector4>();
            arg.PixelShaderConstant = psc;
            // The alpha of c0 is 0, so the lrp keeps the centre sample's alpha while the colour is
            // blended by intensity.
            psc.Add(new Vector4(intensity, intensity, intensity, 0));
            Drawing.Draw(arg);

            return true;
        }
        
        public override PluginResource CreatePluginResource()
        {
            EdgeEffectResource srcResource = new EdgeEffectResource();

            // r0 is the centre sample and r1 to r4 are its neighbours. r5 sums the four inverted
            // neighbours, r1 becomes 4*(1-centre), and sub_x2_sat clamps twice their difference to
            // 0..1. Where all five samples match, the difference is zero, so only pixels that
            // differ from their neighbours respond. lrp then mixes that response with the original
            // by c0.
            const string psrc =
                "\tps_1_4\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\n" +
                "\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\n" +
                "\t\t\t\t\t\t\ttexld\t\tr0, t0\t\t\t\t\t\t\t\t\t\t\t\t\n" +
                "\t\t\t\t\t\t\ttexld\t\tr1, t1\t\t\t\t\t\t\t\t\t\t\t\t\n" +
                "\t\t\t\t\t\t\ttexld\t\tr2, t2\t\t\t\t\t\t\t\t\t\t\t\t\n" +
                "\t\t\t\t\t\t\ttexld\t\tr3, t3\t\t\t\t\t\t\t\t\t\t\t\t\n" +
                "\t\t\t\t\t\t\ttexld\t\tr4, t4\t\t\t\t\t\t\t\t\t\t\t\t\n" +
                "\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\n" +
                "\t\t\t\t\t\t\tadd\t\t\tr5.rgb, 1-r1,  1-r2\t\t\t\t\t\t\t\t\t\n" +
                "\t\t\t\t\t\t\tadd\t\t\tr5.rgb, r5,  1-r3\t\t\t\t\t\t\t\t\t\n" +
                "\t\t\t\t\t\t\tadd\t\t\tr5.rgb, r5,  1-r4\t\t\t\t\t\t\t\t\t\n" +
                "\t\t\t\t\t\t\tmov_x4\t\tr1.rgb, 1-r0\t\t\t\t\t\t\t\t\t\t\n" +
                "\t\t\t\t\t\t\tsub_x2_sat\tr1.rgb, r5,  r1\t\t\t\t\t\t\t\t\t\t\n" +
                "\t\t\t\t\t\t\tlrp\t\t\tr0, c0, r1, r0\t\t\t\t\t\t\t\t\t\t\n" +
                "\t\t\t\t\t\t";

            // Transforms the position by the matrix in c5 to c8 and writes five texture
            // coordinates, each equal to the input UV plus one of c0 to c4.
            const string vsrc =
                "\tvs_1_1\t\t\t\t\t\t\t\t\t\t\t\t\n" +
                "\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\n" +
                "\t\t\t\t\t\t\t\t; どの入力レジスタを使用するか宣言\t\t\t\t\t\n" +
                "\t\t\t\t\t\t\t\tdcl_position\tv0\t\t\t\t\t\t\t\t\t\n" +
                "\t\t\t\t\t\t\t\tdcl_texcoord\tv1\t\t\t\t\t\t\t\t\t\n" +
                "\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\n" +
                "\t\t\t\t\t\t\t\t; 座標を\t\t\t\t\t\t\t\t\t\t\n" +
                "\t\t\t\t\t\t\t\tm4x4\t\t\t\toPos, v0, c5\t\t\t\t\t\n" +
                "\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\n" +
                "\t\t\t\t\t\t\t\t; それぞれテクスチャーの位置をずらして出力\t\t\t\n" +
                "\t\t\t\t\t\t\t\tadd\t\t\t\toT0.xy, v1, c0\t\t\t\t\t\t\n" +
                "\t\t\t\t\t\t\t\tadd\t\t\t\toT1.xy, v1, c1\t\t\t\t\t\t\n" +
                "\t\t\t\t\t\t\t\tadd\t\t\t\toT2.xy, v1, c2\t\t\t\t\t\t\n" +
                "\t\t\t\t\t\t\t\tadd\t\t\t\toT3.xy, v1, c3\t\t\t\t\t\t\n" +
                "\t\t\t\t\t\t\t\tadd\t\t\t\toT4.xy, v1, c4\t\t\t\t\t\t\n" +
                "\t\t\t\t\t\t\t";

            srcResource.pixelShader = new PixelShader(psrc);
            srcResource.vertexShader = new VertexShader(vsrc);
            // Both shaders are assigned before the resource is handed to the base helper.
            base.createParticleEffectPluginResource(srcResource);
            return srcResource;
        }

        public override void SetPluginResource(PluginResource res)
        {
            // Throws InvalidCastException if it is given a resource of any other type.
            EdgeEffectResource r = (EdgeEffectResource)res;
            pResource = r;
            base.SetPluginResource(r);
        }

        public override void OnCreateInstanceResource(DrawSchedule schd, AudioSetting setting)
        {
            // The quad is sized from the source element, so it must be rebuilt when the source
            // size changes. The state is marked Created only after the base has finished.
            pVertex = Drawing.CreateRectVertex(1, SourceElement.Width, SourceElement.Height, true);
            base.OnCreateInstanceResource(schd, setting);
            InstanceResourceState = ResourceState.Created;
        }

        public override void OnClearInstanceResource()
        {
            // The null-conditional dispose lets clearing run even when the quad was never created.
            pVertex?.Dispose();
            pVertex = null;
            base.OnClearInstanceResource();
            InstanceResourceState = ResourceState.None;
        }
        
        public override UIElement CreateIcon()
        {
            try
            {
                Assembly myAssembly = Assembly.GetExecutingAssembly();
                // A missing manifest resource yields a null stream, so the StreamReader
                // constructor throws; the catch below logs and rethrows it.
                FrameworkElement myIcon = (FrameworkElement)XamlReader.Load(new StreamReader(myAssembly.GetManifestResourceStream("Edge.xaml"), System.Text.Encoding.UTF8).BaseStream);
                Image imageIcon = (Image)myIcon.FindName("image");
                // The bitmap is optional; the XAML is returned without it when there is no element
                // named image.
                if (imageIcon != null)
                {
                    BitmapFrame imageItem = BitmapFrame.Create(myAssembly.GetManifestResourceStream("edge_icon.png"));
                    imageIcon.Source = imageItem;
                }
                return myIcon;
            }
            catch (Exception ex)
            {
                Debug.Log("Error accessing resources!" + ex.Message);
                Debug.DebugAssert(false);
                throw;
            }
        }

        protected override void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            // Both branches pass the disposing flag through unchanged; the quad is released in
            // OnClearInstanceResource, not here.
            if (disposing)
            {
                base.Dispose(true);
            }
            else
            {
                base.Dispose(false);
            }
        }
    }
}
