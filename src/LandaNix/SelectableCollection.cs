/*
 * Keeps one or more tri-state "select all" flags on a collection in step with boolean flags on its
 * items, using reflection driven by name arrays that a subclass passes in. The three arrays are
 * parallel: index i pairs an item property name, the subclass's public select-all property name,
 * and the field that stores that flag's bool? value. Adding, removing or resetting items hooks or
 * unhooks each item's PropertyChanged and recomputes every flag from the items. A change to an
 * item flag recomputes only its own select-all flag. Setting a select-all property pushes its
 * value down to all items, and a guard field keeps that push-down from triggering a recompute for
 * each item it touches.
 */
namespace LandaNix
{
    using System;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Reflection;

    public abstract class SelectableCollection<T> : ObservableCollection<T> where T : ViewModelBase
    {
        /// <summary>
        /// Names of boolean properties on T. They are looked up on T and its base types and unboxed
        /// as bool, so each must exist and be a bool.
        /// </summary>
        string[] _properties;
        string[] _isSelectedAllProperties;
        /// <summary>
        /// Names of fields on the concrete subclass that hold each flag's value. They are read back
        /// as bool? and written with true, false or null.
        /// </summary>
        string[] _isSelectedAllFields;

        /// <summary>
        /// The arrays are indexed together, so they need the same length; OnCollectionChanged loops
        /// over the length of the select-all property array.
        /// </summary>
        public SelectableCollection(string[] properties, string[] isSelectedAllProperties, string[] isSelectedAllFields)
        {
            _properties = properties;
            _isSelectedAllProperties = isSelectedAllProperties;
            _isSelectedAllFields = isSelectedAllFields;
        }

        /// <summary>
        /// Raised for every property change on every hooked item, not only the listed ones, with
        /// the item as sender.
        /// </summary>
        public event SelectionChangedEventHandler SelectionChanged;
        public delegate void SelectionChangedEventHandler(object sender, EventArgs e);

        /// <summary>
        /// Forwards the change first. Unless it came from a push-down loop, it then recomputes the
        /// one flag whose item property matches e.PropertyName. Names that are not listed give
        /// IndexOf -1 and are ignored.
        /// </summary>
        void SelectableCollectionItem_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (SelectionChanged != null)
            {
                SelectionChanged(sender, e);
            }

            if (_itemPropertyChangedFromInternal == false)
            {
                int index = Array.IndexOf(_properties, e.PropertyName);
                if (index > -1)
                {
                    NotifyIsSelectedAllPropertyChangedInternal(index);
                }
            }
        }

        /// <summary>
        /// Pushes a flag's stored value down to the items. With true and 3 items, all three become
        /// true and the flag stays true. With true and no items, the flag is stored as false. With
        /// false or null, every item is set false and the flag is stored as false, so an
        /// indeterminate value never survives being set from outside. The property's change
        /// notification is raised last.
        /// </summary>
        protected void NotifyIsSelectedAllPropertyChanged(int index)
        {
            var host = this.GetType();
            var hostBase = typeof(SelectableCollection<T>);
            var itemPropName = _properties[index];
            var isSelectedAllFieldName = _isSelectedAllFields[index];
            var isSelectedAllPropName = _isSelectedAllProperties[index];
            // T is read from the base type's generic argument, and the search climbs T's base
            // types; if no property matches, GetPropInfo returns null.
            var itemPropInfo = GetPropInfo(hostBase.GetGenericArguments()[0], itemPropName);
            var isSelectedAllFieldInfo = GetFieldInfo(host, isSelectedAllFieldName);

            var isSelectedAll = (bool?)isSelectedAllFieldInfo.GetValue(this);
            if (isSelectedAll == true)
            {
                if (this.Items.Count == 0)
                {
                    isSelectedAllFieldInfo.SetValue(this, false);
                }
                else
                {
                    // While the guard is set, item handlers still raise SelectionChanged but skip
                    // recomputing, so the flag is not recalculated once per item mid-loop.
                    _itemPropertyChangedFromInternal = true;
                    foreach (T item in this.Items)
                    {
                        itemPropInfo.SetValue(item, true, null);
                    }
                    _itemPropertyChangedFromInternal = false;
                }
            }
            else
            {
                _itemPropertyChangedFromInternal = true;
                foreach (T item in this.Items)
                {
                    itemPropInfo.SetValue(item, false, null);
                }
                _itemPropertyChangedFromInternal = false;

                isSelectedAllFieldInfo.SetValue(this, false);
            }

            OnPropertyChanged(isSelectedAllPropName);
        }

        /// <summary>
        /// True only while a push-down loop writes item properties; it is a plain flag with no
        /// nesting count.
        /// </summary>
        bool _itemPropertyChangedFromInternal;
        /// <summary>
        /// Recomputes a flag from the items. If no item is true, the flag is false, which includes
        /// an empty collection. If every item is true, it is true. A mix gives null. Example: items
        /// [true, false, true] set both hasTrue and hasFalse, so the field becomes null.
        /// </summary>
        void NotifyIsSelectedAllPropertyChangedInternal(int index)
        {
            var host = this.GetType();
            var hostBase = typeof(SelectableCollection<T>);
            var itemPropName = _properties[index];
            var isSelectedAllFieldName = _isSelectedAllFields[index];
            var isSelectedAllPropName = _isSelectedAllProperties[index];
            var itemPropInfo = GetPropInfo(hostBase.GetGenericArguments()[0], itemPropName);
            var isSelectedAllFieldInfo = GetFieldInfo(host, isSelectedAllFieldName);

            bool hasTrue = false;
            bool hasFalse = false;
            foreach (T item in this.Items)
            {
                if ((bool)itemPropInfo.GetValue(item, null))
                {
                    hasTrue = true;
                }
                else
                {
                    hasFalse = true;
                }
            }

            if (hasTrue == false)
            {
                isSelectedAllFieldInfo.SetValue(this, false);
            }
            else if (hasFalse == false)
            {
                isSelectedAllFieldInfo.SetValue(this, true);
            }
            else
            {
                isSelectedAllFieldInfo.SetValue(this, null);
            }

            OnPropertyChanged(isSelectedAllPropName);
        }

        /// <summary>
        /// Walks from the given type up to, but not including, object and returns the first
        /// matching property, or null if none matches.
        /// </summary>
        PropertyInfo GetPropInfo(Type type, string propertyName)
        {
            const BindingFlags FLAGS = BindingFlags.Instance
                                     | BindingFlags.NonPublic
                                     | BindingFlags.Public
                                     | BindingFlags.GetProperty
                                     | BindingFlags.SetProperty;
            while (type != typeof(object))
            {
                var pi = type.GetProperty(propertyName, FLAGS);
                if (pi != null)
                {
                    return pi;
                }
                type = type.BaseType;
            }
            return null;
        }

        /// <summary>
        /// Walks base types because GetField on a derived type does not return private fields
        /// declared on its bases; returns null if nothing matches.
        /// </summary>
        FieldInfo GetFieldInfo(Type type, string fieldName)
        {
            const BindingFlags FLAGS = BindingFlags.Instance
                                     | BindingFlags.NonPublic
                                     | BindingFlags.Public
                                     | BindingFlags.GetProperty
                                     | BindingFlags.SetProperty;
            while (type != typeof(object))
            {
                var fi = type.GetField(fieldName, FLAGS);
                if (fi != null)
                {
                    return fi;
                }
                type = type.BaseType;
            }
            return null;
        }

        /// <summary>
        /// A Reset counts as a change, so flags are recomputed after Clear; with no items left,
        /// every flag becomes false.
        /// </summary>
        protected override void OnCollectionChanged(System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            base.OnCollectionChanged(e);
            INotifyPropertyChanged obj = null;
            bool changed = false;
            if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Reset)
            {
                changed = true;
            }
            if (e.OldItems != null)
            {
                foreach (object item in e.OldItems)
                {
                    obj = item as INotifyPropertyChanged;
                    if (obj != null)
                    {
                        obj.PropertyChanged -= SelectableCollectionItem_PropertyChanged;
                        changed = true;
                    }
                }
            }

            if (e.NewItems != null)
            {
                foreach (object item in e.NewItems)
                {
                    obj = item as INotifyPropertyChanged;
                    if (obj != null)
                    {
                        obj.PropertyChanged += SelectableCollectionItem_PropertyChanged;
                        changed = true;
                    }
                }
            }

            // Recomputes every flag, and each recompute raises its own property change
            // notification.
            if (changed)
            {
                for (int i = 0; i < _isSelectedAllProperties.Length; i++)
                {
                    NotifyIsSelectedAllPropertyChangedInternal(i);
                }
            }
        }

        /// <summary>
        /// Routes through ObservableCollection's protected overload, so the notification goes out
        /// on the collection's own PropertyChanged.
        /// </summary>
        private void OnPropertyChanged(string propertyName)
        {
            this.OnPropertyChanged(new PropertyChangedEventArgs(propertyName));
        }
    }

    /// <summary>
    /// Binds a single flag: the items' IsSelected is tied to IsSelectedAll, which is stored in
    /// _isSelectedAll.
    /// </summary>
    public class SingleSelectableCollection<T> : SelectableCollection<T> where T : ViewModelBase
    {
        /// <summary>
        /// Starts as false, which matches what a recompute gives for an empty collection.
        /// </summary>
        bool? _isSelectedAll = false;
        public SingleSelectableCollection()
            : base(new string[] { "IsSelected" },
                   new string[] { "IsSelectedAll" },
                   new string[] { "_isSelectedAll" })
        {
        }

        public bool? IsSelectedAll
        {
            get { return _isSelectedAll; }
            // The setter stores the value before pushing it down, and the push-down may then
            // overwrite it: null becomes false, and true on an empty collection becomes false.
            set
            {
                _isSelectedAll = value;
                NotifyIsSelectedAllPropertyChanged(0);
            }
        }
    }
}
