namespace ZaldaVel
{
	/// <summary>
	/// Stanje povezave s storitvijo za beleženje.
	/// </summary>
	enum ConnectionStatus
	{
		Unknown,
		Ok,
		Bad,
		FetcherBad
	}
}
