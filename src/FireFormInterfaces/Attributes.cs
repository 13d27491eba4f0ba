using System;

namespace FireFormInterfaces
{
    /// <summary>
    /// The form a class serves, e.g. "1099-B"; a host matches records, database classes and
    /// layouts by it.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class FormTypeAttribute : Attribute
    {
        public FormTypeAttribute(string formType)
        {
            FormType = formType;
        }

        public string FormType { get; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class FormYearAttribute : Attribute
    {
        public FormYearAttribute(int year)
        {
            Year = year;
        }

        public int Year { get; }
    }

    /// <summary>
    /// Marks a print layout and names the file of the template it fills.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class PrintAttribute : Attribute
    {
        public PrintAttribute(string fileName)
        {
            FileName = fileName;
        }

        public string FileName { get; }
    }

    /// <summary>
    /// Marks a record class.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class DataObjectAttribute : Attribute
    {
    }

    /// <summary>
    /// Marks a class that stores records (an IDatabaseOperations).
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class DataOperationsAttribute : Attribute
    {
    }

    /// <summary>
    /// Names, on a record class, the class that stores it.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class DataOperationClassAttribute : Attribute
    {
        public DataOperationClassAttribute(Type type)
        {
            Type = type;
        }

        public Type Type { get; }
    }
}
