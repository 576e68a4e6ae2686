/*
 * Mutable 2D vector with length, dot, cross, angle, normalization and stepping toward another
 * point. Its arithmetic operators return new instances, and equality compares exact X and Y
 * values.
 */
namespace SYRORIX.JobScheduler.Client.UI.Models;

public class Vector2D
{
    public double X { get; set; }
    public double Y { get; set; }
    /// <summary>
    /// Euclidean length, so (3,4) gives 5.
    /// </summary>
    public double Length
    {
        get
        {
            return Math.Sqrt(X * X + Y * Y);
        }
    }

    public Vector2D(double x, double y)
    {
        X = x;
        Y = y;
    }
    
    public Vector2D()
    {
        X = 0;
        Y = 0;
    }

    public double Dot(Vector2D otherVector)
    {
        return X * otherVector.X + Y * otherVector.Y;
    }

    public double AngleBetweenVectors(Vector2D otherVector)
    {
        // The result is in radians from 0 to π. A zero-length vector makes the division 0/0 and
        // the result NaN.
        return Math.Acos(Dot(otherVector) / (Length * otherVector.Length));
    }

    /// <summary>
    /// Z component of the 3D cross product, positive when otherVector lies counterclockwise; for
    /// example, (1,0)×(0,1) = 1.
    /// </summary>
    public double Cross(Vector2D otherVector)
    {
        return X * otherVector.Y - Y * otherVector.X;
    }

    /// <summary>
    /// Returns a new unit-length vector, but the zero vector is returned as the same instance.
    /// </summary>
    public Vector2D Normalize()
    {
        if(Length != 0)
        {
            return this / Length;
        }
        return this;
    }
    
    /// <summary>
    /// Point at projectedDistance from this toward vector1. From (0,0) toward (10,0) with distance
    /// 3, it gives (3,0).
    /// </summary>
    public Vector2D ProjectedPointBetweenPoints(Vector2D vector1, double projectedDistance)
    {
        Vector2D projectionPoint = new Vector2D(0, 0);
        double distanceBetween = (this - vector1).Length;
        projectionPoint.X = (projectedDistance / distanceBetween) * (vector1.X - this.X) + this.X;
        projectionPoint.Y = (projectedDistance / distanceBetween) * (vector1.Y - this.Y) + this.Y;
        return projectionPoint;
    }

    public override bool Equals(object obj)
    {
        // Requires the exact Vector2D type, so a derived instance never compares equal.
        if(obj?.GetType() == typeof(Vector2D))
        {
            Vector2D v = (Vector2D)obj;
            return v.X == X && v.Y == Y;
        }
        return false;
    }
    
    public override int GetHashCode()
    {
        return X.GetHashCode() ^ Y.GetHashCode();
    }

    public static Vector2D operator /(Vector2D left, double right)
    {
        return new Vector2D(left.X / right, left.Y / right);
    }

    public static Vector2D operator +(Vector2D left, Vector2D right)
    {
        return new Vector2D(left.X + right.X, left.Y + right.Y);
    }

    public static Vector2D operator -(Vector2D left, Vector2D right)
    {
        return new Vector2D(left.X - right.X, left.Y - right.Y);
    }

    public static bool operator ==(Vector2D obj1, Vector2D obj2)
    {
        // Either operand being null yields false, even when both are null.
        return obj1 is not null && obj2 is not null && (obj1.X == obj2.X && obj1.Y == obj2.Y);
    }

    public static bool operator !=(Vector2D obj1, Vector2D obj2)
    {
        return !(obj1 == obj2);
    }
}
