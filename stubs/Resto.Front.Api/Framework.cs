// Small working replacement of the two pieces of the front program's framework library
// (Resto.Framework) that the plugin uses: XML object state files and a lazy value.
using System;
using System.IO;
using System.Xml.Serialization;

namespace Resto.Framework.Xml
{
    public enum LoadState
    {
        Loaded,
        NotFound,
        Corrupted
    }

    public static class ObjectStateSaver
    {
        /// <summary>
        /// Reads an object from its XML file: a missing file is NotFound, one that does not
        /// deserialize is Corrupted; in both cases obj is default.
        /// </summary>
        public static LoadState LoadObject<T>(string path, out T obj)
        {
            obj = default(T);
            if (!File.Exists(path))
                return LoadState.NotFound;
            try
            {
                using (var stream = File.OpenRead(path))
                    obj = (T)new XmlSerializer(typeof(T)).Deserialize(stream);
            }
            catch (InvalidOperationException)
            {
                return LoadState.Corrupted;
            }
            return obj == null ? LoadState.Corrupted : LoadState.Loaded;
        }

        /// <summary>
        /// Writes the object as XML, replacing the file; false when it cannot be written.
        /// </summary>
        public static bool SaveObjectState<T>(string path, T obj)
        {
            try
            {
                using (var stream = File.Create(path))
                    new XmlSerializer(typeof(T)).Serialize(stream, obj);
                return true;
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException || e is InvalidOperationException)
            {
                return false;
            }
        }
    }
}

namespace Resto.Framework.Common
{
    public class LazyObject<T>
    {
        private readonly Lazy<T> _lazy;

        public LazyObject(Func<T> factory)
        {
            _lazy = new Lazy<T>(factory);
        }

        public T Value => _lazy.Value;
    }
}
