// Stand-in for the outside chess AI that ChessBoardHandler drives: it hands on to Debian's `stockfish` (package "stockfish",
// installed as /usr/games/stockfish) over UCI. A FEN goes in, one move in coordinate notation ("e2e4") comes out.
using System;
using System.Diagnostics;
using System.IO;

public class ChessEngine
{
    /// <summary>Thinking time for one move, in milliseconds.</summary>
    public const int MoveTimeMs = 100;

    /// <summary>
    /// The best move for the side to move in `fen`, as its from and to squares (4 characters; a promotion's piece letter is
    /// left off). `strength` is Stockfish's "Skill Level" (0 weakest .. 20). Empty when the side to move has no move.
    /// </summary>
    public string GetNextMoveAsString(string fen, int strength)
    {
        var start = new ProcessStartInfo(Binary())
        {
            RedirectStandardInput = true,
            RedirectStandardOutput = true,
            UseShellExecute = false,
            CreateNoWindow = true,
        };
        using (Process stockfish = Process.Start(start))
        {
            TextWriter input = stockfish.StandardInput;
            input.WriteLine("uci");
            input.WriteLine("setoption name Skill Level value " + Math.Max(0, Math.Min(20, strength)));
            input.WriteLine("position fen " + Castling(fen));
            input.WriteLine("go movetime " + MoveTimeMs);
            input.Flush();
            string move = string.Empty;
            string line;
            while ((line = stockfish.StandardOutput.ReadLine()) != null)
            {
                if (!line.StartsWith("bestmove ", StringComparison.Ordinal)) continue;
                string best = line.Split(' ')[1];
                if (best.Length >= 4 && best != "(none)") move = best.Substring(0, 4);
                break;
            }
            input.WriteLine("quit");
            input.Flush();
            if (!stockfish.WaitForExit(5000)) stockfish.Kill();
            return move;
        }
    }

    /// <summary>
    /// The FEN with the castling rights whose rook has left its corner taken out. ChessGameState keeps a right when the rook
    /// is captured at home; Stockfish crashes on a right whose rook it can't find.
    /// </summary>
    static string Castling(string fen)
    {
        string[] fields = fen.Split(' ');
        if (fields.Length < 3) return fen;
        string[] ranks = fields[0].Split('/');
        Func<int, int, char> at = (rank, file) =>
        {
            int f = 0;
            foreach (char c in ranks[8 - rank])
            {
                if (char.IsDigit(c)) { f += c - '0'; if (f > file) return ' '; }
                else if (f++ == file) return c;
            }
            return ' ';
        };
        string rights = "";
        if (fields[2].Contains("K") && at(1, 7) == 'R') rights += "K";
        if (fields[2].Contains("Q") && at(1, 0) == 'R') rights += "Q";
        if (fields[2].Contains("k") && at(8, 7) == 'r') rights += "k";
        if (fields[2].Contains("q") && at(8, 0) == 'r') rights += "q";
        fields[2] = rights.Length > 0 ? rights : "-";
        return string.Join(" ", fields);
    }

    /// <summary>`stockfish` on the PATH, else Debian's /usr/games/stockfish.</summary>
    static string Binary()
    {
        foreach (string dir in (Environment.GetEnvironmentVariable("PATH") ?? "").Split(Path.PathSeparator))
            if (dir.Length > 0 && File.Exists(Path.Combine(dir, "stockfish"))) return Path.Combine(dir, "stockfish");
        if (File.Exists("/usr/games/stockfish")) return "/usr/games/stockfish";
        throw new FileNotFoundException("The chess engine `stockfish` is not installed (Debian package: apt-get install -y stockfish).");
    }
}
