/*
 * Stores the config and the save profiles as GZip-compressed text files under Unity's persistent
 * data path, with JsonUtility turning the config and saves to and from JSON. The save methods
 * overwrite their target file. The load methods fall back to fresh defaults when a file is missing
 * or cannot be read. Exceptions from I/O and parsing are logged, not rethrown, so a failed save
 * leaves the caller unaware.
 */
using System;
using System.IO;
using System.IO.Compression;
using Agents.Main;
using UnityEngine;

namespace CALRIVAN.Serialization
{
    public class SerializerStandalone : SerializationImpl
    {
        public override void SaveConfig(ConfigData config)
        {
            var path = SaveConfigPath();
            FileStream fileStream = null;
            try
            {
                // FileMode.Create truncates any existing file, and the using chain disposes the
                // writer, then the compressor, then the file, so the GZip data is finished before
                // the file closes.
                using (fileStream = new FileStream(path, FileMode.Create, FileAccess.Write))
                using (var compressor = new GZipStream(fileStream, CompressionMode.Compress))
                using (var writer = new StreamWriter(compressor))
                {
                    writer.Write(JsonUtility.ToJson(config, false));
                    writer.Flush();
                }
            }
            catch (Exception e)
            {
                Debug.LogError(e.Message);
            }
            finally
            {
                // The null check covers a FileStream constructor that threw before fileStream was
                // assigned.
                fileStream?.Dispose();
            }
        }

        public override ConfigData LoadConfig()
        {
            var path = SaveConfigPath();
            if (!File.Exists(path))
            {
                // A missing config is created with default values and written out, so the next
                // load reads it from disk.
                var config = new ConfigData();
                SaveConfig(config);
                return config;
            }

            ConfigData loadedConfig;

            FileStream fileStream = null;
            try
            {
                // The file is known to exist here; it is decompressed and parsed, then passed
                // through MigrateConfigData before it is returned.
                using (fileStream = new FileStream(path, FileMode.OpenOrCreate, FileAccess.ReadWrite))
                using (var decompressor = new GZipStream(fileStream, CompressionMode.Decompress))
                using (var streamReader = new StreamReader(decompressor))
                {
                    loadedConfig = JsonUtility.FromJson<ConfigData>(streamReader.ReadToEnd());
                    MigrateConfigData(loadedConfig);
                }
            }
            catch (Exception e)
            {
                Debug.LogError(e.Message);
                // A corrupt or unreadable file yields defaults but stays on disk until the next
                // SaveConfig overwrites it.
                loadedConfig = new ConfigData();
            }
            finally
            {
                fileStream?.Dispose();
            }

            return loadedConfig;
        }

        public override void SaveGame(MainControl.Environment env, string serializedGame, string path)
        {
            // serializedGame is already text and is compressed to path as given.
            Debug.Log("writing to " + path);
            FileStream fileStream = null;
            try
            {
                using (fileStream = new FileStream(path, FileMode.Create, FileAccess.Write))
                using (var compressor = new GZipStream(fileStream, CompressionMode.Compress))
                using (var writer = new StreamWriter(compressor))
                {
                    writer.Write(serializedGame);
                    writer.Flush();
                }
            }
            catch (Exception e)
            {
                Debug.LogError(e.Message);
            }
            finally
            {
                fileStream?.Dispose();
            }
        }

        public override SaveData LoadGame(MainControl.Environment env, int slot, string path)
        {
            if (!File.Exists(path))
            {
                // Unlike a missing config, a missing profile is not written out; the fresh
                // SaveData carries the slot and the local creation time.
                var saveData = new SaveData {CreatedAt = DateTime.Now, slot = slot};
                return saveData;
            }

            SaveData loadedSaveData;

            FileStream fileStream = null;
            try
            {
                using (fileStream = new FileStream(path, FileMode.OpenOrCreate, FileAccess.ReadWrite))
                using (var decompressor = new GZipStream(fileStream, CompressionMode.Decompress))
                using (var streamReader = new StreamReader(decompressor))
                {
                    loadedSaveData = JsonUtility.FromJson<SaveData>(streamReader.ReadToEnd());
                    MigrateSaveData(loadedSaveData);
                }
            }
            catch (Exception e)
            {
                Debug.LogError(e.Message);
                // This is the same fresh profile as for a missing file, and the unreadable file
                // stays until a SaveGame to that path replaces it.
                loadedSaveData = new SaveData {CreatedAt = DateTime.Now, slot = slot};
            }
            finally
            {
                fileStream?.Dispose();
            }

            return loadedSaveData;
        }

        public override string SaveDataPath(MainControl.Environment env, int slot)
        {
            // Each environment gets its own file per slot; for example, slot 2 in Production gives
            // profile_2_p.dat under the persistent data path.
            switch (env)
            {
                case MainControl.Environment.Development:
                    return $"{Application.persistentDataPath}/profile_{slot}_dev.dat";
                case MainControl.Environment.Production:
                    return $"{Application.persistentDataPath}/profile_{slot}_p.dat";
                case MainControl.Environment.Playtest:
                    return $"{Application.persistentDataPath}/profile_{slot}_pt.dat";
                case MainControl.Environment.Demo:
                    return $"{Application.persistentDataPath}/profile_{slot}_demo.dat";
                default:
                    // An environment with no case here throws instead of falling back to a shared
                    // file.
                    throw new ArgumentOutOfRangeException(nameof(env), env, null);
            }
        }

        /// <summary>
        /// One config file is shared by every environment and slot.
        /// </summary>
        private static string SaveConfigPath() => $"{Application.persistentDataPath}/config.dat";
    }
}
