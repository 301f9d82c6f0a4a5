namespace AlvoNo.Channels
{
	/// <summary>
	/// Holds an item with the number of holders that still use it. Callers lock around it.
	/// </summary>
	public class ReferenceCountWrapper<T>
	{
		public ReferenceCountWrapper(T item)
		{
			Item = item;
		}

		public T Item { get; private set; }

		public int ReferenceCount { get; private set; }

		public void AddReference()
		{
			ReferenceCount++;
		}

		public void Release()
		{
			ReferenceCount--;
		}
	}
}
