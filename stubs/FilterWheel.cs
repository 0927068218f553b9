// Stand-in for ASCOM.DriverAccess.FilterWheel, the ASCOM Platform's access to a filter wheel
// driver, which no package registry serves. It plays one wheel that holds its position and does
// nothing more; on a machine with the ASCOM Platform, reference its assembly instead.
namespace ASCOM.DriverAccess
{
    public class FilterWheel
    {
        public FilterWheel(string driverId)
        {
        }

        public bool Connected { get; set; }

        // Zero-based; a real wheel reports -1 while it moves.
        public short Position { get; set; }
    }
}
