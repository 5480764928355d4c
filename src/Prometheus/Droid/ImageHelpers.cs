/*
 * Decodes an image file, scales it by a factor, turns it upright according to its EXIF orientation
 * tag, and returns it re-encoded as PNG or JPEG bytes. RotateImage asks GetRotation for the angle,
 * which reads the tag and falls back to no rotation if the metadata can't be read.
 */
using Android.Graphics;
using Android.Media;
using System;
using System.IO;

namespace Prometheus.Droid
{
    /// <summary>
    /// Aditional helpers methods to work with images
    /// </summary>
    public static class ImageHelpers
    {
        /// <summary>
        /// Scales the image and rotates it if it's needed.
        /// </summary>
        /// <param name="path">Path.</param>
        /// <param name="scaleFactor">Scale factor.</param>
        public static byte[] RotateImage(string path, float scaleFactor, int quality = 90, string ext = "jpg")
        {
            // The full-size bitmap is decoded before scaling, so memory use follows the file's
            // original dimensions.
            var bitmap = BitmapFactory.DecodeFile(path);
            var rotation = GetRotation(path);
            // Sizes are truncated by the int casts below: a 4000x3000 image at 0.25 becomes
            // 1000x750, and 0.3 of 1001 pixels (300.3) becomes 300.
            float width = bitmap.Width * scaleFactor;
            float height = bitmap.Height * scaleFactor;

            var scaledBitmap = Bitmap.CreateScaledBitmap(bitmap, (int)width, (int)height, true);

            Bitmap resultBitmap = scaledBitmap;
            // Rotation runs after scaling, so the matrix works on the smaller bitmap; a 1000x750
            // image rotated 90 degrees comes out 750x1000.
            if (rotation != 0)
            {
                //Create a matrix for the rotation
                var matrix = new Matrix();
                matrix.PostRotate(rotation);
                resultBitmap = Bitmap.CreateBitmap(scaledBitmap, 0, 0, scaledBitmap.Width, scaledBitmap.Height, matrix, true);
                // The scaled copy is released here only when a rotated copy has replaced it;
                // otherwise it is the result and is disposed further down.
                scaledBitmap.Recycle();
                scaledBitmap.Dispose();
            }


            byte[] bitmapData;
            using (var outStream = new MemoryStream())
            {
                // Only a case-insensitive "png" selects PNG, which is lossless and ignores
                // quality; any other extension, including "jpeg", gives JPEG.
                if (ext.ToLower() == "png")
                {
                    resultBitmap.Compress(Bitmap.CompressFormat.Png, quality, outStream);
                }
                else
                {
                    // Default to jpeg
                    resultBitmap.Compress(Bitmap.CompressFormat.Jpeg, quality, outStream);

                }
                bitmapData = outStream.ToArray();
            }

            bitmap?.Dispose();
            resultBitmap?.Dispose();

            GC.Collect();
            return bitmapData;
        }

        /// <summary>
        /// Return how much to rotate the image back
        /// </summary>
        /// <param name="filePath">File path.</param>
        /// <returns>The rotation.</returns>
        static int GetRotation(string filePath)
        {
            try
            {
                using (var ei = new ExifInterface(filePath))
                {
                    // A missing tag reads as Normal, which the switch maps to 0, as it does every
                    // unlisted value such as the flipped orientations.
                    var orientation = (Orientation)ei.GetAttributeInt(ExifInterface.TagOrientation, (int)Orientation.Normal);

                    switch (orientation)
                    {
                        case Orientation.Rotate90:
                            return 90;
                        case Orientation.Rotate180:
                            return 180;
                        case Orientation.Rotate270:
                            return 270;
                        default:
                            return 0;
                    }
                }
            }
            catch (Exception)
            {
                // Any failure opening or reading the EXIF data means no rotation.
                return 0;
            }
        }
    }
}
