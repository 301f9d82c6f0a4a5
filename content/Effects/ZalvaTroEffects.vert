// ZalvaTroEffects vertex shader, shared by every technique. Takes VertexPositionColorTexture vertices
// through WorldViewProj and tints the vertex colour by DiffuseColor.
#ifdef GL_ES
precision highp float;
precision mediump int;
#endif

// [0] DiffuseColor, [1..4] the columns of WorldViewProj.
uniform vec4 vs_uniforms_vec4[5];
uniform vec4 posFixup;
attribute vec4 vs_v0;
attribute vec4 vs_v1;
attribute vec4 vs_v2;
varying vec4 vFrontColor;
varying vec4 vTexCoord0;

void main()
{
	gl_Position.x = dot(vs_v0, vs_uniforms_vec4[1]);
	gl_Position.y = dot(vs_v0, vs_uniforms_vec4[2]);
	gl_Position.z = dot(vs_v0, vs_uniforms_vec4[3]);
	gl_Position.w = dot(vs_v0, vs_uniforms_vec4[4]);
	vFrontColor = vs_v1 * vs_uniforms_vec4[0];
	vTexCoord0 = vec4(vs_v2.xy, 0.0, 0.0);
	// MonoGame's OpenGL position fix-up: flip when drawing into a render target, half-pixel
	// offset, and the depth range moved from 0..1 to -1..1.
	gl_Position.y = gl_Position.y * posFixup.y;
	gl_Position.xy += posFixup.zw * gl_Position.ww;
	gl_Position.z = gl_Position.z * 2.0 - gl_Position.w;
}
