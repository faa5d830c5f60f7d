/*
 * Runs three parts of the game against a Game1 that is constructed but never run: the particle
 * system loading its effects and taking an emitter through spawn, move, draw and expiry; the
 * gravity grid bending points toward one planet; and the menu manager building an image widget
 * from a menu file. CreateDevice must come before anything that loads textures, and Step supplies
 * the per-update elapsed time.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using GardaRix;
using Ixrero;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Xunit;

namespace BlastOff.Tests
{
    /// <summary>
    /// The game's particles, gravity grid, image menu widget (run under Xvfb).
    /// </summary>
    public class GameTests
    {
        /// <summary>
        /// The game never runs, so its device exists only after the graphics device manager service
        /// is asked to create one.
        /// </summary>
        static GraphicsDevice CreateDevice(Game game)
        {
            ((IGraphicsDeviceManager)game.Services.GetService(typeof(IGraphicsDeviceManager))).CreateDevice();
            return game.GraphicsDevice;
        }

        static GameTime Step(double seconds)
        {
            // Total time stays zero and only elapsed time is set, so Step(0.1) advances an update
            // by a tenth of a second.
            return new GameTime(TimeSpan.Zero, TimeSpan.FromSeconds(seconds));
        }

        [Fact]
        public void Particles_LoadTheGameEffects_EmitterSpawnsAtSetPosAndExpires()
        {
            using (Game1 game = new Game1())
            {
                Particle particles = new Particle();
                particles.LoadParticleEffects("Content\\Particles\\particles.xml", game.Content, CreateDevice(game), "Particles");
                foreach (string name in new[] { "ShootingStar1", "ShootingStar2", "ShootingStar3", "Burning1", "Burning2", "Burning3", "Boost", "Ignition", "BlastOff", "Astro", "Warp", "Explode" })
                {
                    Assert.NotNull(particles.m_effects[name].m_texture);
                }

                ParticleEmitter emitter = particles.AddEmitter("BlastOff");
                emitter.SetPos(new Vector3(100, 200, 0));
                // The first 0.1 s update spawns a batch exactly at the emitter's position, before
                // any particle has moved.
                particles.Update(Step(0.1));
                int first = emitter.m_particles.Count;
                Assert.True(first > 0);
                Assert.All(emitter.m_particles, p => Assert.Equal(new Vector3(100, 200, 0), p.m_pos));

                // New particles are appended after index first and start at the emitter's new
                // spot, while older ones stay within 10 units of where they spawned, so particles
                // do not follow their emitter.
                emitter.SetPos(new Vector3(-500, 0, 0));
                particles.Update(Step(0.1));
                Assert.True(emitter.m_particles.Count > first);
                Assert.All(emitter.m_particles.Skip(first), p => Assert.Equal(new Vector3(-500, 0, 0), p.m_pos));
                Assert.All(emitter.m_particles.Take(first), p => Assert.True(Vector3.Distance(p.m_pos, new Vector3(100, 200, 0)) < 10));

                particles.Draw(Step(0.1), Matrix.CreateLookAt(new Vector3(0, 0, 3000), Vector3.Zero, Vector3.Up),
                    Matrix.CreatePerspectiveFieldOfView(MathHelper.PiOver4, 16 / 9f, 1, 10000));

                // Thirty more steps are 3 s, by which time every particle is gone and the emptied
                // emitter has been dropped from m_emitters.
                for (int i = 0; i < 30; i++)
                {
                    particles.Update(Step(0.1));
                }
                Assert.Empty(emitter.m_particles);
                Assert.Empty(particles.m_emitters);
            }
        }

        [Fact]
        public void Grid_PointsNearAPlanetArePulledTowardIt_FarPointsBarelyMove()
        {
            using (Game1 game = new Game1())
            {
                Game1.PlanetData data = new Game1.PlanetData();
                data.scale = 1;
                data.modelName = "earth";
                game.m_PlanetList = new List<Planet> { new Planet(game, data) };
                // The camera and aspect ratio are set by hand because the game is not initialised
                // here.
                game.cameraPosition = new Vector3(0, 0, 3000);
                game.aspectRatio = 16 / 9f;
                Grid grid = new Grid(game);
                grid.Update(Step(0.1));

                // Displace minus its input is the offset: a point 300 along X must move at least
                // 50 toward the planet with no Y change, and one at 20000 under a twentieth as
                // far.
                Vector3 near = grid.Displace(new Vector3(300, 0, 0)) - new Vector3(300, 0, 0);
                Vector3 far = grid.Displace(new Vector3(20000, 0, 0)) - new Vector3(20000, 0, 0);

                Assert.True(near.X < -50, "near point pulled toward the planet: " + near);
                Assert.Equal(0, near.Y, 3);
                Assert.True(far.Length() < near.Length() / 20, "far point barely moves: " + far);
            }
        }

        [Fact]
        public void MenuManager_ImageWidget_BuildsAMenuWidgetImage()
        {
            string path = Path.Combine(Path.GetTempPath(), "blastoff_image_menu.xml");
            File.WriteAllText(path, "<menu><widget type=\"image\"><texture name=\"goldstar\" x=\"40\" y=\"60\" /></widget></menu>");
            using (Game1 game = new Game1())
            {
                CreateDevice(game);
                MenuManager manager = game.Components.OfType<MenuManager>().Single();
                manager.Load(path);

                // Menu keeps its widgets in a private list, so reflection reads it, and the single
                // widget's full type name shows that type="image" picked the image widget.
                List<IMenuWidget> widgets = (List<IMenuWidget>)typeof(Menu).GetField("m_widgets", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(manager.m_menu);
                Assert.Equal("GardaRix.MenuWidget_Image", Assert.Single(widgets).GetType().FullName);
            }
        }
    }
}
