// Stands in for the accounting program's SDK: age brackets and the duplicate-key error.
using System;
using System.Collections.Generic;

namespace Sage.Zenvato.API.Entities
{
    public class AgeDefinition
    {
        public string Label { get; set; }

        /// <summary>The most days overdue an item in this bracket has; the last bracket takes the rest.</summary>
        public int Days { get; set; }
    }
}

namespace Sage.Zenvato.API.Entities.Collections
{
    public class AgeDefinitionCollection : List<Sage.Zenvato.API.Entities.AgeDefinition>
    {
        internal int BracketOf(int daysOverdue)
        {
            var index = FindIndex(a => daysOverdue <= a.Days);
            return index < 0 ? Count - 1 : index;
        }
    }
}

namespace Sage.Zenvato.API.Exceptions
{
    public class DuplicateKeyValueException : Exception
    {
        public DuplicateKeyValueException(string message)
            : base(message)
        {
        }
    }
}
