using System.IO;

namespace ContentBuilder
{
    /// <summary>
    /// The engine's effect: the techniques and parameters RENRORIXGameEngine, ZalvaTroEffectHelper
    /// and ScreenShotComponent use, over the GLSL shaders NAME.vert and NAME.frag.
    /// </summary>
    public static class ZalvaTroEffects
    {
        /// <summary>
        /// Row-major 4x4 identity. WorldViewProj and World get this same array as their Value, so a
        /// write into one's Value changes the other.
        /// </summary>
        private static readonly float[] Identity = { 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1 };

        // Technique name and the defines that select its pixel shader in the .frag file.
        private static readonly (string Name, string Defines)[] Techniques =
        {
            ("BasicEffect_Texture_VertexColor_NoFog", "TEXTURE"),
            ("Blur", "BLUR"),
            ("DropShadow", "DROPSHADOW"),
            ("Circle", "ELLIPSE"),
            ("CircleFilled", "ELLIPSE FILLED"),
            ("QuarterCircle", "ELLIPSE QUARTER"),
            ("QuarterCircleFilled", "ELLIPSE QUARTER FILLED"),
            ("ScreenCap", "SCREENCAP"),
        };

        public static Mgfx Build(string effectsDir, string name)
        {
            var effect = new Mgfx();
            Add(effect, "DiffuseColor", Mgfx.ParameterClass.Vector, 1, 4, 1, 1, 1, 1);
            Add(effect, "WorldViewProj", Mgfx.ParameterClass.Matrix, 4, 4, Identity);
            Add(effect, "World", Mgfx.ParameterClass.Matrix, 4, 4, Identity);
            Add(effect, "EyePosition", Mgfx.ParameterClass.Vector, 1, 3);
            Add(effect, "FogColor", Mgfx.ParameterClass.Vector, 1, 3);
            Add(effect, "TextureWidth", Mgfx.ParameterClass.Scalar, 1, 1);
            Add(effect, "TextureHeight", Mgfx.ParameterClass.Scalar, 1, 1);
            Add(effect, "LineThickness", Mgfx.ParameterClass.Scalar, 1, 1, 1);
            // Add always makes a Single parameter, so this one is switched to Int32 afterwards.
            Add(effect, "PartialEllipse", Mgfx.ParameterClass.Scalar, 1, 1).Type = Mgfx.ParameterType.Int32;
            Add(effect, "BlurWeight", Mgfx.ParameterClass.Scalar, 1, 1, 5);
            Add(effect, "ShadowWeight", Mgfx.ParameterClass.Scalar, 1, 1, 5);
            Add(effect, "ShadowOpacity", Mgfx.ParameterClass.Scalar, 1, 1, 1);
            effect.Parameters.Add(new Mgfx.Parameter { Name = "Texture", Class = Mgfx.ParameterClass.Object, Type = Mgfx.ParameterType.Texture2D });

            // vs_uniforms_vec4: DiffuseColor, then WorldViewProj. ps_uniforms_vec4 packs the
            // scalars four to a register, in the order the .frag file's defines name them.
            var vertexConstants = new Mgfx.ConstantBuffer { Name = "vs_uniforms_vec4", Size = 80 };
            // Size 80 is DiffuseColor's four floats at bytes 0 to 15, then the 64-byte matrix from
            // byte 16.
            vertexConstants.Members.Add((effect.IndexOf("DiffuseColor"), 0));
            vertexConstants.Members.Add((effect.IndexOf("WorldViewProj"), 16));
            // Seven scalars 4 bytes apart end at byte 28 (ShadowOpacity at 24), which rounds up to
            // two 16-byte registers, so the size is 32.
            var pixelConstants = new Mgfx.ConstantBuffer { Name = "ps_uniforms_vec4", Size = 32 };
            string[] scalars = { "TextureWidth", "TextureHeight", "LineThickness", "PartialEllipse", "BlurWeight", "ShadowWeight", "ShadowOpacity" };
            for (int i = 0; i < scalars.Length; i++)
            {
                pixelConstants.Members.Add((effect.IndexOf(scalars[i]), i * 4));
            }
            // The shaders name buffers by index, so this order fixes 0 as the vertex buffer and 1
            // as the pixel buffer.
            effect.ConstantBuffers.Add(vertexConstants);
            effect.ConstantBuffers.Add(pixelConstants);

            // As the first shader added, this is index 0, the vertex shader of every technique.
            var vertexShader = new Mgfx.Shader { IsVertexShader = true, Glsl = File.ReadAllText(Path.Combine(effectsDir, name + ".vert")) };
            vertexShader.ConstantBuffers.Add(0);
            vertexShader.Attributes.Add(("vs_v0", Mgfx.VertexUsage.Position, 0));
            vertexShader.Attributes.Add(("vs_v1", Mgfx.VertexUsage.Color, 0));
            vertexShader.Attributes.Add(("vs_v2", Mgfx.VertexUsage.TextureCoordinate, 0));
            effect.Shaders.Add(vertexShader);

            string pixelSource = File.ReadAllText(Path.Combine(effectsDir, name + ".frag"));
            foreach (var technique in Techniques)
            {
                // Each space starts a new define, so "ELLIPSE QUARTER" prepends a "#define
                // ELLIPSE" line and a "#define QUARTER" line.
                var pixelShader = new Mgfx.Shader { Glsl = "#define " + technique.Defines.Replace(" ", "\n#define ") + "\n" + pixelSource };
                pixelShader.ConstantBuffers.Add(1);
                if (!technique.Defines.StartsWith("ELLIPSE"))
                {
                    pixelShader.Samplers.Add(("ps_s0", 0, effect.IndexOf("Texture")));
                }
                effect.Shaders.Add(pixelShader);
                // Count - 1 is the pixel shader added just above, so this line must follow that
                // Add.
                effect.Techniques.Add((technique.Name, 0, effect.Shaders.Count - 1));
            }

            return effect;
        }

        /// <summary>
        /// Trailing numbers are the default value. None gives an empty array, and an array argument
        /// is stored itself, not copied.
        /// </summary>
        private static Mgfx.Parameter Add(Mgfx effect, string name, Mgfx.ParameterClass parameterClass, int rows, int columns, params float[] value)
        {
            var parameter = new Mgfx.Parameter { Name = name, Class = parameterClass, Type = Mgfx.ParameterType.Single, Rows = rows, Columns = columns, Value = value };
            effect.Parameters.Add(parameter);
            return parameter;
        }
    }
}
