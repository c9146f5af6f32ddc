/*
 * Describes a named, versioned, comparable resource that loads into an IUpdateFile.
 */
using System;
using System.Resources;

namespace PrivoNex.Update
{
    internal interface IResourceFile : IComparable<IResourceFile>
    {
        string Name { get; set; }
        float Version { get; set; }
        IUpdateFile Load(ResourceManager manager);
    }
}
