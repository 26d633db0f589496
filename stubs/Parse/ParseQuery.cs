// Stand-in of the Parse SDK's ParseQuery: constraints, order, skip, limit and key selection evaluated over the stored objects.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Parse
{
    public class ParseQuery<T> where T : ParseObject
    {
        readonly string className;
        readonly List<Func<Dictionary<string, object>, bool>> constraints = new List<Func<Dictionary<string, object>, bool>>();
        string orderBy;
        int? skip;
        int? limit;
        HashSet<string> selectedKeys;

        internal ParseQuery(string className)
        {
            this.className = className;
        }

        ParseQuery<T> With(Action<ParseQuery<T>> change)
        {
            var copy = new ParseQuery<T>(className)
            {
                orderBy = orderBy,
                skip = skip,
                limit = limit,
                selectedKeys = selectedKeys == null ? null : new HashSet<string>(selectedKeys)
            };
            copy.constraints.AddRange(constraints);
            change(copy);
            return copy;
        }

        ParseQuery<T> Where(Func<Dictionary<string, object>, bool> constraint) => With(q => q.constraints.Add(constraint));

        // An array field equals a value when it holds that value.
        public ParseQuery<T> WhereEqualTo(string key, object value) =>
            Where(row => row.TryGetValue(key, out var field) && (field is List<object> list ? list.Any(x => Same(x, value)) : Same(field, value)));

        // A string field that holds the given text.
        public ParseQuery<T> WhereContains(string key, string substring) =>
            Where(row => row.TryGetValue(key, out var field) && field is string s && s.Contains(substring));

        // Objects whose field is none of the values; a missing field is none of them.
        public ParseQuery<T> WhereNotContainedIn<TIn>(string key, IEnumerable<TIn> values)
        {
            var excluded = values.Cast<object>().ToList();
            return Where(row => !row.TryGetValue(key, out var field) || !excluded.Any(x => Same(field, x)));
        }

        public ParseQuery<T> WhereExists(string key) => Where(row => row.ContainsKey(key));

        public ParseQuery<T> OrderBy(string key) => With(q => q.orderBy = key);

        public ParseQuery<T> Skip(int count) => With(q => q.skip = count);

        public ParseQuery<T> Limit(int count) => With(q => q.limit = count);

        public ParseQuery<T> Select(string key) => With(q => (q.selectedKeys = q.selectedKeys ?? new HashSet<string>()).Add(key));

        public Task<IEnumerable<T>> FindAsync()
        {
            var rows = Matching();

            if (orderBy != null)
                rows = rows.OrderBy(row => row.TryGetValue(orderBy, out var v) ? v : null, ValueOrder.Instance);

            // A server answers at most 100 objects when no limit is given.
            rows = rows.Skip(skip ?? 0).Take(limit ?? 100);

            var results = rows.Select(row => (T)new ParseObject(selectedKeys == null
                ? row
                : row.Where(p => p.Key == "objectId" || selectedKeys.Contains(p.Key)).ToDictionary(p => p.Key, p => p.Value))).ToList();

            return Task.FromResult<IEnumerable<T>>(results);
        }

        // The number of objects that meet the constraints, whatever the skip and limit.
        public Task<int> CountAsync() => Task.FromResult(Matching().Count());

        IEnumerable<Dictionary<string, object>> Matching() => ParseStore.Rows(className).Where(row => constraints.All(c => c(row)));

        static bool Same(object field, object value)
        {
            if (IsNumber(field) && IsNumber(value))
                return Convert.ToDouble(field) == Convert.ToDouble(value);
            return Equals(field, value);
        }

        static bool IsNumber(object value) =>
            value is long || value is int || value is double || value is float || value is decimal || value is short || value is byte;

        // Missing and null first, then numbers, then strings (ordinal), then anything else by its text.
        class ValueOrder : IComparer<object>
        {
            public static readonly ValueOrder Instance = new ValueOrder();

            public int Compare(object x, object y)
            {
                var rank = Rank(x).CompareTo(Rank(y));
                if (rank != 0)
                    return rank;
                switch (Rank(x))
                {
                    case 0: return 0;
                    case 1: return Convert.ToDouble(x).CompareTo(Convert.ToDouble(y));
                    case 2: return string.CompareOrdinal((string)x, (string)y);
                    default: return string.CompareOrdinal(Convert.ToString(x), Convert.ToString(y));
                }
            }

            static int Rank(object value) => value == null ? 0 : IsNumber(value) ? 1 : value is string ? 2 : 3;
        }
    }
}
