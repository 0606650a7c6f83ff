// Colour change effect in HSV space.
// hue:        0 .. 1, turns the hue by this part of a full circle
// saturation: -1 .. 1, scales the saturation by (1 + saturation); -1 gives grey
// value:      scales the value by (1 + value); 0 leaves it unchanged

float hue = 0.0f;
float saturation = 0.0f;
float value = 0.0f;

sampler2D tex0 : register(s0);

float3 rgb2hsv(float3 c)
{
	float mx = max(c.r, max(c.g, c.b));
	float mn = min(c.r, min(c.g, c.b));
	float d = mx - mn;
	float h = 0.0f;
	if (d > 0.0f)
	{
		if (mx == c.r)
			h = (c.g - c.b) / d;
		else if (mx == c.g)
			h = (c.b - c.r) / d + 2.0f;
		else
			h = (c.r - c.g) / d + 4.0f;
		h = frac(h / 6.0f);
	}
	float s = (mx > 0.0f) ? d / mx : 0.0f;
	return float3(h, s, mx);
}

float3 hsv2rgb(float3 c)
{
	float3 k = abs(frac(c.x + float3(1.0f, 2.0f / 3.0f, 1.0f / 3.0f)) * 6.0f - 3.0f);
	return c.z * lerp(float3(1.0f, 1.0f, 1.0f), saturate(k - 1.0f), c.y);
}

float4 main(float2 uv : TEXCOORD0) : COLOR0
{
	float4 c = tex2D(tex0, uv);
	float3 hsv = rgb2hsv(c.rgb);
	hsv.x = frac(hsv.x + hue);
	hsv.y = saturate(hsv.y * (1.0f + saturation));
	hsv.z = saturate(hsv.z * (1.0f + value));
	return float4(hsv2rgb(hsv), c.a);
}

technique ColorChange
{
	pass P0
	{
		PixelShader = compile ps_2_0 main();
	}
}
