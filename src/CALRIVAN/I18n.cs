/*
 * Holds the current language code and its translation tree. LoadData reads "<lang>.yml" from the
 * i18n folder under the Addressables data path, deserializes it into a new Translation and
 * replaces the old one. YAML keys with no matching property are ignored.
 */
using System.IO;
using YamlDotNet.Serialization;

namespace CALRIVAN
{
    public static class I18n
    {
        public static string language = "en";
        public static Translation translation = new Translation();

        public static void LoadData(string lang)
        {
            language = lang;
            var yaml = File.ReadAllText(Path.Combine(UnityEngine.AddressableAssets.Addressables.DataPath, "i18n", lang + ".yml"));
            translation = new DeserializerBuilder().IgnoreUnmatchedProperties().Build().Deserialize<Translation>(yaml);
        }
    }
}
