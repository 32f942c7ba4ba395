// Stand-in for the outside checkers AI that ChessBoardHandler drives. No served package plays CheckersGameState's board string,
// so this is a small working engine on it: 64 characters, index 0 = a8 row by row to 63 = h1, 'n' empty, 'r' white man
// (moving toward a8's row), 'b' black man (moving toward h1's row), upper case a king; the side is named by the turn colour
// ("rwhite" / "black"), whose first letter is its piece letter. Men step and jump diagonally forward, kings both ways; a jump
// goes on while the jumping piece can take again, and a man that reaches the far row is crowned and stops. CheckersGameState
// makes no rule that a capture must be taken, so a capture is one legal move among the others.
using System;
using System.Collections.Generic;

public class CheckersEngine
{
    const char Empty = 'n';
    readonly Random random = new Random();

    struct Play { public int from, to; public string board; }

    /// <summary>
    /// The whole board after a move of `turnColor`, or the same board when that side has no move. Strength below 1 picks any
    /// legal move at random; from 1 up it looks `strength` moves ahead (at most 6) by material, a random one among the best.
    /// </summary>
    public string GetNextMoveAsString(string board, string turnColor, int strength)
    {
        List<Play> plays = Plays(board, turnColor[0]);
        if (plays.Count == 0) return board;
        if (strength < 1) return plays[random.Next(plays.Count)].board;
        int depth = Math.Min(strength, 6);
        var best = new List<Play>();
        int bestScore = int.MinValue;
        foreach (Play play in plays)
        {
            int score = -Search(play.board, Opponent(turnColor[0]), depth - 1);
            if (score > bestScore) { bestScore = score; best.Clear(); }
            if (score == bestScore) best.Add(play);
        }
        return best[random.Next(best.Count)].board;
    }

    /// <summary>
    /// The board after `turnColor` plays `move` ("c3d4", "e3c5", "a1e5" for a multi-jump, "k:b2a1" when it crowns); the same
    /// board when no legal move goes from that square to that one.
    /// </summary>
    public string ProcessMove(string board, string turnColor, string move)
    {
        if (move.StartsWith("k:")) move = move.Substring(2);
        if (move.Length < 4) return board;
        int from = Index(move.Substring(0, 2)), to = Index(move.Substring(2, 2));
        foreach (Play play in Plays(board, turnColor[0]))
            if (play.from == from && play.to == to) return play.board;
        return board;
    }

    /// <summary>Negamax by material (man 100, king 150) for `side`; a side without a move has lost.</summary>
    int Search(string board, char side, int depth)
    {
        if (depth == 0) return Material(board, side);
        List<Play> plays = Plays(board, side);
        if (plays.Count == 0) return -10000 - depth;
        int best = int.MinValue;
        foreach (Play play in plays) best = Math.Max(best, -Search(play.board, Opponent(side), depth - 1));
        return best;
    }

    static int Material(string board, char side)
    {
        int score = 0;
        foreach (char c in board)
        {
            if (c == Empty) continue;
            int value = char.IsUpper(c) ? 150 : 100;
            score += char.ToLower(c) == side ? value : -value;
        }
        return score;
    }

    static char Opponent(char side) { return side == 'r' ? 'b' : 'r'; }

    static int Index(string square) { return (8 - (square[1] - '0')) * 8 + (square[0] - 'a'); }

    /// <summary>Every legal move of `side`: steps, and jumps followed to their end.</summary>
    static List<Play> Plays(string board, char side)
    {
        var plays = new List<Play>();
        for (int i = 0; i < 64; i++)
        {
            if (char.ToLower(board[i]) != side) continue;
            char[] cells = board.ToCharArray();
            cells[i] = Empty;
            Jumps(cells, i, i, board[i], side, false, plays);
            foreach (int[] d in Directions(board[i], side))
            {
                int r = i / 8 + d[0], c = i % 8 + d[1];
                if (r < 0 || r > 7 || c < 0 || c > 7 || board[r * 8 + c] != Empty) continue;
                cells[r * 8 + c] = Crowned(board[i], side, r);
                plays.Add(new Play { from = i, to = r * 8 + c, board = new string(cells) });
                cells[r * 8 + c] = Empty;
            }
        }
        return plays;
    }

    /// <summary>Follows every jump of `piece` (lifted off the board) from `at`; a sequence ends where it can't jump again or
    /// where a man is crowned. A king's ring of jumps back to its own square is left out: the caller reads a move from the
    /// squares that changed, and that one leaves the mover's square as it was.</summary>
    static void Jumps(char[] cells, int from, int at, char piece, char side, bool jumped, List<Play> plays)
    {
        bool more = false;
        foreach (int[] d in Directions(piece, side))
        {
            int r = at / 8 + d[0], c = at % 8 + d[1], r2 = r + d[0], c2 = c + d[1];
            if (r2 < 0 || r2 > 7 || c2 < 0 || c2 > 7) continue;
            char over = cells[r * 8 + c];
            if (over == Empty || char.ToLower(over) == side || cells[r2 * 8 + c2] != Empty) continue;
            more = true;
            char landed = Crowned(piece, side, r2);
            cells[r * 8 + c] = Empty;
            if (landed != piece)
            {
                cells[r2 * 8 + c2] = landed;
                plays.Add(new Play { from = from, to = r2 * 8 + c2, board = new string(cells) });
                cells[r2 * 8 + c2] = Empty;
            }
            else Jumps(cells, from, r2 * 8 + c2, piece, side, true, plays);
            cells[r * 8 + c] = over;
        }
        if (!more && jumped && at != from)
        {
            cells[at] = piece;
            plays.Add(new Play { from = from, to = at, board = new string(cells) });
            cells[at] = Empty;
        }
    }

    /// <summary>A man that reaches the far row (row 0 for white, row 7 for black) becomes a king.</summary>
    static char Crowned(char piece, char side, int row)
    {
        return row == (side == 'r' ? 0 : 7) ? char.ToUpper(piece) : piece;
    }

    static IEnumerable<int[]> Directions(char piece, char side)
    {
        int forward = side == 'r' ? -1 : 1;
        yield return new[] { forward, -1 };
        yield return new[] { forward, 1 };
        if (char.IsUpper(piece)) { yield return new[] { -forward, -1 }; yield return new[] { -forward, 1 }; }
    }
}
