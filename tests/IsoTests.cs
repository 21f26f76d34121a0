using Microsoft.Xna.Framework;
using ValsaRel;
using Xunit;

namespace PrineFen.Tests
{
	public class IsoTests
	{
		const int W = 8, H = 6;

		static Point Screen(Point p, int rotation)
		{
			return new Point(Iso.toScreenX(p.X, p.Y, 0, rotation, W, H), Iso.toScreenY(p.X, p.Y, 0, rotation, W, H));
		}

		static Point ScreenStep(Point from, Point to, int rotation)
		{
			Point a = Screen(from, rotation), b = Screen(to, rotation);
			return new Point(b.X - a.X, b.Y - a.Y);
		}

		// The neighbours a walk steps to, and the tiles cover is checked from, lie one and two
		// steps away in the direction GetDirection names, in the order North, East, South, West.
		[Fact]
		public void NeighboursLieInTheirDirectionAtTheirDistance()
		{
			Point c = new Point(3, 2);
			Direction[] order = { Direction.North, Direction.East, Direction.South, Direction.West };
			Point[] one = Iso.AdjacentPositions(c), two = Iso.DistanceTwoPositions(c);
			for (int i = 0; i < 4; i++)
			{
				Assert.Equal(1, Iso.Distance(c, one[i]));
				Assert.Equal(2, Iso.Distance(c, two[i]));
				Assert.Equal(order[i], Iso.GetDirection(c, one[i]));
				Assert.Equal(order[i], Iso.GetDirection(c, two[i]));
			}
			Assert.Equal(5, Iso.Distance(new Point(0, 0), new Point(2, 3)));
		}

		// An attacker straight behind a unit facing East comes from the same eight-way direction
		// the unit faces; one off the line by a diagonal step does not.
		[Fact]
		public void AttackDirectionComparesWithTheFacing()
		{
			Point target = new Point(4, 4);
			Assert.Equal(Iso.Dir4toDir8(Direction.East), Iso.GetDirection8(new Point(1, 4), target));
			Assert.Equal(Iso.Dir4toDir8(Direction.North), Iso.GetDirection8(new Point(4, 7), target));
			Assert.Equal(Direction8.DownRight, Iso.GetDirection8(new Point(3, 3), target));
			Assert.Equal(Direction8.None, Iso.GetDirection8(target, target));
		}

		// Under every camera rotation, the pad Input.Rotate picks for a map direction points the
		// way that direction is drawn: up-left for DUp, down-left for DLeft, down-right for DDown
		// and up-right for DRight, as without rotation.
		[Fact]
		public void RotatedPadsFollowTheDrawnDirections()
		{
			Point c = new Point(3, 2);
			Command[] pads = { Command.DUp, Command.DLeft, Command.DDown, Command.DRight };
			Point[] toward = { new Point(3, 1), new Point(2, 2), new Point(3, 3), new Point(4, 2) };
			for (int rotation = 0; rotation < 4; rotation++)
				for (int d = 0; d < 4; d++)
				{
					int pad = (int)Input.Rotate(pads[d], rotation) - (int)Command.DUp;
					Assert.Equal(ScreenStep(c, toward[pad], 0), ScreenStep(c, toward[d], rotation));
				}
		}

		// Whatever the rotation, the map fills the bounding box GameMap gives it, and a tile drawn
		// lower on the screen is drawn in front of the one above it.
		[Fact]
		public void LowerTilesAreInFrontInsideTheBoundingBox()
		{
			Rectangle box = new Rectangle(0, 0, 100 + 50 * (W + H), 300 + 25 * (W + H));
			for (int rotation = 0; rotation < 4; rotation++)
				for (int x = 0; x < W; x++)
					for (int y = 0; y < H; y++)
					{
						Point p = Screen(new Point(x, y), rotation);
						Assert.True(box.Contains(new Rectangle(p.X, p.Y, 100, 50)));
						foreach (Point n in Iso.AdjacentPositions(new Point(x, y)))
							if (Screen(n, rotation).Y > p.Y)
								Assert.True(Iso.toScreenZ(n.X, n.Y, rotation, W, H) > Iso.toScreenZ(x, y, rotation, W, H));
					}
		}

		// Object footprints turn a quarter turn per orientation and come back after four.
		[Fact]
		public void FootprintRotationTurnsQuarterTurns()
		{
			Assert.Equal(new Point(2, -1), new Point(Iso.RotateX(1, 2, 1), Iso.RotateY(1, 2, 1)));
			int x = 1, y = 2;
			for (int i = 0; i < 4; i++)
			{
				int nx = Iso.RotateX(x, y, 1);
				y = Iso.RotateY(x, y, 1);
				x = nx;
			}
			Assert.Equal(new Point(1, 2), new Point(x, y));
		}
	}
}
