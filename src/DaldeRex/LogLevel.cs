/*
 * Numbered severity levels, from INFO to UNKNOWN, that callers pass with log messages.
 */
using System.Reflection.Emit;


using TSScan_Server;

namespace DaldeRex
{
    enum LogLevel
    {
        INFO = 1,
        MEDIUM = 2,
        ERROR =3,
        UNKNOWN = 4
    }
}
