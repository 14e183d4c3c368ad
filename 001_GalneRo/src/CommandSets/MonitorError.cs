/*
 * Codes reported through out parameters; GetError maps values 1 to 4 from the monitor's '#'
 * replies.
 */
namespace GalneRo.CommandSets
{
    public enum MonitorError : int
    {
        None = 0,
        UnrecognizedCommand = 1,
        UnauthorizedAccess = 2,
        InvalidParameter = 3,
        MissingParameter = 4,
        WrongReply = 5,
        NaN = 6,
        DatabankInconsistency = 7,
        InvalidDateTime = 8,
        EndOfDatabank = 9,
        EmptyDatabank = 10,
        UnknownError = 11,
    }
}
