// The game table of chess and checkers: the board (ChessBoardHandler, clicked through its Interactor) with the 32 chess pieces
// under the names it arranges them by, the checkers stone and king shape it clones, the highlight square, and the stalking
// camera looking down on the board from white's side: square (file 1..8 = a..h, rank 1..8) shows at screen point
// (460 + 40 file, 580 - 40 rank). The player's avatar comes with the networking hub.
using UnityEngine;

namespace Player
{
    public static partial class Scenes
    {
        [Scene("chess", 120)]
        static void Chess() { ChessTable(ChessBoardHandler.BoardGameType.chess); }

        [Scene("checkers", 121)]
        static void Checkers() { ChessTable(ChessBoardHandler.BoardGameType.checkers); }

        /// <summary>The table, set to start with this game (an inspector value of the board).</summary>
        static void ChessTable(ChessBoardHandler.BoardGameType game)
        {
            Hub();
            Network();
            Art(256, 256, "bundle0/UI/Menu/ChessCheckersAtlas");     // the table's corner menu (step away, end game)
            Camera cam = MainCamera(new Vector3(0f, 1.05f + 10f / Mathf.Tan(30f * Mathf.Deg2Rad), 0f));
            cam.transform.rotation = Quaternion.Euler(90f, 180f, 0f);
            cam.gameObject.AddComponent<PhatRobit.SimpleRpgCamera>();

            // The board: 8 x 8 squares of 1 m at the table's height; rank 1 toward +z, file a toward +x.
            var board = new GameObject("ChessBoard") { layer = SurrealNavAgent.ciLayerInteractor };
            board.transform.position = new Vector3(0f, 1f, 0f);
            board.AddComponent<BoxCollider>().size = new Vector3(8f, 0.1f, 8f);
            Interactor interactor = board.AddComponent<Interactor>();
            interactor.InteractRegardlessOfDistance = interactor.InteractWithoutApproaching = true;
            ChessBoardHandler handler = board.AddComponent<ChessBoardHandler>();
            handler.defaultGame = game;
            handler.whiteStone = new Material(Shader.Find("Standard")) { name = "whiteStone" };
            handler.blackStone = new Material(Shader.Find("Standard")) { name = "blackStone" };
            handler.selectedStone = new Material(Shader.Find("Standard")) { name = "selectedStone" };
            var highlight = new GameObject("HighlightSquare");
            highlight.AddComponent<MeshRenderer>();
            handler.trHighlight = highlight.transform;
            // The wide board round it (the table's rim, a little lower): a click on it is a click on the board.
            var wide = new GameObject("ChessWideBoard") { layer = SurrealNavAgent.ciLayerInteractor };
            wide.transform.position = new Vector3(0f, 0.95f, 0f);
            wide.AddComponent<BoxCollider>().size = new Vector3(10f, 0.1f, 10f);
            Interactor rim = wide.AddComponent<Interactor>();
            rim.InteractRegardlessOfDistance = rim.InteractWithoutApproaching = true;
            wide.AddComponent<ChessWideBoardHandler>().ActualChessBoard = board.transform;

            foreach (string colour in new[] { "white", "black" })
            {
                int back = colour == "white" ? 1 : 8, pawns = colour == "white" ? 2 : 7;
                foreach (char file in "abcdefgh")
                    ChessPiece(board, "ChessPiece_" + colour + "_pawn_" + file, file, pawns).AddComponent<ChessPieceObject>();
                string[] names = { "rook_queenside", "knight_queenside", "bishop_queenside", "queen", "king", "bishop_kingside", "knight_kingside", "rook_kingside" };
                for (int i = 0; i < 8; i++)
                    ChessPiece(board, "ChessPiece_" + colour + "_" + names[i], "abcdefgh"[i], back).AddComponent<ChessPieceObject>();
            }
            // The checkers stone (cloned 24 times at Start) and the king shape a crowned stone takes; both hidden.
            GameObject stone = ChessPiece(board, "CheckersPiece_black_stone", 'a', 1);
            stone.AddComponent<MeshFilter>().mesh = new Mesh { name = "checkersstone" };
            stone.AddComponent<CheckersPieceObject>();
            stone.SetActive(false);
            handler.checkersStone = stone.transform;
            GameObject king = ChessPiece(board, "CheckersKing", 'a', 1);
            king.AddComponent<MeshFilter>().mesh = new Mesh { name = "checkersking" };
            king.SetActive(false);
            handler.checkersKing = king.transform;
        }

        /// <summary>A piece standing on its square of the board (file 'a'..'h', rank 1..8), clickable.</summary>
        static GameObject ChessPiece(GameObject board, string name, char file, int rank)
        {
            var go = new GameObject(name) { layer = SurrealNavAgent.ciLayerInteractor };
            go.transform.parent = board.transform;
            go.transform.position = board.transform.position + new Vector3(4.5f - (file - 'a' + 1), 0.3f, 4.5f - rank);
            go.AddComponent<MeshRenderer>();
            go.AddComponent<BoxCollider>().size = new Vector3(0.6f, 0.6f, 0.6f);
            Interactor interactor = go.AddComponent<Interactor>();
            interactor.InteractRegardlessOfDistance = interactor.InteractWithoutApproaching = true;
            return go;
        }
    }
}
