namespace Core
{
    public static class UIConstants
    {
        /// <summary>
        /// The UI's virtual width; ScreenResolution derives the virtual height from it.
        /// </summary>
        public const int VirtualWidth = 1000;
    }
}
