/*
 * Supplies the current UTC clock to code that takes an IServerTime.
 */
namespace GalneRo 
{
    public class ServerTime : IServerTime
    {
        public System.DateTime GetServerTime() => System.DateTime.UtcNow;
    }
}
