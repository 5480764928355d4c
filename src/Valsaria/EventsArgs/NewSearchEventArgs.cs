/*
 * Carries search parameters and flattens them into string pairs. ToDictionary always emits is_lazy
 * (as "1" or "0") and query, and adds segment, starting_index and results_number only when they
 * are set.
 */
#region

using System;
using System.Collections.Generic;

#endregion

namespace Valsaria.EventsArgs
{
    public class NewSearchEventArgs : EventArgs
    {
        public bool IsLazy { get; set; }
        public string LazyFlag => IsLazy ? "1" : "0";
        public int? Segment { get; set; }
        public int? StartingIndex { get; set; }
        public int? ResultsNumber { get; set; }
        public string Query { get; set; }

        public NewSearchEventArgs()
        {
            IsLazy = false;
            Segment = null;
            StartingIndex = null;
            ResultsNumber = null;
            Query = "";
        }

        /// <summary>
        /// Example: IsLazy true, Segment 2 and Query "abc" give is_lazy "1", segment "2" and query
        /// "abc". A null Query is still added, with a null value.
        /// </summary>
        public Dictionary<string, string> ToDictionary()
        {
            Dictionary<string, string> argsDict = new Dictionary<string, string>();
            argsDict.Add("is_lazy", LazyFlag);
            if (Segment != null)
            {
                argsDict.Add("segment", Segment.ToString());
            }
            if (StartingIndex != null)
            {
                argsDict.Add("starting_index", StartingIndex.ToString());
            }
            if (ResultsNumber != null)
            {
                argsDict.Add("results_number", ResultsNumber.ToString());
            }
            argsDict.Add("query", Query);

            return argsDict;
        }
    }
}
