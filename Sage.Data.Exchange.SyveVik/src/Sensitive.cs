/*
 * Empty marker attribute, allowed only on properties, that flags them as sensitive.
 */
using System;

namespace Sage.Data.Exchange.SyveVik
{
    [AttributeUsage(AttributeTargets.Property)]
    public class Sensitive : Attribute
    {
        public Sensitive()
        {
        }
    }
}
