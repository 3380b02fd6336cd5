/*
 * Loads and saves any type as indented JSON with Newtonsoft.Json. A missing file loads as a new T
 * instead of failing, and saving creates the folder first.
 */
using System.IO;
using Newtonsoft.Json;

namespace TordaVan.Helpers
{
    public class JsonConfigHelper
    {
        public T Load<T>(string path) where T : new()
        {
            if (!File.Exists(path))
            {
                return new T();
            }
            return JsonConvert.DeserializeObject<T>(File.ReadAllText(path));
        }

        public void Save<T>(string path, T value)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, JsonConvert.SerializeObject(value, Formatting.Indented));
        }
    }
}
