namespace BELTENIA
{
    public static class ExtString
    {
        /// <summary>
        /// The number the text holds, or 0 when it holds none.
        /// </summary>
        public static int ToInt32(string str)
        {
            int result;
            int.TryParse(str, out result);
            return result;
        }
    }
}
