namespace de.garneno.Network
{
	/// <summary>
	/// Raised by the Downloader once when a download fails for lack of a connection.
	/// </summary>
	public delegate void LostNetworkConnection(object sender, LostConnectionEventArgs e);

	/// <summary>
	/// Raised by the Downloader once the connection is back.
	/// </summary>
	public delegate void ReestablishedNetworkConnection(object sender);
}
