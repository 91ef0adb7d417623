/*
 * Abstract State base adding only a protected constructor; StateVisit derives from it.
 */
namespace Bellanor
{
	public abstract class StateShopstory : State
	{
		protected StateShopstory()
		{
		}
	}
}
