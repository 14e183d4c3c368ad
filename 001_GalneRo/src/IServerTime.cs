/*
 * Supplies the server's current time, which can be compared with a monitor's clock.
 */
using System;

namespace GalneRo
{
    public interface IServerTime
    {
        DateTime GetServerTime();
    }
}
