// Stands in for the toolkit's data collections (MixedReality.Toolkit.Data): the consumer that makes an
// item prefab instance per collection item, its pool, and the placer that asks for and places items.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace MixedReality.Toolkit.Data
{
    public interface IDataCollectionItemPlacer
    {
        void StartPlacement();
        void EndPlacement();
        void PlaceItem(object requestRef, int itemIndex, string itemKeyPath, GameObject itemGO);
    }

    /// <summary>Item instances kept for reuse.</summary>
    public class DataObjectPool
    {
        private readonly Stack<object> _pool = new Stack<object>();

        public object GetObjectFromPool() => _pool.Count > 0 ? _pool.Pop() : null;

        public void ReturnObjectToPool(object pooledObject)
        {
            if (pooledObject != null && !_pool.Contains(pooledObject))
            {
                _pool.Push(pooledObject);
            }
        }

        /// <summary>This stand-in fetches no item ahead of its request, so there is never one to hand back.</summary>
        public void ReturnAllPrefetchedObjects(Action<int, object> onReturn)
        {
        }
    }

    /// <summary>Makes, on its placer's request, an instance of <see cref="itemPrefab"/> per collection item.</summary>
    public class DataConsumerCollection : DataConsumerGOBase
    {
        [SerializeField]
        protected GameObject itemPrefab;

        [SerializeField]
        protected string collectionKeyPath;

        [SerializeField]
        protected DataCollectionItemPlacerGOBase itemPlacer;

        [NonSerialized]
        protected DataObjectPool _dataObjectPool = new DataObjectPool();

        [NonSerialized]
        protected IDataSource _collectionDataSource;

        [NonSerialized]
        private string _resolvedCollectionKeyPath;

        protected override void Awake()
        {
            _dataObjectPool = new DataObjectPool();
            base.Awake();
        }

        protected override void AttachDataConsumer()
        {
            _collectionDataSource = GetBestDataSourceForKeyPath(ResolvedKeyPathPrefix, collectionKeyPath, out _resolvedCollectionKeyPath);
            AddKeyPathListener(collectionKeyPath, _collectionDataSource);
        }

        protected override void DetachDataConsumer()
        {
            _collectionDataSource = null;
        }

        /// <summary>Any change of the collection is handed to the placer, which asks for items again.</summary>
        protected override void ProcessDataChanged(IDataSource dataSource, string resolvedKeyPath, string localKeyPath, object value, DataChangeType dataChangeType)
        {
            if (localKeyPath == collectionKeyPath && itemPlacer != null)
            {
                itemPlacer.NotifyCollectionDataChanged(dataChangeType, localKeyPath, value);
            }
        }

        /// <summary>Places an instance for each item of the range.</summary>
        public virtual void RequestCollectionItems(IDataCollectionItemPlacer itemPlacer, int indexRangeStart, int indexRangeCount, object requestRef)
        {
            itemPlacer.StartPlacement();
            int itemIndex = indexRangeStart;
            foreach (string itemKeyPath in _collectionDataSource.GetCollectionKeyPathRange(_resolvedCollectionKeyPath, indexRangeStart, indexRangeCount))
            {
                GameObject itemGO = GetPrefabInstance(itemIndex, GetPrefabCollectionParent(), true, out bool isNew);
                itemPlacer.PlaceItem(requestRef, itemIndex, itemKeyPath, itemGO);
                if (!isNew)
                {
                    UpdatePrefabDataConsumers(itemGO, itemKeyPath);
                }
                ItemAdded(itemIndex, itemGO);
                itemIndex++;
            }
            itemPlacer.EndPlacement();
        }

        public virtual void ItemAdded(int itemIndex, GameObject itemPrefab)
        {
        }

        /// <summary>A placer gives back an item it no longer shows.</summary>
        public virtual void ReturnGameObjectForReuse(int itemIndex, GameObject itemGO)
        {
            DetachGameObject(itemGO, true);
        }

        protected Transform GetPrefabCollectionParent()
        {
            return transform;
        }

        /// <summary>A pooled instance, else a new one under the parent, named by the index.</summary>
        protected GameObject GetPrefabInstance(int itemIndex, Transform parent, bool isVisible, out bool isNew)
        {
            var itemGO = _dataObjectPool.GetObjectFromPool() as GameObject;
            isNew = itemGO == null;
            if (isNew)
            {
                itemGO = Instantiate(itemPrefab, parent);
                UpdatePrefabDataConsumers(itemGO, $"{_resolvedCollectionKeyPath}[{itemIndex}]");
            }
            else if (itemGO.transform.parent != parent)
            {
                itemGO.transform.SetParent(parent, false);
            }
            itemGO.name = itemIndex.ToString();
            itemGO.transform.SetAsLastSibling();
            return itemGO;
        }

        /// <summary>Points the consumers of an item instance at the item's key path.</summary>
        protected void UpdatePrefabDataConsumers(GameObject itemGO, string itemKeyPath)
        {
            foreach (DataConsumerGOBase consumer in itemGO.GetComponentsInChildren<DataConsumerGOBase>(true))
            {
                consumer.SetKeyPathPrefix(itemKeyPath);
            }
        }

        /// <summary>Detaches the item's consumers and hides it; it then waits in the pool or is destroyed.</summary>
        protected void DetachGameObject(GameObject itemGO, bool returnToPool)
        {
            if (itemGO == null)
            {
                return;
            }
            foreach (DataConsumerGOBase consumer in itemGO.GetComponentsInChildren<DataConsumerGOBase>(true))
            {
                consumer.Detach();
            }
            itemGO.SetActive(false);
            if (returnToPool)
            {
                _dataObjectPool.ReturnObjectToPool(itemGO);
            }
            else
            {
                Destroy(itemGO);
            }
        }

        internal void SetItemKeyPath(GameObject itemGO, string itemKeyPath)
        {
            if (itemGO != null && itemKeyPath != null)
            {
                UpdatePrefabDataConsumers(itemGO, itemKeyPath);
            }
        }

        internal bool CanPlaceItems => IsAttached && _collectionDataSource != null;
    }

    /// <summary>Asks its collection for the first page of items when it wakes and after each change.</summary>
    public abstract class DataCollectionItemPlacerGOBase : MonoBehaviour, IDataCollectionItemPlacer
    {
        private readonly record struct PlacedItem(object RequestRef, string KeyPath, GameObject ItemGO);

        [SerializeField]
        protected DataConsumerCollection dataConsumerCollection;

        [NonSerialized]
        private readonly SortedDictionary<int, PlacedItem> _visibleItems = new SortedDictionary<int, PlacedItem>();

        protected virtual void Awake()
        {
            if (dataConsumerCollection == null)
            {
                dataConsumerCollection = GetComponent<DataConsumerCollection>() ?? GetComponentInParent<DataConsumerCollection>();
            }
        }

        protected virtual void OnEnable()
        {
            if (_visibleItems.Count == 0)
            {
                RequestFirstPage();
            }
        }

        public virtual void StartPlacement()
        {
        }

        public virtual void EndPlacement()
        {
        }

        public abstract void ProcessReceivedItem(object requestRef, int itemIndex, string itemKeyPath, GameObject itemGO, bool isVisible);

        public abstract void ProcessRemovedItem(object requestRef, int itemIndex, string itemKeyPath, GameObject itemGO, bool isVisible);

        public virtual int GetItemCountPerPage()
        {
            return 10;
        }

        /// <summary>Keeps the item at its index (giving back one it replaces) and shows it.</summary>
        public virtual void PlaceItem(object requestRef, int itemIndex, string itemKeyPath, GameObject itemGO)
        {
            if (_visibleItems.TryGetValue(itemIndex, out PlacedItem placed) && placed.ItemGO != itemGO)
            {
                RemoveItem(itemIndex, placed);
            }
            _visibleItems[itemIndex] = new PlacedItem(requestRef, itemKeyPath, itemGO);
            dataConsumerCollection?.SetItemKeyPath(itemGO, itemKeyPath);
            ProcessReceivedItem(requestRef, itemIndex, itemKeyPath, itemGO, true);
        }

        public virtual void NotifyCollectionDataChanged(DataChangeType dataChangeType, string localKeypath, object value)
        {
            RequestFirstPage();
        }

        /// <summary>Removes every item shown and gives it back to the collection.</summary>
        protected void PurgeAllVisibleAndRemovableItems()
        {
            var items = _visibleItems.ToArray();
            _visibleItems.Clear();
            foreach (var item in items)
            {
                RemoveItem(item.Key, item.Value);
            }
        }

        protected void RequestFirstPage()
        {
            if (dataConsumerCollection != null && dataConsumerCollection.CanPlaceItems)
            {
                dataConsumerCollection.RequestCollectionItems(this, 0, GetItemCountPerPage(), 0);
            }
        }

        private void RemoveItem(int itemIndex, PlacedItem item)
        {
            ProcessRemovedItem(item.RequestRef, itemIndex, item.KeyPath, item.ItemGO, false);
            dataConsumerCollection?.ReturnGameObjectForReuse(itemIndex, item.ItemGO);
        }
    }
}
