/*
 * Declares an empty public class with no members.
 */
using System.Security.Permissions;

namespace Ride.util{
	public class TextInputHelper{
	}
}
