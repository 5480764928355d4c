/*
 * A tagged file field: the first file as a key/value pair, files by index, and deleted fields as a
 * string.
 */
using System;
using System.Collections.Generic;
using Valsaria.Utils;

namespace Valsaria.UI.Forms
{
    public interface ITaggedFileField : ITaggedField
    {
        KeyValuePair<String, FileByteStream> getFirstFile();
        FileByteStream getIndexFile(int indice);

        String GetDeletedFields();
    }
}
