// Stand-in for UnityEngine's Camera: a plain property bag with real projection math from its transform.
using System;
using System.Linq;
using System.Reflection;
using UnityEngine.Rendering;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public enum CameraClearFlags { Skybox = 1, Color = 2, SolidColor = 2, Depth = 3, Nothing = 4 }
    public enum StereoTargetEyeMask { None = 0, Left = 1, Right = 2, Both = 3 }
    public enum DepthTextureMode { None = 0, Depth = 1, DepthNormals = 2, MotionVectors = 4 }
    public enum RenderingPath { UsePlayerSettings = -1, VertexLit = 0, Forward = 1, DeferredLighting = 2, DeferredShading = 3 }
    public enum CameraType { Game = 1, SceneView = 2, Preview = 4, VR = 8, Reflection = 16 }
    public enum TransparencySortMode { Default, Perspective, Orthographic, CustomAxis }

    public class Camera : Behaviour
    {
        public enum MonoOrStereoscopicEye { Left, Right, Mono }
        public enum GateFitMode { None, Vertical, Horizontal, Fill, Overscan }

        public float fieldOfView { get; set; } = 60f;
        public float nearClipPlane { get; set; } = 0.3f;
        public float farClipPlane { get; set; } = 1000f;
        public float depth { get; set; }
        public int cullingMask { get; set; } = -1;
        public int eventMask { get; set; } = -1;
        public ulong overrideSceneCullingMask { get; set; }
        public RenderTexture targetTexture { get; set; }
        public StereoTargetEyeMask stereoTargetEye { get; set; } = StereoTargetEyeMask.Both;
        public MonoOrStereoscopicEye stereoActiveEye { get; private set; } = MonoOrStereoscopicEye.Mono;
        public float stereoSeparation { get; set; } = 0.022f;
        public float stereoConvergence { get; set; } = 10f;
        public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;
        public Color backgroundColor { get; set; }
        public RenderingPath renderingPath { get; set; } = RenderingPath.UsePlayerSettings;
        /// <summary>
        /// Unity resolves UsePlayerSettings from the graphics settings. This stub always reports
        /// Forward.
        /// </summary>
        public RenderingPath actualRenderingPath => renderingPath == RenderingPath.UsePlayerSettings ? RenderingPath.Forward : renderingPath;
        public bool clearStencilAfterLightingPass { get; set; }
        public DepthTextureMode depthTextureMode { get; set; }
        public float[] layerCullDistances { get; set; } = new float[32];
        public bool layerCullSpherical { get; set; }
        public bool useOcclusionCulling { get; set; } = true;
        public bool allowHDR { get; set; } = true;
        public bool allowMSAA { get; set; } = true;
        public bool allowDynamicResolution { get; set; }
        public bool forceIntoRenderTexture { get; set; }
        public bool orthographic { get; set; }
        public float orthographicSize { get; set; } = 5f;
        public Rect rect { get; set; } = new Rect(0f, 0f, 1f, 1f);
        public int targetDisplay { get; set; }
        public CameraType cameraType { get; set; } = CameraType.Game;
        public OpaqueSortMode opaqueSortMode { get; set; }
        public TransparencySortMode transparencySortMode { get; set; }
        public Vector3 transparencySortAxis { get; set; } = new Vector3(0f, 0f, 1f);
        public bool useJitteredProjectionMatrixForTransparentRendering { get; set; } = true;
        public bool usePhysicalProperties { get; set; }
        public float focalLength { get; set; } = 50f;
        public Vector2 sensorSize { get; set; } = new Vector2(36f, 24f);
        public Vector2 lensShift { get; set; }
        public GateFitMode gateFit { get; set; } = GateFitMode.Horizontal;
        public int commandBufferCount { get; set; }
        public bool areVRStereoViewMatricesWithinSingleCullTolerance { get; set; }
        public Scene scene { get; set; }

        float? _aspect;
        public float aspect { get => _aspect ?? (pixelHeight > 0 ? (float)pixelWidth / pixelHeight : 1f); set => _aspect = value; }

        public bool stereoEnabled => stereoTargetEye != StereoTargetEyeMask.None && XR.XRSettings.enabled && targetTexture == null;
        public RenderTexture activeTexture => targetTexture;
        public int pixelWidth => (int)((targetTexture != null ? targetTexture.width : Screen.width) * rect.width);
        public int pixelHeight => (int)((targetTexture != null ? targetTexture.height : Screen.height) * rect.height);
        /// <summary>
        /// Unity scales these by the dynamic-resolution factor. Here they always equal the unscaled
        /// pixel size.
        /// </summary>
        public int scaledPixelWidth => pixelWidth;
        public int scaledPixelHeight => pixelHeight;
        public Rect pixelRect => new Rect(rect.x * pixelWidth / rect.width, rect.y * pixelHeight / rect.height, pixelWidth, pixelHeight);
        /// <summary>
        /// Unity's velocity is read-only and computed from the camera's movement between frames.
        /// Here it is a plain settable value that nothing updates.
        /// </summary>
        public Vector3 velocity { get; set; }

        // Matrices built column by column (OpenGL conventions, as Unity reports them).
        public Matrix4x4 worldToCameraMatrix => ToMatrix(WorldToCamera());
        public Matrix4x4 cameraToWorldMatrix
        {
            get
            {
                Quaternion r = transform.rotation;
                Vector3 x = r * Vector3.right, y = r * Vector3.up, z = -(r * Vector3.forward), p = transform.position;
                return ToMatrix(new[] { x.x, x.y, x.z, 0f, y.x, y.y, y.z, 0f, z.x, z.y, z.z, 0f, p.x, p.y, p.z, 1f });
            }
        }
        public Matrix4x4 projectionMatrix => ToMatrix(Projection());
        /// <summary>
        /// The jittered and non-jittered matrices are the same here. Unity's
        /// previousViewProjectionMatrix holds the last frame's matrix, but this stub returns the
        /// current culling matrix.
        /// </summary>
        public Matrix4x4 nonJitteredProjectionMatrix => projectionMatrix;
        public Matrix4x4 cullingMatrix => ToMatrix(Mul(Projection(), WorldToCamera()));
        public Matrix4x4 previousViewProjectionMatrix => cullingMatrix;

        float[] WorldToCamera()
        {
            Quaternion inv = Quaternion.Inverse(transform.rotation);
            Vector3 x = inv * Vector3.right, y = inv * Vector3.up, z = inv * Vector3.forward, t = -(inv * transform.position);
            return new[] { x.x, x.y, -x.z, 0f, y.x, y.y, -y.z, 0f, z.x, z.y, -z.z, 0f, t.x, t.y, -t.z, 1f };
        }

        float[] Projection()
        {
            float n = nearClipPlane, f = farClipPlane;
            if (orthographic)
                return new[] { 1f / (orthographicSize * aspect), 0f, 0f, 0f, 0f, 1f / orthographicSize, 0f, 0f, 0f, 0f, -2f / (f - n), 0f, 0f, 0f, -(f + n) / (f - n), 1f };
            float c = 1f / TanHalfFov;
            return new[] { c / aspect, 0f, 0f, 0f, 0f, c, 0f, 0f, 0f, 0f, -(f + n) / (f - n), -1f, 0f, 0f, -2f * f * n / (f - n), 0f };
        }

        static float[] Mul(float[] a, float[] b)
        {
            var m = new float[16];
            for (int col = 0; col < 4; col++)
                for (int row = 0; row < 4; row++)
                    for (int k = 0; k < 4; k++) m[col * 4 + row] += a[k * 4 + row] * b[col * 4 + k];
            return m;
        }

        static Matrix4x4 ToMatrix(float[] m) => new Matrix4x4(new Vector4(m[0], m[1], m[2], m[3]), new Vector4(m[4], m[5], m[6], m[7]), new Vector4(m[8], m[9], m[10], m[11]), new Vector4(m[12], m[13], m[14], m[15]));

        float TanHalfFov => (float)Math.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);

        static Camera() { EngineLoop.onRender += RenderAll; }

        // A frame's rendering: enabled cameras by depth, each eye of a stereo camera in turn; the camera's behaviours get
        // OnPreCull, OnPreRender and OnPostRender as in Unity.
        static void RenderAll()
        {
            // Cameras are not filtered by their enabled flag here; Unity renders only enabled
            // cameras.
            foreach (Camera cam in allCameras.OrderBy(c => c.depth))
            {
                var eyes = !cam.stereoEnabled ? new[] { MonoOrStereoscopicEye.Mono }
                    : cam.stereoTargetEye == StereoTargetEyeMask.Left ? new[] { MonoOrStereoscopicEye.Left }
                    : cam.stereoTargetEye == StereoTargetEyeMask.Right ? new[] { MonoOrStereoscopicEye.Right }
                    : new[] { MonoOrStereoscopicEye.Left, MonoOrStereoscopicEye.Right };
                foreach (MonoOrStereoscopicEye eye in eyes)
                {
                    cam.stereoActiveEye = eye;
                    foreach (string message in new[] { "OnPreCull", "OnPreRender", "OnPostRender" })
                        foreach (MonoBehaviour mb in cam.GetComponents<MonoBehaviour>())
                            if (mb && mb.enabled) EngineLoop.Send(mb, message);
                }
                cam.stereoActiveEye = MonoOrStereoscopicEye.Mono;
            }
        }

        /// <summary>
        /// Unity returns the first enabled camera tagged MainCamera. This stub ignores both the tag
        /// and enabled and returns whichever camera FindObjectsOfType lists first, or null if there
        /// is none.
        /// </summary>
        public static Camera main
        {
            get
            {
                Camera[] all = allCameras;
                return all.FirstOrDefault();
            }
        }

        /// <summary>
        /// Unity's allCameras lists only enabled cameras; here no enabled check is made.
        /// </summary>
        public static Camera[] allCameras => Object.FindObjectsOfType<Camera>();

        public void CopyFrom(Camera other)
        {
            if (other == null) throw new ArgumentNullException(nameof(other));
            foreach (FieldInfo f in typeof(Camera).GetFields(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.DeclaredOnly))
                f.SetValue(this, f.GetValue(other));
            layerCullDistances = (float[])other.layerCullDistances.Clone();
            transform.position = other.transform.position;
            transform.rotation = other.transform.rotation;
            gameObject.layer = other.gameObject.layer;
        }

        Vector3 EyePosition(MonoOrStereoscopicEye eye) =>
            eye == MonoOrStereoscopicEye.Mono ? transform.position
            : transform.position + transform.right * (eye == MonoOrStereoscopicEye.Left ? -stereoSeparation : stereoSeparation) * 0.5f;

        public Vector3 WorldToViewportPoint(Vector3 position) => WorldToViewportPoint(position, MonoOrStereoscopicEye.Mono);

        public Vector3 WorldToViewportPoint(Vector3 position, MonoOrStereoscopicEye eye)
        {
            Vector3 local = Quaternion.Inverse(transform.rotation) * (position - EyePosition(eye));
            if (orthographic)
                return new Vector3(local.x / (2f * orthographicSize * aspect) + 0.5f, local.y / (2f * orthographicSize) + 0.5f, local.z);
            float tanHalf = TanHalfFov;
            float z = Math.Abs(local.z) < 1e-6f ? 1e-6f : local.z;
            return new Vector3(local.x / (z * tanHalf * aspect) * 0.5f + 0.5f, local.y / (z * tanHalf) * 0.5f + 0.5f, local.z);
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 v = WorldToViewportPoint(position);
            return new Vector3(v.x * pixelWidth, v.y * pixelHeight, v.z);
        }

        public Ray ViewportPointToRay(Vector3 pos)
        {
            Vector3 eyePos = transform.position;
            if (orthographic)
            {
                Vector3 offset = new Vector3((pos.x - 0.5f) * 2f * orthographicSize * aspect, (pos.y - 0.5f) * 2f * orthographicSize, nearClipPlane);
                return new Ray(eyePos + transform.rotation * offset, transform.forward);
            }
            float tanHalf = TanHalfFov;
            Vector3 dirLocal = new Vector3((pos.x * 2f - 1f) * tanHalf * aspect, (pos.y * 2f - 1f) * tanHalf, 1f);
            Vector3 dir = (transform.rotation * dirLocal).normalized;
            return new Ray(eyePos + transform.rotation * dirLocal * nearClipPlane, dir);
        }

        public Ray ScreenPointToRay(Vector3 pos) => ViewportPointToRay(new Vector3(pos.x / pixelWidth, pos.y / pixelHeight, pos.z));
    }

    public class Skybox : Behaviour
    {
        public Material material { get; set; }
    }
}
