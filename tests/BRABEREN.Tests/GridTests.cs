/*
 * Builds two small grids and checks their geometry, index maps, border queries, storage round trip
 * and grid sets. Pillars makes a dense 3x2x2 grid from pillar coordinates and corner depths. Pbrs
 * makes a 2x2x1 grid from explicit nodes with one invalid cell, so focused indices differ from
 * global ones. The GridSets tests stack meshes into one global numbering, each mesh starting after
 * the cells of the one before, and check that changing an unmodified set yields a new version.
 */
using System;
using System.Linq;
using BRABEREN.Core;
using BRABEREN.GridSystem;
using BRABEREN.Management;
using BRABEREN.SimResultData;
using BRABEREN.UnitSystem;
using Xunit;

namespace BRABEREN.Tests
{
    public class GridTests : RegistryTest
    {
        private const int Nx = 3, Ny = 2, Nz = 2;

        /// <summary>
        /// 3x2x2 cells of 10 by 10, the top layer 10 thick and the bottom one 20; pillar (1,1)
        /// leans 3 in x over the 30 of depth.
        /// </summary>
        private static (double[] coord, double[] zcorn) PillarFormat()
        {
            // Six values per pillar, top x, y, z then bottom x, y, z, with pillars ordered i
            // fastest.
            var coord = new double[(Nx + 1) * (Ny + 1) * 6];
            for (int j = 0; j <= Ny; j++)
                for (int i = 0; i <= Nx; i++)
                {
                    // Only pillar (1,1) leans: its bottom lies 3 further along x than its top.
                    double lean = i == 1 && j == 1 ? 3 : 0;
                    // Pillar (i, j) starts at 6*(j*(Nx+1)+i); for example, pillar (1,1) starts at
                    // 6*(1*4+1) = 30.
                    new double[] { 10 * i, 10 * j, 1000, 10 * i + lean, 10 * j, 1030 }.CopyTo(coord, 6 * (j * (Nx + 1) + i));
                }
            // Layer k runs from depths[k] to depths[k+1], which gives thicknesses of 10 and 20.
            double[] depths = { 1000, 1010, 1030 };
            var zcorn = new double[8 * Nx * Ny * Nz];
            for (int k = 0; k < Nz; k++)
                for (int s = 0; s < 2; s++)
                    for (int j = 0; j < Ny; j++)
                        for (int b = 0; b < 2; b++)
                            for (int i = 0; i < Nx; i++)
                                for (int a = 0; a < 2; a++)
                                    zcorn[((2 * k + s) * 2 * Ny + 2 * j + b) * 2 * Nx + 2 * i + a] = depths[k + s];
            return (coord, zcorn);
        }

        private static CornerPointGrid Pillars()
        {
            var grid = new CornerPointGrid(Nx, Ny, Nz);
            var (coord, zcorn) = PillarFormat();
            grid.Construction(coord, zcorn);
            return grid;
        }

        /// <summary>2x2x1 unit cells, the second one invalid.</summary>
        private static CornerPointGrid Pbrs()
        {
            // 1 marks a valid cell; cell 1 gets no nodes.
            int[] isValid = { 1, 0, 1, 1 };
            var nodes = new double[3 * 8 * 3];
            var cellNodes = new uint[8 * 3];
            int v = 0;
            // Only valid cells get eight nodes each, numbered one after another, so the arrays are
            // sized for three cells.
            for (int cell = 0; cell < 4; cell++)
            {
                if (isValid[cell] == 0) continue;
                for (int c = 0; c < 8; c++)
                {
                    int n = v * 8 + c;
                    cellNodes[n] = (uint)n;
                    // Bits 0, 1 and 2 of corner c offset x, y and z by 1, from the cell's column
                    // cell%2 and row cell/2; for example, cell 3 corner 7 lies at (2, 2, 1).
                    nodes[3 * n] = cell % 2 + (c & 1);
                    nodes[3 * n + 1] = cell / 2 + ((c >> 1) & 1);
                    nodes[3 * n + 2] = c >> 2;
                }
                v++;
            }
            var grid = new CornerPointGrid(2, 2, 1);
            grid.Construction(isValid, nodes, cellNodes);
            return grid;
        }

        private static double[] Centre(CornerPointGrid grid, int i, int j, int k)
        {
            // The centre query reports success, so a false result fails the test here.
            Assert.True(grid.Core.GetCpgCellCenter((uint)i, (uint)j, (uint)k, out double x, out double y, out double z));
            return new[] { x, y, z };
        }

        [Fact]
        public void APillarGridHasItsCellsCentresAndIndexMaps()
        {
            var grid = Pillars();
            Assert.Equal(12u, grid.CellCount);
            // The global index runs i fastest, then j, then k: 7 = 1 + 3*(0 + 2*1), which gives
            // (1, 0, 1).
            grid.GetIJK(7, out int i, out int j, out int k);
            Assert.Equal((1, 0, 1), (i, j, k));
            Assert.Equal(7, grid.LocalIndex(1, 0, 1));

            // Cell (2,0,0) spans x 20 to 30, y 0 to 10 and depth 1000 to 1010.
            Assert.Equal(new double[] { 25, 5, 1005 }, Centre(grid, 2, 0, 0));
            // Pillar (1,1) is shifted by 1 at depth 1010 and by 3 at 1030, so cell (1,1,1) gains 4
            // over its 8 corners and its mean x moves from 15 to 15.5.
            Assert.Equal(new[] { 15.5, 15, 1020 }, Centre(grid, 1, 1, 1));
            // GetCellCenters takes global indices and returns x, y, z triples; index 10 is cell
            // (1,1,1).
            Assert.Equal(new[] { 25, 5, 1005, 15.5, 15, 1020 }, grid.Core.GetCellCenters(new uint[] { 2, 10 }));
            // i = 3 lies outside Nx, so the query returns false.
            Assert.False(grid.Core.GetCpgCellCenter(3, 0, 0, out _, out _, out _));

            // Every cell is valid, so focused and global indices coincide.
            Assert.True(grid.Core.IsDenseGrid());
            Assert.Equal(12u, grid.Core.FocusdCellsCount());
            Assert.Equal(5u, grid.Core.FocusdIndex2GlobalIndex(5));
            Assert.Equal(5u, grid.Core.GlobalIndex2FocusdIndex(5));
            Assert.Equal(Enumerable.Range(0, 12).Select(n => (uint)n), grid.Core.FocusdCellsIndex);
            Assert.True(grid.Valid(11));

            // ReverseBuild regenerates pillar arrays that match the input exactly.
            grid.ReverseBuild(out double[] coord, out double[] zcorn);
            var given = PillarFormat();
            Assert.Equal(given.coord, coord);
            Assert.Equal(given.zcorn, zcorn);

            // The native grid is deleted once, however often it is released.
            grid.Core.DeleteCppGrid();
            grid.Core.DeleteCppGrid();
            ((IDisposable)grid.Core).Dispose();
        }

        [Fact]
        public void SurfacesOfTheCountedCells()
        {
            var grid = Pillars();
            var all = Enumerable.Repeat(1, 12).ToArray();
            // The outer surface of a full 3x2x2 block has 2*(6+4+6) = 32 faces.
            Assert.Equal(2 * (Nx * Ny + Ny * Nz + Nx * Nz), grid.Core.ExternalBorder.Length);
            grid.Core.GetExternalBorder(all, out uint[] surface, out uint[] cells);
            Assert.Equal(grid.Core.ExternalBorder, surface);

            // The top layer alone, six cells, has 2*(6+2+3) = 22 outer faces, all belonging to
            // cells below index 6.
            var topLayerOnly = all.Select((_, cell) => cell < 6 ? 1 : 0).ToArray();
            grid.Core.GetExternalBorder(topLayerOnly, out surface, out cells);
            Assert.Equal(2 * (Nx * Ny + Ny + Nx), surface.Length);
            Assert.All(cells, cell => Assert.True(cell < 6));

            var missingCorner = (int[])all.Clone();
            missingCorner[0] = 0;
            // With cell 0 removed, column (0,0) is seen from the top through cell 6 below it; each
            // face id is cell*6 plus side 0, for example 36 = 6*6.
            grid.Core.GetPolygenFromTop(missingCorner, out surface, out cells);
            Assert.Equal(new uint[] { 6, 1, 2, 3, 4, 5 }, cells);
            Assert.Equal(new uint[] { 36, 6, 12, 18, 24, 30 }, surface);

            // (1, 0) gives the cells with i = 1 (1, 4, 7, 10) by their side-2 faces, (0, 1) gives
            // the cells with j = 0 except the removed cell 0, and (1, 2) gives the k = 1 layer by
            // side 0.
            grid.Core.GetProfileInDirection(1, 0, all, out surface, out cells);
            Assert.Equal(new uint[] { 1, 4, 7, 10 }, cells);
            Assert.All(surface, hb => Assert.Equal(2u, hb % 6));
            grid.Core.GetProfileInDirection(0, 1, missingCorner, out surface, out cells);
            Assert.Equal(new uint[] { 1, 2, 6, 7, 8 }, cells);
            Assert.All(surface, hb => Assert.Equal(3u, hb % 6));
            grid.Core.GetProfileInDirection(1, 2, all, out surface, out cells);
            Assert.Equal(new uint[] { 36, 42, 48, 54, 60, 66 }, surface);
        }

        [Fact]
        public void BorderPolygonsNormalsAndAdjacentCells()
        {
            var grid = Pillars();
            // Cell 2: K_MINUS, I_PLUS; cell 4 (1,1,0) leans on pillar (1,1): its I_MINUS.
            var faces = new uint[] { 2 * 6, 2 * 6 + 4, 4 * 6 + 2 };
            grid.Core.GetBorderPolygons(faces, out uint[] start, out int[] direction, out double[] x, out double[] y, out double[] z);
            // Each polygon has four corners, so starts run 0, 4, 8 and end with 12.
            Assert.Equal(new uint[] { 0, 4, 8, 12 }, start);
            // Cell 2's K_MINUS face is its top, at depth 1000 over x 20 to 30 and y 0 to 10.
            Assert.Equal(new double[] { 20, 30, 30, 20 }, x.Take(4));
            Assert.Equal(new double[] { 0, 0, 10, 10 }, y.Take(4));
            Assert.All(z.Take(4), depth => Assert.Equal(1000, depth));
            Assert.Equal(new[] { 1, 1, -1, -1 }, direction.Take(4));

            var normals = grid.Core.GetBorderNormals(faces);
            // Adding 0.0 turns -0 into +0 so the rounded normals compare equal: the top points to
            // -z and I_PLUS points to +x.
            Assert.Equal(new double[] { 0, 0, -1, 1, 0, 0 }, normals.Take(6).Select(n => Math.Round(n, 12) + 0.0));
            var leaning = normals.Skip(6).ToArray();
            Assert.Equal(1, Math.Sqrt(leaning.Sum(n => n * n)), 12);
            // Because pillar (1,1) leans, cell 4's I_MINUS normal is mostly -x with a positive z
            // part, and still of unit length.
            Assert.True(leaning[0] < -0.99 && leaning[2] > 0);

            // Border 0 joins cells 0 and 6, border 1 joins 0 and 1, and border 4 joins 1 and 2;
            // border 20 is out of range and throws.
            grid.Border_Cells(0, out int a, out int b);
            Assert.Equal((0, 6), (a, b));
            grid.Border_Cells(1, out a, out b);
            Assert.Equal((0, 1), (a, b));
            grid.Border_Cells(4, out a, out b);
            Assert.Equal((1, 2), (a, b));
            Assert.Throws<ArgumentOutOfRangeException>(() => grid.Border_Cells(20, out _, out _));
        }

        [Fact]
        public void APbrsGridFocusesItsValidCells()
        {
            var grid = Pbrs();
            // Three of the four cells are valid.
            Assert.Equal(3u, grid.CellCount);
            Assert.False(grid.Core.IsDenseGrid());
            // Focused index 1 is global 2 because global 1 is invalid, and an invalid global index
            // maps to uint.MaxValue.
            Assert.Equal(2u, grid.Core.FocusdIndex2GlobalIndex(1));
            Assert.Equal(uint.MaxValue, grid.Core.GlobalIndex2FocusdIndex(1));
            // The array form skips invalid global cells, so four indices give three.
            Assert.Equal(new uint[] { 0, 1, 2 }, grid.Core.GlobalIndexArray2FocusdIndex(new uint[] { 0, 1, 2, 3 }));
            Assert.False(grid.Valid(1));
            Assert.True(grid.Valid(3));
            Assert.False(grid.Core.GetCpgCellCenter(1, 0, 0, out _, out _, out _));
            // Cell (1,1,0) spans 1 to 2 in x and y and 0 to 1 in z.
            Assert.Equal(new[] { 1.5, 1.5, 0.5 }, Centre(grid, 1, 1, 0));
            // Cells 0 and 2, and cells 2 and 3, touch.
            grid.Border_Cells(0, out int a, out int b);
            Assert.Equal((0, 2), (a, b));
            grid.Border_Cells(1, out a, out b);
            Assert.Equal((2, 3), (a, b));
        }

        [Fact]
        public void AStoredGridIsRebuiltFromTheDatabase()
        {
            using var db = new DbFolder();
            var grid = Pillars();
            var stored = new Replacement<MeshGeometry>(grid);
            stored.SetDataBaseInformation(db.Path);
            // The first write of this grid is an Add.
            Assert.Equal(DataInsertMode.Add, stored.DumpOut(Initiator.SaveInDb, DataPersistenceState.Formal, db.Path));

            // Discarding the value and emptying the cache force Value to rebuild the grid from the
            // folder.
            stored.Discard();
            CachingSystem.CleanUp();
            var loaded = (CornerPointGrid)stored.Value;
            Assert.NotSame(grid, loaded);
            Assert.Equal(12u, loaded.CellCount);
            Assert.Equal(new[] { 15.5, 15, 1020 }, Centre(loaded, 1, 1, 1));
            Assert.Equal(Centre(grid, 2, 1, 0), Centre(loaded, 2, 1, 0));
            loaded.Border_Cells(4, out int a, out int b);
            Assert.Equal((1, 2), (a, b));
            // A null mask gives the whole outer surface, 32 faces as in the full grid.
            loaded.Core.GetExternalBorder(null, out uint[] surface, out _);
            Assert.Equal(32, surface.Length);
        }

        /// <summary>
        /// A proportion property filled with 0.2 per cell, sized to the given cell count.
        /// </summary>
        private static MeshProperty Porosity(uint cells)
        {
            var info = new QuantityInfo { source = QuantitySource.MeshStatic, objectClass = "GRID", objectName = "MAIN", propertyClass = "ROCK", propertyName = "PORO", measure = MeasureEnum.PROPORTION };
            var values = new Measurement(MeasureEnum.PROPORTION);
            values.Fill((int)cells, 0.2);
            return new MeshPropertyActual(info, values);
        }

        [Fact]
        public void GridSetsNumberTheCellsOfTheirMeshesAndKeepVersions()
        {
            var main = new Mesh("main", Pillars(), MeshAttribute.Grid3D | MeshAttribute.Matrix | MeshAttribute.Hex_CPG);
            var fracture = new Mesh("fracture", Pbrs(), MeshAttribute.Grid3D | MeshAttribute.Fracture_DP, true);
            var gridSets = new GridSets();
            // Adding to a set that is still modified returns the same set.
            Assert.Same(gridSets, gridSets.AddSingleMesh(main));
            Assert.False(gridSets.IsDualGrid);
            // Adding a fracture mesh makes the set dual.
            gridSets = gridSets.AddSingleMesh(fracture);
            Assert.True(gridSets.IsDualGrid);
            // The fracture's cells follow the 12 cells of the main mesh, so local 2 is global 14.
            Assert.Equal(12, fracture.CellsStartInGlobal);
            Assert.Equal(14, fracture.LocalIndex2Global(2));
            Assert.Equal(2, fracture.GlobalIndex2Local(14));
            Assert.True(main.Is(MeshAttribute.Matrix));
            Assert.Equal(new[] { main.SerialNumber, fracture.SerialNumber }, gridSets.GetMeshSerialNumbers());

            Assert.True(main.IsSeeable(3));
            Assert.False(main.BeCovered(3));
            Assert.Equal(0, main.SubGirdSerialNumber(3));
            Assert.False(fracture.IsSeeable(1));

            var porosity = Porosity(12);
            Assert.Same(gridSets, gridSets.AddProperty(main.SerialNumber, "PORO", porosity));
            Assert.Same(porosity, main.GetProperty("PORO"));
            Assert.Equal("PORO", main.GetPropertyInfo("PORO").propertyName);
            Assert.Null(main.GetProperty("PERM"));
            // For an absent property, GetProperty gives null and GetPropertyInfo gives an info
            // whose name is null.
            Assert.Null(main.GetPropertyInfo("PERM").propertyName);

            // Changing an unmodified set yields a new, modified set with its own serial number and
            // registered in the cache, while the old set keeps its properties.
            gridSets.Modified = false;
            var next = gridSets.AddProperty(fracture.SerialNumber, "SAT", Porosity(3));
            Assert.NotSame(gridSets, next);
            Assert.NotEqual(gridSets.SerialNumber, next.SerialNumber);
            Assert.True(next.Modified);
            Assert.Equal(new[] { "PORO", "SAT" }, next.AllProperties);
            Assert.Equal(new[] { "PORO" }, gridSets.AllProperties);
            Assert.Same(next, CachingSystem.GetObjectWithSerialNumber<GridSets>(next.SerialNumber, null));

            next.Modified = false;
            var without = next.RemoveProperty(main.SerialNumber, "PORO");
            Assert.Equal(new[] { "SAT" }, without.AllProperties);
            Assert.Equal(new[] { "PORO", "SAT" }, next.AllProperties);
            // Asking for a serial number that belongs to no mesh throws.
            Assert.Throws<Exception>(() => next.GetMeshWithSerialNumber(1));
        }

        [Fact]
        public void OnlySubMeshesAreRemovedAndTheRestIsPackedAgain()
        {
            var main = new Mesh("main", Pillars(), MeshAttribute.Matrix);
            var first = new Mesh("first", Pbrs(), MeshAttribute.Fracture_DP, true);
            var second = new Mesh("second", Pbrs(), MeshAttribute.Fracture_DP, true);
            var gridSets = new GridSets().AddSingleMesh(main).AddSingleMesh(first).AddSingleMesh(second);
            // The main mesh has 12 cells and the first fracture 3, so the second starts at 15.
            Assert.Equal(15, second.CellsStartInGlobal);

            // Only sub-meshes can be removed, so removing the main mesh throws.
            var err = Assert.Throws<Exception>(() => gridSets.RemoveSingleMesh(main.SerialNumber));
            Assert.Equal("Only SubMesh can be deleted", err.Message);
            gridSets = gridSets.RemoveSingleMesh(first.SerialNumber);
            Assert.Equal(new[] { main.SerialNumber, second.SerialNumber }, gridSets.GetMeshSerialNumbers());
            // Once the first fracture is gone, the second is packed down to start at 12.
            Assert.Equal(12, second.CellsStartInGlobal);

            gridSets.Modified = false;
            // The set is unmodified, so removal returns a new set and the old one keeps both
            // meshes.
            var next = gridSets.RemoveSingleMesh(second.SerialNumber);
            Assert.Equal(new[] { main.SerialNumber }, next.GetMeshSerialNumbers());
            Assert.Equal(2, gridSets.GetMeshSerialNumbers().Length);
        }
    }
}
