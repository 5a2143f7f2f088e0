/*
 * Builds the geometry for decorating a polyline: an arrow-tipped normal at each vertex, the
 * midpoint of each segment, and an optional arrow marking the line's start direction.
 * CalculateNormalsArrowsAndMidPoints walks the points once. It gives each endpoint a 50-unit
 * perpendicular and asks CalculateIndividualNormal for each interior vertex, then wraps each line
 * in a NormalData with a three-point arrowhead at its far end. Results are appended to the
 * caller's normals and midPoints, which are not cleared here, and the direction marker is appended
 * after all vertex normals.
 */
using VelriBex;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Collections.ObjectModel;
using NormalData = JaldeRix.CountLineControlHelper.NormalData;

namespace JaldeRix
{
    public class Countline
    {
        public static void CalculateNormalsArrowsAndMidPoints(
            System.Collections.Generic.IList<System.Windows.Point> rawPoints, 
            ref List<NormalData> normals,
            ref ObservableCollection<Point> midPoints, bool maxMidPointsReached,
            bool drawArrows, bool drawLineDirectionIndicator)
        {
            // Fewer than two points produces nothing. With n points this adds up to n vertex
            // normals plus one marker to normals, and n-1 midpoints.
            if (rawPoints != null && rawPoints.Count >= 2)
            {
                for (int i = 0; i < rawPoints.Count; i++)
                {
                    if(drawArrows)
                    {
                        Line lineNormal = null;
                        if(i == 0 || i == rawPoints.Count-1)
                        {
                            // Endpoints have one neighbour, so their normal is perpendicular to
                            // the adjacent segment. Atan2 gets the x difference first, so the
                            // angle is measured from the y axis: for (0,0) then (10,0) it returns
                            // -PI/2, anglel becomes 3PI/2 and the end is (0,-50).
                            double anglel = Math.PI;
                            lineNormal = new System.Windows.Shapes.Line();
                            
                            lineNormal.X1 = rawPoints[i].X;
                            lineNormal.Y1 = rawPoints[i].Y;

                            // Both branches take the earlier point minus the later one, so the two
                            // end normals fall on the same side of the line.
                            if(i == rawPoints.Count-1)
                            {
                                anglel -= Math.Atan2(rawPoints[i - 1].X - rawPoints[i].X,
                                                    rawPoints[i - 1].Y - rawPoints[i].Y);
                            }
                            else
                            {
                                anglel -= Math.Atan2(rawPoints[i].X - rawPoints[i + 1].X,
                                                    rawPoints[i].Y - rawPoints[i + 1].Y);
                            }


                            lineNormal.X2 = rawPoints[i].X + 50.0 * Math.Cos(anglel);
                            lineNormal.Y2 = rawPoints[i].Y + 50.0 * Math.Sin(anglel);
                        }
                        else
                        {
                            lineNormal = CalculateIndividualNormal(rawPoints[i - 1], rawPoints[i], rawPoints[i + 1]);
                        }

                        double startToEndX = lineNormal.X2 - lineNormal.X1;
                        double startToEndY = lineNormal.Y2 - lineNormal.Y1;

                        double alpha = 0.2;

                        // Each barb is the tip plus alpha times (-v plus or minus the
                        // perpendicular of v), where v runs along the normal. For a 50-unit normal
                        // each barb reaches 10 back and 10 sideways, giving a 45-degree head.
                        PointCollection arrowPoints = new PointCollection();
                        arrowPoints.Add(new Point(lineNormal.X2 + (-startToEndX - startToEndY) * alpha, lineNormal.Y2 + (-startToEndY + startToEndX) * alpha));
                        arrowPoints.Add(new Point(lineNormal.X2, lineNormal.Y2));
                        arrowPoints.Add(new Point(lineNormal.X2 + (-startToEndX + startToEndY) * alpha, lineNormal.Y2 + (-startToEndY - startToEndX) * alpha));

                        NormalData nd = new NormalData();
                        nd.arrowPoints = arrowPoints;
                        nd.normalLine = lineNormal;
                        normals.Add(nd);
                    }

                    // The last point has no following segment. Once maxMidPointsReached is true,
                    // midpoints stop but normals are still produced.
                    if (i < rawPoints.Count - 1 && !maxMidPointsReached)
                    {
                        Point background = new Point();
                        background.X = (rawPoints[i].X + rawPoints[i + 1].X) / 2.0;
                        background.Y = (rawPoints[i].Y + rawPoints[i + 1].Y) / 2.0;
                        midPoints.Add(background);
                    }
                }

                if(drawLineDirectionIndicator)
                {
                    double xDirection = rawPoints[1].X - rawPoints[0].X;
                    double yDirection = rawPoints[1].Y - rawPoints[0].Y;
                    // A zero component is replaced by 1 so the vector never has zero length. A
                    // first segment (0,0)-(10,0) becomes (10,1), giving a marker end near
                    // (-29.85,-2.99).
                    if(xDirection == 0)
                    {
                        xDirection = 1;
                    }
                    if(yDirection == 0)
                    {
                        yDirection = 1;
                    }
                    double lengthOfDirectionVector = Math.Sqrt(xDirection * xDirection + yDirection * yDirection);
                    xDirection /= lengthOfDirectionVector;
                    yDirection /= lengthOfDirectionVector;

                    xDirection *= 30;
                    yDirection *= 30;

                    // Subtracting sends the marker backwards from the first point, opposite the
                    // first segment, with its head at the far end.
                    double xDline = rawPoints[0].X - xDirection;
                    double yDline = rawPoints[0].Y - yDirection;
                    
                    Line directionMarker = new Line();
                    directionMarker.X1 = rawPoints[0].X;
                    directionMarker.X2 = xDline;
                    directionMarker.Y1 = rawPoints[0].Y;
                    directionMarker.Y2 = yDline;

                    double start2EndX = directionMarker.X2 - directionMarker.X1;
                    double start2EndY = directionMarker.Y2 - directionMarker.Y1;

                    // On the 30-unit marker this factor makes each barb reach 15 back and 15
                    // sideways.
                    double a = 0.5;

                    PointCollection arrPoints = new PointCollection();
                    arrPoints.Add(new Point(directionMarker.X2 + (-start2EndX - start2EndY) * a, directionMarker.Y2 + (-start2EndY + start2EndX) * a));
                    arrPoints.Add(new Point(directionMarker.X2, directionMarker.Y2));
                    arrPoints.Add(new Point(directionMarker.X2 + (-start2EndX + start2EndY) * a, directionMarker.Y2 + (-start2EndY - start2EndX) * a));

                    NormalData nData = new NormalData();
                    nData.arrowPoints = arrPoints;
                    nData.normalLine = directionMarker;
                    normals.Add(nData);
                }
            }
        }

        /// <summary>
        /// Returns a line from current along the bisector of the two neighbour directions, placed
        /// on a side chosen by which way the path turns, usually 50 units long.
        /// </summary>
        private static Line CalculateIndividualNormal(Point before, Point current, Point after)
        {
            Line normal = new Line();

            // Offsets use coordinates truncated to int, while the line itself starts at the exact
            // current point.
            double delta_x1 = (int)before.X - (int)current.X;
            double delta_y1 = (int)before.Y - (int)current.Y;

            double delta_x2 = (int)after.X - (int)current.X;
            double delta_y2 = (int)after.Y - (int)current.Y;

            // Zero components become 1, so straight horizontal or vertical runs still yield a
            // non-zero bisector and a turn sign.
            if(delta_x1 == 0)
            {
                delta_x1 = 1;
            }
            if(delta_x2 == 0)
            {
                delta_x2 = 1;
            }
            if(delta_y1 == 0)
            {
                delta_y1 = 1;
            }
            if(delta_y2 == 0)
            {
                delta_y2 = 1;
            }

            normal.X1 = current.X;
            normal.Y1 = current.Y;

            double lengthVector2 = Math.Sqrt(delta_x2 * delta_x2 + delta_y2 * delta_y2);

            delta_x2 /= lengthVector2;
            delta_y2 /= lengthVector2;

            double lengthVector1 = Math.Sqrt(delta_x1 * delta_x1 + delta_y1 * delta_y1);

            delta_x1 /= lengthVector1;
            delta_y1 /= lengthVector1;

            // Half the sum of the two unit vectors points along the angle bisector.
            double addedX = 0.5 * delta_x1 + 0.5 * delta_x2;
            double addedY = 0.5 * delta_y1 + 0.5 * delta_y2;

            // The sign of this 2D cross product, reduced below to +1, -1 or 0, decides which side
            // the normal falls on.
            double vectorProduct = delta_x2 * delta_y1 - delta_y2 * delta_x1;

            if (vectorProduct != 0)
            {
                vectorProduct /= Math.Abs(vectorProduct);
            }

            double shortestDistanceLineToNormal = 0.0;
            if (vectorProduct != 0)
            {
                // With sign s the later division is by 0.02*s*|added|, so the normal is 50 units
                // along the unit bisector, flipped when s is -1. Example: (0,0),(10,0),(20,0) give
                // offsets (-10,1) and (10,1), added near (0,0.0995), s = 1, and the end is
                // (10,-50), matching the end normals.
                shortestDistanceLineToNormal = Math.Sqrt(addedX * addedX + addedY * addedY) * 0.001 / (vectorProduct * 0.5);
            }
            else
            {
                // When both neighbours lie in the same direction, s is 0 and the scaling below
                // yields 100 units.
                shortestDistanceLineToNormal = Math.Sqrt(addedX * addedX + addedY * addedY) * 0.001;
            }

            if (shortestDistanceLineToNormal != 0)
            {
                addedX /= shortestDistanceLineToNormal * 10;
                addedY /= shortestDistanceLineToNormal * 10;
                normal.X2 = current.X - addedX;
                normal.Y2 = current.Y - addedY;
            }
            else
            {
                // The bisector is zero only when the neighbour directions are exactly opposite, so
                // this reuses the endpoint formula with the next point.
                double anglel = Math.PI;

                anglel -= Math.Atan2(current.X - after.X,
                                    current.Y - after.Y);

                normal.X2 = current.X + 50.0 * Math.Cos(anglel);
                normal.Y2 = current.Y + 50.0 * Math.Sin(anglel);
            }
            
            return normal;
        }
    }
}
