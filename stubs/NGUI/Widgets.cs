// Stand-in for NGUI's drawn widgets: UILabel (text; its size follows the text), UISprite (a sprite from an
// atlas, pixel-perfect from the atlas's sprite size), UI2DSprite (a Unity sprite), UITexture (a texture) and
// UIAtlas (the named sprites with their sizes).
using System.Collections.Generic;
using UnityEngine;

public class UILabel : UIWidget {
    /// <summary>Pixels per line of the stand-in's fixed-width font; a character is half as wide.</summary>
    private const int fontSize = 20;
    private string _text = string.Empty;

    public string text {
        get { return _text; }
        set {
            _text = value ?? string.Empty;
            int longest = 0;
            string[] lines = _text.Split('\n');
            foreach (string line in lines) longest = Mathf.Max(longest, line.Length);
            width = longest * fontSize / 2;
            height = lines.Length * fontSize;
        }
    }
}

public class UISpriteData {
    public string name;
    public int width;
    public int height;
}

public class UIAtlas : MonoBehaviour {
    public List<UISpriteData> spriteList = new List<UISpriteData>();

    public UISpriteData GetSprite(string name) {
        return spriteList.Find(s => s.name == name);
    }
}

public class UISprite : UIWidget {
    public UIAtlas atlas;
    public string spriteName;

    /// <summary>Takes the size the atlas gives the sprite; an unknown sprite keeps the current size.</summary>
    public void MakePixelPerfect() {
        UISpriteData data = atlas != null ? atlas.GetSprite(spriteName) : null;
        if (data == null) return;
        width = data.width;
        height = data.height;
    }
}

public class UI2DSprite : UIWidget {
    public Sprite sprite2D;
}

public class UITexture : UIWidget {
    public Texture2D mainTexture;
}
