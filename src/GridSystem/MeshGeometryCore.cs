/*
 * Wraps a native grid handle that CornerPointGrid creates and one of the Construct methods fills,
 * and forwards queries (borders, normals, surfaces, cell centres, index conversion) to the native
 * library, copying each returned array into managed memory. TakeoverFromCppCore pulls the grid's
 * counts and connectivity arrays into the properties, which keep each array in an IdentityArray
 * that registers with CachingSystem when created. BestowToCppCore hands those arrays back pinned
 * and then clears the managed copies. Every wrapper reads _grid, so CornerPointGrid must run
 * first, and DeleteCppGrid or Dispose frees the native grid.
 */
using BRABEREN.Core;
using BRABEREN.Management;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace BRABEREN.GridSystem
{
    [Serializable]
    public class MeshGeometryCore : IDisposable
    {
        /// <summary>
        /// _grid stays at IntPtr.Zero here, so this instance has no native grid until
        /// CornerPointGrid is called.
        /// </summary>
        public MeshGeometryCore()
        {
        }

        #region dll
        /// <summary>
        /// Guards Dispose; DeleteCppGrid clears the handle, so the native grid is deleted at most
        /// once either way.
        /// </summary>
        private bool disposed;

        //delete array
        [DllImport("BRABEREN.GRID.INVK.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern void DeleteArray(IntPtr ptr, uint Type);

        //taking over
        [DllImport("BRABEREN.GRID.INVK.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern BraberenGeneralizedGridDataMembers Takeover(IntPtr _grid);

        //bestow
        [DllImport("BRABEREN.GRID.INVK.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern void Bestow(IntPtr _grid, BraberenGeneralizedGridDataMembers core);

        //from Eclipse
        [DllImport("BRABEREN.GRID.INVK.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern IntPtr CreatEmptyCornerPointGrid(uint Nx, uint Ny, uint Nz);

        //from Eclipse
        [DllImport("BRABEREN.GRID.INVK.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern int ConstructFromEclipsePillarFormat(IntPtr _grid, double[] coord, double[] zcorn);

        //from PBRS data
        [DllImport("BRABEREN.GRID.INVK.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern int ConstructFromPbrsFormat(IntPtr _grid, int[] isValid, double[] nodeCoordinates, uint[] focusdCell2NodeIndex);

        //objectd export
        [DllImport("BRABEREN.GRID.INVK.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern BraberenGridArray ReverseBuildCoord(IntPtr _grid);
        /// <summary>
        /// ReverseBuildCoord and this ReverseBuildZcorn return array descriptors that
        /// ReverseBuildEclipsePillarFormat copies and, when marked, frees.
        /// </summary>
        [DllImport("BRABEREN.GRID.INVK.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern BraberenGridArray ReverseBuildZcorn(IntPtr _grid);

        /// <summary>
        /// Only DeleteCppGrid calls this, and it clears the handle right after.
        /// </summary>
        [DllImport("BRABEREN.GRID.INVK.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern void DeleteGrid(IntPtr ptr);

        [DllImport("BRABEREN.GRID.INVK.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern uint FocusdCellsCount(IntPtr ptr);

        [DllImport("BRABEREN.GRID.INVK.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern BraberenGridHalfBordersGeometry GetHalfBordersGeometry(IntPtr _grid, uint Count, uint[] HalfBorderId);

        [DllImport("BRABEREN.GRID.INVK.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern BraberenGridArray GetHalfBordersNormal(IntPtr _grid, uint Count, uint[] HalfBorderId);

        [DllImport("BRABEREN.GRID.INVK.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern BraberenGridOuterSurfaceGeometry GetPolygenFromTop(IntPtr _grid, int[] IsAct);

        [DllImport("BRABEREN.GRID.INVK.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern BraberenGridOuterSurfaceGeometry GetExternalPolygen(IntPtr _grid, int[] IsAct, int UseExactMethod);

        [DllImport("BRABEREN.GRID.INVK.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern BraberenGridOuterSurfaceGeometry GetProfileWithDirection(IntPtr _grid, uint stepInDirection, uint direction, int[] IsAct);

        [DllImport("BRABEREN.GRID.INVK.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern int IsDenseGrid(IntPtr _grid);

        [DllImport("BRABEREN.GRID.INVK.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern uint FocusdIndex2GlobalIndex(IntPtr _grid, uint focusdId);

        [DllImport("BRABEREN.GRID.INVK.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern uint GlobalIndex2FocusdIndex(IntPtr _grid, uint globalId);

        /// <summary>
        /// Returns a count rather than an array; the managed wrapper copies that many leading
        /// entries of the array it passed in.
        /// </summary>
        [DllImport("BRABEREN.GRID.INVK.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern uint GlobalIndexArray2FocusdIndex(IntPtr _grid, uint[] intermediateIndexArray, uint cellCount);

        [DllImport("BRABEREN.GRID.INVK.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern void SparseGridCompression(IntPtr _grid, uint cellnumber, int[] IsValid);

        [DllImport("BRABEREN.GRID.INVK.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern void OriginalExternalOverwrite(IntPtr _grid, uint BorderFoundCount, uint[] ExternalBorder);

        /// <summary>
        /// The wrapper treats a nonzero result as true and reads the centre back through the three
        /// ref doubles.
        /// </summary>
        [DllImport("BRABEREN.GRID.INVK.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern int GetCornerPointGridCellCenter(IntPtr _grid, uint i, uint j, uint k, ref double x, ref double y, ref double z);

        /// <summary>
        /// GetCellCenters passes the id array's own length as the count.
        /// </summary>
        [DllImport("BRABEREN.GRID.INVK.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern BraberenGridArray GetCenters(IntPtr _grid, uint number, uint[] array);
        #endregion dll

        /// <summary>
        /// Replaces _grid without deleting a native grid held before, so call DeleteCppGrid first
        /// to free an earlier one when rebuilding.
        /// </summary>
        public void CornerPointGrid(uint Nx, uint Ny, uint Nz)
        {
            _grid = CreatEmptyCornerPointGrid(Nx, Ny, Nz);
        }

        /// <summary>
        /// Fills the grid created by CornerPointGrid from the coord and zcorn arrays; returns true
        /// when the native call returns nonzero.
        /// </summary>
        public bool ConstructFromEclipsePillarFormat(double[] coord, double[] zcorn)
        {
            return (ConstructFromEclipsePillarFormat(_grid, coord, zcorn) != 0);
        }

        /// <summary>
        /// Same success rule as ConstructFromEclipsePillarFormat: true when the native call returns
        /// nonzero.
        /// </summary>
        public bool ConstructFromPbrsFormat(int[] isValid, double[] nodeCoordinates, uint[] focusdCell2NodeIndex)
        {
            return (ConstructFromPbrsFormat(_grid, isValid, nodeCoordinates, focusdCell2NodeIndex) != 0);
        }

        /// <summary>
        /// Reads coord and zcorn back from the native grid; either comes back null when its native
        /// array has no elements.
        /// </summary>
        public void ReverseBuildEclipsePillarFormat(out double[] coord, out double[] zcorn)
        {
            var CoordInfo = ReverseBuildCoord(_grid);
            coord = DoubleArrayConvert(CoordInfo);

            var ZcornInfo = ReverseBuildZcorn(_grid);
            zcorn = DoubleArrayConvert(ZcornInfo);
        }

        /// <summary>
        /// Surface receives half-border ids and CellIndex the matching incident cells; each is null
        /// when the native side returns an empty array.
        /// </summary>
        public void GetPolygenFromTop(int[] IsAct, out uint[] Surface, out uint[] CellIndex)
        {
            var geometry = GetPolygenFromTop(_grid, IsAct);
            Surface = UintArrayConvert(geometry.HalfBorders);
            CellIndex = UintArrayConvert(geometry.IncidentCells);
        }

        /// <summary>
        /// Same output shape as GetPolygenFromTop; StepInDirection and Direction are passed
        /// straight to the native call.
        /// </summary>
        public void GetProfileInDirection(uint StepInDirection, uint Direction, int[] IsAct, out uint[] Surface, out uint[] CellIndex)
        {
            var geometry = GetProfileWithDirection(_grid, StepInDirection, Direction, IsAct);
            Surface = UintArrayConvert(geometry.HalfBorders);
            CellIndex = UintArrayConvert(geometry.IncidentCells);
        }

        public void GetExternalBorder(int[] IsAct, out uint[] Surface, out uint[] CellIndex)
        {
            // Dense grids pass 1 as the exact-method flag, others 0; the density check is a
            // separate native call made on each invocation.
            var useExactMethod = IsDenseGrid() ? 1 : 0;
            var geometry = GetExternalPolygen(_grid, IsAct, useExactMethod);
            Surface = UintArrayConvert(geometry.HalfBorders);
            CellIndex = UintArrayConvert(geometry.IncidentCells);
        }

        /// <summary>
        /// The id array's length is sent as the count. Every output is a managed copy, and any of
        /// them is null when its native array is empty.
        /// </summary>
        public void GetBorderPolygons(uint[] HalfBorderId, out uint[] PolygonStartPos, out int[] EdgeDirection, out double[] VertexX, out double[] VertexY, out double[] VertexZ)
        {
            var GeometryInfo = GetHalfBordersGeometry(_grid, (uint)HalfBorderId.Length, HalfBorderId);

            VertexX = DoubleArrayConvert(GeometryInfo.VertexX);
            VertexY = DoubleArrayConvert(GeometryInfo.VertexY);
            VertexZ = DoubleArrayConvert(GeometryInfo.VertexZ);

            PolygonStartPos = UintArrayConvert(GeometryInfo.PolygonStartPos);
            EdgeDirection = IntArrayConvert(GeometryInfo.EdgeDirection);
        }

        /// <summary>
        /// Returns null when the native side returns no normals.
        /// </summary>
        public double[] GetBorderNormals(uint[] HalfBorderId)
        {
            var ArrayInfo = GetHalfBordersNormal(_grid, (uint)HalfBorderId.Length, HalfBorderId);
            return DoubleArrayConvert(ArrayInfo);
        }

        /// <summary>
        /// Maps the native int to bool: any nonzero value is true.
        /// </summary>
        public bool IsDenseGrid()
        {
            return (IsDenseGrid(_grid) != 0);
        }

        public uint FocusdCellsCount()
        {
            return FocusdCellsCount(_grid);
        }

        public uint FocusdIndex2GlobalIndex(uint focusdId)
        {
            return FocusdIndex2GlobalIndex(_grid, focusdId);
        }

        public uint GlobalIndex2FocusdIndex(uint globalId)
        {
            return GlobalIndex2FocusdIndex(_grid, globalId);
        }

        /// <summary>
        /// Example: five global ids go in and the native call returns 3, so the result holds
        /// entries 0 to 2 of the array as it stands after the call. uint[] is blittable and pinned
        /// rather than copied, so values the native side writes into it are what get copied. A
        /// returned length above the array's length makes Array.Copy throw.
        /// </summary>
        public uint[] GlobalIndexArray2FocusdIndex(uint[] intermediateIndexArray)
        {
            var length = GlobalIndexArray2FocusdIndex(_grid, intermediateIndexArray, (uint)intermediateIndexArray.Length);
            uint[] result = new uint[length];
            Array.Copy(intermediateIndexArray, result, length);
            return result;
        }

        /// <summary>
        /// Changes only the native grid; arrays copied earlier by TakeoverFromCppCore are not
        /// refreshed by this call.
        /// </summary>
        public void SparseGridCompression(int[] IsAct)
        {
            SparseGridCompression(_grid, (uint)IsAct.Length, IsAct);
        }

        /// <summary>
        /// As with SparseGridCompression, managed copies of the border arrays are not updated here.
        /// </summary>
        public void OriginalExternalOverwrite(uint[] ExternalBorder)
        {
            OriginalExternalOverwrite(_grid, (uint)ExternalBorder.Length, ExternalBorder);
        }

        /// <summary>
        /// Returns a flat double array copied from native memory, or null when nothing comes back.
        /// </summary>
        public double[] GetCellCenters(uint[] cellId)
        {
            var ArrayInfo = GetCenters(_grid, (uint)cellId.Length, cellId);
            return DoubleArrayConvert(ArrayInfo);
        }

        /// <summary>
        /// x, y and z are zeroed first because C# needs ref arguments definitely assigned and out
        /// parameters set; on a false result they hold whatever the native call left, starting from
        /// 0.
        /// </summary>
        public bool GetCpgCellCenter(uint i, uint j, uint k, out double x, out double y, out double z)
        {
            x = y = z = 0;
            return (GetCornerPointGridCellCenter(_grid, i, j, k, ref x, ref y, ref z) != 0);
        }

        /// <summary>
        /// Can be called on its own. It does not set disposed, so a later Dispose calls it again,
        /// which deletes nothing once the handle is zero.
        /// </summary>
        public void DeleteCppGrid()
        {
            // The handle is cleared, so a later call or Dispose deletes nothing more.
            if (_grid != IntPtr.Zero) DeleteGrid(_grid);
            _grid = IntPtr.Zero;
        }

        #region convert

        /// <summary>
        /// Marshal.Copy has no uint[] overload, so the data is copied as int and each value cast
        /// back; in the default unchecked context the bits are kept, so an int of -1 becomes
        /// 4294967295. Count 0 gives null, not an empty array.
        /// </summary>
        private static uint[] UintArrayConvert(BraberenGridArray arrayInfo)
        {
            if (arrayInfo.Count == 0)
            {
                return null;
            }
            else
            {
                var temp = new int[arrayInfo.Count];
                Marshal.Copy(arrayInfo.DataPtr, temp, 0, (int)arrayInfo.Count);
                var result = new uint[arrayInfo.Count];
                for (uint i = 0; i < arrayInfo.Count; i++)
                {
                    result[i] = (uint)temp[i];
                }
                // The native buffer is freed only after its contents are copied and only when
                // ClearNeeded is nonzero; Type is handed back so DeleteArray knows what it frees.
                if (arrayInfo.ClearNeeded != 0)
                {
                    DeleteArray(arrayInfo.DataPtr, arrayInfo.Type);
                }
                return result;
            }
        }

        /// <summary>
        /// Same contract as UintArrayConvert without the cast step: null on zero count, free after
        /// copy when ClearNeeded is set.
        /// </summary>
        private static int[] IntArrayConvert(BraberenGridArray arrayInfo)
        {
            if (arrayInfo.Count == 0)
            {
                return null;
            }
            else
            {
                var result = new int[arrayInfo.Count];
                Marshal.Copy(arrayInfo.DataPtr, result, 0, (int)arrayInfo.Count);
                if (arrayInfo.ClearNeeded != 0)
                {
                    DeleteArray(arrayInfo.DataPtr, arrayInfo.Type);
                }
                return result;
            }
        }

        /// <summary>
        /// Used for coordinates, normals and centres; returns null on zero count and frees the
        /// buffer after copying when ClearNeeded is set.
        /// </summary>
        private static double[] DoubleArrayConvert(BraberenGridArray arrayInfo)
        {
            if (arrayInfo.Count == 0)
            {
                return null;
            }
            else
            {
                var result = new double[arrayInfo.Count];
                Marshal.Copy(arrayInfo.DataPtr, result, 0, (int)arrayInfo.Count);
                if (arrayInfo.ClearNeeded != 0)
                {
                    DeleteArray(arrayInfo.DataPtr, arrayInfo.Type);
                }
                return result;
            }
        }

        /// <summary>
        /// Sequential layout must match the native struct field for field, since it is returned by
        /// value from Takeover and passed by value to Bestow; reordering or adding fields breaks
        /// both calls.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        internal struct BraberenGeneralizedGridDataMembers
        {
            public uint NumberOfCells;
            public uint NumberOfFocusdCells;

            public uint NumberOfCell2HalfBordersArray;
            public uint NumberOfHalfBorders;
            public uint NumberOfHalfBorder2EdgesArray;
            public uint NumberOfEdges;
            public uint NumberOfEdge2NodesArray;
            public uint NumberOfEdge2HalfBordersArray;
            public uint NumberOfNodes;

            /// <summary>
            /// Each connectivity array travels as a descriptor: from Takeover it may need freeing
            /// after the copy, and for Bestow it points into a pinned managed array.
            /// </summary>
            public BraberenGridArray Cell2HalfBordersStartArray;
            public BraberenGridArray HalfBorder2TwinsArray;
            public BraberenGridArray HalfBorder2CellsArray;
            public BraberenGridArray HalfBorder2EdgesArray;
            public BraberenGridArray HalfBorder2EdgesStartArray;
            public BraberenGridArray Edge2HalfBordersArray;
            public BraberenGridArray Edge2HalfBordersStartArray;
            public BraberenGridArray Edge2NodesArray;
            public BraberenGridArray NodesCoordinatesArray;
            public BraberenGridArray ExternalBorder;
            public BraberenGridArray FocusdCellsIndex;
        }

        /// <summary>
        /// One native array: Type is passed back to DeleteArray, Count is the number of elements,
        /// ClearNeeded nonzero makes the managed side free the buffer after copying, and DataPtr
        /// addresses the first element.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        internal struct BraberenGridArray
        {
            public uint Type;
            public uint Count;
            public uint ClearNeeded;
            public IntPtr DataPtr;
        };

        /// <summary>
        /// Returned by GetHalfBordersGeometry; GetBorderPolygons turns each member into its
        /// matching output array.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        internal struct BraberenGridHalfBordersGeometry
        {
            public BraberenGridArray PolygonStartPos;
            public BraberenGridArray EdgeDirection;
            public BraberenGridArray VertexX;
            public BraberenGridArray VertexY;
            public BraberenGridArray VertexZ;
        }

        /// <summary>
        /// Result of the top, profile and external surface queries: half-border ids paired with
        /// their incident cells.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        internal struct BraberenGridOuterSurfaceGeometry
        {
            public BraberenGridArray HalfBorders;
            public BraberenGridArray IncidentCells;
        }
        #endregion convert

        #region IDisposable Support

        //为Dispose设置的代码
        private void Dispose(bool disposing)
        {
            // After the first call the flag makes further calls do nothing; both values of
            // disposing take the same path.
            if (!disposed)
            {
                DeleteCppGrid();
                disposed = true;
            }
        }

        //实现IDisposable
        void IDisposable.Dispose()
        {
            //不要更改此代码。 请将清理代码放入以上Dispose(bool disposing)中
            Dispose(true);
        }
        #endregion

        /// <summary>
        /// Needs a constructed native grid. Copies the counts and the connectivity arrays listed
        /// below into the properties; an array the native side reports as empty becomes null, and
        /// buffers marked ClearNeeded are freed during conversion.
        /// </summary>
        public void TakeoverFromCppCore()
        {
            var core = Takeover(_grid);

            NumberOfCells = core.NumberOfCells;
            NumberOfFocusdCells = core.NumberOfFocusdCells;

            NumberOfCell2HalfBordersArray = core.NumberOfCell2HalfBordersArray;
            NumberOfHalfBorders = core.NumberOfHalfBorders;
            NumberOfHalfBorder2EdgesArray = core.NumberOfHalfBorder2EdgesArray;
            NumberOfEdges = core.NumberOfEdges;
            NumberOfEdge2NodesArray = core.NumberOfEdge2NodesArray;
            NumberOfEdge2HalfBordersArray = core.NumberOfEdge2HalfBordersArray;
            NumberOfNodes = core.NumberOfNodes;

            // Each assignment goes through an internal setter into the IdentityArray held by the
            // matching field.
            Cell2HalfBordersStartArray = UintArrayConvert(core.Cell2HalfBordersStartArray);
            HalfBorder2TwinsArray = UintArrayConvert(core.HalfBorder2TwinsArray);
            HalfBorder2CellsArray = UintArrayConvert(core.HalfBorder2CellsArray);
            HalfBorder2EdgesArray = UintArrayConvert(core.HalfBorder2EdgesArray);
            HalfBorder2EdgesStartArray = UintArrayConvert(core.HalfBorder2EdgesStartArray);
            Edge2HalfBordersArray = UintArrayConvert(core.Edge2HalfBordersArray);
            Edge2HalfBordersStartArray = UintArrayConvert(core.Edge2HalfBordersStartArray);
            Edge2NodesArray = UintArrayConvert(core.Edge2NodesArray);
            NodesCoordinatesArray = DoubleArrayConvert(core.NodesCoordinatesArray);
            ExternalBorder = UintArrayConvert(core.ExternalBorder);
            FocusdCellsIndex = UintArrayConvert(core.FocusdCellsIndex);
        }

        /// <summary>
        /// Needs unsafe code enabled. The fixed blocks pin the arrays so the pointers in core stay
        /// valid for the whole Bestow call; a null or empty array gives a null pointer and Count 0.
        /// Type and ClearNeeded stay 0 because core is new. After Bestow returns, the arrays are
        /// unpinned and DisposeInCSharp sets the properties to null.
        /// </summary>
        public unsafe void BestowToCppCore()
        {
            fixed (uint* p1 = Cell2HalfBordersArray, p2 = Cell2HalfBordersStartArray,
                   p3 = HalfBorder2TwinsArray, p4 = HalfBorder2CellsArray, p5 = HalfBorder2EdgesArray,
                   p6 = HalfBorder2EdgesStartArray, p7 = Edge2HalfBordersArray, p8 = Edge2HalfBordersStartArray,
                   p9 = Edge2NodesArray, q1 = ExternalBorder, q2 = FocusdCellsIndex)
            {
                fixed (double* p10 = NodesCoordinatesArray)
                {
                    var core = new BraberenGeneralizedGridDataMembers();

                    core.NumberOfCells = NumberOfCells;
                    core.NumberOfFocusdCells = NumberOfFocusdCells;

                    core.NumberOfCell2HalfBordersArray = NumberOfCell2HalfBordersArray;
                    core.NumberOfHalfBorders = NumberOfHalfBorders;
                    core.NumberOfHalfBorder2EdgesArray = NumberOfHalfBorder2EdgesArray;
                    core.NumberOfEdges = NumberOfEdges;
                    core.NumberOfEdge2NodesArray = NumberOfEdge2NodesArray;
                    core.NumberOfEdge2HalfBordersArray = NumberOfEdge2HalfBordersArray;
                    core.NumberOfNodes = NumberOfNodes;

                    // These counts come from the managed array lengths, with 0 for null, not from
                    // the Number properties copied above.
                    core.Cell2HalfBordersStartArray.Count = (uint)(Cell2HalfBordersStartArray == null ? 0 : Cell2HalfBordersStartArray.Length);
                    core.HalfBorder2TwinsArray.Count = (uint)(HalfBorder2TwinsArray == null ? 0 : HalfBorder2TwinsArray.Length);
                    core.HalfBorder2CellsArray.Count = (uint)(HalfBorder2CellsArray == null ? 0 : HalfBorder2CellsArray.Length);
                    core.HalfBorder2EdgesArray.Count = (uint)(HalfBorder2EdgesArray == null ? 0 : HalfBorder2EdgesArray.Length);
                    core.HalfBorder2EdgesStartArray.Count = (uint)(HalfBorder2EdgesStartArray == null ? 0 : HalfBorder2EdgesStartArray.Length);
                    core.Edge2HalfBordersArray.Count = (uint)(Edge2HalfBordersArray == null ? 0 : Edge2HalfBordersArray.Length);
                    core.Edge2HalfBordersStartArray.Count = (uint)(Edge2HalfBordersStartArray == null ? 0 : Edge2HalfBordersStartArray.Length);
                    core.Edge2NodesArray.Count = (uint)(Edge2NodesArray == null ? 0 : Edge2NodesArray.Length);
                    core.NodesCoordinatesArray.Count = (uint)(NodesCoordinatesArray == null ? 0 : NodesCoordinatesArray.Length);
                    core.ExternalBorder.Count = (uint)(ExternalBorder == null ? 0 : ExternalBorder.Length);
                    core.FocusdCellsIndex.Count = (uint)(FocusdCellsIndex == null ? 0 : FocusdCellsIndex.Length);

                    core.Cell2HalfBordersStartArray.DataPtr = new IntPtr(p2);
                    core.HalfBorder2TwinsArray.DataPtr = new IntPtr(p3);
                    core.HalfBorder2CellsArray.DataPtr = new IntPtr(p4);
                    core.HalfBorder2EdgesArray.DataPtr = new IntPtr(p5);
                    core.HalfBorder2EdgesStartArray.DataPtr = new IntPtr(p6);

                    core.Edge2HalfBordersArray.DataPtr = new IntPtr(p7);
                    core.Edge2HalfBordersStartArray.DataPtr = new IntPtr(p8);
                    core.Edge2NodesArray.DataPtr = new IntPtr(p9);

                    core.NodesCoordinatesArray.DataPtr = new IntPtr(p10);
                    core.ExternalBorder.DataPtr = new IntPtr(q1);
                    core.FocusdCellsIndex.DataPtr = new IntPtr(q2);

                    Bestow(_grid, core);
                }
            }

            DisposeInCSharp();
        }

        #region dispose
        /// <summary>
        /// Each property is set to null through the Value its getter reads, then Discard is called
        /// on each of the twelve Replacement fields.
        /// </summary>
        internal void DisposeInCSharp()
        {
            Cell2HalfBordersArray = null;
            Cell2HalfBordersStartArray = null;
            HalfBorder2TwinsArray = null;
            HalfBorder2CellsArray = null;
            HalfBorder2EdgesArray = null;
            HalfBorder2EdgesStartArray = null;
            Edge2HalfBordersArray = null;
            Edge2HalfBordersStartArray = null;
            Edge2NodesArray = null;
            NodesCoordinatesArray = null;
            ExternalBorder = null; FocusdCellsIndex = null;

            // Discard runs only after the arrays are cleared, so the property setters above still
            // reach each IdentityArray.
            cell2HalfBordersArray.Discard();
            cell2HalfBordersStartArray.Discard();
            halfBorder2TwinsArray.Discard();
            halfBorder2CellsArray.Discard();
            halfBorder2EdgesArray.Discard();
            halfBorder2EdgesStartArray.Discard();
            edge2HalfBordersArray.Discard();
            edge2HalfBordersStartArray.Discard();
            edge2NodesArray.Discard();
            nodesCoordinatesArray.Discard();
            externalBorder.Discard();
            focusdCellsIndex.Discard();
        }
        #endregion dispose

        #region property
        //numbers
        public uint NumberOfCells { get; internal set; }

        public uint NumberOfFocusdCells { get; internal set; }

        public uint NumberOfCell2HalfBordersArray { get; internal set; }

        public uint NumberOfHalfBorders { get; internal set; }

        public uint NumberOfHalfBorder2EdgesArray { get; internal set; }

        public uint NumberOfEdges { get; internal set; }

        public uint NumberOfEdge2NodesArray { get; internal set; }

        public uint NumberOfEdge2HalfBordersArray { get; internal set; }

        public uint NumberOfNodes { get; internal set; }

        public uint NumberOfOriginalExternalBorder { get; internal set; }


        //data
        public uint[] Cell2HalfBordersArray
        {
            // Each data property keeps its array in the IdentityArray behind the matching field,
            // so it reads null after DisposeInCSharp clears it or after that IdentityArray has
            // been serialized.
            get => cell2HalfBordersArray.Value.array;
            internal set => cell2HalfBordersArray.Value.array = value;
        }

        public uint[] Cell2HalfBordersStartArray
        {
            get => cell2HalfBordersStartArray.Value.array;
            internal set => cell2HalfBordersStartArray.Value.array = value;
        }

        public uint[] HalfBorder2TwinsArray
        {
            get => halfBorder2TwinsArray.Value.array;
            internal set => halfBorder2TwinsArray.Value.array = value;
        }

        public uint[] HalfBorder2CellsArray
        {
            get => halfBorder2CellsArray.Value.array;
            internal set => halfBorder2CellsArray.Value.array = value;
        }

        public uint[] HalfBorder2EdgesArray
        {
            get => halfBorder2EdgesArray.Value.array;
            internal set => halfBorder2EdgesArray.Value.array = value;
        }

        public uint[] HalfBorder2EdgesStartArray
        {
            get => halfBorder2EdgesStartArray.Value.array;
            internal set => halfBorder2EdgesStartArray.Value.array = value;
        }

        public uint[] Edge2NodesArray
        {
            get => edge2NodesArray.Value.array;
            internal set => edge2NodesArray.Value.array = value;
        }

        public uint[] Edge2HalfBordersArray
        {
            get => edge2HalfBordersArray.Value.array;
            internal set => edge2HalfBordersArray.Value.array = value;
        }

        public uint[] Edge2HalfBordersStartArray
        {
            get => edge2HalfBordersStartArray.Value.array;
            internal set => edge2HalfBordersStartArray.Value.array = value;
        }

        /// <summary>
        /// The only double array; TakeoverFromCppCore fills it with DoubleArrayConvert, and
        /// BestowToCppCore pins it in its own fixed block because one fixed statement declares
        /// pointers of a single type.
        /// </summary>
        public double[] NodesCoordinatesArray
        {
            get => nodesCoordinatesArray.Value.array;
            internal set => nodesCoordinatesArray.Value.array = value;
        }

        public uint[] ExternalBorder
        {
            get => externalBorder.Value.array;
            internal set => externalBorder.Value.array = value;
        }

        public uint[] FocusdCellsIndex
        {
            get => focusdCellsIndex.Value.array;
            internal set => focusdCellsIndex.Value.array = value;
        }

        #endregion property

        #region field
        /// <summary>
        /// NonSerialized keeps the native handle out of serialized data; a deserialized instance
        /// has IntPtr.Zero here and needs CornerPointGrid before any native call.
        /// </summary>
        [NonSerialized]
        private IntPtr _grid = IntPtr.Zero;
        /// <summary>
        /// Each field holds a new IdentityArray that registers itself with CachingSystem under a
        /// fresh serial number, so constructing a MeshGeometryCore adds twelve cache entries unless
        /// the category is Calculation.
        /// </summary>
        internal Replacement<IdentityArray<uint>> cell2HalfBordersArray = new Replacement<IdentityArray<uint>>(new IdentityArray<uint>());
        internal Replacement<IdentityArray<uint>> cell2HalfBordersStartArray = new Replacement<IdentityArray<uint>>(new IdentityArray<uint>());
        internal Replacement<IdentityArray<uint>> halfBorder2TwinsArray = new Replacement<IdentityArray<uint>>(new IdentityArray<uint>());
        internal Replacement<IdentityArray<uint>> halfBorder2CellsArray = new Replacement<IdentityArray<uint>>(new IdentityArray<uint>());
        internal Replacement<IdentityArray<uint>> halfBorder2EdgesArray = new Replacement<IdentityArray<uint>>(new IdentityArray<uint>());
        internal Replacement<IdentityArray<uint>> halfBorder2EdgesStartArray = new Replacement<IdentityArray<uint>>(new IdentityArray<uint>());
        internal Replacement<IdentityArray<uint>> edge2NodesArray = new Replacement<IdentityArray<uint>>(new IdentityArray<uint>());
        internal Replacement<IdentityArray<uint>> edge2HalfBordersArray = new Replacement<IdentityArray<uint>>(new IdentityArray<uint>());
        internal Replacement<IdentityArray<uint>> edge2HalfBordersStartArray = new Replacement<IdentityArray<uint>>(new IdentityArray<uint>());
        internal Replacement<IdentityArray<double>> nodesCoordinatesArray = new Replacement<IdentityArray<double>>(new IdentityArray<double>());
        internal Replacement<IdentityArray<uint>> externalBorder = new Replacement<IdentityArray<uint>>(new IdentityArray<uint>());
        internal Replacement<IdentityArray<uint>> focusdCellsIndex = new Replacement<IdentityArray<uint>>(new IdentityArray<uint>());
        #endregion field
    }

    /// <summary>
    /// Serializable array holder identified by a serial number drawn from SerialNumberGenerator
    /// when it is constructed.
    /// </summary>
    [Serializable]
    internal class IdentityArray<T> : IIdentity where T : struct
    {
        private readonly long serialNumber;
        public IdentityArray()
        {
            serialNumber = SerialNumberGenerator.GetNew();
            // Registering here puts each instance into CachingSystem as soon as it exists, keyed
            // by its serial number; in the Calculation category Add skips it.
            CachingSystem.Add(SerialNumber, this);
        }

        public T[] array { get; set; }
        public bool IsSection => false;
        public long SerialNumber => serialNumber;

        /// <summary>
        /// Always reports unmodified and ignores assignments.
        /// </summary>
        public bool Modified { get => false; set { } }

        /// <summary>
        /// Runs once serialization has finished, so the serialized form keeps the elements while
        /// this instance drops them.
        /// </summary>
        [System.Runtime.Serialization.OnSerialized]
        public void OnSerializedMethod(System.Runtime.Serialization.StreamingContext context)
        {
            array = null;
        }

        public void DataBaseInformationDistribute(object dbInfo)
        {
            //do nothing
        }

        /// <summary>
        /// Returns null: this holder reports no inner replacements.
        /// </summary>
        public List<object> GetInnerReplacement(Initiator purpose = Initiator.General)
        {
            return null;
        }
    }
}
