/*
 * Pairs an index with an item and tracks a draw-order offset applied to all of the item's views.
 * SetOrder shifts each view's DrawOrder by the difference, so 0 to 3 adds 3 and 3 to 1 subtracts
 * 2. As a struct, each copy keeps its own _order.
 */
namespace Evtero.MVC
{
	public struct ScrollItemContext
	{
		public ScrollItemContext(Index index, IScrollItem item)
		{
			_order = 0;
			Index = index;
			ScrollItem = item;
		}


		public void SetOrder(int order)
		{
			if (ScrollItem != null)
			{
				var delta = order - _order;

				if (delta != 0)
				{
					for (var i = 0; i < ScrollItem.Views.Count; i++)
					{
						ScrollItem.Views[i].DrawOrder += delta;
					}

					_order = order;
				}
			}
		}


		public readonly IScrollItem ScrollItem;
		public readonly Index Index;
		private int _order;
	}
}
