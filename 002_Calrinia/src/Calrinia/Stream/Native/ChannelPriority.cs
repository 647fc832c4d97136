namespace Calrinia.Stream.Native
{
	/// <summary>
	/// Priority of a DataChannel.
	/// </summary>
	public enum ChannelPriority
    {
		/// <summary>
		/// Numeric values are ordered from low to high priority.
		/// </summary>
		Low = 0,
		Med = 1,
		High = 2
	}
}
