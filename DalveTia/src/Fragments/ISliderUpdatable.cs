/*
 * Declares a contract for views whose current value a slider sets.
 */
namespace DalveTia.Fragments
{
	interface ISliderUpdatable
	{
		void SetCurrentValue(double value);
	}
}
