/*
 * Internal three-step quality scale, Bad 0, Medium 1 and Good 2, visible only inside its assembly.
 */
namespace TorleLix.Common;

internal enum HarpQuality {
	Bad,
	Medium,
	Good
}
