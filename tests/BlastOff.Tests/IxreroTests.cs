/*
 * Unit tests for the Ixrero library: highscore tables (ranking, best score per player, merging
 * local with global, saving and loading in the per-user SavedGames folder, sending over a stream),
 * the reflection-based binary serializer, the lock-free stack under parallel use, DummyAsyncJob's
 * completion modes, 2D shape collision with projections, MathUtil helpers and Random ranges, and
 * the LiveShareConnection moving between states on sign-in and sign-out. Most tests build their
 * objects directly. The last needs an IxreroGame, supplied by the empty ShareGame, and reads the
 * connection's private state by reflection.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;

using Ixrero;
using Ixrero.LiveSharing;
using Ixrero.Serialization;
using Ixrero.Threading;

using Xunit;

namespace BlastOff.Tests
{
    public class IxreroTests
    {
        [Fact]
        public void HighscoresTable_KeepsBestPerPlayerPerTable_AndCombinesLocalWithGlobal()
        {
            var table = new BasicHighscoresTable<int>();
            // Players P0 to P11 score 0 to 11 in table 1; the local list keeps ten, so P0 and P1
            // fall out and P11 down to P2 come back highest first.
            for (int i = 0; i < 12; i++)
                table.AddHighscore(1, "P" + i, new BasicHighscore { Score = i });
            // A lower second score for P11 does not replace its 11, so each player keeps only
            // their best entry per table.
            table.AddHighscore(1, "P11", new BasicHighscore { Score = 5 });
            table.AddHighscore(2, "Q", new BasicHighscore { Score = 1 });
            // A global 10.5 ranks between P11 (11) and P10 (10) in the combined list, which is
            // also cut to ten, so P2 drops off the end.
            table.Debug_AddGlobalHighscore(1, "Remote", new BasicHighscore { Score = 10.5f });

            Assert.Equal(Enumerable.Range(2, 10).Reverse().Select(i => "P" + i), table.GetLocalHighscores(1).Select(s => s.Name));
            Assert.Equal("Q", Assert.Single(table.GetLocalHighscores(2)).Name);
            Assert.Equal(new[] { "P11", "Remote", "P10", "P9", "P8", "P7", "P6", "P5", "P4", "P3" }, table.GetCombinedHighscores(1).Select(s => s.Name));
        }

        [Fact]
        public void HighscoresTable_SurvivesSaveLoadAndTransmitRecieve()
        {
            // A unique title gives each run its own save folder, which the finally block deletes
            // whether or not the asserts pass.
            string title = "IxreroTests-" + Guid.NewGuid().ToString("N");
            try
            {
                var table = new BasicHighscoresTable<int>();
                table.AddHighscore(1, "Ann", new BasicHighscore { Score = 7 });
                table.AddHighscore(1, "Bob", new BasicHighscore { Score = 3 });
                table.AddHighscore(1, "Cy", new BasicHighscore { Score = 9 });
                table.Save(title, false);

                var loaded = new BasicHighscoresTable<int>();
                loaded.Load(title, true);
                // Loaded local scores rank Cy 9, Ann 7, Bob 3, so ElementAt(1) is Ann's 7, marked
                // local because it came from the save.
                BasicHighscore local = loaded.GetLocalHighscores(1).ElementAt(1);
                Assert.True(local.IsLocal);
                Assert.Equal(("Ann", 7f), (local.Name, local.Score));
                Assert.All(loaded.GetGlobalHighscores(1), s => Assert.False(s.IsLocal));
                Assert.Equal(new[] { "Cy", "Ann", "Bob" }, loaded.GetCombinedHighscores(1).Select(s => s.Name));

                var stream = new MemoryStream();
                // Transmit writes the whole table to the stream; a fresh table receiving it files
                // every score as global, keeps no local ones and raises HighscoresChanged with
                // RecievedNewScores set.
                table.Transmit(new BinaryWriter(stream));
                stream.Position = 0;
                var remote = new BasicHighscoresTable<int>();
                bool changed = false;
                remote.HighscoresChanged += (sender, e) => changed = e.RecievedNewScores;
                remote.Recieve(new BinaryReader(stream));
                BasicHighscore received = remote.GetGlobalHighscores(1).ElementAt(1);
                Assert.Equal(("Ann", 7f, false), (received.Name, received.Score, received.IsLocal));
                Assert.Empty(remote.GetLocalHighscores(1));
                Assert.True(changed);
            }
            finally
            {
                // The table was saved under LocalApplicationData/SavedGames/<title>, so that
                // folder is removed recursively.
                Directory.Delete(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "SavedGames", title), true);
            }
        }

        /// <summary>
        /// Token writes itself through IBinarySerilization, so the serializer must hand it the
        /// writer or reader instead of walking its members; a Token built with the parameterless
        /// constructor holds null text until Deserialize reads it.
        /// </summary>
        public class Token : IBinarySerilization
        {
            string m_text;

            public Token() { }
            public Token(string text) { m_text = text; }
            public string Text { get { return m_text; } }

            public void Serialize(BinaryWriter writer) { writer.Write(m_text); }
            public void Deserialize(BinaryReader reader) { m_text = reader.ReadString(); }
        }

        /// <summary>
        /// Record gathers the cases the serializer must handle: a string, an ignored property, a
        /// DateTime, an IBinarySerilization object, a null one, a bool, a list and a public field.
        /// </summary>
        public class Record
        {
            public string Name { get; set; }
            [DontSerialize]
            public int Secret { get; set; }
            public DateTime When { get; set; }
            public Token Tag { get; set; }
            public Token Missing { get; set; }
            public bool Flag { get; set; }
            public List<int> Items { get; set; }
            public double Field;
        }

        [Fact]
        public void BinarySerialization_RoundTripsRecord_LeavesOutDontSerialize_UsesIBinarySerilization()
        {
            var stream = new MemoryStream();
            var when = new DateTime(2010, 5, 4, 3, 2, 1);
            // Secret goes in as 42 but must come back as the int default 0, because DontSerialize
            // keeps it out of the stream.
            new BinaryWriter(stream).Serialize(new Record { Name = "n", Secret = 42, When = when, Tag = new Token("t"), Flag = true, Items = new List<int> { 1 }, Field = 1.5 });
            stream.Position = 0;
            Record copy = new BinaryReader(stream).Deserialize<Record>();

            Assert.Equal(("n", 0, when, "t", true, 1.5), (copy.Name, copy.Secret, copy.When, copy.Tag.Text, copy.Flag, copy.Field));
            Assert.Null(copy.Missing);
            Assert.NotNull(copy.Items); // a type with an indexer: its indexer is not a member to write
            // The reader must consume exactly what the writer produced, with nothing left unread.
            Assert.Equal(stream.Length, stream.Position);
        }

        [Fact]
        public void LFStack_PopsLastInFirst_AndIsSafeFromSeveralThreads()
        {
            var stack = new LFStack<int>();
            stack.Push(1);
            stack.Push(2);
            stack.Push(3);
            int item;
            // Three pushes pop back in reverse order, and a pop on the empty stack reports false
            // instead of throwing.
            Assert.True(stack.Pop(out item) && item == 3);
            Assert.True(stack.Pop(out item) && item == 2);
            Assert.True(stack.Pop(out item) && item == 1);
            Assert.False(stack.Pop(out item));

            // Four threads push 5000 distinct values each (thread t pushes t*5000 to t*5000+4999),
            // then four threads drain the stack; sorted, the popped values must be exactly 0 to
            // 19999, so nothing was lost or popped twice.
            Parallel.For(0, 4, t => { for (int i = 0; i < 5000; i++) stack.Push(t * 5000 + i); });
            var popped = new ConcurrentBag<int>();
            Parallel.For(0, 4, t => { int v; while (stack.Pop(out v)) popped.Add(v); });
            Assert.Equal(Enumerable.Range(0, 20000), popped.OrderBy(v => v));
        }

        [Fact]
        public void DummyAsyncJob_CompletesSynchronouslyAndOnAWorkerThread()
        {
            // Judged by the asserts, a job made with both flags true is already complete and
            // synchronous, returning the given result and state.
            var sync = new DummyAsyncJob<int>(5, true, true, "state");
            Assert.True(sync.IsCompleted && sync.CompletedSynchronously);
            Assert.Equal((5, "state"), (sync.Result, sync.AsyncState));

            // With the second flag false it completes elsewhere, so the test waits up to 5 s on
            // AsyncWaitHandle before reading Result.
            var async = new DummyAsyncJob<int>(7, true, false, null);
            Assert.True(async.AsyncWaitHandle.WaitOne(5000));
            Assert.True(async.IsCompleted);
            Assert.False(async.CompletedSynchronously);
            Assert.Equal(7, async.Result);

            // With the first flag false the job does not report completion.
            Assert.False(new DummyAsyncJob<int>(9, false, false, null).IsCompleted);
        }

        /// <summary>
        /// A 10 by 10 square from the origin, corners listed in order around its edge.
        /// </summary>
        static readonly Vector2[] Square = { new Vector2(0, 0), new Vector2(10, 0), new Vector2(10, 10), new Vector2(0, 10) };

        [Fact]
        public void ColSimpleShape2D_ReportsPointAndSphereCollisionsWithProjections()
        {
            var solid = new ColSimpleShape2D(ColSimpleShape2D.ShapeType.Solid, Square);
            var empty = new ColSimpleShape2D(ColSimpleShape2D.ShapeType.Empty, Square);
            var boundary = new ColSimpleShape2D(ColSimpleShape2D.ShapeType.Boundary, Square);
            Vector2 proj;

            // The expected projection is the point minus its nearest edge point: (5, 2) is inside
            // and nearest (5, 0), giving (0, 2); (-3, 5) is outside and nearest (0, 5), giving
            // (-3, 0).
            Assert.True(solid.Collision(new Vector2(5, 2), out proj));
            Assert.Equal(new Vector2(0, 2), proj);
            Assert.False(solid.Collision(new Vector2(-3, 5), out proj));
            Assert.Equal(new Vector2(-3, 0), proj);

            // Empty inverts solid: being inside is no collision and being outside is one, with the
            // same projection.
            Assert.False(empty.Collision(new Vector2(5, 2), out proj));
            Assert.True(empty.Collision(new Vector2(-3, 5), out proj));
            Assert.Equal(new Vector2(-3, 0), proj);

            // A boundary never collides and is an open strip: its closing edge (0,10)-(0,0) is not there.
            Assert.False(boundary.Collision(new Vector2(5, 2), out proj));
            Assert.False(boundary.Collision(new Vector2(-3, 5), out proj));
            // With the left edge absent, the nearest point to (-3, 5) is the corner (0, 0), so the
            // projection is the point itself.
            Assert.Equal(new Vector2(-3, 5), proj);

            Vector3 proj3;
            // A sphere centred at (5, -3) lies 3 from the bottom edge; with radius 4 it overlaps
            // by 1 and the result is (0, 1, 0), with radius 2 it falls 1 short and the result is
            // (0, -1, 0).
            Assert.True(solid.Collision(new ColSphere(new Vector3(5, -3, 0), 4), out proj3));
            Assert.Equal(new Vector3(0, 1, 0), proj3);
            Assert.False(solid.Collision(new ColSphere(new Vector3(5, -3, 0), 2), out proj3));
            Assert.Equal(new Vector3(0, -1, 0), proj3);
            // Inside the empty square, centre (5, 8) is 2 from the top edge, so radius 3 crosses
            // it by 1 along +Y.
            Assert.True(empty.Collision(new ColSphere(new Vector3(5, 8, 0), 3), out proj3));
            Assert.Equal(new Vector3(0, 1, 0), proj3);
        }

        [Fact]
        public void MathUtil_WrapsAndBounds_RandomStaysInRange()
        {
            // Wrap maps 370 to 10 and -10 to 350 but leaves 360 at the upper bound, so that end is
            // inclusive; Between is inclusive at its upper bound too, and 10.5 lies past it.
            Assert.Equal(10f, MathUtil.Wrap(370, 0, 360));
            Assert.Equal(350f, MathUtil.Wrap(-10, 0, 360));
            Assert.Equal(360f, MathUtil.Wrap(360, 0, 360));
            Assert.True(MathUtil.Between(10, 0, 10));
            Assert.False(MathUtil.Between(10.5f, 0, 10));

            var random = new Ixrero.Random();
            var bools = Enumerable.Range(0, 200).Select(i => random.NextBool()).ToList();
            Assert.Contains(true, bools);
            Assert.Contains(false, bools);
            for (int i = 0; i < 1000; i++)
            {
                float f = random.NextFloat(-2, 5);
                double d = random.NextDouble(10, 11);
                // Ranged floats and doubles must stay within [min, max), and the no-argument
                // NextFloat below 1.
                Assert.True(f >= -2 && f < 5 && d >= 10 && d < 11 && random.NextFloat() < 1);
            }
        }
        /// <summary>
        /// The smallest concrete IxreroGame: its draw and update overrides do nothing, as the test
        /// only needs a game that holds a share connection.
        /// </summary>
        class ShareGame : IxreroGame
        {
            protected override void HBDraw(GameTime gameTime) { }
            protected override void HBUpdate(GameTime gameTime) { }
        }

        [Fact]
        public void LiveShareConnection_SignsInCreatesAndUpdatesOnTheLiveStandIn()
        {
            // SignedInGamers is static and shared, so its contents are saved, cleared for this
            // test and restored in finally.
            var others = Gamer.SignedInGamers.ToList();
            Gamer.SignedInGamers.Clear();
            try
            {
                using (var game = new ShareGame())
                {
                    game.InitializeLiveShareConnection();
                    Guide.ShowSignIn(1, true);
                    // m_state is private, so it is read by reflection and compared by its name.
                    FieldInfo state = typeof(LiveShareConnection).GetField("m_state", BindingFlags.NonPublic | BindingFlags.Instance);

                    // Finds nothing MaxAttemptsBeforeServerCreation times, then hosts its own session and keeps updating it.
                    for (int i = 0; i < LiveShareConnection.MaxAttemptsBeforeServerCreation; i++)
                    {
                        game.ShareConnection.Update();
                        Assert.Equal("Disconnected", state.GetValue(game.ShareConnection).ToString());
                    }
                    // Two updates beyond the attempt limit are needed before the state reads
                    // Connected.
                    game.ShareConnection.Update();
                    game.ShareConnection.Update();
                    Assert.Equal("Connected", state.GetValue(game.ShareConnection).ToString());

                    // The live gamer signs out: the session is left and the connection looks for another.
                    var signedOut = (EventHandler<SignedOutEventArgs>)typeof(SignedInGamer).GetField("SignedOut", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
                    signedOut(null, new SignedOutEventArgs(Gamer.SignedInGamers[0]));
                    Assert.Equal("Disconnected", state.GetValue(game.ShareConnection).ToString());
                    game.ShareConnection.Update();
                }
            }
            finally
            {
                Gamer.SignedInGamers.Clear();
                others.ForEach(Gamer.SignedInGamers.Add);
            }
        }
    }
}
