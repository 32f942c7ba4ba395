/*
 * Drives the chess table through the Game harness with tap, click and wait commands, then checks
 * the game state against the pieces shown. The game state is read by reflection from the board
 * handler's private fields. Table, Field and Fen read the state; OnScreen rebuilds a FEN placement
 * from the piece objects' positions; Tap, Seat and Move turn squares and menu choices into harness
 * commands. The later tests drive ChessGameState and CheckersGameState directly, without the
 * scene. AI answers are detected by counting "Warning: Move was " (chess) or "Warning: Move is "
 * (checkers) log lines, and each scene test ends by requiring Engine.Errors to be empty.
 */
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

namespace Program.Tests
{
    public class ChessTests
    {
        /// <summary>
        /// Every helper that reads the table goes through this lookup, so with several boards in
        /// the scene whichever one FindObjectOfType returns is used.
        /// </summary>
        static ChessBoardHandler Table() { return Object.FindObjectOfType<ChessBoardHandler>(); }

        /// <summary>The table's game state (a private field of the board).</summary>
        static T Field<T>(string name) { return (T)typeof(ChessBoardHandler).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Table()); }

        /// <summary>
        /// Returns the full FEN: placement, side to move, castling rights, en passant square and
        /// both clocks, as the assertions below compare them.
        /// </summary>
        static string Fen() { return Field<ChessGameState>("chessGameState").getBoardState(); }

        /// <summary>The placement part of a FEN read from the chess pieces standing on the board.</summary>
        static string OnScreen()
        {
            // Each cell starts as '1', an empty square in FEN digits, so that runs of empty
            // squares can be collapsed later; index 0 is a8 and the index runs rank by rank down
            // to h1 at 63.
            var cells = Enumerable.Repeat('1', 64).ToArray();
            foreach (ChessPieceObject p in Object.FindObjectsOfType<ChessPieceObject>())
            {
                // Piece names are split on '_': part 1 is the colour and part 2 the kind, as in
                // "ChessPiece_black_..." in the log checked further down.
                string[] parts = p.name.Split('_');
                // A knight is given 'n' because its first letter would clash with the king's 'k'.
                char letter = parts[2] == "knight" ? 'n' : parts[2][0];
                // The rank is round(4.5 - z) and the file index is round(4.5 - x) - 1; a piece at
                // x = 3.5, z = 3.5 gives rank 1 and file 0, which is a1, cell (8-1)*8+0 = 56.
                cells[(8 - Mathf.RoundToInt(4.5f - p.transform.position.z)) * 8 + Mathf.RoundToInt(4.5f - p.transform.position.x) - 1] = parts[1] == "white" ? char.ToUpper(letter) : letter;
            }
            string fen = string.Join("/", Enumerable.Range(0, 8).Select(r => new string(cells, r * 8, 8)));
            // Runs are collapsed longest first, so eight empties become "8" and not "2222"; the
            // row "1111P111" becomes "4P111" and then "4P3".
            for (int n = 8; n > 1; n--) fen = fen.Replace(new string('1', n), n.ToString());
            return fen;
        }

        /// <summary>A tap on a square: on its middle, where a piece stands, or beside it on the board.</summary>
        static string Tap(string square, int beside = 0) { return "tap " + (460 + beside + 40 * (square[0] - 'a' + 1)) + " " + (580 + beside - 40 * (square[1] - '0')); }

        /// <summary>The player arrives at the table, taps the board, picks chess and a side.</summary>
        static Game Seat(string side)
        {
            var game = new Game("chess");
            // The waits between steps give the scene and each menu time to come up before the next
            // command is sent.
            foreach (string line in new[] { "wait 320", "tap 640 400", "wait 25", "click Chess", "wait 25", "click " + side, "wait 60" })
                game.Do(line);
            return game;
        }

        /// <summary>Taps a piece, then its target square beside any piece there ("e2e4").</summary>
        static void Move(Game game, string move)
        {
            // Tap("e2") gives "tap 660 500"; the target e4 with beside 15 gives "tap 675 435".
            foreach (string line in new[] { Tap(move.Substring(0, 2)), "wait 30", Tap(move.Substring(2, 2), 15), "wait 50" })
                game.Do(line);
        }

        [Fact]
        public void PlayerMovesAWhitePieceAndTheAIAnswers()
        {
            var game = Seat("White");
            // The baseline is taken before any move, so the final count isolates the answer to
            // this test's move.
            int asked = game.Log.Count(l => l.StartsWith("Warning: Move was "));
            Assert.StartsWith("rnbqkbnr/pppppppp/8/8/8/8/PPPPPPPP/RNBQKBNR w", Fen());

            Move(game, "e2e5");
            // e2e5 is no legal pawn move, so the position and the side to move stay unchanged.
            Assert.StartsWith("rnbqkbnr/pppppppp/8/8/8/8/PPPPPPPP/RNBQKBNR w", Fen());
            Move(game, "e2e4");
            Assert.StartsWith("rnbqkbnr/pppppppp/8/8/4P3/8/PPPP1PPP/RNBQKBNR b", Fen());
            game.Do("wait 300");

            // White to move again shows the AI has answered; KQkq shows its move touched no king
            // or rook.
            Assert.Contains(" w KQkq ", Fen());
            Assert.Equal(Fen().Split(' ')[0], OnScreen());
            Assert.Equal(asked + 1, game.Log.Count(l => l.StartsWith("Warning: Move was ")));
            Assert.Empty(Engine.Errors);
        }

        [Fact]
        public void AClickOnTheWideBoardRoundTheBoardOffersTheGames()
        {
            var game = new Game("chess");
            game.Do("wait 320");
            // This tap is off the centre used by Seat and still opens the game menu, which must
            // list both games within the 50 given to Until.
            game.Do("tap 640 575");
            Assert.True(game.Until(() => game.Screen.Contains("Label \"Pick game type:\"") && game.Screen.Contains("Label \" Checkers\""), 50));
            Assert.Empty(Engine.Errors);
        }

        [Fact]
        public void TheAIPlaysBothSidesUntilTheTurnLimit()
        {
            var game = new Game("chess");
            // With nobody seated the AI plays both sides; the loop stops at 20 AI moves or 300
            // waits, and the extra wait lets the last move reach the state before it is read.
            for (int i = 0; i < 300 && game.Log.Count(l => l.StartsWith("Warning: Move was ")) < 20; i++)
                game.Do("wait 50");
            game.Do("wait 50");

            // Each of the engine's moves was one the game's rules took: as many half-moves made as asked for.
            string[] fen = Fen().Split(' ');
            // Half-moves are (fullmove - 1) * 2, plus 1 when black is to move; after 20 half-moves
            // it is white's turn at fullmove 11, and (11-1)*2+0 = 20.
            Assert.Equal(20, (int.Parse(fen[5]) - 1) * 2 + (fen[1] == "b" ? 1 : 0));
            Assert.Equal(fen[0], OnScreen());
            Assert.Empty(Engine.Errors);
        }

        [Fact]
        public void TheAIPlaysCheckersUntilOneSideCannotMove()
        {
            var game = new Game("checkers");
            while (!game.Log.Contains("Warning: is game over?") && game.Log.Count(l => l.StartsWith("Warning: Move is ")) < 60)
                game.Do("wait 50");

            // Uses the Cell indexing, with 'n' for empty, 'b' black, 'r' white and upper case for
            // a king; this is the starting layout the replay begins from.
            string board = "nbnbnbnbbnbnbnbnnbnbnbnbnnnnnnnnnnnnnnnnrnrnrnrnnrnrnrnrrnrnrnrn";
            // Groups: 1 the board after the move, 2 the "k:" crowning mark, 3 and 4 the from and
            // to squares, 5 the ";square" list of pieces taken; each logged move is replayed
            // against the board tracked so far.
            foreach (Match m in game.Log.Select(l => Regex.Match(l, @"^Warning: Move is \d+ board is (\w+) move is (k:)?(\w\d)(\w\d)((;\w\d)*)$")).Where(m => m.Success))
            {
                string next = m.Groups[1].Value;
                int from = Cell(m.Groups[3].Value), to = Cell(m.Groups[4].Value);
                char mover = char.ToLower(board[from]);
                // Men go forward (white toward rank 8), a man reaching the far rank is crowned, and only the pieces
                // jumped are taken, each of them the other side's.
                bool crowned = !char.IsUpper(board[from]) && to / 8 == (mover == 'r' ? 0 : 7);
                // White men must move to lower indices, toward rank 8, and black men to higher
                // ones; kings may go either way.
                Assert.True(char.IsUpper(board[from]) || (mover == 'r' ? to < from : to > from));
                Assert.Equal(char.IsUpper(board[from]) || crowned, char.IsUpper(next[to]));
                Assert.Equal(crowned, m.Groups[2].Success);
                string[] taken = m.Groups[5].Value.Split(';').Skip(1).ToArray();
                // A move without capture is one diagonal step, one row and one column: e3 (44) to
                // f4 (37) changes row 5 to 4 and column 4 to 5.
                if (taken.Length == 0) Assert.True(System.Math.Abs(to / 8 - from / 8) == 1 && System.Math.Abs(to % 8 - from % 8) == 1);
                foreach (string square in taken)
                    Assert.NotEqual(mover, char.ToLower(board[Cell(square)]));
                // The number of pieces drops by exactly the number taken.
                Assert.Equal(board.Count(c => c != 'n') - taken.Length, next.Count(c => c != 'n'));
                board = next;
            }
            Assert.Equal(board, Field<CheckersGameState>("checkersGameState").getBoardState());
            Assert.Empty(Engine.Errors);
        }

        [Fact]
        public void TwoPlayersSeeCapturesCastlingAndEnPassantOnTheBoard()
        {
            var game = Seat("White");
            // With an avatar set as the black player and the AI switched off, black's moves also
            // come from the taps.
            Table().goBlackPlayer = GameObject.Find("Avatars/" + Hotspot.SurrealPlayerName);
            Table().BlackByAI = false;
            // The sequence covers a pawn capture, the queen's recapture, white kingside castling
            // and black's en passant e4xd3 after d2d4.
            foreach (string move in new[] { "e2e4", "d7d5", "e4d5", "d8d5", "g1f3", "e7e5", "f1e2", "e5e4", "e1g1", "a7a6", "d2d4", "e4d3" })
                Move(game, move);

            // The king stands on g1 with the rook on f1, the d4 pawn is gone, only kq remain and
            // the capture reset the half-move clock.
            Assert.Equal("rnb1kbnr/1pp2ppp/p7/3q4/8/3p1N2/PPP1BPPP/RNBQ1RK1 w kq - 0 7", Fen());
            Assert.Equal(Fen().Split(' ')[0], OnScreen());
            Assert.Empty(Engine.Errors);
        }

        [Fact]
        public void AChessOnlyTableSetsATakenPieceAside()
        {
            var game = Seat("White");
            Table().checkersStone = null;     // a table with no checkers stones
            Table().goBlackPlayer = GameObject.Find("Avatars/" + Hotspot.SurrealPlayerName);
            Table().BlackByAI = false;
            foreach (string move in new[] { "e2e4", "d7d5", "e4d5", "a7a6" })
                Move(game, move);

            // The d5 pawn was taken and play went on with the usual counters.
            Assert.Equal("rnbqkbnr/1pp1pppp/p7/3P4/8/8/PPPP1PPP/RNBQKBNR w KQkq - 0 3", Fen());
            Assert.Empty(Engine.Errors);
        }

        [Fact]
        public void TheAIPromotesAndWithNoMoveLeftTheTableStartsAnew()
        {
            var game = Seat("White");
            // The state object itself is held, so SetBoardState replaces the position in the
            // running game.
            var state = Field<ChessGameState>("chessGameState");
            state.SetBoardState("7k/5K2/5N2/8/8/8/p7/8 b - - 0 40");     // black's one move: a2-a1, a promotion
            game.Do("wait 300");
            // The pawn promoted to a queen on a1, and fullmove advanced to 41 after black's move.
            Assert.Equal("7k/5K2/5N2/8/8/8/8/q7 w - - 0 41", state.getBoardState());

            state.SetBoardState("7k/6Q1/6K1/8/8/8/8/8 b - - 0 50");     // black is mated
            game.Do("wait 300");
            Assert.Equal("rnbqkbnr/pppppppp/8/8/8/8/PPPPPPPP/RNBQKBNR w KQkq - 0 1", Fen());
            Assert.Equal(Fen().Split(' ')[0], OnScreen());

            // the next game is played on the pieces set up again: the AI's answer names the piece it moves
            Move(game, "e2e4");
            game.Do("wait 300");
            Assert.Matches("^Warning: Move was \\w{4} piece was ChessPiece_black_", game.Log.Last(l => l.StartsWith("Warning: Move was ")));
            Assert.Equal(Fen().Split(' ')[0], OnScreen());
            Assert.Empty(Engine.Errors);
        }

        [Fact]
        public void PlayerMovesAWhiteStoneAndTheAIAnswersOnTheBoardShown()
        {
            // The same scene hosts checkers; picking White makes the AI play black.
            var game = new Game("chess");
            foreach (string line in new[] { "wait 320", "tap 640 400", "wait 25", "click Checkers", "wait 25", "click White", "wait 60" })
                game.Do(line);
            int asked = game.Log.Count(l => l.StartsWith("Warning: Move is "));
            Move(game, "e3f4");
            game.Do("wait 300");

            // the AI's answer is made on the board with the player's move, and the stones show the board after it
            string[] answers = game.Log.Where(l => l.StartsWith("Warning: Move is ")).Skip(asked).ToArray();
            Assert.Single(answers);
            string board = Regex.Match(answers[0], "board is (\\w+) ").Groups[1].Value;
            // The board the AI answered on already has the player's stone on f4 and e3 empty.
            Assert.Equal("rn", "" + board[Cell("f4")] + board[Cell("e3")]);
            var cells = Enumerable.Repeat('n', 64).ToArray();
            foreach (CheckersPieceObject stone in Object.FindObjectsOfType<CheckersPieceObject>().Where(s => !s.bTaken))
                cells[Cell("" + (char)('a' + Mathf.RoundToInt(3.5f - stone.transform.position.x)) + Mathf.RoundToInt(4.5f - stone.transform.position.z))] = stone.name.Contains("white") ? 'r' : 'b';
            Assert.Equal(board, new string(cells));
            Assert.Empty(Engine.Errors);
        }

        [Fact]
        public void MovesFollowTheRulesOfCastlingEnPassantAndPromotion()
        {
            var state = new ChessGameState();
            state.SetBoardState("r3k2r/8/8/8/8/8/5r2/R3K2R w KQkq - 0 1");
            state.ProcessMove("e1g1", "");                          // through f1, which the rook on f2 holds
            Assert.Equal("r3k2r/8/8/8/8/8/5r2/R3K2R w KQkq - 0 1", state.getBoardState());
            // Queenside castling goes through once kingside is refused, and then black castles
            // kingside.
            state.ProcessMove("e1c1", "");
            state.ProcessMove("e8g8", "");
            // Both kings have moved, so all rights are gone; two non-pawn moves bring the
            // half-move clock to 2.
            Assert.Equal("r4rk1/8/8/8/8/8/5r2/2KR3R w - - 2 2", state.getBoardState());

            state.SetBoardState("4k3/8/8/3pP3/8/8/8/4K3 w - d6 0 1");
            // The en passant capture lands on d6 and removes the pawn on d5.
            state.ProcessMove("e5d6", "");
            Assert.Equal("4k3/8/3P4/8/8/8/8/4K3 b - - 0 1", state.getBoardState());

            state.SetBoardState("4k3/P7/8/8/8/8/8/4K3 w - - 0 1");
            state.ProcessMove("a7a8", "");                          // waits for the piece to promote to
            Assert.Equal("4k3/P7/8/8/8/8/8/4K3 w - - 0 1", state.getBoardState());
            // With "n" given, the same move completes as a knight promotion.
            state.ProcessMove("a7a8", "n");
            Assert.Equal("N3k3/8/8/8/8/8/8/4K3 b - - 0 1", state.getBoardState());
        }

        [Fact]
        public void CastlingMovesOnlyItsOwnRookAndEndsWhenTheRookIsTaken()
        {
            var state = new ChessGameState();
            state.SetBoardState("4k3/8/8/8/8/8/8/4K2R w K - 0 1");
            Assert.Contains(Cell("g1"), state.getMoveTargets(Cell("e1")));    // castling shown among the king's moves
            state.ProcessMove("e1f1", "");                                    // then an ordinary king step
            // The king's step clears white's K right.
            Assert.Equal("4k3/8/8/8/8/8/8/5K1R b - - 1 1", state.getBoardState());

            state.SetBoardState("4k3/8/8/8/8/8/6b1/4K2R b K - 0 1");
            state.ProcessMove("g2h1", "");                                    // the rook is taken on its corner
            // With the h1 rook taken, castling is refused and the state stays as it was.
            state.ProcessMove("e1g1", "");
            Assert.Equal("4k3/8/8/8/8/8/8/4K2b w - - 0 2", state.getBoardState());
        }

        [Fact]
        public void TheGameEndsAtMateStalemateThreefoldRepetitionAndFiftyMoves()
        {
            var state = new ChessGameState(true);
            foreach (string move in new[] { "f2f3", "e7e5", "g2g4", "d8h4" })
                state.ProcessMove(move, "");
            // Fool's mate: black's queen on h4 mates, so black wins.
            Assert.True(state.InCheck() && state.IsCheckMate() && state.Winner() == ChessGameState.BLACK);

            state = new ChessGameState();
            state.SetBoardState("7k/8/8/6Q1/8/8/8/K7 w - - 0 1");
            state.ProcessMove("g5g6", "");
            // Black's king on h8 has no move and is not in check.
            Assert.True(state.IsStaleMate() && state.IsGameOver());

            state = new ChessGameState(true);
            // The returned string is fed into each following call, so it carries the history of
            // positions seen.
            string seen = state.checkThreepeat("|0|0|0", out bool repeated, false);
            foreach (string move in new[] { "g1f3", "g8f6", "f3g1", "f6g8", "g1f3", "g8f6", "f3g1", "f6g8" })
            {
                // Knights out and back twice bring the start position round again after four and
                // after eight half-moves; no repetition may be flagged before the last move.
                Assert.False(repeated);
                state.ProcessMove(move, "");
                seen = state.checkThreepeat(seen, out repeated, false);
            }
            Assert.True(repeated && state.ThreePeat() && state.IsGameOver());

            // The clock counts half-moves: fifty moves each are 100 of them.
            state = new ChessGameState();
            state.SetBoardState("7k/8/8/8/8/8/8/R6K w - - 49 60");
            // The rook move takes the clock from 49 to 50, which does not end the game; from 99 to
            // 100 it does.
            state.ProcessMove("a1a2", "");
            Assert.False(state.IsGameOver());
            state.SetBoardState("7k/8/8/8/8/8/8/R6K w - - 99 60");
            state.ProcessMove("a1a2", "");
            Assert.True(state.FiftyPawnMoves() && state.IsGameOver());
        }

        [Fact]
        public void CheckersMovesReadFromTheBoardNameCapturesAndCrowning()
        {
            var state = new CheckersGameState();
            state.setBoardState("nnnnnnnnnnnnnnnnnnnnnnnnnnnnnnnnnnnbnnnnnnnnnnnnnbnnnnnnrnnnnnnn", false);
            // The white man on a1 (56) jumps b2 (49) and d4 (35) and ends on e5 (28); the taken
            // squares are listed in the order d4;b2.
            Assert.Equal("a1e5;d4;b2", state.GetActualMove("nnnnnnnnnnnnnnnnnnnnnnnnnnnnrnnnnnnnnnnnnnnnnnnnnnnnnnnnnnnnnnnn", CheckersGameState.WHITE));

            state.setBoardState("nnnnnnnnnnrnnnnnnnnnnnnnnnnnnnnnnnnnnnnnnnnnnnnnnnnnnnnnnnnnnnnn", false);
            // The man on c7 (10) reaches b8 (1) as a king 'R', so the move is marked "k:".
            Assert.Equal("k:c7b8", state.GetActualMove("nRnnnnnnnnnnnnnnnnnnnnnnnnnnnnnnnnnnnnnnnnnnnnnnnnnnnnnnnnnnnnnn", CheckersGameState.WHITE));
        }

        /// <summary>
        /// Index is (8 - rank) * 8 + file: a8 is 0, h1 is 63 and e3 is (8-3)*8+4 = 44.
        /// </summary>
        static int Cell(string square) { return (8 - (square[1] - '0')) * 8 + square[0] - 'a'; }
    }
}
