/*
 * Measures foreground widths of a shape in a Texture2D along and across a 2D segment, and converts
 * pixel lengths into the units of a matching 3D segment. Straight-line helpers turn two points
 * into a slope and y-intercept and give the rounded pixel on that line for a given x or y. Four
 * edge finders walk pixel by pixel from a start point along such a line while the colour stays
 * equal to the starting pixel's, and return the last matching pixel. The width methods choose
 * which pair of finders to call from the segment's dominant axis, then multiply the pixel distance
 * by the ratio of 3D length to 2D length. Most methods check their inputs first and return zero
 * values when a check fails.
 */
using UnityEngine;
using System.Collections.Generic;

namespace LorbeRel {
	/// <summary>
	/// Every member is static and no fields are shared, so calls can be made in any order.
	/// </summary>
	public class Measurement {
		/// <summary>
		/// Rejects positive or negative infinity and NaN; every other float passes, including zero
		/// and negatives.
		/// </summary>
		public static bool IsValid (float value) {
			if (float.IsInfinity(value) || float.IsNaN(value))
				return false;
			else
				return true;
		}

		/// <summary>
		/// The vector is not inspected, so every Vector2 passes, and checks that combine this with
		/// others depend only on those others.
		/// </summary>
		public static bool IsValid (Vector2 vector) {
			return true;
		}

		public static bool IsValid (Texture2D texture) {
			if (texture == null)
				return false;
			else
				return true;
		}

		/// <summary>
		/// Fails for a null or empty list; a list with one element passes.
		/// </summary>
		public static bool IsValid (List<Vector2> value) {
			if (value == null || value.Count <= 0)
				return false;
			else
				return true;
		}

		public static bool IsValid (List<Vector3> value) {
			if (value==null || value.Count <= 0)
				return false;
			else
				return true;
		}

		/// <summary>
		/// Both bounds are inclusive: with min 0 and max 9, both 0 and 9 pass and 10 fails. Callers
		/// pass width-1 or height-1 as max.
		/// </summary>
		public static bool IsWithinRange (int value, int min, int max) {
			if (value < min || value > max)
				return false;
			else
				return true;
		}

		/// <summary>
		/// Returns the slope dy/dx, or 0 when a check fails. For (0,0) to (4,8) it is 8/4 = 2.
		/// Identical points give 0/0, which is NaN and is replaced by float.MaxValue; distinct
		/// points with the same x divide a non-zero dy by zero and give positive or negative
		/// infinity instead.
		/// </summary>
		public static float GetGradient(Vector2 startJoint, Vector2 endJoint) {
			float gradient = 0f;
			if (IsValid(startJoint) && IsValid(endJoint)) {
				gradient = (endJoint.y - startJoint.y)/(endJoint.x - startJoint.x);
				if (float.IsNaN(gradient))	gradient = float.MaxValue;
			}
			
			return gradient;
		}

		/// <summary>
		/// Solves y = m*x + b for b at the given point; joint (4,10) with gradient 2 gives 10 - 8 =
		/// 2. An infinite or NaN gradient leaves the result at 0.
		/// </summary>
		public static float GetYIntercept(Vector2 joint, float gradient) {
			float yIntercept = 0f;
			if (IsValid(joint) && IsValid(gradient))	yIntercept = joint.y - (gradient*joint.x);

			return yIntercept;
		}

		/// <summary>
		/// Inverts y = m*x + b to x = (y - b)/m and rounds to the nearest pixel column; y 10, b 2,
		/// m 2 gives 4. Returns 0 when any input is infinite or NaN.
		/// </summary>
		public static int GetStraightLineCoordinateX(float yCoordinate, float gradient, float yIntercept) {
			int xCoordinate = 0;
			if (IsValid(yCoordinate) && IsValid(gradient) && IsValid(yIntercept))
				xCoordinate = Mathf.RoundToInt((yCoordinate - yIntercept)/gradient);

			return xCoordinate;
		}

		/// <summary>
		/// Evaluates m*x + b and rounds to the nearest pixel row; x 3, m 2, b 2 gives 8. Returns 0
		/// when any input is infinite or NaN.
		/// </summary>
		public static int GetStraightLineCoordinateY(float xCoordinate, float gradient, float yIntercept) {
			int yCoordinate = 0;
			if (IsValid(xCoordinate) && IsValid(gradient) && IsValid(yIntercept))
				yCoordinate = Mathf.RoundToInt(gradient*xCoordinate + yIntercept);

			return yCoordinate;
		}

		/// <summary>
		/// Divides the offset from start to end by its length: (0,0) to (3,4) has length 5 and
		/// yields (0.6, 0.8). Equal points return Vector2.zero rather than dividing by a zero
		/// distance.
		/// </summary>
		public static Vector2 GetUnitVector(Vector2 startPoint, Vector2 endPoint) {
			if (IsValid(startPoint) && IsValid(endPoint)) {
				if (startPoint != endPoint) {
					float distance = Vector2.Distance(startPoint, endPoint);
					Vector2 relativeEndPoint = new Vector2 (endPoint.x - startPoint.x, endPoint.y - startPoint.y);
					return (relativeEndPoint/distance);
				}
				else
					return Vector2.zero;
			}
			else
				return Vector2.zero;
		}

		/// <summary>
		/// Lerp at 0.5 is the midpoint, so (2,4) and (6,8) give (4,6); equal points return
		/// startPoint directly.
		/// </summary>
		public static Vector2 GetCenterBetweenPoints(Vector2 startPoint, Vector2 endPoint) {
			if (IsValid(startPoint) && IsValid(endPoint)) {
				if (startPoint != endPoint)
					return Vector2.Lerp(startPoint, endPoint, 0.5f);
				else
					return startPoint;
			}
			else
				return Vector2.zero;
		}

		/// <summary>
		/// Only x and y go through the validity check, but the midpoint is taken over all three
		/// components.
		/// </summary>
		public static Vector3 GetCenterBetweenPoints(Vector3 startPoint, Vector3 endPoint) {
			if (IsValid((Vector2)startPoint) && IsValid((Vector2)endPoint)) {
				if (startPoint != endPoint)
					return Vector3.Lerp(startPoint, endPoint, 0.5f);
				else
					return startPoint;
			}
			else
				return Vector3.zero;
		}

		/// <summary>
		/// Moves the given distance along the unit direction from startPoint toward endPoint, so
		/// (0,0,0), (0,0,10) and distance 3 give (0,0,3). Nothing limits distance to the segment
		/// length, so a larger or negative value lands beyond either end. Equal points return
		/// startPoint.
		/// </summary>
		public static Vector3 GetPointWithinLineOffsetFromStartPoint(Vector3 startPoint, Vector3 endPoint, float distance) {
			if (IsValid((Vector2)startPoint) && IsValid((Vector2)endPoint) && IsValid(distance)) {
				if (startPoint != endPoint) {
					Vector3 relativeEndPoint = new Vector3(endPoint.x-startPoint.x, endPoint.y-startPoint.y, endPoint.z-startPoint.z);
					Vector3 unitVector = new Vector3(relativeEndPoint.x/relativeEndPoint.magnitude, relativeEndPoint.y/relativeEndPoint.magnitude, relativeEndPoint.z/relativeEndPoint.magnitude);
					return startPoint+(distance*unitVector);
				}
				else 
					return startPoint;
			}
			else
				return Vector3.zero;
		}

		public static Vector2 FindTopForegroundEdgePoint(Texture2D bodyTexture, Vector2 center, float gradient, float yIntercept) {
			if (IsValid(bodyTexture) && IsValid(center) && IsValid(gradient) && IsValid(yIntercept)) {
				// The centre is truncated to integers and clamped into the texture, so the search
				// always starts on a real pixel.
				int xCoordinate = (int)Mathf.Clamp(center.x, 0, bodyTexture.width-1);
				int yCoordinate = (int)Mathf.Clamp(center.y, 0, bodyTexture.height-1);

				int lastXCoordinate, lastYCoordinate;
				lastXCoordinate = xCoordinate;
				lastYCoordinate = yCoordinate;

				// The colour under the centre is the reference; a pixel counts as foreground only
				// while its colour equals this one.
				Color centerPixel = bodyTexture.GetPixel(xCoordinate, yCoordinate);

				// The first test compares the centre with itself, so at least one step is taken.
				// Each step moves one row toward lower y and recomputes x from the line, stopping
				// when the colour changes or the next point leaves the texture.
				while(bodyTexture.GetPixel(xCoordinate, yCoordinate) == centerPixel) {
					lastXCoordinate = xCoordinate;
					lastYCoordinate = yCoordinate;

					yCoordinate--;
					
					xCoordinate = GetStraightLineCoordinateX(yCoordinate, gradient, yIntercept);
					// Leaving the texture on either axis ends the walk before GetPixel sees that
					// point, so the returned point always lies inside the texture.
					if (!IsWithinRange(xCoordinate, 0, bodyTexture.width-1) || !IsWithinRange(yCoordinate, 0, bodyTexture.height-1))
						break;
				}

				// The last pixel that matched the reference colour, or the centre itself when the
				// very next pixel differs.
				return new Vector2(lastXCoordinate, lastYCoordinate);
			}
			else
				return Vector2.zero;
		}

		/// <summary>
		/// Same walk as FindTopForegroundEdgePoint but stepping toward higher y; the result is the
		/// last matching pixel before the colour changes or the texture ends.
		/// </summary>
		public static Vector2 FindBottomForegroundEdgePoint(Texture2D bodyTexture, Vector2 center, float gradient, float yIntercept) {
			if (IsValid(bodyTexture) && IsValid(center) && IsValid(gradient) && IsValid(yIntercept)) {
				int xCoordinate = (int)Mathf.Clamp(center.x, 0, bodyTexture.width-1);
				int yCoordinate = (int)Mathf.Clamp(center.y, 0, bodyTexture.height-1);

				int lastXCoordinate, lastYCoordinate;
				lastXCoordinate = xCoordinate;
				lastYCoordinate = yCoordinate;

				Color centerPixel = bodyTexture.GetPixel(xCoordinate, yCoordinate);

				while(bodyTexture.GetPixel(xCoordinate, yCoordinate) == centerPixel) {
					lastXCoordinate = xCoordinate;
					lastYCoordinate = yCoordinate;

					yCoordinate++;
					
					xCoordinate = GetStraightLineCoordinateX(yCoordinate, gradient, yIntercept);
					if (!IsWithinRange(xCoordinate, 0, bodyTexture.width-1) || !IsWithinRange(yCoordinate, 0, bodyTexture.height-1))
						break;
				}

				return new Vector2(lastXCoordinate, lastYCoordinate);
			}
			else
				return Vector2.zero;
		}

		/// <summary>
		/// Unlike the row-based searches, this one steps x by one column toward lower x and derives
		/// y from the line with GetStraightLineCoordinateY; the reference-colour and bounds rules
		/// are the same.
		/// </summary>
		public static Vector2 FindLeftForegroundEdgePoint(Texture2D bodyTexture, Vector2 center, float gradient, float yIntercept) {
			if (IsValid(bodyTexture) && IsValid(center) && IsValid(gradient) && IsValid(yIntercept)) {
				int xCoordinate = (int)Mathf.Clamp(center.x, 0, bodyTexture.width-1);
				int yCoordinate = (int)Mathf.Clamp(center.y, 0, bodyTexture.height-1);

				int lastXCoordinate, lastYCoordinate;
				lastXCoordinate = xCoordinate;
				lastYCoordinate = yCoordinate;

				Color centerPixel = bodyTexture.GetPixel(xCoordinate, yCoordinate);

				while(bodyTexture.GetPixel(xCoordinate, yCoordinate) == centerPixel) {
					lastXCoordinate = xCoordinate;
					lastYCoordinate = yCoordinate;

					xCoordinate--;
					
					yCoordinate = GetStraightLineCoordinateY(xCoordinate, gradient, yIntercept);
					if (!IsWithinRange(xCoordinate, 0, bodyTexture.width-1) || !IsWithinRange(yCoordinate, 0, bodyTexture.height-1))
						break;
				}

				return new Vector2(lastXCoordinate, lastYCoordinate);
			}
			else
				return Vector2.zero;
		}

		/// <summary>
		/// Mirror of FindLeftForegroundEdgePoint, stepping toward higher x.
		/// </summary>
		public static Vector2 FindRightForegroundEdgePoint(Texture2D bodyTexture, Vector2 center, float gradient, float yIntercept) {
			if (IsValid(bodyTexture) && IsValid(center) && IsValid(gradient) && IsValid(yIntercept)) {
				int xCoordinate = (int)Mathf.Clamp(center.x, 0, bodyTexture.width-1);
				int yCoordinate = (int)Mathf.Clamp(center.y, 0, bodyTexture.height-1);

				int lastXCoordinate, lastYCoordinate;
				lastXCoordinate = xCoordinate;
				lastYCoordinate = yCoordinate;

				Color centerPixel = bodyTexture.GetPixel(xCoordinate, yCoordinate);

				while(bodyTexture.GetPixel(xCoordinate, yCoordinate) == centerPixel) {
					lastXCoordinate = xCoordinate;
					lastYCoordinate = yCoordinate;

					xCoordinate++;
					
					yCoordinate = GetStraightLineCoordinateY(xCoordinate, gradient, yIntercept);
					if (!IsWithinRange(xCoordinate, 0, bodyTexture.width-1) || !IsWithinRange(yCoordinate, 0, bodyTexture.height-1))
						break;
				}

				return new Vector2(lastXCoordinate, lastYCoordinate);
			}
			else
				return Vector2.zero;
		}

		/// <summary>
		/// Measures the foreground across the segment at its 2D midpoint and scales it into 3D
		/// units. The perpendicular through the midpoint is searched both ways for the edges, and
		/// the clamped edge points go to the ref outputs. Example: 2D length 200 px and 3D length
		/// 0.4 give ratio 0.002, so an 80 px cross-section returns 0.16.
		/// </summary>
		public static float GetCenterOrthogonalForegroundWidth(Texture2D bodyTexture, Vector2 start2DPoint, Vector2 end2DPoint, Vector3 start3DPoint, Vector3 end3DPoint, ref Vector2 widthStartPoint, ref Vector2 widthEndPoint) {
			if (IsValid(bodyTexture) && IsValid(start2DPoint) && IsValid(end2DPoint) && IsValid((Vector2)start3DPoint) && IsValid((Vector2)end3DPoint)) {
				Vector2 center = GetCenterBetweenPoints(start2DPoint, end2DPoint);
				// ratio converts pixels into 3D units by dividing the 3D length by the 2D length.
				float ratio = Vector3.Distance(start3DPoint, end3DPoint)/Vector2.Distance(start2DPoint, end2DPoint);

				float gradient = GetGradient(start2DPoint, end2DPoint);
				// The perpendicular of a line with slope m has slope -1/m. For example, m = 2
				// gives -0.5. When GetGradient has returned float.MaxValue, the perpendicular
				// is taken as horizontal (0).
				float ninetyDegreeGradient = gradient<float.MaxValue ? -1f/gradient : 0f;
				// The perpendicular must pass through the midpoint, so its intercept is taken at
				// center.
				float ninetyDegreeYIntercept = GetYIntercept(center, ninetyDegreeGradient);
				Vector2 relative2DEndPoint = new Vector2(end2DPoint.x-start2DPoint.x, end2DPoint.y-start2DPoint.y);
				Vector2 widthStart, widthEnd;
				// When the segment is at least as tall as it is wide (ties included), its
				// perpendicular is nearer horizontal, so the edges are sought by columns left and
				// right; otherwise by rows up and down.
				if (!(Mathf.Abs(relative2DEndPoint.x) > Mathf.Abs(relative2DEndPoint.y))) {
					widthStart = FindLeftForegroundEdgePoint(bodyTexture, center, ninetyDegreeGradient, ninetyDegreeYIntercept);
					widthEnd = FindRightForegroundEdgePoint(bodyTexture, center, ninetyDegreeGradient, ninetyDegreeYIntercept);
				}
				else {
					widthStart = FindTopForegroundEdgePoint(bodyTexture, center, ninetyDegreeGradient, ninetyDegreeYIntercept);
					widthEnd = FindBottomForegroundEdgePoint(bodyTexture, center, ninetyDegreeGradient, ninetyDegreeYIntercept);
				}

				// The edge finders already return in-texture points, so these clamps leave them
				// unchanged; the width is measured between the written points.
				widthStartPoint.x = Mathf.Clamp(widthStart.x, 0, bodyTexture.width-1);
				widthStartPoint.y = Mathf.Clamp(widthStart.y, 0, bodyTexture.height-1);
				widthEndPoint.x = Mathf.Clamp(widthEnd.x, 0, bodyTexture.width-1);
				widthEndPoint.y = Mathf.Clamp(widthEnd.y, 0, bodyTexture.height-1);
				return (ratio*Vector2.Distance(widthStartPoint, widthEndPoint));
			}
			else {
				// On any failed check both outputs are reset to zero and the width is 0.
				widthStartPoint = Vector2.zero;
				widthEndPoint = Vector2.zero;
				return 0f;
			}
		}

		/// <summary>
		/// Same cross-section measurement as GetCenterOrthogonalForegroundWidth, but the
		/// perpendicular passes through start2DPoint instead of the midpoint. The width is measured
		/// between the edge points before clamping, which equal the written ones because the edge
		/// finders stay inside the texture.
		/// </summary>
		public static float GetStartPointOrthogonalForegroundWidth(Texture2D bodyTexture, Vector2 start2DPoint, Vector2 end2DPoint, Vector3 start3DPoint, Vector3 end3DPoint, ref Vector2 widthStartPoint, ref Vector2 widthEndPoint) {
			if (IsValid(bodyTexture) && IsValid(start2DPoint) && IsValid(end2DPoint) && IsValid((Vector2)start3DPoint) && IsValid((Vector2)end3DPoint)) {
				float ratio = Vector3.Distance(start3DPoint, end3DPoint)/Vector2.Distance(start2DPoint, end2DPoint);

				float gradient = GetGradient(start2DPoint, end2DPoint);
				float ninetyDegreeGradient = gradient<float.MaxValue ? -1f/gradient : 0f;
				float ninetyDegreeYIntercept = GetYIntercept(start2DPoint, ninetyDegreeGradient);
				
				Vector2 relative2DEndPoint = new Vector2(end2DPoint.x-start2DPoint.x, end2DPoint.y-start2DPoint.y);
				Vector2 widthStart, widthEnd;
				if (!(Mathf.Abs(relative2DEndPoint.x) > Mathf.Abs(relative2DEndPoint.y))) {
					widthStart = FindLeftForegroundEdgePoint(bodyTexture, start2DPoint, ninetyDegreeGradient, ninetyDegreeYIntercept);
					widthEnd = FindRightForegroundEdgePoint(bodyTexture, start2DPoint, ninetyDegreeGradient, ninetyDegreeYIntercept);
				}
				else {
					widthStart = FindTopForegroundEdgePoint(bodyTexture, start2DPoint, ninetyDegreeGradient, ninetyDegreeYIntercept);
					widthEnd = FindBottomForegroundEdgePoint(bodyTexture, start2DPoint, ninetyDegreeGradient, ninetyDegreeYIntercept);
				}

				widthStartPoint.x = Mathf.Clamp(widthStart.x, 0, bodyTexture.width-1);
				widthStartPoint.y = Mathf.Clamp(widthStart.y, 0, bodyTexture.height-1);
				widthEndPoint.x = Mathf.Clamp(widthEnd.x, 0, bodyTexture.width-1);
				widthEndPoint.y = Mathf.Clamp(widthEnd.y, 0, bodyTexture.height-1);
				return (ratio*Vector2.Distance(widthStart, widthEnd));
			}
			else {
				widthStartPoint = Vector2.zero;
				widthEndPoint = Vector2.zero;
				return 0f;
			}
		}

		/// <summary>
		/// Walks the segment pixel by pixel from start2DPoint toward end2DPoint, measures the
		/// perpendicular foreground width at each sample, and keeps the narrowest when isShortest
		/// is true, otherwise the widest. The kept width, its clamped edge points and the matching
		/// 3D centre go to the ref outputs; a failed check zeroes all four.
		/// </summary>
		public static void GetOrthogonalForegroundWidthAndCenterBetweenPoints(bool isShortest, ref Vector3 center, ref float width, Texture2D bodyTexture, Vector2 start2DPoint, Vector2 end2DPoint, Vector3 start3DPoint, Vector3 end3DPoint, ref Vector2 widthStartPoint, ref Vector2 widthEndPoint) {
			if (IsValid(bodyTexture) && IsValid(start2DPoint) && IsValid(end2DPoint) && IsValid((Vector2)start3DPoint) && IsValid((Vector2)end3DPoint)) {
				width = 0f;
				float start2DLength = Vector2.Distance(start2DPoint, end2DPoint);
				float start3DLength = Vector3.Distance(start3DPoint, end3DPoint);
				float ratio = start3DLength/start2DLength;
				float gradient = GetGradient(start2DPoint, end2DPoint);
				// This intercept describes the segment itself and places each next sample on it;
				// the perpendicular's intercept is recomputed for every sample.
				float yIntercept = GetYIntercept(start2DPoint, gradient);
				float ninetyDegreeGradient = gradient<float.MaxValue ? -1f/gradient : 0f;

				Vector2 extendedEndPoint = start2DPoint;

				Vector2 entry2DPoint = new Vector2(end2DPoint.x-start2DPoint.x, end2DPoint.y-start2DPoint.y);
				// The signs fix the step direction on each axis: +1 when end is at or beyond
				// start, -1 otherwise.
				bool unitXIsPositive = entry2DPoint.x>=0f ? true : false;
				bool unitYIsPositive = entry2DPoint.y>=0f ? true : false;
				// Wider-than-tall segments are sampled by stepping x, others by stepping y; the
				// perpendicular edge searches in the loop use the other axis.
				bool incrementX = Mathf.Abs(entry2DPoint.x) > Mathf.Abs(entry2DPoint.y) ? true : false;
				bool incrementY = !incrementX;
				// isFirstSample seeds width from the first measurement; without it a shortest
				// search would compare against the initial 0 and never replace it.
				bool isFirstSample = true;
				Vector2 widthCenterPoint = start2DPoint;

				// Sampling continues while the current point rounds into the texture and its
				// dominant-axis coordinate has not reached end2DPoint's, so the end pixel itself
				// is never measured. For distinct points that round to the same value on that axis
				// the loop does not run: width stays 0, the edge outputs keep the caller's values
				// and the centre comes out as start3DPoint.
				while (IsWithinRange(Mathf.RoundToInt(extendedEndPoint.x), 0, bodyTexture.width-1) && IsWithinRange(Mathf.RoundToInt(extendedEndPoint.y), 0, bodyTexture.height-1) && (incrementX ? Mathf.RoundToInt(extendedEndPoint.x) != Mathf.RoundToInt(end2DPoint.x) : Mathf.RoundToInt(extendedEndPoint.y) != Mathf.RoundToInt(end2DPoint.y))) {
					float extendedCenterNinetyDegreeYIntercept = GetYIntercept(extendedEndPoint, ninetyDegreeGradient);
					float extendedCrossSectionDistance = 0f;
					Vector2 extendedWidthStartPoint, extendedWidthEndPoint;

					// A mostly vertical segment has a mostly horizontal perpendicular, so its
					// edges are sought by columns, left and right.
					if (incrementY) {
						extendedWidthStartPoint = FindLeftForegroundEdgePoint(bodyTexture, extendedEndPoint, ninetyDegreeGradient, extendedCenterNinetyDegreeYIntercept);
						extendedWidthEndPoint = FindRightForegroundEdgePoint(bodyTexture, extendedEndPoint, ninetyDegreeGradient, extendedCenterNinetyDegreeYIntercept);
						extendedCrossSectionDistance = ratio*Vector2.Distance(extendedWidthStartPoint, extendedWidthEndPoint);
					}
					else {
						extendedWidthStartPoint = FindTopForegroundEdgePoint(bodyTexture, extendedEndPoint, ninetyDegreeGradient, extendedCenterNinetyDegreeYIntercept);
						extendedWidthEndPoint = FindBottomForegroundEdgePoint(bodyTexture, extendedEndPoint, ninetyDegreeGradient, extendedCenterNinetyDegreeYIntercept);
						extendedCrossSectionDistance = ratio*Vector2.Distance(extendedWidthStartPoint, extendedWidthEndPoint);
					}

					// The first sample is stored unconditionally; the comparison below then sees
					// an equal width and changes nothing.
					if (isFirstSample) {
						width = extendedCrossSectionDistance;
						widthStartPoint.x = Mathf.Clamp(extendedWidthStartPoint.x, 0, bodyTexture.width-1);
						widthStartPoint.y = Mathf.Clamp(extendedWidthStartPoint.y, 0, bodyTexture.height-1);
						widthEndPoint.x = Mathf.Clamp(extendedWidthEndPoint.x, 0, bodyTexture.width-1);
						widthEndPoint.y = Mathf.Clamp(extendedWidthEndPoint.y, 0, bodyTexture.height-1);
						widthCenterPoint = extendedEndPoint;
						isFirstSample = false;
					}

					// The comparison is strict, so among equal widths the earliest sample is kept.
					if ((isShortest && extendedCrossSectionDistance<width) || (!isShortest && extendedCrossSectionDistance>width)) {
						width = extendedCrossSectionDistance;
						widthCenterPoint = extendedEndPoint;
						widthStartPoint.x = Mathf.Clamp(extendedWidthStartPoint.x, 0, bodyTexture.width-1);
						widthStartPoint.y = Mathf.Clamp(extendedWidthStartPoint.y, 0, bodyTexture.height-1);
						widthEndPoint.x = Mathf.Clamp(extendedWidthEndPoint.x, 0, bodyTexture.width-1);
						widthEndPoint.y = Mathf.Clamp(extendedWidthEndPoint.y, 0, bodyTexture.height-1);
					}

					// The next sample moves one pixel on the dominant axis and takes the other
					// coordinate from the segment's line, rounded, so every sample after the first
					// sits on whole pixels.
					if (incrementX) {
						extendedEndPoint.x += unitXIsPositive ? 1 : -1;
						extendedEndPoint.y = GetStraightLineCoordinateY(extendedEndPoint.x, gradient, yIntercept);
					}
					else {
						extendedEndPoint.y += unitYIsPositive ? 1 : -1;
						extendedEndPoint.x = GetStraightLineCoordinateX(extendedEndPoint.y, gradient, yIntercept);
					}
				}
				
				// Maps where the kept cross-section lies back onto the 3D segment by the same
				// proportion. For example, a cross-section 150 px into a 200 px segment whose 3D
				// length is 0.4 places the centre 0.3 along the 3D segment from start3DPoint.
				float newStart2DLength = Vector2.Distance(start2DPoint, widthCenterPoint);
				float newStart3DLength = start3DLength*newStart2DLength/start2DLength;
				center = GetPointWithinLineOffsetFromStartPoint(start3DPoint, end3DPoint, newStart3DLength);
			}
			else {
				width = 0f;
				center = Vector3.zero;
				widthStartPoint = Vector2.zero;
				widthEndPoint = Vector2.zero;
			}
		}
        

		/// <summary>
		/// Measures how far the foreground continues past end2DPoint along the segment's own line,
		/// in the direction of travel from start to end, and scales it into 3D units.
		/// widthStartPoint receives end2DPoint and widthEndPoint the edge reached.
		/// </summary>
		public static float GetExtraForegroundWidthFromEndPoint(Texture2D bodyTexture, Vector2 start2DPoint, Vector2 end2DPoint, Vector3 start3DPoint, Vector3 end3DPoint, ref Vector2 widthStartPoint, ref Vector2 widthEndPoint) {
            if (IsValid(bodyTexture) && IsValid(start2DPoint) && IsValid(end2DPoint) && IsValid((Vector2)start3DPoint) && IsValid((Vector2)end3DPoint)) {
				float ratio = Vector3.Distance(start3DPoint, end3DPoint)/Vector2.Distance(start2DPoint, end2DPoint);

				float gradient = GetGradient(start2DPoint, end2DPoint);
				// Start and end lie on the same line, so the intercept taken at end2DPoint
				// describes the segment line that the search continues along.
				float yIntercept = GetYIntercept(end2DPoint, gradient);

                Vector2 entry2DPoint = new Vector2(end2DPoint.x-start2DPoint.x, end2DPoint.y-start2DPoint.y);
				bool unitXIsPositive = entry2DPoint.x>=0f ? true : false;
				bool unitYIsPositive = entry2DPoint.y>=0f ? true : false;

				Vector2 width2DEndPoint;
				// Travel direction picks the finder: a wider-than-tall segment searches right for
				// non-negative dx and left otherwise; a taller one searches toward higher y
				// (Bottom) for non-negative dy and toward lower y (Top) otherwise.
				if (Mathf.Abs(entry2DPoint.x) > Mathf.Abs(entry2DPoint.y)) {
					if (unitXIsPositive)
						width2DEndPoint = FindRightForegroundEdgePoint(bodyTexture, end2DPoint, gradient, yIntercept);
					else
						width2DEndPoint = FindLeftForegroundEdgePoint(bodyTexture, end2DPoint, gradient, yIntercept);
				}
				else {
					if (unitYIsPositive)
						width2DEndPoint = FindBottomForegroundEdgePoint(bodyTexture, end2DPoint, gradient, yIntercept);
					else
						width2DEndPoint = FindTopForegroundEdgePoint(bodyTexture, end2DPoint, gradient, yIntercept);
				}

                widthStartPoint.x = Mathf.Clamp(end2DPoint.x, 0, bodyTexture.width-1);
				widthStartPoint.y = Mathf.Clamp(end2DPoint.y, 0, bodyTexture.height-1);
                widthEndPoint.x = Mathf.Clamp(width2DEndPoint.x, 0, bodyTexture.width-1);
				widthEndPoint.y = Mathf.Clamp(width2DEndPoint.y, 0, bodyTexture.height-1);
                return (ratio*Vector2.Distance(end2DPoint, width2DEndPoint));
            }
            else {
                widthStartPoint = Vector2.zero;
				widthEndPoint = Vector2.zero; 
                return 0f;
            }
		}

        /// <summary>
        /// Measures the foreground's full extent along the segment's line: one search leaves the
        /// segment backward from one end, the other forward from the other end, and the distance
        /// between the two edges is scaled into 3D units. Entry and exit are ordered by coordinate,
        /// lower x or lower y first, not by travel direction.
        /// </summary>
        public static float GetExtendedForegroundWidthFromBothPoints(Texture2D bodyTexture, Vector2 start2DPoint, Vector2 end2DPoint, Vector3 start3DPoint, Vector3 end3DPoint, ref Vector2 widthStartPoint, ref Vector2 widthEndPoint) {		
            if (IsValid(bodyTexture) && IsValid(start2DPoint) && IsValid(end2DPoint) && IsValid((Vector2)start3DPoint) && IsValid((Vector2)end3DPoint)) {
                float width = 0;
                float ratio = Vector3.Distance(start3DPoint, end3DPoint)/Vector2.Distance(start2DPoint, end2DPoint);

				float gradient = GetGradient(start2DPoint, end2DPoint);
				// The intercept at start2DPoint fixes the segment line that both searches share.
				float yIntercept = GetYIntercept(start2DPoint, gradient);
				
				Vector2 entry2DPoint = new Vector2(end2DPoint.x-start2DPoint.x, end2DPoint.y-start2DPoint.y);
                bool unitXIsPositive = entry2DPoint.x>=0f ? true : false;
				bool unitYIsPositive = entry2DPoint.y>=0f ? true : false;

                Vector2 entryPoint, exitPoint;
				if (Mathf.Abs(entry2DPoint.x) > Mathf.Abs(entry2DPoint.y)) {
                    // For rightward travel the left search starts at start2DPoint and the right
                    // one at end2DPoint; leftward travel swaps which point each search starts
                    // from. Each search uses the colour under its own starting point as reference,
                    // so the two ends may follow different colours.
                    if (unitXIsPositive) {
                        entryPoint = FindLeftForegroundEdgePoint(bodyTexture, start2DPoint, gradient, yIntercept);
					    exitPoint = FindRightForegroundEdgePoint(bodyTexture, end2DPoint, gradient, yIntercept);
                        width = ratio*Vector2.Distance(entryPoint, exitPoint);
                    }
                    else {
                        entryPoint = FindLeftForegroundEdgePoint(bodyTexture, end2DPoint, gradient, yIntercept);
					    exitPoint = FindRightForegroundEdgePoint(bodyTexture, start2DPoint, gradient, yIntercept);
                        width = ratio*Vector2.Distance(entryPoint, exitPoint);
                    }
                }
				else {
                    // Same pairing on the y axis: for non-negative dy the Top search starts at
                    // start2DPoint and the Bottom search at end2DPoint, otherwise the starting
                    // points swap.
                    if (unitYIsPositive) {
                        entryPoint = FindTopForegroundEdgePoint(bodyTexture, start2DPoint, gradient, yIntercept);
					    exitPoint = FindBottomForegroundEdgePoint(bodyTexture, end2DPoint, gradient, yIntercept);
                        width = ratio*Vector2.Distance(entryPoint, exitPoint);
                    }
                    else {
                        entryPoint = FindTopForegroundEdgePoint(bodyTexture, end2DPoint, gradient, yIntercept);
					    exitPoint = FindBottomForegroundEdgePoint(bodyTexture, start2DPoint, gradient, yIntercept);
                        width = ratio*Vector2.Distance(entryPoint, exitPoint); 
                    }
				}

                // The clamps leave the in-texture edge points unchanged; the returned width was
                // already computed from them.
                widthStartPoint.x = Mathf.Clamp(entryPoint.x, 0, bodyTexture.width-1);
				widthStartPoint.y = Mathf.Clamp(entryPoint.y, 0, bodyTexture.height-1);
                widthEndPoint.x = Mathf.Clamp(exitPoint.x, 0, bodyTexture.width-1);
				widthEndPoint.y = Mathf.Clamp(exitPoint.y, 0, bodyTexture.height-1);

                return width;
            }
            else {
                widthStartPoint = Vector2.zero;
				widthEndPoint = Vector2.zero; 
                return 0f;
            }
		}
    }
}
