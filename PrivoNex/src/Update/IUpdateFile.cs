/*
 * Contract for an update image loaded from a path and stream, exposing version and load state.
 */
using System;
using System.IO;

namespace PrivoNex.Update
{
    public interface IUpdateFile
    {
        double Version { get; }

        string TypeName { get; }

        bool Loaded { get; }

        string Error { get; }

        bool Load(string path, Stream inStream, bool checks);
    }
}
