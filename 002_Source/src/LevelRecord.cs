/*
 * Holds score lists per level and moves them to and from the XML nodes that the leaderboard code
 * finds under the Data root. A level node has a name element plus Record children, each with name
 * and score elements. Load appends those records to highScores, and Save writes highScores back in
 * the same shape, reusing, trimming or cloning Record nodes as needed. ScoreRecord sorts highest
 * score first, which is the order the table is shown in.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using System.Xml;
using System.Globalization;
using Microsoft.Xna.Framework.GamerServices;

namespace GardaRix
{
    /// <summary>
    /// Holds one LevelRecord per named level node, as filled by LoadHighScoresAll.
    /// </summary>
    public class LevelRecordTable
    {
        public List<LevelRecord> table;
        public LevelRecordTable()
        {
            if (table == null)
                table = new List<LevelRecord>();
        }
    }

    public class LevelRecord
    {
        public string name;
        /// <summary>
        /// Number of Record children in the node last loaded or saved, counted before any change.
        /// </summary>
        public int count;

        public List<ScoreRecord> highScores;

        public LevelRecord(string n)
        {
            name = n;
            if (highScores == null)
                highScores = new List<ScoreRecord>();
        }

        public LevelRecord()
        {
            if (highScores == null)
                highScores = new List<ScoreRecord>();
        }

        public void Load(XmlNode node)
        {
            // Load appends to highScores rather than replacing it, so callers clear the list first
            // when they need a fresh one.
            name = (node["name"]).InnerText;
            count = CountEntries(node);
            try
            {
                XmlNode child = node.FirstChild;
                while (child != null)
                {
                    if (child.Name.Equals("Record"))
                    {
                        // Scores are parsed as decimals with the invariant culture, so "1234.5"
                        // reads the same on every locale. Any failure ends the loop silently, and
                        // the records already added are kept.
                        highScores.Add(new ScoreRecord((child["name"]).InnerText, (float)Decimal.Parse((child["score"]).InnerText, NumberFormatInfo.InvariantInfo)));

                    }

                    child = child.NextSibling;
                }

            }
            catch { }
        }

        public void Save(XmlNode node)
        {
            // Save takes the name from the node and does not write it.
            name = (node["name"]).InnerText;
            count = CountEntries(node);

            XmlNode child = node.FirstChild;
            int index = 0;
            // Record children are overwritten in document order with the rows in list order.
            while (child != null && index < highScores.Count)
            {
                if (child.Name.Equals("Record"))
                {
                    (child["name"]).InnerText = highScores[index].name;
                    (child["score"]).InnerText = highScores[index].score.ToString(NumberFormatInfo.InvariantInfo);
                    index++;
                }
                child = child.NextSibling;
            }
            // XML nodes are left after the last written row. The loop stepped one past the last
            // written Record, so stepping back finds it, and trailing children are removed until
            // that Record is last. For example, with 5 Records and 3 rows, the 5th and 4th are
            // removed.
            if (child != null)
            {
                // remove the records that are no longer needed
                child = child.PreviousSibling;
                do
                {
                    node.RemoveChild(node.LastChild);

                } while (child != node.LastChild);

            }
            else
            {
                // When the node runs out of Records, the last child is cloned for each remaining
                // row and appended.
                while (index < highScores.Count)
                {
                    child = node.LastChild;
                    XmlNode val = child.Clone();
                    (val["name"]).InnerText = highScores[index].name;
                    (val["score"]).InnerText = highScores[index].score.ToString(NumberFormatInfo.InvariantInfo);

                    child.ParentNode.InsertAfter(val, child);
                    index++;
                }

            }

        }

        /// <summary>
        /// Keeps the first row for each name and drops later ones with the same name.
        /// </summary>
        public void CleanOutDoubles()
        {
            for (int i = 0; i < highScores.Count; i++)
            {
                for (int j = i + 1; j < highScores.Count; j++)
                {
                    if (highScores[i].name.Equals(highScores[j].name))
                    {
                        highScores.Remove(highScores[j]);
                        // Stepping j back makes up for the shift after a removal, so the row that
                        // moved into slot j is still checked.
                        j--;
                    }

                }

            }
        }

        public void CleanOutDoublesAdditive()
        {
            for (int i = 0; i < highScores.Count; i++)
            {
                for (int j = i + 1; j < highScores.Count; j++)
                {
                    if (highScores[i].name.Equals(highScores[j].name))
                    {
                        // Rows with the same name are merged by summing their scores into the
                        // first one, so 100 and 250 become 350.
                        highScores[i].score = highScores[i].score + highScores[j].score;
                        highScores.Remove(highScores[j]);
                        j--;
                    }

                }

            }
        }

        public int CountEntries(XmlNode node)
        {
            XmlNode child = node.FirstChild;
            int entries = 0;
            while (child != null)
            {
                if (child.Name.Equals("Record"))
                    entries++;

                child = child.NextSibling;
            }
            return entries;
        }
    };

    public class ScoreRecord : IComparable<ScoreRecord>
    {
        public string name;
        public float score;

        public ScoreRecord(string n, float t)
        {
            name = n;
            score = t;
        }

        public ScoreRecord()
        {
        }

        public int CompareTo(ScoreRecord other)
        {
            // The comparison is reversed so that sorting puts higher scores first: 300 comes
            // before 100.
            return other.score.CompareTo(score);
        }
    }


}
