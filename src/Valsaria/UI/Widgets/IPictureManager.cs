/*
 * Saves, loads and deletes picture bytes on disk, keyed by file name.
 */
using System.Runtime.CompilerServices;

namespace Valsaria.UI.Widgets
{
	public interface IPictureManager
	{
		void SavePictureToDisk(string filename, byte[] imageData);

		byte[] GetPictureFromDisk(string filename);

		void DeletePictureFromDisk(string fileName);
	}
}
