/*
 * A static set of 2D geometry helpers for data sampled in polar form, where each sample sits at
 * angle startAngle + index × angularResolution (degrees) at some radial distance from the origin.
 * Screen points are turned into physical points by ScreenPointToPhysicPoint and back by
 * PhysicPointToScreenPoint, using a centre, a rotation and a scale. Angles come from Atan2 and are
 * put into the window that begins at startAngle by NormolizeAngle. GetAngleIndex and
 * GetValidIndexOfAngle then turn them into sample indexes, which the AidPoint builders and
 * CalcFieldPointsBetweenTwoDefinedPoints use. The other methods intersect lines, rays, circles and
 * a width × height rectangle, and build grid mark lines from those intersections.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using CaltaRix.Models;

namespace CaltaRix.Utility
{
    static class MathHelper
    {
        /// <summary>
        /// Tolerance in degrees used by IsPointOnLine. Other checks here use their own literals
        /// (1e-5 and 0.00001 degrees, 1e-10 of a length, 0.01 in bounds).
        /// </summary>
        public static double MinimumError = 1E-10;

        //根据界限宽度和高度计算坐标轴，返回坐标轴于界限交点；有原点、倾角、比例参数来进行坐标变换,带刻度的坐标轴；按格子大小计算绘制坐标轴
        public static List<MarkLine> CalcBoundLines(double boundWidth, double boundHeight, int cellWith, System.Windows.Point origin, double angle, double scale)
        {            
            return null;
        }

        //点到直线的距离，直线方程Ax+By+C=0
        public static double CalcPointToLineDistance(System.Windows.Point point, Point lineP1, Point lineP2)
        {
            // Builds A·x + B·y + C = 0 through both points: (A, B) is the direction (dx, dy)
            // turned a quarter turn, and C makes P1 satisfy the equation. For P1 (0,0), P2 (4,0)
            // and point (1,3): A = 0, B = −4, C = 0, giving |−12| / 4 = 3.
            double A = lineP2.Y - lineP1.Y;
            double B = lineP1.X - lineP2.X;
            double C = -lineP1.X * lineP2.Y + lineP1.Y * lineP2.X;
            double distance;
            // When the two points are equal, A and B are both 0 and no line is defined, so NaN is
            // returned instead of dividing by zero.
            if (A == 0 && B == 0)
                distance = double.NaN;
            else
                distance = Math.Abs(A * point.X + B * point.Y + C) / Math.Sqrt(A * A + B * B);
            return distance;
        }

        //点到直线的距离，直线方程Ax+By+C=0
        public static double CalcPointToLineDistance(System.Windows.Point point, Point ptOnLine, double angle)
        {
            // Works from the slope form y = slope·x + (y0 − slope·x0). Only an infinite slope
            // takes the vertical branch, which measures the horizontal offset.
            double slope = Math.Tan((angle/180)*Math.PI);
            double A, B, C;
            double distance;
            if(slope == double.PositiveInfinity || slope == double.NegativeInfinity)
            {
                distance = Math.Abs(point.X - ptOnLine.X);
            }
            else
            {
                // Rewrites y = slope·x + C as slope·x − y + C = 0. For angle 45° through (0,0) and
                // point (0,2), the result is |−2| / √2 ≈ 1.414.
                A = slope;
                B = -1;
                C = ptOnLine.Y - slope * ptOnLine.X;
                distance = Math.Abs(A * point.X + B * point.Y + C) / Math.Sqrt(A * A + B * B);
            }           
            return distance;
        }

        //点到直线的距离，直线方程Ax+By+C=0
        public static double CalcPointToLineDistance(System.Windows.Point point, double a, double b, double c)
        {
            double distance;
            // When a and b are both 0 the equation describes no line, so NaN is returned. Callers
            // comparing it with <= get false.
            if (a == 0 && b == 0)
                distance = double.NaN;
            else
                distance = Math.Abs(a * point.X + b * point.Y + c) / Math.Sqrt(a * a + b * b);
            return distance;
        }

        //计算两个点之间的距离
        public static double CalcTwoPointDistance(Point p1,Point p2)
        {
            double distance = Math.Sqrt((p2.X-p1.X)*(p2.X - p1.X) + (p2.Y - p1.Y) * (p2.Y - p1.Y));
            return distance;
        }

        //根据角度计算单位方向向量，方向为角度减去90度
        public static Vector CalcDirectionVectior(double angle)
        {
            // The angle is turned back by 90° before it becomes a unit vector. Angle 90 gives
            // (1,0), and angle 0 gives about (0,−1).
            angle = NormolizeAngle(angle);
            angle = ((angle-90) / 180) * Math.PI;
            double distance = 1;
            Vector vector = new Vector() { X = distance * Math.Cos(angle), Y = distance * Math.Sin(angle) };
            return vector;
        }

        //判断角度是否在某个范围之内，是否时外部点；即测量方向是否落在起点终点角度之间，
        public static bool IsAngleOutOfRange(double angle, double start, double end)
        {
            // Both angles are moved into [start, start + 360), so "out of range" means lying past
            // end in the sweep that begins at start. With start −135 and end 135, angle 170 and
            // angle −170 (which becomes 190) are both out; angle 0 is not.
            angle = NormolizeAngle(angle, start);
            end = NormolizeAngle(end, start);
            return angle > end;
        }

        //由遍历角度，角度分辨率，起始角度获取角度索引；获取实际角度的采样索引
        public static int GetAngleIndex(double phyAngle, double angularResolution, double startAngle)
        {
            // After normalisation phyAngle − startAngle is non-negative, so the int cast floors it
            // to the sample at or below the angle.
            phyAngle = NormolizeAngle(phyAngle, startAngle);
            int index = (int)((phyAngle - startAngle) / angularResolution);
            // Rounds to the nearest sample rather than the lower one. With resolution 0.5, start
            // −135 and angle 10.3, the offset is 145.3 and the floor gives 290. The remainder 0.3
            // is more than 0.25, so the index becomes 291, which is angle 10.5.
            if (Math.Abs(phyAngle - startAngle - index * angularResolution) > (angularResolution / 2))
                index++;
            // An angle that rounds up to a full turn past startAngle is the same direction as
            // startAngle, so it wraps to index 0. For example, resolution 0.5 and offset 359.8
            // gives 720, which becomes 0.
            if (index >= 360 / angularResolution)
                index = 0;
            return index;
        }

        //根据索引进行数据狗过滤（超过起始角度和结束角度的数据修改为边界值）；得到标称角度索引，可能和实际角度索引不一致
        public static int GetValidIndex(int index, double angularResolution, double startAngle, double endAngle)
        {
            // Turns the index back into its angle and re-validates it. An index past the end of
            // the scan range is pulled to the nearer boundary index, not kept as is.
            double phyAngle = index * angularResolution + startAngle;
            return GetValidIndexOfAngle(phyAngle, angularResolution, startAngle, endAngle);
        }

        public static int GetValidIndexOfAngle(double phyAngle, double angularResolution, double startAngle, double endAngle)
        {
            // Both angles go into [startAngle, startAngle + 360). When the end then equals the
            // start, the range is treated as a full turn, so no angle counts as out of range.
            phyAngle = NormolizeAngle(phyAngle, startAngle);
            endAngle = NormolizeAngle(endAngle, startAngle);
            if (endAngle == startAngle)
            {
                endAngle += 360;
            }
            int index;

            // An angle past endAngle lies in the gap between the end and the next turn of the
            // start. It is snapped to whichever boundary is closer by angular distance.
            bool isOut = phyAngle > endAngle;
            if (isOut)
            {
                double outAngle1 = phyAngle - endAngle;
                double outAngle2 = phyAngle - startAngle;
                // Each gap is folded to at most 180°, so that it is the shorter way around the
                // circle.
                if (outAngle1 > 180)
                {
                    outAngle1 = 360 - outAngle1;
                }
                if (outAngle2 > 180)
                {
                    outAngle2 = 360 - outAngle2;
                }
                // With start −135, end 135 and resolution 0.5: angle 150 gives gaps 15 and 285
                // (folded to 75), so it snaps to the last index, 540. Angle 220 gives gaps 85 and
                // 355 (folded to 5), so it snaps to index 0. A tie goes to the end.
                if (outAngle1 <= outAngle2)
                {
                    index = (int)((endAngle - startAngle) / angularResolution);
                }
                else
                {
                    index = 0;
                }
            }
            else
            {
                // Rounding to the nearest sample can step one past the last index (for example, an
                // angle just below end that rounds up), so the result is clamped to (end − start)
                // / resolution.
                index = GetAngleIndex(phyAngle, angularResolution, startAngle);
                if (index > (int)((endAngle - startAngle) / angularResolution))
                {
                    index = (int)((endAngle - startAngle) / angularResolution);
                }
            }
            return index;
        }

        /// <summary>
        /// Atan2 returns the point's direction in (−180, 180] degrees. GetValidIndexOfAngle moves
        /// it into the scan window itself.
        /// </summary>
        public static int GetValidIndexOfPhysicsPoint(System.Windows.Point phyPoint, double angularResolution, double startAngle, double endAngle)
        {
            double phyAngle = Math.Atan2(phyPoint.Y, phyPoint.X) * 180 / Math.PI;
            return GetValidIndexOfAngle(phyAngle, angularResolution, startAngle, endAngle);
        }

        public static int GetValidIndexOfPhysicsPoint(double x, double y, double angularResolution, double startAngle, double endAngle)
        {
            double phyAngle = Math.Atan2(y, x) * 180 / Math.PI;
            return GetValidIndexOfAngle(phyAngle, angularResolution, startAngle, endAngle);
        }

        /// <summary>
        /// Screen to physical, then to a boundary-clamped index. The same center, rotateAngle and
        /// scale must be used as when drawing, or the index will not match what is shown.
        /// </summary>
        public static int GetValidIndexOfScreenPoint(System.Windows.Point srnPoint, Point center, double rotateAngle, double scale, double angularResolution, double startAngle, double endAngle)
        {
            System.Windows.Point phyPoint = ScreenPointToPhysicPoint(srnPoint, center, rotateAngle, scale);
            return GetValidIndexOfPhysicsPoint(phyPoint, angularResolution, startAngle, endAngle);
        }

        //根据物理坐标点计算角度索引；获取点连线方向角度上的采样索引
        public static int GetAngleIndexOfPhysicPoint(System.Windows.Point phyPoint, double angularResolution, double startAngle)
        {
            // Unlike GetValidIndexOfPhysicsPoint, nothing is clamped to an end angle, so a point
            // outside the scan range still gets an index in [0, 360 / angularResolution).
            double phyAngle = Math.Atan2(phyPoint.Y, phyPoint.X) * 180 / Math.PI;
            return GetAngleIndex(phyAngle, angularResolution, startAngle);
        }

        //根据屏幕坐标点计算角度索引
        public static int GetAngleIndexOfScreenPoint(System.Windows.Point srnPoint, Point center, double rotateAngle, double scale, double angularResolution, double startAngle)
        {
            // Same chain as GetAngleIndexOfPhysicPoint, applied after mapping the screen point to
            // physical coordinates.
            System.Windows.Point phyPoint = ScreenPointToPhysicPoint(srnPoint, center, rotateAngle, scale);
            double phyAngle = Math.Atan2(phyPoint.Y, phyPoint.X) * 180 / Math.PI;
            return GetAngleIndex(phyAngle, angularResolution, startAngle);
        }

        //根据物理坐标点获取角度值，采样角度值
        public static double GetAngleOfPhysicPoint(System.Windows.Point phyPoint, double angularResolution, double startAngle)
        {
            // Returns the snapped sample angle, which lies in the window that begins at
            // startAngle. A point at −170° with start −135 comes back near 190, not −170.
            int index = GetAngleIndexOfPhysicPoint(phyPoint, angularResolution, startAngle);
            return index * angularResolution + startAngle;
        }

        //根据屏幕坐标点获取角度值
        public static double GetAngleOfScreenPoint(System.Windows.Point srnPoint, Point center, double rotateAngle, double scale, double angularResolution, double startAngle)
        {
            System.Windows.Point phyPoint = ScreenPointToPhysicPoint(srnPoint, center, rotateAngle, scale);
            return GetAngleOfPhysicPoint(phyPoint, angularResolution, startAngle);
        }

        //根据屏幕分辨率和开始角度修正角度，得到实际采样角度值
        public static double AmendAngle(double angle, double angularResolution, double startAngle)
        {
            // Snaps any angle to the nearest sample angle. With resolution 1 and start 0, angle
            // 53.13 gives index 53 and returns 53.
            int index = GetAngleIndex(angle, angularResolution, startAngle);
            return index * angularResolution + startAngle;
        }

        //根据屏幕分辨率和开始角度修正物理坐标点，得到采样点；
        public static System.Windows.Point AmendPoint(System.Windows.Point phyPoint, double angularResolution, double startAngle)
        {
            //根据物理坐标计算角度，通过角度分辨率作修改,然后仍使用物理坐标半径
            double angle = Math.Atan2(phyPoint.Y, phyPoint.X) * 180 / Math.PI;
            // The direction is snapped to the nearest sample while the radius is kept. (3,4) has
            // radius 5 and angle 53.13°; with resolution 1 and start 0 it becomes 53°, about
            // (3.009, 3.993).
            angle = AmendAngle(angle, angularResolution, startAngle);
            double radial = Math.Sqrt((phyPoint.X) * (phyPoint.X) + (phyPoint.Y) * (phyPoint.Y));
            return new System.Windows.Point() { X = radial * Math.Cos((angle * Math.PI) / 180), Y = radial * Math.Sin((angle * Math.PI) / 180) };
        }

        //将物理坐标点转为屏幕坐标点，但原点始终在界面中心，先根据屏幕朝向角度旋转坐标，再坐标系平移
        public static System.Windows.Point PhysicPointToScreenPoint(this System.Windows.Point phyPoint, Point center, double rotateAngle, double scale)
        {
            // Polar mapping: the radius is multiplied by scale, and the screen angle is
            // rotateAngle minus the physical angle, then shifted to center. With center (100,100),
            // rotateAngle 90, scale 2 and physical (10,0), the screen angle is 90° and the radius
            // 20, giving about (100,120).
            rotateAngle = NormolizeAngle(rotateAngle);
            //转为Math点
            rotateAngle = rotateAngle * Math.PI / 180;            
            double phyAngle = Math.Atan2(phyPoint.Y,phyPoint.X);//物理坐标改为x镜像就是屏幕坐标系
            // Subtracting the physical angle mirrors its turning sense, which matches WPF's
            // downward y axis. ScreenPointToPhysicPoint reverses this by the same subtraction.
            double mathAngle = rotateAngle - phyAngle;
            double radial = Math.Sqrt((phyPoint.X) * (phyPoint.X) + (phyPoint.Y) * (phyPoint.Y));
            double screenRadial = radial * scale;
            Point pt = new Point()
            {
                X = screenRadial * Math.Cos(mathAngle) + center.X,
                Y = screenRadial * Math.Sin(mathAngle) + center.Y
            };
            return pt;
        }

        public static System.Windows.Point PhysicPointToScreenPoint(double phyDistance, double phyAngle, Point center, double rotateAngle, double scale)
        {
            // Same mapping as the point overload, but takes the physical polar coordinates
            // directly, with the angle in degrees, instead of deriving them with Atan2.
            phyAngle = NormolizeAngle(phyAngle);
            phyAngle = phyAngle * Math.PI / 180;
            rotateAngle = NormolizeAngle(rotateAngle);
            //转为Math点
            rotateAngle = rotateAngle * Math.PI / 180;
            double mathAngle = rotateAngle - phyAngle;
            double screenRadial = phyDistance * scale;
            Point pt = new Point()
            {
                X = screenRadial * Math.Cos(mathAngle) + center.X,
                Y = screenRadial * Math.Sin(mathAngle) + center.Y
            };
            return pt;
        }

        public static Rect PhysicRectToScrennRect(this Rect phyRect, Point center, double rotateAngle, double scale)
        {
            // A rotation turns the rectangle into a tilted quadrilateral, so all four corners are
            // mapped and their axis-aligned bounding box is returned.
            Point[] pts = new Point[4];
            pts[0] = PhysicPointToScreenPoint(phyRect.TopLeft, center, rotateAngle, scale);
            pts[1] = PhysicPointToScreenPoint(phyRect.TopRight, center, rotateAngle, scale);
            pts[2] = PhysicPointToScreenPoint(phyRect.BottomLeft, center, rotateAngle, scale);
            pts[3] = PhysicPointToScreenPoint(phyRect.BottomRight, center, rotateAngle, scale);
            return GetBoundRect(pts);
        }

        //将屏幕坐标转为物理坐标，但原点始终在界面中心，坐标系平移，再根据屏幕朝向角度旋转坐标
        public static System.Windows.Point ScreenPointToPhysicPoint(this System.Windows.Point srnPoint, Point center, double rotateAngle, double scale)
        {
            // Exact inverse of PhysicPointToScreenPoint: it shifts by center, divides the radius
            // by scale and uses rotateAngle minus the screen angle. Screen (100,120) with center
            // (100,100), rotateAngle 90 and scale 2 gives a screen angle of 90° and radius 10, so
            // physical (10,0).
            rotateAngle = NormolizeAngle(rotateAngle);
            //转为Math点
            rotateAngle = rotateAngle * Math.PI / 180;//在WPF中y是倒向的
            double mathAngle = Math.Atan2(srnPoint.Y- center.Y, srnPoint.X-center.X);//物理坐标改为x镜像就是屏幕坐标系
            double phyAngle = rotateAngle-mathAngle;
            double radial = Math.Sqrt((srnPoint.X - center.X) * (srnPoint.X - center.X) + (srnPoint.Y - center.Y) * (srnPoint.Y - center.Y));
            double phyRadial = radial / scale;
            Point pt = new Point()
            {
                X = phyRadial * Math.Cos(phyAngle),
                Y = phyRadial * Math.Sin(phyAngle)
            };
            return pt;
        }

        public static int GetRadialDistanceOfPoint(this System.Windows.Point point)
        {
            // Math.Round by default rounds halves to the even neighbour, so a radius of 2.5 gives
            // 2 and 3.5 gives 4. (3,4) gives 5.
            return (int)Math.Round(Math.Sqrt(point.X * point.X + point.Y * point.Y));
        }

        public static int GetRadialDistanceOfPoint(double x, double y)
        {
            return (int)Math.Round(Math.Sqrt(x * x + y * y));
        }
        
        public static AidPoint PhysicPointToAmendedAidPoint(System.Windows.Point phyPoint, double angularResolution, double startAngle, double endAngle, double maxRadialDistance)
        {
            // Builds a sample point clamped to the scan range: the index snaps to a boundary when
            // the direction lies outside start to end, and the angle is that index's sample angle,
            // not the raw direction.
            AidPoint aidPoint = new AidPoint();
            int index = GetValidIndexOfPhysicsPoint(phyPoint, angularResolution, startAngle, endAngle);
            double angle = index * angularResolution + startAngle;
            double distance = GetRadialDistanceOfPoint(phyPoint);
            // The rounded radius is capped at maxRadialDistance, so the stored distance never
            // exceeds it.
            if (distance > maxRadialDistance)
                distance = maxRadialDistance;
            aidPoint.Index = index;
            aidPoint.Angle = angle;
            aidPoint.RadialDistance = (int)distance;
            aidPoint.UpdatePoint();
            return aidPoint;
        }

        public static AidPoint ScreenPointToAmendedAidPoint(this System.Windows.Point srnPoint, Point center, double rotateAngle, double scale, double angularResolution, double startAngle, double endAngle, double maxRadialDistance)
        {
            System.Windows.Point phyPoint = ScreenPointToPhysicPoint(srnPoint, center, rotateAngle, scale);
            return PhysicPointToAmendedAidPoint(phyPoint, angularResolution, startAngle, endAngle, maxRadialDistance);
        }

        public static AidPoint PhysicPointToAidPoint(this System.Windows.Point phyPoint, double angularResolution, double startAngle)
        {
            // Unclamped variant: the index is the nearest sample index over the full turn, and the
            // rounded radius is stored without a cap.
            AidPoint aidPoint = new AidPoint();
            int index = GetAngleIndexOfPhysicPoint(phyPoint, angularResolution, startAngle);
            double angle = index * angularResolution + startAngle;
            int distance = GetRadialDistanceOfPoint(phyPoint);            
            aidPoint.Index = index;
            aidPoint.Angle = angle;
            aidPoint.RadialDistance = distance;
            aidPoint.UpdatePoint();
            return aidPoint;
        }

        public static AidPoint ScreenPointToAidPoint(this System.Windows.Point srnPoint, Point center, double rotateAngle, double scale, double angularResolution, double startAngle)
        {
            System.Windows.Point phyPoint = ScreenPointToPhysicPoint(srnPoint, center, rotateAngle, scale);
            return PhysicPointToAidPoint(phyPoint, angularResolution, startAngle);
        }

        //对于直线上的一点，是否落在angle角度射线上；是否还有可能角度为任何值
        public static bool IsLinePointTo(Point origin, Point curPoint, double angle)
        {
            // True when the direction from origin to curPoint matches angle to within 0.00001°. If
            // the two points coincide, Atan2(0,0) is 0, so the result is true only for angle 0.
            angle = NormolizeAngle(angle);
            double curAngle = Math.Atan2(curPoint.Y - origin.Y, curPoint.X - origin.X) * 180 / Math.PI;
            curAngle = NormolizeAngle(curAngle);
            if (Math.Abs(curAngle - angle) < 0.00001)
                return true;
            else
                return false;
        }

        //对于直线上的一点，是否落在向量射线上
        public static bool IsLinePointTo(Point origin, Point curPoint, Vector vector)
        {
            // The vector's direction is converted to degrees and compared in the same way as the
            // angle overload.
            double angle = Math.Atan2(vector.Y, vector.X) * 180 / Math.PI;
            angle = NormolizeAngle(angle);
            return IsLinePointTo(origin, curPoint, angle);
        }

        //已知两个直线方程，求两个直线的交点
        public static Point CalcTwoLineIntersectionPointByAP(double line1Angle, Point line1Point, double line2Angle, Point line2Point)
        {
            // Each line is given by an angle in degrees and one point on it. After normalisation,
            // exactly 90 or 270 marks a vertical line, whose tangent cannot serve as a slope.
            line1Angle = NormolizeAngle(line1Angle);
            line2Angle = NormolizeAngle(line2Angle);
            //如果两个角度都为90或者270，斜率为无穷大，则无交点
            double k1 = Math.Tan((line1Angle * Math.PI) / 180);
            double k2 = Math.Tan((line2Angle * Math.PI) / 180);
            if (line1Angle == 90 || line1Angle == 270)//第一个直线斜率无穷大
            {
                if (line2Angle == 90 || line2Angle == 270)//线2也是竖着的，第二个直线斜率无穷大
                {
                    return new Point() { X = double.NaN, Y = double.NaN };
                }
                else
                {
                    double y = k2 * (line1Point.X - line2Point.X) + line2Point.Y;
                    return new Point(line1Point.X, Convert.ToSingle(y));
                }
            }
            else
            {
                if (line2Angle == 90 || line2Angle == 270)//第二个直线斜率无穷大
                {
                    double y = k1 * (line2Point.X - line1Point.X) + line1Point.Y;
                    return new Point(line2Point.X, Convert.ToSingle(y));
                }
                else//都不是斜率无穷大
                {
                    // Equal angles mean parallel or identical lines, with no single intersection,
                    // so the result is (NaN, NaN).
                    if (line1Angle == line2Angle)
                    {
                        return new Point() { X=double.NaN,Y=double.NaN};
                    }
                    else
                    {
                        // Coordinates pass through Convert.ToSingle and keep only float precision.
                        double x = (line2Point.Y - line1Point.Y + k1 * line1Point.X - k2 * line2Point.X) / (k1 - k2);
                        double y = (k1 * line2Point.Y - k1 * k2 * line2Point.X + k1 * k2 * line1Point.X - k2 * line1Point.Y) / (k1 - k2);
                        return new Point(Convert.ToSingle(x), Convert.ToSingle(y));
                    }
                }
            }
        }

        //已知两个直线方程，求两个直线的交点
        public static Point CalcTwoLineIntersectionPointByKP(double k1, Point line1Point, double k2, Point line2Point)
        {
            // NaN and infinite slopes both mean a vertical line, which
            // CalcTwoLineIntersectionPointByPP produces when a line's two points share an x value.
            // The vertical line's point supplies x.
            if (double.IsNaN(k1) || double.IsInfinity(k1))
            {
                if (double.IsNaN(k2) || double.IsInfinity(k2))
                {
                    return new Point() { X = double.NaN, Y = double.NaN };
                }
                else
                {
                    double y = k2 * (line1Point.X - line2Point.X) + line2Point.Y;
                    return new Point(line1Point.X, Convert.ToSingle(y));
                }
            }
            else
            {
                if (double.IsNaN(k2) || double.IsInfinity(k2))//第二个直线斜率无穷大
                {
                    double y = k1 * (line2Point.X - line1Point.X) + line1Point.Y;
                    return new Point(line2Point.X, Convert.ToSingle(y));
                }
                else//都不是斜率无穷大
                {
                    // Equal slopes are parallel or identical lines; (NaN, NaN) signals that no
                    // single point exists.
                    if (k1 == k2)
                    {
                        return new Point() { X = double.NaN, Y = double.NaN };
                    }
                    else
                    {
                        // For k1 = 2 through (0,0) and k2 = 0 through (0,4), x is 2 and y is 4,
                        // giving the point (2,4).
                        double x = (line2Point.Y - line1Point.Y + k1 * line1Point.X - k2 * line2Point.X) / (k1 - k2);
                        double y = (k1 * line2Point.Y - k1 * k2 * line2Point.X + k1 * k2 * line1Point.X - k2 * line1Point.Y) / (k1 - k2);
                        return new Point(Convert.ToSingle(x), Convert.ToSingle(y));
                    }
                }
            }
        }

        //已知两个直线上的点，求两个直线的交点
        public static Point CalcTwoLineIntersectionPointByPP(Point line1P1, Point line1P2, Point line2P1, Point line2P2)
        {
            // A line whose points share x gives ±Infinity, or NaN when both points coincide. The
            // KP overload treats either as vertical. line1P1 and line2P1 serve as the points on
            // each line.
            double k1 = (line1P2.Y - line1P1.Y) / (line1P2.X - line1P1.X);
            double k2 = (line2P2.Y - line2P1.Y) / (line2P2.X - line2P1.X);
            return CalcTwoLineIntersectionPointByKP(k1, line1P1, k2, line2P1);
        }

        //已知一个直线角度和直线上一点，以及直线上的两个点，计算两个直线的交点
        public static Point CalcTwoLineIntersectionPointByAPPP(double line1Angle, Point line1Point, Point line2P1, Point line2P2)
        {
            // The second line's angle comes from Atan2 over its two points, and line2P1 serves as
            // its point. For axis-aligned points this gives exact multiples of 90, so the vertical
            // tests in the AP overload match.
            double line2Angle = Math.Atan2(line2P2.Y - line2P1.Y, line2P2.X - line2P1.X) * 180 / Math.PI;
            return CalcTwoLineIntersectionPointByAP(line1Angle, line1Point, line2Angle, line2P1);
        }

        //判断一个点是否落在两点确定的直线上；1e-10误差范围内
        public static bool IsPointOnLine(Point point, Point lineP1, Point lineP2)
        {
            // The line's angle comes from its two points, and the test is then delegated to the
            // angle overload, anchored at lineP1.
            double lineAngle = Math.Atan2(lineP2.Y - lineP1.Y, lineP2.X - lineP1.X) * 180 / Math.PI;
            
            return IsPointOnLine(point, lineP1, lineAngle);
        }

        //判断一个点是否落在角度为angle的直线上；1e-10误差范围内
        public static bool IsPointOnLine(Point point, Point lineP1, double angle)
        {
            // A point equal to the anchor is on every line through it. It must be handled first,
            // because Atan2(0,0) returns 0 and would compare only against angle 0.
            if (point.Equals(lineP1))
                return true;
            angle = NormolizeAngle(angle);
            double pointAngle = Math.Atan2(point.Y - lineP1.Y, point.X - lineP1.X) * 180 / Math.PI;
            pointAngle = NormolizeAngle(pointAngle);
            // A line runs both ways, so a direction that differs from angle by 180° also counts.
            // For example, angle 30 accepts points at 30° and at 210° from lineP1.
            return Math.Abs(pointAngle - angle) < MinimumError || Math.Abs(Math.Abs(pointAngle - angle) - 180) <= MinimumError;
        }

        //判断一个点是否落在角度为angle的射线上
        public static bool IsPointOnRay(Point point, Point rayEndPoint, double rayAngle)
        {            
            // Unlike IsPointOnLine, only the forward direction counts, so a point at rayAngle +
            // 180 is rejected, with a tolerance of 1e-5 degrees.
            double ptAngle = Math.Atan2(point.Y - rayEndPoint.Y, point.X - rayEndPoint.X) * 180 / Math.PI;
            ptAngle = NormolizeAngle(ptAngle);
            rayAngle = NormolizeAngle(rayAngle);
            return Math.Abs(ptAngle - rayAngle) < 1e-5;
        }

        //是否在延长射线上
        public static bool IsPointOnRay(Point point, Point rayEndPoint, Point rayPoint)
        {
            double rayAngle = Math.Atan2(rayPoint.Y - rayEndPoint.Y, rayPoint.X - rayEndPoint.X) * 180 / Math.PI;
            return IsPointOnRay(point, rayEndPoint, rayAngle);
        }

        //判断一个点是否落在角度为angle的射线方向上
        public static bool IsPointOnPositiveRayDirection(Point point, Point rayEndPoint, double rayAngle)
        {
            // A much looser test than IsPointOnRay: it accepts any point whose direction is within
            // 90° of the ray, that is, in front of the line through rayEndPoint perpendicular to
            // it. For ray angle 0, a point at 80° passes and one at 100° fails.
            double ptAngle = Math.Atan2(point.Y - rayEndPoint.Y, point.X - rayEndPoint.X) * 180 / Math.PI;
            ptAngle = NormolizeAngle(ptAngle);
            rayAngle = NormolizeAngle(rayAngle);
            return Math.Abs(ptAngle - rayAngle) < 90;
        }

        //是否在延长射线方向上
        public static bool IsPointOnPositiveRayDirection(Point point, Point rayEndPoint, Point rayPoint)
        {
            double rayAngle = Math.Atan2(rayPoint.Y - rayEndPoint.Y, rayPoint.X - rayEndPoint.X) * 180 / Math.PI;
            return IsPointOnPositiveRayDirection(point, rayEndPoint, rayAngle);
        }

        //根据点绘制直线及点，计算距离直线距离为ditance的，垂线角度为angle的点
        public static System.Windows.Point CalcPointAwayFromLine(System.Windows.Point lineP1,System.Windows.Point lineP2,System.Windows.Point linePerPoint, double distance, double angle)
        {
            return new System.Windows.Point();
        }
       
        //已知一条直线上的两点和一个矩形区域，计算直线与矩形的交点
        public static List<Point> CalcLineBoundIntersectionPoints(System.Windows.Point lineP1, System.Windows.Point lineP2, double width,double heitht)
        {
            // The angle from the two points defines the line, anchored at lineP1.
            double angle = Math.Atan2(lineP2.Y-lineP1.Y, lineP2.X-lineP1.X)*180/Math.PI;
            return CalcLineBoundIntersectionPoints(lineP1, angle, width, heitht);
        }

        //根据斜率和直线上一点，已知界限宽度和高度矩形区域，计算直线与矩形的交点
        public static List<Point> CalcLineBoundIntersectionPoints(double k,System.Windows.Point point, double width, double heitht)
        {
            // Math.Atan gives an angle in (−90, 90), which describes the same line as its opposite
            // direction.
            double angle = Math.Atan(k) * 180 / Math.PI;
            return CalcLineBoundIntersectionPoints(point, angle, width, heitht);
        }

        //根据角度和直线上一点，已知界限宽度和高度矩形区域，计算直线与矩形的交点
        public static List<Point> CalcLineBoundIntersectionPoints(System.Windows.Point point, double angle, double width, double heitht)
        {
            // The rectangle spans x in [0, width] and y in [0, height]. The result holds the
            // points where the line crosses its border: none when the line misses, two for a
            // horizontal or vertical line inside the span, and up to two distinct points
            // otherwise.
            List<Point> intersectionPoints = new List<Point>();//存储结果的相交点
            Point lbPoint = new Point() { X = 0, Y = 0 };  //左下角的点
            Point rbPoint = new Point() { X = width, Y = 0};//右下角
            Point rtPoint = new Point() { X = width, Y = heitht };//右上角点
            Point ltPoint = new Point() { X=0,Y=heitht};//左上角的点
            // A non-positive width or height gives null, not an empty list, so callers that use
            // Count must avoid such sizes.
            if (width <= 0 || heitht <= 0)
                return null;
            // Normalisation makes the exact 0/180 and 90/270 tests catch every horizontal or
            // vertical direction. These cases are handled directly because they are parallel to
            // two of the edges.
            angle = NormolizeAngle(angle);
            if(angle==0 || angle == 180)//水平直线，无解返回空集合；
            {
                if(point.Y>=0 && point.Y <= heitht)//过界限点外端时无效，需要约束边界点所在行
                {
                    Point p1 = new Point() { X = 0, Y = point.Y };//左侧点
                    Point p2 = new Point() { X = width, Y = point.Y };//右侧点
                    intersectionPoints.Add(p1);
                    intersectionPoints.Add(p2);
                }                
            }
            else if(angle ==90 || angle == 270)//竖直直线，无解返回空集合；
            {
                if (point.X >= 0 && point.X <= width)//过界限点外端时无效，需要约束边界点所在行
                {
                    Point p1 = new Point() { X = point.X, Y = 0 };//下侧点
                    Point p2 = new Point() { X = point.X, Y = heitht };//上侧点
                    intersectionPoints.Add(p1);
                    intersectionPoints.Add(p2);
                }
            }
            else
            {
                //记录四条边边界点，如果点落在界限内，则插入结果点集合intersectionPoints
                HashSet<System.Windows.Point> pAll = new HashSet<System.Windows.Point>();
                // Each edge is intersected as an infinite line. The edge direction works out to
                // exactly 0, 90, 180 or 270, so the left and right edges take the vertical branch
                // of the AP routine. Only hits inside the slightly widened rectangle are kept.
                Point pT = CalcTwoLineIntersectionPointByAPPP(angle, point, lbPoint, rbPoint);                
                if (IsPointInBound(pT, width, heitht))
                {
                    pAll.Add(pT);
                }
                Point pR = CalcTwoLineIntersectionPointByAPPP(angle, point, rbPoint, rtPoint);
                if (IsPointInBound(pR, width, heitht))
                {
                    pAll.Add(pR);
                }
                Point pB = CalcTwoLineIntersectionPointByAPPP(angle, point, rtPoint, ltPoint);
                if (IsPointInBound(pB, width, heitht))
                {
                    pAll.Add(pB);
                }
                Point pL = CalcTwoLineIntersectionPointByAPPP(angle, point, ltPoint, lbPoint);
                if (IsPointInBound(pL, width, heitht))
                {
                    pAll.Add(pL);
                }
                // A line through a corner hits two edges at the same point, and the HashSet keeps
                // such identical points once. For example, a 45° line through (0,0) in a 100 × 100
                // box gives (0,0) and (100,100).
                intersectionPoints = pAll.ToList();
            }
            return intersectionPoints;
        }

        //判断一个点是否落在界限矩形内部，修正值为0.01
        public static bool IsPointInBound(Point point, double width, double height)
        {
            // The rectangle is widened by 0.01 on every side. Intersection points that rounding
            // places just outside an edge, such as those rounded to float precision by the
            // intersection routines, still count. A NaN point fails, because every comparison with
            // NaN is false.
            Rect rect = new Rect() { X = -0.01, Y = -0.01, Width = width+0.02, Height = height+0.02};
            return rect.Contains(point);
        }

        //修正角度，确保角度在0到360
        public static double NormolizeAngle(double angle)
        {
            // C#'s % keeps the sign of the dividend, so negative results need one added turn. For
            // example, −30 gives 330, and 725 gives 5.
            angle %= 360;
            if (angle < 0)
                angle += 360;
            return angle;
        }

        //修正角度，确保角度在startAngle开始
        public static double NormolizeAngle(double angle,double startAngle)
        {
            // The cast applies to the difference before the integer division, so whole turns are
            // removed by truncation toward zero and one turn is added when the result falls below
            // startAngle. The result lies in [startAngle, startAngle + 360). With start −135: 500
            // gives 140, and −200 gives 160.
            int n = (int)(angle - startAngle) / 360;
            angle -= n * 360;
            if (angle < startAngle)
                angle += 360;
            return angle;
        }

        //计算与给定直线绘制的平行的界限框抬起的坐标轴；输入为角度制
        public static List<MarkLine> CalcParallelMarkLines(System.Windows.Point origin, double angle,double verticalAngle, double markInterval, double lbDistance, double scale, double width, double height)
        {
            // Produces a family of lines parallel to angle, spaced markInterval apart along
            // verticalAngle from origin. Only lines that cross the width × height box are kept.
            // The step count below uses perpendicular distance, so verticalAngle is expected to be
            // perpendicular to angle, as CalcMarkLines passes it.
            if (width == 0 || height == 0)
                return null;
            List<MarkLine> markLines = new List<MarkLine>();
            angle = NormolizeAngle(angle);
            verticalAngle = NormolizeAngle(verticalAngle);
            //根据倾角计算单位向量
            Vector verticalUnitV = new Vector()
            {
                X = Math.Cos((verticalAngle * Math.PI) / 180),
                Y = Math.Sin((verticalAngle * Math.PI) / 180)
            };
            Vector parallelUnitV = new Vector()
            {
                X = Math.Cos((angle * Math.PI) / 180),
                Y = Math.Sin((angle * Math.PI) / 180)
            };
            //遍历界限矩形的四个顶点，确定遍历的topDownDis次数和方向；绘制方向向量垂直的距离绘制线
            //框架范围的四个顶点
            Point lt = new Point() { X = 0, Y = 0 };
            Point rt = new Point() { X = width, Y = 0 };
            Point rb = new Point() { X = width, Y = height };
            Point lb = new Point() { X = 0, Y = height };
            // For each corner, the code finds the corner's distance from the base line and, from
            // the direction of the perpendicular to the corner, which side of the line it lies on.
            double dis1 = MathHelper.CalcPointToLineDistance(lt, origin, angle);
            Point disPoint1 = CalcPerpendicularPointOnLine(origin, angle, lt);
            bool isTo1 = MathHelper.IsLinePointTo(disPoint1, lt, verticalAngle);
            // The extra 1 makes the range reach one interval past the corner. A corner 120 away
            // with interval 50 gives 3, or −3 on the side opposite verticalAngle.
            int i1 = (int)(dis1 / markInterval) + 1;
            if (!isTo1)//指向向量反方向
                i1 *= -1;
            double dis2 = MathHelper.CalcPointToLineDistance(rt, origin, angle);
            Point disPoint2 = CalcPerpendicularPointOnLine(origin, angle, rt);
            bool isTo2 = MathHelper.IsLinePointTo(disPoint2, rt, verticalAngle);
            int i2 = (int)(dis2 / markInterval) + 1;
            if (!isTo2)//指向向量反方向
                i2 *= -1;
            double dis3 = MathHelper.CalcPointToLineDistance(rb, origin, angle);
            Point disPoint3 = CalcPerpendicularPointOnLine(origin, angle, rb);
            bool isTo3 = MathHelper.IsLinePointTo(disPoint3, rb, verticalAngle);
            int i3 = (int)(dis3 / markInterval) + 1;
            if (!isTo3)//指向向量反方向
                i3 *= -1;
            double dis4 = MathHelper.CalcPointToLineDistance(lb, origin, angle);
            Point disPoint4 = CalcPerpendicularPointOnLine(origin, angle, lb);
            bool isTo4 = MathHelper.IsLinePointTo(disPoint4, lb, verticalAngle);
            int i4 = (int)(dis4 / markInterval) + 1;
            if (!isTo4)//指向向量反方向
                i4 *= -1;
            // i5 and i6 are the smallest and largest signed step counts over the four corners.
            // Looping between them covers every parallel line that can cross the box, including i
            // = 0, the axis through origin.
            int i5 = i1;
            int i6 = i1;
            if (i5 > i2)
                i5 = i2;
            if (i5 > i3)
                i5 = i3;
            if (i5 > i4)
                i5 = i4;
            if (i6 < i2)
                i6 = i2;
            if (i6 < i3)
                i6 = i3;
            if (i6 < i4)
                i6 = i4;
            Vector v;
            // v2 is the offset along the line's own direction. p3 is each axis point moved
            // lbDistance along the line and is stored as LbPoint.
            Vector v2 = Vector.Multiply(parallelUnitV, lbDistance);
            for (int i = i5; i <= i6; i++)//垂直坐标轴也包含了坐标轴
            {
                // The i-th line passes through origin moved i × markInterval along the unit vector
                // of verticalAngle, so lines with negative i lie on the opposite side.
                v = Vector.Multiply(verticalUnitV, i * markInterval);
                Point p1 = origin + v;
                Point p3 = new Point() { X = p1.X + v2.X, Y = p1.Y + v2.Y };
                //目的在于求取界限矩形框与界限值之间的交点
                List<Point> pts = CalcLineBoundIntersectionPoints(p1, angle, width, height);
                // d is |i| × markInterval, so the mark value is that distance divided by scale and
                // signed like i. With interval 50, scale 2 and i = −3, MarkValue is −75.
                double d = Math.Sqrt((p1.X - origin.X) * (p1.X - origin.X) + (p1.Y - origin.Y) * (p1.Y - origin.Y));
                double d1 = d / scale;
                if (i != 0)
                    d1 = d1 * i/Math.Abs(i);
                // Lines that miss the box, or only touch it at a single point, give fewer than two
                // intersections and are skipped. Some indexes between i5 and i6 may therefore be
                // absent from the result.
                if (pts.Count >= 2)
                {
                    MarkLine markLine = new MarkLine()
                    {
                        Pt1 = pts[0],
                        Pt2 = pts[1],
                        K = Math.Tan((angle * Math.PI) / 180),
                        AxisPoint = p1,
                        LbPoint = p3,
                        MarkValue =Math.Round(d1,0),
                        Index=i,
                        UnitVector=parallelUnitV,
                        VerticalUnitVector=verticalUnitV
                    };
                    markLines.Add(markLine);
                }
            }
            return markLines;
        }

        //根据直线上的点及直线角度，计算直线外一点到该直线的垂足
        public static Point CalcPerpendicularPointOnLine(System.Windows.Point ptOnLine,double lineAngle, System.Windows.Point ptOutLine)
        {
            // A point already on the line is its own foot. The exact 0/180 and 90/270 directions
            // are handled without the slope formula.
            lineAngle = NormolizeAngle(lineAngle);
            if (IsPointOnLine(ptOutLine, ptOnLine, lineAngle))
            {
                return ptOutLine;
            }
            // The general case projects ptOutLine onto the line y − y0 = k(x − x0). With k = 1
            // through (0,0) and point (2,0), the result is (2/2, 2/2) = (1,1).
            double k = Math.Tan(lineAngle * Math.PI / 180);
            Point pt;
            if (lineAngle == 0 || lineAngle == 180)//水平直线，垂足x为点的x，y为直线的y
            {
                pt = new Point() { X = ptOutLine.X, Y = ptOnLine.Y };
            }
            else if (lineAngle == 90 || lineAngle == 270)//竖直直线，垂足x为直线的x，y为点的y
            {
                pt = new Point() { X = ptOnLine.X, Y = ptOutLine.Y };
            }
            else
            {
                //一般情况下
                pt = new Point()
                {
                    X = (ptOutLine.X + k * ptOutLine.Y + k * k * ptOnLine.X - k * ptOnLine.Y) / (1 + k*k),
                    Y = (k * ptOutLine.X + k * k * ptOutLine.Y- k * ptOnLine.X + ptOnLine.Y) / (1 + k*k)
                };
            }
            return pt;
        }

        //计算与x和y方向平行的界限刻度值,计算配置文件离原点的x和y间距，默认为角度制
        public static Dictionary<string, List<MarkLine>> CalcMarkLines(Point origin, double rotateAngle, double interval, double hTBDistance, double vTBDistance,double scale, double width, double height)
        {
            // The X set is parallel to rotateAngle and stepped along rotateAngle − 90; the Y set
            // is parallel to rotateAngle − 90 and stepped along rotateAngle. Each set gets its own
            // label offset, hTBDistance or vTBDistance.
            rotateAngle = NormolizeAngle(rotateAngle);
            Dictionary<string, List<MarkLine>> result = new Dictionary<string, List<MarkLine>>();
            double paraAngle = rotateAngle;
            double verticalAngle = paraAngle - 90;
            //x
            List<MarkLine> markLines = CalcParallelMarkLines(origin, paraAngle, verticalAngle,interval, hTBDistance,scale, width, height);
            paraAngle = rotateAngle - 90;
            verticalAngle = rotateAngle;
            //y
            List<MarkLine> markLines2 = CalcParallelMarkLines(origin, paraAngle, verticalAngle, interval, vTBDistance, scale,width, height);
            // Keys are "X" and "Y". A value is null when width or height is 0, because
            // CalcParallelMarkLines returns null then.
            result.Add("X", markLines);
            result.Add("Y", markLines2);
            return result;
        }

        //计算图形绘制的界限情况
        public static Point GetBoundLeftTopPoint(List<Point> points)
        {
            // Takes the smallest x and the smallest y separately, so the result can be a point
            // that is not in the list. A null or empty list gives (0,0).
            if (points != null && points.Count > 0)
            {
                double x = points[0].X, y = points[0].Y;
                for (int i = 1; i < points.Count; i++)
                {
                    if (x > points[i].X)
                        x = points[i].X;
                    if (y > points[i].Y)
                        y = points[i].Y;
                }
                return new Point() { X = x, Y = y };
            }
            return new Point();
        }

        //计算图形边界的矩形
        public static Rect GetBoundRect(List<Point> points)
        {
            // Tracks the min and max of x and y in one pass. A null or empty list gives a
            // zero-sized Rect at (0,0), and a single point gives a zero-sized Rect at that point.
            if (points != null && points.Count > 0)
            {
                double x1 = points[0].X, y1 = points[0].Y, x2 = points[0].X, y2 = points[0].Y;
                for (int i = 1; i < points.Count; i++)
                {
                    if (x1 > points[i].X)
                        x1 = points[i].X;
                    if (y1 > points[i].Y)
                        y1 = points[i].Y;
                    if (x2 < points[i].X)
                        x2 = points[i].X;
                    if (y2 < points[i].Y)
                        y2 = points[i].Y;
                }
                return new Rect() { X = x1, Y = y1, Width = x2 - x1, Height = y2 - y1 };
            }
            return new Rect();
        }

        //计算图形边界的矩形
        public static Rect GetBoundRect(Point[] points)
        {
            // Array form of the same min/max scan, with the same result for null or empty input.
            if (points != null && points.Length != 0)
            {
                double x1 = points[0].X, y1 = points[0].Y, x2 = points[0].X, y2 = points[0].Y;
                for (int i = 1; i < points.Length; i++)
                {
                    if (x1 > points[i].X)
                        x1 = points[i].X;
                    if (y1 > points[i].Y)
                        y1 = points[i].Y;
                    if (x2 < points[i].X)
                        x2 = points[i].X;
                    if (y2 < points[i].Y)
                        y2 = points[i].Y;
                }
                return new Rect() { X = x1, Y = y1, Width = x2 - x1, Height = y2 - y1 };
            }
            return new Rect();
        }

        //获取两个点围成的矩形区域
        public static Rect GetBoundRect(Point p1,Point p2)
        {
            // Orders the two corners on each axis, so the Rect has a non-negative width and height
            // whichever way round the points are given.
            double x1 = p1.X, y1 = p1.Y, x2 = p1.X, y2 = p1.Y;
            if (x1 > p2.X)
                x1 = p2.X;
            if (x2 < p2.X)
                x2 = p2.X;
            if (y1 > p2.Y)
                y1 = p2.Y;
            if (y2 < p2.Y)
                y2 = p2.Y;
            return new Rect() { X = x1, Y = y1, Width = x2 - x1, Height = y2 - y1 };
        }

        //获取两个点围成的矩形区域
        public static Rect GetBoundRect(AidPoint p1, AidPoint p2)
        {
            return GetBoundRect(p1.Point, p2.Point);
        }

        /// <summary>
        /// 直线和圆的交点，根据直线上的两点
        /// </summary>
        /// <param name="lineP1">直线上的点1</param>
        /// <param name="lineP2">直线上的点2</param>
        /// <param name="circleCenter">圆心</param>
        /// <param name="radius">半径</param>
        /// <returns>交叉结果</returns>
        public static List<Point> CalcLineCircleIntersectionPoints(Point lineP1, Point lineP2, Point circleCenter, double radius)
        {
            double lineAngle;
            // Equal x values set the angle to exactly 90, so the overload's exact == 90 test takes
            // its vertical branch. Two identical points define no line and give an empty list.
            if (lineP1.X == lineP2.X)
            {
                if (lineP1.Y == lineP2.Y)
                    return new List<Point>();
                lineAngle = 90;
            }
            else
            {
                lineAngle = Math.Atan2(lineP2.Y - lineP1.Y, lineP2.X - lineP1.X) * 180 / Math.PI;
            }
            return CalcLineCircleIntersectionPoints(lineP1, lineAngle, circleCenter, radius);
        }

        //根据直线上的点和直线角度计算
        public static List<Point> CalcLineCircleIntersectionPoints(Point linePoint, double lineAngle, Point circleCenter, double radius)
        {
            // Returns no points when the centre is farther from the line than radius, and
            // otherwise solves for one tangent point or two crossings.
            List<Point> points = new List<Point>();
            //求出圆心和直线的距离
            double distance = CalcPointToLineDistance(circleCenter, linePoint, lineAngle);
            //如果距离等于半径或者比半径小，则圆与直线有交点  
            if (distance <= radius)
            {
                lineAngle=NormolizeAngle(lineAngle);
                //如果直线是竖着的
                if (lineAngle == 90 || lineAngle == 270)
                {
                    //计算y值                        
                    Point pt = new Point();
                    Point pt2 = new Point();
                    //如果半径刚好等于直线的x值，则圆和直线只有一个交点，否则就是两个交点                        
                    if (radius == Math.Abs(linePoint.X - circleCenter.X))
                    {
                        // The line touches the circle only when it is exactly radius away
                        // horizontally. The square root is then 0, and the single point is at the
                        // centre's y.
                        pt.X = linePoint.X;
                        pt.Y = circleCenter.Y - Math.Sqrt((radius * radius) - ((linePoint.X - circleCenter.X) * (linePoint.X - circleCenter.X)));
                        points.Add(pt);
                    }
                    else
                    {
                        // The crossings are the centre's y plus or minus √(r² − dx²). For a centre
                        // at the origin, radius 5 and line x = 3, they are (3,−4) and (3,4).
                        pt.X = linePoint.X;
                        pt.Y = circleCenter.Y - Math.Sqrt((radius * radius) - ((linePoint.X - circleCenter.X) * (linePoint.X - circleCenter.X)));
                        pt2.X = linePoint.X;
                        pt2.Y = circleCenter.Y + Math.Sqrt((radius * radius) - ((linePoint.X - circleCenter.X) * (linePoint.X - circleCenter.X)));
                        points.Add(pt);
                        points.Add(pt2);
                    }
                }
                else
                {
                    //否则，就是有y=kx+b这个方程                                
                    double k = Math.Tan(lineAngle * Math.PI / 180);//k为斜率
                    // b is the y-intercept of the line through linePoint with slope k.
                    double b = -k * linePoint.X + linePoint.Y;
                    //根据直线方程和圆的方程很容易推出下列一元二次方程的解。
                    double cx = circleCenter.X;
                    double cy = circleCenter.Y;

                    // Substituting y = kx + b into (x − cx)² + (y − cy)² = r² gives (1 + k²)x² +
                    // (2k(b − cy) − 2cx)x + cx² + (b − cy)² − r² = 0. For k = 0, b = 3, a centre
                    // at the origin and r = 5, this gives x = ∓4 at y = 3.
                    double a = 1 + k * k;
                    double bb = 2 * k * (b - cy) - 2 * cx;
                    double c = cx * cx + (b - cy) * (b - cy) - radius * radius;
                    //(-b +- Math.Sqrt(b*b-4ac))/2a           x对应的解
                    double x1 = (-bb - Math.Sqrt((bb * bb) - 4 * a * c)) / (2 * a);
                    double x2 = (-bb + Math.Sqrt((bb * bb) - 4 * a * c)) / (2 * a);
                    //y对应的解        
                    double y1 = k * x1 + b;
                    double y2 = k * x2 + b;
                    //如果刚好是切点
                    if (x1 != x2)
                    {
                        // Two different roots give two points; equal roots (a zero discriminant)
                        // give the tangent point once.
                        points.Add(new Point(x1, y1));
                        points.Add(new Point(x2, y2));
                    }
                    else
                    {
                        points.Add(new Point(x1, y1));
                    }
                }
            }
            return points;
        }

        //根据直线方程和圆求交点
        public static List<Point> CalcLineCircleIntersectionPoints(double a, double b, double c, Point circleCenter, double radius)
        {
            List<Point> points = new List<Point>();
            //求出圆的圆心和直线的距离
            double distance = CalcPointToLineDistance(circleCenter, a, b, c);
            //如果距离等于半径或者比半径小，则圆与直线有交点
            if (distance != double.NaN)
            {
                // When a and b are both 0 the distance is NaN, NaN <= radius is false, and the
                // empty list is returned.
                if (distance <= radius)
                {
                    if (b == 0)//竖直线 x = -c/a，y 不能由直线方程求出
                    {
                        // With b = 0 the line is x = −c/a, and dv is r² − dx². A positive dv gives
                        // two points, zero gives the tangent point, and a negative value gives
                        // none.
                        double xv = -c / a;
                        double dv = radius * radius - (xv - circleCenter.X) * (xv - circleCenter.X);
                        if (dv > 0)
                        {
                            points.Add(new Point() { X = xv, Y = circleCenter.Y - Math.Sqrt(dv) });
                            points.Add(new Point() { X = xv, Y = circleCenter.Y + Math.Sqrt(dv) });
                        }
                        else if (dv == 0)
                        {
                            points.Add(new Point() { X = xv, Y = circleCenter.Y });
                        }
                        return points;
                    }
                    // Comes from eliminating y = −(ax + c)/b and multiplying through by b². The
                    // result is (a² + b²)x² + (2ac + 2ab·cy − 2b²·cx)x + b²cx² + (c + b·cy)² −
                    // b²r² = 0, so q, w and l are its three coefficients and d its discriminant.
                    double q = a * a + b * b;
                    double w = 2 * a * c + 2 * a * b * circleCenter.Y - 2 * b * b * circleCenter.X;
                    double l = (b * b * circleCenter.X * circleCenter.X) + (c * c) + (b * b * circleCenter.Y * circleCenter.Y) + (2 * b * c * circleCenter.Y) - (b * b * radius * radius);
                    double d = w * w - 4 * q * l;
                    if (d > 0)//有两个根
                    {
                        double x1 = (-w - Math.Sqrt(d)) / (2 * q);
                        // y is recovered from the line as -(a x + c) / b; b is not 0 here.
                        double y1 = (-a * x1 / b) - c / b;
                        double x2 = (-w + Math.Sqrt(d)) / (2 * q);
                        double y2 = (-a * x2 / b) - c / b;
                        points.Add(new Point() { X = x1, Y = y1 });
                        points.Add(new Point() { X = x2, Y = y2 });
                    }
                    else if (d == 0)//一个根
                    {
                        double x = -w / (2 * q);
                        double y = (-a * x / b) - c / b;
                        points.Add(new Point() { X = x, Y = y });
                    }
                }
            }
            return points;
        }

        //根据射线上的点和射线角度计算
        public static List<Point> CalcRayCircleIntersectionPoints(Point rayEndPoint, double rayAngle, Point circleCenter, double radius)
        {
            // Intersects the full line and then removes the points behind rayEndPoint. The index
            // advances only when nothing is removed, because RemoveAt shifts the later items down.
            List<Point> points= CalcLineCircleIntersectionPoints(rayEndPoint, rayAngle, circleCenter, radius);
            //判断交点是否在射线方向上
            int i = 0;
            while (i < points.Count)
            {
                if (!IsPointOnPositiveRayDirection(points[i], rayEndPoint, rayAngle))
                {
                    points.RemoveAt(i);
                }
                else
                {
                    i++;
                }
            }
            return points;
        }

        //相交则返回单个或者两个交点，内含则返回单个或者0个交点，相离则返回0个交点
        public static List<Point> CalcTwoCirclesIntersectionPoints(Point circle1Center,double radius1, Point circle2Center, double radius2)
        {
            // The cases are chosen by centre distance: farther than r1 + r2 gives none; exactly r1
            // + r2 gives one outer tangent point; between |r1 − r2| and r1 + r2 gives two
            // crossings; exactly |r1 − r2| gives one inner tangent point; nearer gives none. The
            // tests use exact equality.
            double distance = CalcTwoPointDistance(circle1Center, circle2Center);
            double distanceAdd = radius1 + radius2;
            double distanceDiff = Math.Abs(radius1 - radius2);
            //如果两个圆的圆心距离 大于半径和，则两个圆相离
            if (distance > distanceAdd)
            {
                return new List<Point>();
            }
            else if (distance == distanceAdd)//相切也有一个交点
            {
                // The outer tangent point lies radius1 along the unit vector from circle 1 toward
                // circle 2. Centres (0,0) and (5,0) with radii 2 and 3 give (2,0).
                Vector v = circle2Center - circle1Center;
                v.Normalize();
                return new List<Point>(){circle1Center+v*radius1};
            }
            else if (distance > distanceDiff)//相交有两个交点
            {
                // Subtracting the two circle equations cancels x² and y² and leaves the line k·x +
                // l·y + m = 0 through both crossings, which is then intersected with circle 1.
                // Centres (0,0) and (6,0), both with radius 5, give 12x − 36 = 0, so x = 3 and the
                // points (3,−4) and (3,4).
                double k = 2 * (circle2Center.X - circle1Center.X);
                double l = 2 * (circle2Center.Y - circle1Center.Y);
                double m = (circle1Center.X * circle1Center.X) + (circle1Center.Y * circle1Center.Y) - (circle2Center.X * circle2Center.X) - (circle2Center.Y * circle2Center.Y) - (radius1 * radius1) + (radius2 * radius2);
                return CalcLineCircleIntersectionPoints(k,l,m,circle1Center,radius1);
            }else if (distance == distanceDiff)//圆内相切时
            {
                // The tangency point lies radius1 from circle 1's centre: towards circle 2 when
                // circle 2 is the smaller, away from it when circle 1 is the smaller.
                Vector v = circle2Center - circle1Center;
                v.Normalize();
                return new List<Point>() { circle1Center + v * (radius1 > radius2 ? radius1 : -radius1) };
            }
            else//圆作包含或者不包含操作
            {
                return new List<Point>();
            }
        }

        //判断直线或者线段交点是否时另一条有限线段上的点
        public static bool IsLinePointBetweenTwoLineEndPoints(Point linePoint,Point lineEndPoint1,Point lineEndPoint2)
        {
            // For a zero-length segment both the length and the tolerance are 0, so only a point
            // equal to the endpoints passes.
            double distance = Math.Sqrt((lineEndPoint2.X - lineEndPoint1.X) * (lineEndPoint2.X - lineEndPoint1.X) + (lineEndPoint2.Y - lineEndPoint1.Y) * (lineEndPoint2.Y - lineEndPoint1.Y));
            double distance1 = Math.Sqrt((linePoint.X - lineEndPoint1.X) * (linePoint.X - lineEndPoint1.X) + (linePoint.Y - lineEndPoint1.Y) * (linePoint.Y - lineEndPoint1.Y));
            double distance2 = Math.Sqrt((linePoint.X - lineEndPoint2.X) * (linePoint.X - lineEndPoint2.X) + (linePoint.Y - lineEndPoint2.Y) * (linePoint.Y - lineEndPoint2.Y));
            // A point lies on the segment exactly when its distances to the two ends add up to the
            // segment length; any point off the segment makes the sum larger. The sum may differ
            // by square-root rounding, so up to 1e-10 of the length is allowed.
            if (Math.Abs(distance1 + distance2 - distance) <= 1E-10 * distance)//三角形形成线段
                return true;
            else
                return false;
        }

        //在两个定点之间填数据 依赖于雷达极坐标的内部细分resol
        public static void CalcFieldPointsBetweenTwoDefinedPoints(AidPoint aidPoint1, AidPoint aidPoint2, Point[] fieldAllPoints, int[] fieldAllDistances, double angularResolution, double startAngle)
        {
            // Swapping by Index lets the fill loop run upward from the lower sample index to the
            // higher one.
            if (aidPoint1.Index > aidPoint2.Index)
            {
                AidPoint tmp = aidPoint1;
                aidPoint1 = aidPoint2;
                aidPoint2 = tmp;
            }
            // Both arrays are indexed by sample index and must hold at least aidPoint2.Index + 1
            // entries. Each endpoint's own point and rounded radius are written unchanged.
            fieldAllPoints[aidPoint1.Index] = aidPoint1.Point;
            fieldAllDistances[aidPoint1.Index] = aidPoint1.RadialDistance;
            fieldAllPoints[aidPoint2.Index] = aidPoint2.Point;
            fieldAllDistances[aidPoint2.Index] = aidPoint2.RadialDistance;
            Point pt;
            Point origin = new Point(0, 0);
            double mathAngle = 0;
            int distance = 0;
            // Each intermediate sample gets the point where the line through the origin at its
            // sample angle meets the line through the two defined points. With resolution 1 and
            // start 0, points (10,0) at index 0 and (0,10) at index 90 give (5,5) at index 45,
            // with distance round(7.07) = 7. Equal or adjacent indexes fill nothing.
            for (int i = aidPoint1.Index + 1; i < aidPoint2.Index; i++)
            {
                mathAngle = i * angularResolution + startAngle;
                //计算直线与新数据方向的交点
                pt = CalcTwoLineIntersectionPointByAPPP(mathAngle, origin, aidPoint1.Point, aidPoint2.Point);
                distance = GetRadialDistanceOfPoint(pt);
                fieldAllPoints[i] = pt;
                fieldAllDistances[i] = distance;
            }
        }

        /**
        *@biref 射线与界限矩形四条边求交点，返回射线上的交点到射线端点的最大距离
        *@param point 射线端点
        *@param angle 射线角度
        *@param width 界限矩形宽度
        *@param heitht 界限矩形高度
        *@return 最大距离，无交点时为0
        */
        public static double CalcRayBoundaryIntersectionPointsMaxDistance(System.Windows.Point point, double angle, double width, double heitht)
        {
            // The box again spans [0, width] × [0, height]. The result is the greatest distance
            // from the ray's end to a border point lying on the ray. It stays 0 when none qualify
            // or the size is not positive.
            double result = 0;
            Point lbPoint = new Point() { X = 0, Y = 0 };  //左下角的点
            Point rbPoint = new Point() { X = width, Y = 0 };//右下角
            Point rtPoint = new Point() { X = width, Y = heitht };//右上角点
            Point ltPoint = new Point() { X = 0, Y = heitht };//左上角的点
            if (width <= 0 || heitht <= 0)
                return 0;
            angle = NormolizeAngle(angle);
            // A horizontal ray can meet only the left or right edge at the same y. Each candidate
            // counts only if it lies in the ray's own direction.
            if (angle == 0 || angle == 180)//水平直线,求边界线上的一点
            {
                Point p1 = new Point() { X = 0, Y = point.Y };//左侧点
                if (IsPointOnRay(p1, point, angle))//判断一点是否再射线上
                {
                    double d = CalcTwoPointDistance(p1, point);
                    if (result < d)
                        result = d;
                }
                Point p2 = new Point() { X = width, Y = point.Y };//右侧点
                if (IsPointOnRay(p2, point, angle))//判断一点是否再射线上
                {
                    double d = CalcTwoPointDistance(p2, point);
                    if (result < d)
                        result = d;
                }
            }
            else if (angle == 90 || angle == 270)//竖直直线,求边界线上的一点
            {
                // A vertical ray can meet only the bottom or top edge at the same x, with the same
                // forward-direction check.
                Point p1 = new Point() { X = point.X, Y = 0 };//下侧点
                if (IsPointOnRay(p1, point, angle))//判断一点是否再射线上
                {
                    double d = CalcTwoPointDistance(p1, point);
                    if (result < d)
                        result = d;
                }
                Point p2 = new Point() { X = point.X, Y = heitht };//上侧点
                if (IsPointOnRay(p2, point, angle))//判断一点是否再射线上
                {
                    double d = CalcTwoPointDistance(p2, point);
                    if (result < d)
                        result = d;
                }
            }
            else
            {
                //计算与四条边的交点，如果交点在射线上，则取与端点距离的最大值
                Point pT = CalcTwoLineIntersectionPointByAPPP(angle, point, lbPoint, rbPoint);//计算直线与矩形四条边的交点
                if (pT.X != double.NaN && pT.Y != double.NaN)
                {
                    if (IsPointOnRay(pT, point, angle))//判断一点是否再射线上
                    {
                        double d = CalcTwoPointDistance(pT, point);
                        if (result < d)
                            result = d;
                    }
                }
                // Each edge is intersected as an infinite line, as in
                // CalcLineBoundIntersectionPoints. Points behind the end fail IsPointOnRay and are
                // ignored.
                Point pR = CalcTwoLineIntersectionPointByAPPP(angle, point, rbPoint, rtPoint);
                if (pR.X != double.NaN && pR.Y != double.NaN)
                {
                    if (IsPointOnRay(pR, point, angle))//判断一点是否再射线上
                    {
                        double d = CalcTwoPointDistance(pR, point);
                        if (result < d)
                            result = d;
                    }
                }
                Point pB = CalcTwoLineIntersectionPointByAPPP(angle, point, rtPoint, ltPoint);
                if (pB.X != double.NaN && pB.Y != double.NaN)
                {
                    if (IsPointOnRay(pB, point, angle))//判断一点是否再射线上
                    {
                        double d = CalcTwoPointDistance(pB, point);
                        if (result < d)
                            result = d;
                    }
                }
                Point pL = CalcTwoLineIntersectionPointByAPPP(angle, point, ltPoint, lbPoint);
                if (pL.X != double.NaN && pL.Y != double.NaN)
                {
                    if (IsPointOnRay(pL, point, angle))//判断一点是否再射线上
                    {
                        double d = CalcTwoPointDistance(pL, point);
                        if (result < d)
                            result = d;
                    }
                }
            }
            // For a ray from (50,50) at 45° in a 100 × 100 box, the hits at (0,0) lie behind and
            // (100,100) lies ahead, so the result is about 70.71.
            return result;
        }

        //计算射线上的点
        public static Point CalcPointOnRay(Point rayPoint,double rayAngle,double distance)
        {
            // The point is rayPoint plus distance times the unit vector for rayAngle, so a
            // negative distance goes backward along the ray. For (1,1), 90° and distance 2, the
            // result is about (1,3).
            Vector v0 = new Vector()
            {
                X = Math.Cos((rayAngle * Math.PI) / 180),
                Y = Math.Sin((rayAngle * Math.PI) / 180)
            };
            Vector v2 = v0 * distance;
            Vector rayV = (Vector)rayPoint;
            return (Point)(rayV + v2);
        }

        //从大角度向小角度扫描，扫描的角度分辨率是增加的
        public static bool IsMoveFromBigAngleToSmallAngle(Point startPoint, Point endPoint, double startAnglePar)
        {   
            // Both directions are moved into the window that begins at startAnglePar, so they
            // compare in scan order rather than by raw Atan2 value. With start −135, a start point
            // at 170° and an end point at −170° (which becomes 190) give false.
            double startAngle = Math.Atan2(startPoint.Y, startPoint.X) * 180 / Math.PI;
            startAngle = MathHelper.NormolizeAngle(startAngle, startAnglePar);
            double endAngle = Math.Atan2(endPoint.Y, endPoint.X) * 180 / Math.PI;
            endAngle = MathHelper.NormolizeAngle(endAngle, startAnglePar);
            return startAngle >= endAngle;
        }


        //从大角度向小角度扫描，扫描的角度分辨率是增加的
        public static bool IsMoveFromBigAngleToSmallAngle(AidPoint startPoint, AidPoint endPoint)
        {
            // Compares the stored sample angles directly. Each AidPoint builder here stores
            // startAngle + index × angularResolution, so this matches comparing their indexes.
            return startPoint.Angle >= endPoint.Angle;
        }

        //数据预过滤，将距离突变的近距离点标记为65000
        private static void fml_data_optimize_pre_filter(int[] p_dis, int[] p_ins, int sample_num)
        {
            uint i, j, result;
            int diff = 0, len = 0, last;
            result = 0;
            last = 0;
            for (i = 1; i < sample_num; i++)
            {
                if (result != 0)
                {
                    if (diff <= (p_dis[i] + 50) && (diff + 50) >= p_dis[i] && p_ins[i] <= 3000 && p_ins[i] >= last && (len <= 15))
                    {
                        if (p_ins[i] > (last + 16))
                        {
                            len++;
                            p_dis[i] = 65000;
                            last = p_ins[i];
                        }
                    }
                    else
                    {
                        result = 0;
                        len = 0;
                    }
                }
                else
                {
                    if (p_dis[i] < 1000 && p_dis[i] + 2000 < p_dis[i - 1] && p_ins[i] < 666)
                    {
                        result = 0xAA55AA55;
                        diff = p_dis[i];
                        last = p_ins[i];
                        p_dis[i] = 65000;
                        len = 1;
                    }
                }
            }
            result = 0;
            for (i = 20; i < sample_num; i++)
            {
                if (p_dis[i] < 1000 && p_dis[i] + 2000 < p_dis[i + 1] && p_ins[i] < 666)
                {
                    diff = p_dis[i];
                    last = p_ins[i];
                    p_dis[i] = 65000;
                    for (j = 0; j < 18; j++)
                    {
                        if (!(diff <= (p_dis[i - j] + 50) && (diff + 50) >= p_dis[i - j] && p_ins[i - j] <= 1000 && p_ins[i - j] >= last))
                        {
                            break;
                        }
                        if (p_ins[i - j] > (last + 16))
                        {
                            p_dis[i - j] = 65000;
                            last = p_ins[i - j];
                        }
                    }
                }
            }
        }
    }


}
