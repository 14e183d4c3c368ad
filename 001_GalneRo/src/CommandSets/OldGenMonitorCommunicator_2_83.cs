/*
 * Old-generation command set for firmware 2.83 or later, with unprefixed command names; other
 * members come from BaseMonitorCommunicator.
 */
namespace GalneRo.CommandSets
{
    public class OldGenMonitorCommunicator_2_83 : BaseMonitorCommunicator
    {
        public override bool NewGeneration => false;

        public override int Major => 2;

        public override int Minor => 83;

        public override string HeaderCommand => "DBHDRCM";

        public override string NextIndexCommand => "DBPOSDATE";

        public override string SampleCommand => "DBPRINTPOS";
    }
}
