/*
 * Groups a part id with a neighbouring cell id and component id.
 */
using BRABEREN.Management;

namespace BRABEREN.GridSystem
{
    public struct ConnectionInformation
    {
        private int PartsId;
        private int NeighborCellId;
        private int NeighborComponentId;
    }
}
