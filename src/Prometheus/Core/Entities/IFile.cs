/*
 * Describes a file: index, name, size as a double, relative and absolute paths, and a preview
 * string.
 */
using System;
namespace Prometheus.Core.Entities
{
    public interface IFile
    {
        int Index { get; set; }
        string Name { get; set; }
        double Size { get; set; }
        string RelativePath { get; set; }
        string AbsolutePath { get; set; }
        string Preview { get; set; }
    }
}
