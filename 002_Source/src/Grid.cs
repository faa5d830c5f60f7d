/*
 * Draws a line grid at z = 0 whose points are pulled toward the level's planets. Each Update sizes
 * the grid step from the camera height, so that the view spans ROWS steps vertically. It then
 * snaps the origin to world multiples of that step, moves every point through Displace using
 * Game1's planet list, and rebuilds the line-list vertices. Draw renders the last vertex array
 * built, looking straight down at z = 0 with the same 45° field of view that Update assumes.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace GardaRix
{
    /// <summary>
    /// The gravity grid: lines over the level in view, their points pulled by the level's planets.
    /// </summary>
    public class Grid : DrawableGameComponent
    {
        const int ROWS = 24;

        BasicEffect m_effect;
        VertexPositionColor[] m_vertices = new VertexPositionColor[0];
        /// <summary>
        /// Recomputed on every Update, and also the furthest Displace may move a point.
        /// </summary>
        float m_spacing = 100;
        Color m_colour = new Color(0, 60, 120, 255) * 0.5f;

        public Grid(Game game)
            : base(game)
        {
        }

        protected override void LoadContent()
        {
            m_effect = new BasicEffect(GraphicsDevice);
            m_effect.VertexColorEnabled = true;
        }

        /// <summary>
        /// Where a grid point at rest is drawn: moved by the sum of the planets' grid forces,
        /// never further than one grid step.
        /// </summary>
        public Vector3 Displace(Vector3 point)
        {
            Vector3 force = Vector3.Zero;
            List<Planet> planets = ((Game1)Game).GetPlanetList();
            if (planets != null)
            {
                foreach (Planet planet in planets)
                {
                    force += planet.GetForceGrid(point);
                }
            }
            // Clamps the offset's length to one step: a force of length 250 at spacing 100 is
            // scaled by 0.4 to length 100.
            if (force.Length() > m_spacing)
            {
                force *= m_spacing / force.Length();
            }
            return point + force;
        }

        /// <summary>
        /// Lays the grid over the camera's view at z = 0, on world-fixed steps, and pulls its points.
        /// </summary>
        public override void Update(GameTime gameTime)
        {
            Game1 game = (Game1)Game;
            // Half the visible height at z = 0 for the 45° field of view used in Draw. For
            // example, camera Z 1000 gives about 414, so the spacing is about 34.5.
            float halfHeight = game.cameraPosition.Z * (float)Math.Tan(MathHelper.ToRadians(22.5f));
            m_spacing = halfHeight * 2 / ROWS;
            // Flooring the origin can start the grid up to one step before the view's edge, so the
            // extra row and two extra columns keep the far edges covered despite the truncated
            // width.
            int columns = (int)(ROWS * game.aspectRatio) + 2;
            // Flooring to a multiple of m_spacing keeps points at world-fixed positions, so
            // panning changes which lines are shown rather than sliding them.
            Vector3 origin = new Vector3((float)Math.Floor((game.cameraPosition.X - halfHeight * game.aspectRatio) / m_spacing) * m_spacing,
                (float)Math.Floor((game.cameraPosition.Y - halfHeight) / m_spacing) * m_spacing, 0);

            Vector3[,] points = new Vector3[columns + 1, ROWS + 2];
            for (int x = 0; x <= columns; x++)
            {
                for (int y = 0; y <= ROWS + 1; y++)
                {
                    points[x, y] = Displace(origin + new Vector3(x * m_spacing, y * m_spacing, 0));
                }
            }

            List<VertexPositionColor> vertices = new List<VertexPositionColor>();
            for (int x = 0; x <= columns; x++)
            {
                for (int y = 0; y <= ROWS + 1; y++)
                {
                    // Each point adds the segment to its right neighbour and the one above it,
                    // skipping the last column and row, so every segment is added once.
                    if (x < columns)
                    {
                        vertices.Add(new VertexPositionColor(points[x, y], m_colour));
                        vertices.Add(new VertexPositionColor(points[x + 1, y], m_colour));
                    }
                    if (y <= ROWS)
                    {
                        vertices.Add(new VertexPositionColor(points[x, y], m_colour));
                        vertices.Add(new VertexPositionColor(points[x, y + 1], m_colour));
                    }
                }
            }
            m_vertices = vertices.ToArray();
            base.Update(gameTime);
        }

        public override void Draw(GameTime gameTime)
        {
            if (m_vertices.Length == 0)
                return;
            Game1 game = (Game1)Game;
            GraphicsDevice.BlendState = BlendState.Additive;
            GraphicsDevice.DepthStencilState = DepthStencilState.DepthRead;
            GraphicsDevice.RasterizerState = RasterizerState.CullNone;
            m_effect.World = Matrix.Identity;
            m_effect.View = Matrix.CreateLookAt(game.cameraPosition, new Vector3(game.cameraPosition.X, game.cameraPosition.Y, 0), Vector3.Up);
            m_effect.Projection = Matrix.CreatePerspectiveFieldOfView(MathHelper.ToRadians(45.0f), game.aspectRatio, 1.0f, 10000.0f);
            m_effect.CurrentTechnique.Passes[0].Apply();
            // Each segment has two vertices, hence Length / 2 lines.
            GraphicsDevice.DrawUserPrimitives(PrimitiveType.LineList, m_vertices, 0, m_vertices.Length / 2);
        }
    }
}
