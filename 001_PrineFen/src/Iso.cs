using System;
using Microsoft.Xna.Framework;
using ValsaRel;

namespace PrineFen
{
    /// <summary>
    /// Isometric map math. Map directions: North is y - 1, East x + 1, South y + 1, West x - 1.
    /// Unrotated, North shows up-left on screen, East up-right, South down-right and West
    /// down-left; each step of rotation turns the picture a quarter turn counter-clockwise, as
    /// Input.Rotate turns the pads. A tile is a 100 x 50 diamond whose bounding box has its top left
    /// corner at the screen point, and a height unit is 25 pixels.
    /// </summary>
    public static class Iso
    {
        public const int TILE_WIDTH = 100;
        public const int TILE_HEIGHT = 50;
        public const int HEIGHT_UNIT = 25;
        // Room left above the map for heights, as GameMap.BoundingBox allows.
        const int TOP_MARGIN = 300;
        // Depth step between screen rows; the bands MapObject adds per type stay below it.
        const int DEPTH_STEP = 25;

        /// <summary>
        /// Turns a footprint offset a quarter turn per orientation step: (i, j) becomes (j, -i)
        /// for 1, (-i, -j) for 2 and (-j, i) for 3, as GameMap places objects.
        /// </summary>
        public static int RotateX(int x, int y, int orientation)
        {
            switch (orientation % 4)
            {
                case 1: return y;
                case 2: return -x;
                case 3: return -y;
            }
            return x;
        }

        public static int RotateY(int x, int y, int orientation)
        {
            switch (orientation % 4)
            {
                case 1: return -x;
                case 2: return -y;
                case 3: return x;
            }
            return y;
        }

        /// <summary>
        /// The same quarter turns for a map position, shifted so the rotated map starts at 0, 0.
        /// Returns the rotated position and the rotated map width.
        /// </summary>
        static void RotateOnMap(double x, double y, int rotation, int mapWidth, int mapHeight, out double rx, out double ry, out int rotatedWidth)
        {
            switch (((rotation % 4) + 4) % 4)
            {
                case 1: rx = y; ry = mapWidth - 1 - x; rotatedWidth = mapHeight; return;
                case 2: rx = mapWidth - 1 - x; ry = mapHeight - 1 - y; rotatedWidth = mapWidth; return;
                case 3: rx = mapHeight - 1 - y; ry = x; rotatedWidth = mapHeight; return;
            }
            rx = x; ry = y; rotatedWidth = mapWidth;
        }

        public static int toScreenX(double x, double y, double z, int rotation, int mapWidth, int mapHeight)
        {
            double rx, ry;
            int rotatedWidth;
            RotateOnMap(x, y, rotation, mapWidth, mapHeight, out rx, out ry, out rotatedWidth);
            return (int)Math.Round((rx + ry) * TILE_WIDTH / 2);
        }

        public static int toScreenY(double x, double y, double z, int rotation, int mapWidth, int mapHeight)
        {
            double rx, ry;
            int rotatedWidth;
            RotateOnMap(x, y, rotation, mapWidth, mapHeight, out rx, out ry, out rotatedWidth);
            return (int)Math.Round(TOP_MARGIN + (ry - rx + rotatedWidth - 1) * TILE_HEIGHT / 2 - z * HEIGHT_UNIT);
        }

        /// <summary>
        /// Drawing depth: rows lower on the screen are nearer and get larger values.
        /// </summary>
        public static int toScreenZ(double x, double y, int rotation, int mapWidth, int mapHeight)
        {
            double rx, ry;
            int rotatedWidth;
            RotateOnMap(x, y, rotation, mapWidth, mapHeight, out rx, out ry, out rotatedWidth);
            return (int)Math.Round((ry - rx + rotatedWidth - 1) * DEPTH_STEP);
        }

        public static Point ToPoint(Vector2 v)
        {
            return new Point((int)Math.Round(v.X), (int)Math.Round(v.Y));
        }

        public static Point Add(Point a, Point b)
        {
            return new Point(a.X + b.X, a.Y + b.Y);
        }

        /// <summary>
        /// Steps between two tiles moving only along the map axes.
        /// </summary>
        public static int Distance(Point a, Point b)
        {
            return Math.Abs(a.X - b.X) + Math.Abs(a.Y - b.Y);
        }

        /// <summary>
        /// The four neighbours in the order North, East, South, West.
        /// </summary>
        public static Point[] AdjacentPositions(Point p)
        {
            return new Point[] { new Point(p.X, p.Y - 1), new Point(p.X + 1, p.Y), new Point(p.X, p.Y + 1), new Point(p.X - 1, p.Y) };
        }

        public static Point[] AdjacentPositions8(Point p)
        {
            return new Point[] {
                new Point(p.X, p.Y - 1), new Point(p.X + 1, p.Y - 1), new Point(p.X + 1, p.Y), new Point(p.X + 1, p.Y + 1),
                new Point(p.X, p.Y + 1), new Point(p.X - 1, p.Y + 1), new Point(p.X - 1, p.Y), new Point(p.X - 1, p.Y - 1) };
        }

        /// <summary>
        /// The tiles two steps away in a straight line, in the order North, East, South, West.
        /// </summary>
        public static Point[] DistanceTwoPositions(Point p)
        {
            return new Point[] { new Point(p.X, p.Y - 2), new Point(p.X + 2, p.Y), new Point(p.X, p.Y + 2), new Point(p.X - 2, p.Y) };
        }

        /// <summary>
        /// Direction from a towards b along the longer axis; a tie goes to the x axis, and equal
        /// points give West, the first Direction.
        /// </summary>
        public static Direction GetDirection(Point a, Point b)
        {
            int dx = b.X - a.X, dy = b.Y - a.Y;
            if (Math.Abs(dx) >= Math.Abs(dy))
                return dx > 0 ? Direction.East : Direction.West;
            return dy > 0 ? Direction.South : Direction.North;
        }

        /// <summary>
        /// Direction from a towards b in eight 45 degree sectors; None for equal points.
        /// </summary>
        public static Direction8 GetDirection8(Point a, Point b)
        {
            int dx = b.X - a.X, dy = b.Y - a.Y;
            if (dx == 0 && dy == 0)
                return Direction8.None;
            // Sector 0 is East, counted towards South (y grows) in steps of 45 degrees.
            int sector = ((int)Math.Round(Math.Atan2(dy, dx) / (Math.PI / 4)) + 8) % 8;
            Direction8[] sectors = { Direction8.Right, Direction8.DownRight, Direction8.Down, Direction8.DownLeft,
                Direction8.Left, Direction8.UpLeft, Direction8.Up, Direction8.UpRight };
            return sectors[sector];
        }

        public static Direction8 Dir4toDir8(Direction d)
        {
            switch (d)
            {
                case Direction.Left: return Direction8.Left;
                case Direction.Down: return Direction8.Down;
                case Direction.Right: return Direction8.Right;
            }
            return Direction8.Up;
        }
    }
}
