// Replacement for the TextureScale script (outside code): resizes a texture's pixels bilinearly.
using UnityEngine;

public static class TextureScale
{
    public static void Bilinear(Texture2D tex, int newWidth, int newHeight)
    {
        Color[] source = tex.GetPixels();
        int width = tex.width;
        int height = tex.height;
        Color[] result = new Color[newWidth * newHeight];
        for (int y = 0; y < newHeight; y++)
        {
            float sy = newHeight == 1 ? 0 : (float)y * (height - 1) / (newHeight - 1);
            int y0 = (int)sy;
            int y1 = System.Math.Min(y0 + 1, height - 1);
            for (int x = 0; x < newWidth; x++)
            {
                float sx = newWidth == 1 ? 0 : (float)x * (width - 1) / (newWidth - 1);
                int x0 = (int)sx;
                int x1 = System.Math.Min(x0 + 1, width - 1);
                Color top = lerp(source[y0 * width + x0], source[y0 * width + x1], sx - x0);
                Color bottom = lerp(source[y1 * width + x0], source[y1 * width + x1], sx - x0);
                result[y * newWidth + x] = lerp(top, bottom, sy - y0);
            }
        }
        tex.Resize(newWidth, newHeight);
        // The new pixels are not followed by Apply(), unlike the TextureScale script, which
        // applies them after SetPixels.
        tex.SetPixels(result);
    }

    private static Color lerp(Color a, Color b, float t)
    {
        return new Color(a.r + (b.r - a.r) * t, a.g + (b.g - a.g) * t, a.b + (b.b - a.b) * t, a.a + (b.a - a.a) * t);
    }
}
