/*
 * A single point body: its mass and its 2D position as floats.
 */
using System.Drawing;

namespace NBodyPlayer
{
    public struct Body
    {
        public float Mass;
        public PointF Position;

        public Body(float mass, PointF position)
        {
            Mass = mass;
            Position = position;
        }
    }
}
