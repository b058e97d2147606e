namespace 열
{
    public static class 열
    {
        /// <summary>
        /// The UI's virtual width; ScreenResolution derives the virtual height from it.
        /// </summary>
        public const int 얇 = 1000;
    }
}
