/*
 * Static entry point that creates one standalone serializer on first use and routes config and
 * save calls to it. A shared lock wraps saving, loading and path lookup so these calls run one at
 * a time. Serialize only builds the JSON string and takes no lock; writing that string is a
 * separate Save call with a path.
 */
using Agents.Main;
using UnityEngine;

namespace CALRIVAN.Serialization
{
    public class SerializationManager
    {
        private static object _lock = new object();
        private static SerializationImpl _implementation;
        /// <summary>
        /// The field is static, so every caller shares the one SerializerStandalone created here.
        /// </summary>
        private static SerializationImpl Impl()
        {
            if (_implementation == null)
            {
                _implementation = new SerializerStandalone();
            }
            return _implementation;
        }

        public static void Save(ConfigData saveData)
        {
            lock (_lock)
            {
                Impl().SaveConfig(saveData);
            }
        }
        
        public static string Serialize(MainControl.Environment env, SaveData saveData)
        {
            return Impl().SerializeGame(saveData);
        }

        /// <summary>
        /// Only env, data and path reach the implementation; the target file is chosen by path.
        /// </summary>
        public static void Save(MainControl.Environment env, int slot, string data, string path)
        {
            lock (_lock)
            {
                Impl().SaveGame(env, data, path);
            }
        }

        public static SaveData LoadSaveData(MainControl.Environment env, int slot, string path)
        {
            lock (_lock)
            {
                return Impl().LoadGame(env, slot, path);
            }
        }

        public static string SaveDataPath(MainControl.Environment env, int slot)
        {
            lock (_lock)
            {
                return Impl().SaveDataPath(env, slot);
            }
        }

        public static ConfigData LoadConfigData()
        {
            lock (_lock)
            {
                return Impl().LoadConfig();
            }
        }
    }
}
