/*
 * Login methods, InWorld or SFSSO, with None as the zero default.
 */
namespace TorleLix.Common;

public enum LoginType {
	None,
	InWorld,
	SFSSO
}
