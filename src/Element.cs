/*
 * Three elements numbered from 0, so Fire is also the default value.
 */
namespace TorleLix.Common;

public enum Element {
	Fire,
	Cold,
	Lightning
}
