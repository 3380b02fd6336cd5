/*
 * Ties one in-memory T to a file through caller-supplied loader and saver delegates. If the file
 * is missing, the constructor first writes a new T() and then loads the file. Update applies a
 * change and writes the whole object back at once, Save writes without changing anything, and
 * Reload replaces the instance from disk, discarding edits that were not saved.
 */
using System;
using System.IO;
namespace TordaVan.Driver.Settings
{
    public class AutoSave<T> where T : class, new()
    {
        private readonly string _filePath;
        private readonly Func<string, T> _loader;
        private readonly Action<string, T> _saver;
        private T _instance;
        public T Value => _instance;  // extenal read.

        public AutoSave(string filePath, Func<string, T> loader, Action<string, T> saver)
        {
            _filePath = filePath;
            _loader = loader;
            _saver = saver;

            if (!File.Exists(filePath))
            {
                _saver(filePath, new T());
            }
            _instance = loader(filePath);
        }

        public void Update(Action<T> modifyAction)
        {
            modifyAction(_instance);
            _saver(_filePath, _instance);  // auto save to file.
        }

        public void Save()
        {
            _saver(_filePath, _instance);
        }

        public void Reload()
        {
            _instance = _loader(_filePath);
        }
    }
}
