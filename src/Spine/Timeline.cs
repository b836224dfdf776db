/*
 * Spine timeline contract, applied to a skeleton between lastTime and time with an event list and
 * alpha.
 */
namespace Spine {
	public interface Timeline {
		void Apply (Skeleton skeleton, float lastTime, float time, ExposedList<Event> events, float alpha);
	}
}
