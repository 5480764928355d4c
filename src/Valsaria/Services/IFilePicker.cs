/*
 * Selects a file asynchronously and returns its contents as bytes.
 */
using System;
using System.Threading.Tasks;

namespace Valsaria.Services
{
	public interface IFilePicker
	{
		Task<Byte[]> SelectFileAsync();
	}
}
