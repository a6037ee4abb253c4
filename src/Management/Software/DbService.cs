using System;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;

namespace BRABEREN.Management.Software
{
    /// <summary>
    /// The database service. dbInfo is the path of a database folder, which holds one binary
    /// record per key ("key.rec") and the number of connections to that record ("key.con").
    /// Without a folder there are no records and no connections.
    /// </summary>
    public static class DbService
    {
        /// <summary>
        /// Reads the record named by key; false when there is none.
        /// </summary>
        public static bool GetObject(long key, out IIdentity obj, object dbInfo)
        {
            obj = null;
            var path = PathOf(key, ".rec", dbInfo);
            if (path == null || !File.Exists(path)) return false;
            using (var stream = File.OpenRead(path))
            {
                obj = (IIdentity)Formatter(dbInfo).Deserialize(stream);
            }
            return true;
        }

        /// <summary>
        /// Writes the record; true when it is new, false when it replaced one.
        /// </summary>
        public static bool AddObject(long key, IIdentity obj, object dbInfo)
        {
            Directory.CreateDirectory((string)dbInfo);
            var path = PathOf(key, ".rec", dbInfo);
            bool isNew = !File.Exists(path);
            using (var stream = File.Create(path))
            {
                Formatter(dbInfo).Serialize(stream, obj);
            }
            return isNew;
        }

        public static void AddConnection(long key, object dbInfo)
        {
            SetConnections(key, dbInfo, Connections(key, dbInfo) + 1);
        }

        /// <summary>
        /// Returns the connections left, never below 0.
        /// </summary>
        public static int CutConnection(long key, object dbInfo)
        {
            int left = Math.Max(0, Connections(key, dbInfo) - 1);
            SetConnections(key, dbInfo, left);
            return left;
        }

        /// <summary>
        /// The record then has exactly one connection.
        /// </summary>
        public static void ResetConnection(long key, object dbInfo)
        {
            SetConnections(key, dbInfo, 1);
        }

        private static int Connections(long key, object dbInfo)
        {
            var path = PathOf(key, ".con", dbInfo);
            return path != null && File.Exists(path) ? int.Parse(File.ReadAllText(path)) : 0;
        }

        private static void SetConnections(long key, object dbInfo, int count)
        {
            var path = PathOf(key, ".con", dbInfo);
            if (path == null) return;
            Directory.CreateDirectory((string)dbInfo);
            File.WriteAllText(path, count.ToString());
        }

        private static string PathOf(long key, string extension, object dbInfo)
        {
            return dbInfo is string folder ? Path.Combine(folder, key + extension) : null;
        }

        /// <summary>
        /// The context carries dbInfo, so deserialized objects can reach the database in their
        /// OnDeserialized hooks.
        /// </summary>
        private static BinaryFormatter Formatter(object dbInfo)
        {
            return new BinaryFormatter(null, new StreamingContext(StreamingContextStates.All, dbInfo));
        }
    }
}
