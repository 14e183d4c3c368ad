/*
 * Plain data holder pairing a Duval triangle with gas names and zones.
 */
namespace CalistoView {
    public class DuvalTriangleInfo {
        public DuvalTriangle Triangle { get; set; }

        public string[] Gases { get; set; }

        public DuvalTriangleZone[] Zones { get; set; }
    }
}
