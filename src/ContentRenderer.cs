/*
 * Contract for dialog content that lays itself out, draws itself, handles pointer down, move and
 * up, and reports its size.
 */
using UnityEngine;

public interface ContentRenderer
{
    void Update(Rect contentRect);
    void Draw();
    bool OnDown(Vector2 position);
    void OnMoved(Vector2 position);
    bool OnUp(Vector2 position);
    Vector2 GetDialogSize();
}
