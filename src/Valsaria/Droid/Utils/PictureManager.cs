/*
 * Stores pictures as files in the app's personal folder, one file per name; every method resolves
 * its name through GetFilePath, so all three work on the same location. A missing file makes
 * delete a no-op and read return null, while save creates or overwrites the file.
 */
using System;
using System.IO;
using Valsaria.UI.Widgets;

namespace Valsaria.Droid.Utils
{
    public class PictureManager : IPictureManager
    {
        public void DeletePictureFromDisk(string fileName)
        {
            var pictureFile = GetFilePath(fileName);
            if (File.Exists(pictureFile))
            {
                File.Delete(pictureFile);
            }
        }

        public byte[] GetPictureFromDisk(string filename)
        {
            var pictureFile = GetFilePath(filename);
            if (File.Exists(pictureFile))
            {
                return File.ReadAllBytes(pictureFile);
            }

            return null;
        }

        public void SavePictureToDisk(string filename, byte[] imageData)
        {
            var pictureFile = GetFilePath(filename);
            File.WriteAllBytes(pictureFile, imageData);
        }

        public string GetFilePath(string filename)
        {
            string path = System.Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            string pictureFile = Path.Combine(path, filename);
            return pictureFile;
        }
    }
}
