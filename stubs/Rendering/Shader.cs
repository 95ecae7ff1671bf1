// Stand-in for Unity's Shader and Material: a shader is a name and its property set (for the built-in shaders the
// game names); a material keeps the floats, colours and keywords set on it. Nothing is rendered.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Shader : Object
    {
        private static readonly Dictionary<string, int> _propertyIds = new Dictionary<string, int>();
        private static readonly Dictionary<string, Shader> _builtIn = new Dictionary<string, Shader>();

        private Shader(string name, int renderQueue, params string[] properties)
        {
            this.name = name;
            RenderQueue = renderQueue;
            foreach (string property in properties)
            {
                PropertyIds.Add(PropertyToID(property));
            }
        }

        internal int RenderQueue { get; }
        internal HashSet<int> PropertyIds { get; } = new HashSet<int>();

        // The same id for the same name, for the whole run.
        public static int PropertyToID(string name)
        {
            if (!_propertyIds.TryGetValue(name, out int id))
            {
                id = _propertyIds.Count + 1;
                _propertyIds.Add(name, id);
            }
            return id;
        }

        public static Shader Find(string name)
        {
            if (_builtIn.TryGetValue(name, out Shader shader) && shader != null)
            {
                return shader;
            }
            // Only these two names resolve; Unity's Shader.Find also finds other shaders available
            // to the project, and gives null otherwise.
            shader = name switch
            {
                "Sprites/Default" => new Shader(name, (int)Rendering.RenderQueue.Transparent, "_MainTex", "_Color"),
                "Unlit/Color" => new Shader(name, (int)Rendering.RenderQueue.Geometry, "_Color"),
                _ => null,
            };
            if (shader != null)
            {
                _builtIn[name] = shader;
            }
            return shader;
        }
    }

    public class Material : Object
    {
        private readonly Dictionary<int, float> _floats = new Dictionary<int, float>();
        private readonly Dictionary<int, Color> _colors = new Dictionary<int, Color>();
        private readonly HashSet<string> _keywords = new HashSet<string>();
        private int? _renderQueue;

        public Material(Shader shader)
        {
            this.shader = shader ?? throw new ArgumentNullException(nameof(shader));
            name = "";
        }

        public Material(Material source)
        {
            shader = source.shader;
            name = source.name;
            _renderQueue = source._renderQueue;
            _floats = new Dictionary<int, float>(source._floats);
            _colors = new Dictionary<int, Color>(source._colors);
            _keywords = new HashSet<string>(source._keywords);
        }

        public Shader shader { get; set; }

        // The shader's queue until set.
        public int renderQueue
        {
            get => _renderQueue ?? shader.RenderQueue;
            // Any value is stored as given; in Unity, -1 returns to the shader's queue.
            set => _renderQueue = value;
        }

        public bool HasProperty(int nameID)
        {
            return shader.PropertyIds.Contains(nameID);
        }

        public bool HasProperty(string name)
        {
            return HasProperty(Shader.PropertyToID(name));
        }

        public void SetFloat(int nameID, float value)
        {
            _floats[nameID] = value;
        }

        public void SetFloat(string name, float value)
        {
            SetFloat(Shader.PropertyToID(name), value);
        }

        public float GetFloat(int nameID)
        {
            // An unset float reads 0 here, where Unity gives the shader's default for that
            // property.
            return _floats.TryGetValue(nameID, out float value) ? value : 0f;
        }

        public float GetFloat(string name)
        {
            return GetFloat(Shader.PropertyToID(name));
        }

        public void SetColor(int nameID, Color value)
        {
            _colors[nameID] = value;
        }

        public void SetColor(string name, Color value)
        {
            SetColor(Shader.PropertyToID(name), value);
        }

        // The built-in shaders' colours start white.
        public Color GetColor(int nameID)
        {
            return _colors.TryGetValue(nameID, out Color value) ? value : HasProperty(nameID) ? Color.white : new Color(0f, 0f, 0f, 0f);
        }

        public Color GetColor(string name)
        {
            return GetColor(Shader.PropertyToID(name));
        }

        public void EnableKeyword(string keyword)
        {
            _keywords.Add(keyword);
        }
    }
}
