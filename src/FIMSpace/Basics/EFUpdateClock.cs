/*
 * Three update clocks: Update 0, LateUpdate 1 and FixedUpdate 2.
 */
namespace FIMSpace.Basics {
	public enum EFUpdateClock {
		Update,
		LateUpdate,
		FixedUpdate
	}
}
