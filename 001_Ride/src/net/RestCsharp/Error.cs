/*
 * Callback delegate taking an error message; with no modifier it is internal to the assembly.
 */
using System;

namespace Ride.net.RestCsharp
{
    delegate void Error(String errMsg);
}
