using System.Collections.Generic;
using System.IO;
using System.Text;

namespace ContentBuilder
{
    /// <summary>
    /// A compiled MonoGame effect for OpenGL (the MGFX container, version 10, that
    /// Effect(GraphicsDevice, byte[]) reads): constant buffers, GLSL shaders, parameters and
    /// techniques of one pass each.
    /// </summary>
    public sealed class Mgfx
    {
        /// <summary>
        /// These values are the byte codes written into the file and must match what the reader
        /// expects; do not renumber.
        /// </summary>
        public enum ParameterClass : byte { Scalar = 0, Vector = 1, Matrix = 2, Object = 3 }
        public enum ParameterType : byte { Int32 = 2, Single = 3, Texture2D = 7 }
        public enum VertexUsage : byte { Position = 0, Color = 1, TextureCoordinate = 2 }

        public sealed class Parameter
        {
            public string Name;
            public ParameterClass Class;
            public ParameterType Type;
            public int Rows;
            public int Columns;
            public float[] Value;
        }

        public sealed class ConstantBuffer
        {
            public string Name;
            public int Size;
            /// <summary>
            /// Parameter is an index into Parameters; Offset is written as ushort, so it must stay
            /// below 65536.
            /// </summary>
            public readonly List<(int Parameter, int Offset)> Members = new List<(int, int)>();
        }

        public sealed class Shader
        {
            public bool IsVertexShader;
            public string Glsl;
            /// <summary>
            /// Slot and Parameter are written as single bytes, so both must stay within 0 to 255.
            /// </summary>
            public readonly List<(string Name, int Slot, int Parameter)> Samplers = new List<(string, int, int)>();
            /// <summary>
            /// Indices into ConstantBuffers, written as bytes.
            /// </summary>
            public readonly List<int> ConstantBuffers = new List<int>();
            public readonly List<(string Name, VertexUsage Usage, int Index)> Attributes = new List<(string, VertexUsage, int)>();
        }

        public readonly List<Parameter> Parameters = new List<Parameter>();
        public readonly List<ConstantBuffer> ConstantBuffers = new List<ConstantBuffer>();
        public readonly List<Shader> Shaders = new List<Shader>();
        /// <summary>
        /// VertexShader and PixelShader are indices into Shaders.
        /// </summary>
        public readonly List<(string Name, int VertexShader, int PixelShader)> Techniques = new List<(string, int, int)>();

        /// <summary>
        /// Returns -1 when no parameter has that name, and the first match when names repeat.
        /// </summary>
        public int IndexOf(string parameter)
        {
            return Parameters.FindIndex(p => p.Name == parameter);
        }

        public byte[] ToArray()
        {
            var body = new MemoryStream();
            var w = new BinaryWriter(body);

            w.Write(ConstantBuffers.Count);
            foreach (ConstantBuffer buffer in ConstantBuffers)
            {
                // BinaryWriter writes strings with a length prefix followed by UTF-8 bytes.
                w.Write(buffer.Name);
                // Written as short, so sizes above 32767 wrap around.
                w.Write((short)buffer.Size);
                w.Write(buffer.Members.Count);
                foreach (var member in buffer.Members)
                {
                    w.Write(member.Parameter);
                    w.Write((ushort)member.Offset);
                }
            }

            w.Write(Shaders.Count);
            foreach (Shader shader in Shaders)
            {
                // ASCII turns any non-ASCII character in the GLSL into '?'.
                byte[] code = Encoding.ASCII.GetBytes(shader.Glsl);
                w.Write(shader.IsVertexShader);
                w.Write(code.Length);
                w.Write(code);
                w.Write((byte)shader.Samplers.Count);
                foreach (var sampler in shader.Samplers)
                {
                    w.Write((byte)0);           // 2D sampler
                    w.Write((byte)sampler.Slot);    // texture slot
                    // The texture and its sampler share one slot number.
                    w.Write((byte)sampler.Slot);    // sampler slot
                    w.Write(false);             // no sampler state of its own
                    w.Write(sampler.Name);
                    w.Write((byte)sampler.Parameter);
                }
                w.Write((byte)shader.ConstantBuffers.Count);
                foreach (int buffer in shader.ConstantBuffers)
                {
                    w.Write((byte)buffer);
                }
                w.Write((byte)shader.Attributes.Count);
                foreach (var attribute in shader.Attributes)
                {
                    w.Write(attribute.Name);
                    w.Write((byte)attribute.Usage);
                    w.Write((byte)attribute.Index);
                    w.Write((short)0);          // location, found when the program is linked
                }
            }

            w.Write(Parameters.Count);
            foreach (Parameter parameter in Parameters)
            {
                w.Write((byte)parameter.Class);
                w.Write((byte)parameter.Type);
                w.Write(parameter.Name);
                w.Write(string.Empty);          // semantic
                w.Write(0);                     // annotations
                w.Write((byte)parameter.Rows);
                w.Write((byte)parameter.Columns);
                w.Write(0);                     // array elements
                w.Write(0);                     // struct members
                // Textures carry no default value.
                if (parameter.Type != ParameterType.Texture2D)
                {
                    // Under OpenGL every value, integers too, is kept as floats.
                    for (int i = 0; i < parameter.Rows * parameter.Columns; i++)
                    {
                        // A missing or short Value is padded with zeros and extra entries are
                        // dropped; a 4x4 matrix with a null Value writes 16 zeros.
                        w.Write(parameter.Value != null && i < parameter.Value.Length ? parameter.Value[i] : 0f);
                    }
                }
            }

            w.Write(Techniques.Count);
            foreach (var technique in Techniques)
            {
                w.Write(technique.Name);
                w.Write(0);                     // annotations
                w.Write(1);                     // passes
                // Every technique has exactly one pass, named P0.
                w.Write("P0");
                w.Write(0);                     // annotations
                w.Write(technique.VertexShader);
                w.Write(technique.PixelShader);
                w.Write(false);                 // no blend, depth-stencil or rasterizer state
                w.Write(false);
                w.Write(false);
            }
            w.Flush();

            // The body is finished first because its hash goes into the header ahead of it.
            byte[] bodyBytes = body.ToArray();
            var file = new MemoryStream();
            var header = new BinaryWriter(file);
            header.Write(Encoding.ASCII.GetBytes("MGFX"));
            header.Write((byte)10);             // MGFX version of MonoGame 3.8
            header.Write((byte)0);              // OpenGL profile
            header.Write(Key(bodyBytes));       // the device caches compiled effects by this key
            header.Write(bodyBytes);
            header.Write(Encoding.ASCII.GetBytes("MGFX"));
            header.Flush();
            return file.ToArray();
        }

        /// <summary>
        /// FNV-1a hash of the effect, so that different effects get different cache keys.
        /// </summary>
        private static int Key(byte[] data)
        {
            // 32-bit FNV-1a offset basis and prime; the uint arithmetic wraps, and the cast to int
            // can give a negative key.
            uint hash = 2166136261;
            foreach (byte b in data)
            {
                hash = (hash ^ b) * 16777619;
            }
            return (int)hash;
        }
    }
}
