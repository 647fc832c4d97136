/*
 * Item placer for an MRTK data collection that shows items by activating them and hides removed
 * items by deactivating them rather than destroying them. Any collection change first purges
 * visible and removable items and is then passed to the base class as an item removal; page size
 * comes from ItemPerPage.
 */
using MixedReality.Toolkit.Data;
using UnityEngine;

public class DataCollectionCustomItemPlacer : DataCollectionItemPlacerGOBase
{
    public int ItemPerPage = 50;

    public override void StartPlacement()
    {
        base.StartPlacement();
    }

    public override void ProcessReceivedItem(object requestRef, int itemIndex, string itemKeyPath, GameObject itemGO, bool isVisible)
    {
        if (isVisible)
        {
            itemGO.SetActive(true);
        }
    }

    public override void ProcessRemovedItem(object requestRef, int itemIndex, string itemKeyPath, GameObject itemGO, bool isVisible)
    {
        if (itemGO != null)
        {
            itemGO.SetActive(false);
        }
    }

    public override void NotifyCollectionDataChanged(DataChangeType dataChangeType, string localKeypath, object value)
    {
        PurgeAllVisibleAndRemovableItems();
        // Whatever the real change type, the base class is told an item was removed.
        base.NotifyCollectionDataChanged(DataChangeType.CollectionItemRemoved, localKeypath, value);
    }

    public override int GetItemCountPerPage()
    {
        return ItemPerPage;
    }
}
