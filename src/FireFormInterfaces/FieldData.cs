using System;

namespace FireFormInterfaces
{
    /// <summary>
    /// One value for one field of a PDF template, named as the template names the field.
    /// </summary>
    public abstract class FieldData
    {
        public string Name { get; set; }

        public FieldData Clone()
        {
            return (FieldData)MemberwiseClone();
        }
    }

    public class FieldDataString : FieldData
    {
        public string Value { get; set; }
    }

    public class FieldDataDate : FieldData
    {
        public DateTime? Value { get; set; }
    }

    public class FieldDataDecimal : FieldData
    {
        public decimal? Value { get; set; }
    }

    public class FieldDataBool : FieldData
    {
        public bool? Value { get; set; }
    }
}
