// Stands in for the accounting program's SDK: references to entities and to transaction lines.
// In the data files a reference is written as the referenced key, a Guid string.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace Sage.Zenvato.API
{
    public class EntityReference
    {
        public Guid Guid { get; set; }

        public static EntityReference<T> Create<T>(Guid guid)
        {
            return new EntityReference<T> { Guid = guid };
        }

        public static bool operator ==(EntityReference left, EntityReference right)
        {
            return ReferenceEquals(left, right) || (!(left is null) && !(right is null) && left.Guid == right.Guid);
        }

        public static bool operator !=(EntityReference left, EntityReference right)
        {
            return !(left == right);
        }

        public override bool Equals(object obj)
        {
            return obj is EntityReference other && other.Guid == Guid;
        }

        public override int GetHashCode()
        {
            return Guid.GetHashCode();
        }
    }

    public class EntityReference<T> : EntityReference
    {
    }

    /// <summary>A reference to a sales or a purchase invoice of the open company.</summary>
    public class InvoiceReference : EntityReference
    {
        public Type SpecializedType
        {
            get { return new[] { typeof(SalesInvoice), typeof(PurchaseInvoice) }.FirstOrDefault(t => Company.Current.Find(t, Guid) != null); }
        }
    }

    /// <summary>A reference to a line of a transaction of type T.</summary>
    public class LineReference<T> : EntityReference where T : Transaction
    {
        public TransactionLine Load(Company company)
        {
            return company.Query(typeof(T), null).Cast<Transaction>().SelectMany(t => t.AllLines()).FirstOrDefault(l => l.Key == this)
                ?? throw new KeyNotFoundException(typeof(T).Name + " line " + Guid + " not found.");
        }
    }

    internal class EntityReferenceConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return typeof(EntityReference).IsAssignableFrom(objectType);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            var reference = (EntityReference)Activator.CreateInstance(objectType);
            if (reader.TokenType != JsonToken.Null)
            {
                reference.Guid = Guid.Parse(reader.Value.ToString());
            }
            return reference;
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            writer.WriteValue(((EntityReference)value).Guid.ToString());
        }
    }
}
