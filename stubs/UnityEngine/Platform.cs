// Stand-in for the Unity engine's services, which can't be had here: saved settings, the log, the
// browser, scenes, sound and the web request, only as far as the game's scripts call them.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        private static readonly string path = Path.Combine(AppContext.BaseDirectory, "PlayerPrefs.txt");
        private static readonly Dictionary<string, int> ints = File.Exists(path)
            ? File.ReadAllLines(path).Select(line => line.Split('=')).ToDictionary(pair => pair[0], pair => int.Parse(pair[1]))
            : new Dictionary<string, int>();

        public static int GetInt(string key, int defaultValue = 0) => ints.TryGetValue(key, out var value) ? value : defaultValue;

        /// <summary>
        /// Unity also writes PlayerPrefs when the application quits; here values reach the file
        /// only when Save runs.
        /// </summary>
        public static void SetInt(string key, int value) { ints[key] = value; }

        public static void Save() { File.WriteAllLines(path, ints.Select(pair => pair.Key + "=" + pair.Value)); }
    }

    public static class Debug
    {
        public static void Log(object message) { Console.WriteLine(message); }
    }

    public static class Application
    {
        /// <summary>
        /// Prints the URL instead of opening a browser as Unity does.
        /// </summary>
        public static void OpenURL(string url) { Console.WriteLine("OpenURL " + url); }
    }

    public class AudioClip
    {
        public string name;  // a blank placeholder
    }

    public class AudioSource : Component
    {
        public void PlayOneShot(AudioClip clip) { Console.WriteLine("PlayOneShot " + clip.name); }
    }

    public class WWW
    {
        private static readonly HttpClient client = new HttpClient();
        private readonly Task request;
        private string body, failure;

        // UNITY_WWW_REDIRECT=FROM=TO sends a URL that starts with FROM to TO instead.
        public WWW(string url)
        {
            var redirect = Environment.GetEnvironmentVariable("UNITY_WWW_REDIRECT")?.Split('=', 2);
            if (redirect?.Length == 2 && url.StartsWith(redirect[0])) {
                url = redirect[1] + url.Substring(redirect[0].Length);
            }
            request = Get(url);
        }

        private async Task Get(string url)
        {
            try {
                using var response = await client.GetAsync(url);
                body = await response.Content.ReadAsStringAsync();
                if (!response.IsSuccessStatusCode) { failure = (int)response.StatusCode + " " + response.ReasonPhrase; }
            } catch (Exception e) {
                failure = e.Message;
            }
        }

        public bool isDone => request.IsCompleted;
        public string error => isDone ? failure : null;
        public string text => isDone ? body : string.Empty;

        public static string EscapeURL(string s) => WebUtility.UrlEncode(s);
    }
}

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        public static string loadedScene { get; private set; }

        public static void LoadScene(string sceneName)
        {
            // Only records and prints the name; Unity would also unload the current scene's
            // objects, which keep running here.
            loadedScene = sceneName;
            Console.WriteLine("LoadScene " + sceneName);
        }
    }
}
