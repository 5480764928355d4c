/*
 * A single check, IsValueValid, for views that can validate themselves.
 */
using System;
namespace Lorvara.Core.Models.Interfaces
{
	public interface ILorvaraValidableView
	{
		Boolean IsValueValid();
	}
}
