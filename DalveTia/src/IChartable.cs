/*
 * Declares a contract for views that refresh their chart values.
 */
namespace DalveTia
{
	public interface IChartable {
		void SetValues();
	}
}
