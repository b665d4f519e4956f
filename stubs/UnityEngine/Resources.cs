// Stand-in for the Unity engine: Resources (text assets from src/Resources), TextAsset and AssetBundle.
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public static class Resources
    {
        private static readonly string[] TextExtensions = { ".txt", ".xml", ".json", ".bytes", ".csv" };

        /// <summary>A text file under src/Resources, named by its path without the extension, as a TextAsset; null for anything else.</summary>
        public static Object Load(string path)
        {
            var basePath = Path.Combine(Application.RepositoryFolder, "src", "Resources", path);
            var file = TextExtensions.Select(e => basePath + e).FirstOrDefault(File.Exists);
            if (file == null)
            {
                return null;
            }

            return new TextAsset(File.ReadAllText(file)) { name = Path.GetFileNameWithoutExtension(file) };
        }

        public static AsyncOperation UnloadUnusedAssets()
        {
            return new AsyncOperation();
        }
    }

    public class TextAsset : Object
    {
        public TextAsset(string text)
        {
            this.text = text;
        }

        public string text { get; }
    }

    /// <summary>The stand-in holds no asset bundles, so none is ever loaded.</summary>
    public sealed class AssetBundle : Object
    {
        private AssetBundle()
        {
        }

        public T LoadAsset<T>(string name) where T : Object
        {
            return null;
        }

        public Object[] LoadAllAssets()
        {
            return new Object[0];
        }

        public T[] LoadAllAssets<T>() where T : Object
        {
            return new T[0];
        }
    }
}
