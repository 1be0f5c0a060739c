/*
 * Walks along a GraphicsPath by given distances, one subpath at a time, and reports the current
 * point, unit tangent and normal. It also offers static helpers that offset, move, measure and
 * split paths. The constructor loads the first subpath into section and flattens it into the
 * polyline currentPoints. MoveNext then advances a fractional vertex index, lambda, along that
 * polyline and pulls the next subpath from the iterator when the current one is used up. Offset
 * shifts each flattened point along a normal built from its neighbours and drops points where the
 * shifted segment runs backwards.
 */
namespace MineTro.Utils.Drawing.Drawing2D
{
    using System;
    using System.Drawing;
    using System.Drawing.Drawing2D;
    using System.Collections.Generic;
    using System.Linq;

    public sealed class PathCrawler : IDisposable, ICloneable
    {
        #region " Créateurs "
        /// <summary>
        /// The path is kept by reference and Dispose leaves it alone, so the caller owns it and
        /// must keep it alive while crawling.
        /// </summary>
        public PathCrawler(GraphicsPath path)
        {
            this.path = path;
            section = new GraphicsPath();
            iterator = new GraphicsPathIterator(path);
            bool closed;
            // subpathIndex counts the subpaths read so far, and MoveNext stops after the last one.
            iterator.NextSubpath(section, out closed);
            this.subpathIndex = 1;
            // -1 means not yet placed, so the next CurrentCurveMoveNext puts the crawler on point
            // 0 instead of advancing.
            lambda = -1;
            section.Flatten();
            currentPoints = section.PathPoints;
        }

        /// <summary>
        /// Releases only the objects the crawler created; the crawled path is not disposed.
        /// </summary>
        public void Dispose()
        {
            iterator.Dispose();
            section.Dispose();
            currentPoints = null;
        }
        #endregion

        #region " Méthodes Publiques "
        object ICloneable.Clone() { return Clone(); }

        public PathCrawler Clone()
        {
            // MemberwiseClone is shallow, so the clone shares path and the currentPoints array and
            // copies lambda and the current point. Only section and iterator are replaced.
            PathCrawler result = (PathCrawler)this.MemberwiseClone();
            result.section = new GraphicsPath();
            result.iterator = new GraphicsPathIterator(path);
            // Replays the subpaths until the clone's iterator has read as many subpaths as this
            // one, so both sit in the same section.
            int read = 0;
            do
            {
                bool closed;
                result.iterator.NextSubpath(result.section, out closed);
                read++;
            }
            while (read < this.subpathIndex);
            return result;
        }

        public static GraphicsPath GetFirstPath(GraphicsPath gp)
        {
            if (gp == null)
            {
                return null;
            }

            using (GraphicsPathIterator iterator = new GraphicsPathIterator(gp))
            {
                // With a single subpath, gp itself is returned, so disposing the result disposes
                // gp. Otherwise a new path holding the first subpath is returned, and the caller
                // owns it.
                if (iterator.SubpathCount == 1)
                {
                    return gp;
                }
                else
                {
                    bool closed;
                    GraphicsPath subpath = new GraphicsPath();
                    iterator.NextSubpath(subpath, out closed);
                    return subpath;
                }
            }
        }

        /// <param name="offset">A positive value moves the path to the right and a negative value moves it to the left</param>
        public static GraphicsPath Offset(GraphicsPath path, float offset)
        {
            PointF[] np;
            PointF[] ep;
            Byte[] types;

            Offset(path, offset, out types, out np, out ep);

            #region "preparation de la liste"
            List<PointF> Pts = new List<PointF>(np.Length);
            List<byte> Tps = new List<byte>(np.Length);

            PointF prevEp = new PointF();
            PointF prevNp = new PointF();

            // A path type whose low three bits are zero is a Start point (PathPointType mask
            // 0x07). A start is always kept and becomes the base for comparing the next segment.
            for (int i = 0; i < np.Length; i++)
            {
                if ((types[i] & 0x07) == 0)
                {// entier sur les 3 premiers bits (valeur de 0 à 7)
                    prevEp = ep[i];
                    prevNp = np[i];
                    Pts.Add(prevEp);
                    Tps.Add(types[i]);
                }
                else
                {
                    PointF currEp = ep[i];
                    PointF currNp = np[i];
                    // a is the original segment from the last kept point and b its offset
                    // counterpart. A non-positive dot product means the offset segment runs
                    // backwards. Example: a=(1,0) and b=(-2,0) give ab=-2, so the point is
                    // dropped.
                    SizeF a = new SizeF(currNp.X - prevNp.X, currNp.Y - prevNp.Y);
                    SizeF b = new SizeF(currEp.X - prevEp.X, currEp.Y - prevEp.Y);
                    float ab = a.Width * b.Width + a.Height * b.Height;
                    // produit scalaire ab = ||a|| ||b|| cos(t)
                    if (ab <= 0)
                    {// pour éviter les retours en arrière
                        // The final point is not lost. It overwrites the last kept point and type,
                        // so the result still ends where the offset path ends.
                        if (i == (np.Length - 1))
                        {
                            int k = Pts.Count - 1;
                            Pts[k] = ep[i];
                            Tps[k] = types[i];
                        }
                    }
                    else
                    {
                        Pts.Add(currEp);
                        Tps.Add(types[i]);
                        prevEp = currEp;
                        prevNp = currNp;
                    }
                }

            }
            #endregion

            return new GraphicsPath(Pts.ToArray(), Tps.ToArray());
        }

        /// <param name="offset">A positive value moves the path to the right and a negative value moves it to the left</param>
        private static void Offset(GraphicsPath path, float offset, out Byte[] types, out PointF[] points, out PointF[] newpoints)
        {
#pragma warning disable 618
            // Works on a flattened clone so the caller's path keeps its curves.
            path = (GraphicsPath)path.Clone();
#pragma warning restore 618
            path.Flatten();
            points = path.PathPoints;
            types = path.PathTypes;

            // For an empty path or a zero offset, newpoints is the same array as points.
            if (points.Length == 0 || offset == 0f)
            {
                newpoints = points;
                return;
            }

            // compute the deltas
            SizeF[] deltas = new SizeF[points.Length];

            int i;
            SizeF delta = new SizeF();
            for (i = 1; i < (points.Length - 1); i++)
            {
                // At a Start point prev falls back to i, and before the next Start next falls back
                // to i. This way the normal at a subpath boundary uses only the segment inside
                // that subpath.
                int prev = ((types[i] & 0x07) == 0) ? i : i - 1;
                int next = ((types[i + 1] & 0x07) == 0) ? i : i + 1;
                delta = Geometry.Deplacement(points[prev], points[next]);
                // The quarter turn (w,h) to (-h,w) gives the normal. Normalise then scales it by
                // offset, so a negative offset flips it to the other side.
                delta = new SizeF(-delta.Height, delta.Width);
                deltas[i] = Normalise(delta, offset);
            }

            // first point
            delta = Geometry.Deplacement(points[0], points[1]);
            delta = new SizeF(-delta.Height, delta.Width);
            deltas[0] = Normalise(delta, offset);

            // last point
            delta = Geometry.Deplacement(points[points.Length - 2], points[points.Length - 1]);
            delta = new SizeF(-delta.Height, delta.Width);
            deltas[points.Length - 1] = Normalise(delta, offset);

            // remove empty deltas
            SizeF lastDelta = SizeF.Empty;
            // Coincident points give zero deltas because Normalise returns a zero vector
            // unchanged. Each empty delta copies the previous non-empty one, and a leading run
            // copies the first non-empty one after it. Example: [0,0,d2,0,d4] becomes
            // [d2,d2,d2,d2,d4]. If every delta is empty, they all stay empty.
            for (i = 0; i < deltas.Length; i++)
            {
                if (deltas[i].IsEmpty)
                {
                    if (lastDelta.IsEmpty)
                    {
                        int j;
                        for (j = i + 1; j < deltas.Length; j++)
                        {
                            if (!deltas[j].IsEmpty)
                            {
                                lastDelta = deltas[j];
                                deltas[i] = lastDelta;
                                break;
                            }
                        }
                        for (int k = i; k < j; k++)
                        {
                            deltas[k] = lastDelta;
                        }
                        i = j;
                    }
                    else
                    {
                        deltas[i] = lastDelta;
                    }
                }
                else
                {
                    lastDelta = deltas[i];
                }
            }

            // we create a new path with the points offseted
            newpoints = new PointF[points.Length];
            for (i = 0; i < points.Length; i++)
            {
                newpoints[i] = points[i] + deltas[i];
            }
        }

        /// <summary>
        /// Translates every point by the vector from the first point to origin, so the path starts
        /// at origin. An empty path gives an empty path.
        /// </summary>
        public static GraphicsPath MoveTo(GraphicsPath path, PointF origin)
        {
            PointF[] NewPts = path.PathPoints;
            byte[] NewTps = path.PathTypes;

            if (NewPts.Length > 0)
            {
                SizeF delta = new SizeF(origin.X - NewPts[0].X, origin.Y - NewPts[0].Y);

                for (int i = 0; i < NewPts.Length; i++)
                {
                    NewPts[i] += delta;
                }
            }

            return new GraphicsPath(NewPts, NewTps);
        }

        /// <summary>
        /// Returns the total length of the requested path.
        /// </summary>
        public float Width { get { return GetWidth(path); } }

        /// <summary>
        /// Sums the straight distances between consecutive flattened points, including the step
        /// from one subpath's end to the next one's start. A null path gives -1.
        /// </summary>
        public static float GetWidth(GraphicsPath path)
        {
            if (path == null)
            {
                return -1;
            }
            GraphicsPath gp = (GraphicsPath)path.Clone();
            gp.Flatten();
            PointF[] points = gp.PathPoints;
            double w = 0;
            for (int i = 0; i < points.Length - 1; i++)
            {
                SizeF delt = new SizeF(points[i + 1].X - points[i].X, points[i + 1].Y - points[i].Y);
                w += Math.Sqrt((double)(delt.Width * delt.Width + delt.Height * delt.Height));
            }
            return (float)w;
        }

        /// <summary>
        /// Returns the vector from this crawler's point to crawler2's point, and both must crawl
        /// the same path instance or it throws. When crawler2 is in another subpath or has a
        /// smaller lambda, the end of this crawler's current subpath is used instead.
        /// </summary>
        public SizeF Deplacement(PathCrawler crawler2)
        {
            if (crawler2 == null)
            {
                throw new ArgumentNullException();
            }

            if (crawler2.path != path)
            {
                throw new ArgumentNullException();
            }

            PointF p1 = this.CurrentPoint;

            PointF p2;

            if (subpathIndex != crawler2.subpathIndex || crawler2.lambda < this.lambda)
            {
                p2 = currentPoints[currentPoints.Length - 1];
            }
            else
            {
                p2 = crawler2.CurrentPoint;
            }

            return new SizeF(p2.X - p1.X, p2.Y - p1.Y);
        }

        public PointF CurrentPoint { get { return currentPoint; } }

        public SizeF CurrentTangent { get { return currentTangent; } }

        /// <summary>
        /// The tangent turned a quarter turn with the same (w,h) to (-h,w) rule Offset uses.
        /// </summary>
        public SizeF CurrentNormal { get { SizeF tan = CurrentTangent; return new SizeF(-tan.Height, tan.Width); } }

        /// <summary>
        /// Passe en mode courbe suivante
        /// </summary>
        public Boolean MoveNext(float deplacement)
        {
            // Returns false once the last subpath is used up. On a newly loaded subpath the first
            // call only places the crawler on its first point, so the rest of deplacement is not
            // carried over.
            if (CurrentCurveMoveNext(deplacement))
            {
                return true;
            }

            while (subpathIndex < iterator.SubpathCount)
            {
                bool closed;
                iterator.NextSubpath(section, out closed);
                subpathIndex++;
                lambda = -1;
                section.Flatten();
                currentPoints = section.PathPoints;

                if (CurrentCurveMoveNext(deplacement))
                {
                    return true;
                }
            }

            return false;
        }

        private Boolean CurrentCurveMoveNext(float deplacement)
        {
            if (lambda < 0)
            {
                lambda = 0;
                currentPoint = currentPoints[0];
                currentTangent = Normalise(TangentAt(0), 1);
                return true;
            }
            else if (deplacement <= 0)
            {
                currentPoint = PointAt(lambda);
                currentTangent = Normalise(TangentAt(lambda), 1);
                return true;
            }

            // The integer part of lambda picks the segment and the fraction gives the position
            // along it. Each pass measures from lambda to the next vertex, then either stops
            // inside that segment or jumps to that vertex and subtracts the distance.
            while (deplacement > 0 && lambda <= (currentPoints.Length - 1))
            {
                float dist = Distance(lambda, 1 + (int)lambda);
                // Zero-length segments, from duplicate points, are skipped.
                if (dist == 0)
                {
                    lambda = 1 + (int)lambda;
                    continue;
                }

                if (dist >= deplacement)
                {
                    // The step covers deplacement/dist of the remaining fraction l. Example: for
                    // points (0,0),(10,0),(10,10) with lambda 0 and a step of 15, segment 0 has
                    // dist 10, so lambda=1 and 5 remain. Segment 1 has dist 10, so lambda becomes
                    // 1.5 and PointAt returns (10,5).
                    float l = 1 + (int)lambda - lambda;
                    this.lambda += (deplacement / dist) * l;
                    currentPoint = PointAt(lambda);
                    currentTangent = Normalise(TangentAt(lambda), 1);
                    return true;
                }
                // else
                {
                    lambda = 1 + (int)lambda;
                    deplacement -= dist;
                }
            }
            // Reached once lambda passes the last vertex, where the clamped PointAt makes the
            // distance zero.
            return false;
        }

        private float Distance(float lambda_1, float lambda_2)
        {
            PointF p1 = PointAt(lambda_1);
            PointF p2 = PointAt(lambda_2);

            p2.X -= p1.X;
            p2.Y -= p1.Y;

            return (float)Math.Sqrt((double)(p2.X * p2.X + p2.Y * p2.Y));
        }

        private SizeF TangentAt(float aLambda)
        {
            // Past the last segment, the last segment's direction is used, so the tangent at the
            // final vertex is defined.
            if (aLambda >= currentPoints.Length - 1)
            {
                aLambda = currentPoints.Length - 2;
            }
            int index = (int)aLambda;

            PointF pnt1 = currentPoints[index];
            PointF pnt2 = currentPoints[index + 1];

            return new SizeF(pnt2.X - pnt1.X, pnt2.Y - pnt1.Y);
        }

        public static SizeF Normalise(SizeF s, float length)
        {
            float sq = s.Width * s.Width + s.Height * s.Height;
            // A zero vector comes back unchanged instead of being divided by a zero length.
            if (sq == 0)
            {
                return s;
            }

            float lg = (float)Math.Sqrt((double)sq);
            return new SizeF(s.Width * length / lg, s.Height * length / lg);
        }

        private PointF PointAt(float aLambda)
        {
            // Clamps to the last vertex. A whole index returns that vertex, and a fraction
            // interpolates along the segment that starts there.
            if (aLambda >= currentPoints.Length - 1)
            {
                aLambda = currentPoints.Length - 1;
            }
            PointF p1 = currentPoints[(int)aLambda];
            if (aLambda == (int)aLambda)
            {
                return p1;
            }

            SizeF t1 = TangentAt(aLambda);
            float delta = aLambda - (int)aLambda;

            return new PointF(p1.X + delta * t1.Width, p1.Y + delta * t1.Height);
        }
        #endregion

        #region " Attributs "
        GraphicsPath path;
        GraphicsPath section;
        GraphicsPathIterator iterator;

        PointF[] currentPoints;
        /// <summary>
        /// Counts the subpaths read from iterator so far; Clone replays this many.
        /// </summary>
        int subpathIndex;
        float lambda = -1;
        /// <summary>
        /// Stays at its default (0,0) until the first MoveNext.
        /// </summary>
        private PointF currentPoint;
        private SizeF currentTangent;
        #endregion
    }
}
