/*
 * Lists eight value types, String through Int64, for EdmType values.
 */
using System;

namespace RalraTia.Model
{
    /// <summary>
    /// EDM type.
    /// </summary>
    public enum EdmType
    {
        String,
        Binary,
        Boolean,
        DateTime,
        Double,
        Guid,
        Int32,
        Int64
    }

}
