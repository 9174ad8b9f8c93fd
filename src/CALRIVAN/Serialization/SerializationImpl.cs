/*
 * Abstract storage backend for config and game saves: subclasses supply the reading, writing and
 * paths, while JSON serialization of games and config migration are shared here.
 */
using Agents.Main;
using UnityEngine;

namespace CALRIVAN.Serialization
{
    public abstract class SerializationImpl
    {
        public abstract void SaveConfig(ConfigData config);
        public abstract ConfigData LoadConfig();
        public abstract void SaveGame(MainControl.Environment env, string data, string path);
        public abstract SaveData LoadGame(MainControl.Environment env, int slot, string path);

        public abstract string SaveDataPath(MainControl.Environment env, int slot);

        /// <summary>
        /// JsonUtility writes public and [SerializeField] fields; [NonSerialized] fields such as
        /// the loaded intermission graph are left out.
        /// </summary>
        public string SerializeGame(SaveData game)
        {
            return JsonUtility.ToJson(game);
        }

        protected void MigrateSaveData(SaveData saveData)
        {
            // Placeholder for migration code
        }

        /// <summary>
        /// Upgrades a config in place: version 0 becomes 1, and a scroll sensitivity of 0 becomes
        /// 25. The two checks are independent.
        /// </summary>
        protected void MigrateConfigData(ConfigData configData)
        {
            if (configData.version == 0)
            {
                configData.version = 1;
            }
            if (configData.scrollSensitivity == 0)
            {
                configData.scrollSensitivity = 25;
            }
        }
    }
}
