/// <summary>
/// Exposes the renderer that draws the dialog's content and handles its input.
/// </summary>
public interface DialogContent
{
    ContentRenderer GetRenderer();
}
