/*
 * Collection consumer that lists only bookmarked history elements. RequestCollectionItems starts
 * placement, creates or reuses prefabs for the requested range while skipping entries whose
 * IsBookmarked is false, ends placement, and hands the parent ScrollRect to the history
 * controller. ProcessDataChanged forwards changes to this consumer's own collection to the placer
 * and, on additions, returns prefetched pooled objects.
 */
using MixedReality.Toolkit.Data;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class DataConsumerBookmarksCollection : DataConsumerCollectionCustomBase
{
    public override void ItemAdded(int itemIndex, GameObject itemPrefab)
    {
        base.ItemAdded(itemIndex, itemPrefab);
        // Runs after the base call so the item's final local position is centered.
        itemPrefab.transform.localPosition = UnityEngine.Vector3.zero; // ensuring that all prefabs are always centered 
    }

    protected override void ProcessDataChanged(IDataSource dataSource, string resolvedKeyPath, string collectionLocalKeypath, object itemIdentifier, DataChangeType dataChangeType)
    {
        // Only changes to this consumer's own collection path reach the placer.
        if (itemPrefab != null && collectionLocalKeypath == collectionKeyPath && itemPlacer != null)
        {
            itemPlacer.NotifyCollectionDataChanged(dataChangeType, collectionLocalKeypath, itemIdentifier);
        }

        if (_dataObjectPool != null && dataChangeType == DataChangeType.CollectionItemAdded)
        {
            // After an addition, prefetched pool objects are detached and given back rather than
            // kept for reuse.
            _dataObjectPool.ReturnAllPrefetchedObjects((itemIdx, obj) =>
            {
                DetachGameObject(obj as UnityEngine.GameObject, true);
            });
        }
    }

    public override void RequestCollectionItems(IDataCollectionItemPlacer itemPlacer, int indexRangeStart, int indexRangeCount, object requestRef)
    {
        itemPlacer.StartPlacement();
        InstantiateTrackedPrefabs(itemPlacer, indexRangeStart, indexRangeCount, requestRef);

        DataControllerHistory historyController = DataController as DataControllerHistory;

        if(historyController!=null)
        {
            // Gives the controller the parent's ScrollRect, which is null if the parent has none.
            historyController.BookmarksScrollRect = transform.parent.GetComponent<ScrollRect>();
        }
    }

    private void InstantiateTrackedPrefabs(IDataCollectionItemPlacer itemPlacer, int indexRangeStart, int indexRangeCount, object requestRef)
    {
        IEnumerable<string> itemKeyPathList = _collectionDataSource.GetCollectionKeyPathRange(collectionKeyPath, indexRangeStart, indexRangeCount);

        // itemIndex advances only for bookmarked entries, so indices stay compact: in a range
        // starting at 0 with bookmarks at entries 1 and 3, those get indices 0 and 1.
        int itemIndex = indexRangeStart;
        Transform prefabCollectionParent = GetPrefabCollectionParent();
        foreach (string itemKeyPath in itemKeyPathList)
        {
            var element = (HistoryElement)_collectionDataSource.GetValue(itemKeyPath);
            bool isBookmarked = element.IsBookmarked;
            if (isBookmarked)
            {
                bool isNewObject = false;
                GameObject itemGO = GetPrefabInstance(itemIndex, prefabCollectionParent, true, out isNewObject);

                if (itemPlacer != null)
                {
                    itemPlacer.PlaceItem(requestRef, itemIndex, itemKeyPath, itemGO);
                }
                else
                {
                    Debug.LogWarning("DataConsumerCollection has no DataCollectionItemPlacer assigned. Can't place requested item.");
                }
                // Fresh instances got their data consumers bound when they were made; only pooled
                // ones need them bound to the key path.
                if (!isNewObject)
                {
                    UpdatePrefabDataConsumers(itemGO, itemKeyPath);
                }
                ItemAdded(itemIndex, itemGO);
                itemIndex++;
            }
        }

        // Closes the placement that RequestCollectionItems opened with StartPlacement.
        itemPlacer.EndPlacement();
    }
}
