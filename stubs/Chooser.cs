// Stand-in for ASCOM.Utilities.Chooser, the ASCOM Platform's driver chooser, which no package
// registry serves. It has one driver to offer, the stand-in filter wheel, and returns its id.
namespace ASCOM.Utilities
{
    public class Chooser
    {
        public string DeviceType { get; set; }

        public string Choose(string current)
        {
            return "StandIn.FilterWheel";
        }
    }
}
