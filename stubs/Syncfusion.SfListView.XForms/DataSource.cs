// Stand-in of Syncfusion's DataSource: groups a list view's items by the key of its group descriptor.
using System;
using System.Collections;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Reflection;
using Syncfusion.DataSource.Events;

namespace Syncfusion.DataSource
{
    public class GroupDescriptor
    {
        public string PropertyName { get; set; }

        /// <summary>
        /// Gives an item's group key; without it the key is the item's PropertyName property.
        /// </summary>
        public Func<object, object> KeySelector { get; set; }

        internal object KeyOf(object item)
        {
            if (KeySelector != null)
                return KeySelector(item);
            return item?.GetType().GetRuntimeProperty(PropertyName)?.GetValue(item);
        }
    }

    /// <summary>
    /// One group: its key and its items, in the order they came.
    /// </summary>
    public class GroupResult : ObservableCollection<object>
    {
        public GroupResult(object key)
        {
            Key = key;
        }

        public object Key { get; }
    }

    /// <summary>
    /// Groups the source items by the first group descriptor, groups in the order their first item came.
    /// Items appended to the source join their groups; any other change of the source or the descriptors regroups.
    /// </summary>
    public class DataSource
    {
        IEnumerable _source;

        public DataSource()
        {
            GroupDescriptors.CollectionChanged += (s, e) => Regroup();
        }

        public ObservableCollection<GroupDescriptor> GroupDescriptors { get; } = new ObservableCollection<GroupDescriptor>();

        internal ObservableCollection<GroupResult> Groups { get; } = new ObservableCollection<GroupResult>();

        internal bool IsGrouped => GroupDescriptors.Count > 0;

        internal event EventHandler<GroupingChangedEventArgs> GroupingChanged;

        internal IEnumerable Source
        {
            get { return _source; }
            set
            {
                if (_source is INotifyCollectionChanged oldNotify)
                    oldNotify.CollectionChanged -= Source_CollectionChanged;
                _source = value;
                if (_source is INotifyCollectionChanged newNotify)
                    newNotify.CollectionChanged += Source_CollectionChanged;
                Regroup();
            }
        }

        void Source_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (!IsGrouped)
                return;
            if (e.Action == NotifyCollectionChangedAction.Add && e.NewItems != null && e.NewStartingIndex + e.NewItems.Count == _source.Cast<object>().Count())
            {
                foreach (var item in e.NewItems)
                    AddToGroup(item);
            }
            else
            {
                Regroup();
            }
        }

        void Regroup()
        {
            Groups.Clear();
            if (IsGrouped && _source != null)
            {
                foreach (var item in _source.Cast<object>().ToList())
                    AddToGroup(item);
            }
            GroupingChanged?.Invoke(this, new GroupingChangedEventArgs(IsGrouped));
        }

        void AddToGroup(object item)
        {
            var key = GroupDescriptors[0].KeyOf(item);
            var group = Groups.FirstOrDefault(g => Equals(g.Key, key));
            if (group == null)
            {
                group = new GroupResult(key);
                Groups.Add(group);
            }
            group.Add(item);
        }
    }
}

namespace Syncfusion.DataSource.Events
{
    /// <summary>
    /// Tells the list view whether it now shows groups.
    /// </summary>
    class GroupingChangedEventArgs : EventArgs
    {
        public GroupingChangedEventArgs(bool isGrouped)
        {
            IsGrouped = isGrouped;
        }

        public bool IsGrouped { get; }
    }
}
