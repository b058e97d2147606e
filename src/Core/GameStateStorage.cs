/*
 * Saves a game state as one JSON string in PlayerPrefs, and reads typed JSON from bundled
 * resources or from DLCManager. Every method catches any exception, logs it, and returns null or
 * the type's default. Callers therefore see a failure only as a missing result and must check for
 * it. The save and load pair is static, but the two file readers are instance methods and need an
 * object.
 */
using System;
using System.IO;
using Newtonsoft.Json;
using UnityEngine;

namespace Core
{
    public class GameStateStorage
    {
        public static void SaveState(GameState state)
        {
            try
            {
                PlayerPrefs.SetString("GameState", JsonConvert.SerializeObject(state));
            }
            catch (Exception e)
            {
                Debug.Log("Save state:" + e);
            }
        }

        public static GameState LoadState()
        {
            try
            {
                var json = PlayerPrefs.GetString("GameState", string.Empty);
                // A missing or empty entry returns null, just as a failed parse does, so a first
                // run and a damaged save look the same to the caller.
                if (string.IsNullOrEmpty(json))
                    return null;
                return JsonConvert.DeserializeObject<GameState>(json);
            }
            catch (Exception e)
            {
                Debug.Log("Read state:" + e);
            }
            return null;
        }

        public T readFileFromResource<T>(string filePath)
        {
            T obj = default(T);
            try
            {
                // If no TextAsset matches the path, the cast gives null and reading its bytes
                // throws; the catch turns that into default(T).
                var textAsset = Resources.Load(filePath) as TextAsset;
                using (var memoryStream = new MemoryStream(textAsset.bytes))
                {
                    var reader = new StreamReader(memoryStream);
                    obj = JsonConvert.DeserializeObject<T>(reader.ReadToEnd());
                }
            }
            catch (Exception e)
            {
                Debug.Log("Read state:" + e);
                return default(T);
            }
            return obj;
        }

        public T readFileFromDLC<T>(string filePath)
        {
            T obj = default(T);
            try
            {
                var textAsset = DLCManager.GetData<TextAsset>(filePath);
                using (var memoryStream = new MemoryStream(textAsset.bytes))
                {
                    var reader = new StreamReader(memoryStream);
                    obj = JsonConvert.DeserializeObject<T>(reader.ReadToEnd());
                }
            }
            catch (Exception e)
            {
                Debug.Log("Read state:" + e);
                return default(T);
            }
            return obj;
        }
    }
}
