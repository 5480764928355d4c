/*
 * Field filters for IFormManager. OnlyVisible is the default criterion there.
 */
namespace Valsaria.UI.Forms
{
	public enum SelectionCriteria
	{
		All,
		OnlyVisible,
		OnlyValorized,
		OnlyRequired
	}
}
