/*
 * Routes connector lines between two connectors as axis-aligned polylines that go around obstacle
 * rectangles. The public FindPath surrounds a routed middle section with points near each
 * connector. The recursive FindPath starts from a default path with one or two bends that follows
 * the exit and entry directions. When a segment hits a rectangle, it retries from both corners of
 * the blocked side and keeps the shortest candidate. OptimizePath removes redundant corners from
 * each candidate, and GetLength scores the candidates by Manhattan length.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System;
using ABB.Robotics.RobotStudio.Stations;

namespace RobotStudio.UI.SmartComponents 
{
    static class PathFinder2
    {
        private enum Direction { Up, Down, Right, Left, Any }

        /// <summary>
        /// This is the distance passed to GetOffsetPoint for the routed section's endpoints. It is
        /// also the normal step by which an offset shifts a default path's middle line.
        /// </summary>
        private const int _margin = 10;
        /// <summary>
        /// When two endpoints are closer than _margin * _grid (80) on an axis, the offset step on
        /// that axis shrinks to their distance divided by _grid.
        /// </summary>
        private const int _grid = 8;

        public static int CalcOffset(object obj) {
            // The C# remainder keeps the sign of the hash code, so the result lies between -4 and
            // 4.
            return obj.GetHashCode() % 5;
        }

        public static List<Point> FindPath(ConnectorInfo from, ConnectorInfo to, IEnumerable<Rect> rects, int offset) {
            List<Point> path = new List<Point>();
            path.Add(from.GetOffsetPoint(1));
            // The middle section is routed between the connectors' _margin offset points, leaving
            // from the source in its outward direction and arriving at the target in its inward
            // direction. If the route is null, only the two near points remain.
            List<Point> route = FindPath(from.GetOffsetPoint(_margin), GetDirection(from.Orientation, true), to.GetOffsetPoint(_margin), GetDirection(to.Orientation, false), rects, 0, offset);
            if (route != null) {
                path.AddRange(route);
            }
            path.Add(to.GetOffsetPoint(2));

            return path;
        }

        /// <summary>
        /// Returns the default path when nothing blocks it. Otherwise it detours around the first
        /// blocking rectangle and keeps the shortest result.
        /// </summary>
        private static List<Point> FindPath(Point from, Direction dirFrom, Point to, Direction dirTo, IEnumerable<Rect> rects, int depth, int offset) {
            List<Point> path = GetDefaultPath(from, dirFrom, to, dirTo, offset);

            // Recursion stops at depth 10, and the default path is returned there even if it still
            // crosses rectangles.
            if (depth == 10) {
                return path;
            }

            List<List<Point>> finds = new List<List<Point>>();
            int num = path.Count;
            for (int i = 1; i < num; i++) {
                Point isect, p0, p1;
                // The last segment is flagged so that a rectangle around the destination point
                // does not count as an obstacle.
                if(Intersect(path[i - 1], path[i], (i == num - 1), rects, out isect, out p0, out p1)) {
                    List<Point> rest;
                    // A corner equal to the current start is skipped, because routing again from
                    // the same point would give the same default path.
                    if (p0 != from) {
                        rest = FindPath(p0, GetDirection(isect, p0), to, dirTo, rects, depth + 1, offset);
                        if (rest != null) {
                            // A candidate holds points 0..i-1, then the hit point on the rectangle
                            // side, then the route from a corner to the target.
                            List<Point> candidate = path.GetRange(0, i);
                            candidate.Add(isect);
                            candidate.AddRange(rest);
                            finds.Add(candidate);
                        }
                    }
                    
                    rest = (p1 != from) ? FindPath(p1, GetDirection(isect, p1), to, dirTo, rects, depth + 1, offset) : null;
                    if (rest != null) {
                        List<Point> candidate = path.GetRange(0, i);
                        candidate.Add(isect);
                        candidate.AddRange(rest);
                        finds.Add(candidate);
                    }
                    // Only the first blocked segment is handled here; obstacles further along are
                    // handled by the recursive calls from the corners.
                    break;
                }
            }
            
            if (finds.Count == 0) {
                return path;
            }

            List<Point> res = null;
            double minLen = double.MaxValue;
            foreach(List<Point> f in finds) {
                if (f.Count == 0) {
                    continue;
                }
                OptimizePath(f, rects);
                double d = GetLength(f);
                // Candidates are compared by Manhattan length, and a tie goes to the candidate
                // with fewer points.
                if(res == null || d < minLen || (d == minLen && f.Count < res.Count)) {
                    minLen = d;
                    res = f;
                }
            }

            return res;
        }

        /// <summary>
        /// Builds an axis-aligned path from start to end with one bend at a shared coordinate, or
        /// two bends through a middle line at x or y. The choice depends on the exit and entry
        /// directions and on where the end lies relative to the start.
        /// </summary>
        private static List<Point> GetDefaultPath(Point from, Direction dirFrom, Point to, Direction dirTo, int offset) {
            List<Point> path = new List<Point>();
            path.Add(from);

            double margin = _margin;
            if (Math.Abs(from.X - to.X) < margin * _grid) {
                // For example, from.X 0 and to.X 40 are only 40 apart, which is less than 80, so
                // the step becomes 5 and offset 2 gives x = 20 + 10 = 30. At 200 apart the step
                // stays 10.
                margin = Math.Abs(from.X - to.X) / _grid;
            }
            double x = (from.X + to.X) / 2 + offset * margin;

            margin = _margin;
            if (Math.Abs(from.Y - to.Y) < margin * _grid) {
                margin = Math.Abs(from.Y - to.Y) / _grid;
            }
            double y = (from.Y + to.Y) / 2 + offset * margin;

            if (dirFrom == Direction.Right) {
                if (dirTo == Direction.Right) {
                    if (from.X < to.X) {
                        // Both ends face right and the target lies further right, so the path
                        // turns down or up at the shifted middle x. Otherwise it runs along the
                        // middle y.
                        path.AddRange(new Point[] { new Point(x, from.Y), new Point(x, to.Y) });
                    } else {
                        path.AddRange(new Point[] { new Point(from.X, y), new Point(to.X, y) });
                    }
                } else if (dirTo == Direction.Left || dirTo == Direction.Any) {
                    if (from.X < to.X) {
                        // For example, from (0,0) to (50,30) gives (0,0), (50,0), (50,30).
                        path.Add(new Point(to.X, from.Y));
                    } else {
                        path.Add(new Point(from.X, to.Y));
                    }
                } else if (dirTo == Direction.Down) {
                    if (from.X < to.X && from.Y < to.Y) {
                        path.Add(new Point(to.X, from.Y));
                    } else {
                        path.Add(new Point(from.X, to.Y));
                    }
                } else if (dirTo == Direction.Up) {
                    if (from.X < to.X && from.Y > to.Y) {
                        path.Add(new Point(to.X, from.Y));
                    } else {
                        path.Add(new Point(from.X, to.Y));
                    }
                }
            } else if (dirFrom == Direction.Left) {
                if (dirTo == Direction.Right || dirTo == Direction.Any) {
                    if (from.X < to.X) {
                        path.Add(new Point(from.X, to.Y));
                    } else {
                        path.Add(new Point(to.X, from.Y));
                    }
                } else if (dirTo == Direction.Left) {
                    if (from.X < to.X) {
                        path.AddRange(new Point[] { new Point(from.X, y), new Point(to.X, y) });
                    } else {
                        path.AddRange(new Point[] { new Point(x, from.Y), new Point(x, to.Y) });
                    }
                } else if (dirTo == Direction.Down) {
                    if (from.X > to.X && from.Y < to.Y) {
                        path.Add(new Point(to.X, from.Y));
                    } else {
                        path.Add(new Point(from.X, to.Y));
                    }
                } else if (dirTo == Direction.Up) {
                    if (from.X > to.X && from.Y > to.Y) {
                        path.Add(new Point(to.X, from.Y));
                    } else {
                        path.Add(new Point(from.X, to.Y));
                    }
                }
            } else if (dirFrom == Direction.Down) {
                if (dirTo == Direction.Right) {
                    if (from.X < to.X && from.Y < to.Y) {
                        path.Add(new Point(from.X, to.Y));
                    } else {
                        path.Add(new Point(to.X, from.Y));
                    }
                } else if (dirTo == Direction.Left) {
                    if (from.X > to.X && from.Y < to.Y) {
                        path.Add(new Point(from.X, to.Y));
                    } else {
                        path.Add(new Point(to.X, from.Y));
                    }
                } else if (dirTo == Direction.Down) {
                    if (from.Y < to.Y) {
                        path.AddRange(new Point[] { new Point(from.X, y), new Point(to.X, y) });
                    } else {
                        path.AddRange(new Point[] { new Point(x, from.Y), new Point(x, to.Y) });
                    }
                } else if (dirTo == Direction.Up || dirTo == Direction.Any) {
                    if (from.Y < to.Y) {
                        path.Add(new Point(from.X, to.Y));
                    } else {
                        path.Add(new Point(to.X, from.Y));
                    }
                }
            } else if (dirFrom == Direction.Up) {
                if (dirTo == Direction.Right) {
                    if (from.X < to.X && from.Y > to.Y) {
                        path.Add(new Point(from.X, to.Y));
                    } else {
                        path.Add(new Point(to.X, from.Y));
                    }
                } else if (dirTo == Direction.Left) {
                    if (from.X > to.X && from.Y > to.Y) {
                        path.Add(new Point(from.X, to.Y));
                    } else {
                        path.Add(new Point(to.X, from.Y));
                    }
                } else if (dirTo == Direction.Down || dirTo == Direction.Any) {
                    if (from.Y > to.Y) {
                        path.Add(new Point(from.X, to.Y));
                    } else {
                        path.Add(new Point(to.X, from.Y));
                    }
                } else if (dirTo == Direction.Up) {
                    if (from.Y > to.Y) {
                        path.AddRange(new Point[] { new Point(from.X, y), new Point(to.X, y) });
                    } else {
                        path.AddRange(new Point[] { new Point(x, from.Y), new Point(x, to.Y) });
                    }
                }
            } else {
                // A start direction of Any, which comes from an unmatched connector orientation,
                // is rejected.
                throw new ArgumentException("dirFrom");
            }

            path.Add(to);

            return path;
        }

        private static bool Intersect(Point from, Point to, IEnumerable<Rect> rects) {
            Point isect, p0, p1;
            return Intersect(from, to, false, rects, out isect, out p0, out p1);
        }

        /// <summary>
        /// Handles only horizontal or vertical segments. It finds the closest rectangle side that
        /// the segment runs into and returns the hit point and that side's two corners. Rectangles
        /// strictly containing the start are ignored, and so are rectangles containing the end when
        /// last is set.
        /// </summary>
        private static bool Intersect(Point from, Point to, bool last, IEnumerable<Rect> rects, out Point closestPoint, out Point pt0, out Point pt1) {
            double closestIsect = double.MaxValue;
            closestPoint = pt0 = pt1 = new Point();

            foreach (Rect r in rects) {
                r.Inflate(_margin, _margin);

                if(Contains(r, from)) {
                    continue;
                }

                if (last && Contains(r, to)) {
                    continue;
                }

                // For example, from (0,50) to (100,50) with Left 40, Top 30, Right 80 and Bottom
                // 70 hits at (40,50) with length 40. The corners are (40,30) and (40,70). A
                // segment running exactly along an edge does not count, because the bounds are
                // strict.
                if (from.Y == to.Y && from.Y > r.Top && from.Y < r.Bottom) {
                    if (from.X < to.X && from.X <= r.Left && to.X > r.Left) {
                        double len = r.Left - from.X;
                        if (len < closestIsect) {
                            closestIsect = len;
                            closestPoint = new Point(r.Left, from.Y);
                            pt0 = new Point(r.Left, r.Top);
                            pt1 = new Point(r.Left, r.Bottom);
                        }
                    } else if (from.X > to.X && from.X >= r.Right && to.X < r.Right) {
                        double len = from.X - r.Right;
                        if (len < closestIsect) {
                            closestIsect = len;
                            closestPoint = new Point(r.Right, from.Y);
                            pt0 = new Point(r.Right, r.Top);
                            pt1 = new Point(r.Right, r.Bottom);
                        }
                    }
                } else if (from.X == to.X && from.X > r.Left && from.X < r.Right) {
                    if (from.Y < to.Y && from.Y <= r.Top && to.Y > r.Top) {
                        double len = r.Top - from.Y;
                        if (len < closestIsect) {
                            closestIsect = len;
                            closestPoint = new Point(from.X, r.Top);
                            pt0 = new Point(r.Left, r.Top);
                            pt1 = new Point(r.Right, r.Top);
                        }
                    } else if (from.Y > to.Y && from.Y >= r.Bottom && to.Y < r.Bottom) {
                        double len = from.Y - r.Bottom;
                        if (len < closestIsect) {
                            closestIsect = len;
                            closestPoint = new Point(from.X, r.Bottom);
                            pt0 = new Point(r.Left, r.Bottom);
                            pt1 = new Point(r.Right, r.Bottom);
                        }
                    }
                }
            }

            // closestIsect drops below MaxValue only when some rectangle was hit.
            return closestIsect < double.MaxValue;
        }

        /// <summary>
        /// A change in X takes precedence over a change in Y, and identical points give Any. From
        /// the hit point (40,50) to the corner (40,30), the result is Up.
        /// </summary>
        private static Direction GetDirection(Point pt0, Point pt1) {
            if (pt0.X < pt1.X) {
                return Direction.Right;
            } else if (pt0.X > pt1.X) {
                return Direction.Left;
            } else if (pt0.Y < pt1.Y) {
                return Direction.Down;
            } else if (pt0.Y > pt1.Y) {
                return Direction.Up;
            } else {
                return Direction.Any;
            }
        }

        /// <summary>
        /// A leaving path moves away from the connector's side and an arriving path moves into it,
        /// so a Bottom connector gives Down when leaving and Up when arriving. Unknown orientations
        /// give Any.
        /// </summary>
        private static Direction GetDirection(ConnectorOrientation ori, bool isOut) {
            if(ori == ConnectorOrientation.Bottom) {
                return isOut ? Direction.Down : Direction.Up;
            } else if(ori == ConnectorOrientation.Left) {
                return isOut ? Direction.Left : Direction.Right;
            } else if (ori == ConnectorOrientation.Right) {
                return isOut ? Direction.Right : Direction.Left;
            } else if (ori == ConnectorOrientation.Top) {
                return isOut ? Direction.Up : Direction.Down;
            }
            return Direction.Any;
        }

        private static bool Contains(Rect r, Point p) {
            // The test is strict, so points on an edge count as outside.
            return r.Left < p.X && r.Right > p.X && r.Top < p.Y && r.Bottom > p.Y;
        }

        private static void OptimizePath(List<Point> path, IEnumerable<Rect> rects) {
            // The loop bound keeps the last two points, and because the shortcut needs i > 2 the
            // first point is never removed. The index advances only when nothing changed, so the
            // same position is rechecked after each edit.
            for (int i = 1; i < path.Count - 2; ) {
                Point p0 = path[i - 1];
                Point p = path[i];
                Point p1 = path[i + 1];
                // When the outer neighbours share an X or a Y, the middle point is dropped.
                if ((p0.X == p1.X || p0.Y == p1.Y)) {
                    path.RemoveAt(i);
                } else if (i > 2) {
                    Point p00 = path[i - 2];
                    // p01 is the corner that joins p00 to p along the axis p00 already shares with
                    // p0. If neither new leg hits a rectangle, p0 becomes p01 and p00 is removed.
                    Point p01 = (p00.X == p0.X) ? new Point(p.X, p00.Y) : new Point(p00.X, p.Y);
                    if(!Intersect(p00, p01, rects) && !Intersect(p01, p, rects)) {
                        path[i - 1] = p01;
                        path.RemoveAt(i - 2);
                    } else {
                        i++;
                    }
                } else {
                    i++;
                }
            }
        }

        private static double GetLength(List<Point> path) {
            double res = 0;
            int num = path.Count;
            for(int i=1; i<num; i++) {
                // Manhattan length: (0,0), (50,0), (50,30) gives 50 + 30 = 80.
                res += Math.Abs(path[i].X - path[i - 1].X) + Math.Abs(path[i].Y - path[i - 1].Y);
            }
            return res;
        }
    }
}
