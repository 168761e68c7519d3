namespace ZaldaVel
{
    enum NotifyResponse
    {
        Ok,
        Error,
        Timeout,
        Paused
    }
}
