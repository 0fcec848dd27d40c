using Newtonsoft.Json;

namespace GarroTra.Utilities
{
    public static class JsonHelper
    {
        public static T Deserialize<T>(string json) => JsonConvert.DeserializeObject<T>(json);

        public static string Serialize(object value, bool indented = false) =>
            JsonConvert.SerializeObject(value, indented ? Formatting.Indented : Formatting.None);
    }
}
