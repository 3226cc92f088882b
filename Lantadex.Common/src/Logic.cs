namespace Lantadex.Common {
    public class Logic {
        /// <summary>
        /// Uses string equality, so the match is case-sensitive; an empty list returns false.
        /// </summary>
        public static bool IsIn(string val, params string[] toCompare) {
            string t;
            foreach (string t_loopVariable in toCompare) {
                t = t_loopVariable;
                if (t == val) {
                    return true;
                }
            }
            return false;
        }
    }
}
