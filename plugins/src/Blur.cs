/*
 * Blurs a layer by averaging four shifted samples on the GPU over several passes, with an optional
 * mask. CreatePluginResource builds two shaders once: a vertex shader that shifts four texture
 * coordinates and a pixel shader that averages the four samples. Instances share that resource
 * through SetPluginResource and deepCopy. OnCreateInstanceResource builds three quads and
 * OnClearInstanceResource releases them, so quads must exist before OnDraw runs. OnDraw renders
 * the passes into a fixed 512×256 buffer. It then either draws the result straight to the output
 * or mixes it with the unblurred input under a mask that the base class renders.
 */
using System.Reflection;
using System.Windows;
using System.Windows.Markup;
using System.IO;
using System.Text;
using System;

namespace melvimex
{

	/// <summary>
	/// Shaders built once by CreatePluginResource and shared by every BlurEffect that is given this
	/// resource through SetPluginResource.
	/// </summary>
	public sealed class BlurEffectResource : ParticleEffectElementResource 
	{
		public PixelShader AveShader;
		public VertexShader UVShiftShader;
	}

	[EffectElementPriority(50.0)]
	public sealed class BlurEffect : CustomParticleEffectElement 
	{
		/// <summary>
		/// Set only by SetPluginResource; OnDraw dereferences it, so a resource must be set before
		/// any draw.
		/// </summary>
		BlurEffectResource resource;

		/// <summary>
		/// Quads built in OnCreateInstanceResource and disposed and nulled in
		/// OnClearInstanceResource; blurVertex is sized to the 512×256 pass buffer, the other two
		/// to the source element.
		/// </summary>
		Vertex blurVertex;
		Vertex maskVertex;
		Vertex outputVertex;

		public BlurEffect()
		{
			try 
			{
				Info.Name = MessageTable.get("textBlurEffectTitle");//エフェクト名
				Info.Auth = "DravoNia inc.";//制作者
				Info.DetailInfo = "Blur Effect Plugin";//機能の説明
				Info.CharCode = "DravoNia.Blur";//キャラクターコード
				Info.MajorVersion = 1;//メジャーバージョン
				Info.MinorVersion = 0;//偶数はリリース版、奇数は非リリース版
				Info.BuildVersion = 0;//ビルドバージョン
				Info.GroupName = MessageTable.get("textMenuEffect");//グループ名

				#region パラメータの登録
				ParamDouble param;
				// OnDraw reads Intensity back as ParamList[0], so it must stay the first
				// registered parameter.
				param = new ParamDouble(MessageTable.get("textBlurEffectIntensity"), "Intensity", 2, 0.0,0.5);
				param.AnimationIsEnable	= true;//アニメ可能
				ParamList.Add(param);
				#endregion

				initialize();
			}
			catch
			{
				// If setup fails, the base resources are released before the exception propagates.
				base.Dispose(true);
				throw;
			}
		}

		public override object deepCopy()
		{
			// The copy gets the same shared resource object but its own deep-copied parameter
			// list, so animating one copy leaves the other alone.
			BlurEffect newElem = new BlurEffect();//エフェクトクラスを作成
			newElem.SetPluginResource(resource);//リソースをセット

			newElem.ParamList = this.paramDeepCopy();
			return newElem;
		}

		public override bool OnDraw(Texture input, TargetTexture output, DrawSchedule info)
		{
			bool PosiNega = true;

			// Intensity is scaled by 15 and truncated: 0.5 gives 7.5, so 7 passes; any value below
			// 1/15 gives 0, and the method returns false without touching the output.
			int passCount = (int)((float)((ParamDouble)ParamList[0]).GetValue(info.renderTime) * 15.0);//ブラーの反復回数を求める

			//ブラーをほとんどかけない場合は、処理を行わない
			if(passCount == 0)
				return false;

			// Fixed size that matches blurVertex from OnCreateInstanceResource, so the two must
			// change together. The first pass reads the input, and each later pass reads
			// buf.GetRefTexture() after the previous Cycle, as do the final draws.
			CycleTarget buf = new CycleTarget(512,256);

			for(int i=0;i<passCount;i++)
			{
				DrawArg arg = new DrawArg();
				arg.RenderingTarget	= buf.GetTargetTexture();
				arg.TextureFilter	= TextureFiltering.Linear;
				arg.Vertex			= blurVertex;
				// The same source is bound to all four samplers; the vertex shader gives each one
				// its own diagonal offset, and the pixel shader averages the four samples.
				arg.Texture0		= (i == 0) ? input : buf.GetRefTexture();
				arg.Texture1		= (i == 0) ? input : buf.GetRefTexture();
				arg.Texture2		= (i == 0) ? input : buf.GetRefTexture();
				arg.Texture3		= (i == 0) ? input : buf.GetRefTexture();
				arg.PixelShader		= resource.AveShader;
				arg.VertexShader	= resource.UVShiftShader;

				//UVシフト量を求める
				var list = new System.Collections.Generic.List<Vector4>();
				arg.VertexShaderConstant = list;

				// The offset grows by half a unit per pass: pass 0 shifts 1, pass 1 shifts 1.5,
				// pass 6 shifts 4. Dividing by the source size turns this into UV units, for
				// example 1/512 for a width of 512.
				double shift = (float)i * 0.5 + 1;
				// Order matters: these four entries become c0 to c3, which the vertex shader adds
				// to oT0 to oT3 in turn. It reads its position matrix from c4, so the matrix added
				// below must follow these entries.
				list.Add(new Vector4((float)(-shift / SourceElement.Width ) , (float)(-shift / SourceElement.Height) , 0.0f, 0.0f));
				list.Add(new Vector4((float)(shift / SourceElement.Width ) , (float)(-shift / SourceElement.Height) , 0.0f, 0.0f));
				list.Add(new Vector4((float)(-shift / SourceElement.Width ) , (float)(shift / SourceElement.Height) , 0.0f, 0.0f));
				list.Add(new Vector4((float)(shift / SourceElement.Width ) , (float)(shift / SourceElement.Height) , 0.0f, 0.0f));

				Matrix44 mat = Drawing.getTargetCenterViewProjectionMatrix(arg.RenderingTarget);
				Drawing.MatrixToVertexShaderConstant(list, mat);

				Drawing.Draw(arg);

				buf.Cycle();

			}


			// The pen switch is read unanimated, so it holds for the whole clip; when it is set,
			// the blurred image is composed through a mask instead of being drawn directly.
			bool isPentOnOff = ((ParamCheckBox)findParam("EffectPenSwitch")).ValueNotAnimated;

			if(isPentOnOff)
			{
				//フレームバッファを用意
				TargetTexture fb = new TargetTexture(output.Width,output.Height,output.actualWidth,output.actualHeight,ColorFmt.A8R8G8B8);
				//マスクを描く
				base.procAndRender(null,fb,info,DrawArg.DestColorOp.Clear);

				//イメージを合成する
				DrawArg arg3 = new DrawArg();
				arg3.RenderingTarget	= output;
				arg3.TextureFilter		= TextureFiltering.Linear;
				arg3.Vertex				= maskVertex;
				arg3.Texture0			= fb;//マスク画像
				arg3.Texture1			= input;//レイヤー本来のイメージ
				arg3.Texture2			= buf.GetRefTexture();//ブラーをかけたイメージ
				// Because PosiNega is true, a checked InvertMask selects invColorMask and an
				// unchecked one selects colorMask.
				if(((ParamCheckBox)findParam("InvertMask")).GetValue(info.renderTime) == PosiNega)
					arg3.PixelShader		= Engine.invColorMask;
				else
					arg3.PixelShader		= Engine.colorMask;
				
				Drawing.Draw(arg3);

				// The mask target exists only for this frame and is released right after the
				// compose draw.
				if(fb != null)
					fb.Dispose();

			}
			else
			{
				//エフェクト描画
				DrawArg arg2 = new DrawArg();
				arg2.RenderingTarget = output;
				arg2.TextureFilter	= TextureFiltering.Linear;
				arg2.Vertex			= outputVertex;
				arg2.Texture0		= buf.GetRefTexture();

				Drawing.Draw(arg2);

			}

			//後始末
			if(buf != null)
				buf.Dispose();

			return true;
		}

		//リソースを作成
		public override PluginResource CreatePluginResource()
		{
			BlurEffectResource pRes = new BlurEffectResource();

			string strA, strB;
			#region アベレージシェーダー

			strA =	" ps.1.1\t\t\t\t\t\t\t\t\t\t\t\t\t\n" +
					"\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\n" +
					"\t\t\t\tdef c0, 0.5f, 0.5f, 0.5f, 0.5f\t\t\t\t\t\t\t\n" +
					"\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\n" +
					"\t\t\t\ttex t0\t\t; 0:1 0  1:0 1\t2:0 0  3:0 0\t\t\t\t\n" +
					"\t\t\t\ttex t1\t\t;\t0 0    0 0\t  1 0\t 0 1\t\t\t\t\n" +
					"\t\t\t\ttex t2\t\t\t\t\t\t\t\t\t\t\t\t\t\n" +
					"\t\t\t\ttex t3\t\t\t\t\t\t\t\t\t\t\t\t\t\n" +
					"\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\n" +
					"\t\t\t\tmul r0, t0, c0\t\t ; r0 = 0.5*t0\t\t\t\t\t\t\n" +
					"\t\t\t\tmul r1, t1, c0\t\t ; r1 = 0.5*t1\t\t\t\t\t\t\n" +
					"\t\t\t\tmad r0, t2, c0, r0\t ; r0 = 0.5*(t0+t2)\t\t\t\t\t\n" +
					"\t\t\t\tmad r1, t3, c0, r1\t ; r1 = 0.5*(t1+t3)\t\t\t\t\t\n" +
					"\t\t\t\tlrp r0, c0, r0, r1\t ; r0 = 0.5*0.5*(t0+t2+t1+t3)=(t0+t2+t1+t3)/4\t\n" +
					"        ";

			#endregion

			#region UVシフトシェーダー

			// The vertex shader transforms the position by the matrix starting at c4 and adds c0
			// to c3 to the single input texture coordinate, which yields the four shifted
			// coordinates that OnDraw supplies.
			strB =	"\tvs.1.1\t\t\t\t\t\t\t\t\t\t\t\n" +
					"\t\t\t\t   \t\t\t\t\t\t\t\t\t\t\t\t\t\n" +
					"\t\t\t\t   ; どの入力レジスタを使用するか宣言\t\t\t\t\t\t\t\n" +
					"\t\t\t\t   dcl_position\tv0\t\t\t\t\t\t\t\t\t\n" +
					"\t\t\t\t   dcl_texcoord\tv1\t\t\t\t\t\t\t\t\t\n" +
					"\t\t\t\t   \t\t\t\t\t\t\t\t\t\t\t\t\t\n" +
					"\t\t\t\t   ; 座標を計算\t\t\t\t\t\t\t\t\t\t\n" +
					"\t\t\t\t   m4x4\t\t\t\toPos, v0, c4\t\t\t\t\t\n" +
					"\t\t\t\t   \t\t\t\t\t\t\t\t\t\t\t\t\t\n" +
					"\t\t\t\t   ; それぞれテクスチャーの位置をずらして出力\t\t\t\t\t\n" +
					"\t\t\t\t   add\t\t\t\toT0.xy, v1, c0\t\t\t\t\t\t\n" +
					"\t\t\t\t   add\t\t\t\toT1.xy, v1, c1\t\t\t\t\t\t\n" +
					"\t\t\t\t   add\t\t\t\toT2.xy, v1, c2\t\t\t\t\t\t\n" +
					"\t\t\t\t   add\t\t\t\toT3.xy, v1, c3\t\t\t\t\t\t\n" +
					"        ";

			#endregion
	
			pRes.AveShader		= new PixelShader(strA);
			pRes.UVShiftShader	= new VertexShader(strB);

			createParticleEffectPluginResource(pRes);
	
			return pRes;
		}

		//リソースのセット
		public override void SetPluginResource(PluginResource res)
		{
			// The cast throws InvalidCastException for any other resource type.
			BlurEffectResource pRes = (BlurEffectResource)res;
			this.resource = pRes;

			base.SetPluginResource(pRes);
		}

		//インスタンスリソース作成
		public override void OnCreateInstanceResource(DrawSchedule schd,AudioSetting setting)
		{
			// The quads take SourceElement's size when they are created, not when they are drawn.
			maskVertex = Drawing.CreateRectVertex(3,SourceElement.Width,SourceElement.Height,false);
			outputVertex = Drawing.CreateRectVertex(1,SourceElement.Width,SourceElement.Height,false);
			blurVertex = Drawing.CreateRectVertex (1,512,256);

			InstanceResourceState = ResourceState.Created;
			base.OnCreateInstanceResource(schd,setting);
		}

		//インスタンスリソースの削除
		public override void OnClearInstanceResource()
		{
			// Each quad is nulled after disposal, so a second clear disposes nothing.
			if(outputVertex != null)
			{
				outputVertex.Dispose();
				outputVertex = null;
			}
			if(maskVertex != null)
			{
				maskVertex.Dispose();
				maskVertex = null;
			}
			if(blurVertex != null)
			{
				blurVertex.Dispose();
				blurVertex = null;
			}

			InstanceResourceState = ResourceState.None;
			base.OnClearInstanceResource();
		}

		//プラグインアイコン
		public override System.Windows.UIElement CreateIcon()
		{
			UIElement myControl;

			try
			{
				Assembly myAssembly = Assembly.GetExecutingAssembly(); 
				// If the manifest resource is missing, this stream is null and the StreamReader
				// constructor throws ArgumentNullException, which is logged and rethrown.
				Stream myStream = myAssembly.GetManifestResourceStream("Blur.xaml"); 

				using StreamReader myReader = new StreamReader(myStream, Encoding.UTF8);
				// XAML is parsed from the raw stream, so the reader's UTF-8 setting does not
				// affect parsing; the using declaration disposes the reader and its stream when
				// the try block ends.
				myControl = (UIElement)XamlReader.Load(myReader.BaseStream);
			}
			catch(Exception e)
			{
				Debug.Log("Error accessing resources!"+e.Message);
				Debug.DebugAssert(false);
				throw;
			}

			return myControl;

		}

		protected override void Dispose(bool disposing)
		{
			// The empty try with base.Dispose in finally only forwards disposal to the base class.
			try {
			}
			finally {
				base.Dispose (disposing);
			}

		}
		
	}
}
