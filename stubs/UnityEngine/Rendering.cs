// Stand-in for the Unity engine: drawing, animation and sound, which keep the values set on them and draw or play nothing.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Texture : Object
    {
    }

    public class Texture2D : Texture
    {
    }

    /// <summary>A blank placeholder: the game's art is not part of the stand-in.</summary>
    public class Sprite : Object
    {
        public Rect rect { get; internal set; }

        public Texture2D texture { get; internal set; } = new Texture2D();
    }

    /// <summary>Keeps the colours, numbers, textures and offsets set on it by property name.</summary>
    public class Material : Object
    {
        private readonly Dictionary<string, object> properties = new Dictionary<string, object>();

        public Texture mainTexture
        {
            get { return properties.TryGetValue("_MainTex", out var t) ? (Texture)t : null; }
            set { properties["_MainTex"] = value; }
        }

        public bool HasProperty(string propertyName)
        {
            return properties.ContainsKey(propertyName);
        }

        public void SetColor(string propertyName, Color color)
        {
            properties[propertyName] = color;
        }

        public void SetFloat(string propertyName, float value)
        {
            properties[propertyName] = value;
        }

        public void SetTextureOffset(string propertyName, Vector2 offset)
        {
            properties[propertyName + "_Offset"] = offset;
        }
    }

    public class Renderer : Component
    {
        private Material[] sharedMaterials = { new Material() };

        public Material material
        {
            get { return sharedMaterials[0]; }
            set { sharedMaterials[0] = value; }
        }

        public Material sharedMaterial
        {
            get { return sharedMaterials[0]; }
            set { sharedMaterials[0] = value; }
        }

        public Material[] materials
        {
            get { return sharedMaterials; }
            set { sharedMaterials = value; }
        }
    }

    public class MeshRenderer : Renderer
    {
    }

    public class SkinnedMeshRenderer : Renderer
    {
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }

        public Color color { get; set; } = Color.white;
    }

    /// <summary>Maps world points to screen points as an orthographic camera would, centred on the screen.</summary>
    public class Camera : Behaviour
    {
        public float depth { get; set; }

        public float orthographicSize { get; set; } = 5f;

        private float PixelsPerUnit
        {
            get { return Screen.height / (2f * orthographicSize); }
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            var local = transform.InverseTransformPoint(position);
            return new Vector3(local.x * PixelsPerUnit + Screen.width / 2f, local.y * PixelsPerUnit + Screen.height / 2f, local.z);
        }

        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            return transform.TransformPoint(new Vector3((position.x - Screen.width / 2f) / PixelsPerUnit, (position.y - Screen.height / 2f) / PixelsPerUnit, position.z));
        }
    }

    public struct LayerMask
    {
        /// <summary>The engine's own layers, and the project's "Effects" layer in the first user slot; -1 for any other name.</summary>
        public static int NameToLayer(string layerName)
        {
            switch (layerName)
            {
                case "Default":
                    return 0;
                case "TransparentFX":
                    return 1;
                case "Ignore Raycast":
                    return 2;
                case "Water":
                    return 4;
                case "UI":
                    return 5;
                case "Effects":
                    return 8;
                default:
                    return -1;
            }
        }
    }

    public struct AnimatorStateInfo
    {
        internal string Name;

        public float length { get; internal set; }

        public float normalizedTime { get; internal set; }

        /// <summary>A hash of the state's name that is the same in every run.</summary>
        public int fullPathHash
        {
            get
            {
                var hash = 0;
                foreach (var c in Name)
                {
                    hash = unchecked(hash * 31 + c);
                }

                return hash;
            }
        }

        public bool IsName(string name)
        {
            return name == Name;
        }
    }

    /// <summary>
    /// Plays nothing: a trigger set on it moves it at once into the state of that name, which has played out
    /// (length 0, normalizedTime 1), so waits on it end. Bools and floats change nothing that is read.
    /// </summary>
    public class Animator : Behaviour
    {
        private string state = "";

        public float speed { get; set; } = 1f;

        public void SetTrigger(string name)
        {
            state = name;
        }

        public void ResetTrigger(string name)
        {
        }

        public void SetBool(string name, bool value)
        {
        }

        public void SetFloat(string name, float value)
        {
        }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            return new AnimatorStateInfo { Name = state, length = 0f, normalizedTime = 1f };
        }
    }

    public class AudioClip : Object
    {
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip { get; set; }

        private float sourceVolume = 1f;

        /// <summary>Clamped to 0..1, as the engine does.</summary>
        public float volume
        {
            get { return sourceVolume; }
            set { sourceVolume = Mathf.Clamp01(value); }
        }

        public bool loop { get; set; }

        public bool isPlaying { get; private set; }

        public void Play()
        {
            isPlaying = true;
        }

        public void Stop()
        {
            isPlaying = false;
        }

        public void PlayOneShot(AudioClip clip, float volumeScale)
        {
        }
    }
}
