// Stand-in for UnityEngine.Camera: cameras keep their settings and do Unity's projection maths; nothing is drawn.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public partial class Camera : Behaviour
    {
        float m_FieldOfView = 60f;
        float m_NearClipPlane = 0.3f;
        float m_FarClipPlane = 1000f;
        bool m_Orthographic;
        float m_OrthographicSize = 5f;
        Rect m_Rect = new Rect(0, 0, 1, 1);
        float m_Depth;
        RenderTexture m_TargetTexture;
        float m_StereoSeparation = 0.022f;
        float m_StereoConvergence = 10f;
        float? customAspect;
        Matrix4x4? customProjection;

        public float fieldOfView { get { return m_FieldOfView; } set { m_FieldOfView = value; } }
        public bool orthographic { get { return m_Orthographic; } set { m_Orthographic = value; } }
        public Rect rect { get { return m_Rect; } set { m_Rect = value; } }
        public float depth { get { return m_Depth; } set { m_Depth = value; } }
        public RenderTexture targetTexture { get { return m_TargetTexture; } set { m_TargetTexture = value; } }
        public float stereoSeparation { get { return m_StereoSeparation; } set { m_StereoSeparation = value; } }
        public float stereoConvergence { get { return m_StereoConvergence; } set { m_StereoConvergence = value; } }

        public float aspect { get { return customAspect ?? (pixelHeight > 0 ? (float)pixelWidth / pixelHeight : 1f); } set { customAspect = value; } }

        // The target size: the target texture's, else the screen's.
        int TargetWidth { get { return m_TargetTexture != null ? m_TargetTexture.width : Screen.width; } }
        int TargetHeight { get { return m_TargetTexture != null ? m_TargetTexture.height : Screen.height; } }
        public Rect pixelRect
        {
            get
            {
                float x0 = Mathf.Clamp01(m_Rect.x), y0 = Mathf.Clamp01(m_Rect.y);
                float x1 = Mathf.Clamp01(m_Rect.x + m_Rect.width), y1 = Mathf.Clamp01(m_Rect.y + m_Rect.height);
                return new Rect(x0 * TargetWidth, y0 * TargetHeight, (x1 - x0) * TargetWidth, (y1 - y0) * TargetHeight);
            }
        }
        public int pixelWidth { get { return (int)Math.Round(pixelRect.width); } }
        public int pixelHeight { get { return (int)Math.Round(pixelRect.height); } }

        public Matrix4x4 projectionMatrix
        {
            get
            {
                if (customProjection.HasValue) return customProjection.Value;
                var m = new Matrix4x4();
                float n = m_NearClipPlane, f = m_FarClipPlane;
                if (m_Orthographic)
                {
                    float top = m_OrthographicSize, right = top * aspect;
                    m.m00 = 1f / right; m.m11 = 1f / top; m.m22 = -2f / (f - n); m.m23 = -(f + n) / (f - n); m.m33 = 1f;
                }
                else
                {
                    float c = 1f / (float)Math.Tan(m_FieldOfView * Mathf.Deg2Rad / 2f);
                    m.m00 = c / aspect; m.m11 = c; m.m22 = -(f + n) / (f - n); m.m23 = -2f * f * n / (f - n); m.m32 = -1f;
                }
                return m;
            }
            set { customProjection = value; }
        }

        // Unity's view space: right-handed, the camera looking down -z; the camera transform's scale is ignored.
        public Matrix4x4 worldToCameraMatrix
        {
            get
            {
                Matrix4x4 m = Matrix4x4.TRS(transform.position, transform.rotation, Vector3.one).inverse;
                m.m20 = -m.m20; m.m21 = -m.m21; m.m22 = -m.m22; m.m23 = -m.m23;
                return m;
            }
        }
        public Matrix4x4 cameraToWorldMatrix { get { return worldToCameraMatrix.inverse; } }

        // Eye-space point (x, y, -distance) for a world point.
        Vector3 ToEye(Vector3 world) { return worldToCameraMatrix.MultiplyPoint3x4(world); }

        // Normalised device x and y (-1..1) and distance along the view for a world point.
        Vector3 ToNdc(Vector3 world)
        {
            Vector3 e = ToEye(world);
            Matrix4x4 p = projectionMatrix;
            float cx = p.m00 * e.x + p.m01 * e.y + p.m02 * e.z + p.m03;
            float cy = p.m10 * e.x + p.m11 * e.y + p.m12 * e.z + p.m13;
            float cw = p.m30 * e.x + p.m31 * e.y + p.m32 * e.z + p.m33;
            if (cw == 0) cw = 1e-7f;
            return new Vector3(cx / cw, cy / cw, -e.z);
        }

        // World point at distance d along the view that projects to normalised device x, y.
        Vector3 FromNdc(float nx, float ny, float d)
        {
            Matrix4x4 p = projectionMatrix;
            float z = -d;
            float a = p.m00 - nx * p.m30, b = p.m01 - nx * p.m31, r1 = nx * (p.m32 * z + p.m33) - p.m02 * z - p.m03;
            float c = p.m10 - ny * p.m30, dd = p.m11 - ny * p.m31, r2 = ny * (p.m32 * z + p.m33) - p.m12 * z - p.m13;
            float det = a * dd - b * c;
            float x = det == 0 ? 0 : (r1 * dd - b * r2) / det;
            float y = det == 0 ? 0 : (a * r2 - r1 * c) / det;
            return cameraToWorldMatrix.MultiplyPoint3x4(new Vector3(x, y, z));
        }

        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            Vector3 n = ToNdc(position);
            return new Vector3((n.x + 1f) / 2f, (n.y + 1f) / 2f, n.z);
        }
        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 v = WorldToViewportPoint(position); Rect r = pixelRect;
            return new Vector3(r.x + v.x * r.width, r.y + v.y * r.height, v.z);
        }
        public Vector3 ViewportToWorldPoint(Vector3 position) { return FromNdc(position.x * 2f - 1f, position.y * 2f - 1f, position.z); }
        public Vector3 ScreenToViewportPoint(Vector3 position)
        {
            Rect r = pixelRect;
            return new Vector3((position.x - r.x) / r.width, (position.y - r.y) / r.height, position.z);
        }
        public Ray ViewportPointToRay(Vector3 position)
        {
            Vector3 near = ViewportToWorldPoint(new Vector3(position.x, position.y, m_NearClipPlane));
            Vector3 far = ViewportToWorldPoint(new Vector3(position.x, position.y, m_NearClipPlane + 1f));
            return new Ray(near, (far - near).normalized);
        }
        public Ray ScreenPointToRay(Vector3 position) { return ViewportPointToRay(ScreenToViewportPoint(position)); }

        /// <summary>
        /// Empty body: nothing is drawn and the target texture is left as it was, unlike Unity,
        /// which renders the camera into its target.
        /// </summary>
        public void Render() { }

        public static Camera main
        {
            get
            {
                foreach (Camera c in allCameras) if (c.gameObject.CompareTag("MainCamera")) return c;
                return null;
            }
        }
        public static Camera[] allCameras
        {
            get
            {
                var list = new List<Camera>();
                foreach (Camera c in FindObjectsOfType<Camera>()) if (c.isActiveAndEnabled) list.Add(c);
                return list.ToArray();
            }
        }
    }
}
