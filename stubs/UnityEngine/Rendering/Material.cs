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
            Shader s;
            if (!shaders.TryGetValue(name, out s) || s == null) shaders[name] = s = new Shader { name = name };
            return s;
        }
        public bool isSupported { get { return true; } }
    }

    public partial class Material : Object
    {
        Shader _shader;
        readonly Dictionary<string, float> floats = new Dictionary<string, float>();
        readonly Dictionary<string, int> ints = new Dictionary<string, int>();
        readonly Dictionary<string, Color> colors = new Dictionary<string, Color>();
        readonly Dictionary<string, Vector4> vectors = new Dictionary<string, Vector4>();
        readonly Dictionary<string, Texture> textures = new Dictionary<string, Texture>();
        readonly Dictionary<string, Vector2> texOffsets = new Dictionary<string, Vector2>();
        readonly Dictionary<string, Vector2> texScales = new Dictionary<string, Vector2>();
        readonly Dictionary<string, float[]> floatArrays = new Dictionary<string, float[]>();
        readonly Dictionary<string, Vector4[]> vectorArrays = new Dictionary<string, Vector4[]>();
        readonly Dictionary<string, Matrix4x4> matrices = new Dictionary<string, Matrix4x4>();
        readonly HashSet<string> keywords = new HashSet<string>();

        public Material(Shader shader) { _shader = shader; name = ""; }
        public Material(Material source) { name = source.name; CopyPropertiesFromMaterial(source); _shader = source._shader; renderQueue = source.renderQueue; }

        internal override Object StandInClone() { return new Material(this); }

        public Shader shader { get { return _shader; } set { _shader = value; } }
        public int renderQueue { get; set; } = -1;

        public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
        public Texture mainTexture { get { return GetTexture("_MainTex"); } set { SetTexture("_MainTex", value); } }
        public Vector2 mainTextureOffset { get { return GetTextureOffset("_MainTex"); } set { SetTextureOffset("_MainTex", value); } }
        public Vector2 mainTextureScale { get { return GetTextureScale("_MainTex"); } set { SetTextureScale("_MainTex", value); } }

        public bool HasProperty(string name)
        {
            return floats.ContainsKey(name) || ints.ContainsKey(name) || colors.ContainsKey(name) || vectors.ContainsKey(name)
                || textures.ContainsKey(name) || floatArrays.ContainsKey(name) || vectorArrays.ContainsKey(name) || matrices.ContainsKey(name);
        }

        static T Get<T>(Dictionary<string, T> d, string name, T fallback) { T v; return d.TryGetValue(name, out v) ? v : fallback; }

        public void SetFloat(string name, float value) { floats[name] = value; }
        public float GetFloat(string name) { return Get(floats, name, 0f); }
        public void SetInt(string name, int value) { ints[name] = value; floats[name] = value; }
        public int GetInt(string name) { int v; return ints.TryGetValue(name, out v) ? v : (int)GetFloat(name); }
        public void SetColor(string name, Color value) { colors[name] = value; }
        public Color GetColor(string name) { return Get(colors, name, new Color(0, 0, 0, 0)); }
        public void SetVector(string name, Vector4 value) { vectors[name] = value; }
        public Vector4 GetVector(string name) { return Get(vectors, name, new Vector4(0, 0, 0, 0)); }
        public void SetMatrix(string name, Matrix4x4 value) { matrices[name] = value; }
        public Matrix4x4 GetMatrix(string name) { return Get(matrices, name, Matrix4x4.identity); }
        public void SetTexture(string name, Texture value) { textures[name] = value; }
        public Texture GetTexture(string name) { return Get(textures, name, null); }
        public void SetTextureOffset(string name, Vector2 value) { texOffsets[name] = value; }
        public Vector2 GetTextureOffset(string name) { return Get(texOffsets, name, new Vector2(0, 0)); }
        public void SetTextureScale(string name, Vector2 value) { texScales[name] = value; }
        public Vector2 GetTextureScale(string name) { return Get(texScales, name, new Vector2(1, 1)); }

        // Unity fixes an array property's length on its first set; later values are capped to it.
        public void SetFloatArray(string name, float[] values) { floatArrays[name] = FixedArray(floatArrays, name, values); }
        public void SetFloatArray(string name, List<float> values) { SetFloatArray(name, values.ToArray()); }
        public float[] GetFloatArray(string name) { float[] a; return floatArrays.TryGetValue(name, out a) ? (float[])a.Clone() : null; }
        public void SetVectorArray(string name, Vector4[] values) { vectorArrays[name] = FixedArray(vectorArrays, name, values); }
        public void SetVectorArray(string name, List<Vector4> values) { SetVectorArray(name, values.ToArray()); }
        public Vector4[] GetVectorArray(string name) { Vector4[] a; return vectorArrays.TryGetValue(name, out a) ? (Vector4[])a.Clone() : null; }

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

        public void EnableKeyword(string keyword) { keywords.Add(keyword); }
        public void DisableKeyword(string keyword) { keywords.Remove(keyword); }
        public bool IsKeywordEnabled(string keyword) { return keywords.Contains(keyword); }
        public string[] shaderKeywords
        {
            get { return new List<string>(keywords).ToArray(); }
            set { keywords.Clear(); foreach (string k in value) keywords.Add(k); }
        }

        public void CopyPropertiesFromMaterial(Material mat)
        {
            Copy(mat.floats, floats); Copy(mat.ints, ints); Copy(mat.colors, colors); Copy(mat.vectors, vectors);
            Copy(mat.textures, textures); Copy(mat.texOffsets, texOffsets); Copy(mat.texScales, texScales);
            Copy(mat.matrices, matrices);
            floatArrays.Clear(); foreach (var p in mat.floatArrays) floatArrays[p.Key] = (float[])p.Value.Clone();
            vectorArrays.Clear(); foreach (var p in mat.vectorArrays) vectorArrays[p.Key] = (Vector4[])p.Value.Clone();
            keywords.Clear(); keywords.UnionWith(mat.keywords);
        }

        static void Copy<T>(Dictionary<string, T> from, Dictionary<string, T> to) { to.Clear(); foreach (var p in from) to[p.Key] = p.Value; }
    }
}
