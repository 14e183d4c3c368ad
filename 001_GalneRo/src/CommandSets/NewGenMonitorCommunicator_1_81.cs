/*
 * New-generation command set for firmware 1.81 or later, using "M_"-prefixed command names; other
 * members come from BaseMonitorCommunicator.
 */
namespace GalneRo.CommandSets
{
    public class NewGenMonitorCommunicator_1_81 : BaseMonitorCommunicator
    {
        public override bool NewGeneration => true;

        public override int Major => 1;

        public override int Minor => 81;

        public override string HeaderCommand => "M_DBHDRCM";

        public override string NextIndexCommand => "M_DBPOSDATE";

        public override string SampleCommand => "M_DBPRINTPOS";
    }
}
