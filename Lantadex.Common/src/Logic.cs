/*
 * Tells whether a string matches any of a list of candidates.
 */
namespace Lantadex.Common {
    public class Logic {
        public static bool IsIn(string val, params string[] toCompare) {
            foreach (string t in toCompare) {
                // Uses string ==, which compares values case-sensitively; an empty list gives
                // false.
                if (t == val) {
                    return true;
                }
            }
            return false;
        }
    }
}
