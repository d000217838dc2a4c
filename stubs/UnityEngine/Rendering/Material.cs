// Stand-in for UnityEngine.Material and UnityEngine.Shader: property stores kept by name so values can be read back; nothing is rendered.
using System.Collections.Generic;

namespace UnityEngine
{
    public partial class Shader : Object
    {
        static readonly Dictionary<string, Shader> shaders = new Dictionary<string, Shader>();
        // One Shader object per name, as Unity returns the same shader asset each time.
        public static Shader Find(string name)
        {
            // Any name yields a shader here, unlike Unity, whose Shader.Find returns null for a
            // name it does not find.
            Shader s;
            if (!shaders.TryGetValue(name, out s) || s == null) shaders[name] = s = new Shader { name = name };
            return s;
        }
    }

    public partial class Material : Object
    {
        Shader _shader;
        readonly Dictionary<string, float> floats = new Dictionary<string, float>();
        readonly Dictionary<string, Color> colors = new Dictionary<string, Color>();
        readonly Dictionary<string, Vector4> vectors = new Dictionary<string, Vector4>();
        readonly Dictionary<string, Texture> textures = new Dictionary<string, Texture>();
        readonly Dictionary<string, float[]> floatArrays = new Dictionary<string, float[]>();

        public Material(Shader shader) { _shader = shader; name = ""; }
        public Material(Material source) { name = source.name; CopyPropertiesFromMaterial(source); _shader = source._shader; }

        internal override Object StandInClone() { return new Material(this); }

        public Shader shader { get { return _shader; } set { _shader = value; } }

        static T Get<T>(Dictionary<string, T> d, string name, T fallback) { T v; return d.TryGetValue(name, out v) ? v : fallback; }

        public void SetFloat(string name, float value) { floats[name] = value; }
        public float GetFloat(string name) { return Get(floats, name, 0f); }
        public void SetColor(string name, Color value) { colors[name] = value; }
        public void SetVector(string name, Vector4 value) { vectors[name] = value; }
        public void SetTexture(string name, Texture value) { textures[name] = value; }
        public Texture GetTexture(string name) { return Get(textures, name, null); }

        // Unity fixes an array property's length on its first set; later values are capped to it.
        public void SetFloatArray(string name, float[] values) { floatArrays[name] = FixedArray(floatArrays, name, values); }
        public float[] GetFloatArray(string name) { float[] a; return floatArrays.TryGetValue(name, out a) ? (float[])a.Clone() : null; }

        static T[] FixedArray<T>(Dictionary<string, T[]> d, string name, T[] values)
        {
            T[] old;
            if (!d.TryGetValue(name, out old)) return (T[])values.Clone();
            if (values.Length > old.Length)
                Debug.LogWarning("Property (" + name + ") exceeds previous array size (" + values.Length + " vs " + old.Length + "). Cap to previous size.");
            T[] result = (T[])old.Clone();
            System.Array.Copy(values, result, System.Math.Min(values.Length, old.Length));
            return result;
        }

        public void CopyPropertiesFromMaterial(Material mat)
        {
            Copy(mat.floats, floats); Copy(mat.colors, colors); Copy(mat.vectors, vectors);
            Copy(mat.textures, textures);
            floatArrays.Clear(); foreach (var p in mat.floatArrays) floatArrays[p.Key] = (float[])p.Value.Clone();
        }

        static void Copy<T>(Dictionary<string, T> from, Dictionary<string, T> to) { to.Clear(); foreach (var p in from) to[p.Key] = p.Value; }
    }
}
