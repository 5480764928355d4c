/*
 * Builds a themed Page from a variable list of object arguments.
 */
using System;
using Xamarin.Forms;

namespace Valsaria.UI.Themes
{
	public interface IThemedPage
	{
		Page GetThemedPage(params Object[] args);
	}
}
