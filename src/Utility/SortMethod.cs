namespace ZaldaVel.Utility
{
    enum SortMethod
    {
        Name,
        Status
    }
}
