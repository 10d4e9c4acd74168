/*
 * Internal minion kinds: Skeleton 0, Hound 1 and Golem 2.
 */
namespace TorleLix.Common;

internal enum Minion {
	Skeleton,
	Hound,
	Golem
}
