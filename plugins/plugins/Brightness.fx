// Brightness effect: contrast around mid grey, then brightness as a gain.
// contrast: -0.5 .. 0.5 (0 leaves the image unchanged)
// bias:      0.0 .. 3.0 (1 leaves the image unchanged)

float contrast = 0.0f;
float bias = 1.0f;

sampler2D tex0 : register(s0);

float4 main(float2 uv : TEXCOORD0) : COLOR0
{
	float4 c = tex2D(tex0, uv);
	float3 rgb = (c.rgb - 0.5f) * (1.0f + contrast) + 0.5f;
	rgb *= bias;
	return float4(saturate(rgb), c.a);
}

technique Brightness
{
	pass P0
	{
		PixelShader = compile ps_2_0 main();
	}
}
