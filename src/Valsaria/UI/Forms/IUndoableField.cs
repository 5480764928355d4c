/*
 * A field that keeps its previous value and can undo its last change.
 */
using System;

namespace Valsaria.UI.Forms
{
    public interface IUndoableField
    {
        String PreviousValue { get; }

        void UndoLastModified();
    }
}
