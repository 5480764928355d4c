/*
 * Turns a content or file Uri into a file-system path string, or null when it cannot. Document
 * URIs are first sorted by provider authority: external-storage ids are joined onto the external
 * storage directory, download ids are tried against several download tables, and media ids are
 * looked up by row id in the matching MediaStore table. Anything not resolved there reaches the
 * scheme checks. For content URIs, the Photos and Drive authorities return their last path segment
 * and others are queried for a data column. File URIs return their path. getDataColumn is the
 * shared query step, and WriteLine sends log output to the app's debugger when there is one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Android.Content;
using Android.Net;
using Android.OS;
using Android.Provider;
using Uri = Android.Net.Uri;

namespace Valsaria.Droid.Services.Media
{
    class FileHelper
    {
        public static string getPath(Context context, Uri uri)
        {
            // DocumentProvider
            WriteLine("uri: " + uri);
            // Only document-provider URIs on KitKat or later take this branch; anything else goes
            // straight to the scheme checks below.
            if (Build.VERSION.SdkInt >= Build.VERSION_CODES.Kitkat && DocumentsContract.IsDocumentUri(context, uri))
            {
                // ExternalStorageProvider
                if (isExternalStorageDocument(uri))
                {
                    string docId = DocumentsContract.GetDocumentId(uri);
                    // A document id such as "primary:DCIM/a.jpg" splits into the volume "primary"
                    // and the path "DCIM/a.jpg"; only the primary volume is mapped, and any other
                    // volume falls through to the scheme checks.
                    string[] split = docId.Split(':');
                    string type = split[0];

                    if ("primary".Equals(type.ToLower()))
                    {
                        return Android.OS.Environment.ExternalStorageDirectory + "/" + split[1];
                    }
                }
                // DownloadsProvider
                else if (isDownloadsDocument(uri))
                {
                    string id = DocumentsContract.GetDocumentId(uri);
                    List<string> contentUriPrefixesToTry = new List<string>() { "content://downloads/public_downloads", "content://downloads/my_downloads", "content://downloads/all_downloads"};
                    // Prefixes are tried in order and the first non-null path wins. An id that
                    // is not a number, or a query failure, is logged and the next prefix is tried.
                    // If none match, execution falls through to the generic content-scheme query
                    // further down.
                    foreach (string contentUriPrefix in contentUriPrefixesToTry)
                    {
                       try
                       {
                            Uri contentUri = ContentUris.WithAppendedId(Uri.Parse(contentUriPrefix), (long)Java.Lang.Long.ValueOf(id));
                            string url = getDataColumn(context, contentUri, null, null);
                            if (url != null)
                                return url;
                       }
                       catch (Exception e)
                       {
                            WriteLine(e);
                            //not path found, continue
                       }
                    }
                }
                // MediaProvider
                else if (isMediaDocument(uri))
                {
                    string docId = DocumentsContract.GetDocumentId(uri);
                    string[] split = docId.Split(':');
                    string type = split[0];

                    Uri contentUri = null;
                    // These type comparisons are case-sensitive, unlike the lowercased "primary"
                    // check above.
                    if ("image".Equals(type))
                    {
                        contentUri = Android.Provider.MediaStore.Images.Media.ExternalContentUri;
                    }
                    else if ("video".Equals(type))
                    {
                        contentUri = Android.Provider.MediaStore.Video.Media.ExternalContentUri;
                    }
                    else if ("audio".Equals(type))
                    {
                        contentUri = Android.Provider.MediaStore.Audio.Media.ExternalContentUri;
                    }

                    string selection = "_id=?";
                    // The part of the document id after the colon is the media row id matched by
                    // "_id=?". A type other than image, video or audio has no table to query.
                    string[] selectionArgs = new string[] { split[1] };

                    return contentUri == null ? null : getDataColumn(context, contentUri, selection, selectionArgs);
                }
            }
            // MediaStore (and general)
            if ("content".Equals(uri.Scheme.ToLower()))
            {
                // For these two authorities the last path segment is returned as is, not a file
                // path, and no query is made.
                if (isGooglePhotosUri(uri) || isGoogleDriveUri(uri))
                {
                    return uri.LastPathSegment;
                }
                return getDataColumn(context, uri, null, null);
            }
            // File
            else if ("file".Equals(uri.Scheme.ToLower()))
            {
                // A file-scheme URI already carries its path; any scheme other than content or
                // file yields null.
                return uri.Path;
            }
            return null;
        }
        /// <summary>
        /// Reads the "_data" column of the first row matched by the query, returning null when the
        /// provider gives no cursor or no rows. The cursor is closed in the finally block even when
        /// reading throws, but exceptions from the query or from a missing column are not caught
        /// here and reach the caller.
        /// </summary>
        public static string getDataColumn(Context context, Uri uri, string selection, string[] selectionArgs)
        {
            Android.Database.ICursor cursor = null;
            string column = "_data";
            string[] projection = { column };

            try
            {
                cursor = context.ContentResolver.Query(uri, projection, selection, selectionArgs, null);
                if (cursor != null && cursor.MoveToFirst())
                {
                    int index = cursor.GetColumnIndexOrThrow(column);
                    return cursor.GetString(index);
                }
            }
            finally
            {
                if (cursor != null)
                    cursor.Close();
            }
            return null;
        }

        /// <summary>
        /// Forwards a message to the running Forms application only when it implements IDebugger;
        /// otherwise the message is dropped.
        /// </summary>
        public static void WriteLine(object value)
        {
            if(Xamarin.Forms.Application.Current is Valsaria.Utils.IDebugger)
            {
                ((Valsaria.Utils.IDebugger)Xamarin.Forms.Application.Current).WriteLine(value);
            }
        }
        /// <summary>
        /// Each of these checks is an exact match on the URI authority.
        /// </summary>
        public static bool isExternalStorageDocument(Uri uri)
        {
            return "com.android.externalstorage.documents".Equals(uri.Authority);
        }

        public static bool isDownloadsDocument(Uri uri)
        {
            return "com.android.providers.downloads.documents".Equals(uri.Authority);
        }

        public static bool isMediaDocument(Uri uri)
        {
            return "com.android.providers.media.documents".Equals(uri.Authority);
        }

        public static bool isGooglePhotosUri(Uri uri)
        {
            return "com.google.android.apps.photos.content".Equals(uri.Authority);
        }

        public static bool isGoogleDriveUri(Uri uri)
        {
            return "com.google.android.apps.docs.storage".Equals(uri.Authority);
        }

        /// <summary>
        /// Unlike the exact checks above, this matches any authority that contains the substring.
        /// </summary>
        public static bool IsDropBoxUri(Uri uri)
        {
            return uri.Authority.Contains("com.dropbox.android");
        }
    }
}
