namespace MineTro.Utils
{
	using System;
	using System.Drawing;
	using System.Collections.Generic;
	using System.Drawing.Drawing2D;

	/// <summary>
	/// basic vector operators and others
	/// </summary>
	public static class Geometry
	{
		///<summary>smallest length considered as non zero</summary>
		private const float Tolerance=3e-45f;

		///<summary>produit scalaire pour entiers</summary>		
		public static int ScalarProduct(Size v1, Size v2)
		{
			// Integer arithmetic; products overflow silently once coordinates exceed about 46340,
			// because the code runs unchecked by default.
			return v1.Width*v2.Width + v1.Height*v2.Height;
		}
		///<summary>produit vectoriel pour entiers</summary>
		///<see cref="http://en.wikipedia.org/wiki/Cross_product"/>
		public static int VectorProduct(Size v1, Size v2)
		{
			// Positive when v2 turns counter-clockwise from v1 in standard axes, which is
			// clockwise on screen where Y points down. Zero when the vectors are parallel or one
			// is zero.
			return v1.Width*v2.Height - v1.Height*v2.Width;
		}		
		/// <summary>new Size(p2.X-p1.X,p2.Y-p1.Y);</summary>
		public static Size Deplacement(Point p1, Point p2)
		{
			return new Size(p2.X-p1.X,p2.Y-p1.Y);
		}
		///<summary>return the length of a vector</summary>
		public static float Length(SizeF vector)
		{
			// Length(SizeF) resolves to the float ScalarProduct overload, so no integer overflow
			// occurs here.
			return (float)Math.Sqrt(ScalarProduct(vector,vector));
		}

		///<summary>produit scalaire pour float</summary>
		public static float ScalarProduct(SizeF v1, SizeF v2)
		{
			return v1.Width*v2.Width + v1.Height*v2.Height;
		}
		///<summary>produit vectoriel pour float</summary>
		///<seealso cref="http://en.wikipedia.org/wiki/Cross_product"/>
		public static float VectorProduct(SizeF v1, SizeF v2)
		{
			return v1.Width*v2.Height - v1.Height*v2.Width;
		}

		/// <summary>new Size(p2.X-p1.X,p2.Y-p1.Y);</summary>
		public static SizeF Deplacement(PointF p1, PointF p2)
		{
			return new SizeF(p2.X-p1.X,p2.Y-p1.Y);
		}		

		/// <summary>donne les quatre points sommets du rectangle voir class Rectangle</summary>
		public static IEnumerable<Point> GetVertices(Rectangle rect)
		{
			// The order is TopLeft, BottomLeft, BottomRight, TopRight. Callers treat this sequence
			// as a closed convex polygon, so the vertices must stay adjacent.
			yield return new Point(rect.Left, rect.Top);
			yield return new Point(rect.Left, rect.Bottom);
			yield return new Point(rect.Right, rect.Bottom);
			yield return new Point(rect.Right, rect.Top);
		}
		
		/// <summary>retourne le point sommet correspondant du rectangle voir class Rectangle</summary>
		public static Point GetVertex(RectangleVertex vertex, Rectangle rect)
		{
			switch (vertex)
			{
				case RectangleVertex.TopLeft: 
					return rect.Location;
					
				case RectangleVertex.TopRight:
					return new Point(rect.Right,rect.Top);
					
				case RectangleVertex.BottomRight:
					return new Point(rect.Right,rect.Bottom);
					
					
				case RectangleVertex.BottomLeft:
					return new Point(rect.Left,rect.Bottom);
					
				// Any value outside the four named corners falls back to TopLeft instead of
				// throwing.
				default: return rect.Location;
			}
		}
		
		/// <summary>donne les quatre points sommets du rectangle voir class Rectangle</summary>
		public static IEnumerable<PointF> GetVertices(RectangleF rect)
		{
			yield return new PointF(rect.Left, rect.Top);
			yield return new PointF(rect.Left, rect.Bottom);
			yield return new PointF(rect.Right, rect.Bottom);
			yield return new PointF(rect.Right, rect.Top);
		}

		/// <summary>return the mid point of the four vertices</summary>
		/// <seealso cref="Middle(PointF[])"/>
		public static PointF Middle(RectangleF rect)
		{
			return new PointF(rect.X+(rect.Width/2),rect.Y+(rect.Height/2));
		}

		/// <summary>return the mid point of points</summary>
		public static PointF Middle(params PointF[] points)
		{
			return Middle((IEnumerable<PointF>)points);
		}
		
		/// <summary>return the mid point of points</summary>
		public static PointF Middle(IEnumerable<PointF> points)
		{
			if (points==null) throw new ArgumentNullException("points"); 
			IEnumerator<PointF> it=points.GetEnumerator();
			// An empty sequence has no middle, so it throws instead of returning the origin.
			if (!it.MoveNext()) 
				throw new ArgumentOutOfRangeException("points"); 
			
			PointF mid=it.Current;
			int num=1;
			while (it.MoveNext())
			{
				mid.X+=it.Current.X;
				mid.Y+=it.Current.Y;
				num++;
			}			
			// With a single point the sum is already the answer. Example: points (0,0),(2,4) sum
			// to (2,4), and dividing by 2 gives (1,2).
			if (num>1) // anti div par zero
			{					
				mid.X/=num;
				mid.Y/=num;				
			}
			return mid;		
		}		
		/// <summary>return the boundaries of a collection of points or Rectangle.Empty</summary>
		public static RectangleF GetBounds(params PointF[] points)
		{
			return GetBounds((IEnumerable<PointF>)points);
		}
		/// <summary>return the boundaries of a collection of points or Rectangle.Empty</summary>
		public static RectangleF GetBounds(IEnumerable<PointF> points)
		{
			// A null or empty input gives an all-zero rectangle. It cannot be told apart from a
			// bound made of the single point (0,0).
			if (points==null) return new RectangleF(); 
			IEnumerator<PointF> it=points.GetEnumerator();
			if (!it.MoveNext()) return new RectangleF(); 

			// Starts as a zero-size rectangle at the first point and grows each side
			// independently. Example: (1,1) then (3,0) gives X=1, Y=0, Width=2, Height=1.
			RectangleF rect=new RectangleF(it.Current,new SizeF());

			while (it.MoveNext())
			{
				PointF p=it.Current;
				if (p.X<rect.X)
				{
					// Right must be captured before X moves, because Right is derived from X plus
					// Width.
					float right=rect.Right -p.X;
					rect.X=p.X;
					rect.Width=right;
				}
				else if (p.X>rect.Right)
				{
					rect.Width=p.X-rect.X;
				}
				if (p.Y<rect.Y)
				{
					float bottom=rect.Bottom-p.Y;
					rect.Y=p.Y;
					rect.Height=bottom;
				}
				else if (p.Y>rect.Bottom)
				{
					rect.Height=p.Y-rect.Y;					
				}
			}
			return rect;
		}		

		/// <summary>retourne une forme géometric fermée à partir des points</summary>
		public static GraphicsPath GetPath(IEnumerable<PointF> poly)
		{
			GraphicsPath poly_path=new GraphicsPath();
			if (poly==null) return poly_path;
			IEnumerator<PointF> walk=poly.GetEnumerator();
			// A single point adds no line but is still closed, so the result is an empty figure.
			if (!walk.MoveNext()) return poly_path;
			PointF last=walk.Current;
			while (walk.MoveNext())
			{
				PointF cur=walk.Current;
				poly_path.AddLine(last,cur);
				last=cur;
			}
			poly_path.CloseFigure();
			return poly_path;
		}
		/// <summary>retourne une forme plus large</summary>
		public static List<PointF> GetWiderPolygon(IEnumerable<PointF> poly, float width)
		{
			#region check entry
			if (poly==null) return null;
			List<PointF> points=poly as List<PointF>;
			if (points==null) points=new List<PointF>(poly);
			 
			List<PointF> result;
			// si moins de trois points
			if (points.Count<3)
			{
				// With fewer than three points and no positive width, the input list itself is
				// returned, not a copy.
				if (width<=0) return points; // on retourne les points
					
				result=new List<PointF>();
				if (points.Count==1) // si un point, un carré 
				{
					result.Add(points[0]+new SizeF(-width,-width));
					result.Add(points[0]+new SizeF(-width, width));
					result.Add(points[0]+new SizeF( width, width));
					result.Add(points[0]+new SizeF( width,-width));
				}
				else if (points.Count==2) // si deux points, un rectangle
				{
					SizeF dep=Geometry.Deplacement(points[0],points[1]);
					// Two identical points give a length of zero. The division below then produces
					// NaN corners.
					float longueur=ScalarProduct(dep,dep);
					// Scales the direction to length width. dep2 is the same vector turned 90
					// degrees, so the rectangle extends width beyond each end and each side.
					dep.Width*=width/(float)Math.Sqrt(longueur);
					dep.Height*=width/(float)Math.Sqrt(longueur);
					SizeF dep2=new SizeF(-dep.Height,dep.Width);
					result.Add(points[0]-dep-dep2);
					result.Add(points[0]-dep+dep2);
					result.Add(points[1]+dep+dep2);
					result.Add(points[1]+dep-dep2);
				}
				return result;
			}
			
			// si zéro taille => on retourne les points
			if (Math.Abs(width)<=Tolerance) return points;
			#endregion			

			// si de l'espace disponible
			// sinint la direction elargit vers l'exterieure			
			if (VectorProduct(Deplacement(points[0],points[1]),Deplacement(points[1],points[2]))<0)
			{
				width=-width;
			}

			// on rend les résultats
			result=new List<PointF>(points.Count); 
		
			// pour chaque points 'm' on détermine un nouveau position 'New(m)'
			// on regarde les deux segments adjacents à 'm', le précédent(p) et le suivant(s)
			// on décale ensuite les segments à F dans la direction ortogonale	
			// on regarde ensuite l'intersection des deux segments décalés (New(p),New(s))
			// enfin on détermine le nouveau point	New(m) tel que d(m,New(m))=F				
						
			int a=points.Count; 
			// Walks the points backwards, so the result list comes out in reverse order compared
			// with the input.
			while (a-->0) 
			{
				// m=actuel, p=précédent, s=suivant
				PointF p=points[(a-1+points.Count)%points.Count];
				PointF m=points[a];
				PointF s=points[(a+1)%points.Count];

				// calcul des deux segments à (n)
				SizeF sm=Deplacement(p,m);
				float lm=(float)Math.Sqrt(ScalarProduct(sm,sm));
				SizeF ms=Deplacement(m,s);
				float ls=(float)Math.Sqrt(ScalarProduct(ms,ms));

				// création de la matrice de deux systèmes linéaires
				float[][] mmat=
					{
						new float[] { -sm.Height, sm.Width },
						new float[] { -ms.Height, ms.Width }
					};
				// Each row is a segment normal dotted with m: the constant of that edge's line
				// equation.
				float[] mvec=
					{
						mmat[0][0]*m.X + mmat[0][1]*m.Y,
						mmat[1][0]*m.X + mmat[1][1]*m.Y
					};
				// Zero means the two adjacent edges are parallel or one has zero length, so no
				// unique corner exists.
				float det=(float)(mmat[0][0]*mmat[1][1] - mmat[1][0]*mmat[0][1]);

				// si segments parallèles ou segment de taille zéro 
				// déplacement is calculated with just one segment
				if (Math.Abs(det)<=Tolerance) 
				{
					// If the previous edge is degenerate, the next edge supplies the offset
					// direction.
					if (lm<=Tolerance)
					{
						lm=ls;
						sm=ms;
					}
					// When both edges have zero length, no point is added. The result can then
					// hold fewer points than the input.
					if (!(lm<=Tolerance))
					{
						SizeF nm=new SizeF(-sm.Height,sm.Width);
						SizeF mmm=new SizeF(-nm.Width*width/lm,-nm.Height*width/lm);
						result.Add(m+mmm);
					}
				}
				// sinon les segments sont secants
				// and we sum the two translations
				else
				{
					// A 2x2 inverse by the adjugate over the determinant.
					float[][] matinv=			// on résoud notre système linéaire
						{						// et on trouve la matrice inverse
							new float[] { mmat[1][1]/det, -mmat[0][1]/det },
							new float[] { -mmat[1][0]/det, mmat[0][0]/det }
						};				
				
					// calcul des segments decalées
					float[] resvec=
						{
							mvec[0] - width*lm,
							mvec[1] - width*ls
						};

					// nouvelle position m = avec solution de SL
					PointF mm=new PointF(
						matinv[0][0]*resvec[0]+matinv[0][1]*resvec[1],
						matinv[1][0]*resvec[0]+matinv[1][1]*resvec[1]);

					// on ajoute le point décalé
					result.Add(mm);
				}
			}
			return result;
		}

		/// <summary>idem GetWiderPolygon mais arrondi angles</summary>
		/// <seealso cref="GetWiderPolygon"/>
		public static GraphicsPath GetRoundedOutline(IEnumerable<PointF> poly, float radius)
		{		
			// Null input or fewer than three points gives an empty path.
			GraphicsPath res=new GraphicsPath();
 
			// on vérifit les arguments et on stock dans une structure linéaire facilt à itérer
			if (poly==null) return res;
			List<PointF> p=poly as List<PointF>;
			if (p==null) p=new List<PointF>(poly);
			
			// si pas assez de points
			if (p.Count<3) return res;
			
			// si taille négative on arrondit rien
			if (radius<0) radius=0;

			// angle nul qq soit le rayon
			if (radius<Tolerance)
			{
				// on avance depuis l'indice 1 pour arriver jusqu'à l'indice
				for (int i=1;i<p.Count;i++)
				{
					// on ajoute une ligne au chemin
					res.AddLine(p[i-1],p[i]);
				}

				// on boucle explicitement
				res.CloseFigure();

				// on retourne une simple ligne
				return res;
			}
			
			// sinon on sacrifie CPU pour GPU
			for (int i=0;i<p.Count;i++)
			{
				// points considérés
				PointF a=p[i];
				// Each pass rounds the corner at b = p[i+1], so the arc for p[0] is drawn last, by
				// the final pass.
				PointF b=p[(i+1)%p.Count];
				PointF c=p[(i+2)%p.Count];
				
				// vecteurs ba bc
				SizeF ba=new SizeF(a.X-b.X,a.Y-b.Y);
				SizeF bc=new SizeF(c.X-b.X,c.Y-b.Y);
				
				// longueurs de ba, bc
				float lba=(float)Math.Sqrt(ba.Width*ba.Width+ba.Height*ba.Height);
				float lbc=(float)Math.Sqrt(bc.Width*bc.Width+bc.Height*bc.Height);

				// si même points, on "arrondi" pas
				if (lba==0 || lbc==0)
				{
					// on renvoi aux points
					res.AddLine(a,c);
					continue;
				}
				
				// unitaires de ba, bc
				ba=new SizeF(ba.Width/lba, ba.Height/lba);
				bc=new SizeF(bc.Width/lbc, bc.Height/lbc);
				
				// unitaire de ba+bc, le secteur du futur arrondi
				SizeF bsec=new SizeF(ba.Width+bc.Width, ba.Height+bc.Height);

				// longeur de bsec
				float lbsec=(float)Math.Sqrt(bsec.Width*bsec.Width+bsec.Height*bsec.Height);
				
				// si segments parrallèles, on "arrondi" pas
				if (lbsec==0)
				{
					continue;
				}
				
				bsec=new SizeF(bsec.Width/lbsec, bsec.Height/lbsec);

				// w is the cosine of the half angle between the bisector and the edge, and h is
				// the signed sine of it.
				float w=bsec.Width*bc.Width + bsec.Height*bc.Height;
				float h=bsec.Height*bc.Width - bsec.Width*bc.Height;
				// Guards the division by w below.
				if (w==0) continue;
				if (h==0)
				{
					res.AddLine(a,c);
					continue;
				}
				
				float arc_radius=radius;
				// This is the distance from the corner to the tangent point. Example: for a right
				// angle, w = h = about 0.707, so trim = radius.
				float trim=(float)Math.Abs(arc_radius*w/h);

				// taille 
				if (trim>lba/2 || trim>lbc/2)
				{
					trim=(lba<lbc?lba:lbc)/2;
					arc_radius=(float)Math.Abs(trim*h/w);
				}
				
				// vecteurs finaux
				SizeF trimba=new SizeF(ba.Width*trim,ba.Height*trim);
				SizeF trimbc=new SizeF(bc.Width*trim,bc.Height*trim);

				// nouveaux points
				PointF tba=b+trimba;
				PointF tbc=b+trimbc;

				// new centre
				SizeF selte=new SizeF(bsec.Width*trim/w,bsec.Height*trim/w);
				PointF ntr=b+selte;

				RectangleF aec=new RectangleF(ntr.X-arc_radius,ntr.Y-arc_radius,2*arc_radius,2*arc_radius);
				SizeF aeca=new SizeF(tba.X-ntr.X,tba.Y-ntr.Y);
				SizeF aecc=new SizeF(tbc.X-ntr.X,tbc.Y-ntr.Y);
				float apaea=(float)Math.Atan2(aeca.Height,aeca.Width);
				float apaec=(float)Math.Atan2(aecc.Height,aecc.Width);
				float deg=apaec-apaea;
				// Keeps the sweep within ±π so the arc takes the short way around the corner.
				if (deg>Math.PI) deg-=(float)(2*Math.PI); 
				else if (deg< -Math.PI) deg+=(float)(2*Math.PI); 
				// GraphicsPath.AddArc expects degrees.
				apaea*=(float)(180/Math.PI);
				deg*=(float)(180/Math.PI);
				res.AddArc(aec,apaea,deg);
			}
			// on boucle explicitement
			res.CloseFigure();
			// on termine
			return res;
		}

		/// <remarks>les doublons sont souvent ignorés</remarks>
		public static List<PointF> GetOutline(IEnumerable<PointF> poly)
		{
			if (poly==null) return null;
			List<PointF> points=poly as List<PointF>;
			if (points==null) points=new List<PointF>(poly);
			// Fewer than three points returns null. When all points coincide or are collinear,
			// only the first and last input points are returned, which are not necessarily the
			// extremes.
			if (points.Count<3) return null;
		
			List<int> simpled=new List<int>(points.Count);
			List<int> sdmpled=new List<int>(points.Count);

			simpled.Add(0);

			// sans doublon = 0,d1,x
			int d1=1;
			for ( ; d1<points.Count; d1++) 
			{
				// This is a squared distance, despite the variable name.
				float cosine1d1 = Geometry.ScalarProduct(Geometry.Deplacement(points[0],points[d1]),Geometry.Deplacement(points[0],points[d1]));

				// 0,d1 not equals ?
				if (!(cosine1d1<=Tolerance)) break;
			}
			if (d1>=points.Count) 
				return new List<PointF>(2)
				           {
				           	points[0],
				           	points[points.Count-1]
				           };
				
			// on a désormais 0,d1,xx are they aligned ?
			simpled.Add(d1);

			// point est le troisieme, le premier non aligné 
			//avec les deux precedents
			int d2=d1+1;
			for ( ; d2<points.Count; d2++) 
			{
				float cosine1d2 = 
					  Geometry.ScalarProduct(Geometry.Deplacement(points[d1],points[d2]),Geometry.Deplacement(points[d1],points[d2]));
				float sine1d2 =
					  Math.Abs(Geometry.VectorProduct(Geometry.Deplacement(points[0],points[d1]),Geometry.Deplacement(points[d1],points[d2])));
				
				// vectorial product is not null, we have a non aligned point 
				if (!(cosine1d2<=Tolerance || sine1d2<=Tolerance)) break;
			}			
			
			// si pas de point suffisement distinct dans le contour
			// on retourne l'englobant
			if (d2>=points.Count) 
				return new List<PointF>(2)
				           {
				           	points[0],
				           	points[points.Count-1]
				           };


			// on a désormais 0,d1,d2,xx
			simpled.Add(d2);

			// The sign of vp fixes the winding of the starting triangle. Every later cross product
			// is multiplied by it, so the tests below read the same for both windings.
			float vp=Geometry.VectorProduct(
				Geometry.Deplacement(points[0],points[d1]),
				Geometry.Deplacement(points[d1],points[d2]));

			// Incremental hull. Each point keeps the hull vertices whose outgoing edge still has
			// it strictly inside. At the edge where visibility begins, the point is inserted after
			// that edge's start.
			for (int i=d1+1; i<points.Count; i++) 
			{
				if (i==d2) continue;
				sdmpled.Clear();
				// simpled is read while sdmpled is rebuilt, and then the two swap. This reuses
				// both lists without allocating a new one for each point.
				for (int k=0; k<simpled.Count; k++) 
				{
					int st1 = simpled[k];
					int ind2 = simpled[(k+1)%simpled.Count];

					// point i is inside segment k
					float subvp = Geometry.VectorProduct(
						Geometry.Deplacement(points[st1],points[ind2]),
						Geometry.Deplacement(points[st1],points[i]))*vp;
					// A point lying exactly on a hull edge's line counts as outside, so collinear
					// boundary points can enter the hull.
					if (subvp>0) 
					{
						sdmpled.Add(simpled[k]);
					}
					// point i is outside segment k 
					else 
					{
						// dans le DXDY on prend aussi le cas dégénéré où le point i suit k
						// à la limite du coté
						st1 = simpled[(k+simpled.Count-1)%simpled.Count];
						ind2 = simpled[k];
						subvp=Geometry.VectorProduct(
							Geometry.Deplacement(points[st1],points[ind2]),
							Geometry.Deplacement(points[st1],points[i]))*vp;
						if ( subvp>0) 
						{
							//dans le DXDY on prend aussi le cas où le point i à la frontière commune des
							//deux segments k et k+1 pour ne pas avoir d'ambiguité
							sdmpled.Add(ind2);
							sdmpled.Add(i);
						}
					}
				}
				// swap we need to recycle tmp !
				List<int> t=simpled;
				simpled=sdmpled;
				sdmpled=t;
			}
			List<PointF> finals=new List<PointF>(simpled.Count);
			for (int i=0; i<simpled.Count; i++) 
			{
				finals.Add(points[simpled[i]]);
			}
			return finals;
		}

		/// <summary>return true if poly is a convex polygon</summary>
		/// <remarks>if null ==> exception</remarks>
		public static bool IsConvexPolygon(IEnumerable<PointF> poly)
		{
			// The loop ignores zero-length steps. The turns at the closing edge, from the last point
			// back to the first, are tested after the loop.
			if (poly==null) throw new ArgumentNullException();
			
			// on ittère sur les points
			float sens=0;
			int state=0;
			PointF last=new PointF();
			SizeF type=new SizeF();
			PointF first=new PointF();
			SizeF firstType=new SizeF();
			foreach (PointF p in poly)
			{
				switch (state)
				{
					// premier point
					case 0:
						last=p;
						first=p;
						state=1;
						break;

					// second point différent du premier
					// sinon on ignore
					case 1:
						type=Geometry.Deplacement(last,p);
						last=p;
						if (Geometry.ScalarProduct(type,type)!=0)
						{
							firstType=type;
							state=2;							
						}
						break;

					// troisième point différent du second
					// on envisage le sens
					case 2:
						SizeF type3=Geometry.Deplacement(last,p);
						last=p;
						if (Geometry.ScalarProduct(type3,type3)!=0)
						{
							state=3;
							// The first non-zero turn sets the reference sense. A zero cross
							// product, meaning a straight continuation, never fails the test.
							sens=Geometry.VectorProduct(type,type3);
							type=type3;
						}
						break;
					
					// les suivants
					case 3:
						SizeF typen=Geometry.Deplacement(last,p);
						last=p;
						if (Geometry.ScalarProduct(typen,typen)!=0)
						{
							// on faite ce produit vectoriel pour savoir
							// si l'angle est dans le bon sens
							float archange=Geometry.VectorProduct(type,typen);
							// Any turn opposite to the first one makes the polygon non-convex.
							if (archange*sens<0) return false;
							type=typen;
						}
						break;
				}
			}
			// c'est un polygone qui a au moins trois sommets distinctes
			if (state>=3)
			{
				SizeF typec=Geometry.Deplacement(last,first);
				if (Geometry.ScalarProduct(typec,typec)!=0)
				{
					if (Geometry.VectorProduct(type,typec)*sens<0) return false;
					type=typec;
				}
				if (Geometry.VectorProduct(type,firstType)*sens<0) return false;
			}
			return state>=3;
		}
		
		/// <summary>return true if the two convex polygons intersect</summary>
		public static bool DoesConvexPolygonsIntersect(IEnumerable<PointF> poly1, IEnumerable<PointF> poly2)
		{
			// toutes les projections n-1 sur la perpendiculaire à n-1n
			// pour chaques polygone les distances max min forment
			// des segments qui peuvent se chevaucher (car convexe)
			// ou être disjoint
			
			PointF pref=new PointF();
			// The axes are the edges of poly1, then those of poly2, and the closing edges are not
			// used.
			for (int pass=0; pass<2; pass++)
			{
			bool peace=true;
			foreach (PointF p in poly1) 
			{
				if (peace)
				{
					peace=false;
					pref=p;
					continue;
				}
				SizeF vprec=Geometry.Deplacement(pref,p);
					
				// a null segment gives no axis
				if (Geometry.ScalarProduct(vprec,vprec)==0) continue;

				// initialize the new length
				float xmin=0;
				float xmax=0;
				
				// compute distance
				foreach (PointF e in poly1) 
				{
					// The cross product with the edge measures signed distance from the edge line,
					// scaled by the edge length. The range always includes zero because pref lies
					// on the line.
					float l=Geometry.VectorProduct(vprec,Geometry.Deplacement(pref,e));
					
					if (l<xmin) xmin=l;
					else if (l>xmax) xmax=l;
				}

				// on parcourt les points du second polygone
				// et on regarde s'ils croisent l'interval xmin, xmax
				bool inter=false;

				float Ymax=0;
				float Ymin=0;
				
				bool First=true; 
				foreach (PointF e in poly2)
				{					
					// we compute previous dist
					if (First)
					{
						// first point
						Ymin=Geometry.VectorProduct(vprec,Geometry.Deplacement(pref,e));
						First=false;
					}
					else 
					{
						// for each others
						Ymax=Geometry.VectorProduct(vprec,Geometry.Deplacement(pref,e));
						
						// we can quit with true
						if (Ymax>=xmax && Ymin<xmax || Ymax<=xmin && Ymin>xmin)
						{
							inter=true;
							break;
						}
						Ymin=Ymax;
					}

					// si point est à l'intérieur de l'interval on quitte
					if (Ymin<xmax && Ymin>xmin)
					{
						inter=true;
						break;
					}
				}									
				// A single axis with no overlap proves the polygons are separate.
				if (!inter) return false;
				pref=p;
			}
			IEnumerable<PointF> swap=poly1;
			poly1=poly2;
			poly2=swap;
			}
			return true;
		}

		/// <summary>
		/// return if aPoint is inside the convex polygon poly1 
		/// if point is exactly on border of poly1 
		/// return true
		/// </summary>
		public static bool DoesConvexPolygonContains(IEnumerable<PointF> poly1, PointF point)
		{
			// first point of vertices
			bool peace=true;
			// sense of vectorial product
			float previous=0;
			
			// first one
			PointF p0=new PointF();
			PointF first=new PointF();
			bool Begin=true;
			foreach (PointF v0 in poly1) 
			{
				if (Begin)
				{
					Begin=false;
					p0=v0;
					first=v0;
					continue;
				}
				
				// line is vertices
				SizeF v0v=Geometry.Deplacement(p0,v0);

				// ignore single point
				if (Geometry.ScalarProduct(v0v,v0v)==0) continue;

				// compute vectorial product
				float res=Geometry.VectorProduct(v0v,Geometry.Deplacement(p0,point));
				// The first non-degenerate edge fixes the expected side. A zero product, meaning
				// the point lies on the edge line, never fails.
				if (peace)
				{
					peace=false;
					previous=res;
				}					
				// sense du produit vectoriel
				else if (previous*res<0) return false;
	
				p0=v0;
			}
			// The closing edge, from the last point back to the first, is checked last.
			SizeF vc=Geometry.Deplacement(p0,first);
			if (!peace && Geometry.ScalarProduct(vc,vc)!=0)
			{
				float resc=Geometry.VectorProduct(vc,Geometry.Deplacement(p0,point));
				if (previous*resc<0) return false;
			}
			// An empty polygon or a single point returns true.
			return true;
		}
	
		/// <param name="poly1">an convex polygon as array</param>
		/// <param name="poly2">an convex polygon as array</param>
		/// <param name="hitTestOptimize">set true when speed is more important</param>
		/// <param name="before">in the 'direction' the min distance of overlapping</param>
		/// <param name="after">in the other direction (negative if no overlap)</param>
		public static void GetConvexPolygonDistance(IEnumerable<PointF> poly1, IEnumerable<PointF> poly2, 
			SizeF direction, bool hitTestOptimize, out float before, out float after)
		{						
			float min,max;
			GetConvexPolygonDistanceImpl(poly1,poly2,direction,hitTestOptimize,out min,out max);
			// min==0 from the first pass signals an early separation. With hitTestOptimize, both
			// outputs then stay zero.
			if (hitTestOptimize && min==0)
			{
				before=after=0;
				return;
			}
			// Running the swapped polygons with the reversed direction tests the axes of poly2
			// too. The larger of the two results is kept per side.
			GetConvexPolygonDistanceImpl(poly2,poly1,new SizeF(-direction.Width,-direction.Height),hitTestOptimize,out before,out after);
			if (hitTestOptimize && before==0)
			{
				before=after=0;
				return;
			}
			before=min>before?min:before;
			after=max>after?max:after;
		}

		/// <summary>
		/// see GetConvexPolygonDistance
		/// </summary>
		/// <seealso cref="GetConvexPolygonDistance"/>
		private static void GetConvexPolygonDistanceImpl(IEnumerable<PointF> poly1, IEnumerable<PointF> poly2, 
			SizeF direction, bool hitTestOptimize, out float before, out float after)
		{
			#region check entry
			if (poly1==null) throw new ArgumentNullException("poly1");
			if (poly2==null) throw new ArgumentNullException("poly2");
			float l=(float)Math.Sqrt(Geometry.ScalarProduct(direction,direction));
			if (l<=Tolerance)
			{
				// direction has no dimension or its size is too small
				throw new ArgumentOutOfRangeException("direction","too small");
			}
			#endregion
			#region iterate each edges
			// for each edges of poly1 we project vertices of poly1 and
			// vertices of poly2 on the edge normal, then we determine
			// the separation distance between the two projections

			// we iterate each edges of poly1
			// with first time 
			bool firstTime=true;
			before=0;
			after=0;
			// The wrapper repeats the first point at the end, so the closing edge is included as
			// an axis.
			IEnumerator<PointF> edge=GetAllPointsAndStartAgain(poly1);
			edge.MoveNext();
			PointF precPoint=edge.Current; // PRE is FIRST
			while (edge.MoveNext())
			{
				PointF pointm=edge.Current; // current
				// actual is not PREVIOUS
				SizeF prec_to_m=new SizeF(
					pointm.X-precPoint.X,
					pointm.Y-precPoint.Y);

				// normal to the edges for axe
				SizeF axis=new SizeF(-prec_to_m.Height,prec_to_m.Width);
				precPoint=pointm;
				
				// null !
				if (Geometry.ScalarProduct(axis,axis)<=Tolerance) continue;

				// in the direction ?
				float inter=Geometry.ScalarProduct(axis,direction);
				
				// project polygons
				float min1,max1,min2,max2;
				Geometry.ProjectPolygon(poly1,axis,out min1,out max1);
				Geometry.ProjectPolygon(poly2,axis,out min2,out max2);

				// reverse direction
				if (inter<0)
				{
					inter=-inter;
					float tmp=min1; min1=-max1; max1=-tmp;
					tmp=min2; min2=-max2; max2=-tmp;
				}
				
				// interference if positive
				float IBefore=min2-max1;
				float IAfore=min1-max2;
				if (hitTestOptimize)
				{
					// separation stop the proccess
					if (IBefore>=0 || IAfore>=0)
					{
						before=after=0;
						return;
					}
				}
				// indeterminé ignore					
				if (inter*inter<Tolerance) continue;
				
				// we adapt to direction's coordinate
				IBefore/=inter;
				IAfore/=inter;
				// first construct
				if (firstTime)
				{
					before=IBefore;
					after =IAfore;
					firstTime=false;
				}
				else
				{
					// interference are overwrited by max
					if (IBefore>before)
					{
						before=IBefore;
					}
					if (IAfore>after)
					{
						after=IAfore;
					}
				}					
			}
			#endregion
			// Every edge was degenerate or perpendicular to the direction, so there is no result.
			if (firstTime)
			{
				// all lengths are 0! it is impossible (need at least two points)
				throw new ArgumentOutOfRangeException();
			}
		}

		/// <param name="poly">what to project</param>
		/// <param name="axis">an axis as vector</param>
		///<param name="min">min</param>
		///<param name="max">max</param>
		public static void ProjectPolygon(IEnumerable<PointF> poly, SizeF axis ,out float min, out float max)
		{
			if (poly==null) throw new ArgumentNullException("poly");
			IEnumerator<PointF> it=poly.GetEnumerator();
			if (!it.MoveNext()) throw new ArgumentOutOfRangeException("poly");

			PointF p=it.Current;
			// The axis is not normalized, so min and max are scaled by its length.
			min=max=axis.Width*p.X + axis.Height*p.Y;
				
			while (it.MoveNext())
			{
				p=it.Current;
				float l=axis.Width*p.X + axis.Height*p.Y;
				if (l<min) min=l;
				if (l>max) max=l;
			}
		}
		/// <summary>for algorithm GetConvexPolygonDistanceImpl</summary>
		/// <seealso cref="GetConvexPolygonDistance"/>
		private static IEnumerator<PointF> GetAllPointsAndStartAgain(IEnumerable<PointF> poly)
		{
			if (poly==null) throw new ArgumentNullException();
			IEnumerator<PointF> it=poly.GetEnumerator();
			// This enumerator is only used to remember the first point. poly is enumerated a
			// second time, so it must give the same points again.
			if (!it.MoveNext()) throw new ArgumentOutOfRangeException();
			// any points
			foreach (PointF p in poly)
			{
				yield return p;
			}
			// just one
			yield return it.Current;
		}


		///<summary>return true if the path contains NaN as coordinates</summary>
		public static bool IsNaN(GraphicsPath path)
		{
			// Reading PathPoints on an empty path throws in GDI+, so an empty path is handled
			// first.
			if (path.PointCount==0) return false;
			foreach (PointF p in path.PathPoints)
			{
				if (Geometry.IsNaN(p)) return true;
			}
			return false;
		}
		///<summary>check for NaN</summary>
		public static bool IsNaN(RectangleF rect)
		{
			if (Geometry.IsNaN(rect.Location) || Geometry.IsNaN(rect.Size)) return true;
			return false;
		}
		///<summary>check for NaN</summary>
		public static bool IsNaN(PointF p)
		{
			return float.IsNaN(p.X) || float.IsNaN(p.Y);
		}
		///<summary>check for NaN</summary>
		public static bool IsNaN(SizeF s)
		{
			return float.IsNaN(s.Width) || float.IsNaN(s.Height);
		}

		///<summary>size==0±error_margin</summary>
		public static bool IsAlmostEmpty(SizeF size, float error_margin)
		{
			// Comparisons are inclusive here, but IsAlmostEquals(float) uses a strict less-than.
			if (Math.Abs(size.Width)>error_margin) return false;
			if (Math.Abs(size.Height)>error_margin) return false;
			return true;
		}

		///<summary>point==0±error_margin</summary>
		public static bool IsAlmostEmpty(PointF point, float error_margin)
		{
			if (Math.Abs(point.X)>error_margin) return false;
			if (Math.Abs(point.Y)>error_margin) return false;
			return true;
		}

		///<summary>rect==0±error_margin</summary>
		public static bool IsAlmostEmpty(RectangleF rect, float error_margin)
		{
			return IsAlmostEmpty(rect.Location,error_margin) && IsAlmostEmpty(rect.Size,error_margin);
		}

		///<summary>|p0-p1|&lt;error_margin</summary>
		public static bool IsAlmostEquals(PointF p0, PointF p1, float error_margin)
		{
			return IsAlmostEmpty(new SizeF(p1.X-p0.X,p1.Y-p0.Y),error_margin);
		}

		///<summary>|s0-s1|&lt;error_margin</summary>
		public static bool IsAlmostEquals(SizeF s0, SizeF s1, float error_margin)
		{
			return IsAlmostEmpty(new SizeF(s1.Width-s0.Width,s1.Height-s0.Height),error_margin);
		}

		///<summary>|r0-r1|&lt;error_margin</summary>
		public static bool IsAlmostEquals(RectangleF r0, RectangleF r1, float error_margin)
		{
			return IsAlmostEquals(r0.Location,r1.Location,error_margin) && IsAlmostEquals(r0.Size,r1.Size,error_margin);
		}

		///<summary>|f0-f1|&lt;error_margin</summary>
		public static bool IsAlmostEquals(float f0, float f1, float error_margin)
		{
			return Math.Abs(f0-f1)<error_margin;
		}

		/// <summary>return the intersection with line p1 to p2 from rect</summary>
		/// <remarks>either p1 or p2 must be inside rect</remarks>
		public static PointF RectIntersectsSegmentAt(RectangleF rect, PointF p1, PointF p2)
		{
			PointF res;
			if (RectIntersectsSegmentAt(rect,p1,p2,out res)) return res;
			throw new ArgumentException();
		}

		/// <summary>return the intersection with line p1 to p2 from rect</summary>
		/// <remarks>either p1 or p2 must be inside rect</remarks>
		public static bool RectIntersectsSegmentAt(RectangleF rect, PointF p1, PointF p2, out PointF result)
		{		
			// RectangleF.Contains excludes the right and bottom edges.
			bool in1=rect.Contains(p1);
			bool in2=rect.Contains(p2);
			// Both points inside or both outside gives no single crossing, so the result is false.
			if (in1==in2)
			{
				result=PointF.Empty;
				return false;
			}
			// After the swap, p1 is always the inside point and p2 the outside one.
			if (in2)
			{
				PointF tmp=p1;
				p1=p2;
				p2=tmp;
			}
			SizeF size=new SizeF(p2.X-p1.X,p2.Y-p1.Y);
			float min_x=0;
			float min_y=0;
			// These are the parametric fractions along p1 to p2 where each boundary is crossed.
			// The earliest non-zero one is the exit. Example: p1=(5,5), p2=(15,5), Right=10 gives
			// 0.5, so the result is (10,5).
			if (p2.X<rect.X) 
			{
				min_x=(rect.X-p1.X)/(p2.X-p1.X);
			}
			else if (p2.X>rect.Right)
			{
				min_x=(rect.Right-p1.X)/(p2.X-p1.X);
			}
			if (p2.Y<rect.Y) 
			{
				min_y=(rect.Y-p1.Y)/(p2.Y-p1.Y);
			}
			else if (p2.Y>rect.Bottom)
			{
				min_y=(rect.Bottom-p1.Y)/(p2.Y-p1.Y);
			}
			// Zero marks an axis that was not crossed. The smaller crossing wins when both are
			// set.
			float min=(min_x==0)?min_y:((min_y==0)?min_x:((min_y<min_x)?min_y:min_x));

			result=new PointF(p1.X+min*size.Width, p1.Y+min*size.Height);
			return true;
		}

		/// <summary>retourne les points d'intersection avec les droites définies par p1p2 et le rectangle</summary>		
		public static bool RectIntersectsLineAt(RectangleF rect, PointF p1, PointF p2, out PointF result1, out PointF result2)
		{
			// The generic routine walks consecutive pairs only, so the first vertex is repeated
			// to close the rectangle.
			List<PointF> vertices=new List<PointF>(Geometry.GetVertices(rect));
			vertices.Add(vertices[0]);
			return Geometry.ConvexPolygonIntersectsLineAt(
				vertices,
				p1,p2,
				out result1, out result2);		
		}		
		
		///<summary>rect does intersect with segment defined by p1 to p2</summary>
		public static bool RectIntersectsSegment(RectangleF rect, PointF p1, PointF p2)
		{			
			// The segment is treated as a two-point degenerate polygon.
			return Geometry.DoesConvexPolygonsIntersect(
				Geometry.GetVertices(rect),
				new PointF[]{p1,p2});
		}

		///<summary> rect does intersect with path?</summary>
		public static bool RectIntersectsPath(RectangleF rect, GraphicsPath path)
		{
			PointF[] path_nodes=path.PathPoints;
			IEnumerable<PointF> nodes=Geometry.GetVertices(rect);
			PointF[] segment_nodes=new PointF[2];
			// Each path segment is tested separately. Consecutive PathPoints are joined even
			// across subpath breaks, and curves are tested through their control points.
			for (int i=1;i<path_nodes.Length;i++)
			{
				segment_nodes[0]=path_nodes[i-1];
				segment_nodes[1]=path_nodes[i];
				if (Geometry.DoesConvexPolygonsIntersect(nodes,segment_nodes))
				{
					return true;
				}
			}
			return false;
		}

		///<summary>are lines intersects</summary>
		public static bool LinesIntersect(
			PointF line1_1, PointF line1_2, 
			PointF line2_1, PointF line2_2, 
			out PointF result, out bool sameline)
		{	
			// each line is defined by its normal and the product
			// of the normal with one of its points

			SizeF line1=Geometry.Deplacement(line1_1,line1_2);
			// Each line is stored as a normal n, where n·P equals a constant for the points on it.
			line1=new SizeF(-line1.Height,line1.Width);
			SizeF line2=Geometry.Deplacement(line2_1,line2_2);
			line2=new SizeF(-line2.Height,line2.Width);

			// origin to line 1 et 2  
			float op1Z=Geometry.ScalarProduct(line1,new SizeF(line1_1));
			float op2Z=Geometry.ScalarProduct(line2,new SizeF(line2_1));
			float det=line1.Width*line2.Height-line1.Height*line2.Width;

			// retour comme si pas intersection
			if (det==0) 
			{
				// Parallel lines where a point of line 2 satisfies the equation of line 1 are the
				// same line. Empty normals, which come from coincident points, never count.
				sameline=(Geometry.ScalarProduct(line1,new SizeF(line2_1))==op1Z && !line1.IsEmpty && !line2.IsEmpty);
				result=PointF.Empty;
				return false;
			}

			// inter = (1/det) matrice inverse . [z1;z2]
			float inclBefore=(line2.Height*op1Z-line1.Height*op2Z)/det;
			float inclAfter=(-line2.Width*op1Z+line1.Width*op2Z)/det;
			sameline=false;
			result=new PointF(inclBefore,inclAfter);
			return true;
		}
		
		/// <remarks>inter0, inter1 are the intersections of the line line0, line1 with the edges of poly</remarks>
		public static bool ConvexPolygonIntersectsLineAt(
			IEnumerable<PointF> poly, 
			PointF line0, 
			PointF line1,						 			
			out PointF inter0, out PointF inter1)
		{
			// md is intersect code
			inter0=inter1=PointF.Empty;
			int md=0;

			IEnumerator<PointF> it=poly.GetEnumerator();
			if (!it.MoveNext()) return false;
			PointF polyFirst=it.Current;
			// for each segments
			while (it.MoveNext())
			{
				PointF polySecond = it.Current;				
				PointF itersect;
				bool sameline;
				if (Geometry.LinesIntersect(
					polyFirst,polySecond,
					line0,line1,
					out itersect,out sameline))
				{
					// The first two hits that lie on the edges themselves are returned.
					SizeF edge=Geometry.Deplacement(polyFirst,polySecond);
					float along=Geometry.ScalarProduct(Geometry.Deplacement(polyFirst,itersect),edge);
					bool onEdge=along>=0 && along<=Geometry.ScalarProduct(edge,edge);
					if (onEdge && md==0)
					{
						inter0=itersect;
						inter1=itersect;
						md=1;
					}
					else if (onEdge && md==1 && itersect!=inter0)
					{
						inter1=itersect;
						return true;
					}
				}
				else if (sameline)
				{
					inter0=polyFirst;
					inter1=polySecond;
					return true;
				}				
				polyFirst=polySecond;
			}			
			return md!=0;
		}				

		/// <summary>fixedPoint, mov0, mov1, (points to resize inside mov0, mov1)</summary>
		public static List<PointF> DragSpace(PointF fixPoint, PointF mov0, PointF mov1, params PointF[] points)
		{
			return DragSpace(fixPoint,mov0,mov1,(IEnumerable<PointF>)points);
		}

		/// <summary>reshape points for mov0 to mov1 fixed with fixPoint</summary>
		/// <see cref="GraphicsPath.Transform(System.Drawing.Drawing2D.Matrix)"/>
		/// <returns>newpoints</returns>
		/// <exception cref="ArgumentOutOfRangeException"> if it occurs then mov0 and FixPoint are too close (neither same place)</exception>
		public static List<PointF> DragSpace(PointF fixPoint, PointF mov0, PointF mov1, IEnumerable<PointF> points)
		{
			// The input is copied, so the caller's sequence is not modified.
			List<PointF> res=new List<PointF>(points);
			if (!TryDragSpace(fixPoint,mov0,mov1,res)) 
			{
				throw new ArgumentOutOfRangeException("mov0");
			}
			return res;
		}

		/// <summary>idem DragSpace</summary>
		/// <seealso cref="DragSpace"/> 
		public static bool TryDragSpace(PointF fixPoint, PointF mov0, PointF mov1, List<PointF> points)
		{
			SizeF direction=Geometry.Deplacement(fixPoint,mov0);
			float ddir2=Geometry.ScalarProduct(direction,direction);
			// When mov0 is on fixPoint, there is no reference vector to scale or rotate.
			if (ddir2<=Tolerance) return false;
			SizeF perpen=new SizeF(-direction.Height, direction.Width);
			
			// who for fix as origin
			SizeF Fy=Geometry.Deplacement(fixPoint,mov1);
			// the needed weighted length
			float X = Geometry.ScalarProduct(Fy,direction)/ddir2;			
			float Y = Geometry.ScalarProduct(Fy,perpen)/ddir2;
			for (int pi=0; pi<points.Count; pi++)
			{					
				SizeF Fp=Geometry.Deplacement(fixPoint,points[pi]);
				// This is the complex multiplication of Fp by (X + iY), added back onto fixPoint.
				float x=fixPoint.X+X*Fp.Width-Y*Fp.Height;
				float y=fixPoint.Y+Y*Fp.Width+X*Fp.Height;
				points[pi]=new PointF(x,y);
			}
			return true;
		}
		/// <summary>return a radian value from a degree</summary>
		/// <returns>a radian value from a degree</returns>
		public static double ToRadians(double degres)
		{
			return Math.PI*degres/180;
		}
		
		/// <summary>return a degree value from radian</summary>
		/// <returns>degree value from radian</returns>
		public static double ToDegres(double radians)
		{
			return 180*radians/Math.PI;
		}

		/// <summary>return true if rect.Location==PointF(0,0) and rect.Size==SizeF(0,0)</summary>
		public static bool IsEmpty(System.Drawing.RectangleF rect)
		{
			// This is exact comparison, unlike RectangleF.IsEmpty, which tests only the size.
			return rect.X==0 && rect.Y==0 && rect.Width==0 && rect.Height==0;
		}		
	}
}
