using System;
using System.Collections.Generic;
using System.Linq;

namespace Ixrero
{
    public partial class HighscoresTable<TTableId, TRecordData>
    {
        /// <summary> How many records each table keeps. </summary>
        public const int TableSize = 10;

        /// <summary>
        /// Sorts the list best first (ties keep their order), drops every later record that the filter
        /// calls a duplicate of one already kept, and clips the list to TableSize.
        /// The filter is asked pairwise: its hash mixes IsLocal, so hashing would miss local/global pairs.
        /// </summary>
        static void SortAndClipList(List<TRecordData> list, IEqualityComparer<TRecordData> duplicateFilter)
        {
            // OrderBy is a stable sort on the records' own CompareTo, so lower-comparing records
            // come first and equal ones keep their list order.
            List<TRecordData> sorted = list.OrderBy(record => record, Comparer<TRecordData>.Default).ToList();
            list.Clear();
            foreach (TRecordData record in sorted)
            {
                // Checked before the duplicate test, so at most TableSize records are kept.
                if (list.Count == TableSize)
                    break;
                if (!list.Exists(kept => duplicateFilter.Equals(kept, record)))
                    list.Add(record);
            }
        }
    }
}
