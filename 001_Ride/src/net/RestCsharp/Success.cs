/*
 * Internal callback taking a result of type T; T is contravariant, so a Success<object> fits where
 * a Success<string> is expected.
 */
namespace Ride.net.RestCsharp
{
    delegate void Success<in T>(T data);
}
