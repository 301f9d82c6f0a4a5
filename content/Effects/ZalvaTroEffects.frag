// ZalvaTroEffects pixel shaders. Each technique gets this file with one of TEXTURE, BLUR, DROPSHADOW,
// ELLIPSE (with FILLED and/or QUARTER) or SCREENCAP defined in front of it. Colours are straight
// (not premultiplied) alpha, as the engine blends them.
#ifdef GL_ES
precision mediump float;
precision mediump int;
#endif

uniform vec4 ps_uniforms_vec4[2];
#define TextureWidth ps_uniforms_vec4[0].x
#define TextureHeight ps_uniforms_vec4[0].y
#define LineThickness ps_uniforms_vec4[0].z
#define PartialEllipse ps_uniforms_vec4[0].w
#define BlurWeight ps_uniforms_vec4[1].x
#define ShadowWeight ps_uniforms_vec4[1].y
#define ShadowOpacity ps_uniforms_vec4[1].z

varying vec4 vFrontColor;
varying vec4 vTexCoord0;

#ifndef ELLIPSE
uniform sampler2D ps_s0;
#endif

#if defined(BLUR) || defined(DROPSHADOW)
// Gaussian-weighted average of 7x7 taps spread over radius pixels of the texture, whose size is
// TextureWidth x TextureHeight (no blur while that is unknown). Colours are weighted by their
// alpha, so transparent texels do not darken the edges.
vec4 Blurred(vec2 uv, float radius)
{
	vec2 texel = vec2(0.0);
	if (TextureWidth > 0.0 && TextureHeight > 0.0)
	{
		texel = vec2(1.0 / TextureWidth, 1.0 / TextureHeight);
	}
	vec2 tapStep = texel * (max(radius, 0.0) / 3.0);
	vec4 sum = vec4(0.0);
	float total = 0.0;
	for (int x = -3; x <= 3; x++)
	{
		for (int y = -3; y <= 3; y++)
		{
			float weight = exp(-float(x * x + y * y) / 4.5);
			vec4 c = texture2D(ps_s0, uv + vec2(float(x), float(y)) * tapStep);
			sum += vec4(c.rgb * c.a, c.a) * weight;
			total += weight;
		}
	}
	vec3 rgb = sum.a > 0.0 ? sum.rgb / sum.a : vec3(0.0);
	return vec4(rgb, sum.a / total);
}
#endif

void main()
{
	vec2 uv = vTexCoord0.xy;
#if defined(TEXTURE)
	gl_FragColor = texture2D(ps_s0, uv) * vFrontColor;
#elif defined(BLUR)
	gl_FragColor = Blurred(uv, BlurWeight) * vFrontColor;
#elif defined(DROPSHADOW)
	// The shadow colour comes from the vertex colour; its shape is the blurred alpha of the
	// texture, faded by ShadowOpacity.
	gl_FragColor = vec4(vFrontColor.rgb, Blurred(uv, ShadowWeight).a * ShadowOpacity);
#elif defined(SCREENCAP)
	// A screen capture is opaque whatever alpha the render target kept.
	gl_FragColor = vec4(texture2D(ps_s0, uv).rgb, 1.0) * vFrontColor;
#elif defined(ELLIPSE)
	// The quad is TextureWidth x TextureHeight pixels on screen. A whole ellipse fills it; a
	// quarter has its centre on the corner that PartialEllipse names: 1 bottom-right quarter
	// (centre top-left), 2 top-right, 3 top-left, 4 bottom-left.
	vec2 size = vec2(max(TextureWidth, 1.0), max(TextureHeight, 1.0));
#ifdef QUARTER
	float part = floor(PartialEllipse + 0.5);
	vec2 centre = vec2(1.0, 0.0);
	if (part == 1.0)
	{
		centre = vec2(0.0, 0.0);
	}
	else if (part == 2.0)
	{
		centre = vec2(0.0, 1.0);
	}
	else if (part == 3.0)
	{
		centre = vec2(1.0, 1.0);
	}
	vec2 radii = size;
#else
	vec2 centre = vec2(0.5, 0.5);
	vec2 radii = size * 0.5;
#endif
	vec2 offset = (uv - centre) * size;
	// Roughly how many pixels this point lies outside the edge (negative inside).
	float outside = (length(offset / radii) - 1.0) * min(radii.x, radii.y);
	float coverage = clamp(0.5 - outside, 0.0, 1.0);
#ifndef FILLED
	// An outline keeps only a band LineThickness pixels wide inside the edge.
	coverage *= clamp(outside + max(LineThickness, 1.0) + 0.5, 0.0, 1.0);
#endif
	gl_FragColor = vec4(vFrontColor.rgb, vFrontColor.a * coverage);
#endif
}
