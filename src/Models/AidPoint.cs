/*
 * Models one editable point on an angular grid: a step index, an angle in degrees, an integer
 * radius and its Cartesian point. Property setters clear the empty flag, while Initialize and Copy
 * write the fields directly. OffsetRestricted moves the point, snaps it with
 * PhysicPointToAidPoint, clamps the radius and the index, then rebuilds the angle and the point
 * from the index.
 */
using System;
using System.Windows;
using CaltaRix.Utility;

namespace CaltaRix.Models
{
    /// <summary>
    /// 角度网格上的编辑点：索引、角度、半径及其物理坐标
    /// </summary>
    public class AidPoint
    {
        /// <summary>
        /// True until any property setter runs; Initialize sets it back, and Copy takes the
        /// source's value.
        /// </summary>
        private bool isEmpty = true;
        private int index;
        private double angle;
        private int radialDistance;
        private Point point;

        public AidPoint()
        {
        }

        public AidPoint(AidPoint other)
        {
            // Copies fields directly, so the new point keeps the source's empty state; other must
            // not be null.
            Copy(other);
        }

        public int Index { get => index; set { index = value; isEmpty = false; } }
        public double Angle { get => angle; set { angle = value; isEmpty = false; } }
        public int RadialDistance { get => radialDistance; set { radialDistance = value; isEmpty = false; } }
        public Point Point { get => point; set { point = value; isEmpty = false; } }

        /// <summary>
        /// 新建或Initialize后为空点
        /// </summary>
        public bool IsEmpty { get => isEmpty; }

        /// <summary>
        /// 移动时不能越过的相邻定义点
        /// </summary>
        public AidPoint UpLimitAidPoint { get; set; }
        public AidPoint DownLimitAidPoint { get; set; }

        /// <summary>
        /// 只更新Point：由半径和角度计算
        /// </summary>
        public void UpdatePoint()
        {
            // Degrees are converted to radians, so radius 100 at 90° gives about (0, 100).
            Point = new Point(radialDistance * Math.Cos(angle * Math.PI / 180), radialDistance * Math.Sin(angle * Math.PI / 180));
        }

        public void Initialize()
        {
            index = 0;
            angle = 0;
            radialDistance = 0;
            point = new Point();
            isEmpty = true;
        }

        public void Copy(AidPoint other)
        {
            index = other.index;
            angle = other.angle;
            radialDistance = other.radialDistance;
            point = other.point;
            isEmpty = other.isEmpty;
        }

        public bool EqualsTo(AidPoint other)
        {
            // Angle and the empty flag are not compared, and Point equality is exact on X and Y.
            return other != null && index == other.index && radialDistance == other.radialDistance && point == other.point;
        }

        /// <summary>
        /// 平移(dx, dy)后落到角度网格上的点
        /// </summary>
        public AidPoint OffsetRestricted(double dx, double dy, double angularResolution, double startAngle)
        {
            return new Point(point.X + dx, point.Y + dy).PhysicPointToAidPoint(angularResolution, startAngle);
        }

        /// <summary>
        /// 平移后落到网格上，不越过limit，半径不超过maxRadialDistance；不能移动时返回自身
        /// </summary>
        public AidPoint OffsetRestricted(double dx, double dy, double angularResolution, double startAngle, AidPoint limit, double maxRadialDistance)
        {
            AidPoint tmp = OffsetRestricted(dx, dy, angularResolution, startAngle);
            // The maximum is truncated to int, so 3000.7 clamps the radius to 3000.
            if (tmp.radialDistance > maxRadialDistance)
                tmp.radialDistance = (int)maxRadialDistance;
            if (limit != null)
            {
                // With the limit above, the index stops at limit.index - 1: index 5, limit 8 and
                // snapped index 9 give 7. With the limit below, it stops at limit.index + 1. A
                // limit with the same index clamps nothing.
                if (limit.index > index && (tmp.index >= limit.index || tmp.index < index))
                    tmp.index = limit.index - 1;
                else if (limit.index < index && (tmp.index <= limit.index || tmp.index > index))
                    tmp.index = limit.index + 1;
            }
            // Returning this rather than a new object lets callers detect a blocked move by
            // reference.
            if (tmp.index == index && tmp.radialDistance == radialDistance)
                return this;
            // The angle is rebuilt from the possibly clamped index: index 40, resolution 0.25 and
            // start -45 give -35°.
            tmp.angle = tmp.index * angularResolution + startAngle;
            tmp.UpdatePoint();
            return tmp;
        }
    }
}
