// Stands in for the toolkit's data binding sources (MixedReality.Toolkit.Data): the key-path store, the
// behaviour that owns a store and registers it, the provider singleton it registers in, and the
// controller base that receives commands.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using UnityEngine;

namespace MixedReality.Toolkit.Data
{
    public enum DataChangeType
    {
        Unknown,
        InitialData,
        DatumAdded,
        DatumModified,
        CollectionItemAdded,
        CollectionItemRemoved,
        CollectionReset,
        AddEntry,
        RemoveEntry,
        RemoveItem
    }

    /// <summary>What a source tells the consumers that listen to its key paths.</summary>
    public interface IDataConsumer
    {
        void NotifyDataChanged(IDataSource dataSource, string resolvedKeyPath, object value, DataChangeType dataChangeType);
        void DataChangeSetBegin(IDataSource dataSource);
        void DataChangeSetEnd(IDataSource dataSource);
    }

    public interface IDataController
    {
        void ProcessCommand(string command, object data, Dictionary<string, object> optionalParameters = null);
    }

    public interface IDataSource
    {
        string DataSourceType { get; set; }
        IDataController DataController { get; }
        object GetValue(string resolvedKeyPath);
        void SetValue(string resolvedKeyPath, object newValue, bool isAtomicChange = false);
        string ResolveKeyPath(string resolvedKeyPathPrefix, string localKeyPath);
        IEnumerable<string> GetCollectionKeyPathRange(string resolvedKeyPath, int rangeStart, int rangeCount);
        int GetCollectionCount(string resolvedKeyPath);
        void AddDataConsumerListener(string resolvedKeyPath, IDataConsumer dataConsumer);
        void RemoveDataConsumerListener(string resolvedKeyPath, IDataConsumer dataConsumer);
        void NotifyDataChanged(string resolvedKeyPath, object value, DataChangeType dataChangeType = DataChangeType.DatumModified, bool isAtomicChange = false);
        void NotifyAllChanged(DataChangeType dataChangeType = DataChangeType.DatumModified, IDataConsumer whichDataConsumer = null);
        void DataChangeSetBegin();
        void DataChangeSetEnd();
    }

    public interface IDataSourceProvider
    {
        string[] GetDataSourceTypes();
        IDataSource GetDataSource(string dataSourceType);
    }

    /// <summary>A key-path store; a path below a stored value ("a[2].Field") reaches into its items, fields and properties.</summary>
    public class DataSourceObjects : IDataSource
    {
        private const BindingFlags Members = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
        private static readonly Regex Step = new Regex(@"\[[^\]]*\]|[^.\[\]]+");

        private readonly Dictionary<string, object> _values = new Dictionary<string, object>();
        private readonly Dictionary<string, List<IDataConsumer>> _listeners = new Dictionary<string, List<IDataConsumer>>();
        private readonly List<(string keyPath, object value, DataChangeType type, IDataConsumer only)> _pending = new List<(string, object, DataChangeType, IDataConsumer)>();
        private int _changeSetDepth;

        public DataSourceObjects()
        {
            Owner = this;
        }

        /// <summary>The source named in notices and asked for values; a behaviour owning this store puts itself here.</summary>
        public IDataSource Owner { get; set; }
        public string DataSourceType { get; set; }
        public IDataController DataController { get; set; }

        public virtual object GetValue(string resolvedKeyPath)
        {
            if (resolvedKeyPath == null)
            {
                return null;
            }
            if (_values.TryGetValue(resolvedKeyPath, out object value))
            {
                return value;
            }
            // The longest stored head of the path, then the rest walked inside it.
            for (int end = LastSplit(resolvedKeyPath, resolvedKeyPath.Length); end > 0; end = LastSplit(resolvedKeyPath, end))
            {
                if (_values.TryGetValue(resolvedKeyPath.Substring(0, end), out value))
                {
                    foreach (Match step in Step.Matches(resolvedKeyPath.Substring(end)))
                    {
                        if (value == null)
                        {
                            return null;
                        }
                        value = Read(value, step.Value);
                    }
                    return value;
                }
            }
            return null;
        }

        /// <summary>Stores the value and notifies the key path's listeners, unless it equals the stored one.</summary>
        public virtual void SetValue(string resolvedKeyPath, object newValue, bool isAtomicChange = false)
        {
            if (Equals(GetValue(resolvedKeyPath), newValue))
            {
                return;
            }
            if (!WriteInside(resolvedKeyPath, newValue))
            {
                _values[resolvedKeyPath] = newValue;
            }
            NotifyDataChanged(resolvedKeyPath, newValue, DataChangeType.DatumModified, isAtomicChange);
        }

        /// <summary>"prefix.local", or local when it already starts with the prefix.</summary>
        public virtual string ResolveKeyPath(string resolvedKeyPathPrefix, string localKeyPath)
        {
            localKeyPath ??= string.Empty;
            if (string.IsNullOrEmpty(resolvedKeyPathPrefix))
            {
                return localKeyPath;
            }
            if (localKeyPath.Length == 0 || localKeyPath == resolvedKeyPathPrefix)
            {
                return resolvedKeyPathPrefix;
            }
            if (localKeyPath.StartsWith(resolvedKeyPathPrefix + ".") || localKeyPath.StartsWith(resolvedKeyPathPrefix + "["))
            {
                return localKeyPath;
            }
            return resolvedKeyPathPrefix + (localKeyPath[0] == '[' ? "" : ".") + localKeyPath;
        }

        public virtual int GetCollectionCount(string resolvedKeyPath)
        {
            return Owner.GetValue(resolvedKeyPath) switch
            {
                ICollection collection => collection.Count,
                string => 0,
                IEnumerable items => items.Cast<object>().Count(),
                _ => 0
            };
        }

        /// <summary>"path[start]", "path[start + 1]"... for the items that exist.</summary>
        public virtual IEnumerable<string> GetCollectionKeyPathRange(string resolvedKeyPath, int rangeStart, int rangeCount)
        {
            int end = (int)Math.Min((long)rangeStart + rangeCount, GetCollectionCount(resolvedKeyPath));
            var keyPaths = new List<string>();
            for (int i = Math.Max(0, rangeStart); i < end; i++)
            {
                keyPaths.Add($"{resolvedKeyPath}[{i}]");
            }
            return keyPaths;
        }

        public void AddDataConsumerListener(string resolvedKeyPath, IDataConsumer dataConsumer)
        {
            if (!_listeners.TryGetValue(resolvedKeyPath, out List<IDataConsumer> consumers))
            {
                _listeners[resolvedKeyPath] = consumers = new List<IDataConsumer>();
            }
            if (!consumers.Contains(dataConsumer))
            {
                consumers.Add(dataConsumer);
            }
        }

        public void RemoveDataConsumerListener(string resolvedKeyPath, IDataConsumer dataConsumer)
        {
            if (_listeners.TryGetValue(resolvedKeyPath, out List<IDataConsumer> consumers))
            {
                consumers.Remove(dataConsumer);
            }
        }

        public virtual void NotifyDataChanged(string resolvedKeyPath, object value, DataChangeType dataChangeType = DataChangeType.DatumModified, bool isAtomicChange = false)
        {
            if (isAtomicChange)
            {
                DataChangeSetBegin();
            }
            Notify(resolvedKeyPath, value, dataChangeType, null);
            if (isAtomicChange)
            {
                DataChangeSetEnd();
            }
        }

        /// <summary>Tells every listened key path (or only those of one consumer) its current value.</summary>
        public virtual void NotifyAllChanged(DataChangeType dataChangeType = DataChangeType.DatumModified, IDataConsumer whichDataConsumer = null)
        {
            foreach (string keyPath in _listeners.Keys.ToArray())
            {
                Notify(keyPath, Owner.GetValue(keyPath), dataChangeType, whichDataConsumer);
            }
        }

        public virtual void DataChangeSetBegin()
        {
            if (_changeSetDepth++ == 0)
            {
                foreach (IDataConsumer consumer in AllConsumers())
                {
                    consumer.DataChangeSetBegin(Owner);
                }
            }
        }

        /// <summary>Closing the outermost change set delivers the notices it held back.</summary>
        public virtual void DataChangeSetEnd()
        {
            if (_changeSetDepth == 0 || --_changeSetDepth > 0)
            {
                return;
            }
            var pending = _pending.ToArray();
            _pending.Clear();
            foreach (var notice in pending)
            {
                Deliver(notice.keyPath, notice.value, notice.type, notice.only);
            }
            foreach (IDataConsumer consumer in AllConsumers())
            {
                consumer.DataChangeSetEnd(Owner);
            }
        }

        private void Notify(string keyPath, object value, DataChangeType type, IDataConsumer only)
        {
            if (_changeSetDepth > 0)
            {
                _pending.Add((keyPath, value, type, only));
            }
            else
            {
                Deliver(keyPath, value, type, only);
            }
        }

        private void Deliver(string keyPath, object value, DataChangeType type, IDataConsumer only)
        {
            if (!_listeners.TryGetValue(keyPath, out List<IDataConsumer> consumers))
            {
                return;
            }
            foreach (IDataConsumer consumer in consumers.ToArray())
            {
                if (only == null || consumer == only)
                {
                    consumer.NotifyDataChanged(Owner, keyPath, value, type);
                }
            }
        }

        private IDataConsumer[] AllConsumers() => _listeners.Values.SelectMany(c => c).Distinct().ToArray();

        private static int LastSplit(string keyPath, int before) => before <= 1 ? -1 : keyPath.LastIndexOfAny(new[] { '.', '[' }, before - 1);

        /// <summary>Writes into the object held by a stored head of the path; false when there is none.</summary>
        private bool WriteInside(string keyPath, object value)
        {
            int end = LastSplit(keyPath, keyPath.Length);
            if (_values.ContainsKey(keyPath) || end <= 0)
            {
                return false;
            }
            object parent = GetValue(keyPath.Substring(0, end));
            string step = Step.Match(keyPath.Substring(end)).Value;
            if (parent == null || step.Length == 0)
            {
                return false;
            }
            if (step[0] == '[')
            {
                string key = step.Substring(1, step.Length - 2);
                if (parent is IList list && int.TryParse(key, out int index) && index >= 0 && index < list.Count)
                {
                    list[index] = value;
                    return true;
                }
                if (parent is IDictionary items)
                {
                    items[key] = value;
                    return true;
                }
                return false;
            }
            if (parent is IDictionary map)
            {
                map[step] = value;
                return true;
            }
            FieldInfo field = parent.GetType().GetField(step, Members);
            if (field != null)
            {
                field.SetValue(parent, value);
                return true;
            }
            PropertyInfo property = parent.GetType().GetProperty(step, Members);
            if (property != null && property.CanWrite && property.GetIndexParameters().Length == 0)
            {
                property.SetValue(parent, value);
                return true;
            }
            return false;
        }

        private static object Read(object target, string step)
        {
            if (step[0] == '[')
            {
                string key = step.Substring(1, step.Length - 2);
                if (target is IDictionary items)
                {
                    return items.Contains(key) ? items[key] : null;
                }
                if (target is IEnumerable list and not string && int.TryParse(key, out int index) && index >= 0)
                {
                    return list.Cast<object>().ElementAtOrDefault(index);
                }
                return null;
            }
            if (target is IDictionary map)
            {
                return map.Contains(step) ? map[step] : null;
            }
            FieldInfo field = target.GetType().GetField(step, Members);
            if (field != null)
            {
                return field.GetValue(target);
            }
            PropertyInfo property = target.GetType().GetProperty(step, Members);
            return property != null && property.GetIndexParameters().Length == 0 ? property.GetValue(target) : null;
        }
    }

    /// <summary>A behaviour owning a data source, registered in <see cref="DataSourceProviderSingleton"/> when it wakes.</summary>
    public class DataSourceGOBase : MonoBehaviour, IDataSource
    {
        [SerializeField]
        protected string dataSourceType = "";

        [NonSerialized]
        private IDataSource _dataSource;

        public IDataSource DataSource
        {
            get
            {
                if (_dataSource == null)
                {
                    _dataSource = AllocateDataSource();
                    _dataSource.DataSourceType = dataSourceType;
                    if (_dataSource is DataSourceObjects store)
                    {
                        store.Owner = this;
                    }
                }
                return _dataSource;
            }
        }

        public string DataSourceType { get => dataSourceType; set => dataSourceType = value; }
        public IDataController DataController { get; set; }

        public virtual IDataSource AllocateDataSource()
        {
            return new DataSourceObjects();
        }

        protected virtual void InitializeDataSource()
        {
        }

        protected virtual void Awake()
        {
            DataSourceProviderSingleton.Instance.AttachDataSource(this);
            InitializeDataSource();
        }

        protected virtual void OnDestroy()
        {
            DataSourceProviderSingleton.Instance.DetachDataSource(this);
        }

        public virtual object GetValue(string resolvedKeyPath) => DataSource.GetValue(resolvedKeyPath);
        public virtual void SetValue(string resolvedKeyPath, object newValue, bool isAtomicChange = false) => DataSource.SetValue(resolvedKeyPath, newValue, isAtomicChange);
        public virtual string ResolveKeyPath(string resolvedKeyPathPrefix, string localKeyPath) => DataSource.ResolveKeyPath(resolvedKeyPathPrefix, localKeyPath);
        public virtual IEnumerable<string> GetCollectionKeyPathRange(string resolvedKeyPath, int rangeStart, int rangeCount) => DataSource.GetCollectionKeyPathRange(resolvedKeyPath, rangeStart, rangeCount);
        public virtual int GetCollectionCount(string resolvedKeyPath) => DataSource.GetCollectionCount(resolvedKeyPath);
        public void AddDataConsumerListener(string resolvedKeyPath, IDataConsumer dataConsumer) => DataSource.AddDataConsumerListener(resolvedKeyPath, dataConsumer);
        public void RemoveDataConsumerListener(string resolvedKeyPath, IDataConsumer dataConsumer) => DataSource.RemoveDataConsumerListener(resolvedKeyPath, dataConsumer);
        public void NotifyDataChanged(string resolvedKeyPath, object value, DataChangeType dataChangeType = DataChangeType.DatumModified, bool isAtomicChange = false) => DataSource.NotifyDataChanged(resolvedKeyPath, value, dataChangeType, isAtomicChange);
        public void NotifyAllChanged(DataChangeType dataChangeType = DataChangeType.DatumModified, IDataConsumer whichDataConsumer = null) => DataSource.NotifyAllChanged(dataChangeType, whichDataConsumer);
        public void DataChangeSetBegin() => DataSource.DataChangeSetBegin();
        public void DataChangeSetEnd() => DataSource.DataChangeSetEnd();
    }

    /// <summary>The data sources of the running scene by type; a later source of a type replaces the earlier one.</summary>
    public class DataSourceProviderSingleton : IDataSourceProvider
    {
        private static DataSourceProviderSingleton _instance;
        private readonly List<IDataSource> _dataSources = new List<IDataSource>();

        private DataSourceProviderSingleton()
        {
        }

        public static bool IsInitialized => _instance != null;
        public static DataSourceProviderSingleton Instance => _instance ??= new DataSourceProviderSingleton();

        public void AttachDataSource(IDataSource dataSource)
        {
            int index = _dataSources.FindIndex(s => s.DataSourceType == dataSource.DataSourceType);
            if (index >= 0)
            {
                _dataSources[index] = dataSource;
            }
            else
            {
                _dataSources.Add(dataSource);
            }
        }

        public void DetachDataSource(IDataSource dataSource)
        {
            _dataSources.Remove(dataSource);
        }

        public string[] GetDataSourceTypes() => _dataSources.Select(s => s.DataSourceType).ToArray();

        public IDataSource GetDataSource(string dataSourceType) => _dataSources.FirstOrDefault(s => s.DataSourceType == dataSourceType);
    }

    public abstract class DataControllerGOBase : MonoBehaviour, IDataController
    {
        public abstract void ProcessCommand(string command, object data, Dictionary<string, object> optionalParameters = null);
    }
}
