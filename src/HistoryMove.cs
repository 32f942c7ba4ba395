/// <summary>
/// Record pairing a move with its capture, castle, ep and fifty integers.
/// </summary>
struct HistoryMove
{
    public Move move;
    public int capture;
    public int castle;
    public int ep;
    public int fifty;
}
