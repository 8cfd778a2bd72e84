// The sprite-baking utility (K7): StudioUtility's views place and fit the camera and turn the model,
// SetTile lays the ground tile, and a frame rendered on black and on white is extracted, bounded,
// trimmed and saved as a PNG that a PNG reader opens with the same pixels.
using System.IO;
using StbImageSharp;
using UnityEngine;
using Xunit;

public class StudioTests
{
    /// <summary>
    /// xUnit builds a new instance for each test, so every test starts from a reset engine and a
    /// prefs file of its own under a fresh random name.
    /// </summary>
    public StudioTests()
    {
        EngineHost.Reset();
        PlayerPrefs.FilePath = Path.Combine(Path.GetTempPath(), "studio-" + System.Guid.NewGuid() + ".json");
    }

    /// <summary>
    /// Compares positions within a thousandth of a unit, allowing for float rounding.
    /// </summary>
    static bool Near(Vector3 a, Vector3 b) => Vector3.Distance(a, b) < 1e-3f;

    [Fact]
    public void K7_ViewsPlaceAndFitTheCameraTurnTheModelAndLayTheTile()
    {
        SpriteBakingStudio studio = null;
        GameObject dia = null, hex = null;
        EngineHost.Build(() =>
        {
            var model = new GameObject("Model").AddComponent<StudioModel>();
            var body = new GameObject("Body");
            body.transform.SetParent(model.transform);
            // The body is centred one unit up and two units tall, so the model spans y 0 to 2 with
            // its centre at (0, 1, 0).
            body.transform.localPosition = new Vector3(0, 1, 0);
            body.transform.localScale = new Vector3(1, 2, 1);
            body.AddComponent<MeshRenderer>();
            studio = new GameObject("Studio").AddComponent<SpriteBakingStudio>();
            studio.targetModel = model;
            studio.targetCamera = new GameObject("Camera").AddComponent<Camera>();
            studio.targetCamera.orthographic = true;
            studio.targetLight = new GameObject("Light").AddComponent<Light>();
            dia = new GameObject("DiaTile"); dia.AddComponent<MeshRenderer>();
            hex = new GameObject("HexTile"); hex.AddComponent<MeshRenderer>();
        });
        Camera cam = studio.targetCamera;
        StudioUtility.ApplyTopView(studio);
        // 30 degrees above the model's centre (0, 1, 0), twice the 2x2x2 size's diagonal away, looking at it.
        Vector3 up30 = new Vector3(0, 0.5f, -Mathf.Sqrt(3) / 2);
        Assert.True(Near(cam.transform.position, new Vector3(0, 1, 0) + up30 * Mathf.Sqrt(12) * 2));
        Assert.True(Near(studio.targetLight.transform.position, cam.transform.position));
        Assert.True(Near(cam.transform.forward, -up30));
        Vector3 a = cam.WorldToScreenPoint(studio.targetModel.GetMinPos()), b = cam.WorldToScreenPoint(studio.targetModel.GetMaxPos());
        // The larger of the model's width and height fractions of the screen must come to 0.8 of
        // the view.
        float fill = Mathf.Max(Mathf.Abs(a.x - b.x) / cam.pixelWidth, Mathf.Abs(a.y - b.y) / cam.pixelHeight);
        Assert.InRange(fill, 0.799f, 0.801f);

        studio.viewType = SpriteBakingStudio.ViewType.Quarter;
        StudioUtility.ApplyQuarterView(studio);
        Vector3 dir = (cam.transform.position - new Vector3(0, 1, 0)).normalized;
        // The quarter view sits along +x, raised 30 degrees.
        Assert.True(Near(dir, new Vector3(Mathf.Sqrt(3) / 2, 0.5f, 0)), "lifted 30 degrees for a 2:1 grid");
        StudioUtility.ApplyQuarterView_45(studio);
        // ApplyQuarterView_45 turns the model to 315 degrees about y, that is, minus 45.
        Assert.InRange(studio.targetModel.transform.eulerAngles.y, 314.9f, 315.1f);

        StudioUtility.SetTile(studio);
        // In quarter view the diamond tile sits at the origin under the model, scaled to 2 to
        // match its footprint, while the hex tile is parked at x 10000 out of sight.
        Assert.True(Near(dia.transform.position, Vector3.zero), "under the model");
        Assert.InRange(dia.transform.localScale.x, 1.99f, 2.01f);
        Assert.Equal(10000f, hex.transform.position.x);
        studio.viewType = SpriteBakingStudio.ViewType.Top;
        StudioUtility.SetTile(studio);
        // In top view the diamond tile is parked away too.
        Assert.Equal(10000f, dia.transform.position.x);
    }

    [Fact]
    public void K7_ExtractBoundTrimAndSaveAFrameAsAPng()
    {
        var black = new Texture2D(8, 8);
        var white = new Texture2D(8, 8);
        for (int x = 0; x < 8; x++)
            for (int y = 0; y < 8; y++)
            {
                // A 3 by 3 opaque red block covers x 2 to 4, y 3 to 5 on both backgrounds.
                bool body = x >= 2 && x <= 4 && y >= 3 && y <= 5;
                black.SetPixel(x, y, body ? Color.red : Color.black);
                white.SetPixel(x, y, body ? Color.red : Color.white);
            }
        // A pixel that differs between the two backgrounds is half transparent: alpha is 1 minus
        // (0.7 minus 0.2), which is 0.5, and its colour is 0.2 divided by 0.5, which is 0.4, as
        // the asserts check.
        black.SetPixel(5, 5, new Color(0.2f, 0.2f, 0.2f));
        white.SetPixel(5, 5, new Color(0.7f, 0.7f, 0.7f));
        Texture2D frame = StudioUtility.ExtractTexture(black, white, 8, 8);
        // Background pixels come out fully transparent.
        Assert.Equal(0f, frame.GetPixel(0, 0).a);
        Assert.Equal(Color.red, frame.GetPixel(3, 4));
        Assert.InRange(frame.GetPixel(5, 5).a, 0.49f, 0.51f);
        Assert.InRange(frame.GetPixel(5, 5).r, 0.39f, 0.41f);

        StudioUtility.CalcTextureBound(frame, 4, 0, out int minX, out int maxX, out int minY, out int maxY);
        // The expected bound covers x 2 to 5, including the half-transparent pixel, and reaches
        // down to row 0 although the opaque pixels start at row 3.
        Assert.Equal((2, 5, 0, 5), (minX, maxX, minY, maxY));
        var studio = new GameObject("Studio").AddComponent<SpriteBakingStudio>();
        int sttX = int.MaxValue, endX = -1, sttY = int.MaxValue, endY = -1;
        StudioUtility.CalcTrimXY(studio, true, 4, 0, 8, 8, minX, maxX, minY, maxY, ref sttX, ref endX, ref sttY, ref endY);
        // The trim range widens the bound's right edge from 5 to 6.
        Assert.Equal((2, 6, 0, 5), (sttX, endX, sttY, endY));
        Texture2D trimmed = StudioUtility.Trim(frame, sttX, endX, sttY, endY);
        // Width is 6 minus 2 plus 1, which is 5, and height is 5 minus 0 plus 1, which is 6.
        Assert.Equal((5, 6), (trimmed.width, trimmed.height));
        // Trimmed (1, 4) is frame pixel (3, 4), shifted by the trim start at x 2.
        Assert.Equal(Color.red, trimmed.GetPixel(1, 4));

        string dir = Directory.CreateTempSubdirectory("studio").FullName;
        StudioUtility.SaveTexture(dir, "frame", trimmed);
        StudioUtility.SaveCoordinate(dir, "frame", "2,0");
        Assert.Equal("2,0", File.ReadAllText(Path.Combine(dir, "frame.coord")));
        ImageResult png = ImageResult.FromMemory(File.ReadAllBytes(Path.Combine(dir, "frame.png")), ColorComponents.RedGreenBlueAlpha);
        Assert.Equal((5, 6), (png.Width, png.Height));
        for (int y = 0; y < 6; y++)
            for (int x = 0; x < 5; x++)
            {
                // PNG rows run top to bottom while texture rows run bottom to top, so row y of the
                // image is texture row 5 minus y.
                Color c = trimmed.GetPixel(x, 5 - y);
                // Each pixel takes four bytes, red, green, blue and alpha, in rows five pixels
                // wide.
                int i = (y * 5 + x) * 4;
                Assert.Equal(new[] { c.r, c.g, c.b, c.a }, new[] { png.Data[i] / 255f, png.Data[i + 1] / 255f, png.Data[i + 2] / 255f, png.Data[i + 3] / 255f });
            }
    }
}
