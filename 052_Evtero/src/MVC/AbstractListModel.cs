/*
 * Single-column model base: Index ignores the column argument and bounds-checks only the row.
 */
namespace Evtero.MVC
{
	public abstract class AbstractListModel: AbstractModel
	{
		public override Index Index(int row, int column = 0)
		{
			if(!HasIndex(row, 0))
			{
				return MVC.Index.Invalid;
			}
			return CreateIndex(row, 0);
		}

		public override int ColumnsCount => 1;
	}

}
