namespace ObriNix
{
    // The control's languages, as LANGUAGES gives them
    public enum Language
    {
        ENGLISH = 0,
        SIMPLECHINESE = 1,
        TRADITIONALCHINESE = 2,
    }
}
