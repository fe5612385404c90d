namespace Sage.Data.Exchange.Model
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// The shape of one resource: its name, key, properties, category and inbox location
    /// </summary>
    public class ObjectSchema
    {
        public string Name { get; set; }

        public PropertySchema Key { get; set; }

        public PropertySchema[] Properties { get; set; }

        public SecurityCategory SecurityCategory { get; set; }

        public string Domain { get; set; }

        public string Scope { get; set; }
    }

    public class PropertySchema
    {
        public PropertySchema(string name, Type type)
        {
            Name = name;
            Type = type;
        }

        public string Name { get; set; }

        public Type Type { get; }
    }

    /// <summary>
    /// A security category: its name goes into list names, its suffix into workbook names
    /// </summary>
    public class SecurityCategory
    {
        public SecurityCategory(string name, string suffix)
        {
            Name = name;
            Suffix = suffix;
        }

        public static SecurityCategory Default { get; } = new SecurityCategory("default", string.Empty);

        public string Name { get; }

        public string Suffix { get; }

        public static IEnumerable<SecurityCategory> GetDefaultCategories()
        {
            return new[] { Default };
        }
    }
}
