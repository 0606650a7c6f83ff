/*
 * Adjusts a layer's contrast and brightness with an HLSL pixel shader loaded from a file.
 * CreatePluginResource creates the shader once, and SetPluginResource and deepCopy share it. Each
 * instance owns only one quad, which the instance-resource hooks make and free. OnDraw copies the
 * two animated parameters for the current render time into the shared shader as contrast and bias.
 * It then draws the input through the shader onto the output in a single pass.
 */
using System.Reflection;
using System.Windows;
using System.Windows.Markup;
using System.IO;
using System.Text;
using System;

namespace melvimex
{
	public sealed class BrightnessEffectResource : ParticleEffectElementResource 
	{
		public PixelShaderHLSL ColorShader;
	}

	[EffectElementPriority(102.0)]
	public sealed class BrightnessEffect : SimpleParticleEffectElement 
	{
		/// <summary>
		/// Shared with copies made by deepCopy; SetPluginResource sets it, and OnDraw needs it.
		/// </summary>
		BrightnessEffectResource resource;

		Vertex rectVertex;
		public BrightnessEffect()
		{
			try 
			{
				Info.Name = MessageTable.get("textBrightnessEffectTitle");//エフェクト名
				Info.Auth = "DravoNia inc.";//制作者
				Info.DetailInfo = "Brightness Effect Plugin";//機能の説明
				Info.CharCode = "DravoNia.Brightness";//キャラクターコード
				Info.MajorVersion = 1;//メジャーバージョン
				Info.MinorVersion = 0;//偶数はリリース版、奇数は非リリース版
				Info.BuildVersion = 0;//ビルドバージョン
				Info.GroupName = MessageTable.get("textMenuEffect");//グループ名

				#region パラメータの登録
				ParamDouble contrastParam;

				// Contrast ranges from -0.5 to 0.5 and defaults to 0.0 (max, min, default as
				// given to this constructor).
				contrastParam = new ParamDouble(MessageTable.get("textBrightnessEffectContrast"),	"Contrast", 0.5,  -0.5,0.0);
				contrastParam.AnimationIsEnable	= true;//アニメ可能
				contrastParam.isPercentValue = true;
				// Added first so that OnDraw finds it as ParamList[0]; the brightness parameter
				// follows as ParamList[1].
				ParamList.Add(contrastParam);

				ParamDouble brightnessParam;
				// Its value reaches the shader under the name bias.
				brightnessParam = new ParamDouble(MessageTable.get("textBrightnessEffectTitle"),	"Brightness", 3,  0.0, 1);
				brightnessParam.AnimationIsEnable	= true;//アニメ可能
				brightnessParam.isPercentValue = true;
				ParamList.Add(brightnessParam);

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
			BrightnessEffect newElem = new BrightnessEffect();//エフェクトクラスを作成
			// The shader object is shared with the source, while the parameter list is
			// deep-copied.
			newElem.SetPluginResource(resource);//リソースをセット

			newElem.ParamList = this.paramDeepCopy();
			return newElem;
		}

		public override bool OnDraw(Texture input, TargetTexture output, DrawSchedule info)
		{
			//(input = 現在の状態　output = これから出力するフレーム　info = フレーム情報)

			//get contrast value from parameter
			float contrast = (float)((ParamDouble)ParamList[0]).GetValue(info.renderTime);
			//set contrast value in shader
			resource.ColorShader.SetFloat("contrast",contrast);

			// Copies made by deepCopy share the shader, so both values are set immediately before
			// this instance draws rather than kept per instance.
			float bias = (float)((ParamDouble)ParamList[1]).GetValue(info.renderTime);
			resource.ColorShader.SetFloat("bias",bias);


			DrawArg arg = new DrawArg();
			arg.Vertex = rectVertex;
			arg.RenderingTarget = output;
			arg.Texture0 = input;
			arg.PixelShader = resource.ColorShader;

			Drawing.Draw(arg);

			return true;

		}

		//リソースを作成
		public override PluginResource CreatePluginResource()
		{
			BrightnessEffectResource pRes = new BrightnessEffectResource();

			// The shader path is relative, so the current directory is reset before loading.
			Engine.resetCurrentDir();

			pRes.ColorShader = new PixelShaderHLSL("plugins\\Brightness.fx");

			createParticleEffectPluginResource(pRes);
			return pRes;
		}

		//リソースのセット
		public override void SetPluginResource(PluginResource res)
		{
			// The cast throws InvalidCastException for any other resource type.
			BrightnessEffectResource pRes = (BrightnessEffectResource)res;
			this.resource = pRes;

			base.SetPluginResource(pRes);
		}

		//インスタンスリソース作成
		public override void OnCreateInstanceResource(DrawSchedule schd,AudioSetting setting)
		{
			// The quad takes SourceElement's size when it is created, not when it is drawn.
			rectVertex = Drawing.CreateRectVertex(1,SourceElement.Width,SourceElement.Height);

			base.OnCreateInstanceResource(schd,setting);

			InstanceResourceState = ResourceState.Created;
		}

		//インスタンスリソースの削除
		public override void OnClearInstanceResource()
		{
			// Nulled after disposal, so a second clear disposes nothing.
			if(rectVertex != null)
			{
				rectVertex.Dispose();
				rectVertex = null;
			}

			base.OnClearInstanceResource();

			InstanceResourceState = ResourceState.None;
		}

		//プラグインアイコン
		public override System.Windows.UIElement CreateIcon()
		{
			System.Windows.Controls.Image img;
			FrameworkElement myControl;

			try
			{
				Assembly myAssembly = Assembly.GetExecutingAssembly(); 
				Stream myStream = myAssembly.GetManifestResourceStream("Brightness.xaml"); 

				using StreamReader myReader = new StreamReader(myStream, Encoding.UTF8);
				myControl = (FrameworkElement)XamlReader.Load(myReader.BaseStream);
				// If the loaded XAML has no element named image, the control is returned without a
				// bitmap.
				img = (System.Windows.Controls.Image)myControl.FindName("image");
				if(img != null)
				{
					// The bitmap is a separate manifest resource; if it is missing, the null
					// stream makes BitmapFrame.Create throw, and the exception is logged and
					// rethrown below.
					System.Windows.Media.Imaging.BitmapFrame bmpS = System.Windows.Media.Imaging.BitmapFrame.Create(myAssembly.GetManifestResourceStream("brightness.png"));
					img.Source = bmpS;
				}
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
