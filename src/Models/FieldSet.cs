/*
 * Stores three outlines ("fields") around an origin, each sampled at App.PointCount angular steps,
 * where step i lies at i * App.AngleResolution + App.StartAngle degrees. Each field keeps a sparse
 * defined set and a dense all set derived from it. The defined set holds the vertices that were
 * placed, as a distance plus a point. An entry at the origin or with distance 0 means there is no
 * vertex at that step. Editing methods write the defined arrays and then call UpdateFieldPoints,
 * which joins consecutive vertices with straight chords to fill the all arrays; InsertArc writes
 * both sets itself. Field index 0 and 1 select fields 1 and 2, and every other value selects field
 * 3.
 */
using System;
using CaltaRix.Utility;
using System.Windows;

namespace CaltaRix.Models
{
    /// <summary>
    /// Only index and the six defined arrays are serialized. The six all arrays are marked
    /// NonSerialized, and formatter deserialization runs no constructor, so those arrays come back
    /// null. On a deserialized instance, InitAllFieldPointInfos must run before UpdateFieldPoints,
    /// Clear or GenerateFieldPoints.
    /// </summary>
    [Serializable]
    public class FieldSet
    {
        private int index;

        /// <summary>
        /// Radial distance of the defined vertex at each angular step, with 0 marking a step with
        /// no vertex. Fields 2 and 3 below use the same layout.
        /// </summary>
        private int[] field1DefinedDistances;
        /// <summary>
        /// Dense distances written by UpdateFieldPoints or InsertArc, with 0 at every step that no
        /// chord or arc reaches.
        /// </summary>
        [NonSerialized]
        private int[] field1AllDistances;

        private int[] field2DefinedDistances;
        [NonSerialized]
        private int[] field2AllDistances;

        private int[] field3DefinedDistances;
        [NonSerialized]
        private int[] field3AllDistances;

        /// <summary>
        /// Cartesian coordinates of each defined vertex. UpdateFieldPoints decides whether a step
        /// holds a vertex by comparing this point, not the distance, with the origin.
        /// </summary>
        private System.Windows.Point[] field1DefinedPoints;
        /// <summary>
        /// Dense points that match the all distances index for index.
        /// </summary>
        [NonSerialized]
        private System.Windows.Point[] field1AllPoints;

        private System.Windows.Point[] field2DefinedPoints;
        [NonSerialized]
        private System.Windows.Point[] field2AllPoints;

        private System.Windows.Point[] field3DefinedPoints;
        [NonSerialized]
        private System.Windows.Point[] field3AllPoints;

        public int Index
        {
            get => index;
            set => index = value;
        }

        public int[] Field1DefinedDistances
        {
            get => field1DefinedDistances;
            set => field1DefinedDistances = value;
        }

        public int[] Field1AllDistances
        {
            get => field1AllDistances;
            set => field1AllDistances = value;
        }

        public int[] Field2DefinedDistances
        {
            get => field2DefinedDistances;
            set => field2DefinedDistances = value;
        }

        public int[] Field2AllDistances
        {
            get => field2AllDistances;
            set => field2AllDistances = value;
        }

        public int[] Field3DefinedDistances
        {
            get => field3DefinedDistances;
            set => field3DefinedDistances = value;
        }

        public int[] Field3AllDistances
        {
            get => field3AllDistances;
            set => field3AllDistances = value;
        }

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="indexPar"></param>
        public FieldSet(int indexPar)
        {
            index = indexPar;
            // Every array gets App.PointCount entries, read once at construction. The indexed
            // methods assume all twelve arrays keep that length, and Clear clears exactly
            // App.PointCount entries.
            field1DefinedDistances = new int[App.PointCount];
            field1AllDistances = new int[App.PointCount];
            field2DefinedDistances = new int[App.PointCount];
            field2AllDistances = new int[App.PointCount];
            field3DefinedDistances = new int[App.PointCount];
            field3AllDistances = new int[App.PointCount];
            field1DefinedPoints = new Point[App.PointCount];
            field1AllPoints = new Point[App.PointCount];
            field2DefinedPoints = new Point[App.PointCount];
            field2AllPoints = new Point[App.PointCount];
            field3DefinedPoints = new Point[App.PointCount];
            field3AllPoints = new Point[App.PointCount];
        }

        /// <summary>
        /// 构造函数
        /// </summary>
        public FieldSet()
        {
            // Same allocation as the indexed constructor, with index set to 0.
            index = 0;
            field1DefinedDistances = new int[App.PointCount];
            field1AllDistances = new int[App.PointCount];
            field2DefinedDistances = new int[App.PointCount];
            field2AllDistances = new int[App.PointCount];
            field3DefinedDistances = new int[App.PointCount];
            field3AllDistances = new int[App.PointCount];
            field1DefinedPoints = new Point[App.PointCount];
            field1AllPoints = new Point[App.PointCount];
            field2DefinedPoints = new Point[App.PointCount];
            field2AllPoints = new Point[App.PointCount];
            field3DefinedPoints = new Point[App.PointCount];
            field3AllPoints = new Point[App.PointCount];
        }

        /// <summary>
        /// 初始化数据
        /// </summary>
        public void Initialize()
        {
            // Zeroes every entry of all twelve arrays, measured by each array's own length. The
            // result matches Clear(), but this throws if an all array is still null after
            // deserialization.
            Array.Clear(field1DefinedDistances, 0, field1DefinedDistances.Length);
            Array.Clear(field1AllDistances, 0, field1AllDistances.Length);

            Array.Clear(field2DefinedDistances, 0, field2DefinedDistances.Length);
            Array.Clear(field2AllDistances, 0, field2AllDistances.Length);

            Array.Clear(field3DefinedDistances, 0, field3DefinedDistances.Length);
            Array.Clear(field3AllDistances, 0, field3AllDistances.Length);

            Array.Clear(field1DefinedPoints, 0, field1DefinedPoints.Length);
            Array.Clear(field1AllPoints, 0, field1AllPoints.Length);

            Array.Clear(field2DefinedPoints, 0, field2DefinedPoints.Length);
            Array.Clear(field2AllPoints, 0, field2AllPoints.Length);

            Array.Clear(field3DefinedPoints, 0, field3DefinedPoints.Length);
            Array.Clear(field3AllPoints, 0, field3AllPoints.Length);
        }

        /// <summary>
        /// 重置指定的辅助线点
        /// </summary>
        /// <param name="fieldIndex">区域索引</param>
        /// <param name="pointIndex">指定点索引</param>
        public void ResetDefinedFieldPoint(int fieldIndex, int pointIndex)
        {
            // Clears only the defined vertex at pointIndex, which must lie in 0..App.PointCount-1.
            // The all arrays keep their old chord values until the caller runs UpdateFieldPoints.
            int[] definedDistances = GetFieldDefinedDistances(fieldIndex);
            Point[] definedPoints = GetFieldDefinedPoints(fieldIndex);

            //定义的距离点设置为0
            definedDistances[pointIndex] = 0;

            //点设置为参考坐标系原点
            definedPoints[pointIndex].X = 0.0;
            definedPoints[pointIndex].Y = 0.0;
        }

        /// <summary>
        /// 根据设置索引获取所有定义的距离数据
        /// </summary>
        /// <param name="fieldIndex">区域索引</param>
        /// <returns>定义的距离数据</returns>
        public int[] GetFieldDefinedDistances(int fieldIndex)
        {
            // Any fieldIndex other than 0 or 1, negative values included, falls through to field
            // 3. The stored array itself is returned, so writes to it change this FieldSet.
            if (fieldIndex == 0)
            {
                return Field1DefinedDistances;
            }
            else if (fieldIndex == 1)
            {
                return Field2DefinedDistances;
            }
            else
            {
                return Field3DefinedDistances;
            }
        }

        /// <summary>
        /// 根据设置索引获取所有距离数据
        /// </summary>
        /// <param name="fieldIndex">区域索引</param>
        /// <returns>所有距离数据</returns>
        public int[] GetFieldAllDistances(int fieldIndex)
        {
            // Returns the live all array. After InitAllFieldPointInfos replaces it, a reference
            // obtained earlier no longer tracks this object.
            if (fieldIndex == 0)
            {
                return Field1AllDistances;
            }
            else if (fieldIndex == 1)
            {
                return Field2AllDistances;
            }
            else
            {
                return Field3AllDistances;
            }
        }

        /// <summary>
        /// 根据设置索引获取所有定义的点数据
        /// </summary>
        /// <param name="fieldIndex">区域索引</param>
        /// <returns>定义的点数据</returns>
        public Point[] GetFieldDefinedPoints(int fieldIndex)
        {
            // Reads the backing fields directly; the same selection by fieldIndex applies.
            if (fieldIndex == 0)
            {
                return field1DefinedPoints;
            }
            else if (fieldIndex == 1)
            {
                return field2DefinedPoints;
            }
            else
            {
                return field3DefinedPoints;
            }
        }

        /// <summary>
        /// 根据设置索引获取所有点数据
        /// </summary>
        /// <param name="fieldIndex">区域索引</param>
        /// <returns>所有点数据</returns>
        public Point[] GetFieldAllPoints(int fieldIndex)
        {
            // Returns null on a deserialized instance until InitAllFieldPointInfos reallocates the
            // all arrays.
            if (fieldIndex == 0)
            {
                return field1AllPoints;
            }
            else if (fieldIndex == 1)
            {
                return field2AllPoints;
            }
            else
            {
                return field3AllPoints;
            }
        }

        /// <summary>
        /// 插入一个点
        /// </summary>
        /// <param name="fieldIndex">区域索引</param>
        /// <param name="aidPoint">单个点数据</param>
        public void InsertPoint(int fieldIndex, AidPoint aidPoint)
        {
            // Stores the vertex at aidPoint.Index, replacing any vertex already at that step, then
            // rebuilds the field so chords to its neighbours are redrawn. The defined distance is
            // taken from aidPoint as given, while UpdateFieldPoints recomputes the all distance
            // from the point.
            if (fieldIndex == 0)
            {
                Field1DefinedDistances[aidPoint.Index] = aidPoint.RadialDistance;
                field1DefinedPoints[aidPoint.Index] = aidPoint.Point;
            }
            else if (fieldIndex == 1)
            {
                Field2DefinedDistances[aidPoint.Index] = aidPoint.RadialDistance;
                field2DefinedPoints[aidPoint.Index] = aidPoint.Point;
            }
            else
            {
                Field3DefinedDistances[aidPoint.Index] = aidPoint.RadialDistance;
                field3DefinedPoints[aidPoint.Index] = aidPoint.Point;
            }
            UpdateFieldPoints(fieldIndex);
        }

        /// <summary>
        /// 插入一个点
        /// </summary>
        /// <param name="fieldIndex">区域索引</param>
        /// <param name="index">点在所有点中的索引</param>
        /// <param name="x">x坐标</param>
        /// <param name="y">y坐标</param>
        /// <param name="radialDistance">半径</param>
        public void InsertPoint(int fieldIndex, int index, double x, double y, int radialDistance)
        {
            // Works like the AidPoint overload, but the point is built from x and y. Passing (0,
            // 0) leaves the step without a vertex even when radialDistance is nonzero, because
            // UpdateFieldPoints tests the point.
            if (fieldIndex == 0)
            {
                Field1DefinedDistances[index] = radialDistance;
                field1DefinedPoints[index] = new Point(x, y);
            }
            else if (fieldIndex == 1)
            {
                Field2DefinedDistances[index] = radialDistance;
                field2DefinedPoints[index] = new Point(x, y);
            }
            else
            {
                Field3DefinedDistances[index] = radialDistance;
                field3DefinedPoints[index] = new Point(x, y);
            }
            UpdateFieldPoints(fieldIndex);
        }

        /// <summary>
        /// 插入一条线
        /// </summary>
        /// <param name="fieldIndex">区域索引</param>
        /// <param name="startAidPoint">线段起点</param>
        /// <param name="endAidPoint">线段终点</param>
        public void InsertLine(int fieldIndex, AidPoint startAidPoint, AidPoint endAidPoint)
        {
            //半圆内的连线才有效
            if (Math.Abs(endAidPoint.Index - startAidPoint.Index) < (int)(180.0 / App.AngleResolution))
            {
                // The enclosing test requires the two vertices to be fewer than 180 /
                // App.AngleResolution steps apart, and otherwise the method does nothing. For
                // example, a resolution of 0.5 gives a limit of 360, so indices 10 and 100 (gap
                // 90) pass.
                int[] definedDistances = GetFieldDefinedDistances(fieldIndex);
                Point[] definedPoints = GetFieldDefinedPoints(fieldIndex);

                //中间设置为0
                if (startAidPoint.Index < endAidPoint.Index)
                {
                    // Removes every defined vertex strictly between the two ends, so the rebuild
                    // joins the ends with one chord. The ends themselves are neither written nor
                    // checked here. For start 10 and end 14, steps 11, 12 and 13 are cleared.
                    for (int i = startAidPoint.Index + 1; i < endAidPoint.Index; i++)
                    {
                        definedDistances[i] = 0;
                        definedPoints[i] = new Point(0, 0);
                    }
                }
                else
                {
                    // Performs the same clearing when the ends arrive in descending order.
                    for (int i = endAidPoint.Index + 1; i < startAidPoint.Index; i++)
                    {
                        definedDistances[i] = 0;
                        definedPoints[i] = new Point(0, 0);
                    }
                }
                // The rebuild runs only inside the half-circle test, so a line that fails the test
                // changes nothing.
                UpdateFieldPoints(fieldIndex);
            }
        }

        /// <summary>
        /// 插入一个弧线
        /// </summary>
        /// <param name="fieldIndex">区域索引</param>
        /// <param name="startAidPoint">辅助起点</param>
        /// <param name="endAidPoint">辅助终点</param>
        public void InsertArc(int fieldIndex, AidPoint startAidPoint, AidPoint endAidPoint)
        {
            // Writes both the defined and the all arrays directly and does not call
            // UpdateFieldPoints. Every step in the range becomes a defined vertex at the same
            // radius.
            int[] definedDistances = GetFieldDefinedDistances(fieldIndex);
            Point[] definedPoints = GetFieldDefinedPoints(fieldIndex);

            int[] allDistances = GetFieldAllDistances(fieldIndex);
            Point[] allPoints = GetFieldAllPoints(fieldIndex);

            double angle;
            // The arc uses only the end point's radius; the start point's radius is not read.
            int r = endAidPoint.RadialDistance;
            // Point is a struct, so reusing newPoint and assigning it into the arrays stores a
            // separate copy each time.
            Point newPoint = new Point();

            //条件1：往逆时针方向，直接设置为终点
            if (startAidPoint.Index < endAidPoint.Index)
            {
                // The ascending case fills start..end inclusive; for example, start 5 and end 8
                // set steps 5, 6, 7 and 8.
                for (int i = startAidPoint.Index; i <= endAidPoint.Index; i++)
                {
                    // Converts step i to degrees, then to radians for Math.Cos and Math.Sin, which
                    // gives the point at radius r on that ray.
                    angle = i * App.AngleResolution + App.StartAngle;
                    newPoint.X = r * Math.Cos(angle * Math.PI / 180.0);
                    newPoint.Y = r * Math.Sin(angle * Math.PI / 180.0);

                    definedDistances[i] = r;
                    definedPoints[i] = newPoint;

                    allDistances[i] = r;
                    allPoints[i] = newPoint;
                }
            }
            //条件2：往顺时针方向(分为两步设置)，由顺时针方向到逆时针方向最后到终点
            else
            {
                // Otherwise the arc wraps past the last step: this loop covers 0..end inclusive
                // and the next covers start..App.PointCount-1. With App.PointCount 10, start 8 and
                // end 2, that sets steps 0, 1, 2, 8 and 9. When start equals end, the two loops
                // together cover every step.
                for (int i = 0; i <= endAidPoint.Index; i++)
                {
                    angle = i * App.AngleResolution + App.StartAngle;
                    newPoint.X = r * Math.Cos(angle * Math.PI / 180.0);
                    newPoint.Y = r * Math.Sin(angle * Math.PI / 180.0);

                    definedDistances[i] = r;
                    definedPoints[i] = newPoint;

                    allDistances[i] = r;
                    allPoints[i] = newPoint;
                }

                for (int i = startAidPoint.Index; i < App.PointCount; i++)
                {
                    angle = i * App.AngleResolution + App.StartAngle;
                    newPoint.X = r * Math.Cos(angle * Math.PI / 180.0);
                    newPoint.Y = r * Math.Sin(angle * Math.PI / 180.0);

                    definedDistances[i] = r;
                    definedPoints[i] = newPoint;

                    allDistances[i] = r;
                    allPoints[i] = newPoint;
                }
            }
        }

        /// <summary>
        /// 插入一个矩形
        /// </summary>
        /// <param name="fieldIndex">区域索引</param>
        /// <param name="leftWidth">左边宽度</param>
        /// <param name="rightWidth">右边宽度</param>
        /// <param name="height">高度</param>
        public void InsertRect(int fieldIndex, double leftWidth, double rightWidth, double height)
        {
            // Turns the four rectangle corners into angular steps with
            // MathHelper.PhysicPointToAidPoint. The rectangle spans x from -leftWidth to
            // rightWidth and y from 0 to height.
            AidPoint topRightPoint = MathHelper.PhysicPointToAidPoint(new Point(rightWidth, 0), App.AngleResolution, App.StartAngle);
            AidPoint bottomRightPoint = MathHelper.PhysicPointToAidPoint(new Point(rightWidth, height), App.AngleResolution, App.StartAngle);
            AidPoint bottomLeftPoint = MathHelper.PhysicPointToAidPoint(new Point(-leftWidth, height), App.AngleResolution, App.StartAngle);
            AidPoint topLeftPoint = MathHelper.PhysicPointToAidPoint(new Point(-leftWidth, 0), App.AngleResolution, App.StartAngle);

            // The whole field, defined and all arrays alike, is emptied first, so the rectangle
            // replaces any earlier outline instead of adding to it.
            Clear(fieldIndex);

            int[] definedDistances = GetFieldDefinedDistances(fieldIndex);
            Point[] definedPoints = GetFieldDefinedPoints(fieldIndex);

            //插入四个辅助点
            definedDistances[topRightPoint.Index] = topRightPoint.RadialDistance;
            // If two corners fall on the same step, the later write in this sequence wins, which
            // leaves fewer than four vertices.
            definedPoints[topRightPoint.Index] = topRightPoint.Point;

            definedDistances[bottomRightPoint.Index] = bottomRightPoint.RadialDistance;
            definedPoints[bottomRightPoint.Index] = bottomRightPoint.Point;

            definedDistances[bottomLeftPoint.Index] = bottomLeftPoint.RadialDistance;
            definedPoints[bottomLeftPoint.Index] = bottomLeftPoint.Point;

            definedDistances[topLeftPoint.Index] = topLeftPoint.RadialDistance;
            definedPoints[topLeftPoint.Index] = topLeftPoint.Point;

            // The rebuild joins the corners with chords, so each pair of neighbouring corners
            // fewer than a half circle apart is connected by a straight side.
            UpdateFieldPoints(fieldIndex);
        }

        /// <summary>
        /// 更新所有区域的点
        /// </summary>
        public void UpdateFieldPoints()
        {
            // Rebuilds the three fields in turn.
            UpdateFieldPoints(0);
            UpdateFieldPoints(1);
            UpdateFieldPoints(2);
        }

        /// <summary>
        /// 更新指定区域的点
        /// </summary>
        /// <param name="fieldIndex">区域索引</param>
        public void UpdateFieldPoints(int fieldIndex)
        {
            // Rebuilds one field's all arrays from its defined points in a single ascending pass.
            // The defined distance array is not read; each all distance is recomputed from its
            // point by MathHelper.GetRadialDistanceOfPoint.
            Point[] definedPoints = GetFieldDefinedPoints(fieldIndex);
            int[] allDistances = GetFieldAllDistances(fieldIndex);
            Point[] allPoints = GetFieldAllPoints(fieldIndex);

            AidPoint startAidPoint = new AidPoint();
            AidPoint endAidPoint = new AidPoint();
            Point zeroPoint = new Point(0, 0);
            Point chordPoint;
            // Ray origin passed to the intersection helper. Each filled step takes the point the
            // helper returns for that step's angle and the chord between the two vertices.
            Point originPoint = new Point(0, 0);
            double angle;
            int radialDistance;

            //先用已有点计算点列
            for (int i = 0; i < App.PointCount; i++)
            {
                //1、填充已有点
                if (definedPoints[i] != zeroPoint)
                {
                    // A start whose Point still equals the origin counts as unset. The first
                    // vertex found therefore becomes the start, and no chord is drawn before it.
                    if (startAidPoint.Point == zeroPoint)
                    {
                        startAidPoint.Point = definedPoints[i];
                        startAidPoint.Index = i;
                        startAidPoint.Angle = i * App.AngleResolution + App.StartAngle;
                        startAidPoint.RadialDistance = MathHelper.GetRadialDistanceOfPoint(definedPoints[i]);

                        allDistances[i] = startAidPoint.RadialDistance;
                        allPoints[i] = startAidPoint.Point;
                    }
                    else
                    {
                        // Each later vertex becomes an end, and after its chord is filled it
                        // becomes the next start, so vertices are joined pairwise in index order.
                        // No chord runs from the last vertex back to the first across the wrap.
                        endAidPoint.Point = definedPoints[i];
                        endAidPoint.Index = i;
                        endAidPoint.Angle = i * App.AngleResolution + App.StartAngle;
                        endAidPoint.RadialDistance = MathHelper.GetRadialDistanceOfPoint(definedPoints[i]);

                        allDistances[i] = endAidPoint.RadialDistance;
                        allPoints[i] = endAidPoint.Point;

                        //2、角度比较小，简单填充位置中间点
                        if (endAidPoint.Index - startAidPoint.Index < (int)(180.0 / App.AngleResolution))
                        {
                            // Gaps of 180 / App.AngleResolution steps or more are left unfilled.
                            // The steps between the two vertices were already zeroed by the else
                            // branch earlier in this pass and are overwritten here; for vertices
                            // at 3 and 7, steps 4, 5 and 6 receive chord points.
                            for (int j = startAidPoint.Index + 1; j < endAidPoint.Index; j++)
                            {
                                angle = j * App.AngleResolution + App.StartAngle;

                                //2.a 通过两直线交点计算填充位置中间点
                                chordPoint = MathHelper.CalcTwoLineIntersectionPointByAPPP(angle, originPoint, startAidPoint.Point, endAidPoint.Point);

                                radialDistance = MathHelper.GetRadialDistanceOfPoint(chordPoint);

                                allDistances[j] = radialDistance;
                                allPoints[j] = chordPoint;
                            }
                        }
                        startAidPoint.Copy(endAidPoint);    //点对象的点与ALl数据的索引、半径及坐标需要统一，否则会怪异问题
                    }
                }
                else
                {
                    // Steps without a vertex are reset to zero so stale values from an earlier
                    // layout disappear. Any chord spanning such a step overwrites it later in the
                    // pass.
                    allDistances[i] = 0;
                    allPoints[i] = new Point(0, 0);
                }
            }
        }

        /// <summary>
        /// 计算所有点的边框坐标
        /// </summary>
        public Rect CalcBoundary()
        {
            // Returns the bounding box of the defined points of all three fields. The all arrays
            // are not read.
            Rect size = new Rect();
            double MinX = 0;
            double MaxX = 0;
            double MinY = 0;
            double MaxY = 0;

            for (int i = 0; i < 3; i++)
            {
                Point[] definedPoints = GetFieldDefinedPoints(i);

                // Seeds the extremes from field 1, step 0, before scanning. Empty steps hold (0,
                // 0) and are scanned like any other, so the origin falls inside the box whenever
                // some step is empty.
                if (i == 0)
                {
                    MinX = definedPoints[0].X;
                    MaxX = definedPoints[0].X;
                    MinY = definedPoints[0].Y;
                    MaxY = definedPoints[0].Y;
                }

                for (int j = 0; j < App.PointCount; j++)
                {
                    if (MinX > definedPoints[j].X)
                    {
                        MinX = definedPoints[j].X;
                    }
                    if (MaxX < definedPoints[j].X)
                    {
                        MaxX = definedPoints[j].X;
                    }
                    if (MinY > definedPoints[j].Y)
                    {
                        MinY = definedPoints[j].Y;
                    }
                    if (MaxY < definedPoints[j].Y)
                    {
                        MaxY = definedPoints[j].Y;
                    }
                }
            }

            // Width and height cannot be negative, because each maximum starts equal to its
            // minimum and only grows.
            size.X = MinX;
            size.Y = MinY;
            size.Width = MaxX - MinX;
            size.Height = MaxY - MinY;

            return size;
        }

        /// <summary>
        /// 根据距离生成点
        /// </summary>
        public void GenerateFieldPoints()
        {
            // Runs the per-field conversion for the three fields.
            GenerateFieldPoints(0);
            GenerateFieldPoints(1);
            GenerateFieldPoints(2);
        }

        /// <summary>
        /// 生成指定区域的点
        /// </summary>
        /// <param name="fieldIndex">区域索引</param>
        public void GenerateFieldPoints(int fieldIndex)
        {
            // Rebuilds both point arrays from the distance arrays, the reverse direction of
            // UpdateFieldPoints. A distance of 0 yields the origin, which UpdateFieldPoints then
            // treats as no vertex. The all arrays must not be null.
            int[] definedDistances = GetFieldDefinedDistances(fieldIndex);
            int[] allDistances = GetFieldAllDistances(fieldIndex);
            Point[] definedPoints = GetFieldDefinedPoints(fieldIndex);
            Point[] allPoints = GetFieldAllPoints(fieldIndex);
            double distance = 0;
            double angle = 0;

            for (int i = 0; i < App.PointCount; i++)
            {
                // Gives the angle in radians. For example, App.StartAngle -45, resolution 0.5 and
                // i 90 give 0 degrees, so distance 1000 becomes (1000, 0).
                angle = (i * App.AngleResolution + App.StartAngle) * Math.PI / 180.0;

                distance = definedDistances[i];
                definedPoints[i] = new Point { X = distance * Math.Cos(angle), Y = distance * Math.Sin(angle) };

                distance = allDistances[i];
                allPoints[i] = new Point { X = distance * Math.Cos(angle), Y = distance * Math.Sin(angle) };
            }
        }

        /// <summary>
        /// 清空所有区域的数据
        /// </summary>
        public void Clear()
        {
            Clear(0);
            Clear(1);
            Clear(2);
        }

        /// <summary>
        /// 清空特定区域的数据
        /// </summary>
        /// <param name="fieldIndex">区域索引</param>
        public void Clear(int fieldIndex)
        {
            // Empties the defined and all arrays of one field. It clears exactly App.PointCount
            // entries, so it relies on each array having that length, and it throws on a null all
            // array.
            int[] definedDistances = GetFieldDefinedDistances(fieldIndex);
            int[] allDistances = GetFieldAllDistances(fieldIndex);
            Point[] definedPoints = GetFieldDefinedPoints(fieldIndex);
            Point[] allPoints = GetFieldAllPoints(fieldIndex);

            Array.Clear(definedDistances, 0, App.PointCount);
            Array.Clear(allDistances, 0, App.PointCount);
            Array.Clear(definedPoints, 0, App.PointCount);
            Array.Clear(allPoints, 0, App.PointCount);
        }

        /// <summary>
        /// 复原某一步状态的数据
        /// </summary>
        /// <param name="fieldIndex">区域索引</param>
        /// <param name="fieldStep">步骤状态数据集合</param>
        public void RestoreTo(int fieldIndex, FieldStep fieldStep)
        {
            int[] definedDistances = GetFieldDefinedDistances(fieldIndex);
            Point[] definedPoints = GetFieldDefinedPoints(fieldIndex);

            //因为操作时会删除此设备数据，需要特殊处理，没有存储相应的步骤时需要清空数据
            if (fieldStep == null)
            {
                Array.Clear(definedDistances, 0, definedDistances.Length);
                Array.Clear(definedPoints, 0, definedPoints.Length);
            }
            else
            {
                // Copies as many entries as this field's arrays hold, so the step's arrays must be
                // at least that long. Only defined data is restored; the all arrays are rebuilt
                // below.
                Array.Copy(fieldStep.DefinedDistances, definedDistances, definedDistances.Length);
                Array.Copy(fieldStep.DefinedPoints, definedPoints, definedPoints.Length);
            }

            UpdateFieldPoints(fieldIndex);
        }

        /// <summary>
        /// 从其他备份中复制数据
        /// </summary>
        /// <param name="other">其他备份</param>
        public void Copy(FieldSet other)
        {
            // Copies index and every non-null array of other into this object's existing arrays,
            // so the arrays keep their identity. A null array in other leaves the matching data
            // here unchanged, and other's arrays must be at least as long as these.
            index = other.index;

            if (other.field1DefinedDistances != null)
            {
                System.Array.Copy(other.field1DefinedDistances, field1DefinedDistances, field1DefinedDistances.Length);
            }
            if (other.field1AllDistances != null)
            {
                System.Array.Copy(other.field1AllDistances, field1AllDistances, field1AllDistances.Length);
            }
            if (other.field1DefinedPoints != null)
            {
                System.Array.Copy(other.field1DefinedPoints, field1DefinedPoints, field1DefinedPoints.Length);
            }
            if (other.field1AllPoints != null)
            {
                System.Array.Copy(other.field1AllPoints, field1AllPoints, field1AllPoints.Length);
            }

            if (other.field2DefinedDistances != null)
            {
                System.Array.Copy(other.field2DefinedDistances, field2DefinedDistances, field2DefinedDistances.Length);
            }
            if (other.field2AllDistances != null)
            {
                System.Array.Copy(other.field2AllDistances, field2AllDistances, field2AllDistances.Length);
            }
            if (other.field2DefinedPoints != null)
            {
                System.Array.Copy(other.field2DefinedPoints, field2DefinedPoints, field2DefinedPoints.Length);
            }
            if (other.field2AllPoints != null)
            {
                System.Array.Copy(other.field2AllPoints, field2AllPoints, field2AllPoints.Length);
            }

            if (other.field3DefinedDistances != null)
            {
                System.Array.Copy(other.field3DefinedDistances, field3DefinedDistances, field3DefinedDistances.Length);
            }
            if (other.field3AllDistances != null)
            {
                System.Array.Copy(other.field3AllDistances, field3AllDistances, field3AllDistances.Length);
            }
            if (other.field3DefinedPoints != null)
            {
                System.Array.Copy(other.field3DefinedPoints, field3DefinedPoints, field3DefinedPoints.Length);
            }
            if (other.field3AllPoints != null)
            {
                System.Array.Copy(other.field3AllPoints, field3AllPoints, field3AllPoints.Length);
            }

            // The copied all arrays are then rebuilt from the copied defined points, so they
            // reflect the defined data even if the two sets in other were out of step.
            UpdateFieldPoints();
        }

        /// <summary>
        /// 初始化所有区域的点
        /// </summary>
        public void InitAllFieldPointInfos()
        {
            InitAllFieldPointInfos(0);
            InitAllFieldPointInfos(1);
            InitAllFieldPointInfos(2);
        }

        /// <summary>
        /// 初始化指定区域的点
        /// </summary>
        /// <param name="fieldIndex">区域索引</param>
        public void InitAllFieldPointInfos(int fieldIndex)
        {
            // Replaces the field's all arrays with new zeroed arrays of App.PointCount entries,
            // which restores them after deserialization. References returned earlier by
            // GetFieldAllDistances or GetFieldAllPoints keep pointing at the old arrays.
            if (fieldIndex == 0)
            {
                field1AllDistances = new int[App.PointCount];
                field1AllPoints = new Point[App.PointCount];
            }
            else if (fieldIndex == 1)
            {
                field2AllDistances = new int[App.PointCount];
                field2AllPoints = new Point[App.PointCount];
            }
            else
            {
                field3AllDistances = new int[App.PointCount];
                field3AllPoints = new Point[App.PointCount];
            }
        }

        /// <summary>
        /// 复制定义的点
        /// </summary>
        /// <param name="other"></param>
        public void CopyDefinedPoints(FieldSet other)
        {
            // Copies only the defined arrays: index is kept and the all arrays are not rebuilt.
            // UpdateFieldPoints must run before the all data matches the copied vertices.
            if (other.field1DefinedDistances != null)
            {
                System.Array.Copy(other.field1DefinedDistances, field1DefinedDistances, field1DefinedDistances.Length);
            }

            if (other.field1DefinedPoints != null)
            {
                System.Array.Copy(other.field1DefinedPoints, field1DefinedPoints, field1DefinedPoints.Length);
            }

            if (other.field2DefinedDistances != null)
            {
                System.Array.Copy(other.field2DefinedDistances, field2DefinedDistances, field2DefinedDistances.Length);
            }

            if (other.field2DefinedPoints != null)
            {
                System.Array.Copy(other.field2DefinedPoints, field2DefinedPoints, field2DefinedPoints.Length);
            }

            if (other.field3DefinedDistances != null)
            {
                System.Array.Copy(other.field3DefinedDistances, field3DefinedDistances, field3DefinedDistances.Length);
            }

            if (other.field3DefinedPoints != null)
            {
                System.Array.Copy(other.field3DefinedPoints, field3DefinedPoints, field3DefinedPoints.Length);
            }
        }
    }
}
