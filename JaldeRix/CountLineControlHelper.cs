/*
 * Builds display geometry for a polyline: for each point, a line about 50 units long perpendicular
 * to the path, an arrowhead at its far end, and the midpoint of each segment. End points get their
 * normal from the heading to their one neighbour. Interior points get theirs from
 * CalculateIndividualNormal, which uses both neighbours. Results are appended to the caller's
 * lists, which are not cleared first.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using System.Windows.Shapes;

namespace JaldeRix
{
	public class CountLineControlHelper
	{
		/// <summary>
		/// Pairs one normal line with its arrowhead points: one wing, the tip at the line's end,
		/// then the other wing.
		/// </summary>
		public class NormalData
		{
			public Line normalLine = new Line();
			public PointCollection arrowPoints = new PointCollection();
		}

		/// <summary>
		/// Does nothing for null or fewer than two points; four points give four normals and,
		/// unless maxMidPointsReached, three midpoints.
		/// </summary>
		public static void CalculateNormalsArrowsAndMidPoints(PointCollection rawPoints, ref List<NormalData> normals, ref PointCollection midPoints, bool maxMidPointsReached)
		{
			if (null != rawPoints && rawPoints.Count >= 2)
			{
				for (int ptIndex = 0; ptIndex < rawPoints.Count; ptIndex++)
				{
					Line normalLine = null;

					// Start and end points are handled differently
					if (0 == ptIndex || rawPoints.Count - 1 == ptIndex)
					{
						// pi minus the angle toward the neighbour turns the segment 90 degrees:
						// first point (0,0) and next (10,0) give atan2(-10,0) = -pi/2, heading
						// 3pi/2, end (0.5,-49.5).
						double heading = Math.PI;
						normalLine = new Line();
						normalLine.X1 = rawPoints[ptIndex].X;
						normalLine.Y1 = rawPoints[ptIndex].Y;

						if (rawPoints.Count - 1 == ptIndex) // Last point
						{
							heading -= Math.Atan2(rawPoints[ptIndex - 1].X - rawPoints[ptIndex].X, rawPoints[ptIndex - 1].Y - rawPoints[ptIndex].Y);
						}
						else // First point
						{
							heading -= Math.Atan2(rawPoints[ptIndex].X - rawPoints[ptIndex + 1].X, rawPoints[ptIndex].Y - rawPoints[ptIndex + 1].Y);
						}
						normalLine.X2 = rawPoints[ptIndex].X + 50 * Math.Cos(heading) + 0.5;
						normalLine.Y2 = rawPoints[ptIndex].Y + 50 * Math.Sin(heading) + 0.5;
					}
					else
					{
						normalLine = CalculateIndividualNormal(rawPoints[ptIndex - 1], rawPoints[ptIndex], rawPoints[ptIndex + 1]);
					}

					// Calculate arrow points
					double deltaaX = normalLine.X2 - normalLine.X1;
					double deltaaY = normalLine.Y2 - normalLine.Y1;
					double delta = 0.2;

					double x = normalLine.X2;
					double y = normalLine.Y2;
					PointCollection arrowCoords = new PointCollection();
					// Wings sit 20% of the normal vector back from the tip and 20% to each side:
					// for vector (0,-50), 10 back and 10 either side.
					arrowCoords.Add(new System.Windows.Point(x + (((0f - deltaaX) - deltaaY) * delta), y + (((0f - deltaaY) + deltaaX) * delta)));
					arrowCoords.Add(new System.Windows.Point(x, y));
					arrowCoords.Add(new System.Windows.Point(x + (((0f - deltaaX) + deltaaY) * delta), y + (((0f - deltaaY) - deltaaX) * delta)));

					// Save the line vector and arrow points info together
					NormalData normalData = new NormalData();
					normalData.arrowPoints = arrowCoords;
					normalData.normalLine = normalLine;
					normals.Add(normalData);


					// Calculate mid-points
					if (ptIndex < rawPoints.Count - 1)
					{
						if (!maxMidPointsReached)
						{
							Point midPoint = new Point();
							midPoint.X = (rawPoints[ptIndex].X + rawPoints[ptIndex + 1].X) / 2;
							midPoint.Y = (rawPoints[ptIndex].Y + rawPoints[ptIndex + 1].Y) / 2;
							midPoints.Add(midPoint);
						}
					}
				}
			}
		}

		static Line CalculateIndividualNormal(Point before, Point current, Point after)
		{
			Line normalLine = new Line();
			// See: http://stackoverflow.com/questions/4030524/normals-of-a-polyline
			double DlX_m = before.X - current.X;
			double DlY_m = before.Y - current.Y;
			double DlX_p = after.X - current.X;
			double DlY_p = after.Y - current.Y;

			// Zero deltas become 1 so neither length below is zero.
			if (0 == DlX_m) DlX_m = 1;
			if (0 == DlX_p) DlX_p = 1;
			if (0 == DlY_m) DlY_m = 1;
			if (0 == DlY_p) DlY_p = 1;


			normalLine.X1 = current.X;
			normalLine.Y1 = current.Y;

			// Normalize next point delta values
			double plen = Math.Sqrt(DlX_p * DlX_p + DlY_p * DlY_p);
			DlX_p = DlX_p / plen;
			DlY_p = DlY_p / plen;
			// Normalize prev point delta values
			double nlen = Math.Sqrt(DlX_m * DlX_m + DlY_m * DlY_m);
			DlX_m = DlX_m / nlen;
			DlY_m = DlY_m / nlen;

			double Ex = 0.5 * DlX_m + 0.5 * DlX_p;
			double Ey = 0.5 * DlY_m + 0.5 * DlY_p;

			// Sign of the turn, which decides which side of the path the normal lands on.
			double cross = DlX_p * DlY_m - DlY_p * DlX_m;

			if (cross != 0)
				cross = cross / Math.Abs(cross); // either -1 or 1

			double mag = 0;
			if (cross != 0)
				mag = (Math.Sqrt(Ex * Ex + Ey * Ey) * 0.01) / (cross * 0.5);
			else
				mag = (Math.Sqrt(Ex * Ex + Ey * Ey) * 0.01);

			if (mag != 0)
			{
				Ex /= mag;
				Ey /= mag;

				normalLine.X2 = (current.X - Ex);
				normalLine.Y2 = (current.Y - Ey);
			}
			else
			{
				double heading = Math.PI;
				heading -= Math.Atan2(current.X - after.X, current.Y - after.Y);
				normalLine.X2 = current.X + 50 * Math.Cos(heading) + 0.5;
				normalLine.Y2 = current.Y + 50 * Math.Sin(heading) + 0.5;
			}
			return normalLine;
		}
	}
}
