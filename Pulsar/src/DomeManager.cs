using System;
using System.Collections.Generic;

namespace Pulsar
{
    /// <summary>
    /// Process-wide list of known domes; the list is created on first search or add, so it can
    /// still be null before either.
    /// </summary>
    public static class DomeManager
    {
        private static List<IDome> _Domes;

        public static event EventHandler<EventArgs> DomeAdded;

        public static int Count
        {
            get
            {
                if (_Domes == null)
                    return 0;
                return _Domes.Count;
            }
        }

        /// <summary>
        /// Appends without checking for duplicates; the search skips ports that are already open,
        /// so a second call adds only domes found since. Unlike AddDomes it raises no DomeAdded
        /// event.
        /// </summary>
        public static int SearchLocal()
        {
            if (_Domes == null)
                _Domes = new List<IDome>();
            List<Dome> ds = Dome.GetAllDomes();
            _Domes.AddRange(ds);
            return ds.Count;
        }

        public static void AddDomes(List<IDome> domes)
        {
            if (_Domes == null)
                _Domes = new List<IDome>();
            _Domes.AddRange(domes);
            DomeAdded?.Invoke(null, new EventArgs());
        }

       /// <summary>
       /// Returns null for an out-of-range index or when no dome has been found or added yet,
       /// rather than throwing.
       /// </summary>
       public static IDome Get(int index)
        {
            if(_Domes != null && index >= 0 && index < _Domes.Count)
            {
                return _Domes[index];
            }
            return null;

        }

        /// <summary>
        /// Check if any of the domes are outdated
        /// </summary>
        /// <param name="version">Required version</param>
        /// <returns>True if dome not outdated</returns>
        public static bool CheckDomeVersions(float version)
        {
            // With no dome searched for or added yet, as with an empty list, none is outdated.
            if (_Domes == null)
                return true;
            foreach (IDome dome in _Domes)
            {
                if (version > dome.Version)
                    return false;
            }
            return true;
        }

    }
}
