// Stands in for the toolkit's data binding consumers (MixedReality.Toolkit.Data): the consumer base that
// finds its sources and listens to key paths, the text consumer that fills "{{ Var }}" templates, and the
// command dispatcher that sends commands to a data controller.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using TMPro;
using UnityEngine;

namespace MixedReality.Toolkit.Data
{
    /// <summary>Binds components to data sources; attaches when enabled, or at Start when its sources were not registered yet.</summary>
    public abstract class DataConsumerGOBase : MonoBehaviour, IDataConsumer
    {
        private readonly record struct Listener(IDataSource Source, string ResolvedKeyPath, string LocalKeyPath);

        [Tooltip("Types of the data sources to bind to, the first one preferred; empty binds to every source found.")]
        [SerializeField]
        protected string[] dataSourceTypes = new string[0];

        [Tooltip("Key path the local key paths are resolved under, e.g. the item key path of a collection item.")]
        [SerializeField]
        protected string keyPathPrefix = "";

        [Tooltip("Also bind the matching components of children that have no consumer of this kind of their own.")]
        [SerializeField]
        protected bool manageChildren = true;

        [SerializeField]
        protected DataControllerGOBase dataController;

        [NonSerialized]
        private Dictionary<string, IDataSource> _dataSources = new Dictionary<string, IDataSource>();
        [NonSerialized]
        private List<Listener> _listeners = new List<Listener>();
        [NonSerialized]
        private List<Listener> _awaitingInitialData;
        [NonSerialized]
        private IDataController _dataController;
        [NonSerialized]
        private bool _started;
        [NonSerialized]
        private bool _isAttached;

        /// <summary>When false the consumer stays attached while disabled.</summary>
        public bool AutoAttachAndDetach { get; set; } = true;
        public bool IsAttached => _isAttached;
        public string[] DataSourceTypes => dataSourceTypes != null && dataSourceTypes.Length > 0 ? dataSourceTypes : _dataSources.Keys.ToArray();
        public Dictionary<string, IDataSource> DataSources => _dataSources;
        protected string ResolvedKeyPathPrefix { get; set; }

        /// <summary>The controller set here, else the serialized one, else that of a source.</summary>
        public IDataController DataController
        {
            get => _dataController ?? (dataController != null ? dataController : _dataSources.Values.Select(s => s.DataController).FirstOrDefault(c => c != null));
            set => _dataController = value;
        }

        protected virtual void Awake()
        {
            // A copy made by Instantiate starts unbound, whatever the state of its original.
            _dataSources = new Dictionary<string, IDataSource>();
            _listeners = new List<Listener>();
            _dataController = null;
            _isAttached = false;
            _started = false;
            InitializeDataConsumer();
        }

        protected virtual void Start()
        {
            _started = true;
            Attach();
        }

        /// <summary>Attaches at once when its sources are registered; else it waits for Start.</summary>
        protected virtual void OnEnable()
        {
            if (_started || HasAllDataSources())
            {
                Attach();
            }
        }

        protected virtual void OnDisable()
        {
            if (AutoAttachAndDetach)
            {
                Detach();
            }
        }

        protected virtual void OnDestroy()
        {
            Detach();
        }

        protected virtual void InitializeDataConsumer()
        {
        }

        protected virtual void AttachDataConsumer()
        {
        }

        protected virtual void DetachDataConsumer()
        {
        }

        protected virtual Type[] GetComponentTypes()
        {
            return Type.EmptyTypes;
        }

        protected virtual void InitializeForComponent(Type componentType, Component component)
        {
        }

        protected virtual void AddVariableKeyPathsForComponent(Component component)
        {
        }

        protected virtual void ProcessDataChanged(IDataSource dataSource, string resolvedKeyPath, string localKeyPath, object value, DataChangeType dataChangeType)
        {
        }

        public virtual void DataChangeSetBegin(IDataSource dataSource)
        {
        }

        public virtual void DataChangeSetEnd(IDataSource dataSource)
        {
        }

        /// <summary>Sets the prefix local key paths resolve under; an attached consumer attaches anew.</summary>
        public void SetKeyPathPrefix(string prefix)
        {
            if (keyPathPrefix == prefix)
            {
                return;
            }
            keyPathPrefix = prefix;
            if (_isAttached)
            {
                Detach();
                Attach();
            }
        }

        public void Attach()
        {
            if (_isAttached)
            {
                return;
            }
            FindDataSources();
            if (_dataSources.Count == 0)
            {
                Debug.LogWarning($"[{GetType().Name}] {name}: no data source of type {string.Join(", ", dataSourceTypes ?? new string[0])} found.");
                return;
            }
            _isAttached = true;
            ResolvedKeyPathPrefix = keyPathPrefix;
            var awaiting = _awaitingInitialData = new List<Listener>();
            try
            {
                AttachDataConsumer();
                foreach (Type componentType in GetComponentTypes() ?? Type.EmptyTypes)
                {
                    var components = new List<Component>();
                    CollectComponents(gameObject, componentType, components);
                    foreach (Component component in components)
                    {
                        InitializeForComponent(componentType, component);
                        AddVariableKeyPathsForComponent(component);
                    }
                }
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
            finally
            {
                _awaitingInitialData = null;
            }
            foreach (Listener listener in awaiting)
            {
                SendInitialData(listener);
            }
        }

        public void Detach()
        {
            if (!_isAttached)
            {
                return;
            }
            _isAttached = false;
            foreach (Listener listener in _listeners)
            {
                listener.Source.RemoveDataConsumerListener(listener.ResolvedKeyPath, this);
            }
            _listeners.Clear();
            DetachDataConsumer();
            _dataSources.Clear();
        }

        /// <summary>Listens to a key path resolved under the prefix, in the given source or the best one for it.</summary>
        protected void AddKeyPathListener(string localKeyPath, IDataSource dataSource = null)
        {
            if (!_isAttached || localKeyPath == null)
            {
                return;
            }
            string resolvedKeyPath;
            if (dataSource == null)
            {
                dataSource = GetBestDataSourceForKeyPath(ResolvedKeyPathPrefix, localKeyPath, out resolvedKeyPath);
            }
            else
            {
                resolvedKeyPath = dataSource.ResolveKeyPath(ResolvedKeyPathPrefix, localKeyPath);
            }
            var listener = new Listener(dataSource, resolvedKeyPath, localKeyPath);
            if (dataSource == null || resolvedKeyPath == null || _listeners.Contains(listener))
            {
                return;
            }
            _listeners.Add(listener);
            dataSource.AddDataConsumerListener(resolvedKeyPath, this);
            if (_awaitingInitialData != null)
            {
                _awaitingInitialData.Add(listener);
            }
            else
            {
                SendInitialData(listener);
            }
        }

        /// <summary>The source of that type, else the first source.</summary>
        protected IDataSource GetBestDataSource(string dataSourceType)
        {
            return dataSourceType != null && _dataSources.TryGetValue(dataSourceType, out IDataSource dataSource) ? dataSource : _dataSources.Values.FirstOrDefault();
        }

        /// <summary>The source whose type heads the resolved path, else one holding a value there, else the first.</summary>
        protected virtual IDataSource GetBestDataSourceForKeyPath(string resolvedKeyPathPrefix, string localKeyPath, out string fullyResolvedKeyPath)
        {
            var candidates = _dataSources.Values.Select(s => (source: s, keyPath: s.ResolveKeyPath(resolvedKeyPathPrefix, localKeyPath))).ToList();
            var best = candidates.FirstOrDefault(c => c.keyPath.Split('.', '[')[0] == c.source.DataSourceType);
            if (best.source == null)
            {
                best = candidates.FirstOrDefault(c => ValueAt(c.source, c.keyPath) != null);
            }
            if (best.source == null)
            {
                best = candidates.FirstOrDefault();
            }
            fullyResolvedKeyPath = best.keyPath;
            return best.source;
        }

        public void NotifyDataChanged(IDataSource dataSource, string resolvedKeyPath, object value, DataChangeType dataChangeType)
        {
            foreach (Listener listener in _listeners.ToArray())
            {
                if (listener.Source == dataSource && listener.ResolvedKeyPath == resolvedKeyPath)
                {
                    Deliver(listener, value, dataChangeType);
                }
            }
        }

        private void SendInitialData(Listener listener)
        {
            object value = ValueAt(listener.Source, listener.ResolvedKeyPath);
            if (value != null)
            {
                Deliver(listener, value, DataChangeType.InitialData);
            }
        }

        private void Deliver(Listener listener, object value, DataChangeType dataChangeType)
        {
            if (!_isAttached || !_listeners.Contains(listener))
            {
                return;
            }
            try
            {
                ProcessDataChanged(listener.Source, listener.ResolvedKeyPath, listener.LocalKeyPath, value, dataChangeType);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        private static object ValueAt(IDataSource dataSource, string resolvedKeyPath)
        {
            try
            {
                return dataSource.GetValue(resolvedKeyPath);
            }
            catch (Exception)
            {
                return null;
            }
        }

        private void FindDataSources()
        {
            _dataSources.Clear();
            var found = new List<IDataSource>();
            for (Transform t = transform; t != null; t = t.parent)
            {
                found.AddRange(t.GetComponents<DataSourceGOBase>());
            }
            if (DataSourceProviderSingleton.IsInitialized)
            {
                var provider = DataSourceProviderSingleton.Instance;
                found.AddRange(provider.GetDataSourceTypes().Select(provider.GetDataSource));
            }
            var wanted = dataSourceTypes != null && dataSourceTypes.Length > 0 ? dataSourceTypes : found.Select(s => s.DataSourceType);
            foreach (string type in wanted)
            {
                IDataSource dataSource = found.FirstOrDefault(s => s.DataSourceType == type);
                if (type != null && dataSource != null && !_dataSources.ContainsKey(type))
                {
                    _dataSources.Add(type, dataSource);
                }
            }
        }

        private bool HasAllDataSources()
        {
            FindDataSources();
            return _dataSources.Count > 0 && (dataSourceTypes == null || _dataSources.Count >= dataSourceTypes.Distinct().Count());
        }

        /// <summary>Components of that type here and, when managing children, below, except under another consumer of this kind.</summary>
        private void CollectComponents(GameObject target, Type componentType, List<Component> components)
        {
            components.AddRange(target.GetComponents(componentType));
            if (!manageChildren)
            {
                return;
            }
            for (int i = 0; i < target.transform.childCount; i++)
            {
                GameObject child = target.transform.GetChild(i).gameObject;
                if (child.GetComponent(GetType()) == null)
                {
                    CollectComponents(child, componentType, components);
                }
            }
        }
    }

    /// <summary>Fills the "{{ Var }}" templates of its texts with the values at those key paths.</summary>
    public class DataConsumerText : DataConsumerGOBase
    {
        private static readonly Regex TemplateVar = new Regex(@"\{\{\s*([^\s{}]+)\s*\}\}");

        /// <summary>A text, its template, the variables in it and the key paths they are listened on.</summary>
        protected class ComponentInformation
        {
            private readonly TMP_Text _text;
            private readonly string _template;
            private readonly Dictionary<string, string> _variableByKeyPath = new Dictionary<string, string>();
            private readonly Dictionary<string, string> _values = new Dictionary<string, string>();

            public ComponentInformation(TMP_Text text, string template)
            {
                _text = text;
                _template = template;
                TemplateVars = TemplateVar.Matches(template).Select(m => m.Groups[1].Value).Distinct().ToList();
            }

            public List<string> TemplateVars { get; }

            public void AddKeyPathListener(string resolvedKeyPath, string templateVar)
            {
                _variableByKeyPath[resolvedKeyPath] = templateVar;
            }

            public void SetValue(string resolvedKeyPath, object value)
            {
                if (_variableByKeyPath.TryGetValue(resolvedKeyPath, out string templateVar))
                {
                    _values[templateVar] = value?.ToString() ?? "";
                    _text.text = TemplateVar.Replace(_template, m => _values.TryGetValue(m.Groups[1].Value, out string text) ? text : m.Value);
                }
            }
        }

        [NonSerialized]
        protected Dictionary<Component, ComponentInformation> _componentInfoLookup = new Dictionary<Component, ComponentInformation>();
        [NonSerialized]
        private readonly Dictionary<Component, string> _templates = new Dictionary<Component, string>();

        protected override Type[] GetComponentTypes()
        {
            return new[] { typeof(TMP_Text) };
        }

        /// <summary>The template is the text the component had when first bound.</summary>
        protected override void InitializeForComponent(Type componentType, Component component)
        {
            if (component is TMP_Text text)
            {
                if (!_templates.TryGetValue(component, out string template))
                {
                    _templates[component] = template = text.text ?? "";
                }
                _componentInfoLookup[component] = new ComponentInformation(text, template);
            }
        }

        protected override void AddVariableKeyPathsForComponent(Component component)
        {
            if (_componentInfoLookup.TryGetValue(component, out ComponentInformation componentInfo))
            {
                foreach (string templateVar in componentInfo.TemplateVars)
                {
                    IDataSource dataSource = GetBestDataSourceForKeyPath(ResolvedKeyPathPrefix, templateVar, out string keyPath);
                    if (dataSource != null)
                    {
                        componentInfo.AddKeyPathListener(keyPath, templateVar);
                        AddKeyPathListener(templateVar, dataSource);
                    }
                }
            }
        }

        protected override void ProcessDataChanged(IDataSource dataSource, string resolvedKeyPath, string localKeyPath, object value, DataChangeType dataChangeType)
        {
            foreach (ComponentInformation componentInfo in _componentInfoLookup.Values)
            {
                componentInfo.SetValue(resolvedKeyPath, value);
            }
        }
    }

    /// <summary>Sends commands carrying the value at <see cref="dataReferenceKeyPath"/> to the data controller.</summary>
    public class DataConsumerCommandDispatcher : DataConsumerGOBase
    {
        [SerializeField]
        protected string dataReferenceKeyPath;

        [NonSerialized]
        protected object _dataObject;

        protected override void AttachDataConsumer()
        {
            if (!string.IsNullOrWhiteSpace(dataReferenceKeyPath))
            {
                AddKeyPathListener(dataReferenceKeyPath);
            }
        }

        protected override void ProcessDataChanged(IDataSource dataSource, string resolvedKeyPath, string localKeyPath, object value, DataChangeType dataChangeType)
        {
            if (localKeyPath == dataReferenceKeyPath)
            {
                _dataObject = value;
            }
        }

        protected virtual void SendCommand(string command, Dictionary<string, object> optionalParameters = null)
        {
            if (DataController == null)
            {
                Debug.LogWarning($"[{GetType().Name}] {name}: no data controller for command {command}.");
                return;
            }
            DataController.ProcessCommand(command, _dataObject, optionalParameters);
        }
    }
}
