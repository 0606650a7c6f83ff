namespace melvimex
{
	/// <summary>
	/// カスタムパーチクルエフェクトエレメント
	/// An effect whose area can be painted with the pen: with EffectPenSwitch on, the subclass draws
	/// the pen strokes as a mask (procAndRender) and applies its effect only where the mask is, or
	/// only outside it with InvertMask.
	/// </summary>
	public abstract class CustomParticleEffectElement : ParticleEffectElement
	{
		public static string TextEffectPenSwitch = MessageTable.get( "textEffectPenSwitch");
		public static string TextInvertMask = MessageTable.get( "textInvertMask");

		/// <summary>
		/// ペンでの範囲指定のスイッチ
		/// </summary>
		public ParamCheckBox paramEffectPenSwitch
		{
			get { return( ( ParamCheckBox)findParam( "EffectPenSwitch")); }
		}

		/// <summary>
		/// Registers the mask pen and, after it, the EffectPenSwitch and InvertMask check boxes.
		/// Subclasses call it after adding their own parameters, which keep the first indexes.
		/// </summary>
		protected void initialize()
		{
			initialize( true);

			// The switch is read without animation; InvertMask is animated.
			ParamCheckBox penSwitch = new ParamCheckBox( TextEffectPenSwitch, "EffectPenSwitch", false, DigitalInkPropertySetting.TextTool);
			ParamList.Add( penSwitch);

			ParamCheckBox invertMask = new ParamCheckBox( TextInvertMask, "InvertMask", false, DigitalInkPropertySetting.TextTool);
			invertMask.AnimationIsEnable = true;
			ParamList.Add( invertMask);
		}

		/// <summary>
		/// Adds the pen mask shader to a resource the subclass has created; subclasses call it from
		/// CreatePluginResource.
		/// </summary>
		protected void createParticleEffectPluginResource( ParticleEffectElementResource resource)
		{
			// Every colour channel and alpha take the stroke coverage.
			string asm =	"   ps_1_4                                          \n" +
							"                        texld       r0,  t0        \n" +
							"                        mov         r0,  r0.a      \n";
			resource.penMaskShader = new PixelShader( asm);
		}

		/// <summary>
		/// リソースの受け渡し
		/// </summary>
		public override void SetPluginResource( PluginResource plugin_resource)
		{
			setParticleEffectPluginResource( ( ParticleEffectElementResource)plugin_resource, true);
		}
	}
}
