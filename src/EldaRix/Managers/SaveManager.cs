/*
 * Saves objects to files under the app's persistent data folder, and loads them back; loading a file that
 * isn't there gives default(T).
 */
using System.IO;
using EldaRix.Enums;
using Newtonsoft.Json;
using UnityEngine;

namespace EldaRix.Managers
{
    public class SaveManager
    {
        private readonly StorageMethod m_Method;

        public SaveManager(StorageMethod method)
        {
            m_Method = method;
        }

        public T LoadFromFile<T>(string fileName)
        {
            string path = PathOf(fileName);
            return File.Exists(path) ? JsonConvert.DeserializeObject<T>(File.ReadAllText(path)) : default(T);
        }

        public void SaveToFile<T>(T data, string fileName)
        {
            File.WriteAllText(PathOf(fileName), JsonConvert.SerializeObject(data));
        }

        private string PathOf(string fileName)
        {
            return Path.Combine(Application.persistentDataPath, fileName + "." + m_Method.ToString().ToLowerInvariant());
        }
    }
}
