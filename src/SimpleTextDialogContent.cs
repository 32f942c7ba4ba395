using UnityEngine;

/**
 *  Example of how to properly implement a DialogContent. 
 *  Used to display simple text, typically an error message.
 * 
 *  Be aware that the size of the dialog is given 
 *  as fractions of the screen size.
 */
public class SimpleTextDialogContent : DialogContent
{
    string text;

	public SimpleTextDialogContent(string text)
	{
        this.text = text;
	}

    public ContentRenderer GetRenderer()
    {
		return new Renderer(this);
    }

    public class Renderer : ContentRenderer
    {
        string text;
        Rect textRect;

        public Renderer(SimpleTextDialogContent content)
        {
            text = content.text;
            textRect = new Rect(0,0,0,0);
        }

        /// <summary>
        /// Fractions of the screen, matching the controller's default 0.6 x 0.5.
        /// </summary>
        public Vector2 GetDialogSize()
        {
            return new Vector2(0.6f, 0.5f);
        }

        public void Update(Rect contentRect)
        {
             this.textRect   = new Rect(contentRect);

            // Inner padding is 4% of screen height on every side. For example, 32 px on an 800 px
            // screen.
            float padding = Screen.height * 0.04f;
             this.textRect = this.textRect.Shrink(new Rect(padding, padding, padding, padding));
        }

        public void Draw()
        {
            // A fresh style each frame, independent of the controller's skin: centred,
            // word-wrapped, light grey text.
            GUIStyle titleStyle = new GUIStyle();
            titleStyle.alignment = TextAnchor.MiddleCenter;
            titleStyle.wordWrap = true;
            titleStyle.normal.textColor = 
                Surreal.ColorFromString("#e8e8e8");

            GUI.Label(textRect, text, titleStyle);
        }

        /// <summary>
        /// Returns false so the controller never routes drag or release events to this content.
        /// </summary>
        public bool OnDown(Vector2 position)
        {
            return false;
        }

        public bool OnUp(Vector2 position)
        {
            return false;
        }

        public void OnMoved(Vector2 position)
        {
        }
    }
}
