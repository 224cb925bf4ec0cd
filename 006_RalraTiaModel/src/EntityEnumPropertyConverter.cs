/*
 * Stores enum-valued properties marked with EntityEnumPropertyConverterAttribute as their names in
 * an EntityProperty dictionary and parses them back, finding them by reflection over the entity's
 * runtime type.
 */
using RalraTia.Model.Enums;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Microsoft.Azure.Cosmos.Table;

namespace RalraTia.Model
{
    [AttributeUsage(AttributeTargets.Property)]
    public class EntityEnumPropertyConverterAttribute : Attribute
    {
    }

    public class EntityEnumPropertyConverter
    {

        public static void Serialize<TEntity>(TEntity entity, IDictionary<string, EntityProperty> results)
        {
            // Writes the enum name, so AlertLevel.None becomes "None"; a null value is stored as
            // null, and a name already present in results makes Add throw.
            entity
                .GetType()
                .GetProperties()
                .Where(x => x.GetCustomAttributes(typeof(EntityEnumPropertyConverterAttribute), false).Count() > 0)
                .ToList()
                .ForEach(x => results.Add(
                    x.Name,
                    new EntityProperty( x.GetValue(entity) != null ? x.GetValue(entity).ToString() : null)));

        }

        public static void Deserialize<TEntity>(TEntity entity, IDictionary<string, EntityProperty> properties)
        {
            // Parsing is by name and case-sensitive; a missing key throws, and a stored null makes
            // Enum.Parse throw.
            entity
                .GetType()
                .GetProperties()
                .Where(x => x.GetCustomAttributes(typeof(EntityEnumPropertyConverterAttribute), false).Count() > 0)
                .ToList()
                .ForEach(x => x.SetValue(entity, System.Enum.Parse(x.PropertyType, properties[x.Name].StringValue)));
        }


    }
}
