using System;
using Autodesk.AutoCAD.Geometry;

namespace FenteRix
{
    public static class PVGeometry
    {
        // Convert degrees to radians
        public static double DegreesToRadians(double degrees)
        {
            return degrees * Math.PI / 180;
        }

        // Calculate the length between two points
        public static double CalculateLength(Point3d startPoint, Point3d endPoint)
        {
            return (endPoint - startPoint).Length;
        }

        public static Matrix3d CalculateTransformationMatrix(
            Point3d sourceStart, Point3d sourceEnd,
            Point3d targetStart, Point3d targetEnd)
        {

			// 1. Compute the translation vector (T)
			Vector3d T = targetStart - sourceStart;    // T = p3 - p1

			// 2. Direction vectors
			Vector3d vSource = (sourceEnd - sourceStart); // p2 - p1
			Vector3d vTarget = (targetEnd - targetStart); // p4 - p3
			double vSourceLen = vSource.Length;
			double vTargetLen = vTarget.Length;
			vSource = vSource.GetNormal();
			vTarget = vTarget.GetNormal();

			// 3. Compute the rotation axis (cross product of vSource and vTarget)
			Vector3d rotationAxis = vSource.CrossProduct(vTarget);

			// 4. Compute the rotation angle (dot product of vSource and vTarget to get angle)
			double dotProduct = vSource.DotProduct(vTarget);
			// For unit vectors the cross length is sin θ and the dot is cos θ, so Atan2 gives θ in
			// [0, π]. The axis is normalised only after this because its raw length is needed
			// here. Example: source along X and target along Y give axis Z and θ = π/2.
			double angle = Math.Atan2(rotationAxis.Length, dotProduct);  // Atan2 handles sign correctly
			rotationAxis = rotationAxis.GetNormal();  // Normalize the rotation axis
			// The rotation below turns about the world origin, so T also takes back how far it moves
			// p1: T = p3 - p1 + (p1 - R·p1) = p3 - R·p1, which puts p1 onto p3. For p1 at the origin
			// T stays p3 - p1.
			T = T.Add(sourceStart - RotatePointAroundLine(sourceStart, Point3d.Origin, rotationAxis, angle));

			// 5. Compute the rotation matrix using Rodrigues' formula (does not involve p1)
			double cosTheta = Math.Cos(angle);
			double sinTheta = Math.Sin(angle);
			double oneMinusCos = 1 - cosTheta;

			// Row-major 4×4. The upper 3×3 is the rotation about an axis through the world origin,
			// the last column is T, and the bottom row is 0, 0, 0, 1.
			double[] matrixValues = new double[16]
			{
				oneMinusCos * rotationAxis.X * rotationAxis.X + cosTheta, oneMinusCos * rotationAxis.X * rotationAxis.Y - sinTheta * rotationAxis.Z, oneMinusCos * rotationAxis.X * rotationAxis.Z + sinTheta * rotationAxis.Y, T.X,
				oneMinusCos * rotationAxis.X * rotationAxis.Y + sinTheta * rotationAxis.Z, oneMinusCos * rotationAxis.Y * rotationAxis.Y + cosTheta, oneMinusCos * rotationAxis.Y * rotationAxis.Z - sinTheta * rotationAxis.X, T.Y,
				oneMinusCos * rotationAxis.X * rotationAxis.Z - sinTheta * rotationAxis.Y, oneMinusCos * rotationAxis.Y * rotationAxis.Z + sinTheta * rotationAxis.X, oneMinusCos * rotationAxis.Z * rotationAxis.Z + cosTheta, T.Z,
				0, 0, 0, 1
			};

			// 6. Return the transformation matrix (3D matrix that transforms vSource to vTarget)
			return new Matrix3d(matrixValues);
        }

        /// <summary>
        /// vec must be unit length and angle is in radians, turning right-handed about vec through
        /// wrtPoint. Example: (1,0,0) turned about Z through the origin by π/2 gives (0,1,0).
        /// </summary>
        public static Point3d RotatePointAroundLine(Point3d inputPoint, Point3d wrtPoint, Vector3d vec, double angle)
        {
            // Rodrigues' rotation formula
            double cosAngle = Math.Cos(angle);
            double sinAngle = Math.Sin(angle);

            // Relative position of the point to the origin of the vector
            Point3d relativePoint = inputPoint.Subtract(wrtPoint.GetAsVector());

            // Projection of the relative point onto the vector
            double dotProduct = vec.DotProduct(relativePoint.GetAsVector());

            // Perpendicular component using cross product
            Vector3d crossProduct = vec.CrossProduct(relativePoint.GetAsVector());

            // Apply Rodrigues' rotation formula directly
            double rotatedX = wrtPoint.X + cosAngle * relativePoint.X + sinAngle * crossProduct.X + (1 - cosAngle) * dotProduct * vec.X;
            double rotatedY = wrtPoint.Y + cosAngle * relativePoint.Y + sinAngle * crossProduct.Y + (1 - cosAngle) * dotProduct * vec.Y;
            double rotatedZ = wrtPoint.Z + cosAngle * relativePoint.Z + sinAngle * crossProduct.Z + (1 - cosAngle) * dotProduct * vec.Z;

            return new Point3d(rotatedX, rotatedY, rotatedZ);
        }  

		public static Point3d[] GenerateSpherePoints(double radius, Point3d centerPoint, int numberOfPoints)
		{
			// The extra slot repeats the first point to close the ring, all at z = centerPoint.Z.
			// Example: 4 points sit at 0, 90, 180 and 270 degrees in an array of 5.
			Point3d[] points = new Point3d[numberOfPoints + 1];

			// Calculate angle increment
			double angleIncrement = 360.0 / numberOfPoints;

			// Generate points
			double angle = 0;
			for (int i = 0; i < numberOfPoints; i++)
			{
				// Calculate x and y coordinates
				double angleInRadians = (angle * Math.PI) / 180;
				var x = centerPoint.X + radius * Math.Cos(angleInRadians);
				var y = centerPoint.Y + radius * Math.Sin(angleInRadians);
				var z = centerPoint.Z;

				points[i] = new Point3d(x, y, z);
				angle = angle + angleIncrement;
			}
			points[numberOfPoints] = points[0];

			return points;
		}

		public static Point3d[] Generate3DEllipsePoints(Point3d cntPnt, Point3d stPnt, Point3d endPnt, int n)
		{
			// Only a quarter arc from 0 to π/2 with both ends included, so n+1 points. a and b are
			// only distances, and the axes always run along world X and Y.
			Point3d[] points = new Point3d[n + 1];

			// Calculate angular increment
			double angleIncrement = (Math.PI / 2) / n;

			// Calculate semi-major and semi-minor axes
			double a = Math.Sqrt(Math.Pow(cntPnt.X - stPnt.X, 2) + Math.Pow(cntPnt.Y - stPnt.Y, 2) + Math.Pow(cntPnt.Z - stPnt.Z, 2));
			double b = Math.Sqrt(Math.Pow(cntPnt.X - endPnt.X, 2) + Math.Pow(cntPnt.Y - endPnt.Y, 2) + Math.Pow(cntPnt.Z - endPnt.Z, 2));

			// Generate points on the ellipse
			for (int i = 0; i <= n; i++)
			{
				// Calculate angle for the current point
				double angle = i * angleIncrement;

				// Calculate x and y coordinates
				points[i] = new Point3d(
					cntPnt.X + a * Math.Cos(angle),
					cntPnt.Y + b * Math.Sin(angle),
					cntPnt.Z
				);
			}
			return points;
		}

		public static Point3d[] GenerateEllipsePointsold(Point3d centerPoint, Point3d majorAxisPoint, Point3d minorAxisPoint, int numberOfPoints)
		{
			Point3d[] points = new Point3d[numberOfPoints];

			// Calculate the major and minor semi-axes
			Vector3d majorAxisVector = majorAxisPoint - centerPoint;
			Vector3d minorAxisVector = minorAxisPoint - centerPoint;

			// Generate points around the ellipse
			for (int i = 0; i < numberOfPoints; i++)
			{
				// Parametric equation for the ellipse
				double angle = (2 * Math.PI * i) / numberOfPoints;
				double x = centerPoint.X + (majorAxisVector.X * Math.Cos(angle)) + (minorAxisVector.X * Math.Sin(angle));
				double y = centerPoint.Y + (majorAxisVector.Y * Math.Cos(angle)) + (minorAxisVector.Y * Math.Sin(angle));
				double z = centerPoint.Z + (majorAxisVector.Z * Math.Cos(angle)) + (minorAxisVector.Z * Math.Sin(angle));

				points[i] = new Point3d(x, y, z);
			}

			return points;
		}

		/// <summary>
		/// normalVector is not normalised, so the point moves distance times its length.
		/// </summary>
		public static Point3d CalculateOtherPoint(Point3d basePoint, double distance, Vector3d normalVector)
		{
			Point3d outPoint = new Point3d(0, 0, 0);

			try
			{
				// Calculate the displacement vector along the normal
				outPoint = new Point3d(basePoint.X + (distance * normalVector.X), basePoint.Y + (distance * normalVector.Y), basePoint.Z + (distance * normalVector.Z));
			}
			catch (Exception ex)
			{
				Console.WriteLine("Error: " + ex.Message);
			}

			return outPoint;
		}

		public static Vector3d CalculateNormal(Point3d p1, Point3d p2, Point3d p3)
		{
			// Calculate vectors from p1 to p2 and from p1 to p3
			Vector3d vector1 = p2 - p1;
			Vector3d vector2 = p3 - p1;

			// Calculate the cross product of vector1 and vector2 to get the normal vector
			Vector3d normalVector = vector1.CrossProduct(vector2);

			// Normalize the normal vector
			normalVector = normalVector.GetNormal();

			return normalVector;
		}

		public static Point3dCollection Generate3DCirclePoints(Point3d cntPnt, Point3d stPnt, Point3d endPnt, int n)
		{
			Point3dCollection circlePts = new Point3dCollection();

			// Calculate the vectors from the center to the start and end points
			Vector3d startVector = stPnt - cntPnt;
			Vector3d endVector = endPnt - cntPnt;

			// Calculate the angle between the start and end vectors
			double angle = startVector.GetAngleTo(endVector);

			// Calculate the direction of rotation (clockwise or counterclockwise)
			Vector3d crossProduct = startVector.CrossProduct(endVector);
			// A positive Z means positive angles turn stPnt toward endPnt about +Z.
			bool clockwise = crossProduct.Z > 0;

			// Distribute n points evenly between the start point and end point
			double angleIncrement = angle / (n - 1);
			for (int i = 0; i < n; i++)
			{
				// Calculate the rotation transformation matrix
				Matrix3d transform = Matrix3d.Rotation(clockwise ? i * angleIncrement : -i * angleIncrement, Vector3d.ZAxis, cntPnt);

				// Apply the transformation to the start point to get the new point on the circle
				Point3d rotatedPoint = cntPnt + (stPnt - cntPnt).TransformBy(transform);

				circlePts.Add(rotatedPoint);
			}
			return circlePts;
		}
	}
}
