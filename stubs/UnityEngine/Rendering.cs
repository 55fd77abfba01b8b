// Stand-in for the Unity engine: cameras and their projection, renderers, materials and other
// assets. Nothing is drawn and no sound is played.
using System.Linq;

namespace UnityEngine
{
    /// <summary>The screen the cameras project onto.</summary>
    public static class Screen
    {
        public static int width
        {
            get { return 1920; }
        }

        public static int height
        {
            get { return 1080; }
        }
    }

    /// <summary>
    /// A perspective camera at its transform, looking along its forward.
    /// </summary>
    public class Camera : Behaviour
    {
        internal static Camera s_current;

        [SerializeField] private float m_FieldOfView = 60f;

        public float fieldOfView
        {
            get { return m_FieldOfView; }
            set { m_FieldOfView = value; }
        }

        /// <summary>The first enabled camera tagged MainCamera.</summary>
        public static Camera main
        {
            get
            {
                return Engine.Objects().Where(go => go.activeInHierarchy && go.tag == "MainCamera")
                    .SelectMany(go => go.GetComponents<Camera>()).FirstOrDefault(c => c.enabled);
            }
        }

        public static Camera current
        {
            get { return s_current; }
        }

        public static void SetupCurrent(Camera cam)
        {
            s_current = cam;
        }

        private float TanHalfFov
        {
            get { return Mathf.Tan(m_FieldOfView * 0.5f * Mathf.Deg2Rad); }
        }

        private static float Aspect
        {
            get { return (float)Screen.width / Screen.height; }
        }

        public Ray ScreenPointToRay(Vector3 pos)
        {
            float x = (2f * pos.x / Screen.width - 1f) * TanHalfFov * Aspect;
            float y = (2f * pos.y / Screen.height - 1f) * TanHalfFov;
            return new Ray(transform.position, transform.rotation * new Vector3(x, y, 1f));
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 p = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            float x = (p.x / (p.z * TanHalfFov * Aspect) + 1f) * 0.5f * Screen.width;
            float y = (p.y / (p.z * TanHalfFov) + 1f) * 0.5f * Screen.height;
            return new Vector3(x, y, p.z);
        }
    }

    /// <summary>An asset loaded by the engine; the host makes one with Shader.Find.</summary>
    public class Shader : Object
    {
        public static Shader Find(string name)
        {
            return new Shader { name = name };
        }
    }

    /// <summary>A plain material with a colour.</summary>
    public class Material : Object
    {
        [SerializeField] private Color m_Color = Color.white;

        public Material(Shader shader)
        {
            name = shader.name;
        }

        public Material(Material source)
        {
            name = source.name;
            m_Color = source.m_Color;
        }

        public Color color
        {
            get { return m_Color; }
            set { m_Color = value; }
        }
    }

    /// <summary>A picture asset; art is blank here.</summary>
    public sealed class Sprite : Object
    {
        private Sprite()
        {
        }
    }

    /// <summary>A sound asset; there is no audio device.</summary>
    public sealed class AudioClip : Object
    {
        private AudioClip()
        {
        }
    }

    /// <summary>Plays sounds; there is no audio device, so it plays nothing.</summary>
    public class AudioSource : Behaviour
    {
        public static void PlayClipAtPoint(AudioClip clip, Vector3 position)
        {
        }
    }

    /// <summary>Draws its object with a material; material is never null.</summary>
    public class Renderer : Component
    {
        [SerializeField] private bool m_Enabled = true;
        [SerializeField] private Material m_Material;

        public bool enabled
        {
            get { return m_Enabled; }
            set { m_Enabled = value; }
        }

        public Material material
        {
            get { return m_Material ? m_Material : (m_Material = new Material(Shader.Find("Default-Material"))); }
            set { m_Material = value; }
        }
    }

    /// <summary>Draws a mesh.</summary>
    public class MeshRenderer : Renderer
    {
    }

    /// <summary>Holds a mesh; meshes are blank here.</summary>
    public class MeshFilter : Component
    {
    }

    /// <summary>Draws a line through its positions.</summary>
    public class LineRenderer : Renderer
    {
        [SerializeField] private Vector3[] m_Positions = new Vector3[0];

        public int positionCount
        {
            get { return m_Positions.Length; }
            set { System.Array.Resize(ref m_Positions, value); }
        }

        public void SetPosition(int index, Vector3 position)
        {
            m_Positions[index] = position;
        }

        public Vector3 GetPosition(int index)
        {
            return m_Positions[index];
        }
    }
}
