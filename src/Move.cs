/*
 * Holds a chess move as from and to square indexes plus a promotion code, and converts it to and
 * from coordinate text such as "e2e4" or "e7e8q". Squares run 0 to 63 with rank 8 as row 0, so
 * index = (8 - rank) * 8 + file. ParseCAN and ToString use the same mapping, so the two
 * round-trip.
 */
using System;
using System.Text;

internal struct Move {
    public byte from, to, promote;
    public byte bits;

    /// <summary>
    /// Every field is zero, so this value matches a move from a8 to a8 with no promotion.
    /// </summary>
    public static Move Empty {
        get {
            Move move;
            move.from = 0;
            move.to = 0;
            move.promote = 0;
            move.bits = 0;
            return move;
        }
    }

    public static Move ParseCAN(string can)
    {
        Move move = new Move();
        try
        {
            if (can != null && can.Length >= 4)
            {
                // Example "e2": file 'e' - 'a' = 4 and (8 - 2) << 3 = 48, so the index is 52.
                move.from = (byte)(((8 - (can[1] - '0')) << 3) + (can[0] - 'a'));
                move.to = (byte)(((8 - (can[3] - '0')) << 3) + (can[2] - 'a'));
            }
            // A fifth character maps q, r, b and n to 4, 3, 2 and 1; any other letter leaves
            // promote at 0.
            if (can != null && can.Length >= 5)
            {
                switch (can[4])
                {
                    case 'q':
                        move.promote = (byte)4;
                        break;
                    case 'r':
                        move.promote = (byte)3;
                        break;
                    case 'b':
                        move.promote = (byte)2;
                        break;
                    case 'n':
                        move.promote = (byte)1;
                        break;
                }
            }
        }
        catch (Exception)
        {
        }
        return move;
    }

    public override string ToString() {
        // A move equal to Empty returns null rather than "a8a8".
        if (this == Move.Empty) {
            return null;
        }

        StringBuilder sb = new StringBuilder(5);
        sb.Append((char)((from & 0x7) + 'a'));
        // Example index 52: 52 & 7 = 4 gives 'e', and 8 - (52 >> 3) = 2 gives '2'.
        sb.Append((char)(8 - (from >> 3) + '0'));
        sb.Append((char)((to & 0x7) + 'a'));
        sb.Append((char)(8 - (to >> 3) + '0'));
        switch (promote) {
            case 4:
                sb.Append('q');
                break;
            case 3:
                sb.Append('r');
                break;
            case 2:
                sb.Append('b');
                break;
            case 1:
                sb.Append('n');
                break;
        }
        return sb.ToString();
    }

    /// <summary>
    /// Only from, to and promote are compared; bits is ignored, so moves that differ only in bits
    /// are equal.
    /// </summary>
    public static bool operator ==(Move m1, Move m2) {
        return m1.from == m2.from && m1.to == m2.to && m1.promote == m2.promote;
    }

    public static bool operator !=(Move m1, Move m2) {
        return m1.from != m2.from || m1.to != m2.to || m1.promote != m2.promote;
    }
}
