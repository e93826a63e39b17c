// Stand-in for the vendor's Obnevio.ComponentModel library: field types and rights, keyed data stores,
// selection-focus interfaces and generic event arguments.
using System;
using System.Collections.Generic;

namespace Obnevio.ComponentModel
{
    /// <summary>
    /// Field types; persisted by name.
    /// </summary>
    public enum FieldType
    {
        String = 0,
        Integer,
        Long,
        Double,
        Date,
        Time,
        DateTime,
        List,
        Blob,
        BinaryData,
        AliasedText,
        MaskedText,
        Text,
        Money,
        Short,
        LongInteger,
        YesNo,
        Link,
        OleObject,
        SingleLineAlphaNumeric,
        SingleLineAlphaNumericWithList,
    }

    /// <summary>
    /// Rights on a field; persisted with ToString and Enum.Parse.
    /// </summary>
    [Flags]
    public enum FieldSecurity
    {
        None = 0,
        Read = 0x1,
        Write = 0x2,
        Edit = 0x4,
        Creatable = 0x20,
        Visible = 0x40,
        Editable = 0x80,
        MaintenanceRequired = 0x100,
        UserRequired = 0x200,
        DocumentManagerRequired = 0x400,
    }

    /// <summary>
    /// One problem found while validating a field value.
    /// </summary>
    [Serializable]
    public class FieldValidationError
    {
    }

    /// <summary>
    /// A keyed cache identified by its Id.
    /// </summary>
    public interface IDataStore
    {
        string Id { get; }

        object this[string key] { get; set; }

        bool ContainsData(string key);

        /// <summary>
        /// Returns default(T) when the key is absent.
        /// </summary>
        T GetData<T>(string key);

        /// <summary>
        /// True when the key is present and its value (possibly null) is a T.
        /// </summary>
        bool TryGetData<T>(string key, out T value);

        void SetData(string key, object value);

        void Clear();
    }

    /// <summary>
    /// A thread-safe in-memory data store.
    /// </summary>
    public class GenericDataStore : IDataStore
    {
        private readonly string id;
        private readonly Dictionary<string, object> data = new Dictionary<string, object>();

        public GenericDataStore(string id)
        {
            if (id == null)
                throw new ArgumentNullException("id");
            this.id = id;
        }

        public string Id
        {
            get { return this.id; }
        }

        public object this[string key]
        {
            get { return this.GetData<object>(key); }
            set { this.SetData(key, value); }
        }

        public bool ContainsData(string key)
        {
            lock (this.data)
            {
                return this.data.ContainsKey(key);
            }
        }

        public T GetData<T>(string key)
        {
            T value;
            return this.TryGetData(key, out value) ? value : default(T);
        }

        public bool TryGetData<T>(string key, out T value)
        {
            object stored;
            lock (this.data)
            {
                if (!this.data.TryGetValue(key, out stored))
                {
                    value = default(T);
                    return false;
                }
            }
            if (stored == null && default(T) == null)
            {
                value = default(T);
                return true;
            }
            if (stored is T)
            {
                value = (T)stored;
                return true;
            }
            value = default(T);
            return false;
        }

        public void SetData(string key, object value)
        {
            lock (this.data)
            {
                this.data[key] = value;
            }
        }

        public void Clear()
        {
            lock (this.data)
            {
                this.data.Clear();
            }
        }
    }

    /// <summary>
    /// Implemented by a property grid that hosts edit controls.
    /// </summary>
    public interface IPropertySelector
    {
        void SelectNextProperty();
    }

    /// <summary>
    /// Implemented by controls that put the focus on a child themselves instead of Focus().
    /// </summary>
    public interface ICustomSelectionFocus
    {
        void SetSelectionFocus(bool fromBack);
    }

    public class EventArgs<T> : EventArgs
    {
        private readonly T value;

        public EventArgs(T value)
        {
            this.value = value;
        }

        public T Value
        {
            get { return this.value; }
        }
    }

    public class HandledEventArgs<T> : EventArgs<T>
    {
        private bool handled;

        public HandledEventArgs(T value)
            : base(value)
        {
        }

        public bool Handled
        {
            get { return this.handled; }
            set { this.handled = value; }
        }
    }
}
