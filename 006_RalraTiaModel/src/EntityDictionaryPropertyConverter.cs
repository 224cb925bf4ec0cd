/*
 * Copies properties marked with EntityDictionaryConverterAttribute between an entity and a
 * dictionary of EntityProperty values, finding them by reflection over the entity's runtime type.
 */
using RalraTia.Model.Enums;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Microsoft.Azure.Cosmos.Table;
using Newtonsoft.Json;

namespace RalraTia.Model
{
    public class EntityDictionaryPropertyConverter
    {
        public static void Serialize<TEntity>(TEntity entity, IDictionary<string, EntityProperty> results)
        {

            // Adds one key per marked property name; Add throws if the dictionary already holds
            // that name, so pass a dictionary without these keys.
            entity
                .GetType()
                .GetProperties()
                .Where(x => x.GetCustomAttributes(typeof(EntityDictionaryConverterAttribute), false).Count() > 0)
                .ToList()
                .ForEach(x => results.Add(x.Name, new EntityProperty(ConvertToString(x.GetValue(entity)))));
        }

        private static string ConvertToString(object input)
        {
            return JsonConvert.SerializeObject(input);

        }

        public static void Deserialize<TEntity>(TEntity entity, IDictionary<string, EntityProperty> properties)
        {
            // Each marked property needs an entry under its own name or the indexer throws, and
            // its text is read back as JSON of the property's type.
            entity
                .GetType()
                .GetProperties()
                .Where(x => x.GetCustomAttributes(typeof(EntityDictionaryConverterAttribute), false).Count() > 0)
                .ToList()
                .ForEach(x => x.SetValue(entity, JsonConvert.DeserializeObject(properties[x.Name].StringValue, x.PropertyType)));
        }

        private static void ConvertToDictionary(object target, string input)
        {
        }
    }
}
