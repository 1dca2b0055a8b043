/*
 * Table model base whose Index returns Index.Invalid for any out-of-range cell.
 */
namespace Evtero.MVC
{
	public abstract class AbstractTableModel: AbstractModel
	{
		public override Index Index(int row, int column)
		{
			if(!HasIndex(row, column))
			{
				return MVC.Index.Invalid;
			}
			return CreateIndex(row, column);
		}
	}

}
