/*
 * Wraps one LINQ group as an observable collection of that group's items, copied at construction,
 * and keeps the group's key as a read-only property.
 */
using System.Collections.ObjectModel;
using System.Linq;

namespace elvotor
{
    public class Grouping<K, T> : ObservableCollection<T>
    {
        public Grouping(IGrouping<K, T> group) : base(group)
        {
            this._key = group.Key;
        }

        private readonly K _key;

        public K Key
        {
            get { return _key; }
        }
    }
}
