// Stand-in for the Unity engine: Application, PlayerPrefs, Screen, Input, SystemInfo and the other static services.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public enum RuntimePlatform
    {
        OSXEditor = 0,
        OSXPlayer = 1,
        WindowsPlayer = 2,
        OSXWebPlayer = 3,
        WindowsWebPlayer = 5,
        WindowsEditor = 7,
        IPhonePlayer = 8,
        Android = 11,
        LinuxPlayer = 13
    }

    public static partial class Application
    {
        /// <summary>The folder that holds src/Game.csproj, found by walking up from the running program.</summary>
        internal static string RepositoryFolder
        {
            get
            {
                var dir = new DirectoryInfo(AppContext.BaseDirectory);
                while (dir != null && !File.Exists(Path.Combine(dir.FullName, "src", "Game.csproj")))
                {
                    dir = dir.Parent;
                }

                return dir?.FullName;
            }
        }

        /// <summary>UNITY_PERSISTENT_DATA_PATH if set, otherwise a folder under the system temp folder.</summary>
        public static string persistentDataPath
        {
            get
            {
                var path = Environment.GetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH");
                if (string.IsNullOrEmpty(path))
                {
                    path = Path.Combine(Path.GetTempPath(), "UnityPersistentData");
                }

                Directory.CreateDirectory(path);
                return path;
            }
        }

        public static string streamingAssetsPath
        {
            get { return Path.Combine(RepositoryFolder, "src", "StreamingAssets"); }
        }

        /// <summary>
        /// The platform is always Android here, whatever the machine; Unity reports the platform
        /// the player actually runs on.
        /// </summary>
        public static RuntimePlatform platform
        {
            get { return RuntimePlatform.Android; }
        }

        /// <summary>
        /// Version and bundle identifier are fixed strings here, where Unity returns the values set
        /// in the project's player settings.
        /// </summary>
        public static string version
        {
            get { return "1.0"; }
        }

        public static string bundleIdentifier
        {
            get { return "com.Company.ProductName"; }
        }

        /// <summary>
        /// Only logs the address; Unity opens it in the device's browser.
        /// </summary>
        public static void OpenURL(string url)
        {
            Debug.Log("Application.OpenURL: " + url);
        }

        /// <summary>
        /// Only logs the call; in a web build Unity calls the named JavaScript function of the
        /// page.
        /// </summary>
        public static void ExternalCall(string functionName, params object[] args)
        {
            Debug.Log("Application.ExternalCall: " + functionName + "(" + string.Join(", ", args) + ")");
        }

        /// <summary>As in the editor, the player is not closed; the call is logged.</summary>
        public static void Quit()
        {
            Debug.Log("Application.Quit");
        }

        /// <summary>The stand-in holds no scenes.</summary>
        public static bool CanStreamedLevelBeLoaded(string levelName)
        {
            return false;
        }

        public static void LoadLevel(string name)
        {
            SceneNotInBuild(name);
        }

        public static AsyncOperation LoadLevelAdditiveAsync(string levelName)
        {
            SceneNotInBuild(levelName);
            return new AsyncOperation();
        }

        private static void SceneNotInBuild(string name)
        {
            Debug.LogError("Scene '" + name + "' couldn't be loaded because it has not been added to the build settings or the AssetBundle has not been loaded.");
        }
    }

    /// <summary>Kept in a file under Application.persistentDataPath: read on first use, written on each set and on Save.</summary>
    public static class PlayerPrefs
    {
        private static Dictionary<string, object> values;

        private static string FilePath
        {
            get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.txt"); }
        }

        private static Dictionary<string, object> Values
        {
            get
            {
                if (values == null)
                {
                    values = new Dictionary<string, object>();
                    if (File.Exists(FilePath))
                    {
                        foreach (var line in File.ReadAllLines(FilePath))
                        {
                            var parts = line.Split('\t');
                            var key = Uri.UnescapeDataString(parts[1]);
                            var text = Uri.UnescapeDataString(parts[2]);
                            switch (parts[0])
                            {
                                case "i":
                                    values[key] = int.Parse(text);
                                    break;
                                case "f":
                                    values[key] = float.Parse(text, System.Globalization.CultureInfo.InvariantCulture);
                                    break;
                                default:
                                    values[key] = text;
                                    break;
                            }
                        }
                    }
                }

                return values;
            }
        }

        private static void Set(string key, object value)
        {
            Values[key] = value;
            Save();
        }

        public static void Save()
        {
            var lines = Values.Select(p => (p.Value is int ? "i" : p.Value is float ? "f" : "s") + "\t" + Uri.EscapeDataString(p.Key) + "\t"
                + Uri.EscapeDataString(Convert.ToString(p.Value, System.Globalization.CultureInfo.InvariantCulture)));
            File.WriteAllLines(FilePath, lines);
        }

        public static bool HasKey(string key)
        {
            return Values.ContainsKey(key);
        }

        public static int GetInt(string key)
        {
            return GetInt(key, 0);
        }

        public static int GetInt(string key, int defaultValue)
        {
            return Values.TryGetValue(key, out var v) && v is int i ? i : defaultValue;
        }

        public static void SetInt(string key, int value)
        {
            Set(key, value);
        }

        public static float GetFloat(string key, float defaultValue)
        {
            return Values.TryGetValue(key, out var v) && v is float f ? f : defaultValue;
        }

        public static void SetFloat(string key, float value)
        {
            Set(key, value);
        }

        public static string GetString(string key)
        {
            return GetString(key, "");
        }

        public static string GetString(string key, string defaultValue)
        {
            return Values.TryGetValue(key, out var v) && v is string s ? s : defaultValue;
        }

        public static void SetString(string key, string value)
        {
            Set(key, value);
        }
    }

    public struct Resolution
    {
        public int width;
        public int height;
    }

    /// <summary>A phone held upright, 1080x1920, full screen.</summary>
    public static class Screen
    {
        public static int width { get; private set; } = 1080;

        public static int height { get; private set; } = 1920;

        /// <summary>
        /// The dpi is fixed at 320, where Unity reports the device's screen density.
        /// </summary>
        public static float dpi
        {
            get { return 320f; }
        }

        public static bool fullScreen { get; private set; } = true;

        public static Resolution currentResolution
        {
            get { return new Resolution { width = 1080, height = 1920 }; }
        }

        /// <summary>
        /// Width and height change at once here, while Unity applies a resolution switch only when
        /// the current frame ends; currentResolution stays 1080x1920 either way.
        /// </summary>
        public static void SetResolution(int width, int height, bool fullscreen)
        {
            Screen.width = width;
            Screen.height = height;
            fullScreen = fullscreen;
        }
    }

    public enum KeyCode
    {
        Escape = 27
    }

    /// <summary>Nothing is touched; a key is down only in the frame after PressKey.</summary>
    public static class Input
    {
        private static KeyCode pressedKey;
        private static int pressedFrame = -1;

        /// <summary>
        /// The pointer always sits at zero here, and the mouse-button queries below always give
        /// false; Unity reports the real pointer and buttons, with a touch counting as button 0.
        /// </summary>
        public static Vector3 mousePosition
        {
            get { return Vector3.zero; }
        }

        /// <summary>Presses the key for the next frame, as the player does on the device.</summary>
        public static void PressKey(KeyCode key)
        {
            pressedKey = key;
            pressedFrame = Time.frameCount + 1;
        }

        public static bool GetKeyDown(KeyCode key)
        {
            return key == pressedKey && Time.frameCount == pressedFrame;
        }

        public static bool GetMouseButton(int button)
        {
            return false;
        }

        public static bool GetMouseButtonDown(int button)
        {
            return false;
        }

        public static bool GetMouseButtonUp(int button)
        {
            return false;
        }
    }

    /// <summary>
    /// Fixed values stand for the device here, where Unity reports the model, system and identifier
    /// of the machine it runs on.
    /// </summary>
    public static class SystemInfo
    {
        public static string deviceUniqueIdentifier
        {
            get { return "5f0c1e2d3a4b59687a8b9c0d1e2f3a4b"; }
        }

        public static string deviceModel
        {
            get { return "Stand-in Device"; }
        }

        public static string operatingSystem
        {
            get { return "Android OS 6.0 / API-23"; }
        }
    }

    public enum TouchScreenKeyboardType
    {
        Default = 0
    }

    /// <summary>No keyboard is shown.</summary>
    public sealed class TouchScreenKeyboard
    {
        public static TouchScreenKeyboard Open(string text, TouchScreenKeyboardType keyboardType, bool autocorrection, bool multiline, bool secure, bool alert)
        {
            return new TouchScreenKeyboard();
        }
    }

    public static class Handheld
    {
        /// <summary>
        /// Only logs; Unity makes the device vibrate.
        /// </summary>
        public static void Vibrate()
        {
            Debug.Log("Handheld.Vibrate");
        }
    }
}
