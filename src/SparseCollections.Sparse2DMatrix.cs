namespace SparseCollections
{
	/// <summary>
	/// The same sparse table under the top-level namespace some callers import.
	/// </summary>
	public class Sparse2DMatrix<TKey1, TKey2, TValue> : Bellanor.SparseCollections.Sparse2DMatrix<TKey1, TKey2, TValue>
	{
	}
}
