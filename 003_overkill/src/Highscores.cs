using System;
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;

using Ixrero.IO;
using Ixrero.Serialization;
using Ixrero.Threading;

namespace Ixrero
{
    #region Basic Scoring Records
    /// <summary>
    /// A basic score record class that can be used for high scores .  It is up
    /// to the client to subclass this to add any additional information they want to store.
    /// 
    /// It must:
    /// 1) Have a default constructor
    /// 2) Implement the IComparable interface
    /// 3) Implement the GetKeyIdentifier() method
    /// 4) Implement the GetGroupIdentifier() method
    /// 
    /// </summary>
    public abstract class BaseScoreRecord : Highscore, IComparable
    {
        /// <summary>
        /// An ascending sort on this result must put the best record first.
        /// </summary>
        public abstract int CompareTo(object other);

        /// <summary>
        /// Override this method to return a unique identifier (i.e. key) for a score for use with a global
        /// (i.e. across hardware platforms) leaderboard.
        /// 
        /// e.g. often this will be the player's gamertag 
        /// </summary>
        /// <returns>A unique identifier (i.e. key) for a score</returns>
        public abstract string GetKeyIdentifier();

        /// <summary>
        /// Override this method to return a group ID.  Groups are used to sort scored so that only scores
        /// from one group are displayed simultaneously
        /// 
        /// e.g. By level, by multiplayer versus coop, etc.
        /// </summary>
        /// <returns>A unique group identifier</returns>
        public abstract string GetGroupIdentifier();
    }

    /// <summary>
    /// A basic high score record that can be used in the high score table.  It is up
    /// to the client to subclass this to add any additional information that they want to store.
    /// 
    /// Note: The record is compared to other records based on its score and the level is
    /// used as the group identifier.  The high scores are only compared to other scores that have
    /// the same level.
    /// </summary>
    public class BasicScoreRecord : BaseScoreRecord
    {
        #region Data
        /// <summary>
        /// The player's name.  This should be unique for the leader boards
        /// </summary>
        protected string m_name;

        /// <summary>
        /// The Level that the score took place in.  This is used as the group identifier
        /// </summary>
        protected string m_level;

        /// <summary>
        /// The player's score
        /// </summary>
        protected float m_score;
        #endregion

        #region Construction
        /// <summary>
        /// Default Constructor.
        ///
        /// Needed for for the serialization class to work.
        /// </summary>
        public BasicScoreRecord()
        {
            // Non-null defaults, so a record made without arguments still has a usable name and
            // level.
            m_name = "Default";
            m_score = 0;
            m_level = "None";
        }

        /// <summary>
        /// Convenience constructor to initialize a BasicScoreRecord
        /// </summary>
        /// <param name="name">The player's name</param>
        /// <param name="score">The player's score</param>
        /// <param name="level">The level that the player got the score in</param>
        public BasicScoreRecord(string name, float score, string level)
        {
            m_name = name;
            m_score = score;
            m_level = level;
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// Also serves as the leaderboard key through GetKeyIdentifier.
        /// </summary>
        public override string Name
        {
            get { return m_name; }
            set { m_name = value; }
        }


        public float Score
        {
            get { return m_score; }
            set { m_score = value; }
        }

        /// <summary>
        /// Implements IComparable so that the scores can be properly sorted.
        /// 
        /// In general you should have your own sorting method for each type of 
        /// sorting you want to do for any custom subclasses of this class.
        /// </summary>
        /// <param name="other">What to compare to</param>
        /// <returns>Returns -1 if we are bigger, 0 if equal and 1 if less</returns>
        public override int CompareTo(object other)
        {
            BasicScoreRecord os = other as BasicScoreRecord;

            // other must be a BasicScoreRecord. Anything else, or null, leaves os null and this
            // line throws. For example, scores 120 against 80 give -1, so 120 sorts first, and
            // equal scores give 0.
            if (m_score < os.m_score)
            {
                return 1;
            }
            else if (m_score > os.m_score)
            {
                return -1;
            }

            return 0;
        }


        /// <summary>
        /// Key that identifies the player the score belongs to
        /// </summary>
        /// <returns>The player's name</returns>
        public override string GetKeyIdentifier()
        {
            return m_name;
        }

        /// <summary>
        /// Changing this moves the record into another group, since it is the group identifier.
        /// </summary>
        public string Level
        {
            get { return m_level; }
            set { m_level = value; }
        }

        /// <summary>
        /// Group identifier that uniquely identifies which category of records this record belongs to.
        /// 
        /// Note that records will only be sorted (i.e. compared ) with each other if they have the same
        /// group identifier (as obtained from the record's GetGroupIdentifier() method)
        /// 
        /// Here the level is used as the group identifier.  This means
        /// that we'll get a table of high scores for each level.
        /// </summary>
        /// <returns>The Level</returns>
        public override string GetGroupIdentifier()
        {
            return m_level;
        }
 
        #endregion
    }
    #endregion 

    /// <summary>
    /// What every record in a HighscoresTable has: who, whether it was scored on this machine, and when.
    /// </summary>
    public abstract class Highscore
    {
        public abstract string Name { get; set; }

        /// <summary> True for scores made on this machine; set again on loading, never stored. </summary>
        [DontSerialize]
        public bool IsLocal { get; set; }

        public DateTime When { get; set; }
    }

    /// <summary>
    /// A HighscoresTable record with a score: best (highest) first, by BasicScoreRecord's rules.
    /// </summary>
    public class BasicHighscore : BasicScoreRecord, IComparable<BasicHighscore>
    {
        /// <summary>
        /// Delegates to the object overload, so generic sorts also order by score, highest first.
        /// </summary>
        public int CompareTo(BasicHighscore other)
        {
            return CompareTo((object)other);
        }
    }
}
