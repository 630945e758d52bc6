// Stand-in for Nexus, the owner's shared helper library (Nexus.Helpers, Nexus.Models,
// Nexus.Models.Settings), which no package registry serves. Only the members this API calls.
using System.Text.Json;

namespace Nexus.Helpers
{
    public static class HelperMethods
    {
        private static readonly JsonSerializerOptions _options = new JsonSerializerOptions(JsonSerializerDefaults.Web);

        /// <summary>
        /// Copies the readable members of source onto a new T, matching by name; null gives default.
        /// </summary>
        public static T ConvertTo<T>(object source)
        {
            if (source == null)
                return default;
            var target = Activator.CreateInstance<T>();
            foreach (var from in source.GetType().GetProperties().Where(p => p.CanRead))
            {
                var to = typeof(T).GetProperty(from.Name);
                if (to == null || !to.CanWrite)
                    continue;
                var value = from.GetValue(source);
                var type = Nullable.GetUnderlyingType(to.PropertyType) ?? to.PropertyType;
                if (value == null || type.IsInstanceOfType(value))
                    to.SetValue(target, value);
                else if (value is IConvertible)
                    to.SetValue(target, Convert.ChangeType(value, type));
            }
            return target;
        }

        /// <summary>
        /// Reads names case-insensitively; numbersFromString also takes numbers written as strings,
        /// allowTrailingCommas takes a comma after the last member.
        /// </summary>
        public static T DeserializeWithSystemText<T>(this string json, bool numbersFromString = false, bool allowTrailingCommas = false)
        {
            var options = new JsonSerializerOptions(_options) { AllowTrailingCommas = allowTrailingCommas };
            if (!numbersFromString)
                options.NumberHandling = System.Text.Json.Serialization.JsonNumberHandling.Strict;
            return JsonSerializer.Deserialize<T>(json, options);
        }

        public static string SerializeWithSystemText<T>(this T value)
        {
            return JsonSerializer.Serialize(value, _options);
        }

        public static bool EqualsCheck(string a, string b)
        {
            return string.Equals(a, b, StringComparison.OrdinalIgnoreCase);
        }
    }
}

namespace Nexus.Models
{
    public class ResponseModel<T>
    {
        public bool Status { get; set; }
        public string Message { get; set; }
        public T Data { get; set; }
    }
}

namespace Nexus.Models.Settings
{
    public class AppSettings
    {
        public string LoggingPath { get; set; }
        public string SampleDataPath { get; set; }
    }
}
