/*
 * Marks properties that EntityDictionaryPropertyConverter reads and writes.
 */
using System;

namespace RalraTia.Model
{
    [AttributeUsage(AttributeTargets.Property)]
    public class EntityDictionaryConverterAttribute : Attribute
    {
    }
}
