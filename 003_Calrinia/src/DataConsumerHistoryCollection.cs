/*
 * Lays out history entries as a data-bound collection, showing only elements whose
 * IsTrackedInHistory flag is set. RequestCollectionItems opens a placement on the item placer, and
 * InstantiateTrackedPrefabs places one prefab per tracked element and then closes the placement.
 * After that, the history controller is given the scroll view's RectTransform. Collection data
 * changes are forwarded to the placer, and a collection reset returns prefetched pool objects and
 * detaches them.
 */
using MixedReality.Toolkit.Data;
using UnityEngine;

public class DataConsumerHistoryCollection : DataConsumerCollectionCustomBase
{
    public override void ItemAdded(int itemIndex, GameObject itemPrefab)
    {
        base.ItemAdded(itemIndex, itemPrefab);
        // Resets the position after the base callback, so each placed item starts at its parent's
        // origin.
        itemPrefab.transform.localPosition = Vector3.zero;
    }

    /// <summary>
    /// Overrides base behaviour to emit DataCollectionItemPlacer with UpdateItem command
    /// if data is changing UpdateCollection in this scenario or item updated
    /// </summary>
    protected override void ProcessDataChanged(IDataSource dataSource,
                                               string resolvedKeyPath,
                                               string collectionLocalKeypath,
                                               object itemIdentifier,
                                               DataChangeType dataChangeType)
    {
        // Forwards a change only when a prefab and a placer are set and the change concerns this
        // collection's key path.
        if (itemPrefab != null && collectionLocalKeypath == collectionKeyPath && itemPlacer != null)
        {
            itemPlacer.NotifyCollectionDataChanged(dataChangeType, collectionLocalKeypath, itemIdentifier);
        }

        // On a reset, every prefetched pooled object is handed back and detached with
        // DetachGameObject.
        if (_dataObjectPool != null && dataChangeType == DataChangeType.CollectionReset)
        {
            _dataObjectPool.ReturnAllPrefetchedObjects(
                    (itemIdx, obj) =>
                    {
                        DetachGameObject(obj as GameObject, true);
                    });
        }
    }

    /// <summary>
    /// Overrides base behaviour to BeginPlacement, call InstantiateTrackedPrefabs,
    /// then call EndPlacement, allowing for transactional placement registration and
    /// initialization of placement of a range of child prefabs.
    /// </summary>
    public override void RequestCollectionItems(IDataCollectionItemPlacer itemPlacer, int indexRangeStart, int indexRangeCount, object requestRef)
    {
        // Begin placement
        itemPlacer.StartPlacement();

        // This method calls EndPlacement, so StartPlacement and EndPlacement bracket the whole
        // requested range.
        InstantiateTrackedPrefabs(itemPlacer, indexRangeStart, indexRangeCount, requestRef);

        var controller = DataController as DataControllerHistory;
        if (controller != null)
        {
            // The collection's parent object is expected to carry the scroll view's RectTransform.
            controller.ContentScrollView = transform.parent.GetComponent<RectTransform>();
        }
    }

    private void InstantiateTrackedPrefabs(IDataCollectionItemPlacer itemPlacer, int indexRangeStart, int indexRangeCount, object requestRef)
    {
        var collectionKeys = _collectionDataSource.GetCollectionKeyPathRange(collectionKeyPath, indexRangeStart, indexRangeCount);

        // The index advances only for displayed elements, so hidden ones leave no gaps. For
        // example, starting at 0 with keys A (tracked), B (untracked) and C (tracked), A is placed
        // at 0 and C at 1.
        var placementIdx = indexRangeStart;

        var prefabParent = GetPrefabCollectionParent();
        foreach (var key in collectionKeys)
        {
            // Every value in the collection must be a HistoryElement; any other type throws here.
            var val = (HistoryElement) _collectionDataSource.GetValue(key);

            var display = val.IsTrackedInHistory;
            if (display)
            {
                bool newObject;
                var itemInstance = GetPrefabInstance(placementIdx, prefabParent, true, out newObject);

                // Place Item
                if (itemPlacer != null)
                {
                    itemPlacer.PlaceItem(requestRef, placementIdx, key, itemInstance);
                }
                else
                {
                    Debug.LogWarning("DataConsumerCollection has no DataCollectionItemPlacer assigned. Can't place requested item.");
                }

                // Update Data Consumers at item
                if (!newObject)
                {
                    // Pool instances that are being reused are rebound to the current key here.
                    UpdatePrefabDataConsumers(itemInstance, key);
                }

                // Callback
                ItemAdded(placementIdx, itemInstance);
                placementIdx++;
            }
        }

        // End placement
        itemPlacer.EndPlacement();
    }
}
