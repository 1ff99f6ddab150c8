// Stand-in for Unity's rendering objects (Shader, Material, Sprite, Canvas, Camera), animations, asset bundles, Input, XR, the event
// system and Application, plain: no drawing; values are kept so that the mods can read them back. The
// controllers' axes are set through Input.SetAxis, the stand-in's own, by the game stand-in or a test.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Shader : Object
    {
        private static readonly Dictionary<string, Shader> _shaders = new Dictionary<string, Shader>();

        public static Shader Find(string name)
        {
            if (!_shaders.TryGetValue(name, out Shader shader))
            {
                _shaders[name] = shader = new Shader { name = name };
            }
            return shader;
        }
    }

    public class Material : Object
    {
        private static Material _defaultCanvasMaterial;

        public Material(Shader shader)
        {
            this.shader = shader;
            name = shader?.name;
        }

        public Material(Material source) : this(source.shader)
        {
            color = source.color;
        }

        public Shader shader { get; set; }

        public Color color { get; set; } = Color.white;

        public Texture mainTexture { get; set; }

        internal static Material defaultCanvasMaterial => _defaultCanvasMaterial ??= new Material(Shader.Find("UI/Default")) { name = "Default UI Material" };
    }

    public class Texture : Object
    {
        public int width { get; protected set; }

        public int height { get; protected set; }
    }

    public class Texture2D : Texture
    {
        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
        }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => new Sprite { texture = texture };
    }

    public struct Rect
    {
        public float x;
        public float y;
        public float width;
        public float height;

        public Rect(float x, float y, float width, float height)
        {
            this.x = x;
            this.y = y;
            this.width = width;
            this.height = height;
        }
    }

    public class Animation : Behaviour
    {
    }

    /// <summary>
    /// A bundle here is a text that lists its objects, one path a line ("Notes", "Notes/NoteLeft"). LoadAsset
    /// builds the object of a name with the children listed under it, an asset that no scene holds;
    /// Unload(true) destroys what was loaded from the bundle.
    /// </summary>
    public sealed class AssetBundle : Object
    {
        private static readonly List<AssetBundle> _loaded = new List<AssetBundle>();
        private readonly List<Object> _assets = new List<Object>();
        private string[] _paths;

        public static AssetBundle LoadFromMemory(byte[] binary)
        {
            AssetBundle bundle = new AssetBundle { _paths = System.Text.Encoding.UTF8.GetString(binary).Split('\n', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries) };
            _loaded.Add(bundle);
            return bundle;
        }

        public static AssetBundle LoadFromFile(string path) => LoadFromMemory(System.IO.File.ReadAllBytes(path));

        public static IEnumerable<AssetBundle> GetAllLoadedAssetBundles() => _loaded.ToArray();

        public T LoadAsset<T>(string name) where T : Object
        {
            if (!_loaded.Contains(this) || !_paths.Contains(name))
            {
                return null;
            }
            GameObject asset = Build(name);
            asset.sceneOf = default;
            _assets.Add(asset);
            return asset as T;
        }

        public void Unload(bool unloadAllLoadedObjects)
        {
            if (_loaded.Remove(this) && unloadAllLoadedObjects)
            {
                _assets.ForEach(Destroy);
            }
        }

        private GameObject Build(string path)
        {
            GameObject go = new GameObject(path.Substring(path.LastIndexOf('/') + 1));
            foreach (string child in _paths.Where(p => p.StartsWith(path + "/") && p.IndexOf('/', path.Length + 1) < 0))
            {
                Build(child).transform.SetParent(go.transform, false);
            }
            return go;
        }
    }

    public class Canvas : Behaviour
    {
        public static Material GetDefaultCanvasMaterial() => Material.defaultCanvasMaterial;

        public RenderMode renderMode { get; set; } = RenderMode.ScreenSpaceOverlay;

        public int sortingOrder { get; set; }
    }

    public enum RenderMode
    {
        ScreenSpaceOverlay,
        ScreenSpaceCamera,
        WorldSpace
    }

    public class SpriteRenderer : Behaviour
    {
        public Sprite sprite { get; set; }

        public Color color { get; set; } = Color.white;
    }


    public class Camera : Behaviour
    {
        /// <summary>The first active camera tagged "MainCamera".</summary>
        public static Camera main => FindObjectsOfType<Camera>().FirstOrDefault(c => c.gameObject.tag == "MainCamera");
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class DefaultExecutionOrderAttribute : Attribute
    {
        public DefaultExecutionOrderAttribute(int order)
        {
            this.order = order;
        }

        public int order { get; }
    }

    public static class Input
    {
        private static readonly Dictionary<string, float> _axes = new Dictionary<string, float>();

        public static float GetAxis(string axisName) => _axes.TryGetValue(axisName, out float value) ? value : 0f;

        /// <summary>The stand-in's own: the position of a controller's axis, as the player holds it.</summary>
        public static void SetAxis(string axisName, float value) => _axes[axisName] = value;
    }

    public static class Application
    {
        public static event Action quitting;

        /// <summary>The stand-in's own: the game is closing.</summary>
        public static void Quit() => quitting?.Invoke();

        public static string version => "1.29.4";

        /// <summary>Hands the URL to the system's browser, as Unity does.</summary>
        public static void OpenURL(string url) => System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(url) { UseShellExecute = true });
    }
}

namespace UnityEngine.XR
{
    public enum XRNode
    {
        LeftEye,
        RightEye,
        CenterEye,
        Head,
        LeftHand,
        RightHand
    }

    public static class XRSettings
    {
        public static string loadedDeviceName { get; set; } = "OpenVR";
    }
}

namespace UnityEngine.EventSystems
{
    public class UIBehaviour : MonoBehaviour
    {
    }

    /// <summary>The menu's event system: the first one enabled becomes the current one.</summary>
    public class EventSystem : UIBehaviour
    {
        public static EventSystem current { get; set; }

        private void OnEnable()
        {
            if (current == null)
            {
                current = this;
            }
        }

        private void OnDisable()
        {
            if (current == this)
            {
                current = null;
            }
        }
    }
}

namespace UnityEngine.Events
{
    /// <summary>A serialized call of a UnityEvent, with the field that names its target's type.</summary>
    [Serializable]
    public class PersistentCall
    {
        private string m_TargetAssemblyTypeName;

        public void OnAfterDeserialize()
        {
        }
    }
}
