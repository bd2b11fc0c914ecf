/*
 * Declares an empty class with a constructor that does nothing.
 */
namespace IxtaDor {
	public class TUJoy {
		public TUJoy() {
		}
	}
}
