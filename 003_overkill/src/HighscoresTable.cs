/*
 * Keeps per-table high score lists in two dictionaries: one for scores made on this machine, and
 * one global set that also takes scores from other machines over the live-sharing protocol. New
 * local records go into both dictionaries through the static AddHighscore. Received or loaded data
 * is read by Deserialize and folded in by Merge. Both paths pass each changed list to
 * SortAndClipList with a duplicate-player filter. Public members marked Synchronized lock on the
 * table instance, and HighscoresChanged is raised while that lock is held.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;

using Ixrero.IO;
using Ixrero.LiveSharing;
using Ixrero.Serialization;



namespace Ixrero
{
    public partial class HighscoresTable<TTableId, TRecordData>
        : ILiveSharedDataProtocol
        where TTableId : IEquatable<TTableId>
        where TRecordData : Highscore, IComparable<TRecordData>
    {
        /// <summary>
        /// Event data for HighscoresChanged. RecievedNewScores is true when scores came from
        /// Recieve or Debug_AddGlobalHighscore, and false when a local AddHighscore kept its new
        /// record.
        /// </summary>
        public class HighscoreEvent : EventArgs
        {
            public HighscoreEvent(HighscoresTable<TTableId, TRecordData> table, bool recievedNewScores)
            {
                Table = table;
                RecievedNewScores = recievedNewScores;
            }

            public HighscoresTable<TTableId, TRecordData> Table { get; private set; }
            public bool RecievedNewScores { get; private set; }
        }

        public event EventHandler<HighscoreEvent> HighscoresChanged;

        /// <summary>
        /// Global lists hold every local submission plus whatever Recieve and Load bring in. Local
        /// lists hold AddHighscore submissions and the local save file. The same record object can
        /// sit in both.
        /// </summary>
        Dictionary<TTableId, List<TRecordData>> m_globalHighscores = new Dictionary<TTableId, List<TRecordData>>();
        Dictionary<TTableId, List<TRecordData>> m_localHighscores = new Dictionary<TTableId, List<TRecordData>>();

        #region Live Sharing
        /// <summary>
        /// Only the global dictionary is sent. It also gets every local submission, so peers
        /// receive local scores through it.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public void Transmit(BinaryWriter outputStream)
        {
            Serialize(outputStream, m_globalHighscores);
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public void Recieve(BinaryReader inputStream)
        {
            // Received records are flagged non-local, because IsLocal is never serialized. They
            // are then merged per table, so existing lists go back through SortAndClipList.
            Merge(m_globalHighscores, Deserialize(inputStream, false));
            if (HighscoresChanged != null)
                HighscoresChanged(this, new HighscoreEvent(this, true));
        }
        #endregion

        [MethodImpl(MethodImplOptions.Synchronized)]
        public IEnumerable<TRecordData> GetGlobalHighscores(TTableId table)
        {
            // Returns a copy as an array, so callers can enumerate it after the lock is released
            // while AddHighscore or Recieve change the stored list. Unknown tables yield the
            // shared empty array, not null.
            List<TRecordData> result;
            if (m_globalHighscores.TryGetValue(table, out result))
                return result.ToArray();
            else
                return EmptyTable;
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public IEnumerable<TRecordData> GetLocalHighscores(TTableId table)
        {
            List<TRecordData> result;
            if (m_localHighscores.TryGetValue(table, out result))
                return result.ToArray();
            else
                return EmptyTable;
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public IEnumerable<TRecordData> GetCombinedHighscores(TTableId table)
        {
            // Both getters hand back copies, so the concatenation below leaves the stored lists
            // untouched.
            IEnumerable<TRecordData> globalScores = GetGlobalHighscores(table);
            IEnumerable<TRecordData> localScores = GetLocalHighscores(table);

            if ((globalScores != null) && (localScores != null))
            {
                var table_highscores = localScores.Concat(globalScores).ToList();

                // Local records come first in the concatenation. The filter is built with
                // combining on, so a local and a global record with the same name are compared by
                // score rather than always treated as duplicates.
                SortAndClipList(table_highscores, new HighScoreDuplicatePlayerFilter(true));
                return table_highscores;
            }
            else if (localScores != null)
            {
                return localScores;
            }
            else if (globalScores != null)
            {
                return globalScores;
            }
            else
                return EmptyTable;
        }

        /// <summary>
        /// One zero-length array per closed generic type, shared by every empty result.
        /// </summary>
        static IEnumerable<TRecordData> EmptyTable = new TRecordData[0];

        #region Serialization
        /// <summary>
        /// Layout: the dictionary count as Int32, then for each table the key through the
        /// reflection serializer, the record count as Int32, and each record. Deserialize must read
        /// in exactly this order.
        /// </summary>
        static void Serialize(BinaryWriter writer, IDictionary<TTableId, List<TRecordData>> dictionary)
        {
            writer.Write(dictionary.Count);
            foreach (var item in dictionary)
            {
                writer.Serialize(item.Key);
                writer.Write(item.Value.Count);
                foreach (var score in item.Value)
                {
                    writer.Serialize(score);
                }
            }
        }

        static Dictionary<TTableId, List<TRecordData>> Deserialize(BinaryReader reader, bool isLocal)
        {
            // The count is taken from the stream as is. A negative value makes the Dictionary
            // constructor throw ArgumentOutOfRangeException.
            int dictionarySize = reader.ReadInt32();

            Dictionary<TTableId, List<TRecordData>> result = new Dictionary<TTableId, List<TRecordData>>(dictionarySize);

            for (int i = 0; i < dictionarySize; i++)
            {
                List<TRecordData> records = new List<TRecordData>();

                TTableId key = reader.Deserialize<TTableId>();
                // Add throws ArgumentException if the stream repeats a table key. The list is
                // registered before it is filled, which works because it is filled through the
                // same reference.
                result.Add(key, records);
                int recordCount = reader.ReadInt32();
                for (int j = 0; j < recordCount; j++)
                {
                    TRecordData record = reader.Deserialize<TRecordData>();
                    // IsLocal carries DontSerialize, so it is restored here from the caller: false
                    // for received data and the Global file, true for the Local file.
                    record.IsLocal = isLocal;
                    records.Add(record);
                }                
            }

            return result;
        }

        /// <summary>
        /// Tables already present get the incoming records appended, and the list is re-run through
        /// SortAndClipList with the default filter, under which any two records with the same name
        /// match. New tables take the incoming list object itself, not a copy.
        /// </summary>
        static void Merge(Dictionary<TTableId, List<TRecordData>> dest, Dictionary<TTableId, List<TRecordData>> src)
        {
            foreach (var srcItem in src)
            {
                List<TRecordData> dstValue;
                if (dest.TryGetValue(srcItem.Key, out dstValue))
                {
                    dstValue.AddRange(srcItem.Value);
                    SortAndClipList(dstValue, new HighScoreDuplicatePlayerFilter());
                }
                else
                {
                    dest.Add(srcItem.Key, srcItem.Value);
                }
            }
        }

        /// <summary>
        /// Creates the table's list on first use, appends, then calls SortAndClipList. The result
        /// is true only if this exact instance is still in the list afterwards. Reference
        /// comparison means an equal-looking record from another source does not count.
        /// </summary>
        static bool AddHighscore(Dictionary<TTableId, List<TRecordData>> dict, TTableId table, TRecordData score)
        {
            List<TRecordData> toUpdate;
            if (!dict.TryGetValue(table, out toUpdate))
                dict[table] = toUpdate = new List<TRecordData>();

            toUpdate.Add(score);

            SortAndClipList(toUpdate, new HighScoreDuplicatePlayerFilter());

            return toUpdate.Exists((item) => { return ReferenceEquals(item, score); });
        }
        #endregion

        [MethodImpl(MethodImplOptions.Synchronized)]
        public void AddHighscore(TTableId table, string PlayerName, TRecordData record)
        {
            // The record is stamped before insertion: the caller's name, IsLocal true, and the
            // current local time.
            record.Name = PlayerName;
            record.IsLocal = true;
            record.When = DateTime.Now;

            // The same instance goes into both dictionaries. Only the local result decides whether
            // the event fires, and it fires with RecievedNewScores false.
            bool isLocalScoreSubmitted = AddHighscore(m_localHighscores, table, record);
            AddHighscore(m_globalHighscores, table, record);

            if (HighscoresChanged != null && isLocalScoreSubmitted)
                HighscoresChanged(this, new HighscoreEvent(this, false));
        }
        /// <summary>
        /// Looks up the signed-in gamer at that index and forwards to the SignedInGamer overload,
        /// which uses the gamertag as the name. The lock is taken only in the string overload.
        /// </summary>
        public void AddHighscore(TTableId table, PlayerIndex idx, TRecordData record)
        {
            AddHighscore(table, Gamer.SignedInGamers[idx], record);
        }

        public void AddHighscore(TTableId table, SignedInGamer player, TRecordData record)
        {
            AddHighscore(table, player.Gamertag, record);
        }

        /// <summary>
        /// This should only be used to simulate a highscores table from the server.
        /// It acts exactly the same as AddHighscore except it does not add it to the local highscores table.
        /// </summary>
        /// <param name="table"></param>
        /// <param name="PlayerName"></param>
        /// <param name="record"></param>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public void Debug_AddGlobalHighscore(TTableId table, string PlayerName, TRecordData record)
        {
            record.Name = PlayerName;
            record.IsLocal = false;
            record.When = DateTime.Now;

            AddHighscore(m_globalHighscores, table, record);

            // The event fires whether or not the record is still in the global list.
            if (HighscoresChanged != null)
                HighscoresChanged(this, new HighscoreEvent(this, true));
        }


        #region Loading and Saving
        [MethodImpl(MethodImplOptions.Synchronized)]
        public void Save(FileContainer container)
        {
            // FileMode.Create replaces any earlier file of this name. A null stream skips that
            // dictionary, and the other one is still written.
            Stream output = container.OpenFile("Global.Highscores", FileMode.Create);
            if (output != null)
            {
                BinaryWriter writer = new BinaryWriter(output);
                Serialize(writer, m_globalHighscores);
            }

            output = container.OpenFile("Local.Highscores", FileMode.Create);
            if (output != null)
            {
                BinaryWriter writer = new BinaryWriter(output);
                Serialize(writer, m_localHighscores);
            }
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public void Load(FileContainer container)
        {
            // Each file is read in its own try with an empty catch. A missing or unreadable global
            // file does not stop the local one, and no error is reported. Merge runs only after
            // Deserialize finishes, so a read failure leaves that dictionary unchanged.
            try
            {
                Stream input = container.OpenFile("Global.Highscores", FileMode.Open);
                if (input != null)
                {
                    BinaryReader reader = new BinaryReader(input);
                    // Merging rather than replacing keeps scores already in memory and combines
                    // them with the saved ones.
                    Merge(m_globalHighscores, Deserialize(reader, false));
                }
            }
            catch
            {
            }

            try
            {
                Stream input = container.OpenFile("Local.Highscores", FileMode.Open);
                if (input != null)
                {
                    BinaryReader reader = new BinaryReader(input);
                    Merge(m_localHighscores, Deserialize(reader, true));
                }
            }
            catch
            {
            }
        }

        public void Save(String FileContainerName, bool ForceDeviceSelect)
        {
            // The table is written into a fresh container before the container is saved, so both
            // files are in it when it is stored.
            FileContainer file = new FileContainer(FileContainerName);
            Save(file);
            file.Save(true, true, ForceDeviceSelect);
        }

        public void Save(PlayerIndex SaveToAccount, String FileContainerName, bool ForceDeviceSelect)
        {
            FileContainer file = new FileContainer(FileContainerName);
            Save(file);
            file.Save(SaveToAccount, true, true, ForceDeviceSelect);
        }

        public void Load(String FileContainerName, bool ForceDeviceSelect)
        {
            FileContainer file = new FileContainer(FileContainerName);
            // The container is loaded from storage first, so Load(FileContainer) finds the files
            // it parses.
            file.Load(false, ForceDeviceSelect);
            Load(file);
        }

        public void Load(PlayerIndex LoadFromAccount, String FileContainerName, bool ForceDeviceSelect)
        {
            FileContainer file = new FileContainer(FileContainerName);
            file.Load(LoadFromAccount, false, ForceDeviceSelect);
            Load(file);
        }
        #endregion

        /// <summary>
        /// Equality used with SortAndClipList to find one player listed twice. With combining off,
        /// a matching Name is enough.
        /// </summary>
        class HighScoreDuplicatePlayerFilter : IEqualityComparer<TRecordData>
        {
            bool combineLocalAndGlobal;

            public HighScoreDuplicatePlayerFilter()
                : this(false)
            {
            }

            public HighScoreDuplicatePlayerFilter(bool CombineLocalAndGlobal)
            {
                combineLocalAndGlobal = CombineLocalAndGlobal;
            }

            /// <summary>
            /// With combining on, records with the same Name and the same IsLocal match. A
            /// local/global pair matches only when the local one sorts at or after the global one.
            /// With BasicHighscore, local 500 against global 700 gives CompareTo 1 and matches;
            /// local 700 against global 500 gives -1, so neither counts as a duplicate.
            /// </summary>
            public bool Equals(TRecordData x, TRecordData y)
            {
                if (x.Name.Equals(y.Name))
                {
                    if (!combineLocalAndGlobal)
                        return true;

                    if (x.IsLocal == y.IsLocal)
                        return true;

                    if (x.IsLocal)
                        return x.CompareTo(y) >= 0;
                    else
                        return x.CompareTo(y) <= 0;
                }
                return false;
            }

            public int GetHashCode(TRecordData obj)
            {
                // Name.GetHashCode throws if Name is null, as does Equals above.
                return obj.Name.GetHashCode() ^ obj.IsLocal.GetHashCode();
            }
        }



        /// <summary>
        /// Matches two records with the same name when x sorts at or after y by CompareTo. Its hash
        /// comes from the record's own GetHashCode, not from the name.
        /// </summary>
        class CombinedHighscoreFilter : IEqualityComparer<TRecordData>
        {
            public bool Equals(TRecordData x, TRecordData y)
            {
                if (x.Name.Equals(y.Name))
                {
                    return x.CompareTo(y) >= 0;
                }
                return false;
            }

            public int GetHashCode(TRecordData obj)
            {
                return obj.GetHashCode();
            }
        }
    }

    /// <summary>
    /// Table whose records are BasicHighscore, ordered by score with the higher first.
    /// </summary>
    public class BasicHighscoresTable<TTableId> : HighscoresTable<TTableId, BasicHighscore>
        where TTableId : IEquatable<TTableId>
    {
    }
}
