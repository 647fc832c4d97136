using MixedReality.Toolkit.Data;

/// <summary>
/// Base of the app's collections: each one places only the items it shows (see
/// RequestCollectionItems) and decides which changes of the collection redraw it.
/// </summary>
public abstract class DataConsumerCollectionCustomBase : DataConsumerCollection
{
    public abstract override void RequestCollectionItems(IDataCollectionItemPlacer itemPlacer, int indexRangeStart, int indexRangeCount, object requestRef);

    protected abstract override void ProcessDataChanged(IDataSource dataSource, string resolvedKeyPath, string collectionLocalKeypath, object itemIdentifier, DataChangeType dataChangeType);
}
