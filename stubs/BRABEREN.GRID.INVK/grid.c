/*
 * Stand-in for the native grid library BRABEREN.GRID.INVK.dll, which can't be had here.
 * It holds every function that src/GridSystem/MeshGeometryCore.cs imports, with the same
 * signatures and struct layouts, and does the geometry of a corner-point grid for real.
 * The build compiles it with gcc into BRABEREN.GRID.INVK.dll beside the test and example
 * binaries (see BRABEREN.GRID.INVK.targets).
 *
 * Conventions:
 * - Cells: global index (k*Ny + j)*Nx + i. Focused cells are the active ones, numbered in
 *   global order.
 * - A cell's corner c = a + 2b + 4s: a = 0/1 on the I_MINUS/I_PLUS side, b = 0/1 on the
 *   J_MINUS/J_PLUS side, s = 0 for the top (shallow) and 1 for the bottom.
 * - Pillar format: COORD holds (Nx+1)(Ny+1) pillars, x1 y1 z1 x2 y2 z2 each, pillar (i,j) at
 *   j*(Nx+1)+i; ZCORN holds 8*Nx*Ny*Nz depths, index ((2k+s)*2Ny + 2j+b)*2Nx + 2i+a. A
 *   corner's x and y lie on its pillar at its depth. All cells are focused.
 * - PBRS format: isValid one flag per cell; nodeCoordinates x y z per node;
 *   focusdCell2NodeIndex 8 node ids per valid cell, in global order, corners in the order c.
 *   SparseGridCompression(isValid) focuses exactly the flagged cells.
 * - Topology: each focused cell f has 6 half-borders in FaceDirection order (K_MINUS, K_PLUS,
 *   I_MINUS, J_MINUS, I_PLUS, J_PLUS), numbered f*6 + face; 8 nodes, numbered f*8 + c; 12
 *   edges, numbered f*12 + e. A half-border's twin is the facing half-border of the
 *   neighbouring focused cell, 0xFFFFFFFF where there is none. Start arrays hold one offset
 *   per item and the total last.
 * - A cell counts in the surface queries when it is focused and IsAct[global] != 0 (a null
 *   IsAct counts every focused cell).
 * - Arrays handed to C# are malloc'ed copies with ClearNeeded = 1; DeleteArray frees them.
 */
#include <math.h>
#include <stdint.h>
#include <stdlib.h>
#include <string.h>

#define NONE 0xFFFFFFFFu

enum { TYPE_UINT = 0, TYPE_INT = 1, TYPE_DOUBLE = 2 };

typedef struct {
    uint32_t Type;
    uint32_t Count;
    uint32_t ClearNeeded;
    void *DataPtr;
} BraberenGridArray;

typedef struct {
    uint32_t NumberOfCells;
    uint32_t NumberOfFocusdCells;
    uint32_t NumberOfCell2HalfBordersArray;
    uint32_t NumberOfHalfBorders;
    uint32_t NumberOfHalfBorder2EdgesArray;
    uint32_t NumberOfEdges;
    uint32_t NumberOfEdge2NodesArray;
    uint32_t NumberOfEdge2HalfBordersArray;
    uint32_t NumberOfNodes;
    BraberenGridArray Cell2HalfBordersStartArray;
    BraberenGridArray HalfBorder2TwinsArray;
    BraberenGridArray HalfBorder2CellsArray;
    BraberenGridArray HalfBorder2EdgesArray;
    BraberenGridArray HalfBorder2EdgesStartArray;
    BraberenGridArray Edge2HalfBordersArray;
    BraberenGridArray Edge2HalfBordersStartArray;
    BraberenGridArray Edge2NodesArray;
    BraberenGridArray NodesCoordinatesArray;
    BraberenGridArray ExternalBorder;
    BraberenGridArray FocusdCellsIndex;
} BraberenGeneralizedGridDataMembers;

typedef struct {
    BraberenGridArray PolygonStartPos;
    BraberenGridArray EdgeDirection;
    BraberenGridArray VertexX;
    BraberenGridArray VertexY;
    BraberenGridArray VertexZ;
} BraberenGridHalfBordersGeometry;

typedef struct {
    BraberenGridArray HalfBorders;
    BraberenGridArray IncidentCells;
} BraberenGridOuterSurfaceGeometry;

typedef struct {
    uint32_t nx, ny, nz, ncells;
    double *corners;       /* 24 per cell: x y z of the corners c = 0..7 */
    uint8_t *hasCorners;   /* per cell */
    uint32_t nfocus;
    uint32_t *focus2global;
    uint32_t *global2focus;
    uint32_t *twins;       /* 6 per focused cell */
    uint32_t nexternal;
    uint32_t *external;
} Grid;

/* Corners of each face, in the polygon's cyclic order. */
static const int FACE[6][4] = {
    {0, 1, 3, 2}, /* K_MINUS: top */
    {4, 5, 7, 6}, /* K_PLUS: bottom */
    {0, 2, 6, 4}, /* I_MINUS */
    {0, 1, 5, 4}, /* J_MINUS */
    {1, 3, 7, 5}, /* I_PLUS */
    {2, 3, 7, 6}, /* J_PLUS */
};
static const int OPPOSITE[6] = {1, 0, 4, 5, 2, 3};
/* The neighbour across each face, as a step in i, j, k. */
static const int STEP[6][3] = {{0, 0, -1}, {0, 0, 1}, {-1, 0, 0}, {0, -1, 0}, {1, 0, 0}, {0, 1, 0}};
/* The 12 edges of a cell as pairs of corners. */
static const int EDGE[12][2] = {
    {0, 1}, {2, 3}, {4, 5}, {6, 7},
    {0, 2}, {1, 3}, {4, 6}, {5, 7},
    {0, 4}, {1, 5}, {2, 6}, {3, 7},
};

/* The cell edge along side v of a face, from corner FACE[face][v] to the next one. */
static int edge_of_side(int face, int v)
{
    int p = FACE[face][v], q = FACE[face][(v + 1) % 4];
    for (int e = 0; e < 12; e++)
        if ((p == EDGE[e][0] && q == EDGE[e][1]) || (p == EDGE[e][1] && q == EDGE[e][0])) return e;
    return -1;
}

static BraberenGridArray make_array(uint32_t type, uint32_t count, size_t itemSize)
{
    BraberenGridArray a;
    a.Type = type;
    a.Count = count;
    a.ClearNeeded = 1;
    a.DataPtr = count ? malloc(count * itemSize) : NULL; /* C# frees only what it counts */
    return a;
}

static BraberenGridArray copy_array(uint32_t type, uint32_t count, const void *data, size_t itemSize)
{
    BraberenGridArray a = make_array(type, count, itemSize);
    if (count) memcpy(a.DataPtr, data, count * itemSize);
    return a;
}

static void cell_ijk(const Grid *g, uint32_t cell, uint32_t *i, uint32_t *j, uint32_t *k)
{
    *k = cell / (g->nx * g->ny);
    cell -= *k * g->nx * g->ny;
    *j = cell / g->nx;
    *i = cell - *j * g->nx;
}

static int counts(const Grid *g, const int *isAct, uint32_t cell)
{
    return g->global2focus[cell] != NONE && (isAct == NULL || isAct[cell] != 0);
}

static uint32_t neighbour(const Grid *g, uint32_t cell, int face)
{
    uint32_t i, j, k;
    cell_ijk(g, cell, &i, &j, &k);
    long ni = (long)i + STEP[face][0], nj = (long)j + STEP[face][1], nk = (long)k + STEP[face][2];
    if (ni < 0 || nj < 0 || nk < 0 || ni >= g->nx || nj >= g->ny || nk >= g->nz) return NONE;
    return (uint32_t)((nk * g->ny + nj) * g->nx + ni);
}

static void centre(const Grid *g, uint32_t cell, double c[3])
{
    c[0] = c[1] = c[2] = 0;
    for (int n = 0; n < 8; n++)
        for (int d = 0; d < 3; d++) c[d] += g->corners[cell * 24 + n * 3 + d] / 8;
}

/* Numbers the focused cells, finds each half-border's twin and the external border. */
static void focus(Grid *g, const uint8_t *flags)
{
    free(g->focus2global);
    free(g->twins);
    free(g->external);
    g->nfocus = 0;
    for (uint32_t c = 0; c < g->ncells; c++) g->nfocus += flags[c] != 0;
    g->focus2global = malloc((g->nfocus ? g->nfocus : 1) * sizeof(uint32_t));
    for (uint32_t c = 0, f = 0; c < g->ncells; c++) {
        g->global2focus[c] = flags[c] ? f : NONE;
        if (flags[c]) g->focus2global[f++] = c;
    }
    g->twins = malloc((g->nfocus ? g->nfocus : 1) * 6 * sizeof(uint32_t));
    g->external = malloc((g->nfocus ? g->nfocus : 1) * 6 * sizeof(uint32_t));
    g->nexternal = 0;
    for (uint32_t f = 0; f < g->nfocus; f++)
        for (int face = 0; face < 6; face++) {
            uint32_t n = neighbour(g, g->focus2global[f], face);
            uint32_t twin = n != NONE && g->global2focus[n] != NONE ? g->global2focus[n] * 6 + OPPOSITE[face] : NONE;
            g->twins[f * 6 + face] = twin;
            if (twin == NONE) g->external[g->nexternal++] = f * 6 + face;
        }
}

void *CreatEmptyCornerPointGrid(uint32_t Nx, uint32_t Ny, uint32_t Nz)
{
    Grid *g = calloc(1, sizeof(Grid));
    g->nx = Nx;
    g->ny = Ny;
    g->nz = Nz;
    g->ncells = Nx * Ny * Nz;
    g->corners = calloc((size_t)g->ncells * 24 + 1, sizeof(double));
    g->hasCorners = calloc(g->ncells + 1, 1);
    g->global2focus = malloc((g->ncells + 1) * sizeof(uint32_t));
    for (uint32_t c = 0; c < g->ncells; c++) g->global2focus[c] = NONE;
    return g;
}

void DeleteGrid(void *ptr)
{
    Grid *g = ptr;
    if (g == NULL) return;
    free(g->corners);
    free(g->hasCorners);
    free(g->focus2global);
    free(g->global2focus);
    free(g->twins);
    free(g->external);
    free(g);
}

void DeleteArray(void *ptr, uint32_t Type)
{
    (void)Type; /* every array is malloc'ed, whatever its element type */
    free(ptr);
}

int ConstructFromEclipsePillarFormat(void *grid, const double *coord, const double *zcorn)
{
    Grid *g = grid;
    for (uint32_t cell = 0; cell < g->ncells; cell++) {
        uint32_t i, j, k;
        cell_ijk(g, cell, &i, &j, &k);
        for (int c = 0; c < 8; c++) {
            int a = c & 1, b = (c >> 1) & 1, s = c >> 2;
            const double *p = coord + 6 * ((j + b) * (g->nx + 1) + i + a);
            double z = zcorn[((2 * k + s) * 2 * g->ny + 2 * j + b) * 2 * g->nx + 2 * i + a];
            double t = p[5] != p[2] ? (z - p[2]) / (p[5] - p[2]) : 0;
            double *xyz = g->corners + cell * 24 + c * 3;
            xyz[0] = p[0] + t * (p[3] - p[0]);
            xyz[1] = p[1] + t * (p[4] - p[1]);
            xyz[2] = z;
        }
        g->hasCorners[cell] = 1;
    }
    focus(g, g->hasCorners);
    return 1;
}

int ConstructFromPbrsFormat(void *grid, const int *isValid, const double *nodeCoordinates, const uint32_t *focusdCell2NodeIndex)
{
    Grid *g = grid;
    uint32_t v = 0;
    for (uint32_t cell = 0; cell < g->ncells; cell++) {
        g->hasCorners[cell] = isValid[cell] != 0;
        if (!isValid[cell]) continue;
        for (int c = 0; c < 8; c++)
            memcpy(g->corners + cell * 24 + c * 3, nodeCoordinates + 3 * focusdCell2NodeIndex[v * 8 + c], 3 * sizeof(double));
        v++;
    }
    focus(g, g->hasCorners);
    return 1;
}

void SparseGridCompression(void *grid, uint32_t cellnumber, const int *IsValid)
{
    Grid *g = grid;
    uint8_t *flags = calloc(g->ncells + 1, 1);
    for (uint32_t c = 0; c < cellnumber && c < g->ncells; c++) flags[c] = IsValid[c] != 0;
    focus(g, flags);
    free(flags);
}

uint32_t FocusdCellsCount(void *grid)
{
    return ((Grid *)grid)->nfocus;
}

int IsDenseGrid(void *grid)
{
    Grid *g = grid;
    return g->nfocus == g->ncells;
}

uint32_t FocusdIndex2GlobalIndex(void *grid, uint32_t focusdId)
{
    Grid *g = grid;
    return focusdId < g->nfocus ? g->focus2global[focusdId] : NONE;
}

uint32_t GlobalIndex2FocusdIndex(void *grid, uint32_t globalId)
{
    Grid *g = grid;
    return globalId < g->ncells ? g->global2focus[globalId] : NONE;
}

uint32_t GlobalIndexArray2FocusdIndex(void *grid, uint32_t *array, uint32_t cellCount)
{
    uint32_t n = 0;
    for (uint32_t m = 0; m < cellCount; m++) {
        uint32_t f = GlobalIndex2FocusdIndex(grid, array[m]);
        if (f != NONE) array[n++] = f;
    }
    return n;
}

void OriginalExternalOverwrite(void *grid, uint32_t BorderFoundCount, const uint32_t *ExternalBorder)
{
    Grid *g = grid;
    free(g->external);
    g->external = malloc((BorderFoundCount ? BorderFoundCount : 1) * sizeof(uint32_t));
    memcpy(g->external, ExternalBorder, BorderFoundCount * sizeof(uint32_t));
    g->nexternal = BorderFoundCount;
}

int GetCornerPointGridCellCenter(void *grid, uint32_t i, uint32_t j, uint32_t k, double *x, double *y, double *z)
{
    Grid *g = grid;
    if (i >= g->nx || j >= g->ny || k >= g->nz) return 0;
    uint32_t cell = (k * g->ny + j) * g->nx + i;
    if (g->global2focus[cell] == NONE) return 0;
    double c[3];
    centre(g, cell, c);
    *x = c[0];
    *y = c[1];
    *z = c[2];
    return 1;
}

/* x y z of each given cell's centre; NaN for a cell out of range or without corners. */
BraberenGridArray GetCenters(void *grid, uint32_t number, const uint32_t *array)
{
    Grid *g = grid;
    BraberenGridArray r = make_array(TYPE_DOUBLE, number * 3, sizeof(double));
    double *out = r.DataPtr;
    for (uint32_t m = 0; m < number; m++) {
        if (array[m] < g->ncells && g->hasCorners[array[m]])
            centre(g, array[m], out + 3 * m);
        else
            out[3 * m] = out[3 * m + 1] = out[3 * m + 2] = NAN;
    }
    return r;
}

BraberenGeneralizedGridDataMembers Takeover(void *grid)
{
    Grid *g = grid;
    uint32_t nf = g->nfocus, nhb = nf * 6, ned = nf * 12, nno = nf * 8;
    BraberenGeneralizedGridDataMembers m;
    memset(&m, 0, sizeof m);
    m.NumberOfCells = g->ncells;
    m.NumberOfFocusdCells = nf;
    m.NumberOfCell2HalfBordersArray = nhb;
    m.NumberOfHalfBorders = nhb;
    m.NumberOfHalfBorder2EdgesArray = nhb * 4;
    m.NumberOfEdges = ned;
    m.NumberOfEdge2NodesArray = ned * 2;
    m.NumberOfEdge2HalfBordersArray = ned * 2;
    m.NumberOfNodes = nno;

    m.Cell2HalfBordersStartArray = make_array(TYPE_UINT, nf + 1, sizeof(uint32_t));
    m.HalfBorder2CellsArray = make_array(TYPE_UINT, nhb, sizeof(uint32_t));
    m.HalfBorder2EdgesArray = make_array(TYPE_UINT, nhb * 4, sizeof(uint32_t));
    m.HalfBorder2EdgesStartArray = make_array(TYPE_UINT, nhb + 1, sizeof(uint32_t));
    m.Edge2NodesArray = make_array(TYPE_UINT, ned * 2, sizeof(uint32_t));
    m.Edge2HalfBordersArray = make_array(TYPE_UINT, ned * 2, sizeof(uint32_t));
    m.Edge2HalfBordersStartArray = make_array(TYPE_UINT, ned + 1, sizeof(uint32_t));
    m.NodesCoordinatesArray = make_array(TYPE_DOUBLE, nno * 3, sizeof(double));
    uint32_t *c2hs = m.Cell2HalfBordersStartArray.DataPtr, *hb2c = m.HalfBorder2CellsArray.DataPtr;
    uint32_t *hb2e = m.HalfBorder2EdgesArray.DataPtr, *hb2es = m.HalfBorder2EdgesStartArray.DataPtr;
    uint32_t *e2n = m.Edge2NodesArray.DataPtr, *e2hb = m.Edge2HalfBordersArray.DataPtr;
    uint32_t *e2hbs = m.Edge2HalfBordersStartArray.DataPtr;
    double *nodes = m.NodesCoordinatesArray.DataPtr;

    for (uint32_t f = 0; f < nf; f++) {
        uint32_t cell = g->focus2global[f];
        c2hs[f] = f * 6;
        memcpy(nodes + f * 24, g->corners + cell * 24, 24 * sizeof(double));
        int borders[12] = {0}; /* half-borders found so far along each edge */
        for (int e = 0; e < 12; e++) {
            uint32_t id = f * 12 + e;
            e2n[id * 2] = f * 8 + EDGE[e][0];
            e2n[id * 2 + 1] = f * 8 + EDGE[e][1];
            e2hbs[id] = id * 2;
        }
        for (int face = 0; face < 6; face++) {
            uint32_t hb = f * 6 + face;
            hb2c[hb] = cell;
            hb2es[hb] = hb * 4;
            for (int v = 0; v < 4; v++) {
                int e = edge_of_side(face, v);
                hb2e[hb * 4 + v] = f * 12 + e;
                e2hb[(f * 12 + e) * 2 + borders[e]++] = hb;
            }
        }
    }
    c2hs[nf] = nhb;
    hb2es[nhb] = nhb * 4;
    e2hbs[ned] = ned * 2;
    m.HalfBorder2TwinsArray = copy_array(TYPE_UINT, nhb, g->twins, sizeof(uint32_t));
    m.ExternalBorder = copy_array(TYPE_UINT, g->nexternal, g->external, sizeof(uint32_t));
    m.FocusdCellsIndex = copy_array(TYPE_UINT, nf, g->focus2global, sizeof(uint32_t));
    return m;
}

/* Rebuilds the grid from taken-over data: the focused cells, their nodes and the external
 * border. The arrays are pinned only during the call, so everything is copied. */
void Bestow(void *grid, BraberenGeneralizedGridDataMembers core)
{
    Grid *g = grid;
    const uint32_t *focusd = core.FocusdCellsIndex.DataPtr;
    const double *nodes = core.NodesCoordinatesArray.DataPtr;
    uint8_t *flags = calloc(g->ncells + 1, 1);
    for (uint32_t f = 0; f < core.FocusdCellsIndex.Count; f++) {
        uint32_t cell = focusd[f];
        flags[cell] = 1;
        g->hasCorners[cell] = 1;
        memcpy(g->corners + cell * 24, nodes + f * 24, 24 * sizeof(double));
    }
    focus(g, flags);
    free(flags);
    OriginalExternalOverwrite(g, core.ExternalBorder.Count, core.ExternalBorder.DataPtr);
}

static void face_normal(const Grid *g, uint32_t hb, double nrm[3])
{
    uint32_t cell = g->focus2global[hb / 6];
    const int *v = FACE[hb % 6];
    const double *cs = g->corners + cell * 24;
    double fc[3] = {0, 0, 0}, cc[3];
    nrm[0] = nrm[1] = nrm[2] = 0;
    for (int m = 0; m < 4; m++) { /* Newell's method */
        const double *p = cs + v[m] * 3, *q = cs + v[(m + 1) % 4] * 3;
        nrm[0] += (p[1] - q[1]) * (p[2] + q[2]);
        nrm[1] += (p[2] - q[2]) * (p[0] + q[0]);
        nrm[2] += (p[0] - q[0]) * (p[1] + q[1]);
        for (int d = 0; d < 3; d++) fc[d] += p[d] / 4;
    }
    centre(g, cell, cc);
    double out = 0, len = sqrt(nrm[0] * nrm[0] + nrm[1] * nrm[1] + nrm[2] * nrm[2]);
    for (int d = 0; d < 3; d++) out += nrm[d] * (fc[d] - cc[d]);
    for (int d = 0; d < 3; d++) nrm[d] = (out < 0 ? -nrm[d] : nrm[d]) / (len > 0 ? len : 1);
}

BraberenGridArray GetHalfBordersNormal(void *grid, uint32_t Count, const uint32_t *HalfBorderId)
{
    BraberenGridArray r = make_array(TYPE_DOUBLE, Count * 3, sizeof(double));
    for (uint32_t m = 0; m < Count; m++) face_normal(grid, HalfBorderId[m], (double *)r.DataPtr + 3 * m);
    return r;
}

BraberenGridHalfBordersGeometry GetHalfBordersGeometry(void *grid, uint32_t Count, const uint32_t *HalfBorderId)
{
    Grid *g = grid;
    BraberenGridHalfBordersGeometry r;
    r.PolygonStartPos = make_array(TYPE_UINT, Count + 1, sizeof(uint32_t));
    r.EdgeDirection = make_array(TYPE_INT, Count * 4, sizeof(int));
    r.VertexX = make_array(TYPE_DOUBLE, Count * 4, sizeof(double));
    r.VertexY = make_array(TYPE_DOUBLE, Count * 4, sizeof(double));
    r.VertexZ = make_array(TYPE_DOUBLE, Count * 4, sizeof(double));
    uint32_t *start = r.PolygonStartPos.DataPtr;
    int *dir = r.EdgeDirection.DataPtr;
    double *vx = r.VertexX.DataPtr, *vy = r.VertexY.DataPtr, *vz = r.VertexZ.DataPtr;
    for (uint32_t m = 0; m < Count; m++) {
        uint32_t hb = HalfBorderId[m], cell = g->focus2global[hb / 6];
        const int *v = FACE[hb % 6];
        start[m] = m * 4;
        for (int n = 0; n < 4; n++) {
            const double *p = g->corners + cell * 24 + v[n] * 3;
            vx[m * 4 + n] = p[0];
            vy[m * 4 + n] = p[1];
            vz[m * 4 + n] = p[2];
            dir[m * 4 + n] = EDGE[edge_of_side(hb % 6, n)][0] == v[n] ? 1 : -1;
        }
    }
    start[Count] = Count * 4;
    return r;
}

static BraberenGridOuterSurfaceGeometry surface(uint32_t n, const uint32_t *hbs, const uint32_t *cells)
{
    BraberenGridOuterSurfaceGeometry r;
    r.HalfBorders = copy_array(TYPE_UINT, n, hbs, sizeof(uint32_t));
    r.IncidentCells = copy_array(TYPE_UINT, n, cells, sizeof(uint32_t));
    return r;
}

/* Per column, the K_MINUS half-border of its topmost counted cell. */
BraberenGridOuterSurfaceGeometry GetPolygenFromTop(void *grid, const int *IsAct)
{
    Grid *g = grid;
    uint32_t *hbs = malloc((g->nx * g->ny + 1) * sizeof(uint32_t)), *cells = malloc((g->nx * g->ny + 1) * sizeof(uint32_t)), n = 0;
    for (uint32_t col = 0; col < g->nx * g->ny; col++)
        for (uint32_t k = 0; k < g->nz; k++) {
            uint32_t cell = k * g->nx * g->ny + col;
            if (!counts(g, IsAct, cell)) continue;
            hbs[n] = g->global2focus[cell] * 6;
            cells[n++] = cell;
            break;
        }
    BraberenGridOuterSurfaceGeometry r = surface(n, hbs, cells);
    free(hbs);
    free(cells);
    return r;
}

/* The half-borders of counted cells whose neighbour is missing or does not count. */
BraberenGridOuterSurfaceGeometry GetExternalPolygen(void *grid, const int *IsAct, int UseExactMethod)
{
    Grid *g = grid;
    (void)UseExactMethod; /* both methods give the exact border here */
    uint32_t *hbs = malloc((g->nfocus * 6 + 1) * sizeof(uint32_t)), *cells = malloc((g->nfocus * 6 + 1) * sizeof(uint32_t)), n = 0;
    for (uint32_t f = 0; f < g->nfocus; f++) {
        uint32_t cell = g->focus2global[f];
        if (!counts(g, IsAct, cell)) continue;
        for (int face = 0; face < 6; face++) {
            uint32_t nb = neighbour(g, cell, face);
            if (nb != NONE && counts(g, IsAct, nb)) continue;
            hbs[n] = f * 6 + face;
            cells[n++] = cell;
        }
    }
    BraberenGridOuterSurfaceGeometry r = surface(n, hbs, cells);
    free(hbs);
    free(cells);
    return r;
}

/* direction 0, 1, 2 = I, J, K: the I_MINUS, J_MINUS, K_MINUS half-borders of the counted
 * cells at that step. */
BraberenGridOuterSurfaceGeometry GetProfileWithDirection(void *grid, uint32_t stepInDirection, uint32_t direction, const int *IsAct)
{
    static const int FACE_OF_DIRECTION[3] = {2, 3, 0};
    Grid *g = grid;
    uint32_t *hbs = malloc((g->ncells + 1) * sizeof(uint32_t)), *cells = malloc((g->ncells + 1) * sizeof(uint32_t)), n = 0;
    for (uint32_t cell = 0; cell < g->ncells && direction < 3; cell++) {
        uint32_t ijk[3];
        cell_ijk(g, cell, &ijk[0], &ijk[1], &ijk[2]);
        if (ijk[direction] != stepInDirection || !counts(g, IsAct, cell)) continue;
        hbs[n] = g->global2focus[cell] * 6 + FACE_OF_DIRECTION[direction];
        cells[n++] = cell;
    }
    BraberenGridOuterSurfaceGeometry r = surface(n, hbs, cells);
    free(hbs);
    free(cells);
    return r;
}

/* Each pillar runs through the corners that lie on it, from the shallowest to the deepest. */
BraberenGridArray ReverseBuildCoord(void *grid)
{
    Grid *g = grid;
    uint32_t npillars = (g->nx + 1) * (g->ny + 1);
    BraberenGridArray r = make_array(TYPE_DOUBLE, npillars * 6, sizeof(double));
    double *coord = r.DataPtr;
    for (uint32_t pj = 0; pj <= g->ny; pj++)
        for (uint32_t pi = 0; pi <= g->nx; pi++) {
            double *p = coord + 6 * (pj * (g->nx + 1) + pi);
            const double *top = NULL, *bottom = NULL;
            for (int b = 0; b < 2; b++)
                for (int a = 0; a < 2; a++) {
                    long i = (long)pi - a, j = (long)pj - b;
                    if (i < 0 || j < 0 || i >= g->nx || j >= g->ny) continue;
                    for (uint32_t k = 0; k < g->nz; k++) {
                        uint32_t cell = (k * g->ny + j) * g->nx + i;
                        if (!g->hasCorners[cell]) continue;
                        for (int s = 0; s < 2; s++) {
                            const double *xyz = g->corners + cell * 24 + (a + 2 * b + 4 * s) * 3;
                            if (top == NULL || xyz[2] < top[2]) top = xyz;
                            if (bottom == NULL || xyz[2] > bottom[2]) bottom = xyz;
                        }
                    }
                }
            for (int d = 0; d < 3; d++) {
                p[d] = top ? top[d] : 0;
                p[3 + d] = bottom ? bottom[d] : 0;
            }
        }
    return r;
}

BraberenGridArray ReverseBuildZcorn(void *grid)
{
    Grid *g = grid;
    BraberenGridArray r = make_array(TYPE_DOUBLE, g->ncells * 8, sizeof(double));
    double *zcorn = r.DataPtr;
    for (uint32_t cell = 0; cell < g->ncells; cell++) {
        uint32_t i, j, k;
        cell_ijk(g, cell, &i, &j, &k);
        for (int c = 0; c < 8; c++) {
            int a = c & 1, b = (c >> 1) & 1, s = c >> 2;
            zcorn[((2 * k + s) * 2 * g->ny + 2 * j + b) * 2 * g->nx + 2 * i + a] =
                g->hasCorners[cell] ? g->corners[cell * 24 + c * 3 + 2] : 0;
        }
    }
    return r;
}
