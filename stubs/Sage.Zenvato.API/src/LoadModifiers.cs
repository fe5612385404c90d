// Stands in for the accounting program's SDK: the filters and sorts a list is loaded with. A
// property path is "<EntityType>.<Property>[.<Property>...]", evaluated on each entity by reflection.
using System;
using System.Collections.Generic;

namespace Sage.Zenvato.API.Collections.Generic
{
    public class LoadModifiers
    {
        private LoadModifiers()
        {
        }

        public FilterExpression Filters { get; set; }

        public List<SortExpression> Sorts { get; } = new List<SortExpression>();

        public static LoadModifiers Create()
        {
            return new LoadModifiers();
        }
    }

    public class SortExpression
    {
        private SortExpression(string path)
        {
            Path = path;
        }

        internal string Path { get; }

        public static SortExpression OrderByAscending(string propertyPath)
        {
            return new SortExpression(propertyPath);
        }
    }

    public class FilterExpression
    {
        private readonly Func<object, object> evaluate;

        private FilterExpression(Func<object, object> evaluate)
        {
            this.evaluate = evaluate;
        }

        public static FilterExpression Property(string propertyPath)
        {
            return new FilterExpression(e => ValueOf(e, propertyPath));
        }

        public static FilterExpression Constant(object value)
        {
            return new FilterExpression(e => value);
        }

        public static FilterExpression Equal(FilterExpression left, FilterExpression right)
        {
            return Compare(left, right, c => c == 0);
        }

        public static FilterExpression NotEqual(FilterExpression left, FilterExpression right)
        {
            return Compare(left, right, c => c != 0);
        }

        public static FilterExpression GreaterThan(FilterExpression left, FilterExpression right)
        {
            return Compare(left, right, c => c > 0);
        }

        public static FilterExpression GreaterThanOrEqual(FilterExpression left, FilterExpression right)
        {
            return Compare(left, right, c => c >= 0);
        }

        public static FilterExpression LessThanOrEqual(FilterExpression left, FilterExpression right)
        {
            return Compare(left, right, c => c <= 0);
        }

        public static FilterExpression AndAlso(FilterExpression left, FilterExpression right)
        {
            return new FilterExpression(e => left.Matches(e) && right.Matches(e));
        }

        internal bool Matches(object entity)
        {
            return (bool)evaluate(entity);
        }

        internal static object ValueOf(object entity, string path)
        {
            var names = path.Split('.');
            object value = entity;
            for (var i = names[0] == entity.GetType().Name ? 1 : 0; i < names.Length && value != null; i++)
            {
                var property = value.GetType().GetProperty(names[i]) ?? throw new ArgumentException("Unknown property path " + path);
                value = property.GetValue(value);
            }
            return value;
        }

        private static FilterExpression Compare(FilterExpression left, FilterExpression right, Func<int, bool> test)
        {
            return new FilterExpression(e => test(ValueComparer.Instance.Compare(left.evaluate(e), right.evaluate(e))));
        }
    }

    /// <summary>Orders nulls first, enums by value and all numbers as decimals.</summary>
    internal class ValueComparer : IComparer<object>
    {
        internal static readonly ValueComparer Instance = new ValueComparer();

        public int Compare(object x, object y)
        {
            if (x == null || y == null)
            {
                return (x == null ? 0 : 1) - (y == null ? 0 : 1);
            }
            if (x is Enum || y is Enum)
            {
                return Convert.ToInt64(x).CompareTo(Convert.ToInt64(y));
            }
            if (IsNumber(x) && IsNumber(y))
            {
                return Convert.ToDecimal(x).CompareTo(Convert.ToDecimal(y));
            }
            return Comparer<object>.Default.Compare(x, y);
        }

        private static bool IsNumber(object value)
        {
            var code = Type.GetTypeCode(value.GetType());
            return code >= TypeCode.SByte && code <= TypeCode.Decimal;
        }
    }
}
